/*
 * Defines an exception carrying, besides message and cause, an integer Time read and written
 * through a plain property.
 */
using System;

namespace Telrevex.Helpcenter.Quest
{
	/// <summary>
	/// ServiceUnavailableException.
	/// </summary>
	public class ServiceUnavailableException : Exception
	{
		/// <summary>
		/// Stays 0 until Time is set, since no constructor assigns it.
		/// </summary>
		int time;

		public ServiceUnavailableException() : base()
		{
		}

		public ServiceUnavailableException(string message) : base(message)
		{
		}

		public ServiceUnavailableException(string message, Exception cause) : base(message, cause)
		{
		}

		public int Time
		{
			get
			{
				return time;
			}
			set
			{
				this.time = value;
			}
		}
	}
}
