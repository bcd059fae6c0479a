/*
 * Holds string constants that name font families, so callers can pick a font by a compile-time
 * name instead of typing the family string. The class has no methods or state, only these values.
 */
using System;
using KPL.Extensibility;

namespace Constants 
{
	[NamespaceAlias("Fonts")]
	[Extension(true)]
	public class Fonts
	{
		// Common fonts
		public const string Arial = "Arial";
		/// <summary>
		/// Each value keeps the spaces of the family name, while the identifier drops them, so
		/// ArialBlack yields "Arial Black".
		/// </summary>
		public const string ArialBlack = "Arial Black";
		public const string ArialNarrow = "Arial Narrow";
		public const string ArialUnicodeMS = "Arial Unicode MS";
		public const string BookAntiqua = "Book Antiqua";
		public const string BookmanOldStyle = "Bookman Old Style";
		public const string Century = "Century";
		public const string CenturyGothic = "Century Gothic";
		public const string ComicSansMS = "Comic Sans MS";
		public const string Garamond = "Garamond";
		public const string Georgia = "Georgia";
		public const string Impact = "Impact";
		public const string LucidaConsole = "Lucida Console";
		public const string LucidaSans = "Lucida Sans";
		public const string LucidaSansUnicode = "Lucida Sans Unicode";
		public const string MicrosoftSansSerif = "Microsoft Sans Serif";
		/// <summary>
		/// Symbol, Webdings and Wingdings are symbol fonts, so text set in them shows pictographs
		/// rather than ordinary letters.
		/// </summary>
		public const string Symbol = "Symbol";
		public const string Tahoma = "Tahoma";
		public const string TimesNewRoman = "Times New Roman";
		public const string TraditionalArabic = "Traditional Arabic";
		public const string TrebuchetMS = "Trebuchet MS";
		public const string Verdana = "Verdana";
		public const string Webdings = "Webdings";
		public const string Wingdings = "Wingdings";
	}
}
