using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Group box that paints itself using the XP themes.
	/// </summary>
	public class XPGroupBox : GroupBox, IThemedControl
	{
		/// <summary>
		/// stores whether the ControlStyles have been adjusted.
		/// </summary>
		private bool _styleSet = false;

		/// <summary>
		/// manually created font for theme font.
		/// </summary>
		private IntPtr _hfont = IntPtr.Zero;
		private int _themeGeneration=-1;
		/// <summary>
		/// Constructor, currently does nothing.
		/// </summary>
		public XPGroupBox()
		{
		}

		protected override void Dispose(bool disposing)
		{
			// The font handle is freed even when disposing is false, because it is an unmanaged
			// GDI object.
			if(_hfont!=IntPtr.Zero)
			{
				ThemeHelper.NativeMethods.DeleteObject(_hfont);
				_hfont = IntPtr.Zero;
			}
			base.Dispose (disposing);
		}
		int IThemedControl.ThemeGeneration {
			get {return _themeGeneration;}
			set {_themeGeneration=value;}
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl ();
			if(!this._styleSet)
			{
				this._styleSet = true;
				SetStyle(ControlStyles.AllPaintingInWmPaint,true);
				SetStyle(ControlStyles.UserPaint,true);
				SetStyle(ControlStyles.ContainerControl,true);
				SetStyle(ControlStyles.Opaque,false);
				SetStyle(ControlStyles.DoubleBuffer,true);
				// Styles are applied once and the handle recreated so the new paint styles take
				// effect. The flag stops the recreated handle from looping back here.
				RecreateHandle();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if(ThemeHelper.ThemesAvailable)
			{
				ThemeHelper.PaintParentBackground(this.Handle,e.Graphics,this.ClientRectangle);
				// Using clip to determine if we are completely contained (by children) or not...
				Rectangle clipBounds = Rectangle.Ceiling(e.ClipRectangle);
				// A partial clip may lie entirely inside one child. In that case only that child's
				// area is repainted.
				if(clipBounds.Left!=0 || clipBounds.Top!=0 || clipBounds.Height!=this.Height || clipBounds.Width!=this.Width) {
					// Try to locate child that completely contains the clip.
					if(InternalPaintChildren(e.Graphics,this,clipBounds)) return;
				}
				InternalPaint(e.Graphics,this.ClientRectangle);
			} else
				base.OnPaint (e);
		}
		private void InternalPaint(Graphics graphics,Rectangle bounds) {
			Size size  =  Size.Ceiling(graphics.MeasureString(this.Text,this.Font,this.Width,StringFormat.GenericTypographic));
			Rectangle rtext = new Rectangle(bounds.Left+6,bounds.Top,size.Width,size.Height);
			int yoffset = (size.Height/2);
				
			// The frame starts half the caption height down, so the caption's midline sits on the
			// top border.
			ThemeHelper.PaintBackground(this,graphics,"Button",4,(Enabled==true) ? 1 : 2,new System.Drawing.Rectangle(0,yoffset,this.Width,this.Height-yoffset),bounds);
			// Repaints the parent background under the caption, which erases the border line
			// behind the text.
			ThemeHelper.PaintParentBackground(Handle,graphics,rtext);
			rtext.X+=2;
			using(System.Drawing.SolidBrush sb = new SolidBrush(ThemeHelper.GetThemeColor(this,graphics,"Button",4,(Enabled==true) ? 1 : 2,3803)))
			{
				graphics.DrawString(this.Text,this.Font,sb,7,0,StringFormat.GenericTypographic);
			}
		}

		private bool InternalPaintChildren(Graphics graphics,Control control,Rectangle bounds) {
			// Try to locate child that completely contains the bounds.
			foreach(Control c in control.Controls) {
				if(c.Bounds.Contains(bounds)) {
					// Got one, paint it and it's children...
					Rectangle subBounds = bounds;
					subBounds.Offset(-c.Left,-c.Top);
					if(InternalPaintChildren(graphics,c,subBounds)) return true;
					// Paints the group box content using the child's bounds, which are in this
					// group box's coordinates.
					InternalPaint(graphics,c.Bounds);
					return true;
				}
			}
			return false;
		}
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			switch(m.Msg) {
				case WinStructures.WM_THEMECHANGED:
					ThemeHelper.ReloadThemes(((IThemedControl)this).ThemeGeneration);
					break;
			}
			base.WndProc (ref m);
		}
	}
}
