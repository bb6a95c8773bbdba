/*
 * Carries the outcome of a connection test back to the caller: the route type, host and port,
 * whether the proxy needed authentication, the credentials used and whether they are to be stored.
 * ConnectionSettings fills it while testing candidates and then returns it. It also builds the
 * NetworkCredential for proxy requests from a user name that may carry a domain.
 */
using System.Net;

namespace Telrevex.ConnectionSettings
{

    public class ConnectionSettingsBean
    {

        CONNECTION_TYPE type;

        string hostAddress;

        int hostPort;

        /// <summary>
        /// Set true when a user name is attached to the test request or when a 407 reply leads to
        /// the prompt.
        /// </summary>
        bool needsAuthentication;

        string user;

        string password;

        bool storecredentials;

        public ConnectionSettingsBean()
        {

        }

        public bool StoreCredentials
        {
            get
            {
                return storecredentials;
            }
            set
            {
                this.storecredentials = value;
            }
        }

        public CONNECTION_TYPE ConnectionType
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        public string HostAddress
        {
            get
            {
                return hostAddress;
            }
            set
            {
                this.hostAddress = value;
            }
        }
        public int HostPort
        {
            get
            {
                return hostPort;
            }
            set
            {
                this.hostPort = value;
            }
        }
        public bool NeedsAuthentication
        {
            get
            {
                return needsAuthentication;
            }
            set
            {
                this.needsAuthentication = value;
            }
        }
        public string User
        {
            get
            {
                return user;
            }
            set
            {
                this.user = value;
            }
        }
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                this.password = value;
            }
        }

        /// <summary>
        /// Splits off a domain when the user name carries one: "DOMAIN\name" gives user "name" and
        /// domain "DOMAIN", and "name@domain" gives user "name" and domain "domain". The backslash
        /// form is checked first, and a separator at position 0 is not treated as a split, so
        /// "\name" stays whole.
        /// </summary>
        public NetworkCredential NetworkCredential(string userName, string password)
        {
            int idx = userName.IndexOf(@"\");
            int atIndex = userName.IndexOf(@"@");

            if (idx > 0)
            {
                //try to read out name.
                string domainName = userName.Substring(0, idx);
                userName = userName.Substring(idx + 1);

                return new NetworkCredential(userName, password, domainName);
            }
            else if (atIndex > 0)
            {
                string domainName = userName.Substring(atIndex + 1);
                userName = userName.Substring(0, atIndex);

                return new NetworkCredential(userName, password, domainName);
            }

            return new NetworkCredential(userName, password);
        }
    }
}
