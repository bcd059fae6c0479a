using System;
using System.Text.RegularExpressions;

internal class EscapeSequenceDecoder
{
	/// <summary>
	/// Matches a backslash, an x and exactly two hex digits in either case; a longer run of hex
	/// digits only uses the first two.
	/// </summary>
	internal static Regex hexEscapePattern = new Regex("[\\\\]x[0-9a-f]{2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	/// <summary>
	/// Replaces the escape sequences in the text with the characters they stand for.
	/// </summary>
	internal static string Unescape(string Text)
	{
		// The named escapes are replaced before the hex escapes, so a character produced by a hex
		// escape is not scanned again for a named escape.
		Text = Text.Replace("\\r", "\r");
		Text = Text.Replace("\\n", "\n");
		Text = Text.Replace("\\t", "\t");
		Text = Text.Replace("\\\"", "\"");
		Text = UnescapeHex(Text);
		return Text;
	}

	/// <summary>
	/// Replaces the hexadecimal escape sequences in the text with the characters they stand for.
	/// </summary>
	internal static string UnescapeHex(string Text)
	{
		MatchCollection matches = hexEscapePattern.Matches(Text);
		if (matches.Count == 0)
			return Text;

		string escape;
		int code;
		foreach (Match match in matches)
		{
			escape = match.Value;
			code = Convert.ToInt32(escape.Substring(2), 16);
			// Replace changes every copy of the same escape at once, so repeated matches of one
			// escape find nothing more to change.
			Text = Text.Replace(escape, ((char)code).ToString());
		}
		return Text;
	}
}
