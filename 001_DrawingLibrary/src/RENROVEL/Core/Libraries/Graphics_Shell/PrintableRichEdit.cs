namespace RENROVEL.Core.Libraries.Graphics_Shell
{
	using System;
	using System.Windows.Forms;
	using System.Drawing.Printing;
	using System.Runtime.InteropServices;

	/// <summary>
	/// This shell class wraps and modifies the base RichTextbox class that creates a persistent associated Printer class.
	/// Warning: This class is not stable, use with care.
	/// </summary>
	public class PrintableRichEdit : RichTextBox
	{
		#region Coordinates

		/// <summary>
		/// Passed to native code through Marshal.StructureToPtr, which copies fields in declaration
		/// order. The order Left, Top, Right, Bottom must not change.
		/// </summary>
		private struct TwipsRect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}
		#endregion

		#region Char Ranges

		private struct CharRange
		{
			public int StartChar;
			public int EndChar;
		}
		#endregion

		#region FormatRange Structure

		/// <summary>
		/// Field order is part of the native layout, as with TwipsRect.
		/// </summary>
		private struct FormatRange
		{
			public IntPtr Hdc;
			public IntPtr HdcTarget;
			public TwipsRect RenderRect;
			public TwipsRect PageRect;
			public CharRange Range;
		}
		#endregion

		/// <summary>
		/// Constructs a new PrintableRichEdit
		/// </summary>
		public PrintableRichEdit()
		{
			// Allows a transparent BackColor; OnPaintBackground is overridden to paint nothing.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		/// <summary>
		/// Overridden function. Has no effect.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}

		/// <summary>
		/// Prints everything in this editor.
		/// </summary>
		/// <param name="e">An existing PrintPageEventArgs to be used for printing</param>
		/// <returns>The character index of the first character that was not printed</returns>
		public int Print(PrintPageEventArgs e)
		{
			// Prints from index 0 to the text length, so the whole text is the requested range.
			return Print(0, this.Text.Length, e);
		}

		/// <summary>
		/// Prints a specific range of characters on the specified printer output using std. margins
		/// </summary>
		/// <param name="charFrom">The character index of the beginning of the range to print</param>
		/// <param name="charTo">The character index of the end of the range to print</param>
		/// <param name="e">An existing PrintPageEventArgs to be used for printing</param>
		/// <returns>The character index of the first character that was not printed</returns>
		public int Print(int charFrom, int charTo, PrintPageEventArgs e)
		{
			TwipsRect rectToPrint;
			TwipsRect rectPage;
			System.IntPtr res = System.IntPtr.Zero;

			// PrintPageEventArgs bounds are in hundredths of an inch, and 14.4 converts them to
			// twips at 1440 per inch. For example, a 100 margin (one inch) becomes 1440.
			rectToPrint.Top = (int)(e.MarginBounds.Top * 14.4);
			rectToPrint.Bottom = (int)(e.MarginBounds.Bottom * 14.4);
			rectToPrint.Left = (int)(e.MarginBounds.Left * 14.4);
			rectToPrint.Right = (int)(e.MarginBounds.Right * 14.4);

			rectPage.Top = (int)(e.PageBounds.Top * 14.4);
			rectPage.Bottom = (int)(e.PageBounds.Bottom * 14.4);
			rectPage.Left = (int)(e.PageBounds.Left * 14.4);
			rectPage.Right = (int)(e.PageBounds.Right * 14.4);

			// The characters that fit inside the margins are measured and drawn on the page.
			int charsFitted, linesFilled;
			string text = this.Text.Substring(charFrom, charTo - charFrom);
			e.Graphics.MeasureString(text, this.Font, e.MarginBounds.Size, System.Drawing.StringFormat.GenericDefault, out charsFitted, out linesFilled);
			using (System.Drawing.Brush brush = new System.Drawing.SolidBrush(this.ForeColor))
			{
				e.Graphics.DrawString(text.Substring(0, charsFitted), this.Font, brush, e.MarginBounds, System.Drawing.StringFormat.GenericDefault);
			}

			//return zero based character position following last one printed
			return charFrom + charsFitted;
		}

		/// <summary>
		/// Captures keys and returns true if they are to be pre-emted
		/// </summary>
		/// <param name="msg">The MSG structure to process</param>
		/// <returns>Boolean determining whether the key has been preempted</returns>
		protected override bool ProcessKeyMessage(ref Message msg)
		{
			const int WM_KEYDOWN = 0x100;
			int KeyCode = msg.WParam.ToInt32();

			// The key-down of Backspace, Enter and Tab is consumed here, so the base control never
			// edits its contents with them; their characters go on to KeyPress like all others.
			if (msg.Msg == WM_KEYDOWN && (KeyCode == (int)Keys.Back || KeyCode == (int)Keys.Enter || KeyCode == (int)Keys.Tab))
			{
				return true;
			}

			return base.ProcessKeyMessage(ref msg);
		}
	}
}
