using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml;
using Microsoft.CSharp;
using SystemUpdate.Tests.Support;
using Xunit;

namespace SystemUpdate.Tests.ConfigScheduledTask
{
    /// <summary>Runs ConfigScheduledTask.exe under Mono with a scratch registry and install folder; the schtasks stand-in keeps the tasks it makes.</summary>
    public class ConfigScheduledTaskTests : IDisposable
    {
        private static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cst" + Guid.NewGuid().ToString("N"));
        private string Install { get { return Path.Combine(dir, "inst") + "/"; } }
        private string Shim { get { return Install + "tvsuShim.exe"; } }
        private string Marker { get { return Path.Combine(dir, "shim.txt"); } }

        public ConfigScheduledTaskTests()
        {
            string key = Path.Combine(dir, "reg", "LocalMachine", "software", "evritra", "system update");
            Directory.CreateDirectory(key);
            Directory.CreateDirectory(Install);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"InstallationDir\" type=\"string\">" + Install + "</value></values>");
            foreach (string template in Directory.GetFiles(Bin, "TVSUUpdateTask*.xml"))
                File.Copy(template, Install + Path.GetFileName(template));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private void Run(string args)
        {
            var env = new Dictionary<string, string>
            {
                { "MONO_REGISTRY_PATH", Path.Combine(dir, "reg") },
                { "SCHTASKS_STORE", Path.Combine(dir, "store") },
                { "PATH", Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH") },
            };
            ProgramRunner.Run(Path.Combine(Bin, "ConfigScheduledTask.exe"), args, dir, env, out _);
        }

        private string Task(string name, string path)
        {
            string file = Path.Combine(dir, "store", "TELREVEX", name + ".xml");
            if (!File.Exists(file)) return null;
            var doc = new XmlDocument();
            doc.Load(file);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("t", "http://schemas.microsoft.com/windows/2004/02/mit/task");
            XmlNode node = doc.SelectSingleNode("/t:Task/t:" + path.Replace("/", "/t:"), ns);
            return node == null ? string.Empty : node.InnerXml;
        }

        private void MakeShim()
        {
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = Shim };
            string source = "class Shim { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + Marker + "\", string.Join(\" \", a)); } }";
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, source).Errors);
        }

        [Fact]
        public void CreateMakesTheWeeklyTaskOnTheGivenDayAndTheLogOnTask()
        {
            Run("create 2030-05-06T11:00:00 2 \"/CM -search R -action LIST\"");
            Assert.Equal("2030-05-06T11:00:00", Task("TVSUUpdateTask", "Triggers/CalendarTrigger/StartBoundary"));
            Assert.Contains("<Tuesday", Task("TVSUUpdateTask", "Triggers/CalendarTrigger/ScheduleByWeek/DaysOfWeek"));
            Assert.Equal("\"" + Shim + "\"", Task("TVSUUpdateTask", "Actions/Exec/Command"));
            Assert.Equal("/CM -search R -action LIST", Task("TVSUUpdateTask", "Actions/Exec/Arguments"));
            Assert.Equal("\"" + Shim + "\"", Task("TVSUUpdateTask_UserLogOn", "Actions/Exec/Command"));
        }

        [Fact]
        public void UpdateMakesAMonthlyTaskAndThenAWeeklyOneInItsPlace()
        {
            Run("UPDATE 2030-05-06T11:00:00 15 1 \"/CM -search C\"");
            Assert.Equal("15", Task("TVSUUpdateTask", "Triggers/CalendarTrigger/ScheduleByMonth/DaysOfMonth/Day"));
            Run("UPDATE 2030-06-01T09:00:00 0 2 \"/CM -search C\"");
            Assert.Equal(string.Empty, Task("TVSUUpdateTask", "Triggers/CalendarTrigger/ScheduleByMonth"));
            Assert.Contains("<Sunday", Task("TVSUUpdateTask", "Triggers/CalendarTrigger/ScheduleByWeek/DaysOfWeek"));
            Assert.NotNull(Task("TVSUUpdateTask_UserLogOn", "Actions"));
        }

        [Fact]
        public void DisableAndEnableSwitchTheUpdateTask()
        {
            Run("CREATE 2030-05-06T11:00:00 1 /CM");
            Run("DISABLE");
            Assert.Equal("false", Task("TVSUUpdateTask", "Settings/Enabled"));
            Run("Enable");
            Assert.Equal("true", Task("TVSUUpdateTask", "Settings/Enabled"));
        }

        [Fact]
        public void DeleteRemovesEveryTask()
        {
            Run("CREATE 2030-05-06T11:00:00 1 /CM");
            Run("CREATELOGINTASK");
            Assert.Equal(3, Directory.GetFiles(Path.Combine(dir, "store"), "*.xml", SearchOption.AllDirectories).Length);
            Run("DELETE");
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "store"), "*.xml", SearchOption.AllDirectories));
        }

        [Fact]
        public void LoginTaskIsCreatedAndDeleted()
        {
            Run("CREATELOGINTASK");
            Assert.Equal("\"" + Install + "ConfigScheduledTask.exe\"", Task("TVSUUpdateTask_Login", "Actions/Exec/Command"));
            Run("DELETELOGINTASK");
            Assert.Null(Task("TVSUUpdateTask_Login", "Actions"));
        }

        [Fact]
        public void DeleteLoginTaskRunsNoShimThatIsUnsignedOrSignedByAnUntrustedCertificate()
        {
            MakeShim();
            Run("DELETELOGINTASK");
            TestSigning.SignFile(Shim, false);
            Run("DELETELOGINTASK");
            Thread.Sleep(3000);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void DeleteLoginTaskRunsAShimSignedWithATrustedCertificate()
        {
            MakeShim();
            TestSigning.SignFile(Shim);
            Run("DELETELOGINTASK");
            for (int i = 0; i < 300 && (!File.Exists(Marker) || new FileInfo(Marker).Length == 0); i++) Thread.Sleep(100);
            Assert.Equal("/CM -search C -action INSTALL -includerebootpackages 1,3,4,5 -noicon -noreboot -nolicense -defaultupdate -schtask", File.ReadAllText(Marker));
        }

        [Fact]
        public void CreateWithoutItsArgumentsEndsQuietlyAndMakesNoTask()
        {
            Run("CREATE 2030-05-06T11:00:00");
            Assert.False(Directory.Exists(Path.Combine(dir, "store")));
        }
    }
}
