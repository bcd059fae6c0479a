/*
 * Decodes backslash escapes in string literal text. UnescapeString scans the text once, handling
 * \r, \n and \t in either case, plus \", \\ and two-digit hex escapes. It throws on any other
 * escape or on a trailing backslash. ReplaceHexEscapes replaces only the hex escapes.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

internal class StringLiteralDecoder
{
	/// <summary>
	/// Matches a backslash, an x and exactly two hex digits, ignoring case.
	/// </summary>
	internal static Regex HexEscapePattern = new Regex("[\\\\]x[0-9a-f]{2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);

	internal static string UnescapeString(string text)
	{
		StringBuilder result = new StringBuilder();
		// Hex escapes are decoded in the loop below, in the same pass as the other escapes.
		bool inEscape = false;
		for(int i = 0; i < text.Length; i++)
		{
			char current = text[i];
			if(!inEscape)
			{
				if(current == '\\')
					inEscape = true;
				else
					result.Append(current);
				continue;
			}

			switch(current)
			{
				case 'r':
				case 'R':
					result.Append("\r");
					break;
				case 'n':
				case 'N':
					result.Append("\n");
					break;
				case 't':
				case 'T':
					result.Append("\t");
					break;
				case '"':
					result.Append('"');
					break;
				case '\\':
					result.Append("\\");
					break;
				case 'x':
				case 'X':
					// The match must start at the backslash just before the x, so an escape with
					// fewer than two hex digits is rejected as invalid. The two digits are read in
					// base 16, e.g. \x41 gives code 65, and i then skips past them.
					Match hex = HexEscapePattern.Match(text, i - 1);
					if(!hex.Success || hex.Index != i - 1)
						goto default;
					result.Append((char)Convert.ToInt32(hex.Value.Substring(2), 16));
					i += 2;
					break;
				default:
					throw new Exception(StringResources.GetString("Compiler", "InvalidEscape", "Invalid escape sequence '\\{0}'", current));
			}
			inEscape = false;
		}
		if(inEscape)
			throw new Exception(StringResources.GetString("Compiler", "UnfinishedEscape", "Unfinished escape sequence at the end of the string"));
		return result.ToString();
	}

	internal static string ReplaceHexEscapes(string text)
	{
		// Each matched text is replaced wherever it occurs, so a repeated escape is already gone
		// after its first match; text with no matches is returned as is.
		MatchCollection matches = HexEscapePattern.Matches(text);
		if(matches.Count == 0)
			return text;
		foreach(Match match in matches)
		{
			string escape = match.Value;
			int code = Convert.ToInt32(escape.Substring(2), 16);
			text = text.Replace(escape, ((char)code).ToString());
		}
		return text;
	}
}
