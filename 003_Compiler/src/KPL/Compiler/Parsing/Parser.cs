using System;
using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.Parsing {
	[Serializable]
	[Attribution("(C) 2004-2005 Alex Morgan.  All rights reserved")]
	[Attribution("Author: Alex R. Morgan")]
	public partial class Parser {
		#region Fields
		private GrammarDefinition m_grammar;
		private TokenReader m_tokenizer;
		private ValueStack m_StateStack;
		private System.Collections.Generic.Stack<ISymbolSource> m_ParseStack;
		private ParseStateSet m_initialState;
		private Token m_pendingToken;
		private bool m_getNextSymbol;
		private bool m_createTree;
		private System.Collections.Generic.List<SymbolKey> m_ignoredSymbols;
		private System.Collections.Generic.List<SymbolKey> m_doNotCollapse;
		private System.Text.StringBuilder sbInput;
		private System.Collections.Generic.List<SyntaxError> m_errors;
		private System.Collections.ArrayList m_warnings;
		private int m_allowableErrors;
		private bool m_recoveringError;
		private int m_matchedTokens;
		private ISymbolSource m_lastSymbol;
		private System.Collections.Generic.List<RuleKey> m_syncRules;
		#endregion

		#region Constructors
		/// <summary>
		/// Create a new Parser.
		/// </summary>
		private Parser() {
		}
		internal Parser(GrammarDefinition Grammar) {
			m_grammar = Grammar;
			m_initialState = m_grammar.ParseStateTable[m_grammar.StartStateIndex];
		}
		#endregion

		#region Methods
		public ParseResults Parse(string Filename, string Input, int MaxErrors, RuleKey[] SynchronizingTokens, SymbolKey[] SymbolsToIgnore, SymbolKey[] DoNotCollapse
			) {
			// Any internal failure is logged and turned into an unsuccessful result with no errors
			// and an empty tree, so callers never see the exception.
			try {
				sbInput=new System.Text.StringBuilder(Input);

				m_tokenizer=new TokenReader(m_grammar,sbInput);

				m_ParseStack=new System.Collections.Generic.Stack<ISymbolSource>();

				// Create an invalid token as a placeholder
				m_pendingToken=Token.Empty;

				//--Clear the next symbol marker--
				m_getNextSymbol=true;
				// The tree flag starts false and is set elsewhere once the input is accepted; it
				// picks which of the two tree-building paths runs below.
				m_createTree=false;

				//--Create error collection and set the property--
				m_errors=new System.Collections.Generic.List<SyntaxError>();

				//the allowable errors
				m_allowableErrors=MaxErrors;

				m_warnings= new System.Collections.ArrayList();
				//--Get the non-terminal symbols that will be excluded from ParseTrees--
				m_ignoredSymbols=new System.Collections.Generic.List<SymbolKey>(SymbolsToIgnore);

				m_doNotCollapse=new System.Collections.Generic.List<SymbolKey>(DoNotCollapse
					);

				//no longer recovering from error
				m_recoveringError=false;

				//--Load the list of tokens that will be used for syncing--
				m_syncRules=new System.Collections.Generic.List<RuleKey>(SynchronizingTokens);

				//now create the initial state stack 
				m_StateStack=new ValueStack();

				//push the initial state onto the stack.  This was the start state, we are in state "0".
				m_StateStack.Push(m_initialState);
				Token t;
				// Tokens are read until something clears m_getNextSymbol, such as reaching the
				// error symbol in BuildSyntaxError; empty tokens are skipped without handling.
				while (m_getNextSymbol ) {
					t=GetNextSymbol();
					if ( t.IsEmpty==false ) {
						// Handle token
						HandleToken(t);
					}
				}
				ParseNodeList incompleteNodes=new ParseNodeList();
				ParseNode rootNode=null;
				Reduction reduction;
				if ( m_createTree ) {
					// On a full parse only the first Module, Program or Program2 reduction found
					// on the stack becomes the tree; anything popped before it is dropped.
					while ( m_ParseStack.Count>0 ) {
						reduction=(Reduction)(m_ParseStack.Pop());
						if ( reduction!=null ) {
							if ( reduction.Symbol.Key==SymbolKey.Module || reduction.Symbol.Key==SymbolKey.Program
								|| reduction.Symbol.Key==SymbolKey.Program2 ) {
								rootNode=ParseNode.BuildNode(null, reduction, m_errors, m_ignoredSymbols,
									m_doNotCollapse);
								break;
							}
						}
					}
				} else {
					// Without a full parse every stack item not in the ignore list becomes its own
					// node, so callers still get a partial forest for the failed input.
					while ( m_ParseStack.Count>0 ) {
						ISymbolSource item=m_ParseStack.Pop();

						if ( !m_ignoredSymbols.Contains(item.Symbol.Key) ) {
							if ( item is Reduction ) {
								incompleteNodes.Add(ParseNode.BuildNode(null, (Reduction)(item), m_errors, m_ignoredSymbols,
									m_doNotCollapse));
							} else {
								incompleteNodes.Add(ParseNode.CreateTerminal(null, (Token)(item),m_errors));
							}
						}
					}
				}
				// Success means a tree was built and no syntax errors were recorded.
				ParseResults res=new ParseResults(m_createTree, m_createTree && m_errors.Count==0,
					rootNode, m_errors, incompleteNodes);
				res.Warnings=m_warnings;
				return res;
			} catch (Exception ex) {
				// oops!  Some internal error
				Utilities.LogException(ex);
				return new ParseResults(false, false, null, new System.Collections.Generic.List<SyntaxError>(), new ParseNodeList());
			}
		}	

		/// <summary>
		/// Gets an array containing the topcount items on the stack.  First item in the array is the element on top of the stack.
		/// </summary>
		/// <param name="topcount"></param>
		/// <returns></returns>
		internal ISymbolSource[] PopItems(int topcount) {
			System.Collections.ArrayList stackitems=new System.Collections.ArrayList();
			// Each popped symbol has a matching state, so both stacks shrink together and stay
			// aligned.
			for ( int i=0;i<topcount;i++ ) {
				m_StateStack.Pop();
				ISymbolSource tt=m_ParseStack.Pop();
				// Inserting at the front reverses the pop order, so the returned array is in
				// source order.
				stackitems.Insert(0,tt);
			}//all popped
			ISymbolSource[] markstack=new ISymbolSource[stackitems.Count];
			stackitems.CopyTo(markstack,0);
			return markstack;
		}

		internal void Shift(Token t,ParseStateSet state) {
			// Error recovery ends only after more than three tokens in a row are shifted; until
			// then the flag stays set.
			if ( m_recoveringError ) {
				m_matchedTokens++;
				if ( m_matchedTokens>3 ) {
					m_recoveringError=false;
					m_matchedTokens=0;
				}
			}

			// push state onto stack
			m_StateStack.Push(state);
			// push token onto parse stack
			m_ParseStack.Push(t);
			// reset pending token
			m_pendingToken=Token.Empty;
		}

		/// <summary>
		/// Generate a syntax error for this token.
		/// </summary>
		/// <returns>The syntax error.</returns>
		internal SyntaxError BuildSyntaxError(Token t) {
			// Reaching the error symbol stops the read loop in Parse, so no more tokens are
			// consumed after it.
			if ( t.Symbol==Symbol.ErrorSymbol ) {
				m_getNextSymbol=false;
			}
			System.Collections.Generic.List<Symbol> validTokens = GetValidTokens();
			// Now see what the machine contains
			ISymbolSource[] testStack=m_ParseStack.ToArray();
			ISymbolSource[] reverseStack=CollectTokensUntilNonterminal(testStack);
			int matchcount;
			// The best-matching production replaces the generic expected-token list whenever one
			// matches at least one symbol.
			ProductionEntry ms=FindBestProduction(reverseStack,out matchcount);
			m_StateStack.ToArray();
			m_StateStack.Peek();
			string complete="";

			if ( ms!=null ) {
				complete=ms.Symbol.Key.ToString();
				validTokens.Clear();
				// When the production is only partly matched, the single expected token is the
				// next operand after the matched prefix.
				if ( ms.Operands.Count>matchcount ) {
					validTokens.Add(m_grammar.SymbolTable[ms.Operands[matchcount]]);
				} else {
					// When the production is fully matched, the expected tokens are the second
					// operands of productions that start with its symbol; the last such production
					// names the completion.
					foreach ( ProductionEntry entry in m_grammar.ProductionTable ) {
						if ( entry!=ms && entry.Operands.Count>=2 && entry.Operands[0]==ms.Symbol.Id ) {
							// This entry is an extension on ms.
							Symbol s=m_grammar.SymbolTable[entry.Operands[1]];
							if ( !validTokens.Contains(s) ) {
								complete=entry.RuleKey.ToString();
								validTokens.Add(s);
							}
						}
					}
				}
			}
			return new SyntaxError(t,complete,validTokens);
		}

		internal ProductionEntry FindBestProduction(ISymbolSource[] stack,out int matchedcount) {
			ProductionEntry ms=null;
			matchedcount=0;
			foreach ( ProductionEntry mssim in m_grammar.ProductionTable ) {
				// Try to map the simulated machine onto the existing machine
				int matchlen=Math.Min(mssim.Operands.Count, stack.Length);
				int len=0;
				for ( int i=0;i<matchlen;i++ ) {
					if ( mssim.Operands[i]!=stack[i].Symbol.Id ) {
						break;
					}
					len++;
				}
				// Check if this simulation is the one to beat.
				if ( len>matchedcount ) {
					matchedcount=len;
					ms=mssim;
				}
			}
			return ms;
		}

		/// <summary>
		/// Not all tokens pushed onto the stack will be in the proper sequence.  This code will reverse the sequence of the
		/// tokens in the stack, but will stop once it hits a rule.  This allows the syntax error to be reported correctly.
		/// For example, consider the LHS rule "return;".  SEMI(';') will be the first element on the stack, but RETURN
		/// is really what creates the overall stack grouping.  Thus, this routine reverses the two.
		/// </summary>
		/// <param name="stack"></param>
		/// <returns></returns>
		internal ISymbolSource[] CollectTokensUntilNonterminal(ISymbolSource[] stack) {
			System.Collections.Generic.List<ISymbolSource> fixedstack = new System.Collections.Generic.List<ISymbolSource>();
			foreach ( ISymbolSource t in stack ) {
				// Stack.ToArray puts the top item first, so this collects the trailing tokens up
				// to the most recent reduction.
				if ( t is Reduction ) {
					break;
				}
				fixedstack.Add(t);
			}
			ISymbolSource[] ret=fixedstack.ToArray();
			Array.Reverse(ret);
			return ret;
		}
		#endregion
	}
}
