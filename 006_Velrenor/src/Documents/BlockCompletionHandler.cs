/*
 * Decides when a block should be completed on one editor line and raises CompleteBlock for it.
 * Reset must run first, since it records the line and its start offset and notes whether the line
 * already began with a block-start token. CheckChangedTokens remembers a changed token that sits
 * first on that line. CheckForBlockCompletion then fires the event at most once, when the first
 * token is a block start still on the recorded line. After it fires, isBlockStartOnEnter stays
 * true until the next Reset.
 */
using System;
using System.Collections.Generic;

using ActiproSoftware.SyntaxEditor;

namespace Velrenor.Documents
{
    class BlockCompletionHandler
    {
        #region Member variables
        Document document;
        int lineNumber;
        int lineStartOffset;
        bool isBlockStartOnEnter;
        Token firstToken;
        #endregion
        
        internal delegate void BlockCompletionEventHandler(object sender, BlockCompletionEventArgs e);
        internal event BlockCompletionEventHandler CompleteBlock;

        internal BlockCompletionHandler(Document Document)
        {
            document = Document;
            lineNumber = -1;
            firstToken = null;
            isBlockStartOnEnter = false;
        }
        internal void Reset(int LineNumber)
        {
            lineNumber = LineNumber;
            lineStartOffset = document.Lines[LineNumber].StartOffset;
            Token token = FindFirstToken();
            // If the line already began with a block-start token, no completion is offered for
            // that line.
            isBlockStartOnEnter = SyntaxEditorHelper.IsBlockStartToken(token.ID);
            firstToken = null;
        }
        internal void CheckChangedTokens(List<Token> list)
        {
            if (isBlockStartOnEnter)
                return;

            for (int i = 0; i < list.Count; i++)
            {
                if (IsFirstToken(list[i]))
                {
                    firstToken = list[i];
                    return;
                }
            }
        }
        public bool CheckForBlockCompletion()
        {
            if (isBlockStartOnEnter)
                return false;

            if (firstToken == null)
                firstToken = FindFirstToken();

            TokenKey id = (TokenKey)firstToken.ID;
            if (!SyntaxEditorHelper.IsBlockStartToken(id))
                return false;

            if (!IsFirstToken(firstToken))
                return false;

            // The token must still lie on the line given to Reset; a token that moved to another
            // line gives no completion.
            if (document.Lines.IndexOf(firstToken.StartOffset) != lineNumber)
                return false;

            if (CompleteBlock != null)
            {
                BlockCompletionEventArgs e = new BlockCompletionEventArgs(lineNumber, firstToken);

                // Set before the handler runs, so any check made while the handler runs returns
                // false.
                isBlockStartOnEnter = true;
                CompleteBlock(this, e);

                return true;
            }
            return false;
        }
        private bool IsFirstToken(Token token)
        {
            // Scanning starts at the token at the line's start offset. A match is found only if
            // whitespace tokens alone come before the given token; a line terminator, the end of
            // the document or a non-whitespace token stops the scan.
            int index = document.Tokens.IndexOf(lineStartOffset);

            TokenStream stream = document.GetTokenStream(index);

            while (stream.Position < stream.Length)
            {
                Token current = stream.Read();

                if (current.IsEndOfDocument)
                    break;

                if (current.StartOffset == token.StartOffset)
                    return true;

                if (SyntaxEditorHelper.IsLineTerminatorToken(current.ID))
                    break;

                if (!current.IsWhitespace)
                    break;
            }
            return false;
        }
        private Token FindFirstToken()
        {
            int index = document.Tokens.IndexOf(lineStartOffset);

            TokenStream stream = document.GetTokenStream(index);

            while (stream.Position < stream.Length)
            {
                Token token = stream.Read();

                if(token.IsEndOfDocument || token.ID == (int)TokenKey.LineTerminatorToken)
                    break;

                if (!token.IsWhitespace)
                    return token;

                TokenKey key = (TokenKey)token.ID;
                // Only whitespace tokens reach this point, so a comment-start or line-terminator
                // token classed as a comment also ends the scan.
                if (SyntaxEditorHelper.IsCommentToken(key) && 
                    (token.ID == (int)TokenKey.CommentStartToken || SyntaxEditorHelper.IsLineTerminatorToken(token.ID)))
                    break;
            }

            // When no non-whitespace token is found, the token at the line's start offset is
            // returned, for example on a blank line.
            return document.Tokens[index];
        }
    }
}
