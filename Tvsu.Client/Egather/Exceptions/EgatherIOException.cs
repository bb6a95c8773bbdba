using System;

namespace Tvsu.Egather.Exceptions
{
    /// <summary>
    /// Thrown when there is an issue Reading, writing, or other handling of a File.
    /// </summary>
    public class EgatherIOException : Exception
    {
        public EgatherIOException() : base()
        {
        }

        public EgatherIOException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Wraps the original file error as InnerException, keeping its stack trace available to
        /// callers.
        /// </summary>
        public EgatherIOException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
