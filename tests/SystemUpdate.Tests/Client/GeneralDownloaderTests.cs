using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SystemUpdate.Tests.Downloads;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Tvsu.FileDownloader;
using Xunit;

namespace SystemUpdate.Tests.Client
{
    public class GeneralDownloaderTests
    {
        [Fact]
        public void DownloadsOverHttpThenServesTheCachedFileAndFailsOnAMissingOne()
        {
            ClientRegistry.Seed();
            // A direct connection (Mono keeps HKCU in ~/.mono/registry: restored afterwards).
            RegistryKey internet = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings");
            object proxyEnable = internet.GetValue("ProxyEnable");
            internet.SetValue("ProxyEnable", 0);
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gd014-" + Guid.NewGuid().ToString("N"))).FullName;
            byte[] content = Enumerable.Range(0, 20000).Select(i => (byte)(i * 7)).ToArray();
            using (var server = new LocalHttpServer())
            {
                server.Files["/pkg/setup.exe"] = content;
                var bean = new FileToDownloadBean
                {
                    ServerPath = server.Url("/pkg/setup.exe"), LocalPath = Path.Combine(dir, "setup.exe"), Size = content.Length,
                    CRC = EngineFixture.Sha256(content),
                };
                IConnectionSettings settings = new Telrevex.ConnectionSettings.ConnectionSettings();
                settings.Logger = Tvsu.Util.Log.TvsuLogger.Instance.Logger;
                var downloader = new GeneralDownloader();
                Assert.True(downloader.Initialize(settings, null, null, "4096", "1", "0", null, null, null));
                Assert.True(downloader.Download(bean));
                Assert.Equal(DownloadStatus.Downloaded, bean.Status);
                Assert.Equal(content, File.ReadAllBytes(bean.LocalPath));
                Assert.Equal(new[] { Path.Combine(dir, "setup.exe") }, Directory.GetFiles(dir));

                // The file with the expected CRC is kept: no second request.
                int requests = server.Requests.Count;
                Assert.True(downloader.Download(bean));
                Assert.Equal(DownloadStatus.AlreadyDownloaded, bean.Status);
                Assert.Equal(requests, server.Requests.Count);

                var missing = new FileToDownloadBean { ServerPath = server.Url("/pkg/none.exe"), LocalPath = Path.Combine(dir, "none.exe") };
                Assert.False(downloader.Download(missing));
                Assert.Equal(DownloadStatus.Failed, missing.Status);
                Assert.Equal(new[] { Path.Combine(dir, "setup.exe") }, Directory.GetFiles(dir));
            }
            if (proxyEnable == null) internet.DeleteValue("ProxyEnable", false); else internet.SetValue("ProxyEnable", proxyEnable);
            internet.Close();
        }
    }
}
