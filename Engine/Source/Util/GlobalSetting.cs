/*
 * Holds process-wide settings. The lazily created singleton fixes the application directory and
 * makes it the current directory, which relative file names such as metadata.xml and level.xml
 * depend on. It reads the comparison flag and snapshot count from the first usable of five
 * registry keys. On first request it caches the machine's vendor, model and serial from WMI for
 * use in file names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Management;
using Microsoft.Win32;

namespace Source.Util
{
	/// <summary>
	/// The fields stay empty strings until GetVpd fills them.
	/// </summary>
	class Vpd
	{
		public string vendor;
		public string model;
		public string serial;

		public Vpd()
		{
			vendor = "";
			model = "";
			serial = "";
		}
	}

	/// <summary>
	/// 用于全局特定环境变量
	/// </summary>
	public class GlobalSetting
	{
		private static GlobalSetting instance;
		private string path;
		private ConfigInfo config;
		private Vpd vpd;
		/// <summary>
		/// Null until SetParameter is called.
		/// </summary>
		private string[] parameters;

		private GlobalSetting()
		{
			path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Directory.SetCurrentDirectory(path);
			
			config = GetConfigInfo();
		}

		public static GlobalSetting Instance()
		{
			if (instance == null)
			{
				instance = new GlobalSetting();
			}
			return instance;
		}

		public string GetFullPath(string name)
		{
			// Joins with a backslash and nothing more, so a name of a.dll gives dir\a.dll.
			return path + "\\" + name;
		}

		public string GetVendor()
		{
			GetVpd();
			return vpd.vendor;
		}

		public string GetModel()
		{
			GetVpd();
			return vpd.model;
		}

		public string GetSerial()
		{
			GetVpd();
			return vpd.serial;
		}

		public string GetTimestamp()
		{
			// Uses local time, with two digits of hundredths of a second after the seconds.
			return DateTime.Now.ToString("yyyyMMdd_HHmmssff");
		}

		public int GetSnapCount()
		{
			return config.snapcount;
		}

		public bool EnableCompare()
		{
			return config.comparison;
		}

		public string[] GetParameter()
		{
			return parameters;
		}

		public void SetParameter(string[] args)
		{
			// Copies the array so later changes to the caller's array do not show through.
			string[] temp = new string[args.Length];
			for (int i = 0; i < temp.Length; i++)
			{
				temp[i] = args[i];
			}
			parameters = temp;
		}

		/// <summary>
		/// Returns null, so the next key is tried, when the key is missing, EnableComparison is not
		/// 0 or 1, SnapshotCount is missing, or a value is not an integer and the cast throws. A
		/// count of zero or below becomes 3.
		/// </summary>
		private ConfigInfo ReadConfigInfo(RegistryKey root, string subKeyName)
		{
			RegistryKey key = root.OpenSubKey(subKeyName);
			if (key == null)
			{
				return null;
			}

			ConfigInfo info = new ConfigInfo();

			try
			{
				int flag = (int)key.GetValue("EnableComparison", -1);
				if (flag != 0 && flag != 1)
				{
					return null;
				}
				info.comparison = flag == 0 ? false : true;
				int count = (int)key.GetValue("SnapshotCount", int.MaxValue);
				if (count == int.MaxValue)
				{
					return null;
				}
				info.snapcount = count > 0 ? count : 3;
			}
			catch (Exception)
			{
				return null;
			}
			return info;
		}

		/// <summary>
		/// Keys are tried in order: LocalMachine policy, CurrentUser policy, LocalMachine settings,
		/// CurrentUser settings, then LocalMachine user defaults. The first complete key is used as
		/// a whole, with no merging of values. If none is usable, comparison is on and the count is
		/// 3.
		/// </summary>
		private ConfigInfo GetConfigInfo()
		{
			ConfigInfo info = ReadConfigInfo(Registry.LocalMachine, @"Software\Policies\Evritra\ZalneRia\Inventory Agent\1.0");
			if (info == null)
			{
				info = ReadConfigInfo(Registry.CurrentUser, @"Software\Policies\Evritra\ZalneRia\Inventory Agent\1.0");
			}
			if (info == null)
			{
				info = ReadConfigInfo(Registry.LocalMachine, @"Software\Evritra\ZalneRia\Inventory Agent\1.0");
			}
			if (info == null)
			{
				info = ReadConfigInfo(Registry.CurrentUser, @"Software\Evritra\ZalneRia\Inventory Agent\1.0");
			}
			if (info == null)
			{
				info = ReadConfigInfo(Registry.LocalMachine, @"Software\Evritra\ZalneRia\Inventory Agent\1.0\user defaults");
			}
			if (info == null)
			{
				info = new ConfigInfo();
				info.comparison = true;
				info.snapcount = 3;
			}
			return info;
		}

		/// <summary>
		/// Replaces every character Windows forbids in file names with an underscore, because these
		/// values become part of scan file names.
		/// </summary>
		private string ReplaceIllegalChars(string input)
		{
			if (input == null)
			{
				return "";
			}
			return input.Replace('\\', '_').Replace('/', '_').Replace(':', '_').Replace('*', '_').Replace('?', '_').Replace('"', '_').Replace('<', '_').Replace('>', '_').Replace('|', '_');
		}

		/// <summary>
		/// Queries run only once per process. If WMI returns no rows, the fields stay empty. A
		/// failed property becomes Unknown. When several rows come back, the last row wins. A
		/// serial made only of spaces becomes Unknown; otherwise its spaces are kept.
		/// </summary>
		private void GetVpd()
		{
			if (vpd != null)
			{
				return;
			}
			vpd = new Vpd();

			ManagementObjectSearcher searcher = new ManagementObjectSearcher("select Manufacturer, Model from Win32_ComputerSystem");
			foreach (ManagementObject tmp in searcher.Get())
			{
				try
				{
					object manufacturer = tmp.Properties["Manufacturer"].Value;
					vpd.vendor = manufacturer == null ? "Unknown" : manufacturer.ToString();
					if (vpd.vendor.Length == 0)
					{
						vpd.vendor = "Unknown";
					}
					vpd.vendor = ReplaceIllegalChars(vpd.vendor);
				}
				catch (Exception)
				{
					vpd.vendor = "Unknown";
				}
				try
				{
					object model = tmp.Properties["Model"].Value;
					vpd.model = model == null ? "Unknown" : model.ToString();
					if (vpd.model.Length == 0)
					{
						vpd.model = "Unknown";
					}
					vpd.model = ReplaceIllegalChars(vpd.model);
				}
				catch (Exception)
				{
					vpd.model = "Unknown";
				}
			}

			searcher = new ManagementObjectSearcher("select SerialNumber from Win32_BIOS");
			foreach (ManagementObject tmp in searcher.Get())
			{
				try
				{
					object serial = tmp.Properties["SerialNumber"].Value;
					string temp = serial == null ? "Unknown" : serial.ToString();
					if (temp.Length == 0)
					{
						temp = "Unknown";
					}
					string trimstr = temp.Replace(" ", "");
					if (trimstr.Length == 0)
					{
						temp = "Unknown";
					}
					vpd.serial = temp;
					vpd.serial = ReplaceIllegalChars(vpd.serial);
				}
				catch (Exception)
				{
					vpd.serial = "Unknown";
				}
			}
		}

		/// <summary>
		/// 用于读取IA全局配置信息
		/// </summary>
		public class ConfigInfo
		{
			public bool comparison;
			public int snapcount;
		}
	}
}
