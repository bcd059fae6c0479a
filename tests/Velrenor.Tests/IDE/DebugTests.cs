/*
 * Drives the IDE's debugger through its menus and toolbar on small KPL programs that the tests
 * write, then reads the result from its private fields and controls through reflection. Each test
 * opens a program, sets breakpoints, starts it with Run, which waits for a new debugger and its
 * debuggee process, and then waits for the stopped-line marker and the Locals window together.
 * Every test ends in StopDebugging in a finally block, which presses Stop, waits for the debug
 * thread to end and kills a program left running, so the next test in the "IDE" collection starts
 * from editing. Lines passed to the helpers are 0-based, as in Demo's comments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Velrenor.Controls;
using Xunit;

namespace Velrenor.Tests.IDE
{
	/// <summary>Breakpoints, steps, pause and stop, the Locals window, runtime errors, the program's end.</summary>
	[Collection("IDE")]
	public class DebugTests
	{
		readonly IdeFixture ide;

		public DebugTests(IdeFixture ide)
		{
			this.ide = ide;
		}

		/// <summary>
		/// values is indexed from 1 and Twice doubles its argument: after the first pass total is
		/// 14, and at Main's last line it is 14 + 16 + 18 = 48.
		/// </summary>
		const string Demo =
			"Program DebugDemo\n" +                          // 0
			"    Class Box\n" +                              // 1
			"        Define Size As Integer\n" +             // 2
			"    End Class\n" +                              // 3
			"\n" +                                           // 4
			"    Function Twice(n As Integer) As Integer\n" +// 5
			"        Return n * 2\n" +                       // 6
			"    End Function\n" +                           // 7
			"\n" +                                           // 8
			"    Method Main()\n" +                          // 9
			"        Define total As Integer = 0\n" +        // 10
			"        Define values As Integer[] = {7, 8, 9}\n" + // 11
			"        Define box As Box\n" +                  // 12
			"        Define i As Integer\n" +                // 13
			"        For i = 1 To 3\n" +                     // 14
			"            total = total + Twice(values[i])\n" + // 15
			"        Next\n" +                               // 16
			"        box.Size = total\n" +                   // 17
			"    End Method\n" +                             // 18
			"End Program\n";

		[Fact]
		public void ABreakpointStopsAtItsLineWithTheLocalsAndContinueRunsToTheNextStop()
		{
			Open("Breakpoint.kpl", Demo);
			ToggleBreakpoint(15);
			try
			{
				Run();
				WaitForStop(15);
				// The first stop on the loop body comes before the body has run, so total is still
				// 0.
				Assert.Equal("1", Local("i"));
				Assert.Equal("0", Local("total"));
				// Arrays expand into their elements, from 1; objects into their fields.
				Assert.Equal(new[] { "[1] = 7", "[2] = 8", "[3] = 9" }, Expand("values", 3));
				Assert.Equal(new[] { "Size = 0" }, Expand("box", 1));

				// Run while stopped continues to the next hit of the same breakpoint, with i = 2
				// and total = 0 + Twice(7) = 14.
				ide.Click("CodeMenu_Run");
				WaitForStop(15);
				Assert.Equal("2", Local("i"));
				Assert.Equal("14", Local("total"));
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void HoveringAVariableWhileStoppedShowsItsValueInADataTip()
		{
			Open("Tips.kpl", Demo);
			ToggleBreakpoint(17);
			try
			{
				Run();
				WaitForStop(17);
				Assert.Equal("48", Hover(17, "total").Data[1]);
				// An object's tip expands into its fields.
				DataTipRow box = Hover(17, "box");
				Assert.Equal("{Box}", box.Data[1]);
				ide.Ui(() => box.Expanded = true);
				// The child form fills its rows after the expand, so the test waits for the single
				// field row.
				ide.WaitFor(() => box.ChildForm != null && box.ChildForm.Rows.Count == 1);
				Assert.Equal(new[] { "Size", "0" }, ide.Ui(() => box.ChildForm.Rows[0].Data));
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void StepOverStepInAndStepOutMoveOneLine()
		{
			Open("Steps.kpl", Demo);
			ToggleBreakpoint(15);
			try
			{
				Run();
				WaitForStop(15);
				ide.Click("CodeMenu_StepOver");
				// Step Over on the body moves to Next, then back to the body for the next pass.
				WaitForStop(16);
				ide.Click("CodeMenu_StepOver");
				WaitForStop(15);
				Assert.Equal("2", Local("i"));
				// Into Twice, at its first line, with its parameter.
				ide.Click("CodeMenu_StepIn");
				WaitForStop(5);
				Assert.Equal("8", Local("n"));
				ide.Click("CodeMenu_StepOut");
				WaitForStop(15);
				Assert.Equal("2", Local("i"));
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void ARuntimeErrorStopsTheRunAtItsLineWithItsMessage()
		{
			// The array has three elements and k is 4, so the write is out of range.
			string path = Open("Faulty.kpl",
				"Program Faulty\n" +
				"    Method Main()\n" +
				"        Define values As Integer[] = {1, 2, 3}\n" +
				"        Define k As Integer = 4\n" +
				"        values[k] = 5\n" +
				"    End Method\n" +
				"End Program\n");
			try
			{
				Run();
				Form box = WaitForMessageBox("Velrenor Runtime Error");
				// The message box has one button; clicking it lets the IDE mark the line and fill
				// Locals.
				ide.Ui(() => box.Controls.OfType<Button>().Single().PerformClick());
				WaitForStop(4);
				ide.WaitFor(() => Output().Contains("Runtime error on line 5 in file " + path));
				Assert.Matches(@"Runtime error on line 5 in file .*:\s+Index .* array", ide.Ui(() => Output()));
				Assert.Equal("4", Local("k"));
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void PauseStopsARunningProgramAtItsLineAndStopEndsIt()
		{
			Open("Forever.kpl",
				"Program Forever\n" +
				"    Method Main()\n" +
				"        Define k As Integer = 0\n" +
				"        While True\n" +
				"            k = k + 1\n" +
				"        End While\n" +
				"    End Method\n" +
				"End Program\n");
			ToggleBreakpoint(4);
			try
			{
				Process program = Run();
				// Stopped in the loop, the breakpoint cleared, the program runs on there.
				WaitForStop(4);
				// Toggling again clears the breakpoint; the wait for the private
				// debuggerInterrupts queue to empty lets that change reach the debugger before the
				// program continues.
				ToggleBreakpoint(4);
				ide.WaitFor(() => ((Queue<MethodInvoker>)ide.Field("debuggerInterrupts")).Count == 0);
				ide.Click("CodeMenu_Run");
				// Pause is pressed only once the debugger reports NotStopped, so it interrupts a
				// running program.
				ide.WaitFor(() => ((KPL.Debugger.Debugger)ide.Field("debugger")).StopReason == KPL.Debugger.StopReason.NotStopped);

				ide.Click("Toolbar_PauseProgram");
				// Pause can land anywhere in the loop, so any of the three loop lines is accepted.
				ide.WaitFor(() => StoppedLine() >= 3 && StoppedLine() <= 5 && Locals().ContainsKey("k"));
				Assert.True(int.Parse(Local("k")) > 0);

				ide.Click("Toolbar_StopProgram");
				// Thirty seconds for the stopped debuggee process to exit.
				Assert.True(program.WaitForExit(30000));
				WaitForEditing();
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void DebugBreakStopsAtItsLine()
		{
			Open("Breaks.kpl",
				"Program Breaks\n" +
				"    Method Main()\n" +
				"        Define k As Integer = 1\n" +
				"        DebugBreak\n" +
				"        k = 2\n" +
				"    End Method\n" +
				"End Program\n");
			try
			{
				Run();
				// The stop is on the DebugBreak line itself, before k = 2 runs; the wait allows
				// 20.
				ide.WaitFor(() => StoppedLine() == 3 && Locals().ContainsKey("k"), 20);
				Assert.Equal("1", Local("k"));
			}
			finally
			{
				StopDebugging();
			}
		}

		[Fact]
		public void TheProgramsEndEndsDebuggingAndTheIdeReturnsToEditing()
		{
			Open("Ends.kpl", Demo);
			try
			{
				Process program = Run();
				// With no breakpoints the program runs to its end, and the debug thread is cleared
				// then.
				ide.WaitFor(() => ide.Field("debugThread") == null);
				Assert.True(program.WaitForExit(10000));
				WaitForEditing();
				ide.WaitFor(() => Output().Contains("Your program has stopped running"));
			}
			finally
			{
				StopDebugging();
			}
		}

		string Open(string name, string text)
		{
			string path = IdeFixture.WriteProgram(name, text);
			// Opens through the IDE's OpenFile method and waits until the active document is this
			// file.
			ide.Call("OpenFile", path);
			ide.WaitFor(() => ide.Document.Filename == path);
			return path;
		}

		/// <summary>Toggle Breakpoint of the editor's context menu, on a 0-based line.</summary>
		void ToggleBreakpoint(int line)
		{
			ide.Ui(() =>
			{
				SourceDocument document = ide.Document;
				document.SelectLine(line);
				// Reads the private context-menu item and clicks it through its Strip counterpart,
				// as a user choosing it after selecting the line.
				var item = (TD.SandBar.ToolbarItemBase)typeof(SourceDocument).GetField("mnuContextToggleBreakpoint", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(document);
				IdeFixture.Strip(item).PerformClick();
			});
		}

		/// <summary>The 0-based line marked as where the program stopped, or -1.</summary>
		int StoppedLine()
		{
			SourceDocument document = ide.Document;
			var indicator = (ActiproSoftware.SyntaxEditor.SpanIndicator)typeof(SourceDocument).GetField("activeBreakIndicator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(document);
			// The private activeBreakIndicator is null when nothing is marked; otherwise its
			// offset is turned into a line index.
			return indicator == null ? -1 : document.Document.Lines.IndexOf(indicator.Offset);
		}

		Dictionary<string, string> Locals()
		{
			var tree = (TreeListView)ide.Field("View_Locals");
			// Only top-level nodes: name mapped to the first subitem's value text. ToDictionary
			// throws if two locals share a name.
			return tree.Nodes.Cast<TreeListViewNode>().ToDictionary(n => n.Text, n => n.SubItems[0]);
		}

		/// <summary>Code > Run; the debuggee's process.</summary>
		Process Run()
		{
			// The debugger object before the click; a new one shows that this Run created it.
			object previous = ide.Ui(() => ide.Field("debugger"));
			ide.Click("CodeMenu_Run");
			Process process = null;
			// The wait also requires the debuggee's process, which exists only once the debugger
			// has started the program.
			ide.WaitFor(() => ide.Field("debugger") != previous && (process = Debuggee(ide.Field("debugger"))) != null);
			return process;
		}

		/// <summary>The process of a debugger's program, once it has started it.</summary>
		static Process Debuggee(object debugger)
		{
			// Reaches the process through the private vm field and its Process property; either
			// being missing gives null.
			object vm = debugger == null ? null : typeof(KPL.Debugger.Debugger).GetField("vm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(debugger);
			return vm == null ? null : (Process)vm.GetType().GetProperty("Process").GetValue(vm, null);
		}

		/// <summary>Waits until the program has stopped with that 0-based line marked and its locals shown.</summary>
		void WaitForStop(int line)
		{
			// Locals fill after the marker moves, so both are needed before values are read.
			ide.WaitFor(() => StoppedLine() == line && Locals().Count > 0);
		}

		string Local(string name)
		{
			return ide.Ui(() => Locals()[name]);
		}

		/// <summary>Expands a local in the Locals window, as its + does, and returns its children as "name = value".</summary>
		string[] Expand(string name, int count)
		{
			var tree = (TreeListView)ide.Field("View_Locals");
			ide.Ui(() => tree.FindNode(name).Expand());
			ide.WaitFor(() => tree.FindNode(name).IsExpanded && tree.FindNode(name).Nodes.Count == count);
			return ide.Ui(() => tree.FindNode(name).Nodes.Cast<TreeListViewNode>().Select(n => n.Text + " = " + n.SubItems[0]).ToArray());
		}

		/// <summary>Rests the mouse on a name on a 0-based line, and returns the data tip's row once it has its value.</summary>
		DataTipRow Hover(int line, string name)
		{
			ide.Ui(() =>
			{
				SourceDocument document = ide.Document;
				var editor = (Control)typeof(SourceDocument).GetField("Editor", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(document);
				// One character past the start of the name, so the offset falls inside the word.
				int offset = document.Document.Lines[line].StartOffset + document.Document.Lines[line].Text.IndexOf(name) + 1;
				// Scans the visible editor in 2-pixel steps for a point whose text offset matches,
				// then sends a mouse move there through the protected OnMouseMove, as a real hover
				// would.
				for (int y = 0; y < editor.Height; y += 2)
					for (int x = 0; x < editor.Width; x += 2)
						if (document.ActiveView.OffsetFromPoint(new System.Drawing.Point(x, y)) == offset)
						{
							typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(editor, new object[] { new MouseEventArgs(MouseButtons.None, 0, x, y, 0) });
							return;
						}
				// The name is scrolled out of view or hidden, so no point maps to it.
				throw new InvalidOperationException(name + " is not on screen");
			});
			DataTipRow row = null;
			ide.WaitFor(() =>
			{
				var tip = (DataTipForm)typeof(SourceDocument).GetField("dataTip", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ide.Document);
				// The tip counts only when it is visible, is tagged with this name and its first
				// row's value column is no longer empty.
				row = tip != null && tip.Visible && (string)tip.Tag == name ? tip.Rows[0] : null;
				return row != null && row.Data[1] != "";
			});
			return row;
		}

		/// <summary>Waits for the message box with that title that the IDE shows.</summary>
		Form WaitForMessageBox(string title)
		{
			Form box = null;
			// Only a visible form with that exact title counts.
			ide.WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible)) != null);
			return box;
		}

		/// <summary>The IDE is back to editing: Run is on, the debug commands off, the text can change.</summary>
		void WaitForEditing()
		{
			// All five conditions are polled together, since the toolbar, the document mode and
			// the marker change separately.
			ide.WaitFor(() => ((TD.SandBar.ToolbarItemBase)ide.Field("Toolbar_RunProgram")).Enabled && !((TD.SandBar.ToolbarItemBase)ide.Field("Toolbar_StepOver")).Enabled
				&& !((TD.SandBar.ToolbarItemBase)ide.Field("Toolbar_StopProgram")).Enabled && !ide.Document.InDebugMode && StoppedLine() < 0);
		}

		/// <summary>The Output window's text.</summary>
		string Output()
		{
			return ((RichTextBox)ide.Field("txtMessages")).Text;
		}

		/// <summary>
		/// Stop, as its toolbar button does, and wait for the debugger to let the program go; a program
		/// that a failing debugger leaves behind is killed.
		/// </summary>
		void StopDebugging()
		{
			// Read before stopping, because the debugger field can change once the session ends.
			var debugger = ide.Ui(() => ide.Field("debugger"));
			try
			{
				// Stop is clicked only while a debug thread exists; a program that already ended
				// needs no click.
				if (ide.Ui(() => ide.Field("debugThread")) != null)
					ide.Click("Toolbar_StopProgram");
				ide.WaitFor(() => ide.Field("debugThread") == null);
			}
			finally
			{
				Process program = Debuggee(debugger);
				// Ten seconds for the program to exit on its own before it is killed.
				if (program != null && !program.WaitForExit(10000))
					program.Kill();
			}
		}
	}
}
