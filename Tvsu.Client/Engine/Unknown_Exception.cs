/*
 * Declares an exception type with empty, message and message-plus-inner constructors over
 * System.Exception.
 */
using System;

namespace Tvsu.Engine
{
	public class UnknownException : System.Exception
	{
		public UnknownException() {}

		public UnknownException(string msg) : base(msg) {}

		public UnknownException(string msg, System.Exception inner) : base(msg, inner) {} 
	}
}
