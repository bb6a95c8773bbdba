/*
 * Loads and saves the client's settings through the machine-wide registry key, and ranks where
 * each setting came from. LocalRegistrySetting is a single instance created on first use and
 * rooted at HKEY_LOCAL_MACHINE with a Preferences key type. Its ReadRegistry marks every entry as
 * writable and copies the values it finds into the shared Hashtable. The base ReadRegistry of
 * other RegistrySetting objects clears that mark on entries they also supply, and WriteRegistry
 * writes back only entries that are still marked and sit under UserSettings. MatchingTable keeps
 * four static parallel lists, filled by CreateMappingTable; GetLevel ranks a row by its registry
 * location and WriteOrNot reads that rank to decide whether the value may be written.
 */
using System;
using System.Collections;
using System.Management;
using Microsoft.Win32;

namespace Tvsu.Environment
{
	/// <summary>
	/// Summary description for LocalRegistrySettings.
	/// </summary>
	public class LocalRegistrySetting:RegistrySetting
	{
		#region Constructor

		private LocalRegistrySetting(string root, string key,string keytype) : base(root,key,keytype)
		{}

		/// <summary>
		/// Shared single instance. It is created on the first access to Instance and reused
		/// afterwards, so the _saveback marks it holds last across reads and writes.
		/// </summary>
		private static LocalRegistrySetting instance;

		public static LocalRegistrySetting Instance 
		{
			get
			{
				if (instance==null) 
				{
					// Registry.LocalMachine.Name is HKEY_LOCAL_MACHINE. With the key type
					// \Preferences, a UCSettings\General entry resolves to Software\Evritra\System
					// Update\Preferences\UCSettings\General.
					instance = new LocalRegistrySetting(Registry.LocalMachine.Name,@"Software\Evritra\System Update","\\Preferences");
				}
				return instance;
			}
		}

		#endregion
		/// read values from Local machine registry into Local suite
		public override void ReadRegistry(Hashtable settings)
		{
			for (int i=0;i<_settings.Length;i++)
			{
				// Every entry starts out writable here. RegistrySetting.ReadRegistry, run by
				// readers after this one, clears the mark for the names they supply, and that is
				// what stops WriteRegistry from writing those names back.
				_settings[i]._saveback = true;
				// Value does a fresh registry read each time it is used; null means the value was
				// absent or the read threw.
				if (_settings[i].Value!=null) 
				{
					// The Hashtable indexer yields null for a missing key, so absent names are
					// added, and existing names (including ones holding null) are replaced with
					// the local value.
					if (settings[_settings[i]._name]==null)
					{
						settings.Add(_settings[i]._name,_settings[i].Value);
					}
					
					else 
					{
						settings[_settings[i]._name]=_settings[i].Value;
					}
					    

				} 
				else if(_settings[i]._name.ToString()=="User" ||_settings[i]._name.ToString()=="Password" )
				{
					// add new key with admin user
					Registry.LocalMachine.CreateSubKey(_settings[i].KeyPath).SetValue(_settings[i]._name.ToString(),"");

					// The names are compared as enum member names from ToString. After an empty
					// value is created under KeyPath, Value is read again and stored, so the table
					// holds whatever the new key now returns.
					settings[_settings[i]._name]=_settings[i].Value;
				}
				else if("SchedulerRunOn" == _settings[i]._name.ToString() || "SchedulerRunAt" == _settings[i]._name.ToString())
				{
					// A missing RunOn or RunAt falls back to an empty string in the table without
					// touching the registry.
					if (settings[_settings[i]._name]==null)
					{
						settings.Add(_settings[i]._name,"");
					}
					else 
					{
						settings[_settings[i]._name]="";
					}
				}
				else
				{
					// Any other setting missing from the local key ends the loop with an
					// exception, and later entries are neither read nor re-marked in this pass.
					throw new Exception("Read registry "+_settings[i]._name.ToString()+" failed!");
				}

				


			}

						
		}

		/// write all values from Local suite to Local machine registry 
		public override void WriteRegistry(Hashtable settings)
		{
			for (int i=0;i<_settings.Length;i++)
			{ 
				// Skips entries whose name was supplied by a reader that ran after the local read,
				// so a value set at that level is not copied into the local key.
				if (_settings[i]._saveback==false)
				{
					continue;
				}
				// Names that are absent from the table, or null there, are left untouched in the
				// registry.
				if (null == settings[_settings[i]._name])
				{
					continue;
				}
				string strKeyPath = _settings[i].KeyPath;
				// Only UserSettings paths are written. The check is case-sensitive, so UCSettings
				// entries and the root-level LanguageOverride entry never reach the write.
				if (!strKeyPath.Contains("UserSettings"))
				{
					continue;
				}

				// The repository list is skipped: its table value is a string array, while in the
				// registry it is stored as the numbered RepositoryLocation values.
				if (_settings[i]._name==EnviromentSettingName.AryStrLocalRepositories)
				{
					continue;
				}
				// Builds a bracketed full path, such as
				// [HKEY_LOCAL_MACHINE\Software\Evritra\System
				// Update\Preferences\UserSettings\General], for the prefix test below.
				string strLocalPath = "[" + _settings[i]._root + "\\" + _settings[i].KeyPath+"]";
			    Telrevex.Util.RegistryUtilities.REGUTIL_KEYS[] vrgKeys;
			    vrgKeys = new Telrevex.Util.RegistryUtilities.REGUTIL_KEYS[1];

				// Upper-casing makes the match ignore case. Only entries under this one
				// UserSettings tree are handed to RegistryUtilities.WriteRegistryValue, together
				// with the key path, field name and table value.
				if(strLocalPath.ToUpper().Contains("HKEY_LOCAL_MACHINE\\SOFTWARE\\EVRITRA\\SYSTEM UPDATE\\PREFERENCES\\USERSETTINGS"))
				{
					vrgKeys[0] = Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.INI_KEY2_USERSETTINGS;
					Telrevex.Util.RegistryUtilities.WriteRegistryValue(vrgKeys[0], _settings[i].KeyPath, _settings[i]._field, settings[_settings[i]._name]);
				} 
			}
			
	
		}
		
		/// <summary>
		/// Linear search of this instance's entries that returns the first one with the given name,
		/// or null when none matches; RegistrySetting.ReadRegistry checks for null before clearing
		/// _saveback.
		/// </summary>
		public KeySetting GetKeySetting(EnviromentSettingName keyname)
		{
			for (int i=0;i<_settings.Length;i++)
			{
				if (_settings[i]._name == keyname) 
				{
					return _settings[i];
				}
			}
			return null;
		}

	}
	
	/// <summary>
	/// Reads key values from a default or policy registry key into the settings
	/// </summary>
	public class PolicyRegistrySetting:RegistrySetting
	{
		/// <summary>
		/// Adds no behavior. Reading uses the inherited ReadRegistry and the inherited
		/// WriteRegistry does nothing, so these readers only feed the table and clear write-back
		/// marks.
		/// </summary>
		public PolicyRegistrySetting(string root,string key, string keytype):base(root,key,keytype)
		{

		}
	}

	/// <summary>
	/// Holds one row per mapped setting, spread across four static lists that share an index; all
	/// four lists must grow together, which AddItem ensures.
	/// </summary>
	public class MatchingTable 
	{
		private static ArrayList KeyName = new ArrayList();
		private static ArrayList VariableName = new ArrayList();
		private static ArrayList KeyLevel = new ArrayList();
		private static ArrayList KeyPath = new ArrayList();
		/// <summary>
		/// Only forwards to CreateMappingTable. The lists are never cleared, so each call appends
		/// another full copy of the rows, and lookups that stop at the first match only ever see
		/// the first copy.
		/// </summary>
		public static void Table()
		{
			CreateMappingTable();
		}
		
		/// <summary>
		/// Trims every string before storing it. keylevel is stored boxed in an ArrayList and is
		/// parsed back from text by WriteOrNot.
		/// </summary>
		public static void AddItem(string variablename, string keyname, string keypath,  int keylevel) 
		{
			VariableName.Add(variablename.Trim());
			KeyName.Add(keyname.Trim());
			KeyLevel.Add(keylevel);
			KeyPath.Add(keypath.Trim());
		}
		
		/// <summary>
		/// Every row starts at level 0. KeyPath holds a path relative to a base key, which is later
		/// matched against the end of a full key. KeyName holds the registry field name, which can
		/// differ from the variable name; for example, schedulerFrecuency maps to the field
		/// Frequency.
		/// </summary>
		public static void CreateMappingTable()
		{
			// Notify Tab Keys
			AddItem("askBeforeClosing","askBeforeClosing","UserSettings\\General",0);
			
			AddItem("keepInstallerFile","keepInstallerFile","UserSettings\\General",0);
			AddItem("displayInformationScreen","displayInformationScreen","UserSettings\\General",0);
			
			AddItem("displayLicenseNotice","displayLicenseNotice","UserSettings\\General",0);
			AddItem("displayLicenseNoticeSU","displayLicenseNoticeSU","UserSettings\\General",0);

			AddItem("IgnoreRMLicCRCSize","IgnoreRMLicCRCSize","UserSettings\\General",0);
			
			// Adds twenty rows, RepositoryLocation1 through RepositoryLocation20, matching the
			// twenty numbered values that the repository list setting reads.
			for (int i=1;i<=20;i++)
			{
				AddItem("RepositoryLocation"+i,"RepositoryLocation"+i,"UserSettings\\General",0);
			}
			
			// Server Tab Keys
			AddItem("uNCMaxAttempts","uNCMaxAttempts","UserSettings\\General",0);
		
			AddItem("debugEnable","debugEnable","UserSettings\\General",0);

			// Extras Tab Key
			AddItem("extras","ExtrasTab","UserSettings\\General",0);

			AddItem("ignoreLocalLicense","IgnoreLocalLicense","UserSettings\\General",0);

			// Content Mode
			AddItem("ContentMode","ContentMode","UserSettings\\General",0);

			AddItem("notifyInterval","NotifyInterval","UserSettings\\General",0);
			AddItem("declinedOffer","DeclinedOffer","UserSettings\\General",0);
			AddItem("metricsEnabled","MetricsEnabled","UserSettings\\General",0);

			AddItem("user","user","UserSettings\\Connection",0);
			AddItem("password","password","UserSettings\\Connection",0);

			AddItem("cSMaxAttempts","cSMaxAttempts","UserSettings\\Connection",0);

			// Schedulers Tab Keys
			AddItem("schedulerAbility","schedulerAbility","UserSettings\\Scheduler",0);
			AddItem("schedulerLock","schedulerLock","UserSettings\\Scheduler",0);
			
			// Scheduler Setup 
			AddItem("schedulerSearchMode","SearchMode","UserSettings\\Scheduler",0);

			// Notify 
			AddItem("schedulerNotifyOptions","NotifyOptions","UserSettings\\Scheduler",0);
			
			// Scheduler 
			AddItem("schedulerFrecuency","Frequency","UserSettings\\Scheduler",0);
			AddItem("schedulerRunOn","RunOn","UserSettings\\Scheduler",0);
			AddItem("schedulerRunAt","RunAt","UserSettings\\Scheduler",0);
			
			// UcSettings Keys
			
			// Repository
			AddItem("localRepositoryBlockSize","blocksize","UCSettings\\localRepository",0);
			
			// General Keys
			AddItem("disable","disable","UCSettings\\general",0);
			AddItem("activeLanguage","activelanguage","UCSettings\\RunTime",0);
			AddItem("recoveryFlag","recoveryFlag","UCSettings\\general",0);
			AddItem("clientLevel","ClientLevel","UCSettings\\general",0);
			AddItem("contactQuest","contactQuest","UCSettings\\general",0);
			AddItem("helloClientLevel","helloClientLevel","UCSettings\\general",0);

			AddItem("domains","domain","UCSettings\\Connection\\domains",0);
			AddItem("selectionServer","selectionserver","UCSettings\\Connection",0);
			
			// DWL Keys
			AddItem("loggerFileName","filename","UCSettings\\log",0);
			AddItem("loggerLevel","level","UCSettings\\log",0);
			
			// HTTPSSettings - Package Service
			AddItem("hTTPSPackageBlockSize","BlockSize","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageRetryLimit","RetryLimit","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageRetryWaitTime","RetryWaitTime","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageServerName","ServerName","UCSettings\\HTTPSPackageSettings",0);
			AddItem("hTTPSPackageDomains","domains","UCSettings\\HTTPSPackageSettings",0);

			// HTTPSSettings - Hello	
			AddItem("hTTPSHelloBlockSize","blocksize","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloRetryLimit","retrylimit","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloRetryWaitTime","RetryWaitTime","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloMaxRedirects","MaxRedirects","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloServerName","ServerName","UCSettings\\HTTPSHelloSettings",0);
			AddItem("hTTPSHelloDomains","domains","UCSettings\\HTTPSHelloSettings",0);

			// RunTime
			AddItem("invokeStyle","invokeStyle","UCSettings\\Runtime",0);
			AddItem("mTM","mTM","UCSettings\\Runtime",0);
			AddItem("nLSOS","nLSOS","UCSettings\\Runtime",0);
			AddItem("qOS","qOS","UCSettings\\Runtime",0);
			AddItem("nLSOSLang","nLSOSLang","UCSettings\\Runtime",0);
			AddItem("qOSLang","qOSLang","UCSettings\\Runtime",0);
			AddItem("vendor","vendor","UCSettings\\Runtime",0);
			AddItem("helpFileName","helpFileName","UCSettings\\Runtime",0);

               
			AddItem("valid_TimeSpan","valid_TimeSpan","UCSettings\\DeferredPackages",0);
		}
		
		/// <summary>
		/// Trimmed, case-insensitive search of KeyName. When nothing matches, the loop runs out and
		/// the method returns KeyName.Count, one past the last row, so callers must check the
		/// result before indexing.
		/// </summary>
		public int GetIndexOf(string key) 
		{
			int i = 0;
			for (i=0; i<KeyName.Count ;i++)
			{
				if (KeyName[i].ToString().Trim().ToLower() == key.Trim().ToLower())
				{
					break;
				}
			}
			return i;
		}
		
		/// <summary>
		/// Sets the level of the first row whose field name and key suffix match, by testing the
		/// combined, lower-cased root and key against location prefixes in a fixed order. A row
		/// whose location matches none of the prefixes is left unchanged, and the search moves on
		/// to later rows.
		/// </summary>
		public static void GetLevel(string root, string key,string field) 
		{
			// Any exception, such as one from a null argument, is caught and ignored, leaving
			// every level as it was.
			try
			{
				int i = 0;
				for (i=0; i<KeyName.Count ;i++)
				{
					if (KeyName[i].ToString().Trim().ToLower() == field.Trim().ToLower() && key.Trim().ToLower().EndsWith(KeyPath[i].ToString().Trim().ToLower()))
					{
						// Example: root HKEY_LOCAL_MACHINE with key
						// Software\Policies\Evritra\System Update\User
						// Defaults\UserSettings\General gives a string that starts with the first
						// prefix, so the row gets level 6. Because the branches are tested in
						// order, a path that starts with an earlier prefix takes that earlier
						// level.
						string rootKey = (root.ToLower().Trim()+"\\"+key.ToLower().Trim());
						if (rootKey.StartsWith(@"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update".ToLower().Trim())) 
						{
							KeyLevel[i]=6;
							break;

						}
						else if (rootKey.StartsWith(@"HKEY_CURRENT_USER\Software\Policies\Evritra\System Update".ToLower().Trim())) 
						{
							
							KeyLevel[i]=5;
							break;

						}
						else if (rootKey.StartsWith(@"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\System Update\User Defaults".ToLower().Trim())) 
						{
							
							KeyLevel[i]=4;
							break;

						}
						else if (rootKey.StartsWith(@"HKEY_LOCAL_MACHINE\Software\Evritra\System Update".ToLower().Trim())) 
						{
							KeyLevel[i]=3;
							break;

						}
						else if (rootKey.StartsWith(@"HKEY_CURRENT_USER\Software\Evritra\System Update".ToLower().Trim())) 
						{
							KeyLevel[i]=2;
							break;

						}
						else if (rootKey.StartsWith(@"HKEY_LOCAL_MACHINE\Software\Evritra\System Update\User Defaults".ToLower().Trim())) 
						{	
							
							KeyLevel[i]=1;
							break;

						}
					}
					
				}
			} 
			catch (Exception) 
			{
			} 
		}
		
		
		/// <summary>
		/// Finds the first row matching the field name and key suffix, ignoring case, and allows a
		/// write when its level is 3 or lower. Level 0 (never ranked) and levels 1 to 3 give true,
		/// levels 4 to 6 give false, and no matching row also gives false.
		/// </summary>
		public static bool WriteOrNot(string root, string key,string field) 
		{
			
			int i = 0;
			bool isNeedToWrite=false;
			for (i=0; i<KeyName.Count ;i++) 
			{
				if (KeyName[i].ToString().Trim().ToLower() == field.Trim().ToLower() && key.Trim().ToLower().EndsWith(KeyPath[i].ToString().Trim().ToLower())) 
				{
					// The level is stored boxed, so it is turned back into text and parsed as base
					// 10.
					if (Convert.ToInt32(KeyLevel[i].ToString(),10) <= 3) 
					{
						isNeedToWrite=true;
						break;
					}
					else
					{
						isNeedToWrite=false;
						break;
					}
				} 
			}
			return isNeedToWrite;
		}
	}
}
