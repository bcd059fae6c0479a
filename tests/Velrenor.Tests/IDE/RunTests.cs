/*
 * Runs the IDE's Code menu Run and Compile on programs written to the fixture's home folder. The
 * tests then check the compiled files, the Output text, the debug thread field and the Errors
 * list. Each test opens its program as a document, changes or runs it on the UI thread through the
 * fixture, and polls until the IDE reaches the expected state. The Run test also finds the
 * compiled program's window with the xdotool command and counts its pixels on screen, so it needs
 * an X display with xdotool on the path.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Velrenor.Tests.IDE
{
	/// <summary>The Code menu's Run and Compile, and the Errors list, on programs the tests write.</summary>
	[Collection("IDE")]
	public class RunTests : DocumentTests
	{
		/// <summary>
		/// xUnit hands every class in the IDE collection the same IdeFixture instance, so all of
		/// these tests drive one running IDE.
		/// </summary>
		public RunTests(IdeFixture ide)
			: base(ide)
		{
		}

		string Output()
		{
			// The RichTextBox belongs to the UI thread, so its text is read through Invoke; when a
			// caller is already on that thread, as inside WaitFor, Invoke runs the delegate
			// directly.
			return ide.Ui(() => ((RichTextBox)ide.Field("txtMessages")).Text);
		}

		/// <summary>Whether the Errors list shows just this row: message, file, line and column (on the UI thread).</summary>
		bool ErrorsListShows(params string[] row)
		{
			// Skip(1) drops the row's first sub-item, which holds the item's own text, so the
			// remaining columns are compared with the row; it is true only when exactly one row is
			// listed.
			return ErrorList().Items.Count == 1 && ErrorList().Items[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text).SequenceEqual(row);
		}

		ListView ErrorList()
		{
			// The list is a private field of the Errors panel, which is itself a private field of
			// the IDE, so two reflection lookups reach it.
			return (ListView)Private(ide.Field("pnlErrors"), "lvwErrors");
		}

		static string Xdotool(string arguments)
		{
			// The command runs without a shell, and its standard output is captured so the window
			// id or geometry can be parsed.
			var info = new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
			using (Process xdotool = Process.Start(info))
			{
				// Standard output is read to the end before WaitForExit, so a full pipe buffer
				// cannot block the child while the test waits for it.
				string output = xdotool.StandardOutput.ReadToEnd();
				xdotool.WaitForExit();
				// Trim drops the trailing newline, so a search with no match returns "", which the
				// Run test treats as no such window.
				return output.Trim();
			}
		}

		/// <summary>The window of a compiled program that has come to the end of its Main, found by its title.</summary>
		static string StoppedProgramWindow()
		{
			// The title pattern is anchored at both ends, so only a window whose whole title is
			// this stopped title matches.
			return Xdotool("search --onlyvisible --name \"^KPLProgram - Powered by Velrenor - Stopped$\"");
		}

		/// <summary>How many of a window's pixels on the screen are magenta.</summary>
		static int MagentaPixels(string window)
		{
			// getwindowgeometry --shell prints KEY=value lines; each line is split on '=' into a
			// dictionary of integers, so X, Y, WIDTH and HEIGHT can be looked up by name.
			var geometry = Xdotool("getwindowgeometry --shell " + window).Split('\n').Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]));
			using (var shot = new Bitmap(geometry["WIDTH"], geometry["HEIGHT"]))
			{
				using (Graphics g = Graphics.FromImage(shot))
					g.CopyFromScreen(geometry["X"], geometry["Y"], 0, 0, shot.Size);
				int count = 0;
				for (int y = 0; y < shot.Height; y++)
					for (int x = 0; x < shot.Width; x++)
					{
						Color c = shot.GetPixel(x, y);
						// A pixel counts when red and blue are above 240 and green is below 20, so
						// a pure 255, 0, 255 passes along with slightly shifted shades.
						if (c.R > 240 && c.G < 20 && c.B > 240)
							count++;
					}
				return count;
			}
		}

		[Fact]
		public void ASupportFileInTheExecutablesParentFolderIsNamedByItsFileNameAlone()
		{
			// This creates Home/Parent/bin and takes its parent folder, so the picture lies one
			// level above the executable's folder.
			string folder = Directory.CreateDirectory(Path.Combine(IdeFixture.Home, "Parent", "bin")).Parent.FullName;
			string picture = Path.Combine(folder, "Ball.png");
			// The file is created empty; the test checks only the name that comes out.
			File.WriteAllText(picture, "");
			CompiledFiles files = new CompiledFiles();
			files.PrimaryExecutable = Path.Combine(folder, "bin", "Game.exe");
			files.AddSupportFile(picture);
			// MakeRelativePaths must reduce the path to the file name alone, even though Ball.png
			// is in the parent folder and not beside Game.exe.
			files.MakeRelativePaths();
			Assert.Equal(new[] { "Ball.png" }, files.SupportFiles);
		}

		[Fact]
		public void ARightProgramCompilesBesideItsLibrariesAndCodeRunSavesAndRunsItUntilStop()
		{
			SourceDocument doc = Open("Runner.kpl", "Program Runner\n    Method Main()\n        ColorRGB(255, 0, 255)\n        MoveTo(100, 100)\n        Circle(60, True)\n    End Method\nEnd Program\n");
			// A null result means the compile failed; the assertion message then joins the
			// document's compile errors.
			CompiledFiles files = ide.Ui(() => doc.CompileProgram());
			Assert.True(files != null, string.Join("; ", ide.Ui(() => doc.CompileErrors).Select(e => e.Message)));
			Assert.True(File.Exists(files.PrimaryExecutable));
			Assert.Equal("Runner.exe", Path.GetFileName(files.PrimaryExecutable));
			// Both libraries must be listed as support files by their full paths in the
			// executable's folder.
			foreach (string library in new[] { "KPL.Core.Libraries.dll", "KPL.Extensibility.dll" })
				Assert.Contains(Path.Combine(Path.GetDirectoryName(files.PrimaryExecutable), library), files.SupportFiles);
			Assert.All(files.SupportFiles, file => Assert.True(File.Exists(file), file));

			// Run saves the changed program, compiles it and runs it under the debugger in its window.
			ide.Ui(() => doc.Document.ReplaceText(doc.Document.Lines[2].StartOffset, 0, "        PenWidth(3)\n"));
			// No stopped window may exist before Run, or the search below could find an old one.
			Assert.Equal("", StoppedProgramWindow());
			ide.Click("CodeMenu_Run");
			try
			{
				Assert.False(ide.Ui(() => doc.IsDirty));
				Assert.Contains("PenWidth(3)", File.ReadAllText(doc.Filename));
				// Right after the click returns, the debug thread field is set and the document is
				// in debug mode.
				Assert.True(ide.Ui(() => ide.Field("debugThread") != null && doc.InDebugMode));
				ide.WaitFor(() => Output().Contains("Launching your program with the debugger"));
				// The program draws a magenta disc (the line to its centre is some 500 pixels) and comes to
				// its end; its window stays until Stop.
				for (DateTime end = DateTime.Now.AddSeconds(60); StoppedProgramWindow() == "" && DateTime.Now < end; )
					Thread.Sleep(200);
				// More than 2000 magenta pixels in the window's screen area shows that the disc
				// was drawn and is visible.
				Assert.True(MagentaPixels(StoppedProgramWindow()) > 2000);
			}
			finally
			{
				// Stop runs in the finally block so that a failed assertion does not leave the
				// program and its debug thread running for later tests in the shared IDE.
				ide.Click("Toolbar_StopProgram");
				ide.WaitFor(() => ide.Field("debugThread") == null);
			}
			ide.WaitFor(() => Output().Contains("Your program has stopped running") && !doc.InDebugMode);
			Assert.Equal("", StoppedProgramWindow());
		}

		[Fact]
		public void CodeRunOnASyntaxErrorRunsNothingAndTheErrorsListSelectsTheErrorInTheEditor()
		{
			const string program = "Program Broken\n    Method Main()\n        Define n As Integer\n        If n > Then\n        End If\n    End Method\nEnd Program\n";
			SourceDocument doc = Open("Broken.kpl", program);
			ide.Ui(() => doc.Document.ReplaceText(0, 0, "// broken\n"));
			ide.Click("CodeMenu_Run");
			// The syntax error stops Run before any debug thread is created.
			Assert.Null(ide.Ui(() => ide.Field("debugThread")));
			// Nothing is saved either.
			Assert.True(ide.Ui(() => doc.IsDirty));
			// The file still holds the text that Open wrote, without the inserted comment.
			Assert.Equal(program, File.ReadAllText(doc.Filename));
			ide.WaitFor(() => Output().Contains("The program contains errors"));

			var error = ide.Ui(() => doc.CompileErrors.Single());
			Assert.StartsWith("Unexpected 'Then'", error.Message);
			ide.WaitFor(() => ErrorsListShows(error.Message, "Broken.kpl", "5", "16"));

			// A double-click on the row selects the error's range.
			ide.Ui(() =>
			{
				ListView list = ErrorList();
				list.Items[0].Selected = true;
				// OnItemActivate is protected, so it is invoked by reflection to raise
				// ItemActivate as a double-click would, with the row already selected.
				typeof(ListView).GetMethod("OnItemActivate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
			});
			Assert.Equal("Then", ide.Ui(() => doc.ActiveView.SelectedText));
		}

		[Fact]
		public void CodeCompileListsATypeErrorAndTheListsRefreshClearsItOnceFixed()
		{
			// In the line n = "ten", the opening quote is at column 13, where the type error is
			// reported.
			SourceDocument doc = Open("Typed.kpl", "Program Typed\n    Method Main()\n        Define n As Integer\n        n = \"ten\"\n    End Method\nEnd Program\n");
			// The menu handler is called directly with the IDE as sender; Call picks the overload
			// from the arguments' runtime types.
			ide.Call("CodeMenu_Compile_Activate", ide.Ide, EventArgs.Empty);
			Assert.Null(ide.Ui(() => ide.Field("debugThread")));
			var error = ide.Ui(() => doc.CompileErrors.Single());
			Assert.Equal("Cannot assign a value of type String to a variable of type Integer", error.Message);
			ide.WaitFor(() => ErrorsListShows(error.Message, "Typed.kpl", "4", "13"));

			// Offset 12 in line index 3 is the opening quote, so the five characters "ten"
			// including its quotes become 10.
			ide.Ui(() => doc.Document.ReplaceText(doc.Document.Lines[3].StartOffset + 12, 5, "10"));
			// The Refresh button of the Errors panel is clicked through its ToolStrip item, which
			// recompiles the fixed text.
			ide.Ui(() => IdeFixture.Strip((TD.SandBar.ToolbarItemBase)Private(ide.Field("pnlErrors"), "RefreshButton")).PerformClick());
			ide.WaitFor(() => ErrorList().Items.Count == 0);
			Assert.Empty(ide.Ui(() => doc.CompileErrors));
		}
	}
}
