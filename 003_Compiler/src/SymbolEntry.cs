using System;

using KPL.Compiler.Parsing.Grammar;

/// <summary>
/// A transition read from the grammar tables.
/// </summary>
[Serializable]
internal struct SymbolEntry : IComparable<SymbolEntry>
{
	/// <summary>
	/// Empty is a default instance with a null grammar, and IsEmpty tests for exactly that.
	/// </summary>
	static readonly SymbolEntry empty;
	
	private GrammarDefinition grammar;
	private int charSetIndex;
	private int targetIndex;
	private CharPredicate predicate;
	
	static SymbolEntry()
	{
		empty = new SymbolEntry();
	}

	/// <summary>
	/// Reads the char-set index and the target state index, then skips one empty entry. The order
	/// of the reads follows the record layout.
	/// </summary>
	internal SymbolEntry(GrammarDefinition Input)
	{
		grammar = Input;
		this.charSetIndex = Input.ReadInt32();
		this.targetIndex = Input.ReadInt32();
		this.predicate = null;
		Input.ReadEmpty();
	}
	
	public int TargetIndex
	{
		get
		{
			return this.targetIndex;
		}
	}

	public DfaState GetTargetState()
	{
		return grammar.DfaStateTable[this.targetIndex];
	}

	internal bool IsEmpty
	{
		get
		{
			return grammar == null;
		}
	}

	internal static SymbolEntry Empty
	{
		get
		{
			return empty;
		}
	}

	/// <summary>
	/// Checks the character against the character set of this entry.
	/// </summary>
	/// <param name="c">Character to test.</param>
	/// <returns><b>true</b> if the character is in the set.</returns>
	internal bool Matches(char c)
	{
		// The predicate is looked up lazily from CharSetPredicates. Since this is a struct, the
		// cached value only lives in the copy that is called.
		if(predicate == null)
		{
			predicate = grammar.CharSetPredicates[this.charSetIndex];
		}
		
		return predicate(c);
	}

	public int CompareTo(SymbolEntry other)
	{
		// Orders entries by target state only; the char set is not compared.
		return targetIndex.CompareTo(other.targetIndex);
	}
}
