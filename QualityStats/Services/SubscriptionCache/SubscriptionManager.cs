/*
 * Answers data-collection and session-timing questions for an app by combining Active Directory
 * policy with a cached subscription XML file, and refreshes that file from a download server. A
 * setting that policy reports as configured overrides the subscription value.
 * DeserializeSubscriptionFile loads and trust-checks the cached file once under a lock and keeps
 * the result in _subscription, which the query methods read. DownloadSubscriptionFile only changes
 * the file on disk and leaves that cached object as it is.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Evritra.CertificateValidation;
using Evritra.Tools.Logging;
using QualityStats.CoreTypes;
using QualityStats.Services.ActiveDirectory;
using QualityStats.Services.FileDownloader;

namespace QualityStats.Services.SubscriptionCache
{
    internal sealed class SubscriptionManager : ISubscriptionManager
    {
        //This subscription file has been upgraded to 1.3. It needs to remain compatible with previous subscription files.
        const int defaultMaxMinutesBetweenPosts = 30;
        /// <summary>
        /// Like the 30-minute gap between posts above, these defaults apply only when
        /// GetSettingsValue returns an empty string; 1440 minutes is a 24-hour session.
        /// </summary>
        const int defaultMaxMinutesForSession   = 1440;
        const int defaultDaysBetweenSubscriptionDownloads = 1;

        const string xmlFileName = "subscription-1.3.xml";
        readonly string _subscriptionFileCacheLocation;
        readonly string _subscriptionFile;
        /// <summary>
        /// Set by DeserializeSubscriptionFile and never cleared, so it stays the first trusted file
        /// this instance read, even after a later download.
        /// </summary>
        private QualityStatsSubscription _subscription = null;

        static readonly string ProdSubscriptionFileUrl = "https://filedownload.example/enm/qualitystats/config/subscription-1.3.xml";
        static readonly string TestSubscriptionFileUrl = "https://filedownload.example/enm/qualitystats/config/subscription-1.3.xml";

        /// <summary>
        /// Guards the lazy load of _subscription so that concurrent callers deserialize the file at
        /// most once.
        /// </summary>
        object _lock = new object();

        public SubscriptionManager(string fileLocation)
        {
            if (String.IsNullOrEmpty(fileLocation))
                throw new ArgumentNullException(fileLocation);

            _subscriptionFileCacheLocation = fileLocation;
            _subscriptionFile = GetSubscriptionFileName();
        }

        public Boolean SubscriptionFileLoaded => _subscription != null;

        public SettingReason DataCollectionGetLocation(string appId, string settingName)
        {
            // Stays NotSet when settingName is empty, when no subscription is loaded, or when the
            // subscription has no entry for the setting.
            SettingReason settingReason = SettingReason.NotSet;
            if (!String.IsNullOrEmpty(settingName))
            {
                ActiveDirectoryResults settingResult = ActiveDirectoryAblenessChecker.GetSettingValue(settingName);
                if (settingResult.Value == ActiveDirectoryResults.SettingValue.NotConfigured)
                {
                    QualityStatsSubscription subscription = DeserializeSubscriptionFile();
                    if (subscription != null && subscription.Settings != null) //subscription file exists on non-domain PCs
                    {
                        QualityStatsSetting qsSetting = subscription.Settings.FirstOrDefault(x => x.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        // The app flag counts only when the subscription has an entry for this
                        // setting. Example: an entry of "true" with the app's
                        // ReportUsageStatistics "false", or with the app not in a non-null App
                        // list, gives DisabledBySubscription.
                        if (qsSetting != null && !String.IsNullOrEmpty(qsSetting.Key) && (qsSetting.KeyValue.Equals("false", StringComparison.OrdinalIgnoreCase) || CollectionEnabledByEvritra(appId) == false))
                            settingReason = SettingReason.DisabledBySubscription;
                    }
                }
                else if(settingResult.Value.ToString().Equals("enabled", StringComparison.OrdinalIgnoreCase))
                    settingReason = SettingReason.EnabledByPolicy;
                else
                    settingReason = SettingReason.DisabledByPolicy;
            }

            return settingReason;
        }

        public bool DataCollectionSetByAdminOrEvritra(string appId, string settingName)
        {
            // A configured policy always returns true. With policy NotConfigured, a "false" entry
            // returns true, and otherwise the inverted app flag decides: flag "true" gives false.
            // Without a loaded subscription the result is false.
            bool setByAdmin = false;

            if (!String.IsNullOrEmpty(settingName))
            {
                if (ActiveDirectoryAblenessChecker.GetSettingValue(settingName).Value == ActiveDirectoryResults.SettingValue.NotConfigured)
                {
                    QualityStatsSubscription subscription = DeserializeSubscriptionFile();
                    if (subscription != null && subscription.Settings != null) //subscription file exists on non-domain PCs
                    {
                        QualityStatsSetting qsSetting = subscription.Settings.FirstOrDefault(x => x.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        if (qsSetting != null && !String.IsNullOrEmpty(qsSetting.Key))
                        {
                            if (qsSetting.KeyValue.Equals("false", StringComparison.OrdinalIgnoreCase))
                                setByAdmin = true;
                            else
                                setByAdmin = !CollectionEnabledByEvritra(appId);
                        }
                        else
                            setByAdmin = !CollectionEnabledByEvritra(appId);
                    }
                }
                else
                    setByAdmin = true;
            }

            return setByAdmin;
        }

        public string GetSettingsValue(string settingName)
        {
            var settingsValue = String.Empty;

            try
            {
                var subscription = DeserializeSubscriptionFile();
                // Policy is looked up only once a subscription has loaded, so with no trusted file
                // this returns an empty string even for a setting that policy configures.
                if (!String.IsNullOrEmpty(settingName) && subscription != null && subscription.Settings != null)
                {
                    ActiveDirectoryResults policyResult = ActiveDirectoryAblenessChecker.GetSettingValue(settingName);
                    if (policyResult.Value == ActiveDirectoryResults.SettingValue.NotConfigured)
                    {
                        var qsSetting = subscription.Settings.FirstOrDefault(y => y.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase));
                        if (qsSetting != null && !String.IsNullOrEmpty(qsSetting.Key))
                            settingsValue = qsSetting.KeyValue;
                    }
                    else
                    {
                        // Returns the policy enum's member name as text, which
                        // DataCollectionEnabled compares case-insensitively with "Enabled" and
                        // "Disabled".
                        settingsValue = policyResult.Value.ToString();
                    }
                }
                else
                    Logger.Log(Logger.LogSeverity.Information, "settingName or _subscription is null or empty in {0}", nameof(GetSettingsValue));
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in GetSettingsValue: {0}", e.Message);
            }
            return settingsValue;
        }

        public UInt32 GetDaysBetweenSubscriptionDownloads()
        {
            // A missing value keeps 1. A present value that UInt32.TryParse rejects, such as "-1"
            // or "two", sets the result to 0, because TryParse overwrites the default; "7" gives
            // 7.
            UInt32 numberOfDays = defaultDaysBetweenSubscriptionDownloads;  // default value

            var daysBetweenSubscriptionsDownloads = GetSettingsValue("DaysBetweenSubscriptionDownload");

            if (!String.IsNullOrEmpty(daysBetweenSubscriptionsDownloads))
                UInt32.TryParse(daysBetweenSubscriptionsDownloads, out numberOfDays);
            else
                Logger.Log(Logger.LogSeverity.Information, "Unable to read DaysBetweenSubscriptionDownload in {0}", nameof(GetDaysBetweenSubscriptionDownloads));

            return numberOfDays;
        }

        public int GetMaxMinutesForSession()
        {
            // Same pattern: an empty value keeps 1440, "90" gives 90, and unparsable text such as
            // "1h" gives 0.
            int maxMinutesForSession = defaultMaxMinutesForSession;  // default value

            var max = GetSettingsValue("Session_MaxMinutesForSession");
            if (!String.IsNullOrEmpty(max))
                int.TryParse(max, out maxMinutesForSession);
            else
                Logger.Log(Logger.LogSeverity.Information, "Unable to read Session_MaxMinutesForSession in {0}", nameof(GetMaxMinutesForSession));

            return maxMinutesForSession;
        }

        public int GetMaxMinutesBetweenPosts()
        {
            // An empty value keeps 30; unparsable text gives 0.
            int maxMinutesBetweenPosts = defaultMaxMinutesBetweenPosts;  // default value

            var max = GetSettingsValue("Session_MaxMinutesBetweenPosts");
            if (!String.IsNullOrEmpty(max))
                int.TryParse(max, out maxMinutesBetweenPosts);
            else
                Logger.Log(Logger.LogSeverity.Information, "Unable to read Session_MaxMinutesBetweenPosts in {0}", nameof(GetMaxMinutesBetweenPosts));

            return maxMinutesBetweenPosts;
        }

        public Dictionary<string, string> GetSettings(string appId)
        {
            // Returns null for an empty appId or when no subscription is loaded, and an empty
            // dictionary when the app or its settings are not listed.
            Dictionary<string, string> settingDictionary = null;

            if (!String.IsNullOrEmpty(appId))
            {
                QualityStatsSubscription subscription = DeserializeSubscriptionFile();

                if (subscription != null)
                {
                    settingDictionary = new Dictionary<string, string>();

                    if (subscription.App != null)
                    {
                        // This AppId match is case-sensitive, unlike the case-insensitive match in
                        // CollectionEnabledByEvritra.
                        QualityStatsApp app = subscription.App.FirstOrDefault(x => x.AppId.Equals(appId));
                        if (app != null && app.Setting != null)
                        {
                            foreach (var setting in app.Setting)
                            { 
                                // Dictionary.Add throws on a repeated Key within one app, and this
                                // method does not catch it.
                                settingDictionary.Add(setting.Key, setting.KeyValue);
                            }
                        }
                        else
                        {
                            Logger.Log(Logger.LogSeverity.Information, "{0} or {0}.Settings not found in subscription file", appId);
                        }
                    }
                }
                else
                    Logger.Log(Logger.LogSeverity.Information, "Unable to deserialze subscription file in {0}", nameof(GetSettings));
            }
            else
                Logger.Log(Logger.LogSeverity.Information, "appId is null or empty");

            return settingDictionary;
        }

        public bool DataCollectionEnabled(string appId, string setting)
        {
            // Starts true so that a setting with no value leaves collection on; only the app flag
            // can then turn it off.
            var enabled = true;         //assume Enabled
            var evritraEnabled = true;   //assume Enabled

            if (!String.IsNullOrEmpty(setting) && !String.IsNullOrEmpty(appId))
            {
                var policySetting = GetSettingsValue(setting);

                if (!String.IsNullOrEmpty(policySetting))
                {
                    // Policy yields enum names and the subscription yields text such as
                    // "true"/"false"; any other text that Boolean.TryParse rejects sets enabled to
                    // false.
                    if (policySetting.Equals("Disabled", StringComparison.OrdinalIgnoreCase))
                        enabled = false;
                    else if (policySetting.Equals("Enabled", StringComparison.OrdinalIgnoreCase))
                        enabled = true;
                    else
                        Boolean.TryParse(policySetting, out enabled);
                }
                else
                    Logger.Log(Logger.LogSeverity.Information, "Unable to get value for {0} in {1}", setting, nameof(DataCollectionEnabled));

                evritraEnabled = CollectionEnabledByEvritra(appId);
            }
            else
                Logger.Log(Logger.LogSeverity.Information, "appId or setting is null or empty in {0}", nameof(DataCollectionEnabled));

            // Both must allow collection. Example: policy "Enabled" with the app flag "false"
            // gives false. With no subscription at all the result is true, because the setting
            // comes back empty and the app check falls back to true.
            return evritraEnabled && enabled;
        }

        public FileDownloader.DownloadSubscriptionFileResult DownloadSubscriptionFile(UInt32 MinDaysBetweenFileDownloads, ref DateTime lastModifiedDate, ref DateTime lastCheckedDate)
        {
            DownloadSubscriptionFileResult result = DownloadSubscriptionFileResult.Success;

            try
            {
                Logger.Log(Logger.LogSeverity.Information, "Entering SubscriptionManager.DownloadSubscriptionFile");

                //Has the hash been validated (are we scared of the xml file it currently has / want to download / deserialize)
                //Have we recently (MinDaysBetweenFileDownloads) attempted to download this file
                bool recentlyAttemptedDownload = SubscriptionFileDownloader.HaveWeAttemptedToDownloadTheFile(MinDaysBetweenFileDownloads, ref lastCheckedDate);
                bool fileTrusted = SubscriptionFileDownloader.IsFileTrusted(_subscriptionFile, false);

                // Goes to the server when the helper reports no recent attempt within
                // MinDaysBetweenFileDownloads, or when the cached file fails the trust check, so
                // an untrusted copy is replaced even inside that window.
                if (!recentlyAttemptedDownload || !fileTrusted)
                {
                    // Resetting the caller's lastModifiedDate keeps the date tied to the
                    // distrusted copy from being passed to DownloadFile.
                    if (!fileTrusted)
                    {
                        //Start from scratch with a new Subscription file
                        lastModifiedDate = DateTime.MinValue;
                    }

                    var url = ProdSubscriptionFileUrl;
                    var filename = _subscriptionFileCacheLocation;

                    // When the development-server switch is on, a QSTestUrl string value under
                    // HKLM overrides the URL, with the test constant used when that value is
                    // absent.
                    if (SubscriptionFileDownloader.UseDevelopmentServer())
                        url = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Evritra\QualityStats", "QSTestUrl", null) as string ?? TestSubscriptionFileUrl;

                    // Set before the download, so the caller gets the attempt time back through
                    // the ref parameter even when the download fails.
                    lastCheckedDate = DateTime.Now;
                    result = SubscriptionFileDownloader.DownloadFile(url, filename, xmlFileName, ref lastModifiedDate, false);

                    Logger.Log(Logger.LogSeverity.Information, "Result from DownloadFile = {0}", result.ToString());

                    if (result == DownloadSubscriptionFileResult.Untrusted)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Subscription File not trusted");
                        // Deletes the cached copy so that a later first load by
                        // DeserializeSubscriptionFile finds no file.
                        File.Delete(_subscriptionFile);
                    }
                    else if (result != DownloadSubscriptionFileResult.Success && result != DownloadSubscriptionFileResult.NotModified)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Error occurred while attempting to download subscription file");
                    }
                }
                else
                    result = DownloadSubscriptionFileResult.AlreadyAttemptedDownloadToday;
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, and the result keeps the value it last had.
                Logger.Log(Logger.LogSeverity.Information, "Exception occurred in " + e.Source, e.TargetSite.ToString());
            }

            return result;
        }

        private QualityStatsSubscription DeserializeSubscriptionFile()
        {
            StreamReader reader = null;
            MemoryStream memoryStream = null;
            lock (_lock)
            {
                if (_subscription == null)
                {
                    try
                    {
                        var subXmlDocument = new System.Xml.XmlDocument();
                        var subFileValidator = new XMLFileValidator();

                        // Whitespace is preserved so that the document the trust check examines,
                        // and then re-saves, keeps the file's exact whitespace.
                        subXmlDocument.PreserveWhitespace = true;
                        // A null XmlResolver stops the loader from fetching external resources
                        // that the file references.
                        subXmlDocument.XmlResolver = null;

                        if (File.Exists(_subscriptionFile))
                        {
                            subXmlDocument.Load(_subscriptionFile);

                            // An untrusted file leaves _subscription null, so each later call
                            // reloads and rechecks the file.
                            if (subFileValidator.GetTrustStatus(subXmlDocument) == TrustStatus.Trusted)
                            {
                                var serializer = new XmlSerializer(typeof(QualityStatsSubscription));

                                memoryStream = new MemoryStream();
                                // Deserializes from the document that was already checked, not
                                // from a second read of the file, so only the validated content
                                // becomes objects.
                                subXmlDocument.Save(memoryStream);
                                memoryStream.Flush();
                                memoryStream.Position = 0;
                                reader = new StreamReader(memoryStream);

                                _subscription = (QualityStatsSubscription)serializer.Deserialize(reader);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in Outer LoadSubscriptionFile: {0}", e.Message);
                    }
                    finally
                    {
                        reader?.Close();
                        memoryStream?.Dispose();
                    }
                }
            }
            // Null when the file is missing, untrusted or failed to parse.
            return _subscription;
        }

        private string GetSubscriptionFileName()
        {
            return Path.Combine(_subscriptionFileCacheLocation, xmlFileName);
        }

        private Boolean CollectionEnabledByEvritra(String appId)
        {
            Boolean collect = false;

            QualityStatsSubscription subscription = DeserializeSubscriptionFile();

            // With no subscription or no App list, collection is allowed. Otherwise an app that is
            // not listed, or a ReportUsageStatistics value other than a case-insensitive "true",
            // gives false.
            if (subscription != null && subscription.App != null)
            {
                QualityStatsApp app = subscription.App.FirstOrDefault(x => x.AppId.Equals(appId,StringComparison.OrdinalIgnoreCase));

                if (app != null)
                    Boolean.TryParse(app.ReportUsageStatistics, out collect);
            }
            else
            {
                collect = true;
                Logger.Log(Logger.LogSeverity.Information, "Unable to load Subscription file from {0}", nameof(CollectionEnabledByEvritra));
            }

            return collect;
        }
    }
}
