using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Velrenor.Controls
{
	[DefaultEvent("AfterSelect")]
	[Designer("System.Windows.Forms.Design.TreeViewDesigner, System.Design, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
	[DefaultProperty("Nodes")]
	public class ExtendedTreeView : TreeView
	{
		/// <summary>
		/// Opaque and AllPaintingInWmPaint stop the control from erasing its background, so every
		/// paint must cover the whole client area from the off-screen bitmap.
		/// </summary>
		public ExtendedTreeView(): base()
		{
			// Optimize drawing somewhat
			ControlStyles flags  = ControlStyles.Opaque
				                 | ControlStyles.ResizeRedraw
				                 | ControlStyles.AllPaintingInWmPaint
				                 | ControlStyles.OptimizedDoubleBuffer;
			SetStyle(flags, true);
		}

		#region Native / Interop

		public struct RECT
		{
			public int left;        // smallest x-value for corner of rect
			public int top;         // smallest y-value for corner of rect
			public int right;       // largest x-value for corner of rect
			public int bottom;      // largest y-value for corner of rect
		}

		// PAINTSTRUCT describes a painting request for a window. It is used with the BeginPaint and EndPaint functions.
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
		public struct PAINTSTRUCT
		{
			public IntPtr hdc;                       // specifies the display DC to be used for painting
			public int fErase;                       // specifies whether the background must be erased
			public RECT rcPaint;                     // specifies a RECT structure that specifies the upper left and lower right corners of the rectangle in which the painting is requested
			public int fRestore;                     // reserved; used internally by the system
			public int fIncUpdate;                   // reserved; used internally by the system
			public int Reserved1;                   // reserved; used internally by the system
			public int Reserved2;                   // reserved; used internally by the system
			public int Reserved3;                   // reserved; used internally by the system
			public int Reserved4;                   // reserved; used internally by the system
			public int Reserved5;                   // reserved; used internally by the system
			public int Reserved6;                   // reserved; used internally by the system
			public int Reserved7;                   // reserved; used internally by the system
			public int Reserved8;                   // reserved; used internally by the system
		}

		[System.Runtime.InteropServices.DllImport("User32.dll")]
			public static extern int GetUpdateRect(IntPtr hwnd, ref RECT rect, bool erase);

		[System.Runtime.InteropServices.DllImport("User32.dll", SetLastError=true)]
			public static extern bool GetWindowRect(IntPtr handle, ref RECT rect);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
			public static extern IntPtr BeginPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

		[System.Runtime.InteropServices.DllImport("User32.dll")]
			public static extern bool EndPaint(IntPtr hWnd, ref PAINTSTRUCT paintStruct);

		#endregion


		#region Fields and Code

		private Bitmap bitmapInternal;


		private Graphics graphicsInternal;


		private void DisposeInternal()
		{
			if (graphicsInternal != null) { graphicsInternal.Dispose(); graphicsInternal = null; }
			if (bitmapInternal != null) { bitmapInternal.Dispose(); bitmapInternal = null; }
		}


		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DisposeInternal();
			base.Dispose(disposing);
		}


		public Bitmap Image
		{
			get { return(bitmapInternal); }
		}


		/// <summary>
		/// The bitmap is rebuilt only when width or height exceeds 50, and is never smaller than 50
		/// on either side; a control that has never grown past 50x50 has no bitmap or graphics to
		/// paint with.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			if ((ClientRectangle.Width > 50) || (ClientRectangle.Height > 50))
			{
				DisposeInternal();
				bitmapInternal   = new Bitmap(Math.Max(50, ClientRectangle.Width), Math.Max(50, ClientRectangle.Height));
				graphicsInternal = Graphics.FromImage(bitmapInternal);
			}
			base.OnResize(e);
		}


		/// <summary>
		/// Painting is taken over at runtime only; in the designer every message goes to the base
		/// control unchanged.
		/// </summary>
		protected override void WndProc(ref Message message)
		{
			// If we're in design mode, don't handle any messages, just let the component paint normally
			if ((DesignMode) || (Globals.InDesignMode()))
			{
				base.WndProc(ref message);
				return;
			}

			switch (message.Msg)
			{
				case 0x0114/*WM_HSCROLL*/:
				case 0x0115/*WM_VSCROLL*/:
					// Scrolling moves the native content, so the whole client area is invalidated
					// to repaint it through the buffered path.
					Invalidate(ClientRectangle, true);
					break;
				case 0x000f/*WM_PAINT*/:
					lock (this)
					{
						try
						{
							RECT updateRect = new RECT();
							// A zero result means there is nothing to update, so BeginPaint is
							// skipped and the message falls through to the base handler.
							if (GetUpdateRect(message.HWnd, ref updateRect, false) == 0)
								break;
							if (graphicsInternal == null)
								break;
							PAINTSTRUCT paintstruct = new PAINTSTRUCT();
							IntPtr hdc_paint = BeginPaint(message.HWnd, ref paintstruct);
							Graphics g_paint = null;
							try
							{
								g_paint = Graphics.FromHdc(hdc_paint);
								// The native tree draws itself into the bitmap through WM_PRINT,
								// and the HDC must be released before the bitmap is drawn to the
								// screen.
								IntPtr hdc_double = graphicsInternal.GetHdc();
								try
								{
									Message m = Message.Create(this.Handle, 0x0318 /*WM_PRINT*/, hdc_double, IntPtr.Zero);
									DefWndProc(ref m);
								}
								finally
								{
									graphicsInternal.ReleaseHdc(hdc_double);
								}
								Rectangle invalidRect = Rectangle.FromLTRB(updateRect.left, updateRect.top, 
									updateRect.right, updateRect.bottom);
								// The full bitmap is copied at the origin rather than only the
								// update rectangle, so the screen always matches one complete
								// off-screen frame.
								g_paint.DrawImage(bitmapInternal, 0, 0);
							}
							finally
							{
								if (g_paint != null) { g_paint.Dispose(); }
								EndPaint(message.HWnd, ref paintstruct);
							}
						}
						catch (Exception)
						{
							// If painting throws, the tree paints itself the plain way instead of
							// letting the exception escape the message loop.
							base.WndProc(ref message);
						}
						return;
					}
				// Background erasing is swallowed because the bitmap copy covers every pixel;
				// erasing first would flicker.
				case 0x0014/*WM_ERASEBKGND*/:
					return;
			}
			base.WndProc(ref message);
		}

		#endregion
	}
}
