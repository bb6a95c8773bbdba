/*
 * Declares an exception type offering parameterless, message and message-with-inner constructors
 * that forward to System.Exception.
 */
using System;

namespace Tvsu.Engine
{
    public class UserCancelException : System.Exception
    {
        public UserCancelException() { }
        public UserCancelException(string msg) : base(msg) { }
        public UserCancelException(string msg, Exception inner) : base(msg, inner) { }
    }
}
