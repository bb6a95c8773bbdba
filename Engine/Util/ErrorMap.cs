namespace Parser.Util
{
	
	using System;
	
	class ErrorMap
	{
		/// <summary>Meta data hase not type information.</summary>
		public static ErrorMap SQL_0013 = new ErrorMap(1, "Unknow data type information");
		
		/// <summary>Column is not a GROUPBY expression.</summary>
		public static ErrorMap SQL_002 = new ErrorMap(2, "Not a GROUP BY expression");
		
		/// <summary>Subquery is too deeply nested.</summary>
		public static ErrorMap SQL_003 = new ErrorMap(3, "Nested too deeply");
		
		/// <summary>Group ID not found.</summary>
		public static ErrorMap SQL_004 = new ErrorMap(4, "Group ID not found");
		
		public static ErrorMap SQL_005 = new ErrorMap(5, "Not all group expression");
		
		/// <summary>Invalidate compare operator.</summary>
		public static ErrorMap SQL_006 = new ErrorMap(6, "Invalidate compare operator");
		
		/// <summary>Invalidate compare operand.</summary>
		public static ErrorMap SQL_007 = new ErrorMap(7, "Invalidate compare operand");
		
		/// <summary>Group function not allowed here</summary>
		public static ErrorMap SQL_008 = new ErrorMap(8, "Group function not allowed here");
		
		/// <summary>Can not connect to the data source</summary>
		public static ErrorMap SQL_001 = new ErrorMap(9, "Can not Connect to  Data Source");
		
		/// <summary>Unknown error</summary>
		public static ErrorMap SQL_999 = new ErrorMap(999, "Unknown Error");
		
		private int error;
		private System.String message;
		
		/// <summary>
		/// Private, so the static fields are the only instances.
		/// </summary>
		private ErrorMap(int errno, System.String message)
		{
			error = errno;
			this.message = message;
		}
		
		public System.String getMessage()
		{
			// No zero padding: SQL_002 prints "SQL_2: Not a GROUP BY expression".
			return "SQL_" + error + ": " + message;
		}
		
		public int getError()
		{
			return error;
		}
		
		/// <summary>
		/// Lowercase name, so this does not override Object.ToString and string formatting does not
		/// call it.
		/// </summary>
		public System.String toString()
		{
			return "SQL_" + error + ": " + message;
		}
	}
}
