using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections;
using Telrevex;
using System.Diagnostics;
using System.Security.Cryptography;
using Telrevex.Util;
using Telrevex.UNC_Authenticator;

namespace Telrevex.Util
{
	#region UNCAccessWithCredentialsClass   comments..

	/// <summary>
	/// UNCAccessWithCredentials
	/// This class will enable you to access UNC paths that require     
	/// authentication. 
	/// 
	/// This class maintains a static list of user credentials by UNC 
	/// server path.
	/// </summary>
	#endregion UNCAccessWithCredentialsclass comments...

	public class UNCAccessWithCredentials
	{
		/// <summary>
		/// Returns the shared static dictionary itself, so changes made through it are seen by
		/// every caller.
		/// </summary>
		public Dictionary<String, Hashtable> DicShareCredential
		{
			get
			{
				return dicShareCredential;
			}
		}
		/// <summary>
		/// Keys are share paths without trailing slashes, such as @"\\server\share". Each value
		/// holds "user" and "password" entries.
		/// </summary>
		static Dictionary<string, Hashtable> dicShareCredential = new Dictionary<string, Hashtable>();

		/// <summary>
		/// Loads saved credentials once per process from HKLM. Each subkey name stores the share
		/// without its leading backslashes and with '*' in place of '\'.
		/// </summary>
		static UNCAccessWithCredentials()
		{
			RegistryKey share = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share");
			if (share != null)
			{
				string[] subkeys = share.GetSubKeyNames();
				foreach (string skey in subkeys)
				{
				    // Example: subkey "server*share" becomes @"\\server\share". Names that produce
				    // an existing key are skipped.
				    string shareKeyName = skey.Replace("*", @"\");
                    shareKeyName = @"\\" + shareKeyName;
                    if (!dicShareCredential.ContainsKey(shareKeyName))
					{
						Hashtable table = new Hashtable();
						RegistryKey rskey = share.OpenSubKey(skey);
						// Entries missing user, password or optionalkey are skipped, and so are
						// entries where any of the three is not a binary value.
						if (rskey != null && rskey.GetValue("user") != null && rskey.GetValue("password") != null && rskey.GetValue("optionalkey") != null)
						{
							// optionalkey is the per-share entropy for DataProtection. It must be
							// the same bytes SaveCredential used when encrypting.
							object obj = rskey.GetValue("optionalkey");
							if (rskey.GetValueKind("user") == RegistryValueKind.Binary &&
								rskey.GetValueKind("password") == RegistryValueKind.Binary &&
								rskey.GetValueKind("optionalkey") == RegistryValueKind.Binary)
							{
								byte[] user = DataProtection.Decrypt((byte[])rskey.GetValue("user"), (byte[])obj);
								byte[] passwod = DataProtection.Decrypt((byte[])rskey.GetValue("password"), (byte[])obj);
								if (user != null && passwod != null)
								{
									// Encoding.Default must match the encoding SaveCredential
									// used, or the decoded text differs from what was saved.
									table.Add("user", Encoding.Default.GetString(user));
									table.Add("password", Encoding.Default.GetString(passwod));
									dicShareCredential.Add(shareKeyName, table);
								}
								else
								{
									// Only optionalkey is removed. On the next load this share is
									// skipped, and the next saved SaveCredential creates a new key
									// and rewrites both values.
									RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share\" + skey, "optionalkey", false);
								}
							}
							rskey.Close();
						}
					}
				}
				share.Close();
			}
		}

		/// <summary>
		/// Trailing backslashes are stripped so the key matches the form SaveCredential stores. The
		/// registry subkey is removed only if the share was present in memory.
		/// </summary>
		public static void DeleteCredential(string share)
		{
			while (share.EndsWith(@"\"))
			{
				share = share.Substring(0, share.Length - 1);
			}
			if (dicShareCredential.ContainsKey(share))
			{
				dicShareCredential.Remove(share);
				while (share.StartsWith(@"\"))
				{
					share = share.Substring(1, share.Length - 1);
				}
				// Builds the same subkey name SaveCredential writes, for example @"\\server\share"
				// gives "server*share".
				string subkey = share.Replace(@"\", "*");
				RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share", subkey, true);
			}
		}
		/// <summary>
		/// The in-memory entry is always replaced, and bSave additionally persists it. An empty or
		/// null user or password is kept in memory but never written to the registry.
		/// </summary>
		public static void SaveCredential(string share, string user, string password, bool bSave)
		{
			while (share.EndsWith(@"\"))
			{
				share = share.Substring(0, share.Length - 1);
			}
			// Only one trailing '/' is removed, and only after all trailing backslashes are gone.
			if (share.EndsWith("/"))
			{
				share = share.Substring(0, share.Length - 1);
			}
			if (dicShareCredential.ContainsKey(share))
			{
				dicShareCredential.Remove(share);
			}
			Hashtable crd = new Hashtable();
			crd.Add("user", user);
			crd.Add("password", password);
			dicShareCredential.Add(share, crd);

			if (bSave == true)
			{
				while (share.StartsWith(@"\"))
				{
					share = share.Substring(1, share.Length - 1);
				}
				string subkey = share.Replace(@"\", "*");
				if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(password))
				{
					// An existing optionalkey is reused so earlier values stay readable. A new
					// 32-byte random key is created only when none exists yet.
					byte[] optionalkey = RegistryUtilities.ReadBinary(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share\" + subkey, "optionalkey");
					if (optionalkey == null)
					{
						RandomNumberGenerator r = RandomNumberGenerator.Create();
						optionalkey = new byte[32];
						r.GetBytes(optionalkey);
						RegistryUtilities.WriteRegistryValueWithType(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share\" + subkey, RegistryUtilities.REGUTIL_KEYS_TYPE.BINRARY, "optionalkey", optionalkey);
					}

					byte[] user_encry = DataProtection.Encrypt(Encoding.Default.GetBytes(crd["user"].ToString()), optionalkey);
					byte[] password_encry = DataProtection.Encrypt(Encoding.Default.GetBytes(crd["password"].ToString()), optionalkey);
					// If either encryption fails, neither user nor password is written.
					if (user_encry != null && password_encry != null)
					{
						RegistryUtilities.WriteRegistryValueWithType(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share\" + subkey, RegistryUtilities.REGUTIL_KEYS_TYPE.BINRARY, "user", user_encry);
						RegistryUtilities.WriteRegistryValueWithType(RegistryUtilities.REGUTIL_KEYS.HKLM, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection\Share\" + subkey, RegistryUtilities.REGUTIL_KEYS_TYPE.BINRARY, "password", password_encry);
					}
				}
			}
		}

		/// <summary>
		/// The share is trimmed the same way as in SaveCredential so the dictionary lookup uses the
		/// same key.
		/// </summary>
		public static bool Connect(string share)
		{
			while (share.EndsWith(@"\"))
			{
				share = share.Substring(0, share.Length - 1);
			}
			if (share.EndsWith("/"))
			{
				share = share.Substring(0, share.Length - 1);
			}

			int iret = 0;
			NetResource MyNetResource = new NetResource();

			MyNetResource.Scope = ResourceScope.GlobalNetwork;
			MyNetResource.ResourceType = ResourceType.Any;
			MyNetResource.DisplayType = ResourceDisplaytype.Share;
			MyNetResource.RemoteName = share;


			// Without saved credentials both values are null, which WNetAddConnection2 treats as
			// the current user's default credentials.
			string password = dicShareCredential.ContainsKey(share) ? dicShareCredential[share]["password"].ToString() : null;
			string user = dicShareCredential.ContainsKey(share) ? dicShareCredential[share]["user"].ToString() : null;

			// The native signature takes password before user. With flags 0 and LocalName left
			// null, the connection is not remembered and no drive letter is mapped.
			iret = WNetAddConnection2(MyNetResource, password, user, 0);
			Trace.WriteLine("EvritraSystemUpdate call WNetAddConnection2 got return code:" + iret);

			if (iret == (int)ERROR_ID.ERROR_SUCCESS)
			{
				return true;
			}
			// Codes meaning the path or network cannot be reached throw. Other failures, such as
			// ERROR_LOGON_FAILURE (1326) or ERROR_ACCESS_DENIED (5), return false.
			if (iret == (int)ERROR_ID.ERROR_INVALID_ADDRESS
				|| iret == (int)ERROR_ID.ERROR_NETWORK_BUSY
				|| iret == (int)ERROR_ID.ERROR_BAD_NET_NAME
				|| iret == (int)ERROR_ID.ERROR_BAD_NETPATH
				|| iret == (int)ERROR_ID.ERROR_NO_NETWORK
				|| iret == (int)ERROR_ID.ERROR_NO_NET_OR_BAD_PATH
				|| iret == (int)ERROR_ID.ERROR_NETWORK_UNREACHABLE
				|| iret == (int)ERROR_ID.ERROR_DEV_NOT_EXIST
				|| iret == (int)ERROR_ID.ERROR_PATH_NOT_FOUND)
			{
				throw new UNCInvalidConnectionException(share);
			}
			return false;
		}

		/// <summary>
		/// Removes the connection for every share in the table, whether or not Connect was called
		/// for it. Failures are not reported to the caller.
		/// </summary>
		public static void Disconnect()
		{
			try
			{
				foreach (KeyValuePair<string, Hashtable> pair in dicShareCredential)
				{
					// A null server name targets the local computer, and ForceCond 2 asks for a
					// forced deletion.
					NetUseDel(null, pair.Key, 2);
				}
			}
			catch (Exception) { }
		}
		#region errorCodes comments..
		#region error codes..

		/// <summary>
		/// Win32 system error codes as returned by WNetAddConnection2. Connect tests only
		/// ERROR_SUCCESS and the unreachable-path group.
		/// </summary>
		public enum ERROR_ID
		{
			ERROR_SUCCESS = 0,
			ERROR_BUSY = 170,
			ERROR_MORE_DATA = 234,
			ERROR_NO_BROWSER_SERVERS_FOUND = 6118,
			ERROR_INVALID_LEVEL = 0x7c,
			ERROR_ACCESS_DENIED = 5,
			ERROR_INVALID_PASSWORD = 86,
			ERROR_INVALID_PARAMETER = 87,//Invalid parameter: 0x80070057 
			ERROR_INVALID_ADDRESS = 487,//URL in non-standard format. 
			ERROR_BAD_DEV_TYPE = 66,
			ERROR_BAD_NET_NAME = 67,//The network name cannot be found. 
			ERROR_NOT_ENOUGH_MEMORY = 8,
			ERROR_NETWORK_BUSY = 54,
			ERROR_BAD_NETPATH = 53,
			ERROR_NO_NETWORK = 1222,
			ERROR_INVALID_HANDLE_STATE = 1609,
			ERROR_EXTENDED_ERROR = 1208,
			ERROR_DEVICE_ALREADY_REMEMBERED = 1202,
			ERROR_NO_NET_OR_BAD_PATH = 1203,
			ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,
			ERROR_NETWORK_UNREACHABLE = 1231,
			ERROR_LOGON_FAILURE = 1326,//Logon failure: unknown user name or bad password. 
			ERROR_DEV_NOT_EXIST = 55,
			ERROR_PATH_NOT_FOUND = 3,
		}
		#endregion error codes..
		#endregion errorCodes comments...
		#region dll..
		/// <summary>
		/// No CharSet is given, so strings here and in NetResource marshal as ANSI. Changing one
		/// requires changing the other to match.
		/// </summary>
		[DllImport("mpr.dll")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern int WNetAddConnection2(NetResource netResource,
			string password, string username, int flags);

		[DllImport("mpr.dll")]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern int WNetCancelConnection2(string name,
			int flags, bool force);

		[StructLayout(LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		internal struct USE_INFO_2
		{
			internal string ui2_local;
			internal string ui2_remote;
			internal string ui2_password;
			internal uint ui2_status;
			internal uint ui2_asg_type;
			internal uint ui2_refcount;
			internal uint ui2_usecount;
			internal string ui2_username;
			internal string ui2_domainname;
		}
		[DllImport("NetApi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern uint NetUseAdd(
		   string UncServerName,
		   uint Level,
		   ref USE_INFO_2 Buf,
		   out uint ParmError
		);

		/// <summary>
		/// Unlike the mpr.dll imports, NetApi32 calls marshal strings as Unicode.
		/// </summary>
		[DllImport("NetApi32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern uint NetUseDel(string UncServerName,
		  string UseName, uint ForceCond);
		#region api enumerators..
		/// <summary>
		/// Specifies the scope of enumeration.
		/// Remarks
		/// The RESOURCE_CONNECTED value represents currently connected resources. The RESOURCE_GLOBALNET value represents all resources on the network. The RESOURCE_REMEMBERED value represents remembered (persistent) connections. For Windows NT/2000: The RESOURCE_RECENT value represents recently used connections.
		/// </summary>
		public enum ResourceScope : int
		{
			/// <summary>
			/// Enumerate currently connected resources.
			/// </summary> 
			Connected = 1,
			/// <summary>
			/// Enumerate all resources on the network.
			/// </summary> 
			GlobalNetwork,
			/// <summary>
			/// Enumerate remembered (persistent) connections.
			/// </summary> 
			Remembered,
			/// <summary>
			/// Enumerate recently used connections.
			/// Windows NT/2000 or later: Enumerate recently used connections.
			/// Windows 95/98: This value is not supported.
			/// </summary> 
			Recent,
			/// <summary>
			/// Enumerate the resources that are in the user's context.
			/// Windows NT/2000/XP: Enumerate the resources that are in the user's context. For example, on a Novell network, these resources could include those in the user's default tree and current context. 
			/// Windows 95/98/ME: This value is not supported. 
			/// </summary> 
			Context
		};

		/// <summary>
		/// Specifies the type of resource to be enumerated.
		/// </summary> 
		/// <REMARKS>
		/// The RESOURCETYPE_ANY value instructs the provider to enumerate all types of resources.
		/// </REMARKS>
		public enum ResourceType : int
		{
			/// <summary>
			/// All resources.
			/// </summary> 
			Any = 0,
			/// <summary>
			/// Disk resources.
			/// </summary> 
			Disk = 1,
			/// <summary>
			/// Print resources.
			/// </summary> 
			Print = 2,
			/// <summary>
			/// Reserved.
			/// Windows NT/2000 or later: Reserved for future use. 
			/// Windows 95/98: Not supported. 
			/// </summary> 
			/// <remarks>Unused; should be ignored</remarks>
			Reserved = 8,
		}
		/// <summary>
		/// Specifies the enumeration scope.
		/// </summary> 
		/// <remarks>
		/// This member is set to NULL when there are no resources to be enumerated.
		/// </remarks>
		public enum ResourceDisplaytype : int
		{
			/// <summary>
			/// The method used to browse resources is unspecified. The dwScope member is the only member that is valid. All other members of the NETRESOURCE structure are set to NULL. 
			/// </summary> 
			Generic = 0x0,
			/// <summary>
			/// The enumeration should include all resources that are considered to be in the network. For example, in the Microsoft Windows NT® networking environment, the domain is considered to be network provider–level container, and its contents are network resources. Typically, this type is used for browsing container resources.
			/// Although the domain is the logical resource that indicates a Windows NT domain type, Windows NT and LAN Manager servers themselves can be contained in a Win32 domain regardless of the domain type. In certain other networking environments, servers can also be contained in a domain of a specific type. 
			/// </summary> 
			Domain = 0x1,
			/// <summary>
			/// The enumeration should include all resources that are contained in the container; for example, all of the servers that are contained in a domain are enumerated in the domain container.
			/// </summary> 
			Server = 0x2,
			/// <summary>
			/// Indicates that a resource is a shared resource of the container.
			/// </summary> 
			Share = 0x3,
			/// <summary>
			/// Indicates that a resource is a file type. 
			/// </summary> 
			File = 0x4,
			/// <summary>
			/// Indicates that a resource is a group type. 
			/// </summary> 
			Group = 0x5,
			/// <summary>
			/// Indicates that a resource is a network type. 
			/// </summary> 
			Network = 0x6,
			/// <summary>
			/// The enumeration should include all root resources. For example, in the Windows NT networking environment, the workgroup is considered to be a root resource. If an application is logged on to the Windows NT network, the enumeration should list the workgroup to which the client computer belongs. 
			/// Additionally, servers and other network resources may be available even if the client is not logged on to a resource that is perceived to be a root container. An application can include resources of this type in enumeration attempts, regardless of the given operating environment.
			/// </summary> 
			Root = 0x7,
			/// <summary>
			/// Indicates that a resource is administrative. Typically, this distinction is only relevant to shares. 
			/// </summary> 
			Shareadmin = 0x8,
			/// <summary>
			/// Indicates that a resource is a directory type for remoting. 
			/// </summary> 
			Directory = 0x9,
			/// <summary>
			/// The enumeration should include tree structures.
			/// </summary> 
			Tree = 0xa,
			/// <summary>
			/// Indicates that a resource is container stuff for remoting. 
			/// </summary> 
			Ndscontainer = 0xb,
		}
		#endregion api enumerators..
		#endregion dll..
		#region class NetResource..

		/// <summary>
		/// This structure is used with the WNetAddConnection2 function to
		/// make a connection to a network resource and can be used with the WNetGetResourceInformation 
		/// function to get information about a network resource.
		/// </summary>
		/// <remarks>
		/// To connect to a network resource with a persistent connection, call the WNetAddConnection or 
		/// WNetAddConnection2 function and set the CONNECT_UPDATE_PROFILE flag.
		/// <v 3.51> When WNetAddConnection or WNetAddConnection2 is called, the function attempts to reconnect the network 
		/// connection. The reconnection can fail if you are connecting to a network resource using alternate credentials 
		/// while a network resource with the same drive letter already exists as a remembered connection. If the 
		/// reconnection fails, the function does not create the new connection and returns ERROR_ACCESS_DENIED. If the attempt 
		/// to reconnect succeeds, the new connection is created and the function returns NO_ERROR. 
		/// </remarks> 
		[StructLayout(LayoutKind.Sequential)]
		public class NetResource
		{
			/// <summary>
			/// Field order mirrors the native NETRESOURCE structure. Because NetResource is a
			/// class, it is passed to WNetAddConnection2 as a pointer.
			/// </summary>
			public ResourceScope Scope;
			public ResourceType ResourceType;
			public ResourceDisplaytype DisplayType;
			public int Usage;
			/// <summary>
			/// Left null by Connect so no local device is redirected.
			/// </summary>
			public string LocalName;
			public string RemoteName;
			public string Comment;
			///<summary>
			/// A pointer to a string or NULL. If lpRemoteName is NULL or points to an empty string, lpProvider member can be used to determine the provider. If both lpProvider and lpRemoteName are NULL or empty, the function returns an error. 
			/// If lpProvider is non NULL or not empty, the function returns
			///  the NO_ERROR value and ignores the lpLocalName and lpRemoteName members. 
			/// </summary>
			/// <remarks>
			/// If this string is unknown, then must be empty or NULL
			/// </remarks>
			public string Provider;
		}
		#endregion class NetResource..
	}

}
