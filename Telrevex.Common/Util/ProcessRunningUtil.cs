using System.Diagnostics;

namespace Telrevex.Util
{
    /// <summary>
    /// Process helpers.
    /// </summary>
    public class ProcessRunningUtil
    {
        private ProcessRunningUtil()
        {
        }

        /// <summary>
        /// Whether a process of that name (the file name without ".exe") is running.
        /// </summary>
        public static bool IsProcessRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length > 0;
        }
    }
}
