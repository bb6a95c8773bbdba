using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QualityStats.Services.EventOfflineCache;
using QualityStats.Services.Json;
using QualityStats.Services.SessionManagement;
using QualityStats.Services.Settings;
using QualityStats.Services.SubscriptionCache;
using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
    /// <summary>
    /// Records System Update's usage (application opened, searches, installs, errors, settings) as QualityStats
    /// events: each event gets the QualityStats session and goes to its offline event cache, from which the
    /// telemetry transmitter sends it. Nothing is recorded while metrics are disabled (policy or user setting).
    /// </summary>
    public class MetricCollection
    {
        private const string APP_NAME = "SystemUpdate";
        private const string SUPPORTCENTER = "SUPPORTCENTER";
        private static readonly object sync = new object();
        private static string launchMode = "manual";

        /// <summary>
        /// How System Update was started: manual, auto (scheduler), eservice.
        /// </summary>
        public static string LaunchMode
        {
            get { return launchMode; }
            set { launchMode = value; }
        }

        /// <summary>
        /// The kinds of the repositories searched: SUPPORTCENTER, UNC or LOCAL, comma separated.
        /// </summary>
        public static string RepoType
        {
            get
            {
                List<string> kinds = new List<string>();
                string[] repositories = EnvironmentManager.Instance.AryStrLocalRepositories;
                if (repositories != null)
                {
                    foreach (string repository in repositories)
                    {
                        string kind = repository == SUPPORTCENTER ? SUPPORTCENTER : repository.StartsWith(@"\\") ? "UNC" : "LOCAL";
                        if (!kinds.Contains(kind))
                        {
                            kinds.Add(kind);
                        }
                    }
                }
                return string.Join(",", kinds.ToArray());
            }
        }

        public static void AppOpened(string launchMode)
        {
            Record("AppOpened", "LaunchMode", launchMode);
        }

        public static void CheckForUpdates(string launchMode, string repoType, string result, string seconds)
        {
            Record("CheckForUpdates", "LaunchMode", launchMode, "RepoType", repoType, "Result", result, "Duration", seconds);
        }

        public static void InstallUpdate(string launchMode, string packageId, string title, string severity, string result,
            string repoType, string version, string user, string installerExecuted, string resultDescription)
        {
            Record("InstallUpdate", "LaunchMode", launchMode, "PackageID", packageId, "Title", title, "Severity", severity,
                "Result", result, "RepoType", repoType, "Version", version, "User", user, "InstallerExecuted", installerExecuted,
                "ResultDescription", resultDescription);
        }

        public static void Exception(string message)
        {
            Record("Exception", "Message", message);
        }

        public static void ApplicabilityException(string packageId, string title, string ruleName, string ruleType, string message)
        {
            Record("ApplicabilityException", "PackageID", packageId, "Title", title, "Rule", ruleName, "RuleType", ruleType, "Message", message);
        }

        public static void ScheduledUpdates(string updateType, string notifyOptions, string scheduling)
        {
            Record("ScheduledUpdates", "UpdateType", updateType, "NotifyOptions", notifyOptions, "Scheduling", scheduling);
        }

        public static void UpdateMetricsStatus(string status)
        {
            Record("MetricsStatus", "Status", status);
        }

        public static void SelfUpdate()
        {
            Record("SelfUpdate", "Version", typeof(MetricCollection).Assembly.GetName().Version.ToString());
        }

        /// <summary>
        /// Folder of the QualityStats settings, subscription and event cache of System Update.
        /// </summary>
        private static string QualityStatsFolder
        {
            get { return Path.Combine(EnvironmentManager.GetAppDataFolder(), "QualityStats"); }
        }

        // Name/value pairs become the event's data; telemetry never stops System Update.
        private static void Record(string eventName, params string[] data)
        {
            TvsuLogger logger = null;
            try
            {
                logger = TvsuLogger.Instance;
                if (!EnvironmentManager.IsMetricsEnabled())
                {
                    return;
                }
                lock (sync)
                {
                    string folder = QualityStatsFolder;
                    Directory.CreateDirectory(folder);
                    IUserSettingsManager user = new UserSettingsManager(APP_NAME, folder);
                    if (!user.UserOptedIn)
                    {
                        return;
                    }
                    ApplicationSession session = new ApplicationSession(new SubscriptionManager(folder), user);

                    Dictionary<string, string> values = new Dictionary<string, string>();
                    for (int i = 0; i + 1 < data.Length; i += 2)
                    {
                        values[data[i]] = data[i + 1] == null ? string.Empty : data[i + 1];
                    }
                    values["SessionID"] = session.GetSessionId();

                    JsonEventData ev = new JsonEventData();
                    ev.e_name = eventName;
                    ev.e_cat = APP_NAME;
                    ev.e_cnt = "1";
                    ev.e_time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
                    ev.e_data = values;

                    IEventCacheProvider cache = new TextFileCache(APP_NAME, folder, APP_NAME);
                    cache.AddEventToCache(JsonSerializer.Serialize(ev));
                }
            }
            catch (System.Exception e)
            {
                if (logger != null)
                {
                    logger.Info("The " + eventName + " usage event could not be recorded: " + e.Message);
                }
            }
        }
    }
}
