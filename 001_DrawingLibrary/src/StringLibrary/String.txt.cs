using System;
using System.Text;
using System.Globalization;
using Collections;

using KPL.Extensibility;

namespace StringLibrary
{
	#region Class Strings
	/// <summary>
	/// String helpers for the language: positions are one-based and comparisons ignore case unless
	/// told otherwise.
	/// </summary>
	[ExtensionAttribute(true)]
	[NamespaceAlias("Strings")]
	public class Strings
	{
		#region Compare

		public static int Compare(string Value1, string Value2)
		{
			return Compare(Value1, Value2, true);
		}

		public static int Compare(string Value1, string Value2, bool IgnoreCase)
		{
			return string.Compare(Value1, Value2, IgnoreCase);
		}

		#endregion

		#region EndsWith

		public static bool EndsWith(String Value, String Pattern)
		{
			return EndsWith(Value, Pattern, true);
		}

		public static bool EndsWith(String Value, String Pattern, bool IgnoreCase)
		{
			if(IgnoreCase)
				return Value.EndsWith(Pattern, true, System.Globalization.CultureInfo.CurrentCulture);
			return Value.EndsWith(Pattern);
		}

		#endregion

		#region Equals

		public static bool Equals(string Value1, string Value2)
		{
			return Equals(Value1, Value2, true);
		}

		public static bool Equals(string Value1, string Value2, bool IgnoreCase)
		{
			return string.Compare(Value1, Value2, IgnoreCase) == 0;
		}

		#endregion

		#region IndexOf

		public static int IndexOf(String Value, String Pattern, int StartPosition)
		{
			return IndexOf(Value, Pattern, StartPosition, true);
		}

		/// <summary>
		/// Returns a one-based position, or -1 when nothing is found or the start is out of range;
		/// for example "abcabc", "c", 4 gives 6.
		/// </summary>
		public static int IndexOf(String Value, String Pattern, int StartPosition, bool IgnoreCase)
		{
			//Adjust the KPL index to be zero based
			StartPosition--;

			//Don't allow anything to be out of range
			if(StartPosition < 0 || StartPosition > Value.Length)
				return -1;

			int IndexPlace = -1;
			if(IgnoreCase == true)
				IndexPlace = Value.IndexOf(Pattern, StartPosition, StringComparison.CurrentCultureIgnoreCase);
			else
				IndexPlace = Value.IndexOf(Pattern, StartPosition);

			if(IndexPlace == -1)
				return -1;

			return IndexPlace + 1;
		}

		#endregion

		#region Insert

		/// <summary>
		/// No range check here, so a position outside 1 to Length+1 throws from string.Insert.
		/// </summary>
		public static string Insert(String StringToInsertInto, String TextToInsert, int PositionToInsertAt)
		{
			return StringToInsertInto.Insert(PositionToInsertAt - 1, TextToInsert);
		}

		#endregion

		#region LastIndexOf

		public static int LastIndexOf(String Value, String Pattern, int StartPosition)
		{
			return LastIndexOf(Value, Pattern, StartPosition, true);
		}

		/// <summary>
		/// The search runs backwards from StartPosition; the result is one-based, or -1.
		/// </summary>
		public static int LastIndexOf(String Value, String Pattern, int StartPosition, bool IgnoreCase)
		{
			//Adjust the KPL index to be zero based
			StartPosition--;

			//Don't allow anything to be out of range
			if(StartPosition < 0 || StartPosition > Value.Length)
				return -1;

			int IndexPlace = -1;
			if(IgnoreCase == true)
				IndexPlace = Value.LastIndexOf(Pattern, StartPosition, StringComparison.CurrentCultureIgnoreCase);
			else
				IndexPlace = Value.LastIndexOf(Pattern, StartPosition);

			if(IndexPlace == -1)
				return -1;

			return IndexPlace + 1;
		}

		#endregion

		#region PadLeft

		public static string PadLeft(String Value, int TotalLength, String PaddingCharacter)
		{
			if(PaddingCharacter.Length != 1)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Strings", "InvalidPaddingCharLength", "PaddingCharacter must be exactly one character in length"));
			}

			return Value.PadLeft(TotalLength, PaddingCharacter[0]);
		}

		#endregion

		#region Length

		public static int Length(String Value)
		{
			return Value.Length;
		}

		#endregion

		#region PadRight()

		public static string PadRight(String Value, int TotalLength, String PaddingCharacter)
		{
			if(PaddingCharacter.Length != 1)
			{
				throw new Exception(ResourceStrings.GetFormattedMessage("Strings", "InvalidPaddingCharLength", "PaddingCharacter must be exactly one character in length"));
			}

			return Value.PadRight(TotalLength, PaddingCharacter[0]);
		}

		#endregion

		#region Replace

		/// <param name="Value">The value to perform the replacement on</param>
		/// <param name="PatternToReplace">The pattern to replace</param>
		/// <param name="ReplacementString">The string to replace it with</param>
		public static string Replace(String Value, String PatternToReplace, String ReplacementString)
		{
			return Replace(Value, PatternToReplace, ReplacementString, true);
		}

		/// <param name="Value">The value to perform the replacement on</param>
		/// <param name="PatternToReplace">The pattern to replace</param>
		/// <param name="ReplacementString">The string to replace it with</param>
		/// <param name="IgnoreCase">Whether case should be considered</param>
		public static string Replace(String Value, String PatternToReplace, String ReplacementString, bool IgnoreCase)
		{
			if(IgnoreCase == false)
				return Value.Replace(PatternToReplace, ReplacementString);

			return ReplaceIgnoreCase(Value, PatternToReplace, ReplacementString);
		}

		/// <summary>
		/// Upper-cases both strings to find matches but copies characters from the original target,
		/// so text outside the matches keeps its case.
		/// </summary>
		internal static string ReplaceIgnoreCase(string target, string pattern, string replacement)
		{
			int i = 0, start = 0, copyTo = 0;
			char[] output;

			string targetUpper = target.ToUpper();
			string patternUpper = pattern.ToUpper();

			// Sizes the buffer for the most matches possible: length 10, pattern 2 and replacement
			// 5 gives 10/2*3 = 15 extra chars. A shrinking replacement adds nothing. An empty
			// pattern divides by zero.
			int extraChars = target.Length / pattern.Length * (replacement.Length - pattern.Length);
			output = new char[target.Length + Math.Max(0, extraChars)];

			while((i = targetUpper.IndexOf(patternUpper, start)) != -1) {
				for(int x = start; x < i; ++x)
					output[copyTo++] = target[x];

				for(int y = 0; y < replacement.Length; ++y)
					output[copyTo++] = replacement[y];

				start = i + pattern.Length;
			}

			// no match found, don't need to modify at all    
			if(start == 0)
				return target;

			for(int z = start; z < target.Length; ++z)
				output[copyTo++] = target[z];

			return new string(output, 0, copyTo);
		}

		#endregion

		#region Remove

		public static string Remove(String Value, int StartingPosition, int NumberOfCharactersToRemove)
		{
			//Adjust the position to be zero based
			StartingPosition--;

			//Prevent out of bounds errors
			if(StartingPosition < 0 || StartingPosition > Value.Length)
				return Value;

			return Value.Remove(StartingPosition, NumberOfCharactersToRemove);
		}

		#endregion

		#region Repeat

		/// <summary>
		/// Repeats the text and cuts it to exactly the requested length: "ab" with 5 gives "ababa";
		/// zero gives "".
		/// </summary>
		public static string Repeat(String ValueToRepeat, int TotalNumberOfCharacters)
		{
			if(ValueToRepeat == "")
				return "";

			StringBuilder sb = new StringBuilder();
			while(sb.Length < TotalNumberOfCharacters)
				sb.Append(ValueToRepeat);

			return sb.ToString(0, TotalNumberOfCharacters);
		}

		#endregion

		#region Split

		[ArrayTypeAlias("String")]
		public static System.Array Split(string Value, string Delimiter)
		{
			return Split(Value, Delimiter, true);
		}

		[ArrayTypeAlias("String")]
		public static System.Array Split(string Value, string Delimiter, bool IgnoreCase)
		{
			// This first check always ignores case, whatever IgnoreCase says; an empty delimiter
			// gives a one-element array.
			if(Delimiter == "" || Value.IndexOf(Delimiter, 0, StringComparison.CurrentCultureIgnoreCase) == -1)
			{
				StringList Parts = new StringList();
				Parts.Add(Value);
				return Parts.ToArray();
			}

			StringList List = new StringList();
			string ShrinkingVal = Value; //Value with stuff taken out

			// The search runs on ShrinkingVal while the parts are cut from Value; both lose the
			// same prefix each pass, so the indexes stay in step.
			while(ShrinkingVal.Length > 0)
			{
				int Index = -1;
				if(IgnoreCase)
					Index = ShrinkingVal.IndexOf(Delimiter, StringComparison.CurrentCultureIgnoreCase);
				else
					Index = ShrinkingVal.IndexOf(Delimiter);

				if(Index == -1)
				{
					//We've reached the end.
					//The rest of the string, is all that's left in Value.
					List.Add(Value);
					break;
				}

				//add the part before the delimiter
				List.Add(Value.Substring(0, Index));

				//Take out the added part, and the delimiter
				Value = Value.Substring(Index + Delimiter.Length);
				ShrinkingVal = ShrinkingVal.Substring(Index + Delimiter.Length);
			}

			return List.ToArray();
		}

		#endregion

		#region StartsWith

		public static bool StartsWith(String Value, String Pattern)
		{
			return StartsWith(Value, Pattern, true);
		}

		public static bool StartsWith(String Value, String Pattern, bool IgnoreCase)
		{
			if(IgnoreCase == false)
				return Value.StartsWith(Pattern);
			return Value.StartsWith(Pattern, System.StringComparison.CurrentCultureIgnoreCase);
		}

		#endregion

		#region SubString

		/// <summary>
		/// Returns the specified portion of the string.
		/// If all of the string cannot be returned because it is out of bounds of the string, as much of it as possible will be returned.
		/// </summary>
		/// <param name="Value">The value to get the substring from</param>
		/// <param name="StartIndex">The starting position</param>
		/// <param name="Length">The length of the substring to retrieve</param>
		public static string SubString(String Value, int StartIndex, int Length)
		{
			// Converts to zero-based. Length is trimmed to what remains: "hello", 4, 10 gives
			// "lo". A start out of range gives "".
			StartIndex--;
			if(StartIndex >= Value.Length || StartIndex < 0)
				return "";
			return Value.Substring(StartIndex, System.Math.Min(Length, Value.Length - StartIndex));
		}

		#endregion

		#region ToLowerCase

		public static string ToLowerCase(String Value)
		{
			return Value.ToLower();
		}

		#endregion

		#region ToUpperCase

		public static string ToUpperCase(String Value)
		{
			return Value.ToUpper();
		}

		#endregion

		#region Trim

		public static string Trim(String Value)
		{
			return Value.Trim();
		}

		#endregion

		/// <summary>
		/// Ints and doubles use .NET numeric format strings such as "0.00"; any other value goes
		/// through string.Format, so there the format needs a {0} placeholder.
		/// </summary>
		public static string FormatString(string FormatString, object Value)
		{
			if(Value is int)
				return ((int)Value).ToString(FormatString);

			if(Value is double)
				return ((double)Value).ToString(FormatString);

			return string.Format(FormatString, Value);
		}

	}
	#endregion
}
