namespace Tvsu.Environment
{
	#region using directives

	using System.Text;
	using System.Runtime.CompilerServices;
	using System;
	using Microsoft.Win32;
	using System.IO;
	using System.Xml.Serialization;
    using Tvsu.Util.Log;
	using Tvsu.Gur;

	#endregion

	public class Settings
	{
        private static TvsuLogger logger = TvsuLogger.Instance;

		#region Fields

		protected string path;

		/// <summary>
		/// string value.
		/// </summary>
		private static string val = "";

		/// <summary>
		/// string array value.
		/// </summary>
		private static string[] val1;
		#endregion

		#region Properties

        /// <summary>
        /// Represents the path of the file where the user settings are stored.
        /// </summary>
		public static string RegFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\su.reg");

        /// <summary>
        /// Represents the default path of the file where the user settings are stored. (Overwrite the .reg file when applying)
        /// </summary>
        private static string UserSettingsRegFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"usersettings.reg");

		#endregion

		#region Constructor

		/// <summary>
		/// Default constructor.
		/// </summary>
		public Settings ()
		{
			path = "";
		}

		/// <summary>
		/// Constructor will be filled with filenames according to the system language.
		/// </summary>
		/// <param name="filepath">Use the EnvironmentManager class to get the paths.</param>
		public Settings (string filepath)
		{
			path = filepath;
		}

		#endregion

		#region Methods
		/// <summary>
		/// Get registry key using root name
		/// </summary>
		/// <param name="root"></param>
		/// <returns></returns>
		public static RegistryKey getRegistryKey (string root)
		{
			RegistryKey key = null;

			//We find the correct parent key
			switch (root)
			{
				case "HKEY_CLASSES_ROOT":
					key = Registry.ClassesRoot;

					break;
				case "HKEY_CURRENT_USER":
					key = Registry.CurrentUser;

					break;
				case "HKEY_LOCAL_MACHINE":
					key = Registry.LocalMachine;

					break;
				case "HKEY_USERS":
					key = Registry.Users;

					break;
				case "HKEY_CURRENT_CONFIG":
					key = Registry.CurrentConfig;

					break;
			}

			return key;
		}
		
		/// <summary>
		/// Obtains the value of a registry entry.
		/// </summary>
		/// <param name="root">Root of the registry, between these: HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field to get its value.</param>
		/// <remarks>The value of the parameter field will be "" if it is the default value of the route.</remarks>
		/// <returns>The value string of the field or null if we didn't find the route.Throws exceptions when something goes wrong.</returns>
		public static string getRegistryValueSZ (string root, string key, string field)
		{
			val = null;
            bool isRedirectSuccess = false;

			try
			{
				Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    //Read from wow6432node
                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (isRedirectSuccess)
                {
                    byte[] temp = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRING);
                    Wow64.EnableRedirection();

                    if (temp != null)
                    {
                        val = Encoding.Default.GetString(temp).TrimEnd(new char[1]);
                        MatchingTable.GetLevel(root, key, field);
                    }
                    else
                    {
                        isRedirectSuccess = false;

                    }
                }
                else
                {
                    Wow64.EnableRedirection();

                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (isRedirectSuccess)
                    {
                        byte[] temp = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRING);

                        if (temp != null)
                        {
                            val = Encoding.Default.GetString(temp).TrimEnd(new char[1]);
                            MatchingTable.GetLevel(root, key, field);
                            
                        }
                        else
                        {
                            isRedirectSuccess = false;
                        }
                    }
                }

                if (!isRedirectSuccess && root == "HKEY_LOCAL_MACHINE" && key.StartsWith(@"Software\Evritra\System Update\Preferences"))
                {
                    throw new System.Exception("Key not found");
                }

			}
			catch (System.Exception e)
			{
                logger.Fine("getRegistryValueSZ exception occured: " + e.Message);
				throw e;
			}
			return val;
		}

		/// <summary>
		/// Obtains the value of a registry entry.
		/// </summary>
		/// <param name="root">Root of the registry, between these: HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field to get its value.</param>
		/// <remarks>The value of the parameter field will be "", if this is the default value of the route.</remarks>
		/// <returns>The value string array of the field. Throws exceptions when the field doesn't exist or something goes wrong.</returns>
		public static string[] getRegistryValueSZM (string root, string key, string field)
		{
            val1 = null;
            bool isRedirectSuccess = false;

			try
			{
				Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    //Read from wow6432node
                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

                if (isRedirectSuccess)
                {
                    byte[] temp = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRINGARRAY);
                    Wow64.EnableRedirection();
                    if (temp != null)
                    {
                        val = Encoding.Default.GetString(temp);
                        val1 = val.TrimEnd(new char[1]).Split(new char[1]);
                    }

                }
                else
                {
                    Wow64.EnableRedirection();
                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);

                    if (isRedirectSuccess)
                    {
                        byte[] temp = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.STRINGARRAY);
                        if (temp != null)
                        {
                            val = Encoding.Default.GetString(temp);
                            val1 = val.TrimEnd(new char[1]).Split(new char[1]);

                        }
                    }
                }

                if (!isRedirectSuccess)
                {
                    throw new System.Exception("Field doesn't exist");
                }
			}
			catch (System.Exception e)
			{
                logger.Fine("getRegistryValueSZM exception occured: " + e.Message);
				throw e;
			}

			return val1;
		}

		/// <summary>
		/// Obtains the value of a registry entry.
		/// </summary>
		/// <param name="root">Root of the registry, between these: HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field to get its value.</param>
		/// <returns>the int value. Throws exceptions when the key doesn't exist or something goes wrong.</returns>
		public static int getRegistryValueDWord (string root, string key, string field)
		{
			int val = 0;

			bool isRedirectSuccess = false;

			try
			{
				Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    //Read from wow6432node
                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

				if (isRedirectSuccess)
				{
                    try
                    {
    					val = BitConverter.ToInt32(Wow64RegistryKey.QueryRegValue(root, key, field, RegType.INT32), 0);
        				Wow64.EnableRedirection();
                    }
					catch(Exception)
					{
						Wow64.EnableRedirection();
						throw new Exception(" The convert is not exist");
                    }
				}
				else
				{
					Wow64.EnableRedirection();
					isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
					if (isRedirectSuccess)
					{
						try
						{
							val = BitConverter.ToInt32(Wow64RegistryKey.QueryRegValue(root, key, field, RegType.INT32), 0);
						}
						catch(Exception)
						{
							throw new Exception(" The convert is not exist");
						}
					}
				}

				if (!isRedirectSuccess) throw new Exception("Key doesn't exist");
			}
			catch (System.Exception e)
			{
                logger.Fine("getRegistryValueDWord exception occured: " + e.Message);
				throw e;
			}
			return val;
		}
		
		/// <summary>
		/// Changes the value of a registry entry.
		/// </summary>
		/// <param name="root">HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field that it's going to change.</param>
		/// <param name="val">The value of the field that to change.</param>
		public static void setRegistryValueDWord (string root, string key, string field, int val)
		{
			RegistryKey parent = getRegistryKey(root);

			if (parent != null)
			{
				if (parent.OpenSubKey(key) != null)
				{
					//Already exists
					parent.OpenSubKey(key, true).SetValue(field, val);
				}
				else
				{
					parent.CreateSubKey(key);
					parent.OpenSubKey(key, true).SetValue(field, val);
				}

				parent.Close();
			}
		}

		/// <summary>
		/// Obtains the value of a registry entry.
		/// </summary>
		/// <param name="root">Root of the registry, between these: HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field to get its value.</param>
		/// <returns>a byte[] value. Throws exceptions when the field doesn't exist or something goes wrong.</returns>
		public static byte[] getRegistryValueBinary (string root, string key, string field)
		{
			byte[] val = null;

			bool isRedirectSuccess = false;

			try
			{
				Wow64.DisableRedirection();

                if (EnvironmentManager.RegSwitch)
                {
                    //Read from wow6432node
                    isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
                }

				if (isRedirectSuccess)
				{
					val = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.BYTEARRAY);
					Wow64.EnableRedirection();
				}
				else
				{
					Wow64.EnableRedirection();
					isRedirectSuccess = Wow64RegistryKey.OpenRegKey(root, key, field);
					if (isRedirectSuccess)
					{
						val = Wow64RegistryKey.QueryRegValue(root, key, field, RegType.BYTEARRAY);
					}
				}

				if (!isRedirectSuccess) throw new Exception("Field doesn't exist");
			}
			catch (System.Exception e)
			{
                logger.Fine("getRegistryValueBinary exception occured: " + e.Message);
				throw e;
			}
			return val;
		}
		
		/// <summary>
		/// Changes the value of a registry entry.
		/// </summary>
		/// <param name="root">HKEY_CURRENT_USER, HKEY_LOCAL_MACHINE, HKEY_CLASSES_ROOT, HKEY_USERS, HKEY_CURRENT_CONFIG.</param>
		/// <param name="key">The route to look for.</param>
		/// <param name="field">The field that it's going to change.</param>
		/// <param name="val">The value of the field that to change.</param>
		public static void setRegistryValueBinary (string root, string key, string field, byte[] val)
		{
			RegistryKey parent = getRegistryKey(root);

			if (parent != null)
			{
				RegistryKey rk = parent.OpenSubKey(key);

				if (rk != null)
				{
					//Already exists
					//We close it
					if (val == null)
					{
						val = new byte[1];
						val[0] = 0;
					}

					RegistryKey rk1 = parent.OpenSubKey(key, true);

                    if (rk1 != null)
                    {
                        rk1.SetValue(field, val);
                        rk1.Close();
                    }

					rk.Close();
				}
				else
				{
					parent.CreateSubKey(key);

					if (val == null)
					{
						val = new byte[1];
						val[0] = 0;
					}
					
					RegistryKey rk1 = parent.OpenSubKey(key, true);

                    if (rk1 != null)
                    {
                        rk1.SetValue(field, val);
                        rk1.Close();
                    }
				}

				parent.Close();
			}
		}
	

	
		#endregion
	}
}
