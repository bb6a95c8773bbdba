using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SystemUpdate.Tests.Support
{
    /// <summary>Runs a built program of the repo under Mono the way README says: Windows paths mapped by stubs/iomap.</summary>
    public static class ProgramRunner
    {
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (dir != null && !File.Exists(Path.Combine(dir.FullName, "SystemUpdate.sln")))
                    dir = dir.Parent;
                if (dir == null) throw new InvalidOperationException("SystemUpdate.sln not found above the test folder");
                return dir.FullName;
            }
        }

        public static string IoMap
        {
            get { return Path.Combine(RepoRoot, "stubs", "iomap", "libiomap.so"); }
        }

        /// <summary>Runs "mono exe args" in workDir with the given environment added; returns the exit code and all output.</summary>
        public static int Run(string exe, string args, string workDir, IDictionary<string, string> env, out string output)
        {
            var psi = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables["LD_PRELOAD"] = IoMap;
            psi.EnvironmentVariables["MONO_ENV_OPTIONS"] = "--profile=iomap";
            if (env != null)
                foreach (var pair in env)
                    psi.EnvironmentVariables[pair.Key] = pair.Value;
            using (var process = Process.Start(psi))
            {
                process.StandardInput.Close();
                var stderr = process.StandardError.ReadToEndAsync();
                string stdout = process.StandardOutput.ReadToEnd();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException(exe + " " + args + " did not finish");
                }
                output = stdout + stderr.Result;
                return process.ExitCode;
            }
        }
    }
}
