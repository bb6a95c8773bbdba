/*
 * ApplicationException subtype named for a null share name; its three constructors only pass their
 * arguments to the base class.
 */
using System;

namespace Telrevex.UNC_Authenticator
{
    public class NullReferenceShareNameException : System.ApplicationException
    {
        public NullReferenceShareNameException() : base() { }
        public NullReferenceShareNameException(string str) : base(str) { }
        public NullReferenceShareNameException(string str, Exception exc) : base(str, exc) { }
    }
}
