using System;
using System.IO;

using Tvsu.Environment;
using Tvsu.Util.Log;

namespace Tvsu.Egather
{
    #region Egather Clase to Execute Egather
    /// <summary>
    /// Class that executes egather with its corresponding parameters
    /// </summary>
    public class EgatherExecutor
    {
        /// <summary>
        /// Egather Exe
        /// </summary>
        private const string EGATHERFILE = "ia.exe";
        /// <summary>
        /// Egather xml name for complete and medium info
        /// </summary>
        private const string EGATHERFILECOMPLETE = "sysreco";
        /// <summary>
        /// Egather xml name for minimal info
        /// </summary>
        private const string EGATHERFILEMIN = "sysrecomin";
        /// <summary>
        /// /execute param to execxtute args
        /// </summary>
        private const string ACTION_PARAM = " /execute ";
       /// <summary>
       /// /directory param
       /// </summary>
       private const string DIRECTORY_PARAM = " /directory ";
       /// <summary>
       /// /type param
       /// </summary>
       private const string INSTALL_TYPE_PARAM = " /type COMMAND";
       /// <summary>
       /// /arguments param
       /// </summary>
       private const string ARGS_PARAM = " /arguments ";
       /// <summary>
       /// /timeout param
       /// </summary>
       private const string TIMEOUT = " /timeout 300000";
            
       /// <summary>
       /// Executes egather as a windows service
       /// </summary>
       /// <param name="directory"></param>
       /// <param name="command"></param>
       /// <param name="arguments"></param>
       /// <returns></returns>
       private int RunAsWindowsService(string directory, string command, string arguments
       )
        {
            // retVal's initial 9 is always overwritten by Execute's result. Any exception returns
            // -1 instead, which ExecuteEgather maps to EgatherRuntimeException.
            int retVal = 9;
            try
            {
                // Each constant carries its own leading space, so plain concatenation keeps the
                // switches apart. With command C, args A and directory D this gives " /execute C
                // /arguments A /directory D /type COMMAND /timeout 300000". The arguments string
                // is inserted as it stands.
                Tvsu.Installer.Executor ex = new  Tvsu.Installer.Executor(ACTION_PARAM + command + ARGS_PARAM + arguments + DIRECTORY_PARAM +
                    directory + INSTALL_TYPE_PARAM + TIMEOUT);
                retVal = ex.Execute();
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Error executing command.",e);
                // -1 is the code ExecuteEgather treats as failure to start the program.
                return -1;
            }
            return retVal;

       }
        /// <summary>
        /// Sets directories for Egather
        /// </summary>
        private static string tvsuDirectory = EnvironmentManager.InstallDirectory;
        /// <summary>
        /// GEts the Install Directory
        /// </summary>
        private static string installDirectory = EnvironmentManager.InstallDirectory;
        /// <summary>
        /// Getss the Path fro Egather
        /// </summary>
        private static string egatherPath = installDirectory + @"egather\";
        /// <summary>
        /// Arguments for Complete Inventory
        /// </summary>
        private static string egatherCompleteArgs = "-filename\"" + egatherPath +
            @"sysreco"+"\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS "+
            "SMBIOS_INFORMATION Firmware_Information Installed_Software SMBIOS_INFORMATION "+
            "DEVICE_DRIVERS_AND_SERVICES DEVICE_MANAGER_SETTINGS "+
            "-p device_manager enable_hardwareid";
        /// <summary>
        /// Arguments for Medium Inventory
        /// </summary>
        private static string egatherMediumArgs = "-filename\"" + egatherPath + 
            @"sysreco" + "\" -silent -local -section SYSTEM_SUMMARY REGIONAL_SETTINGS " +
            "SMBIOS_INFORMATION Firmware_Information Installed_Software SMBIOS_INFORMATION " +
            "DEVICE_DRIVERS_AND_SERVICES "+
            "-p device_manager enable_hardwareid";
        /// <summary>
        /// Arguments for Minimal Inventory
        /// </summary>
        private static string egatherMinimalArgs = "-filename\"" + egatherPath +
            @"sysrecomin" + "\" -probes REGIONAL_SETTINGS GATHERER_INFORMATION SYSTEM_SUMMARY -local"; 
        /// <summary>
        /// tvsu logger instance
        /// </summary>
        private Tvsu.Util.Log.TvsuLogger tvsuLogger = Tvsu.Util.Log.TvsuLogger.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        public EgatherExecutor()
        {

        }

        /// <summary>
        /// Executes complete eGather
        /// </summary>
        /// <returns>Parsed file object</returns>
        private EgatherParser ExecuteEgather(string fileOutput, string args)
        {
            // The initial 9 is overwritten by RunAsWindowsService before it is read.
            int retValue = 9;
            try
            {
                // Waits for the first running process whose name compares equal to "IA", at most 2
                // * 60 * 1000 = 120000 ms. The loop stops after that one match. If the process is
                // still running after the wait, the run goes ahead anyway.
                foreach (System.Diagnostics.Process item in System.Diagnostics.Process.GetProcesses())
                {
                    if (Telrevex.Util.StringUtilities.Compare(item.ProcessName, "IA", true))
                    {
                        item.WaitForExit(2 * 60 * 1000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
				// Failure to list or wait on processes is only logged, and the run still goes
				// ahead.
				tvsuLogger.Severe( "An error occurred while checking if IA is running.");
            }
            // egatherPath is InstallDirectory + "egather\" with no separator added, so
            // InstallDirectory must end with one; "C:\X\" gives "C:\X\egather\". Static
            // initializers run in textual order, so installDirectory must stay declared above
            // egatherPath.
            retValue = RunAsWindowsService(egatherPath, EGATHERFILE, args);
            tvsuLogger.Info("RC eGatherer: " + retValue.ToString());

            // Only 0 reaches the parser. 1 throws EgatherIOException, -1 throws
            // EgatherRuntimeException, and every other code throws EgatherGeneralException with
            // the code in its message.
            if (retValue != 0)
            {
                if (retValue == 1)
                {
                    tvsuLogger.Severe( "Failed to open or write the output file -> " + args);
                    throw new Exceptions.EgatherIOException(@"Failed to open or write the output file");
                }
                if (retValue == -1)
                {
                    tvsuLogger.Severe( "Failed to execute TVIA program.");
                    throw new Exceptions.EgatherRuntimeException(@"Failed to execute TVIA program");

                }
                // Else general
                tvsuLogger.Severe( "Internal error " + retValue.ToString() + ", program abort.");
                throw new Exceptions.EgatherGeneralException(@"internal error " + retValue.ToString() + ", program abort()");
            }
			
            
            // fileOutput must name the file given by -filename in args, or the parser reads a
            // different file.
            return new EgatherParser(fileOutput);
        }
        /// <summary>
        /// Executes Egather using complete parameters to get the inventory
        /// </summary>
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherGeneralException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherIOException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherRuntimeException" />
        /// <returns>EgatherParser instance</returns>
        public EgatherParser ExecuteEgatherComplete()
        {
            // Output is egatherPath + "sysreco.XML", matching the -filename in
            // egatherCompleteArgs.
            return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE +".XML", egatherCompleteArgs);
        }
        /// <summary>
        /// Execures Egather using medium parameters to get the inventory
        /// </summary>
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherGeneralException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherIOException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherRuntimeException" />
        /// <returns>EgatherParser instance</returns>
        public EgatherParser ExecuteEgatherMedium()
        {
            return ExecuteEgather(egatherPath + EGATHERFILECOMPLETE + ".XML", egatherCompleteArgs);
        }
        /// <summary>
        /// Executes Egather using minimal parameters to get the inventory
        /// </summary>
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherGeneralException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherIOException" />
        /// <exception cref="Tvsu.Egather.Exceptions.EgatherRuntimeException" />
        /// <returns>EgatherParser instance</returns>
        public EgatherParser ExecuteEgatherMinimal()
        {
            // Output is egatherPath + "sysrecomin.XML", matching the -filename in
            // egatherMinimalArgs.
            return ExecuteEgather(egatherPath + EGATHERFILEMIN + ".XML", egatherMinimalArgs);
        }

    }
    #endregion
}
