/*
 * Static environment checks plus process-wide shared state. The checks cover whether the current
 * user is an administrator, coarse Windows version tests from Environment.OSVersion, and the
 * screen DPI read through WPF's SystemParameters. The shared state is the ContentMode string and
 * the FailedRepository table, which every caller reads and changes in place. Each check catches
 * exceptions and falls back to a default, false or 96, instead of throwing.
 */
using System;
using System.Collections;
using System.Management;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;

namespace Telrevex.Util
{
	/// <summary>
	/// Utiliteis class to get environment switches
	/// </summary>
    
	public class EnvironmentUtilities
	{	
		private static string contentMode = "Active";

        private EnvironmentUtilities()
        {
        }

		/// <summary>
		/// Sets the AppDomain principal policy so Thread.CurrentPrincipal becomes a
		/// WindowsPrincipal, then checks the built-in Administrators role through FastPrincipal.
		/// Any failure gives false, including a failed cast when the thread already holds a
		/// different principal type.
		/// </summary>
		public static bool IsAdministrator
		{
			get
			{
				bool isAdmin = false;
                try
                {
                    AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);
                    FastPrincipal fp = new FastPrincipal(((WindowsPrincipal)Thread.CurrentPrincipal).Identity as WindowsIdentity);
                    isAdmin = fp.IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (Exception e)
                {                  
                }
                return isAdmin;
			}
		}

        /// <summary>
        /// True for a major version below 5 or exactly 5.0. Example: 5.1 gives false and 4.0 gives
        /// true.
        /// </summary>
        public static bool IsWindows2KorPrevious
        {
            get
            {
                try
                {
                    Version winVersion = Environment.OSVersion.Version;
                    if (winVersion.Major < 5 || (winVersion.Major == 5 && winVersion.Minor == 0))
                        return true;
                }
                catch (Exception e)
                {
                }
                return false;
            }
        }

        /// <summary>
        /// True only when the major version is 6, for example 6.1. A version with major 10 gives
        /// false.
        /// </summary>
        public static bool IsWindowsVista
        {
            get
            {
                bool isVistaOrLater = false;
                try
                {
                    if (Environment.OSVersion.Version.Major == 6)
                        isVistaOrLater = true;
                }
                catch (Exception e)
                {
                }
                return isVistaOrLater;
            }
        }

		public static string ContentMode
		{
			get
			{
				return contentMode;
			}
			set
			{
				contentMode = value;
			}
		}

        /// <summary>
        /// The same table instance is returned by FailedRepository to every caller, so changes are
        /// seen process-wide.
        /// </summary>
        private static Hashtable failedRepository = new Hashtable();

        public static Hashtable FailedRepository
        {
            get { return EnvironmentUtilities.failedRepository; }
        }

        /// <summary>
        /// Reads a non-public static property of SystemParameters by reflection, trying DpiX and
        /// then Dpi. If neither exists or the read throws, 96 is returned. The cast assumes the
        /// property holds an int.
        /// </summary>
        public static int GetMonitorDPI()
        {
            int dpi = 96;
            try
            {
                PropertyInfo pi = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.Static | BindingFlags.NonPublic);
                if (null != pi)
                {
                    dpi = (int)pi.GetValue(null, null);
                }
                else
                {
                    PropertyInfo piCopy = typeof(SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic);
                    if (null != piCopy)
                    {
                        dpi = (int)piCopy.GetValue(null, null);
                    }
                }
            }
            catch (Exception e)
            {
            }
            return dpi;
        }
	}
}
