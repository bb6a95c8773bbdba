/*
 * Integer codes for column and item types, used by HeadInfo and MetaData.
 */
namespace Parser.Util
{
	
	sealed class DataType
	{
		public const int UNDEF = - 1;
		public const int NULL = 0;
		public const int INTEGER = 1;
		public const int REAL = 2;
		public const int STRING = 3;
		
		private DataType()
		{}
	}
}
