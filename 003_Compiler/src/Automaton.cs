using System;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

/// <summary>
/// Walks the scanner states of a grammar one character at a time
/// </summary>
[Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
[Attribution("Author: Pat Example")]
[Serializable]
internal class Automaton
{
    private GrammarDefinition m_Grammar;
    private DfaState m_InitialState;
    private DfaState m_CurrentState;

    // disabled constructor
    private Automaton()
    {
    }

    public Automaton(GrammarDefinition grammar)
    {
        m_Grammar = grammar;
        // The initial state is looked up once here. Reset always returns to it.
        m_InitialState = grammar.DFA[grammar.DFA.InitialState];
        this.Reset();
    }

    /// <summary>
    /// Gets the state the automaton is in
    /// </summary>
    public DfaState CurrentState
    {
        get
        {
            return m_CurrentState;
        }
    }

    /// <summary>
    /// Returns to the initial state
    /// </summary>
    public void Reset()
    {
        m_CurrentState = m_InitialState;
    }

    /// <summary>
    /// Follows the transition that matches the character
    /// </summary>
    /// <param name="value">The character read</param>
    /// <returns>The new state, or an empty state if there is no transition</returns>
    public DfaState Advance(char value)
    {
        // Only the first transition that matches is taken, so the order of the transitions decides
        // overlaps.
        SymbolEntry match = SymbolEntry.Empty;
        for (int i = 0; i < m_CurrentState.GetTransitions().Count; i++)
        {
            if (m_CurrentState.GetTransitions()[i].Matches(value))
            {
                match = m_CurrentState.GetTransitions()[i];
                break;
            }
        }

        // A failed match does not change the current state. The caller must Reset before scanning
        // the next token.
        if (match.IsEmpty)
        {
            return DfaState.Empty;
        }

        m_CurrentState = match.GetTargetState();
        return m_CurrentState;
    }
}
