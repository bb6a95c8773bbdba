/*
 * Runs installer commands, shell commands and INF installs by building one switch string, handing
 * it to Executor and returning that run's exit code. Every public entry point funnels into the
 * six-argument CommonExecutor, choosing an InstallationType and optionally hiding the window or
 * passing a reboot type. Int32.MinValue is returned when the directory or command is missing or
 * anything throws. Under a forced reboot, MSU/MSI packages are told not to restart themselves and
 * a pending reboot is flagged instead.
 */
using System;
using System.Runtime.CompilerServices;
using Tvsu.Environment;
using Tvsu.Installer;
using Tvsu.Util.Log;
using Telrevex.XmlPackageProcessor;
using Common;

namespace Tvsu.Engine
{
    public class WindowsServiceInstaller
    {
        private static String tvsuDirectory = EnvironmentManager.InstallDirectory;
        private static TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Each switch constant carries its own surrounding spaces, so values can be concatenated
        /// straight after it.
        /// </summary>
        private const string ACTION_PARAM = " /execute ";
        private const string DIRECTORY_PARAM = " /directory ";
        private const string INSTALL_TYPE_PARAM = " /type ";
        private const string ARGS_PARAM = " /arguments ";
        private const string HIDE_WINDOW = " /hide";

        private enum InstallationType { COMMAND, SHELL, INF, INF_BY_COMPATIBLE_ID, Offer };

        private WindowsServiceInstaller()
        {
        }

        /// <summary>
        /// For a static method, Synchronized locks on the type, so concurrent calls through this
        /// overload run one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type)
        {
            return CommonExecutor(directory, command, arguments, type, false, 0);
        }
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow)
        {
            return CommonExecutor(directory, command, arguments, type, hideWindow, 0);
        }
        /// <summary>
        /// A reboot value of 0 is what the shorter overloads pass when no reboot type is given.
        /// </summary>
        private static int CommonExecutor(string directory, string command, string arguments, InstallationType type, bool hideWindow, RebootType reboot)
        {
            int exitCode = Int32.MinValue;
            try
            {
                if (directory == null || directory == "")
                {
                    logger.Warning("The directory cannot be empty");
                    return exitCode;
                }

                if (command == null || command == "")
                {
                    logger.Warning("The command or inf file cannot be empty");
                    return exitCode;
                }

                // An empty string instead of null lets the IndexOf and Replace calls below run on
                // arguments.
                if (arguments == null)
                {
                    arguments = "";
                }
                logger.Info("I received this info:\nDirectory: " + directory + "\nCommand: " + command
                    + "\nArguments: " + arguments + "\nInstall type: " + type.ToString());
                if (reboot == RebootType.forcereboot)
                {
                    // The extension check ignores case through ToUpper, but the forcerestart match
                    // below is case-sensitive. Example: setup.msu with "/quiet /forcerestart"
                    // becomes "/quiet /norestart", and with just "/quiet" it becomes "/quiet
                    // /norestart ".
                    if (command.ToUpper().IndexOf(".MSU") > -1 || command.ToUpper().IndexOf(".MSI") > -1)
                    {
                        if(arguments.IndexOf("forcerestart") > -1)
						{
                            arguments = arguments.Replace("forcerestart", "norestart");
                        }
						else {
                            arguments += " /norestart ";
						}

                        // The need to reboot is recorded on the ExitWindows flag in place of
                        // letting the package restart.
                        Tvsu.Util.ExitWindows.BNeedReboot = true;
                    }
                }

                // Example: directory C:\pkg, command setup.exe, arguments -s and type COMMAND give
                // " /execute setup.exe /arguments -s /directory C:\pkg /type COMMAND".
                string param = ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM + directory + INSTALL_TYPE_PARAM + type.ToString();
                if (hideWindow)
                {
                    param += HIDE_WINDOW;
                }
                Executor exe = new Executor(param);
                exitCode = exe.Execute();
            }
            catch (Exception ex)
            {

                // Any exception is logged and reported as Int32.MinValue rather than propagated.
                logger.Severe("Error executing command: " + command, ex);
                return exitCode;
            }
            return exitCode;
        }

        /// <summary>
        /// Offer severity selects the Offer installation type; every other severity runs as a plain
        /// COMMAND.
        /// </summary>
        public static int ExecuteCommand(SeverityType severitytype, string directory, string command, string arguments)
        {
            if (SeverityType.Offer == severitytype)
            {
                return CommonExecutor(directory, command, arguments, InstallationType.Offer);
            }
            else
            {
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
            }
        }
        public static int ExecuteCommand(SeverityType severitytype, string directory, string command, string arguments, RebootType reboot)
        {
            if (SeverityType.Offer == severitytype)
            {
                return CommonExecutor(directory, command, arguments, InstallationType.Offer, false, reboot);
            }
            else
            {
                return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
            }
        }

        public static int ExecuteCommand(string directory, string command, string arguments)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND);
        }
        public static int ExecuteCommand(string directory, string command, string arguments, RebootType reboot)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, false, reboot);
        }
        /// <summary>
        /// Same as ExecuteCommand without a reboot type, but appends the /hide switch.
        /// </summary>
        public static int ExecuteHideCommand(string directory, string command, string arguments)
        {
            return CommonExecutor(directory, command, arguments, InstallationType.COMMAND, true);
        }

        public static int ExecuteShell(string directory, string command, string arguments)
        {
            int exitCode = Int32.MinValue;
            try
            {
                exitCode = CommonExecutor(directory, command, arguments, InstallationType.SHELL);
            }
            catch (Exception ex)
            {
                logger.Warning("Error extracting the executable file name", ex);
            }
            return exitCode;
        }

        /// <summary>
        /// The hardware ID is sent in the /arguments slot, as in ExecuteInfByCompatibleID.
        /// </summary>
        public static int ExecuteInf(string directory, string infFile, string hardwareId)
        {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF);
        }

        public static int ExecuteInfByCompatibleID(string directory, string infFile, string hardwareId)
        {
            return CommonExecutor(directory, infFile, hardwareId, InstallationType.INF_BY_COMPATIBLE_ID);
        }

        /// <summary>
        /// Runs a fixed command as a SHELL install from the current directory.
        /// </summary>
        public static void Main()
        {
            ExecuteShell(".", @"\calc.exe", "");
        }
    }

}
