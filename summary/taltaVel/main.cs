/*
 * Collects computer, BIOS, user and operating system details through WMI queries and writes them
 * as two tables inside one XML section. Main calls Execute with a file name. Execute creates the
 * shared static helper, opens the document and a section, runs GetSystemSummary and then
 * GetOperatingSystem, and closes the section. Its finally block then closes the document, even
 * when a step threw. Both gathering methods need that helper to exist first; each opens a table
 * and one row, inserts named values from query results, then closes the row and the table.
 * GetOperatingSystem also calls the native GetProductInfo to choose an edition label for NT major
 * versions 6 and 10.
 */
using System;
using System.Management;

namespace taltaVel
{
    class Program
    {
        /// <summary>
        /// Shared writer for all output. Only Execute assigns it, so GetSystemSummary and
        /// GetOperatingSystem must run after that assignment.
        /// </summary>
        static Provider.Util.XmlHelper helper;

        /// <summary>
        /// Native call that fills ProductType with an edition code for the given OS and service
        /// pack version. Its int result is checked before ProductType is read, and every call sits
        /// in a try block, so any failure falls back to a default label.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        public static extern int GetProductInfo(uint osmaj, uint osmin, uint spmaj, uint spmin, ref uint ProductType);

        /// <summary>
        /// Fills the System Summary table as one row, using three WMI classes: computer system,
        /// BIOS and computer system product. Missing or empty values become "Unknown". The user
        /// name is saved during the first loop and written after the BIOS loop, so Current User
        /// follows BIOS Version. It always returns 0; any exception propagates to Execute.
        /// </summary>
        static int GetSystemSummary()
        {
            helper.CreateTable("System Summary");
            helper.InsertCols(7);
            // Stays null if the computer system query returns no records, and null is then written
            // for Current User.
            string curUser = null;

            // The whole summary is a single row: every insert up to CloseRow goes into it,
            // including the BIOS and UUID values from the later loops.
            helper.CreateRow();
            ManagementObjectSearcher objSearch = new ManagementObjectSearcher("select * from Win32_ComputerSystem");
            // Each returned record inserts its own name, vendor and model. The user name is only
            // stored, so with several records only the last record's user is kept.
            foreach (ManagementObject records in objSearch.Get())
            {
                string str;
                str = records.Properties["Name"].Value == null ? "Unknown" : records.Properties["Name"].Value.ToString();
                if (str.Length == 0) str = "Unknown";
                helper.InsertSTR("Computer Name", str);
                str = records.Properties["Manufacturer"].Value == null ? "Unknown" : records.Properties["Manufacturer"].Value.ToString();
                if (str.Length == 0) str = "Unknown";
                helper.InsertASC("System Vendor", str);
                str = records.Properties["Model"].Value == null ? "Unknown" : records.Properties["Model"].Value.ToString();
                if ((str != null) && (str.Length == 0)) str = "Unknown";
                helper.InsertASC("System Model", str);
                str = records.Properties["UserName"].Value == null ? "Unknown" : records.Properties["UserName"].Value.ToString();
                if (str.Length == 0) str = "Unknown";
                curUser = System.Text.RegularExpressions.Regex.Replace(str, @"(.+)(\\)(.+)", "$3");
            }
            ManagementObjectSearcher objSearch2 = new ManagementObjectSearcher("select * from Win32_BIOS");
            foreach (ManagementObject records2 in objSearch2.Get())
            {
                string str2 = records2.Properties["SerialNumber"].Value == null ? "Unknown" : records2.Properties["SerialNumber"].Value.ToString();
                // The blank test uses a copy with spaces removed, so a serial made only of spaces
                // becomes "Unknown". A serial that is not blank is written with its spaces intact.
                string str2Temp = str2.Replace(" ", "");
                if (str2Temp.Length == 0) str2 = "Unknown";
                if (str2.Length == 0) str2 = "Unknown";
                helper.InsertASC("System Serial Number", str2);

                str2 = records2.Properties["Caption"].Value == null ? "Unknown" : records2.Properties["Caption"].Value.ToString();
                if (str2.Length == 0) str2 = "Unknown";
                string biosVer = records2.Properties["Version"].Value == null ? "Unknown" : records2.Properties["Version"].Value.ToString();
                if (biosVer.Length == 0) biosVer = "Unknown";
                // When the caption is the generic "Default System BIOS" text, the Version property
                // is written instead, and that value may itself be "Unknown".
                if (str2.Equals("Default System BIOS")) str2 = biosVer;
                helper.InsertASC("BIOS Version", str2);
            }
            helper.InsertSTR("Current User", curUser);

            ManagementObjectSearcher obSearch3 = new ManagementObjectSearcher("select * from Win32_ComputerSystemProduct");
            foreach (ManagementObject records3 in obSearch3.Get())
            {
                string str3 = records3.Properties["UUID"].Value == null ? "Unknown" : records3.Properties["UUID"].Value.ToString();
                // Hyphens are removed before writing, so "AB12-CD34" becomes "AB12CD34". A value
                // left empty, or made only of spaces, becomes "Unknown".
                str3 = str3.Replace("-", "");
                if(str3.Replace(" ", "").Length == 0) str3 = "Unknown";
                if (str3.Length == 0) str3 = "Unknown";
                helper.InsertASC("UUID", str3);
            }

            // Row and table are closed in the reverse of the order they were opened.
            helper.CloseRow();

            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Fills the Operating System table. Processor data is read first; then, for each OS
        /// record, the method writes vendor, name, version, build, service level, a derived OS
        /// label and the processor fields. The label comes from OSType, the version numbers,
        /// product type, suite mask and, for versions 6.x and 10.0, the native edition code. If the
        /// OS query returns no records, nothing is written between opening and closing the row.
        /// </summary>
        static int GetOperatingSystem()
        {
            helper.CreateTable("Operating System");
            helper.InsertCols(8);
            helper.CreateRow();

            // These start at 0. The major, minor and build numbers are first taken from
            // Environment.OSVersion and then overwritten from the WMI Version string. The service
            // pack fields are filled later and passed to GetProductInfo.
            UInt32 VersionMajor = 0;
            UInt32 VersionMinor = 0;
            UInt32 VersionBuild = 0;
            UInt32 VersionSPMajor = 0;
            UInt32 VersionSPMinor = 0;


            ManagementObjectSearcher objSearch2 = new ManagementObjectSearcher("select * from Win32_Processor");
            UInt16 cpuArchitecture = 0;
            UInt16 cpuAddressWidth = 0;
            string cpuFamily = "Unknown";

            // Only the last processor record's values remain. With no records, the architecture
            // stays 0 and is reported as x86, the address width is 0 and the family is "Unknown".
            foreach (ManagementObject records2 in objSearch2.Get())
            {
                cpuArchitecture = UInt16.Parse(records2.Properties["Architecture"].Value == null ? "0" : records2.Properties["Architecture"].Value.ToString());
                cpuAddressWidth = UInt16.Parse(records2.Properties["AddressWidth"].Value == null ? "0" : records2.Properties["AddressWidth"].Value.ToString());
                cpuFamily = records2.Properties["Description"].Value == null ? "Unknown" : records2.Properties["Description"].Value.ToString();
            }


            string arch;
            // Maps the WMI Architecture code to a short name. Codes not listed, such as 5, fall
            // through to "Unknown".
            switch (cpuArchitecture)
            {
                case 0: //PROCESSOR_ARCHITECTURE_INTEL
                    arch = "x86";
                    break;
                case 1: //PROCESSOR_ARCHITECTURE_MIPS
                    arch = "MIPS";
                    break;
                case 2: //PROCESSOR_ARCHITECTURE_ALPHA
                    arch = "Alpha";
                    break;
                case 3: //PROCESSOR_ARCHITECTURE_PPC
                    arch = "PowerPC";
                    break;
                case 6: //PROCESSOR_ARCHITECTURE_IA64
                    arch = "IPF";
                    break;
                case 9: //PROCESSOR_ARCHITECTURE_AMD64
                    arch = "x64";
                    break;
                case 10: //PROCESSOR_ARCHITECTURE_IA32_ON_WIN64
                    arch = "WOW64";
                    break;
                default: //PROCESSOR_ARCHITECTURE_UNKNOWN (65535)
                    arch = "Unknown";
                    break;
            }

            // The OS loop below replaces these with the parsed WMI Version, so they remain only if
            // that loop never runs.
            OperatingSystem os = System.Environment.OSVersion;
            VersionMajor = (uint)os.Version.Major;
            VersionMinor = (uint)os.Version.Minor;
            VersionBuild = (uint)os.Version.Build;

            ManagementObjectSearcher objSearch = new ManagementObjectSearcher("select * from Win32_OperatingSystem");
            foreach (ManagementObject records in objSearch.Get())
            {
                string str;
                str = records.Properties["Manufacturer"].Value == null ? null : records.Properties["Manufacturer"].Value.ToString();
                helper.InsertASC("Vendor", str);
                str = records.Properties["Caption"].Value == null ? null : records.Properties["Caption"].Value.ToString();
                helper.InsertASC("Name", str);

                str = records.Properties["Version"].Value.ToString();
                // TryParse writes 0 when a part does not parse. "6.1.7601" yields 6, 1 and 7601,
                // and the Version column then shows "6.1".
                UInt32.TryParse(str.Split('.')[0], out VersionMajor);
                UInt32.TryParse(str.Split('.')[1], out VersionMinor);
                UInt32.TryParse(str.Split('.')[2], out VersionBuild);
                str = VersionMajor + "." + VersionMinor;
                helper.InsertASC("Version", str);

                str = records.Properties["BuildNumber"].Value == null ? null : records.Properties["BuildNumber"].Value.ToString();
                helper.InsertASC("Build", str);

                str = records.Properties["CSDVersion"].Value == null ? null : records.Properties["CSDVersion"].Value.ToString();
                string csdVersion = str;
                helper.InsertASC("Service Level", str);

                // A missing OSType defaults to 18, which sends the label down the NT branch. A
                // value of 17 takes the 9x branch, and any other value leaves the label null.
                str = records.Properties["OSType"].Value == null ? "18" : records.Properties["OSType"].Value.ToString();
                UInt16 Type = UInt16.Parse(str);

                // A missing ProductType counts as 1, and a parse failure is swallowed and also
                // leaves 1. In both cases the Windows 2000 test then labels the machine PRO.
                UInt32 productType = 1; //ProductType (1: WORKSTATION, 2: DOMAIN CONTROLLER, 3: SERVER)
                try
                {
                    str = records.Properties["ProductType"].Value == null ? "1" : records.Properties["ProductType"].Value.ToString();
                    productType = UInt32.Parse(str);
                }
                catch (Exception)
                { }

                // The two defaults differ. A missing SuiteMask becomes 0, but a parse failure
                // keeps 512, and since 0x200 equals 512 the XP test then reads the HOME bit as
                // set.
                UInt32 SuiteMask = 512; //Default SuiteMask // 512: HOME, 0: PRO
                try
                {
                    str = records.Properties["SuiteMask"].Value == null ? "0" : records.Properties["SuiteMask"].Value.ToString();
                    SuiteMask = UInt32.Parse(str);
                }
                catch (Exception)
                { }

                //SP Version 分割
                str = records.Properties["ServicePackMajorVersion"].Value == null ? null : records.Properties["ServicePackMajorVersion"].Value.ToString();
                uint spMaj = 0;
                // Stays 0 when the property is absent, which blocks the suffix built on the next
                // step.
                if (str != null) spMaj = UInt32.Parse(str);

                string strSPMajor = null;
                // The ".SP" suffix is built only when CSDVersion exists and the major service pack
                // number is nonzero. Service pack 1 gives ".SP1", which is later appended, as in
                // "WIN7-PRO.SP1". It is appended only in the NT branch.
                if ((csdVersion != null) && (spMaj != 0) && (str != null)) { strSPMajor = ".SP"; strSPMajor += str; }
                // Both service pack numbers stay 0 when absent, and are passed to GetProductInfo
                // as the service pack version.
                if (str != null) { VersionSPMajor = UInt16.Parse(str); }
                str = records.Properties["ServicePackMinorVersion"].Value == null ? null : records.Properties["ServicePackMinorVersion"].Value.ToString();
                if (str != null) { VersionSPMinor = UInt16.Parse(str); }


                // Stays null unless a branch below assigns it. A 9x version other than 4.10 or
                // 4.90 also leaves it null.
                string osType = null;
                if (Type == 17)
                {	//VER_PLATFORM_WIN32_9X
                    if ((VersionMajor == 4) && (VersionMinor == 10)) //Windows 98
                    {
                        osType = "98";
                        if ((csdVersion != null) && (csdVersion.Length >= 2))
                        {
                            // Tests the second character of CSDVersion, so a value such as " A"
                            // turns "98" into "98SE". Values shorter than two characters are
                            // skipped by the length test.
                            if ((csdVersion[1] == 'A') || (csdVersion[1] == 'B'))
                                osType = osType + "SE";
                        }
                    }
                    if ((VersionMajor == 4) && (VersionMinor == 90)) //Windows Me
                        osType = "ME";
                }
                else if (Type == 18)
                {	//VER_PLATFORM_WIN32_NT
                    // Plain "NT" is kept for NT versions that none of the later tests match, such
                    // as 4.0, or 10 with a nonzero minor.
                    osType = "NT";
                    if ((VersionMajor == 5) && (VersionMinor == 0))//Windows 2000
                    {
                        osType = "W2K";
                        // The tests run in order. Product type 1 gives W2K-PRO before the suite
                        // mask is checked, so a workstation with bit 0x02 set is still labelled
                        // PRO.
                        if (productType == 1) osType = osType + "-PRO";	//VER_NT_WORKSTATION
                        else if ((SuiteMask & 0x02) != 0) osType = osType + "-ADVSRV";	//VER_SUITE_ENTERPRISE
                        else osType = osType + "-SRV";	//VER_NT_SERVER (VER_NT_DOMAIN_CONTROLLER)
                    }
                    if ((VersionMajor == 5) && (VersionMinor == 1)) //Windows XP
                    {
                        osType = "WXP";
                        // Only bit 0x200 of the suite mask decides here and product type is
                        // ignored, so any 5.1 system with that bit clear is labelled PRO.
                        if ((SuiteMask & 0x200) != 0) osType = osType + "-HOME";		//VER_SUITE_PERSONAL
                        else osType = osType + "-PRO";
                    }
                    if ((VersionMajor == 5) && (VersionMinor == 2)) //Windows 2003
                        osType = "W2K3-STD";

                    if (VersionMajor == 6)
                    {
                        if (VersionMinor == 0)//Vista or Windows 2008
                        {
                            try
                            {
                                UInt32 prodType = 0;
                                // For 6.0 the native result must equal exactly 1. Any other
                                // result, an exception, or a code not listed in the table all give
                                // "VS-BUS".
                                if ((GetProductInfo(VersionMajor, VersionMinor, VersionSPMajor, VersionSPMinor, ref prodType) == 1))
                                {
                                    switch (prodType)
                                    {
                                        case 1:
                                            osType = "VS-HOMEULT";
                                            break;
                                        case 2:
                                        case 5:
                                            osType = "VS-HOMEBASIC";
                                            break;
                                        case 3:
                                            osType = "VS-HOMEPREM";
                                            break;
                                        case 6:
                                        case 16:
                                            osType = "VS-BUS";
                                            break;
                                        case 4:
                                            osType = "VS-ENT";
                                            break;
                                        case 11:
                                            osType = "VS-STARTER";
                                            break;
                                        case 7:
                                        case 8:
                                        case 9:
                                        case 10:
                                        case 12:
                                        case 13:
                                        case 14:
                                        case 15:
                                        case 17:
                                        case 18:
                                        case 19:
                                        case 20:
                                        case 21:
                                        case 22:
                                        case 23:
                                        case 24:
                                        case 25:
                                            osType = "WINSRV2K8";
                                            break;
                                        default:
                                            osType = "VS-BUS";
                                            break;
                                    }
                                }
                                else
                                {
                                    osType = "VS-BUS";
                                }
                            }
                            catch (Exception)
                            {
                                osType = "VS-BUS";
                            }
                        }
                        if (VersionMinor == 1)//7 or Windows 2008 R2
                        {
                            try
                            {
                                UInt32 prodType = 0;
                                // Follows the same pattern as the 6.0 block with a different code
                                // table. A code not listed, a result other than 1, or an exception
                                // all give "WIN7-PRO".
                                if ((GetProductInfo(VersionMajor, VersionMinor, VersionSPMajor, VersionSPMinor, ref prodType) == 1))
                                {
                                    switch (prodType)
                                    {
                                        case 1:
                                        case 28:
                                            osType = "WIN7-ULT";
                                            break;
                                        case 6:
                                        case 16:
                                            osType = "WIN7-BUS";
                                            break;
                                        case 4:
                                        case 27:
                                            osType = "WIN7-ENT";
                                            break;
                                        case 2:
                                        case 5:
                                            osType = "WIN7-HOMEBASIC";
                                            break;
                                        case 3:
                                        case 26:
                                            osType = "WIN7-HOMEPREM";
                                            break;
                                        case 11:
                                            osType = "WIN7-STARTER";
                                            break;
                                        case 48:
                                        case 49:
                                            osType = "WIN7-PRO";
                                            break;
                                        case 7:
                                        case 8:
                                        case 9:
                                        case 10:
                                        case 12:
                                        case 13:
                                        case 14:
                                        case 15:
                                        case 17:
                                        case 18:
                                        case 19:
                                        case 20:
                                        case 21:
                                        case 22:
                                        case 23:
                                        case 24:
                                        case 25:
                                        case 29:
                                        case 30:
                                        case 31:
                                        case 32:
                                        case 33:
                                        case 34:
                                        case 35:
                                        case 36:
                                        case 37:
                                        case 38:
                                        case 39:
                                        case 40:
                                        case 41:
                                        case 42:
                                        case 43:
                                        case 44:
                                        case 45:
                                        case 46:
                                            osType = "WINSRV2K8-R2";
                                            break;
                                        default:
                                            osType = "WIN7-PRO"; //7
                                            break;
                                    }
                                }
                                else
                                {
                                    osType = "WIN7-PRO"; //7
                                }
                            }
                            catch (Exception)
                            {
                                osType = "WIN7-PRO";
                            }
                        }
                        if (VersionMinor == 2)//8 or Windows 2012
                        {
                            try
                            {
                                UInt32 prodType = 0;
                                // From 6.2 on, any nonzero native result is accepted. Only a small
                                // set of codes gets ENT or PRO; every other code, a zero result or
                                // an exception gives the bare "WIN8" label.
                                if ((GetProductInfo(VersionMajor, VersionMinor, VersionSPMajor, VersionSPMinor, ref prodType) != 0))
                                {
                                    switch (prodType)
                                    {
                                        case 4:
                                        case 27:
                                        case 70:
                                            osType = "WIN8-ENT";
                                            break;
                                        case 48:
                                        case 49:
                                        case 69:
                                        case 103:
                                            osType = "WIN8-PRO";
                                            break;
                                        default:
                                            osType = "WIN8";
                                            break;
                                    }
                                }
                                else
                                {
                                    osType = "WIN8"; //8
                                }

                            }
                            catch (Exception)
                            {
                                osType = "WIN8";
                            }
                        }

                        if (VersionMinor == 3)//8.1 or Windows 2012R2
                        {
                            try
                            {
                                UInt32 prodType = 0;
                                // Uses the same code table and fallbacks as the 6.2 block; only
                                // the label prefix differs.
                                if ((GetProductInfo(VersionMajor, VersionMinor, VersionSPMajor, VersionSPMinor, ref prodType) != 0))
                                {
                                    switch (prodType)
                                    {
                                        case 4:
                                        case 27:
                                        case 70:
                                            osType = "WIN81-ENT";
                                            break;
                                        case 48:
                                        case 49:
                                        case 69:
                                        case 103:
                                            osType = "WIN81-PRO";
                                            break;
                                        default:
                                            osType = "WIN81";
                                            break;
                                    }
                                }
                                else
                                {
                                    osType = "WIN81"; //8.1
                                }

                            }
                            catch (Exception)
                            {
                                osType = "WIN81";
                            }
                        }

                    }
                    if (VersionMajor == 10)
                    {
                        if (VersionMinor == 0)//10
                        {

                            // Build 22000 and above is labelled WIN11 without calling
                            // GetProductInfo. For example, "10.0.22631" gives "WIN11", while
                            // "10.0.19045" goes through the edition lookup below.
                            if (VersionBuild < 22000)
                            {
                                try
                                {
                                    UInt32 prodType = 0;
                                    // Uses the same code table as the 6.2 and 6.3 blocks,
                                    // producing WIN10-ENT, WIN10-PRO or plain WIN10.
                                    if ((GetProductInfo(VersionMajor, VersionMinor, VersionSPMajor, VersionSPMinor, ref prodType) != 0))
                                    {
                                        switch (prodType)
                                        {
                                            case 4:
                                            case 27:
                                            case 70:
                                                osType = "WIN10-ENT";
                                                break;
                                            case 48:
                                            case 49:
                                            case 69:
                                            case 103:
                                                osType = "WIN10-PRO";
                                                break;
                                            default:
                                                osType = "WIN10";
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        osType = "WIN10"; //10
                                    }
                                }
                                catch (Exception)
                                {
                                    osType = "WIN10";
                                }
                            }
                            else
                            {
                                osType = "WIN11"; //11
                            }
                        }

                    }

                    //ServicePack Major Version
                    if (strSPMajor != null) osType += strSPMajor;
                }



                // These four values are written once per OS record, so the processor fields repeat
                // for each record. The label may be null here, for example when OSType is neither
                // 17 nor 18.
                helper.InsertASC("OS", osType);
                helper.InsertASC("CPU Architecture", arch);
                helper.InsertASC("CPU Address Width", cpuAddressWidth.ToString());
                helper.InsertSTR("CPU Family", cpuFamily);
            }

            helper.CloseRow();

            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Writes the whole collection into the XML file at path and returns 0 on success, or 1 if
        /// any step throws. The finally block closes the document in both cases, including when the
        /// section was left open by an exception. The return values of the two gathering methods
        /// are not checked.
        /// </summary>
        public static int Execute(string path)
        {

            try
            {
                // Each call assigns a new helper to the shared field before any table is written.
                helper = new Provider.Util.XmlHelper();
                helper.CreateXml(path);

                helper.CreateSection("SYSTEM SUMMARY");

                // The call order sets the table order in the section: System Summary first, then
                // Operating System.
                GetSystemSummary();
                GetOperatingSystem();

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

        static void Main(string[] args)
        {
            // Writes to test.xml, resolved against the working directory. The 0 or 1 result is
            // discarded, so the process exit code does not reflect it.
            Execute("test.xml");
        }
    }
}
