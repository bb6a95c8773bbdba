/*
 * Entry point for a launcher that either installs or uninstalls the SUService Windows service, or
 * forwards a command string to that running service over a named pipe. The first argument picks
 * the path. "/i" runs installUtil found under the .NET InstallRoot. "/u" runs installUtil with
 * "/u", or, when IsWindowsVista holds, runs sc.exe stop and then delete. Any other argument is
 * sent to the pipe. Pipe requests are serialized across processes by a named mutex held in a
 * static field between CreateCommandlauncherMutex and ReleaseCommandLauncherMutex, and results
 * come back as integer codes with int.MinValue marking failure.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Tvsu.Service.Common;
using Telrevex.Common.NamedPipes;
using Telrevex.Common.InterProcessComm;
using System.Management;
using System.Security.Principal;
using System.Collections.Generic;
using Evritra.CertificateValidation;
using Utils = Telrevex.Util;
using Microsoft.Win32;
using System.ServiceProcess;



namespace Tvsu.Service.Client
{
	public class CommandLauncher
	{
		private const string subKey = "SOFTWARE\\Microsoft\\.NETFramework";
		private const string TVSU_SERVICE_FILE = "SUService.exe";
		private const string INSTALL_UTIL_FILE2_0 = "v2.0.50727\\installUtil.exe";
		private const string INSTALL_UTIL_FILE4_0 = "v4.0.30319\\installUtil.exe";
		private const string KEY_NAME = "InstallRoot";
		private const string INSTALL = "/i";
		private const string UNINSTALL = "/u";
		private const string EXECUTE = "/execute";
		private const string SERVICENAME = "suservice";
		private const string STOP = "stop";
		private const string DELETE = "delete";
		private const string SC_EXE = "sc.exe";
		private const int lengthOfSecurityCode = 40;

		private CommandLauncher()
		{
		}

		/// <summary>
		/// Static so that SearchForDotNetFramework and TvsuCommandLauncherMain share the last
		/// probed installUtil path.
		/// </summary>
		static private string installUtil = null;
		/// <summary>
		/// Held only while a pipe request is in flight; it is set by CreateCommandlauncherMutex,
		/// cleared by ReleaseCommandLauncherMutex, and stays null for uacsdk.exe commands.
		/// </summary>
		static private Mutex commandLauncherMutex = null;
		/// <summary>
		/// Lowercase file names of the parent processes accepted by CheckValidityOfInvoker; the
		/// parent's name is lowercased before the lookup.
		/// </summary>
		static List<string> listValidAppsInvoker = new List<string> { "tvsukernel.exe", "susetsched.exe", "tvsu.exe", };

#region public

		/// <summary>
		/// Wraps the real entry so that any exception escaping it yields exit code 0 rather than
		/// ending the process abnormally.
		/// </summary>
		public static int Main(String[] args)
		{
			int result = 0;

			try
			{
				result = TvsuCommandLauncherMain(args);
			}
			catch (Exception )
			{
			}
			
			return result;
		}

		public static int TvsuCommandLauncherMain(String[] args)
		{
			try
			{

				AppDomain currentDomain = AppDomain.CurrentDomain;
				// Registered first so that an unhandled exception on any thread ends the process
				// through UnhandledExceptionTrapper.
				currentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);


				// Return codes: -1 for no arguments, -2 when installUtil is not found or the
				// service stop fails, and int.MinValue on an exception; otherwise the child
				// process's exit code or the service's reply.
				if (args.Length == 0)
				{
					return -1;
				}

				string arg1 = args[0];

				// Only args[0] is examined, with an exact, case-sensitive match against "/i" and
				// "/u".
				if (arg1.Equals(INSTALL))
				{
					installUtil = SearchForDotNetFramework();

					if (FileExists(installUtil) == true)
					{
						// SUService.exe is passed by bare name, so installUtil resolves it against
						// the inherited working directory.
						return InstallService(installUtil, TVSU_SERVICE_FILE);
					}
					return -2;
				}
				else if (arg1.Equals(UNINSTALL))
				{
                    if (!Utils.EnvironmentUtilities.IsWindowsVista)
                    {
                        installUtil = SearchForDotNetFramework();

                        if (FileExists(installUtil) == true)
                        {
                            return InstallService(installUtil, UNINSTALL + " " + TVSU_SERVICE_FILE);
                        }
                        return -2;
                    }
                    else
                    {
                        try 
                        {
                            //STOP SUSERVICE
                            int res = InstallService(SC_EXE, STOP + " " + SERVICENAME);

                            // int.MinValue is InstallService's own failure value, meaning sc.exe
                            // could not be run; any real exit code from sc stop, including a
                            // nonzero one, still goes on to delete.
                            if (res != int.MinValue)
                            {
                                //DELETE SERVICE
                                return InstallService(SC_EXE, DELETE + " " + SERVICENAME);
                            }
                            else
                            {
                                ServiceLogger.Instance.Severe("Error when uninstallation: Can not stop the service.");
                                return -2;
                            }

                        }
                        catch (Exception ex) 
                        {
                            // After this catch the method falls through to return int.MinValue.
                            ServiceLogger.Instance.Severe("Error in uninstallation", ex);
                        }
                    }
				
				}
                else //execute command
                {
                    // Any argument other than /i or /u is forwarded whole, as one string, to the
                    // service.
                    return ExecuteCommandLine(args[0]);
                }
			}
			catch (Exception e)
			{
				ServiceLogger.Instance.Severe("Error launching command", e);
			}
			return int.MinValue;
		}

#endregion

#region private

		/// <summary>
		/// Reports exit code 0 even though the exception was unhandled.
		/// </summary>
		private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
		{
			System.Environment.Exit(0);
		}

		private static bool FileExists(string file)
		{
			return new FileInfo(file).Exists;
		}

		/// <summary>
		/// Probes the v2.0 and then the v4.0 installUtil under InstallRoot and returns the first
		/// that exists, or an empty string. The registry value is concatenated directly, so it must
		/// end with a backslash: a value R\ gives R\v2.0.50727\installUtil.exe first.
		/// </summary>
		private static string SearchForDotNetFramework()
		{
			installUtil = ReadRegValue(KEY_NAME) + INSTALL_UTIL_FILE2_0;

			if( FileExists(installUtil) == true)
			{
				return installUtil;
			}

			installUtil = ReadRegValue(KEY_NAME) + INSTALL_UTIL_FILE4_0;

			if( FileExists(installUtil) == true)
			{
				return installUtil;
			}
			
			return "";
		}

        private static int ExecuteCommandLine(string command)
        {
            // Stays int.MinValue if any step up to and including the reply parse fails.
            int result = int.MinValue;
            DateTime starting = DateTime.Now;

            // Logged on every call, whatever the actual user.
            ServiceLogger.Instance.Info("The current user is a limited user, the request will be handled by suservice -System context-");

            IInterProcessConnection clientPipeConnection = null;

            try
            {
                // Blocks up to five minutes for SUService to reach Running; a timeout or a missing
                // service is swallowed and the pipe connect is still attempted.
                WaitForService();

                // Taken before connecting so that concurrent launchers send their requests one at
                // a time.
                CreateCommandlauncherMutex(command);

                // Local machine (".") pipe named SUPipeServer; each request is one write followed
                // by one read.
                clientPipeConnection = new ClientPipeConnection("SUPipeServer", ".");
                
                clientPipeConnection.Connect();
                clientPipeConnection.Write(command);

                // The service's reply must be an integer string; a non-numeric reply throws and
                // leaves result at int.MinValue.
                result = int.Parse(clientPipeConnection.Read());

                clientPipeConnection.Close();
            }
            catch (Exception ex)
            {
                ServiceLogger.Instance.Severe("Error executing command(Limited user-after a call to suservice): ", ex);
            }
            finally
            {
                if (clientPipeConnection != null)
                {
                    clientPipeConnection.Dispose();
                }

                // Released in finally so that a failed request does not leave other launchers
                // waiting.
                ReleaseCommandLauncherMutex();
            }

            ServiceLogger.Instance.Info("Command execution duration was: " + ((long)DateTime.Now.Subtract(starting).TotalMilliseconds).ToString() + " Miliseconds");

            return result;

        }

        private static void CreateCommandlauncherMutex(string cmd)
        {
            //can not create a Mutex object here.
            //because it break the main flow of applay update 
            //"tvsukernel apply update"  will call uacsdk again in middle way.
            //the second call to uacsdk will be block by the already created Mutex.
            //thus install process is block.
            if (cmd.IndexOf("uacsdk.exe") != -1)
            {
                Thread.Sleep(1000); //wait 1 second
                return;
            }

            try
            {
                bool createNew = false;
                // With initiallyOwned true, the mutex is owned at once only when this call creates
                // it; otherwise WaitOne blocks until the current holder releases it.
                commandLauncherMutex = new Mutex(true, "TvsuCommandLauncher", out createNew);
                if(!createNew)
                {
                    commandLauncherMutex.WaitOne();
                }
            }
            catch (Exception ex)
            {
                ServiceLogger.Instance.Severe("CreateCommandlauncherMutex exception:" + ex.Message);
            }
        }

        private static void ReleaseCommandLauncherMutex()
        {
            try
            {
                if (commandLauncherMutex != null)
                {
                    commandLauncherMutex.ReleaseMutex();
                    // Cleared so that a second release call does nothing.
                    commandLauncherMutex = null;
                }
            }
            catch (Exception ex)
            {
                ServiceLogger.Instance.Severe("ReleaseCommandLauncherMutex exception:" + ex.Message);
            }
        }
	
        private static void WaitForService()
        {
            ServiceController service = null;
            try
            {
                service = new ServiceController("SUService", ".");
                service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 5, 0));
            }
            catch (Exception )
            {
            }
            finally
            {
                if (service != null)
                {
                    service.Close();
                }
            }
        }

		/*****************************************************************
		 * ReadRegValue
		 * ************
		 * <summary>
		 *	Read the value of a registry key
		 * </summary> 
		 */
		private static string ReadRegValue(string valueName)
		{
			string Val = "";
			try
			{
				RegistryKey regKey;
				// Opened read-only under HKLM; a missing key gives the empty string.
				regKey = Registry.LocalMachine.OpenSubKey(subKey);

				if (regKey == null)
				{
					return Val;
				}

				// A missing value makes GetValue return null, so ToString throws and the catch
				// returns the empty string.
				Val = regKey.GetValue(valueName).ToString();
				ServiceLogger.Instance.Info("Reading registry " + valueName);
			}
			catch (Exception e) 
			{
				ServiceLogger.Instance.Severe("Error reading registry key: " + valueName, e);
				return Val;
			}
			return Val;
		}

        //incase of SUService, args = "/u SUService.exe"
        private static int InstallService(string cmd, string args)
        {
            // Runs cmd hidden with args, waits for it to exit and returns its exit code;
            // int.MinValue means it could not be started or an exception occurred.
            int ret = int.MinValue;
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(cmd, args);
				start.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                process.StartInfo = start;
                process.Start();
                // The parameterless WaitForExit blocks until the process ends, after which
                // HasExited is true and the loop stops.
                while( process.HasExited == false)
                {
                    process.WaitForExit();
                }
                ret = process.ExitCode;
                process.Close();
				ServiceLogger.Instance.Info("service install return code:" + ret);
            }
            catch(Exception e)
            {
                ServiceLogger.Instance.Severe("Error installing service", e);
			}
            return ret;
        }

		private static int GetParentProcessID()
		{
			// Looks up the current process in WMI Win32_Process by handle, which is its process
			// ID, and reads ParentProcessId. Returns 0 when no row matches, the value does not
			// parse, or the query throws.
			int currentId = Process.GetCurrentProcess().Id;
			int parentId = 0;
			try
			{
				ManagementObjectSearcher query = new ManagementObjectSearcher("Select * from win32_process where handle=" + currentId);
				if (query != null)
				{
					ManagementObjectCollection processList = query.Get();
					if (processList != null)
					{
						foreach (ManagementObject mo in processList)
						{
							if (mo["ParentProcessId"] != null)
							{
								Int32.TryParse(mo["ParentProcessId"].ToString(), out parentId);
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}

			return parentId;
		}

		private static bool CheckValidityOfInvokee(string[] args)
		{
			// Takes the argument after a case-insensitive "/directory" and joins it with args[1].
			// For example, {"/x", "a.exe", "/directory", "C:\d"} checks C:\d\a.exe; with no
			// /directory, the bare args[1] is checked. The file must exist and pass
			// CheckDigitalSignature.
			string directory = "";
			string filename = "";
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].ToLower() == "/directory")
				{
					directory = args[i + 1];
					break;
				}
			}
			filename = Path.Combine(directory, args[1]);
			return File.Exists(filename) && CheckDigitalSignature(filename);
		}

		private static bool CheckValidityOfInvoker()
		{
				try
				{
					// The parent process must have a file name in listValidAppsInvoker and a valid
					// signature; any exception, such as failing to read the parent's main module,
					// yields false.
					Process proc = Process.GetProcessById(GetParentProcessID());
					if (proc != null)
					{
						string imgName = proc.MainModule.FileName;
		
						string fileName = Path.GetFileName(imgName);

						if (!listValidAppsInvoker.Contains(fileName.ToLower()))
						{
							ServiceLogger.Instance.Severe("Invalid application try to launch TvsuCommandLauncher!:" + fileName);
							return false;
						}

						return CheckDigitalSignature(imgName);
					}
				}
				catch (Exception ex)
				{
					ServiceLogger.Instance.Severe("CheckValidity exception!" + ex.Message);
				}

				return false;
		}


        private static bool CheckDigitalSignature(string img)
        {
			bool retVal = false;
			try {
				// Only TrustStatus.Success counts as valid; every other status is logged and
				// returns false, and an exception from the validator also gives false.
				TrustStatus status = FileValidator.GetTrustStatus(img);
				if (status == TrustStatus.Success)
				{
					retVal = true;
				}
				else
				{
					ServiceLogger.Instance.Severe(img + " digital signature validation failed, trust status is [" + status.ToString() + "]");
				}
			}
			catch (Exception ex)
			{
				ServiceLogger.Instance.Severe("CheckValidity exception!" + ex.Message);
			}

			return retVal;

        }

#endregion

    }
}
