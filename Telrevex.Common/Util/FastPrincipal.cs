using System;
using System.Security.Principal;

namespace Telrevex.Util
{
	/// <summary>
	/// Role checks for a Windows identity.
	/// </summary>
	public class FastPrincipal
	{
		private WindowsPrincipal principal;

		public FastPrincipal(WindowsIdentity identity)
		{
			principal = new WindowsPrincipal(identity);
		}

		public bool IsInRole(WindowsBuiltInRole role)
		{
			return principal.IsInRole(role);
		}
	}
}
