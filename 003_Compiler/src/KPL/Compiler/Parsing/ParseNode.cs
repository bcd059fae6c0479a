using System;
using System.Collections.Generic;

using KPL.Compiler.Parsing.Grammar;

namespace KPL.Compiler.Parsing
{
    /// <summary>
    /// Represents a piece of source code with a known semantic rep.
    /// </summary>
    [Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
    [Attribution("Author: Pat Example")]
    [Serializable]
    public class ParseNode : IDisposable
    {
        private Dictionary<string, object> m_Attributes;
        /// <summary>
        /// Constructs an empty ParseNode
        /// </summary>
        private ParseNode(params string[] DoNotCollapseList)
        {
            m_Nodes = new ParseNodeList();
            collapseNodes = new ParseNodeList();
            m_Parent = null;
            m_Symbol = null;
            m_Production = null;
            m_Token = Token.Empty;
            m_Attributes = new Dictionary<string, object>();
        }
        /// <summary>
        /// Creates a Parse Node tree
        /// </summary>
        /// <param name="reduction"></param>
        /// <returns></returns>
        internal static ParseNode BuildNode(
            ParseNode Parent,
            Reduction reduction,
            List<SyntaxError> errors,
            List<KPL.Compiler.Parsing.Grammar.SymbolKey> collapseKeys,
            List<KPL.Compiler.Parsing.Grammar.SymbolKey> doNotCollapseKeys)
        {
            // Builds the tree for one reduction. A reduction whose symbol matches its parent's, or
            // whose key is in collapseKeys, is merged into the parent, unless its key is in
            // doNotCollapseKeys.
            ParseNode rootCandidate = null;
            ParseNodeList selectedContainer = null;
            ParseNodeList unCollapsed = null;
            bool myCollapse;

            // Parent.m_Symbol must be set whenever Parent is not null. Nodes built here always set
            // it.
            myCollapse = Parent != null && (reduction.Symbol.Id == Parent.m_Symbol.Id);
            myCollapse = (myCollapse ||
                collapseKeys.Contains(reduction.Symbol.Key)) &&
                !doNotCollapseKeys.Contains(reduction.Symbol.Key);

            if (myCollapse)
            {
                rootCandidate = Parent;
                selectedContainer = Parent.Nodes;
                unCollapsed = Parent.collapseNodes;
            }
            else
            {
                rootCandidate = new ParseNode();
                rootCandidate.m_Parent = Parent;
                rootCandidate.m_Symbol = reduction.Symbol;
                rootCandidate.m_Production = reduction.Rule;

                selectedContainer = rootCandidate.Nodes;
                unCollapsed = rootCandidate.collapseNodes;
            }

            // go through all nodes and create trees below
            for (int i = 0; i < reduction.Tokens.Length; i++)
            {
                ISymbolSource child = reduction.Tokens[i];
                ParseNode childCandidate = null;

                if (child is Reduction)
                {
                    childCandidate = BuildNode(rootCandidate, (Reduction)child, errors, collapseKeys, doNotCollapseKeys);
                }
                else
                {
                    childCandidate = CreateTerminal(rootCandidate, (Token)child, errors);
                }

                // if there is an actual child, add it to the proper child container
                if (childCandidate != null)
                {
                    // opt among nodes to collapse first
                    if (!collapseKeys.Contains(child.Symbol.Key) ||
                    doNotCollapseKeys.Contains(child.Symbol.Key) ||
                    doNotCollapseKeys.Contains(reduction.Symbol.Key))
                    {
                        selectedContainer.Add(childCandidate);
                    }
                    else
                    {
                        unCollapsed.Add(childCandidate);
                    }
                }
            }

            // if this node was collapsed, return null
            if (rootCandidate == Parent)
            {
                return null;
            }

            return rootCandidate;
        }

        /// <summary>
        /// Builds a leaf node
        /// </summary>
        /// <param name="token">The Leaf Part Symbol (Terminal)</param>
        /// <returns></returns>
        internal static ParseNode CreateTerminal(
            ParseNode Parent,
            Token token,
            List<SyntaxError> errors)
        {
            ParseNode result = new ParseNode();
            result.m_Parent = Parent;
            result.m_Symbol = token.Symbol;
            result.m_Token = token;
            result.m_Range = new SourceRange(token.Location, token.Text.Length);
            // add the attributes
            foreach (SyntaxError se in errors)
            {
                if (se.Offset == token.Location.Offset)
                {
                    result.Attributes["Error"] = se;
                }
            }
            return result;
        }

        private ParseNode m_Parent;
        private Symbol m_Symbol;
        private ProductionEntry m_Production;
        private Token m_Token;
        private ParseNodeList m_Nodes;
        private ParseNodeList collapseNodes;
        private SourceRange m_Range;
        private SourceRange m_ExtendedRange;

        /// <summary>
        /// Gets the source range covered by the node
        /// </summary>
        public SourceRange Range
        {
            get
            {
                // For non-terminals the range is computed lazily from the children and then
                // cached. Children in both lists are included.
                if (m_Range.IsEmpty)
                {
                    for (int i = 0; i < m_Nodes.Count; i++)
                    {
                        m_Range.ExtendOnLine(m_Nodes[i].Range);
                        m_ExtendedRange.Union(m_Nodes[i].ExtendedRange);
                    }

                    for (int i = 0; i < collapseNodes.Count; i++)
                    {
                        m_Range.ExtendOnLine(collapseNodes[i].Range);
                        m_ExtendedRange.Union(collapseNodes[i].ExtendedRange);
                    }
                }
                return m_Range;
            }
        }

        public SourceRange ExtendedRange
        {
            get
            {
                // Falls back to Range when no children have given an extended range.
                if (this.m_ExtendedRange.IsEmpty)
                {
                    return this.Range;
                }
                return m_ExtendedRange;
            }
        }

        /// <summary>
        /// Gets the terminal parse node with
        /// a Key and Token
        /// </summary>
        public ParseNode Terminal
        {
            get
            {
                if (IsTerminal)
                {
                    return this;
                }
                // Goes down only through chains of single children. A node with more than one
                // child throws.
                if (m_Nodes.Count == 1)
                {
                    return m_Nodes[0].Terminal;
                }
                throw new Exception(
                    StringResources.GetString(
                    "ParseErrors",
                    "NotATerminal",
                    "This node is not a Terminal, and does not contain a single Terminal",
                    new object[0]));
            }
        }

        public Dictionary<string, object> Attributes
        {
            get
            {
                return m_Attributes;
            }
        }

        /// <summary>
        /// Gets the parent of this node
        /// </summary>
        public ParseNode Parent
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// Gets whether or not the node has some text
        /// </summary>
        public bool IsTerminal
        {
            get
            {
                return !(this.m_Token.IsEmpty);
            }
        }

        /// <summary>
        /// Gets the associated symbol
        /// </summary>
        internal Symbol Symbol
        {
            get
            {
                return m_Symbol;
            }
        }

        /// <summary>
        /// Gets the key of the symbol
        /// </summary>
        public SymbolKey Key
        {
            get
            {
                return m_Symbol.Key;
            }
        }

        /// <summary>
        /// The production is inherited from the nearest ancestor that has one and is cached on this
        /// node. The result is null when no ancestor has one.
        /// </summary>
        internal ProductionEntry Production
        {
            get
            {
                // return the cached production if there is one
                if (m_Production != null)
                {
                    return m_Production;
                }

                // find the nearest ancestor that has a production
                ParseNode rootParseNode = this;

                // Loop that climbs through the parent links until a node with a production is
                // found.
                while (rootParseNode != null
                    && rootParseNode.m_Production == null)
                {
                    rootParseNode = rootParseNode.m_Parent;
                }

                if (rootParseNode != null && rootParseNode.m_Production != null)
                {
                    this.m_Production = rootParseNode.m_Production;
                    return rootParseNode.m_Production;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the child parse nodes
        /// </summary>
        public ParseNodeList Nodes
        {
            get
            {
                return m_Nodes;
            }
        }
        /// <summary>
        /// Gets the text associated with a value node
        /// </summary>
        public string Text
        {
            get
            {
                return Token.Text;
            }
        }
        /// <summary>
        /// Gets the text property of the token for this item of matched to a terminal element.
        /// </summary>
        public Token Token
        {
            // Returns the node's own token, or else the first non-empty token found depth-first
            // among its children.
            get
            {
                if (!m_Token.IsEmpty)
                {
                    return m_Token;
                }
                for (int i = 0; i < m_Nodes.Count; i++)
                {
                    Token tmp = m_Nodes[i].Token;
                    if (!tmp.IsEmpty)
                    {
                        return tmp;
                    }
                }
                return Token.Empty;
            }
        }

        /// <summary>
        /// Selects all parse nodes with Key
        /// </summary>
        /// <param name="Key">The symbol key to search for</param>
        /// <param name="Deep">Whether to search recursively or only the top level</param>
        /// <returns></returns>
        public ParseNodeList Select(SymbolKey Key, bool Deep)
        {
            if (!Deep)
            {
                return Select(Key);
            }
            ParseNodeList results = new ParseNodeList();
            // search recursivley, and add stuff
            this.Select(Key, results);
            return results;
        }

        /// <summary>
        /// Depth-first and pre-order: a matching child comes before its own matches.
        /// </summary>
        public void Select(SymbolKey Key, ParseNodeList Results)
        {
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                ParseNode child = m_Nodes[i];
                if (child.Key == Key)
                {
                    Results.Add(child);
                }
                child.Select(Key, Results);
            }
        }

        /// <summary>
        /// Selects all parse nodes with Key
        /// </summary>
        /// <param name="Key">The symbol key to search for</param>
        /// <returns></returns>
        public ParseNodeList Select(SymbolKey Key)
        {
            ParseNodeList results = new ParseNodeList();
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                if (m_Nodes[i].Key == Key)
                {
                    results.Add(m_Nodes[i]);
                }
            }
            return results;
        }

        /// <summary>
        /// Selects the first parse node with one of the Keys
        /// </summary>
        /// <param name="Key">The symbol key to search for</param>
        /// <returns></returns>
        public ParseNode SelectFirst(params SymbolKey[] Keys)
        {
            if (Keys == null || Keys.Length == 0)
            {
                return null;
            }
            // find the first symbol match
            for (int i = 0; i < Keys.Length; i++)
            {
                int index;
                index = IndexOf(Keys[i]);
                if (index != -1)
                {
                    return m_Nodes[index];
                }
            }
            return null;
        }

        /// <summary>
        /// Key order wins over node order: every node is checked against the first key before the
        /// second key is tried.
        /// </summary>
        public int IndexOf(params SymbolKey[] Keys)
        {
            for (int e = 0; e < Keys.Length; e++)
            {
                for (int i = 0; i < m_Nodes.Count; i++)
                {
                    if (m_Nodes[i].Key == Keys[e])
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Performs internal disposal
        /// </summary>
        public void Dispose()
        {
            m_Production = null; // dereference this, do not necessarily dispose of it.
            m_Symbol = null; // locked in grammar
            m_Parent = null;
            m_Nodes.Dispose(); // dispose the sub nodes
            m_Nodes = null;
        }

        /// <summary>
        /// Overrides Object.ToString()
        /// </summary>
        /// <returns>
        ///</returns>
        public override string ToString()
        {
            return
                "\"" + Text + "\":" + Symbol;
        }
    }
}
