/*
 * Application exception for SOCKS connection failures, with empty, message, and
 * message-plus-inner-exception constructors.
 */
using System;

namespace Telrevex.ConnectionSettings
{
    public class SocksConnectionException : ApplicationException
    {
        public SocksConnectionException()
        {
        }

        public SocksConnectionException(String str)
            : base(str)
        {
        }

        public SocksConnectionException(String str, Exception exc)
            : base(str, exc)
        {
        }
    }
}
