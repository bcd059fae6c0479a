using System;
using System.Collections.Generic;
using System.IO;

namespace Velrenor.Forms
{
	/// <summary>
	/// Finds text in the programs of the Files window: every .kpl file directly in each of
	/// SearchFolders (the window lists subfolders as folders of their own), line by line, ignoring
	/// case.
	/// </summary>
	internal class FindInFilesDialog
	{
		private List<string> searchFolders = new List<string>();
		private List<FindInFilesResult> results = new List<FindInFilesResult>();

		public List<string> SearchFolders
		{
			get { return searchFolders; }
			set { searchFolders = value; }
		}

		/// <summary>The matching lines of the last search, folder by folder, file by file.</summary>
		public List<FindInFilesResult> Results
		{
			get { return results; }
		}

		public void FindInFiles(string text)
		{
			results.Clear();
			// An empty search would match every line.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			foreach (string folder in searchFolders)
			{
				string[] files = Directory.GetFiles(folder, "*.kpl");
				Array.Sort(files, StringComparer.OrdinalIgnoreCase);
				foreach (string file in files)
				{
					// The pattern can also match longer extensions such as ".kplBackup".
					if (string.Compare(Path.GetExtension(file), ".kpl", true) != 0)
					{
						continue;
					}
					string[] lines = File.ReadAllLines(file);
					for (int i = 0; i < lines.Length; i++)
					{
						if (lines[i].IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
						{
							results.Add(new FindInFilesResult(file, i, lines[i].Trim()));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// One matching line. LineNumber counts from 0, as SourceDocument.SelectLine takes it.
	/// </summary>
	internal class FindInFilesResult
	{
		private string filename;
		private int lineNumber;
		private string text;

		public FindInFilesResult(string filename, int lineNumber, string text)
		{
			this.filename = filename;
			this.lineNumber = lineNumber;
			this.text = text;
		}

		public string Filename
		{
			get { return filename; }
		}

		public int LineNumber
		{
			get { return lineNumber; }
		}

		public string Text
		{
			get { return text; }
		}
	}
}
