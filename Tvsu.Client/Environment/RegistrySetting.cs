/*
 * Describes each setting as a registry location and reads it into a shared Hashtable keyed by
 * setting name. Every RegistrySetting object owns its own array of KeySetting entries. Its
 * constructor stamps the same root, base key and key type onto all of them, and KeyPath and Value
 * use these to build the location and fetch the value. GetSettings creates readers for several
 * locations and runs them in a fixed order over one table, so a later reader's value replaces an
 * earlier one. Each value found after the local read also blocks write-back through the local
 * singleton that SetSettings uses.
 */
using System;
using System.Collections;
using Microsoft.Win32;

namespace Tvsu.Environment
{
    /// <summary>
    /// This class encapsulates the SystemUpdate environment settings stored into the registry.
    /// </summary>
	public class KeySetting
	{

		/// <summary>
		/// _root and _key start unset, and _keytype starts empty; RegistrySetting's constructor
		/// fills all three before any read.
		/// </summary>
		public string _root;
		public string _key;
		public string _keytype = "";
		public EnviromentSettingName _name;

		/// <summary>
		/// Filled only by AryStrLocalRepositoriesSetting.Value, with the raw numbered repository
		/// values from the most recent read.
		/// </summary>
		public Hashtable hashRepSet = null;
		/// <summary>
		/// On the local singleton's entries, RegistrySetting.ReadRegistry clears this flag and
		/// LocalRegistrySetting.ReadRegistry sets it again; LocalRegistrySetting.WriteRegistry
		/// writes only entries where it is true.
		/// </summary>
		public bool _saveback;

		protected string _subkey;
		public string _field;
		protected bool _isStringArray;
		/// <summary>
		/// When true, KeyPath leaves out the key type, so the entry lives directly under the base
		/// key.
		/// </summary>
		protected bool _isRootKey;
		public KeySetting(EnviromentSettingName name, string subkey, string field, bool isStringArray, bool isRootKey)
		{
			_name=name;
			_subkey=subkey;
			_field=field;
			_isStringArray=isStringArray;
			_isRootKey = isRootKey;
		}

		/// <summary>
		/// Same as the five-argument constructor with isRootKey set to false.
		/// </summary>
		public KeySetting(EnviromentSettingName name, string subkey, string field, bool isStringArray)
		{
			_name=name;
			_subkey=subkey;
			_field=field;
			_isStringArray=isStringArray;
			_isRootKey = false;

		}

		/// <summary>
		/// Example: base key Software\Evritra\System Update, key type \Preferences and subkey
		/// \UCSettings\General give Software\Evritra\System Update\Preferences\UCSettings\General.
		/// A root-key entry with an empty subkey gives just the base key. Policy readers pass an
		/// empty key type, so their paths have no Preferences part.
		/// </summary>
		public string KeyPath
		{
			get
			{
				if (_isRootKey)
				{
					return _key+_subkey;
				} 
				else
				{
					return _key+_keytype+_subkey;
				}
			
			}
		}

		/// <summary>
		/// Reads the field under _root and KeyPath on every access, as a multi-string when
		/// _isStringArray is set. Any exception becomes null, which ReadRegistry treats as not
		/// present.
		/// </summary>
		public virtual object Value
		{
			get
			{
				try 
				{
					if (_isStringArray) 
					{
						return Settings.getRegistryValueSZM(_root, KeyPath, _field);
					}
					return Settings.getRegistryValueSZ(_root, KeyPath, _field);
				}
				catch (Exception) 
				{
					return null;
				}

				
			}
		}
	}

	/// <summary>
	/// Represents the numbered RepositoryLocation values, at most twenty, as one setting whose
	/// value is a string array.
	/// </summary>
	public class AryStrLocalRepositoriesSetting:KeySetting
	{
		public AryStrLocalRepositoriesSetting(EnviromentSettingName name, string subkey, string field, bool isStringArray):base(name,subkey,field,isStringArray){}

		public override object Value
		{
			get
			{
				ArrayList aryList = new ArrayList();
				Hashtable aryTable = new Hashtable();
				// A new table replaces hashRepSet on every read, so it reflects only the latest
				// call.
				hashRepSet = new Hashtable();
									
				int maximumRepository = 20;
				for (int i=1;i<=maximumRepository;i++)
				{
					try
					{
						// Always builds the path with the key type, unlike KeySetting.KeyPath, and
						// appends the number to the field name, for example RepositoryLocation3.
						String strTemp = Settings.getRegistryValueSZ(_root,_key+_keytype+_subkey,_field+i);
					
						if (strTemp != null)
						{
							// The untrimmed value is recorded before any filtering, so hashRepSet
							// keeps empty and duplicate values under their numbers.
							hashRepSet.Add(i, strTemp);
							strTemp = strTemp.Trim();
							// Upper-cased keys drop duplicates regardless of case, while the first
							// spelling seen is kept in order. Example: " C:\Repo ", "c:\repo" and
							// "" yield the single element "C:\Repo".
							if (strTemp.Length > 0 && !aryTable.ContainsKey(strTemp.ToUpper()))
							{
								aryTable.Add(strTemp.ToUpper(), strTemp);
								aryList.Add(strTemp);
							}
						}
					}
					catch (Exception)
					{
						// A failed read skips only that number; later numbers are still tried.
						continue;
					}
				}
				
				// If no value is non-empty, the result is null, which ReadRegistry treats as not
				// present.
				if (aryTable.Count <= 0)
				{
					return null;
				} 
				else
				{
					// aryTable and aryList grow together, so the array is exactly as long as the
					// list.
					string[] aryString = new string[aryTable.Count ];
					aryList.CopyTo(aryString);
					
					return aryString;
					
				}
				

			}
		}
	}
	public class RegistrySetting
	{
		/// <summary>
		/// This is an instance field initializer, so every RegistrySetting object gets fresh
		/// KeySetting objects, and stamping one reader's location never changes another's.
		/// </summary>
		protected KeySetting[] _settings=
			{
				
				new KeySetting(EnviromentSettingName.LocalRepositoryBlockSize,"\\UCSettings\\LocalRepository","BlockSize",false),
				
				new KeySetting(EnviromentSettingName.RecoveryFlag,"\\UCSettings\\General","RecoveryFlag",false),
				new KeySetting(EnviromentSettingName.ClientLevel,"\\UCSettings\\General","ClientLevel",false),
				new KeySetting(EnviromentSettingName.ContactQuest,"\\UCSettings\\General","ContactQuest",false),
				new KeySetting(EnviromentSettingName.Disable,"\\UCSettings\\General","Disable",false),
				new KeySetting(EnviromentSettingName.LanguageOverride,"","LanguageOverride",false, true),
				
				new KeySetting(EnviromentSettingName.Domains,"\\UCSettings\\Connection\\Domains","Domain",true),
				new KeySetting(EnviromentSettingName.SelectionServer,"\\UCSettings\\Connection","SelectionServer",false),
				new KeySetting(EnviromentSettingName.LoggerFileName,"\\UCSettings\\Log","FileName",false),
				new KeySetting(EnviromentSettingName.LoggerLevel,"\\UCSettings\\Log","Level",false),

				new KeySetting(EnviromentSettingName.HTTPSPackageBlockSize,"\\UCSettings\\HTTPSPackageSettings","BlockSize",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageRetryLimit,"\\UCSettings\\HTTPSPackageSettings","RetryLimit",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageRetryWaitTime,"\\UCSettings\\HTTPSPackageSettings","RetryWaitTime",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageServerName,"\\UCSettings\\HTTPSPackageSettings","ServerName",false),
				new KeySetting(EnviromentSettingName.HTTPSPackageDomains,"\\UCSettings\\HTTPSPackageSettings","Domains",true),
				
				new KeySetting(EnviromentSettingName.HTTPSHelloBlockSize,"\\UCSettings\\HTTPSHelloSettings","BlockSize",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloRetryLimit,"\\UCSettings\\HTTPSHelloSettings","RetryLimit",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloRetryWaitTime,"\\UCSettings\\HTTPSHelloSettings","RetryWaitTime",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloServerName,"\\UCSettings\\HTTPSHelloSettings","ServerName",false),
				new KeySetting(EnviromentSettingName.HTTPSHelloDomains,"\\UCSettings\\HTTPSHelloSettings","Domains",true),

				new KeySetting(EnviromentSettingName.InvokeStyle,"\\UCSettings\\RunTime","InvokeStyle",false),
				new KeySetting(EnviromentSettingName.HelpFileName,"\\UCSettings\\RunTime","HelpFileName",false),
				new KeySetting(EnviromentSettingName.MTM,"\\UCSettings\\RunTime","MTM",false),
				new KeySetting(EnviromentSettingName.NLSOS,"\\UCSettings\\RunTime","NLSOS",false),
				new KeySetting(EnviromentSettingName.QOS,"\\UCSettings\\RunTime","QOS",false),
				new KeySetting(EnviromentSettingName.NLSOSLang,"\\UCSettings\\RunTime","NLSOSLang",false),
				new KeySetting(EnviromentSettingName.QOSLang,"\\UCSettings\\RunTime","QOSLang",false),				
				new KeySetting(EnviromentSettingName.ActiveLanguage,"\\UCSettings\\RunTime","ActiveLanguage",false),				
               
				new KeySetting(EnviromentSettingName.Valid_TimeSpan,"\\UCSettings\\DeferredPackages","Valid_TimeSpan",false),

				new KeySetting(EnviromentSettingName.IgnoreRMLicCRCSize,"\\UserSettings\\General","IgnoreRMLicCRCSize",false),
				new KeySetting(EnviromentSettingName.AskBeforeClosing,"\\UserSettings\\General","AskBeforeClosing",false),
				new KeySetting(EnviromentSettingName.KeepInstallerFile,"\\UserSettings\\General","KeepInstallerFile",false),
				new KeySetting(EnviromentSettingName.DisplayInformationScreen,"\\UserSettings\\General","DisplayInformationScreen",false),
				new KeySetting(EnviromentSettingName.DisplayLicenseNotice,"\\UserSettings\\General","DisplayLicenseNotice",false),
				new KeySetting(EnviromentSettingName.DisplayLicenseNoticeSU,"\\UserSettings\\General","DisplayLicenseNoticeSU",false),
				new KeySetting(EnviromentSettingName.UNCMaxAttempts,"\\UserSettings\\General","UNCMaxAttempts",false),
				new KeySetting(EnviromentSettingName.DebugEnable,"\\UserSettings\\General","DebugEnable",false),
				new KeySetting(EnviromentSettingName.NotifyInterval,"\\UserSettings\\General","NotifyInterval",false),
				new AryStrLocalRepositoriesSetting(EnviromentSettingName.AryStrLocalRepositories,"\\UserSettings\\General","RepositoryLocation",false),
				new KeySetting(EnviromentSettingName.User,"\\UserSettings\\Connection","User",false),
				new KeySetting(EnviromentSettingName.Password,"\\UserSettings\\Connection","Password",false),
				new KeySetting(EnviromentSettingName.CSMaxAttempts,"\\UserSettings\\Connection","CSMaxAttempts",false),
				new KeySetting(EnviromentSettingName.SchedulerAbility,"\\UserSettings\\Scheduler","SchedulerAbility",false),
				new KeySetting(EnviromentSettingName.SchedulerLock,"\\UserSettings\\Scheduler","SchedulerLock",false),
				new KeySetting(EnviromentSettingName.SchedulerSearchMode,"\\UserSettings\\Scheduler","SearchMode",false),
				new KeySetting(EnviromentSettingName.SchedulerNotifyOptions,"\\UserSettings\\Scheduler","NotifyOptions",false),
				new KeySetting(EnviromentSettingName.SchedulerFrecuency,"\\UserSettings\\Scheduler","Frequency",false),
				new KeySetting(EnviromentSettingName.SchedulerRunOn,"\\UserSettings\\Scheduler","RunOn",false),
				new KeySetting(EnviromentSettingName.SchedulerRunAt,"\\UserSettings\\Scheduler","RunAt",false),
				new KeySetting(EnviromentSettingName.Extras,"\\UserSettings\\General","ExtrasTab",false),
				new KeySetting(EnviromentSettingName.IgnoreLocalLicense,"\\UserSettings\\General","IgnoreLocalLicense",false),
				new KeySetting(EnviromentSettingName.ContentMode,"\\UserSettings\\General","ContentMode",false),
				new KeySetting(EnviromentSettingName.DeclinedOffer,"\\UserSettings\\General","DeclinedOffer",false),
				new KeySetting(EnviromentSettingName.MetricsEnabled,"\\UserSettings\\General","MetricsEnabled", false),

			};

		/// <summary>
		/// Stamps the root name, base key and key type onto every entry, so KeyPath and Value
		/// resolve under this reader's location.
		/// </summary>
		public RegistrySetting(string root,string key,string keytype)
		{

			for (int i=0;i<_settings.Length;i++) 
			{
				_settings[i]._root=root;
				_settings[i]._key=key;
				_settings[i]._keytype=keytype;
			}

			

		}

		/// get registry values from key into Local suite 
		public virtual void ReadRegistry(Hashtable settings)
		{

			// When an entry is found, its Value is read twice: once to test it and once to store
			// it. A value absent here leaves whatever an earlier reader put in the table.
			for (int i=0;i<_settings.Length;i++)
			{

				if (_settings[i].Value!=null) 
				{
					if (!settings.ContainsKey(_settings[i]._name))
					{
						settings.Add(_settings[i]._name,_settings[i].Value);
					}
						
					else 
					{
						settings[_settings[i]._name]=_settings[i].Value;
					}
					    
					// Touching Instance creates the local singleton if it does not exist yet.
					// Clearing its mark stops LocalRegistrySetting.WriteRegistry from writing back
					// a value that this location supplied. Because
					// LocalRegistrySetting.ReadRegistry sets every mark again, only readers that
					// run after it in GetSettings have a lasting effect.
					KeySetting tKeySetting =LocalRegistrySetting.Instance.GetKeySetting(_settings[i]._name);
					if(tKeySetting!=null)
					{
						tKeySetting._saveback = false;
					}

				}
			 


			}
		
					
		}
		/// write registry values from Local suite into registry
		public virtual void WriteRegistry(Hashtable settings)
		{
		}
		public static void SetSettings(Hashtable settings)
		{

			// Only the local singleton writes; the policy and default locations are only ever
			// read.
			LocalRegistrySetting.Instance.WriteRegistry(settings);			


		}

		/// write to Local suite from the user defaults, local and policy registries,
		/// later registries overriding earlier ones
		public static void GetSettings(Hashtable settings)
		{
			//PolicyRegistrySetting
			(new PolicyRegistrySetting(Registry.LocalMachine.Name,@"Software\Evritra\System Update\User Defaults",@"\Preferences")).ReadRegistry(settings);
			(new PolicyRegistrySetting(Registry.CurrentUser.Name,@"Software\Evritra\System Update",@"\Preferences")).ReadRegistry(settings);

			//Read out the registry settings from the Updater on the local registry 
			LocalRegistrySetting.Instance.ReadRegistry(settings);

			//PolicyRegistrySetting
			(new PolicyRegistrySetting(Registry.LocalMachine.Name,@"Software\Policies\Evritra\System Update\User Defaults","")).ReadRegistry(settings);
			(new PolicyRegistrySetting(Registry.CurrentUser.Name,@"Software\Policies\Evritra\System Update","")).ReadRegistry(settings);
			(new PolicyRegistrySetting(Registry.LocalMachine.Name,@"Software\Policies\Evritra\System Update\","")).ReadRegistry(settings);
			(new PolicyRegistrySetting(Registry.LocalMachine.Name,@"Software\Policies\Evritra\System Update\Preferences","")).ReadRegistry(settings);
		}
	}
}
