/*
 * Shows a message in a read-only rich text box and hides itself five seconds after being made
 * visible, or when it is clicked. Setting Text runs Write. Write turns escaped characters and
 * <br/> into real ones, removes the b, i and u tags while switching bold, italic and underline for
 * the text after them, and then resizes the control to fit the text. Visibility and the hide timer
 * change together through the Visible property.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Velrenor
{
    internal class Tooltip : System.Windows.Forms.UserControl
    {
        const int WM_HSCROLL = 0x0114,
                  WM_VSCROLL = 0x115,
                  SB_LINEUP = 0, SB_LINELEFT = 0,
                  SB_LINEDOWN = 1, SB_LINERIGHT = 1,
                  SB_PAGEUP = 2, SB_PAGELEFT = 2,
                  SB_PAGEDOWN = 3, SB_PAGERIGHT = 3,
                  SB_TOP = 6, SB_LEFT = 6,
                  SB_BOTTOM = 7, SB_RIGHT = 7,
                  SB_ENDSCROLL = 8;

        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);


        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RichTextBox InfoText;
        private System.Windows.Forms.TextBox HiddenText;
        private System.Drawing.Font currentFont = null;
        private System.Drawing.Color currentColor = System.Drawing.Color.Black;

        private System.Text.RegularExpressions.Regex formatting = null;
        private System.Timers.Timer hideTimer;
        private System.ComponentModel.Container components = null;

        public Tooltip()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
            // The interval is 5000 ms. SynchronizingObject makes Elapsed run on this control's
            // thread, so the handler can set Visible directly.
            this.hideTimer = new System.Timers.Timer(5000);
            this.hideTimer.SynchronizingObject = this;
            this.hideTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.hideTimer_Elapsed);
            this.hideTimer.Enabled = false;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.HiddenText = new System.Windows.Forms.TextBox();
            this.InfoText = new System.Windows.Forms.RichTextBox();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.HiddenText);
            this.panel1.Controls.Add(this.InfoText);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(278, 20);
            this.panel1.TabIndex = 0;
            // 
            // HiddenText
            // 
            this.HiddenText.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.HiddenText.Location = new System.Drawing.Point(278, 0);
            this.HiddenText.Name = "HiddenText";
            this.HiddenText.Size = new System.Drawing.Size(22, 20);
            this.HiddenText.TabIndex = 1;
            this.HiddenText.Text = "textBox1";
            // 
            // InfoText
            // 
            this.InfoText.BackColor = System.Drawing.SystemColors.Info;
            this.InfoText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.InfoText.Cursor = System.Windows.Forms.Cursors.Arrow;
            this.InfoText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InfoText.ForeColor = System.Drawing.SystemColors.InfoText;
            this.InfoText.Location = new System.Drawing.Point(0, 0);
            this.InfoText.Name = "InfoText";
            this.InfoText.ReadOnly = true;
            this.InfoText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.InfoText.Size = new System.Drawing.Size(276, 18);
            this.InfoText.TabIndex = 0;
            this.InfoText.Text = "";
            this.InfoText.WordWrap = false;
            this.InfoText.MouseDown += new System.Windows.Forms.MouseEventHandler(this.InfoText_MouseDown);
            this.InfoText.TextChanged += new System.EventHandler(this.InfoText_TextChanged);
            // 
            // Tooltip
            // 
            this.Controls.Add(this.panel1);
            this.Name = "Tooltip";
            this.Size = new System.Drawing.Size(278, 20);
            this.Load += new System.EventHandler(this.Tooltip_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Hides the base property so that showing the tooltip starts the hide timer and hiding it
        /// stops the timer.
        /// </summary>
        public new bool Visible
        {
            get
            { return base.Visible; }
            set
            {
                base.Visible = value;
                this.hideTimer.Enabled = value;
            }

        }

        private void Tooltip_Load(object sender, EventArgs e)
        {
        }

        private void Write(string Message)
        {
            try
            {
                if (this.formatting == null)
                {
                    // Built once on first use and kept in formatting. It matches an opening or
                    // closing tag named b, i or u, optionally with attributes.
                    string regex = @"(?'openingTag'<)[/]*\s*?(?'tagName'\??[bui])(\s*?(?>(?!=[\/\?]?>)(?'attribName'\w+)(?:\s*(?'attribSign'=)\s*)(?'attribValue'(?:\'[^\']*\'|\""[^\""]*\""|\w+))))*\s*?(?'closeTag'[\/\?]?>)";
                    this.formatting = new System.Text.RegularExpressions.Regex(regex, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace);
                }

                // Stop Redrawing
                SendMessage(this.InfoText.Handle, 11, new IntPtr(0), IntPtr.Zero);

                // Resetting to a small fixed size before filling means the text is laid out
                // against this starting size, not the size of the previous message.
                this.Width = 100;
                this.Height = 20;

                this.currentFont = this.Font;

                this.InfoText.Text = "";
                // These turn two-character escape text, such as a backslash followed by n, into
                // the real control characters.
                Message = Message.Replace("\\t", "\t");
                Message = Message.Replace("\\r", "\r");
                Message = Message.Replace("\\n", "\n");
                Message = Message.Replace("<br/>", "\r\n");

                // Moving the caret past the end makes each SelectedText assignment below append
                // the text in the font chosen just before it.
                this.InfoText.Select(this.InfoText.Text.Length + 1, 0);

                System.Drawing.Font fontToUse = this.currentFont;
                System.Drawing.Color colorToUse = this.currentColor;

                // Each tag becomes a \0 separator, so parts holds the text between tags, with
                // empty strings where tags are adjacent. i tracks the position in Message so each
                // part can be paired with the tag, if any, that comes before it.
                string[] parts = this.formatting.Replace(Message, "\0").Split('\0');
                System.Text.RegularExpressions.MatchCollection colls = this.formatting.Matches(Message);
                int i = 0;

                foreach (string text in parts)
                {
                    foreach (System.Text.RegularExpressions.Match coll in colls)
                    {
                        // Only a tag starting exactly at i applies. For a<b>c</b>, "a" has no tag
                        // at 0 and moves i to 1. "c" finds <b> at 1, turns bold on, and i becomes
                        // 5. The final empty part finds </b> at 5 and turns bold off.
                        if (coll.Index == i)
                        {
                            switch (coll.Groups[3].Value.ToLower())
                            {
                                case "b":
                                    // A tag starting with "</" clears the style; any other tag
                                    // turns it on.
                                    fontToUse = this.ChangeFontStyle(fontToUse, System.Drawing.FontStyle.Bold, !coll.Value.StartsWith("</"));
                                    break;
                                case "i":
                                    fontToUse = this.ChangeFontStyle(fontToUse, System.Drawing.FontStyle.Italic, !coll.Value.StartsWith("</"));
                                    break;
                                case "u":
                                    fontToUse = this.ChangeFontStyle(fontToUse, System.Drawing.FontStyle.Underline, !coll.Value.StartsWith("</"));
                                    break;
                            }
                            i += coll.Length;
                            break;
                        }
                    }

                    this.InfoText.SelectionFont = fontToUse;
                    this.InfoText.SelectionColor = colorToUse;
                    this.InfoText.SelectedText = text;
                    this.InfoText.Select(this.InfoText.Text.Length + 1, 0);
                    i += text.Length;
                }

                // The size starts at 50 by 20 and grows to 10 pixels past the largest character X
                // and 5 past the largest Y. A character starting at X 180 gives a width of 190.
                int calcWidth = 50;
                int calcHeight = 20;

                //size the textbox
                for (int charIndex = 0; charIndex <= InfoText.TextLength; charIndex++)
                {
                    Point charPos = InfoText.GetPositionFromCharIndex(charIndex);
                    if (charPos.X > calcWidth)
                        calcWidth = charPos.X + 10;

                    if (charPos.Y > calcHeight)
                        calcHeight = charPos.Y + 5;
                }

                this.Size = new Size(calcWidth, calcHeight);
            }
            finally
            {
                // resume redrawing
                SendMessage(this.InfoText.Handle, 11, new IntPtr(1), IntPtr.Zero);
                this.InfoText.Invalidate();
            }
        }

        /// <summary>
        /// Sets or clears one style flag and keeps the rest, so Bold plus Italic with Bold disabled
        /// gives Italic. Each call creates a new Font in the same family and point size.
        /// </summary>
        private System.Drawing.Font ChangeFontStyle(System.Drawing.Font font, System.Drawing.FontStyle Style, bool Enabled)
        {
            System.Drawing.FontStyle fontStyle = font.Style;

            if (!Enabled)
                fontStyle &= ~Style;
            else
                fontStyle |= Style;
            return new System.Drawing.Font(font.FontFamily, font.SizeInPoints, fontStyle);
        }

        private void InfoText_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.Visible = false;
        }

        public override string Text
        {
            get
            {
                return InfoText.Text;
            }
            set
            {
                // The trimmed value gets a line break appended before it is written.
                Write(value.Trim() + "\r\n");
            }
        }

        private void hideTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            this.Visible = false;
        }

        private void InfoText_TextChanged(object sender, EventArgs e)
        {
        }

    }
} // namespace
