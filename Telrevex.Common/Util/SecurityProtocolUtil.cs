using System.Net;

namespace Telrevex.Util
{
    /// <summary>
    /// Security protocol of the HTTPS connections the program makes.
    /// </summary>
    public class SecurityProtocolUtil
    {
        private SecurityProtocolUtil()
        {
        }

        /// <summary>
        /// Enables TLS 1.0, 1.1 and 1.2 for the connections of this process.
        /// </summary>
        public static void SetSecurityProtocol()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
