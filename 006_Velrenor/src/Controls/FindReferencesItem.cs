namespace Velrenor.Controls
{
	/// <summary>
	/// A line that names the identifier Find References looked for. LineNumber counts from 0, as
	/// SourceDocument.SelectLine takes it; the References list shows it from 1.
	/// </summary>
	class FindReferencesItem
	{
		public readonly string Filename;
		public readonly int LineNumber;
		public readonly string Text;

		public FindReferencesItem(string filename, int lineNumber, string text)
		{
			Filename = filename;
			LineNumber = lineNumber;
			Text = text;
		}
	}
}
