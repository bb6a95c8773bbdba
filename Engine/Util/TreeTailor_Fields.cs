namespace Parser.Util
{
	using SqlParserTokenTypes = Parser.Walker.SqlParserTokenTypes;
	
	/// <summary>
	/// Node types of a "table.*" select item and of its table name.
	/// </summary>
	sealed class TreeTailor_Fields
	{
		public const int WILDCARD = SqlParserTokenTypes.TABLE_COLUMNS;
		public const int TABLE_COLUMN = SqlParserTokenTypes.DISPLAY_TABLE;
		
		private TreeTailor_Fields()
		{}
	}
}
