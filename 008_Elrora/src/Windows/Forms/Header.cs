using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Permissions;

namespace Elrora.Windows.Forms {
	/// <summary>
	/// Provides a 3D Line control/label for a group label or header.
	/// </summary>
	public class Header : Control {
		Color _highlight = Color.FromKnownColor(KnownColor.ControlLightLight);
		Color _shadow = Color.FromKnownColor(KnownColor.ControlDark);
		bool _beveled = true;

		/// <summary>
		/// Defaults to a 2-pixel-high line, the height at which the two bevel rows exactly fill the
		/// control.
		/// </summary>
		public Header() {
			this.ResizeRedraw = true;
			this.Width = 100;
			this.Height = 2;
			this.SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
		}

		/// <summary>
		/// Gets/Sets if the line should be drawn with a  beveled look. If false, only the Highlight color is used.
		/// </summary>
		[Category("Appearance"), Description("Indicates if the line should be drawn with a  beveled look. If false, only the Highlight color is used.")]
		public bool Beveled {
			get { return _beveled; }
			set { _beveled = value; }
		}
		
		/// <summary>
		/// Gets/Sets the highlight color
		/// </summary>
		[Category("Appearance"), Description("The highlight color")]
		public Color Highlight {
			get { return _highlight; }
			set { _highlight = value; }
		}

		/// <summary>
		/// Gets/Sets the shadow color
		/// </summary>
		[Category("Appearance"), Description("The shadow color")]
		public Color Shadow {
			get { return _shadow; }
			set { _shadow = value; }
		}

		/// <summary>
		/// Gets/Sets the Text of the Control.
		/// </summary>
		public override string Text {
			get { return base.Text; }
			set {
				base.Text = value;
				this.Invalidate();
			}
		}

		protected override void OnPaint(PaintEventArgs pe) {
			Graphics g = pe.Graphics;
			Brush highlight = null;
			Brush shadow = null;
			// Measures the caption wrapped to the control width so the gap cut in the line fits
			// the drawn text.
			SizeF size = g.MeasureString(Text, this.Font, this.Width, StringFormat.GenericTypographic);
			// The gap starts 4 pixels in and is 8 wider than the text, leaving 4 pixels of clear
			// line on each side of the caption.
			Rectangle textRect = new Rectangle(4, (int)Math.Ceiling((this.Height - size.Height) / 2), (int)Math.Ceiling(size.Width) + 8, (int)Math.Ceiling(size.Height));
			// Excluding the caption area keeps the line from being drawn underneath the text.
			g.ExcludeClip(textRect);
			if (Beveled) {
				highlight = new SolidBrush(Highlight);
				shadow = new SolidBrush(Shadow);
				// Shadow row sits just above the centre and highlight just below; for height 2
				// these are rows 0 and 1.
				g.FillRectangle(shadow, 0, this.Height / 2 - 1, this.Width, 1);
				g.FillRectangle(highlight, 0, this.Height / 2, this.Width, 1);
			}
			else {
				highlight = new SolidBrush(Highlight);
				g.FillRectangle(highlight, 0, this.Height / 2 - 1, this.Width, 2);
			}
			// The clip is reset before drawing text, otherwise the caption would fall inside the
			// excluded area and not appear.
			g.ResetClip();
			using (Brush textBrush = new SolidBrush(this.ForeColor)) {
				g.DrawString(Text, this.Font, textBrush, new RectangleF(textRect.X + 4, textRect.Y, textRect.Width - 8, textRect.Height), StringFormat.GenericTypographic);
			}
			// The brushes are disposed by hand because they are created in different branches;
			// shadow stays null when not bevelled.
			if (highlight != null) {
				highlight.Dispose();
			}
			if (shadow != null) {
				shadow.Dispose();
			}
		}
	}
}
