/*
 * Entry point for the kernel process: Main decides whether this launch may go ahead, prepares
 * machine state, and then dispatches on the first command-line argument. It first checks for a
 * running tray process or another kernel instance. In that case it signals the tray window or
 * shows a message and returns early. Otherwise it clears Run-key entries and registry flags,
 * checks folder permissions, and may hand off to uts.exe. LaunchApplication then makes sure the
 * scheduler settings exist, reconciles them with the subscription file through susetsched.exe,
 * records the arguments and starts the GUI, command-line, scheduler, continue-install, search or
 * history path. Main's finally block runs after early returns and after caught exceptions. It
 * releases the singleton, deletes the session folders and, unless bKillUNCServer was cleared,
 * kills UNCServer.exe.
 */
#define DEBUG

using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;

using Evritra.CertificateValidation;

using Microsoft.Win32;

using Tvsu.Environment;
using Tvsu.Installer;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;

using Tvsu.Sdk;
using System.Windows.Threading;

namespace Tvsukernel
{
	/// <summary>Startup class for the application
	/// </summary>
	public class Startup
	{
		/// <summary>Root entry in registry
		/// </summary>
		private const string REGISTRY_TVSU_ROOT_ENTRY = "Software\\Evritra\\System Update";

		/// <summary>Razzle installation directory in registry
		/// </summary>
		private const string REGISTRY_INSTALL_DIRECTORY_ENTRY = "InstallationDir";

		/// <summary>Text string for Active Update system tray option
		/// </summary>
		private const string	TELREVEX					= "TELREVEX";

		/// <summary>Text string for Active Update scheduled search option
		/// </summary>
		private const string	SCHEDULER			= "SCHEDULER";

		/// <summary>Text string for Active Update GUI based option
		/// </summary>
		private const string	GUI					= "GUI";

		/// <summary>Text string for Active Update GUI based option
		/// </summary>
		private const string	MESSAGE				= "MESSAGE";

		/// <summary>Text string for Active Update command-line option
		/// </summary>
		private const string	COMMANDLINE			= "CM";

		/// <summary>Text string for opening Active Update
		/// </summary>
		private const string	CONTINUE_INSTALLING	= "CONTINUEINSTALL";

		/// <summary>
		/// Matched in two ways. For ShowDialog it is a case-insensitive substring test against
		/// every argument. For dispatch it must equal the normalized first argument exactly.
		/// </summary>
		private	const	string BEGIN_SEARCH			= "BeginSearch";
		private const string SHOWHISTORY = "ShowHistory";

        /// <summary>
        /// Compared against the upper-cased first argument, so any casing of "package" matches;
        /// that branch only records the arguments.
        /// </summary>
        private const string PACKAGE = "PACKAGE";
        /// <summary>
        /// to access fields and methods of command line parameters
        /// </summary>
        CommandLineParameters cmdLine = null;

		/// <summary>
		/// Static holder for the App instance, read and written through MyApp; no code in this file
		/// assigns it.
		/// </summary>
		private static App app = null;
		/// <summary>
		/// Starts true. The two early-exit paths in Main clear it, so the finally block leaves
		/// UNCServer.exe running while the tray or another instance is active.
		/// </summary>
		private static bool bKillUNCServer = true;

		public static App MyApp
		{
			get{return app;}
			set{app = value;}
		}
		public static bool BKillUNCServer
		{
			get { return bKillUNCServer; }
			set { bKillUNCServer = value; }
		}

		#region System Wide Constants
		private const string FIREWALL_REGISTRY_STANDARD = "SYSTEM\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\StandardProfile\\AuthorizedApplications\\List";
		private const string FIREWALL_REGISTRY_DOMANIN = "SYSTEM\\CurrentControlSet\\Services\\SharedAccess\\Parameters\\FirewallPolicy\\DomainProfile\\AuthorizedApplications\\List";
		private const string APPNAME = "Tvsu";
		private const string LAST_LAUNCH_ARGS = "LastLaunchedArgs";
		private const string REGISTRY_TVSU_RUNTIME = @"\Preferences\UCSettings\RunTime";
		private const string INVOKE_STYLE = "InvokeStyle";
		/// <summary>
		/// Process name passed to KillProcessFunc both after starting uts.exe and in Main's finally
		/// block.
		/// </summary>
		private const string UNC_SERVER_NAME = "UNCServer.exe";
		/// <summary>
		/// Deleted as the user in Main's finally block whenever it exists, together with the
		/// CommonApplicationData counterpart below.
		/// </summary>
		private const string UNC_TEMP_PATH = "C:\\TvsuSession";
		private const string permissionExceptionMessage = "The folder \"{0}\" is locked by another process and cannot be modified.\u00A0Please delete the folder manually or restart your computer. Then, launch System Update again.";
		#endregion

		#region Root Directories
		
		/// <summary>
		/// Installation directory (razzle directory)
		/// </summary>
		private static readonly string INSTALL_DIRECTORY		= GetInstallDirectory;

		/// <summary>
		/// Directory containing UTS executable is the same directory as razzle
		/// </summary>
		private static readonly string UTS_FILE_DIRECTORY		= System.IO.Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\newclient");

		/// <summary>
		/// File path of UTS executable file
		/// </summary>
		private static readonly string UTS_FILE					= UTS_FILE_DIRECTORY + "\\uts.exe";

		/// <summary>
		/// File path of UTS config (for configuration setting) file
		/// </summary>
		private static readonly string UTS_CONFIG_FILE			= UTS_FILE_DIRECTORY + "\\uts.exe.config";

		/// <summary>
		/// directory containing UTS executable file while being launched (this is to avoid conflict with UTS installer)
		/// </summary>
		private static readonly string UTS_TEMP_DIRECTORY		= Directory.GetParent(UTS_FILE).FullName + "\\temp";

		/// <summary>
		/// File path of UTS executable file while being launched (this is to avoid conflict with UTS installer)
		/// </summary>
		private static readonly string UTS_TEMP_FILE			= UTS_TEMP_DIRECTORY + "\\uts.exe";

		/// <summary>
		/// File path of UTS config file while being launched (this is to avoid conflict with UTS installer)
		/// </summary>
		private static readonly string UTS_CONFIG_TEMP_FILE		= UTS_TEMP_DIRECTORY + "\\uts.exe.config";

		/// <summary>
		/// Directory for executing UTS
		/// </summary>
		private static readonly string UTS_EXECUTE_DIRECTORY	= System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\TVSUUTS");

		/// <summary>
		/// Evaluated once at type initialization, before Main runs. It therefore holds the
		/// arguments written by the previous or currently running instance, not by this launch.
		/// ShowSingletonMessage relies on this to tell how the other instance was started.
		/// </summary>
		private static readonly string	LAUNCH_ARGS				= GetLastLaunchArgs;
		private static readonly string UNC_TEMP_ProgramData_PATH = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
		#endregion

		#region P/Invoke
		/// <summary>
		/// Used only by SendMessageToTray; the library search is restricted to System32.
		/// </summary>
		[DllImport("User32.dll", SetLastError=false)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
		[DllImport("User32.dll", SetLastError = false)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wparam, IntPtr lparam);
		#endregion

		/// <summary>Application main entry (static method)
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// Every return inside this try still passes through the finally block, so cleanup runs
			// even on early exits.
			try
			{
				//Set up Security Protocol type, especially for SSL, TLS 1.x supports
				Telrevex.Util.SecurityProtocolUtil.SetSecurityProtocol();

				//If open singleton failed, means this is already open one, then return
				Boolean openSingletonFailed = false;

				// OpenExisting throws when no mutex named "Tvsu_tray" exists. Reaching the next
				// line therefore means another process already created it.
				try
				{
					Mutex.OpenExisting("Tvsu_tray");
					openSingletonFailed = true;
				}
				catch (Exception ex)
				{
					ex.ToString();
				}

				// With the tray running, the launch is forwarded to the tray window and this
				// process ends without killing UNCServer.exe.
				if (openSingletonFailed)
				{
					bKillUNCServer = false;
					SendMessageToTray();
					return;
				}

				try
				{
					// GetProcessesByName includes this process, so a length above 1 means at least
					// one other kernel is running.
					Process[] pro = Process.GetProcessesByName("Tvsukernel");
					//when TVSU start by scheduler, sometimes there are two instances for Tvsukernel at same time at system start.
					if (pro != null && pro.Length > 1)
					{
						TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.EXCEPTION, "Tvsukernel already running, wait for 5 sec!");
						Thread.Sleep(5000);	//wait for 5 seconds, at the mean time, another instance is possible to close.
						pro = Process.GetProcessesByName("Tvsukernel");
						// After the 5 s wait, this launch quits only if it has at least two
						// arguments and the first contains "/CM". For example "/CM -search A"
						// exits, while a lone "/CM" goes on to the singleton check.
						if (pro != null && pro.Length > 1
							&& args != null && args.Length > 1
							&& args[0].Contains("/CM"))
						{
							//for command /CM such as: silent, install, history, we quit this instance if there is already another one running
							TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.EXCEPTION, "Tvsukernel are still running after wait for 5 sec, will exit silently.");
							return;
						}
					}
				}
				catch (Exception ex)
				{
					ex.ToString();
				}

				// Second guard through the named singleton. A launch that is not first shows a
				// message chosen by its arguments and leaves UNCServer.exe alone.
				if (!Telrevex.Singleton.AmIFirst(APPNAME))
				{
				
					bKillUNCServer = false;
					TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.EXCEPTION, "AmIFirst:ShowSingletonMessage");
					ShowSingletonMessage(args);
					return;
				}

				try
				{
					// Creates a WPF RichTextBox and discards it; any failure here is ignored and
					// startup continues.
					System.Windows.Controls.RichTextBox rtb = new System.Windows.Controls.RichTextBox();
				}
				catch(Exception ex)
				{
					ex.ToString();
				}

                // Removes the ContinueAfterReboot and TVSUAfterExternalReboot values from the
                // machine Run key, if present, before any other startup work.
                ClearContinueAfterReboot();
				ClearTVSUAfterExternalReboot();
				try
				{
					// CleanTempFunc is an optional delegate: it runs only when set, and any
					// exception it throws is swallowed.
					if (Common.telrevex_util.DllImportWrapper.CleanTempFunc != null) Common.telrevex_util.DllImportWrapper.CleanTempFunc();
				}
				catch { }

				Tools.StopService();
				GUIManager.InitializeGUI();
				ClearReg();

				// Each folder check shows an error and rethrows on failure. The exception reaches
				// Main's outer catch, which skips the remaining steps, including LaunchUTS and
				// LaunchApplication, and goes straight to the finally block.
				CheckFolderExist();
				CheckQualityStatsFolderExist();
				CheckTmpFolderExist();

				// When uts.exe is present, LaunchUTS starts it, waits 10 s and calls
				// Tools.SUExitEnvironment before returning here.
				LaunchUTS();
                CheckFirstRun();
				MetricCollection.SelfUpdate(); //TVSU Metric Upload

                // Runs on a fresh instance because the launch paths keep command-line state in the
                // cmdLine field.
                new Startup().LaunchApplication( args);

                Telrevex.Util.UNCAccessWithCredentials.Disconnect();

			}
			catch (Exception ex)
			{
				// Any exception escaping startup is dropped here; the finally block still performs
				// cleanup.
				ex.GetType();
			}
			finally
			{
				Telrevex.Singleton.Dispose();
				Tools.KillSplash();

				// Deletion goes through DeleteFolderOnUserProcess, which shows an error dialog
				// when it fails.
				if (Directory.Exists(UNC_TEMP_PATH))
				{
					DeleteFolderOnUserProcess(UNC_TEMP_PATH);
				}
				if (Directory.Exists(UNC_TEMP_ProgramData_PATH))
				{
					DeleteFolderOnUserProcess(UNC_TEMP_ProgramData_PATH);
				}

				// We need to kill unc server process whenever here.
				if (bKillUNCServer && Common.telrevex_util.DllImportWrapper.KillProcessFunc != null)
				{
					// Reached only when no early-exit path cleared bKillUNCServer and the kill
					// delegate is set.
					Common.telrevex_util.DllImportWrapper.KillProcessFunc(UNC_SERVER_NAME);
				}
				//if this is mandatory,export regsitry data to wmi for NToTray process to get need value
				if (EnvironmentManager.ExportToWmi == true){
					Tvsu.UpdateHistory.UpdateHistoryManager updateHistoryManager = new Tvsu.UpdateHistory.UpdateHistoryManager();
					updateHistoryManager.ExportUpdateHistoryToWmi();
				}
			}
		}
		/// <summary>
		/// Uses the reset variant of the permission check on TempInstFolder. On failure it records
		/// a metric, shows an error naming the folder, and rethrows to Main.
		/// </summary>
		private static void CheckTmpFolderExist()
		{
			string tmpFolder = EnvironmentManager.Instance.TempInstFolder;
			try
			{
				Telrevex.Util.DirPrivilege.CheckDirectoryPermissionWithReset(tmpFolder);
			}
			catch (Exception e)
			{
				MetricCollection.Exception("Failed to set TMP folder permission, exception message: " + e.Message);
				Messages.ShowStaticMessage(
							ResourceManager.GetString("FailToDeleteFolder_Text", new string[] { tmpFolder }),
							ResourceManager.ProductName,
							Messages.MessageType.ERROR);
				throw e;
			}

		}
		/// <summary>
		/// Removes the IsUTSProcess value from the root key. A missing key or value throws, and
		/// that exception is ignored.
		/// </summary>
		private static void ClearReg()
		{
			try{
				RegistryKey rkroot = Registry.LocalMachine.OpenSubKey(REGISTRY_TVSU_ROOT_ENTRY,true);
				rkroot.DeleteValue("IsUTSProcess");
			}
			catch {}
		}
		/// <summary>
		/// Walks the file locations of all non-dynamic loaded assemblies. For each one that
		/// ValidateDllSignature rejects, it shows a warning and calls SUExitEnvironment. Any
		/// exception ends the check silently.
		/// </summary>
		private static void CheckDllSignature()
		{
			//Check all modules that are being loaded for signatures
			try
			{
				TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "Checking DLL's signatures...");
				foreach (string dllPath in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic).Select(x => x.Location).ToList())
				{
					if (ValidateDllSignature(dllPath) == false)
					{
						Messages.ShowStaticMessage(
							ResourceManager.GetString("DLL_NOT_TRUSTED"),
							ResourceManager.ProductName,
							Messages.MessageType.WARNING);
						Tools.SUExitEnvironment();
					}
				}
				TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "All DLL's being used are trustable...");
			}
			catch
			{
			}
		}
		/// <summary>
		/// Returns true only if the file exists and its trust status is Success or Untrusted. A
		/// missing file or any other status gives false.
		/// </summary>
		private static bool ValidateDllSignature(string dllPath)
		{
			bool retCode = false;
			if (File.Exists(dllPath))
			{
				Evritra.CertificateValidation.TrustStatus ts = Evritra.CertificateValidation.FileValidator.GetTrustStatus(dllPath);
				if (ts == Evritra.CertificateValidation.TrustStatus.Success ||
					Evritra.CertificateValidation.TrustStatus.Untrusted == ts)	// untrusted certificates are allowed under policy mode.
				{
					retCode = true;
				}
			}

			return retCode;
		}
		/// <summary>
		/// True only when the parent process's executable name, lower-cased, is "explorer.exe". Any
		/// failure while looking up or reading the parent returns false.
		/// </summary>
		private static bool InvokedDirectly()
		{
			try
			{
				Process pr = Process.GetProcessById(GetParentProcessID());
				if (pr != null)
				{
					if (System.IO.Path.GetFileName(pr.MainModule.FileName).ToLower() == "explorer.exe")
					{
						return true;
					}
				}
			}catch(Exception ex){
				ex.ToString();
			}
			return false;
		}
		/// <summary>
		/// Queries WMI Win32_Process for this process's ID and parses ParentProcessId from the
		/// first row that has one. Returns 0 when the query fails or yields nothing parseable.
		/// </summary>
		private static int GetParentProcessID()
		{
			int myHandle = Process.GetCurrentProcess().Id;
			int pid = 0;

			try
			{
				ManagementObjectSearcher SearchQuery = new ManagementObjectSearcher("Select * from win32_process where handle=" + myHandle.ToString());
				if (SearchQuery != null)
				{
					ManagementObjectCollection MngQueryCollection = SearchQuery.Get();
					if (MngQueryCollection!=null)
					{
						foreach (ManagementObject process in MngQueryCollection)
						{
							if (process["ParentProcessId"] != null)
							{
								Int32.TryParse(process["ParentProcessId"].ToString(), out pid);
								break;
							}
						}
					}
				}
			}catch(Exception ex){
				ex.ToString();
			}
			return pid;
		}
		/// <summary>
		/// Counts processes named Tvsukernel; true means at least one runs besides this one.
		/// </summary>
		private static bool IsTvsuKernelRunning()
		{
			Process[] processes = Process.GetProcessesByName("Tvsukernel");
			if (processes!=null)
			{
				if (processes.Length > 1)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Opens the machine Run key read-only to test for the value, then deletes it through the
		/// registry utility. Nothing happens when the key or the value is absent.
		/// </summary>
		private static void ClearContinueAfterReboot()
		{
			if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",false)!=null)
			{
				if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false).GetValue("ContinueAfterReboot") != null)
				{
					Telrevex.Util.RegistryUtilities.DeleteRegName(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
						@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
						"ContinueAfterReboot");
				}
			}

		}
		/// <summary>
		/// Same pattern as ClearContinueAfterReboot, for the TVSUAfterExternalReboot value.
		/// </summary>
		private static void ClearTVSUAfterExternalReboot()
		{
			if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false) != null)
			{
				if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", false).GetValue("TVSUAfterExternalReboot") != null)
				{
					Telrevex.Util.RegistryUtilities.DeleteRegName(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE,
						@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run",
						"TVSUAfterExternalReboot");
				}
			}
		}
		/// <summary>
		/// True if uts.exe exists in the sessionSE\NEWCLIENT folder under the app-data folder or in
		/// its temp subfolder. On a case-insensitive file system these are the same paths as
		/// UTS_FILE and UTS_TEMP_FILE.
		/// </summary>
		private static bool IsUTSProcess()
		{
			//Check if uts folder present in %ProgramData%
			string UTSTempUpdate = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\NEWCLIENT\\temp\\uts.exe");
			string UTSFilePath = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE\\NEWCLIENT\\uts.exe");

			//Check if uts files exists
			if (File.Exists(UTSTempUpdate) || File.Exists(UTSFilePath)) return true;
			else return false;
		}
		/// <summary>
		/// Looks up the top-level window titled "Hidden NotifyIconTarget Window". If found, it
		/// sends two WM_USER (0x400) messages, with wParam 1 and then 2, each carrying lParam
		/// 0x202, the WM_LBUTTONUP value. Nothing is sent when no such window exists.
		/// </summary>
		private static void SendMessageToTray()
		{
			IntPtr WM_LBUTTONUP = new IntPtr(0x202);
			IntPtr SHUTDOWN_CLOSEAPPLICATIONS = new IntPtr(1);
			IntPtr lParam = new IntPtr(2);

			String hiddenWindowClassName = "Hidden NotifyIconTarget Window";
			IntPtr p = new IntPtr(0);
			p = FindWindow(null, hiddenWindowClassName);

			if (!p.Equals(IntPtr.Zero))
			{
				SendMessage(p, 0x400, SHUTDOWN_CLOSEAPPLICATIONS, WM_LBUTTONUP);
				SendMessage(p, 0x400, lParam, WM_LBUTTONUP);
			}
		}
		/// <summary>
		/// Checks permissions on the sessionSE folder under ALLUSERSPROFILE. Failure records a
		/// metric, shows an error and rethrows to Main.
		/// </summary>
		private static void CheckFolderExist()
		{
			string sessionSE = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\SystemUpdate\\sessionSE");

			try
			{
				Telrevex.Util.DirPrivilege.CheckDirectoryPermission(sessionSE);
			}
			catch (Exception e)
			{
				MetricCollection.Exception("Failed to set sessionSE folder permission, exception message: " + e.Message);
				Messages.ShowStaticMessage(
							ResourceManager.GetString("FailToDeleteFolder_Text", new string[] { sessionSE }),
							ResourceManager.ProductName,
							Messages.MessageType.ERROR);
				throw e;
			}

		}
		/// <summary>
		/// Same check for the QualityStats folder; a failure aborts startup through Main's outer
		/// catch.
		/// </summary>
		private static void CheckQualityStatsFolderExist()
		{
			string qualityStatsFolder = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\SystemUpdate\\QualityStats");

			try
			{
				Telrevex.Util.DirPrivilege.CheckDirectoryPermission(qualityStatsFolder);
			}
			catch (Exception e)
			{
				MetricCollection.Exception("Failed to set QualityStats folder permission, exception message: "+e.Message);
				Messages.ShowStaticMessage(
							ResourceManager.GetString("FailToDeleteFolder_Text", new string[] { qualityStatsFolder }),
							ResourceManager.ProductName,
							Messages.MessageType.ERROR);
				throw e;
			}

		}
        /// <summary>
        /// Chooses the message for a launch that lost the singleton check. The first argument is
        /// normalized by removing every "/" and "-", so "/CM" becomes "CM".
        /// </summary>
        private static void ShowSingletonMessage(string[] args)
		{
			string launchArg = string.Empty;
			if (args != null && args.Length > 0)
			{
				launchArg = args[0].Replace("/", "");
				launchArg = launchArg.Replace("-", ""); //ignore "-" dash
			}
			// For this argument the message depends on how the running instance was launched, read
			// from LAUNCH_ARGS. Empty or BeginSearch gives a close-first notice. Anything
			// containing SCHEDULER after upper-casing gives a scheduler-running notice. Anything
			// else gives the previous-instance error.
			if (Startup.TELREVEX == launchArg)
			{
				GUIManager.InitializeGUI();
				//check launch arguments string
				string currentArguments = "";
				if (!string.IsNullOrEmpty(LAUNCH_ARGS))
				{
					currentArguments = LAUNCH_ARGS.Trim().Replace("/", "");
					currentArguments = currentArguments.Replace("-", "");	//ignore "-" dash
				}

				if (currentArguments == "" || currentArguments == Startup.BEGIN_SEARCH)//Launch GUI
				{
					Messages.ShowStaticMessage(
						ResourceManager.GetString("AU_SU_CLOSE_MESSAGE"),
						ResourceManager.ActiveUpdateName,
						Messages.MessageType.INFORMATION);
				}
				else if (currentArguments.ToUpper().IndexOf(SCHEDULER) >= 0)//Scheduler
				{
					Messages.ShowStaticMessage(
						ResourceManager.GetString("AU_SCHEDULER_IS_RUNNING_MESSAGE"),
						ResourceManager.ActiveUpdateName,
						Messages.MessageType.INFORMATION);
				}
				else //for command launches
				{
					Messages.ShowStaticMessage(
						ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"),
						ResourceManager.ProductName,
						Messages.MessageType.ERROR);
				}
			}
			else if (!Telrevex.Util.StringUtilities.Compare(launchArg, Startup.COMMANDLINE, true))
			{
				GUIManager.InitializeGUI();
				Messages.ShowStaticMessage(
					ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"),
					ResourceManager.ProductName,
					Messages.MessageType.ERROR);
			}
		}
		/// <summary>Writes the last launch arguments of Active Update
		/// This writes to the registry for next launch (for those who request it)
		/// </summary>
		private void SetLastLaunchArgs(ref string[] arguments)
		{
			// Joins the arguments with a space after each, so {"/CM","-search","A"} becomes "/CM
			// -search A". The result is trimmed and written as LastLaunchedArgs under the root
			// key. A null or empty array writes "".
			string lastArgs = "";
			if (arguments!=null && arguments.Length>0)
			{
				for (int i=0;i<arguments.Length;i++)
				{
					lastArgs = lastArgs + arguments[i] + " ";
				}

				// Any argument text containing "install" in any case, such as CONTINUEINSTALL,
				// turns off BOfferEnabled for this run.
				if (lastArgs.ToLower().Contains("install") == true)
				{
					EnvironmentManager.BOfferEnabled = false;
				}
			}
			Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, REGISTRY_TVSU_ROOT_ENTRY, Startup.LAST_LAUNCH_ARGS, lastArgs.Trim());

			//Remove QosStats MetricCollection session identifiers from parameters
			int extra1Pos = 0;
			// Then rewrites the caller's array through ref. If "/extra1" is at index i > 0, the
			// new array has length n - 4 and receives the first i elements. For example,
			// {"/CM","-search","A","/extra1","x","/extra2","y"} (n=7, i=3) becomes
			// {"/CM","-search","A"}. If "/extra1" is absent or first, the array becomes empty.
			if (arguments != null && arguments.Length > 0)
			{
				for (int i = 0; i < arguments.Length; i++)
				{
					if (arguments[i] == "/extra1")
					{
						extra1Pos = i;
						break;
					}
				}
				if (extra1Pos != 0)
				{
					string[] newArgs = new string[arguments.Length - 4];
					for (int i = 0; i < extra1Pos; i++)
					{
						newArgs[i] = arguments[i];
					}
					arguments = newArgs;    //re-assignment of array, ref will be updated.
				}
				else
				{
					arguments = new string[0];
				}
			}
		}
		/// <summary>Launch System Update
		/// </summary>
		private static void LaunchUTS()
		{
			// Both keys are opened read-only; tvsuRootKey supplies InstallationDir, and the
			// General key supplies utsaccepted.
			RegistryKey tvsuRootKey	= Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY);
			RegistryKey utsaccepted	= Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General");

			// On every launch, before the EULA check, it removes NEWCLIENT under the install
			// directory and the tvsuinstaller folders under ALLUSERSPROFILE and Program Files.
			string tvsuInstallLocation = tvsuRootKey.GetValue(Startup.REGISTRY_INSTALL_DIRECTORY_ENTRY) as string;

			//Check for installation state of UpdateAssist and perform cleanup if needed
			if (tvsuInstallLocation !=null && Directory.Exists(Path.Combine(tvsuInstallLocation, "NEWCLIENT")))
			{
				Telrevex.Util.DiskUtilities.DeleteDirectory(Path.Combine(tvsuInstallLocation, "NEWCLIENT"));
			}

			if (Directory.Exists(Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\tvsuinstaller")))
			{
				Telrevex.Util.DiskUtilities.DeleteDirectory(Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Evritra\\tvsuinstaller"));
			}

			if (Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Evritra\\tvsuinstaller")))
			{
				Telrevex.Util.DiskUtilities.DeleteDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Evritra\\tvsuinstaller"));
			}

			// Stops before touching uts.exe unless the utsaccepted value exists or
			// Tools.NewEULAAccepted returns true.
			if ((utsaccepted.GetValue("utsaccepted") == null) && !Tools.NewEULAAccepted())
			{
				return;
			}

			//Delete Execution directory for UTS if it exists
			if (Directory.Exists(Startup.UTS_EXECUTE_DIRECTORY))
			{
				Telrevex.Util.DiskUtilities.DeleteDirectory(Startup.UTS_EXECUTE_DIRECTORY);
			}

			//Start UTS process if 
			//1) uts.exe is in 1 level below
			if (File.Exists(Startup.UTS_FILE))
			{
				// uts.exe and its config are moved into the temp subfolder and started from there.
				// If a copy already sits in temp, File.Move throws; the catch ignores this and the
				// launch below still runs.
				if (!Directory.Exists(Startup.UTS_TEMP_DIRECTORY))
					Directory.CreateDirectory(Startup.UTS_TEMP_DIRECTORY);

				try
				{
					File.Move(Startup.UTS_FILE, Startup.UTS_TEMP_FILE);
					if (File.Exists(Startup.UTS_CONFIG_FILE))
						File.Move(Startup.UTS_CONFIG_FILE, Startup.UTS_CONFIG_TEMP_FILE);
				}
				catch(Exception ex)
				{
					ex.ToString();
				}

				try
				{
					tvsuRootKey.GetValue(Startup.REGISTRY_INSTALL_DIRECTORY_ENTRY);
					// extractDir is the same folder as UTS_TEMP_DIRECTORY, so the Executor runs
					// uts.exe from where the files were just moved.
					string extractDir = Path.Combine(UTS_FILE_DIRECTORY, "temp");	//Need to extract here, outside the product dir, in order to be able to delete product dir for fresh install

					new Executor(" /execute uts.exe" + " /arguments /directory " + extractDir + " /type COMMAND").Execute();

					// After uts.exe is started, UNCServer.exe is killed, the thread sleeps 10 s,
					// and SUExitEnvironment is called.
					if(null != Common.telrevex_util.DllImportWrapper.KillProcessFunc) Common.telrevex_util.DllImportWrapper.KillProcessFunc(UNC_SERVER_NAME);
					
					Thread.Sleep(10*1000);
					Tools.SUExitEnvironment();
				}
				catch(Exception ex)
				{
					ex.ToString();
				}
			}
			else if (Directory.Exists(Startup.UTS_FILE_DIRECTORY))
			{
				// Makes at most one delete attempt. If the folder still exists afterwards, with a
				// 5 s pause when the delete threw, the failure is logged and the loop breaks.
				do 
				{
					try
					{
						Telrevex.Util.DiskUtilities.DeleteDirectory(Startup.UTS_FILE_DIRECTORY);
					}
					catch(Exception ex)
					{
						ex.ToString();
						Thread.Sleep(5000);
					}
					if (Directory.Exists(Startup.UTS_FILE_DIRECTORY))
					{
						TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.EXCEPTION, "Unable to delete folder " + Startup.UTS_FILE_DIRECTORY);
						break;
					}
				}while(Directory.Exists(Startup.UTS_FILE_DIRECTORY)) ;
			}
		}
		/// <summary>
		/// Read by the INSTALL_DIRECTORY static initializer. It returns null when the value is
		/// missing or not a string, and "" when opening the key fails with an exception.
		/// </summary>
		private static string GetInstallDirectory 
		{
			get
			{
				try
				{
					return Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY).GetValue(Startup.REGISTRY_INSTALL_DIRECTORY_ENTRY) as string;
				}
				catch(Exception ex)
				{
					ex.ToString();
				}
				return "";
			}
		}
		/// <summary>
		/// Same lookup for LastLaunchedArgs; its result feeds LAUNCH_ARGS at type initialization.
		/// </summary>
		private static string GetLastLaunchArgs
		{
			get
			{
				try
				{
					return Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY).GetValue(LAST_LAUNCH_ARGS) as string;
				}
				catch(Exception ex)
				{
					ex.ToString();
				}
				return "";
			}
		}
		/// <summary>
		/// Records MANUAL as both the SDK start mode and the registry InvokeStyle before the GUI
		/// starts.
		/// </summary>
		private void LaunchGUI()
		{
			SuSdk.StartMode = "MANUAL";
			SetInvokeStyleInRegistry("MANUAL");
			GUIManager.StartGUI();
		}
		/// <summary>
		/// Only passes the arguments to PrintArray; no other scheduler work is done here.
		/// </summary>
		private void LaunchScheduler(string[] arguments)
		{
			PrintArray("Launching SCHEDULER with parameters", arguments);
		}
		/// <summary>
		/// Defaults to MANUAL. Any argument ending in "scheduler" (case-sensitive) switches both
		/// start mode and InvokeStyle to SCHEDULER. CommandLineParameters then handles the
		/// arguments and is kept in cmdLine.
		/// </summary>
		private void LaunchCommandLine(string[] arguments)
		{
			PrintArray("Launching COMMAND LINE with parameters", arguments);

			SuSdk.StartMode = "MANUAL";//Set a startMode for command line 
			SetInvokeStyleInRegistry("MANUAL");
			foreach (string s in arguments)
			{
				if (s.EndsWith("scheduler"))
				{
					SuSdk.StartMode = Startup.SCHEDULER;
					SetInvokeStyleInRegistry(Startup.SCHEDULER);
					break;
				}
			}			

			cmdLine = new CommandLineParameters();
			cmdLine.StartCommanLineParameters(arguments);
		}
		/// <summary>
		/// Passes the arguments after the first to ContinueAfterReboot.StartAfterReboot.
		/// </summary>
		private void LaunchContinueInstallingAfterReboot(string[] arguments)
		{
			ContinueAfterReboot	cntAfterRbt		= new ContinueAfterReboot();
			cntAfterRbt.StartAfterReboot(arguments);
		}
		/// <summary>
		/// BeginSearch launch: start mode MANUAL, then the search progress GUI instead of the main
		/// GUI.
		/// </summary>
		private void LaunchSearchingAfterUTS()
		{
			SuSdk.StartMode = "MANUAL";
			SetInvokeStyleInRegistry("MANUAL");

			GUIManager.StartSearchProgressGUI();
		}
		/// <summary>
		/// Builds the title, a space, then each element followed by a space. A null array throws
		/// inside the try and is caught.
		/// </summary>
		private void PrintArray(string title, string[] arrayPrint){
			try
			{
				StringBuilder builder = new StringBuilder(title);
				builder.Append(" ");//Add a space between title and string builder.    

				//Print array parameter one by one.
				for (int i = 0; i < arrayPrint.Length; i++)
				{
					builder.Append(arrayPrint[i]);
					builder.Append(" ");
				}
			}
			catch(Exception ex)
			{
				ex.ToString();
			}
		}

		/// <summary>
		/// Launches the User Interface sections of the application  
		/// </summary>
		private void LaunchApplication(string[] args)
		{
			// If UserSchedulerExist reports any value missing, default scheduler settings are
			// created. When all values exist, that call has already enabled or disabled the
			// scheduled task.
			if (!UserSchedulerExist())
			{
				CreateUserDefaultSchedulerReg();
			}
			// ShowDialog is true when there are no arguments or when any argument contains
			// "beginsearch" ignoring case, such as "/BeginSearch"; otherwise it is false.
			Boolean beginSearchMode = false;
			if (args == null || args.Length < 1)
			{
				//No Params Necessary
				Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = true;
			}
			else
			{
				foreach (string a in args)
				{
					if (a.ToLower().Contains(Startup.BEGIN_SEARCH.ToLower()))
					{
						beginSearchMode = true;
					}
				}
				if (beginSearchMode)
				{
					Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = true;
				}
				else
				{
					Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog = false;
				}
			}
			// Begin-search launches skip reconciling the scheduler with the subscription file.
			if (!beginSearchMode)
			{
				ProcessScheduleSettingsInSubsriptionFile();
			}
			/////////////////following code are for commandline parameters. 
			if (args == null || args.Length == 0) // for non command line launch
			{
                // A launch with no arguments is counted as manual, writes an empty
                // LastLaunchedArgs, and opens the GUI.
                MetricCollection.LaunchMode = "manual";
                MetricCollection.AppOpened(MetricCollection.LaunchMode);

                this.SetLastLaunchArgs(ref args);

				this.LaunchGUI();
				return;
			}
			else
			{
				this.PrintArray("User Parameters: ", args);
			}

			// Removes every "/" and "-", not only leading ones, so "/CM", "-CM" and "CM" all give
			// "CM", and "/Show-History" gives "ShowHistory".
			string launchArg	= args[0];
			launchArg = launchArg.Replace("/", "");
			launchArg = launchArg.Replace("-", "");	//ignore "-" dash

			// newStringArray becomes the arguments after the first. With {"/CM","-search","A"},
			// Remove("CM") finds nothing and Remove("/CM") drops the first, leaving
			// {"-search","A"}. With a lone {"CM"}, the first Remove empties the list. It is built
			// before SetLastLaunchArgs rewrites args, so the rewrite does not change what is
			// dispatched.
			ArrayList	commandLineSettings = new ArrayList(args);
			commandLineSettings.Remove(launchArg);
			string[]	newStringArray;
			if (commandLineSettings.Count == 0)
			{
				newStringArray = new string[0]; //null;
			}
			else
			{
				commandLineSettings.Remove(args[0]);
				newStringArray = (string[])commandLineSettings.ToArray(typeof(string));
			}

			// Every launch whose first argument is not CM, in any case, is counted in metrics as
			// an auto launch.
			if (!Telrevex.Util.StringUtilities.Compare(Startup.COMMANDLINE, launchArg, true))
			{
                MetricCollection.LaunchMode = "auto";
                MetricCollection.AppOpened(MetricCollection.LaunchMode);
			}

			// In dispatch, TELREVEX, SCHEDULER, CONTINUEINSTALL, BeginSearch and ShowHistory are
			// compared case-sensitively, PACKAGE after upper-casing, and CM ignoring case. Each
			// branch records the arguments first. An unmatched argument does nothing further.
			if (Startup.TELREVEX == launchArg)
			{
				this.SetLastLaunchArgs(ref args);

				return; //Let the message window of TELREVEX work
			}

			if ( (Startup.PACKAGE) == launchArg.ToUpper())
			{
                this.SetLastLaunchArgs(ref args);
				return; //Let the message window of PACKAGE work
			}

			if (SCHEDULER == launchArg)
			{
                this.SetLastLaunchArgs(ref args);

                this.LaunchScheduler(newStringArray);

				return;
			}

			if (Telrevex.Util.StringUtilities.Compare(Startup.COMMANDLINE, launchArg, true))
			{
                this.SetLastLaunchArgs(ref args);

                this.LaunchCommandLine(newStringArray);

				return;
			}

			if (Startup.CONTINUE_INSTALLING == launchArg)
			{
                this.SetLastLaunchArgs(ref args);
			
				this.LaunchContinueInstallingAfterReboot(newStringArray);

				return;
			}
			if (Startup.BEGIN_SEARCH == launchArg)
			{
                this.SetLastLaunchArgs(ref args);

                this.LaunchSearchingAfterUTS();

				return;
			}
			if (Startup.SHOWHISTORY == launchArg)
			{
				this.SetLastLaunchArgs(ref args);
				GUIManager.StartHistoryGUI();
				return;
			}
		}
		private void ProcessScheduleSettingsInSubsriptionFile()
		{
			try
			{
				// A trailing backslash is trimmed so the /directory value passed to susetsched.exe
				// does not end with one.
				string installDir = EnvironmentManager.InstallDirectory;
				if (installDir.EndsWith("\\")) installDir = installDir.Substring(0, installDir.Length - 1);

			    string webFrequency = string.Empty;
                string webSearchMode = string.Empty;
                string webNotify = string.Empty;
                string lastStoredTime = string.Empty;
                string lastStoredDay = string.Empty;

				// Random schedule values: Next(1000)%9 gives 0..8, and 0 is retried. Adding 9
				// gives hours 10..17. Minutes and seconds are 1..58, the weekday is 1..4
				// (Monday..Thursday as DayOfWeek) and the day of month is 1..27. Example: h=3,
				// m=7, s=45 gives "12:07:45", and day=2 gives "TUESDAY".
				System.Random random = new Random();
				int h = random.Next(1000) % 9;
				while (h == 0) 
					h = random.Next(1000) % 9;
				h += 9;
				int m = random.Next(1000) % 59;
				while (m == 0) 
					m = random.Next(1000) % 59;
				int s = random.Next(1000) % 59;
				while (s == 0) 
					s = random.Next(1000) % 59;
				int day = random.Next(1000) % 5;
				while (day == 0) 
					day = random.Next(1000) % 5;
				int dayOfMonth = random.Next(1000) % 28;
				while (dayOfMonth == 0) 
					dayOfMonth = random.Next(1000) % 28;
				string strNewTime = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");
				string newDay = Enum.GetName(typeof(DayOfWeek), day).ToUpper();
				string newDayOfMonth = dayOfMonth.ToString("00");

                string strFreq = string.Empty;
                string strSearchMode = string.Empty;
                string strNotify = string.Empty;
                // Proceeds only when the subscription settings initialize and SchedulerFrequency
                // is non-empty; other cases are only logged.
                if (SubscriptionFile.InitSettings())
				{
					strFreq = SubscriptionFile.GetSetting("SchedulerFrequency");
					strSearchMode = SubscriptionFile.GetSetting("SchedulerSearchMode");
					strNotify = SubscriptionFile.GetSetting("SchedulerNotifyOptions");
					if (strFreq != string.Empty)
					{
                        webFrequency = strFreq;//save frequency from web, we will send back this if user setting will change back.
						// When the user has not changed the schedule (flag not "YES"), the web
						// search mode and notify options are adopted. Stored day and time are kept
						// if the frequency is unchanged, ignoring case. Otherwise they are
						// replaced by the random values: a day name for WEEKLY, a two-digit day of
						// month for anything else.
						if (EnvironmentManager.Instance.SchedulerSettingChangedByUser != "YES")
						{
							TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, 
								"User haven't set own setting, Update schedule task with web settings");
							webSearchMode = strSearchMode;
							webNotify = strNotify;
							if (string.Compare(strFreq, EnvironmentManager.Instance.SchedulerFrecuency, true) == 0)
							{
								lastStoredDay = EnvironmentManager.Instance.SchedulerRunOn;
								lastStoredTime = EnvironmentManager.Instance.SchedulerRunAt;
							}
							else
							{
								lastStoredDay = (strFreq == "WEEKLY")? newDay : newDayOfMonth;
								lastStoredTime = strNewTime;
							}
						}
						else
						{
							TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, 
								"User have set own setting, Update schedule task with user settings");
							// When the user has changed the schedule, the user's search mode and
							// notify options are kept. On a frequency change only the day is
							// re-randomized, and the user's RunAt time stays.
							webSearchMode = EnvironmentManager.Instance.SchedulerSearchMode;
							webNotify = EnvironmentManager.Instance.SchedulerNotifyOptions;
							if (string.Compare(strFreq, EnvironmentManager.Instance.SchedulerFrecuency, true) == 0)
							{
								lastStoredDay = EnvironmentManager.Instance.SchedulerRunOn;
								lastStoredTime = EnvironmentManager.Instance.SchedulerRunAt;
							}
							else
							{
								lastStoredDay = (strFreq == "WEEKLY")? newDay : newDayOfMonth;
								lastStoredTime = EnvironmentManager.Instance.SchedulerRunAt;
							}
						}

						// Encodes search mode and notify option as one number. CRITICAL gives 1,
						// 2, 3 and RECOMMENDED gives 4, 5, 6 for NOTIFY, DOWNLOADANDINSTALL and
						// DOWNLOADANDINSTALL -INCLUDEREBOOT. Any other combination keeps 6.
						int argument = 6; //default : M,C and R
						if (webSearchMode == "CRITICAL")
						{
							if (webNotify == "NOTIFY")
							{
								argument = 1; //M
							}
							else if (webNotify == "DOWNLOADANDINSTALL")
							{
								argument = 2; // M & C
							}
							else if (webNotify == "DOWNLOADANDINSTALL -INCLUDEREBOOT")
							{
								argument = 3; //M,C, and R
							}
						}
						else if (webSearchMode == "RECOMMENDED")
						{
							if (webNotify == "NOTIFY")
							{
								argument = 4; //M
							}
							else if (webNotify == "DOWNLOADANDINSTALL")
							{
								argument = 5; // M & C
							}
							else if (webNotify == "DOWNLOADANDINSTALL -INCLUDEREBOOT")
							{
								argument = 6; //M,C, and R
							}
						}
						// Frequency 0 means WEEKLY and 1 anything else. Weekly day names are
						// turned into DayOfWeek numbers ignoring case, so "THURSDAY" gives "4".
						// Monthly days such as "07" pass through unchanged.
						int frequency = ((webFrequency == "WEEKLY") ? 0 : 1);
						string runDay = string.Empty;
						if (webFrequency == "WEEKLY")
						{
							runDay = ((int)(Enum.Parse(typeof(DayOfWeek), lastStoredDay, true))).ToString("0");
						}
						else
						{
							runDay = lastStoredDay;
						}
						// For example, this yields "update time=<fixed date>T12:07:45 day=2
						// frequency=0 argument=6", passed as the arguments of susetsched.exe.
						string str = "update time=2000-01-01T" + lastStoredTime + 
							" day=" + runDay + " frequency=" + frequency.ToString("0") +
							" argument=" + argument.ToString("0");

						string strParameters = 
							" /execute susetsched.exe " 
							+ " /arguments " + str 
							+ " /directory " + installDir + " /type COMMAND";

						//we need compare change betwee web setting and registry setting
						if (EnvironmentManager.Instance.SchedulerFrecuency == webFrequency
							&& EnvironmentManager.Instance.SchedulerNotifyOptions == webNotify
							&& EnvironmentManager.Instance.SchedulerSearchMode == webSearchMode
							&& EnvironmentManager.Instance.SchedulerRunAt == lastStoredTime
							&& EnvironmentManager.Instance.SchedulerRunOn == lastStoredDay)
						{
							// Returns without running susetsched.exe or writing the registry when
							// all five stored values already match.
							return;
						}

						// After the task is updated, the values are saved through
						// EnvironmentManager and also directly in the Scheduler key, which is
						// created if missing. SchedulerAbility is set to YES and SchedulerLock to
						// SHOW.
						new Executor(strParameters).Execute();

						EnvironmentManager.Instance.SchedulerFrecuency = webFrequency;
						EnvironmentManager.Instance.SchedulerNotifyOptions = webNotify;
						EnvironmentManager.Instance.SchedulerSearchMode = webSearchMode;

						EnvironmentManager.Instance.SchedulerRunAt = lastStoredTime;
						EnvironmentManager.Instance.SchedulerRunOn = lastStoredDay;

						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings", true).CreateSubKey("Scheduler");
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("Frequency", webFrequency);
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("NotifyOptions", webNotify);
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("RunAt", lastStoredTime);
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("RunOn", lastStoredDay);
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SchedulerAbility", "YES");
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SchedulerLock", "SHOW");
						Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SearchMode", webSearchMode);
					}
					else
					{
						TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "not get frequency from Subscription file");
					}
				}
				else
				{
					TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "Init Subscritpion Setting failed");
				}
			}
			catch (Exception e)
			{
				// Any exception, such as a missing registry key, is only logged at INFO level.
				TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "Process Subscritpion got exception:" + e.Message);
			}
		}
		private static bool UserSchedulerExist()
		{
            //assume setting exists at first, then check if it really exists.
			bool retCode = true;
			try
			{
                // False when the Scheduler key is missing or any of Frequency, NotifyOptions,
                // SchedulerAbility, SchedulerLock or SearchMode is absent; RunAt and RunOn are not
                // checked.
                if (Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler") == null
                    || Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("Frequency") == null
                    || Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("NotifyOptions") == null
					|| Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SchedulerAbility") == null
					|| Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SchedulerLock") == null
					|| Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler").GetValue("SearchMode") == null
				)
				{
					retCode = false;
				}					

				// With all values present, susetsched.exe runs on every launch: with "disable"
				// when SchedulerAbility is "NO", and with "enable" otherwise.
				if (retCode)
				{
					string installDir = EnvironmentManager.InstallDirectory;
					if (installDir.EndsWith("\\")) installDir = installDir.Substring(0, installDir.Length - 1);
					if (EnvironmentManager.Instance.SchedulerAbility == "NO")
					{
						string strparameters = "disable";
						new Executor(" /execute susetsched.exe " 
							+ " /arguments " + strparameters 
							+ " /directory " + installDir + " /type COMMAND").Execute();
						TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "Schedule task is disabled");
					}
					else
					{
						string strparameters = "enable";
						new Executor(" /execute susetsched.exe " 
							+ " /arguments " + strparameters 
							+ " /directory " + installDir + " /type COMMAND").Execute();
						TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "Schedule task is enabled");
					}
				}
			}
			catch (Exception e)
			{
				// Returns whatever retCode held, so an exception while running susetsched.exe
				// still reports true.
				TvsuLogger.Instance.Warning(e.Message);
			}
			return retCode;
		}
		private static void CreateUserDefaultSchedulerReg()
		{
			//////create default scheduler registry settings
			try
			{
				// Same random time ranges as in ProcessScheduleSettingsInSubsriptionFile. The
				// weekday 1..4 goes to susetsched.exe as a number and is stored as its name, so 3
				// becomes "WEDNESDAY". frequency 0 and argument 6 match the stored WEEKLY,
				// RECOMMENDED and DOWNLOADANDINSTALL -INCLUDEREBOOT under that method's mapping.
				System.Random random = new Random();
				int h = random.Next(1000) % 9;
				while (h == 0) 
					h = random.Next(1000) % 9;
				h += 9;
				int m = random.Next(1000) % 59;
				while (m == 0) 
					m = random.Next(1000) % 59;
				int s = random.Next(1000) % 59;
				while (s == 0) 
					s = random.Next(1000) % 59;
				int day = random.Next(1000) % 5;
				while (day == 0) 
					day = random.Next(1000) % 5;
				string strNewTime = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");

				string installDir = EnvironmentManager.InstallDirectory;
				if (installDir.EndsWith("\\")) installDir = installDir.Substring(0, installDir.Length - 1);

				string str = "update time=2000-01-01T" + h.ToString("00") +
					":" + m.ToString("00") + ":" + s.ToString("00") +
					" day=" + day.ToString() +
					" frequency=" + 0 +
					" argument=" + 6;

				string strParameters = 
					" /execute susetsched.exe " 
					+ " /arguments " + str 
					+ " /directory " + installDir + " /type COMMAND";
				new Executor(strParameters).Execute();
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings", true).CreateSubKey("Scheduler");
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("Frequency", "WEEKLY");
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("NotifyOptions", "DOWNLOADANDINSTALL -INCLUDEREBOOT");
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("RunAt", strNewTime);
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("RunOn", Enum.GetName(typeof(DayOfWeek), day).ToUpper());
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SchedulerAbility", "YES");
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SchedulerLock", "SHOW");
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Scheduler", true).SetValue("SearchMode", "RECOMMENDED");
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Write the invoke style to the machine's runtime settings.
		/// </summary>
		/// <param name="val">value for user's soruce of invocation.</param>
		private void SetInvokeStyleInRegistry(string val)
		{
			try
			{
				// Writes under the root key plus \Preferences\UCSettings\RunTime; any error is
				// ignored.
				Telrevex.Util.RegistryUtilities.WriteRegistryValue(
					Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, 
					REGISTRY_TVSU_ROOT_ENTRY + REGISTRY_TVSU_RUNTIME,
					INVOKE_STYLE,
					val);
			}
			catch (Exception e)
			{
				e.ToString();
			}
		}

		private static void CheckFirstRun()
		{
			try
			{
				// Runs when FirstTimeRun is missing or equals "TRUE" in any case. Only a
				// successful SetServiceTriggerStart with the install directory sets it to "false".
				// Any exception writes "true", so the next launch tries again.
				if (Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY).GetValue("FirstTimeRun") == null
					|| Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY).GetValue("FirstTimeRun").ToString().ToUpper() == "TRUE")
				{
					if(Tools.SetServiceTriggerStart(Registry.LocalMachine.OpenSubKey(Startup.REGISTRY_TVSU_ROOT_ENTRY).GetValue(Startup.REGISTRY_INSTALL_DIRECTORY_ENTRY).ToString()))
					{
						Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update", "FirstTimeRun", "false");
					}
				}
			}
			catch
			{
				Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update", "FirstTimeRun", "true");
			}
		}

		private static bool DeleteFolderOnUserProcess(string folderPath)
		{
			// Deletes through DeleteFolderAsUser. On failure it shows the FailToDeleteFolder error
			// with the path; the result is logged either way and returned.
			bool ret = Telrevex.Util.DiskUtilities.DeleteFolderAsUser(folderPath);
			if (!ret)
				Messages.ShowStaticMessage(
						ResourceManager.GetString("FailToDeleteFolder_Text", new string[] { folderPath }),
						ResourceManager.ProductName,
						Messages.MessageType.ERROR);
			TvsuLogger.Instance.Logger.Log(Telrevex.Util.Log.Level.INFO, "del folder " + folderPath + "as user is: " + ret.ToString());
			return ret;
		}
    }
}
