/*
 * Declares an exception type with parameterless, message, and message-plus-inner-exception
 * constructors, each simply forwarding to System.Exception's matching constructor.
 */
using System;

namespace Tvsu.Engine.DataBaseExceptions
{
    public class UpdateStatusNotSupportedException : System.Exception
    {
        public UpdateStatusNotSupportedException() { }
        public UpdateStatusNotSupportedException(string msg) : base(msg) { }
        public UpdateStatusNotSupportedException(string msg, Exception inner) : base(msg, inner) { }
    }
}
