/*
 * Exception raised for SQL and engine errors, carrying an optional numeric code.
 */
using System;

namespace Parser.Relative
{
    [Serializable]
	public class SQLException:System.Exception
	{
		public const int NO_DATA_SOURCE = 1;
		public const int BAD_INSTRUCTION = 2;
		public const int BAD_CONNECTION = 3;

		private int errno;

		public SQLException():base("Unknown SQL error")
		{
		}

		public SQLException(System.String message):base(message)
		{
		}

		public SQLException(System.String message, int err):base(message)
		{
			this.errno = err;
		}

		/// <summary>
		/// Returns 0 when no code was passed, since that is the default of an int field.
		/// </summary>
		public int GetError()
		{
			return errno;
		}
	}
}
