using System;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor
{
    /// <summary>
    /// A syntax error that the background parse (TopDownParser) found at a token of the document.
    /// </summary>
    class DocumentParseException : Exception
    {
        public DocumentParseException(string message, Token token)
            : this(message, token, false)
        {
        }

        /// <param name="fatal">The parse cannot go on after this error.</param>
        public DocumentParseException(string message, Token token, bool fatal)
            : base(message)
        {
            Token = token;
            Fatal = fatal;
        }

        public Token Token { get; private set; }

        public bool Fatal { get; private set; }
    }
}
