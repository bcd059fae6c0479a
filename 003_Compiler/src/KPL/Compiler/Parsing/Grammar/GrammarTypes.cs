using System;
using System.Collections.Generic;

namespace KPL.Compiler.Parsing.Grammar
{
	/// <summary>
	/// The kinds of record in a compiled grammar table (GOLD CGT v1); each record starts with one.
	/// </summary>
	internal enum RecordType : byte
	{
		Parameters = (byte)'P',
		TableCounts = (byte)'T',
		Initial = (byte)'I',
		Symbol = (byte)'S',
		CharSet = (byte)'C',
		Rule = (byte)'R',
		DFAState = (byte)'D',
		LALRState = (byte)'L'
	}

	/// <summary>
	/// The kinds of grammar symbol, numbered as the table writes them.
	/// </summary>
	public enum SymbolKind
	{
		NonTerminal = 0,
		Terminal = 1,
		Whitespace = 2,
		EndOfFile = 3,
		CommentStart = 4,
		CommentEnd = 5,
		CommentLine = 6,
		Error = 7
	}

	/// <summary>
	/// The LALR(1) actions, numbered as the table writes them.
	/// </summary>
	internal enum ParseAction
	{
		Shift = 1,
		Reduce = 2,
		Goto = 3,
		Accept = 4
	}

	/// <summary>
	/// Tells whether a character belongs to a character set of the scanner.
	/// </summary>
	internal delegate bool CharPredicate(char c);

	/// <summary>
	/// A character set of the scanner, read from a 'C' record: its index and its characters.
	/// </summary>
	internal class CharSetMatcher
	{
		private int index;
		private string characters;

		internal CharSetMatcher(GrammarDefinition Input)
		{
			index = Input.ReadInt32();
			characters = Input.ReadString();
		}

		internal CharPredicate GetPredicate()
		{
			string set = characters;
			return delegate(char c) { return set.IndexOf(c) >= 0; };
		}
	}

	/// <summary>
	/// The table sizes, read from the 'T' record: symbols, character sets, rules, DFA states and
	/// LALR states, in that order.
	/// </summary>
	internal class TokenIdSet
	{
		private int[] counts = new int[5];

		internal TokenIdSet(GrammarDefinition Input)
		{
			for (int i = 0; i < counts.Length; i++)
			{
				counts[i] = Input.ReadInt32();
			}
		}

		internal int SymbolCount() { return counts[0]; }
		internal int CharSetCount() { return counts[1]; }
		internal int RuleCount() { return counts[2]; }
		internal int DfaStateCount() { return counts[3]; }
		internal int LalrStateCount() { return counts[4]; }
	}

	/// <summary>
	/// The actions of one LALR state.
	/// </summary>
	[Serializable]
	internal class StateList : List<ParseTableEntry>
	{
		internal StateList(int Capacity) : base(Capacity)
		{
		}
	}

	/// <summary>
	/// A state of the scanner, read from a 'D' record: its index, whether it accepts and which
	/// symbol, then its transitions.
	/// </summary>
	[Serializable]
	internal struct DfaState
	{
		private GrammarDefinition grammar;
		private int index;
		private bool accepting;
		private int acceptIndex;
		private List<SymbolEntry> transitions;

		internal DfaState(GrammarDefinition Input, int EntryCount)
		{
			grammar = Input;
			index = Input.ReadInt32();
			accepting = Input.ReadBoolean();
			acceptIndex = Input.ReadInt32();
			Input.ReadEmpty();
			// The record type and the four fields above take five entries; each edge takes three.
			transitions = new List<SymbolEntry>();
			for (int i = 0; i < (EntryCount - 5) / 3; i++)
			{
				transitions.Add(new SymbolEntry(Input));
			}
		}

		internal static DfaState Empty
		{
			get { return new DfaState(); }
		}

		internal bool IsEmpty
		{
			get { return grammar == null; }
		}

		internal bool IsAccepting
		{
			get { return accepting; }
		}

		internal List<SymbolEntry> GetTransitions()
		{
			return transitions;
		}

		internal Symbol GetAcceptSymbol()
		{
			return grammar.SymbolTable[acceptIndex];
		}
	}

	/// <summary>
	/// The scanner's states and the one it starts in.
	/// </summary>
	internal class DfaTable
	{
		private GrammarDefinition grammar;
		private int initialState;

		internal DfaTable(GrammarDefinition Grammar)
		{
			grammar = Grammar;
		}

		internal int InitialState
		{
			get { return initialState; }
			set { initialState = value; }
		}

		internal DfaState this[int Index]
		{
			get { return grammar.DfaStateTable[Index]; }
		}
	}
}
