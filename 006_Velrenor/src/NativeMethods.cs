using System;
using System.Runtime.InteropServices;

namespace Velrenor
{
	internal class NativeMethods
	{
		#region Native / Interop

		[DllImport("User32.dll")]
		public static extern int SendMessage(int hwnd, int uMsg, int wParam,
			[MarshalAs(UnmanagedType.LPStr)] string lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// The buffer passed here must be at least the size returned by GetFileVersionInfoSize for
		/// the same file.
		/// </summary>
		[DllImport ("version.dll")]
		public static extern bool GetFileVersionInfo(string sFileName, int handle, int size, byte[] infoBuffer);
		[DllImport ("version.dll")]
		public static extern int GetFileVersionInfoSize(string sFileName, out int handle);
		[DllImport ("version.dll")]
		public static unsafe extern bool VerQueryValue (Byte[] pBlock, string pSubBlock, out 
		Int16* pValue, out uint len);
		[DllImport ("version.dll")]
		public static unsafe extern bool VerQueryValue (Byte[] pBlock, string pSubBlock, out 
		Byte* pValue, out uint len);

		#endregion
		
		/// <summary>
		/// This is true only when the given handle is exactly the foreground window, so a child
		/// control's handle never matches.
		/// </summary>
		internal static bool IsWindowActive(IntPtr hWnd)
		{
			return GetForegroundWindow().Equals(hWnd);
		}
	}
}
