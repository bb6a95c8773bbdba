using System.Diagnostics;
using Tvsu.Util.Log;

namespace Tvsu.Util
{
    /// <summary>
    /// Restarts Windows when an installed update asked for it.
    /// </summary>
    public class ExitWindows
    {
        private static TvsuLogger logger = TvsuLogger.Instance;
        private static bool bNeedReboot = false;

        /// <summary>
        /// Set when an installer's reboot type requires a restart.
        /// </summary>
        public static bool BNeedReboot
        {
            get { return bNeedReboot; }
            set { bNeedReboot = value; }
        }

        /// <summary>
        /// Restarts the machine at once with the system's shutdown command.
        /// </summary>
        public static void RestartSystem()
        {
            logger.Info("Restarting the system.");
            ProcessStartInfo info = new ProcessStartInfo(System.IO.Path.Combine(System.Environment.SystemDirectory, "shutdown.exe"), "/r /t 0");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process.Start(info))
            {
            }
            bNeedReboot = false;
        }
    }
}
