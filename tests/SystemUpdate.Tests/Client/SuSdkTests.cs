// The client engine's jobs through Tvsu.Sdk.SuSdk, as Tvsukernel calls them. The install folder is the test's output folder
// (ClientRegistry); the servers the code names (download.evritra.com) are a local server that the proxy setting reaches.
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Microsoft.CSharp;
using Microsoft.Win32;
using Telrevex.ConnectionSettings;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using SystemUpdate.Tests.Downloads;
using SystemUpdate.Tests.Support;
using Tvsu.Beans;
using Tvsu.Engine;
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
        // The registry keys that the packages' detect rules look for, this run's own.
        public readonly string Keys = @"SOFTWARE\SuSdkTest\" + Guid.NewGuid().ToString("N");
        private readonly string trusted;
        private readonly object[] saved;

        public EngineFixture()
        {
            ClientRegistry.Seed();
            // The sample machine, with the disk that holds Mono's paths ("/"), whose free space the downloads check.
            XDocument machine = XDocument.Load(Path.Combine(ProgramRunner.RepoRoot, "stubs", "System.Management", "machine.xml"));
            machine.Root.Add(new XElement("Win32_LogicalDisk", new XElement("Name", "/"), new XElement("FreeSpace", new XAttribute("type", "uint64"), 1L << 34)));
            machine.Save(Path.Combine(Dir, "machine.xml"));
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_WMI_FILE", Path.Combine(Dir, "machine.xml"));
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_SHARES", Path.Combine(Dir, "network"));
            // As Tvsukernel's command-line modes: no credential dialogs.
            ConnectionSettings.ShowDialog = false;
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

        // A signed package descriptor at folder\id\id.xml: applies when the dependency rule holds and the detect rule does not.
        public string Descriptor(string folder, string id, string dependencies, string files = "", int? packageType = null, int severity = 2, string reboot = "<Reboot type=\"0\" />")
        {
            string dir = Directory.CreateDirectory(Path.Combine(folder, id)).FullName, file = Path.Combine(dir, id + ".xml");
            // A package type is read from descriptors of version 2.30.
            File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + (packageType == null ? "" : "<?pcdDescriptor version=\"0230\"?>") + "<Package name=\"" + id.ToUpper() + "\" id=\"" + id
                + "\" version=\"1.0\" hide=\"False\"><Title default=\"EN\"><Desc id=\"EN\">Update " + id + "</Desc></Title><Severity type=\"" + severity + "\" />"
                + reboot + "<DiskSpaceNeeded>4096</DiskSpaceNeeded>" + (packageType == null ? "" : "<PackageType type=\"" + packageType + "\" />") + "<Install type=\"cmd\" default=\"EN\" rc=\"0\"><Cmdline id=\"EN\">%PACKAGEPATH%\\" + id + ".exe " + id
                + "</Cmdline></Install>"
                + "<DetectInstall><_RegistryKey><Key>HKLM\\" + Keys + "\\" + id + "</Key></_RegistryKey></DetectInstall>"
                + "<Dependencies>" + dependencies + "</Dependencies><Files>" + files + "</Files></Package>");
            TestSigning.SignXml(file);
            return dir;
        }

        // A file of a package folder as its descriptor lists it.
        public static string FileEntry(string dir, string name, string id = "") => "<File" + id + "><Name>" + name + "</Name><CRC>"
            + Sha256(File.ReadAllBytes(Path.Combine(dir, name))) + "</CRC><Size>" + new FileInfo(Path.Combine(dir, name)).Length + "</Size></File>";

        // An installer that writes the registry key Keys\<its argument> (the key the descriptor's detect rule looks for).
        public void Installer(string exe)
        {
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe },
                "class Setup { static int Main(string[] args) { Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@\"" + Keys + "\\\" + args[0]).Close(); return 0; } }");
            Assert.Empty(built.Errors);
        }

        public const string Holds = "<_RegistryKey><Key>HKLM\\SOFTWARE\\Evritra\\System Update</Key></_RegistryKey>";
        public const string Fails = "<_RegistryKey><Key>HKLM\\SOFTWARE\\SuSdkTest\\Missing</Key></_RegistryKey>";

        public static string Sha256(byte[] data) => BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "");

        public Update[] Search(params string[] repositories)
        {
            EnvironmentManager.Instance.AryStrLocalRepositories = repositories;
            Sdk.GetSystemProperties();
            return Sdk.GetApplicableUpdates(null, null);
        }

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

    // The engine is one per process (SuSdk.Instance, its settings and proxy): the test classes that drive it share one fixture.
    [CollectionDefinition("Engine")]
    public class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }

    [Collection("Engine")]
    public class SuSdkTests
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

            // eGather runs through the Executor with a /timeout: a program that does not end by then is stopped, and the run fails.
            string hang = Path.Combine(engine.Dir, "hang.exe");
            CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(new CompilerParameters { GenerateExecutable = true, OutputAssembly = hang },
                "class Hang { static void Main(string[] args) { System.Threading.Thread.Sleep(int.Parse(args[0])); } }");
            Assert.Empty(built.Errors);
            TestSigning.SignFile(hang);
            DateTime start = DateTime.Now;
            Assert.Equal(int.MinValue, new Tvsu.Installer.Executor("/execute " + hang + " /arguments 20000 /directory " + engine.Dir + " /type COMMAND /timeout 2000").Execute());
            Assert.True(DateTime.Now - start < TimeSpan.FromSeconds(15));
        }

        [Fact]
        public void SearchesALocalFolderRepository()
        {
            string repository = Path.Combine(engine.Dir, "local");
            engine.Descriptor(repository, "loca", EngineFixture.Holds);
            engine.Descriptor(repository, "locb", EngineFixture.Fails);
            engine.Descriptor(repository, "locc", EngineFixture.Holds);
            Update[] updates = engine.Search(repository);
            Assert.Equal(new[] { "loca", "locc" }, updates.Select(u => u.Id).OrderBy(id => id));
            Assert.All(updates, u => Assert.Equal(RepositoryTypes.LOCAL, u.RepositoryType));
        }

        [Fact]
        public void SearchesTheSupportCenterCatalog()
        {
            // The catalog of this machine type and system (named by its descriptor file), listing two signed descriptors.
            var packages = new StringBuilder();
            foreach (var (id, rule) in new[] { ("cata", EngineFixture.Holds), ("catb", EngineFixture.Fails) })
            {
                byte[] xml = File.ReadAllBytes(Path.Combine(engine.Descriptor(Path.Combine(engine.Dir, "catalog"), id, rule), id + ".xml"));
                engine.Server.Files["/packages/" + id + "/" + id + "_2_.xml"] = xml;
                packages.Append("<package><location>packages/" + id + "/" + id + "_2_.xml</location><category>Driver</category>"
                    + "<oslangs><oslang>EN</oslang></oslangs><checksum>" + EngineFixture.Sha256(xml) + "</checksum></package>");
            }
            byte[] catalog = Encoding.UTF8.GetBytes("<catalog count=\"2\">" + packages + "</catalog>");
            engine.Server.Files["/catalog/20AN_Win10.xml"] = catalog;
            engine.Server.Files["/catalog/20AN_Win10_DESC.xml"] = Encoding.UTF8.GetBytes(
                "<descriptor><location>20AN_Win10.xml</location><checksum>" + EngineFixture.Sha256(catalog) + "</checksum></descriptor>");
            Update found = Assert.Single(engine.Search("SUPPORTCENTER"));
            Assert.Equal("cata", found.Id);
            Assert.Equal(RepositoryTypes.SUPPORTCENTER, found.RepositoryType);

            // A catalog that does not match its descriptor's checksum is reported as a catalog error (the network is up).
            engine.Server.Files["/catalog/20AN_Win10_DESC.xml"] = Encoding.UTF8.GetBytes(
                "<descriptor><location>20AN_Win10.xml</location><checksum>" + EngineFixture.Sha256(new byte[1]) + "</checksum></descriptor>");
            var errors = new List<Exception>();
            engine.Sdk.GetSystemProperties();
            Assert.Empty(engine.Sdk.GetApplicableUpdates(null, errors.Add));
            Assert.IsType<CatalogErrorException>(Assert.Single(errors));
        }

        [Fact]
        public void SearchesAUncRepositoryWithTheSavedCredentials()
        {
            // The share \\susdkserver\updates (on the network folder of the mpr stand-in) takes one account.
            string share = Path.Combine(engine.Dir, "network", "susdkserver", "updates");
            engine.Descriptor(share, "unca", EngineFixture.Holds);
            File.WriteAllText(share + ".account", "alice\nsecret\n");
            UNCAccessWithCredentials.SaveCredential(@"\\susdkserver\updates", "alice", "wrong", false);
            Assert.Throws<ConnectionFailureException>(() => engine.Search(@"\\susdkserver\updates"));

            UNCAccessWithCredentials.SaveCredential(@"\\susdkserver\updates", "alice", "secret", false);
            Update unc = Assert.Single(engine.Search(@"\\susdkserver\updates"));
            Assert.Equal("unca", unc.Id);
            Assert.Equal(RepositoryTypes.LOCAL, unc.RepositoryType);
        }

        [Fact]
        public void InstallsWhenTheInstallerIsSignedAndRecordsTheHistory()
        {
            string repository = Path.Combine(engine.Dir, "install");
            foreach (string id in new[] { "insa", "insb" })
            {
                string dir = Directory.CreateDirectory(Path.Combine(repository, id)).FullName;
                engine.Installer(Path.Combine(dir, id + ".exe"));
                if (id == "insa") TestSigning.SignFile(Path.Combine(dir, id + ".exe"));
                engine.Descriptor(repository, id, EngineFixture.Holds, "<Installer>" + EngineFixture.FileEntry(dir, id + ".exe") + "</Installer>");
            }
            Update[] installed = engine.Sdk.InstallUpdates(engine.Search(repository), null, null);

            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, installed.Single(u => u.Id == "insa").Status);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(engine.Keys + @"\insa"));
            Assert.Equal(UpdateStatus.INSTALL_FAILED, installed.Single(u => u.Id == "insb").Status);
            Assert.Null(Registry.LocalMachine.OpenSubKey(engine.Keys + @"\insb"));

            string history = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra", "SystemUpdate", "sessionSE", "update_history.db");
            using (var connection = new SQLiteConnection("Data Source=" + history))
            {
                connection.Open();
                var query = new SQLiteCommand("select status from updatehistory where id in ('insa', 'insb') order by id", connection);
                using (SQLiteDataReader rows = query.ExecuteReader())
                    Assert.Equal(new[] { "InstallSuccess", "InstallFailed" }, rows.Cast<System.Data.IDataRecord>().Select(r => r.GetString(0)).ToArray());
            }
        }

        [Fact]
        public void FetchesTheReadmeAndLicense()
        {
            string repository = Path.Combine(engine.Dir, "docs"), dir = Directory.CreateDirectory(Path.Combine(repository, "doca")).FullName;
            File.WriteAllText(Path.Combine(dir, "doca.txt"), "Read me first");
            File.WriteAllText(Path.Combine(dir, "doca_lic.txt"), "Licensed to the test");
            engine.Descriptor(repository, "doca", EngineFixture.Holds, "<Readme default=\"EN\">" + EngineFixture.FileEntry(dir, "doca.txt", " id=\"EN\"")
                + "</Readme><License default=\"EN\">" + EngineFixture.FileEntry(dir, "doca_lic.txt", " id=\"EN\"") + "</License>");
            Update update = engine.Search(repository).Single();
            Assert.Equal("Read me first", File.ReadAllText(engine.Sdk.GetReadme(update)));
            Assert.Equal("Licensed to the test", File.ReadAllText(engine.Sdk.GetLicense(update)));
        }

        [Fact]
        public void SearchesAndInstallsUpdatesThatNameEachOtherAsCoreqs()
        {
            // cora needs corb and corc, corb needs cora: both are listed and installed after corc, which needs none.
            string repository = Path.Combine(engine.Dir, "coreq");
            foreach (string id in new[] { "cora", "corb", "corc" })
            {
                string dir = Directory.CreateDirectory(Path.Combine(repository, id)).FullName;
                engine.Installer(Path.Combine(dir, id + ".exe"));
                TestSigning.SignFile(Path.Combine(dir, id + ".exe"));
                string coreqs = id == "cora" ? "<_Coreq name=\"CORB\"><Version>1.0</Version></_Coreq><_Coreq name=\"CORC\"><Version>1.0</Version></_Coreq>"
                    : id == "corb" ? "<_Coreq name=\"CORA\"><Version>1.0</Version></_Coreq>" : "";
                engine.Descriptor(repository, id, "<Or>" + EngineFixture.Holds + coreqs + "</Or>", "<Installer>" + EngineFixture.FileEntry(dir, id + ".exe") + "</Installer>");
            }
            Update[] updates = engine.Search(repository);
            Assert.Equal(new[] { "cora", "corb", "corc" }, updates.Select(u => u.Id).OrderBy(id => id));
            Assert.Equal("corc", updates[0].Id);
            Update[] installed = engine.Sdk.InstallUpdates(updates, null, null);
            Assert.All(installed, u => Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, u.Status));
        }

        [Fact]
        public void CancelsARunningSearch()
        {
            string repository = Path.Combine(engine.Dir, "cancel");
            engine.Descriptor(repository, "cana", EngineFixture.Holds);
            EnvironmentManager.Instance.AryStrLocalRepositories = new[] { repository };
            engine.Sdk.GetSystemProperties();
            // The user cancels while the repository's folders are searched.
            bool running = false;
            Assert.Throws<UserCancelException>(() => engine.Sdk.GetApplicableUpdates(folder =>
            {
                running = engine.Sdk.IsTaskRunning();
                engine.Sdk.CancelCurrentTask();
            }, null));
            Assert.True(running);
        }

        [Fact]
        public void ReportsAMissingRepositoryAndLeavesOutMalformedAndTamperedDescriptors()
        {
            string repository = Path.Combine(engine.Dir, "errors");
            engine.Descriptor(repository, "erra", EngineFixture.Holds);
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(repository, "errb")).FullName, "errb.xml"), "<Package name=\"ERRB\"");
            string tampered = Path.Combine(engine.Descriptor(repository, "errc", EngineFixture.Holds), "errc.xml");
            File.WriteAllText(tampered, File.ReadAllText(tampered).Replace("Update errc", "Update errc, changed"));
            EnvironmentManager.Instance.AryStrLocalRepositories = new[] { Path.Combine(engine.Dir, "missing"), repository };
            engine.Sdk.GetSystemProperties();
            var errors = new List<Exception>();
            Assert.Equal(new[] { "erra" }, engine.Sdk.GetApplicableUpdates(null, errors.Add).Select(u => u.Id));
            // The error delegate hears of the missing folder (and of the downloaders that pass over a repository they do not serve).
            Assert.Contains("missing", Assert.Single(errors.OfType<ConnectionFailureException>()).Message);
        }

        [Fact]
        public void DeclinesReloadsAndRestoresAnUpdate()
        {
            string repository = Path.Combine(engine.Dir, "hidden");
            engine.Descriptor(repository, "hida", EngineFixture.Holds);
            engine.Descriptor(repository, "hidb", EngineFixture.Holds);
            engine.Sdk.DeclineUpdate(engine.Search(repository).Single(u => u.Id == "hidb"));

            // The next search brings it back declined, out of the pick list; the hidden list reloads its descriptor.
            Assert.Equal(UpdateStatus.DECLINED, engine.Search(repository).Single(u => u.Id == "hidb").Status);
            engine.Sdk.ReloadUpdateData();
            Update hidden = engine.Sdk.GetUpdatesByStatus(UpdateStatus.DECLINED).Single(u => u.Id == "hidb");
            Assert.Equal("Update hidb", hidden.Title);
            Assert.DoesNotContain(engine.Sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST), u => u.Id == "hidb");

            // A new start reads it back from the database file, and refuses a file that holds a type the engine does not save there.
            Assert.Equal(new[] { "hidb" }, DeclinedAtNextStart());
            string file = EnvironmentManager.GetAppDataFolder() + "sessionSE\\updates.ser";
            object[] saved;
            using (FileStream stream = File.OpenRead(file))
                saved = (object[])new BinaryFormatter().Deserialize(stream);
            ((Hashtable)saved[1])["other"] = new Version(1, 0);
            using (FileStream stream = File.Create(file))
                new BinaryFormatter().Serialize(stream, saved);
            Assert.Empty(DeclinedAtNextStart());

            engine.Sdk.RestoreDeclinedUpdates(new[] { hidden });
            Assert.Empty(engine.Sdk.GetUpdatesByStatus(UpdateStatus.DECLINED));
            Assert.Contains(engine.Sdk.GetUpdatesByStatus(UpdateStatus.PICK_LIST), u => u.Id == "hidb");
        }

        // The declined updates of the database as the next start of the engine loads it from its file; the running engine keeps its own.
        private static string[] DeclinedAtNextStart()
        {
            FieldInfo instance = typeof(DataBase).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
            object running = instance.GetValue(null);
            instance.SetValue(null, null);
            try
            {
                return DataBase.Instance.GetUpdateWithStatus(UpdateStatus.DECLINED).Cast<Update>().Select(u => u.Id).ToArray();
            }
            finally
            {
                instance.SetValue(null, running);
            }
        }
    }
}
