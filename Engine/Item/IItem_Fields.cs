using Parser.Util;

namespace Parser.Item
{
    /// <summary>
    /// Item type codes of a data vector.
    /// </summary>
    sealed class IItem_Fields
    {
        public const int NULL = DataType.NULL;
        public const int INT = DataType.INTEGER;
        public const int FLOAT = DataType.REAL;
        public const int STRING = DataType.STRING;

        private IItem_Fields()
        { }
    }
}
