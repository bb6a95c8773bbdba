/*
 * Reports parts of the running Windows version. The major and minor numbers come from Tools
 * helpers, while the suite mask and product type each come from a separate GetVersionEx call that
 * fills an OSVERSIONINFOEX.
 */
namespace Tvsu.GenericPackageInstaller
{
	using System.Runtime.InteropServices;

	using Tvsu.Util;
    public class OperatingSystemInfo
    {
	
	
        /// <summary>
        /// The sequential layout mirrors the native structure, so field order and sizes must not
        /// change.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
		public struct OSVERSIONINFOEX
		{
			public int dwOSVersionInfoSize;
			public int dwMajorVersion;
			public int dwMinorVersion;
			public int dwBuildNumber;
			public int dwPlatformId;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
			public string szCSDVersion; // Maintenance AP

			public short wServicePackMajor; // Maintenance AP
			public short wServicePackMinor; // Maintenance AP
			public short wSuiteMask; // OSVERSIONINFOEX

			public byte wProductType; // OSVERSIONINFOEX
			public byte wReserved;
		}

		[DllImport("kernel32.dll")]
		[DefaultDllImportSearchPathsAttribute(DllImportSearchPath.System32)]
		public static extern int GetVersionEx(ref OSVERSIONINFOEX info);


		public static int OSMajorVersion()
		{
		    return Tools.GetOSVersionMajor();		   
		}

		public static int OSMinorVersion()
		{
		    return Tools.GetOSVersionMinor();
		}

		public static int OSSuiteMask()
		{
			OSVERSIONINFOEX info = new OSVERSIONINFOEX();
			// The size field must hold the struct size before the call so the API knows the
			// extended structure is being passed.
			info.dwOSVersionInfoSize = Marshal.SizeOf(info);
			GetVersionEx(ref info);
			return info.wSuiteMask;
		}

		public static int OSProductType()
		{
			OSVERSIONINFOEX info = new OSVERSIONINFOEX();
			info.dwOSVersionInfoSize = Marshal.SizeOf(info);
			GetVersionEx(ref info);
			return (int) info.wProductType;
		}
    }
}
