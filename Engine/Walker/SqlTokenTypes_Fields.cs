namespace Parser.Walker
{
    /// <summary>
    /// Node types of the parse tree that the engine looks for (clause roots and order keys).
    /// </summary>
    sealed class SqlTokenTypes_Fields
    {
        public const int TT_SELECT_LIST = SqlParserTokenTypes.SELECT_EXPR;
        public const int TT_FROM = SqlParserTokenTypes.FROM_LIST;
        public const int TT_WHERE = SqlParserTokenTypes.WHERE_CONDITION;
        public const int TT_GROUP = SqlParserTokenTypes.GROUP_CONDITION;
        public const int TT_HAVING = SqlParserTokenTypes.HAVING_CONDITION;
        public const int TT_ORDER = SqlParserTokenTypes.ORDER_CONDITION;
        public const int TT_NUM = SqlParserTokenTypes.INTEGER;
        public const int TT_DESC = SqlParserTokenTypes.DESC;
        public const int TT_DISTINCT = SqlParserTokenTypes.DISTINCT;

        private SqlTokenTypes_Fields()
        { }
    }
}
