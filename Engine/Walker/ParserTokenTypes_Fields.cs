namespace Parser.Walker
{
    /// <summary>
    /// Token types the select walker tests the select list against.
    /// </summary>
    sealed class ParserTokenTypes_Fields
    {
        public const int STAR = SqlParserTokenTypes.ASTERISK;
        public const int NUM_INT = SqlParserTokenTypes.INTEGER;
        public const int ALL = SqlParserTokenTypes.ALL;
        public const int DISTINCT = SqlParserTokenTypes.DISTINCT;

        private ParserTokenTypes_Fields()
        { }
    }
}
