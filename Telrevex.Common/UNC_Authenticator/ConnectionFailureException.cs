/*
 * Declares two exception types that add nothing to Exception beyond the usual three constructors.
 * UNCInvalidConnectionException is thrown by UNCAccessWithCredentials.Connect, with the share name
 * as its message, when WNetAddConnection2 returns one of a listed set of path or network error
 * codes.
 */
using System;

namespace Telrevex.UNC_Authenticator
{
    public class ConnectionFailureException : Exception
    {
        public ConnectionFailureException()
        {
        }

        public ConnectionFailureException(string str)
            : base(str)
        {
        }

        public ConnectionFailureException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }

    public class UNCInvalidConnectionException : Exception
    {
        public UNCInvalidConnectionException()
        {
        }

        public UNCInvalidConnectionException(string str)
            : base(str)
        {
        }

        public UNCInvalidConnectionException(string str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
