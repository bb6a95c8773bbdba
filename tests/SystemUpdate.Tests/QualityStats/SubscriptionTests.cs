using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using QualityStats.CoreTypes;
using QualityStats.Services.FileDownloader;
using QualityStats.Services.SubscriptionCache;
using SystemUpdate.Tests.Support;
using Xunit;

namespace SystemUpdate.Tests.QualityStats
{
    public class SubscriptionTests : IDisposable
    {
        const string Subscription = "<QualityStatsSubscription><Settings><Setting Key=\"ReportUsage\" KeyValue=\"true\" /><Setting Key=\"Survey\" KeyValue=\"false\" /></Settings>"
            + "<AppList><App AppId=\"tvsu\" ReportUsageStatistics=\"true\" /><App AppId=\"other\" ReportUsageStatistics=\"false\" /></AppList></QualityStatsSubscription>";
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "qs017-" + Guid.NewGuid().ToString("N"))).FullName;

        string WriteSubscription(bool signed)
        {
            string path = Path.Combine(dir, "subscription-1.3.xml");
            File.WriteAllText(path, Subscription);
            if (signed) TestSigning.SignXml(path);
            return path;
        }

        [Fact]
        public void SubscriptionFileIsDownloadedCheckedAndRefreshedOnlyWhenDue()
        {
            byte[] body = null;
            int requests = 0;
            DateTime served = DateTime.Now.AddDays(-3).Date;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    try { c = listener.GetContext(); } catch { return; }
                    Interlocked.Increment(ref requests);
                    DateTime since;
                    if (DateTime.TryParse(c.Request.Headers["If-Modified-Since"], out since) && since >= served)
                        c.Response.StatusCode = 304;
                    else
                    {
                        c.Response.AddHeader("Last-Modified", served.ToUniversalTime().ToString("R"));
                        c.Response.OutputStream.Write(body, 0, body.Length);
                    }
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
            using (var key = Registry.LocalMachine.CreateSubKey(@"Software\Evritra\QualityStats"))
            {
                key.SetValue("QSTest", 1);
                key.SetValue("QSTestUrl", url + "subscription-1.3.xml");
            }
            try
            {
                var manager = new SubscriptionManager(dir);
                DateTime modified = DateTime.MinValue, checkedAt = DateTime.MinValue;

                body = File.ReadAllBytes(WriteSubscription(false));
                File.Delete(Path.Combine(dir, "subscription-1.3.xml"));
                Assert.Equal(DownloadSubscriptionFileResult.Untrusted, manager.DownloadSubscriptionFile(1, ref modified, ref checkedAt));
                Assert.False(File.Exists(Path.Combine(dir, "subscription-1.3.xml")));

                body = File.ReadAllBytes(WriteSubscription(true));
                File.Delete(Path.Combine(dir, "subscription-1.3.xml"));
                Assert.Equal(DownloadSubscriptionFileResult.Success, manager.DownloadSubscriptionFile(1, ref modified, ref checkedAt));
                Assert.Equal(served, modified);
                Assert.Equal(DateTime.Today, checkedAt.Date);
                Assert.True(manager.DataCollectionEnabled("tvsu", "ReportUsage"));

                Assert.Equal(DownloadSubscriptionFileResult.AlreadyAttemptedDownloadToday, manager.DownloadSubscriptionFile(1, ref modified, ref checkedAt));
                Assert.Equal(2, requests);

                checkedAt = DateTime.Now.AddDays(-2);
                Assert.Equal(DownloadSubscriptionFileResult.NotModified, manager.DownloadSubscriptionFile(1, ref modified, ref checkedAt));
                Assert.Equal(3, requests);
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void CollectionFollowsPolicyThenSubscription()
        {
            WriteSubscription(true);
            var manager = new SubscriptionManager(dir);
            using (var policy = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Policies\Evritra\QualityStats"))
            {
                try
                {
                    policy.DeleteValue("ReportUsage", false);
                    Assert.True(manager.DataCollectionEnabled("tvsu", "ReportUsage"));
                    Assert.False(manager.DataCollectionEnabled("other", "ReportUsage"));
                    Assert.Equal(SettingReason.DisabledBySubscription, manager.DataCollectionGetLocation("tvsu", "Survey"));
                    Assert.False(manager.DataCollectionSetByAdminOrEvritra("tvsu", "ReportUsage"));

                    policy.SetValue("ReportUsage", 0);
                    Assert.False(manager.DataCollectionEnabled("tvsu", "ReportUsage"));
                    Assert.Equal(SettingReason.DisabledByPolicy, manager.DataCollectionGetLocation("tvsu", "ReportUsage"));

                    policy.SetValue("ReportUsage", "Enabled");
                    Assert.Equal(SettingReason.EnabledByPolicy, manager.DataCollectionGetLocation("tvsu", "ReportUsage"));
                    Assert.True(manager.DataCollectionSetByAdminOrEvritra("tvsu", "ReportUsage"));
                }
                finally
                {
                    policy.DeleteValue("ReportUsage", false);
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }
    }
}
