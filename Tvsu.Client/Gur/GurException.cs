using System;

namespace Tvsu.Gur
{
    /// <summary>
    /// Class that represents an execption throw by the GUR Module
    /// </summary>
    public class GurException : Exception
    {
        /// <summary>
        /// Parameterless GUR exception constructor; Message falls back to the default text supplied
        /// by System.Exception, and InnerException stays null.
        /// </summary>
        public GurException()
            : base() { }
        /// <summary>
        /// GUR exception constructor
        /// </summary>
        /// <param name="message">Message pass into the exception</param>
        public GurException(String message)
            : base(message) { }
        /// <summary>
        /// GUR exception constructor
        /// </summary>
        /// <param name="message">Message pass into the exception</param>
        /// <param name="cause">Cause of the exception</param>
        public GurException(String message, Exception cause)
            : base(message, cause) { }
    }
}
