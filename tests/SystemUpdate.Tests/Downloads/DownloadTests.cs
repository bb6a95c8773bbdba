// The download jobs of Telrevex.Common (Telrevex.FileDownloader, Telrevex.ConnectionSettings) against servers on 127.0.0.1.
// Host state: HKCU Internet Settings (Mono keeps HKCU in ~/.mono/registry; restored afterwards) and the WMI instance file.
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Xunit;

namespace SystemUpdate.Tests.Downloads
{
    public class DownloadTests : IDisposable
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        private static readonly string[] Names = { "ProxyEnable", "ProxyServer", "AutoConfigURL" };
        private readonly string dir = Path.Combine(Path.GetTempPath(), "su-downloads-" + Guid.NewGuid().ToString("N"));
        private readonly object[] saved;

        public DownloadTests()
        {
            Directory.CreateDirectory(dir);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                saved = Names.Select(n => key.GetValue(n)).ToArray();
                key.DeleteValue("AutoConfigURL", false);
                key.SetValue("ProxyEnable", 0);
            }
            File.WriteAllText(Path.Combine(dir, "wmi.xml"), "<wmi/>");
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_WMI_FILE", Path.Combine(dir, "wmi.xml"));
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
                for (int i = 0; i < Names.Length; i++)
                    if (saved[i] == null) key.DeleteValue(Names[i], false); else key.SetValue(Names[i], saved[i]);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void HttpsFileDownloaderFetchesTwoFilesAndRefusesWhenDiskIsShort()
        {
            using (var server = new LocalHttpServer())
            {
                byte[] a = Content(3000), b = Content(5000);
                server.Files["/a.bin"] = a;
                server.Files["/b.bin"] = b;
                FileToDownloadBean[] beans = { Bean(server.Url("/a.bin"), a, "a.bin"), Bean(server.Url("/b.bin"), b, "b.bin") };
                FileToDownloadBean tampered = Bean(server.Url("/b.bin"), Content(1), "bad.bin");
                FreeSpace(1L << 30);
                Downloader(beans[0], beans[1], tampered).StartDownloadProcess();
                Assert.All(beans, x => Assert.Equal(DownloadStatus.Downloaded, x.Status));
                Assert.Equal(DownloadStatus.Failed, tampered.Status);
                Assert.False(File.Exists(tampered.LocalPath));
                Assert.Equal(a, File.ReadAllBytes(beans[0].LocalPath));
                Assert.Equal(b, File.ReadAllBytes(beans[1].LocalPath));

                FreeSpace(4000);
                HttpsFileDownloader shortOfSpace = Downloader(Bean(server.Url("/a.bin"), a, "c.bin"), Bean(server.Url("/b.bin"), b, "d.bin"));
                Assert.Throws<NotEnoughDiskSpace>(() => shortOfSpace.StartDownloadProcess());
            }
        }

        [Fact]
        public void DirectFileDownloaderResumesACutDownload()
        {
            using (var server = new LocalHttpServer { CutFirstGetAt = 1000 })
            {
                byte[] data = Content(4000);
                server.Files["/p.exe"] = data;
                var bean = new FileToDownloadBean { ServerPath = server.Url("/p.exe"), LocalPath = Path.Combine(dir, "p.exe") };
                var downloader = new DirectFileDownloader { Logger = new NullLogger(), fileToDownloadBean = bean, BlockSize = 512,
                    connectionSettingsBean = new ConnectionSettingsBean { ConnectionType = CONNECTION_TYPE.DIRECT } };
                try { downloader.StartDownload(); } catch (IOException) { }
                Assert.Equal(1000, downloader.DownloadedBytes);
                // An error answer to the resume keeps what was downloaded.
                server.Files.Remove("/p.exe");
                downloader.StartDownload();
                Assert.Equal(404, downloader.ResponseStatus);
                Assert.Equal(data.Take(1000), File.ReadAllBytes(bean.LocalPath));
                server.Files["/p.exe"] = data;
                downloader.StartDownload();
                Assert.Equal(206, downloader.ResponseStatus);
                Assert.Equal(data, File.ReadAllBytes(bean.LocalPath));
                Assert.Equal("GET /p.exe HTTP/1.1 from 1000", server.Requests[2]);
            }
        }

        [Fact]
        public void IndexRepositoryDownloaderCopiesTwoPackagesFromAFolderRepository()
        {
            string repo = Path.Combine(dir, "repo");
            var beans = new ArrayList();
            foreach (string package in new[] { "pkg1", "pkg2" })
                foreach (string file in new[] { package + ".xml", package + ".exe" })
                {
                    Directory.CreateDirectory(Path.Combine(repo, package));
                    byte[] data = Content(file.Length * 100);
                    File.WriteAllBytes(Path.Combine(repo, package, file), data);
                    FileToDownloadBean bean = Bean(Path.Combine(repo, package, file), data, Path.Combine("local", package, file));
                    bean.Size = data.Length;
                    beans.Add(bean);
                }
            FreeSpace(1L << 30);
            var downloader = new IndexRepositoryDownloader { Logger = new NullLogger(), FileToDownloadBeanList = beans,
                Authenticator = new LocalFolderAuthenticator() };
            downloader.StartDownLoader();
            foreach (FileToDownloadBean bean in beans)
                Assert.Equal(File.ReadAllBytes(bean.ServerPath), File.ReadAllBytes(bean.LocalPath));
            Assert.Equal(beans.Cast<FileToDownloadBean>().Sum(x => x.Size), downloader.DownloadedBytes);
        }

        [Fact]
        public void ConnectionSettingsPicksDirectOrTheRegistryProxy()
        {
            using (var server = new LocalHttpServer())
            {
                server.Files["/a.bin"] = Content(10);
                Assert.Equal(CONNECTION_TYPE.DIRECT, Settings().GetConnectionForURL(server.Url("/a.bin")).ConnectionType);

                SetProxy("127.0.0.1:" + server.Port);
                ConnectionSettingsBean bean = Settings().GetConnectionForURL("http://updates.test/a.bin");
                Assert.Equal(CONNECTION_TYPE.PROXY, bean.ConnectionType);
                Assert.Equal(server.Port, bean.HostPort);
                Assert.Equal("HEAD http://updates.test/a.bin HTTP/1.1", server.Requests.Last());

                // The proxy written with its scheme, as the Internet settings allow.
                SetProxy("http://127.0.0.1:" + server.Port);
                Assert.Equal(server.Port, Settings().GetConnectionForURL("http://updates.test/b.bin").HostPort);
            }
        }

        [Fact]
        public void SocksFileDownloaderFetchesThroughMicrosocks()
        {
            string trusted = LocalHttpServer.TrustCertificate(dir, "localhost");
            Process socks = null;
            try
            {
                using (var server = new LocalHttpServer(new X509Certificate2(Path.Combine(dir, "c.pfx"), "t")))
                {
                    byte[] data = Content(6000);
                    server.Files["/s.bin"] = data;
                    socks = StartMicrosocks(out int port);
                    SetProxy("socks=127.0.0.1:" + port);
                    FileToDownloadBean bean = Bean(server.Url("/s.bin"), data, "s.bin");
                    FreeSpace(1L << 30);
                    HttpsFileDownloader downloader = Downloader(bean);
                    downloader.Certificates = new[] { "localhost" };
                    downloader.StartDownloadProcess();
                    Assert.Equal(DownloadStatus.Downloaded, bean.Status);
                    Assert.Equal(data, File.ReadAllBytes(bean.LocalPath));

                    // The certificate of "localhost" does not belong to the domain "host".
                    FileToDownloadBean other = Bean(server.Url("/s.bin"), data, "t.bin");
                    HttpsFileDownloader refusing = Downloader(other);
                    refusing.Certificates = new[] { "host" };
                    Assert.Throws<CertificateValidationException>(() => refusing.StartDownloadProcess());
                    Assert.False(File.Exists(other.LocalPath));
                }
            }
            finally
            {
                File.Delete(trusted);
                if (socks != null) { socks.Kill(); socks.Dispose(); }
            }
        }

        // A local folder needs no connection (the engine's TvsuUNCAuthenticator is Tvsu.Client's, which these Telrevex.Common downloads do not reach).
        private sealed class LocalFolderAuthenticator : IUncAuthenticator
        {
            public void Connect(string share) => throw new InvalidOperationException("A local folder needs no connection: " + share);
            public void Disconnect() { }
        }

        private static byte[] Content(int size) => Enumerable.Range(0, size).Select(i => (byte)(i * 7 + size)).ToArray();

        private static ConnectionSettings Settings() => new ConnectionSettings { Logger = new NullLogger() };

        private FileToDownloadBean Bean(string url, byte[] data, string name) => new FileToDownloadBean
        {
            ServerPath = url,
            LocalPath = Path.Combine(dir, name),
            CRC = SystemUpdate.Tests.Client.EngineFixture.Sha256(data)
        };

        private static HttpsFileDownloader Downloader(params FileToDownloadBean[] beans) =>
            new HttpsFileDownloader(new ArrayList(beans)) { ConnectionSettingsHandler = Settings(), Logger = new NullLogger(), RetryWaitTime = 0 };

        // The disk that holds the downloads: on Mono the code names it "/" (Path.VolumeSeparatorChar).
        private void FreeSpace(long bytes) => File.WriteAllText(Environment.GetEnvironmentVariable("SYSTEMUPDATE_WMI_FILE"),
            "<wmi><Win32_LogicalDisk><Name>/</Name><FreeSpace type=\"uint64\">" + bytes + "</FreeSpace></Win32_LogicalDisk></wmi>");

        private static void SetProxy(string server)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyEnable", 1);
                key.SetValue("ProxyServer", server);
            }
        }

        private static Process StartMicrosocks(out int port)
        {
            var probe = new TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Process socks = Process.Start(new ProcessStartInfo("microsocks", "-i 127.0.0.1 -p " + port) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            socks.BeginErrorReadLine();
            socks.BeginOutputReadLine();
            for (int i = 0; i < 50; i++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); break; } catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            return socks;
        }
    }
}
