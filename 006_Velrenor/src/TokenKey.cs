/*
 * Numbers token kinds, from whitespace, punctuation and literals to paired block keywords, string
 * and comment pieces, and preprocessor directive parts.
 */
namespace Velrenor
{
    enum TokenKey
    {
        /// <summary>
        /// EndOfDocument is -1, below every real token, so it can never be mistaken for
        /// WhitespaceToken at zero.
        /// </summary>
        EndOfDocument = -1,
        WhitespaceToken = 0,
        LineTerminatorToken = 1,
        ExitReservedWordToken = 2,
        EqualsToken = 3,
        OpenParenthesisToken = 4,
        CloseParenthesisToken = 5,
        OpenCurlyBraceToken = 6,
        CloseCurlyBraceToken = 7,
        OpenSquareBraceToken = 8,
        CloseSquareBraceToken = 9,
        MethodReservedWordToken = 10,
        FunctionReservedWordToken = 11,
        ClassReservedWordToken = 12,
        StructureReservedWordToken = 13,
        ModuleReservedWordToken = 14,
        NamespaceReservedWordToken = 15,
        EndMethodReservedWordToken = 16,
        EndFunctionReservedWordToken = 17,
        EndClassReservedWordToken = 18,
        EndStructureReservedWordToken = 19,
        EndModuleReservedWordToken = 20,
        EndNamespaceReservedWordToken = 21,
        /// <summary>
        /// Block keywords come as start and end pairs, and the If block adds ElseIfBlock between
        /// its start and end values.
        /// </summary>
        StartWhileBlock = 22,
        EndWhileBlock = 23,
        StartSelectBlock = 24,
        EndSelectBlock = 25,
        StartCaseBlock = 26,
        EndCaseBlock = 27,
        StartIfBlock = 28,
        ElseIfBlock = 29,
        EndIfBlock = 30,
        StartForBlock = 31,
        EndForBlock = 32,
        PunctuationToken = 33,
        NativeTypeToken = 34,
        BooleanToken = 35,
        ReservedWordOperatorToken = 36,
        ReservedWordToken = 37,
        IdentifierToken = 38,
        OperatorToken = 39,
        RealNumberToken = 40,
        IntegerNumberToken = 41,
        HexIntegerNumberToken = 42,
        StringEscapedCharacterToken = 43,
        StringDefaultToken2 = 44,
        StringStartToken = 45,
        StringEndToken = 46,
        StringDefaultToken = 47,
        StringWordToken = 48,
        StringWhitespaceToken = 49,
        CommentDefaultToken = 50,
        CommentStartToken = 51,
        CommentEndToken = 52,
        MultiLineCommentWhitespaceToken = 53,
        MultiLineCommentLineTerminatorToken = 54,
        MultiLineCommentWordToken = 55,
        MultiLineCommentDefaultToken = 56,
        MultiLineCommentStartToken = 57,
        MultiLineCommentEndToken = 58,
        /// <summary>
        /// Values from 59 on are not grouped with related kinds: EndLoopBlock is 60 while the other
        /// block pairs lie between 22 and 32.
        /// </summary>
        StartLoopBlock = 59,
        EndLoopBlock = 60,
        StartMethodReservedWordToken = 61,
        Me = 62,
        InterfaceReservedWordToken = 63,
        EndInterfaceReservedWordToken = 64,
        ImplementsReservedWordToken = 65,
        PropertyReservedWordToken = 66,
        EndPropertyReservedWordToken = 67,
        GetReservedWordToken = 68,
        EndGetReservedWordToken = 69,
        SetReservedWordToken = 70,
        EndSetReservedWordToken = 71,
        CommentURLToken = 72,
        CommentDelimiterToken = 73,
        CommentWhitespaceToken = 74,
        CommentWordToken = 75,
        ByRefParameter = 76,
        ByValParameter = 77,
        OperatorReservedWordToken = 78,
        EndOperatorReservedWordToken = 79,
        RegionPreProcessorDirectiveStartToken = 80,
        EndRegionPreProcessorDirectiveStartToken = 81,
        ConstructorReservedWordToken = 82,
        EndConstructorReservedWordToken = 83,
        PublicReservedWordToken = 84,
        PrivateReservedWordToken = 85,
        VariableDeclarationReservedWordToken = 86,
        /// <summary>
        /// The preprocessor group ends at 90, the highest named value below 255; values 91 to 254
        /// have no name.
        /// </summary>
        PreProcessorDirectiveWhitespaceToken = 87,
        PreProcessorDirectiveWordToken = 88,
        PreProcessorDirectiveDefaultToken = 89,
        PreProcessorDirectiveEndToken = 90,
        /// <summary>
        /// LastTokenValue and Invalid are both 255 (0xff), so they are one and the same enum value:
        /// comparing against either gives the same result, and ToString on 255 may show either
        /// name.
        /// </summary>
        LastTokenValue =255,
        Invalid = 0xff
    }
}
