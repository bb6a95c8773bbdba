/*
 * Raised when the user cancels the proxy credential prompt, so callers can tell a cancel apart
 * from a failed login.
 */
using System;

namespace Telrevex.ConnectionSettings
{
	public class ProxyAuthenticationCanceledException : ApplicationException
	{
		public ProxyAuthenticationCanceledException() : base() {
		}
		public ProxyAuthenticationCanceledException(string str) : base(str){
		}
		public ProxyAuthenticationCanceledException(string str, Exception exc) : base(str, exc) {
		}
	}
}
