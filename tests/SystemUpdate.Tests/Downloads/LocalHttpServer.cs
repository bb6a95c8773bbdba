// Test helper: an HTTP(S) server on 127.0.0.1 that serves byte arrays by path (HEAD, "Range: bytes=N-", a first GET
// cut short); it answers the absolute-form requests sent to a proxy the same way, so it also serves as the proxy,
// and as a tunnel it answers CONNECT then serves over TLS with its certificate (the server a proxy setting reaches).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace SystemUpdate.Tests.Downloads
{
    sealed class LocalHttpServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly X509Certificate2 certificate;
        private readonly bool tunnel;
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Requests = new List<string>();
        public int CutFirstGetAt = -1;

        public LocalHttpServer(X509Certificate2 certificate = null, bool tunnel = false)
        {
            this.certificate = certificate;
            this.tunnel = tunnel;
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
                    if (certificate != null && !tunnel)
                        stream = Tls(stream);
                    string request = ReadHead(stream, out string range);
                    if (tunnel && request.StartsWith("CONNECT "))
                    {
                        Send(stream, "200 Connection established", new byte[0], 0, 0);
                        stream = Tls(stream);
                        request = ReadHead(stream, out range);
                    }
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

        private Stream Tls(Stream stream)
        {
            var ssl = new SslStream(stream);
            ssl.AuthenticateAsServer(certificate);
            return ssl;
        }

        private static string ReadHead(Stream stream, out string range)
        {
            string request = ReadLine(stream);
            range = null;
            for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                if (line.StartsWith("Range: bytes=", StringComparison.OrdinalIgnoreCase)) range = line.Substring(13).TrimEnd('-');
            return request;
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

        // Makes a certificate for the host (c.pfx in dir, password "t") and trusts it in Mono's user store for the TLS it uses;
        // returns the trusted file.
        public static string TrustCertificate(string dir, string host)
        {
            string pem = Path.Combine(dir, "c.pem"), keyFile = Path.Combine(dir, "k.pem");
            OpenSsl("req -x509 -newkey rsa:2048 -nodes -days 2 -keyout \"" + keyFile + "\" -out \"" + pem
                + "\" -subj \"/CN=" + host + "/O=SystemUpdate test " + Guid.NewGuid().ToString("N") + "\" -addext subjectAltName=DNS:" + host);
            OpenSsl("pkcs12 -export -inkey \"" + keyFile + "\" -in \"" + pem + "\" -out \"" + Path.Combine(dir, "c.pfx")
                + "\" -passout pass:t -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            string trust = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust");
            Directory.CreateDirectory(trust);
            string trusted = Path.Combine(trust, OpenSsl("x509 -hash -noout -in \"" + pem + "\"").Trim() + ".0");
            File.Copy(pem, trusted);
            return trusted;
        }

        private static string OpenSsl(string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo("openssl", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                p.BeginErrorReadLine();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }
    }
}
