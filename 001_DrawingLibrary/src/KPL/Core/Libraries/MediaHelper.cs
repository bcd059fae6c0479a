using System;
using System.IO;
using System.Windows.Forms;

namespace KPL.Core.Libraries
{
	/// <summary>
	/// Finds the media and data files a program names: a rooted path as given, else the file in the
	/// working folder, the program's folder, its "&lt;exe name&gt;.RuntimeFiles" folder and the
	/// current directory. The result is the full path, or "" when the file is in none of them.
	/// </summary>
	public static class MediaHelper
	{
		public static string WorkingFolder = "";

		public static string FindFile(string Filename)
		{
			return FindFile(Filename, true, true);
		}

		public static string FindFile(string Filename, bool SearchRuntimeFiles, bool SearchCurrentDirectory)
		{
			if (string.IsNullOrEmpty(Filename))
				return "";

			if (Path.IsPathRooted(Filename))
				return File.Exists(Filename) ? Path.GetFullPath(Filename) : "";

			string[] folders = {
				WorkingFolder,
				Application.StartupPath,
				SearchRuntimeFiles ? Path.Combine(Application.StartupPath, Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".RuntimeFiles") : null,
				SearchCurrentDirectory ? Environment.CurrentDirectory : null };

			foreach (string folder in folders)
			{
				if (string.IsNullOrEmpty(folder))
					continue;
				string candidate = Path.Combine(folder, Filename);
				if (File.Exists(candidate))
					return Path.GetFullPath(candidate);
			}

			return "";
		}
	}
}
