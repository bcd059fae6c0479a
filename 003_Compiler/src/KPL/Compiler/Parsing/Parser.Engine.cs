using System;
using System.Collections.Generic;

using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.Parsing {
	/// <summary>
	/// The LALR(1) machine: reading symbols from the scanner and acting on them by the table.
	/// </summary>
	public partial class Parser {
		// The comment delimiters of the grammar: a line comment runs to the line end (the line end
		// itself is still read as a token), a block comment up to its end mark.
		private const string LineCommentEnd = "\n";
		private const string BlockCommentEnd = "*/";

		/// <summary>
		/// Reads the next token from the scanner. Whitespace and comments give an empty token, which
		/// the caller skips.
		/// </summary>
		internal Token GetNextSymbol() {
			Token t = m_tokenizer.ReadToken();
			switch ( t.Symbol.GetKind() ) {
				case SymbolKind.Whitespace:
				case SymbolKind.CommentEnd:
					return Token.Empty;
				case SymbolKind.CommentLine:
					m_tokenizer.SkipPast(LineCommentEnd);
					return Token.Empty;
				case SymbolKind.CommentStart:
					m_tokenizer.SkipPast(BlockCommentEnd);
					return Token.Empty;
			}
			return t;
		}

		/// <summary>
		/// Acts on one token: reduces as long as the table says so, then shifts it, accepts the
		/// input, or reports a syntax error and recovers.
		/// </summary>
		internal void HandleToken(Token t) {
			m_pendingToken = t;
			// Shift clears the pending token; accepting and giving up clear it as well.
			while ( !m_pendingToken.IsEmpty ) {
				ParseTableEntry action = FindAction(m_StateStack.Peek(), t.Symbol);
				if ( action.IsEmpty ) {
					if ( !RecoverFromError(t) ) {
						return;
					}
					t = m_pendingToken;
					continue;
				}
				switch ( action.Action ) {
					case ParseAction.Shift:
						Shift(t, m_grammar.ParseStateTable[action.TargetIndex]);
						break;
					case ParseAction.Reduce:
						Reduce(m_grammar.ProductionTable[action.TargetIndex]);
						break;
					case ParseAction.Accept:
						m_createTree = true;
						m_getNextSymbol = false;
						m_pendingToken = Token.Empty;
						break;
					default:
						// a goto on a terminal cannot happen in a well-formed table
						m_getNextSymbol = false;
						m_pendingToken = Token.Empty;
						break;
				}
			}
		}

		private void Reduce(ProductionEntry rule) {
			Reduction reduction = new Reduction(rule, PopItems(rule.Operands.Count));
			ParseTableEntry go = FindAction(m_StateStack.Peek(), rule.Symbol);
			m_StateStack.Push(m_grammar.ParseStateTable[go.TargetIndex]);
			m_ParseStack.Push(reduction);
		}

		private static ParseTableEntry FindAction(ParseStateSet state, Symbol symbol) {
			foreach ( ParseTableEntry entry in state.GetActions() ) {
				if ( entry.SymbolIndex == symbol.Id ) {
					return entry;
				}
			}
			return ParseTableEntry.Empty;
		}

		/// <summary>
		/// Records the syntax error at t, unless one is still being recovered from, and sets the
		/// parser to go on: input is skipped up to the last token of a synchronizing rule, and the
		/// stack is popped to a state that takes that token. Returns false when parsing ends here:
		/// at the end of the input, after MaxErrors errors, or without synchronizing rules.
		/// </summary>
		private bool RecoverFromError(Token t) {
			if ( !m_recoveringError ) {
				m_errors.Add(BuildSyntaxError(t));
			}
			m_recoveringError = true;
			m_matchedTokens = 0;

			List<int> sync = GetSynchronizingSymbols();
			if ( !m_getNextSymbol || m_errors.Count >= m_allowableErrors || sync.Count == 0
				|| t.Symbol.GetKind() == SymbolKind.EndOfFile ) {
				return Stop();
			}

			// skip to a synchronizing token
			while ( !sync.Contains(t.Symbol.Id) ) {
				do {
					t = GetNextSymbol();
				} while ( t.IsEmpty );
				if ( t.Symbol.GetKind() == SymbolKind.EndOfFile
					|| t.Symbol.GetKind() == SymbolKind.Error ) {
					return Stop();
				}
			}

			// back up to a state that can take it
			while ( FindAction(m_StateStack.Peek(), t.Symbol).IsEmpty ) {
				if ( m_ParseStack.Count == 0 ) {
					return Stop();
				}
				m_StateStack.Pop();
				m_ParseStack.Pop();
			}
			m_pendingToken = t;
			return true;
		}

		private bool Stop() {
			m_getNextSymbol = false;
			m_pendingToken = Token.Empty;
			return false;
		}

		/// <summary>
		/// The last terminal of each synchronizing rule.
		/// </summary>
		private List<int> GetSynchronizingSymbols() {
			List<int> result = new List<int>();
			foreach ( RuleKey key in m_syncRules ) {
				ProductionEntry rule = m_grammar.ProductionTable[(int)key];
				for ( int i = rule.Operands.Count - 1; i >= 0; i-- ) {
					if ( m_grammar.SymbolTable[rule.Operands[i]].GetKind() != SymbolKind.NonTerminal ) {
						result.Add(rule.Operands[i]);
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The terminals that the current state can take.
		/// </summary>
		internal List<Symbol> GetValidTokens() {
			List<Symbol> result = new List<Symbol>();
			foreach ( ParseTableEntry entry in m_StateStack.Peek().GetActions() ) {
				if ( entry.Symbol.GetKind() != SymbolKind.NonTerminal ) {
					result.Add(entry.Symbol);
				}
			}
			return result;
		}
	}
}
