/*
 * Raised when a proxy demands credentials that cannot be obtained, because prompting is off or
 * authentication failed.
 */
using System;

namespace Telrevex.ConnectionSettings
{

	public class ProxyAuthenticationException : ApplicationException {

		public ProxyAuthenticationException() : base() {
		}
		
		public ProxyAuthenticationException(string str) : base(str) {
		}
		
		public ProxyAuthenticationException(string str, Exception exc) : base(str, exc) {
		}
	
	}
}
