// Stand-in for SyntaxEditor's editor control (written from 006's calls and what the IDE's editor
// tab needs): an owner-drawn, double-buffered control over a Document. It draws the tokens in their
// styles' colours, the selection, the indicators, an indicator margin and line numbers, and edits
// with the keyboard, the mouse and the clipboard. One view; no folding, no IntelliPrompt.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public class KeyTypedEventArgs : EventArgs
	{
		public KeyTypedEventArgs(char keyChar)
		{
			KeyChar = keyChar;
		}

		/// <summary>
		/// The character typed: '\r' for Enter, '\t' for Tab, '\b' for Backspace.
		/// </summary>
		public char KeyChar { get; private set; }
	}

	public class IndicatorMarginClickEventArgs : EventArgs
	{
		public IndicatorMarginClickEventArgs(int lineIndex)
		{
			LineIndex = lineIndex;
		}

		/// <summary>
		/// The 0-based line beside which the margin was clicked.
		/// </summary>
		public int LineIndex { get; private set; }
	}

	/// <summary>
	/// The selected range of a view: from the anchor, where it began, to the caret.
	/// </summary>
	public class Selection
	{
		readonly SyntaxEditor editor;
		internal int Anchor;
		internal int Caret;

		internal Selection(SyntaxEditor editor)
		{
			this.editor = editor;
		}

		public int StartOffset
		{
			get { return Math.Min(Anchor, Caret); }
		}

		public int EndOffset
		{
			get { return Math.Max(Anchor, Caret); }
		}

		public int Length
		{
			get { return EndOffset - StartOffset; }
		}

		public void SelectAll()
		{
			editor.SetSelection(0, editor.Document.Length);
		}

		/// <summary>
		/// Selects length characters from offset and leaves the caret at their end.
		/// </summary>
		public void SelectRange(int offset, int length)
		{
			editor.SetSelection(offset, offset + length);
		}
	}

	/// <summary>
	/// The editor's view of its document: selection, caret, scrolling and the clipboard.
	/// </summary>
	public class EditorView
	{
		readonly SyntaxEditor editor;

		internal EditorView(SyntaxEditor editor)
		{
			this.editor = editor;
			Selection = new Selection(editor);
		}

		public Selection Selection { get; private set; }

		/// <summary>
		/// Setting it empties the selection.
		/// </summary>
		public int CaretOffset
		{
			get { return Selection.Caret; }
			set { editor.SetSelection(value, value); }
		}

		public string SelectedText
		{
			get { return editor.Document.Text.Substring(Selection.StartOffset, Selection.Length); }
		}

		/// <summary>
		/// The 0-based line shown at the top.
		/// </summary>
		public int FirstVisibleLine
		{
			get { return editor.FirstLine; }
			set { editor.ScrollToLine(value); }
		}

		public void ScrollToCaret()
		{
			editor.ScrollToCaret();
		}

		public void Cut()
		{
			Copy();
			editor.ReplaceSelection("", "Cut", false);
		}

		public void Copy()
		{
			if (Selection.Length > 0)
				Clipboard.SetText(SelectedText.Replace("\n", Environment.NewLine));
		}

		public void Paste()
		{
			if (Clipboard.ContainsText())
				editor.ReplaceSelection(Clipboard.GetText(), "Paste", false);
		}

		/// <summary>
		/// The offset of the character under a point in the editor's client coordinates, or -1
		/// when the point is not over text.
		/// </summary>
		public int OffsetFromPoint(Point point)
		{
			return editor.HitTest(point, false);
		}
	}

	public class SyntaxEditor : Control
	{
		const int IndicatorMarginWidth = 16;
		const int TabSize = 4;
		const int TextPadding = 4;

		readonly VScrollBar vScroll = new VScrollBar();
		readonly HScrollBar hScroll = new HScrollBar();
		readonly Timer caretTimer = new Timer();
		readonly StringFormat format;
		readonly StringFormat numberFormat;
		Document document;
		bool lineNumberMarginVisible;
		int firstLine;
		int scrollX;
		int lineHeight;
		float charWidth;
		bool caretShown;
		// The column Up and Down keep to; -1 until one of them is pressed.
		int desiredColumn = -1;
		bool mouseSelecting;
		// Set while this control changes the document, which then places the caret itself.
		bool editing;

		public SyntaxEditor()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			BackColor = Color.White;
			ForeColor = Color.Black;
			Cursor = Cursors.IBeam;
			format = (StringFormat)StringFormat.GenericTypographic.Clone();
			format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
			numberFormat = (StringFormat)format.Clone();
			numberFormat.Alignment = StringAlignment.Far;
			vScroll.Cursor = hScroll.Cursor = Cursors.Default;
			vScroll.ValueChanged += delegate { firstLine = vScroll.Value; Invalidate(); };
			hScroll.ValueChanged += delegate { scrollX = hScroll.Value; Invalidate(); };
			Controls.Add(vScroll);
			Controls.Add(hScroll);
			caretTimer.Interval = 500;
			caretTimer.Tick += delegate { caretShown = !caretShown; InvalidateCaret(); };
			ActiveView = new EditorView(this);
			Font = CreateDefaultFont();
			Document = new Document();
		}

		/// <summary>
		/// DejaVu Sans Mono where it is installed: the monospace font that Mono picks otherwise
		/// (Nimbus Mono) joins "fi" into one glyph, which puts the text off the column grid.
		/// </summary>
		static Font CreateDefaultFont()
		{
			foreach (FontFamily family in FontFamily.Families)
			{
				if (family.Name == "DejaVu Sans Mono")
					return new Font(family, 10f);
			}
			return new Font(FontFamily.GenericMonospace, 10f);
		}

		/// <summary>
		/// After the caret or the selection has moved.
		/// </summary>
		public event EventHandler SelectionChanged;

		/// <summary>
		/// After a typed key (a character, Enter, Tab or Backspace) has changed the text.
		/// </summary>
		public event EventHandler<KeyTypedEventArgs> KeyTyped;

		public event EventHandler<IndicatorMarginClickEventArgs> IndicatorMarginClick;

		public Document Document
		{
			get { return document; }
			set
			{
				if (document != null)
				{
					document.DocumentTextChanged -= Document_TextChanged;
					document.Changed -= Document_Changed;
				}
				document = value ?? new Document();
				document.DocumentTextChanged += Document_TextChanged;
				document.Changed += Document_Changed;
				firstLine = 0;
				scrollX = 0;
				SetSelection(0, 0);
				UpdateScrollBars();
				Invalidate();
			}
		}

		public EditorView ActiveView { get; private set; }

		/// <summary>
		/// Kept for the designer; brackets are not highlighted.
		/// </summary>
		public bool BracketHighlightingVisible { get; set; }

		public bool LineNumberMarginVisible
		{
			get { return lineNumberMarginVisible; }
			set
			{
				lineNumberMarginVisible = value;
				UpdateScrollBars();
				Invalidate();
			}
		}

		internal int FirstLine
		{
			get { return firstLine; }
		}

		Selection Selection
		{
			get { return ActiveView.Selection; }
		}

		int TextLeft
		{
			get
			{
				int numbers = 0;
				if (lineNumberMarginVisible)
					numbers = (int)Math.Ceiling(Math.Max(3, document.Lines.Count.ToString().Length) * charWidth) + 8;
				return IndicatorMarginWidth + numbers + TextPadding;
			}
		}

		int TextHeight
		{
			get { return Math.Max(0, ClientSize.Height - hScroll.Height); }
		}

		int TextRight
		{
			get { return Math.Max(0, ClientSize.Width - vScroll.Width); }
		}

		int VisibleLines
		{
			get { return Math.Max(1, TextHeight / lineHeight); }
		}

		#region Selection and scrolling

		internal void SetSelection(int anchor, int caret)
		{
			anchor = Math.Max(0, Math.Min(anchor, document.Length));
			caret = Math.Max(0, Math.Min(caret, document.Length));
			caretShown = true;
			if (anchor == Selection.Anchor && caret == Selection.Caret)
				return;
			Selection.Anchor = anchor;
			Selection.Caret = caret;
			Invalidate();
			if (SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}

		internal void ScrollToLine(int line)
		{
			firstLine = Math.Max(0, Math.Min(line, document.Lines.Count - VisibleLines));
			if (vScroll.Maximum >= firstLine)
				vScroll.Value = firstLine;
			Invalidate();
		}

		internal void ScrollToCaret()
		{
			Position caret = document.OffsetToPosition(Selection.Caret);
			if (caret.Line < firstLine)
				ScrollToLine(caret.Line);
			else if (caret.Line >= firstLine + VisibleLines)
				ScrollToLine(caret.Line - VisibleLines + 1);
			int x = (int)(VisualColumn(document.Lines[caret.Line].Text, caret.Character) * charWidth);
			int width = TextRight - TextLeft;
			if (x < scrollX || x > scrollX + width - charWidth)
			{
				scrollX = Math.Max(0, Math.Min(x - width / 2, hScroll.Maximum - hScroll.LargeChange + 1));
				hScroll.Value = scrollX;
				Invalidate();
			}
		}

		void UpdateScrollBars()
		{
			DocumentLineCollection lines = document.Lines;
			int columns = 0;
			for (int i = 0; i < lines.Count; i++)
				columns = Math.Max(columns, VisualColumn(lines[i].Text, lines[i].Length));
			int width = Math.Max(1, TextRight - TextLeft);
			hScroll.LargeChange = width;
			hScroll.SmallChange = Math.Max(1, (int)charWidth);
			hScroll.Maximum = Math.Max(width, (int)((columns + 4) * charWidth));
			scrollX = Math.Min(scrollX, hScroll.Maximum - width + 1);
			hScroll.Value = scrollX;
			vScroll.LargeChange = VisibleLines;
			vScroll.Maximum = Math.Max(0, lines.Count - 1);
			firstLine = Math.Max(0, Math.Min(firstLine, lines.Count - VisibleLines));
			vScroll.Value = firstLine;
		}

		/// <summary>
		/// The offset at a point: the nearest caret place (for the mouse), or the character under
		/// it and -1 where there is none.
		/// </summary>
		internal int HitTest(Point point, bool nearest)
		{
			DocumentLineCollection lines = document.Lines;
			int line = firstLine + (int)Math.Floor(point.Y / (double)lineHeight);
			if (!nearest && (point.X < TextLeft || line < 0 || line >= lines.Count))
				return -1;
			DocumentLine documentLine = lines[Math.Max(0, Math.Min(line, lines.Count - 1))];
			float column = (point.X - TextLeft + scrollX) / charWidth;
			string text = documentLine.Text;
			int visual = 0;
			for (int i = 0; i < text.Length; i++)
			{
				int width = text[i] == '\t' ? TabSize - visual % TabSize : 1;
				if (column < visual + (nearest ? width / 2f : width))
					return documentLine.StartOffset + i;
				visual += width;
			}
			return nearest ? documentLine.EndOffset : -1;
		}

		static int VisualColumn(string line, int character)
		{
			int column = 0;
			for (int i = 0; i < character && i < line.Length; i++)
				column += line[i] == '\t' ? TabSize - column % TabSize : 1;
			return column;
		}

		static string ExpandTabs(string text, int column)
		{
			if (text.IndexOf('\t') < 0)
				return text;
			StringBuilder expanded = new StringBuilder();
			foreach (char c in text)
			{
				if (c == '\t')
					expanded.Append(' ', TabSize - (column + expanded.Length) % TabSize);
				else
					expanded.Append(c);
			}
			return expanded.ToString();
		}

		#endregion

		#region Editing

		/// <summary>
		/// Replaces the selection and puts the caret after the new text.
		/// </summary>
		internal void ReplaceSelection(string text, string description, bool typing)
		{
			int start = Selection.StartOffset;
			int length = Selection.Length;
			text = Document.Normalize(text);
			if (length == 0 && text.Length == 0)
				return;
			editing = true;
			try
			{
				document.ReplaceText(start, length, text, description, typing);
			}
			finally
			{
				editing = false;
			}
			SetSelection(start + text.Length, start + text.Length);
			ScrollToCaret();
		}

		void Document_TextChanged(object sender, DocumentModificationEventArgs e)
		{
			DocumentModification change = e.Modification;
			if (!editing)
			{
				desiredColumn = -1;
				if (change.IsUndoRedo)
				{
					int offset = change.Offset + change.InsertedLength;
					SetSelection(offset, offset);
				}
				else
				{
					SetSelection(MapOffset(Selection.Anchor, change), MapOffset(Selection.Caret, change));
				}
			}
			UpdateScrollBars();
			if (!editing && change.IsUndoRedo)
				ScrollToCaret();
			Invalidate();
		}

		/// <summary>
		/// Where an offset goes when others change the text: text inserted at it goes after it.
		/// </summary>
		static int MapOffset(int offset, DocumentModification change)
		{
			if (offset <= change.Offset)
				return offset;
			return Math.Max(change.Offset, offset - change.DeletedLength) + change.InsertedLength;
		}

		void Document_Changed(object sender, EventArgs e)
		{
			UpdateScrollBars();
			Invalidate();
		}

		void MoveCaret(int offset, bool extend)
		{
			SetSelection(extend ? Selection.Anchor : offset, offset);
			ScrollToCaret();
		}

		void MoveLines(int count, bool extend)
		{
			Position caret = document.OffsetToPosition(Selection.Caret);
			if (desiredColumn < 0)
				desiredColumn = VisualColumn(document.Lines[caret.Line].Text, caret.Character);
			int line = Math.Max(0, Math.Min(caret.Line + count, document.Lines.Count - 1));
			int offset = HitTest(new Point(TextLeft - scrollX + (int)(desiredColumn * charWidth), (line - firstLine) * lineHeight), true);
			int column = desiredColumn;
			MoveCaret(offset, extend);
			desiredColumn = column;
		}

		static int CharClass(char c)
		{
			if (c == '\n')
				return 0;
			if (char.IsWhiteSpace(c))
				return 1;
			return char.IsLetterOrDigit(c) || c == '_' ? 2 : 3;
		}

		/// <summary>
		/// The start of the next word (a run of one class of character, then blanks).
		/// </summary>
		int WordRight(int offset)
		{
			string text = document.Text;
			if (offset >= text.Length)
				return text.Length;
			int kind = CharClass(text[offset++]);
			if (kind == 0)
				return offset;
			while (offset < text.Length && CharClass(text[offset]) == kind)
				offset++;
			while (offset < text.Length && CharClass(text[offset]) == 1)
				offset++;
			return offset;
		}

		int WordLeft(int offset)
		{
			string text = document.Text;
			if (offset == 0)
				return 0;
			offset--;
			while (offset > 0 && CharClass(text[offset]) == 1)
				offset--;
			int kind = CharClass(text[offset]);
			while (kind != 0 && offset > 0 && CharClass(text[offset - 1]) == kind)
				offset--;
			return offset;
		}

		void DeleteOrSelection(int start, int end)
		{
			if (Selection.Length == 0)
				SetSelection(Math.Max(0, start), Math.Min(end, document.Length));
			ReplaceSelection("", "Delete", false);
		}

		void OnKeyTyped(char c)
		{
			if (KeyTyped != null)
				KeyTyped(this, new KeyTypedEventArgs(c));
		}

		/// <summary>
		/// Every typed character is the editor's: otherwise Mono hands letters that are menu
		/// mnemonics to the menus.
		/// </summary>
		protected override bool IsInputChar(char charCode)
		{
			return true;
		}

		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData & Keys.KeyCode)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
				case Keys.Home:
				case Keys.End:
				case Keys.PageUp:
				case Keys.PageDown:
				case Keys.Enter:
					return true;
				case Keys.Tab:
					return (keyData & Keys.Control) == 0;
			}
			return base.IsInputKey(keyData);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (e.Handled)
				return;
			int caret = Selection.Caret;
			DocumentLine line = document.Lines[document.Lines.IndexOf(caret)];
			bool shift = e.Shift;
			e.Handled = true;
			switch (e.KeyCode)
			{
				case Keys.Left:
					desiredColumn = -1;
					if (Selection.Length > 0 && !shift)
						MoveCaret(Selection.StartOffset, false);
					else
						MoveCaret(e.Control ? WordLeft(caret) : caret - 1, shift);
					break;
				case Keys.Right:
					desiredColumn = -1;
					if (Selection.Length > 0 && !shift)
						MoveCaret(Selection.EndOffset, false);
					else
						MoveCaret(e.Control ? WordRight(caret) : caret + 1, shift);
					break;
				case Keys.Up:
					MoveLines(-1, shift);
					break;
				case Keys.Down:
					MoveLines(1, shift);
					break;
				case Keys.PageUp:
					ScrollToLine(firstLine - VisibleLines);
					MoveLines(-VisibleLines, shift);
					break;
				case Keys.PageDown:
					ScrollToLine(firstLine + VisibleLines);
					MoveLines(VisibleLines, shift);
					break;
				case Keys.Home:
					desiredColumn = -1;
					if (e.Control)
					{
						MoveCaret(0, shift);
					}
					else
					{
						// First to the indented start, then to the line's start.
						string text = line.Text;
						int indent = text.Length - text.TrimStart(' ', '\t').Length;
						MoveCaret(line.StartOffset + (caret == line.StartOffset + indent ? 0 : indent), shift);
					}
					break;
				case Keys.End:
					desiredColumn = -1;
					MoveCaret(e.Control ? document.Length : line.EndOffset, shift);
					break;
				case Keys.Back:
					DeleteOrSelection(caret - 1, caret);
					OnKeyTyped('\b');
					break;
				case Keys.Delete:
					if (shift)
						ActiveView.Cut();
					else
						DeleteOrSelection(caret, caret + 1);
					break;
				case Keys.Insert:
					if (e.Control)
						ActiveView.Copy();
					else if (shift)
						ActiveView.Paste();
					break;
				case Keys.Enter:
				{
					// The new line starts with the current one's indentation.
					string text = line.Text.Substring(0, Math.Max(0, Selection.StartOffset - line.StartOffset));
					ReplaceSelection("\n" + text.Substring(0, text.Length - text.TrimStart(' ', '\t').Length), "Enter", false);
					OnKeyTyped('\r');
					break;
				}
				case Keys.Tab:
					ReplaceSelection(new string(' ', TabSize - VisualColumn(line.Text, caret - line.StartOffset) % TabSize), "Typing", true);
					OnKeyTyped('\t');
					break;
				case Keys.A:
				case Keys.C:
				case Keys.X:
				case Keys.V:
				case Keys.Z:
				case Keys.Y:
					if (!e.Control || e.Alt)
					{
						e.Handled = false;
						break;
					}
					if (e.KeyCode == Keys.A)
						Selection.SelectAll();
					else if (e.KeyCode == Keys.C)
						ActiveView.Copy();
					else if (e.KeyCode == Keys.X)
						ActiveView.Cut();
					else if (e.KeyCode == Keys.V)
						ActiveView.Paste();
					else if (e.KeyCode == Keys.Z)
						document.UndoRedo.Undo();
					else
						document.UndoRedo.Redo();
					break;
				default:
					e.Handled = false;
					break;
			}
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			base.OnKeyPress(e);
			// Control characters (Enter, Tab, Backspace, Ctrl+letter) were dealt with in OnKeyDown.
			if (e.Handled || e.KeyChar < ' ' || e.KeyChar == '\x7f')
				return;
			desiredColumn = -1;
			ReplaceSelection(e.KeyChar.ToString(), "Typing", true);
			OnKeyTyped(e.KeyChar);
			e.Handled = true;
		}

		#endregion

		#region Mouse

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			desiredColumn = -1;
			int line = firstLine + e.Y / lineHeight;
			if (e.X < TextLeft)
			{
				if (e.Button == MouseButtons.Left && line < document.Lines.Count)
				{
					if (e.X < IndicatorMarginWidth)
					{
						if (IndicatorMarginClick != null)
							IndicatorMarginClick(this, new IndicatorMarginClickEventArgs(line));
					}
					else
					{
						// The line number margin selects the line.
						DocumentLine documentLine = document.Lines[line];
						SetSelection(documentLine.StartOffset, Math.Min(document.Length, documentLine.EndOffset + 1));
					}
				}
				return;
			}
			int offset = HitTest(e.Location, true);
			if (e.Button == MouseButtons.Left)
			{
				MoveCaret(offset, (ModifierKeys & Keys.Shift) != 0);
				mouseSelecting = true;
			}
			else if (offset < Selection.StartOffset || offset > Selection.EndOffset)
			{
				MoveCaret(offset, false);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (mouseSelecting)
				MoveCaret(HitTest(e.Location, true), true);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			mouseSelecting = false;
		}

		/// <summary>
		/// Selects the word (or the character) under the mouse.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			mouseSelecting = false;
			int offset = HitTest(e.Location, false);
			if (offset < 0)
				return;
			string text = document.Text;
			int kind = CharClass(text[offset]);
			int start = offset, end = offset + 1;
			while (kind == 2 && start > 0 && CharClass(text[start - 1]) == 2)
				start--;
			while (kind == 2 && end < text.Length && CharClass(text[end]) == 2)
				end++;
			SetSelection(start, end);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			ScrollToLine(firstLine - e.Delta / 120 * 3);
		}

		#endregion

		#region Drawing

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			using (Bitmap bitmap = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(bitmap))
				charWidth = g.MeasureString(new string('M', 50), Font, PointF.Empty, format).Width / 50;
			lineHeight = Font.Height + 1;
			if (document != null)
				UpdateScrollBars();
			Invalidate();
		}

		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);
			int width = SystemInformation.VerticalScrollBarWidth;
			int height = SystemInformation.HorizontalScrollBarHeight;
			vScroll.SetBounds(ClientSize.Width - width, 0, width, Math.Max(0, ClientSize.Height - height));
			hScroll.SetBounds(0, ClientSize.Height - height, Math.Max(0, ClientSize.Width - width), height);
			if (document != null)
				UpdateScrollBars();
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			caretShown = true;
			caretTimer.Start();
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			caretTimer.Stop();
			mouseSelecting = false;
			Invalidate();
		}

		Rectangle CaretBounds()
		{
			Position caret = document.OffsetToPosition(Selection.Caret);
			int x = TextLeft - scrollX + (int)(VisualColumn(document.Lines[caret.Line].Text, caret.Character) * charWidth);
			return new Rectangle(x - 1, (caret.Line - firstLine) * lineHeight, 2, lineHeight);
		}

		void InvalidateCaret()
		{
			Invalidate(CaretBounds());
		}

		/// <summary>
		/// The span's part on a line, in client coordinates; empty when it is not on the line.
		/// </summary>
		Rectangle SpanBounds(DocumentLine line, string lineText, int y, int start, int end)
		{
			if (start > line.EndOffset || end < line.StartOffset)
				return Rectangle.Empty;
			int left = TextLeft - scrollX;
			int x1 = left + (int)(VisualColumn(lineText, Math.Max(start, line.StartOffset) - line.StartOffset) * charWidth);
			int x2 = left + (int)(VisualColumn(lineText, Math.Min(end, line.EndOffset) - line.StartOffset) * charWidth);
			return new Rectangle(x1, y, x2 - x1, lineHeight);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			int textLeft = TextLeft, textRight = TextRight, textHeight = TextHeight;
			g.FillRectangle(SystemBrushes.Control, 0, 0, IndicatorMarginWidth, textHeight);
			g.FillRectangle(SystemBrushes.Control, textRight, textHeight, ClientSize.Width - textRight, ClientSize.Height - textHeight);
			using (Brush back = new SolidBrush(BackColor))
				g.FillRectangle(back, IndicatorMarginWidth, 0, textRight - IndicatorMarginWidth, textHeight);
			if (lineNumberMarginVisible)
				g.DrawLine(SystemPens.ControlDark, textLeft - TextPadding / 2, 0, textLeft - TextPadding / 2, textHeight);

			DocumentLineCollection lines = document.Lines;
			TokenCollection tokens = document.Tokens;
			IndicatorCollection indicators = document.Indicators;
			Rectangle textArea = new Rectangle(textLeft, 0, Math.Max(0, textRight - textLeft), textHeight);
			Color selectionColor = Focused ? Color.FromArgb(173, 214, 255) : Color.FromArgb(220, 220, 220);
			// Each document line takes exactly one row here, however long it is: text past the
			// right edge is clipped and can only be reached by scrolling sideways. The real
			// SyntaxEditor can instead wrap long lines when its word wrap is turned on.
			for (int index = firstLine; index < lines.Count && (index - firstLine) * lineHeight < textHeight; index++)
			{
				DocumentLine line = lines[index];
				string lineText = line.Text;
				int y = (index - firstLine) * lineHeight;
				if (lineNumberMarginVisible)
					g.DrawString((index + 1).ToString(), Font, SystemBrushes.GrayText, new RectangleF(IndicatorMarginWidth, y, textLeft - IndicatorMarginWidth - TextPadding - 2, lineHeight), numberFormat);
				g.SetClip(textArea);

				// Backgrounds: indicators, then the selection (with its line feed, if selected).
				for (int i = 0; i < indicators.Count; i++)
				{
					SpanIndicator indicator = indicators[i];
					if ((indicator.Marks & IndicatorMarks.Background) == 0)
						continue;
					Rectangle bounds = SpanBounds(line, lineText, y, indicator.Offset, indicator.Offset + indicator.Length);
					if (!bounds.IsEmpty && indicator.FullLine)
						bounds = new Rectangle(textLeft, y, textArea.Width, lineHeight);
					using (Brush brush = new SolidBrush(indicator.Color))
						g.FillRectangle(brush, bounds);
				}
				Rectangle selection = SpanBounds(line, lineText, y, Selection.StartOffset, Selection.EndOffset);
				if (Selection.EndOffset > line.EndOffset && Selection.StartOffset <= line.EndOffset)
					selection.Width += (int)(charWidth / 2);
				using (Brush brush = new SolidBrush(selectionColor))
					g.FillRectangle(brush, selection);

				// The text, token by token in their styles' colours.
				int x = textLeft - scrollX;
				if (tokens.Count > 1)
				{
					int column = 0;
					for (int t = tokens.IndexOf(line.StartOffset); t < tokens.Count - 1 && tokens[t].StartOffset < line.EndOffset; t++)
					{
						Token token = tokens[t];
						int start = Math.Max(token.StartOffset, line.StartOffset);
						string part = lineText.Substring(start - line.StartOffset, Math.Min(token.EndOffset, line.EndOffset) - start);
						part = ExpandTabs(part, column);
						HighlightingStyle style = token.CustomHighlightingStyle ?? token.Style;
						using (Brush brush = new SolidBrush(style != null ? style.ForeColor : ForeColor))
							g.DrawString(part, Font, brush, x + column * charWidth, y, format);
						column += part.Length;
					}
				}
				else
				{
					using (Brush brush = new SolidBrush(ForeColor))
						g.DrawString(ExpandTabs(lineText, 0), Font, brush, x, y, format);
				}

				// Marks over the text, and glyphs beside the first line of their spans.
				for (int i = 0; i < indicators.Count; i++)
				{
					SpanIndicator indicator = indicators[i];
					if ((indicator.Marks & IndicatorMarks.Marks) != 0)
					{
						Rectangle bounds = SpanBounds(line, lineText, y, indicator.Offset, indicator.Offset + indicator.Length);
						if (bounds.Width > 0)
							indicator.DrawMarks(g, bounds);
					}
				}
				g.ResetClip();
				for (int i = 0; i < indicators.Count; i++)
				{
					SpanIndicator indicator = indicators[i];
					if ((indicator.Marks & IndicatorMarks.Glyph) != 0 && lines.IndexOf(indicator.Offset) == index)
						indicator.DrawGlyph(g, new Rectangle(0, y, IndicatorMarginWidth, lineHeight));
				}
			}

			if (Focused && caretShown && Selection.Caret >= 0)
			{
				Rectangle caret = CaretBounds();
				if (caret.X >= textLeft - 1)
					g.FillRectangle(Brushes.Black, caret);
			}
			base.OnPaint(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				caretTimer.Dispose();
				format.Dispose();
				numberFormat.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion
	}
}
