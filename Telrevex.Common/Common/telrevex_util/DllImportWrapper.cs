/*
 * Exposes native functions from two libraries that sit next to this assembly, and hands each one
 * out as a delegate only after the library file passes a signature trust check. Every Func
 * property builds the library path from GetAssemblyFolder and calls IsTrustedDll on each get. When
 * the file is missing or not reported Trusted, the property returns null, so callers must test the
 * delegate before invoking it. Functions from tvsutil.dll marshal strings as UTF-16, and functions
 * from Tools.dll marshal them as ANSI.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace Common.telrevex_util
{
    public static class DllImportWrapper
    {

        /// <summary>
        /// The tvsutil.dll imports look for the library only in the assembly directory.
        /// SetLastError lets callers read the native error through Marshal.GetLastWin32Error after
        /// a failed call.
        /// </summary>
        [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl), 
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void CleanTemp();

        [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool AmIAdministrator();

        /// <summary>
        /// The native side writes its text into the caller's StringBuilder, so the caller sets
        /// Capacity large enough before the call. The int result is passed through unchanged.
        /// </summary>
        [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int GetDriverVersion(string hardwareId, StringBuilder pOut);

        [DllImport("tvsutil.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int KillProcess(string process);

        /// <summary>
        /// Imports from here on use CharSet.Ansi, unlike the tvsutil.dll group above, so managed
        /// strings are converted to the system code page.
        /// </summary>
        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool updateDriverForPlugAndPlayDevices(string hardwareId, string fullInfPath);

        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool updateDriverByDiAPI(string fullInfPath);

        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        public static extern bool updateDriverByDiAPI64(string fullInfPath);

        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool updateDriverByCompatibleID(string compatibleId, string fullInfPath);

        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern string GetError();

        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool IsRomoteAccessibleCPP(string serverpath);

        /// <summary>
        /// EntryPoint binds this managed name to the exported IsProcessRunning symbol, so the
        /// managed and exported names differ only here.
        /// </summary>
        [DllImport("Tools.dll", EntryPoint = "IsProcessRunning", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern bool IsProcessRunningDll(string appName);

        /// <summary>
        /// The proxy result comes back by filling URLProxy, so the caller sizes that buffer
        /// beforehand.
        /// </summary>
        [DllImport("Tools.dll", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.Cdecl),
            DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern void GetURLProxy(string url, string host, string pac, StringBuilder URLProxy);

        /// <summary>
        /// Each delegate type mirrors one extern signature, so the properties below can return the
        /// private externs without making them public.
        /// </summary>
        public delegate void CleanTempDelegate();
        public delegate bool AmIAdministratorDelegate();
        public delegate int GetDriverVersionDelegate(string hardwareId, StringBuilder pOut);
        public delegate int KillProcessDelegate(string process);
        public delegate bool updateDriverForPlugAndPlayDevicesDelegate(string hardwareId, string fullInfPath);
        public delegate bool updateDriverByDiAPIDelegate(string fullInfPath);
        public delegate bool updateDriverByDiAPI64Delegate(string fullInfPath);
        public delegate bool updateDriverByCompatibleIDDelegate(string compatibleId, string fullInfPath);
        public delegate string GetErrorDelegate();
        public delegate bool IsRomoteAccessibleCPPDelegate(string serverpath);
        public delegate bool IsProcessRunningDllDelegate(string appName);
        public delegate void GetURLProxyDelegate(string url, string host, string pac, StringBuilder URLProxy);

        /// <summary>
        /// Nothing is cached: each get repeats the existence and trust check. A null result means
        /// tvsutil.dll is absent or its status is not Trusted.
        /// </summary>
        public static CleanTempDelegate CleanTempFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\tvsutil.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new CleanTempDelegate(DllImportWrapper.CleanTemp);
                }
                return null;
            }
        }

        public static AmIAdministratorDelegate AmIAdministratorFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\tvsutil.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new AmIAdministratorDelegate(DllImportWrapper.AmIAdministrator);
                }
                return null;
            }
        }

        public static GetDriverVersionDelegate GetDriverVersionFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\tvsutil.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new GetDriverVersionDelegate(DllImportWrapper.GetDriverVersion);
                }
                return null;
            }
        }

        public static KillProcessDelegate KillProcessFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\tvsutil.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new KillProcessDelegate(DllImportWrapper.KillProcess);
                }
                return null;
            }
        }

        /// <summary>
        /// The properties from here check Tools.dll instead, matching the library each wrapped
        /// extern is imported from.
        /// </summary>
        public static updateDriverForPlugAndPlayDevicesDelegate updateDriverForPlugAndPlayDevicesFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new updateDriverForPlugAndPlayDevicesDelegate(DllImportWrapper.updateDriverForPlugAndPlayDevices);
                }
                return null;
            }
        }

        public static updateDriverByDiAPIDelegate updateDriverByDiAPIFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new updateDriverByDiAPIDelegate(DllImportWrapper.updateDriverByDiAPI);
                }
                return null;
            }
        }

        public static updateDriverByDiAPI64Delegate updateDriverByDiAPI64Func
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new updateDriverByDiAPI64Delegate(DllImportWrapper.updateDriverByDiAPI64);
                }
                return null;
            }
        }

        public static updateDriverByCompatibleIDDelegate updateDriverByCompatibleIDFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new updateDriverByCompatibleIDDelegate(DllImportWrapper.updateDriverByCompatibleID);
                }
                return null;
            }
        }

        public static GetErrorDelegate GetErrorFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new GetErrorDelegate(DllImportWrapper.GetError);
                }
                return null;
            }
        }

        public static IsRomoteAccessibleCPPDelegate IsRomoteAccessibleCPPFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new IsRomoteAccessibleCPPDelegate(DllImportWrapper.IsRomoteAccessibleCPP);
                }
                return null;
            }
        }

        public static IsProcessRunningDllDelegate IsProcessRunningDllFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new IsProcessRunningDllDelegate(DllImportWrapper.IsProcessRunningDll);
                }
                return null;
            }
        }

        public static GetURLProxyDelegate GetURLProxyFunc
        {
            get
            {
                string dllPath = GetAssemblyFolder() + "\\Tools.dll";
                if (IsTrustedDll(dllPath))
                {
                    return new GetURLProxyDelegate(DllImportWrapper.GetURLProxy);
                }
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the file exists and the validator reports exactly Trusted; any
        /// other status gives false. A missing file returns false before the validator is called.
        /// Exceptions thrown by GetTrustStatus are not caught here and reach whoever read the
        /// property.
        /// </summary>
        private static bool IsTrustedDll(string dllPath)
        {
            bool flag = false;
            if (File.Exists(dllPath))
            {
                Evritra.CertificateValidation.TrustStatus status = Evritra.CertificateValidation.FileValidator.GetTrustStatus(dllPath);
                if (status == Evritra.CertificateValidation.TrustStatus.Trusted)
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// Returns the executing assembly's folder with exactly one trailing backslash. For
        /// example, an assembly at C:\App\Lib.dll yields C:\App, which becomes C:\App\. TrimEnd
        /// keeps a root such as C:\ from gaining a second separator.
        /// </summary>
        private static string GetAssemblyFolder()
        {
            var exePath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var appPath = Path.GetDirectoryName(exePath);
            return appPath.TrimEnd(new char[] { '\\' }) + "\\";
        }
    }
}
