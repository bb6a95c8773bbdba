/*
 * Loads an XML inventory file into an in-memory XPath document and exposes its values as
 * properties. Every lookup goes through GetSingleValue or GetMultipleValues, which build an XPath
 * over SECTION, TABLE, ROW and a value element, each matched by its ID attribute, where the value
 * element is one of the ASC, HEX, DEC or STR names. Most properties wrap these lookups, log any
 * failure and return null, an empty value or a default instead of throwing. The list properties
 * pair several lookups by position into DeviceInformation, FirmwareInformation and
 * DriverInformation records; the device and firmware lists are cached after they are first built.
 * DiskModelFirmware alone queries WMI rather than the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Management;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Tvsu.Egather
{
    public class EgatherParser
    {
        /// <summary>
        /// The whole parsed file; every XPath lookup runs against this document.
        /// </summary>
        private XPathDocument query;
        /// <summary>
        /// Cache for DeviceInformationList. It stays null until a build succeeds.
        /// </summary>
        private DeviceInformation[] deviceInformationList;
        /// <summary>
        /// Cache for FirmwareInformationList, filled the same way.
        /// </summary>
        private FirmwareInformation[] firmwareInformationList;

        /// <summary>
        /// Element names that hold values in the file. They are placed straight into XPath
        /// expressions and are the only type values validateArguments accepts.
        /// </summary>
        private const String ASC = "ASC";
        private const String HEX = "HEX";
        private const String DEC = "DEC";
        private const String STR = "STR";

        private Tvsu.Util.Log.TvsuLogger tvsuLogger = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Parser for an e_gather output of .xml format
        /// </summary>
        /// <param name="egatherFileOutput">the .xml containing egather output to parse. Must adhere to file structure.</param>
        public EgatherParser(String egatherFileOutput)
        {
            // DTDs are parsed, but with XmlResolver null no external resource they reference is
            // fetched.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            // The reader is disposed once the XPathDocument has read the whole file, so later
            // lookups never touch the file again.
            using (XmlReader reader = XmlReader.Create(egatherFileOutput, settings))
            {
                this.query = new XPathDocument(reader);
            }
        }

        /// <summary>
        /// Gets the list of device information
        /// </summary>
        public DeviceInformation[] DeviceInformationList
        {
            get
            {
                // Returns the cached array, so repeated reads share the same array and the same
                // objects.
                if (deviceInformationList != null)
                {
                    return deviceInformationList;
                }
                // Four parallel lookups over the same rows. Each is null if its lookup threw.
                String[] hardwareIdsList = DeviceHardwareIdsList;
                String[] provideNameList = DeviceProviderNameList;
                String[] driverDateList = DeviceDriverDateList;
                String[] driverVersionList = DeviceDriverVersionList;

                if (hardwareIdsList == null)
                {
                    // Without hardware IDs nothing is built and nothing is cached, so the next
                    // read tries the lookups again.
                    return null;
                }
                else
                {
                    // The hardware ID list sets the count. Entry i of the other lists is paired
                    // with hardware ID entry i.
                    this.deviceInformationList = new DeviceInformation[hardwareIdsList.Length];

                    for (int i = 0; i < deviceInformationList.Length; i++)
                    {
                        deviceInformationList[i] = new DeviceInformation();

                        if (hardwareIdsList != null && hardwareIdsList[i] != null)
                        {
                            List<string> ids = new List<string>();
                            // One entry may hold several IDs separated by commas. For example,
                            // "X,Y" becomes HardwareIds ["X", "Y"].
                            foreach (string id in hardwareIdsList[i].Split(new char[] { ',' }))
                            {
                                ids.Add(id);
                            }
                            deviceInformationList[i].HardwareIds = ids.ToArray();
                        }
                        else
                        {
                            // Missing values become empty arrays or String.Empty, so every field
                            // of a built DeviceInformation is non-null.
                            deviceInformationList[i].HardwareIds = new String[] { };
                        }

                        if (provideNameList != null && provideNameList[i] != null)
                        {
                            deviceInformationList[i].ProviderName = provideNameList[i];
                        }
                        else
                        {
                            deviceInformationList[i].ProviderName = String.Empty;
                        }

                        if (driverDateList != null && driverDateList[i] != null)
                        {
                            deviceInformationList[i].DriverDate = driverDateList[i];
                        }
                        else
                        {
                            deviceInformationList[i].DriverDate = String.Empty;
                        }

                        if (driverVersionList != null && driverVersionList[i] != null)
                        {
                            deviceInformationList[i].DriverVersion = driverVersionList[i];
                        }
                        else
                        {
                            deviceInformationList[i].DriverVersion = String.Empty;
                        }
                    }
                    return deviceInformationList;
                }
            }
        }

        /// <summary>
        /// Get the list of firmware information
        /// </summary>
        public FirmwareInformation[] FirmwareInformationList
        {
            get
            {
                if (firmwareInformationList != null)
                {
                    return firmwareInformationList;
                }

                // Same pairing-by-position scheme as DeviceInformationList, using the firmware
                // table's HardwareIDs and FirmwareVersion values.
                String[] hardwareIdsList = FirmwareHardwareIdsList;
                String[] firmwareVersionList = FirmwareVersionList;

                if (hardwareIdsList == null)
                {
                    return null;
                }

                firmwareInformationList = new FirmwareInformation[hardwareIdsList.Length];

                for (int i = 0; i < firmwareInformationList.Length; ++i)
                {
                    firmwareInformationList[i] = new FirmwareInformation();

                    // Comma-separated IDs are split into separate array entries, as they are for
                    // devices.
                    if (hardwareIdsList != null && hardwareIdsList[i] != null)
                    {
                        List<string> ids = new List<string>();
                        foreach (string id in hardwareIdsList[i].Split(new char[] { ',' }))
                        {
                            ids.Add(id);
                        }
                        firmwareInformationList[i].HardwareIds = ids.ToArray();
                    }
                    else
                    {
                        firmwareInformationList[i].HardwareIds = new String[] { };
                    }

                    if (firmwareVersionList != null && firmwareVersionList[i] != null)
                    {
                        firmwareInformationList[i].FirmwareVersion = firmwareVersionList[i];
                    }
                    else
                    {
                        // A missing version becomes String.Empty rather than null.
                        firmwareInformationList[i].FirmwareVersion = String.Empty;
                    }
                }
                return firmwareInformationList;
            }
        }

        /// <summary>
        /// get value of system vendor
        /// </summary>
        public String SystemVendor
        {
            get
            {
                string s = null;
                try
                {
                    // Unlike the other getters, a failure here is written to the console rather
                    // than the logger; null is then returned.
                    s = this.GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Vendor");
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception: {0}", e.ToString());
                }
                return s;
            }
        }

        /// <summary>
        /// Get the machine type model from an XML file
        /// </summary>
        public String MTM
        {
            get
            {
                try
                {
                    // GetAsc returns null when no node matches, and this getter returns null when
                    // the lookup throws, so callers cannot tell the two cases apart.
                    return this.GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Get the serial number from an XML file
        /// </summary>
        public String SerialNumber
        {
            get
            {
                try
                {
                    return this.GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Serial Number");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return null;
            }
        }

        /// <summary>
        /// Get the operating system from an XML file
        /// </summary>
        public String OS
        {
            get
            {
                try
                {
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "OS");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering OS value.", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Get the operating system Name from an XML file
        /// </summary>
        public String OSName
        {
            get
            {
                try
                {
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "Name");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering OSName value.", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Get the OS service level
        /// </summary>
        public String OSServiceLevel
        {
            get
            {
                string s = null;
                try
                {
                    s = this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "Service Level");
                    // A missing or empty service level is reported as "default", while a failed
                    // lookup gives "". Callers can therefore tell the two cases apart.
                    if ((s == "") || (s == null))
                    {
                        s = "default";
                    }
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering OSServiceLevel value.", e);
                    s = "";
                }
                return s;
            }
        }

        /// <summary>
        /// Get the bios from an XML file
        /// </summary>
        public String Bios
        {
            get
            {
                string s = null;
                try
                {
                    s = this.GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Version");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return s;
            }
        }

        /// <summary>
        /// Get the bios date from an XML file
        /// </summary>
        public String BiosDate
        {
            get
            {
                string s = null;
                try
                {
                    s = this.GetAsc("SMBIOS INFORMATION", "BIOS Information", "", "Release Date");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return s;
            }
        }

        /// <summary>
        /// Get the ec version from an XML file
        /// </summary>
        public String EmbededControllerVersion
        {
            get
            {
                string s = null;
                try
                {
                    // Uses an STR element under the named row "Embedded Controller"; the other
                    // single-value getters read ASC elements from the row whose ID is empty.
                    s = this.GetStr("Firmware Information", "Firmware Information", "Embedded Controller", "Version");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return s;
            }
        }

        /// <summary>
        /// Get a list of HardwareIds from the firmware section of an XML file
        /// </summary>
        private String[] FirmwareHardwareIdsList
        {
            get
            {
                string[] ss = null;
                try
                {
                    // Like the other list getters below, returns null if the lookup threw and an
                    // empty array if nothing matched.
                    ss = GetStrs("Firmware Information", "Firmware Information", "HardwareIDs");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Get a list of versions for Firmware HardwareIDs
        /// </summary>
        private String[] FirmwareVersionList
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = GetStrs("Firmware Information", "Firmware Information", "FirmwareVersion");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Get the ProductCode from the Add/Remove Programs
        /// </summary>
        public String[] AddRemoveProgramsProductCodes
        {
            get
            {
                string[] ss = null;
                try
                {
                    // Raw Product Code strings, one per matching row, in document order.
                    ss = this.GetStrs("Installed Software", "Software shown by Add/Remove Programs", "Product Code");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Get the Timestamp from DEVICE DRIVERS AND SERVICEs
        /// </summary>
        public String[] DriverTimeStamps
        {
            get
            {
                string[] ss = null;
                try
                {
                    // Also feeds DriverInfo, where entry i becomes ServiceDate for driver i.
                    ss = this.GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Timestamp");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Get a list of HardwareIds in the Device Manager Hardware IDs section of an XML file.
        /// </summary>
        private String[] DeviceHardwareIdsList
        {
            get
            {
                string[] ss = null;
                try
                {
                    // Each entry may be a comma-separated list; DeviceInformationList and PnPIDs
                    // split it.
                    ss = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "HardwareID");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of ProviderNames for the Device Manager Hardware IDs section of an XML file
        /// </summary>
        private String[] DeviceProviderNameList
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "ProviderName");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Get a list of DriverDates for the Device Manager Hardware IDs section of an XML file.
        /// </summary>
        private String[] DeviceDriverDateList
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = this.GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "DriverDate");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of DriverVersions for the Device Manager Hardware IDs section of an XML file.
        /// </summary>
        private String[] DeviceDriverVersionList
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "DriverVersion");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of service names in the Device Drivers and Services section of an XML file.
        /// </summary>
        private String[] DriverServiceNames
        {
            get
            {
                string[] ss = null;
                try
                {
                    // Sets the record count for DriverInfo.
                    ss = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Service");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of versions in the Device Drivers and Services section of an XML file.
        /// </summary>
        private String[] DriverServiceVersions
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Version");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of paths in the Device Drivers and Services section of an XML file.
        /// </summary>
        private String[] DriverPaths
        {
            get
            {
                string[] ss = null;
                try
                {
                    ss = GetStrs("DEVICE DRIVERS AND SERVICES", "Device Drivers", "Path");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return ss;
            }
        }

        /// <summary>
        /// Gets a list of DriverInformation objects corresponding to the Device Drivers and Services section of an XML file.
        /// </summary>
        public DriverInformation[] DriverInfo
        {
            get
            {
                // Not cached: every read runs all four lookups again and builds new objects.
                String[] driverServiceNames = this.DriverServiceNames;
                String[] driverServiceVersions = this.DriverServiceVersions;
                String[] driverPaths = this.DriverPaths;
                String[] driverTimestamps = this.DriverTimeStamps;

                if (driverServiceNames == null)
                {
                    // Without service names the result is an empty array rather than null, unlike
                    // DeviceInformationList.
                    return new DriverInformation[] { }; //return empty set
                }
                else
                {
                    // Entry i of versions, paths and timestamps is paired with service name i, and
                    // missing values become String.Empty.
                    DriverInformation[] driverInfo = new DriverInformation[driverServiceNames.Length];

                    for (int i = 0; i < driverInfo.Length; ++i)
                    {
                        driverInfo[i] = new DriverInformation();

                        if (driverServiceNames != null && driverServiceNames[i] != null)
                        {
                            driverInfo[i].ServiceName = driverServiceNames[i];
                        }
                        else
                        {
                            driverInfo[i].ServiceName = String.Empty;
                        }

                        if (driverServiceVersions != null && driverServiceVersions[i] != null)
                        {
                            driverInfo[i].ServiceVersion = driverServiceVersions[i];
                        }
                        else
                        {
                            driverInfo[i].ServiceVersion = String.Empty;
                        }

                        if (driverPaths != null && driverPaths[i] != null)
                        {
                            driverInfo[i].DriverPath = driverPaths[i];
                        }
                        else
                        {
                            driverInfo[i].DriverPath = String.Empty;
                        }

                        if (driverTimestamps != null && driverTimestamps[i] != null)
                        {
                            driverInfo[i].ServiceDate = driverTimestamps[i];
                        }
                        else
                        {
                            driverInfo[i].ServiceDate = String.Empty;
                        }
                    }
                    return driverInfo;
                }
            }//end get
        }

        /// <summary>
        /// Get a key value list of disk model and firmware version.
        /// </summary>
        public Dictionary<string, string> DiskModelFirmware
        {
            get
            {
                // Starts empty and is replaced only when GetDiskInfo succeeds, so any failure
                // returns an empty dictionary rather than null.
                Dictionary<String, String> list = new Dictionary<String, String>() { };
                try
                {
                    list = GetDiskInfo();
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }
                return list;
            }
        }

        /// <summary>
        /// Gets a list of PnP ids from the e_gather output.
        /// </summary>
        public String[] PnPIDs
        {
            get
            {
                // Collects every hardware ID, then every compatible ID, from the device table,
                // splitting comma-separated entries into single IDs.
                ArrayList arrayList = new ArrayList();

                try
                {
                    String[] HardwareIDs = this.GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "HardwareID");
                    // If a lookup returns null, the foreach throws and the catch below logs it;
                    // IDs gathered before that point are still returned.
                    foreach (string HardwareID in HardwareIDs)
                    {
                        foreach (string id in HardwareID.Split(new char[] { ',' }))
                        {
                            { arrayList.Add(id); }
                        }
                    }

                    String[] CompatibleIDs = this.GetStrs("DEVICE MANAGER SETTINGS", "Device Manager Hardware IDs", "CompatibleIDs");
                    foreach (string comp in CompatibleIDs)
                    {
                        foreach (string id in comp.Split(new char[] { ',' }))
                        {
                            { arrayList.Add(id); }
                        }
                    }
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, e.Message.ToString());
                }

                if (arrayList != null)
                {
                    return (String[])arrayList.ToArray(typeof(String));
                }
                return new string[] { "" };
            }
        }

        /// <summary>
        /// Gets the value of the CPU address width
        /// </summary>
        public String CPU
        {
            get
            {
                try
                {
                    // Reads the same "CPU Address Width" value as CPUAddressWidth.
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering CPU value.", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets value of CPUArchitecture. Can be "AMD64" or "x86"
        /// </summary>
        public String CPUArchitecture
        {
            get
            {
                try
                {
                    // Returns whatever string the file holds for "CPU Architecture"; no check
                    // against known values is made.
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Architecture");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering CPU value.", e);
                }
                return null;
            }
        }

        /// <summary>
        /// Gets the value of the CPUAddressWidth. 32 for x86 machines, 64 for AMD machines.
        /// </summary>
        public string CPUAddressWidth
        {
            get
            {
                try
                {
                    return this.GetAsc("SYSTEM SUMMARY", "Operating System", "", "CPU Address Width");
                }
                catch (Exception e)
                {
                    this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Exception gathering CPU value.", e);
                }
                return null;
            }
        }


        /**
         * Use this method if there is only one instance of the Category that is being searched for.
         * 
         * term 'type' - valid values are ASC, HEX, DEC, and STR
         */

        protected String GetSingleValue(String section, String table, String row, String id, String type)
        {
            try
            {
                // Validation runs inside the try, so a bad argument is logged at debug level and
                // then thrown again to the caller.
                validateArguments(section, table, row, id, type);

                // Example: GetAsc("SYSTEM SUMMARY", "System Summary", "", "System Model") builds
                // //SECTION[@ID='SYSTEM SUMMARY']/TABLE[@ID='System
                // Summary']/ROW[@ID='']/ASC[@ID='System Model']/. so the row filter matches the
                // row whose ID is empty. The arguments are placed into the expression as they are.
                string expression = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW[@ID='" + row + "']/" + type + "[@ID='" + id + "']/.";
                XPathNavigator nav = this.query.CreateNavigator();
                XPathExpression expr = nav.Compile(expression);
                XPathNodeIterator it = nav.Select(expr);

                while (it.MoveNext())
                {
                    // Returns the string value of only the first match; any later matches are
                    // ignored.
                    return it.Current.Clone().Value.ToString();
                }

            }
            catch (Exception error)
            {
                this.tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Error gathering single value", error);
                throw error;
            }

            // Reached only when no node matched.
            return null; //return null, if no 'it' matched
        }

        /**
         * Use this method if there is more than one instance of the value being searched for.
         * 
         * term 'type' - valid values are ASC, HEX, DEC, and STR
         */
        protected String[] GetMultipleValues(String section, String table, String id, String type)
        {
            // Validation runs before the try, so bad arguments propagate without being logged
            // here.
            validateArguments(section, table, id, type);

            // No ROW ID filter: the named value element is collected from every row of the table.
            string expression = "//SECTION[@ID='" + section + "']/TABLE[@ID='" + table + "']/ROW/" + type + "[@ID='" + id + "']/.";
            XPathNavigator nav = this.query.CreateNavigator();
            XPathExpression expr = nav.Compile(expression);
            XPathNodeIterator it = nav.Select(expr);

            try
            {
                // The array is sized from it.Count and then filled in iteration order, so index i
                // is the i-th matching row.
                String[] matches = new String[it.Count];
                int i = 0;
                while (it.MoveNext())
                {
                    XPathNavigator node = it.Current.Clone();
                    matches[i] = node.Value.ToString();
                    ++i;
                }
                return matches;
            }
            catch (Exception error)
            {
                tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, error.Message.ToString());
            }

            // Returned only when the try throws; no matches give an empty array instead.
            return null; //return null, if no 'it' matched
        }

        private void validateArguments(String section, String table, String row, String id, String type)
        {
            if (section == null || table == null || row == null || id == null || type == null)
            {
                throw new NullReferenceException("Arguments cannot be null");
            }

            // Ordinal, case-sensitive comparison: "asc" is rejected with ArgumentException.
            if (!ASC.Equals(type) && !HEX.Equals(type) && !DEC.Equals(type) && !STR.Equals(type))
            {
                throw new ArgumentException("Invalid type: " + type);
            }
        }

        private void validateArguments(String section, String table, String id, String type)
        {
            // Passes "" as the row only to pass the null check; GetMultipleValues never uses a
            // row.
            validateArguments(section, table, "", id, type);
        }

        /// <summary>
        /// The single-value wrappers differ only in which value element they ask for. They let
        /// GetSingleValue exceptions propagate and return null when nothing matches.
        /// </summary>
        public String GetAsc(String section, String table, String row, String id)
        {
            return this.GetSingleValue(section, table, row, id, ASC);
        }

        public String GetStr(String section, String table, String row, String id)
        {
            return this.GetSingleValue(section, table, row, id, STR);
        }

        /// <summary>
        /// Converts with Convert.ToInt16, which returns 0 for null. Text that is not a number, or a
        /// value outside -32768 to 32767 such as "40000", throws; that error is logged and 0 is
        /// returned. Exceptions from the lookup itself are not caught here.
        /// </summary>
        public Int32 GetDec(String section, String table, String row, String id)
        {
            int temp = 0;
            String strVal = this.GetSingleValue(section, table, row, id, DEC);
            try
            {
                temp = System.Convert.ToInt16(strVal);
            }
            catch (Exception error)
            {
                tvsuLogger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, error.Message.ToString());
            }
            return temp;
        }

        public String GetHex(String section, String table, String row, String id)
        {
            return this.GetSingleValue(section, table, row, id, HEX);
        }

        /// <summary>
        /// The plural wrappers return raw strings for every row; GetDecs does not convert to
        /// numbers.
        /// </summary>
        public String[] GetAscs(String section, String table, String id)
        {
            return this.GetMultipleValues(section, table, id, ASC);
        }

        public String[] GetStrs(String section, String table, String id)
        {
            return this.GetMultipleValues(section, table, id, STR);
        }

        public String[] GetDecs(String section, String table, String id)
        {
            return this.GetMultipleValues(section, table, id, DEC);
        }

        public String[] GetHexs(String section, String table, String id)
        {
            return this.GetMultipleValues(section, table, id, HEX);
        }

        private Dictionary<String, String> GetDiskInfo()
        {
            // Counts WMI failures; after one failed try, the next failure is thrown.
            int retry = 0;
            Dictionary<String, String> list = new Dictionary<String, String>() { };

            while (true)
            {
                try
                {
                    // Queries live WMI data for this machine, independent of the XML file.
                    string query = "SELECT Model, FirmwareRevision FROM Win32_DiskDrive";
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", query);
                    ManagementObjectCollection disks = searcher.Get();
                    if (disks != null)
                    {
                        foreach (ManagementObject disk in disks)
                        {
                            String model = disk["Model"] as String;
                            String firmware = disk["FirmwareRevision"] as String;
                            // Disks with a null or empty model or firmware revision are skipped.
                            if (!string.IsNullOrEmpty(model) && !string.IsNullOrEmpty(firmware))
                            {
                                // If several disks report the same model, the first one's firmware
                                // is kept.
                                if (!list.ContainsKey(model))
                                {
                                    list.Add(model, firmware);
                                }
                            }
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    // On the first ManagementException, retry goes from 0 to 1, the WMI service is
                    // restarted and the query runs again. A second failure finds 1 < 1 false and
                    // is thrown.
                    if (retry++ < 1)
                    {
                        Tvsu.Util.Tools.RestartWMIService();
                        continue;
                    }
                    else
                    {
                        throw ex;
                    }
                }

                // Leaves the loop after a pass that did not throw.
                break;
            }
            return list;
        }

        /// <summary>
        /// Firmware record built by FirmwareInformationList: the IDs from one table row paired with
        /// that row's version.
        /// </summary>
        public class FirmwareInformation
        {
            private string[] hardwareIds;
            private string firmwareVersion;

            /// <summary>
            /// False for an empty or null ID list and for a null, empty or whitespace hwId.
            /// Otherwise true if any listed ID equals hwId, ignoring case under invariant culture;
            /// for example "usb\\abc" matches "USB\\ABC".
            /// </summary>
            public bool IsHardwareIdInList(String hwId)
            {
                if (this.hardwareIds == null || this.hardwareIds.Length == 0)
                {
                    return false;
                }
                if (String.IsNullOrWhiteSpace(hwId))
                {
                    return false;
                }
                foreach (String id in this.hardwareIds)
                {
                    if (id.Equals(hwId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            public String[] HardwareIds { get => hardwareIds; set => hardwareIds = value; }
            public String FirmwareVersion { get => firmwareVersion; set => firmwareVersion = value; }
        }

        /// <summary>
        /// Device record built by DeviceInformationList. Its fields are non-null when it comes from
        /// that property, but a caller can set them to null.
        /// </summary>
        public class DeviceInformation
        {
            private String[] hardwareIds;
            private String providerName;
            private String driverDate;
            private String driverVersion;

            /// <summary>
            /// Returns true of the hardwareId is found in Egather output for this device.
            /// </summary>
            /// <param name="hwId">The device Hardware ID.</param>
            /// <returns>True if hardwareId is found in Egather output.</returns>
            public bool IsHardwareIdInList(String hwId)
            {
                // Same checks and case-insensitive matching as
                // FirmwareInformation.IsHardwareIdInList.
                if (this.hardwareIds == null || this.hardwareIds.Length == 0)
                {
                    return false;
                }
                if (String.IsNullOrWhiteSpace(hwId))
                {
                    return false;
                }
                foreach (String id in this.hardwareIds)
                {
                    if (id.Equals(hwId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
                return false;
            }

            public String[] HardwareIds { get => hardwareIds; set => hardwareIds = value; }
            public String ProviderName { get => providerName; set => providerName = value; }
            public String DriverDate { get => driverDate; set => driverDate = value; }
            public String DriverVersion { get => driverVersion; set => driverVersion = value; }
        }

        /// <summary>
        /// Driver record built by DriverInfo, pairing one service name with its version, date and
        /// path.
        /// </summary>
        public class DriverInformation
        {
            private String serviceName;
            private String serviceVersion;
            private String serviceDate;
            private String driverPath;

            /// <summary>
            /// Multi-line text for logs: a header line, then one tab-aligned line per field, closed
            /// by "} ".
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("{ ---------------------------------Driver Info: \n");

                sb.Append("  Service Name:\t\t").Append(this.serviceName).Append("\n");
                sb.Append("  Service Version:\t").Append(this.serviceVersion).Append("\n");
                sb.Append("  Service Date:\t\t").Append(this.serviceDate).Append("\n");
                sb.Append("  Drive path:\t\t").Append(this.driverPath).Append("\n");

                sb.Append("} ");
                return sb.ToString();
            }

            public String DriverPath { get => driverPath; set => driverPath = value; }
            public String ServiceDate { get => serviceDate; set => serviceDate = value; }
            public String ServiceName { get => serviceName; set => serviceName = value; }
            public String ServiceVersion { get => serviceVersion; set => serviceVersion = value; }
        }
    }
}
