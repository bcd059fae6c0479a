/*
 * Wraps the uxtheme and gdi32 calls used to paint themed controls, and caches one theme handle per
 * class-list string in a static table shared by every caller. Each paint or query method takes an
 * HDC from the Graphics, looks up or opens the theme handle through AcquireHTheme, calls the
 * native function and releases the HDC in a finally block. Exceptions and nonzero native results
 * become false, Size.Empty or Color.Empty. AcquireHTheme stamps the current generation on the
 * calling control, and on a theme change that control passes its stamp to ReloadThemes, which
 * closes the cached handles once and advances the generation.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Elrora.Windows.Forms {
	/// <summary>
	/// Represents an internal helper class for working with common operations of themed controls.
	/// </summary>
	internal sealed class ThemeHelper {
		//// --------------------------------------------------------------------
		//// private fields
		//// --------------------------------------------------------------------
		private static bool _themesAvailable = false;
		/// <summary>
		/// Maps a class-list string to the handle returned by OpenThemeData. Handles are opened on
		/// first use and closed only by ReloadThemes, so one handle serves every control that asks
		/// for the same class list.
		/// </summary>
		private static Hashtable _themes = new Hashtable();
		/// <summary>
		/// Counts theme reloads. Controls record the value that was current when they last acquired
		/// a handle, and ReloadThemes acts only when it is given the current value.
		/// </summary>
		private static int _generation = 0;



		//// --------------------------------------------------------------------
		//// static construction/destruction
		//// --------------------------------------------------------------------
		static ThemeHelper() {
			// The flag becomes true only if constructing NativeMethods completes; any exception
			// leaves it false, and every later method that reads the flag then reports no themes.
			try {
				new NativeMethods();
				_themesAvailable = true;
			} catch {}
		}
		private ThemeHelper() {
		}



		//// --------------------------------------------------------------------
		//// public properties
		//// --------------------------------------------------------------------
		/// <summary>
		/// Gets a value indicating if the themes are available.
		/// </summary>
		public static bool ThemesAvailable {
			// Themes count as available only when the static flag is set and both native queries
			// return nonzero. An exception from the native calls is reported as false rather than
			// thrown.
			get {
				if(!_themesAvailable) return false;
				try {
					return IsAppThemed;
				} catch {
					return false;
				}
			}
		}
		private static bool IsAppThemed {
			get {
				if(NativeMethods.IsAppThemed()==0) return false;
				if(NativeMethods.IsThemeActive()==0) return false;
				return true;
			}
		}
		public static int Generation {
			get {return _generation;}
		}



		//// --------------------------------------------------------------------
		//// public methods
		//// --------------------------------------------------------------------
		public static Control WrapControl(Control control) {
			return new WrappedControl(control);
		}
		/// <summary>
		/// Precondition: control must implement IThemedControl, or the cast below throws and the
		/// calling method's catch returns its failure value. A zero handle found in the table is
		/// treated as missing, so OpenThemeData is called again with this control's window handle.
		/// </summary>
		private static IntPtr AcquireHTheme(Control control,string classList) {
			IntPtr htheme = IntPtr.Zero;
			if(_themes.ContainsKey(classList)) {
				htheme = (IntPtr)_themes[classList];
			}
			if(htheme==IntPtr.Zero) {
				htheme = NativeMethods.OpenThemeData(control.Handle,classList);
				_themes.Add(classList,htheme);
			}
			((IThemedControl)control).ThemeGeneration=Generation;
			return htheme;
		}
		/// <summary>
		/// Example: the generation is 0 and two controls both hold stamp 0. The first call closes
		/// every cached handle, clears the table and moves the generation to 1. The second call
		/// still passes 0 and does nothing, so one theme change closes each handle once.
		/// </summary>
		public static void ReloadThemes(int mygeneration) {
			lock(typeof(ThemeHelper)) {
				if(Generation==mygeneration) {
					foreach(IntPtr htheme in _themes.Values) {
						NativeMethods.CloseThemeData(htheme);
					}
					_themes.Clear();
					_generation++;
				}
			}
		}

		/// <summary>
		/// Returns true once DrawThemeParentBackground has been called, whatever it returns. It
		/// returns false only when themes were ruled out at startup or a call throws. The HDC is
		/// released in finally only if GetHdc succeeded.
		/// </summary>
		public static bool PaintParentBackground(IntPtr handle,Graphics graphics,Rectangle bounds) {
			if(!_themesAvailable) return false;
			IntPtr hdc = IntPtr.Zero;
			try {
				hdc = graphics.GetHdc();
				Win32.RECT r = new Win32.RECT(bounds);
				NativeMethods.DrawThemeParentBackground(handle,hdc,ref r);
				return true;
			} catch {
				return false;
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
		}
		/// <summary>
		/// The result is true only when DrawThemeBackground returns zero, and a zero theme handle
		/// gives false before any drawing. bounds is where the part is drawn, and clip limits the
		/// area that is painted.
		/// </summary>
		public static bool PaintBackground(Control control,Graphics graphics,string classList,int partId,int state,Rectangle bounds,Rectangle clip) {
			if(!_themesAvailable) return false;
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				hdc = graphics.GetHdc();
				htheme = AcquireHTheme(control,classList);
				if(htheme==IntPtr.Zero) return false;
				Win32.RECT clipRect = new Win32.RECT(clip);
				Win32.RECT boundsRect = new Win32.RECT(bounds);
				Win32.POINT pt = new Win32.POINT();
				NativeMethods.GetViewportOrgEx(hdc,ref pt);
				return (NativeMethods.DrawThemeBackground(htheme,hdc,partId,state,ref boundsRect,ref clipRect)==0);
			} catch {
				return false;
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
		}
		public static bool PaintThemeEdge(Control control,Graphics graphics,string classList,int partId,int state,Rectangle bounds,Border3DStyle style,Border3DSide sides) {
			if(!_themesAvailable) return false;
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				hdc = graphics.GetHdc();
				htheme = AcquireHTheme(control,classList);
				if(htheme==IntPtr.Zero) return false;
				Win32.RECT boundsRect = new Win32.RECT(bounds);
				Win32.RECT contentRect = new Win32.RECT();
				// The Border3DSide and Border3DStyle values are passed to DrawThemeEdge as
				// unsigned integers without translation, and the content rectangle it fills is not
				// used.
				uint uSides = (uint)sides;
				uint uStyle = (uint)style;
				return (NativeMethods.DrawThemeEdge(htheme,hdc,partId,state,ref boundsRect,uStyle,uSides,ref contentRect)==0);
			} catch {
				return false;
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
		}

		public static Color GetThemeColor(Control control,Graphics graphics,string classList,int partId, int stateId, int propId) {
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				hdc = graphics.GetHdc();
				htheme = AcquireHTheme(control,classList);
				// Failure results differ here: a zero theme handle yields Color.Red, while a
				// nonzero native result or an exception yields Color.Empty.
				if(htheme==IntPtr.Zero) return Color.Red;
				uint color = 0;
				if(NativeMethods.GetThemeColor(htheme,partId,stateId,propId,ref color)!=0) return Color.Empty;
				// The native value keeps red in the low byte, then green, then blue. For
				// 0x00112233 this gives red 0x33, green 0x22 and blue 0x11; the high byte is
				// dropped, so the color is opaque.
				return Color.FromArgb((int)(color & 0x000000FF),(int)(color & 0x0000FF00) >> 8,(int)(color & 0x00FF0000) >> 16);
			} catch {
				return Color.Empty;
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
		}

		public static bool DrawString(Control control,Graphics graphics,string classList,int partId, int stateId,string text,TextFormatFlags flags,bool enabled,Rectangle bounds) {
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				hdc = graphics.GetHdc();
				htheme = AcquireHTheme(control,classList);
				if(htheme==IntPtr.Zero) return false;
				
				Win32.RECT r = new Win32.RECT(bounds);

				// The secondary flag is 0 for an enabled control and 1 otherwise. text.Length is
				// passed as the count, so a null text throws and is reported as false.
				return NativeMethods.DrawThemeText(
					htheme: htheme,
					hdc: hdc,
					partId: partId,
					stateId: stateId,
					text: text,
					charCount: text.Length,
					textFlags: (int)flags,
					textFlags2: enabled ? 0 : 1,
					rect: ref r
					)==0;
			} catch {
				return false;
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
		}
		/// <summary>
		/// The inner catch swallows any exception, so control falls through to the final Size.Empty
		/// after the finally has released the HDC.
		/// </summary>
		public static Size MeasureString(Control control,Graphics graphics,string classList,int partId, int stateId,string text,TextFormatFlags flags,Rectangle bounds) {
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				try {
					hdc = graphics.GetHdc();
					htheme = AcquireHTheme(control,classList);
					if(htheme==IntPtr.Zero) return Size.Empty;

					Win32.RECT boundsRect = new Win32.RECT(bounds);
					Win32.RECT resultsRect = new Win32.RECT(bounds);
						
					if(NativeMethods.GetThemeTextExtent(htheme,hdc,partId,stateId,text,text.Length,(uint)flags,ref boundsRect, ref resultsRect)!=0) return Size.Empty;
					// The size is the extent of the result rectangle; for Left 4, Right 61, Top 2
					// and Bottom 18 it is 57 by 16.
					return new System.Drawing.Size(
						resultsRect.Right - resultsRect.Left,
						resultsRect.Bottom - resultsRect.Top
						);
				} catch {
				}
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
			return Size.Empty;
		}
		/// <summary>
		/// Works like MeasureString, so any failure, including a nonzero native result, returns
		/// Size.Empty. The size argument selects which of the ThemeSize kinds is reported.
		/// </summary>
		public static Size GetThemePartSize(Control control,Graphics graphics,string classList,int partId, int stateId, Rectangle bounds,ThemeSize size) {
			IntPtr hdc = IntPtr.Zero;
			IntPtr htheme = IntPtr.Zero;
			try {
				try {
					hdc = graphics.GetHdc();
					htheme = AcquireHTheme(control,classList);
					if(htheme==IntPtr.Zero) return Size.Empty;
					Win32.RECT rect = new Win32.RECT(bounds);
					Win32.SIZE ssize = new Win32.SIZE();
					if(NativeMethods.GetThemePartSize(htheme,hdc,partId,stateId,ref rect,size,ref ssize)!=0) return Size.Empty;
					return new Size(ssize.Width,ssize.Height);
				} catch {
				}
			} finally {
				if(hdc!=IntPtr.Zero) graphics.ReleaseHdc(hdc);
			}
			return Size.Empty;
		}


		//// --------------------------------------------------------------------
		//// innner helper class
		//// --------------------------------------------------------------------
		private class WrappedControl : Control,IThemedControl,IWin32Window
		{
			/// <summary>
			/// Starts at -1, like the themed controls, so until AcquireHTheme stamps it no
			/// ReloadThemes call can match the generation, which starts at 0 and is only
			/// incremented.
			/// </summary>
			private int _themeGeneration=-1;
			private Control _control=null;
			public WrappedControl(Control control) {
				_control=control;
			}
			/// <summary>
			/// new hides Control.Handle rather than overriding it, so the wrapped control's handle
			/// is returned only when this member is reached through a WrappedControl reference.
			/// </summary>
			public new IntPtr Handle {
				get {return _control.Handle;}
			}
			public int ThemeGeneration {
				get {return _themeGeneration;}
				set {_themeGeneration=value;}
			}
		}



		//// --------------------------------------------------------------------
		//// native types
		//// --------------------------------------------------------------------
		[Flags]
		internal enum TextFormatFlags {
			/// <summary>
			/// Nothing, Top and Left are all zero, so a bitwise test can't detect them; they only
			/// name the default when no alignment bit is set.
			/// </summary>
			Nothing = 0,
		
			Top = 0,
			Left = 0,

			/// <summary>Centered horizontally.</summary>
			Center = 1,
			/// <summary>Right justified.</summary>
			Right = 2,
			/// <summary>Centered vertically.</summary>
			VCenter = 4,
			/// <summary>Justified to the bottom.</summary>
			Bottom = 8,

			/// <summary>
			/// DrawString casts these values straight to int and MeasureString to uint, so each
			/// number here is exactly what the native text functions receive.
			/// </summary>
			WordBreak = 0x10,
			SingleLine = 0x20,
			ExpandTabs = 0x40,
			TabStop = 0x80,
			NoClip = 0x100,
			ExternalLeading = 0x200,
			CalcRect = 0x400,
			NoPrefix = 0x800,
			Internal = 0x1000,

			EditControl = 0x2000,
			PathEllipsis = 0x4000,
			EndEllipsis = 0x8000,
			ModifyString = 0x10000,
			RtlReading = 0x20000,
			WordEllipsis = 0x40000,

			NoFullWidthCharBreak = 0x80000,
			HidePrefix = 0x100000,
			PrefixOnly = 0x200000
		}
		/// <summary>
		/// Filled by reference through GetThemeFont. FaceName is marshaled as an inline character
		/// array of at most 32 characters.
		/// </summary>
		internal struct LogFontWin32 {
			public long Height;
			public long Width;
			public long Escapement;
			public long Orientation;
			public long Weight;
			public byte Italic;
			public byte Underline;
			public byte StrikeOut;
			public byte CharSet;
			public byte OutPrecision;
			public byte ClipPrecision;
			public byte Quality;
			public byte PitchAndFamily;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=32)]
			public string FaceName;
		}
		/// <summary>
		/// Passed unchanged to GetThemePartSize to choose which size the theme reports.
		/// </summary>
		public enum ThemeSize {
			MinimumSize = 0,
			TrueSize = 1,
			DrawSize = 2
		}
		[Flags]
		public enum DTBGFlags : uint
		{
			ClipRect            = 0x00000001,
			DrawSolid           = 0x00000002,
			OmitBorder          = 0x00000004,
			OmitContent         = 0x00000008
		}

		/// <summary>
		/// dwSize and dwFlags are marshaled as 4-byte unsigned values ahead of the clip rectangle.
		/// </summary>
		internal struct DTBGOPTS {
			[MarshalAs(UnmanagedType.U4)]
			public uint dwSize;
			[MarshalAs(UnmanagedType.U4)]
			public DTBGFlags dwFlags;
			public Win32.RECT rcClip;
		}


		//// --------------------------------------------------------------------
		//// public native methods
		//// --------------------------------------------------------------------
		internal class NativeMethods {
			/// <summary>
			/// Callers treat a zero return from the drawing and query imports as success, while
			/// IsAppThemed and IsThemeActive are read as nonzero meaning true. The gdi32 imports
			/// record the last Win32 error.
			/// </summary>
			[DllImport("uxtheme.dll")]
			public extern static int DrawThemeParentBackground(IntPtr handle, IntPtr hdc, ref Win32.RECT rect);
			[DllImport("uxtheme.dll")]
			public extern static int DrawThemeBackground(IntPtr htheme,IntPtr hdc,int partId, int stateId, ref Win32.RECT rect,ref Win32.RECT clip);
			[DllImport("uxtheme.dll")]
			internal extern static int DrawThemeEdge(IntPtr htheme, IntPtr hdc, int partId, int stateId, ref Win32.RECT rect,uint edge,uint flags,ref Win32.RECT content);
			[DllImport("uxtheme.dll")]
			public static extern IntPtr OpenThemeData(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string classList);
			[DllImport("uxtheme.dll")]
			public extern static int CloseThemeData(IntPtr htheme);
			[DllImport("uxtheme.dll")]
			public extern static int GetThemeColor(IntPtr htheme, int partId, int stateId, int propId, ref uint colorRef);
			[DllImport("uxtheme.dll")]
			public extern static int IsAppThemed();
			[DllImport("uxtheme.dll")]
			public extern static int IsThemeActive();
			[DllImport("uxtheme.dll")]
			public extern static int IsThemeBackgroundPartiallyTransparent(IntPtr htheme, int partId, int stateId);
			[DllImport("uxtheme.dll")]
			public extern static int GetThemeBackgroundContentRect(IntPtr htheme,IntPtr hdc,int partId,int stateId,ref Win32.RECT bounds,ref Win32.RECT content);
			[DllImport("uxtheme.dll")]
			public extern static int DrawThemeText(IntPtr htheme, IntPtr hdc, int partId, int stateId, [MarshalAs(UnmanagedType.LPWStr)] string text, int charCount, int textFlags, int textFlags2, ref Win32.RECT rect);
			[DllImport("uxtheme.dll")]
			public extern static int GetThemeTextExtent(IntPtr htheme, IntPtr hdc, int partId, int stateId, [MarshalAs(UnmanagedType.LPWStr)] string text, int charCount, [MarshalAs(UnmanagedType.U4)] uint textFlags, ref Win32.RECT bounds, ref Win32.RECT size);
			[DllImport("uxtheme.dll")]
			public extern static int GetThemeFont(IntPtr htheme, IntPtr hdc, int partId, int stateId, int propId, ref LogFontWin32 font);
			[DllImport("gdi32.dll",SetLastError=true)]
			public extern static int GetViewportOrgEx(IntPtr hdc, ref Win32.POINT point);
			[DllImport("gdi32.dll",SetLastError=true)]
			public extern static int DeleteObject(IntPtr handle);
			[DllImport("gdi32.dll",SetLastError=true)]
			public extern static IntPtr SelectObject(IntPtr hdc, IntPtr handle);
			[DllImport("uxtheme.dll")]
			public extern static int EnableThemeDialogTexture(IntPtr handle,uint flags);
			[DllImport("uxtheme.dll")]
			public extern static int GetThemePartSize(IntPtr handle,IntPtr hdc,int partId,int stateId, ref Win32.RECT rc,ThemeSize size,ref Win32.SIZE result);
		}
	}
}
