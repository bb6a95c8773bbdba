/*
 * Static helpers that read, write and delete string values under subkeys of HKEY_LOCAL_MACHINE or
 * HKEY_CURRENT_USER, and test whether a subkey exists. The read and find methods return "" or
 * false on any failure, such as a missing subkey or value. The delete methods do nothing on
 * failure. The write methods create the subkey path when it is missing and let exceptions reach
 * the caller.
 */
using System;
using Microsoft.Win32;

namespace Evritra.TELREVEX.IA.Pub
{
	public class RegistryData
	{
		public RegistryData()
		{
		}
		/// <summary>
		/// A missing subkey or value yields null, and calling on it throws; the catch turns that,
		/// or an access error, into "".
		/// </summary>
		public static string GetRegistryDataHKLM(string name,string dir)
		{
			try
			{
				return Registry.LocalMachine.OpenSubKey(dir,false).GetValue(name).ToString();
			}
			catch
			{
				return "";
			}
		}

		public static string GetRegistryDataHKCU(string name,string dir)
		{
			try
			{
				// The subkey is opened with write access, so a key the user may only read also
				// ends in the catch and returns "".
				return Registry.CurrentUser.OpenSubKey(dir,true).GetValue(name).ToString();
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// CreateSubKey opens or creates every level of the path. There is no try here, so a lack
		/// of rights reaches the caller.
		/// </summary>
		public static void WriteRegistryHKLM(string name,string keyValue,string dir)
		{
			Registry.LocalMachine.CreateSubKey(dir).SetValue(name,keyValue);
		}

		public static void WriteRegistryHKCU(string name,string keyValue,string dir)
		{
			Registry.CurrentUser.CreateSubKey(dir).SetValue(name,keyValue);
		}

		/// <summary>
		/// Only a value whose name matches exactly (a case-sensitive ==) is deleted. A missing key
		/// or any other error is ignored.
		/// </summary>
		public static void DeleteRegistryHKLM(string name,string dir)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(dir,true);
				string [] keys = key.GetValueNames();
				foreach(string v in keys)
				{
					if(v==name)
					{
						key.DeleteValue(name);
					}
				}
			}
			catch(Exception)
			{
			}
		}

		public static void DeleteRegistryHKCU(string name,string dir)
		{
			try
			{
				RegistryKey key = Registry.CurrentUser.OpenSubKey(dir,true);
				string [] keys = key.GetValueNames();
				foreach(string v in keys)
				{
					if(v==name)
					{
						key.DeleteValue(name);
					}
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Every value of the key is removed, but its subkeys and the key itself remain.
		/// </summary>
		public static void DeleteRegistryAllHKLM(string dir)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(dir,true);
				string [] keys = key.GetValueNames();
				foreach(string v in keys)
				{
						key.DeleteValue(v);
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Returns true only when a direct child subkey has exactly this name. A missing dir gives
		/// false.
		/// </summary>
		public static bool FindRegistryKeyHKLM(string name,string dir)
		{
			try
			{
				RegistryKey key = Registry.LocalMachine.OpenSubKey(dir,false);
				string [] keys = key.GetSubKeyNames();
				foreach(string v in keys)
				{
					if(v==name)
					{
						return true;
					}
				}
				return false;
			}
			catch
			{
				return false;
			}
		}
	}
}
