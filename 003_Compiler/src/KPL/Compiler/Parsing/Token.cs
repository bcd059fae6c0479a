using System;
using System.Text;

using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.Parsing
{
	/// <summary>
	/// What the parse stack holds: a token or a reduction, each with its grammar symbol.
	/// </summary>
	internal interface ISymbolSource
	{
		Symbol Symbol { get; }
	}

	/// <summary>
	/// A piece of the source text that the scanner matched to a terminal symbol.
	/// </summary>
	[Serializable]
	public struct Token : ISymbolSource
	{
		private Symbol symbol;
		private CodeLocation location;
		private string text;
		private object tag;

		internal Token(Symbol Symbol, CodeLocation Location, StringBuilder Source, int Length)
		{
			symbol = Symbol;
			location = Location;
			text = Source.ToString(Location.Offset, Length);
			tag = null;
		}

		public static Token Empty
		{
			get { return new Token(); }
		}

		public bool IsEmpty
		{
			get { return symbol == null; }
		}

		public Symbol Symbol
		{
			get { return symbol; }
		}

		public CodeLocation Location
		{
			get { return location; }
		}

		public string Text
		{
			get { return text; }
		}

		/// <summary>
		/// For an error token, the symbol that the scanner was closest to matching, if any.
		/// </summary>
		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public override string ToString()
		{
			return "\"" + text + "\":" + symbol;
		}
	}
}
