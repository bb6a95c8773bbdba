using System;
using Tvsu.Util;

namespace Tvsu.Gur
{
    /// <summary>
    /// Turns the WOW64 redirection of a 32-bit process on 64-bit Windows off and on again, so that
    /// detection reads the 64-bit file system and registry; elsewhere it only records the state.
    /// </summary>
    public static class Wow64
    {
        [ThreadStatic]
        private static bool redirectionDisabled;

        [ThreadStatic]
        private static IntPtr oldValue;

        /// <summary>
        /// True between DisableRedirection and EnableRedirection on this thread.
        /// </summary>
        public static bool IsRedirectionDisabled
        {
            get { return redirectionDisabled; }
        }

        private static bool IsWow64Process
        {
            get
            {
                return System.Environment.OSVersion.Platform == PlatformID.Win32NT
                    && System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess;
            }
        }

        public static void DisableRedirection()
        {
            if (redirectionDisabled)
            {
                return;
            }
            if (IsWow64Process)
            {
                IntPtr value = IntPtr.Zero;
                if (!Tools.Wow64DisableWow64FsRedirection(ref value))
                {
                    return;
                }
                oldValue = value;
            }
            redirectionDisabled = true;
        }

        public static void EnableRedirection()
        {
            if (!redirectionDisabled)
            {
                return;
            }
            if (IsWow64Process)
            {
                Tools.Wow64RevertWow64FsRedirection(oldValue);
            }
            redirectionDisabled = false;
        }
    }
}
