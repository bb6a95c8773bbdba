using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SystemUpdate.Tests.Support;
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

        private Process StartService()
        {
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(bin, "SUService.exe") + "\"") { UseShellExecute = false };
            foreach (var pair in env)
                start.EnvironmentVariables[pair.Key] = pair.Value;
            return Process.Start(start);
        }

        [Fact]
        public void RunsCommandsThroughTheRunningService()
        {
            using (Process service = StartService())
            {
                try
                {
                    string output;
                    // Not 0: a launcher that gives up exits with int.MinValue, whose low byte is 0 (GivesUpWhenNoServiceAnswers).
                    Assert.Equal(7, Launch("/execute sh /arguments -c 'exit 7' /directory " + scratch + " /type COMMAND", out output));
                }
                finally
                {
                    service.Kill();
                    service.WaitForExit();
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
