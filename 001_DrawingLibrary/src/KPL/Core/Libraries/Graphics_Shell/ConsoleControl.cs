namespace KPL.Core.Libraries.Graphics_Shell
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Globalization;
	using System.Threading;
	using System.Windows.Forms;
	using RENROVEL.Core.Libraries.Graphics_Shell;

	/// <summary>
	/// The console panel of the program window. Text is written at the end of a PrintableRichEdit
	/// in the current font, colours, indents, bullet mode and alignment. Keys typed into it are
	/// queued; the Read methods take them from the queue, pumping messages while they wait, and
	/// do their own line editing (the edit box never edits its text itself).
	/// </summary>
	public class ConsoleControl : UserControl
	{
		internal PrintableRichEdit TextView;
		internal Queue<char> TypedKeys = new Queue<char>();

		internal int HangingIndent;
		internal int TextIndent;
		internal bool BulletMode;
		internal HorizontalAlignment TextAlignment = HorizontalAlignment.Left;
		internal Color FontColor = Color.Black;
		internal Font TextFont;

		public ConsoleControl()
		{
			TextView = new PrintableRichEdit();
			TextView.Dock = DockStyle.Fill;
			TextView.BorderStyle = BorderStyle.None;
			TextView.DetectUrls = false;
			TextView.HideSelection = false;
			TextView.KeyPress += new KeyPressEventHandler(OnTextKeyPress);
			Controls.Add(TextView);
			Initialize();
		}

		public bool ReadOnly
		{
			get { return TextView.ReadOnly; }
			set { TextView.ReadOnly = value; }
		}

		/// <summary>
		/// Empties the console and puts every format setting back to its default.
		/// </summary>
		public void Reset()
		{
			Clear();
			Initialize();
		}

		public void Initialize()
		{
			HangingIndent = 0;
			TextIndent = 0;
			BulletMode = false;
			TextAlignment = HorizontalAlignment.Left;
			FontColor = Color.Black;
			TextFont = new Font(FontFamily.GenericMonospace, 10f);
			TextView.BackColor = Color.White;
			TextView.Font = TextFont;
		}

		public void Clear()
		{
			TextView.Clear();
			TypedKeys.Clear();
		}

		public void Write(string Text)
		{
			Append(Text ?? "");
		}

		public void WriteLine(string Text)
		{
			Append((Text ?? "") + "\n");
		}

		/// <summary>
		/// Writes the text at the end and then formats it where it stands. (Mono's edit box loses
		/// its caret when text goes in behind an empty run of a new font or colour and wraps.)
		/// </summary>
		internal void Append(string Text)
		{
			if (Text.Length == 0)
				return;
			int start = TextView.TextLength;
			TextView.Select(start, 0);
			TextView.SelectedText = Text;
			TextView.Select(start, Text.Length);
			TextView.SelectionFont = TextFont;
			TextView.SelectionColor = FontColor;
			TextView.SelectionIndent = TextIndent;
			TextView.SelectionHangingIndent = HangingIndent;
			TextView.SelectionBullet = BulletMode;
			// Aligned from the start of its paragraph: from a later line of a wrapped first
			// paragraph, Mono's edit box runs past the first line looking for that start.
			int paragraph = start == 0 ? 0 : TextView.Text.LastIndexOf('\n', start - 1) + 1;
			TextView.Select(paragraph, TextView.TextLength - paragraph);
			TextView.SelectionAlignment = TextAlignment;
			TextView.Select(TextView.TextLength, 0);
			TextView.ScrollToCaret();
		}

		/// <summary>
		/// Removes the last Count characters of the console text.
		/// </summary>
		internal void RemoveLast(int Count)
		{
			if (Count <= 0)
				return;
			bool readOnly = TextView.ReadOnly;
			TextView.ReadOnly = false;
			TextView.Select(TextView.TextLength - Count, Count);
			TextView.SelectedText = "";
			TextView.ReadOnly = readOnly;
		}

		#region Key input

		/// <summary>
		/// Queues one typed key: a character, '\r' for Enter or '\b' for Backspace.
		/// </summary>
		internal void TypeKey(char Key)
		{
			lock (TypedKeys)
			{
				TypedKeys.Enqueue(Key);
			}
		}

		internal void ClearTypedKeys()
		{
			lock (TypedKeys)
			{
				TypedKeys.Clear();
			}
		}

		/// <summary>
		/// Every key reaches the console here, under Application.Run and DoEvents alike; the edit
		/// box itself inserts nothing.
		/// </summary>
		internal void OnTextKeyPress(object sender, KeyPressEventArgs e)
		{
			if (!char.IsControl(e.KeyChar) || e.KeyChar == '\r' || e.KeyChar == '\b')
			{
				TypeKey(e.KeyChar);
			}
			e.Handled = true;
		}

		/// <summary>
		/// Waits for the next typed key, pumping messages so the window and its buttons keep
		/// working meanwhile.
		/// </summary>
		internal char NextKey()
		{
			if (TextView.CanFocus && !TextView.Focused)
			{
				TextView.Focus();
			}
			while (true)
			{
				lock (TypedKeys)
				{
					if (TypedKeys.Count > 0)
					{
						return TypedKeys.Dequeue();
					}
				}
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Reads one key; with Echo the key is written to the console.
		/// </summary>
		public string ReadChar(bool Echo)
		{
			char key = NextKey();
			string text = key == '\r' ? "\n" : key.ToString();
			if (Echo && key != '\b')
			{
				Write(text);
			}
			return text;
		}

		/// <summary>
		/// Writes the prompt and reads a line up to Enter; Backspace takes back the last character.
		/// The line is shown as it is typed; with Echo it stays in the console followed by a new
		/// line, without it the typed text is taken away again.
		/// </summary>
		public string ReadLine(string Prompt, bool Echo)
		{
			Write(Prompt);
			System.Text.StringBuilder line = new System.Text.StringBuilder();
			while (true)
			{
				char key = NextKey();
				if (key == '\r')
				{
					break;
				}
				if (key == '\b')
				{
					if (line.Length > 0)
					{
						line.Length--;
						RemoveLast(1);
					}
					continue;
				}
				line.Append(key);
				Write(key.ToString());
			}

			if (Echo)
			{
				WriteLine("");
			}
			else
			{
				RemoveLast(line.Length);
			}
			return line.ToString();
		}

		/// <summary>
		/// Reads a line until it holds a number, asking again after anything that is not one.
		/// </summary>
		public double ReadDecimal(string Prompt, bool Echo)
		{
			while (true)
			{
				string text = ReadLine(Prompt, Echo);
				double value;
				if (double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out value)
					|| double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					return value;
				}
				NotANumber(text, Echo);
			}
		}

		/// <summary>
		/// Reads a line until it holds a whole number, asking again after anything that is not one.
		/// </summary>
		public int ReadInt(string Prompt, bool Echo)
		{
			while (true)
			{
				string text = ReadLine(Prompt, Echo);
				int value;
				if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.CurrentCulture, out value))
				{
					return value;
				}
				NotANumber(text, Echo);
			}
		}

		internal void NotANumber(string Text, bool Echo)
		{
			if (!Echo)
			{
				WriteLine("");
			}
			WriteLine(ResourceStrings.GetFormattedMessage("Console", "NotANumber", "'{0}' is not a number, please try again", Text));
		}

		#endregion

		#region Format settings

		public int GetHangingIndent() { return HangingIndent; }
		public void SetHangingIndent(int Indent) { HangingIndent = Indent; }

		public int GetTextIndent() { return TextIndent; }
		public void SetTextIndent(int Indent) { TextIndent = Indent; }

		public bool GetBulletMode() { return BulletMode; }
		public void SetBulletMode(bool IsBulletModeOn) { BulletMode = IsBulletModeOn; }

		public HorizontalAlignment GetTextAlignment() { return TextAlignment; }
		public void SetTextAlignment(HorizontalAlignment Alignment) { TextAlignment = Alignment; }

		public Color GetBackgroundColor() { return TextView.BackColor; }
		public void SetBackgroundColor(Color Color) { TextView.BackColor = Color; }

		public Color GetFontColor() { return FontColor; }
		public void SetFontColor(Color Color) { FontColor = Color; }

		public double GetFontSize() { return TextFont.SizeInPoints; }

		public void SetFontSize(double FontSize)
		{
			TextFont = new Font(TextFont.FontFamily, (float)FontSize, TextFont.Style);
		}

		public bool GetFontStyle(FontStyle Style)
		{
			return (TextFont.Style & Style) == Style;
		}

		public void SetFontStyle(FontStyle Style, bool On)
		{
			FontStyle style = On ? (TextFont.Style | Style) : (TextFont.Style & ~Style);
			TextFont = new Font(TextFont.FontFamily, TextFont.SizeInPoints, style);
		}

		public void SetFontStyle(bool Bold, bool Italic, bool Underline)
		{
			FontStyle style = TextFont.Style & FontStyle.Strikeout;
			if (Bold) style |= FontStyle.Bold;
			if (Italic) style |= FontStyle.Italic;
			if (Underline) style |= FontStyle.Underline;
			TextFont = new Font(TextFont.FontFamily, TextFont.SizeInPoints, style);
		}

		public Font GetFont() { return TextFont; }
		public void SetFont(Font Font) { TextFont = Font; }

		#endregion
	}
}
