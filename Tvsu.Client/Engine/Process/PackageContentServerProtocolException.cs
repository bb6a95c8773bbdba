using System;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// Exception raised on package content server protocol errors.
	/// </summary>
	public class PackageContentServerProtocolException : Exception
	{
		public PackageContentServerProtocolException()
		{
		}

		public PackageContentServerProtocolException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Keeps the underlying failure as InnerException so its cause and stack trace are
		/// preserved.
		/// </summary>
		public PackageContentServerProtocolException(string msg, Exception inner) : base(msg, inner)
		{			
		}

	}

}
