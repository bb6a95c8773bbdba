using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using Microsoft.CSharp;
using SystemUpdate.Tests.Client;
using SystemUpdate.Tests.Support;
using Telrevex.Common.NamedPipes;
using Telrevex.DataTypes;
using Telrevex.XmlPackageProcessor;
using Tvsu.Beans;
using Tvsu.Engine;
using Xunit;

namespace SystemUpdate.Tests.CommandLauncher
{
    /// <summary>Tvsu.Service.Client.CommandLauncher.exe run under Mono against the SUService, installUtil and sc stand-ins.</summary>
    public class CommandLauncherTests : IDisposable
    {
        private readonly string scratch = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
        private readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        private readonly Dictionary<string, string> env;

        public CommandLauncherTests()
        {
            Directory.CreateDirectory(Path.Combine(scratch, "tmp"));
            Directory.CreateDirectory(Path.Combine(scratch, "fw", "v4.0.30319"));
            File.Copy(Path.Combine(bin, "installUtil.exe"), Path.Combine(scratch, "fw", "v4.0.30319", "installUtil.exe"));
            string netKey = Path.Combine(scratch, "reg", "LocalMachine", "software", "microsoft", ".netframework");
            Directory.CreateDirectory(netKey);
            File.WriteAllText(Path.Combine(netKey, "values.xml"),
                "<values><value name=\"InstallRoot\" type=\"string\">" + scratch + "/fw/</value></values>");
            env = new Dictionary<string, string>
            {
                { "TMPDIR", Path.Combine(scratch, "tmp") + "/" },
                { "SYSTEMUPDATE_SCM_DIR", Path.Combine(scratch, "services") },
                { "MONO_REGISTRY_PATH", Path.Combine(scratch, "reg") },
                { "PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH") },
            };
        }

        public void Dispose()
        {
            Directory.Delete(scratch, true);
        }

        private int Launch(string argument, out string output)
        {
            return ProgramRunner.Run(Path.Combine(bin, "Tvsu.Service.Client.CommandLauncher.exe"), "\"" + argument + "\"", scratch, env, out output);
        }

        private string Log
        {
            get { return File.ReadAllText(Path.Combine(scratch, "tmp", "Tvsu.Service.Client.log")); }
        }

        private Process StartService(IDictionary<string, string> environment)
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SUService.exe") + "\"") { UseShellExecute = false };
            foreach (var pair in environment)
                start.EnvironmentVariables[pair.Key] = pair.Value;
            return Process.Start(start);
        }

        [Fact]
        public void RunsCommandsThroughTheRunningService()
        {
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_SCM_DIR", env["SYSTEMUPDATE_SCM_DIR"]);
            var controller = new ServiceController("SUService");
            using (Process service = StartService(env))
            {
                try
                {
                    string output;
                    Assert.Equal(0, Launch("/execute sh /arguments -c true /directory " + scratch + " /type COMMAND", out output));
                    Assert.Equal(7, Launch("/execute sh /arguments -c 'exit 7' /directory " + scratch + " /type COMMAND /hide", out output));
                    Assert.Equal(4, Launch(" /execute sh  /arguments -c 'exit 4' /directory " + scratch + " /type COMMAND ", out output));
                    Assert.Equal(ServiceControllerStatus.Running, controller.Status);
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
                }
            }
            // A service whose process is gone is not running.
            Assert.Equal(ServiceControllerStatus.Stopped, controller.Status);
            Environment.SetEnvironmentVariable("SYSTEMUPDATE_SCM_DIR", null);
        }

        [Fact]
        public void SeveralLaunchersAtOnceEachGetTheirOwnCommandsExitCode()
        {
            using (Process service = StartService(env))
            {
                try
                {
                    Task<int>[] launchers = Enumerable.Range(1, 4).Select(code => Task.Run(() =>
                        Launch("/execute sh /arguments -c 'sleep 1; exit " + code + "' /directory " + scratch + " /type COMMAND", out string output))).ToArray();
                    Assert.Equal(new[] { 1, 2, 3, 4 }, launchers.Select(launcher => launcher.Result));
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void ALauncherStartedByACommandOfTheServiceFinishes()
        {
            string inner = Path.Combine(scratch, "inner.sh");
            File.WriteAllText(inner, "mono \"" + Path.Combine(bin, "Tvsu.Service.Client.CommandLauncher.exe")
                + "\" \"/execute sh /arguments -c 'exit 5' /directory " + scratch + " /type COMMAND\"\n");
            using (Process service = StartService(env))
            {
                try
                {
                    Task<int> outer = Task.Run(() => Launch("/execute sh /arguments " + inner + " /directory " + scratch + " /type COMMAND", out string output));
                    Assert.True(outer.Wait(60000), "the launchers did not finish");
                    Assert.Equal(5, outer.Result);
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void AnSURequestInstallsTheUpdateItNamesAndAnswersWithTheInstallersResult()
        {
            ClientRegistry.Seed();
            string package = Directory.CreateDirectory(Path.Combine(scratch, "su01")).FullName + "/";
            var options = new CompilerParameters { GenerateExecutable = true, OutputAssembly = package + "setup.exe" };
            Assert.Empty(new CSharpCodeProvider().CompileAssemblyFromSource(options, "class Setup { static int Main() { return 3; } }").Errors);
            TestSigning.SignFile(package + "setup.exe");
            File.WriteAllText(package + "su01.xml", "<Package name=\"SU01\" id=\"su01\" version=\"1.0\" hide=\"False\" pcdDescriptor=\"0230\">"
                + "<Title default=\"EN\"><Desc id=\"EN\">Test update</Desc></Title><Severity type=\"2\" /><Reboot type=\"3\" />"
                + "<Install rc=\"0,3\" type=\"cmd\" default=\"EN\"><Cmdline id=\"EN\">setup.exe -s</Cmdline></Install></Package>");
            var processor = new PackageProcessor { File = package + "su01.xml" };
            using (var stream = File.OpenRead(processor.File))
                processor.LoadFromFile(stream);
            var update = new Update { Package = processor.Package, LocalPath = package, FileName = "su01.xml", RepositoryType = RepositoryTypes.LOCAL };
            // The update as the scheduled search saves it for the service (018 CommandLineParameters.SearchForUpdates).
            SecondaryDataBase.Instance.SaveDatabase(new Dictionary<string, Update> { { update.Id, update } }, new Dictionary<Update, string> { { update, update.Id } });
            using (Process service = StartService(new Dictionary<string, string> { { "SYSTEMUPDATE_SCM_DIR", env["SYSTEMUPDATE_SCM_DIR"] } }))
            {
                try
                {
                    var pipe = new ClientPipeConnection("SUPipeServer", ".");
                    pipe.Connect();
                    pipe.Write(XmlStringSerializer.Serialize(new SURequest(Telrevex.DataTypes.InstallType.INSTALL, update.Id)));
                    SUResponse response = XmlStringSerializer.Deserialize<SUResponse>(pipe.Read());
                    pipe.Close();
                    Assert.Equal("3", response.Data);
                    Assert.True(response.IsInstallSuccess);
                }
                finally
                {
                    service.Kill();
                }
            }
        }

        [Fact]
        public void InstallsAndRemovesTheService()
        {
            string output, state = Path.Combine(scratch, "services", "suservice");
            Assert.Equal(0, Launch("/i", out output));
            Assert.Equal("Stopped", File.ReadAllText(state).Trim());
            Assert.Equal(0, Launch("/u", out output));
            Assert.False(File.Exists(state), output);
        }

        [Fact]
        public void GivesUpWhenNoServiceAnswers()
        {
            string output;
            // Nothing ran the command (it would exit 3): the launcher's int.MinValue comes back, of which Linux keeps the low byte.
            Assert.Equal(int.MinValue & 0xFF, Launch("/execute sh /arguments -c 'exit 3' /directory " + scratch + " /type COMMAND", out output));
            Assert.Contains("Error executing command(Limited user-after a call to suservice)", Log);
        }
    }
}
