/*
 * Handles the IDE's menus, toolbars, dock tabs and tool windows, mostly by passing each action to
 * the active SourceDocument, the docking manager or a shared helper. Debugger actions are never
 * called directly from these handlers. Step, field and array requests are wrapped as delegates and
 * queued on pendingCommands, and pause requests on debuggerInterrupts, each under a lock on its
 * queue. Work that must wait until the current event finishes, such as closing a dock or selecting
 * a line, is posted with BeginInvoke. Code-menu items reuse the toolbar handlers, and licensed
 * features are gated through FeatureNotAllowed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using KPL.Debugger;
using KPL.Extensibility;
using Velrenor.Controls;
using Velrenor.HelperClasses;
using Velrenor.Messages;
using TD.SandBar;
using TD.SandDock;
using Elrora.Licensing;
using KPL.Compiler;
using System.Threading;
using Velrenor.Forms;
using System.Media;

namespace Velrenor
{
	internal partial class IDE
	{
		private void Toolbar_StepInto_Activate(object sender, EventArgs e)
		{
			// Reset to -1 before the enabled check, so the timeout is cleared even when the button
			// is disabled and nothing is queued.
			activateApplicationTimeout = -1;
			if (!Toolbar_StepInto.Enabled)
			{
				return;
			}

			// The step is not run here: a closure calling debugger.StepIn is queued, and
			// ContinueDebugger is then called with false. The lock guards the queue, which is
			// shared with whatever code dequeues and runs these delegates.
			lock (pendingCommands)
				pendingCommands.Enqueue(new MethodInvoker(() => { debugger.StepIn(); }));
			ContinueDebugger(false);
		}

		private void Toolbar_StepOver_Activate(object sender, EventArgs e)
		{
			if (!Toolbar_StepOver.Enabled)
			{
				return;
			}

			lock (pendingCommands)
				pendingCommands.Enqueue(new MethodInvoker(() => { debugger.StepOver(); }));
			ContinueDebugger(false);
		}

		private void Toolbar_StepOut_Activate(object sender, EventArgs e)
		{
			activateApplicationTimeout = -1;
			if (!Toolbar_StepOut.Enabled)
			{
				return;
			}

			lock (pendingCommands)
				pendingCommands.Enqueue(new MethodInvoker(() => { debugger.StepOut(); }));

			// Step out passes true to ContinueDebugger, where step into and step over pass false.
			ContinueDebugger(true);
		}

		/// <summary>
		/// Pause goes to debuggerInterrupts, a queue separate from pendingCommands. This handler
		/// neither checks the button's enabled state nor calls ContinueDebugger.
		/// </summary>
		private void Toolbar_PauseProgram_Activate(object sender, EventArgs e)
		{
			lock (debuggerInterrupts)
				debuggerInterrupts.Enqueue(new MethodInvoker(() => debugger.Pause()));
		}

		private void PopulateObjectFields(RuntimeVariable var)
		{
			// The state is set to Paused before the fetch is queued. The fields are filled only
			// when the queue is drained, so they are not available when this method returns.
			debugState = DebugThreadState.Paused;
			lock (pendingCommands)
				pendingCommands.Enqueue(new MethodInvoker(() => { var.GetFields(); }));
		}

		private void PopulateArrayElements(RuntimeVariable var)
		{
			// Same pattern as PopulateObjectFields, but this queues the array-element fetch.
			debugState = DebugThreadState.Paused;
			lock (pendingCommands)
				pendingCommands.Enqueue(new MethodInvoker(() => { var.GetArrayElements(); }));
		}

		private void StopRunningProgram()
		{
			// The state change happens at once. Clearing InDebugMode is posted, so it runs later
			// on the UI thread and reads ActiveDocument as it is at that moment, not at call time.
			debugState = DebugThreadState.Stopped;

			BeginInvoke(new MethodInvoker(() =>
				{
					SourceDocument doc = ActiveDocument;
					if (doc != null)
					{
						doc.InDebugMode = false;
					}
				}));
		}

		private void Toolbar_StopProgram_Activate(object sender, EventArgs e)
		{
			try
			{
				// Any exception from stopping is caught and discarded, so the stop command never
				// shows an error.
				StopRunningProgram();
			}
			catch (Exception)
			{
			}
		}

		private void tbMessages_ButtonClick(object sender, ToolBarItemEventArgs e)
		{
		}

		private void tbClearMessages_Activate(object sender, EventArgs e)
		{
			ClearMessages();
		}

		private void Toolbar_Undo_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			if (ActiveDocument != null)
			{
				ActiveDocument.FillUndoMenu(Toolbar_Undo);
			}
		}

		private void Toolbar_Redo_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			if (ActiveDocument != null)
			{
				ActiveDocument.FillRedoMenu(Toolbar_Redo);
			}
		}

		private void EditMenu__BeforePopup(object sender, MenuPopupEventArgs e)
		{

		}

		private void DocumentManager_ShowControlContextMenu(object sender, ShowControlContextMenuEventArgs e)
		{
			// Ignores right-clicks while the main window is closing.
			if (windowClosing)
			{
				return;
			}
			// The first child control decides which menu is shown: source tabs get the file menu,
			// and all other tabs get the generic one.
			if (e.DockControl.Controls[0] is SourceDocument)
			{
				SourceDocument doc = (SourceDocument)e.DockControl.Controls[0];
				// The file name fills the format argument; for example, a document at
				// C:\work\game.txt labels the item "Save game.txt".
				saveToolStripMenuItem.Text = Localization.Localize("IDE", "SaveFile", "Save {0}", Path.GetFileName(doc.Filename));
				// Open Containing Folder is enabled only while the file's directory still exists
				// on disk.
				openContainingFolderToolStripMenuItem.Enabled = Directory.Exists(Path.GetDirectoryName(doc.Filename));
				mnuTabContext.Show(e.DockControl, e.Position);
			}
			else
			{
				mnuOtherTabContext.Show(e.DockControl, e.Position);
			}
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			SaveActiveDocument();
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			DockControl ctl = dockingManager.ActiveTabbedDocument;
			if (ctl != null)
			{
				ctl.Close();
			}
		}

		/// <summary>
		/// Asks to save only dirty source documents. When QuerySaveOnClose returns false the close
		/// is abandoned and the tab stays visible.
		/// </summary>
		private void CloseDocument(DockControl dock)
		{
			if (dock.Controls[0] is SourceDocument)
			{
				SourceDocument sd = (SourceDocument)dock.Controls[0];
				if (sd.IsDirty)
				{
					if (!sd.QuerySaveOnClose(true))
					{
						return;
					}
				}
			}
			// The tab is hidden at once, but Close is posted, so the real close runs after the
			// current event has finished.
			dock.Visible = false;
			dock.BeginInvoke(new MethodInvoker(() => { dock.Close(); }));
		}

		private void closeAllOtherDocumentsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
				// The window list is paused so it is not rebuilt after every close. It is
				// synchronized once after the loop, and the finally block unpauses it even if a
				// Close throws.
				windowList.Paused = true;
				DockControl ctlException = dockingManager.ActiveTabbedDocument;
				// The document array is taken before any tab closes, so closing tabs does not
				// change the sequence being looped over.
				DockControl[] docs = dockingManager.Documents;
				foreach (DockControl ctl in docs)
				{
					if (ctl != ctlException)
					{
						ctl.Close();
					}
				}
				windowList.Synchronize();
			}
			finally
			{
				windowList.Paused = false;
			}
		}

		private void openContainingFolderToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (ActiveDocument == null)
			{
				return;
			}
			string filename = ActiveDocument.Filename;
			string folder = System.IO.Path.GetDirectoryName(filename);
			NativeMethods.ShellOpen(folder);
		}

		/// <summary>
		/// Builds the File menu state just before it opens.
		/// </summary>
		private void FileMenu__BeforePopup(object sender, MenuPopupEventArgs e)
		{
			SourceDocument sd = ActiveDocument;
			if (sd == null)
			{
				// With no active document, Save As is hidden and package creation is disabled.
				FileMenu_SaveAs.Visible = false;
				FileMenu_CreatePackage.Enabled = false;
				return;
			}
			FileMenu_SaveAs.Text = Localization.Localize("IDE", "SaveAsNew", "Save &As New Program", Path.GetFileName(sd.Filename));
			FileMenu_SaveAs.Visible = true;

			// Packaging is allowed only while no debug thread exists.
			if (debugThread == null)
			{
				FileMenu_CreatePackage.Enabled = true;
			}
			else
			{
				FileMenu_CreatePackage.Enabled = false;
			}
		}

		private void FileMenu_Recent_BeforePopup(object sender, MenuPopupEventArgs e)
		{
			// The menu is rebuilt from the recent-file list each time it opens, and files that no
			// longer exist are left out.
			FileMenu_Recent.Items.Clear();
			foreach (string filename in mru.Files)
			{
				if (!File.Exists(filename))
				{
					continue;
				}
				string relativePath = ResolveRelativePath(filename);
				MenuButtonItem mruFileItem = new MenuButtonItem(relativePath);
				mruFileItem.Activate += new EventHandler(mruFileItem_Activate);
				// The menu shows a relative path, while Tag keeps the full path that
				// mruFileItem_Activate passes to OpenFile.
				mruFileItem.Tag = filename;
				mruFileItem.ToolTipText = relativePath;
				FileMenu_Recent.Items.Add(mruFileItem);
			}
		}

		private void mruFileItem_Activate(object sender, EventArgs e)
		{
			OpenFile((string)((MenuButtonItem)sender).Tag);
		}

		private void FileMenu_Recent_Activate(object sender, EventArgs e)
		{
			
		}

		private void tvwProgram_ItemDoubleClick(object sender, ItemDoubleClickEventArgs e)
		{
			if (selectedDocument == null)
			{
				return;
			}
			// Uses selectedDocument, not ActiveDocument, to place the selection at the clicked
			// line and column.
			selectedDocument.SelectNearestIdentifier(e.Line, e.Column);
		}

		private void DocumentManager_ControlRemoved(object sender, ControlEventArgs e)
		{

		}

		private void ViewToolwindow(DockControl window)
		{
			// Makes the window visible, opens it and then activates it, so a closed or hidden tool
			// window is brought to the front.
			window.Visible = true;
			window.Open();
			window.Activate();
		}

		private void ViewMenu_ProgramExplorer_Activate(object sender, EventArgs e)
		{
			ViewToolwindow(Toolwindow_ProgramExplorer);
		}

		private void ViewMenu_Files_Activate(object sender, EventArgs e)
		{
			ViewToolwindow(Toolwindow_Files);
		}

		private void ViewMenu_Messages_Activate(object sender, EventArgs e)
		{
			ViewToolwindow(dctOutput);
		}

		private void dctOutput_Enter(object sender, EventArgs e)
		{
			// Strips asterisks only from both ends of the tab text; for example, "Messages*"
			// becomes "Messages".
			dctOutput.TabText = dctOutput.TabText.Trim(new char[] { '*' });
		}

		private void bottomDockContainer_MouseHover(object sender, EventArgs e)
		{
		}

		private void txtUserNotes_LinkClicked(object sender, LinkClickedEventArgs e)
		{
		}

		private void FileMenu_New_Activate(object sender, EventArgs e)
		{
			NewFile();
		}

		private void FileMenu_SaveAll_Activate(object sender, EventArgs e)
		{
			SaveAllDocuments();
		}

		private void SaveAllDocuments()
		{
			DockControl[] docs = dockingManager.Documents;
			foreach (DockControl doc in docs)
			{
				// Only source documents with unsaved changes are saved. Browser tabs and clean
				// documents are skipped.
				if (doc.Controls[0] is SourceDocument)
				{
					SourceDocument sd = (SourceDocument)doc.Controls[0];
					if (sd.IsDirty)
					{
						sd.Save();
					}
				}
			}
		}

		private void FileMenu_SaveAs_Activate(object sender, EventArgs e)
		{
			ActiveDocument.SaveAsNewFile();
		}

		private void tbEditor_ButtonClick(object sender, ToolBarItemEventArgs e)
		{
		}

		private void Toolbar_Replace_Activate(object sender, EventArgs e)
		{
			ReplaceInActiveDocument();
		}

		private void HelpMenuSupport_Activate(object sender, EventArgs e)
		{
			TechSupport frm = new TechSupport();
			frm.ShowDialog(this);
		}

		private void FileMenu_Print_Activate(object sender, EventArgs e)
		{
			PrintActiveDocument();
		}

		private void PrintActiveDocument()
		{
			if (ActiveDocument != null)
			{
				ActiveDocument.PrintDocument();
			}
		}

		private void Toolbar_Print_Activate(object sender, EventArgs e)
		{
			PrintActiveDocument();
		}

		private void tbbRefreshProgramExplorer_Activate(object sender, EventArgs e)
		{
			if (ActiveDocument == null)
			{
				return;
			}
			// The document is reparsed first, and the explorer refresh is posted afterwards. The
			// lambda reads ActiveDocument and its ProgramStructure again when it runs.
			ActiveDocument.Reparse();
			this.BeginInvoke(new MethodInvoker(() =>
				{
					View_ProgramExplorer.DisplayStructure(ActiveDocument.ProgramStructure);
				}));
		}

		private void tbbRefreshFileExplorer_Activate(object sender, EventArgs e)
		{
			tvwFiles.RefreshTree();
		}

		private void HelpMenuAbout_Activate(object sender, EventArgs e)
		{
			About frm = new About();
			frm.ShowDialog(this);
		}


		private void IDE_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{

		}

		private void Toolbar_Find_Activate(object sender, EventArgs e)
		{
			FindInActiveDocument();
		}

		private void ViewMenu_Notes_Activate(object sender, EventArgs e)
		{
			ViewToolwindow(Toolwindow_Notes);
		}

		private void ViewMenu_Debug_Activate(object sender, EventArgs e)
		{
			ViewToolwindow(Toolwindow_Debug);
		}

		private void txtUserNotes_TextChanged(object sender, EventArgs e)
		{
			// Once the notes hold only whitespace, the selection formatting is reset so new text
			// starts plain: black, the messages font, 5-pixel side indents, left-aligned and
			// unbulleted.
			if (txtUserNotes.Text.Trim() == "")
			{
				txtUserNotes.SelectionColor = Color.Black;
				txtUserNotes.SelectionFont = txtMessages.Font;
				txtUserNotes.SelectionIndent = 5;
				txtUserNotes.SelectionRightIndent = 5;
				txtUserNotes.SelectionAlignment = HorizontalAlignment.Left;
				txtUserNotes.SelectionBullet = false;
				txtUserNotes.SelectionHangingIndent = 0;
			}
		}

		private void ViewMenu_ObjectBrowser_Activate(object sender, EventArgs e)
		{
			OpenObjectBrowser();
		}

		private NamespaceBrowser OpenObjectBrowser()
		{
			// Returns null when the license blocks the feature; the user has already been shown a
			// message.
			if (FeatureNotAllowed())
			{
				return null;
			}
			// Only one browser tab is kept. An existing one is activated and returned instead of
			// creating a second.
			foreach (DockControl ctl in dockingManager.Documents)
			{
				if (ctl.Controls[0] is NamespaceBrowser)
				{
					ctl.Activate();
					return (NamespaceBrowser)ctl.Controls[0];
				}
			}
			NamespaceBrowser browser = new NamespaceBrowser();
			TabbedDocument dctObjectBrowser = new TabbedDocument(dockingManager, browser, "Class Library Browser");
			dctObjectBrowser.Padding = new Padding(3);

			dctObjectBrowser.Open(WindowOpenMethod.OnScreenActivate);
			browser.Focus();


			return browser;
		}

		private void buttonItem1_Activate(object sender, EventArgs e)
		{
			// Copies the selected text if there is any. Otherwise the whole message log is copied,
			// with \n turned into \r\n in the plain-text form.
			if (txtMessages.SelectionLength > 0)
			{
				txtMessages.Copy();
			}
			else
			{
				Clipboard.SetData(DataFormats.Rtf, txtMessages.Rtf);
				Clipboard.SetData(DataFormats.Text, txtMessages.Text.Replace("\n", "\r\n"));
			}
		}

		private void ViewMenu_CSharp_Activate(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Same reuse-or-create pattern as OpenObjectBrowser, without a license check.
		/// </summary>
		private ImageBrowser OpenImageBrowser()
		{
			foreach (DockControl ctl in dockingManager.Documents)
			{
				if (ctl.Controls[0] is ImageBrowser)
				{
					ctl.Activate();
					return (ImageBrowser)ctl.Controls[0];
				}
			}
			ImageBrowser imageBrowser = new ImageBrowser();
			TabbedDocument dctResources = new TabbedDocument(dockingManager, imageBrowser, "Picture Browser");
			dctResources.Padding = new Padding(3);

			dctResources.Open(WindowOpenMethod.OnScreenActivate);
			imageBrowser.Focus();
			return imageBrowser;
		}

		private void ViewMenu_Images_Activate(object sender, EventArgs e)
		{
			OpenImageBrowser();
		}

		private void FileMenu_RunProgram_Activate(object sender, EventArgs e)
		{
			RunProgram(true);
		}

		private void lvwReferences_ItemActivate(object sender, EventArgs e)
		{
			// Each list item's Tag holds the FindReferencesItem whose file and line are opened
			// here.
			ListViewItem item = View_References.SelectedItems[0];
			FindReferencesItem match = (FindReferencesItem)item.Tag;
			SourceDocument doc = OpenFile(match.Filename);
			doc.SelectLine(match.LineNumber);
		}

		private void dockingManager_DockControlClosing(object sender, DockControlClosingEventArgs e)
		{
			// Moves focus only while the main window is the active window: to the active document
			// if there is one, otherwise to the form. The close itself is not cancelled.
			if (!NativeMethods.IsWindowActive(Handle))
			{
				return;
			}
			if (ActiveDocument != null)
			{
				ActiveDocument.Focus();
				return;
			}
			Focus();
		}

		private void bottomDockContainer_DockingFinished(object sender, EventArgs e)
		{

		}

		private void dctReferences_DockSituationChanged(object sender, EventArgs e)
		{
		}

		protected override void OnMove(EventArgs e)
		{
			if (ActiveDocument != null)
			{
				// Editor popups are closed before the base move handling runs.
				ActiveDocument.CloseEditorPopups();
			}
			base.OnMove(e);
		}

		private void CodeMenu_Run_Activate(object sender, EventArgs e)
		{
			Toolbar_RunProgram_Activate(sender, e);
		}

		private void CodeMenu_Stop_Activate(object sender, EventArgs e)
		{
			Toolbar_StopProgram_Activate(sender, e);
		}


		private void CodeMenu_StepIn_Activate(object sender, EventArgs e)
		{
			Toolbar_StepInto_Activate(sender, e);
		}

		private void CodeMenu_StepOver_Activate(object sender, EventArgs e)
		{
			Toolbar_StepOver_Activate(sender, e);
		}

		private void CodeMenu_StepOut_Activate(object sender, EventArgs e)
		{
			Toolbar_StepOut_Activate(sender, e);
		}

		private void CodeMenu_Comment_Activate(object sender, EventArgs e)
		{
			Toolbar_Comment_Activate(sender, e);
		}

		private void CodeMenu_Uncomment_Activate(object sender, EventArgs e)
		{
			Toolbar_Uncomment_Activate(sender, e);
		}

		private void CodeMenu_Unindent_Activate(object sender, EventArgs e)
		{
			Toolbar_DecreaseIndent_Activate(sender, e);
		}

		private void CodeMenu_Indent_Activate(object sender, EventArgs e)
		{
			Toolbar_IncreaseIndent_Activate(sender, e);
		}

		private void CodeMenu_ToggleBookmark_Activate(object sender, EventArgs e)
		{
			Toolbar_ToggleBookmark_Activate(sender, e);
		}

		private void CodeMenu_NextBookmark_Activate(object sender, EventArgs e)
		{
			Toolbar_NextBookmark_Activate(sender, e);
		}

		private void mnuPreviousBookmark_Activate(object sender, EventArgs e)
		{
			Toolbar_PreviousBookmark_Activate(sender, e);
		}

		private void mnuClearBookmarks_Activate(object sender, EventArgs e)
		{
			Toolbar_ClearAllBookmarks_Activate(sender, e);
		}

		private void tvwFiles_FileSelected(object sender, string Filename)
		{
			// The selected path is kept in the button's Tag, which tbbOpenFolder_Activate reads
			// later.
			tbbOpenFolder.Tag = Filename;
			tbbOpenFolder.Enabled = true;
			tbbOpenFolder.ToolTipText = "Open folder " + Filename;
		}

		private void tbbOpenFolder_Activate(object sender, EventArgs e)
		{
			// Posted so the form focuses and activates itself before the shell opens the folder.
			// Any failure is discarded, including when no path has been stored yet.
			this.BeginInvoke(new MethodInvoker(() =>
			{
				try
				{
					this.Focus();
					Activate();
					NativeMethods.ShellOpen(tbbOpenFolder.Tag.ToString());
				}
				catch
				{
				}
			}));
		}

		private void HelpMenuWebsite_Activate(object sender, EventArgs e)
		{
			NativeMethods.ShellOpen("http://www.velrenor.example");
		}

		private void mnuWindowCloseAll_Activate(object sender, EventArgs e)
		{
			try
			{
				// Same pause, close and synchronize pattern as closing all other documents, but no
				// tab is kept.
				windowList.Paused = true;
				DockControl[] docs = dockingManager.Documents;
				foreach (DockControl ctl in docs)
				{
					ctl.Close();
				}
				windowList.Synchronize();
			}
			finally
			{
				windowList.Paused = false;
			}
		}

		private void CodeMenu_Compile_Activate(object sender, EventArgs e)
		{
			if (ActiveDocument != null)
			{
				ActiveDocument.CompileProgram();
			}
		}

		private void mnuRunNoDebug_Activate(object sender, EventArgs e)
		{
			if (ActiveDocument != null)
			{
				// Runs without debugging, and only when a document is active.
				RunProgram(false);
			}
		}

		private void pnlErrors_RefreshErrors(object sender, EventArgs e)
		{
			if (ActiveDocument != null)
			{
				ActiveDocument.Reparse();
			}
		}



		private void mnuOtherTabContextClose_Click(object sender, EventArgs e)
		{
			DockControl ctl = dockingManager.ActiveTabbedDocument;
			if (ctl != null)
			{
				ctl.Close();
			}
		}

		private void FileMenu_CreatePackage_Activate(object sender, EventArgs e)
		{
			// The gates run in this order: license, active document, then no running debug
			// session. Each one returns silently except the license check, which shows its own
			// message.
			if (FeatureNotAllowed())
			{
				return;
			}

			if (ActiveDocument == null)
			{
				return;
			}
			if (debugThread != null)
			{
				return;
			}
			ClearMessages();
			ViewToolwindow(dctOutput);
			CompiledFiles result = ActiveDocument.CompileProgram();
			// A null result or an empty PrimaryExecutable counts as a failed compile. The handler
			// beeps, reports the failure and shows the errors window.
			if (result == null || result.PrimaryExecutable == "")
			{
				System.Media.SystemSounds.Beep.Play();
				OutputMessageService.Instance.Send("The program contains errors");
				ViewToolwindow(dctErrors);
				return;
			}

			// Paths are made relative and the document is saved before the package wizard receives
			// the compiled files.
			result.MakeRelativePaths();
			ActiveDocument.Save();
			PackageWizard.CreatePackage(result, this);
		}

		/// <summary>
		/// Returns true when the feature is blocked, after showing a localized message. For the
		/// full version it returns false without any message.
		/// </summary>
		private bool FeatureNotAllowed()	
		{
			if(Licensing.IsFullVersion)
			{
				return false;
			}
			string featNotEnabledMsg = Localization.Localize("IDE","FeatureNotEnabled","This feature is only enabled in a registered full version of the program");
			string featNotEnabledHead = Localization.Localize("IDE","FeatureNotEnabledTitle","Feature not enabled");
			MessageBox.Show(featNotEnabledMsg, featNotEnabledHead);
			return true;	
		}

		# region Find In Files block

		private void FindInFiles(FindInFilesMessage msg)
		{
			// Searches the folders listed in the file tree for the message's text and rebuilds the
			// result list from scratch.
			ViewToolwindow(dctOutput);
			List<string> folders = tvwFiles.GetFolders();
			FindInFilesDialog findInFiles = new FindInFilesDialog();
			findInFiles.SearchFolders = folders;
			findInFiles.FindInFiles(msg.SearchText);
			lvwFindInFiles.Items.Clear();
			for (int i = 0; i < findInFiles.Results.Count; i++)
			{
				FindInFilesResult match = findInFiles.Results[i];
				ListViewItem li = new ListViewItem(Path.GetFileName(match.Filename));
				// LineNumber is zero based; the list shows line numbers from one, as References does.
				li.SubItems.Add((match.LineNumber + 1).ToString());
				li.SubItems.Add(match.Text);
				li.ToolTipText = match.Filename;
				// The result is stored in Tag, which lvwFindInFiles_ItemActivate checks and uses
				// to open the file and line.
				li.Tag = match;
				lvwFindInFiles.Items.Add(li);
			}
			ViewToolwindow(Toolwindow_FindInFiles);
		}

		#endregion

		private void HelpMenu_Tutorial_Activate(object sender, EventArgs e)
		{
			// Looks for the tutorial in the install folder first, so a missing file gives a
			// localized message instead of a shell error.
			string pdfPath = Path.Combine(Application.StartupPath, "BeginningProgrammingWithVelrenor.pdf");
			if (!File.Exists(pdfPath))
			{
				MessageBox.Show(Localization.Localize("IDE", "TutorialNotFound", "The tutorial does not exist in the application install folder"), "Velrenor");
				return;
			}
			try
			{
				// Shell failures are logged and then reported to the user.
				NativeMethods.ShellOpen(pdfPath);
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
				MessageBox.Show("There was an error displaying the document.   Please check to make sure that the free Adobe Acrobat Reader is properly installed on this machine", Application.ProductName);
			}
		}

        private void HelpMenu_UserGuide_Activate(object sender, EventArgs e)
        {
            try
            {
                // Opens the online guide through the shell; failures are logged and reported.
                NativeMethods.ShellOpen("http://velrenor.example/velrenorhelp.htm");
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
                MessageBox.Show("There was an error displaying the document.", Application.ProductName);
            }
        }

		private void HelpMenu_CHMHelp_Activate(object sender, EventArgs e)
		{
			// The help file is looked up in a subfolder of the application's startup folder.
			string helpPath = Path.Combine(Application.StartupPath, "CHM_Help_2pt5\\VelrenorHelp.chm");
			if (!File.Exists(helpPath))
			{
				MessageBox.Show(Localization.Localize("IDE", "chmHelpNotFound", "The Velrenor Help file does not exist in the application install folder"), "Velrenor");
				return;
			}
			try
			{
				NativeMethods.ShellOpen(helpPath);
			}
			catch (Exception ex)
			{
				Logging.LogError(ex);
				MessageBox.Show("There was an error displaying the document.", Application.ProductName);
			}
		}

		private void lvwFindInFiles_ItemActivate(object sender, EventArgs e)
		{
			// Acts only on a single selected item whose Tag is a search result.
			if (lvwFindInFiles.SelectedItems.Count != 1)
			{
				return;
			}
			ListViewItem li = lvwFindInFiles.SelectedItems[0];
			if (!(li.Tag is FindInFilesResult))
			{
				return;
			}
			FindInFilesResult match = (FindInFilesResult)li.Tag;
			SourceDocument document = OpenFile(match.Filename);
			// Refreshes the document and handles pending messages so it is painted before the line
			// is selected.
			document.Refresh();
			Application.DoEvents();
			// Queue this up instead of adding a big delay where you go to the file/line:
			this.BeginInvoke(new MethodInvoker(() =>
				{
					Thread.Sleep(100);
					// The stored zero-based LineNumber is passed unchanged; only the displayed
					// list column adds one.
					document.SelectLine(match.LineNumber);
				}));
		}

		private void mnuViewAdvanced_Activate(object sender, EventArgs e)
		{
			// Flips the check mark first, so the new checked state is what ToggleAdvancedView
			// receives.
			mnuViewAdvanced.Checked = !mnuViewAdvanced.Checked;
			ToggleAdvancedView(mnuViewAdvanced.Checked);
		}

		private void ToggleAdvancedView(bool advanced)
		{
			// Returns early when the requested mode is already shown, so tool windows are not
			// closed or reopened a second time.
			if (advanced == areAdvancedOptionsShown)
			{
				return;
			}
			areAdvancedOptionsShown = advanced;

			// Toolbar items
			Toolbar_ToggleBookmark.Visible = advanced;
			Toolbar_NextBookmark.Visible = advanced;
			Toolbar_PreviousBookmark.Visible = advanced;
			Toolbar_ClearAllBookmarks.Visible = advanced;
			CodeMenu_ToggleBookmark.Visible = advanced;
			CodeMenu_NextBookmark.Visible = advanced;
			CodeMenu_PreviousBookmark.Visible = advanced;
			CodeMenu_ClearBookmarks.Visible = advanced;
			Toolbar_Comment.Visible = advanced;
			Toolbar_Uncomment.Visible = advanced;
			CodeMenu_Comment.Visible = advanced;
			CodeMenu_Uncomment.Visible = advanced;
			Toolbar_IncreaseIndent.Visible = advanced;
			Toolbar_DecreaseIndent.Visible = advanced;
			CodeMenu_Indent.Visible = advanced;
			CodeMenu_Unindent.Visible = advanced;

			// View menu
			ViewMenu_Debug.Visible = advanced;
			ViewMenu_Messages.Visible = advanced;
			ViewMenu_Notes.Visible = advanced;
			// The object browser item stays visible in both modes.
			ViewMenu_ObjectBrowser.Visible = true;

			// File menu
			FileMenu_CreatePackage.Visible = advanced;

			// Tool Windows
			if (!advanced)
			{
				// Leaving advanced mode closes these five tool windows, and entering it opens the
				// same five docked. Program Explorer, Files and the errors window are left alone.
				Toolwindow_Debug.Close();
				Toolwindow_References.Close();
				Toolwindow_Notes.Close();
				Toolwindow_FindInFiles.Close();
				dctOutput.Close();
			}
			else
			{

				Toolwindow_Debug.OpenDocked();
				Toolwindow_References.OpenDocked();
				Toolwindow_Notes.OpenDocked();
				Toolwindow_FindInFiles.OpenDocked();
				dctOutput.OpenDocked();

			}

		}

		private void dctErrors_Closing(object sender, DockControlClosingEventArgs e)
		{
		}

		private void mnuHelpRegister_Activate(object sender, EventArgs e)
		{
			Licensing.ShowRegistration(this, true);
			// Refreshes the shown license type after the registration dialog closes.
			DisplayLicenseType();
		}

		private void mnuHelpRemoveRegistration_Activate(object sender, EventArgs e)
		{
			string removeRegMsg = Localization.Localize("IDE", "RemoveRegistrationWarning", "WARNING!  This menu option is intended to allow upgrading Velrenor to a full license.\r\nUsing it will remove any current License information.\r\nDo you have an upgrade license ready to use?");
			// A localized string may contain literal backslash-r and backslash-n sequences. They
			// are turned into real line breaks here; the default text already has real ones.
			removeRegMsg = removeRegMsg.Replace("\\r", "\r");
			removeRegMsg = removeRegMsg.Replace("\\n", "\n");
			if (MessageBox.Show(removeRegMsg, Application.ProductName, MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				// On Yes, the registration is removed, the user is told the program will close,
				// and the main form is closed.
				Licensing.RemoveRegistration();
				string progClosing = Localization.Localize("IDE", "ProgramClosing", "Velrenor will now close");
				MessageBox.Show(progClosing, Application.ProductName);
				Close();
			}
		}

		private void mnuHelpRegisterNow_Activate(object sender, EventArgs e)
		{
			string buyURL = "";
			RegData rd = new RegData();
			// Asks the registration data for a purchase link. An empty or whitespace-only result
			// falls back to PurchaseSite.
			buyURL = rd.RegGetBuyURL("The Velrenor Company", "Velrenor Standard Trial", "0");
			if (buyURL.Trim() == "")
				NativeMethods.ShellOpen(PurchaseSite);
			else
				NativeMethods.ShellOpen(buyURL);
		}
	}
}
