/*
 * Factories that turn a route description into a Connection: direct, HTTP proxy or SOCKS. The
 * proxy and SOCKS parsers cut a known scheme prefix off the front, drop leading colons and
 * slashes, and split host and port at the first colon, using 8080 when no port is given.
 */
using System;

namespace Telrevex.ConnectionSettings
{

	public class ConnectionType
	{
		public static Connection DirectConnection()
		{
			Connection conn = new Connection();
			conn.ConnectionType = CONNECTION_TYPE.DIRECT;
			return conn;
		}
		
		public static	Connection ProxyConnection(string hostIP)
		{
			hostIP = hostIP.Trim();
			Connection conn = new Connection();
			conn.ConnectionType = CONNECTION_TYPE.PROXY;
            int colonIdx = 0;
			
			if (hostIP.IndexOf("https=") >= 0)
			{
				hostIP = hostIP.Substring(6);
			}
			else if (hostIP.IndexOf("https") >= 0 || hostIP.IndexOf("http=") >= 0)
			{
				hostIP = hostIP.Substring(5);
			}
			
			else if (hostIP.IndexOf("http") >= 0)
			{
				hostIP = hostIP.Substring(4);
			}
			hostIP = hostIP.TrimStart(':', '/');

			try
			{
                colonIdx = hostIP.IndexOf(":");
                if (colonIdx > 0)
                {
                    conn.HostIP = hostIP.Substring(0, colonIdx).Trim();
                    conn.HostPort = int.Parse(hostIP.Substring(colonIdx + 1).Trim());
                }
                else
                {
                    conn.HostIP = hostIP.Trim();
                    conn.HostPort = 8080;
                }
			}
			catch (Exception e)
			{
				// A port that does not parse is only printed. The Connection is still returned
				// with its host set and port 0; for example, "proxyhost:abc" gives host proxyhost
				// and port 0.
				Console.WriteLine(e.Message);
			}
			return conn;
		}
		
        /// <summary>
        /// Same parsing as ProxyConnection for "socks=" or "socks" prefixes; "socks=sockshost:1080"
        /// gives host sockshost and port 1080.
        /// </summary>
        public static Connection SocksConnection(string hostIP) {
            hostIP = hostIP.Trim();
            Connection conn = new Connection(); 
            conn.ConnectionType = CONNECTION_TYPE.SOCK;
            int colonIdx = 0;
            if(hostIP.IndexOf("socks=") >=0) {
                hostIP = hostIP.Substring(6); //cut off "socks="
            } else if(hostIP.IndexOf("socks") >=0) {
                hostIP = hostIP.Substring(5); //cut off "socks"
            }
            hostIP = hostIP.TrimStart(':', '/');

            try {
                colonIdx = hostIP.IndexOf(":");
                if(colonIdx > 0) {
                    conn.HostIP = hostIP.Substring(0, colonIdx).Trim();
                    conn.HostPort = int.Parse(hostIP.Substring(colonIdx + 1).Trim());
                } else {
                    conn.HostIP = hostIP.Trim();
                    conn.HostPort = 8080;
                }
            } catch(Exception e) {
                Console.WriteLine(e.Message);
            }
            return conn;
            
            
        }
	}
}
