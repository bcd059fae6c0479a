/*
 * A tab page that, when themes are available, paints its background from the theme's Tab part. On
 * first creation it switches to double-buffered user painting and recreates its handle so those
 * styles apply. Partial repaints are routed to a child that fully contains the clip.
 * WM_THEMECHANGED reloads theme data with the stored generation number.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Elrora.Windows.Forms
{
	/// <summary>
	/// Summary description for XPTabPage.
	/// </summary>
	public class XPTabPage : TabPage, IThemedControl
	{
		#region Private Members
		/// <summary>
		/// Guards the style setup and handle recreation so they run once per instance.
		/// </summary>
		private bool _styleSet = false;
		/// <summary>
		/// Starts at -1 and is handed to ThemeHelper.ReloadThemes when the theme changes.
		/// </summary>
		private int _themeGeneration = -1;
		#endregion

		#region Construction
		public XPTabPage()
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		#region Public Properties
		/// <summary> See <see cref="IThemedControl.ThemeGeneration"/></summary>
		int IThemedControl.ThemeGeneration
		{
			get{ return _themeGeneration; }
			set{ _themeGeneration = value; }
		}
		#endregion

		#region Public Methods
		protected override void OnCreateControl()
		{
			base.OnCreateControl();

			if(!this._styleSet) 
			{
				this._styleSet = true;
				base.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				base.SetStyle(ControlStyles.ContainerControl, true);
				base.SetStyle(ControlStyles.DoubleBuffer, true);
				base.SetStyle(ControlStyles.Opaque, false);
				base.SetStyle(ControlStyles.UserPaint, true);
				// re-create handle to apply new styles
				base.RecreateHandle();
			}
		}
		#endregion

		#region Paint Methods
		protected override void OnPaint(PaintEventArgs e)
		{
			if(ThemeHelper.ThemesAvailable) 
			{
				Rectangle clipBounds = Rectangle.Ceiling(e.ClipRectangle);
				// A clip equal to the whole page at the origin skips the child search. Any smaller
				// or shifted clip first looks for a child containing it.
				if( clipBounds.Left != 0 ||
					clipBounds.Top != 0 ||
					clipBounds.Height != this.Height ||
					clipBounds.Width != this.Width )
				{
					// Example: clip (10,10,50,20) inside a child at (5,5,100,40) becomes
					// (5,5,50,20) in that child's coordinates before its own children are
					// searched.
					if( this.InternalPaintChildren(e.Graphics, this, clipBounds, 0, 0) )
						return;
				}
				InternalPaint( e.Graphics, ClientRectangle, 0, 0);
			}
			else
				base.OnPaint (e);
		}

		private void InternalPaint(Graphics graphics, System.Drawing.Rectangle bounds, int offsetHorizontal, int offsetVertical)
		{
			ThemeHelper.PaintBackground(this, graphics, @"Tab", 10, 1, new Rectangle(-offsetHorizontal, -offsetVertical, base.Width, base.Height), bounds);
		}

		private bool InternalPaintChildren(Graphics graphics, Control control, Rectangle bounds, int offsetHorizontal, int offsetVertical)
		{
			foreach(Control child in control.Controls)
			{
				// Only the first child whose bounds fully contain the clip is followed. If none
				// does, false makes OnPaint paint the whole client rectangle.
				if( child.Bounds.Contains(bounds) )
				{
					Rectangle childBounds = bounds;
					childBounds.Offset(-child.Left,-child.Top);
					if( InternalPaintChildren(graphics, child, childBounds, offsetHorizontal + child.Left, offsetVertical + child.Top) )
						return true;
					// No deeper child matched, so the background is clipped to this child's bounds
					// in its parent's coordinates.
					InternalPaint(graphics, child.Bounds, offsetHorizontal, offsetVertical);
					return true;
				}
			}
			return false;
		}
		#endregion

		#region WndProc
		protected override void WndProc(ref Message msg)
		{
			switch(msg.Msg) 
			{
				case NativeMethods.WM_THEMECHANGED:
					ThemeHelper.ReloadThemes(((IThemedControl)this).ThemeGeneration);
					break;
			}
			base.WndProc (ref msg);
		}
		#endregion
	}
}
