// Stand-in for SyntaxEditor's Document (written from 006's calls): the text with its lines, the
// tokens lexed from it by its language (re-lexed after every change), its indicators, its
// outlining from the semantic parser, and undo/redo.
using System;
using System.Collections.Generic;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// A place in the text by line and character, both 0-based.
	/// </summary>
	public struct Position
	{
		public Position(int line, int character)
		{
			Line = line;
			Character = character;
		}

		public int Line { get; private set; }

		public int Character { get; private set; }
	}

	/// <summary>
	/// One line of the text; EndOffset is where its line feed (or the text) begins.
	/// </summary>
	public class DocumentLine
	{
		readonly string text;

		internal DocumentLine(string text, int startOffset, int endOffset)
		{
			this.text = text;
			StartOffset = startOffset;
			EndOffset = endOffset;
		}

		public int StartOffset { get; private set; }

		public int EndOffset { get; private set; }

		public int Length
		{
			get { return EndOffset - StartOffset; }
		}

		public string Text
		{
			get { return text.Substring(StartOffset, Length); }
		}
	}

	/// <summary>
	/// The lines of one version of the text (there is always at least one).
	/// </summary>
	public class DocumentLineCollection
	{
		readonly string text;
		readonly List<int> starts = new List<int>();

		internal DocumentLineCollection(string text)
		{
			this.text = text;
			starts.Add(0);
			for (int i = text.IndexOf('\n'); i >= 0; i = text.IndexOf('\n', i + 1))
				starts.Add(i + 1);
		}

		public int Count
		{
			get { return starts.Count; }
		}

		public DocumentLine this[int index]
		{
			get
			{
				int end = index + 1 < starts.Count ? starts[index + 1] - 1 : text.Length;
				return new DocumentLine(text, starts[index], end);
			}
		}

		/// <summary>
		/// The index of the line that holds the offset (a line's line feed belongs to it).
		/// </summary>
		public int IndexOf(int offset)
		{
			int index = starts.BinarySearch(offset);
			return index >= 0 ? index : Math.Max(0, ~index - 1);
		}
	}

	/// <summary>
	/// A range of offsets that may run backwards until normalized.
	/// </summary>
	public class TextRange
	{
		public TextRange(int startOffset, int endOffset)
		{
			StartOffset = startOffset;
			EndOffset = endOffset;
		}

		public int StartOffset { get; private set; }

		public int EndOffset { get; private set; }

		public int Min
		{
			get { return Math.Min(StartOffset, EndOffset); }
		}

		public int Max
		{
			get { return Math.Max(StartOffset, EndOffset); }
		}

		public bool IsNormalized
		{
			get { return StartOffset <= EndOffset; }
		}

		public void Normalize()
		{
			int start = Min;
			EndOffset = Max;
			StartOffset = start;
		}
	}

	[Flags]
	public enum DocumentModificationFlags
	{
		None = 0,
		/// <summary>
		/// The whole text was replaced or the language changed: every token is new.
		/// </summary>
		FullParse = 1
	}

	/// <summary>
	/// One change of the text: DeletedLength characters at Offset were replaced by InsertedLength
	/// characters. LexicalParseOffsetRange spans the tokens that lexing made anew.
	/// </summary>
	public class DocumentModification
	{
		readonly DocumentModificationFlags flags;

		internal DocumentModification(int offset, int deletedLength, int insertedLength, DocumentModificationFlags flags, bool isUndoRedo)
		{
			Offset = offset;
			DeletedLength = deletedLength;
			InsertedLength = insertedLength;
			this.flags = flags;
			IsUndoRedo = isUndoRedo;
			LexicalParseOffsetRange = new TextRange(offset, offset + insertedLength);
		}

		public int Offset { get; private set; }

		public int DeletedLength { get; private set; }

		public int InsertedLength { get; private set; }


		public TextRange LexicalParseOffsetRange { get; internal set; }

		/// <summary>
		/// The change was made by UndoRedo.Undo or Redo.
		/// </summary>
		public bool IsUndoRedo { get; private set; }

		public bool HasFlag(DocumentModificationFlags flag)
		{
			return (flags & flag) == flag;
		}
	}

	public class DocumentModificationEventArgs : EventArgs
	{
		internal DocumentModificationEventArgs(DocumentModification modification)
		{
			Modification = modification;
		}

		public DocumentModification Modification { get; private set; }
	}

	/// <summary>
	/// The text of an editor. Line ends are kept as "\n" (any "\r\n" or "\r" given is turned into
	/// one). Every change re-lexes the text, runs the semantic parser (outlining) and then raises
	/// DocumentTextChanged, all on the caller's thread.
	/// </summary>
	public class Document
	{
		string text = "";
		LanguageDefinition language;
		SemanticDefaultParser semanticParser;

		public Document()
		{
			Lines = new DocumentLineCollection(text);
			Tokens = new TokenCollection(new List<Token> { LanguageDefinition.EndOfDocument(0, null) });
			Indicators = new IndicatorCollection(this);
			Outlining = new OutliningManager(this);
			UndoRedo = new UndoRedoManager(this);
		}

		/// <summary>
		/// After every change of the text, once lexing and the semantic parse are done.
		/// </summary>
		public event EventHandler<DocumentModificationEventArgs> DocumentTextChanged;

		/// <summary>
		/// Whatever else changes the drawing: indicators, the language, styles.
		/// </summary>
		internal event EventHandler Changed;

		/// <summary>
		/// Setting it replaces the whole text and clears the undo history.
		/// </summary>
		public string Text
		{
			get { return text; }
			set
			{
				Modify(0, text.Length, value ?? "", DocumentModificationFlags.FullParse, false);
				UndoRedo.Clear();
			}
		}

		public int Length
		{
			get { return text.Length; }
		}

		public DocumentLineCollection Lines { get; private set; }

		public TokenCollection Tokens { get; private set; }

		public IndicatorCollection Indicators { get; private set; }

		public OutliningManager Outlining { get; private set; }

		public UndoRedoManager UndoRedo { get; private set; }

		/// <summary>
		/// The tokens' patterns and styles; without one the text has no tokens but the
		/// end-of-document token.
		/// </summary>
		public LanguageDefinition Language
		{
			get { return language; }
			set
			{
				language = value;
				Reparse(new DocumentModification(0, 0, 0, DocumentModificationFlags.FullParse, false));
				OnChanged();
			}
		}

		/// <summary>
		/// Run after every lexing pass; its outlining actions make Outlining's nodes.
		/// </summary>
		public SemanticDefaultParser SemanticParser
		{
			get { return semanticParser; }
			set
			{
				semanticParser = value;
				Reparse(new DocumentModification(0, 0, 0, DocumentModificationFlags.FullParse, false));
				OnChanged();
			}
		}

		/// <summary>
		/// Replaces length characters at offset with text, as one undo step (or as part of the
		/// open UndoRedo group).
		/// </summary>
		public void ReplaceText(int offset, int length, string text)
		{
			ReplaceText(offset, length, text, length == 0 ? "Insert" : text.Length == 0 ? "Delete" : "Replace", false);
		}

		internal void ReplaceText(int offset, int length, string text, string description, bool typing)
		{
			offset = Math.Max(0, Math.Min(offset, this.text.Length));
			length = Math.Max(0, Math.Min(length, this.text.Length - offset));
			text = Normalize(text);
			if (length == 0 && text.Length == 0)
				return;
			string removed = this.text.Substring(offset, length);
			UndoRedo.Record(offset, removed, text, description, typing);
			Modify(offset, length, text, DocumentModificationFlags.None, false);
		}

		public string GetTokenText(Token token)
		{
			return token.Text;
		}

		public TokenStream GetTokenStream(int tokenIndex)
		{
			return new TokenStream(this, Tokens, tokenIndex);
		}

		public TokenStream GetTokenStream(Token token)
		{
			TokenCollection tokens = Tokens;
			return new TokenStream(this, tokens, tokens.IndexOf(token.StartOffset));
		}

		public Position OffsetToPosition(int offset)
		{
			DocumentLineCollection lines = Lines;
			int line = lines.IndexOf(offset);
			return new Position(line, Math.Max(0, offset - lines[line].StartOffset));
		}

		/// <summary>
		/// The offset of a position; characters past the line's end give its end.
		/// </summary>
		public int PositionToOffset(Position position)
		{
			DocumentLine line = Lines[Math.Max(0, Math.Min(position.Line, Lines.Count - 1))];
			return line.StartOffset + Math.Max(0, Math.Min(position.Character, line.Length));
		}

		internal static string Normalize(string text)
		{
			return text.IndexOf('\r') < 0 ? text : text.Replace("\r\n", "\n").Replace('\r', '\n');
		}

		internal void OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Applies a change without recording it for undo.
		/// </summary>
		internal void Modify(int offset, int length, string insert, DocumentModificationFlags flags, bool isUndoRedo)
		{
			insert = Normalize(insert);
			text = text.Substring(0, offset) + insert + text.Substring(offset + length);
			Lines = new DocumentLineCollection(text);
			Indicators.Adjust(offset, length, insert.Length);
			DocumentModification modification = new DocumentModification(offset, length, insert.Length, flags, isUndoRedo);
			Reparse(modification);
			if (DocumentTextChanged != null)
				DocumentTextChanged(this, new DocumentModificationEventArgs(modification));
		}

		/// <summary>
		/// Lexes the changed text again: from the start of the change's line until, at a line start
		/// past the change, the lexer is back in step with the old tokens (same place, same
		/// states); the old tokens before and after are kept. A re-lexed token that matches the
		/// old one at its place in id and text keeps its custom style and is not Modified; one
		/// that only starts at the same place keeps its semantic data, so the parser can see its
		/// key change.
		/// </summary>
		void Reparse(DocumentModification modification)
		{
			TokenCollection old = Tokens;
			List<Token> tokens = new List<Token>();
			int first = old.IndexOf(Lines[Lines.IndexOf(modification.Offset)].StartOffset);
			bool full = modification.HasFlag(DocumentModificationFlags.FullParse) || language == null || old[first].States == null;
			int changeStart = modification.Offset;
			int changeEnd = modification.Offset + modification.DeletedLength;
			int delta = modification.InsertedLength - modification.DeletedLength;
			int min = int.MaxValue, max = -1, j = 0;
			Lexer lexer = null;
			if (language != null)
				lexer = new Lexer(language, text, 0, new LexicalStateStack(language.DefaultLexicalState, null));
			if (!full)
			{
				for (; j < first; j++)
				{
					old[j].Modified = false;
					tokens.Add(old[j]);
				}
				lexer = new Lexer(language, text, old[first].StartOffset, old[first].States);
			}
			while (lexer != null)
			{
				// Old tokens inside the replaced text map to -1 and are passed over.
				while (!full && j < old.Count && MapOffset(old[j].StartOffset, changeStart, changeEnd, delta) < lexer.Offset)
					j++;
				Token match = full || j == old.Count || MapOffset(old[j].StartOffset, changeStart, changeEnd, delta) != lexer.Offset ? null : old[j];
				if (match != null && lexer.Offset >= changeStart + modification.InsertedLength &&
					(lexer.Offset == 0 || text[lexer.Offset - 1] == '\n') && LexicalStateStack.AreEqual(match.States, lexer.States))
				{
					for (; j < old.Count; j++)
					{
						old[j].Modified = false;
						tokens.Add(delta == 0 ? old[j] : old[j].MovedBy(delta));
					}
					break;
				}
				Token token = lexer.Next();
				if (token == null)
				{
					tokens.Add(LanguageDefinition.EndOfDocument(text.Length, lexer.States));
					break;
				}
				token.Modified = match == null || match.ID != token.ID || match.Text != token.Text;
				if (match != null)
				{
					token.SemanticParseData = match.SemanticParseData;
					if (!token.Modified)
						token.CustomHighlightingStyle = match.CustomHighlightingStyle;
				}
				if (token.Modified)
				{
					min = Math.Min(min, token.StartOffset);
					max = Math.Max(max, token.EndOffset);
				}
				tokens.Add(token);
			}
			if (language == null)
				tokens.Add(LanguageDefinition.EndOfDocument(text.Length, null));
			Tokens = new TokenCollection(tokens);
			if (max >= 0)
				modification.LexicalParseOffsetRange = new TextRange(min, max);
			if (semanticParser != null)
				semanticParser.Parse(this, modification);
			else
				Outlining.Clear();
		}

		static int MapOffset(int offset, int changeStart, int changeEnd, int delta)
		{
			if (offset < changeStart)
				return offset;
			return offset >= changeEnd ? offset + delta : -1;
		}
	}
}
