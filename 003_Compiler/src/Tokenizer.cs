/*
 * Splits source text into tokens by longest match: TokenReader drives an Automaton over characters
 * supplied by CharReader, remembers the last accepting position and rewinds the reader to it, so
 * surplus characters begin the next token. When no accepting state is reached, it returns an error
 * token covering everything read, tagged with an accept symbol one transition away. Pushed-back
 * tokens sit on a stack and are returned before any new scanning, which is how PeekToken and
 * SkipWhitespace look ahead. CharReader tracks offset, line and column as it reads.
 */
using System;
using System.Collections.Generic;
using System.Text;

using KPL.Compiler.Parsing;
using KPL.Compiler.Parsing.Grammar;

[Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
[Attribution("Author: Pat Example")]
[Serializable]
internal class TokenReader
{
    private GrammarDefinition m_Grammar;
    private CharReader m_Buffer;
    private StringBuilder m_Text;
    private Automaton m_Dfa;
    /// <summary>
    /// Pushed-back tokens; ReadToken pops these, last pushed first, before scanning any new text.
    /// </summary>
    private Stack<Token> m_Tokens;

    // disabled constructor
    private TokenReader()
    {
    }

    internal TokenReader(GrammarDefinition grammar, StringBuilder Text)
    {
        m_Text = Text;
        m_Tokens = new Stack<Token>();
        m_Grammar = grammar;
        m_Buffer = new CharReader(m_Text);
        m_Dfa = new Automaton(grammar);
    }

    public CodeLocation CurrentLocation
    {
        get
        {
            // A pushed-back token has already been scanned past, so its own location, not the
            // reader's, is where the next token starts.
            if (m_Tokens.Count > 0)
            {
                return m_Tokens.Peek().Location;
            }
            return m_Buffer.Location;
        }
    }

    public bool AtEnd
    {
        get
        {
            return m_Buffer.IsAtEnd;
        }
    }

    public void SkipPast(string value)
    {
        m_Buffer.SkipPast(value);
    }

    public Token ReadToken()
    {
        // return a token from the pushback if possible
        if (m_Tokens.Count > 0)
        {
            return m_Tokens.Pop();
        }

        // reset the dfa
        m_Dfa.Reset();

        // At the end of the text every call yields a zero-length end-of-file token at the current
        // location.
        if (this.AtEnd)
            return new Token(
                Symbol.EndOfFileSymbol, CurrentLocation.Clone(),
                m_Text,
                0);

        CodeLocation start = CurrentLocation.Clone();

        // to back up
        CodeLocation bestMatch = CodeLocation.Empty;
        DfaState bestNext = DfaState.Empty;
        char lastChar = '\0';

        // The first character is always consumed; if the automaton has no transition for it, the
        // loop is skipped and the fallback makes a one-character error token.
        lastChar = m_Buffer.Read();
        DfaState next = m_Dfa.Advance(lastChar);
        DfaState lastState = next;

        while (!next.IsEmpty)
        {
            // Each accepting state overwrites the earlier one, so the last and therefore longest
            // match wins. The location is cloned as a snapshot because Read keeps moving the
            // reader's location.
            if (next.IsAccepting)
            {
                bestMatch = m_Buffer.Location.Clone();
                bestNext = next;
            }

            // Stops at the end of the text without reading past it; the accepting check above has
            // already run for the final state.
            if (m_Buffer.IsAtEnd)
            {
                next = DfaState.Empty;
                break;
            }

            lastChar = m_Buffer.Read();
            // lastState trails next by one character, so when the loop ends it holds the last
            // non-empty state, which the fallback inspects.
            lastState = next;
            next = m_Dfa.Advance(lastChar);
        }

        // Rewinds to just after the longest match so characters read beyond it are scanned again
        // by the next call. For example, if 'ab' is accepting but 'abc' leads nowhere, input 'abc'
        // gives a token of length 2 and the next read starts at 'c'.
        if (!bestMatch.IsEmpty)
        {
            // Backup
            m_Buffer.Seek(bestMatch);

            // calculate length
            int length = bestMatch.Offset - start.Offset;

            return new Token(
                bestNext.GetAcceptSymbol(),
                start.Clone(),
                m_Text,
                length);
        }

        return this.MakeFallbackToken(ref start, ref lastState);
    }

    /// <summary>
    /// No rewinding happens here: the error token spans every character read since start, and its
    /// Tag holds the accept symbol of the first accepting state one transition away from lastState,
    /// when there is one.
    /// </summary>
    internal Token MakeFallbackToken(ref CodeLocation start, ref DfaState lastState)
    {
        int length = this.m_Buffer.Location.Offset - start.Offset;

        DfaState[] acceptingStates = this.GetAcceptingChildren(lastState);

        Token result = new Token(Symbol.ErrorSymbol, start.Clone(), m_Text, length);
        if (acceptingStates != null && acceptingStates.Length > 0)
        {
            result.Tag = acceptingStates[0].GetAcceptSymbol();
        }
        return result;
    }

    /// <summary>
    /// Returns the accepting states one transition away from lastState. The result is empty,
    /// never null, when lastState is empty or has no such transitions.
    /// </summary>
    internal DfaState[] GetAcceptingChildren(DfaState lastState)
    {
        List<DfaState> results = new List<DfaState>();
        if (!lastState.IsEmpty)
        {
            // Transitions are checked in their stored order, which decides the state that
            // MakeFallbackToken takes as first.
            for (int i = 0; i < lastState.GetTransitions().Count; i++)
            {
                SymbolEntry link = lastState.GetTransitions()[i];
                DfaState next = link.GetTargetState();
                if (!next.IsEmpty)
                {
                    if (link.GetTargetState().IsAccepting)
                    {
                        results.Add(link.GetTargetState());
                    }
                }
            }
        }
        return results.ToArray();
    }

    public void PushToken(Token value)
    {
        m_Tokens.Push(value);
    }

    /// <summary>
    /// Scans one token and pushes it back, so the next ReadToken returns the same token without
    /// scanning again.
    /// </summary>
    public Token PeekToken()
    {
        Token t = this.ReadToken();
        PushToken(t);
        return t;
    }

    internal void SkipWhitespace()
    {
        // Whitespace tokens are discarded; the first other token is pushed back for the caller to
        // read.
        while (!this.AtEnd)
        {
            Token t = this.ReadToken();
            if (t.Symbol.Key == SymbolKey.Whitespace)
                continue;

            this.PushToken(t);
            break;
        }
    }
}

[Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
[Attribution("Author: Pat Example")]
[Serializable]
internal class CharReader
{
    private StringBuilder m_Buffer;
    private CodeLocation m_Location;
    /// <summary>
    /// Fixed when the reader is created; IsAtEnd compares against it, not against the builder's
    /// current length.
    /// </summary>
    private int m_Length;

    private CharReader()
    {
    }

    public CharReader(StringBuilder Buffer)
    {
        m_Buffer = Buffer;
        m_Location = new CodeLocation(0, 0, 0);
        m_Length = m_Buffer.Length;
    }

    public bool IsAtEnd
    {
        get
        {
            return (m_Location.Offset >= m_Length);
        }
    }

    public CodeLocation Location
    {
        get
        {
            return m_Location;
        }
    }

    public void Seek(CodeLocation value)
    {
        m_Location = value;
    }

    public string Substring(int index, int length)
    {
        return m_Buffer.ToString(index, length);
    }

    public char Peek()
    {
        return m_Buffer[m_Location.Offset];
    }

    /// <summary>
    /// There is no end check here, so callers test IsAtEnd first. A newline advances the line, any
    /// other character the column.
    /// </summary>
    public char Read()
    {
        char tmp = m_Buffer[m_Location.Offset];
        if (tmp == '\n')
        {
            m_Location.Newline();
        }
        else
        {
            m_Location.NextColumn();
        }
        return tmp;
    }

    /// <summary>
    /// Scans forward for value and, on a full match, leaves the reader at the first character of
    /// that match rather than after it; if no match is found the reader ends at the end of the
    /// text.
    /// </summary>
    public void SkipPast(string value)
    {
        int index = 0;
        int length = value.Length;
        CodeLocation previousLocation = m_Location;

        while (!IsAtEnd)
        {
            CodeLocation tmpLocation = m_Location.Clone();
            if (this.Read() == value[index])
            {
                if (index == 0)
                {
                    previousLocation = tmpLocation;
                }

                index++;
                if (index == length) //entire string has been consumed, exit
                {
                    m_Location = previousLocation;
                    return;
                }
                continue;
            }
            else if (index > 0) // partial match, backup and set length back to zero
            {
                // After a partial match the scan resumes one character after where that match
                // began. For value 'ab' and text 'aab', the second 'a' breaks the first attempt,
                // the reader returns to offset 0 and rereads it, then matches 'ab' at offset 1 and
                // stops there.
                m_Location = previousLocation; // place back so the rest of the function can read it.
                this.Read();
            }
            index = 0;
        } // end while moving through Buffer
    } // end function
} // end class
