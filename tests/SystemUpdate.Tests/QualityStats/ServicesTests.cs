using System;
using System.Collections.Generic;
using System.IO;
using QualityStats.Services.ConversionManager;
using QualityStats.Services.EventOfflineCache;
using QualityStats.Services.SessionManagement;
using QualityStats.Services.Settings;
using QualityStats.Services.SubscriptionCache;
using SystemUpdate.Tests.Support;
using Xunit;

namespace SystemUpdate.Tests.QualityStats
{
    public class ServicesTests : IDisposable
    {
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "qs017-" + Guid.NewGuid().ToString("N"))).FullName;

        [Fact]
        public void UserAndSystemSettingsPersist()
        {
            Assert.True(new UserSettingsManager("qstest", dir).UserOptedIn);
            new UserSettingsManager("qstest", dir) { UserOptedIn = false, SessionID = "abc" };
            var userAgain = new UserSettingsManager("qstest", dir);
            Assert.False(userAgain.UserOptedIn);
            Assert.Equal("abc", userAgain.SessionID);

            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            new SystemSettingsManager("qstest", dir) { NumberofDaysBetweenSubscriptionFileDownloads = 3, SubscriptionFileLastModified = when, SubscriptionFileLastChecked = when.AddDays(1) };
            var system = new SystemSettingsManager("qstest", dir);
            Assert.Equal(3u, system.NumberofDaysBetweenSubscriptionFileDownloads);
            Assert.Equal(when, system.SubscriptionFileLastModified);
            Assert.Equal(when.AddDays(1), system.SubscriptionFileLastChecked);

            // A setter on a fresh manager keeps the other stored values.
            new UserSettingsManager("qstest", dir) { LastEventLogged = "now" };
            Assert.Equal("abc", new UserSettingsManager("qstest", dir).SessionID);
            new SystemSettingsManager("qstest", dir) { SubscriptionFileLastChecked = when };
            Assert.Equal(3u, new SystemSettingsManager("qstest", dir).NumberofDaysBetweenSubscriptionFileDownloads);

            // A settings file cut short reads as the defaults, and leaves the settings free for the next reader on another thread.
            File.WriteAllText(Path.Combine(dir, "UserSettings.xml"), "<QualityStatsUserSettings><UserOptedIn>");
            Assert.True(new UserSettingsManager("qstest", dir).UserOptedIn);
            Assert.True(System.Threading.Tasks.Task.Run(() => new UserSettingsManager("qstest", dir).UserOptedIn).Wait(5000));
        }

        [Fact]
        public void SessionExpiresAfterIdleOrSessionLimit()
        {
            // No subscription file: the limits are the defaults, 30 minutes between posts and 1440 per session.
            var user = new UserSettingsManager("qstest", dir);
            var session = new ApplicationSession(new SubscriptionManager(dir), user);
            string id = session.GetSessionId();
            Assert.False(string.IsNullOrEmpty(id));
            Assert.Equal(id, session.GetSessionId());

            user.SessionCreated = DateTime.Now.AddMinutes(-40).ToString();
            user.LastEventLogged = DateTime.Now.AddMinutes(-5).ToString();
            Assert.Equal(id, session.GetSessionId());

            user.LastEventLogged = DateTime.Now.AddMinutes(-31).ToString();
            string idle = session.GetSessionId();
            Assert.NotEqual(id, idle);

            user.SessionCreated = DateTime.Now.AddMinutes(-1441).ToString();
            user.LastEventLogged = DateTime.Now.AddMinutes(-1).ToString();
            Assert.NotEqual(idle, session.GetSessionId());
        }

        [Fact]
        public void EventsAreCachedReadBackAndCapped()
        {
            var cache = new TextFileCache("qstest", dir, "tx", 20);
            Assert.True(cache.AddEventToCache("e1"));
            Assert.True(cache.AddEventsToCache(new List<string> { "e2", "e3" }));
            var reopened = new TextFileCache("qstest", dir, "tx", 20);
            Assert.True(reopened.CacheHasData);
            Assert.Equal(new[] { "e1", "e2", "e3" }, reopened.ReadEventsFromCache());
            reopened.UpdateIndexFile(2);
            Assert.Equal(new[] { "e1", "e2" }, reopened.ReadEventsFromCache());

            reopened.ClearCache();
            Assert.True(reopened.AddEventToCache("0123456789012345678901"));
            Assert.False(reopened.AddEventToCache("e4"));
            Assert.Equal(new[] { "0123456789012345678901" }, reopened.ReadEventsFromCache());
        }

        [Fact]
        public void ConversionTableMapsEvarIdsToNamesOnlyWhenSigned()
        {
            string path = Path.Combine(dir, "tvsu-5.0.xml");
            File.WriteAllText(path, "<QualityStatsConversion><ConversionList><ConversionData><TableName>eVarToString</TableName>"
                + "<TableData>101,SIH_OS_Version;102,InstallResult</TableData></ConversionData></ConversionList></QualityStatsConversion>");
            Assert.Equal("Unknown", new ConversionManager(dir, "tvsu", "5.0").IdToString("eVarToString", 101));

            TestSigning.SignXml(path);
            var conversion = new ConversionManager(dir, "tvsu", "5.0");
            Assert.Equal("SIH_OS_Version", conversion.IdToString("eVarToString", 101));
            Assert.Equal("AppName", conversion.IdToString("eVarToString", 3));
            Assert.Equal(new[] { "InstallResult", "eVar999" },
                conversion.EvarstoString("eVarToString", new[] { new eVarElement { Number = 102 }, new eVarElement { Number = 999 } }));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
