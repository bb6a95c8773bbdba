/*
 * Turns one space-separated install request into a launched installer or a driver update, and
 * returns its result code. Execute trims and logs the request, then the chain BuildCommandLine,
 * BuildArguments, BuildDirectoryPath, BuildTimeOut and BuildHide fills class-wide static fields
 * that Execute hands to ExecuteCommand. For INF types, ExecuteCommand calls driver-update
 * functions. Otherwise it resolves the executable's folder and name, adjusts the Program Files
 * variables on a 64-bit system, and launches the file through ProcessLauncher when installing by
 * service, or through Process after a signature check. A successful launch whose file name appears
 * in EnvironmentManager.InstallerName marks the installer as executed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Permissions;

using Tvsu.Environment;
using Tvsu.Util;
using Evritra.CertificateValidation;

namespace Tvsu.Installer
{
	/// <summary>
	/// Each instance holds one request string, but the parsed pieces live in static fields shared
	/// by every instance; Execute overwrites them on each call before ExecuteCommand reads them.
	/// </summary>
	public class Executor
	{
        /// <summary>
        /// Set only on the INF branch of ExecuteCommand, from the /arguments text; the
        /// pre-Windows-10 driver calls receive it as the device ID.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        private string hardwareId;

        /// <summary>
        /// Also set only on the INF branch: the command part of the request, passed to every
        /// driver-update call as the INF path.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        private string infFilePath;
        
        /// <summary>
        /// Switch prefixes that divide the request tokens. The Build chain expects them in this
        /// order (arguments, directory, type, then the optional timeout and hide) and matches each
        /// one with StartsWith.
        /// </summary>
        private const string ARGUMENTS = "/arguments";
		private const string DIR = "/directory";
		private const string INSTALL_TYPE = "/type";
		private const string TIMEOUT = "/timeout";
		private const string HIDE_WINDOW = "/hide";

        /// <summary>
        /// Machine field values from the PE file header, mapped to 32 or 64 in
        /// GetExeRequiredAddressWidth.
        /// </summary>
        private const ushort IMAGE_FILE_MACHINE_I386 = 0x014c;
        private const ushort IMAGE_FILE_MACHINE_IA64 = 0x0200;
        private const ushort IMAGE_FILE_MACHINE_AMD64 = 0x8664;

        static Tvsu.Util.Log.TvsuLogger tvsuLogger = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Roots under which ValidateExecutable accepts an executable whose signature check fails;
        /// they are compared as case-insensitive path prefixes.
        /// </summary>
        private static readonly string SESSIONSE_FILE_DIRECTORY = System.IO.Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE");
        private static readonly string INSTALL_DIRECTORY = EnvironmentManager.InstallDirectory;

		/// <summary>
		/// Parse results of the current request. Execute resets all of them except hideWindow,
		/// which BuildHide sets on every full parse; ExecuteCommand reads hideWindow directly.
		/// </summary>
		private static string commandLine = null;
		private static string argumentsValue = null;
		private static string directoryPath = null;
		private static string installType = null;
		private static long timeout = 0;
		private static bool hideWindow = false;

        /// <summary>
        /// Compared by name through ToString, so the /type token must match one of these exactly,
        /// case included. An empty type becomes COMMAND, and any other text runs as a plain process
        /// launch.
        /// </summary>
        private enum InstallType
        {
            COMMAND,
            SHELL,
            INF,
            INF_BY_COMPATIBLE_ID
        }

        /// <summary>
        /// Used for setting TMP variable
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetEnvironmentVariable", CharSet = CharSet.Auto, SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern bool SetEnvironmentVariableNative(string lpName, string lpValue);

        /// <summary>
        /// Stores the raw request; Execute needs it to be non-null, because Trim runs before its
        /// try block.
        /// </summary>
        public Executor( string command )
		{
			this.command = command;
		}

		/// <summary>
		/// Returns an empty string rather than null when no command was given.
		/// </summary>
		public override string ToString()
		{
			return (command == null ? String.Empty : command);
		}

		private string command = String.Empty;

		/// <summary>
		/// Execute Command string
		/// </summary>
		/// <returns></returns>
		public int Execute()
		{
			// Trimming stops leading spaces from producing an empty first token, since
			// BuildCommandLine skips token 0 as the verb slot.
			string command = this.command.Trim();

			try
			{
				// Requests that mention uacsdk.exe, in any letter case, are kept out of the log,
				// both here and after parsing.
				if (command.ToLower().IndexOf("uacsdk.exe") == -1)
					tvsuLogger.Info(command);

				//reset at the entry port
				commandLine = "";
				argumentsValue = "";
				directoryPath = "";
				installType = "";
				timeout = 0;

				// Splits on single spaces; BuildCommandLine skips token 0, and multi-word values
				// are rejoined with single spaces. Example: run setup.exe /arguments -s /directory
				// C:\pkg /type COMMAND /timeout 5000 /hide gives command setup.exe, arguments -s,
				// directory C:\pkg, type COMMAND, timeout 5000 and hide true.
				BuildCommandLine( command.Split(' ') );
				if (command.ToLower().IndexOf("uacsdk.exe") == -1)
					tvsuLogger.Info(directoryPath + System.Environment.NewLine +
                        commandLine + System.Environment.NewLine + argumentsValue + System.Environment.NewLine + installType);
			}
			catch(Exception ex)
			{
				tvsuLogger.Severe("Error handling request", ex);
			}

            // Runs even when parsing threw, using whatever the static fields held at that point.
            return ExecuteCommand(directoryPath, commandLine, argumentsValue, installType, timeout, hideWindow);
        }

        /// <summary>
        /// ExecuteCommand
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="cmd"></param>
        /// <param name="args"></param>
        /// <param name="_installType"></param>
        /// <param name="timeOut"></param>
        /// <param name="hide"></param>
        /// <returns>0 - Succeed; 1 - need to reboot machine; other - error code</returns>
        public int ExecuteCommand(string dir, string cmd, string args, string _installType, long timeOut, bool hide)
        {
            // Returned unchanged when an exception ends the method before a launch assigns a code,
            // for example a failed signature check or a timeout in LaunchProcessAsUser.
            int output = Int32.MinValue;
            string checkedDir = "";
            EnvironmentManager envManager = null;

            // Fetched in its own try so that a failure is only logged; later uses of envManager
            // check for null.
            try
            {
                envManager = EnvironmentManager.Instance;

            }
            catch (Exception ex)
            {
                tvsuLogger.Info("ExecuteCommand() try to get EnvironmentManager failed. " + ex.Message);
            }

            try
            {
                tvsuLogger.Info("Directory 1: " + dir);

                // checkedDir stays empty unless the requested directory exists.
                if (DirectoryExists(dir))
                    checkedDir = dir;
                tvsuLogger.Info("If directory 1 exists: " + checkedDir);

                // An empty or null type means a plain command launch.
                if (_installType == null || _installType == "")
                    _installType = InstallType.COMMAND.ToString();

                //process if _installType is INF/INFbyHWID
                if (_installType == InstallType.INF.ToString() || _installType == InstallType.INF_BY_COMPATIBLE_ID.ToString())
                {
                    // For INF types the command part is the INF path and the /arguments part is
                    // the device ID; every path through this block returns, so no process is
                    // started.
                    infFilePath = cmd;
                    // Needs an existing directory: when checkedDir is empty this call throws, and
                    // the method ends in the catch with Int32.MinValue.
                    Directory.SetCurrentDirectory(checkedDir);

                    //set require global variables
                    hardwareId = args;
                    EnvironmentManager.Instance.IsInstallerExecuted = true;

                    //do platform checking OS before call 3rd-party API
                    if (Tvsu.Util.Tools.GetOSVersionMajor() >= 10)
                    {
                        //By Win10 API
                        if (System.Environment.Is64BitOperatingSystem)
                        {
                            // Windows 10 and later use the path-only update call that matches the
                            // OS bitness. Each wrapper delegate is null-checked, and a null
                            // delegate or a false result falls through to error logging.
                            if (null != Common.telrevex_util.DllImportWrapper.updateDriverByDiAPI64Func && Common.telrevex_util.DllImportWrapper.updateDriverByDiAPI64Func(infFilePath))
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (null != Common.telrevex_util.DllImportWrapper.updateDriverByDiAPIFunc && Common.telrevex_util.DllImportWrapper.updateDriverByDiAPIFunc(infFilePath))
                            {
                                return 1;
                            }
                        }
                    }
                    else
                    {
                        //before Win10 use legacy API
                        if (_installType == InstallType.INF.ToString())
                        {
                            // Before Windows 10, INF and INF_BY_COMPATIBLE_ID pick different
                            // calls, both taking the device ID and the INF path.
                            if (null != Common.telrevex_util.DllImportWrapper.updateDriverForPlugAndPlayDevicesFunc && Common.telrevex_util.DllImportWrapper.updateDriverForPlugAndPlayDevicesFunc(hardwareId, infFilePath))
                            {
                                return 1;
                            }
                        }
                        else
                        {
                            if (null != Common.telrevex_util.DllImportWrapper.updateDriverByCompatibleIDFunc && Common.telrevex_util.DllImportWrapper.updateDriverByCompatibleIDFunc(hardwareId, infFilePath))
                            {
                                return 1;
                            }
                        }
                    }
                    //if the driver update call failed
                    if (null != Common.telrevex_util.DllImportWrapper.GetErrorFunc)
                    {
                        tvsuLogger.Severe("Win32 error: " + Common.telrevex_util.DllImportWrapper.GetErrorFunc());
                    }
                    // A failed driver update returns 0 here, while a reported success returned 1
                    // above.
                    return 0;
                }

                ProcessStartInfo oInfo = new ProcessStartInfo();
                
                // Resolves the working folder and file name in three tries. First, cmd under
                // checkedDir. Second, cmd as a full path split at its last backslash, so
                // C:\pkg\setup.exe gives folder C:\pkg and file setup.exe. Third, only the leaf
                // name of cmd under checkedDir. If none of these exists, WorkingDirectory stays
                // empty and cmd is used as given.
                if (File.Exists(Path.Combine(checkedDir, cmd)))
                {
                    oInfo.WorkingDirectory = checkedDir;
                }
                else if(File.Exists(cmd))
                {
                    checkedDir = cmd.Substring(0, cmd.LastIndexOf("\\"));
                    cmd = cmd.Substring(cmd.LastIndexOf("\\")+1, cmd.Length-1 - cmd.LastIndexOf("\\"));
                    oInfo.WorkingDirectory = checkedDir;
                }
                else if (File.Exists(checkedDir + "\\" + cmd.Substring(cmd.LastIndexOf("\\")+1, cmd.Length-1 - cmd.LastIndexOf("\\"))))
                {
                    // Keeps checkedDir and drops any folder part that cmd carried.
                    oInfo.WorkingDirectory = checkedDir;
                    cmd = cmd.Substring(cmd.LastIndexOf("\\")+1, cmd.Length-1 - cmd.LastIndexOf("\\"));
                }

                tvsuLogger.Info("The parameters directory and command stay as follows:" + System.Environment.NewLine +
                    "command: " + cmd + System.Environment.NewLine +
                    "directory: " + checkedDir);

                // Arguments stays unset when args is null or empty.
                if (args == null || args == "")
                {
                    oInfo.FileName = cmd;
                }
                else
                {
                    oInfo.FileName = cmd;
                    oInfo.Arguments = args;
                }

                // ia.exe, compared case-insensitively, always runs hidden, without the shell and
                // with redirected output; its path is built from the caller's dir rather than from
                // the resolved folder.
                if (String.Compare(cmd, "ia.exe", true, new System.Globalization.CultureInfo("en-US", false)) == 0)
                {
                    oInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    oInfo.CreateNoWindow = true;
                    oInfo.UseShellExecute = false;
                    // LaunchProcessAsUser starts asynchronous reading of this output, so the
                    // redirected stream is consumed while the child runs.
                    oInfo.RedirectStandardOutput = true;
                    oInfo.FileName = Path.Combine(dir, cmd);
                    tvsuLogger.Info("Type hidden");
                }
                else
                {
                    //by default only .exe is not using shell 
                    //to avoid problems with other file types...
                    if (cmd.Trim().ToLower().EndsWith(".exe"))
                        oInfo.UseShellExecute = false;

                    // The name is expanded to a full path when the file is found under the working
                    // folder, or else under dir; otherwise it stays as resolved above.
                    if (File.Exists(Path.Combine(oInfo.WorkingDirectory, oInfo.FileName)))
                    {
                        oInfo.FileName = Path.Combine(oInfo.WorkingDirectory, oInfo.FileName);
                    }
                    else if (File.Exists(Path.Combine(dir, cmd)))
                    {
                        oInfo.FileName = Path.Combine(dir, cmd);
                    }

                    // Window visibility comes from the static hideWindow set by /hide.
                    oInfo.CreateNoWindow = hideWindow;
                    oInfo.WindowStyle = hideWindow ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal;

                    tvsuLogger.Info("hide window: " + hideWindow.ToString());
                }

                // SHELL forces shell execution, even for an .exe.
                if (_installType == InstallType.SHELL.ToString())
                    oInfo.UseShellExecute = true;

                // On a 64-bit OS the Program Files variables of this process are adjusted to the
                // executable's bitness before either launch method runs.
                if (Is64OS())
                    AddEnvironmentVariables(Path.Combine(checkedDir, cmd));

                // TMP is overridden only for COMMAND launches of an .exe. Those launches have
                // UseShellExecute false, which Process requires when the child's environment is
                // changed.
                bool needToAddTmp = _installType == InstallType.COMMAND.ToString() && oInfo.FileName.Trim().ToLower().EndsWith(".exe");
                bool isWaitProcessExecutionResult = false;

                // When installing by service, ProcessLauncher starts the process in the user
                // session; otherwise Process starts it here after a signature check.
                if (EnvironmentManager.Instance.IsInstallByService)
                {
                    tvsuLogger.Info("Call LaunchProcessAsSystemUserContext to install");
                    isWaitProcessExecutionResult = LaunchProcessAsSystemUserContext(oInfo, checkedDir, out output);
                }
                else
                {
                    tvsuLogger.Info("Call LaunchProcessAsUser to install");
                    isWaitProcessExecutionResult = LaunchProcessAsUser(oInfo, needToAddTmp, timeOut, out output);
                }

                tvsuLogger.Info("Call LaunchProcess return code " + output);

                // Only the leaf name is compared with InstallerName below.
                string fileName = string.Empty;
                if (-1 != oInfo.FileName.IndexOf("\\"))
                {
                    // if it's a path name, get the file name only.
                    fileName = System.IO.Path.GetFileName(oInfo.FileName);
                }
                else
                {
                    // if it's file name, just use it.
                    fileName = oInfo.FileName;
                }

                // Set IsInstallerExecuted flag true if the execution result was successful and the file
                // name matches the installer name we're looking for. Set installer name to empty to avoid
                // the installer executed error occurring later.
                if (isWaitProcessExecutionResult && !String.IsNullOrEmpty(fileName) && null != envManager
                    && !String.IsNullOrEmpty(envManager.InstallerName) && envManager.InstallerName.ToLower().Contains(fileName.ToLower()))
                {
                    EnvironmentManager.Instance.IsInstallerExecuted = true;
                    EnvironmentManager.Instance.InstallerName = String.Empty;
                }
            }
            catch (Exception e)
            {
                // The exception text becomes the install result description; output keeps
                // Int32.MinValue unless a launch has already set it.
                if (envManager != null)
                    envManager.InstallResultDesc = e.Message;
                tvsuLogger.Severe("Error executing command: " + cmd, e);
            }
            return output;
		}

        /// <summary>
        /// Passes the show-window flag as the inverse of CreateNoWindow. When the first run returns
        /// 1619 and the resolved working folder differs from the caller's directory, it retries
        /// once from the caller's directory; the returned flag comes from the last call.
        /// </summary>
        private bool LaunchProcessAsSystemUserContext(ProcessStartInfo oInfo, string directory, out int output)
        {
            bool isWaitProcessExecutionResult = false;
            string outputMsg = string.Empty;

            output = ProcessLauncher.LaunchSystemProcessInUserSession(oInfo.FileName,
                oInfo.Arguments,
                oInfo.WorkingDirectory,
                !oInfo.CreateNoWindow,
                ref isWaitProcessExecutionResult,
                ref outputMsg);
            tvsuLogger.Info(string.Format("LaunchProcessAsSystemUserContext got return code:{0}", output));
            if (1619 == output && oInfo.WorkingDirectory != directory)
            {
                oInfo.WorkingDirectory = directory;
                output = ProcessLauncher.LaunchSystemProcessInUserSession(oInfo.FileName,
                oInfo.Arguments,
                oInfo.WorkingDirectory,
                !oInfo.CreateNoWindow,
                ref isWaitProcessExecutionResult,
                ref outputMsg);
                tvsuLogger.Info(string.Format("LaunchProcessAsSystemUserContext got return code:{0}", output));
            }
            return isWaitProcessExecutionResult;
        }

        /// <summary>
        /// Starts the process from this process with an optional TMP override, checking its
        /// signature first. A failed check or a timeout throws to ExecuteCommand, and a timeout of
        /// zero or less means waiting without limit.
        /// </summary>
        private bool LaunchProcessAsUser(ProcessStartInfo oInfo, bool bNeedToAddEnvironment_TMP, long timeOut, out int output)
        {
            bool isWaitProcessExecutionResult = false;
            Process oProcess = new Process();
            string tmpInstDir = EnvironmentManager.Instance.TempInstFolder;

            oProcess.StartInfo = oInfo;

            if (bNeedToAddEnvironment_TMP)
            {
                // Writing to EnvironmentVariables copies this process's current environment,
                // including the Program Files values set earlier, and then overrides TMP with the
                // temporary install folder.
                oProcess.StartInfo.EnvironmentVariables["TMP"] = tmpInstDir;
            }

            if (!ValidateExecutable(oInfo.WorkingDirectory, oInfo.FileName) )
            {
                throw new Exception("Failed to validate digital signature of " + oInfo.FileName);
            }
            // ExecuteCommand uses the value from Start to decide whether the installer ran.
            isWaitProcessExecutionResult = oProcess.Start();
            if (oInfo.RedirectStandardOutput)
            {
                oProcess.BeginOutputReadLine();
            }
            // The timeout is cast to int for the wait. On expiry the process is killed and a
            // TimeoutException ends the call, leaving the caller's output at its prior value.
            if (timeOut > 0 && !oProcess.WaitForExit((int)timeOut))
            {
                oProcess.Kill();
                throw new TimeoutException(oInfo.FileName + " did not end within " + timeOut + " ms");
            }
            // Waits until exit is confirmed before reading ExitCode, which is only available after
            // the process exits.
            while (oProcess.HasExited == false)
            {
                oProcess.WaitForExit();
            }
            output = oProcess.ExitCode;
            return isWaitProcessExecutionResult;
        }

        /// <summary>
        /// Sets TMP on this process through the checked SetEnvironmentVariable wrapper rather than
        /// on a ProcessStartInfo.
        /// </summary>
        private void AddEnvironmentVariable_TMP(string tmpInstDir)
        {
            SetEnvironmentVariable("TMP", tmpInstDir);
        }

        /// <summary>
        /// Accepts the file when FileValidator reports TrustOk. Otherwise it accepts files under
        /// the install directory or the sessionSE folder, and files under the Windows folder only
        /// if Get-AuthenticodeSignature reports Valid; any other file is logged and rejected.
        /// </summary>
        private static bool ValidateExecutable(string dir, string exe)
        {
            string windowsDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows);
            string exeFullPath = Path.GetFullPath(Path.Combine(dir, exe));
            if( !File.Exists(exeFullPath) )
            {
                // Falls back to exe as given when dir combined with exe does not exist, for
                // example a bare name that is found elsewhere.
                exeFullPath = exe; 
            }

            if( FileValidator.GetTrustStatus(exeFullPath) != TrustStatus.TrustOk )
            {
                // Check if it is under the install directory
                if (exeFullPath.StartsWith(INSTALL_DIRECTORY, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                //check if it is under the session se file folder.
                if (exeFullPath.StartsWith(SESSIONSE_FILE_DIRECTORY, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

                //check if it is a file under the Windows directory
                if(exeFullPath.StartsWith (windowsDir, StringComparison.InvariantCultureIgnoreCase) )
                {
                    // Exceptions from MSFileValidator are not caught here, so they reach the catch
                    // in ExecuteCommand.
                    return MSFileValidator (exeFullPath);
                }

                tvsuLogger.Severe("Failed to validate digital signature of " + exeFullPath);           
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs Get-AuthenticodeSignature in a local PowerShell runspace and reads the first
        /// result; only a Signature whose Status is Valid counts. Any failure is rethrown with the
        /// file name in the message.
        /// </summary>
        private static bool MSFileValidator(string file )
        {
            bool isSigned = false;
            try
            {
                System.Management.Automation.Runspaces.Runspace rSpace = System.Management.Automation.Runspaces.RunspaceFactory.CreateRunspace(
                    System.Management.Automation.Runspaces.RunspaceConfiguration.Create());

                rSpace.Open ();
                System.Management.Automation.Runspaces.Pipeline pp = rSpace.CreatePipeline ();
                // Get-AuthenticodeSignature "Directory or File"
                System.Management.Automation.Runspaces.Command getSignature = new System.Management.Automation.Runspaces.Command("Get-AuthenticodeSignature");
                getSignature.Parameters.Add("FilePath", file);
                pp.Commands.Add( getSignature );
                Collection<System.Management.Automation.PSObject> outputValue = pp.Invoke ();
                rSpace.Close ();

                if( outputValue[0].BaseObject != null ) //file is signed
                {
                    System.Management.Automation.Signature signed = outputValue[0].BaseObject as System.Management.Automation.Signature;
                    tvsuLogger.Info(file + " verified by Get-AuthenticodeSignature is " + signed.StatusMessage);
                    isSigned = signed.Status == System.Management.Automation.SignatureStatus.Valid;
                }
                else
                {
                    isSigned = false;
                }
            }
            catch( Exception ex )
            {
                isSigned = false;
                throw new Exception("Error when trying to check if MS file is signed:" + file + " --> " + ex.Message);
            }
            return isSigned;
        }

        /// <summary>
        /// Asks WMI for the processor AddressWidth. With several processors the last value wins,
        /// and a query failure or a value of 32 is treated as a 32-bit OS.
        /// </summary>
        private static bool Is64OS()
        {
            string strSysArch = string.Empty;

            // Query WMI Class Object : Win32_Processor
            try
            {
                ConnectionOptions oConn = new ConnectionOptions();
                ManagementScope oMs = new ManagementScope(@"\\localhost",oConn);

                //Get the local address width which 32 means 32 bit OS while 64 means it is a 64 bit OS.
                ObjectQuery oQuery = new ObjectQuery("select AddressWidth from Win32_Processor");

                ManagementObjectSearcher oData = new ManagementObjectSearcher(oMs,oQuery);

                System.Management.ManagementObjectCollection oReturnCollection = oData.Get();
                foreach (ManagementObject oReturn in oReturnCollection)
                {
                    strSysArch = oReturn["AddressWidth"].ToString();
                }
            }
            catch (Exception)
            {

            }
            if (strSysArch == string.Empty || strSysArch=="32")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Reads the executable's bitness from its PE header and sets the matching Program Files
        /// variables. A width of 0 (not an .exe, unreadable, or an unknown machine) leaves the
        /// environment unchanged.
        /// </summary>
        private static void AddEnvironmentVariables(string fileName)
        {
            tvsuLogger.Fine("Add environment variables for " + fileName);
            int appAddrWidth = GetExeRequiredAddressWidth(fileName);
            tvsuLogger.Fine(fileName + " is a " + appAddrWidth + "-bit application.");
            switch (appAddrWidth)
            {
                case 32:
                    Add32bitEVs();
                    break;
                case 64:
                    Add64bitEVs();
                    break;
            }
        }

        ///On a 64-bit Windows, the following environment variables are set for a 32-bit process:
        ///CommonProgramFiles, ProgramFiles, ProgramW6432.
        ///CommonProgramFiles(x86), ProgramFiles(x86)
        private static void Add32bitEVs()
        {
            // Each variable is added only when it is absent (null) and is never overwritten. The
            // (x86) name copies the current value, and the W6432 name gets it with " (x86)"
            // removed, so C:\Program Files (x86)\Common Files becomes C:\Program Files\Common
            // Files.
            if (!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("CommonProgramFiles")))
            {
                //on a 64 bit OS
                if (System.Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") == null)
                {
                    SetEnvironmentVariable("CommonProgramFiles(x86)", System.Environment.GetEnvironmentVariable("CommonProgramFiles"));
                    tvsuLogger.Fine("EV CommonProgramFiles(x86) added.");
                }
                if (System.Environment.GetEnvironmentVariable("CommonProgramW6432") == null)
                {
                    SetEnvironmentVariable("CommonProgramW6432", System.Environment.GetEnvironmentVariable("CommonProgramFiles").Replace(" (x86)", ""));
                    tvsuLogger.Fine("EV CommonProgramW6432 added.");
                }
            }
            if (!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ProgramFiles")))
            {
                //on a 64 bit OS
                if (System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") == null)
                {
                    SetEnvironmentVariable("ProgramFiles(x86)", System.Environment.GetEnvironmentVariable("ProgramFiles"));
                    tvsuLogger.Fine("EV ProgramFiles(x86) added.");
                }
                if (System.Environment.GetEnvironmentVariable("ProgramW6432") == null)
                {
                    SetEnvironmentVariable("ProgramW6432", System.Environment.GetEnvironmentVariable("ProgramFiles").Replace(" (x86)", ""));
                    tvsuLogger.Fine("EV ProgramW6432 added.");
                }
            }
        }

        ///On a 64-bit Windows, the following environment variables are set for a 64-bit process:
        ///CommonProgramFiles(x86), ProgramFiles(x86), ProgramW6432
        ///CommonProgramFiles, ProgramFiles
        private static void Add64bitEVs()
        {
            // Unlike the 32-bit case, CommonProgramFiles and ProgramFiles are always rewritten
            // with " (x86)" removed, after the (x86) names are filled from the old values if
            // absent; for example, C:\Program Files (x86) becomes C:\Program Files.
            if (!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("CommonProgramFiles")))
            {
                //on a 64 bit OS
                if (System.Environment.GetEnvironmentVariable("CommonProgramFiles(x86)") == null)
                {
                    SetEnvironmentVariable("CommonProgramFiles(x86)", System.Environment.GetEnvironmentVariable("CommonProgramFiles"));
                    tvsuLogger.Fine("EV CommonProgramFiles(x86) added.");
                }
                SetEnvironmentVariable("CommonProgramFiles", System.Environment.GetEnvironmentVariable("CommonProgramFiles").Replace(" (x86)", ""));
                tvsuLogger.Fine("EV ProgramW6432 modified.");
            }
            if (!IsNullOrEmpty(System.Environment.GetEnvironmentVariable("ProgramFiles")))
            {
                //on a 64 bit OS
                if (System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") == null)
                {
                    SetEnvironmentVariable("ProgramFiles(x86)", System.Environment.GetEnvironmentVariable("ProgramFiles"));
                    tvsuLogger.Fine("EV ProgramFiles(x86) added.");
                }
                SetEnvironmentVariable("ProgramFiles", System.Environment.GetEnvironmentVariable("ProgramFiles").Replace(" (x86)", ""));
                tvsuLogger.Fine("EV ProgramFiles modified.");
            }
        }

        /// <summary>
        /// Equivalent to String.IsNullOrEmpty(String)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsNullOrEmpty(string value)
        {
            if (value != null)
                return value.Length == 0;
            else
                return true;
        }

        /// <summary>
        /// Sets an environment variable of the current process.
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value"></param>
        public static void SetEnvironmentVariable(string variable, string value)
        {
            // Validates the name first, then demands unrestricted environment permission, which
            // throws a SecurityException if the caller lacks it.
            CheckEnvironmentVariableName(variable);
            new EnvironmentPermission(PermissionState.Unrestricted).Demand();
            // An empty value, or one starting with NUL, is passed as null, which makes the native
            // call delete the variable.
            if (IsNullOrEmpty(value) || value[0] == '\0')
            {
                value = null;
            }
            else if (value.Length >= 32767)
            {
                throw new ArgumentException("Argument_LongEnvVarValue");
            }
            // On failure, 203 returns quietly, so deleting an absent variable is not an error. 206
            // is reported as a too-long value, and any other code becomes an ArgumentException
            // carrying the system message.
            if (!SetEnvironmentVariableNative(variable, value))
            {
                int lastWin32Error = Marshal.GetLastWin32Error();
                switch (lastWin32Error)
                {
                    case 203:
                        // environment variable not found
                        return;
                    case 206:
                        throw new ArgumentException("Argument_LongEnvVarValue");
                    default:
                        throw new ArgumentException(new Win32Exception(lastWin32Error).Message);
                }
            }
        }

        /// <summary>
        /// Rejects a name that is null, empty, starts with NUL, has 32767 or more characters, or
        /// contains '=', before any native call.
        /// </summary>
        private static void CheckEnvironmentVariableName(string variable)
        {
            if (variable == null)
            {
                throw new ArgumentNullException("variable");
            }
            if (variable.Length == 0)
            {
                throw new ArgumentException("Argument_StringZeroLength", "variable");
            }
            if (variable[0] == '\0')
            {
                throw new ArgumentException("Argument_StringFirstCharIsZero", "variable");
            }
            if (variable.Length >= 32767)
            {
                throw new ArgumentException("Argument_LongEnvVarValue");
            }
            if (variable.IndexOf('=') != -1)
            {
                throw new ArgumentException("Argument_IllegalEnvVarName");
            }
        }

        ///-------------------------------------------------------------------------
        /// <summary>
        /// Reads the machine type from the PE header of an executable.
        /// Reference: http://blogs.msdn.com/oldnewthing/archive/2005/02/21/377179.aspx
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/pe_file_header.asp
        /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/debug/base/pe_format.asp
        /// </summary>
        /// <param name="fileName">filePath</param>
        /// <returns>
        /// 32 for a 32-bit exe, 64 for a 64-bit exe, 0 otherwise
        /// </returns>
        private static int GetExeRequiredAddressWidth(string fileName)
        {
            ////filename shall contain path and .EXE extension
            if (Path.GetExtension(fileName) == string.Empty)
            {
                // A name with no extension gets .exe appended; any other extension returns 0
                // without opening the file.
                fileName += ".exe";
            }
            else if (Path.GetExtension(fileName).ToLower() != ".exe")
            {
                return 0;
            }
            try
            {
                // Any open, read or parse failure is swallowed and yields 0.
                using (FileStream fs = new FileStream(fileName, FileMode.Open))
                {
                    byte[] bytes = new byte[64];
                    fs.Read(bytes, 0, 64);
                    // Reads the PE header offset stored at byte 60 of the DOS header; the machine
                    // field follows the 4-byte PE signature. Example: an offset of 128 gives
                    // peOffset 132 and size 134, so bytes 132 and 133 are read as the machine
                    // value.
                    int dos_e_lfanew = BitConverter.ToInt32(bytes, 60);
                    int peOffset = dos_e_lfanew + 4;
                    int size = peOffset + 2;
                    bytes = new byte[size];
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Read(bytes, 0, size);
                    switch (BitConverter.ToUInt16(bytes, size - 2))
                    {
                        case IMAGE_FILE_MACHINE_I386:// IA-32, 32 bit OS
                            return 32;
                        case IMAGE_FILE_MACHINE_IA64: // IA-64, 64 bit OS
                            return 64;
                        case IMAGE_FILE_MACHINE_AMD64:// x64, 64 bit OS
                           return 64;
                        default:
                            return 0;
                    }
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

		/// <summary>
		/// Collects the tokens from index 1 up to the first /arguments token into commandLine, then
		/// passes that token's index on; if /arguments is absent, position ends at the token count.
		/// </summary>
		private static void BuildCommandLine( string[] arguments )
		{
			int position = 0;
			for( position = 1; position < arguments.Length; position++ )
				if( arguments[position].StartsWith( ARGUMENTS ) )
					break;
				else
					commandLine = commandLine + arguments[position] + " ";

			// Drops the trailing space. At least one token must follow token 0; otherwise
			// commandLine is empty, Remove throws, and Execute logs the error.
			commandLine = commandLine.Remove( commandLine.Length-1, 1 );

			BuildArguments( arguments, position );
		}

		private static void BuildArguments( string[] args, int position )
		{
			// Skips the /arguments token itself. The loop stops at /directory, and an empty
			// argument list is allowed.
			position++;
			for( ; position < args.Length; position++ )
				if( args[position].StartsWith( DIR ) )
					break;
				else
					argumentsValue = argumentsValue + args[position] + " ";

			if( argumentsValue != "" )
				argumentsValue = argumentsValue.Remove( argumentsValue.Length-1, 1 );

			BuildDirectoryPath( args, position );
		}

		/// <summary>
		/// Collects the directory tokens up to /type, rejoining paths that contained spaces. The
		/// token right after /type becomes installType, and position then moves past it.
		/// </summary>
		private static void BuildDirectoryPath( string[] args, int position )
		{
			position++;
			for( ; position < args.Length; position++ )
				if( args[position].StartsWith( INSTALL_TYPE ) )
					break;
				else
					directoryPath = directoryPath + args[position] + " ";

			// Requires a token after /type; with none, indexing throws and Execute logs the error.
			installType = args[position+=1];

			directoryPath = directoryPath.Remove( directoryPath.Length-1, 1 );

			position++;

			BuildTimeOut( args, position );
		}

		/// <summary>
		/// Reads /timeout only when at least two tokens remain, so a lone trailing /hide still
		/// reaches BuildHide. Example: after /type COMMAND /hide, position points at /hide with one
		/// token left, so timeout stays 0 and BuildHide sets hideWindow.
		/// </summary>
		private static void BuildTimeOut( string[] args, int position )
		{
			if( position + 1 >= args.Length )
				timeout = 0;
			else
				if( args[position].StartsWith( TIMEOUT ) )
				{
					// The value is in milliseconds, as LaunchProcessAsUser passes it to
					// WaitForExit; long.Parse throws on non-numeric text.
					timeout = long.Parse( args[position+=1] );
					position++;
				}

			BuildHide( args, position );
		}

		private static void BuildHide( string[] args, int position )
		{
            // Reset first so that a parsed request without /hide does not keep the previous
            // request's value.
            hideWindow = false;
            if (position < args.Length)
            {
                if (args[position].StartsWith(HIDE_WINDOW))
                    hideWindow = true;
                else
                    hideWindow = false;
            }
		}

		/// <summary>
		/// Relies on DirectoryInfo.Exists, which returns false rather than throwing for a missing
		/// folder.
		/// </summary>
		private static bool DirectoryExists( string dir )
		{
            DirectoryInfo Installdir_present = new DirectoryInfo( dir );
            return Installdir_present.Exists;
		}

		/// <summary>
		/// Takes the process as an untyped state object, the shape of a timer callback, and kills
		/// it only if it is still running; a null state is ignored.
		/// </summary>
		private void CheckStatus( object state )
		{
			if( state != null )
			{
				Process p = ((Process)(state));

				if( !p.HasExited )
					p.Kill();
			}
		}
	}
}
