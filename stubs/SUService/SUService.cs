// Stands in for the System Update service SUService (its code is not in the repo). While it runs it is
// "Running" in the service store of stubs/System.ServiceProcess (with its pid, so a killed service reads as
// Stopped). It serves the pipe SUPipeServer, each client that connects on its own thread, one message a
// connection (framing of Telrevex.Common.NamedPipes.ClientPipeConnection: 4-byte length, UTF-8):
//  - a command line "/execute <exe> /arguments <args> /directory <dir> /type COMMAND|SHELL [/timeout N] [/hide]"
//    (the order Tvsu.Installer.Executor reads) is run and its exit code is the answer;
//  - an SURequest XML (Tvsu.Client's ServiceInstaller) names an update by its id: the service finds it in the client's
//    secondary update database (sessionSE\secondaryupdates.ser, which the scheduled search saves), installs it
//    with the engine's own installers as a service does (EnvironmentManager.IsInstallByService), one request at
//    a time, and answers with an SUResponse holding the installer's return code and result.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Telrevex.DataTypes;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.GenericPackageInstaller;

namespace SUService
{
    public static class Program
    {
        private static readonly Regex CommandLine = new Regex(
            @"^\s*/execute\s+(.+?)\s+/arguments(?:\s+(.*?))?\s+/directory\s+(.+?)\s+/type\s+(\S+)(?:\s+/timeout\s+(\d+))?(\s+/hide)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static readonly object installLock = new object();

        public static int Main(string[] args)
        {
            string state = Path.Combine(ServiceController.StoreFolder, "suservice");
            Directory.CreateDirectory(ServiceController.StoreFolder);
            File.WriteAllText(state, ServiceControllerStatus.Running + "\n" + Process.GetCurrentProcess().Id);
            try
            {
                // The next instance is made before a client is served, so the pipe is never without a listener.
                var pipe = new NamedPipeServerStream("SUPipeServer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                while (true)
                {
                    pipe.WaitForConnection();
                    NamedPipeServerStream client = pipe;
                    pipe = new NamedPipeServerStream("SUPipeServer", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                    new Thread(() => Serve(client)).Start();
                }
            }
            finally
            {
                File.WriteAllText(state, ServiceControllerStatus.Stopped.ToString());
            }
        }

        private static void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    string request = Encoding.UTF8.GetString(ReadMessage(pipe));
                    byte[] answer = Encoding.UTF8.GetBytes(Answer(request));
                    pipe.Write(BitConverter.GetBytes(answer.Length), 0, 4);
                    pipe.Write(answer, 0, answer.Length);
                    pipe.Flush();
                    WaitForClientToClose(pipe);
                }
                catch (Exception)
                {
                    // the client gets no answer and reports it; the service goes on serving the others
                }
            }
        }

        private static string Answer(string request)
        {
            if (request.TrimStart().StartsWith("<"))
                return XmlStringSerializer.Serialize(Install(XmlStringSerializer.Deserialize<SURequest>(request)));
            return Execute(request).ToString();
        }

        /// <summary>Installs the update that the request names, the way the client's install process does it.</summary>
        private static SUResponse Install(SURequest request)
        {
            lock (installLock)
            {
                var updates = new Dictionary<string, Update>();
                var ids = new Dictionary<Update, string>();
                SecondaryDataBase.Instance.GetDataBase(ref updates, ref ids);
                Update update;
                int returnCode = int.MinValue;
                bool success = false;
                EnvironmentManager.Instance.IsInstallByService = true;
                EnvironmentManager.Instance.IsInstallerExecuted = false;
                if (updates.TryGetValue(request.Id, out update))
                {
                    Environment.CurrentDirectory = update.RepositoryType == RepositoryTypes.PRELOAD ? update.ServerURL : update.LocalPath;
                    EnvironmentManager.Instance.InstallerName = update.GetInstallCommands != null ? update.GetInstallCommands.InstallCommand : string.Empty;
                    Tvsu.GenericPackageInstaller.GenericPackageInstaller installer = request.ActionType == InstallType.MANUALINSTALL
                        ? new ManualInstaller(update) : GenericPackageInstallerFactory.GetInstallerFromService(update);
                    success = installer.InstallUpdate(ref returnCode);
                }
                var response = new SUResponse(request.ActionType, DataType.STRING, success, returnCode.ToString());
                response.IsInstallerExecuted = EnvironmentManager.Instance.IsInstallerExecuted;
                return response;
            }
        }

        /// <summary>Runs "/execute exe /arguments args /directory dir /type T [/timeout milliseconds] [/hide]"; int.MinValue when it cannot.</summary>
        private static int Execute(string command)
        {
            Match parts = CommandLine.Match(command);
            if (!parts.Success)
                return int.MinValue;
            string exe = parts.Groups[1].Value, dir = parts.Groups[3].Value;
            var start = new ProcessStartInfo(exe, parts.Groups[2].Value)
            {
                WorkingDirectory = dir,
                UseShellExecute = parts.Groups[4].Value.Equals("SHELL", StringComparison.OrdinalIgnoreCase),
                CreateNoWindow = parts.Groups[6].Success,
            };
            if (!Path.IsPathRooted(exe) && File.Exists(Path.Combine(dir, exe)))
                start.FileName = Path.Combine(dir, exe);
            try
            {
                using (Process process = Process.Start(start))
                {
                    int limit = parts.Groups[5].Success ? int.Parse(parts.Groups[5].Value) : -1;
                    if (!process.WaitForExit(limit))
                    {
                        process.Kill();
                        return int.MinValue;
                    }
                    return process.ExitCode;
                }
            }
            catch (Exception)
            {
                return int.MinValue;
            }
        }

        private static byte[] ReadMessage(Stream pipe)
        {
            byte[] length = ReadExactly(pipe, 4);
            return ReadExactly(pipe, BitConverter.ToInt32(length, 0));
        }

        /// <summary>Waits until the client closes its end, so that the answer is read before the pipe goes.</summary>
        private static void WaitForClientToClose(Stream pipe)
        {
            try { while (pipe.ReadByte() >= 0) { } } catch (IOException) { }
        }

        private static byte[] ReadExactly(Stream pipe, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
                if ((n = pipe.Read(buffer, read, count - read)) == 0)
                    throw new EndOfStreamException("The client closed the pipe SUPipeServer");
            return buffer;
        }
    }
}
