/*
 * Drives the IDE's editor through its menus, toolbar, Find dialog and keyboard, on programs the
 * tests write, and checks the document text, caret, selection, bookmarks and parse marks.
 * DocumentTests opens each program through the IDE's OpenFile, records it, and in Dispose saves
 * any dirty document and closes its tab, so no question to save is left for the next test in the
 * "IDE" collection. Work on controls goes through ide.Ui, and ide.WaitFor polls for changes that
 * arrive later, such as the background parse. The last test types real keys into the IDE window
 * through the X server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using TD.SandDock;
using Xunit;

namespace Velrenor.Tests.IDE
{
	/// <summary>
	/// Opens a test's programs in the IDE as File > Recent does, and at the test's end saves and
	/// closes them, so that no question to save stays behind.
	/// </summary>
	public abstract class DocumentTests : IDisposable
	{
		internal readonly IdeFixture ide;
		readonly List<SourceDocument> opened = new List<SourceDocument>();

		internal DocumentTests(IdeFixture ide)
		{
			this.ide = ide;
		}

		public void Dispose()
		{
			// Saving first keeps Close from asking whether to save.
			ide.Ui(() => opened.ForEach(doc =>
			{
				if (doc.IsDirty)
					doc.Save();
				((DockControl)doc.Parent).Close();
			}));
		}

		internal SourceDocument Open(string name, string text)
		{
			string path = IdeFixture.WriteProgram(name, text);
			ide.Call("OpenFile", path);
			ide.WaitFor(() => ide.Document.Filename == path);
			opened.Add(ide.Document);
			return ide.Document;
		}

		/// <summary>
		/// Reads a private instance field by name; it throws if the field is not declared on the
		/// owner's own type.
		/// </summary>
		internal static object Private(object owner, string name)
		{
			return owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}
	}

	/// <summary>The editor tab driven through the IDE's menus and toolbar, on programs the tests write.</summary>
	[Collection("IDE")]
	public class EditorTests : DocumentTests
	{
		public EditorTests(IdeFixture ide)
			: base(ide)
		{
		}

		/// <summary>Puts the caret at a 0-based line and column.</summary>
		void Caret(SourceDocument doc, int line, int column)
		{
			ide.Ui(() => doc.ActiveView.CaretOffset = doc.Document.Lines[line].StartOffset + column);
		}

		/// <summary>Selects whole 0-based lines, from the first's start to the last's end.</summary>
		void SelectLines(SourceDocument doc, int first, int last)
		{
			// The length runs from the first line's start to the last line's end, so a line break
			// after the last line is not selected.
			ide.Ui(() => doc.ActiveView.Selection.SelectRange(doc.Document.Lines[first].StartOffset, doc.Document.Lines[last].EndOffset - doc.Document.Lines[first].StartOffset));
		}

		string Text(SourceDocument doc)
		{
			return ide.Ui(() => doc.Document.Text);
		}

		int CaretLine(SourceDocument doc)
		{
			return ide.Ui(() => doc.Document.Lines.IndexOf(doc.ActiveView.CaretOffset));
		}

		/// <summary>Turns View > Advanced on or off as its menu item does.</summary>
		void Advanced(bool on)
		{
			// The menu item flips the setting when clicked, so it is clicked only when the state
			// differs.
			if (ide.Ui(() => ((TD.SandBar.MenuButtonItem)ide.Field("mnuViewAdvanced")).Checked) != on)
				ide.Click("mnuViewAdvanced");
		}

		[Fact]
		public void AFileOpenedEditedAndSavedKeepsItsLineEndsAndFileNewStartsAProgramThatCompiles()
		{
			SourceDocument doc = Open("Saved.kpl", "Program Saved\r\n    Method Main()\r\n    End Method\r\nEnd Program\r\n");
			DockControl tab = ide.Ui(() => (DockControl)doc.Parent);
			Assert.False(ide.Ui(() => doc.IsDirty || tab.TabText.EndsWith("*")));

			// The inserted text uses "\n", yet the saved file is expected to keep "\r\n"
			// throughout.
			ide.Ui(() => doc.Document.ReplaceText(doc.Document.Lines[1].EndOffset, 0, "\n        Define n As Integer"));
			// Editing marks the document dirty and adds "*" to its tab title; saving removes both.
			ide.WaitFor(() => doc.IsDirty && tab.TabText == "Saved.kpl*");
			ide.Click("FileMenu_Save");
			ide.WaitFor(() => tab.TabText == "Saved.kpl");
			Assert.False(ide.Ui(() => doc.IsDirty));
			Assert.Equal("Program Saved\r\n    Method Main()\r\n        Define n As Integer\r\n    End Method\r\nEnd Program\r\n", File.ReadAllText(doc.Filename));

			ide.Click("FileMenu_New");
			ide.WaitFor(() => ide.Document != doc);
			SourceDocument created = ide.Document;
			try
			{
				Assert.StartsWith("Program Untitled", Text(created));
				// The new Untitled program compiles, so CompileProgram returns a result.
				Assert.NotNull(ide.Ui(() => created.CompileProgram()));
			}
			finally
			{
				ide.Click("FileMenu_Close");
			}
		}

		[Fact]
		public void FindSelectsTheNextMatchAndReplaceAllChangesEveryOneAsOneUndoStep()
		{
			const string program = "Program Finder\n    Method Main()\n        Define count As Integer\n        count = count + 1\n    End Method\nEnd Program\n";
			SourceDocument doc = Open("Finder.kpl", program);
			// The caret starts at the beginning of the assignment line, so the first match found
			// is on that line and not the Define above.
			Caret(doc, 3, 0);
			ide.Click("EditMenu_Find");
			var form = ide.Ui(() => Application.OpenForms.OfType<Velrenor.Forms.FindReplaceForm>().Single(f => f.Visible));
			try
			{
				Assert.False(ide.Ui(() => form.txtReplace.Visible));
				ide.Ui(() =>
				{
					// Search ignores case: "COUNT" finds "count".
					form.txtFind.Text = "COUNT";
					form.btnFindNext.PerformClick();
				});
				Assert.Equal("count", ide.Ui(() => doc.ActiveView.SelectedText));
				Assert.Equal(3, CaretLine(doc));
				// From the last match the search goes round to the first.
				Caret(doc, 3, 21);
				ide.Ui(() => form.btnFindNext.PerformClick());
				Assert.Equal(ide.Ui(() => doc.Document.Lines[2].StartOffset + 15), ide.Ui(() => doc.ActiveView.Selection.StartOffset));

				// Replace opens the dialog with the selected word; Replace All changes every match as one step.
				ide.Click("EditMenu_Replace");
				Assert.True(ide.Ui(() => form.Visible && form.txtReplace.Visible));
				Assert.Equal("count", ide.Ui(() => form.txtFind.Text));
				ide.Ui(() =>
				{
					form.txtReplace.Text = "total";
					form.btnReplaceAll.PerformClick();
				});
				// Replace All changes all three occurrences, and a single Undo restores the
				// original.
				Assert.Equal(program.Replace("count", "total"), Text(doc));
				ide.WaitFor(() => ((TD.SandBar.DropDownMenuItem)ide.Field("Toolbar_Undo")).Enabled);
				ide.Click("Toolbar_Undo");
				Assert.Equal(program, Text(doc));
			}
			finally
			{
				ide.Ui(() => form.Hide());
			}
		}

		[Fact]
		public void CodeMenuCommentsUncommentsIndentsAndOutdentsTheSelectedLines()
		{
			const string program = "Program Lines\n    Method Main()\n        Define a As Integer\n\n        a = 1\n    End Method\nEnd Program\n";
			SourceDocument doc = Open("Lines.kpl", program);
			Advanced(true);
			try
			{
				SelectLines(doc, 2, 4);
				ide.Click("CodeMenu_Comment");
				// Comment puts "//" after the indentation, not at column 0.
				Assert.Equal(program.Replace("        Define", "        //Define").Replace("        a = 1", "        //a = 1"), Text(doc));
				ide.Click("CodeMenu_Uncomment");
				Assert.Equal(program, Text(doc));

				ide.Click("CodeMenu_Indent");
				// Indent adds four spaces to each non-empty selected line.
				Assert.Equal(program.Replace("        Define", "            Define").Replace("        a = 1", "            a = 1"), Text(doc));
				ide.Click("CodeMenu_Unindent");
				Assert.Equal(program, Text(doc));
			}
			finally
			{
				Advanced(false);
			}
		}

		[Fact]
		public void UndoAndRedoStepThroughEditsAndTheUndoListUndoesDownToTheChosenStep()
		{
			const string program = "Program Steps\n    Method Main()\n    End Method\nEnd Program\n";
			SourceDocument doc = Open("Steps.kpl", program);
			var undo = (TD.SandBar.DropDownMenuItem)ide.Field("Toolbar_Undo");
			Assert.False(ide.Ui(() => undo.Enabled));
			// Both edits insert at offset 0, so the later one comes first in the text.
			ide.Ui(() => doc.Document.ReplaceText(0, 0, "// one\n"));
			ide.Ui(() => doc.Document.ReplaceText(0, 0, "// two\n"));
			ide.WaitFor(() => undo.Enabled);

			ide.Click("Toolbar_Undo");
			Assert.Equal("// one\n" + program, Text(doc));
			ide.Click("Toolbar_Redo");
			Assert.Equal("// two\n// one\n" + program, Text(doc));

			// The drop-down lists both steps; its second item undoes both.
			var button = (ToolStripSplitButton)IdeFixture.Strip(undo);
			ide.Ui(() => button.ShowDropDown());
			try
			{
				// Items are read while the drop-down is open; the second item undoes both steps,
				// leaving Undo disabled.
				var items = ide.Ui(() => undo.Items.ToList());
				Assert.Equal(2, items.Count);
				ide.Ui(() => IdeFixture.Strip(items[1]).PerformClick());
			}
			finally
			{
				ide.Ui(() => button.HideDropDown());
			}
			Assert.Equal(program, Text(doc));
			ide.WaitFor(() => !undo.Enabled);
		}

		[Fact]
		public void BookmarksAreToggledVisitedRoundTheTextKeptInTheSettingsAndCleared()
		{
			SourceDocument doc = Open("Marks.kpl", "Program Marks\n    Method Main()\n        Define a As Integer\n        a = 1\n        a = 2\n        a = 3\n    End Method\nEnd Program\n");
			Advanced(true);
			try
			{
				Caret(doc, 2, 4);
				ide.Click("CodeMenu_ToggleBookmark");
				Caret(doc, 5, 4);
				ide.Click("CodeMenu_ToggleBookmark");
				// Bookmarks are saved as their 0-based line numbers joined by commas.
				Assert.Equal("2,5", ide.Ui(() => doc.SaveSettings().GetProperty("Bookmarks", "")));

				// From the last bookmark Next goes round to the first; Previous goes back.
				ide.Click("CodeMenu_NextBookmark");
				Assert.Equal(2, CaretLine(doc));
				ide.Click("CodeMenu_PreviousBookmark");
				Assert.Equal(5, CaretLine(doc));
				Caret(doc, 3, 0);
				ide.Click("CodeMenu_NextBookmark");
				Assert.Equal(5, CaretLine(doc));

				// Toggling a bookmarked line takes its bookmark off.
				ide.Click("CodeMenu_ToggleBookmark");
				Assert.Equal("2", ide.Ui(() => doc.SaveSettings().GetProperty("Bookmarks", "")));
				ide.Click("CodeMenu_ClearBookmarks");
				Assert.Equal("", ide.Ui(() => doc.SaveSettings().GetProperty("Bookmarks", "")));
			}
			finally
			{
				Advanced(false);
			}
		}

		[Fact]
		public void TheBackgroundParseShowsClassesAndMethodsInTheProgramExplorerAndMarksSyntaxErrors()
		{
			SourceDocument doc = Open("Parsed.kpl", "Program Parsed\n    Method Main()\n    End Method\nEnd Program\n");
			const string program = "Program Parsed\n    Class Robot\n        Method Walk()\n            Define steps As Integer\n        End Method\n        If steps > 1 Then\n        End If\n    End Class\n\n    Method Main()\n    End Method\nEnd Program\n";
			ide.Ui(() => doc.Document.ReplaceText(0, doc.Document.Length, program));
			Caret(doc, 3, 0);
			// The parse runs a second after the last edit.
			ide.WaitFor(() => doc.CurrentMethod == "Walk", 10);
			Assert.Equal("Robot", ide.Ui(() => doc.CurrentClass));

			var types = ide.Ui(() => doc.ProgramStructure.Namespaces[0].Types.Cast<System.CodeDom.CodeTypeDeclaration>().ToList());
			Assert.Contains(types.Single(t => t.Name == "Robot").Members.Cast<System.CodeDom.CodeTypeMember>(), m => m.Name == "Walk");
			var tree = (TreeView)Private(ide.Field("View_ProgramExplorer"), "View_ProgramExplorer");
			ide.WaitFor(() => Nodes(tree.Nodes).Any(n => n.Text == "Robot" && n.Nodes.Cast<TreeNode>().Any(m => m.Text == "Walk")));

			// An If outside a method is marked.
			var error = ide.Ui(() => Indicators(doc).Single(i => i.Name == "SyntaxError"));
			Assert.Equal(ide.Ui(() => doc.Document.Lines[5].StartOffset + 8), error.Offset);
			Assert.Equal(2, error.Length);

			// The Program Explorer's Refresh parses at once: without the If there is no mark.
			ide.Ui(() => doc.Document.ReplaceText(doc.Document.Lines[5].StartOffset, doc.Document.Lines[7].StartOffset - doc.Document.Lines[5].StartOffset, ""));
			ide.Click("ProgramExplorer_RefreshButton");
			// Refresh parses at once, so the mark is gone without waiting.
			Assert.DoesNotContain(ide.Ui(() => Indicators(doc)), i => i.Name == "SyntaxError");
		}

		[Fact]
		public void AnEndKeywordWithNoOpenBlockIsMarkedAndTheProgramAfterItIsStillParsed()
		{
			SourceDocument doc = Open("Stray.kpl", "End If\nProgram Stray\n    Method Main()\n    End Method\nEnd Program\n");
			ide.Click("ProgramExplorer_RefreshButton");
			var error = ide.Ui(() => Indicators(doc).Single(i => i.Name == "SyntaxError"));
			// The stray "End If" is marked from offset 0 over its 6 characters, and the Program
			// after it still appears in the parse.
			Assert.Equal(0, error.Offset);
			Assert.Equal(6, error.Length);
			Assert.Contains(ide.Ui(() => doc.ProgramStructure.Namespaces[0].Types.Cast<System.CodeDom.CodeTypeDeclaration>().ToList()), t => t.Name == "Stray");
		}

		/// <summary>
		/// Walks the tree depth first, each node before its children.
		/// </summary>
		static IEnumerable<TreeNode> Nodes(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				yield return node;
				foreach (TreeNode child in Nodes(node.Nodes))
					yield return child;
			}
		}

		static List<SpanIndicator> Indicators(SourceDocument doc)
		{
			// Copies the document's indicators into a list so that LINQ can search them.
			var list = new List<SpanIndicator>();
			for (int i = 0; i < doc.Document.Indicators.Count; i++)
				list.Add((SpanIndicator)doc.Document.Indicators[i]);
			return list;
		}

		/// <summary>Types into the IDE's window as a keyboard does: xdotool sends the keys through the X server.</summary>
		void Type(string keys)
		{
			// The IDE window's handle is read on the UI thread; the key tool focuses that window
			// and waits for the focus before it sends the keys.
			long window = ide.Ui(() => ide.Ide.Handle.ToInt64());
			using (Process xdotool = Process.Start(new ProcessStartInfo("xdotool", "windowfocus --sync " + window + " " + keys) { UseShellExecute = false }))
				Assert.True(xdotool.WaitForExit(20000));
		}

		[Fact]
		public void EnterAfterABlocksFirstLineWritesItsEndLineWithTheCaretOnAnIndentedLine()
		{
			SourceDocument doc = Open("Blocks.kpl", "Program Blocks\n    Method Main()\n        Define x As Integer = 2\n        \n    End Method\nEnd Program\n");
			var editor = (Control)Private(doc, "Editor");
			// The caret goes to column 8 of the blank line, after its indentation.
			Caret(doc, 3, 8);
			ide.Ui(() => editor.Focus());
			Type("type --delay 20 \"If x > 1 Then\"");
			Type("key Return");
			// The document had 7 lines (the text ends in "\n"); Enter adds the indented line and
			// the End If, giving 9.
			ide.WaitFor(() => doc.Document.Lines.Count > 8, 20);
			string[] lines = Text(doc).Split('\n');
			Assert.Equal("        If x > 1 Then", lines[3]);
			Assert.Equal("            ", lines[4]);
			Assert.Equal("        End If", lines[5]);
			Assert.Equal("    End Method", lines[6]);
			// The caret ends at the end of the new line, after its 12 spaces.
			Assert.Equal(ide.Ui(() => doc.Document.Lines[4].EndOffset), ide.Ui(() => doc.ActiveView.CaretOffset));

			// A line that already has its End is not completed again.
			Caret(doc, 3, 21);
			Type("key Return");
			ide.WaitFor(() => doc.Document.Lines.Count > 9, 20);
			Assert.Equal(1, Text(doc).Split('\n').Count(l => l.Trim() == "End If"));
		}
	}
}
