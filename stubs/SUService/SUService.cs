// Stands in for the System Update service SUService (its code is not in the repo). While it runs it is
// "Running" in the service store of stubs/System.ServiceProcess. It serves the pipe SUPipeServer, one
// message a connection (framing of Telrevex.Common.NamedPipes.ClientPipeConnection: 4-byte length, UTF-8):
//  - a command line "/execute <exe> /arguments <args> /directory <dir> /type COMMAND|SHELL [/timeout N] [/hide]"
//    is run and its exit code is the answer;
//  - an SURequest XML is answered with an SUResponse: this stand-in keeps no update database, so it
//    answers that no installer was executed.
// "SUService.exe /once" serves one connection and stops.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.ServiceProcess;
using System.Text;
using Telrevex.DataTypes;

namespace SUService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string state = Path.Combine(ServiceController.StoreFolder, "suservice");
            Directory.CreateDirectory(ServiceController.StoreFolder);
            bool once = args.Length > 0 && args[0] == "/once";
            File.WriteAllText(state, ServiceControllerStatus.Running.ToString());
            try
            {
                do
                {
                    using (var pipe = new NamedPipeServerStream("SUPipeServer", PipeDirection.InOut, 1))
                    {
                        pipe.WaitForConnection();
                        string request = Encoding.UTF8.GetString(ReadMessage(pipe));
                        byte[] answer = Encoding.UTF8.GetBytes(Answer(request));
                        pipe.Write(BitConverter.GetBytes(answer.Length), 0, 4);
                        pipe.Write(answer, 0, answer.Length);
                        pipe.Flush();
                        ReadMessageOrEnd(pipe);
                    }
                } while (!once);
            }
            finally
            {
                File.WriteAllText(state, ServiceControllerStatus.Stopped.ToString());
            }
            return 0;
        }

        private static string Answer(string request)
        {
            if (request.TrimStart().StartsWith("<"))
            {
                SURequest suRequest = XmlStringSerializer.Deserialize<SURequest>(request);
                var response = new SUResponse(suRequest.ActionType, DataType.Result, false, "-1");
                response.IsInstallerExecuted = false;
                return XmlStringSerializer.Serialize(response);
            }
            return Execute(request).ToString();
        }

        /// <summary>Runs "/execute exe /arguments args /directory dir /type T [/timeout N] [/hide]"; int.MinValue when it cannot.</summary>
        public static int Execute(string command)
        {
            string exe = Part(command, "/execute"), arguments = Part(command, "/arguments"), dir = Part(command, "/directory");
            string type = Part(command, "/type"), timeout = Part(command, "/timeout");
            if (exe.Length == 0)
                return int.MinValue;
            var start = new ProcessStartInfo(exe, arguments)
            {
                WorkingDirectory = dir,
                UseShellExecute = type.Equals("SHELL", StringComparison.OrdinalIgnoreCase),
                CreateNoWindow = command.Contains("/hide"),
            };
            if (dir.Length > 0 && !Path.IsPathRooted(exe) && File.Exists(Path.Combine(dir, exe)))
                start.FileName = Path.Combine(dir, exe);
            try
            {
                using (Process process = Process.Start(start))
                {
                    int limit = timeout.Length > 0 ? int.Parse(timeout) * 1000 : -1;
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

        /// <summary>The words after a switch, up to the next switch of the command grammar.</summary>
        private static string Part(string command, string name)
        {
            string[] switches = { "/execute", "/arguments", "/directory", "/type", "/timeout", "/hide" };
            string[] words = command.Split(' ');
            var value = new StringBuilder();
            int i = Array.FindIndex(words, w => w.Equals(name, StringComparison.OrdinalIgnoreCase));
            for (i = i < 0 ? words.Length : i + 1; i < words.Length && Array.IndexOf(switches, words[i].ToLowerInvariant()) < 0; i++)
                value.Append(value.Length > 0 ? " " : "").Append(words[i]);
            return value.ToString();
        }

        private static byte[] ReadMessage(Stream pipe)
        {
            byte[] length = ReadExactly(pipe, 4);
            return ReadExactly(pipe, BitConverter.ToInt32(length, 0));
        }

        /// <summary>Waits until the client closes its end, so that the answer is read before the pipe goes.</summary>
        private static void ReadMessageOrEnd(Stream pipe)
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
