/*
 * Holds one candidate route to try: its kind, plus the host and port of a proxy or SOCKS server.
 * The ConnectionType factories create these, and a direct entry leaves HostIP null and HostPort 0.
 */
namespace Telrevex.ConnectionSettings {

    public class Connection {
        
        CONNECTION_TYPE connectionType;
        
        string hostIP;
        
        int hostPort;
        
        public Connection() {
            
        }
        
        public CONNECTION_TYPE ConnectionType {
            get {
                return connectionType;
            }
            set {
                this.connectionType = value;
            }
        }
        public string HostIP {
            get {
                return hostIP;
            }
            set {
                this.hostIP = value;
            }
        }
        public int HostPort {
            get {
                return hostPort;
            }
            set {
                this.hostPort = value;
            }
        }
    }
}
