using System;

namespace Tvsu.Engine
{
	/// <summary>
	/// Exception raised when a hosted repository fails
	/// </summary>
	public class HostedRepositoryException : System.Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public HostedRepositoryException() : base()
		{
		}

		/// <summary>
		/// Constructor receiving an error message
		/// </summary>
		/// <param name="msg">The error message</param>
		public HostedRepositoryException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Constructor receiving an error message and an exception
		/// </summary>
		/// <param name="msg">The error message</param>
		/// <param name="inner">The innder exception</param>
		public HostedRepositoryException(string msg, Exception inner) : base(msg, inner)
		{
		}
	}
}
