using System;

namespace KPL.Compiler.Parsing.Grammar {
	/// <summary>
	/// A grammar symbol read from the compiled grammar tables.
	/// </summary>
    [Serializable()]
    [Attribution("(C) 2004-2005 Evririo Cymerix.  All rights reserved")]
    [Attribution("Author: Evririo L. Cymerix")]
    public class Symbol : IComparable
    {
        #region Special Symbol Keys
        /// <summary>
        /// This is the Symbol that is triggered at the end of the input
        /// </summary>
        internal static Symbol EndOfFileSymbol;
        /// <summary>
        /// This is the Symbol that represents an error in the transition table
        /// </summary>
        internal static Symbol ErrorSymbol;
        /// <summary>
        /// This is the Symbol that represents white space between the tokens
        /// </summary>
        internal static Symbol WhitespaceSymbol;
        #endregion

        private GrammarDefinition grammar;
        private int key;
        private SymbolKind kind;
        private SymbolKey symbolKey;
        private string name;

        /// <summary>
        /// The end-of-file and error symbols are fixed at keys 0 and 1. A loaded symbol named
        /// "Error" later replaces ErrorSymbol.
        /// </summary>
        static Symbol()
        {
            EndOfFileSymbol = new Symbol(null);
            EndOfFileSymbol.key = 0;
            EndOfFileSymbol.kind = SymbolKind.EndOfFile;
            EndOfFileSymbol.symbolKey = SymbolKey.EOF;

            ErrorSymbol = new Symbol(null);
            ErrorSymbol.key = 1;
            ErrorSymbol.kind = SymbolKind.Error;
            ErrorSymbol.symbolKey = SymbolKey.Error;
        }
        //Make it so this can only be constructed if it has an input.
        private Symbol()
        {
        }

        /// <summary>
        /// Default constructor for seriallizable Symbol
        /// </summary>
        /// <param name="Input">Grammar where this symbol resides</param>
        internal Symbol(GrammarDefinition Input)
        {
            this.grammar = Input;
            if (this.grammar != null)
            {
                // The read order is key, name, then kind, and it must match the grammar table
                // layout.
                this.key = Input.ReadInt32();
                String keyName = Input.ReadString();
                this.name = keyName;
                this.kind = (SymbolKind)Input.ReadInt32();
                if(keyName == "Error")
                {
                    ErrorSymbol = this;
                    this.kind = SymbolKind.Error;
                }
                // The numeric key is cast straight to SymbolKey, so the enum values must match the
                // table's symbol indices.
                this.symbolKey = (SymbolKey)this.key;
                if (this.symbolKey == SymbolKey.Whitespace)
                    WhitespaceSymbol = this;
            }
        }


        /// <summary>
        /// Gets or sets the SymbolKey associated with this Symbol object.
        /// </summary>
        public SymbolKey Key
        {
            get { return symbolKey; }
            set { symbolKey = value; }
        }

        /// <summary>
        /// The symbol's index in the grammar tables.
        /// </summary>
        internal int Id
        {
            get { return key; }
        }

        /// <summary>
        /// The symbol's name as the grammar writes it: "End", "(", "Statements".
        /// </summary>
        public string Name
        {
            get { return name != null ? name : symbolKey.ToString(); }
        }

        internal int GetKey()
        {
            return key;
        }

        internal void SetId(int newKey)
        {
            key = newKey;
        }

        /// <summary>
        /// This is used to compare this symbol to another symbol when sorting them in
        /// a list.  The values are sorted from lowest key value to highest.
        /// </summary>
        /// <param name="obj">The symbol to compare this one to.</param>
        /// <returns>-1 if this instance is less than obj.
        /// <br/>0 if they are equal.
        /// <br/>1 if this key is greater than obj.
        /// </returns>
        public int CompareTo(object obj)
        {
            return key.CompareTo(((Symbol)obj).key);
        }

        internal SymbolKind GetKind()
        {
            return kind;
        }

        /// <summary>
        /// Gets a string representation of this Symbol object.
        /// </summary>
        public override string ToString()
        {
            return "\"" + symbolKey + "\"(" + kind + ")";
        }
    }
}
