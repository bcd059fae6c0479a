namespace FileIO
{
	/// <summary>
	/// Resolves the text files that TextInputFile and TextOutputFile open, through MediaHelper;
	/// "" means the file was not found.
	/// </summary>
	internal static class FileIO
	{
		internal static string FindFile(string Filename)
		{
			return KPL.Core.Libraries.MediaHelper.FindFile(Filename);
		}
	}
}
