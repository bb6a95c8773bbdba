// Tvsukernel's /CM modes (CommandLineParameters), created as Startup.LaunchCommandLine creates it, over local-folder
// repositories of hand-made packages. Mono cannot compile StartCommanLineParameters or StartCommanLineParametersForEService
// (they name the WPF dialog Messages), so the tests take the steps they take, in their order: for the classic mode
// ValidateArguments, SearchForUpdates, FilterUpdates (then the -packagetypes filter), and for INSTALL the
// DownloadAndInstallSpecificUpdates call; for /CM SEARCH the EService steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Win32;
using SystemUpdate.Tests.Client;
using SystemUpdate.Tests.Support;
using XmlHelp = Telrevex.XmlHelp.XmlHelp;
using Tvsu.Beans;
using Tvsu.Environment;
using Tvsukernel;
using Xunit;

namespace SystemUpdate.Tests.Kernel
{
    [Collection("Engine")]
    public class CommandLineParametersTests
    {
        private readonly EngineFixture engine;
        private readonly CommandLineParameters cmdLine = new CommandLineParameters();

        public CommandLineParametersTests(EngineFixture engine)
        {
            this.engine = engine;
        }

        private object Step(string name, params object[] args)
        {
            return typeof(CommandLineParameters).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cmdLine, args);
        }

        private static Update[] Updates => (Update[])typeof(CommandLineParameters).GetField("updates", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        // Validates the arguments, then searches and filters as the classic mode does; the updates it would act on.
        private Update[] SearchAndFilter(string arguments)
        {
            Assert.True((bool)Step("ValidateArguments", (object)arguments.Split(' ')));
            Step("SearchForUpdates");
            Step("FilterUpdates");
            return Updates;
        }

        [Fact]
        public void RejectsFewerThanFourArgumentsAndUnknownFlags()
        {
            // StartCommanLineParameters returns at once, doing nothing, when ValidateArguments refuses.
            Assert.False((bool)Step("ValidateArguments", (object)new[] { "-search", "A", "-action" }));
            Assert.False((bool)Step("ValidateArguments", (object)new[] { "-search", "A", "-action", "LIST", "-quiet" }));
        }

        [Fact]
        public void EServiceSearchWritesTheApplicableUpdatesAndItsProgress()
        {
            // /CM SEARCH: StartCommanLineParametersForEService sets the EService mode and names its two files, then takes these steps.
            string repository = Path.Combine(engine.Dir, "cm-eservice"), session = EnvironmentManager.GetAppDataFolder() + "sessionSE\\";
            engine.Descriptor(repository, "cmsa", EngineFixture.Holds);
            engine.Descriptor(repository, "cmsb", EngineFixture.Fails);
            engine.Descriptor(repository, "cmsc", EngineFixture.Holds, reboot: "");
            EnvironmentManager.Instance.AryStrLocalRepositories = new[] { repository };
            typeof(CommandLineParameters).GetField("strXmlFileForEService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, XmlHelp.StrXmlFileForEService = session + "searchresult.xml");
            typeof(CommandLineParameters).GetField("strProgressFileForEService", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, XmlHelp.StrProgressFileForEService = session + "searchprogress.xml");
            EnvironmentManager.BOOBEUpdate = EnvironmentManager.BEServiceMode = true;
            try
            {
                foreach (string step in new[] { "CleanUpBeforeEServiceSearch", "SearchForUpdatesEService", "SaveDatabase", "LogSearchResultForEService" })
                    Step(step);
            }
            finally
            {
                EnvironmentManager.BOOBEUpdate = EnvironmentManager.BEServiceMode = false;
            }

            Assert.Equal(new[] { "cmsa", "cmsc" }, XDocument.Load(session + "searchresult.xml").Root.Elements("Package").Select(p => (string)p.Attribute("id")).OrderBy(id => id));
            // The search's progress thread is a foreground thread: the program ends once it has written its last step.
            XElement progress = null;
            for (int wait = 0; wait < 300 && (string)progress?.Element("Step") != "Finished"; wait++)
            {
                Thread.Sleep(100);
                try { progress = XDocument.Load(session + "searchprogress.xml").Root; } catch (XmlException) { } catch (IOException) { }
            }
            Assert.Equal("Finished", (string)progress.Element("Step"));
            Assert.Equal("100", (string)progress.Element("Percentage"));

            // /CM INSTALL reads back the saved updates that packagetoinstall.xml lists; a file that holds a type the engine does not
            // save there is refused, and the list stays as it was.
            Update[] found = Updates;
            Step("InitializeDataBase", new List<string> { "CMSC" });
            Assert.Equal(new[] { "cmsc" }, Updates.Select(u => u.Id));
            var selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(Update), new StreamingContext(StreamingContextStates.All), new WithVersion());
            using (FileStream file = File.Create(session + "updateseservice.ser"))
                new BinaryFormatter { SurrogateSelector = selector }.Serialize(file, found);
            Step("InitializeDataBase", new List<string> { "CMSA" });
            Assert.Equal(new[] { "cmsc" }, Updates.Select(u => u.Id));
        }

        // Saves an update with one value more, of a type that the engine does not save.
        private sealed class WithVersion : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                ((ISerializable)obj).GetObjectData(info, context);
                info.AddValue("other", new Version(1, 0));
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => null;
        }

        [Fact]
        public void CriticalSearchLeavesOutANonCriticalUpdateButListsAnExtraOne()
        {
            string repository = Path.Combine(engine.Dir, "cm-critical");
            engine.Descriptor(repository, "cmca", EngineFixture.Holds);
            engine.Descriptor(repository, "cmcx", EngineFixture.Holds, severity: 9);
            Assert.Equal(new[] { "cmca", "cmcx" }, SearchAndFilter("-search A -action LIST -repository " + repository).Select(u => u.Id).OrderBy(id => id));
            // An Extra update is listed whatever the search, and never downloaded.
            Assert.Equal(new[] { "cmcx" }, SearchAndFilter("-search C -action LIST -repository " + repository).Select(u => u.Id));
            Assert.Equal(new[] { "cmca" }, SearchAndFilter("-search A -action DOWNLOAD -repository " + repository).Select(u => u.Id));
        }

        [Fact]
        public void PackageTypesFilterByType()
        {
            string repository = Path.Combine(engine.Dir, "cm-types");
            engine.Descriptor(repository, "cmta", EngineFixture.Holds, packageType: 2);
            engine.Descriptor(repository, "cmtb", EngineFixture.Holds, packageType: 1);
            engine.Descriptor(repository, "cmtc", EngineFixture.Holds, packageType: 4);
            SearchAndFilter("-search A -action LIST -packagetypes 24 -repository " + repository);
            Update[] kept = (Update[])Step("FilterUpdatesByPackageType", (object)Updates);
            Assert.Equal(new[] { "cmta", "cmtc" }, kept.Select(u => u.Id).OrderBy(id => id));
        }

        [Fact]
        public void InstallActionInstallsTheDefaultRebootUpdate()
        {
            string repository = Path.Combine(engine.Dir, "cm-install"), dir = Directory.CreateDirectory(Path.Combine(repository, "cmia")).FullName;
            engine.Installer(Path.Combine(dir, "cmia.exe"));
            TestSigning.SignFile(Path.Combine(dir, "cmia.exe"));
            engine.Descriptor(repository, "cmia", EngineFixture.Holds, "<Installer>" + EngineFixture.FileEntry(dir, "cmia.exe") + "</Installer>");

            Update[] firstRound = SearchAndFilter("-search A -action INSTALL -noicon -nolicense -repository " + repository);
            object[] args = { firstRound };
            Step("DownloadAndInstallSpecificUpdates", args);
            Assert.Equal(UpdateStatus.INSTALL_SUCCESSFUL, ((Update[])args[0]).Single().Status);
            Assert.NotNull(Registry.LocalMachine.OpenSubKey(engine.Keys + @"\cmia"));
        }

        [Fact]
        public void LoginTaskDeletesTheLogOnScheduledTask()
        {
            // The log-on task as ConfigScheduledTask makes it, in the schtasks stand-in's store that the programs find through PATH.
            string bin = AppDomain.CurrentDomain.BaseDirectory, store = Path.Combine(engine.Dir, "tasks"), path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("SCHTASKS_STORE", store);
            Environment.SetEnvironmentVariable("PATH", bin + Path.PathSeparator + path);
            try
            {
                Assert.Equal(0, ProgramRunner.Run(Path.Combine(bin, "schtasks.exe"), "/Create /TN \"TELREVEX\\TVSUUpdateTask_Login\" /XML \""
                    + Path.Combine(bin, "TVSUUpdateTask_Login.xml") + "\" /F", engine.Dir, null, out string output));
                Assert.True(File.Exists(Path.Combine(store, "TELREVEX", "TVSUUpdateTask_Login.xml")), output);

                Assert.True((bool)Step("ValidateArguments", (object)new[] { "-search", "C", "-action", "INSTALL", "logintask" }));
                Assert.True(cmdLine.IsLoginSchedule);
                Step("UpdateScheduleTask");
                Assert.False(File.Exists(Path.Combine(store, "TELREVEX", "TVSUUpdateTask_Login.xml")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("SCHTASKS_STORE", null);
            }
        }
    }
}
