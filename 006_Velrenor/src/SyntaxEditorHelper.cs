/*
 * Builds the editor's lexical language for KPL and answers questions about its token ids for the
 * rest of the program. The LanguageDefinition property creates the definition once and caches it
 * in a static field. The definition is built from the keyword table, the punctuation table and the
 * compiler's reserved-word names. Every lexical pattern's id is a TokenKey value, so the query
 * methods cast editor token ids back to TokenKey and check them against the same tables. The
 * keyword entries give canonical text, the block table pairs starts with ends, and id ranges pick
 * out comment tokens.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using ActiproSoftware.SyntaxEditor;
using KPL.Compiler.Parsing.Grammar;

namespace Velrenor
{
    /// <summary>
    /// The KPL language for the code editor (token ids are TokenKey values, keys their names) and
    /// what the parsers need to know about its tokens.
    /// </summary>
    static class SyntaxEditorHelper
    {
        /// <summary>
        /// Cached result of CreateLanguageDefinition; null until the LanguageDefinition getter
        /// first runs, then shared by every caller.
        /// </summary>
        static LanguageDefinition languageDefinition;

        /// <summary>
        /// The keyword tokens in the order their patterns are tried, each with the text that
        /// GetTokenPattern gives. A keyword of several words is one token, with any blanks between
        /// the words ("End  Method").
        /// </summary>
        static readonly KeyValuePair<TokenKey, string>[] keywords =
        {
            Keyword(TokenKey.StartMethodReservedWordToken, "Start Method"),
            Keyword(TokenKey.EndNamespaceReservedWordToken, "End Program"),
            Keyword(TokenKey.EndClassReservedWordToken, "End Class"),
            Keyword(TokenKey.EndInterfaceReservedWordToken, "End Interface"),
            Keyword(TokenKey.EndStructureReservedWordToken, "End Structure"),
            Keyword(TokenKey.EndMethodReservedWordToken, "End Method"),
            Keyword(TokenKey.EndFunctionReservedWordToken, "End Function"),
            Keyword(TokenKey.EndPropertyReservedWordToken, "End Property"),
            Keyword(TokenKey.EndGetReservedWordToken, "End Get"),
            Keyword(TokenKey.EndSetReservedWordToken, "End Set"),
            Keyword(TokenKey.EndConstructorReservedWordToken, "End Constructor"),
            Keyword(TokenKey.EndOperatorReservedWordToken, "End Operator"),
            Keyword(TokenKey.EndIfBlock, "End If"),
            Keyword(TokenKey.EndWhileBlock, "End While"),
            Keyword(TokenKey.EndLoopBlock, "End Loop"),
            Keyword(TokenKey.EndSelectBlock, "End Select"),
            Keyword(TokenKey.EndCaseBlock, "End Case"),
            Keyword(TokenKey.EndForBlock, "Next"),
            Keyword(TokenKey.ElseIfBlock, "Else If"),
            Keyword(TokenKey.NamespaceReservedWordToken, "Program"),
            Keyword(TokenKey.ClassReservedWordToken, "Class"),
            Keyword(TokenKey.InterfaceReservedWordToken, "Interface"),
            Keyword(TokenKey.ImplementsReservedWordToken, "Implements"),
            Keyword(TokenKey.StructureReservedWordToken, "Structure"),
            Keyword(TokenKey.MethodReservedWordToken, "Method"),
            Keyword(TokenKey.FunctionReservedWordToken, "Function"),
            Keyword(TokenKey.PropertyReservedWordToken, "Property"),
            Keyword(TokenKey.GetReservedWordToken, "Get"),
            Keyword(TokenKey.SetReservedWordToken, "Set"),
            Keyword(TokenKey.ConstructorReservedWordToken, "Constructor"),
            Keyword(TokenKey.OperatorReservedWordToken, "Operator"),
            Keyword(TokenKey.VariableDeclarationReservedWordToken, "Define"),
            Keyword(TokenKey.StartIfBlock, "If"),
            Keyword(TokenKey.StartWhileBlock, "While"),
            Keyword(TokenKey.StartLoopBlock, "Loop"),
            Keyword(TokenKey.StartForBlock, "For"),
            Keyword(TokenKey.StartSelectBlock, "Select"),
            Keyword(TokenKey.StartCaseBlock, "Case"),
            Keyword(TokenKey.ByRefParameter, "ByRef"),
            Keyword(TokenKey.ByValParameter, "ByVal"),
            Keyword(TokenKey.Me, "Me"),
            Keyword(TokenKey.PublicReservedWordToken, "Public"),
            Keyword(TokenKey.PrivateReservedWordToken, "Private"),
        };

        /// <summary>
        /// Declarations that may carry their access modifier in the same token ("Private Method"),
        /// so that they still begin their line.
        /// </summary>
        static readonly TokenKey[] declarations =
        {
            TokenKey.MethodReservedWordToken, TokenKey.FunctionReservedWordToken, TokenKey.PropertyReservedWordToken,
            TokenKey.ConstructorReservedWordToken, TokenKey.OperatorReservedWordToken, TokenKey.VariableDeclarationReservedWordToken
        };

        /// <summary>
        /// Each block's start keyword with the keyword that ends it.
        /// </summary>
        static readonly Dictionary<TokenKey, TokenKey> blockEnds = new Dictionary<TokenKey, TokenKey>
        {
            { TokenKey.NamespaceReservedWordToken, TokenKey.EndNamespaceReservedWordToken },
            { TokenKey.ClassReservedWordToken, TokenKey.EndClassReservedWordToken },
            { TokenKey.InterfaceReservedWordToken, TokenKey.EndInterfaceReservedWordToken },
            { TokenKey.StructureReservedWordToken, TokenKey.EndStructureReservedWordToken },
            { TokenKey.MethodReservedWordToken, TokenKey.EndMethodReservedWordToken },
            { TokenKey.StartMethodReservedWordToken, TokenKey.EndMethodReservedWordToken },
            { TokenKey.FunctionReservedWordToken, TokenKey.EndFunctionReservedWordToken },
            { TokenKey.PropertyReservedWordToken, TokenKey.EndPropertyReservedWordToken },
            { TokenKey.GetReservedWordToken, TokenKey.EndGetReservedWordToken },
            { TokenKey.SetReservedWordToken, TokenKey.EndSetReservedWordToken },
            { TokenKey.ConstructorReservedWordToken, TokenKey.EndConstructorReservedWordToken },
            { TokenKey.OperatorReservedWordToken, TokenKey.EndOperatorReservedWordToken },
            { TokenKey.StartIfBlock, TokenKey.EndIfBlock },
            { TokenKey.StartWhileBlock, TokenKey.EndWhileBlock },
            { TokenKey.StartLoopBlock, TokenKey.EndLoopBlock },
            { TokenKey.StartForBlock, TokenKey.EndForBlock },
            { TokenKey.StartSelectBlock, TokenKey.EndSelectBlock },
            { TokenKey.StartCaseBlock, TokenKey.EndCaseBlock },
        };

        /// <summary>
        /// Single-character symbols with their own token ids. The same table feeds both the lexer
        /// patterns and GetTokenPattern, so an entry added here is lexed and named alike. Each text
        /// is one distinct character, so the dictionary's enumeration order doesn't change which
        /// pattern matches.
        /// </summary>
        static readonly Dictionary<TokenKey, string> punctuation = new Dictionary<TokenKey, string>
        {
            { TokenKey.EqualsToken, "=" },
            { TokenKey.OpenParenthesisToken, "(" },
            { TokenKey.CloseParenthesisToken, ")" },
            { TokenKey.OpenCurlyBraceToken, "{" },
            { TokenKey.CloseCurlyBraceToken, "}" },
            { TokenKey.OpenSquareBraceToken, "[" },
            { TokenKey.CloseSquareBraceToken, "]" },
        };

        static KeyValuePair<TokenKey, string> Keyword(TokenKey key, string text)
        {
            return new KeyValuePair<TokenKey, string>(key, text);
        }

        /// <summary>
        /// Built once, on first use.
        /// </summary>
        public static LanguageDefinition LanguageDefinition
        {
            get
            {
                // The private keyword array serves as the lock object. Holding it across the null
                // check and the build means two first callers can't each build a definition, and
                // every later call gets the same instance.
                lock (keywords)
                {
                    if (languageDefinition == null)
                        languageDefinition = CreateLanguageDefinition();
                    return languageDefinition;
                }
            }
        }

        /// <summary>
        /// The KPL tokens, after the compiler's grammar (003 grammar/KPL.grm): line ends are
        /// tokens, '//' comments run to the line end, '/* */' comments may span lines, strings are
        /// single-line with backslash escapes, and the reserved words are the compiler's. A word
        /// right after a '.' is always an identifier (a member called Get or Set is no keyword).
        /// </summary>
        static LanguageDefinition CreateLanguageDefinition()
        {
            HighlightingStyle plain = new HighlightingStyle("DefaultStyle", Color.Black);
            HighlightingStyle reserved = new HighlightingStyle("ReservedWordStyle", Color.Blue);
            HighlightingStyle dataType = new HighlightingStyle("DataTypeStyle", Color.FromArgb(43, 145, 175));
            HighlightingStyle identifier = new HighlightingStyle("DefaultIdentifierStyle", Color.Black);
            HighlightingStyle comment = new HighlightingStyle("CommentStyle", Color.Green);
            HighlightingStyle text = new HighlightingStyle("StringStyle", Color.FromArgb(163, 21, 21));
            const string word = @"[\p{L}\p{Nd}_]+";
            const string blanks = @"[^\S\n]+";

            // Inside a string, any character no other pattern takes falls to this default token.
            // EndsAtLineEnd closes an unterminated string at the line end, so a missing quote
            // doesn't colour the following lines.
            LexicalState stringState = new LexicalState(Pattern(TokenKey.StringDefaultToken, ".", text));
            stringState.EndsAtLineEnd = true;
            LexicalPattern stringEnd = Pattern(TokenKey.StringEndToken, "\"", text);
            stringEnd.ExitsState = true;
            stringState.Add(stringEnd);
            // An escape consumes the backslash and the next character together, so in "a\"b" the
            // escaped quote never reaches the closing-quote pattern and the string runs on to the
            // final quote.
            stringState.Add(Pattern(TokenKey.StringEscapedCharacterToken, @"\\.", text));
            stringState.Add(Pattern(TokenKey.StringWordToken, word, text));
            stringState.Add(Pattern(TokenKey.StringWhitespaceToken, blanks, text));

            LexicalState commentState = new LexicalState(Pattern(TokenKey.CommentDefaultToken, ".", comment));
            commentState.EndsAtLineEnd = true;
            // Tried before the word pattern so a link is one token rather than its scheme lexed as
            // a word followed by separate characters.
            commentState.Add(Pattern(TokenKey.CommentURLToken, @"(https?|ftp)://\S+", comment));
            commentState.Add(Pattern(TokenKey.CommentWordToken, word, comment));
            commentState.Add(Whitespace(TokenKey.CommentWhitespaceToken, blanks, comment));

            LexicalState blockCommentState = new LexicalState(Pattern(TokenKey.MultiLineCommentDefaultToken, ".", comment));
            LexicalPattern blockCommentEnd = Pattern(TokenKey.MultiLineCommentEndToken, @"\*/", comment);
            blockCommentEnd.ExitsState = true;
            blockCommentState.Add(blockCommentEnd);
            blockCommentState.Add(Whitespace(TokenKey.MultiLineCommentLineTerminatorToken, @"\n", comment));
            blockCommentState.Add(Whitespace(TokenKey.MultiLineCommentWhitespaceToken, blanks, comment));
            blockCommentState.Add(Pattern(TokenKey.MultiLineCommentWordToken, word, comment));

            // Any character no later pattern matches becomes a PunctuationToken, the same id that
            // '.' and ',' get, which is why IsValidTypeIdentifierToken checks the text too.
            LexicalState code = new LexicalState(Pattern(TokenKey.PunctuationToken, ".", plain));
            // Only '\n' ends a line, and blanks excludes just '\n'. So in "\r\n" the '\r' becomes
            // a WhitespaceToken and the '\n' a LineTerminatorToken.
            code.Add(Whitespace(TokenKey.LineTerminatorToken, @"\n", plain));
            code.Add(Whitespace(TokenKey.WhitespaceToken, blanks, plain));
            LexicalPattern blockCommentStart = Pattern(TokenKey.MultiLineCommentStartToken, @"/\*", comment);
            blockCommentStart.EntersState = blockCommentState;
            code.Add(blockCommentStart);
            LexicalPattern commentStart = Pattern(TokenKey.CommentStartToken, "//", comment);
            commentStart.EntersState = commentState;
            code.Add(commentStart);
            LexicalPattern stringStart = Pattern(TokenKey.StringStartToken, "\"", text);
            stringStart.EntersState = stringState;
            code.Add(stringStart);
            // Keywords come before the generic reserved-word and identifier patterns, in table
            // order. So "End If" is one EndIfBlock token rather than two words, and "Method Main"
            // becomes StartMethodReservedWordToken because that entry is tried before Method's.
            foreach (KeyValuePair<TokenKey, string> keyword in keywords)
                code.Add(Pattern(keyword.Key, KeywordRegex(keyword.Key, keyword.Value), reserved));
            code.Add(Pattern(TokenKey.BooleanToken, WordRegex("True|False"), reserved));
            code.Add(Pattern(TokenKey.ReservedWordOperatorToken, WordRegex("And|Or|Not|Mod"), reserved));
            code.Add(Pattern(TokenKey.NativeTypeToken, WordRegex("Integer|Decimal|Boolean|String"), dataType));
            // The other reserved words of the compiler (the ones above were matched first).
            List<string> reservedWords = new List<string>();
            // Only the names of the public fields of ReservedWords are used, not their values, so
            // this pattern follows the compiler's list when fields are added or renamed.
            foreach (FieldInfo field in typeof(ReservedWords).GetFields())
                reservedWords.Add(field.Name);
            code.Add(Pattern(TokenKey.ReservedWordToken, WordRegex(string.Join("|", reservedWords.ToArray())), reserved));
            // An identifier can't start with a digit, so "2x" lexes as the integer 2 and then the
            // identifier x.
            code.Add(Pattern(TokenKey.IdentifierToken, @"[\p{L}_][\p{L}\p{Nd}_]*", identifier));
            // Real numbers are tried before integers, so "3.14" is one RealNumberToken. In "3." no
            // digit follows the point, so it lexes as the integer 3 and a '.' punctuation.
            code.Add(Pattern(TokenKey.RealNumberToken, @"\d+\.\d+", plain));
            code.Add(Pattern(TokenKey.IntegerNumberToken, @"\d+", plain));
            // The two-character operators come first in the alternation, so "<=" is one token. As
            // this pattern precedes the '=' entry, "a <= b" never yields a lone EqualsToken.
            code.Add(Pattern(TokenKey.OperatorToken, @"<=|>=|<>|[-+*/<>]", plain));
            foreach (KeyValuePair<TokenKey, string> symbol in punctuation)
                code.Add(Pattern(symbol.Key, Regex.Escape(symbol.Value), plain));
            code.Add(Pattern(TokenKey.PunctuationToken, "[.,]", plain));

            LanguageDefinition language = new LanguageDefinition(false, code);
            foreach (HighlightingStyle style in new HighlightingStyle[] { plain, reserved, dataType, identifier, comment, text })
                language.HighlightingStyles.Add(style);
            return language;
        }

        static LexicalPattern Pattern(TokenKey key, string regex, HighlightingStyle style)
        {
            // The token id is the TokenKey value and the pattern key is its name. The query
            // methods below rely on this by casting token ids straight back to TokenKey.
            return new LexicalPattern((int)key, key.ToString(), regex, style);
        }

        static LexicalPattern Whitespace(TokenKey key, string regex, HighlightingStyle style)
        {
            LexicalPattern pattern = Pattern(key, regex, style);
            // Used for the code state's line ends and blanks and for blanks and newlines inside
            // comments, while strings keep their blanks as ordinary StringWhitespaceToken
            // patterns.
            pattern.IsWhitespace = true;
            return pattern;
        }

        /// <summary>
        /// Whole words that don't follow a '.'.
        /// </summary>
        static string WordRegex(string words)
        {
            // The lookbehind allows blanks or tabs between the '.' and the word, so in both
            // "x.Get" and "x. Get" the word falls through to IdentifierToken. Only the end has \b,
            // so "Getter" fails after "Get" and is lexed as one identifier.
            return @"(?<!\.[ \t]*)(" + words + @")\b";
        }

        static string KeywordRegex(TokenKey key, string text)
        {
            // Each single space in the canonical text becomes one or more blanks or tabs, so "End
            // Method" and "End\tMethod" both match the End Method entry.
            string regex = text.Replace(" ", @"[ \t]+");
            switch (key)
            {
                // Only the Main forms use single literal spaces. With "Start  Method Main" the
                // third alternative takes "Start  Method", and Main follows as its own token.
                case TokenKey.StartMethodReservedWordToken:
                    // The parser names the method Main when the token's text is exactly "Method
                    // Main" or "Start Method Main"; otherwise the name is the next token.
                    regex = @"Start Method Main|Method Main|Start[ \t]+Method";
                    break;
                // A bare Else also matches, so both "Else" and "Else If" lex as ElseIfBlock.
                // StartIfBlock's If comes later in the table, so the If of "Else If" isn't lexed
                // on its own.
                case TokenKey.ElseIfBlock:
                    regex = @"Else([ \t]+If)?";
                    break;
                // Var is accepted as a second spelling, but GetTokenPattern still gives "Define"
                // for the token.
                case TokenKey.VariableDeclarationReservedWordToken:
                    regex = "Define|Var";
                    break;
            }
            // Declaration keywords may absorb a leading access modifier, so "Private  Function"
            // becomes one FunctionReservedWordToken. The standalone Public and Private entries,
            // last in the table, match only when no such declaration follows, as in "Public
            // Class".
            if (Array.IndexOf(declarations, key) >= 0)
                regex = @"((Public|Private)[ \t]+)?(" + regex + ")";
            return WordRegex(regex);
        }

        public static bool IsBlockStartToken(int id)
        {
            // Any int is cast without a range check; ids that aren't keys of the table give false.
            return blockEnds.ContainsKey((TokenKey)id);
        }

        public static bool IsBlockStartToken(TokenKey key)
        {
            return IsBlockStartToken((int)key);
        }

        public static bool IsBlockEndToken(TokenKey key)
        {
            // Searches the values, so EndMethodReservedWordToken counts although both Method and
            // Start Method map to it. ElseIfBlock is neither a start nor an end here.
            return blockEnds.ContainsValue(key);
        }

        /// <summary>
        /// The keywords that end a block begun by the token; empty for other tokens.
        /// </summary>
        public static List<TokenKey> GetBlockEndTokens(TokenKey key)
        {
            // Holds at most one entry, since each start maps to a single end.
            List<TokenKey> ends = new List<TokenKey>();
            TokenKey end;
            if (blockEnds.TryGetValue(key, out end))
                ends.Add(end);
            return ends;
        }

        /// <summary>
        /// A line end, in code or inside a '/* */' comment.
        /// </summary>
        public static bool IsLineTerminatorToken(int id)
        {
            return id == (int)TokenKey.LineTerminatorToken || id == (int)TokenKey.MultiLineCommentLineTerminatorToken;
        }

        public static bool IsLineTerminatorToken(TokenKey key)
        {
            return IsLineTerminatorToken((int)key);
        }

        public static bool IsCommentToken(int id)
        {
            // Comment tokens are found by two ranges of TokenKey values rather than a list. The
            // comment keys must stay contiguous in the enum between those bounds, and a new key
            // placed inside a range would count as a comment.
            return (id >= (int)TokenKey.CommentDefaultToken && id <= (int)TokenKey.MultiLineCommentEndToken) ||
                (id >= (int)TokenKey.CommentURLToken && id <= (int)TokenKey.CommentWordToken);
        }

        public static bool IsCommentToken(TokenKey key)
        {
            return IsCommentToken((int)key);
        }

        /// <summary>
        /// Any keyword: the keyword tokens, True and False, the word operators and the other
        /// reserved words.
        /// </summary>
        public static bool IsReservedWordToken(int id)
        {
            // After the three grouped ids this is a linear scan of the keyword table.
            // NativeTypeToken, punctuation and identifiers return false.
            TokenKey key = (TokenKey)id;
            if (key == TokenKey.ReservedWordToken || key == TokenKey.ReservedWordOperatorToken || key == TokenKey.BooleanToken)
                return true;
            foreach (KeyValuePair<TokenKey, string> keyword in keywords)
            {
                if (keyword.Key == key)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The keyword or symbol of a token id ("End Method", ")"); the TokenKey name for the
        /// others.
        /// </summary>
        public static string GetTokenPattern(TokenKey key)
        {
            // The keyword table is searched first, so EndForBlock gives "Next". A token lexed from
            // "Private  Define" or from "Var" still gives "Define".
            foreach (KeyValuePair<TokenKey, string> keyword in keywords)
            {
                if (keyword.Key == key)
                    return keyword.Value;
            }
            string symbol;
            // Tokens in neither table, such as IdentifierToken, return their enum name, which the
            // Token overload takes as its sign to fall back to the token text.
            return punctuation.TryGetValue(key, out symbol) ? symbol : key.ToString();
        }

        /// <summary>
        /// The keyword or symbol of the token's id; the token's own text for the tokens of other
        /// ids (words, names, numbers).
        /// </summary>
        public static string GetTokenPattern(Token token)
        {
            TokenKey key = (TokenKey)token.ID;
            string pattern = GetTokenPattern(key);
            // For an identifier "count" the key lookup gives "IdentifierToken", equal to the name,
            // so "count" is returned; a CloseParenthesisToken gives ")".
            return pattern == key.ToString() ? token.Text : pattern;
        }

        /// <summary>
        /// A part of a type name: a name, a built-in type or a '.'.
        /// </summary>
        public static bool IsValidTypeIdentifierToken(Document document, Token token)
        {
            // '.' lexes as PunctuationToken, an id it shares with ',' and every unmatched
            // character, so the text is compared too. After a '.', a built-in type name such as
            // String lexes as IdentifierToken because of WordRegex's lookbehind, and is accepted
            // either way.
            return token.ID == (int)TokenKey.IdentifierToken || token.ID == (int)TokenKey.NativeTypeToken ||
                (token.ID == (int)TokenKey.PunctuationToken && document.GetTokenText(token) == ".");
        }
    }
}
