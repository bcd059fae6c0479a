using System;
using KPL.Compiler.Parsing.Grammar;
using System.Collections.Generic;
using System.CodeDom;
using System.Collections;

namespace KPL.Compiler.Parsing
{
    /// <summary>
    /// Represents the results of a parsing operation
    /// </summary>
    [Attribution("(C) 2004-2005 Pat Example.  All rights reserved")]
    [Attribution("Author: Pat Example")]
    [Serializable]
    public class ParseResults : IDisposable
    {
        protected ParseNode rootNode;
        protected bool isSuccessful;
        protected bool isAccepted;
        protected List<SyntaxError> errors;
        protected CodeCompileUnit compiledProgram;
        protected ArrayList warnings;
        protected ParseNodeList incomplete;
        /// <summary>
        /// The errors are copied so later changes to the caller's list do not affect the results. A
        /// null list becomes an empty list. Warnings always start empty.
        /// </summary>
        internal ParseResults(
            bool Accepted,
            bool Successful,
            ParseNode Root,
            List<SyntaxError> Errors, 
            ParseNodeList Incomplete)
        {
            isAccepted = Accepted;
            isSuccessful = Successful;
            rootNode = Root;
            incomplete = Incomplete;
            warnings = new ArrayList();
            if (Errors == null)
            {
                errors = new List<SyntaxError>();
            }
            else
            {
                errors = new List<SyntaxError>(Errors);
            }
        }

        public CodeCompileUnit CompiledProgram
        {
            get
            {
                return compiledProgram;
            }
            set
            {
                compiledProgram = value;
            }
        }
        /// <summary>
        /// Gets whether or not the parse was accepted by the grammar.
        /// </summary>
        public bool IsAccepted
        {
            get
            {
                return isAccepted;
            }
        }
        /// <summary>
        /// Gets whether the parse was successful,
        /// IE accepted and derived at least
        /// one valid parse tree with no errors
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return isSuccessful;
            }
        }
        /// <summary>
        /// Gets the root node of the parse tree
        /// </summary>
        public ParseNode RootNode
        {
            get
            {
                return rootNode;
            }
        }
        /// <summary>
        /// Gets the list of <see cref="SyntaxError"/>s
        /// </summary>
        public List<SyntaxError> Errors
        {
            get
            {
                return errors;
            }
        }

        /// <summary>
        /// Gets the list of <see cref="ParseNode"/>s that are incomplete,
        /// such as a Selection
        /// </summary>
        public ParseNodeList IncompleteNodes
        {
            get
            {
                return incomplete;
            }
        }

        /// <summary>
        /// Gets or sets the warnings
        /// </summary>
        public ArrayList Warnings
        {
            get
            {
                return warnings;
            }
            set
            {
                warnings = value;
            }
        }

        /// <summary>
        /// Disposes of all resources of the results and the parse tree
        /// </summary>
        public void Dispose()
        {
            // dispose of the rootnode
            if (rootNode != null)
            {
                rootNode.Dispose();
                rootNode = null;
            }

            // dispose of the code dom program
            if (compiledProgram != null)
            {
                compiledProgram = null;
            }
        }
    }
}
