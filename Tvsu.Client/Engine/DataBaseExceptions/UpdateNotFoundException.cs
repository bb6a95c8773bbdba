/*
 * Declares an exception type whose three constructors (empty, message, message with inner
 * exception) just call System.Exception's.
 */
using System;

namespace Tvsu.Engine.DataBaseExceptions
{
    public class UpdateNotFoundException : System.Exception
    {
        public UpdateNotFoundException() { }
        public UpdateNotFoundException(string msg) : base(msg) { }
        public UpdateNotFoundException(string msg, Exception inner) : base(msg, inner) { }
    }
}
