// Stands in for the vendor's SocksSSLConnector.SocksConnector (a WinInet wrapper that fetches a URL through a SOCKS proxy):
// a small SOCKS5 client over TcpClient, with SslStream for https, that sends one HTTP request and saves the response body.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;

namespace SocksSSLConnector
{
    public class SocksConnector
    {
        private string proxyHost;
        private int proxyPort = 1080;
        private string serverName;
        private string objectName;
        private string localPath;
        private string method = "GET";
        private int blockSize = 4096;
        private string[] certificates;
        private string request;
        private bool allowAutoRedirect = true;
        private long range = -1;
        private StringBuilder requestHeaders = new StringBuilder();
        private Uri target;
        private TcpClient client;
        private Stream stream;
        private string status;
        private long progress;
        private string error = string.Empty;
        private int errorCode;
        private volatile bool cancelled;

        public string url { get; set; }
        public string SubjectInfo { get; private set; }
        public string responseHeaders { get; private set; }
        public string ContentLength { get; private set; }

        // "socks=host:port", as WinInet names a SOCKS proxy.
        public void ProxyName(string name)
        {
            string value = name.StartsWith("socks=", StringComparison.OrdinalIgnoreCase) ? name.Substring(6) : name;
            int colon = value.LastIndexOf(':');
            proxyHost = colon > 0 ? value.Substring(0, colon) : value;
            if (colon > 0) proxyPort = int.Parse(value.Substring(colon + 1));
        }

        public void ServerName(string name) { serverName = name; }
        public void ObjectName(string name) { objectName = name; }
        public void LocalPath(string path) { localPath = path; }
        public void Method(string name) { method = name; }
        public void BlockSize(int size) { if (size > 0) blockSize = size; }
        public void Certificates(string[] names) { certificates = names; }
        public void Request(string body) { request = body; }
        public void AllowAutoRedirect(bool allow) { allowAutoRedirect = allow; }
        public void AddRange(uint from) { range = from; }

        // Callers pass "Name: value\n\r" lines.
        public void AddRequestHeaders(string headers)
        {
            foreach (string line in headers.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                requestHeaders.Append(line.Trim()).Append("\r\n");
        }

        // Opens the tunnel to the server through the proxy (and the TLS session for https).
        public void SocksWebConnect()
        {
            cancelled = false;
            error = string.Empty;
            errorCode = 0;
            status = null;
            progress = 0;
            responseHeaders = null;
            ContentLength = null;
            SubjectInfo = null;
            Uri uri = new Uri(url);
            target = new Uri(uri.Scheme + "://" + (serverName ?? uri.Host) + ":" + uri.Port + (objectName ?? uri.AbsolutePath) + uri.Query);
            try
            {
                Open(target);
            }
            catch (Exception e)
            {
                Fail(e);
                throw;
            }
        }

        // Sends the request and reads the status line and headers; follows redirects when allowed.
        public bool SocksWebRequest()
        {
            try
            {
                for (int hops = 0; ; hops++)
                {
                    if (stream == null) Open(target);
                    Send();
                    ReadHead();
                    int code = int.Parse(status);
                    string location = Header("Location");
                    if (!allowAutoRedirect || hops >= 10 || location == null || (code != 301 && code != 302 && code != 303 && code != 307 && code != 308))
                        return true;
                    CloseInternetHandles();
                    target = new Uri(target, location);
                    if (code == 303) method = "GET";
                }
            }
            catch (Exception e)
            {
                Fail(e);
                return false;
            }
            finally
            {
                // Headers belong to one request, as with a WinInet request handle.
                requestHeaders.Length = 0;
            }
        }

        public void SocksWebResponse()
        {
            SocksWebResponse((socksDownloadingDelegate)null);
        }

        // Writes the body to LocalPath: appended when the server answers a range request with 206.
        public void SocksWebResponse(socksDownloadingDelegate progressDelegate)
        {
            if (stream == null) throw new IOException("No response to read: " + error);
            if (!HasBody()) return;
            using (FileStream file = new FileStream(localPath, status == "206" ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                ReadBody(file, progressDelegate);
            }
        }

        public void SocksWebResponseToStream(Stream output)
        {
            if (stream == null) throw new IOException("No response to read: " + error);
            ReadBody(output, null);
        }

        public string ResponseStatus() { return status; }
        public long Progress() { return progress; }
        public string GetError() { return error; }
        public int GetErorCode() { return errorCode; }

        public void Cancel()
        {
            cancelled = true;
            CloseInternetHandles();
        }

        public void CloseInternetHandles()
        {
            if (stream != null) stream.Close();
            if (client != null) client.Close();
            stream = null;
            client = null;
        }

        private void Open(Uri uri)
        {
            CloseInternetHandles();
            client = new TcpClient(proxyHost, proxyPort);
            NetworkStream net = client.GetStream();
            // SOCKS5 greeting: version 5, one method, "no authentication".
            net.Write(new byte[] { 5, 1, 0 }, 0, 3);
            byte[] reply = ReadExactly(net, 2);
            if (reply[0] != 5 || reply[1] != 0) throw new IOException("SOCKS proxy refused the greeting");
            byte[] host = Encoding.ASCII.GetBytes(uri.DnsSafeHost);
            MemoryStream connect = new MemoryStream();
            connect.Write(new byte[] { 5, 1, 0, 3, (byte)host.Length }, 0, 5);
            connect.Write(host, 0, host.Length);
            connect.WriteByte((byte)(uri.Port >> 8));
            connect.WriteByte((byte)uri.Port);
            net.Write(connect.ToArray(), 0, (int)connect.Length);
            reply = ReadExactly(net, 4);
            if (reply[1] != 0)
            {
                errorCode = reply[1];
                throw new IOException("SOCKS proxy could not connect to " + uri.Host + ":" + uri.Port + " (reply " + reply[1] + ")");
            }
            int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReadExactly(net, 1)[0];
            ReadExactly(net, addressLength + 2);
            stream = net;
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                SslStream ssl = new SslStream(net);
                ssl.AuthenticateAsClient(uri.Host);
                SubjectInfo = ssl.RemoteCertificate.Subject;
                stream = ssl;
            }
        }

        private void Send()
        {
            byte[] body = request != null ? Encoding.UTF8.GetBytes(request) : new byte[0];
            StringBuilder head = new StringBuilder();
            head.Append(method).Append(' ').Append(target.PathAndQuery).Append(" HTTP/1.0\r\n");
            head.Append("Host: ").Append(target.Authority).Append("\r\n");
            if (range >= 0) head.Append("Range: bytes=").Append(range).Append("-\r\n");
            if (request != null) head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
            head.Append(requestHeaders).Append("\r\n");
            byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
            stream.Write(bytes, 0, bytes.Length);
            stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private void ReadHead()
        {
            string statusLine = ReadLine();
            string[] parts = statusLine.Split(' ');
            if (parts.Length < 2 || !parts[0].StartsWith("HTTP/")) throw new IOException("Not an HTTP response: " + statusLine);
            status = parts[1];
            StringBuilder headers = new StringBuilder();
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
                headers.Append(line).Append("\r\n");
            responseHeaders = headers.ToString();
            ContentLength = Header("Content-Length");
        }

        private void ReadBody(Stream output, socksDownloadingDelegate progressDelegate)
        {
            long length = !HasBody() ? 0 : ContentLength != null ? long.Parse(ContentLength) : long.MaxValue;
            byte[] buffer = new byte[blockSize];
            long read = 0;
            while (read < length && !cancelled)
            {
                int n = stream.Read(buffer, 0, (int)Math.Min(buffer.Length, length - read));
                if (n <= 0) break;
                output.Write(buffer, 0, n);
                read += n;
                progress = read;
                if (progressDelegate != null) progressDelegate(read);
            }
            if (!cancelled && length != long.MaxValue && read < length)
                throw new IOException("Connection closed after " + read + " of " + length + " bytes");
        }

        private bool HasBody()
        {
            return method != "HEAD" && status != "204" && status != "304";
        }

        private string Header(string name)
        {
            foreach (string line in responseHeaders.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && string.Equals(line.Substring(0, colon).Trim(), name, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(colon + 1).Trim();
            }
            return null;
        }

        private string ReadLine()
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new IOException("Connection closed while reading the response headers");
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }

        private static byte[] ReadExactly(Stream from, int count)
        {
            byte[] bytes = new byte[count];
            for (int done = 0; done < count; )
            {
                int n = from.Read(bytes, done, count - done);
                if (n <= 0) throw new IOException("SOCKS proxy closed the connection");
                done += n;
            }
            return bytes;
        }

        private void Fail(Exception e)
        {
            error = e.Message;
            if (errorCode == 0) errorCode = e is SocketException ? ((SocketException)e).ErrorCode : e.HResult;
        }
    }
}
