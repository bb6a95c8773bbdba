using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// This exception should be thrown when an error ocurrs while connecting to the server.
	/// </summary>
	public class ConnectException : Exception
	{
		public ConnectException() : base()
		{
		}
		
		public ConnectException(String msg) : base(msg)
		{
		}

		/// <summary>
		/// Keep the original socket or network error as inner for diagnosis.
		/// </summary>
		public ConnectException(String msg, Exception inner) : base(msg, inner)
		{
		}
	}
}
