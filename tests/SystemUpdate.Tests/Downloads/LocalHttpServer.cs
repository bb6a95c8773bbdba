// Test helper: an HTTP(S) server on 127.0.0.1 that serves byte arrays by path (HEAD, "Range: bytes=N-", a first GET
// cut short); it answers the absolute-form requests sent to a proxy the same way, so it also serves as the proxy.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace SystemUpdate.Tests.Downloads
{
    sealed class LocalHttpServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Requests = new List<string>();
        public int CutFirstGetAt = -1;

        public LocalHttpServer(X509Certificate2 certificate = null)
        {
            this.certificate = certificate;
            listener.Start();
            Task.Run(Accept);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public string Url(string path) => (certificate == null ? "http://127.0.0.1:" : "https://localhost:") + Port + path;

        private async Task Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    if (certificate != null)
                    {
                        var ssl = new SslStream(stream);
                        ssl.AuthenticateAsServer(certificate);
                        stream = ssl;
                    }
                    string request = ReadLine(stream), range = null;
                    for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                        if (line.StartsWith("Range: bytes=", StringComparison.OrdinalIgnoreCase)) range = line.Substring(13).TrimEnd('-');
                    lock (Requests) Requests.Add(request + (range != null ? " from " + range : ""));
                    string[] parts = request.Split(' ');
                    if (!Files.TryGetValue(new Uri(new Uri("http://host"), parts[1]).AbsolutePath, out byte[] body))
                    {
                        Send(stream, "404 Not Found\r\nContent-Length: 0", new byte[0], 0, 0);
                        return;
                    }
                    int from = range != null ? int.Parse(range) : 0, count = body.Length - from;
                    string head = (range != null ? "206 Partial Content\r\nContent-Range: bytes " + from + "-" + (body.Length - 1) + "/" + body.Length : "200 OK")
                        + "\r\nContent-Length: " + count;
                    if (parts[0] == "HEAD") count = 0;
                    else if (CutFirstGetAt >= 0) { count = CutFirstGetAt; CutFirstGetAt = -1; }
                    Send(stream, head, body, from, count);
                }
                catch (Exception)
                {
                }
            }
        }

        private static void Send(Stream stream, string head, byte[] body, int from, int count)
        {
            byte[] bytes = Encoding.ASCII.GetBytes("HTTP/1.1 " + head + "\r\nConnection: close\r\n\r\n");
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, from, count);
            stream.Flush();
        }

        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r') line.Append((char)b);
            return line.ToString();
        }

        public void Dispose() => listener.Stop();
    }
}
