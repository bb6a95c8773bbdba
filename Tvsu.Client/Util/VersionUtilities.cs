/*
 * Reads version information for installed software and devices from three sources. Registry values
 * are read through the native registry API, optionally in the 64-bit view. File version resources
 * are read, optionally with file-system redirection turned off. Device and firmware records come
 * from the hardware inventory exposed by EgatherManager. Registry reads first query the size with
 * a null buffer, then allocate a buffer and read again. On 64-bit Windows, file lookups try the
 * native Program Files path with redirection disabled and fall back to the redirected path. Each
 * public lookup writes into a caller-supplied StringBuilder and returns a success flag.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Security.Cryptography;

using Tvsu.Egather;
using Telrevex.Util.Log;
using System.Diagnostics;
using System.Globalization;

namespace Tvsu.Util
{
    public class VersionUtilities
    {
        #region Win32
        /// <summary>
        /// Initialising this field on first use of the class creates the shared logger, which reads
        /// the registry and prunes old log files.
        /// </summary>
        static Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        /// <summary>
        /// Standard predefined root-key handle values for the native registry calls;
        /// TransferKeyName maps root names onto them.
        /// </summary>
        static readonly UIntPtr HKEY_CLASSES_ROOT = new UIntPtr(0x80000000u);
        static readonly UIntPtr HKEY_CURRENT_USER = new UIntPtr(0x80000001u);
        static readonly UIntPtr HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002u);
        static readonly UIntPtr HKEY_USERS = new UIntPtr(0x80000003u);
        static readonly UIntPtr HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005u);

        //注册表表项是否可以打开的读写权限标志
        static readonly int KEY_QUERY_VALUE = 0x1;
        /// <summary>
        /// Access flag that opens the 64-bit registry view even from a 32-bit process; it is ORed
        /// with the query right when the caller does not want redirection.
        /// </summary>
        static readonly int KEY_WOW64_64KEY = 0x0100;

        /// <summary>
        /// Native device-info record; callers must set cbSize to the structure's size before
        /// passing it to the SetupDi functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public System.IntPtr Reserved;
        };

        /// <summary>
        /// Native driver-info record; the three text fields are marshalled as inline 256-character
        /// Unicode buffers, matching the native fixed arrays.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct SP_DRVINFO_DATA
        {
            public uint cbSize;
            public uint DriverType;
            public System.IntPtr Reserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string MfgName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProviderName;
            /// <summary>
            /// Two 32-bit halves of a 64-bit count of 100-nanosecond intervals.
            /// </summary>
            public FILETIME DriverDate;
            /// <summary>
            /// Packs four 16-bit version parts from high to low; UInt64ToString formats this
            /// layout.
            /// </summary>
            public UInt64 DriverVersion;
        };

        public struct FILETIME
        {
            private uint dwLowDateTime;
            private uint dwHighDateTime;
        }

        /// <summary>
        /// The numbers match the native registry type codes for string, binary, 32-bit integer and
        /// multi-string; UNKNOWN lies outside that set and marks a failed lookup.
        /// </summary>
        enum RegType
        {
            STRING = 1,
            BYTEARRAY = 3,
            INT32 = 4,
            STRINGARRAY = 7,
            UNKNOWN = 1000
        }

        /// <summary>
        /// Places no type restriction on RegGetValue, so a value of any type can be read.
        /// </summary>
        static readonly uint RRF_RT_ANY = 0x0000FFFF;

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint RegOpenKeyEx(
            UIntPtr hKey, string lpSubKey, uint ulOptions,
            int samDesired, out IntPtr phkResult);

        [DllImport("Advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint RegCloseKey(IntPtr hKey);

        /// <summary>
        /// Binds the ANSI entry point, so string data comes back as single-byte text; this is why
        /// GetVersionByReg decodes with ASCII.
        /// </summary>
        [DllImport("Advapi32.dll", EntryPoint = "RegGetValueA", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern uint RegGetValue(
            IntPtr hKey, string lpSubKey, string lpKeyName,
            uint lpFlags, ref uint lpType, byte[] lpData, ref int lpcbData);

        /// <summary>
        /// Turns off file-system redirection for the calling thread and stores the previous state
        /// in ptr, which must be passed to the revert call.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr SetupDiGetClassDevs(
            ref Guid ClassGuid, // class GUID
            string Enumerator, // computerName
            IntPtr hwndParent, // optional parent window
            uint Flags);

        /// <summary>
        /// Flag values and sentinel for the SetupDi functions; INVALID_HANDLE_VALUE is the failure
        /// result of SetupDiGetClassDevs.
        /// </summary>
        const uint DIGCF_ALLCLASSES = 0x00000004;
        const long INVALID_HANDLE_VALUE = -1;
        const uint SPDRP_HARDWAREID = 0x00000001;
        const uint SPDIT_COMPATDRIVER = 2;

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiEnumDeviceInfo(
            IntPtr DeviceInfoSet,
            uint MemberIndex,
            out SP_DEVINFO_DATA DeviceInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Auto, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiGetDeviceRegistryProperty(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint Property,
            out uint PropertyRegDataType,
            StringBuilder PropertyBuffer,
            uint PropertyBufferSize,
            out uint RequiredSize);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiBuildDriverInfoList(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint DriverType);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiEnumDriverInfo(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint DriverType,
            uint MemberIndex,
            ref SP_DRVINFO_DATA DriverInfoData);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiDestroyDriverInfoList(
            IntPtr DeviceInfoSet,
            ref SP_DEVINFO_DATA DeviceInfoData,
            uint DriverType);

        [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetupDiDestroyDeviceInfoList(
            IntPtr DeviceInfoSet);



        /// <summary>
        /// Matching is exact and case-sensitive; any other text, e.g. "HKLM" or "hkey_users", falls
        /// back to the local machine root.
        /// </summary>
        static UIntPtr TransferKeyName(string keyName)
        {
            switch (keyName)
            {
                case "HKEY_CLASSES_ROOT":
                    return HKEY_CLASSES_ROOT;
                case "HKEY_CURRENT_USER":
                    return HKEY_CURRENT_USER;
                case "HKEY_LOCAL_MACHINE":
                    return HKEY_LOCAL_MACHINE;
                case "HKEY_USERS":
                    return HKEY_USERS;
                case "HKEY_CURRENT_CONFIG":
                    return HKEY_CURRENT_CONFIG;
                default:
                    return HKEY_LOCAL_MACHINE;
            }
        }

        /// <summary>
        /// Returns the value's native type code, or UNKNOWN when the key cannot be opened or the
        /// size query fails or throws.
        /// </summary>
        static RegType GetRegValueType(string keyName, string subKeyName, string valueName, bool wowRedirection)
        {
            uint lpType = 0;        //存储当前参数的类型
            int lpcbData = 0;

            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr openKey = IntPtr.Zero;
            int samDesired = KEY_QUERY_VALUE;
            logger.Info("samDesired: KEY_QUERY_VALUE");
            // The 64-bit view is requested only when the caller does not want redirection and the
            // OS is newer than Windows 2000.
            if (!wowRedirection && !Telrevex.Util.EnvironmentUtilities.IsWindows2KorPrevious) //only support 64bits Os version after Windows XP
            {
                samDesired = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
                logger.Info("samDesired: KEY_QUERY_VALUE | KEY_WOW64_64KEY");
            }
            // Zero is the native success code; any other result skips straight to UNKNOWN.
            if (RegOpenKeyEx(hKey, subKeyName, 0, samDesired, out openKey) == 0)
            {
                try
                {
                    // A null buffer makes this a size-only query; lpType still receives the type
                    // code.
                    if (RegGetValue(openKey,
                        "",
                        valueName, RRF_RT_ANY, ref lpType, null, ref lpcbData) == 0)//lpData为空，则仅获取值的长度
                    {
                        // Enum.Parse accepts any numeric string, so a code with no named member,
                        // e.g. 2, is returned as that raw number, not as UNKNOWN.
                        RegType rt = (RegType)Enum.Parse(typeof(RegType), lpType.ToString(), true);
                        logger.Warning("Registry value type: " + lpType.ToString());
                        return rt;
                    }
                }
                catch (Exception ex)
                {
                    logger.Severe("RegGetValueA exception: " + ex.Message);
                }
                finally
                {
                    // The key is closed on every path once it has been opened, including after an
                    // early return from the try block.
                    RegCloseKey(openKey);
                }
            }
            return RegType.UNKNOWN;
        }

        /// <summary>
        /// Ex: @"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\System Update\Preferences\UCSettings\General", "RepositoryLocation1"
        /// </summary>
        public static bool GetVersionByReg(string keyName, string valueName, bool wowRedirection, StringBuilder result)
        {
            // Rejects a null or empty path without touching result.
            if (keyName == null || keyName.Length == 0)
            {
                return false;
            }

            string subKeyName = null;
            byte[] lpDataArray = new byte[0];
            int lpcbData = 0;
            bool success = false;

            // The first segment names the root and the remainder is the subkey path. Example:
            // @"HKEY_LOCAL_MACHINE\SOFTWARE\X" gives the root "HKEY_LOCAL_MACHINE" and the subkey
            // "SOFTWARE\X"; a bare root leaves subKeyName null.
            string[] temps1 = keyName.Trim().Split('\\');
            if (temps1.Length > 1)
                subKeyName = keyName.Substring(temps1[0].Length + 1, keyName.Length - temps1[0].Length - 1);
            keyName = temps1[0];

            UIntPtr hKey = TransferKeyName(keyName);
            IntPtr openKey = IntPtr.Zero;
            int samDesired = KEY_QUERY_VALUE;
            logger.Info("samDesired: KEY_QUERY_VALUE");
            if (!wowRedirection && !Telrevex.Util.EnvironmentUtilities.IsWindows2KorPrevious)
            {
                samDesired = KEY_QUERY_VALUE | KEY_WOW64_64KEY;
                logger.Info("samDesired: KEY_QUERY_VALUE | KEY_WOW64_64KEY");//64位程序访问Registry key
            }

            uint lpType = (uint)GetRegValueType(keyName, subKeyName, valueName, wowRedirection);
            logger.Info("Registry value type: " + lpType.ToString());
            if (RegOpenKeyEx(hKey, subKeyName, 0, samDesired, out openKey) == 0)
            {
                try
                {
                    // The first call only reports the size in bytes; the buffer is then allocated
                    // to exactly that size for the second call.
                    if (RegGetValue(openKey,
                        "",
                        valueName, RRF_RT_ANY, ref lpType, null, ref lpcbData) == 0)//lpData为空，则仅获取值的长度
                    {
                        lpDataArray = new byte[lpcbData];
                        if (RegGetValue(openKey,
                            "",
                            valueName, RRF_RT_ANY, ref lpType, lpDataArray, ref lpcbData) == 0)
                        {
                            // Appends rather than replaces, so existing text in result is kept.
                            // Only trailing NULs are trimmed, so a multi-string keeps its inner
                            // NUL separators, and bytes above 127 decode as '?'.
                            result.Append(System.Text.Encoding.ASCII.GetString(lpDataArray).Trim('\0'));
                            success = true;
                        }
                    }
                    else
                    {
                        lpDataArray = null;
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    logger.Warning("RegGetValue exception: " + ex.Message);
                }
                finally
                {
                    RegCloseKey(openKey);
                }
            }
            // True only when both the size query and the data read succeed.
            return success;
        }


        /// <summary>
        /// Ex: System.Environment.ExpandEnvironmentVariables(@"%PROGRAMFILES%\Lenovo\System Update\tvsu.exe")
        /// </summary>
        public static bool GetVersionByFile64(bool wowRedirection, string fileName, StringBuilder version)
        {
            bool success = true;
            IntPtr tmp = IntPtr.Zero;
            bool resetRedirection = false;
            try
            {
                // Only a leading %PROGRAMFILES% token is expanded; any other variable in the path
                // is left as it is.
                if (fileName.StartsWith("%PROGRAMFILES%"))
                {
                    string programFile;
                    // With redirection, the special folder gives the process's own Program Files,
                    // which is the x86 folder for a 32-bit process on 64-bit Windows. Without it,
                    // PROGRAMW6432 gives the native 64-bit folder.
                    if (wowRedirection)
                        programFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
                    else
                        programFile = System.Environment.GetEnvironmentVariable("PROGRAMW6432");
                    fileName = fileName.Replace("%PROGRAMFILES%", programFile);
                }

                if (!wowRedirection)
                {
                    // Redirection is disabled before the file is opened so that native system
                    // paths are not redirected to the 32-bit folders.
                    Wow64DisableWow64FsRedirection(ref tmp);
                    resetRedirection = true;
                }
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(fileName);
                string tmpStr = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." + 
                    fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
                version.Append(tmpStr);
                // The revert happens straight after the read; the flag is cleared so the finally
                // block reverts only when an exception skipped this step.
                if (resetRedirection)
                {
                    Wow64RevertWow64FsRedirection(tmp);
                    resetRedirection = false;
                }
            }
            catch (Exception ex)
            {
                logger.Severe("GetVersionByFile failed ", ex);
                success = false;
            }
            finally
            {
                if (resetRedirection)
                {
                    Wow64RevertWow64FsRedirection(tmp);
                }
            }
            return success;
        }

        /// <summary>
        /// Ex: System.Environment.ExpandEnvironmentVariables(@"%PROGRAMFILES%\Lenovo\System Update\tvsu.exe")
        /// </summary>
        public static bool GetVersionByFile32(string fileName, StringBuilder version)
        {
            if (fileName.StartsWith("%PROGRAMFILES%"))
            {
                // Uses the process's PROGRAMFILES variable, which is the only Program Files folder
                // on a 32-bit OS.
                fileName = fileName.Replace("%PROGRAMFILES%", System.Environment.GetEnvironmentVariable("PROGRAMFILES"));
            }

            bool success = true;
            try
            {
                FileVersionInfo fileVersion = FileVersionInfo.GetVersionInfo(fileName);
                string tmpStr = fileVersion.FileMajorPart + "." + fileVersion.FileMinorPart + "." + 
                    fileVersion.FileBuildPart + "." + fileVersion.FilePrivatePart;
                version.Append(tmpStr);
            }
            catch (Exception ex)
            {
                logger.Severe("GetVersionByFile failed ", ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Ex: System.Environment.ExpandEnvironmentVariables(@"%PROGRAMFILES%\Lenovo\System Update\tvsu.exe")
        /// </summary>
        public static bool GetVersionByFile(string fileName, StringBuilder version)
        {
            bool success = true;
            if (System.Environment.Is64BitOperatingSystem)
            {
                // The native path is tried first; a failure throws before anything is appended, so
                // the fallback writes into an untouched builder.
                if (!GetVersionByFile64(false, fileName, version))
                {
                    success = GetVersionByFile64(true, fileName, version);
                }
            }
            else
            {
                success = GetVersionByFile32(fileName, version);
            }

            return success;
        }


        private static StringBuilder UInt64ToString(UInt64 num)
        {
            UInt64 mask = 0xffff;
            StringBuilder result = new StringBuilder();
            for (int i = 48; i >= 0; i -= 16)
            {
                UInt64 tmp = 0;
                tmp = (num >> i) & mask;
                result.Append(tmp);
                if (i > 0)
                    result.Append(".");
            }
            return result;
        }

        public static bool GetVersionAndDateByPnPID(string pnpID, StringBuilder version,
            StringBuilder date, ref bool isInboxDriver)
        {
            if (pnpID == null || pnpID == string.Empty)
                return false;

            bool containsComma = false;
            Regex r = null;
            // With commas, every non-empty part must occur in the ID, in any order.
            if (pnpID.Contains(","))
            {
                containsComma = true;

                string tmp = string.Empty;
                string[] pnpIDArray = pnpID.Split(',');
                foreach (string str in pnpIDArray)
                {
                    // Builds one lookahead per part, e.g. "a,b" gives "(?=.*?a)(?=.*?b)"; if every
                    // part is empty, e.g. ",", the empty pattern matches every ID.
                    if (str != string.Empty)
                        tmp = tmp + "(?=.*?" + Regex.Escape(str.ToLower()) + ")";
                }
                r = new Regex(tmp); 
            }

            CultureInfo myCulture = new CultureInfo("en-US", false);
            string[] fullPNPIDs = EgatherManager.Egather.PnPIDs;
            // Without commas, the lookup is a case-insensitive substring test against each full ID
            // from the inventory.
            string mypnpID = pnpID.ToLower(myCulture).Trim();
            for (int i = 0; i < fullPNPIDs.Length; i++)
            {
                if (containsComma)
                {
                    if (r.IsMatch(fullPNPIDs[i].ToLower(myCulture).Trim()))
                    {
                        // The scan stops at the first match that yields a non-empty version. Later
                        // matches overwrite date, version and isInboxDriver, because the callee
                        // clears the builders before filling them.
                        if (GetVersionAndDateByFullPnPID(fullPNPIDs[i], version, date, ref isInboxDriver))
                        {
                            if (version.Length > 0)
                                break;
                        }
                    }
                }
                else if (fullPNPIDs[i].ToLower(myCulture).Trim().Contains(mypnpID))
                {
                    if (GetVersionAndDateByFullPnPID(fullPNPIDs[i], version, date, ref isInboxDriver))
                    {
                        if (version.Length > 0)
                            break;
                    }
                }
            }

            // The result depends only on whether version holds text after the scan.
            if (version.Length > 0)
                return true;
            else
                return false;
        }

        public static bool GetVersionAndDateByFullPnPID(string pnpID, 
            StringBuilder version, StringBuilder date, ref bool isInboxDriver)
        {
            bool result = false;
            if (string.IsNullOrWhiteSpace(pnpID))
                return false;

            EgatherParser.DeviceInformation[] tmpDevInfo = EgatherManager.Egather.DeviceInformationList;
            if (tmpDevInfo == null || tmpDevInfo.Length == 0)
            {
                return false;
            }

            foreach(EgatherParser.DeviceInformation eachDevInfo in tmpDevInfo)
            {
                // The first device record that lists the ID supplies the result; later records are
                // not examined.
                if (eachDevInfo.IsHardwareIdInList(pnpID))
                {
                    // A provider of "Microsoft", in any letter case, marks the driver as inbox.
                    if (eachDevInfo.ProviderName.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == "MICROSOFT")
                    {
                        isInboxDriver = true;
                    }else
                    {
                        isInboxDriver = false;
                    }

                    // The "unknown" placeholder is replaced on the shared inventory record itself,
                    // so later readers of that record also see empty text.
                    if (String.Compare(eachDevInfo.DriverDate, "unknown", true)==0)
                    {
                        eachDevInfo.DriverDate = string.Empty;
                    }

                    if (String.Compare(eachDevInfo.DriverVersion, "unknown", true)==0)
                    {
                        eachDevInfo.DriverVersion = string.Empty;
                    }

                    // Unlike the registry and file lookups, this clears the builders before
                    // filling them.
                    date.Remove(0, date.Length);
                    date.Append(eachDevInfo.DriverDate);
                    version.Remove(0, version.Length);
                    version.Append(eachDevInfo.DriverVersion);
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the DriverVer entry from the INF's Version section: the first item is the date and
        /// the second the version. The date is converted from MM/dd/yyyy to yyyyMMdd. If the key is
        /// missing or the date does not parse, the error is logged at Info; strDate may by then
        /// hold the unconverted text.
        /// </summary>
        private static void GetDriverInfoFromInf(ref string strVersion,ref string strDate,string infName)
        {
            try
            {
                Dictionary<String, List<String>> resultInfo;
                infName = DriverStore.GetOemInfFullPath(infName).FullName;
                DriverStore.GetInfSection(infName, "Version", out resultInfo);
                if (resultInfo["DriverVer"] != null)
                {
                    strDate = resultInfo["DriverVer"][0];
                    strVersion = resultInfo["DriverVer"][1];
                    CultureInfo myCulture = CultureInfo.InvariantCulture;
                    DateTime dt = DateTime.ParseExact(strDate, @"MM/dd/yyyy", myCulture);
                    strDate = dt.ToString(@"yyyyMMdd", myCulture);
                }
            }
            catch (Exception ex)
            {
                logger.Info("some error were found in GetDriverInfoFromInf. function", ex);
            }
        }

        /// <summary>
        /// Works like the device lookup but reads firmware records. When no record matches, version
        /// is left as it was, so text already in it still makes the result true.
        /// </summary>
        public static bool GetFirmwareVersionByHardwareIDs(string hardwareId,
            StringBuilder version)
        {
            if (string.IsNullOrWhiteSpace(hardwareId))
                return false;

            EgatherParser.FirmwareInformation[] tmpFwInfo = EgatherManager.Egather.FirmwareInformationList;
            if (tmpFwInfo == null || tmpFwInfo.Length == 0)
            {
                return false;
            }

            foreach (EgatherParser.FirmwareInformation eachDevInfo in tmpFwInfo)
            {
                if (eachDevInfo.IsHardwareIdInList(hardwareId))
                {
                    if (String.Compare(eachDevInfo.FirmwareVersion, "unknown", true) == 0)
                    {
                        eachDevInfo.FirmwareVersion = string.Empty;
                    }

                    version.Remove(0, version.Length);
                    version.Append(eachDevInfo.FirmwareVersion);
                    break;
                }
            }

            if (version.Length > 0)
                return true;
            else
                return false;
        }
        #endregion

        #region Macro
        static void WL(object text, params object[] args)
        {
        }

        static void RL()
        {
            // Blocks until a line is read from the console.
            Console.ReadLine();
        }

        static void Break()
        {
            // Stops in the attached debugger, or offers to attach one if none is present.
            System.Diagnostics.Debugger.Break();
        }
        #endregion

        #region MultiWriter

        static void TestMultiWriter()
        {
            // Writes the same three lines to each of the three files named in the array.
            using (MultiWriter tw = new MultiWriter(
                new string[] { "a.txt", "b.txt", "c.txt" }, true))
            {
                tw.WriteLine("First Line");
                tw.WriteLine("Second Line");
                tw.WriteLine("Third Line");
                tw.Close();
            }
        }
        #endregion

        #region Test
        /// <summary>
        /// Main entry point.
        /// 
        /// </summary>
        public static void Main()
        {
            // Reads the value through the redirected registry view; the text read into version is
            // not used further.
            StringBuilder version = new StringBuilder(256);
            GetVersionByReg(@"HKEY_LOCAL_MACHINE\SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", 
                "RepositoryLocation1", true, version);
        }
    }
    #endregion
}
