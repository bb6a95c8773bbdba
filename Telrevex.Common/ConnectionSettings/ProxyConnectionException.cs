/*
 * Application exception for proxy connection failures, with empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace Telrevex.ConnectionSettings
{
    public class ProxyConnectionException : ApplicationException
    {
        public ProxyConnectionException()
        {
        }

        public ProxyConnectionException(String str)
            : base(str)
        {
        }

        public ProxyConnectionException(String str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
