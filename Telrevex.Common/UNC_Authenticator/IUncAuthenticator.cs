/*
 * Contract to connect to a UNC share by path and disconnect.
 */
using System;
using Telrevex.DataTypes;
using Telrevex.ConnectionSettings;

namespace Telrevex.UNC_Authenticator
{
	public interface IUncAuthenticator
	{
		void Connect(String share);

		void Disconnect();
	}
}
