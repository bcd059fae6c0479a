using System;
using System.Collections.Generic;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

/// <summary>
/// Describes a production rule read from the grammar
/// </summary>
[Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
[Attribution("Author: Pat Example")]
[Serializable]
internal class ProductionEntry : IComparable
{
    private GrammarDefinition m_Grammar;
    private int m_Rule;
    private int m_Host;
    private List<int> m_Parts;
    private RuleKey ruleKey;
    private ProductionEntry()
    {
        // disabled constructor
    }

    /// <summary>
    /// EntryCount includes four entries that are not parts: the rule, the host, and the location,
    /// which therefore takes two entries. The remaining entries are symbol indexes. For example,
    /// EntryCount 7 gives 3 parts.
    /// </summary>
    internal ProductionEntry(GrammarDefinition Input, int EntryCount)
    {
        m_Grammar = Input;
        m_Rule = Input.ReadInt32();
        m_Host = Input.ReadInt32();
        this.ruleKey = (RuleKey)m_Rule;
        // ignore location information
        Input.ReadEmpty();

        // encode the part locations
        m_Parts = new List<int>();
        for (int i = 0; i < EntryCount - 4; i++)
        {
            m_Parts.Add(Input.ReadInt32());
        }
    }

    /// <summary>
    /// Gets the index of the rule in the file
    /// </summary>
    public int RuleId
    {
        get
        {
            return m_Rule;
        }
    }

    public int SymbolIndex
    {
        get
        {
            return m_Host;
        }
    }

    public void SetSymbolIndex(int value)
    {
        m_Host = value;
    }

    /// <summary>
    /// Gets the key of the rule (redundent, but faster)
    /// </summary>
    public RuleKey RuleKey
    {
        get
        {
            return this.ruleKey;
        }
    }

    public SymbolKey SymbolKey
    {
        get
        {
            return this.Symbol.Key;
        }
    }

    /// <summary>
    /// Gets the symbol of the rule from the grammar
    /// </summary>
    /// <returns>The symbol of the rule</returns>
    public Symbol Symbol
    {
        get
        {
            // The host index is looked up in the symbol table on every call, so SetSymbolIndex
            // takes effect at once.
            return this.m_Grammar.SymbolTable[m_Host];
        }
    }
    /// <summary>
    /// Gets the part indexes
    /// </summary>
    public List<int> Operands
    {
        get
        {
            return m_Parts;
        }
    }
    /// <summary>
    /// Compares this item to another based on the index of the rule within the file.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public int CompareTo(object obj)
    {
        // Throws if obj is not a ProductionEntry.
        return m_Rule.CompareTo(((ProductionEntry)obj).m_Rule);
    }

    public override string ToString()
    {
        return this.RuleKey.ToString();
    }
}
