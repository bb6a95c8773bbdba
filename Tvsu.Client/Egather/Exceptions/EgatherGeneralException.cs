using System;

namespace Tvsu.Egather.Exceptions
{
    /// <summary>
    /// Thrown when there is some unknown issue handling and parsing of an
    ///  egather output that cannot be conclusively identified.
    /// </summary>
    public class EgatherGeneralException : Exception
    {
        public EgatherGeneralException() : base()
        {
        }

        public EgatherGeneralException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// Keeps the underlying failure as InnerException, so callers can still inspect the
        /// original cause.
        /// </summary>
        public EgatherGeneralException(string msg, Exception inner) : base(msg, inner)
        {
        }
    }
}
