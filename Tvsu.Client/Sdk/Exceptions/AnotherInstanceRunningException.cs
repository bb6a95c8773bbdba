using System;

namespace Tvsu.Sdk.Exceptions
{
	/// <summary>
	/// This exception is thrown whenever other mutex is runwing .
	/// </summary>
	public class AnotherInstanceRunningException : Exception 
	{

		/// <summary>
		/// Creates a new instance of AnotherInstanceRunningException
		/// </summary>	
		public AnotherInstanceRunningException():base()
		{

		}

		/// <summary>
		/// Creates a new instance of AnotherInstanceRunningException
		/// </summary>	
		/// <param name="msg">A message</param>
		public AnotherInstanceRunningException(string msg):base(msg)
		{

		}

		/// <summary>
		/// Creates a new instance of AnotherInstanceRunningException
		/// </summary>	
		/// <param name="msg">A message</param>
		/// <param name="inner">The exception wich provided the error</param>
		public AnotherInstanceRunningException(string msg, Exception inner):base(msg, inner)
		{

		}

		
	}
}
