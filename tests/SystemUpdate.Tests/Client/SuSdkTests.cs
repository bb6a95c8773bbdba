// The client engine's jobs through Tvsu.Sdk.SuSdk, as Tvsukernel calls them. The install folder is the test's output folder
// (ClientRegistry); the servers the code names (download.evritra.com) are a local server that the proxy setting reaches.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.Win32;
using SystemUpdate.Tests.Downloads;
using SystemUpdate.Tests.Support;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsu.Sdk;
using Xunit;

namespace SystemUpdate.Tests.Client
{
    public sealed class EngineFixture : IDisposable
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "susdk-" + Guid.NewGuid().ToString("N"))).FullName;
        internal readonly LocalHttpServer Server;
        private readonly string trusted;
        private readonly object[] saved;

        public EngineFixture()
        {
            ClientRegistry.Seed();
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_WMI_FILE", Path.Combine(ProgramRunner.RepoRoot, "stubs", "System.Management", "machine.xml"));
            trusted = LocalHttpServer.TrustCertificate(Dir, "download.evritra.com");
            Server = new LocalHttpServer(new X509Certificate2(Path.Combine(Dir, "c.pfx"), "t"), true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                saved = new[] { key.GetValue("ProxyEnable"), key.GetValue("ProxyServer") };
                key.SetValue("ProxyEnable", 1);
                key.SetValue("ProxyServer", "127.0.0.1:" + Server.Port);
            }
            Server.Files["/SSClientCommon/" + ClientRegistry.HelloLevel.Replace('.', '_') + ".xml"] = Encoding.UTF8.GetBytes(
                "<LevelDescriptor><Description>Level " + ClientRegistry.HelloLevel + "</Description><CurrentVersion>" + ClientRegistry.HelloLevel
                + "</CurrentVersion><Properties><Property><Key>Valid_TimeSpan</Key><Value>45</Value></Property></Properties></LevelDescriptor>");
        }

        public SuSdk Sdk => SuSdk.Instance;

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyEnable", saved[0] ?? 0);
                if (saved[1] == null) key.DeleteValue("ProxyServer", false); else key.SetValue("ProxyServer", saved[1]);
            }
            Server.Dispose();
            File.Delete(trusted);
            Directory.Delete(Dir, true);
        }
    }

    public class SuSdkTests : IClassFixture<EngineFixture>
    {
        private readonly EngineFixture engine;

        public SuSdkTests(EngineFixture engine)
        {
            this.engine = engine;
        }

        [Fact]
        public void StartsAndGetsTheSystemPropertiesFromHelloAndEgather()
        {
            SystemProperties properties = engine.Sdk.GetSystemProperties();
            // The level file's properties reach the settings; eGather (IA.exe) reads the machine, the mapping names its system.
            Assert.Contains(engine.Server.Requests, r => r.StartsWith("GET /SSClientCommon/05_03_00.xml "));
            Assert.Equal("45", EnvironmentManager.Instance.Valid_TimeSpan);
            Assert.Equal("20AN00CAUS", properties.Mtm);
            Assert.Equal("Windows 10", properties.Os);
            Assert.Equal("EN", properties.OsLanguage);
        }
    }
}
