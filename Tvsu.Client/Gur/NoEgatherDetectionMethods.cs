using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.GenericPackageInstaller;
using Tvsu.Util;
using Tvsu.Util.Log;

namespace Tvsu.Gur
{
    /// <summary>
    /// Detection methods that read the machine directly (files, disk, memory, helper programs, the other
    /// candidate updates) instead of the eGather report.
    /// </summary>
    public class NoEgatherDetectionMethods
    {
        private static TvsuLogger logger = TvsuLogger.Instance;

        // Devices reported by tpisysid3.exe (_Ioctl): one bit of its return code each.
        public const string GWWAN = "GWWAN";
        public const string TOSA = "TOSA";
        public const string KARAFUTO = "KARAFUTO";
        public const string AKITA = "AKITA";
        public const string APS = "APS";
        public const string UB = "UB";
        public const string BDCB = "BDCB";
        public const string SATAPM = "SATAPM";
        public const int GWWAN_BITMASK = 0x01;
        public const int TOSA_BITMASK = 0x02;
        public const int KARAFUTO_BITMASK = 0x04;
        public const int AKITA_BITMASK = 0x08;
        public const int APS_BITMASK = 0x10;
        public const int UB_BITMASK = 0x20;
        public const int BDCB_BITMASK = 0x40;
        public const int SATAPM_BITMASK = 0x80;

        // Optical drive types reported by EnumCD.exe (_OpticalDriveDetection): one bit of its return code each;
        // the drives named on its command line answer from bit 16 on, in order.
        public const string CD_ROM = "CD-ROM";
        public const string CD_R = "CD-R";
        public const string CD_RW = "CD-RW";
        public const string DVD_ROM = "DVD-ROM";
        public const string DVD_R = "DVD-R";
        public const string DVD_RAM = "DVD-RAM";
        public const string BD_ROM = "BD-ROM";
        public const string BD_RW = "BD-RW";
        public const string HD_DVD = "HD-DVD";
        public const int CD_ROM_BITMASK = 0x001;
        public const int CD_R_BITMASK = 0x002;
        public const int CD_RW_BITMASK = 0x004;
        public const int DVD_ROM_BITMASK = 0x008;
        public const int DVD_R_BITMASK = 0x010;
        public const int DVD_RAM_BITMASK = 0x020;
        public const int BD_ROM_BITMASK = 0x040;
        public const int BD_RW_BITMASK = 0x080;
        public const int HD_DVD_BITMASK = 0x100;
        private const int FIRST_DEVICE_BITMASK = 0x10000;

        private const string ENUMCD = "EnumCD.exe";
        private const long MEGABYTE = 1024 * 1024;

        /// <summary>
        /// A coreq is met by a candidate update of that name whose level matches.
        /// </summary>
        public static bool evalCoreqByLevel(string name, string level)
        {
            Update coreq = FindCandidate(name);
            bool ret = coreq != null && LevelVersionParser.parseLevel(level, coreq.Package.Version);
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Coreq " + name + " level " + level + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// A coreq is met by a candidate update of that name whose version matches.
        /// </summary>
        public static bool evalCoreqByVersion(string name, string version)
        {
            Update coreq = FindCandidate(name);
            bool ret = coreq != null && LevelVersionParser.parseVersion(version, coreq.Package.Version);
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Coreq " + name + " version " + version + " Result: " + ret);
            return ret;
        }

        private static Update FindCandidate(string name)
        {
            if (GUR2.CandidateUpdates == null || name == null)
            {
                return null;
            }
            foreach (Update u in GUR2.CandidateUpdates)
            {
                if (u != null && u.Package != null && string.Compare(u.Package.Name, name, true) == 0)
                {
                    return u;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs the detection program of the package; it detects when its exit code is one of the
        /// comma-separated codes given (0 when none is given).
        /// </summary>
        public static bool evalExternalDetection(string commandLine, string rc)
        {
            string cmd = null, args = null;
            GenericPackageInstaller.GenericPackageInstaller.GetCmdArgs(PathExpander.getExpandedPath(commandLine, true), ref cmd, ref args);
            int exitCode = WindowsServiceInstaller.ExecuteHideCommand(System.Environment.CurrentDirectory, cmd, args);
            if (exitCode == int.MinValue)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "The external detection " + commandLine + " could not be run.");
                return false;
            }
            bool ret = false;
            string codes = (rc == null || rc.Trim().Length == 0) ? "0" : rc;
            foreach (string code in codes.Split(','))
            {
                int expected;
                if (int.TryParse(code.Trim(), out expected) && expected == exitCode)
                {
                    ret = true;
                    break;
                }
            }
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "External detection " + commandLine + " returned " + exitCode + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// Compares the day the file was last written, seen in the descriptor date's time zone (hours from UTC),
        /// with the date(s): EQ, NE, GT, GE, LT, LE or BT (between two dates, inclusive).
        /// </summary>
        public static bool evalFileDate(string file, string comparator, string[] dates, int[] timeZones)
        {
            string path = PathExpander.getExpandedPath(file);
            if (!File.Exists(path) || dates == null || dates.Length == 0)
            {
                return false;
            }
            DateTime written = File.GetLastWriteTimeUtc(path);
            int[] days = new int[dates.Length];
            for (int i = 0; i < dates.Length; i++)
            {
                int zone = (timeZones != null && i < timeZones.Length) ? timeZones[i] : 0;
                DateTime date = DateTime.Parse(dates[i].Trim(), CultureInfo.InvariantCulture);
                days[i] = written.AddHours(zone).Date.CompareTo(date.Date);
            }
            bool ret;
            if (string.Compare(comparator, "BT", true) == 0)
            {
                ret = days.Length >= 2 && days[0] >= 0 && days[1] <= 0;
            }
            else
            {
                ret = CompareResult(comparator, days[0]);
            }
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "File " + path + " written " + written + " " + comparator + " " + string.Join(",", dates) + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// True when any of the files or folders exists.
        /// </summary>
        public static bool evalFileExists(string[] files)
        {
            foreach (string file in files)
            {
                string path = PathExpander.getExpandedPath(file);
                if (File.Exists(path) || Directory.Exists(path))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool evalFileVersionByLevel(string file, string level)
        {
            string version = GetFileVersion(file);
            return version != null && LevelVersionParser.parseLevel(level, version);
        }

        public static bool evalFileVersionByVersion(string file, string version)
        {
            string fileVersion = GetFileVersion(file);
            return fileVersion != null && LevelVersionParser.parseVersion(version, fileVersion);
        }

        private static string GetFileVersion(string file)
        {
            StringBuilder version = new StringBuilder();
            if (VersionUtilities.GetVersionByFile(PathExpander.getExpandedPath(file), version) && version.Length > 0)
            {
                return version.ToString();
            }
            return null;
        }

        /// <summary>
        /// Compares the free space of the system drive, in bytes, with the space given.
        /// </summary>
        public static bool evalFreeSpace(string operatorFS, string space)
        {
            string system = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
            string root = Path.GetPathRoot(system.Length > 0 ? system : System.Environment.CurrentDirectory);
            long free = new DriveInfo(root).AvailableFreeSpace;
            bool ret = CompareResult(operatorFS, free.CompareTo(long.Parse(space.Trim())));
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Free space of " + root + ": " + free + " " + operatorFS + " " + space + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// Compares the installed memory, in megabytes, with the size given.
        /// </summary>
        public static bool evalMemDetect(string operatorMD, string memory)
        {
            long installed = 0;
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem"))
            {
                foreach (ManagementObject system in searcher.Get())
                {
                    installed = Convert.ToInt64(system["TotalPhysicalMemory"]) / MEGABYTE;
                    break;
                }
            }
            bool ret = installed > 0 && CompareResult(operatorMD, installed.CompareTo(long.Parse(memory.Trim())));
            logger.Logger.Log(Telrevex.Util.Log.Level.DEBUG, "Memory " + installed + "MB " + operatorMD + " " + memory + " Result: " + ret);
            return ret;
        }

        /// <summary>
        /// Asks EnumCD.exe for the optical drives: true when one of the types is present or one of the named devices.
        /// </summary>
        public static bool evalOpticalDrive(string[] driveTypes, string[] deviceNames)
        {
            int wanted = 0;
            if (driveTypes != null)
            {
                string[] names = { CD_ROM, CD_R, CD_RW, DVD_ROM, DVD_R, DVD_RAM, BD_ROM, BD_RW, HD_DVD };
                int[] masks = { CD_ROM_BITMASK, CD_R_BITMASK, CD_RW_BITMASK, DVD_ROM_BITMASK, DVD_R_BITMASK, DVD_RAM_BITMASK, BD_ROM_BITMASK, BD_RW_BITMASK, HD_DVD_BITMASK };
                foreach (string type in driveTypes)
                {
                    int index = Array.FindIndex(names, n => string.Compare(n, type.Trim(), true) == 0);
                    if (index >= 0)
                    {
                        wanted |= masks[index];
                    }
                }
            }
            string args = null;
            if (deviceNames != null && deviceNames.Length > 0)
            {
                args = "-n \"" + string.Join(",", deviceNames) + "\"";
                for (int i = 0; i < deviceNames.Length; i++)
                {
                    wanted |= FIRST_DEVICE_BITMASK << i;
                }
            }
            int found = WindowsServiceInstaller.ExecuteHideCommand(EnvironmentManager.InstallDirectory, ENUMCD, args);
            if (found == int.MinValue)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Return code of EnumCD is invalid.");
                return false;
            }
            return (found & wanted) != 0;
        }

        // The result of a comparison (sign of actual - expected) read through the descriptor operator.
        private static bool CompareResult(string op, int comparison)
        {
            switch ((op == null ? "EQ" : op.Trim()).ToUpperInvariant())
            {
                case "NE": return comparison != 0;
                case "GT": return comparison > 0;
                case "GE": return comparison >= 0;
                case "LT": return comparison < 0;
                case "LE": return comparison <= 0;
                default: return comparison == 0;
            }
        }
    }
}
