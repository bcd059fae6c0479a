/*
 * Tests the IDE's tool windows and dialogs: the Object Browser's tree and Go to Definition, an
 * image opened from the Files tree, Find in Files results, the package wizard's zip output, a
 * refused registration key and the update check's Output text. A dialog shown modally blocks the
 * UI thread inside the click. ClickModal therefore runs the click on a pool thread, and
 * WaitForForm polls Application.OpenForms until the dialog is visible. The test then drives the
 * dialog through Invoke, which the modal loop still serves. Browsers opened as documents are
 * closed at the end of their tests.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elrora.Licensing;
using KPL.Extensibility.Libraries;
using TD.SandDock;
using Velrenor.Controls;
using Velrenor.Forms;
using Xunit;

namespace Velrenor.Tests.IDE
{
	/// <summary>The Object Browser, the Picture Browser, Find in Files, Create Package, the registration, the update check.</summary>
	[Collection("IDE")]
	public class ToolsTests
	{
		readonly IdeFixture ide;

		public ToolsTests(IdeFixture ide)
		{
			this.ide = ide;
		}

		/// <summary>A private field of a form or control of the IDE's.</summary>
		static T Private<T>(object owner, string name)
		{
			// The field is looked up on the owner's runtime type, so private fields declared on a
			// base class are not found.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		/// <summary>Waits for a dialog that a job shows modally (the modal loop still serves Invoke).</summary>
		T WaitForForm<T>() where T : Form
		{
			// Visible is checked because hidden forms stay in OpenForms; the first visible form of
			// the type is returned.
			ide.WaitFor(() => Application.OpenForms.OfType<T>().Any(f => f.Visible));
			return ide.Ui(() => Application.OpenForms.OfType<T>().First(f => f.Visible));
		}

		/// <summary>Clicks a menu item whose job shows a modal dialog: the click returns when the dialog closes.</summary>
		Task ClickModal(string itemName)
		{
			// Click's Invoke does not return until the modal dialog closes, so the click runs on
			// the pool and the test waits on the Task only after closing the dialog.
			return Task.Run(() => ide.Click(itemName));
		}

		SourceDocument Open(string name, string text)
		{
			string path = IdeFixture.WriteProgram(name, text);
			ide.Call("OpenFile", path);
			// Open returns only once the opened file is the active document.
			ide.WaitFor(() => ide.Document.Filename == path);
			return ide.Document;
		}

		[Fact]
		public void ObjectBrowserListsALibrarysTypesAndGoToDefinitionShowsAMembersSummary()
		{
			// Library loading must finish first, so that the browser and Go to Definition can see
			// the library types.
			ide.WaitFor(() => LibraryManager.DoneLoading);
			SourceDocument document = Open("Defs.kpl", "Program Defs\n\n    Method Main()\n        Define l As Line\n        l.SwapPoints()\n    End Method\n\nEnd Program\n");
			ide.Click("ViewMenu_ObjectBrowser");
			var dock = (SandDockManager)ide.Field("dockingManager");
			// Single fails if no browser or two browsers are open, which is why the test closes
			// this one at the end.
			NamespaceBrowser browser = ide.Ui(() => dock.Documents.Select(d => d.Controls[0]).OfType<NamespaceBrowser>().Single());
			var namespaces = Private<TreeView>(browser, "tvwNamespaces");
			ide.WaitFor(() => namespaces.Nodes.Count > 0);
			ide.Ui(() => Assert.Contains(namespaces.Nodes.Cast<TreeNode>().Single(n => n.Text == "Drawing").Nodes.Cast<TreeNode>(), n => n.Text == "Line"));

			// Go to Definition on the library member in the editor shows it there, with its summary.
			ide.Ui(() => document.ActiveView.CaretOffset = document.Document.Text.IndexOf("SwapPoints") + 2);
			ide.Ui(() => IdeFixture.Strip(Private<TD.SandBar.MenuButtonItem>(document, "mnuContextDefinition")).PerformClick());
			var members = Private<TreeView>(browser, "tvwMembers");
			// The member is selected in the browser, with its type selected in the namespace tree
			// and its summary shown.
			ide.WaitFor(() => members.SelectedNode != null && members.SelectedNode.Text == "SwapPoints");
			Assert.Equal("Line", ide.Ui(() => namespaces.SelectedNode.Text));
			Assert.Contains("Swaps the start and end points of the line.", ide.Ui(() => Private<RichTextBox>(browser, "Summary").Text));
			ide.Ui(() => ((DockControl)browser.Parent).Close());
		}

		[Fact]
		public void AnImagePickedInFilesOpensThePictureBrowserOnItsTile()
		{
			// Both images go into My Programs, the first root of the Files tree, as 8 by 8 PNGs.
			string apple = Path.Combine(Globals.MyProgramsFolder, "Apple.png");
			string berry = Path.Combine(Globals.MyProgramsFolder, "Berry.png");
			foreach (string path in new[] { apple, berry })
				using (var bitmap = new Bitmap(8, 8))
					bitmap.Save(path, ImageFormat.Png);
			ide.Click("FileExplorer_RefreshButton");
			var files = (FileExplorerTree)ide.Field("tvwFiles");
			var tree = Private<TreeView>(files, "tvwFiles");
			FileNode node = null;
			// The assignment inside the condition keeps the node it finds; the wait ends once
			// Berry.png is listed under the first root.
			ide.WaitFor(() => (node = tree.Nodes[0].Nodes.OfType<FileNode>().FirstOrDefault(n => n.File.FullPath == berry)) != null);
			ide.Ui(() =>
			{
				tree.SelectedNode = node;
				Private<ToolStripMenuItem>(files, "mnuOpenFile").PerformClick();
			});

			var dock = (SandDockManager)ide.Field("dockingManager");
			ImageBrowser browser = ide.Ui(() => dock.Documents.Select(d => d.Controls[0]).OfType<ImageBrowser>().Single());
			// This maps each tile's file name to its selected state; only Berry's tile should be
			// selected.
			var tiles = ide.Ui(() => Private<FlowLayoutPanel>(browser, "pnlImages").Controls.Cast<ImageBrowserItem>().ToDictionary(t => t.Filename, t => t.Selected));
			Assert.False(tiles[apple]);
			Assert.True(tiles[berry]);
			ide.Ui(() => ((DockControl)browser.Parent).Close());
		}

		[Fact]
		public void FindInFilesListsTheMatchingLinesOfTheFilesWindowsFoldersAndOpensOne()
		{
			string jam = Path.Combine(Globals.MyProgramsFolder, "Jam.kpl");
			string toast = Path.Combine(Globals.MyProgramsFolder, "Toast.kpl");
			File.WriteAllText(jam, "Program Jam\n\n    // MARMALADE here\nEnd Program\n");
			File.WriteAllText(toast, "Program Toast\n    // no jam\n    // marmalade too\nEnd Program\n");
			ide.Click("EditMenu_Find");
			// Click returns with the Find form already open, so the form is found without waiting.
			var find = ide.Ui(() => Application.OpenForms.OfType<FindReplaceForm>().Single(f => f.Visible));
			ide.Ui(() =>
			{
				find.txtFind.Text = "Marmalade";
				find.btnFindInFiles.PerformClick();
				find.Hide();
			});

			var results = (ListView)ide.Field("lvwFindInFiles");
			ide.WaitFor(() => results.Items.Count == 2);
			ide.Ui(() =>
			{
				// Each row shows the file name, the 1-based line number and the line's text
				// without its leading spaces.
				Assert.Equal(new[] { "Jam.kpl", "3", "// MARMALADE here" }, results.Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
				Assert.Equal(new[] { "Toast.kpl", "3", "// marmalade too" }, results.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
				results.Items[1].Selected = true;
			});
			// The activation handler is called directly, with the list as sender, to open the
			// selected second row.
			ide.Call("lvwFindInFiles_ItemActivate", results, EventArgs.Empty);
			// In the opened file, the whole matching line is selected, leading spaces included.
			ide.WaitFor(() => ide.Document.Filename == toast && ide.Document.ActiveView.SelectedText == "    // marmalade too");
		}

		[Fact]
		public void CreatePackageWritesTheProgramAndItsLibrariesToThePathChosen()
		{
			Open("Pack.kpl", "Program Pack\n\n    Method Main()\n    End Method\n\nEnd Program\n");
			// The package path ends in .exe, yet it is read below as a zip archive.
			string package = Path.Combine(IdeFixture.Home, "PackSetup.exe");
			Task click = ClickModal("FileMenu_CreatePackage");
			var wizard = WaitForForm<PackageWizard>();
			ide.Ui(() =>
			{
				Private<TextBox>(wizard, "txtWhereToSave").Text = package;
				Private<Button>(wizard, "btnCreate").PerformClick();
			});
			// Clicking Create closes the wizard, which ends the modal click's Task.
			Assert.True(click.Wait(TimeSpan.FromSeconds(60)), "the wizard did not close");
			// The compiled program and the core library must both sit at the root of the archive.
			using (ZipArchive zip = ZipFile.OpenRead(package))
			{
				var entries = zip.Entries.Select(e => e.FullName).ToList();
				Assert.Contains("Pack.exe", entries);
				Assert.Contains("KPL.Core.Libraries.dll", entries);
			}
		}

		[Fact]
		public void EnterLicenseCodeRefusesAKeyAndRestoresTheLicenceFile()
		{
			// The user's licence file, which is not the default one the IDE writes when none is there.
			string licence = Path.Combine(Application.StartupPath, "Velrenor.lic");
			string original = File.ReadAllText(licence);
			// A marker comment is appended so the restored file can be told apart from a licence
			// that the IDE writes anew.
			string kept = original + "<!-- the user's copy -->\n";
			File.WriteAllText(licence, kept);
			try
			{
				Task click = ClickModal("mnuHelpRegister");
				var form = WaitForForm<RegistrationForm>();
				// It is backed up and removed while a key is asked for.
				Assert.False(File.Exists(licence));
				ide.Ui(() =>
				{
					Private<TextBox>(form, "_key").Text = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY";
					Private<Button>(form, "_ok").PerformClick();
				});
				// A refused key keeps the form open and shows the refusal message.
				Assert.True(ide.Ui(() => form.Visible));
				Assert.Equal("This registration key is not valid.", ide.Ui(() => Private<Label>(form, "_message").Text));
				ide.Ui(() => Private<Button>(form, "_cancel").PerformClick());
				Assert.True(click.Wait(TimeSpan.FromSeconds(30)), "the registration did not close");
				// After Cancel, the file holds the marked copy again, the licence stays a trial,
				// and the window is still shown.
				Assert.Equal(kept, File.ReadAllText(licence));
				Assert.Equal(VelrenorLicenseType.Trial, Licensing.LicenseType);
				Assert.NotNull(Licensing.License);
				Assert.True(ide.Ui(() => ide.Ide.Visible));
			}
			finally
			{
				// The original text is written back in any case, because this file lies beside the
				// application and not in the test home folder.
				File.WriteAllText(licence, original);
			}
		}

		[Fact]
		public void TheUpdateCheckShowsTheServersMessageOfTheDayAndTheUpdateInOutput()
		{
			var messages = (RichTextBox)ide.Field("txtMessages");
			// Clearing Output first leaves only the update check's lines in the box.
			ide.Click("tbClearMessages");
			Assert.Equal("", ide.Ui(() => messages.Text));
			// As at the start, from the IDE's library-loading thread, not its window's.
			MethodInfo check = typeof(Velrenor.IDE).GetMethod("CheckForUpdates", BindingFlags.Instance | BindingFlags.NonPublic);
			// The check runs on a pool thread and is waited for, so its Output lines reach the
			// window from a thread other than the UI thread.
			Task.Run(() => check.Invoke(ide.Ide, null)).Wait();
			// The fixture's update server offers version 999.0 with a message that contains bold
			// markup.
			ide.WaitFor(() => messages.Text.Contains("999.0 is available"));
			// The message's markup is taken as formatting, not shown.
			Assert.Contains("Welcome to Velrenor", ide.Ui(() => messages.Text));
		}
	}
}
