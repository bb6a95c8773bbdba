/*
 * Base for installers that apply an update's package: the constructor stores the update and
 * records whether the process runs elevated, and subclasses supply InstallUpdate. ExtractFiles
 * runs an optional extract command from the update's local folder. It splits the line with
 * GetCmdArgs, checks that the executable exists, runs it, and signals a named global event whether
 * extraction is skipped, succeeds or fails. ExistsInEnvironment looks for a command under every
 * folder listed in any environment variable, and Main probes it with one name.
 */
using System;
using System.Collections.Generic;
using Tvsu.Beans;
using System.IO;
using Tvsu.Engine;
using Tvsu.Util.Log;
using Tvsu.Util;
using System.Threading;
using Log = Telrevex.Util.Log;


namespace Tvsu.GenericPackageInstaller
{
#pragma warning disable 1591
    public abstract class GenericPackageInstaller : IUpdateInstaller
    {
        protected Update update;
        protected TvsuLogger logger = TvsuLogger.Instance;
        protected int progress;
        protected string cmd = "";
        protected string args = "";
        protected bool isAdiminstrator;
        protected bool FILE_NOT_FOUND;

        public GenericPackageInstaller(Update update)
        {
            // Construction marks the first progress stage; ExtractFiles later raises Progress to
            // 50.
            progress = 25;
            if (update == null)
            {
                // A null update is rejected here because later members read update.LocalPath and
                // update.Title without checking.
                throw new NullReferenceException("Null parameter passed to Generic Package Installer Constructor");
            }
            this.update = update;
            logger.Logger.Log(Log.Level.INFO, string.Format("Update Local Directory: {0}", this.update.LocalPath));
            // Elevation is sampled once at construction and kept for subclasses.
            this.isAdiminstrator = Telrevex.Util.EnvironmentUtilities.IsAdministrator;
        }

        public abstract bool InstallUpdate(ref int iReturnCode);

        public int Progress
        {
            get { return progress; }
        }

        public static bool FileExist(String fileName)
        {
            return File.Exists(fileName);
        }

        protected void ExtractFiles(String extractCommand)
        {
            
            progress = 50;
            // A null or empty command means there is nothing to extract: the event is still
            // signalled so a waiting process is released, and no exception is raised.
            if (extractCommand == null || extractCommand.Length == 0)
            {
                logger.Logger.Log(Log.Level.INFO, string.Format("Extract command {0} do not exist", extractCommand));
                SetInstallerExtractedEvent();
                return;
            }
            String args = "";
            String cmd = "";
            try
            {
                GetCmdArgs(extractCommand, ref cmd, ref args);
                // The command is accepted if it exists as given, or relative to the update's local
                // folder; otherwise the FileNotFoundException lands in the catch below.
                if (!FileExist(cmd) && !FileExist(Path.Combine(update.LocalPath, cmd)))
                {
                    logger.Logger.Log(Log.Level.WARNING, string.Format("File {0} not found", cmd));
                    throw new System.IO.FileNotFoundException("File not found");
                }
                WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
                logger.Logger.Log(Log.Level.INFO, string.Format("{0} Extract command was executed sucessfully in {1} update", extractCommand, update.Title));
            }
            catch (Exception ex)
            {
               logger.Logger.Log(Log.Level.ERROR, string.Format("An error ocurred extracting {0} command", extractCommand));
               // The event is set before rethrowing so a process waiting on it is not left blocked
               // when extraction fails.
               SetInstallerExtractedEvent();
               throw;
            }
            SetInstallerExtractedEvent();
        }

        public void SetInstallerExtractedEvent()
        {
            try
            {
                // OpenExisting throws if no process has created this event; that case, like any
                // failure to set it, is only logged.
                EventWaitHandle ExtractSignal = EventWaitHandle.OpenExisting("Global\\InstallerExtracted"); 
                ExtractSignal.Set();
            }
            catch (Exception ex)
            {
                logger.Logger.Log(Log.Level.INFO, "When try to release installer extracted mutex got exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the command from space-separated tokens until the accumulated text ends in a
        /// known executable suffix, so paths containing spaces survive. For example, "C:\Program
        /// Files\x.exe /q" gives cmd "C:\Program Files\x.exe" and args " /q", with the leading
        /// space kept. If no token matches, cmd is the whole line plus a trailing space and args is
        /// null.
        /// </summary>
        static public void GetCmdArgs(String cmdLine, ref String cmd, ref String args)
        {

            // Tokenize the input and join the fragments until they end with a known executable type
            String[] cmdelements = cmdLine.Split(new char[] { ' ' });
            String test = "";
            for (int i = 0; (i < cmdelements.Length); i++)
            {
                test = test + cmdelements[i];
                // Matching is case-insensitive, and a bare msiexec is accepted without an
                // extension.
                if (test.ToLower().EndsWith(".exe") || test.ToLower().EndsWith(".cmd") || test.ToLower().EndsWith(".bat") || test.ToLower().EndsWith(".msi") || test.ToLower().EndsWith(".msu") || test.ToLower().EndsWith("msiexec") || test.ToLower().EndsWith("msiexec.exe"))
                {
                    break;
                }
                else
                {
                    test = test + " ";
                }
            }

            // Trim the length of the command to where the file was found
            cmd = test;
            // If the input is just an executable (without arguments) args will contain nothing...
            if (test.Length >= cmdLine.Length)
            {
                args = null;
            }
            else
            {
                // args is null rather than empty when nothing follows the command.
                args = cmdLine.Substring(test.Length);
            }
        }

        static private bool ExistsInEnvironment(string command)
        {
            bool found = false;
            // collection holds every environment variable's value, not only PATH, so each value is
            // expanded, split on ';' and each piece tried as a folder.
            foreach (string pathstr in collection)
            {
                string[] paths = System.Environment.ExpandEnvironmentVariables(pathstr).Split(new char[] { ';' });// This is the "standard" delimiter in the PATH variable
                // If we have more than one folder in the list, tokenize and evaluate each fragment
                foreach (string path in paths)
                {
                    string searchPath = path + "\\" + command;
                    try
                    {
                        Console.WriteLine("Searching for: " + searchPath);
                        // The name is tried as given, then with .exe and .com appended; the first
                        // hit returns true at once.
                        if (File.Exists(searchPath) || File.Exists(searchPath + ".exe") || File.Exists(searchPath + ".com"))
                        {
                            Console.WriteLine("Command found at: " + searchPath);
                            found = true;
                            return found;
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on one folder is printed and the search moves on to the next.
                        Console.WriteLine("An error ocurred while accesing " + searchPath + ". Error->" + e.Message);
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// Filled once when the class is first used, so later environment changes are not seen by
        /// ExistsInEnvironment.
        /// </summary>
        private static System.Collections.ICollection collection = System.Environment.GetEnvironmentVariables().Values;

        static void Main()
        {
            // Probes a single command name and prints whether it was found.
            string cmd = "RunDll32";
            Console.WriteLine("Exists " + cmd + "? -> " + ExistsInEnvironment(cmd).ToString());
        }
    }

#pragma warning restore 1591
}
