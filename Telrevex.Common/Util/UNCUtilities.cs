using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Telrevex.Util
{
    /// <summary>
    /// UNC path helpers.
    /// </summary>
    public class UNCUtilities
    {
        private const int NO_ERROR = 0;
        private const int ERROR_MORE_DATA = 234;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern int WNetGetConnection(string localName, StringBuilder remoteName, ref int length);

        private UNCUtilities()
        {
        }

        /// <summary>
        /// Returns the UNC path (\\server\share) a mapped drive (e.g. "Z:") points to.
        /// </summary>
        public static string GetVolumeUNC(string drive)
        {
            int length = 260;
            StringBuilder remoteName = new StringBuilder(length);
            int result = WNetGetConnection(drive, remoteName, ref length);
            if (result == ERROR_MORE_DATA)
            {
                remoteName = new StringBuilder(length);
                result = WNetGetConnection(drive, remoteName, ref length);
            }
            if (result != NO_ERROR)
            {
                throw new System.ComponentModel.Win32Exception(result);
            }
            return remoteName.ToString();
        }
    }
}
