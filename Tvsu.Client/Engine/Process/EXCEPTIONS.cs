/*
 * Declares four exception types for the engine's processes: restart needed, egather failure, hello
 * process failure and mapping interface failure. Each derives directly from Exception, adds no
 * members, and offers the same three constructors: no arguments, a message, or a message with an
 * inner exception.
 */
using System;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Caused when there was a need to restart the system
    /// </summary>
    public class RestartNeededException : Exception
    {
        public RestartNeededException()
        {
        }
        public RestartNeededException(string msg) : base(msg)
        {
        }
        /// <summary>
        /// The inner exception is passed to the base class, so the original cause stays reachable
        /// through InnerException after wrapping.
        /// </summary>
        public RestartNeededException(string msg,Exception inner) : base(msg,inner)
        {
        }
    }

    #region Egather Exceptions
    // Egather excetion
    public class EgatherException : Exception
    {
        public EgatherException()
        {
        }
        public EgatherException(string msg) : base(msg)
        {
        }
        public EgatherException(string msg,Exception inner) : base(msg,inner)
        {
        }
    }
    #endregion

    #region Hello Process Exceptions
    // Hello Process exception
    public class HelloProcessException : Exception
    {
        public HelloProcessException()
        {
        }
        public HelloProcessException(string msg) : base(msg)
        {
        }
        public HelloProcessException(string msg,Exception inner) : base(msg,inner)
        {
        }
    }
    #endregion

    #region Mapping Interface Exception
    // Mapping interface exception
    public class MappingInterfaceException : Exception
    {
        public MappingInterfaceException()
        {
        }
        public MappingInterfaceException(string msg)
            : base(msg)
        {
        }
        public MappingInterfaceException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
    #endregion
}
