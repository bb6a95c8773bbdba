/*
 * Defines the exception DirectFileDownloader throws when a WebException reports a trust failure,
 * in place of the original error.
 */
using System;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// Exception for validation problems.
	/// </summary>
	public class CertificateValidationException : Exception
	{
		public CertificateValidationException() : base()
		{
		}
		
		public CertificateValidationException(String msg) : base(msg)
		{
		}

		public CertificateValidationException(String msg, Exception inner) : base(msg, inner)
		{
		}
	}
	
}
