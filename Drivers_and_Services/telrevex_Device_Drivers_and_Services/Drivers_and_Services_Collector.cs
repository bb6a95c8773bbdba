/*
 * Collects the system's kernel drivers and services through WMI queries on Win32_SystemDriver and
 * Win32_Service, and writes each one as a row in an XML report through the shared static
 * XmlHelper. Execute creates that helper, opens the file and one section, then builds the driver
 * table followed by the services table. Each row takes the name, caption, state and start mode,
 * then resolves the backing file and reads its vendor, version, last write time and size from
 * disk. WOW64 file-system redirection is turned off around each file access, so a 32-bit process
 * on 64-bit Windows sees the native system directory. A file that cannot be resolved or read
 * leaves placeholder values instead of dropping the row.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Provider.Util;
namespace telrevex_Device_Drivers_and_Services
{
    class Drivers_And_Services_Collector
    {
        /// <summary>
        /// Token filled by Wow64DisableWow64FsRedirection and handed back on revert; it is shared
        /// static state, so each disable must be paired with its revert before the next one.
        /// </summary>
        private static int oldValue = 0;
        /// <summary>
        /// Records whether the last disable succeeded, so revert only runs after a successful
        /// disable.
        /// </summary>
        private static bool redirectionDisabled = false;
        /// <summary>
        /// Assigned by Execute; every table and row method uses it, so Execute must run before any
        /// of them.
        /// </summary>
        private static XmlHelper helper;
        [DllImport("kernel32.dll")]
        private static extern void IsWow64Process(int handle, ref bool isWow);

        [DllImport("kernel32.dll")]
        static extern int GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool Wow64DisableWow64FsRedirection(ref int oldValue);

        [DllImport("kernel32.dll")]
        private static extern bool Wow64RevertWow64FsRedirection(int oldValue);

        /// <summary>
        /// Returns true when the current process runs under WOW64; ret starts false, so the result
        /// stays false if the call leaves it untouched.
        /// </summary>
        public static bool IsWow64()
        {
            bool ret = false;
            IsWow64Process(GetCurrentProcess(), ref ret);
            return ret;
        }

        /// <summary>
        /// Any exception is swallowed, so callers carry on with redirection in whatever state it
        /// already had.
        /// </summary>
        public static void DisableFsRedirection()
        {
            try
            {
                if (IsWow64())
                {
                    redirectionDisabled = Wow64DisableWow64FsRedirection(ref oldValue);
                }
            }
            catch (Exception e) { }
        }

        public static void RevertFsRedirection()
        {
            try
            {
                if (IsWow64() && redirectionDisabled)
                {
                    Wow64RevertWow64FsRedirection(oldValue);
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// The nine columns match the nine fields each row inserts: Service, Name, Status, Startup,
        /// Path, Vendor, Version, Timestamp and File Size.
        /// </summary>
        private static int GetDeviceDrivers()
        {
            //create table and columns
            helper.CreateTable("Device Drivers");
            helper.InsertCols(9);

            //Select querry
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_SystemDriver");
            foreach (ManagementObject driver in searcher.Get())
            {
                CreateRow_DeviceDriver(driver);
            }

            //Close table
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// The row is keyed by the WMI Name, and any null property becomes an empty string.
        /// </summary>
        private static int CreateRow_DeviceDriver(ManagementObject mo)
        {
            string value;
            object prop = mo.Properties["Name"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.CreateRow(value);
            helper.InsertSTR("Service", value);

            //name
            prop = mo.Properties["Caption"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Name", value);

            //staus
            prop = mo.Properties["State"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Status", value);

            //startup
            prop = mo.Properties["StartMode"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Startup", value);

            //collect driver information
            bool error_flag = false;
            string pathLocation = "";
            object pathValue = mo.Properties["PathName"].Value;
            String path = "Unknown";
            string vendor = "Unknown";
            string version = "Unknown";
            string timestamp = "Unknown";
            int fileSize = 0;

            // Disabled before the first File.Exists so system paths resolve to the native
            // directory; the finally block reverts it even when a file read throws.
            DisableFsRedirection();
            try
            {
                if (pathValue == null) error_flag = true;

                else
                {
                    pathLocation = pathValue.ToString();
                    // Driver paths can carry the NT prefix at the start, e.g.
                    // "\??\C:\Windows\system32\drivers\x.sys" becomes
                    // "C:\Windows\system32\drivers\x.sys"; a prefix anywhere else is left in
                    // place.
                    if (pathLocation.IndexOf(@"\??\", 0) == 0)
                    {
                        pathLocation = pathLocation.Remove(0, 4);
                    }
                    if (pathLocation.Length == 0)
                        error_flag = true;
                    else if (!File.Exists(pathLocation))
                    {
                        error_flag = true;
                    }
                }

                // On any resolution failure, Path reads "Could Not Access File" while vendor,
                // version and timestamp stay "Unknown" and size stays 0.
                path = (error_flag) ? "Could Not Access File" : pathLocation;

                if (!error_flag)
                {
                    FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(pathLocation);
                    if (verInfo.CompanyName != null)
                    {
                        vendor = verInfo.CompanyName;
                    }
                    // Built from the numeric parts, e.g. major 10, minor 0, build 19041 and
                    // private 1 give "10.0.19041.1".
                    version = verInfo.FileMajorPart.ToString() + "." + verInfo.FileMinorPart.ToString() + "."
                        + verInfo.FileBuildPart.ToString() + "." + verInfo.FilePrivatePart.ToString();
                }
            
            
                if (!error_flag)
                {
                    FileInfo fi = new FileInfo(pathLocation);
                    // The invariant format makes the timestamp text identical under any user
                    // culture.
                    timestamp = fi.LastWriteTime.ToString(@"MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    fileSize = (int)fi.Length;
                }
            }
            catch (Exception e) { }
            finally
            {
                //Restore wow64 path redirection if it was disabled
                RevertFsRedirection();
            }
            
            // Fields are written whatever happened above; if an exception stopped the try block
            // partway, values set before it stay and the rest keep their placeholders.
            helper.InsertSTR("Path", path);
            helper.InsertSTR("Vendor", vendor);
            helper.InsertSTR("Version", version);
            helper.InsertSTR("Timestamp", timestamp);
            helper.InsertDEC("File Size", fileSize);
            helper.CloseRow();
            return 0;
        }

        /// <summary>
        /// Same row layout as drivers, but a service PathName is a command line that may be quoted
        /// and carry arguments, so it needs extra parsing.
        /// </summary>
        private static int CreateRow_Service(ManagementObject mo)
        {
            string value;
            object prop = mo.Properties["Name"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.CreateRow(value);
            helper.InsertSTR("Service", value);

            //name
            prop = mo.Properties["Caption"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Name", value);

            //staus
            prop = mo.Properties["State"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Status", value);

            //startup
            prop = mo.Properties["StartMode"].Value;
            value = (prop == null) ? "" : prop.ToString();
            helper.InsertSTR("Startup", value);

            //collect service file information
            bool error_flag = false;
            string pathLocation = "";
            object pathValue = mo.Properties["PathName"].Value;
            String path = "Unknown";
            string vendor = "Unknown";
            string version = "Unknown";
            string timestamp = "Unknown";
            int fileSize = 0;

            DisableFsRedirection();
            try
            {
                if (pathValue == null) error_flag = true;

                else
                {
                    pathLocation = pathValue.ToString();
                    if (pathLocation.Length == 0)
                        error_flag = true;
                    else if (!File.Exists(pathLocation))
                    {
                        // A quoted line keeps the text between the first pair of quotes, e.g.
                        // "\"C:\Program Files\App\svc.exe\" -k x" gives C:\Program
                        // Files\App\svc.exe.
                        if (pathLocation.StartsWith("\""))
                        {
                            pathLocation = Regex.Replace(pathLocation, "\"(.+?)\"(.*)", "$1");
                        }
                        else
                        {
                            // An unquoted line keeps the text before the first space, e.g.
                            // "C:\Windows\system32\svchost.exe -k netsvcs" gives
                            // C:\Windows\system32\svchost.exe; with no space the pattern does not
                            // match and the string is unchanged.
                            pathLocation = Regex.Replace(pathLocation, "(.+?) (.*)", "$1");
                        }
                        if (!File.Exists(pathLocation))
                        {
                            // Handles command lines without an extension, e.g. "C:\x\svc arg" is
                            // cut to "C:\x\svc" and then found as "C:\x\svc.exe".
                            string tryExe = pathLocation + ".exe";
                            if (!File.Exists(tryExe))
                            {
                                error_flag = true;
                            }
                            else
                            {
                                pathLocation = tryExe;
                            }
                        }
                    }
                }

                path = (error_flag) ? "Could Not Access File" : pathLocation;

                if (!error_flag)
                {
                    FileVersionInfo verInfo = FileVersionInfo.GetVersionInfo(pathLocation);
                    if (verInfo.CompanyName != null)
                    {
                        vendor = verInfo.CompanyName;
                    }
                    version = verInfo.FileMajorPart.ToString() + "." + verInfo.FileMinorPart.ToString() + "."
                        + verInfo.FileBuildPart.ToString() + "." + verInfo.FilePrivatePart.ToString();
                }
            
            
                if (!error_flag)
                {
                    FileInfo fi = new FileInfo(pathLocation);
                    timestamp = fi.LastWriteTime.ToString(@"MM/dd/yyyy HH:mm:ss", DateTimeFormatInfo.InvariantInfo);
                    fileSize = (int)fi.Length;
                }
            }
            catch (Exception e) { }
            finally
            {
                //Restore wow64 path redirection if it was disabled
                RevertFsRedirection();
            }
            
            helper.InsertSTR("Path", path);
            helper.InsertSTR("Vendor", vendor);
            helper.InsertSTR("Version", version);
            helper.InsertSTR("Timestamp", timestamp);
            helper.InsertDEC("File Size", fileSize);
            helper.CloseRow();
            return 0;
        }

        /// <summary>
        /// Same table shape as the driver table, filled from Win32_Service, one row per service
        /// returned.
        /// </summary>
        private static int GetSystemServices()
        {
            //create table and columns
            helper.CreateTable("Services");
            helper.InsertCols(9);

            //Select querry
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * from Win32_Service");
            foreach (ManagementObject service in searcher.Get())
            {
                CreateRow_Service(service);
            }

            //Close table
            helper.CloseTable();
            return 0;
        }

        /// <summary>
        /// Only under WOW64, copies version.dll from the system folder into the application's
        /// startup folder when it is not already there; any failure is ignored.
        /// </summary>
        public static void SetupVersion()
        {
            try
            {
                if (IsWow64())
                {
                    String localVersionDll = Application.StartupPath;
                    // Redirection is not disabled here, so in a 32-bit process this path is
                    // subject to WOW64 redirection when the file is copied.
                    String systemVersionDll = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    localVersionDll += @"\version.dll";
                    systemVersionDll += @"\version.dll";
                    if (!File.Exists(localVersionDll))
                    {
                        File.Copy(systemVersionDll, localVersionDll);
                    }
                }
            }
            catch (Exception e) { }
        }
        /// <summary>
        /// Returns 0 on success and 1 if any exception reaches this method; per-row file errors are
        /// swallowed earlier, so WMI or XmlHelper failures are the ones that end up here.
        /// </summary>
        public static int Execute(string path)
        {
            SetupVersion();

            //open XML file
			
            try
            {
                // A new helper replaces any earlier one on each call.
                helper = new XmlHelper();
                helper.CreateXml(path);
                helper.CreateSection("DEVICE DRIVERS AND SERVICES");

                // COLLECT INFORMATION
                GetDeviceDrivers();
                // Drivers come first, then services, both inside the one section.
                GetSystemServices();
				
                //close XML file
                helper.CloseSection();
            }
            catch (Exception e)
            {
                return 1;
            }
            finally
            {
                // Runs on success and on failure, so the XML file is closed either way.
                helper.CloseXml();
            }
            return 0;
        }
    }
}
