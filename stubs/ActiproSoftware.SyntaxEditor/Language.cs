// Stand-in for SyntaxEditor's language definitions (written from 006's calls): the highlighting
// styles and the lexical states whose regular-expression patterns turn a document's text into
// tokens. The IDE builds its language in code (006's SyntaxEditorHelper).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// How tokens are drawn.
	/// </summary>
	public class HighlightingStyle
	{
		public HighlightingStyle(string key, Color foreColor)
		{
			Key = key;
			ForeColor = foreColor;
		}

		public string Key { get; private set; }

		public Color ForeColor { get; private set; }
	}

	public class HighlightingStyleCollection
	{
		readonly Dictionary<string, HighlightingStyle> styles = new Dictionary<string, HighlightingStyle>();

		public void Add(HighlightingStyle style)
		{
			styles[style.Key] = style;
		}

		/// <summary>
		/// The style with that key, or null.
		/// </summary>
		public HighlightingStyle this[string key]
		{
			get
			{
				HighlightingStyle style;
				styles.TryGetValue(key, out style);
				return style;
			}
		}
	}

	/// <summary>
	/// A kind of token: text that the regular expression matches at the lexing position becomes a
	/// token with this id, key and style.
	/// </summary>
	public class LexicalPattern
	{
		public LexicalPattern(int id, string key, string regex, HighlightingStyle style)
		{
			ID = id;
			Key = key;
			Regex = regex;
			Style = style;
		}

		public int ID { get; private set; }

		public string Key { get; private set; }

		/// <summary>
		/// Matched at the lexing position; it may look behind it. Unnamed groups don't capture.
		/// </summary>
		public string Regex { get; private set; }

		public HighlightingStyle Style { get; private set; }

		public bool IsWhitespace { get; set; }

		/// <summary>
		/// Lexing goes on in this state after the token (e.g. a string's opening quote).
		/// </summary>
		public LexicalState EntersState { get; set; }

		/// <summary>
		/// Lexing goes back to the enclosing state after the token (e.g. a string's closing quote).
		/// </summary>
		public bool ExitsState { get; set; }
	}

	/// <summary>
	/// The patterns in force in one context (code, a string, a comment), tried in the order added;
	/// the first that matches wins. A character that none matches becomes a one-character token of
	/// DefaultPattern.
	/// </summary>
	public class LexicalState
	{
		readonly List<LexicalPattern> patterns = new List<LexicalPattern>();
		Regex regex;

		public LexicalState(LexicalPattern defaultPattern)
		{
			DefaultPattern = defaultPattern;
		}

		public LexicalPattern DefaultPattern { get; private set; }

		/// <summary>
		/// The state ends, without a token, where a line ends (a single-line comment or string).
		/// </summary>
		public bool EndsAtLineEnd { get; set; }

		public void Add(LexicalPattern pattern)
		{
			patterns.Add(pattern);
			regex = null;
		}

		/// <summary>
		/// The pattern that matches at offset (null if none) and the length it matched. All
		/// patterns are alternatives of one expression, in their order.
		/// </summary>
		internal LexicalPattern Match(string text, int offset, bool caseSensitive, out int length)
		{
			if (regex == null)
			{
				StringBuilder alternatives = new StringBuilder(@"\G(?:");
				for (int i = 0; i < patterns.Count; i++)
					alternatives.Append(i == 0 ? "" : "|").Append("(?<p").Append(i).Append('>').Append(patterns[i].Regex).Append(')');
				RegexOptions options = RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant;
				regex = new Regex(alternatives.Append(')').ToString(), caseSensitive ? options : options | RegexOptions.IgnoreCase);
			}
			length = 0;
			Match match = regex.Match(text, offset);
			if (!match.Success || match.Length == 0)
				return null;
			length = match.Length;
			// The named groups are numbered 1, 2, ... in the patterns' order.
			GroupCollection groups = match.Groups;
			for (int i = 0; i < patterns.Count; i++)
			{
				if (groups[i + 1].Success)
					return patterns[i];
			}
			return null;
		}
	}

	/// <summary>
	/// A language: its styles and the state that lexing starts in.
	/// </summary>
	public class LanguageDefinition
	{
		public LanguageDefinition(bool caseSensitive, LexicalState defaultState)
		{
			CaseSensitive = caseSensitive;
			DefaultLexicalState = defaultState;
			HighlightingStyles = new HighlightingStyleCollection();
		}

		public bool CaseSensitive { get; private set; }

		public LexicalState DefaultLexicalState { get; private set; }

		public HighlightingStyleCollection HighlightingStyles { get; private set; }

		internal static Token EndOfDocument(int offset, LexicalStateStack states)
		{
			return new Token(Token.EndOfDocumentID, "EndOfDocument", offset, "", false, null, states);
		}
	}

	/// <summary>
	/// The states the lexer is in at a place in the text: the current one and those it goes back
	/// to. Every token keeps the stack it was lexed in, so lexing can start again at any token.
	/// </summary>
	internal class LexicalStateStack
	{
		public readonly LexicalState State;
		public readonly LexicalStateStack Parent;

		public LexicalStateStack(LexicalState state, LexicalStateStack parent)
		{
			State = state;
			Parent = parent;
		}

		public static bool AreEqual(LexicalStateStack first, LexicalStateStack second)
		{
			for (; first != null && second != null; first = first.Parent, second = second.Parent)
			{
				if (first.State != second.State)
					return false;
			}
			return first == second;
		}
	}

	/// <summary>
	/// Lexes a text token by token from an offset, in the given states.
	/// </summary>
	internal class Lexer
	{
		readonly LanguageDefinition language;
		readonly string text;

		public Lexer(LanguageDefinition language, string text, int offset, LexicalStateStack states)
		{
			this.language = language;
			this.text = text;
			Offset = offset;
			States = states;
		}

		public int Offset { get; private set; }

		public LexicalStateStack States { get; private set; }

		/// <summary>
		/// The next token, or null at the end of the text.
		/// </summary>
		public Token Next()
		{
			while (Offset < text.Length)
			{
				LexicalState state = States.State;
				if (state.EndsAtLineEnd && text[Offset] == '\n' && States.Parent != null)
				{
					States = States.Parent;
					continue;
				}
				int length;
				LexicalPattern pattern = state.Match(text, Offset, language.CaseSensitive, out length);
				if (pattern == null)
				{
					pattern = state.DefaultPattern;
					length = 1;
				}
				Token token = new Token(pattern.ID, pattern.Key, Offset, text.Substring(Offset, length), pattern.IsWhitespace, pattern.Style, States);
				Offset += length;
				if (pattern.ExitsState && States.Parent != null)
					States = States.Parent;
				if (pattern.EntersState != null)
					States = new LexicalStateStack(pattern.EntersState, States);
				return token;
			}
			return null;
		}
	}
}
