/*
 * Checks the IDE's state after the fixture has started it and across a restart. The checks cover
 * the open tool windows, the root of the Files tree, the new program made from the template,
 * library loading, the View and Window menus, the trial's install date and the settings saved on
 * close. Private fields are reached through the shared fixture, and controls are touched on the UI
 * thread. The restart test stops and starts the same fixture, so tests that run later in the
 * collection see the restarted IDE.
 */
using System;
using System.IO;
using System.Linq;
using KPL.Extensibility.Libraries;
using TD.SandDock;
using Xunit;

namespace Velrenor.Tests.IDE
{
	/// <summary>The window, its tool windows and menus, settings kept between runs, the trial.</summary>
	[Collection("IDE")]
	public class StartTests
	{
		readonly IdeFixture ide;

		/// <summary>
		/// The fixture comes from the IDE collection, so this class shares one running IDE with the
		/// other classes in it.
		/// </summary>
		public StartTests(IdeFixture ide)
		{
			this.ide = ide;
		}

		[Fact]
		public void TheWindowOpensWithToolWindowsMyProgramsAndANewProgram()
		{
			// All control checks run inside one Ui call, because the controls belong to the UI
			// thread.
			ide.Ui(() =>
			{
				Assert.True(ide.Ide.Visible);
				Assert.True(((DockControl)ide.Field("dctErrors")).IsOpen);
				Assert.True(((DockControl)ide.Field("Toolwindow_Files")).IsOpen);
				var files = (Velrenor.Controls.FileExplorerTree)ide.Field("tvwFiles");
				// Trailing slashes are trimmed on both sides, so paths with and without a final
				// '/' compare equal; the tree's first root must be My Programs.
				Assert.Equal(Path.GetFullPath(Globals.MyProgramsFolder).TrimEnd('/'), files.GetFolders()[0].TrimEnd('/'));
			});
			Assert.True(Directory.Exists(Globals.MyProgramsFolder));
			// The new program, from the template.
			ide.Ui(() => Assert.Contains(((TD.SandDock.SandDockManager)ide.Field("dockingManager")).Documents, d =>
				d.Controls[0] is SourceDocument && ((SourceDocument)d.Controls[0]).Filename == "Untitled.kpl" && ((SourceDocument)d.Controls[0]).Document.Text.StartsWith("Program Untitled")));
			// The trial loads the core libraries and no custom ones.
			ide.WaitFor(() => LibraryManager.DoneLoading);
			// Extensions is read only after DoneLoading is true; the core library must be among
			// them, and the custom library named here must not be loaded during the trial.
			Assert.Contains(LibraryManager.Extensions, e => e.DeclaringAssembly.GetName().Name == "KPL.Core.Libraries");
			Assert.DoesNotContain(LibraryManager.Extensions, e => e.DeclaringAssembly.GetName().Name == "WeatherBug");
		}

		[Fact]
		public void ViewMenuOpensAClosedToolWindowAndWindowMenuActivatesADocument()
		{
			// The dock control is fetched once, and its state is then read through Ui.
			var files = (DockControl)ide.Field("Toolwindow_Files");
			ide.Ui(() => files.Close());
			Assert.False(ide.Ui(() => files.IsOpen));
			// Click opens the View menu first, so its BeforePopup runs before the item is clicked.
			ide.Click("ViewMenu_Files");
			Assert.True(ide.Ui(() => files.IsOpen));

			string first = IdeFixture.WriteProgram("First.kpl", "Program First\n\n    Method Main()\n    End Method\n\nEnd Program\n");
			string path = IdeFixture.WriteProgram("Second.kpl", "Program Second\n\n    Method Main()\n    End Method\n\nEnd Program\n");
			// OpenFile is a private method of the IDE, matched here by its single string argument.
			ide.Call("OpenFile", first);
			ide.WaitFor(() => ide.Document.Filename == first);
			ide.Call("OpenFile", path);
			ide.WaitFor(() => ide.Document.Filename == path);
			var windowMenu = (TD.SandBar.MenuBarItem)ide.Field("WindowMenu");
			// The Window menu is opened before its items are read, as a user would open it, and it
			// is closed again after the click.
			ide.Ui(() => ((System.Windows.Forms.ToolStripMenuItem)IdeFixture.Strip(windowMenu)).ShowDropDown());
			// Only items with a string Tag are kept; in this menu those carry a document's path.
			var entries = ide.Ui(() => windowMenu.Items.OfType<TD.SandBar.MenuButtonItem>().Where(i => i.Tag is string).ToList());
			Assert.Contains(entries, i => (string)i.Tag == path);
			var entry = entries.First(i => (string)i.Tag == first);
			ide.Ui(() => IdeFixture.Strip(entry).PerformClick());
			ide.Ui(() => ((System.Windows.Forms.ToolStripMenuItem)IdeFixture.Strip(windowMenu)).HideDropDown());
			ide.WaitFor(() => ide.Document.Filename == first);
		}

		[Fact]
		public void TheFirstStartRecordsTheInstallDateAndRunsTheTrial()
		{
			// DateTime.MinValue is the default when nothing is stored, so a missing install date
			// fails the comparison with today.
			DateTime installed = ide.Ui(() => Globals.IsolatedSettings.GetProperty("InstallDate", DateTime.MinValue));
			Assert.Equal(DateTime.Today, installed);
			Assert.Equal(VelrenorLicenseType.Trial, Licensing.LicenseType);
			// A month after the install date the trial has expired; today it has not.
			Assert.Equal(installed.AddMonths(1) < DateTime.Today, Licensing.IsTrialExpired);
			Assert.False(Licensing.IsTrialExpired);
			Assert.EndsWith("Unregistered Trial Version", ide.Ui(() => ide.Ide.Text));
		}

		[Fact]
		public void OpenFilesRecentFilesNotesAndLayoutComeBackAtTheNextStart()
		{
			string path = IdeFixture.WriteProgram("Kept.kpl", "Program Kept\n\n    Method Main()\n    End Method\n\nEnd Program\n");
			ide.Call("OpenFile", path);
			ide.WaitFor(() => ide.Document.Filename == path);
			ide.Ui(() => ((System.Windows.Forms.RichTextBox)ide.Field("txtUserNotes")).Text = "remember the sprites");
			// These steps set up the state that must survive: an open file, typed notes and the
			// Program Explorer in front. Stop then closes the window so its settings are saved,
			// and Start builds a new IDE in the same home folder.
			ide.Ui(() => ((DockControl)ide.Field("Toolwindow_ProgramExplorer")).Activate());

			ide.Stop();
			ide.Start();

			ide.WaitFor(() => ide.Document.Filename == path);
			var mru = ide.Field("mru");
			// The recent-files list is a private field, and its Files property is read by
			// reflection.
			Assert.Contains(path, (System.Collections.Generic.List<string>)mru.GetType().GetProperty("Files").GetValue(mru, null));
			ide.WaitFor(() => ((System.Windows.Forms.RichTextBox)ide.Field("txtUserNotes")).Text.Contains("remember the sprites"));
			// The Program Explorer is again the window shown in its group, in front of Files.
			ide.Ui(() => Assert.True(((DockControl)ide.Field("Toolwindow_ProgramExplorer")).Visible && !((DockControl)ide.Field("Toolwindow_Files")).Visible));
			// The install date is still today after the second start.
			Assert.Equal(DateTime.Today, ide.Ui(() => Globals.IsolatedSettings.GetProperty("InstallDate", DateTime.MinValue)));
		}
	}
}
