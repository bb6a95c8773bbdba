/*
 * Defines the exception DirectFileDownloader raises when writing a request body fails, wrapping
 * the caught cause where one is passed.
 */
using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Exception for downloding problems.
	/// </summary>
	public class DownloadException : Exception
	{
		public DownloadException() : base()
		{
		}
		
		public DownloadException(String msg) : base(msg)
		{
		}

		public DownloadException(String msg, Exception inner) : base(msg, inner)
		{
		}
	}
}
