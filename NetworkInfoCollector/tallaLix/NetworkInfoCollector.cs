/*
 * Gathers a snapshot of the machine's network state and writes it through XmlHelper as a NETWORK
 * section made of several tables. Execute opens the output at the given path and calls each
 * collector in a fixed order. Each collector opens a table, emits one row per WMI object or socket
 * entry, and then closes the table. The helper and the parsed services table are static fields
 * shared by all collectors, so Execute must set the helper first, and GetServiceTable must run
 * before GetNetStat, which looks up service names in that table. Any exception from a collector
 * ends the run with result 1, and the helper's CloseXml runs in every case.
 */
using System;
using System.Management;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using Provider.Util;
using System.Text.RegularExpressions;
using System.Net;

namespace tallaLix
{
    /// <summary>
    /// Every member is static, so all state lives in static fields that each call to Execute
    /// replaces.
    /// </summary>
    class NetworkInfoCollector
    {
        #region win32 api
         //win32 const
        const int NO_ERROR = 0;
        /// <summary>
        /// The table calls return this when the buffer is too small and write the required size to
        /// pdwSize, which GetNetStat then uses to reallocate.
        /// </summary>
        const int ERROR_INSUFFICIENT_BUFFER = 122;
        
        /// <summary>
        /// Fills the caller's byte buffer with a count DWORD followed by fixed-size rows; passing
        /// true for bOrder asks for the rows sorted.
        /// </summary>
        [DllImport("iphlpapi.dll", SetLastError = true)]
        static extern int GetTcpTable(byte[] pTcpTable, out int pdwSize, bool bOrder);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        public static extern int GetUdpTable(byte[] UcpTable, out int pdwSize, bool bOrder);
        

        /// <summary>
        /// Managed holder for one parsed TCP row. GetNetStat fills it field by field from the raw
        /// buffer and never marshals it directly. Each field takes 4 bytes in the buffer, so one
        /// row spans 20 bytes.
        /// </summary>
        struct MIB_TCPROW
        {
            public uint dwState;
            public uint dwLocalAddr;
            /// <summary>
            /// Holds the port already converted to a plain number such as 80, not the raw DWORD
            /// from the buffer.
            /// </summary>
            public uint dwLocalPort;
            public uint dwRemoteAddr;
            public uint dwRemotePort;
        }

        struct MIB_TCPTABLE
        {
            public uint dwNumEntries;
            public MIB_TCPROW[] table;
        }

        /// <summary>
        /// Managed holder for one UDP row, which spans 8 bytes in the buffer: local address, then
        /// local port.
        /// </summary>
        struct MIB_UDPROW
        {
            public uint dwLocalAddr;
            public uint dwLocalPort;
        }

        struct MIB_UDPTABLE
        {
            public uint dwNumEntries;
            public MIB_UDPROW[] table;
        }
        



        // Connection States Values
        const int MIB_TCP_STATE_CLOSED = 1;
        const int MIB_TCP_STATE_LISTEN = 2;
        const int MIB_TCP_STATE_SYN_SENT = 3;
        const int MIB_TCP_STATE_SYN_RCVD = 4;
        const int MIB_TCP_STATE_ESTAB = 5;
        const int MIB_TCP_STATE_FIN_WAIT1 = 6;
        const int MIB_TCP_STATE_FIN_WAIT2 = 7;
        const int MIB_TCP_STATE_CLOSE_WAIT = 8;
        const int MIB_TCP_STATE_CLOSING = 9;
        const int MIB_TCP_STATE_LAST_ACK = 10;
        const int MIB_TCP_STATE_TIME_WAIT = 11;
        const int MIB_TCP_STATE_DELETE_TCB = 12;
        #endregion

        /// <summary>
        /// Output writer shared by every collector. Execute sets it, so no collector may be called
        /// before Execute has created it.
        /// </summary>
        static XmlHelper helper;
        /// <summary>
        /// One parsed line of the services file: the service name, the port as decimal text, and
        /// the protocol text such as tcp.
        /// </summary>
        struct svcinfo
        {
            public string servicename;
            public string port;
            public string protocal;
        }
        /// <summary>
        /// Holds svcinfo values boxed as object. Each GetServiceTable call rebuilds it from
        /// scratch, and GetServByPort scans it linearly.
        /// </summary>
        static ArrayList ServiceTable;

        #region info collectors
        /// <summary>
        /// Writes one row per Win32_NetworkAdapter object, keyed by its DeviceID. Missing
        /// properties become empty strings, so every row carries all seven values, matching the
        /// count given to InsertCols.
        /// </summary>
        static int GetNetworkAdapters()
        {
            //execute query
            helper.CreateTable("Network Adapters");
            helper.InsertCols(7);
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_NetworkAdapter");
            foreach (ManagementObject mo in mos.Get())
            {
                string val;
                val = mo.Properties["DeviceID"].Value == null ? "" : mo.Properties["DeviceID"].Value.ToString();
                helper.CreateRow(val);
                helper.InsertSTR("Adapter Index", val);
                val = mo.Properties["Name"].Value == null ? "" : mo.Properties["Name"].Value.ToString();
                helper.InsertSTR("Product Name", val);
                val = mo.Properties["AdapterType"].Value == null ? "" : mo.Properties["AdapterType"].Value.ToString();
                helper.InsertSTR("Adapter Type", val);
                val = mo.Properties["Description"].Value == null ? "" : mo.Properties["Description"].Value.ToString();
                helper.InsertSTR("Description", val);
                val = mo.Properties["MACAddress"].Value == null ? "" : mo.Properties["MACAddress"].Value.ToString();
                helper.InsertSTR("MAC Address", val);
                val = mo.Properties["Manufacturer"].Value == null ? "" : mo.Properties["Manufacturer"].Value.ToString();
                helper.InsertSTR("Manufacturer", val);
                val = mo.Properties["ServiceName"].Value == null ? "" : mo.Properties["ServiceName"].Value.ToString();
                helper.InsertSTR("Service Name", val);
                helper.CloseRow();
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Writes one row per Win32_NetworkAdapterConfiguration object, keyed by Index as text.
        /// Every value except the index is stored as the text ToString gives, so booleans appear as
        /// True or False. The fourteen inserts per row match InsertCols.
        /// </summary>
        static int GetNetworkAdapterConfiguration()
        {
            //execute query
            helper.CreateTable("Network Adapter Configuration");
            helper.InsertCols(14);
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mos.Get())
            {
                string val;
                val = mo.Properties["Index"].Value == null ? "" : mo.Properties["Index"].Value.ToString();
                helper.CreateRow(val);
                int i_val=0;
                // If Index is missing (an empty string) or not numeric, the parse throws and the
                // stored index stays 0, while the row key keeps the raw text.
                try { i_val=int.Parse(val); }
                catch (Exception) { }
                helper.InsertDEC("Adapter Index", i_val);
                val = mo.Properties["Description"].Value == null ? "" : mo.Properties["Description"].Value.ToString();
                helper.InsertSTR("Description", val);
                val = mo.Properties["DHCPEnabled"].Value == null ? "" : mo.Properties["DHCPEnabled"].Value.ToString();
                helper.InsertSTR("DHCP Enabled", val);
                val = mo.Properties["DHCPLeaseExpires"].Value == null ? "" : mo.Properties["DHCPLeaseExpires"].Value.ToString();
                helper.InsertSTR("DHCP Lease Expires", val);
                val = mo.Properties["DHCPLeaseObtained"].Value == null ? "" : mo.Properties["DHCPLeaseObtained"].Value.ToString();
                helper.InsertSTR("DHCP Lease Obtained", val);
                val = mo.Properties["DHCPServer"].Value == null ? "" : mo.Properties["DHCPServer"].Value.ToString();
                helper.InsertSTR("DHCP Server", val);
                val = mo.Properties["DNSHostName"].Value == null ? "" : mo.Properties["DNSHostName"].Value.ToString();
                helper.InsertSTR("DNS Host Name", val);
                val = mo.Properties["DNSDomain"].Value == null ? "" : mo.Properties["DNSDomain"].Value.ToString();
                helper.InsertSTR("DNS Domain", val);
                val = mo.Properties["IPEnabled"].Value == null ? "" : mo.Properties["IPEnabled"].Value.ToString();
                helper.InsertSTR("IP Enabled", val);
                val = mo.Properties["WINSPrimaryServer"].Value == null ? "" : mo.Properties["WINSPrimaryServer"].Value.ToString();
                helper.InsertSTR("WINS Primary Server", val);
                val = mo.Properties["WINSSecondaryServer"].Value == null ? "" : mo.Properties["WINSSecondaryServer"].Value.ToString();
                helper.InsertSTR("WINS Secondary Server", val);
                val = mo.Properties["WINSEnableLMHostsLookup"].Value == null ? "" : mo.Properties["WINSEnableLMHostsLookup"].Value.ToString();
                helper.InsertSTR("WINS Enable LMHosts Lookup", val);
                val = mo.Properties["WINSHostLookupFile"].Value == null ? "" : mo.Properties["WINSHostLookupFile"].Value.ToString();
                helper.InsertSTR("WINS Host Lookup File", val);
                val = mo.Properties["WINSScopeID"].Value == null ? "" : mo.Properties["WINSScopeID"].Value.ToString();
                helper.InsertSTR("WINS Scope ID", val);
                helper.CloseRow();
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Queries only the four needed properties and writes a row only for adapters that report
        /// an IPAddress array; these rows are created without a key. Only the first element of each
        /// array is written, so a second address on the same adapter does not appear.
        /// </summary>
        static int GetIPAddresses()
        {
            helper.CreateTable("IP Addresses");
            helper.InsertCols(4);
            //execute query
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select Index,IPAddress,IPSubnet,DefaultIPGateway from Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mos.Get())
            {
                string val;
                //no DHCP does not response this strings, so this strings has no row
                if (mo.Properties["IPAddress"].Value != null)
                {
                    helper.CreateRow();
                    // Here Index is written as text, and as null when absent, unlike the numeric
                    // index used by the other tables.
                    val = mo.Properties["Index"].Value==null ? null : mo.Properties["Index"].Value.ToString();
                    helper.InsertSTR("Adapter Index", val);
                    string[] s_arr;
                    s_arr = mo.Properties["IPAddress"].Value as string[];
                    helper.InsertSTR("IP Address", s_arr[0]);
                    // Subnet and gateway fall back to null when the adapter reports none, for
                    // example an adapter that has an address but no gateway.
                    val = mo.Properties["IPSubnet"].Value != null ? (mo.Properties["IPSubnet"].Value as string[])[0] : null;
                    helper.InsertSTR("IP Subnet", val);
                    val = mo.Properties["DefaultIPGateway"].Value != null ? (mo.Properties["DefaultIPGateway"].Value as string[])[0] : null;
                    helper.InsertSTR("Default IP Gateway", val);
                    helper.CloseRow();
                }
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Writes one row per DNS server per adapter, keyed by the adapter index and the server's
        /// position in the search order. For example, adapter 7 with two servers gives the keys 7-0
        /// and 7-1.
        /// </summary>
        static int GetDNS_Servers()
        {
            helper.CreateTable("DNS Servers");
            helper.InsertCols(2);
            //execute query
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select Index,DNSServerSearchOrder from Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mos.Get())
            {
                if (mo.Properties["DNSServerSearchOrder"].Value != null)
                {
                    int i_val = 0;
                    // A null Index makes ToString throw inside the try, so the index falls back to
                    // 0, as it does for a non-numeric value.
                    try { i_val = int.Parse(mo.Properties["Index"].Value.ToString()); }
                    catch (Exception) { }
                    string[] s_arr = mo.Properties["DNSServerSearchOrder"].Value as string[];
                    int i = 0;
                    foreach (string s in s_arr)
                    {
                        helper.CreateRow(i_val.ToString() + "-" + i);
                        helper.InsertDEC("Adapter Index", i_val);
                        helper.InsertSTR("DNS Server", s);
                        helper.CloseRow();
                        i++;
                    }
                }
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Same shape as GetDNS_Servers but for the domain suffix list. Keys are built the same
        /// way, and each suffix is written under Domain.
        /// </summary>
        static int GetDNSDomainSearchOrder()
        {
            helper.CreateTable("DNS Domain Search Order");
            helper.InsertCols(2);
            //execute query
            ManagementObjectSearcher mos = new ManagementObjectSearcher("select Index,DNSDomainSuffixSearchOrder from Win32_NetworkAdapterConfiguration");
            foreach (ManagementObject mo in mos.Get())
            {
                if (mo.Properties["DNSDomainSuffixSearchOrder"].Value != null)
                {
                    int i_val = 0;
                    try { i_val = int.Parse(mo.Properties["Index"].Value.ToString()); }
                    catch (Exception) { }
                    string[] s_arr = mo.Properties["DNSDomainSuffixSearchOrder"].Value as string[];
                    int i = 0;
                    foreach (string s in s_arr)
                    {
                        helper.CreateRow(i_val.ToString() + "-" + i);
                        helper.InsertDEC("Adapter Index", i_val);
                        helper.InsertSTR("Domain", s);
                        helper.CloseRow();
                        i++;
                    }
                }
            }
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Parses the services file under the system directory into ServiceTable. When the file is
        /// absent the table stays empty, and every later port lookup returns null.
        /// </summary>
        static int GetServiceTable()
        {
            ServiceTable = new ArrayList();
            string servicepath = Environment.SystemDirectory + @"\drivers\etc\services";
            if (File.Exists(servicepath))
            {
                StreamReader sr = new StreamReader(servicepath);
                string str;
                while ((str = sr.ReadLine()) != null)
                {
                    // Blank lines and lines whose first character is # are skipped. A # later in a
                    // line does no harm, because only the first and third split fields are read.
                    if (str.Length != 0 && str[0] != '#')
                    {
                        // A line with too few fields throws an index exception inside this try and
                        // is dropped by the empty catch, so one bad line does not stop the parse.
                        try
                        {
                            // The capturing group makes Regex.Split keep the separators, so the
                            // fields alternate between value and whitespace. For example, "http
                            // 80/tcp  www" gives http, the spaces, 80/tcp, the spaces, www, which
                            // puts the port/protocol pair at index 2.
                            string[] fields = Regex.Split(str, @"(\s+)");
                            string name = fields[0];
                            // In the same way, "80/tcp" splits into 80, /, tcp, which puts the
                            // protocol at index 2.
                            string[] portAndProtocol = Regex.Split(fields[2], @"(/)");
                            string port = portAndProtocol[0];
                            string protocal = portAndProtocol[2];
                            svcinfo svc;
                            svc.servicename = name;
                            svc.port = port;
                            svc.protocal = protocal;
                            ServiceTable.Add(svc);
                        }
                        catch { }
                    }

                }
                sr.Close();
            }
            return 0;
        }


        #region tcp/udp status
        /// <summary>
        /// Maps a numeric MIB TCP state to the name netstat shows; any value outside 1 to 12
        /// becomes UNKNOWN.
        /// </summary>
        static string convert_state(uint state)
        {
            string szstate="";
            switch (state)
            {
                case MIB_TCP_STATE_CLOSED:
                    szstate = "CLOSED";
                    break;
                case MIB_TCP_STATE_LISTEN:
                    szstate = "LISTENING";
                    break;
                case MIB_TCP_STATE_SYN_SENT:
                    szstate = "SYN_SENT";
                    break;
                case MIB_TCP_STATE_SYN_RCVD:
                    szstate = "SYN_RECEIVED";
                    break;
                case MIB_TCP_STATE_ESTAB:
                    szstate = "ESTABLISHED";
                    break;
                case MIB_TCP_STATE_FIN_WAIT1:
                    szstate = "FIN_WAIT1";
                    break;
                case MIB_TCP_STATE_FIN_WAIT2:
                    szstate="FIN_WAIT2";
                    break;
                case MIB_TCP_STATE_CLOSE_WAIT:
                    szstate = "CLOSE_WAIT";
                	break;
                case MIB_TCP_STATE_CLOSING:
                    szstate = "CLOSING";
                    break;
                case MIB_TCP_STATE_LAST_ACK:
                    szstate = "LAST_ACK";
                    break;
                case MIB_TCP_STATE_TIME_WAIT:
                    szstate = "TIME_WAIT";
                    break;
                case MIB_TCP_STATE_DELETE_TCB:
                    szstate = "DELETE_TCB";
                    break;
                default:
                    szstate = "UNKNOWN";
                    break;
            }
            return szstate;
        }

        /// <summary>
        /// Returns the name from the first services entry with this port, comparing the port as
        /// decimal text, so port 80 matches "80". The protocol is not checked, so a port listed for
        /// both tcp and udp resolves to whichever line came first. An unlisted port gives null.
        /// ServiceTable must already be built.
        /// </summary>
        static string GetServByPort(uint port)
        {
            string servicename = null;
            string port_str = port.ToString();
            for (int i = 0; i < ServiceTable.Count; i++)
            {
                svcinfo info = (svcinfo)ServiceTable[i];
                if (info.port.Equals(port_str))
                {
                    servicename = info.servicename;
                    break;
                }
            }
            return servicename;
        }
        #region netstat
        /// <summary>
        /// Reads the TCP and UDP endpoint tables from the IP Helper API, parses the raw buffers by
        /// hand, and writes them as a single NETSTAT table with TCP rows first. Returns 1 if the
        /// TCP table cannot be read and 2 if the UDP table cannot be read; in either case no
        /// NETSTAT table is written.
        /// </summary>
        static int GetNetStat()
        {
            
            byte[] array = new byte[100];
            int pdwSize=0;
            // The 100-byte probe is often too small, in which case the call reports the needed
            // size in pdwSize.
            if (GetTcpTable(array, out pdwSize, true) == ERROR_INSUFFICIENT_BUFFER)
            {
                array = new byte[pdwSize]; //这里需要根据得到的实际值再重新申请分配一次内存
            }
            // The call is made again in either case. After a resize, this second call is what
            // fills the new buffer; after a successful probe, it simply rereads into the same
            // buffer.
            if (GetTcpTable(array, out pdwSize, true) != NO_ERROR)
            {
                return 1;
            }
            int offset = 0;
            // The number of TCP table entries
            MIB_TCPTABLE TCPTable=new MIB_TCPTABLE();
            // The buffer holds a 4-byte entry count followed by 20-byte rows of state, local
            // address, local port, remote address and remote port.
            TCPTable.dwNumEntries = BitConverter.ToUInt32(array, offset);
            offset += 4;
            TCPTable.table = new MIB_TCPROW[TCPTable.dwNumEntries];
            for (uint i = 0; i < TCPTable.dwNumEntries; i++)
            {
                TCPTable.table[i].dwState = BitConverter.ToUInt32(array, offset);
                offset += 4;
                // The address DWORD is kept without any byte swap and later passed unchanged to
                // IPAddress, unlike the ports.
                TCPTable.table[i].dwLocalAddr = BitConverter.ToUInt32(array, offset);
                offset += 4;
                // Only the first two bytes of the port DWORD hold the port, in big-endian order,
                // so they are combined by hand: bytes 0x1F and 0x90 give 31*256+144 = 8080. The
                // offset still advances by the full 4 bytes.
                TCPTable.table[i].dwLocalPort = (uint)(256 * (int)array[offset] + (int)array[offset + 1]);
                offset += 4;
                TCPTable.table[i].dwRemoteAddr = BitConverter.ToUInt32(array, offset);
                offset += 4;
                TCPTable.table[i].dwRemotePort = (uint)(256 * (int)array[offset] + (int)array[offset + 1]);
                offset += 4;
            }

            
            // The TCP buffer is no longer needed, so the UDP table starts from a fresh 100-byte
            // probe and follows the same resize-and-retry pattern.
            array = new byte[100]; //重新分配内存空间
            pdwSize=0;
            if (GetUdpTable(array, out pdwSize, true) == ERROR_INSUFFICIENT_BUFFER)
            {
                array = new byte[pdwSize]; //这里需要根据得到的实际值再重新申请分配一次内存
            }
            if (GetUdpTable(array, out pdwSize, true) != NO_ERROR)
            {
                return 2;
            }
            offset = 0;
            MIB_UDPTABLE UDPTable= new MIB_UDPTABLE(); 
            // Each UDP row is 8 bytes: the local address, then the local port in the same two-byte
            // big-endian form.
            UDPTable.dwNumEntries = BitConverter.ToUInt32(array, offset);
            offset += 4;							// Increment the buffer pointer/index by the size of DWORD
            UDPTable.table = new MIB_UDPROW[UDPTable.dwNumEntries];
            for (uint i = 0; i < UDPTable.dwNumEntries; i++)
            {
                UDPTable.table[i].dwLocalAddr = BitConverter.ToUInt32(array, offset);
                offset += 4;
                UDPTable.table[i].dwLocalPort = (uint)(256 * (int)array[offset] + (int)array[offset + 1]);
                offset += 4;
            }


            helper.CreateTable("NETSTAT");
            helper.InsertCols(8);
            
            // Each row is keyed by local port and protocol, for example 80/TCP.
            for (int i = 0; i < TCPTable.dwNumEntries; i++)
            {
                string Protocol = "TCP";
                string LocalAddress=(new IPAddress(TCPTable.table[i].dwLocalAddr)).ToString();
                int LocalPort = (int)TCPTable.table[i].dwLocalPort;
                string LocalService = GetServByPort(TCPTable.table[i].dwLocalPort);
                string RemoteAddress = (new IPAddress(TCPTable.table[i].dwRemoteAddr)).ToString();
                int RemotePort;
                // A remote address of 0, as on a listening socket, sets the written remote port to
                // 0. The service lookup below still reads the raw remote port field.
                if (TCPTable.table[i].dwRemoteAddr == 0) { RemotePort=0; }
                else { RemotePort = (int)TCPTable.table[i].dwRemotePort; }
                string RemoteService = GetServByPort(TCPTable.table[i].dwRemotePort);
                string state = convert_state(TCPTable.table[i].dwState);

                helper.CreateRow(LocalPort.ToString()+"/"+Protocol);
                helper.InsertASC("Protocol", Protocol);
                helper.InsertASC("Local Address", LocalAddress);
                helper.InsertDEC("Local Port", LocalPort);
                helper.InsertASC("Local Service", LocalService);
                helper.InsertASC("Remote Address", RemoteAddress);
                helper.InsertDEC("Remote Port", RemotePort);
                helper.InsertASC("Remote Service", RemoteService);
                helper.InsertASC("State", state);
                helper.CloseRow();
            }

            for (int i = 0; i < UDPTable.dwNumEntries; i++)
            {
                string Protocol = "UDP";
                string LocalAddress = (new IPAddress(UDPTable.table[i].dwLocalAddr)).ToString();
                int LocalPort = (int)UDPTable.table[i].dwLocalPort;
                string LocalService = GetServByPort(UDPTable.table[i].dwLocalPort);
                // UDP rows have no remote side or state, so fixed placeholders fill those columns
                // and keep every NETSTAT row at eight values, matching InsertCols.
                string RemoteAddress = "*";
                int RemotePort = 0;
                string RemoteService = "";
                string state = "";

                helper.CreateRow(LocalPort.ToString() + "/" + Protocol);
                helper.InsertASC("Protocol", Protocol);
                helper.InsertASC("Local Address", LocalAddress);
                helper.InsertDEC("Local Port", LocalPort);
                helper.InsertASC("Local Service", LocalService);
                helper.InsertASC("Remote Address", RemoteAddress);
                helper.InsertDEC("Remote Port", RemotePort);
                helper.InsertASC("Remote Service", RemoteService);
                helper.InsertASC("State", state);
                helper.CloseRow();
            }
            helper.CloseTable();
            return 0;
        }
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// Builds the output at path: it creates the helper, opens a NETWORK section, runs the
        /// collectors in order, and returns 0 on success or 1 if any step throws. Collector return
        /// codes are ignored, so a failed GetNetStat still yields 0. CloseXml runs in the finally
        /// block, after CloseSection on success, but without CloseSection when an exception skipped
        /// it.
        /// </summary>
        public static int Execute(string path)
        {
            try
            {
                helper = new XmlHelper();
                helper.CreateXml(path);
                helper.CreateSection("NETWORK");
                NetworkInfoCollector.GetNetworkAdapters();
                NetworkInfoCollector.GetNetworkAdapterConfiguration();
                NetworkInfoCollector.GetIPAddresses();
                NetworkInfoCollector.GetDNS_Servers();
                NetworkInfoCollector.GetDNSDomainSearchOrder();
                // Must run before GetNetStat, whose service lookups read the table built here.
                NetworkInfoCollector.GetServiceTable();
                NetworkInfoCollector.GetNetStat();
                helper.CloseSection();
            }
            catch (Exception)
            {
                return 1;
            }
            finally
            {
                helper.CloseXml();
            }
            return 0;
        }
    }
}
