/*
 * A parse-table state read from the compiled grammar, made of its index and the list of actions it
 * holds. CompareTo orders instances by index. The default value serves as Empty and is recognized
 * by having no grammar.
 */
using System;
using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

[Serializable()]
[Attribution("(C) 2004-2005 Evririo Cymerix.  All rights reserved")]
[Attribution("Author: Evririo L. Cymerix")]
internal struct ParseStateSet : IComparable
{
    private static ParseStateSet empty;
    private StateList actions;
    private GrammarDefinition grammar;
    private int index;

    static ParseStateSet()
    {
        // The default value leaves grammar null, so Empty.IsEmpty is true and its action list is
        // null.
        empty = default(ParseStateSet);
    }

    /// <summary>
    /// Reads the index, then an empty field, then (EntryCount - 3) / 4 table entries using integer
    /// division. For EntryCount 11 that reads 2 entries, and any remainder is dropped.
    /// </summary>
    internal ParseStateSet(GrammarDefinition Input, int EntryCount)
    {
        this.grammar = Input;
        this.index = Input.ReadInt32();
        Input.ReadEmpty();
        actions = new StateList(EntryCount);
        for (int i = 0; i < (EntryCount - 3) / 4; i++)
        {
            actions.Add(new ParseTableEntry(Input));
        }
    }

    public int Index
    {
        get { return index; }
    }

    public StateList GetActions()
    {
        return actions;
    }

    internal bool IsEmpty
    {
        get { return grammar == null; }
    }

    internal static ParseStateSet Empty
    {
        get { return empty; }
    }

    public int CompareTo(object obj)
    {
        return index.CompareTo(((ParseStateSet)obj).index);
    }

    /// <summary>
    /// Joins the entries with a comma and a space, and an empty list gives an empty string.
    /// </summary>
    public override string ToString()
    {
        string output = "";
        foreach (ParseTableEntry entry in actions)
        {
            if (output != "")
                output += ", ";
            output = output + entry;
        }
        return output;
    }
}
