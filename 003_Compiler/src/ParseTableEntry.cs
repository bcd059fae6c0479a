using System;
using KPL.Compiler.Parsing.Grammar;

/// <summary>
/// Specifies actions that can be taken by the LALR(1) state machine when executing Goto or Shift commands.
/// </summary>
[Serializable]
internal struct ParseTableEntry : IComparable
{
    private GrammarDefinition grammarDef;

    private int symbol;
    private ParseAction action;
    private int target;

    /// <summary>
    /// Initializes a new instance of the <code>ParseTableEntry</code> structure.
    /// </summary>
    /// <param name="Grammar">The grammar this action belongs to.</param>
    /// <param name="SymbolIndex">The zero-based index of the represented symbol in the LALR(1) symbol table.</param>
    /// <param name="Action">The action to perform when processing the symbol.</param>
    /// <param name="TargetIndex">The target configuration set.</param>
    internal ParseTableEntry(GrammarDefinition Grammar, int SymbolIndex, ParseAction Action, int TargetIndex)
    {
        grammarDef = Grammar;
        symbol = SymbolIndex;
        action = Action;
        this.target = TargetIndex;
    }

    /// <summary>
    /// Initializes a new instance of the <code>ParseTableEntry</code> structure by reading it from the grammar data.
    /// </summary>
    /// <param name="Input">The grammar definition to read the entry from.</param>
    internal ParseTableEntry(GrammarDefinition Input)
    {
        grammarDef = Input;
        // Fields are read in a fixed order (symbol, action, target), so this order must match the
        // grammar data layout. The rest of the line is then skipped so the next read starts on the
        // following entry.
        symbol = Input.ReadInt32();
        action = (ParseAction)Input.ReadInt32();
        this.target = Input.ReadInt32();
        Input.ReadEmpty();
    }


    /// <summary>
    /// Symbol index in the table.
    /// </summary>
    public int SymbolIndex
    {
        get
        {
            return symbol;
        }
    }
    /// <summary>
    /// The state to shift or go to, or the rule to reduce by.
    /// </summary>
    public int TargetIndex
    {
        get
        {
            return target;
        }
    }

    /// <summary>
    /// The symbol this action can be performed for.
    /// </summary>
    public Symbol Symbol
    {
        get
        {
            // This throws on an Empty entry because there is no grammar to look the symbol up in.
            return grammarDef.SymbolTable[symbol];
        }
    }
    /// <summary>
    /// Type of action to perform for the symbol.
    /// </summary>
    public ParseAction Action
    {
        get
        {
            return action;
        }
    }

    internal bool IsEmpty
    {
        get
        {
            // A default-constructed entry has no grammar, so this is how callers detect Empty.
            // Such an entry still reports symbol 0, which is a real index.
            return grammarDef == null;
        }
    }

    /// <summary>
    /// Returns a zero ParseTableEntry structure.
    /// </summary>
    internal static ParseTableEntry Empty
    {
        get
        {
            return new ParseTableEntry();
        }
    }

    public int CompareTo(object obj)
    {
        // Sorting uses only the symbol index, so entries with the same symbol but different
        // actions or targets compare as equal. Passing null or a non-entry object throws.
        return symbol.CompareTo(((ParseTableEntry)obj).symbol);
    }
}
