using System;

namespace Parser.Relative
{
    [Serializable]
	public class SQLException:System.Exception
	{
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

		public int GetError()
		{
			return errno;
		}
	}
}
