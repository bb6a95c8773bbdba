/*
 * Declares an exception type with the usual parameterless, message and message-plus-inner
 * constructors, all forwarding to System.Exception.
 */
using System;

namespace Tvsu.Engine
{
    public class ShutDownException : System.Exception
    {
        public ShutDownException() { }
        public ShutDownException(string msg) : base(msg) { }
        public ShutDownException(string msg, Exception inner) : base(msg, inner) { }
    }
}
