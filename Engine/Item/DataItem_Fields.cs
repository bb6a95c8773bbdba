using Parser.Util;

namespace Parser.Item
{
    /// <summary>
    /// Item type codes, also the "type" codes of ITEM in metadata.xml (HEX columns are read as strings).
    /// </summary>
    sealed class DataItem_Fields
    {
        public const int DataItem_TYPE_NULL = DataType.NULL;
        public const int DataItem_TYPE_INT = DataType.INTEGER;
        public const int DataItem_TYPE_FLOAT = DataType.REAL;
        public const int DataItem_TYPE_STRING = DataType.STRING;
        public const int DataItem_TYPE_HEX = 4;

        private DataItem_Fields()
        { }
    }
}
