using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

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
		/// The file version of a library, such as "1.2.0.0"; null when the file carries none.
		/// Managed, since there is no version.dll under Mono.
		/// </summary>
		internal static string GetFileVersionInfo(string fileName)
		{
			return FileVersionInfo.GetVersionInfo(fileName).FileVersion;
		}

		/// <summary>
		/// Hands a file, folder or web address to the desktop's opener (xdg-open), as the Windows
		/// shell did for Process.Start(path). Mono's Process.Start does not find the opener itself.
		/// A local path goes with the system's separator, as the shell took either; a web address
		/// goes as it is. Throws a Win32Exception when xdg-open is not installed.
		/// </summary>
		internal static void ShellOpen(string path)
		{
			Uri uri;
			if (!Uri.TryCreate(path, UriKind.Absolute, out uri) || uri.IsFile)
				path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);
			// Quoted, with backslashes and quotes escaped, so a path with spaces stays one argument.
			string argument = "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			ProcessStartInfo startInfo = new ProcessStartInfo("xdg-open", argument);
			startInfo.UseShellExecute = false;
			Process.Start(startInfo);
		}

		/// <summary>
		/// This is true only when the given handle is exactly the active form's, so a child
		/// control's handle never matches. (user32's GetForegroundWindow is absent under Mono.)
		/// </summary>
		internal static bool IsWindowActive(IntPtr hWnd)
		{
			Form active = Form.ActiveForm;
			return active != null && active.Handle == hWnd;
		}
	}
}
