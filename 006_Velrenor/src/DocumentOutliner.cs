/*
 * Supplies outlining for a SyntaxEditor document as a SemanticDefaultParser. Each token is mapped
 * to an outlining key and a start or end action, and each collapsed node gets a label built from
 * the tokens after its start. After a full parse, the declaration-level nodes are collapsed when
 * AutoCollapse is on. After every post-parse the code also walks the lexically re-parsed token
 * range, compares each modified token's key with the key recorded in its semantic parse data, and
 * raises TokensChanged with the tokens whose key differs. Each overridden entry point brackets its
 * work with Lock and Unlock, which raise and lower a shared depth counter exposed through Parsing.
 */
using System;
using System.Threading;
using Velrenor.Documents;
using System.Collections.Generic;
using ActiproSoftware.SyntaxEditor;

namespace Velrenor
{ 

    /// <summary>
    /// Drives the outlining behavior for the document and also provides token modification
    /// information for space collapsing
    /// </summary>
    class DocumentOutliner : SemanticDefaultParser
    {
        /// <summary>
        /// Nesting depth of the overridden parser calls now running. Lock raises it and Unlock
        /// lowers it under a monitor on this instance, so it returns to zero once every bracketed
        /// call has finished.
        /// </summary>
        int parseLevel = 0;

        /// <summary>
        /// State of the type-highlighting scan in PerformCustomHighlighting: 0 waits for "As", 1
        /// expects the type name after it, and 2 means the current tokens are inside a valid type
        /// name.
        /// </summary>
        int typeHiliteState = 0;
        /// <summary>
        /// Looked up once, when the type is first initialized, from the shared language definition,
        /// then reused for every token coloured as a type.
        /// </summary>
        static HighlightingStyle typeHighlightingStyle =
            SyntaxEditorHelper.LanguageDefinition.HighlightingStyles["DataTypeStyle"];

        /// <summary>
        /// Defaults to true, so a full parse collapses the declaration-level nodes unless a caller
        /// turns it off first.
        /// </summary>
        private bool autoCollapse = true;

        public DocumentOutliner() { }
            

        /// <summary>
        /// True while any bracketed override is between its Lock and Unlock, including nested
        /// calls, because it tests the counter rather than a single flag.
        /// </summary>
        public bool Parsing { get { return parseLevel > 0; } }

        public bool AutoCollapse
        {
            get { return autoCollapse; }
            set { autoCollapse = value; }
        }

        #region Token Change events

        /// <summary>
        /// Raised from CheckChangedTokens, only when at least one modified token now has a
        /// different key than the one recorded for it earlier.
        /// </summary>
        internal event TokenChangedEventHandler TokensChanged;

        internal event PostParseEventHandler PostParseComplete;

        internal delegate void TokenChangedEventHandler(object sender, TokenChangedEventArgs e);

        internal delegate void PostParseEventHandler(object sender, DocumentModification modification);
        #endregion

        /// <summary>
        /// Locks the parser from notifying about completion or token changes
        /// </summary>
        private void Lock()
        {
            // Only increments the depth counter. The monitor on this keeps concurrent increments
            // from different threads from being lost.
            lock (this)
            {
                parseLevel++;
            }
        }

        /// <summary>
        /// Unlocks the parser, allowing notifications about token changes and parser completion
        /// </summary>
        private void Unlock()
        {
            // Every Lock is paired with this call in a finally block, so the counter comes back
            // down even when the bracketed work throws.
            lock (this)
            {
                parseLevel--;
            }
        }

        /// <summary>
        /// Tels the service to automatically generates the outlines
        /// </summary>
        public override AutomaticOutliningSupportType AutomaticOutliningSupportType
        {
            get
            {
                // TokenKey mode makes the base parser build outlining nodes from the key and
                // action that GetTokenOutliningAction assigns to each token.
                return AutomaticOutliningSupportType.TokenKey;
            }
        }//end property 

        /// <summary>
        /// Returns the tokens that contain outlining information
        /// </summary>
        public override void GetTokenOutliningAction(TokenStream tokenStream, ref
             string outliningKey, ref OutliningNodeAction tokenAction)
        {
            try
            {
                Lock();

                // Peek reads the current token without advancing, so the stream position stays
                // where the base parser left it. The token ID is cast straight to TokenKey, so IDs
                // must follow that enum.
                Token token = tokenStream.Peek();
                TokenKey tokenType = (TokenKey)token.ID;
                
                // Tokens that reach no case, or that reach the no-outlining cases near the end,
                // leave both ref arguments as the caller passed them. A start and an end pair up
                // only when they carry the same key string, which is why each closing token reuses
                // its opener's key.
                switch (tokenType)
                {
                    //Adding outlining
                    case TokenKey.StartWhileBlock:
                    case TokenKey.StartSelectBlock:
                    case TokenKey.StartIfBlock:
                    case TokenKey.StartForBlock:
                    case TokenKey.StartLoopBlock:
                        // All five statement openers share this one key, and so do the five
                        // closers below. PostParse never collapses this key.
                        outliningKey = "StatementBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    //Removng outlining                  
                    case TokenKey.EndWhileBlock:
                    case TokenKey.EndSelectBlock:
                    case TokenKey.EndIfBlock:
                    case TokenKey.EndForBlock:
                    case TokenKey.EndLoopBlock:
                        outliningKey = "StatementBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;                    
                    // The start-method token, together with the method, property and operator
                    // tokens below, opens the same SubBlock key that the end tokens and the end
                    // Get/Set tokens close.
                    case TokenKey.StartMethodReservedWordToken:
                        outliningKey = "SubBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.MethodReservedWordToken:
                    case TokenKey.PropertyReservedWordToken:
                    case TokenKey.OperatorReservedWordToken:
                        outliningKey = "SubBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndMethodReservedWordToken:
                    case TokenKey.EndPropertyReservedWordToken:
                    case TokenKey.EndOperatorReservedWordToken:
                        outliningKey = "SubBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.GetReservedWordToken:
                    case TokenKey.SetReservedWordToken:
                        // Get and Set open a block only as accessor declarations. When the
                        // previous token's text is a dot, as in obj.Get, the word is a member
                        // access, so no node starts and the word is recoloured as a plain
                        // identifier. A token at position 0 takes the same path because it has no
                        // previous token.
                        if (tokenStream.Position > 0 &&
                            tokenStream.Document.GetTokenText(tokenStream.PeekReverse()) != ".")
                        {
                            outliningKey = "SubBlock";
                            tokenAction = OutliningNodeAction.Start;
                        }//end if
                        else
                        {
                            token.CustomHighlightingStyle =
                                SyntaxEditorHelper.LanguageDefinition.
                                HighlightingStyles["DefaultIdentifierStyle"];
                        }//end else
                        break;
                    case TokenKey.ConstructorReservedWordToken:
                        // Constructors get their own key, distinct from SubBlock, so they are
                        // matched and collapsed separately from methods.
                        outliningKey = "ConstructorBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndConstructorReservedWordToken:
                        outliningKey = "ConstructorBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.EndGetReservedWordToken:
                    case TokenKey.EndSetReservedWordToken:
                        outliningKey = "SubBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.FunctionReservedWordToken:
                        outliningKey = "FunctionBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndFunctionReservedWordToken:
                        outliningKey = "FunctionBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.ClassReservedWordToken:
                    case TokenKey.InterfaceReservedWordToken:
                        outliningKey = "ClassBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndClassReservedWordToken:
                    case TokenKey.EndInterfaceReservedWordToken:
                        outliningKey = "ClassBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;

                    case TokenKey.StructureReservedWordToken:
                        outliningKey = "StructureBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndStructureReservedWordToken:
                        outliningKey = "StructureBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.ModuleReservedWordToken:
                        outliningKey = "ModuleBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndModuleReservedWordToken:
                        outliningKey = "ModuleBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.NamespaceReservedWordToken:
                        // Namespace blocks use the ProgramBlock key, which PostParse does not
                        // collapse. SetOutliningNodeCollapsedText labels them "Program".
                        outliningKey = "ProgramBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndNamespaceReservedWordToken:
                        outliningKey = "ProgramBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    case TokenKey.RegionPreProcessorDirectiveStartToken:
                        outliningKey = "RegionBlock";
                        tokenAction = OutliningNodeAction.Start;
                        break;
                    case TokenKey.EndRegionPreProcessorDirectiveStartToken :
                        outliningKey = "RegionBlock";
                        tokenAction = OutliningNodeAction.End;
                        break;
                    //No outlining
                    case TokenKey.StartCaseBlock:
                    case TokenKey.EndCaseBlock:
                    case TokenKey.ElseIfBlock:
                    case TokenKey.Me:
                    case TokenKey.ImplementsReservedWordToken:
                    case TokenKey.CommentURLToken:
                    case TokenKey.CommentDelimiterToken:
                    case TokenKey.CommentWhitespaceToken:
                    case TokenKey.CommentWordToken:
                    case TokenKey.ByRefParameter:
                    case TokenKey.ByValParameter:
                        break;
                }//end switch(type token)
            }//end try
            finally
            {
                Unlock();
            }//end finally clause
            
        }//end  method: GetTokenOutliningAction	

        /// <summary>
        /// Three-state scan over consecutive tokens that colours the type name after an As keyword.
        /// Example with Dim x As Integer: As, a ReservedWordToken matched case-insensitively, moves
        /// state 0 to 1. The whitespace leaves state 1 unchanged. Integer, a valid type identifier,
        /// moves the state to 2 and is coloured. The first token that is not a valid type
        /// identifier returns the state to 0. Because the state lives in a field, tokens must be
        /// fed in document order.
        /// </summary>
        private void PerformCustomHighlighting(TokenStream tokenStream, Token token)
        {
            switch (typeHiliteState)
            {
                // Waiting for a class declaration
                case 0:
                    // If token is "As", then move to the next state
                    if ((token.ID == (int)TokenKey.ReservedWordToken) &&
                        (string.Compare("As", tokenStream.Document.GetTokenText(token), true) == 0))
                    {
                        typeHiliteState = 1;
                    }
                    break;

                // verifying class declaration
                case 1:
                    // If not whitespace
                    if (!token.IsWhitespace)
                    {
                        // If the name is a valid type identifier, move to the next state
                        if (SyntaxEditorHelper.IsValidTypeIdentifierToken(tokenStream.Document, token))
                            typeHiliteState = 2;

                        // Or as specified, this is not a valid class declaration
                        // just return to the initial slate
                        else
                            typeHiliteState = 0;

                    }//end if not wiespace
                    break;

                // In a valid class declaration
                case 2:
                    // If this is not a valid type identifier, the declaration is over
                    if (!SyntaxEditorHelper.IsValidTypeIdentifierToken(tokenStream.Document, token))
                        typeHiliteState = 0;
                    break;
            }//end switch

            // Highlight if valid declaration
            if (typeHiliteState == 2)
                token.CustomHighlightingStyle = typeHighlightingStyle;

        }//end method: PerformCustomHighlighting

        


        public override void PreParse(Document document, DocumentModification modification)
        {
            try
            {
                Lock();

                // Cleared before the base pass, so type highlighting starts from the waiting state
                // on each parse instead of resuming mid-declaration from the previous one.
                typeHiliteState = 0;


                base.PreParse(document, modification);

            }
            finally
            {
                Unlock();
            }//end finally clause  
        }//end method: PreParse

        public override void PostParse(Document document, DocumentModification modification)
        {
            try
            {
                // Collapsing happens only when the modification carries the FullParse flag and
                // AutoCollapse is on, so incremental parses leave the nodes' collapsed state as it
                // is.
                Lock();

                //Outlining collapsing
                if (modification.HasFlag(DocumentModificationFlags.FullParse) && AutoCollapse)
                {
                    //Outlining collapsing of subs, functions and classes
                    document.Outlining.RootNode.CollapseDescendants("SubBlock");
                    // With the SubBlock call above, seven keys are collapsed, while StatementBlock
                    // and ProgramBlock nodes stay expanded. Each string must match the key
                    // assigned in GetTokenOutliningAction, or nothing collapses for it.
                    document.Outlining.RootNode.CollapseDescendants("FunctionBlock");
                    document.Outlining.RootNode.CollapseDescendants("ModuleBlock");
                    document.Outlining.RootNode.CollapseDescendants("StructureBlock");
                    document.Outlining.RootNode.CollapseDescendants("ClassBlock");
                    document.Outlining.RootNode.CollapseDescendants("RegionBlock");
                    document.Outlining.RootNode.CollapseDescendants("ConstructorBlock");
                }//end if


                // Runs on every post-parse, full or not, while the counter is still raised, so
                // TokensChanged handlers see Parsing as true.
                CheckChangedTokens(document, modification);
            }
            finally
            {
                Unlock();
            }//end finally clause  			


            
            
        }//end method: PostParse

        /// <summary>
        /// Compares each modified token in the re-lexed range with the key stored in its
        /// CustomParseData and reports the tokens whose key changed. A token seen for the first
        /// time gets data holding its current key and is not reported, so only a later change of
        /// kind counts. Any exception is logged and swallowed, including one thrown by a
        /// TokensChanged handler or by semantic parse data of another type, so PostParse still
        /// completes.
        /// </summary>
        private  void CheckChangedTokens(Document document, DocumentModification modification)
        {
            try
            {
                // Keep tracking of tokens that have changed
                List<Token> changedTokens = new List<Token>();

                // Bring the lexical parse offset range into a NORMALIZED state,
                // so the minimum index is less than (or equal to) the maximum index

                if (!modification.LexicalParseOffsetRange.IsNormalized)
                    modification.LexicalParseOffsetRange.Normalize();

                // Get the indexes
                int startIndex = document.Tokens.IndexOf(modification.LexicalParseOffsetRange.Min);
                // Min and Max are offsets. IndexOf turns each one into the index of the token at
                // that offset, and this relies on the range having been normalized above so that
                // startIndex does not exceed endIndex.
                int endIndex = document.Tokens.IndexOf(modification.LexicalParseOffsetRange.Max);

                // Create a token stream of the modified tokens

                TokenStream stream = document.GetTokenStream(startIndex);

                // Enumerate the token stream up through the maximum
                // modified index in the range

                Token token;
                // Position is checked before each Read, which advances it by one, so tokens
                // startIndex through endIndex inclusive are visited. For indexes 3 and 5 it reads
                // 3, 4 and 5.
                while (stream.Position <= endIndex)
                {
                    // Read the next token
                    token = stream.Read();

                    //Stop at the EOF Token
                    TokenKey key = (TokenKey)token.ID;
                    // The end-of-document token stops the scan early when the range reaches the
                    // end of the text.
                    if (key == TokenKey.EndOfDocument)
                        break;
                    
                    // If the token has been modified, check its key
                    if (token.Modified)
                    {
                        CustomParseData data = null;

                        //Get the data, if it exists
                        if (token.SemanticParseData == null)
                        {
                            // First sighting: record the current key, so the comparison below
                            // finds them equal and the token is not reported.
                            data = new CustomParseData();
                            data.Key = key;
                            token.SemanticParseData = data;
                        }//end if
                        else
                            data = (CustomParseData)token.SemanticParseData;

                        // If the key has changed, track the modified token
                        if (data.Key != key)
                        {
                            // The stored key is updated right away, so each change is reported
                            // once and not again on later parses.
                            changedTokens.Add(token);
                            data.Key = key;
                        }//end id

                    }//end if modified
                }//end while

                // Notify about changed tokens
                if ((changedTokens.Count > 0) && (TokensChanged != null))
                {
                    // The list built here is handed to the event args by reference, not copied.
                    TokensChanged(this, new TokenChangedEventArgs(changedTokens));
                }
            }//end try
            catch (Exception ex)
            {
                Logging.LogError(ex);
            }//end catch
         }//end method: CheckChangedTokens


        /// <summary>
        /// Builds the label shown for a collapsed node from the token at the node's start offset
        /// and, for most block kinds, from the tokens after it. Tokens with no case here, such as
        /// the loop opener, leave CollapsedText unchanged.
        /// </summary>
        public override void SetOutliningNodeCollapsedText(OutliningNode node)
        {
            try
            {
                Lock();

                Document document = node.Document;
                TokenCollection tokens = node.Document.Tokens;
                int tokenIndex = tokens.IndexOf(node.StartOffset);
                // IndexOf maps the node's start offset to a token index. The scanning loops below
                // then advance this same index.
                Token token = tokens[tokenIndex];

                TokenKey tokenType = (TokenKey)token.ID;
                
                switch(tokenType)
                {
                    case TokenKey.ConstructorReservedWordToken:
                        node.CollapsedText = "Constructor";
                        break;
                    case TokenKey.StartMethodReservedWordToken:
                        // Method blocks started by this token always get this fixed label, without
                        // reading a name from the source.
                        node.CollapsedText = "Method Main() ";
                        break;
                    //Statement blocks
                    case TokenKey.StartForBlock:
                    case TokenKey.StartIfBlock:
                    case TokenKey.StartWhileBlock:
                    case TokenKey.StartSelectBlock:
                        // Concatenates the text of every token after the opener up to the line
                        // terminator or the last token, then trims it and adds one space. For an
                        // If line whose remaining text is " x > 1 Then", the label becomes "If x >
                        // 1 Then ".
                        string name = string.Empty;
                        
                        //read until EOL
                        while ((tokenIndex += 1) < tokens.Count && 
                            tokens[tokenIndex].Key != "LineTerminatorToken")
                        {
                            name += document.GetTokenText(tokens[tokenIndex]);
                        }

                        name = name.Trim() + " ";
                        switch(tokenType)
                        {
                            case TokenKey.StartForBlock:
                                 node.CollapsedText = string.Format("For {0}", name);
                                break;
                            case TokenKey.StartIfBlock:
                                 node.CollapsedText = string.Format("If {0}", name);
                                break;
                            case TokenKey.StartWhileBlock:
                                 node.CollapsedText = string.Format("While {0}", name);
                                break;
                            case TokenKey.StartSelectBlock:
                                 node.CollapsedText = string.Format("Select {0}", name);
                                break;
                        }//end switch(type)
                        break;
                    
                    //Subs, functions and classes
                    case TokenKey.MethodReservedWordToken:
                    case TokenKey.FunctionReservedWordToken:
                    case TokenKey.InterfaceReservedWordToken:
                    case TokenKey.ClassReservedWordToken:
                    case TokenKey.StructureReservedWordToken:
                    case TokenKey.ModuleReservedWordToken:
                    case TokenKey.NamespaceReservedWordToken:
                    case TokenKey.PropertyReservedWordToken:
                    case TokenKey.OperatorReservedWordToken:
                        // Only the first token after the keyword that is not whitespace, a line
                        // terminator or an open parenthesis is taken as the name. For Function
                        // Compute(x) the label becomes "Function Compute() ", without the
                        // parameter list. If no such token follows, the name is empty and the
                        // label keeps only the keyword and spacing.
                        string classname = string.Empty;
                        while((tokenIndex += 1) < tokens.Count)
                        {
                            if (!tokens[tokenIndex].IsWhitespace)
                            {
                                TokenKey key = (TokenKey)tokens[tokenIndex].ID;
                                if (key == TokenKey.LineTerminatorToken ||
                                    key == TokenKey.OpenParenthesisToken)
                                    continue;

                                classname = document.GetTokenText(tokens[tokenIndex]);
                                break;
                            }//end if non-whitespace
                        }//end while

                        classname = classname.Trim() + " ";
                        // Namespace nodes are labelled Program, and functions and methods get
                        // empty parentheses appended after the name.
                        switch (tokenType)
                        {
                            case TokenKey.StartForBlock:
                                node.CollapsedText = string.Format("For {0}", classname);
                                break;
                            case TokenKey.StartIfBlock:
                                node.CollapsedText = string.Format("If {0}", classname);
                                break;
                            case TokenKey.StartWhileBlock:
                                node.CollapsedText = string.Format("While {0}", classname);
                                break;
                            case TokenKey.StartSelectBlock:
                                node.CollapsedText = string.Format("Select {0}", classname);
                                break;
                            case TokenKey.FunctionReservedWordToken:
                                node.CollapsedText = string.Format("Function {0}() ", classname);
                                break;
                            case TokenKey.MethodReservedWordToken:
                                node.CollapsedText = string.Format("Method {0}() ", classname);
                                break;
                            case TokenKey.InterfaceReservedWordToken:
                                node.CollapsedText = string.Format("Interface {0} ", classname);
                                break;
                            case TokenKey.ClassReservedWordToken:
                                node.CollapsedText = string.Format("Class {0} ", classname);
                                break;
                            case TokenKey.StructureReservedWordToken:
                                node.CollapsedText = string.Format("Structure {0} ", classname);
                                break;
                            case TokenKey.ModuleReservedWordToken:
                                node.CollapsedText = string.Format("Module {0} ", classname);
                                break;
                            case TokenKey.NamespaceReservedWordToken:
                                node.CollapsedText = string.Format("Program {0} ", classname);
                                break;
                            case TokenKey.PropertyReservedWordToken:
                                node.CollapsedText = string.Format("Property {0} ", classname);
                                break;
                            case TokenKey.OperatorReservedWordToken:
                                node.CollapsedText = string.Format("Operator {0} ", classname);
                                break;
                        }//end switch(type)
                        break;
                    case TokenKey.GetReservedWordToken:
                        node.CollapsedText = "Get";
                        break;
                    case TokenKey.SetReservedWordToken:
                        node.CollapsedText = "Set";
                        break;
                    //Specialty blocks
                    case TokenKey.RegionPreProcessorDirectiveStartToken:
                        // The region label is the rest of the directive line, trimmed, with a
                        // space added. A region with only whitespace after the directive gets the
                        // fixed placeholder instead.
                        string regionShortcut = string.Empty;

                        //read until EOL
                        while ((tokenIndex += 1) < tokens.Count &&
                            tokens[tokenIndex].Key != "LineTerminatorToken")
                        {
                            regionShortcut += document.GetTokenText(tokens[tokenIndex]);
                        }

                        if (regionShortcut.Trim() != "")
                            node.CollapsedText =
                                    string.Format("{0} ", regionShortcut.Trim());
                        else
                            node.CollapsedText = "Region (no comment)";
                        break;
                }//end switch(token type)
            }//end try
            finally
            {
                Unlock();
            }
        }//end method: SetOutliningNodeCollapsedText
        
        
        
    }//end class: DocumentOutliner

    /// <summary>
    /// Event args for token change notifications
    /// </summary>
    class TokenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The list instance built by CheckChangedTokens, shared by reference. Each entry is a
        /// token whose key differs from the key previously recorded for it.
        /// </summary>
        public readonly List<Token> ChangedTokens;

        internal TokenChangedEventArgs(List<Token> Changed)
        {
            ChangedTokens = Changed;
        }//end event args
    }//end class: TokenChangedEventArgs
}//end namespace: Velrenor
