/*
 * Holds the update client's configuration and process-wide runtime state behind one lazily created
 * instance. Construction fills a Hashtable from RegistrySetting.GetSettings, then adds entries
 * from a SignatureConfig.xml that passes a trust check and has not expired. Most instance
 * properties read and write that table, and closeEM hands it back to RegistrySetting.SetSettings.
 * Other properties read HKEY_LOCAL_MACHINE values on each access. Static members cache lookups
 * such as the app-data path, the 8.3 short-name setting and offer enablement, and let policy keys
 * override preferences for offers, metrics and the scheduler. A RecoveryFlag registry value
 * decides whether a failed construction throws a reboot exception or a shutdown exception.
 */
using System;
using System.Text;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Management;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Xml;

using Microsoft.Win32;

using Telrevex.Util;
using Telrevex.Util.Log;

using Tvsu.Util;
using Tvsu.Beans;
using System.Collections.Generic;
using Tvsu.Util.Log;
using Evritra.CertificateValidation;
using Telrevex.FileDownloader;

namespace Tvsu.Environment
{
    /// <summary>
    /// Only the private constructor creates an object, and callers reach it through Instance.
    /// Static members run without an instance unless they call Instance themselves, as
    /// IsMetricsEnabled does, in which case the first such call triggers the registry load.
    /// </summary>
    public class EnvironmentManager
    {
        private bool repositorySwitch = false;
        /// <summary>
        /// Assigned by Instance only after a constructor run completes, so it stays null when the
        /// constructor throws.
        /// </summary>
        private static EnvironmentManager instance = null;
        private static TvsuLogger logger = TvsuLogger.Instance;

        #region Registry settings

        private static bool bSaveSession = false;

        /// <summary>
        /// Cache for IsShortnameDisabled. It stays null when neither FileSystem key holds
        /// NtfsDisable8dot3NameCreation, so in that case every call repeats the registry lookup.
        /// </summary>
        private static bool? bShortnameDisalbed = null;

        /// <summary>
        /// Cache for GetAppDataFolder. An empty string means the path has not been computed yet in
        /// this process.
        /// </summary>
        private static String appDataFoler = String.Empty;

        /// <summary>
        /// Cache for GetLocalAppDataFolder, with the same empty-means-unset rule as appDataFoler.
        /// </summary>
        private static String localappDataFoler = String.Empty;
        /// <summary>
        /// The explicit 1 on the first member makes the rest count up, so the members run 1 to 6 in
        /// the listed order, ending with DefaultUserPreferences as 6.
        /// </summary>
        private enum RegLevel
        {
            ComputerPolicies = 1,
            UserPolicies,
            DefaultUserPolicies,
            ComputerPreferences,
            UserPreferences,
            DefaultUserPreferences
        }

        /// <summary>
        /// Tri-state cache for IsOfferEnabled. It is null until the first call decides a value.
        /// Setting it back to null through BOfferEnabled makes the next call evaluate the marker
        /// file, the registry and the subscription file again.
        /// </summary>
        private static bool? bOfferEnabled = null;

        /// <summary>
        /// Process-wide list exposed through UpdatesSignatureFailed. Its setter replaces the list
        /// object itself, so callers holding the old reference keep the old list.
        /// </summary>
        private static List<String> updatesSignatureFailed = new List<string>();

        private static bool bLogoffShutdownProcess = false;

        /// <summary>
        /// Subkey of HKEY_LOCAL_MACHINE read by the product-information properties below on every
        /// access, and written by the LastLaunchedArgs, LastCheckForUpdatesDateTime and counter
        /// setters.
        /// </summary>
        private const string PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";
        /// <summary>
        /// Hive name passed as text to Settings.getRegistryValueSZ when the constructor reads the
        /// recovery flag back.
        /// </summary>
        private const string root = @"HKEY_LOCAL_MACHINE";
        private const string VALUE_DIRECTORY = "InstallationDir";
        private const string VALUE_CLIENTLEVEL = "HelloClientLevel";
        private const string VALUE_VERSION = "Version";
        private const string VALUE_BUILD_DATE = "BuildDate";
        private const string VALUE_BUILD_LEVEL = "BuildLevel";
        private const string VALUE_DEFAULT_LANGUAGE = "DefaultLanguage";
        private const string VALUE_PRODUCT_NAME = "Product Name";
        private const string VALUE_LASTLAUNCHEDARGS = "LastLaunchedArgs";
        private const string REGSTATUS_KEY = @"Software\Evritra\Registration";
        private const string REGSTATUS_VALUE = "RegStatus";
        private const string NEVERREG_KEY = @"Software\Evritra\Registration\TVSU";
        private const string NEVERREG_VALUE = "NeverRegister";
        private const string VALUE_LASTCHECKFORUPDATESDATETIME = "LastCheckForUpdatesDateTime";
        private const string VALUE_NUMBEROFCRITICALPENDING = "NumberOfCriticalPending";
        private const string VALUE_LASTNUMBEROFUPDATESINSTALLED = "LastNumberOfUpdatesInstalled";
        private const string Preferences = @"SOFTWARE\Evritra\System Update\Preferences";
        private const string SYSTEM_VENDOR = @"Software\Evritra\Psadd";
        public const string VALUE_PACKAGE_SIGNATURE = "packageSignature";
        private const string VALUE_EXTRAS = "Extras";
        private const string VALUE_VENDOR = "Vendor";
        private const string UNCSERVER = "UNCServer";
        private string path;
        private Hashtable _settings;
        private string[] level = new string[6];
        private string[] regroot = new string[6];
        private string[] type = new string[6];

        /// <summary>
        /// basic properties
        /// </summary>		
        public static string InstallDirectory
        {
            get
            {
                // Reads the registry on every call, with no caching. OpenSubKey returns null when
                // PRODUCT_KEY is absent, so GetValue then throws NullReferenceException. A missing
                // value returns null, and a non-string value makes the cast throw
                // InvalidCastException.
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_DIRECTORY);
            }
        }
        public static string UncServerProcess
        {
            get
            {
                return UNCSERVER;
            }
        }
        /// <summary>
        /// The getter reads PRODUCT_KEY directly, while the setter only changes the in-memory table
        /// that closeEM persists. A value just set is therefore not returned by the getter in
        /// between.
        /// </summary>
        public string HelloClientLevel
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_CLIENTLEVEL);
            }
            set { _settings[(EnviromentSettingName.HelloClientLevel)] = value; }
        }

        /// <summary>
        /// Version, ProductName, BuildLevel and BuildDate each read one named value under
        /// PRODUCT_KEY, with the same null and cast rules as InstallDirectory.
        /// </summary>
        public static string Version
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_VERSION);
            }
        }
        public static string ProductName
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_PRODUCT_NAME);
            }
        }
        public static string BuildLevel
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_BUILD_LEVEL);
            }
        }
        public static string BuildDate
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_BUILD_DATE);
            }
        }

        /// <summary>
        /// These static flags and update arrays are process-wide. Their properties only get and set
        /// them and never write them to the registry.
        /// </summary>
        private static bool regSwitch = false;

        private static bool packageFromUser = false;

        private static bool bRollbackLicenseDisplay = false;

        private static bool bDefaultUpdate = false;

        private static bool bOOBEUpdate = false;

        private static Tvsu.Beans.Update[] upList = null;

        private static Tvsu.Beans.Update[] ignoredUpdateListNoACPower = null;

        private static Tvsu.Beans.Update offerPackage = null;

        private static bool bEServiceMode = false;

        private static bool bHasRebootDelayed = false;
        /// <summary>
        /// Static even though they are exposed through the instance properties IsLicenseShowed,
        /// IsInstallerExecuted, InstallerName and InstallResultDesc.
        /// </summary>
        private static bool _isLicenseShowed = false;
        private static bool _isInstallerExecuted = false;
        private static string _installerName = string.Empty;
        private static string _installResultDesc = string.Empty;

        /// <summary>
        /// operation mode, either direct run or via UNC server
        /// </summary>		
        public static bool PackageFromUser
        {
            get { return packageFromUser; }
            set { packageFromUser = value; }
        }
        /// <summary>
        /// indication of usage for settings.
        /// </summary>		
        public static bool BRollbackLicenseDisplay
        {
            get { return bRollbackLicenseDisplay; }
            set { bRollbackLicenseDisplay = value; }
        }
        public static bool BDefaultUpdate
        {
            get { return bDefaultUpdate; }
            set { bDefaultUpdate = value; }
        }
        public static bool BOOBEUpdate
        {
            get { return bOOBEUpdate; }
            set { bOOBEUpdate = value; }
        }
        public static bool BEServiceMode
        {
            get { return bEServiceMode; }
            set { bEServiceMode = value; }
        }

        public static bool HasRebootDelayed
        {
            get { return bHasRebootDelayed; }
            set { bHasRebootDelayed = value; }
        }

        public static Tvsu.Beans.Update[] UpdatesToIgnoreDueToNoACPower
        {
            get { return ignoredUpdateListNoACPower; }
            set { ignoredUpdateListNoACPower = value; }
        }

        public static Tvsu.Beans.Update[] UpdatesToInstallForOOBE
        {
            get { return upList; }
            set { upList = value; }
        }

        public static Tvsu.Beans.Update OfferPackage
        {
            get { return offerPackage; }
            set { offerPackage = value; }
        }

        public static bool? BOfferEnabled
        {
            get { return bOfferEnabled; }
            set { bOfferEnabled = value; }
        }

        public static List<String> UpdatesSignatureFailed
        {
            get { return updatesSignatureFailed; }
            set { updatesSignatureFailed = value; }
        }

        public static bool BLogoffShutdownProcess
        {
            get { return bLogoffShutdownProcess; }
            set { bLogoffShutdownProcess = value; }
        }

        public static bool ExportToWmi { get; set; } = false;

        #endregion

        #region Environment section

        /// <summary>
        /// Read from PRODUCT_KEY on each access, unlike LanguageOverride, which comes from the
        /// settings table loaded at construction.
        /// </summary>
        public string DefaultLanguage
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_DEFAULT_LANGUAGE);
            }
        }
        public string LanguageOverride { get { return (string)_settings[(EnviromentSettingName.LanguageOverride)]; } }
        /// <summary>
        /// Stored under PRODUCT_KEY in HKEY_LOCAL_MACHINE. HTTPCustomHeader derives the request
        /// header from the value read back here.
        /// </summary>
        public string LastLaunchedArgs
        {
            get { return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_LASTLAUNCHEDARGS); }
            set { RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, PRODUCT_KEY, VALUE_LASTLAUNCHEDARGS, value); }
        }
        public string LastCheckForUpdatesDateTime
        {
            get
            {
                return (string)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_LASTCHECKFORUPDATESDATETIME);
            }
            set
            {
                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, PRODUCT_KEY, VALUE_LASTCHECKFORUPDATESDATETIME, value);
            }
        }
        public int NumberOfCriticalPending
        {
            get
            {
                String result = (String)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_NUMBEROFCRITICALPENDING);
                int value = 0;
                // A missing or empty value gives 0. Text that is not an integer makes
                // Convert.ToInt32 throw FormatException. LastNumberOfUpdatesInstalled below
                // follows the same rule.
                if (result != null && result.Length > 0)
                {
                    value = Convert.ToInt32(result);
                }
                return value;
            }
            set
            {
                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, PRODUCT_KEY, VALUE_NUMBEROFCRITICALPENDING, value);
            }
        }
        public int LastNumberOfUpdatesInstalled
        {
            get
            {
                String result = (String)Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_LASTNUMBEROFUPDATESINSTALLED);
                int value = 0;
                if (result != null && result.Length > 0)
                {
                    value = Convert.ToInt32(result);
                }
                return value;
            }
            set
            {
                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, PRODUCT_KEY, VALUE_LASTNUMBEROFUPDATESINSTALLED, value);
            }
        }

        /// <summary>
        /// Fixed value. Skin depends on it, so Skin also never varies.
        /// </summary>
        public string Vendor
        {
            get
            {
                return "THINK";
            }
        }

        public string HTTPCustomHeader
        {
            get
            {
                // The launch arguments are lowercased with the invariant culture before matching.
                // For example, "/CM -search R" becomes "/cm -search r", starts with
                // COMMAND_LINE_MODE and yields TVSUWeb/1. Null or blank arguments, a /telrevex
                // prefix, or arguments ending in scheduler yield the same value. Anything else,
                // such as "-search r", yields an empty string.
                string m = LastLaunchedArgs?.ToLower(CultureInfo.InvariantCulture);

                if (m == null || m.Trim().Equals(""))
                {
                    return "TVSUWeb/1";
                }
                else if (m.StartsWith(TELREVEX_MODE))
                {
                    return "TVSUWeb/1";
                }
                else if (m.EndsWith(SCHEDULER_MODE))
                {
                    return "TVSUWeb/1";
                }
                else if (m.StartsWith(COMMAND_LINE_MODE))
                {
                    return "TVSUWeb/1";
                }
                else
                {
                    return "";
                }
            }
        }

        public static bool RegSwitch
        {
            get { return regSwitch; }
            set { regSwitch = value; }
        }

        public static bool SaveSession
        {
            get { return bSaveSession; }
            set { bSaveSession = value; }
        }
        #endregion

        #region private methods
        /// <summary>
        /// get all the subkey's name of the registry key
        /// </summary>		
        private SortedList GetSubKeys(RegistryKey key)
        {
            // Flattens a registry tree into one SortedList of relative paths ending in value
            // names. For a subkey with children, its descendants' paths come first, prefixed with
            // its name, followed by its own values. A leaf subkey contributes only its values, so
            // a subkey with neither values nor children adds nothing. Example: A with value x and
            // child B holding v gives "A\B\v" then "A\x".
            string[] subKeyNames = key.GetSubKeyNames();
            SortedList results = new SortedList();
            for (int i = 0; i < subKeyNames.Length; i++)
            {
                RegistryKey tmpKey = key.OpenSubKey(subKeyNames[i]);
                if (tmpKey.SubKeyCount > 0)
                {
                    SortedList resultSub = new SortedList();
                    resultSub = GetSubKeys(tmpKey);
                    int count = results.Count;
                    for (int j = 0; j < resultSub.Count; j++)
                    {
                        // The integer keys count plus j continue from the current size. Because
                        // SortedList orders by key, entries stay in the order they were added.
                        results.Add(count + j, subKeyNames[i] + @"\" + resultSub.GetByIndex(j)?.ToString());
                    }
                    string[] valueNames = tmpKey.GetValueNames();
                    count = results.Count;
                    for (int j = 0; j < valueNames.Length; j++)
                    {
                        results.Add(count + j, subKeyNames[i] + @"\" + valueNames[j]);
                    }
                }
                else
                {
                    string[] valueNames = tmpKey.GetValueNames();
                    int count = results.Count;
                    for (int j = 0; j < valueNames.Length; j++)
                    {
                        results.Add(count + j, subKeyNames[i] + @"\" + valueNames[j]);
                    }
                }
            }
            return results;
        }
        #endregion

        #region public methods

        /// <summary>
        /// Persists every change made through the table-backed setters by passing the whole table
        /// to RegistrySetting.SetSettings. Values set since construction are not stored anywhere
        /// else.
        /// </summary>
        public void closeEM()
        {
            logger.Logger.Log(Telrevex.Util.Log.Level.CONFIG, "Closing Environment Manager.");
            RegistrySetting.SetSettings(_settings);
        }

        /// <summary>
        /// Rewrites a .reg text file in memory. Inside the section whose header starts with
        /// "[key]", every line starting with a quote and the entry text gets a new quoted value.
        /// All other lines are copied unchanged. Matching is by prefix, so entry Foo also matches a
        /// line for FooBar.
        /// </summary>
        public void RegFileEditor(string regPath, string key, string entry, string val)
        {
            StreamReader sr = new StreamReader(regPath);

            string regLine = "";
            StringBuilder buffer = new StringBuilder();
            int count = 0;
            bool go = true;

            while (go)
            {
                try
                {
                    regLine = sr.ReadLine();
                    // At end of file ReadLine returns null, so StartsWith throws
                    // NullReferenceException, and the catch ends the loop. The same happens if the
                    // file ends inside the target section before a blank line. Lines read up to
                    // then are already buffered.
                    if (regLine.StartsWith("[" + key + "]"))
                    {
                        buffer.Append(regLine + "\n");
                        while (regLine.Equals("") == false)
                        {
                            regLine = sr.ReadLine();
                            if (regLine.StartsWith("\"" + entry))
                            {
                                string[] words = regLine.Split('=');
                                // Keeps the text before the first equals sign and replaces the
                                // rest. For example, "Foo"="0" with val 1 becomes "Foo"="1".
                                buffer.Append(words[0] + "=\"" + val + "\"\n");
                                count++;
                            }
                            else
                            {
                                buffer.Append(regLine + "\n");
                                count++;
                            }
                        }
                        // The blank line that ended the section was already appended inside the
                        // inner loop, so the edited section is followed by two blank lines.
                        buffer.Append("\n");
                        count++;
                    }
                    else
                    {
                        buffer.Append(regLine  + "\n");
                        count++;
                    }
                }
                catch (Exception)
                {
                    go = false;
                }								
            }
            sr.Close();

            // The reader is closed before the same path is opened for writing. The file is
            // rewritten with StreamWriter's default UTF-8 encoding and \n line ends, whatever the
            // input used.
            using (StreamWriter sw = new StreamWriter(regPath))
            {
                sw.Write(buffer);
                sw.Close();
            }
        }

        /// <summary>
        /// Builds the shared data folder under ALLUSERSPROFILE on first use and returns the cached
        /// value afterwards. If that environment variable is null, Path.Combine throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetAppDataFolder()
        {
            // check system variable
            if (!appDataFoler.Equals(string.Empty))
            {
                return appDataFoler;
            }

            // The trailing backslash lets callers append file names by plain concatenation, as
            // IsOfferEnabled does with sessionSE.
            appDataFoler = Path.Combine(System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SystemUpdate\");

            if (!appDataFoler.Equals(string.Empty))
            {
                return appDataFoler;
            }

            appDataFoler = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Evritra\SystemUpdate\");

            return appDataFoler;

        }

        public static string GetLocalAppDataFolder()
        {
            // local variable for this level directory
            if (!localappDataFoler.Equals(string.Empty))
            {
                return localappDataFoler;
            }
            // check system variable
            localappDataFoler = Path.Combine(System.Environment.GetEnvironmentVariable("localappdata"), @"Tvsukernel");
            if (!localappDataFoler.Equals(string.Empty))
            {
                return localappDataFoler;
            }

            localappDataFoler = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), @"Tvsukernel");


            return localappDataFoler;
        }

        /// <summary>
        /// Reads NtfsDisable8dot3NameCreation, first under the policy FileSystem key and then under
        /// the Control FileSystem key. A value whose text is 1 means true, and any other value
        /// means false. It returns null when neither key has the value, and only a non-null answer
        /// is reused by later calls.
        /// </summary>
        public static bool? IsShortnameDisabled()
        {
            if (bShortnameDisalbed != null)
            {
                return bShortnameDisalbed;
            }
            if (null != Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Policies\\Control\\FileSystem") &&
                null != Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Policies\\Control\\FileSystem").GetValue("NtfsDisable8dot3NameCreation"))
            {
                if (Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Policies\\Control\\FileSystem").GetValue("NtfsDisable8dot3NameCreation").ToString() == "1")
                {
                    bShortnameDisalbed = true;
                }
                else
                {
                    bShortnameDisalbed = false;
                }
            }

            // Checked after the policy key, so when both keys hold the value, this one decides the
            // cached result.
            if (null != Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\FileSystem") &&
                null != Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\FileSystem").GetValue("NtfsDisable8dot3NameCreation"))
            {
                if (Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Control\\FileSystem").GetValue("NtfsDisable8dot3NameCreation").ToString() == "1")
                {
                    bShortnameDisalbed = true;
                }
                else
                {
                    bShortnameDisalbed = false;
                }
            }
            return bShortnameDisalbed;
        }

        /// <summary>
        /// Decides once per process whether offers may show, in this order: cached answer, marker
        /// file, policy key, preference key, then the downloaded subscription file. The first
        /// source that gives a decision ends the search, and the result is stored in bOfferEnabled.
        /// </summary>
        public static bool IsOfferEnabled()
        {
            if (bOfferEnabled != null)
            {
                return (bool)bOfferEnabled;
            }

            // Starts as true. Only a missing marker file, an explicit NO in the registry, or a
            // DisplayOffers setting of NO turns it false.
            bOfferEnabled = true;
            if (!File.Exists(@"C:\WINDOWS\CSUP.TXT"))
            {
                // Without the marker file the answer is cached as false, and the registry and
                // download are never consulted.
                bOfferEnabled = false;
                return (bool)bOfferEnabled;
            }

            FileToDownloadBean pBean;
            // On 64-bit Windows the Wow6432Node paths are read, otherwise the plain SOFTWARE
            // paths. In each pair the policy key is checked first, and if it holds OfferEnabled
            // its answer is final, even when the preference key says otherwise.
            if (System.Environment.Is64BitOperatingSystem)
            {
                RegistryKey software64bitUpdatePolicy = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Policies\Evritra\System Update\UserSettings\General");
                if (null != software64bitUpdatePolicy && null != software64bitUpdatePolicy.GetValue("OfferEnabled"))
                {
                    // Comparison is case-insensitive through ToUpper. Any value other than NO,
                    // including an empty one, returns the current value, which is still true here.
                    if (NO == software64bitUpdatePolicy.GetValue("OfferEnabled").ToString().ToUpper())
                    {
                        software64bitUpdatePolicy.Close();
                        bOfferEnabled = false;
                        return (bool)bOfferEnabled;
                    }
                    software64bitUpdatePolicy.Close();
                    return (bool)bOfferEnabled;
                }


                RegistryKey software64bitUpdate = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Evritra\System Update\Preferences\UserSettings\General");
                if (null != software64bitUpdate && null != (software64bitUpdate.GetValue("OfferEnabled")))
                {
                    if (NO == software64bitUpdate.GetValue("OfferEnabled").ToString().ToUpper())
                    {
                        software64bitUpdate.Close();
                        bOfferEnabled = false;
                        return (bool)bOfferEnabled;
                    }
                    software64bitUpdate.Close();
                    return (bool)bOfferEnabled;
                }
            }
            else
            {
                RegistryKey Software32bitUpdatePolicy = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\General");
                if (null != Software32bitUpdatePolicy && null != Software32bitUpdatePolicy.GetValue("OfferEnabled"))
                {
                    if (NO == Software32bitUpdatePolicy.GetValue("OfferEnabled").ToString().ToUpper())
                    {
                        Software32bitUpdatePolicy.Close();
                        bOfferEnabled = false;
                        return (bool)bOfferEnabled;
                    }
                    Software32bitUpdatePolicy.Close();
                    return (bool)bOfferEnabled;
                }

                RegistryKey softwareUpdate = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General");
                if (null != softwareUpdate && null != (softwareUpdate.GetValue("OfferEnabled")))
                {
                    if (NO == softwareUpdate.GetValue("OfferEnabled").ToString().ToUpper())
                    {
                        softwareUpdate.Close();
                        bOfferEnabled = false;
                        return (bool)bOfferEnabled;
                    }
                    softwareUpdate.Close();
                    return (bool)bOfferEnabled;
                }
            }

            // Reached only when neither registry key holds OfferEnabled. Offers then depend on the
            // DisplayOffers setting in the subscription file, saved under the sessionSE folder of
            // the shared data folder.
            pBean = new FileToDownloadBean();
            try
            {
                pBean.ServerPath = "https://downloads.example/systemupdate/systemupdatesubscription.xml";
                pBean.LocalPath = EnvironmentManager.GetAppDataFolder() + "sessionSE\\systemupdatesubscription.xml";

                if (File.Exists(pBean.LocalPath))
                {
                    // Removing the earlier copy first means a failed download leaves no file, so
                    // stale content is never parsed.
                    File.Delete(pBean.LocalPath);
                }

                Tvsu.FileDownloader.GeneralDownloader downloader = new Tvsu.FileDownloader.GeneralDownloader();
                downloader.Download(pBean);
                if (File.Exists(pBean.LocalPath))
                {
                    XmlDocument xDoc = new XmlDocument();
                    // A null resolver keeps XmlDocument from fetching external resources such as a
                    // DTD while loading the downloaded file.
                    xDoc.XmlResolver = null;
                    xDoc.Load(pBean.LocalPath);
                    XmlNode xn = xDoc.DocumentElement.SelectSingleNode("//SystemUpdateSubscription//SettingList//Setting[@key='DisplayOffers']");
                    // Only a Setting element with key DisplayOffers whose trimmed text is NO, in
                    // any case, disables offers. A missing element leaves them enabled.
                    if (null != xn && NO == xn.InnerText.Trim().ToUpper())
                    {
                        bOfferEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
            }
            return (bool)bOfferEnabled;
        }

        /// <summary>
        /// A policy value, when present, decides the answer. Otherwise the MetricsEnabled entry of
        /// the settings table must equal YES exactly; that comparison is case-sensitive. Reaching
        /// the fallback creates Instance if it does not exist yet.
        /// </summary>
        public static bool IsMetricsEnabled()
        {
            bool? isEnabledByPolicy = null;
            isEnabledByPolicy = IsMetricsEnabledByPolicy();
            if (isEnabledByPolicy != null)
            {
                return isEnabledByPolicy == true;
            }
            if (YES == EnvironmentManager.Instance.MetricsEnabled)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads MetricsEnabled only from the plain SOFTWARE\Policies path, with no Wow6432Node
        /// variant. YES in any case gives true, any other value gives false, and a missing key or
        /// value gives null, meaning the policy is silent.
        /// </summary>
        public static bool? IsMetricsEnabledByPolicy()
        {
            bool? metricsEnabled = null;
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\General");
            if (null != key && null != (key.GetValue("MetricsEnabled")))
            {
                if (YES == key.GetValue("MetricsEnabled").ToString().ToUpper())
                {
                    metricsEnabled = true;
                }
                else
                {
                    metricsEnabled = false;
                }
            }

            return metricsEnabled;
        }

        public bool RepositorySwitch
        {
            get { return repositorySwitch; }
            set { repositorySwitch = value; }
        }

        /// <summary>
        /// True only when the preference key, chosen by OS bitness as in IsOfferEnabled, has
        /// DebugMode equal to ON in any case. A missing key or value gives false.
        /// </summary>
        public static bool DebugMode()
        {
            bool debugEnable = false;
            RegistryKey key = null;
            if (System.Environment.Is64BitOperatingSystem == true)
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Evritra\System Update\Preferences\UserSettings\General");
            }
            else
            {
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General");
            }
            if (null != key && null != (key.GetValue("DebugMode")) && "ON" == key.GetValue("DebugMode").ToString().ToUpper())
            {
                debugEnable = true;
            }
            return debugEnable;
        }

        /// <summary>
        /// Check if the scheduler function has been disabled by computer policy
        /// </summary>
        /// <returns></returns>
        private static bool SchedulerDisabledByPolicy()
        {
            if (null != Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\Scheduler") &&
                null != Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\Scheduler").GetValue("SchedulerLock"))
            {
                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\Scheduler").GetValue("SchedulerLock").ToString().ToUpper() == "HIDE")
                {
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// check if server in settings.conf is a network share or not
        /// </summary>		
        private bool IsNetworkShared(string location)
        {
            if (location.Length < 2)
            {
                return false;
            }

            string head = location.Substring(0, 2);

            if (head.Equals(@"\\"))
            {
                return true;
            }

            try
            {
                string hd = Settings.getRegistryValueSZ("HKEY_CURRENT_USER", @"Network\" + head[0], "RemotePath");

                if (hd != null && hd.Length > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// get settings from SignatureConfig.xml in AppData folder
        /// </summary>		
        private void GetSettingsFromPackageSignatureConfig(Hashtable settings)
        {
            var signatureConfig = Path.Combine(GetAppDataFolder(), "SignatureConfig.xml");

            if (File.Exists(signatureConfig))
            {
                var fileValidator = new XMLFileValidator();
                TrustStatus trustStatus = fileValidator.GetTrustStatus(signatureConfig);

                if (trustStatus == TrustStatus.SUCCESS)
                {
                    XmlDocument signatureConfigXml = new XmlDocument();
                    signatureConfigXml.Load(signatureConfig);
                    XmlElement documentElement = signatureConfigXml.DocumentElement;
                    if (documentElement.Attributes.Count > 0 && documentElement.Attributes[0].Name.Equals("validDate"))
                    {
                        // Parsed with en-US rules, so the month comes before the day. Text that
                        // does not parse throws FormatException, which reaches the constructor's
                        // catch block.
                        var validDate = DateTime.Parse(documentElement.Attributes[0].Value, new CultureInfo("en-us"));
                        if (validDate > DateTime.Now)//no exceed validate date
                        {
                            foreach (XmlNode childNode in documentElement.ChildNodes)
                            {
                                // Only Setting elements with exactly two attributes, name first
                                // and value second, are used. Other children are skipped silently.
                                if (childNode.Name.Equals("Setting") && childNode.Attributes.Count == 2 && childNode.Attributes[0].Name.Equals("name") && childNode.Attributes[1].Name.Equals("value"))
                                {
                                    // Hashtable.Add throws ArgumentException when the name is
                                    // already in the table, for example when it was loaded from
                                    // the registry. That exception goes to the constructor's
                                    // recovery handling.
                                    settings.Add(childNode.Attributes[0].InnerText, childNode.Attributes[1].InnerText);
                                }
                            }
                        }
                    }
                }
            }
        }

        public static void Main(string[] a)
        {
        }
        #endregion

        /// <summary>
        /// MatchingTable.Table runs first inside the try block, so a failure there also takes the
        /// recovery path. After loading, the recovery flag is cleared in both the table and the
        /// registry. The catch block turns repeated failures into escalating exceptions.
        /// </summary>
        private EnvironmentManager()
        {
            try
            {
                MatchingTable.Table();
                logger.Logger.Log(Telrevex.Util.Log.Level.CONFIG, "Starting Environment Manager...");

                _settings = new Hashtable();
                RegistrySetting.GetSettings(_settings);
                GetSettingsFromPackageSignatureConfig(_settings);

                RegSwitch = true;
                RecoveryFlag = FALSE;
                RegistryUtilities.WriteRegistryValue(
                    RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                    @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\General",
                    "RecoveryFlag", FALSE);
            }
            catch (Exception ex)
            {
                // First failure: the registry flag is not TRUE, or reading it failed and the local
                // stays FALSE. The flag is set to TRUE and EnvManRebootException is thrown. If
                // construction then fails again while the flag is still TRUE, the flag is cleared
                // and EnvManShutDownException is thrown instead.
                string recoveryFlag = FALSE;
                try
                {
                    recoveryFlag = Settings.getRegistryValueSZ(
                        root,
                        @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\General",
                        "RecoveryFlag");
                }
                catch (Exception _ex)
                {
                    logger.Severe("Recovery Flag doesn not exist!!!\n" + _ex.Message);
                }

                if (recoveryFlag.Equals(TRUE))
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.SEVERE, ex.Message);
                    RegistryUtilities.WriteRegistryValue(
                        RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\General",
                        "RecoveryFlag", FALSE);
                    RecoveryFlag = FALSE;
                    throw new EnvManShutDownException("Error loading properties from Windows Registry.");
                }
                else
                {
                    logger.Logger.Log(Telrevex.Util.Log.Level.SEVERE, ex.Message);

                    RecoveryFlag = TRUE;
                    RegistryUtilities.WriteRegistryValue(
                        RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
                        @"SOFTWARE\Evritra\System Update\Preferences\UCSettings\General",
                        "RecoveryFlag", TRUE);

                    throw new EnvManRebootException("Error loading properties from Windows Registry.");
                }
            }

            // Runs only after a successful load. It removes the ApplicabilityRulesTrace.txt log
            // left from an earlier run, so each process starts that trace empty.
            if (File.Exists(Path.Combine(GetAppDataFolder(), @"logs\ApplicabilityRulesTrace.txt")))
            {
                FileInfo file = new FileInfo(Path.Combine(GetAppDataFolder(), @"logs\ApplicabilityRulesTrace.txt"));
                file.Delete();
                logger.Info("File " + Path.Combine(GetAppDataFolder() + @"\logs\ApplicabilityRulesTrace.txt has been deleted."));
            }

            RecoveryFlag = FALSE;
        }

        #region properties
        /// <summary>
        /// Created lazily on first access. Because a constructor exception skips the assignment,
        /// the next access runs the whole construction and recovery logic again.
        /// </summary>
        public static EnvironmentManager Instance
        {
            get
            {
                logger.Finest("Getting an Environment Manager instace.");

                if (instance == null)
                {
                    instance = new EnvironmentManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// With both registration keys present, the result is true only when RegStatus is not 1 and
        /// NeverRegister is 0. A missing value defaults to -1, so a missing RegStatus counts as not
        /// registered, and a missing NeverRegister gives false. A missing key, or a value that is
        /// not a DWORD and fails the int cast, gives true.
        /// </summary>
        public bool RegistrationBillboard
        {
            get
            {
                try
                {
                    RegistryKey keyStatus = Registry.LocalMachine.OpenSubKey(REGSTATUS_KEY);
                    RegistryKey keyNever = Registry.LocalMachine.OpenSubKey(NEVERREG_KEY);
                    if (keyStatus != null && keyNever != null)
                    {
                        return (int)keyStatus.GetValue(REGSTATUS_VALUE, -1) != 1
                            && (int)keyNever.GetValue(NEVERREG_VALUE, -1) == 0;
                    }
                    else
                    {
                        return true;
                    }
                }
                catch
                {
                    return true;
                }
            }
        }

        public string LiveFeed
        {
            get
            {
                String result = (String)_settings[(EnviromentSettingName.LiveFeed)];

                if (result.ToLower().StartsWith("http") && !result.ToLower().StartsWith("https"))
                {
                    result = "https" + result.Substring(result.ToLower().IndexOf("http") + 4);
                }

                return result;
            }
            set { _settings[(EnviromentSettingName.LiveFeed)] = value; }
        }
        public string LocalRepositoryBlockSize
        {
            get { return (String)_settings[(EnviromentSettingName.LocalRepositoryBlockSize)]; }
            set { _settings[(EnviromentSettingName.LocalRepositoryBlockSize)] = value; }
        }
        public string RecoveryFlag
        {
            get { return (String)_settings[(EnviromentSettingName.RecoveryFlag)]; }
            set { _settings[(EnviromentSettingName.RecoveryFlag)] = value; }
        }
        public string ClientLevel
        {
            get { return (String)_settings[(EnviromentSettingName.ClientLevel)]; }
            set { _settings[(EnviromentSettingName.ClientLevel)] = value; }
        }
        public string ContactQuest
        {
            get { return (String)_settings[(EnviromentSettingName.ContactQuest)]; }
            set { _settings[(EnviromentSettingName.ContactQuest)] = value; }
        }
        public string Disable
        {
            get { return (String)_settings[(EnviromentSettingName.Disable)]; }
            set { _settings[(EnviromentSettingName.Disable)] = value; }
        }
        public string[] Domains
        {
            get { return (String[])_settings[(EnviromentSettingName.Domains)]; }
            set { _settings[(EnviromentSettingName.Domains)] = value; }
        }
        public string SelectionServer
        {
            get
            {
                String serServerUrl = (String)_settings[(EnviromentSettingName.SelectionServer)];
                if (serServerUrl.ToLower().StartsWith("http") && !serServerUrl.ToLower().StartsWith("https"))
                {
                    serServerUrl = "https" + serServerUrl.Substring(serServerUrl.ToLower().IndexOf("http") + 4);
                }

                return serServerUrl;
            }
            set { _settings[(EnviromentSettingName.SelectionServer)] = value; }
        }

        public string LoggerFileName
        {
            get { return (String)_settings[(EnviromentSettingName.LoggerFileName)]; }
            set { _settings[(EnviromentSettingName.LoggerFileName)] = value; }
        }
        public string LoggerLevel
        {
            get { return (String)_settings[(EnviromentSettingName.LoggerLevel)]; }
            set { _settings[(EnviromentSettingName.LoggerLevel)] = value; }
        }
        public string HTTPSPackageBlockSize
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSPackageBlockSize)]; }
            set { _settings[(EnviromentSettingName.HTTPSPackageBlockSize)] = value; }
        }
        public string HTTPSPackageRetryLimit
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSPackageRetryLimit)]; }
            set { _settings[(EnviromentSettingName.HTTPSPackageRetryLimit)] = value; }
        }
        public string HTTPSPackageRetryWaitTime
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSPackageRetryWaitTime)]; }
            set { _settings[(EnviromentSettingName.HTTPSPackageRetryWaitTime)] = value; }
        }
        public string HTTPSPackageServerName
        {
            get
            {
                String httpsServerUrl = (String)_settings[(EnviromentSettingName.HTTPSPackageServerName)];
                if (httpsServerUrl.ToLower().StartsWith("http") && !httpsServerUrl.ToLower().StartsWith("https"))
                {
                    httpsServerUrl = "https" + httpsServerUrl.Substring(httpsServerUrl.ToLower().IndexOf("http") + 4);
                }

                return httpsServerUrl;
            }
            set { _settings[(EnviromentSettingName.HTTPSPackageServerName)] = value; }
        }
        public string[] HTTPSPackageDomains
        {
            get { return (String[])_settings[(EnviromentSettingName.HTTPSPackageDomains)]; }
            set { _settings[(EnviromentSettingName.HTTPSPackageDomains)] = value; }
        }
        public string HTTPSHelloBlockSize
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSHelloBlockSize)]; }
            set { _settings[(EnviromentSettingName.HTTPSHelloBlockSize)] = value; }
        }
        public string HTTPSHelloRetryLimit
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSHelloRetryLimit)]; }
            set { _settings[(EnviromentSettingName.HTTPSHelloRetryLimit)] = value; }
        }
        public string HTTPSHelloRetryWaitTime
        {
            get { return (String)_settings[(EnviromentSettingName.HTTPSHelloRetryWaitTime)]; }
            set { _settings[(EnviromentSettingName.HTTPSHelloRetryWaitTime)] = value; }
        }
        public string HTTPSHelloServerName
        {
            get
            {
                String httpsServerUrl = (String)_settings[(EnviromentSettingName.HTTPSHelloServerName)];
                if (httpsServerUrl.ToLower().StartsWith("http") && !httpsServerUrl.ToLower().StartsWith("https"))
                {
                    httpsServerUrl = "https" + httpsServerUrl.Substring(httpsServerUrl.ToLower().IndexOf("http") + 4);
                }
                if (!httpsServerUrl.EndsWith("/") && !httpsServerUrl.EndsWith(@"\"))
                    httpsServerUrl += "/";
                return httpsServerUrl;
            }
            set { _settings[(EnviromentSettingName.HTTPSHelloServerName)] = value; }
        }
        public string[] HTTPSHelloDomains
        {
            get { return (String[])_settings[(EnviromentSettingName.HTTPSHelloDomains)]; }
            set { _settings[(EnviromentSettingName.HTTPSHelloDomains)] = value; }
        }
        public string InvokeStyle
        {
            get { return (String)_settings[(EnviromentSettingName.InvokeStyle)]; }
            set { _settings[(EnviromentSettingName.InvokeStyle)] = value; }
        }
        public string Skin
        {
            get
            {
                // Since Vendor always returns THINK, this always yields THINK. The EVRITRA branch
                // only matters if Vendor changes.
                String skin = Vendor;
                if (skin != "THINK" && skin != "EVRITRA")
                {
                    skin = "THINK";
                }
                return skin;
            }
        }
        public string MTM
        {
            get { return (String)_settings[(EnviromentSettingName.MTM)]; }
            set { _settings[(EnviromentSettingName.MTM)] = value; }
        }
        /// <summary>
        /// An auto-property outside the settings table, so closeEM does not persist it and it
        /// starts empty in every process.
        /// </summary>
        public string SerialNumber { get; set; }
        public string NLSOS
        {
            get { return (String)_settings[(EnviromentSettingName.NLSOS)]; }
            set { _settings[(EnviromentSettingName.NLSOS)] = value; }
        }
        public string NLSOSNLang
        {
            get { return (String)_settings[(EnviromentSettingName.NLSOSNLang)]; }
            set { _settings[(EnviromentSettingName.NLSOSNLang)] = value; }
        }
        public string QOS
        {
            get { return (String)_settings[(EnviromentSettingName.QOS)]; }
            set { _settings[(EnviromentSettingName.QOS)] = value; }
        }
        public string NLSOSLang
        {
            get { return (String)_settings[(EnviromentSettingName.NLSOSLang)]; }
            set { _settings[(EnviromentSettingName.NLSOSLang)] = value; }
        }
        public string QOSLang
        {
            get { return (String)_settings[(EnviromentSettingName.QOSLang)]; }
            set { _settings[(EnviromentSettingName.QOSLang)] = value; }
        }
        public string HelpFileName
        {
            get { return (String)_settings[(EnviromentSettingName.HelpFileName)]; }
            set { _settings[(EnviromentSettingName.HelpFileName)] = value; }
        }
        public string Valid_TimeSpan
        {
            get { return (String)_settings[(EnviromentSettingName.Valid_TimeSpan)]; }
            set { _settings[(EnviromentSettingName.Valid_TimeSpan)] = value; }
        }
        public string ActiveLanguage
        {
            get { return (String)_settings[(EnviromentSettingName.ActiveLanguage)]; }
            set { _settings[(EnviromentSettingName.ActiveLanguage)] = value; }
        }
        public string AskBeforeClosing
        {
            get { return (String)_settings[(EnviromentSettingName.AskBeforeClosing)]; }
            set { _settings[(EnviromentSettingName.AskBeforeClosing)] = value; }
        }
        public string KeepInstallerFile
        {
            get { return (String)_settings[(EnviromentSettingName.KeepInstallerFile)]; }
            set { _settings[(EnviromentSettingName.KeepInstallerFile)] = value; }
        }
        public string[] AryStrLocalRepositories
        {
            get { return (String[])_settings[(EnviromentSettingName.AryStrLocalRepositories)]; }
            set { _settings[(EnviromentSettingName.AryStrLocalRepositories)] = value; }
        }
        public string NetworkShareFolder
        {
            get
            {
                // Returns the first configured local repository that IsNetworkShared accepts, or
                // null when none does. A missing repository array makes the foreach throw
                // NullReferenceException. Assignments are ignored.
                foreach (string sShareUnc in AryStrLocalRepositories)
                {
                    if (IsNetworkShared(sShareUnc))
                    {
                        return sShareUnc;
                    }

                }

                return null;
            }
            set { }
        }
        public string DisplayInformationScreen
        {
            get { return (String)_settings[(EnviromentSettingName.DisplayInformationScreen)]; }
            set { _settings[(EnviromentSettingName.DisplayInformationScreen)] = value; }
        }
        public string DisplayLicenseNotice
        {
            get { return (String)_settings[(EnviromentSettingName.DisplayLicenseNotice)]; }
            set { _settings[(EnviromentSettingName.DisplayLicenseNotice)] = value; }
        }
        public string DisplayLicenseNoticeSU
        {
            get { return (String)_settings[(EnviromentSettingName.DisplayLicenseNoticeSU)]; }
            set { _settings[(EnviromentSettingName.DisplayLicenseNoticeSU)] = value; }
        }
        public bool IgnoreRMLicCRCSize
        {
            // The getter compares the stored text, in any case, with NO, so a stored NO reads as
            // true. The setter stores YES for true and NO for false.
            get { return ((String)_settings[(EnviromentSettingName.IgnoreRMLicCRCSize)]).ToUpper().Equals(NO); }
            set { _settings[(EnviromentSettingName.IgnoreRMLicCRCSize)] = value ? YES : NO; }
        }
        public string UNCMaxAttempts
        {
            get { return (String)_settings[(EnviromentSettingName.UNCMaxAttempts)]; }
            set { _settings[(EnviromentSettingName.UNCMaxAttempts)] = value; }
        }
        public string DebugEnable
        {
            get { return (String)_settings[(EnviromentSettingName.DebugEnable)]; }
            set { _settings[(EnviromentSettingName.DebugEnable)] = value; }
        }
        public string NotifyInterval
        {
            get { return (String)_settings[(EnviromentSettingName.NotifyInterval)]; }
            set { _settings[(EnviromentSettingName.NotifyInterval)] = value; }
        }
        public string DeclinedOffer
        {
            get { return (String)_settings[(EnviromentSettingName.DeclinedOffer)]; }
            set { _settings[(EnviromentSettingName.DeclinedOffer)] = value; }
        }
        public string MetricsEnabled
        {
            get { return (String)_settings[(EnviromentSettingName.MetricsEnabled)]; }
            set { _settings[(EnviromentSettingName.MetricsEnabled)] = value; }
        }

        public string User
        {
            get { return (String)_settings[(EnviromentSettingName.User)]; }
            set { _settings[(EnviromentSettingName.User)] = value; }
        }

        public string TempInstFolder
        {
            get
            {
                // Built from the Windows folder path lowercased, for example
                // "c:\windows\TempInst". Only the folder part is lowercased.
                return Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows).ToLower(),
                    "TempInst");
            }
        }

        private string getPassWord(string pw)
        {
            // Decodes the stored Base64 text and maps each byte to the char with the same code, so
            // only chars 0 to 255 come back. Invalid or null input is logged and yields an empty
            // string rather than an exception.
            String returnStr = "";
            try
            {
                //From BASE64 to Conventional ASCII From
                byte[] passOri = Convert.FromBase64String(pw);
                char[] pwCharArr = new Char[passOri.Length];
                for (int i = 0; i < passOri.Length; i++)
                {
                    pwCharArr[i] = Convert.ToChar(passOri[i]);
                }
                returnStr = new String(pwCharArr);
            }
            catch (Exception ex)
            {
                logger.Severe("Password has been corrupted at registry!!!\n" + ex.StackTrace);
                returnStr = "";
            }
            return returnStr;
        }
        private string setPassWord(string pw)
        {
            // Reverses getPassWord: each char becomes one byte before Base64 encoding. For
            // example, "ab" gives bytes 97 and 98 and encodes as "YWI=". A char above 255 makes
            // Convert.ToByte throw OverflowException.
            String pwStr = pw;
            char[] pwCharArr = pwStr.ToCharArray();
            byte[] pwByteArr = new byte[pwCharArr.Length];
            for (int i = 0; i < pwStr.Length; i++)
            {
                pwByteArr[i] = Convert.ToByte(pwCharArr[i]);
            }

            return Convert.ToBase64String(pwByteArr);
        }
        /// <summary>
        /// The table holds only the encoded form, so closeEM persists Base64 text, and every read
        /// decodes it again.
        /// </summary>
        public string Password
        {
            get
            {
                return getPassWord((String)_settings[(EnviromentSettingName.Password)]);
            }
            set
            {
                _settings[(EnviromentSettingName.Password)] = setPassWord(value);
            }
        }
        public string CSMaxAttempts
        {
            get { return (String)_settings[(EnviromentSettingName.CSMaxAttempts)];}
            set{_settings[(EnviromentSettingName.CSMaxAttempts)] = value; }
        }
        public string SchedulerAbility
        {
            get
            {
                // A HIDE lock in the computer policy forces NO regardless of the stored setting.
                // Without the policy, the table value is returned, possibly null.
                if (SchedulerDisabledByPolicy())
                {
                    return NO;
                }
                return (String)_settings[(EnviromentSettingName.SchedulerAbility)]; ;
            }
            set
            {
                if (SchedulerDisabledByPolicy())
                {
                    _settings[(EnviromentSettingName.SchedulerAbility)] = NO;
                }
                _settings[(EnviromentSettingName.SchedulerAbility)] = value;
            }
        }
        public string SchedulerLock
        {
            get
            {
                // Policy HIDE takes precedence over the user's stored lock value.
                if (SchedulerDisabledByPolicy())
                {
                    return "HIDE";
                }
                return (String)_settings[(EnviromentSettingName.SchedulerLock)];
            }
            set
            {
                if (SchedulerDisabledByPolicy())
                {
                    _settings[(EnviromentSettingName.SchedulerLock)] = "HIDE";
                }
                _settings[(EnviromentSettingName.SchedulerLock)] = value;
            }
        }
        public string SchedulerSearchMode
        {
            // The Scheduler getters read HKEY_LOCAL_MACHINE live, while their setters only change
            // the table. A set value shows through the getter only after closeEM has persisted it,
            // if SetSettings writes it to that same value name.
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "SearchMode"); }
            set { _settings[(EnviromentSettingName.SchedulerSearchMode)] = value; }
        }
        public string SchedulerNotifyOptions
        {
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "NotifyOptions"); }
            set { _settings[(EnviromentSettingName.SchedulerNotifyOptions)] = value; }
        }
        public string SchedulerFrecuency
        {
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "Frequency"); }
            set { _settings[(EnviromentSettingName.SchedulerFrecuency)] = value; }
        }
        public string SchedulerRunOn
        {
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "RunOn"); }
            set { _settings[(EnviromentSettingName.SchedulerRunOn)] = value; }
        }
        public string SchedulerRunAt
        {
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "RunAt"); }
            set { _settings[(EnviromentSettingName.SchedulerRunAt)] = value; }
        }
        public string SchedulerSettingChangedByUser
        {
            get { return RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, Preferences + @"\UserSettings\Scheduler", "SchedulerSettingChangedByUser"); }
            set { _settings[(EnviromentSettingName.SchedulerSettingChangedByUser)] = value; }
        }
        public string Extras
        {
            get { return (String)_settings[(EnviromentSettingName.Extras)]; }
            set { _settings[(EnviromentSettingName.Extras)] = value; }
        }
        public string IgnoreLocalLicense
        {
            get { return (String)_settings[(EnviromentSettingName.IgnoreLocalLicense)]; }
            set { _settings[(EnviromentSettingName.IgnoreLocalLicense)] = value; }
        }
        public string ContentMode
        {
            get { return (String)_settings[(EnviromentSettingName.ContentMode)]; }
            set { _settings[(EnviromentSettingName.ContentMode)] = value; }
        }

        public bool PackageSignature
        {
            get
            {
                // Reads the packageSignature entry, which SignatureConfig.xml can supply. An
                // absent entry means true. Convert.ToBoolean accepts True or False in any case and
                // throws FormatException for other text.
                return _settings.ContainsKey(VALUE_PACKAGE_SIGNATURE) ? Convert.ToBoolean(_settings[VALUE_PACKAGE_SIGNATURE]) : true;
            }
            set
            {

            }
        }
        private static Hashtable registryLevelTable;

        /// <summary>
        /// The table is created on first access and shared by the whole process. No entries are
        /// added here.
        /// </summary>
        public static Hashtable RegistryLevelTable
        {
            get
            {
                if (registryLevelTable == null)
                {
                    registryLevelTable = new Hashtable();
                }
                return registryLevelTable;
            }

        }

        public bool IsLicenseShowed
        {
            get
            {
                return _isLicenseShowed;
            }
            set
            {
                _isLicenseShowed = value;
            }
        }

        public bool IsInstallerExecuted
        {
            get
            {
                return _isInstallerExecuted;
            }
            set
            {
                _isInstallerExecuted = value;
            }
        }

        public string InstallerName
        {
            get
            {
                return _installerName;
            }
            set
            {
                _installerName = value;
            }
        }

        public string InstallResultDesc
        {
            get
            {
                return _installResultDesc;
            }
            set
            {
                _installResultDesc = value;
            }
        }

        /// <summary>
        /// Static, so it is shared process-wide, while _searchStepReportToEService below is an
        /// ordinary instance field.
        /// </summary>
        private static string _currentDetectMethod = string.Empty;
        public string CurrentDetectMethod
        {
            get { return _currentDetectMethod; }
            set { _currentDetectMethod = value; }
        }

        private string _searchStepReportToEService = string.Empty;
        public string SearchStepReportToEService
        {
            get { return _searchStepReportToEService; }
            set { _searchStepReportToEService = value; }
        }

        public bool IsInstallByService { get; set; } = false;

        #region constants
        /// <summary>
        /// String forms of the recovery flag and of yes/no settings. The comparisons above use them
        /// in uppercase.
        /// </summary>
        private const string TRUE = "TRUE";
        private const string FALSE = "FALSE";
        private const string YES = "YES";
        private const string NO = "NO";
        /// <summary>
        /// All four request-header values are the same text, and HTTPCustomHeader returns that text
        /// directly.
        /// </summary>
        private const string HTTP_MANUAL = "TVSUWeb/1";
        private const string HTTP_COMMAND_LINE = "TVSUWeb/1";
        private const string HTTP_ACTIVE_UPDATE = "TVSUWeb/1";
        private const string HTTP_SCHEDULER = "TVSUWeb/1";
        /// <summary>
        /// Matched against lowercased launch arguments in HTTPCustomHeader: TELREVEX_MODE and
        /// COMMAND_LINE_MODE as prefixes, SCHEDULER_MODE as a suffix.
        /// </summary>
        private const string TELREVEX_MODE = @"/telrevex";
        private const string SCHEDULER_MODE = "scheduler";
        private const string COMMAND_LINE_MODE = "/cm";
        private const int Level = 6;
        private const string SUPPORTCENTER = "supportcenter";
        private const string ALL = "all";
        #endregion

        #endregion

    }
}
