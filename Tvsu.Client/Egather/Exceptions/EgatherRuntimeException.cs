using System;

namespace Tvsu.Egather.Exceptions
{
    /// <summary>
    /// Thrown when there is an error handling and parsing of an egather output,
    /// such as improper formatting, null values, etc.
    /// </summary>
    public class EgatherRuntimeException : Exception
    {
        public EgatherRuntimeException() : base()
        {
        }

        public EgatherRuntimeException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Use this when a lower-level parse error caused the failure. The cause stays reachable
        /// through InnerException.
        /// </summary>
        public EgatherRuntimeException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
