using System;
using System.Collections.Generic;

using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.Parsing
{
	/// <summary>
	/// A token the grammar did not allow where it stood, with the symbols that it did allow there.
	/// </summary>
	[Serializable]
	public class SyntaxError
	{
		private Token token;
		private string rule;
		private List<Symbol> expected;
		private string message;

		internal SyntaxError(Token Token, string Rule, List<Symbol> Expected)
		{
			token = Token;
			rule = Rule;
			expected = Expected;

			List<string> names = new List<string>();
			foreach (Symbol s in expected)
			{
				names.Add(s.Name);
			}
			string found = token.Symbol == Symbol.EndOfFileSymbol ? "end of file" : token.Text.Trim();
			if (found.Length == 0)
			{
				found = "end of line";
			}
			message = StringResources.GetString(
				"ParseErrors",
				"UnexpectedToken",
				"Unexpected '{0}'; expected {1}",
				new object[] { found, string.Join(", ", names.ToArray()) });
		}

		/// <summary>
		/// The token at which the error was found.
		/// </summary>
		public Token Token
		{
			get { return token; }
		}

		public CodeLocation Location
		{
			get { return token.Location; }
		}

		public int Offset
		{
			get { return token.Location.Offset; }
		}

		public SourceRange Range
		{
			get { return new SourceRange(token.Location, token.Text.Length); }
		}

		/// <summary>
		/// The symbols that were expected instead of the token.
		/// </summary>
		public List<Symbol> ExpectedTokens
		{
			get { return expected; }
		}

		/// <summary>
		/// The rule or symbol that the parser was in the middle of, when it could tell.
		/// </summary>
		public string Rule
		{
			get { return rule; }
		}

		public string Message
		{
			get { return message; }
		}

		public override string ToString()
		{
			return token.Location + ": " + message;
		}
	}
}
