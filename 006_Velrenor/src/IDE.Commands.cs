/*
 * Wires the main window's event handling and command handlers. At load it subscribes to the
 * message and output services and to the docking manager, then records which toolbar buttons count
 * as debug controls. Service events may come from other threads, so their handlers hand work to
 * the UI thread with BeginInvoke, where it is dispatched by message type to code that updates tab
 * captions, undo/redo buttons, the program explorer and the error panel. Changing the active tab
 * recomputes which menus and toolbar items are enabled, then copies those toolbar states into the
 * Code menu. Files come in through OpenFile, which reuses an existing tab or defers opening a new
 * one to the message loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.IO;
using System.CodeDom;
using System.Diagnostics;
using System.Timers;

using ActiproSoftware.SyntaxEditor;
using TD.SandBar;
using Velrenor;
using Velrenor.Messages;
using Velrenor.HelperClasses;


namespace Velrenor
{
    internal partial class IDE
    {
        /// <summary>
        /// Runs once when the form loads. It localizes the form, attaches all service and docking
        /// handlers, restores the saved layout and sets up the notes, locals and message controls.
        /// </summary>
        private void IDE_Load(object sender, EventArgs e)
        {
            // In the designer none of the runtime setup runs, so no service handlers are attached
            // there.
            if (DesignMode || Globals.InDesignMode())
                return;

            LocalizeForm();

            // Lets queued window messages be processed after localization, before any handlers are
            // attached.
            Application.DoEvents();

            // The handlers attached here do their own marshalling with BeginInvoke, so the
            // services may raise these events from any thread.
            MessageService.Instance.MessageSent += new MessageService.MessageEventHandler(MessageService_MessageSent);
            OutputMessageService.Instance.OutputMessageSent += new OutputMessageService.OutputMessageHandler(OutputMessageService_OutputMessageSent);
            OutputMessageService.Instance.RequestFocus += new EventHandler(OutputMessageService_RequestFocus);
            dockingManager.ActiveTabbedDocumentChanged += new EventHandler(Manager_ActiveTabbedDocumentChanged);
            dockingManager.DockControlClosing += new TD.SandDock.DockControlClosingEventHandler(Manager_DockControlClosing);
            dockingManager.DockingFinished += new EventHandler(dockingManager_DockingFinished);

            // Only dock controls that exist at load time get this handler. It returns focus to the
            // editor when an auto-hide popup closes.
            foreach (TD.SandDock.DockControl dockControl in dockingManager.GetDockControls())
                dockControl.AutoHidePopupClosed += new EventHandler(Toolwindow_AutoHidePopupClosed);

            // Manager_ActiveTabbedDocumentChanged uses this list to enable these five buttons only
            // while the selected document is in debug mode, whatever else is open.
            debugButtons = new List<ToolbarItemBase>(new ToolbarItemBase[] 
                { 
                    Toolbar_StopProgram, 
                    Toolbar_PauseProgram, 
                    Toolbar_StepInto, 
                    Toolbar_StepOut, 
                    Toolbar_StepOver
                });

            RestorePreviousLayout();

            // Make the output window the active window
            dctOutput.Activate();

            // These indents apply at the insertion point of the notes box, so text typed from the
            // start gets a 5-pixel margin on each side.
            txtUserNotes.SelectionRightIndent = 5;
            txtUserNotes.SelectionIndent = 5;

            // The locals view gets three columns: name, value and type. Node paths in it are
            // joined with "/".
            View_Locals.Columns.Add("Variable").Width = 150;
            View_Locals.Columns.Add("Value").Width = 100;
            View_Locals.Columns.Add("Data Type").Width = 150;
            View_Locals.PathSeparator = "/";

            // Called once here so the Code menu matches the toolbar before any document is
            // activated.
            UpdateCodeMenu();

            txtMessages.LinkClicked += new LinkClickedEventHandler(txtMessages_LinkClicked);
        }

        /// <summary>
        /// Opens the clicked link text through the shell. A failure is logged rather than shown, so
        /// a bad link cannot throw out of the click handler.
        /// </summary>
        void txtMessages_LinkClicked(object sender, LinkClickedEventArgs e)
        {
            try
            {
                NativeMethods.ShellOpen(e.LinkText);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }

        /// <summary>
        /// Handles the MessageSent event of the MessageService control.
        /// </summary>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        void MessageService_MessageSent(MessageEventArgs e)
        {
            // BeginInvoke returns at once and queues the dispatch on the UI thread. The sending
            // thread is not blocked, and the handlers can safely touch controls.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                DispatchMessage(e);
            });
        }

        /// <summary>
        /// Dispatches the message.
        /// </summary>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        private void DispatchMessage(MessageEventArgs e)
        {
            // Tests the message against each known type in turn and calls the matching handler. A
            // message of any other type is ignored. Exceptions are logged so they don't escape the
            // queued UI callback.
            try
            {
                if (e is FindInFilesMessage)
                    FindInFiles((FindInFilesMessage)e);
                else if (e is FileSavedMessage)
                    DocumentFileSaved((FileSavedMessage)e);
                else if (e is FilenameChangedMessage)
                    DocumentFilenameChanged((FilenameChangedMessage)e);
                else if (e is DirtyChangedMessage)
                    DocumentDirtyChanged((DirtyChangedMessage)e);
                else if (e is UndoRedoStateMessage)
                    ShowDocumentUndoRedoState((UndoRedoStateMessage)e);
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }

        void Toolwindow_AutoHidePopupClosed(object sender, EventArgs e)
        {
            // Focus goes back to the active editor if there is one, otherwise to the form itself.
            if (ActiveDocument != null)
                ActiveDocument.Focus();
            else
                Focus();
        }

        void dockingManager_DockingFinished(object sender, EventArgs e)
        {
        }

        void OutputMessageService_RequestFocus(object sender, EventArgs e)
        {
            // Showing the output tool window is queued to the UI thread, because the request may
            // come from another thread.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                ViewToolwindow(dctOutput);
            });
        }

        /// <summary>
        /// Runs for every dock control that is about to close. For a source document it may ask to
        /// stop debugging and then to save, and it cancels the close if the user declines either.
        /// When the close goes ahead, the control is hidden.
        /// </summary>
        void Manager_DockControlClosing(object sender, TD.SandDock.DockControlClosingEventArgs e)
        {
            // Returns without prompting and without hiding the control while the form is being
            // torn down before creation, or while the form is hidden.
            if ((windowClosing && !this.Created) || !this.Visible)
                return;

            // Give user a chance to save document changes
            if (e.DockControl.Controls[0] is SourceDocument)
            {
                // The tab and editor are repainted first, so they are drawn before any modal
                // dialog appears over them.
                e.DockControl.Refresh();

                SourceDocument document = (SourceDocument)e.DockControl.Controls[0];
                document.Refresh();

                // Check if this is the running program (i.e. user has opened another source file while the currently running program is still active)
                if (debugThread != null && document.Filename == debugProgram)
                {
                    // If the user declines to stop debugging, a command is queued that brings the
                    // running application back to the front, and the close is cancelled. The queue
                    // is only touched under its own lock.
                    DialogResult dlgResult = MessageBox.Show(Localization.Localize("IDE", "QueryStopDebugging", "Do you want to stop debugging?"), "Velrenor", MessageBoxButtons.YesNo);
                    if (dlgResult != DialogResult.Yes)
                    {
                        lock (pendingCommands)
                            pendingCommands.Enqueue(delegate() { debugger.ActivateApplication(); });
                        e.Cancel = true;
                        return;
                    }

                    // Stops the program, then waits up to 1000 ms for the debug thread to end
                    // before aborting it.
                    StopRunningProgram();

                    // wait for debugger thread to exit
                    if (!debugThread.Join(1000))
                        debugThread.Abort();
                }

                // QuerySaveOnClose gives the user the chance to save. A false result cancels the
                // close.
                e.Cancel = !document.QuerySaveOnClose(true);
            }
            // Also reached for dock controls that don't hold a source document. Those are simply
            // hidden.
            if (!e.Cancel)
                e.DockControl.Visible = false;
        }

        /// <summary>
        /// Recomputes every document-dependent menu, toolbar and panel state for the newly active
        /// tab. Undo and Redo are switched off first, so they stay off on the windowClosing early
        /// return or when no source document is active.
        /// </summary>
        void Manager_ActiveTabbedDocumentChanged(object sender, EventArgs e)
        {
            try
            {
                Toolbar_Undo.Enabled = false;
                Toolbar_Redo.Enabled = false;

                if (windowClosing)
                    return;

                // The previous document is marked inactive before the new one is chosen, so at
                // most one document is active at a time.
                if (selectedDocument != null)
                    selectedDocument.IsActive = false;

                // Only the tab's first child control is checked. A tab whose first child isn't a
                // SourceDocument counts as no selection.
                TD.SandDock.DockControl document = dockingManager.ActiveTabbedDocument;
                if (document == null)
                    selectedDocument = null;
                else if (document.Controls[0] is SourceDocument)
                {
                    selectedDocument = (SourceDocument)document.Controls[0];
                    selectedDocument.IsActive = true;

                    // tell the form that undo/redo may have changed
                    Toolbar_Undo.Enabled = selectedDocument.CanUndo;
                    Toolbar_Redo.Enabled = selectedDocument.CanRedo;

                    // The tooltip gets the path from ResolveRelativePath, and the caption gets
                    // only the file name. For example, a dirty Game.kpl shows as "Game.kpl*".
                    document.ToolTipText = ResolveRelativePath(selectedDocument.Filename);
                    document.TabText = Path.GetFileName(selectedDocument.Filename);

                    if (ActiveDocument.IsDirty)
                        document.TabText += "*";
                }
                else
                    selectedDocument = null;

                if (selectedDocument != null)
                {
                    // The delegate reads the selectedDocument field when it runs, not when it is
                    // queued. If another tab becomes active in between, that tab's structure is
                    // shown instead.
                    this.BeginInvoke((MethodInvoker)delegate()
                    { 
                        View_ProgramExplorer.DisplayStructure(selectedDocument.ProgramStructure);
                    });  
                    string documentPath = Path.GetDirectoryName(selectedDocument.Filename);
                }
                else
                    View_ProgramExplorer.Clear();

                // When selectedDocument is null, this disables both undo and redo.
                ShowDocumentUndoRedoState(new UndoRedoStateMessage(selectedDocument));

                // Only a .kpl source document counts as open, compared case-insensitively. For
                // example, with notes.txt active, Save, Print and Run are disabled, but Save As
                // stays enabled because a source document is selected.
                bool anythingOpen = selectedDocument != null;

                if (anythingOpen)
                {
                    string extension = Path.GetExtension(ActiveDocument.Filename);
                    anythingOpen = string.Compare(extension, ".kpl", true) == 0;
                }

                // Update buttons
                FileMenu_Save.Enabled = anythingOpen;
                FileMenu_SaveAll.Enabled = anythingOpen;
                FileMenu_SaveAs.Enabled = (selectedDocument != null);
                FileMenu_Print.Enabled = anythingOpen;
                // When the trial has expired, the Edit menu stays disabled whatever is open.
                EditMenu.Enabled = Licensing.IsTrialExpired ? false : anythingOpen;

                Toolbar_RunProgram.Enabled = anythingOpen;
                FileMenu_RunProgram.Enabled = anythingOpen;
                FileMenu_CreatePackage.Enabled = anythingOpen;

                // Window and Close depend on any open document tab, including ones that aren't
                // .kpl files.
                WindowMenu.Enabled = dockingManager.Documents.Length > 0;
                FileMenu_Close.Enabled = dockingManager.Documents.Length > 0;

                if (!anythingOpen)
                    pnlErrors.Clear();
                else
                    UpdateErrorInformation(selectedDocument);

                // Undo and Redo keep the values set above. Open and New keep their current state.
                // Every other item first gets anythingOpen; then the debug buttons are overridden
                // by inDebugMode, and Run is set only when a file is open and not debugging. For
                // example, a .kpl file in debug mode ends with Run off and Stop and Step on.
                bool inDebugMode = selectedDocument != null ? selectedDocument.InDebugMode : false;
                foreach (ToolbarItemBase toolbarItem in tbEditor.Items)
                {
                    if (toolbarItem == Toolbar_Undo || toolbarItem == Toolbar_Redo)
                        continue;

                    if (toolbarItem != Toolbar_OpenExisting && toolbarItem != Toolbar_NewProgram)
                        toolbarItem.Enabled = anythingOpen;

                    if (debugButtons.Contains(toolbarItem))
                        toolbarItem.Enabled = inDebugMode;
                    else if (toolbarItem == Toolbar_RunProgram)
                        toolbarItem.Enabled = anythingOpen && !inDebugMode;
                }

                // Must run after the toolbar loop, because it copies the toolbar's enabled states.
                UpdateCodeMenu();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }

        /// <summary>
        /// Updates the code menu to mirror the buttons in the code ribbon
        /// </summary>
        private void UpdateCodeMenu()
        {
            // Copies each Enabled flag from its toolbar twin, for example Indent from
            // IncreaseIndent and Unindent from DecreaseIndent. Call it after any change to those
            // toolbar items, or the menu will lag behind.
            CodeMenu_ClearBookmarks.Enabled = Toolbar_ClearAllBookmarks.Enabled;
            CodeMenu_Comment.Enabled = Toolbar_Comment.Enabled; 
            CodeMenu_Indent.Enabled = Toolbar_IncreaseIndent.Enabled;
            CodeMenu_PreviousBookmark.Enabled = Toolbar_PreviousBookmark.Enabled;
            CodeMenu_NextBookmark.Enabled = Toolbar_NextBookmark.Enabled;
            CodeMenu_Run.Enabled = Toolbar_RunProgram.Enabled;
            CodeMenu_StepIn.Enabled = Toolbar_StepInto.Enabled;
            CodeMenu_StepOut.Enabled = Toolbar_StepOut.Enabled;
            CodeMenu_StepOver.Enabled = Toolbar_StepOver.Enabled;
            CodeMenu_Stop.Enabled = Toolbar_StopProgram.Enabled;
            CodeMenu_ToggleBookmark.Enabled = Toolbar_ToggleBookmark.Enabled;
            CodeMenu_Uncomment.Enabled = Toolbar_Uncomment.Enabled;
            CodeMenu_Unindent.Enabled = Toolbar_DecreaseIndent.Enabled;        
        }

        /// <summary>
        /// Gives feedback during a drag operation
        /// </summary>
        /// <param name="e"></param>
        private void GiveDragFeedback(DragEventArgs e)
        {
            // Allows a Copy effect only when at least one path is dropped and every path ends in
            // .kpl. For example, two .kpl files plus one .txt gives a count of 2 against a length
            // of 3, so the effect is None.
            bool dragContainsValidItems = false;

            // Determine whether file data exists in the drop data. If it does not then
            // the operation should be ignored.
            try
            {
                // The false argument asks for the file list without format conversion.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);
                    int validFileCount = 0;
                    foreach (string filePath in files)
                    {
                        // Check they are .kpl
                        if (Path.GetExtension(filePath).ToLower() == ".kpl")
                            validFileCount++;
                    }

                    if (validFileCount > 0 && validFileCount == files.Length)
                        dragContainsValidItems = true;
                }
            }
            catch (Exception)
            {
            }

            if (dragContainsValidItems)
                e.Effect = DragDropEffects.Copy;
            else
                e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Handles the DragOver event of the IDE control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
        private void IDE_DragOver(object sender, DragEventArgs e)
        {
            // Recomputed on every move, so the effect stays set while the cursor is over the form.
            GiveDragFeedback(e);
        }

        /// <summary>
        /// Handles the DragEnter event of the IDE control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
        private void IDE_DragEnter(object sender, DragEventArgs e)
        {
            // Sets the effect when the drag first enters. DragOver keeps it current afterwards.
            GiveDragFeedback(e);
        }

        /// <summary>
        /// Handles the DragDrop event of the IDE control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.DragEventArgs"/> instance containing the event data.</param>
        private void IDE_DragDrop(object sender, DragEventArgs e)
        {
            // Also attached to each editor's FileDropped event in AttachDocumentEvents, so drops
            // on an editor arrive here too. Unlike the drag feedback, non-.kpl paths are skipped
            // one by one instead of rejecting the whole drop. An exception stops the remaining
            // files without any message.
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    string[] files = (string[])e.Data.GetData(DataFormats.FileDrop, false);

                    foreach (string filePath in files)
                    {
                        // Check they are .kpl
                        if (Path.GetExtension(filePath).ToLower() == ".kpl")
                            OpenFile(filePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles the OutputMessageSent event of the OutputMessageService.
        /// </summary>
        /// <param name="Text">The message text.</param>
        void OutputMessageService_OutputMessageSent(string Text)
        {
            // Messages that arrive before the form is created, or while it is hidden, are dropped.
            if (!this.Created || !this.Visible)
                return;

            lock (outputMessages)
            {
                // Each enqueue is paired with one queued DequeueOutputMessage call, which removes
                // one item. Messages are shown one per call, in the order they were sent.
                outputMessages.Enqueue(Text);
                this.BeginInvoke((MethodInvoker)DequeueOutputMessage);
            }
        }

        /// <summary>
        /// Dequeues the output message.
        /// </summary>
        private void DequeueOutputMessage()
        {
            try
            {
                string outputText;

                lock (outputMessages)
                {             
                    // The count check keeps a queued call from failing if the queue is already
                    // empty. The lock is held while ShowMessage runs, so the sending thread waits
                    // rather than changing the queue mid-display.
                    if (outputMessages.Count > 0)
                    {
                        outputText = outputMessages.Dequeue();
                        ShowMessage(outputText);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }
        }

        /// <summary>
        /// Opens the file.
        /// </summary>
        /// <param name="Filename">The filename.</param>
        /// <returns></returns>
        internal SourceDocument OpenFile(string Filename)
        {
            // Add file to MRU list
            if (isSetupComplete)
                mru.Add(Filename);

            // See if it is already open
            foreach (TD.SandDock.DockControl dockControl in dockingManager.Documents)
            {
                // Tabs with no child control are skipped, so the Controls[0] check below can't go
                // out of range.
                if (dockControl.Controls.Count == 0)
                    continue;

                if (dockControl.Controls[0] is SourceDocument)
                {
                    SourceDocument doc = (SourceDocument)dockControl.Controls[0];

                    // A zero result from Globals.Compare is taken to mean the same file. That tab
                    // is brought forward and no second copy is opened.
                    if (Globals.Compare(doc.Filename, Filename) == 0)
                    {
                        dockControl.Activate();
                        dockControl.Select();
                        return doc;
                    }
                }
            }

            // Open the file
            if (!File.Exists(Filename))
                return null;

            // Add document to the dock view
            SourceDocument document = new SourceDocument();
            document.Dock = DockStyle.Fill;

            // Handlers are attached before the document is shown or loaded, so the events it
            // raises while loading are already handled.
            AttachDocumentEvents(document);

            TD.SandDock.TabbedDocument newDocument = new TD.SandDock.TabbedDocument();
            newDocument.Controls.Add(document);
            newDocument.Padding = new Padding(3);
            newDocument.Size = DocumentManager.Size;
            newDocument.Text = ResolveRelativePath(Filename);
            newDocument.TabText = newDocument.Text;
            newDocument.Manager = dockingManager;
            // Closing the tab disposes it and the editor inside it.
            newDocument.CloseAction = TD.SandDock.DockControlCloseAction.Dispose;

            // Opening the tab and loading the file are queued to the message loop. The document
            // returned below has not loaded its text yet.
            this.BeginInvoke((MethodInvoker)delegate()
            {
                newDocument.Open(TD.SandDock.WindowOpenMethod.OnScreenActivate);
                document.OpenFile(Filename);
                document.Focus();
            });        
             
            return document;
        }

        /// <summary>
        /// Attaches the document events.
        /// </summary>
        /// <param name="document">The document.</param>
        private void AttachDocumentEvents(SourceDocument document)
        {
            // Subscribes the form to every event an editor raises. Call it once per document,
            // because each call adds another set of handlers.
            document.BreakpointChanged += new SourceDocument.BreakpointToggleHandler(document_BreakpointChanged);
            document.SynchronizeDocumentOutline += new SourceDocument.SynchronizeDocumentOutlineHandler(document_SynchronizeOutline);
            document.Reparsed += new SourceDocument.ReparsedHandler(document_Reparsed);
            document.FileDropped += new DragEventHandler(IDE_DragDrop);
            document.CompileComplete += new SourceDocument.CompileEventHandler(document_CompileComplete);
            document.FindExternalDefinition += new SourceDocument.FindExternalDefinitionEventHandler(document_FindExternalDefinition);
            document.ResolveLocal += new SourceDocument.ResolveLocalHandler(document_ResolveLocal);
            document.ResolveField += new SourceDocument.ResolveLocalHandler(document_ResolveField);
            document.DisplayReferences += new SourceDocument.DisplayReferencesEventHandler(document_DisplayReferences);            
            document.AllowDrop = true;
        }

        /// <summary>
        /// Handles the DisplayReferences event of the document control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="references">The references.</param>
        private void document_DisplayReferences(object sender, List<Controls.FindReferencesItem> references)
        {
            // Shows the references window and refills its list. Each reference becomes a row with
            // its file name, line number and text, and the reference object is kept in the row's
            // Tag.
            Toolwindow_References.Visible = true;

            // BeginUpdate and EndUpdate batch the clear and refill into a single repaint.
            View_References.BeginUpdate();

            View_References.Items.Clear();

            for (int refIndex = 0; refIndex < references.Count; refIndex++)
            {
                Controls.FindReferencesItem reference = references[refIndex];

                ListViewItem item = new ListViewItem(Path.GetFileName(reference.Filename));
                item.SubItems.Add("" + (reference.LineNumber + 1));
                item.SubItems.Add(reference.Text);
                item.Tag = reference;

                View_References.Items.Add(item);
            }

            View_References.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
            // Columns are first sized to their content. Column 1 is then sized to its header, so
            // short numbers don't make it narrower than its title.
            View_References.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.HeaderSize);

            View_References.EndUpdate();

            this.BeginInvoke((MethodInvoker)delegate()
            {
                ViewToolwindow(Toolwindow_References);
            });
        }

        /// <summary>
        /// Documents the file saved.
        /// </summary>
        /// <param name="e">The file saved message.</param>
        private void DocumentFileSaved(FileSavedMessage e)
        {
            // Only a save of the active document refreshes the file tree and returns focus to that
            // editor. The refresh is queued to the UI thread.
            lock (this)
            {
                if (e.Sender == ActiveDocument)
                {
                    this.BeginInvoke((MethodInvoker)delegate()
                        {
                            tvwFiles.RefreshTree();
                            e.Sender.Focus();
                        });
                }
            }
        }

        /// <summary>
        /// Handles the FindReference event of the document control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="reference">The reference.</param>
        void document_FindExternalDefinition(object sender, CodeObject reference)
        {
            // Does nothing when FeatureNotAllowed is true. Otherwise it opens the object browser
            // and searches it for the referenced code object.
            if (FeatureNotAllowed())
                return;

            Controls.NamespaceBrowser browser = OpenObjectBrowser();

            browser.FindReference(reference);
        }

        /// <summary>
        /// Handles the CompileComplete event of the document control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Velrenor.CompileEventArgs"/> instance containing the event data.</param>
        void document_CompileComplete(object sender, CompileEventArgs e)
        {
            // Compile results from a document that isn't active are ignored. For the active one,
            // the error panel update is queued to the UI thread.
            lock (this)
            {
                if (sender == ActiveDocument)
                {
                    this.BeginInvoke((MethodInvoker)delegate()
                    {
                        UpdateErrorInformation((SourceDocument)sender);
                    });
                }
            }
        }

        /// <summary>
        /// Shows the document's errors and warnings in the error panel. The error tab gets an
        /// asterisk only while there are errors.
        /// </summary>
        private void UpdateErrorInformation(SourceDocument document)
        {
            // Update error window
            string Title = Path.GetFileName(document.Filename);

            pnlErrors.DisplayErrors(Title, document.Filename, document.CompileErrors, document.CompileWarnings);
            if (document.CompileErrors.Count > 0)
            {
                // Show asterisk on error tab
                dctErrors.TabText = dctErrors.TabText.TrimEnd(new char[] { '*' }) + "*";
                
                // Show the errors window
                dctErrors.Visible = true;
            }
            else
                dctErrors.TabText = dctErrors.TabText.TrimEnd(new char[] { '*' });
        }

        void document_DragEnter(object sender, DragEventArgs e)
        {
        }

        /// <summary>
        /// Shows the state of the document undo redo.
        /// </summary>
        /// <param name="e">The undo/redo state message.</param>
        void ShowDocumentUndoRedoState(UndoRedoStateMessage e)
        {
            // This can be called from a thread other than this one
            lock (this)
            {
                // A null sender means no document is selected, so both buttons are disabled.
                if (e.Sender == null)
                {
                    Toolbar_Undo.Enabled = false;
                    Toolbar_Redo.Enabled = false;
                    return;
                }

                // Updates from documents that aren't active are ignored, so the buttons always
                // reflect the active editor.
                if (e.Sender == ActiveDocument)
                {
                    // tell the form that undo/redo may have changed
                    Toolbar_Undo.Enabled = e.Sender.CanUndo;
                    Toolbar_Redo.Enabled = e.Sender.CanRedo;
                }
            }
        }

        /// <summary>
        /// Documents the reparsed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        void document_Reparsed(object sender, EventArgs e)
        {
            // This can be called from a thread other than this one
            lock (this)
            {
                // Only a reparse of the active document refreshes the program explorer. The local
                // doc is captured, so the queued delegate shows that document even if the active
                // tab changes before it runs.
                MethodInvoker method = null;
                SourceDocument doc = (SourceDocument)sender;
                if (ActiveDocument == doc)
                {
                    method = delegate()
                    {
                        View_ProgramExplorer.DisplayStructure(doc.ProgramStructure);
                    };
                     
                    this.BeginInvoke(method);
                }
            }
        }

        private void EditMenu_Replace_Activate(object Sender, EventArgs e)
        {
            ReplaceInActiveDocument();
        }

        private void FileMenu_Close_Activate(object Sender, EventArgs e)
        {
            // Close raises DockControlClosing, which gives the user the chance to save or to keep
            // debugging.
            TD.SandDock.DockControl dockControl = dockingManager.ActiveTabbedDocument;
            if (dockControl != null)
                dockControl.Close(); 
        }

        private void Toolbar_Undo_Activate(object Sender, EventArgs e)
        {
            // Undo and redo are blocked while a debug thread exists. Both handlers read
            // ActiveDocument without a null check.
            if (debugThread != null)
                return;

            if (ActiveDocument.Document.UndoRedo.CanUndo)
                ActiveDocument.Document.UndoRedo.Undo();
        }

        private void Toolbar_Redo_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            if (ActiveDocument.Document.UndoRedo.CanRedo)
                ActiveDocument.Document.UndoRedo.Redo();
        }

        private void EditMenu_Undo_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            // The notes box comes first when it has focus. Otherwise the active editor's undo
            // stack is used, if there is one.
            if (txtUserNotes.Focused)
            {
                txtUserNotes.Undo();
            }
            else if (ActiveDocument != null && ActiveDocument.Document.UndoRedo.CanUndo)
                ActiveDocument.Document.UndoRedo.Undo();
        }

        private void EditMenu_Redo_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;
            if (txtUserNotes.Focused)
            {
                txtUserNotes.Redo();
            }
            else if (ActiveDocument != null && ActiveDocument.Document.UndoRedo.CanRedo)
                ActiveDocument.Document.UndoRedo.Redo();
        }

        /// <summary>
        /// Gets the offset for location in the main document.
        /// </summary>
        /// <param name="Line">The line.</param>
        /// <param name="Column">The column.</param>
        /// <returns></returns>
        int GetOffsetForLocation(int Line, int Column)
        {
            // Get zero based offset
            return ActiveDocument.Document.Lines[Line].StartOffset + Column;
        }

        private void Toolbar_RunProgram_Activate(object sender, EventArgs e)
        {
            RunProgram(true);
        }

        /// <summary>
        /// ORs all the given keys together and requires an exact match. For example, Control|S
        /// matches (Control, S), but Control|Shift|S doesn't. With no keys given, it matches only
        /// Keys.None.
        /// </summary>
        private bool IsKeyPressed(Keys Value, params Keys[] Key)
        {
            Keys k = Keys.None;
            foreach (Keys r in Key)
                k |= r;

            return Value == k;
        }

        private void IDE_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+G opens go-to-line in the active editor. Ctrl+V or Shift+Insert is only taken
            // over when the notes box has focus; there it is pasted directly and marked handled.
            if (e.Control && e.KeyCode == Keys.G)
            {
                if (ActiveDocument != null)
                    ActiveDocument.GotoLine();
            }
            else if ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert))
            {
                if (txtUserNotes.Focused)
                {
                    txtUserNotes.Paste();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Handles the KeyUp event of the IDE control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Forms.KeyEventArgs"/> instance containing the event data.</param>
        private void IDE_KeyUp(object sender, KeyEventArgs e)
        {
            // Before setup is complete, key-ups pass through untouched.
            if (!isSetupComplete)
                return;

            // F5 and F10 key-ups are marked handled here and nothing else is done with them.
            if (e.KeyCode == Keys.F5)
            {
                e.Handled = true;
                return;
            }

            if (e.KeyCode == Keys.F10)
            {
                e.Handled = true;
                return;
            }
        }

        private void Toolbar_Cut_Activate(object Sender, EventArgs e)
        {
            // Cut, paste, comment and indent changes are blocked while debugging. Copy and the
            // bookmark commands below are not.
            if (debugThread != null)
                return;

            // ActiveDocument is used without a null check. Manager_ActiveTabbedDocumentChanged
            // disables these toolbar items unless a .kpl document is active.
            SourceDocument document = this.ActiveDocument;
            document.CutToClipboard();
        }

        private void Toolbar_Copy_Activate(object Sender, EventArgs e)
        {
            SourceDocument document = this.ActiveDocument;
            document.CopyToClipboard();
        }

        private void Toolbar_Paste_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            SourceDocument document = this.ActiveDocument;
            document.PasteFromClipboard();
        }

        private void Toolbar_Comment_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            SourceDocument document = this.ActiveDocument;
            document.CommentLines();
        }

        private void Toolbar_Uncomment_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            SourceDocument document = this.ActiveDocument;
            document.UncommentLines();
        }

        private void Toolbar_DecreaseIndent_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            SourceDocument document = this.ActiveDocument;
            document.Outdent();
        }

        private void Toolbar_IncreaseIndent_Activate(object Sender, EventArgs e)
        {
            if (debugThread != null)
                return;

            SourceDocument document = this.ActiveDocument;
            document.Indent();
        }

        private void Toolbar_ToggleBookmark_Activate(object Sender, EventArgs e)
        {
            SourceDocument document = this.ActiveDocument;
            document.ToggleBookmark();
        }

        private void Toolbar_ClearAllBookmarks_Activate(object Sender, EventArgs e)
        {
            SourceDocument document = this.ActiveDocument;
            document.ClearBookmarks();
        }

        private void Toolbar_NextBookmark_Activate(object Sender, EventArgs e)
        {
            SourceDocument document = this.ActiveDocument;
            document.GotoNextBookmark();
        }

        private void Toolbar_PreviousBookmark_Activate(object Sender, EventArgs e)
        {
            SourceDocument document = this.ActiveDocument;
            document.GotoPreviousBookmark();
        }

        /// <summary>
        /// Saves the active document.
        /// </summary>
        private void SaveActiveDocument()
        {
            // Needs an active document, because there is no null check here.
            ActiveDocument.Save();
        }

        private void FileMenu_Save_Activate(object Sender, EventArgs e)
        {
            SaveActiveDocument();
        }

        private void Toolbar_Save_Activate(object Sender, EventArgs e)
        {
            SaveActiveDocument();
        }

        private void Toolbar_SaveAll_Activate(object Sender, EventArgs e)
        {
            SaveAllDocuments();
        }

        private void Toolbar_OpenExisting_Activate(object Sender, EventArgs e)
        {
            OpenFile();
        }

        /// <summary>
        /// Finds the tab whose first child is this exact object, or returns null. Every document
        /// tab must have at least one child control.
        /// </summary>
        TD.SandDock.DockControl FindDocumentTab(object document)
        {
            foreach (TD.SandDock.DockControl tab in dockingManager.Documents)
            {
                if (tab.Controls[0] == document)
                    return tab;
            }
            return null;
        }

        /// <summary>
        /// Documents the state of the dirty changed.
        /// </summary>
        /// <param name="e">The dirty changed message.</param>
        void DocumentDirtyChanged(DirtyChangedMessage e)
        {
            // This can be called from a thread other than this one
            lock (this)
            {
                // Uses FindDocumentTab's result without a null check. Unlike the other caption
                // updates, the tooltip gets the raw filename here rather than a relative path.
                SourceDocument doc = e.Sender;
                TD.SandDock.DockControl tab = FindDocumentTab(doc);
                tab.ToolTipText = doc.Filename;
                tab.TabText = Path.GetFileName(doc.Filename);

                if (doc.IsDirty)
                    tab.TabText += "*";
            }
        }

        /// <summary>
        /// Documents the filename changed.
        /// </summary>
        /// <param name="e">The filename changed message.</param>
        void DocumentFilenameChanged(FilenameChangedMessage e)
        {
            lock (this)
            {
                SourceDocument doc = e.Sender;
                TD.SandDock.DockControl tab = FindDocumentTab(doc);
                // A document with no tab is ignored.
                if (tab == null)
                    return;

                tab.ToolTipText = ResolveRelativePath(doc.Filename);
                tab.TabText = Path.GetFileName(doc.Filename);

                if (doc.IsDirty)
                    tab.TabText += "*";

                // do in case document type has changed
                Manager_ActiveTabbedDocumentChanged(ActiveDocument, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the SelectAll event of the EditMenu_SelectAll control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EditMenu_SelectAll_Activate(object sender, EventArgs e)
        {
            // Focus decides the target: first the notes box, then the message box, then the active
            // editor.
            if (txtUserNotes.Focused)
                txtUserNotes.SelectAll();
            else if (txtMessages.Focused)
                txtMessages.SelectAll();
            else if (ActiveDocument != null)
                ActiveDocument.ActiveView.Selection.SelectAll();
        }

        /// <summary>
        /// Handles the Cut event of the EditMenu_Cut control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EditMenu_Cut_Activate(object sender, EventArgs e)
        {
            // When the notes box doesn't have focus, ActiveDocument is used without a null check
            // or a debug check.
            if (txtUserNotes.Focused)
            {
                txtUserNotes.Cut();
                return;
            }

            SourceDocument document = this.ActiveDocument;
            document.CutToClipboard();
        }

        /// <summary>
        /// Handles the Copy event of the EditMenu_Copy control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EditMenu_Copy_Activate(object sender, EventArgs e)
        {
            // Focus decides the target: first the notes box, then the message box, then the active
            // editor if there is one.
            if (txtUserNotes.Focused)
            {
                txtUserNotes.Copy();
            }
            else if (txtMessages.Focused)
                txtMessages.Copy();
            else if (ActiveDocument != null)
                ActiveDocument.CopyToClipboard();
        }

        /// <summary>
        /// Handles the Paste event of the EditMenu_Paste control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void EditMenu_Paste_Activate(object sender, EventArgs e)
        {
            // Pastes into the notes box when it has focus. Otherwise it pastes into the active
            // editor, if there is one.
            if (txtUserNotes.Focused)
            {
                txtUserNotes.Paste();
                return;
            }
            else if (ActiveDocument != null)
                ActiveDocument.PasteFromClipboard(); 
        }
    }
}
