/*
 * Event data for a block completion: the line number and the token that opens the block, with the
 * token's ID cast to TokenKey once in the constructor.
 */
using System;

using ActiproSoftware.SyntaxEditor;

namespace Velrenor.Documents
{
    class BlockCompletionEventArgs : EventArgs
    {
        int lineNumber;
        TokenKey key;
        Token token;

        internal BlockCompletionEventArgs(int LineNumber, Token Token)
        {
            lineNumber = LineNumber;
            token = Token;
            key = (TokenKey)Token.ID;
        }

        public int LineNumber
        {
            get { return lineNumber; }
        }
        public TokenKey Key
        {
            get { return key; }
        }
        public Token Token
        {
            get { return token; }
        }
    }
}
