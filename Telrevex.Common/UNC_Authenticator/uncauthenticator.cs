/*
 * Makes a share path usable for an application, either directly over the Windows network or
 * through an external mapdrv.exe helper run as a child process. Connect is the driver. A UNC path
 * is first tried up to three times through UNCAccessWithCredentials, with a login dialog on a
 * separate STA thread between tries. Otherwise the path may be rewritten from a mapped drive to
 * UNC via WMI, classified as local or remote, and connected with mapdrv /connect, either silently
 * or with retries. Application entries under an HKLM registry key are matched against the share
 * and copied. The static flags, thisMachine and savePassword are shared by every instance. Logger
 * must be set before Connect, which logs without null checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Converters;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.IO.Compression;
using System.Security;
using System.ServiceProcess;
using System.Windows.Forms;
using UNCRemoting;
using System.Text.RegularExpressions;
using System.Runtime.Serialization.Formatters;
using System.Diagnostics;

namespace Telrevex.UNC_Authenticator
{
    public partial class UNCAuthenticator
    {
        /// <summary>
        /// 122 is the Win32 insufficient-buffer error, and level 0 asks QueryServiceStatusEx for
        /// process information.
        /// </summary>
        internal const int ERROR_INSUFFICIENT_BUFFER = 122;
        internal const int SC_STATUS_PROCESS_INFO = 0;
        /// <summary>
        /// SetLastError lets GetLastWin32Error read the failure code of the first, deliberately
        /// undersized call.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        internal static extern bool QueryServiceStatusEx(SafeHandle hService, int infoLevel, IntPtr lpBuffer, uint cbBufSize, out uint pcbBytesNeeded);
        /// <summary>
        /// Sequential layout of nine 32-bit fields that must keep the native SERVICE_STATUS_PROCESS
        /// order, or PtrToStructure fills the wrong members.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class SERVICE_STATUS_PROCESS
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint dwServiceType;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwCurrentState;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwControlsAccepted;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwWin32ExitCode;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwServiceSpecificExitCode;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwCheckPoint;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwWaitHint;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwProcessId;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwServiceFlags;
        }

        /// <summary>
        /// Two-call pattern. A zero-length buffer learns the needed size, then a buffer of that
        /// size receives the status. The result is -1 if the first error is not 122 or if the
        /// second call fails; a null controller throws ArgumentNullException.
        /// </summary>
        public static int GetServiceProcessId(ServiceController sc)
        {
            if (sc == null)
            {
                throw new ArgumentNullException("sc");
            }
            IntPtr buffer = IntPtr.Zero;
            try
            {
                uint bytesNeeded;
                UNCAuthenticator.QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, buffer, 0u, out bytesNeeded);
                if (Marshal.GetLastWin32Error() == ERROR_INSUFFICIENT_BUFFER)
                {
                    buffer = Marshal.AllocHGlobal((int)bytesNeeded);
                    if (UNCAuthenticator.QueryServiceStatusEx(sc.ServiceHandle, SC_STATUS_PROCESS_INFO, buffer, bytesNeeded, out bytesNeeded))
                    {
                        UNCAuthenticator.SERVICE_STATUS_PROCESS status = new UNCAuthenticator.SERVICE_STATUS_PROCESS();
                        Marshal.PtrToStructure(buffer, status);
                        return (int)status.dwProcessId;
                    }
                }
            }
            finally
            {
                // Frees the native buffer on every exit path, including the early return of the
                // process id.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
            return -1;
        }

        /// <summary>
        /// Kills the process hosting the winmgmt service when a nonzero id comes back, then starts
        /// the service again on a fresh controller. GetNetWorkSharePath calls this once after a WMI
        /// query fails.
        /// </summary>
        public static void RestartWMIService()
        {
            using (ServiceController serviceController = new ServiceController("winmgmt"))
            {
                int serviceProcessId = UNCAuthenticator.GetServiceProcessId(serviceController);
                if (serviceProcessId != 0)
                {
                    Process process = Process.GetProcessById(serviceProcessId);
                    process.Kill();
                }
            }
            using (ServiceController serviceController2 = new ServiceController("winmgmt"))
            {
                serviceController2.Start();
            }
        }
        /// <summary>
        /// These three statics are shared by all instances. Connect sets the two flags: mapdrv
        /// success makes connectFromMapDrv true, and a local folder clears both.
        /// </summary>
        private static bool connectFromConnector = false;
        private static bool connectFromMapDrv = false;
        private static Hashtable connectStatusTable = new Hashtable();


        /// <summary>
        /// Used without null checks in Connect, GetNetWorkSharePath, DriveToUncFormat and
        /// ExecuteCommand, so it must be assigned before those run.
        /// </summary>
        private Telrevex.Util.Log.ILogger logger;

        /// <summary>
        /// The leading and trailing spaces let fragments join directly. For example,
        /// StoreCredentials yields: /store app /unc "\\srv\share" /user "u" /pwd "p" /timeout 30
        /// /s.
        /// </summary>
        private const string CONNECT_ARG = "/connect ";
        private const string STORE_ARG = "/store ";
        private const string USER_ARG = " /user ";
        private const string PASSWORD_ARG = " /pwd ";
        private const string UNC_ARG = " /unc ";
        private const string DISCONNECT_ARG = "/disconnect ";
        private const string SILENT_MODE_ARG = " /s";
        private const string TIMEOUT = " /timeout ";  
        /// <summary>
        /// Static, so one value applies to every instance. It is passed unquoted after /timeout.
        /// </summary>
        public static string timeOut = "30";
        /// <summary>
        /// A bare file name until InstallDirectory prepends a folder to it.
        /// </summary>
        private string MAPDRV = "mapdrv.exe";
        /// <summary>
        /// The retry loop runs while attempts &lt;= maxAttempts, so the default of 2 allows three
        /// mapdrv runs.
        /// </summary>
        private int maxAttempts = 2;
        /// <summary>
        /// True by default. The four-argument constructor and the import search in Connect can
        /// clear it.
        /// </summary>
        private bool showDialog = true;
        private string appName;
        private string shareName;
        /// <summary>
        /// Static. It is cleared when a login result declined saving, and Shutdown then blanks the
        /// stored credentials.
        /// </summary>
        private static bool savePassword = true;
        /// <summary>
        /// Static, written by DriveToUncFormat and read by Connect and Disconnect of any instance.
        /// </summary>
        private static bool thisMachine = false;
        private IWindowsServiceCommandExecutor commandExecutor;
        private const string DOUBLE_SLASH = @"\\";
        private bool isRemoteFolder;
        private string userName;
        private string password;

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE. Its subkeys are per-application entries whose values are
        /// compared with the share name.
        /// </summary>
        private const string registryString = @"software\Evritra\MND\";
        private bool runFromImport = false;
        /// <summary>
        /// subKeyList holds every subkey name, and possibleList holds those with a value equal to
        /// shareName. Connect clears both before each search.
        /// </summary>
        private ArrayList subKeyList = new ArrayList();
        private ArrayList possibleList = new ArrayList();

        private System.Drawing.Icon icon;
        private string dialogTitle;
        private string dialogHeading;
        private string dialogUser;
        private string dialogPassword;
        private string dialogSavePassword;
        private string dialogOk;
        private string dialogCancel;
        /// <summary>
        /// Null until LoadDialog has run. It is written on the dialog thread and read after Join.
        /// </summary>
        private LoginInfo loginDialog;

        /// <summary>
        /// UNCAuthenticator constructor.
        /// </summary>
        /// <param name="appName">Application name</param>
        /// <param name="shareName">Remote share path</param>
        public UNCAuthenticator(string appName, string shareName)
        {
            // Fields are assigned before validation. A null appName throws
            // NullReferenceApplicationIDException, while an empty one is accepted. A null or empty
            // share throws ConnectionFailureException.
            this.appName = appName;
            this.shareName = shareName;

            if (this.appName == null)
                throw new NullReferenceApplicationIDException("Application name can not be null");

            if (this.shareName == null || this.shareName.Equals(""))
                throw new ConnectionFailureException("Share name can not be null or empty");
        }

        /// <summary>
        /// UNCAuthenticator constructor.
        /// </summary>
        /// <param name="appName">Application name</param>
        /// <param name="shareName">Remote share path</param>
        /// <param name="userName">User name</param>
        /// <param name="password">User password</param>
        public UNCAuthenticator(string appName, string shareName, string userName, string password)
        {
            // Turns off the dialog so that Connect stores these credentials through mapdrv /store
            // and connects silently.
            this.appName = appName;
            this.shareName = shareName;
            this.userName = userName;
            this.password = password;
            this.showDialog = false;

            if (this.appName == null)
                throw new NullReferenceApplicationIDException("Application name can not be null");

            if (this.shareName == null || this.shareName.Equals(""))
                throw new ConnectionFailureException("Share name can not be null or empty");
        }


        /// <summary>
        /// When true, Connect rewrites mapped drives to UNC and searches the registry for a
        /// matching application entry.
        /// </summary>
        public bool RunFromImport
        {
            get { return runFromImport; }
            set { runFromImport = value; }
        }

        /// <summary>
        /// Set share path.
        /// </summary>
        public string ShareName
        {
            // Bypasses constructor validation. Connect checks again for null or empty.
            set { shareName = value; }
        }

        public static bool ConnectFromConnector
        {
            get
            {
                return connectFromConnector;
            }

            set
            {
                connectFromConnector = value;
            }
        }

        public static System.Collections.Hashtable ConnectStatusTable
        {
            get
            {
                return connectStatusTable;
            }
        }

        public static bool ConnectFromMapDrv
        {
            get
            {
                return connectFromMapDrv;
            }

            set
            {
                connectFromMapDrv = value;
            }
        }
        /// <summary>
        /// Each read builds a new .NET Remoting proxy for Connector at the fixed localhost TCP
        /// endpoint, and any exception yields null. A returned proxy does not contact the server
        /// until a member is called.
        /// </summary>
        public static UNCRemoting.Connector UNCConnector
        {
            get
            {
                try
                {
                    UNCRemoting.Connector unc_connector = null;
                    if (unc_connector == null)
                    {
                        TcpClientChannel channel = (TcpClientChannel)ChannelServices.GetChannel("tvsuuncchannel");
                        unc_connector = ((Connector)(Activator.GetObject(typeof(UNCRemoting.Connector), "tcp://localhost:20050/Connector")));
                    }
                    return unc_connector;
                }
                catch (Exception) { }

                return null;
            }
        }

        /// <summary>
        /// A null or empty new name does nothing. The destination key is created before the source
        /// is opened, so a missing source still leaves an empty destination key.
        /// </summary>
        private void CopyKey(Microsoft.Win32.RegistryKey parentKey, string keyNameToCopy, string newKeyName)
        {
            if (newKeyName == null || newKeyName.Length == 0)
                return;

            // Create the new key
            Microsoft.Win32.RegistryKey destinationKey = parentKey.CreateSubKey(newKeyName);

            // Open the source key
            Microsoft.Win32.RegistryKey sourceKey = parentKey.OpenSubKey(keyNameToCopy);

            // Copy the keys into the new location
            if (sourceKey != null)
            {
                RecurseCopyKey(sourceKey, destinationKey);
                sourceKey.Close();
            }
        }

        /// <summary>
        /// Depth-first copy of values and subkeys. SetValue infers each value kind from the .NET
        /// type that GetValue returned.
        /// </summary>
        private void RecurseCopyKey(Microsoft.Win32.RegistryKey sourceKey, Microsoft.Win32.RegistryKey destinationKey)
        {

            // Copy the values
            foreach (string valueName in sourceKey.GetValueNames())
            {
                object objValue = sourceKey.GetValue(valueName);
                destinationKey.SetValue(valueName, objValue);
            }

            // Copy sub keys
            foreach (string sourceSubKeyName in sourceKey.GetSubKeyNames())
            {
                Microsoft.Win32.RegistryKey sourceSubKey = sourceKey.OpenSubKey(sourceSubKeyName);
                if (sourceSubKey != null)
                {
                    Microsoft.Win32.RegistryKey destSubKey = destinationKey.CreateSubKey(sourceSubKeyName);
                    RecurseCopyKey(sourceSubKey, destSubKey);
                    sourceSubKey.Close();
                }
            }
        }

        /// <summary>
        /// Appends to subKeyList without clearing it, then checks each collected name against
        /// shareName.
        /// </summary>
        private void GetSubKeys(Microsoft.Win32.RegistryKey SubKey)
        {
            subKeyList.AddRange(SubKey.GetSubKeyNames());
            for (int i = 0; i < subKeyList.Count; i++)
            {
                DisplaySubKey((string)subKeyList[i], shareName);
            }
        }

        /// <summary>
        /// Opens the key read-only and compares every value to compare without regard to case. On
        /// the first match it adds subKey once and stops. Each value is cast to string, so a
        /// non-string value raises InvalidCastException.
        /// </summary>
        private void DisplaySubKey(string subKey, string compare)
        {
            Microsoft.Win32.RegistryKey userKey = Microsoft.Win32.Registry.LocalMachine;
            userKey = userKey.OpenSubKey(registryString + subKey);
            if (userKey == null)
            {
                return;
            }
            foreach (string valueKey in userKey.GetValueNames())
            {
                if (((string)userKey.GetValue(valueKey)).ToUpper() == compare.ToUpper())
                {
                    possibleList.Add(subKey);
                    break;
                }
            }
            userKey.Close();
        }

        /// <summary>
        /// Rewrites a drive-letter path on a network drive (Win32_LogicalDisk DriveType 4) to UNC.
        /// For example, "Z:\repo" becomes GetVolumeUNC("Z:") followed by "\repo". Paths shorter
        /// than 2 characters, UNC paths and non-network drives are left unchanged.
        /// </summary>
        private void GetNetWorkSharePath()
        {
            if (shareName == null || shareName.Length < 2)
            {
                return;
            }
            if (shareName.StartsWith(@"\\"))
            {
                return;
            }
            string drive = shareName.Substring(0, 2);
            string path = shareName.Substring(2, shareName.Length - 2);
            path = path.Trim();
            string driveName = null;
            int type = -1;
            // Allows exactly one retry. The first WMI failure restarts the WMI service and loops;
            // a second failure is logged and shareName stays as it was.
            int iCnt = 0;
            while (true)
            {
                try
                {
                    ConnectionOptions conoptions = new ConnectionOptions();
                    ManagementScope scope = new ManagementScope(@"\\localhost", conoptions);
                    ObjectQuery query = new ObjectQuery("select Caption, DriveType from Win32_LogicalDisk");
                    ManagementObjectSearcher worker = new ManagementObjectSearcher(scope, query);

                    foreach (ManagementObject wmi in worker.Get())
                    {
                        driveName = wmi["Caption"].ToString();
                        type = int.Parse(wmi["DriveType"].ToString());
                        logger.Log(Telrevex.Util.Log.Level.Info, "Drive Name: " + driveName + ", drive type: " + type);
                        if (type == 4 && driveName.ToUpper() == drive.ToUpper())
                        {
                            shareName = Telrevex.Util.UNCUtilities.GetVolumeUNC(drive);
                            if (path.StartsWith(@"\"))
                            {
                                shareName += path;
                            }
                            else
                            {
                                shareName += @"\" + path;
                            }
                            logger.Log(Telrevex.Util.Log.Level.Info, "The orginal mapped drive is: " + drive + ", the new share path is: " + shareName);
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Log(Telrevex.Util.Log.Level.Severe, "Can not resolve mapped drive to UNC path, Error -> " + ex.Message);
                    if (iCnt < 1)
                    {
                        iCnt++;
                        RestartWMIService();
                        continue;
                    }
                }
                // Leaves the loop after a match, after scanning every drive, or after the retry is
                // used up.
                break;
            }
        }
        /// <summary>
        /// Connects to the share, asking for credentials when needed.
        /// </summary>
        public void Connect()
        {
            if (shareName == null || shareName.Equals(""))
            {
                logger.Log(Telrevex.Util.Log.Level.Severe, "Share name set to null or empty");
                throw new ConnectionFailureException("Share name can not be null or empty");
            }

            // cnt++ < 3 tests 0, 1 and 2, so there are at most three tries. An already reachable
            // directory counts as connected without calling UNCAccessWithCredentials.Connect.
            if (shareName.StartsWith(DOUBLE_SLASH))
            {
                int cnt = 0;
                bool bConnected = false;
                bool bUserCanceled = false;
                while ((!bConnected) && (cnt++ < 3))
                {
                    if (IsDirectoryExists(shareName) || Telrevex.Util.UNCAccessWithCredentials.Connect(shareName))
                    {
                        bConnected = true;
                    }
                    else
                    {
                        // With prompting disabled, the loop ends after the first failed try
                        // without asking.
                        if ((Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog == false))
                            break;
                        
                        // The dialog runs on its own STA thread, which WPF windows require. Join
                        // blocks the caller until the window closes, so loginDialog is set before
                        // it is read.
                        Thread td = new Thread(new ThreadStart(LoadDialog));
                        td.SetApartmentState(ApartmentState.STA);
                        td.Start();
                        td.Join();

                        if (loginDialog.UserCanceled)
                        {
                            bUserCanceled = true;
                            break;
                        }
                        
                        // Saves the entered credentials, with the flag telling whether to persist
                        // them; the next loop pass then tries again with them.
                        if (loginDialog.SavePassword)
                        {
                            Telrevex.Util.UNCAccessWithCredentials.SaveCredential(shareName, loginDialog.UserName, loginDialog.Password, true);
                        }
                        else
                        {
                            Telrevex.Util.UNCAccessWithCredentials.SaveCredential(shareName, loginDialog.UserName, loginDialog.Password, false);
                        }
                    }
                }
                if (bUserCanceled == true)
                {
                    // Appending a backslash makes GetDirectoryName drop only that separator, so
                    // the key is the whole uppercased path. For example, "\\srv\share\repo"
                    // becomes "\\SRV\SHARE\REPO".
                    string failrepo = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + "\\");
                    if (!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(failrepo))
                    {
                        Telrevex.Util.EnvironmentUtilities.FailedRepository.Add(failrepo, failrepo);
                    }
                    throw new ConnectionFailureException("Unable to access local repository");
                }
                else if (bConnected == false)
                {
                    // One more try after the loop ends without a cancel; success is judged only by
                    // the directory existing. If that fails, control falls through to the mapdrv
                    // path.
                    logger.Log(Telrevex.Util.Log.Level.Info, "Found bConnected is failed, try to connect with credential again");
                    Telrevex.Util.UNCAccessWithCredentials.Connect(shareName);
                    if (IsDirectoryExists(shareName))
                    {
                        bConnected = true;
                    }
                }
                if (bConnected == true)
                    return;
            }
            // The import rewrite must come before DriveToUncFormat, because that method rejects a
            // non-UNC path that does not exist.
            if (this.runFromImport == true)
            {
                GetNetWorkSharePath();
            }
            DriveToUncFormat();
            // A folder that is already reachable needs no mapdrv connection, so both static flags
            // are cleared and Connect returns.
            if (thisMachine)
            {
                connectFromConnector = false;
                connectFromMapDrv = false;
                logger.Log(Telrevex.Util.Log.Level.Info, "the share folder is in local machine" +
                    "\n\r" + "connectFromConnector = " + connectFromConnector.ToString() +
                    "\n\r" + "connectFromMapDrv = " + connectFromMapDrv.ToString());
                return;
            }

            int connection_attempts = 0;
            int result = 1;
            int lastResult = 0;
            possibleList.Clear();
            subKeyList.Clear();
            Microsoft.Win32.RegistryKey root = Microsoft.Win32.Registry.LocalMachine;
            // Opened writable because CopyKey creates subkeys under it. It is null when the key
            // does not exist.
            root = root.OpenSubKey(registryString, true);
            if (this.runFromImport == true)
            {
                // Import search: each subkey whose value equals shareName is tried with a silent
                // mapdrv /connect. For example, with subkeys A and B where only B matches,
                // "mapdrv.exe /connect B /s" runs, and on exit code 0 key B is copied under
                // appName and the dialog stays off.
                if (root != null)
                {
                    GetSubKeys(root);
                }
                if (possibleList.Count == 0)
                    showDialog = true;
                bool executed = false;
                for (int i = 0; i < possibleList.Count; i++)
                {
                    executed = false;
                    if (ExecuteCommand(this.MAPDRV, CONNECT_ARG + possibleList[i] + SILENT_MODE_ARG) == 0)
                    {
                        if (root != null)
                        {
                            CopyKey(root, (string)possibleList[i], this.appName);
                        }
                        executed = true;
                        showDialog = false;
                        break;
                    }
                }
                if (!executed)
                {
                    showDialog = true;
                }
            }
                // Silent branch. Outside import, ConnectWithUNCServer is tried first. Without both
                // credentials only _Connect runs; with them, StoreCredentials runs first. Any
                // nonzero exit records the failed path and throws.
                if (!showDialog) //silent accessing
            {
                if ((this.runFromImport == false) && ConnectWithUNCServer())
                {
                    return;
                }
                else
                {
                    if (userName == null || password == null || userName.Equals("") || password.Equals(""))
                    {
                        if (_Connect() != 0)
                        {
                            string failrepo = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + "\\");
                            if (!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(failrepo))
                            {
                                Telrevex.Util.EnvironmentUtilities.FailedRepository.Add(failrepo, failrepo);
                            }
                            throw new ConnectionFailureException("Unable to access local repository");
                        }
                    }
                    else
                    {
                        StoreCredentials(userName, password);
                        if (_Connect() != 0)
                        {
                            string failrepo = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + "\\");
                            if (!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(failrepo))
                            {
                                Telrevex.Util.EnvironmentUtilities.FailedRepository.Add(failrepo, failrepo);
                            }
                            throw new ConnectionFailureException("Unable to access local repository");
                        }
                    }
                }
            }
            else
            {
                // Runs _Connect up to maxAttempts + 1 times; with maxAttempts 2 that means
                // attempts 0, 1 and 2. A zero result ends the loop. After each failure
                // ConnectWithUNCServer is tried, and returns on success. A zero result while root
                // is null also takes the else branch.
                connection_attempts = 0;                                
                while ((connection_attempts <= maxAttempts) && (result != 0))
                {
                    result = _Connect();
                    lastResult = result;
                    connection_attempts++;
                    if (result == 0 && root != null)
                    {
                        // On success the mapdrv route is recorded in the static flags, and the
                        // application's key is copied to TMFDTEMPKEY.
                        connectFromMapDrv = true;
                        connectFromConnector = false;
                        CopyKey(root, this.appName, "TMFDTEMPKEY");
                    }
                    else
                    {
                        if (ConnectWithUNCServer())
                        {
                            return;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                // A dialog result from the UNC phase that declined saving clears the static
                // savePassword, which makes Shutdown blank the stored credentials.
                if (loginDialog != null)
                {
                    if (!loginDialog.SavePassword)
                    {
                        savePassword = false;
                    }
                }
                // Both conditions are needed: attempts exceeded and the last run still nonzero.
                if (connection_attempts > maxAttempts && lastResult != 0)
                {
                    logger.Log(Telrevex.Util.Log.Level.Severe, "Max Attemps reached");
                    string failrepo = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + "\\");
                    if (!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(failrepo))
                    {
                        Telrevex.Util.EnvironmentUtilities.FailedRepository.Add(failrepo, failrepo);
                    }
                    throw new ConnectionFailureException("Unable to access local repository");
                }
            }
            if(root != null)
            root.Close();
        }

        private void DriveToUncFormat()
        {
            // Any existing directory, local or a UNC share already reachable, sets thisMachine and
            // returns. A missing non-UNC path is recorded as failed and throws. A UNC path that
            // cannot be reached yet is marked remote for _Connect.
            isRemoteFolder = false;
          
            if (System.IO.Directory.Exists(shareName))
            {
                thisMachine = true;
                return;
            }

            if (!shareName.StartsWith(DOUBLE_SLASH))
            {
                logger.Log(Telrevex.Util.Log.Level.Severe, "This local folder doesn't exist:" + shareName);
                string failrepo = Path.GetDirectoryName(shareName.ToUpper(CultureInfo.InvariantCulture) + "\\");
                if (!Telrevex.Util.EnvironmentUtilities.FailedRepository.ContainsKey(failrepo))
                {
                    Telrevex.Util.EnvironmentUtilities.FailedRepository.Add(failrepo, failrepo);
                }
                throw new ConnectionFailureException("This local folder doesn't exist:" + shareName);
            }
            if (shareName.StartsWith(DOUBLE_SLASH))
            {
                thisMachine = false;
                logger.Log(Telrevex.Util.Log.Level.Info, "Connecting to local repository at -> " + shareName);
                isRemoteFolder = true;
                return;
            }
        }

        /// <summary>
        /// Disconnects from the remote share.
        /// </summary>
        /// <returns>Exit code of the disconnect command.</returns>
        public int Disconnect()
        {
            // Uses the static thisMachine, so it reflects the last classification by any instance.
            // Only a local non-UNC folder skips mapdrv and returns 0.
            if (thisMachine)
            {
                if (!shareName.StartsWith(DOUBLE_SLASH)) // not using windows network
                {
                    return 0;
                }
            }
            return ExecuteCommand(this.MAPDRV, DISCONNECT_ARG + appName);
        }

        /// <summary>
        /// Strips one trailing backslash so the quoted path does not end in \", which standard
        /// Windows argument parsing reads as an escaped quote. For example, "\\srv\share\" is sent
        /// as "\\srv\share".
        /// </summary>
        public int StoreCredentials(string username, string pssword)
        {
            int shareNameLength = 0;
            string sharePath = "";
            if (this.shareName.EndsWith("\\"))
            {
                shareNameLength = this.shareName.Length;
                sharePath = this.shareName.Substring(0, shareNameLength - 1);
            }
            else
            {
                sharePath = this.shareName;
            }
            string str = "\"" + sharePath + "\"";
            return ExecuteCommand(this.MAPDRV, STORE_ARG + appName + UNC_ARG + str + USER_ARG + QuoteArgument(username) + PASSWORD_ARG + QuoteArgument(pssword) + TIMEOUT + timeOut + SILENT_MODE_ARG);
        }

        /// <summary>
        /// Escapes text for standard Windows argument parsing. Backslashes before a quote are
        /// doubled and the quote is escaped; trailing backslashes are doubled. For example, a"b
        /// becomes "a\"b", c:\x\ becomes "c:\x\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null)
                value = "";
            string escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", @"$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Returns 0 without running mapdrv unless DriveToUncFormat marked the folder remote. The
        /// arguments built are: /connect app /s /timeout 30 /s.
        /// </summary>
        private int _Connect()
        {
            int res = 0;

            if (isRemoteFolder)
            {
                // Try to connect to remote folder
                res = ExecuteCommand(this.MAPDRV, CONNECT_ARG + appName + " /s" + " /timeout " + timeOut + SILENT_MODE_ARG);
            }

            return res;
        }

        public void Shutdown()
        {
                // Overwrites the stored credentials with empty values only when saving was
                // declined and dialog mode is on.
                if (!savePassword && showDialog)
                    StoreCredentials("", "");
        }

        /// <summary>
        /// Executes the specified command with specified arguments.
        /// </summary>
        /// <param name="cmd">Command to be executed</param>
        /// <param name="args">Command arguments</param>
        /// <returns>Exit code for the program</returns>
        private int ExecuteCommand(string cmd, string args)
        {
            // Stays 1 when starting or waiting fails, for example when mapdrv.exe is not found.
            // WaitForExit has no timeout, so a hung child blocks the caller.
            int retcode = 1;

            try
            {
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                System.Diagnostics.Process cmdProc = new System.Diagnostics.Process();
                psi.FileName = cmd;
                psi.Arguments = args;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;

                cmdProc.StartInfo = psi;
                cmdProc.Start();
                cmdProc.WaitForExit();
                retcode = cmdProc.ExitCode;

                cmdProc.Close();
            }
            catch (Exception ex)
            {
                logger.Log(Telrevex.Util.Log.Level.Severe, string.Format("Error ocurred executing {0} command ", cmd));
                logger.Log(Telrevex.Util.Log.Level.Severe, ex.Message);
            }
            return retcode;
        }

        public IWindowsServiceCommandExecutor CommandExecutor
        {
            // Only stored.
            set { commandExecutor = value; }
        }

        /// <summary>
        /// Set maximum number of failed login attempts.
        /// </summary>
        public int MaxFail
        {
            set
            {
                // MaxFail N above 1 sets maxAttempts to N - 1, which the loop turns into exactly N
                // runs; for example, 5 gives 4 and attempts 0 through 4. Values of 1 or less fall
                // back to 2, which allows three runs.
                if (value <= 1)
                {
                    maxAttempts = 2;
                }
                else
                {
                    maxAttempts = value - 1;
                }
            }
        }

        /// <summary>
        /// Title to be displayed on dialog box.
        /// </summary>
        public string DialogTitle
        {
            set
            {
                dialogTitle = value;
            }
        }
        /// <summary>
        /// Description to be displayed on dialog box.
        /// </summary>
        public string DialogHeading
        {
            set
            {
                dialogHeading = value;
            }
        }
        /// <summary>
        /// Label of the user name on dialog box.
        /// </summary>
        public string DialogUser
        {
            set
            {
                dialogUser = value;
            }
        }
        /// <summary>
        /// Label of the password on dialog box.
        /// </summary>
        public string DialogPassword
        {
            set
            {
                dialogPassword = value;
            }
        }
        /// <summary>
        /// Text of the save password check box on dialog box.
        /// </summary>
        public string DialogSavePassword
        {
            set
            {
                dialogSavePassword = value;
            }
        }
        /// <summary>
        /// Text of the OK button on dialog box.
        /// </summary>
        public string DialogOk
        {
            set
            {
                dialogOk = value;
            }
        }
        /// <summary>
        /// Text of the Cancel button on dialog box.
        /// </summary>
        public string DialogCancel
        {
            set
            {
                dialogCancel = value;
            }
        }

        /// <summary>
        /// Set the logger delegate object.
        /// </summary>
        public Telrevex.Util.Log.ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        private void LoadDialog()
        {
            // Runs on the worker thread that Connect starts. Labels that were never set reach the
            // window as null.
            loginDialog = LoginDialog.GetLoginInfo(dialogTitle, dialogHeading, dialogUser,
                dialogPassword, dialogSavePassword, dialogOk, dialogCancel);
        }

        /// <summary>
        /// Display the credential dialog box.
        /// </summary>
        public bool ShowDialog
        {
            // Connect's import search can override this value for a given call.
            set { showDialog = value; }
        }

        public string InstallDirectory
        {
            // Prepends without adding a separator, so the value must end with a backslash. Each
            // assignment prepends again; for example, "C:\Tools\" yields "C:\Tools\mapdrv.exe".
            set { MAPDRV = value + MAPDRV; }
        }
    }
}
