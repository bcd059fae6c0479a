// Stand-in for SyntaxEditor's tokens (written from 006's calls): the tokens that lexing the document
// with its language definition yields, their collection and a stream to walk them.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// Marker for the data a semantic parser keeps on a token between parses.
	/// </summary>
	public interface ISemanticParseData
	{
	}

	/// <summary>
	/// One lexed token. Its offsets and text never change: an edit makes new tokens for the text it
	/// re-lexes and moved copies of the ones after it, which keep the old tokens' custom style and
	/// semantic data. A parse that runs on another thread therefore always reads a consistent set.
	/// </summary>
	public class Token
	{
		/// <summary>
		/// The id of the token that closes every token collection, at the end of the text.
		/// </summary>
		internal const int EndOfDocumentID = -1;

		internal readonly HighlightingStyle Style;

		/// <summary>
		/// The lexer's states at the token's start.
		/// </summary>
		internal readonly LexicalStateStack States;

		internal Token(int id, string key, int startOffset, string text, bool isWhitespace, HighlightingStyle style, LexicalStateStack states)
		{
			ID = id;
			Key = key;
			StartOffset = startOffset;
			Text = text;
			IsWhitespace = isWhitespace;
			Style = style;
			States = states;
		}

		/// <summary>
		/// The same token further on in the text, with its style and data.
		/// </summary>
		internal Token MovedBy(int delta)
		{
			Token token = new Token(ID, Key, StartOffset + delta, Text, IsWhitespace, Style, States);
			token.CustomHighlightingStyle = CustomHighlightingStyle;
			token.SemanticParseData = SemanticParseData;
			return token;
		}

		/// <summary>
		/// The pattern's id (006: a TokenKey value).
		/// </summary>
		public int ID { get; private set; }

		/// <summary>
		/// The pattern's key (006: the TokenKey name).
		/// </summary>
		public string Key { get; private set; }

		public int StartOffset { get; private set; }

		public int EndOffset
		{
			get { return StartOffset + Text.Length; }
		}

		public int Length
		{
			get { return Text.Length; }
		}

		/// <summary>
		/// The text the token covered when it was lexed.
		/// </summary>
		public string Text { get; private set; }

		public bool IsWhitespace { get; private set; }

		public bool IsEndOfDocument
		{
			get { return ID == EndOfDocumentID; }
		}

		/// <summary>
		/// True when the last lexing pass made this token anew (its text or id differ from before).
		/// </summary>
		public bool Modified { get; internal set; }

		/// <summary>
		/// Drawn instead of the pattern's style when set.
		/// </summary>
		public HighlightingStyle CustomHighlightingStyle { get; set; }

		public ISemanticParseData SemanticParseData { get; set; }
	}

	/// <summary>
	/// The tokens of one lexing pass in text order; the last one is the end-of-document token.
	/// </summary>
	public class TokenCollection
	{
		readonly List<Token> tokens;

		internal TokenCollection(List<Token> tokens)
		{
			this.tokens = tokens;
		}

		public int Count
		{
			get { return tokens.Count; }
		}

		public Token this[int index]
		{
			get { return tokens[index]; }
		}

		/// <summary>
		/// The index of the token that holds the offset; offsets at or past the end give the
		/// end-of-document token.
		/// </summary>
		public int IndexOf(int offset)
		{
			int low = 0, high = tokens.Count - 1;
			while (low < high)
			{
				int middle = (low + high + 1) / 2;
				if (tokens[middle].StartOffset <= offset)
					low = middle;
				else
					high = middle - 1;
			}
			return low;
		}
	}

	/// <summary>
	/// A cursor over a document's tokens. Length counts the tokens before the end-of-document token,
	/// which is what Peek and Read give once the stream has reached the end (and what the reverse
	/// reads give before the start).
	/// </summary>
	public class TokenStream
	{
		readonly TokenCollection tokens;
		int position;

		internal TokenStream(Document document, TokenCollection tokens, int position)
		{
			Document = document;
			this.tokens = tokens;
			Position = position;
		}

		public Document Document { get; private set; }

		public int Position
		{
			get { return position; }
			set { position = Math.Max(0, Math.Min(value, Length)); }
		}

		public int Length
		{
			get { return tokens.Count - 1; }
		}

		public bool IsPastEnd
		{
			get { return position >= Length; }
		}

		public Token Peek()
		{
			return tokens[position];
		}

		public Token Read()
		{
			Token token = tokens[position];
			Position = position + 1;
			return token;
		}

		public Token PeekReverse()
		{
			return position > 0 ? tokens[position - 1] : tokens[Length];
		}

		public Token ReadReverse()
		{
			Token token = PeekReverse();
			Position = position - 1;
			return token;
		}

		public TokenStream Clone()
		{
			return new TokenStream(Document, tokens, position);
		}
	}
}
