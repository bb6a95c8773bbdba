/*
 * Runs the installation stage for a batch of chosen updates. PreProcess copies the session's
 * requested updates, orders them, records a NotInstalled history entry for each and marks them
 * pending. Start marks updates whose installer files are missing or fail the CRC check as
 * download-failed, defers the deferred list and installs the rest one by one. PostProcess
 * re-detects updates whose status is still PICK_LIST and writes the original request plus the
 * deferred list back to the session response. The three calls share the InstallUpdates,
 * DeferredUpdates and tempUpds fields, so PreProcess must run before Start, and Start before
 * PostProcess. For forced-reboot or shutdown packages the loop writes a Run registry value so the
 * program resumes with CONTINUEINSTALL after a restart.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Environment;
using Tvsu.GenericPackageInstaller;
using Tvsu.Sdk.Event;
using Tvsu.Util;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.FileDownloader;
using Telrevex.XmlHelp;
using Telrevex.XmlPackageProcessor;
using Tvsu.Util.Log;
using Tvsu.UpdateHistory;

using Tvsu.Gur;
using Tvsu.Egather;
using Tvsu.UNC_Authenticator;
using Tvsu.ETW;


namespace Tvsu.Engine.Process
{
    /*
     * This object is in charge of Package installation.
     * Requires the UpdateList filled.
     * Change Packages Status to PENDING_INSTALL.
     * 
     * Input Values :
     * UpdateList : All Packages chosen to install.
     * 
     * Output Values :
     * UpdatesList : All Packages that cannot be installed and have been changed TO DOWNLOAD_FAILED status
     *               and Packages with INSTALL_SUCCESSFUL and INSTALL_FAILED with its updated history.
     */
    public class PackageInstallerProcess : AbstractProcess
    {
        /// <summary>
        /// Fixed names reported in every progress event and through GroupProcessName and
        /// processName.
        /// </summary>
        private readonly String groupProcessName = "InstallerGroup";
        private readonly String ProcessName = "PackageInstallerProcess";

        /// <summary>
        /// Progress points earned by setup steps. PreProcess adds 2 three times, Start adds 2 and
        /// InstallNewUpdates adds 2, so it reaches 10 once installing begins; the progress getter
        /// adds the per-update share on top.
        /// </summary>
        private int progressBeforeInstalling = 0;
        /// <summary>
        /// Set by Cancel and checked only at the top of each install loop iteration, so an
        /// installer that is already running is not interrupted; that update and all later ones are
        /// then marked failed.
        /// </summary>
        private bool CANCELED;

        /// <summary>
        /// InstallUpdates is the ordered working list built in PreProcess. It stays null when the
        /// session has no UpdateRequest, and then Start installs nothing. DeferredUpdates likewise
        /// stays null without session DeferredUpdates. totalInstall counts only the non-hidden
        /// updates reached so far, including the one currently running.
        /// </summary>
        ArrayList InstallUpdates = null;
        ArrayList DeferredUpdates = null;
        int totalInstall = 0;
        private DataBase database;
        private UpdateTaskListDataBase updatetasklistdatabase;
        private string currentUpdateName;
        private const bool FILE_DO_NOT_EXIST = false;
        /// <summary>
        /// Installer of the update being run, read by the progress getter. The install loop's
        /// finally block resets it to null, so progress then falls back to the share of updates
        /// already reached.
        /// </summary>
        private Tvsu.GenericPackageInstaller.GenericPackageInstaller currentInstaller = null;
        /// <summary>
        /// tempUpds keeps the request in its original, unsorted order for PostProcess and the
        /// session response. currentInstallIndex is the loop index of a forced-reboot package;
        /// SaveStatus marks the updates after it.
        /// </summary>
        private Update[] tempUpds;
        private int currentInstallIndex = 0;
        /// <summary>
        /// Scratch dictionaries, cleared and refilled before each write to the service XML file in
        /// BEServiceMode.
        /// </summary>
        private Dictionary<string, string> progressList = new Dictionary<string, string>();
        private Dictionary<string, string> propertyList = new Dictionary<string, string>();

        private Tvsu.Util.Log.TvsuLogger logger = TvsuLogger.Instance;

        static readonly string RUN_ONCE = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";
        static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
        /// <summary>
        /// Tail of the Run value. The caller prefixes a quote and the install directory, and this
        /// text supplies the closing quote after the executable name, followed by the resume
        /// arguments; the second form also passes -exporttowmi.
        /// </summary>
        static readonly string TVSU = "Tvsu.exe\" CONTINUEINSTALL SHOWGUI";        
        static readonly string TVSU_EXPORT_TO_WMI = "Tvsu.exe\" CONTINUEINSTALL SHOWGUI -exporttowmi";
        
        /// <summary>
        /// Return actual progress of PackageInstallerProcess.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                // Builds a fresh event on each read, so callers get a snapshot rather than a live
                // object.
                InstallProcessEvent myEvent = new InstallProcessEvent();
                myEvent.CurrentDescriptionInstalling = currentUpdateName;
                //We do not have to count packages to install that are hidden.
                myEvent.CurrentUpdateInstalled = totalInstall;
                // The total counts only non-hidden updates, matching totalInstall, which is also
                // incremented only for shown ones.
                myEvent.TotalUpdatesToInstall = CountUpdateToShow(InstallUpdates);                
                myEvent.ProcessName = ProcessName;
                myEvent.GroupProcessName = groupProcessName;

                int currentInstallerProgress = currentInstaller == null ? 0 : currentInstaller.Progress;
                if (InstallUpdates != null && InstallUpdates.Count > 0)
                {
                    // Each update's slot is scaled against the full list count. Example: 4
                    // updates, totalInstall 2 and an installer reporting 50 give 50/4 = 12 with
                    // integer division, plus (int)(1 * 80.0 / 4) = 20, so 32. Adding
                    // progressBeforeInstalling, which is 10 while installing, gives 42. Only
                    // totalInstall - 1 is used because the current update is still running.
                    int temp = currentInstallerProgress / InstallUpdates.Count + (totalInstall == 0 ? 0 : (int)((totalInstall - 1) * (80.0) / InstallUpdates.Count));
                    myEvent.Progress = temp + progressBeforeInstalling;
                }
                else
                {
                     // With no list, or an empty one, only the setup steps count.
                     myEvent.Progress = progressBeforeInstalling;

                }
                System.Console.WriteLine("+++++++++++++++++++++Progress: " + myEvent.Progress.ToString());
                return myEvent;
            }
        }

        /// <summary>
        /// The group process name.
        /// </summary>
        public override String GroupProcessName
        {
            get { return groupProcessName; }
        }

        /// <summary>
        /// The process name.
        /// </summary>
        public override String processName
        {
            get { return ProcessName; }
        }

        /// <summary>
        /// Preparing the Updates List to install.
        /// </summary>
        public override void PreProcess()
        {
            // Both databases are singletons. The task list is switched to the installing stage
            // before any package status changes.
            database = DataBase.Instance;
            updatetasklistdatabase = UpdateTaskListDataBase.Instance;
            updatetasklistdatabase.SetUpdateTaskStage(UpdateTaskStage.installing);

            //Listo los paquetes a instalar.
            progressBeforeInstalling += 2;
            // Without an UpdateRequest, InstallUpdates and tempUpds stay null, and PostProcess
            // later leaves the session response untouched.
            if (session.UpdateRequest != null)
            {
                InstallUpdates = new ArrayList(session.UpdateRequest);
                // Captured before reordering, so PostProcess and the response keep the caller's
                // order while the install loop uses the sorted one.
                tempUpds = InstallUpdates.ToArray(typeof(Update)) as Update[];
                // Two ordering passes. OrderOfInstallProcessor produces the base order, then
                // OrderPackage may move one shutdown-severity package so that it sits just before
                // the first forced-reboot package or at the end.
                Update[] ups = new OrderOfInstallProcessor().ProcessUpdates(InstallUpdates.ToArray(typeof(Update)) as Update[]);
                OrderPackage(ref ups);
                InstallUpdates = new ArrayList(ups);

                UpdateHistoryManager updateManager = new UpdateHistoryManager();
                foreach (Update iupd in InstallUpdates)
                {
                    // Every requested update starts with a NotInstalled history entry. Later steps
                    // add to it as each update succeeds, fails or is cancelled.
                    updateManager.SaveUpdateHistory(iupd, "NotInstalled", "");

                }
            }
            else
            {
                logger.Logger.Log(Level.INFO, "No updates to install");
            }
            progressBeforeInstalling += 2;

            if (session.DeferredUpdates != null)
                DeferredUpdates = new ArrayList(session.DeferredUpdates) ;
            else
                logger.Logger.Log(Level.INFO, "No updates to defer" );

            // Runs after both lists are set. It walks only InstallUpdates and persists failed or
            // pending states before Start checks the downloads.
            ChangePendingStatus();
            progressBeforeInstalling += 2;
        }

        /// <summary>
        /// Checks the picked updates that are already installed and fills the response.
        /// </summary>
        public override void PostProcess()
        {
            // Collects the response: the original request followed by the deferred updates.
            ArrayList temp = new ArrayList();
            if (tempUpds!=null)
            {
                if (tempUpds.Length != 0)
                {
                    foreach (Update up in tempUpds)
                    {
                        UpdateHistoryManager updateManager = new UpdateHistoryManager();
                        // Only updates whose in-memory status is still PICK_LIST are re-checked;
                        // their detection rule decides whether the package is already present on
                        // the machine.
                        if (up.Status == UpdateStatus.PICK_LIST)
                        {
                            // When detection finds the package, the update is recorded like a
                            // successful install. That covers status, install date, history,
                            // optional WMI export, a metric with "false" in the executed field,
                            // removal from the critical list, folder cleanup and task status
                            // installed.
                            if (GUR2.CreateGur(up).EvaluateDetectInstall())
                            {
                                up.Status = UpdateStatus.INSTALL_SUCCESSFUL;
                                up.InstallDate = DateTime.Now.Ticks;
                                database.ChangeStatus(up, UpdateStatus.INSTALL_SUCCESSFUL);
                                database.ChangeInstallDate(up);
                                updateManager.SaveUpdateHistory(up, "InstallSuccess", "");
                                if (EnvironmentManager.ExportToWmi)
                                    updateManager.ExportUpdateHistoryToWmi();

                                ArrayList arrFiles = new ArrayList();
                                FillArrayList(arrFiles, up);

                                // A user name containing the given substring is reported as
                                // "user", any other as "admin".
                                string user = (System.Environment.UserName.Contains("evritra_tmp_")) ? "user" : "admin";
                                // Version text is "detected,package", with "none" for an empty
                                // detected version. For example, an empty detected version and
                                // package version 1.2 give "none,1.2".
                                string oldVersion = up.GetDetectVersion();
                                string version = string.Empty == oldVersion ? "none" : oldVersion;
                                version = version + "," + up.Package.Version;
                                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, up.Id, up.Title, EnumName.Of(up.Package.Severity.Type), "success", up.RepositoryType.ToString(), version, user, "false", "");

                                if (up.Package.Severity.Type == SeverityType.CRITICAL)
                                {
                                    UpdateXML(up.Title);
                                }

                                logger.Logger.Log(Level.INFO, string.Format("upd {0} was installed successfully", up.Title));
                                CleanFolder(up.LocalPath, arrFiles);
                                updatetasklistdatabase.ChangeUpdateTaskStatus(up.Package.Id, UpdateTaskStatus.installed); 
                            }
                            else
                            {
                                // Only the in-memory status changes here; the database is not
                                // updated in this case.
                                up.Status = UpdateStatus.INSTALL_FAILED;
                            }
                        }
                    }		
                    temp.AddRange(tempUpds);
                }			
                // Deferred updates are appended even when tempUpds is empty, but the response is
                // written only when tempUpds is not null.
                if (DeferredUpdates != null)
                {
                    temp.AddRange(DeferredUpdates);
                }
                session.UpdateResponse = temp;
            }
        }

        /// <summary>
        /// Checks the download of the updates and installs them.
        /// </summary>
        public override void Start()
        {
            // Order matters here. The download checks run first, so both ChangeDeferredStatus and
            // the install loop see DOWNLOAD_FAILED statuses and skip those updates.
            progressBeforeInstalling += 2;
            ChangeDownloadFailedUpdates(InstallUpdates);
            ChangeDownloadFailedUpdates(DeferredUpdates);
            if (DeferredUpdates != null)
                ChangeDeferredStatus();
            if (InstallUpdates != null)
                InstallNewUpdates();
        }

        /// <summary>
        /// Moves at most one update: the first whose severity is ON_EXIT_WINDOW_SHUTDOWN. The array
        /// is left unchanged if there is none, if it is already last, or if the first FORCE or
        /// SHUTDOWN reboot package comes right after it. Because the scan runs from the end toward
        /// index 0, both indexes end at the lowest matching position, and a missing reboot package
        /// leaves Process_of_force at 0.
        /// </summary>
        private void OrderPackage(ref Update[] upds)
        {
            try
            {
                int Process_of_shut = 0;
                int Process_of_force = 0;
                bool isShowDeskTop = false;
                Update[] upsTemp = new Tvsu.Beans.Update[upds.Length];
                for (int i = (upds.Length - 1); i >= 0; i--)
                {
                    if (SeverityType.ON_EXIT_WINDOW_SHUTDOWN == upds[i].Package.Severity.Type)
                    {
                        Process_of_shut = i;
                        isShowDeskTop = true;
                    }
                    if (upds[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.FORCE ||
                        upds[i].Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN)
                    {
                        Process_of_force = i;
                    }
                }
                if (Process_of_force == (Process_of_shut + 1) ||
                    Process_of_shut == (upds.Length - 1) ||
                    !isShowDeskTop)
                {
                    return;
                }
                // Shutdown package at index 0: everything shifts left by one and it goes last, so
                // [S,A,B] becomes [A,B,S].
                if (Process_of_shut == 0)
                {
                    System.Array.Copy(upds, 1, upsTemp, 0, upds.Length - 1);
                    upsTemp[upds.Length - 1] = upds[0];
                }
                else
                {
                    // With Process_of_force at 0, the shutdown package is taken from its place and
                    // appended last, so [A,S,B,C] with S at 1 becomes [A,B,C,S].
                    if (Process_of_force == 0)
                    {
                        System.Array.Copy(upds, 0, upsTemp, 0, Process_of_shut);
                        System.Array.Copy(upds, Process_of_shut + 1, upsTemp, Process_of_shut, upds.Length - Process_of_shut - 1);
                        upsTemp[upds.Length - 1] = upds[Process_of_shut];
                    }
                    else
                    {
                        // Otherwise it is moved to sit just before the forced-reboot package. For
                        // [A,S,B,F,C] with S at 1 and F at 3, A is copied to 0, B to 1, F and C
                        // stay at 3 and 4, and S lands at 2, giving [A,B,S,F,C].
                        System.Array.Copy(upds, 0, upsTemp, 0, Process_of_shut);
                        System.Array.Copy(upds, Process_of_shut + 1, upsTemp, Process_of_shut, Process_of_force - Process_of_shut - 1);
                        System.Array.Copy(upds, Process_of_force, upsTemp, Process_of_force, upds.Length - Process_of_force);
                        upsTemp[Process_of_force - 1] = upds[Process_of_shut];
                    }
                }
                // The ref array is replaced only after all copies succeed. Any exception is
                // swallowed and leaves the caller's order as it was.
                upds = upsTemp;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Change all updates that are not preloaded to Download failed 
        /// when the installer file does not exist or its CRC does not match.
        /// </summary>
        /// <param name="list">Update list to be checked.</param>
        private void ChangeDownloadFailedUpdates(ArrayList list)
        {
            // Null lists are ignored, since Start passes DeferredUpdates, which may be null.
            if (list != null)
            {
                foreach (Update up in list)
                {
                    // PRELOAD updates are skipped, matching the install loop, which runs them from
                    // ServerURL instead of LocalPath.
                    if (up.RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        foreach (FileToDownloadBean fi in up.GetInstallerFiles())
                        {
                            // The first installer file that is missing or fails the CRC check
                            // fails the whole update. The break after it means each update gets at
                            // most one DownloadFailed history entry, whose message tells which
                            // check failed.
                            if ((!File.Exists(fi.LocalPath)) || (!StringUtil.CheckFileCRC(fi.LocalPath, fi.CRC)))
                            {
                                up.Status = UpdateStatus.DOWNLOAD_FAILED;
                                up.InstallDate = DateTime.Now.Ticks;
                                database.ChangeStatus(up, UpdateStatus.DOWNLOAD_FAILED);

                                string msg;
                                if (!File.Exists(fi.LocalPath))
                                    msg = "InstallerFileNotExist";
                                else
                                    msg = "InsatllerFileCrcNotMatch";
                                UpdateHistoryManager updateManager = new UpdateHistoryManager();
                                updateManager.SaveUpdateHistory(up, "DownloadFailed", msg);
                                logger.Logger.Log(Level.INFO, string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", up.Title, up.LocalPath));
                                break; //updates download failed.
                            }
                        }
                    }
                }
            }

        }

        public override void Cancel()
        {
            // Only raises the flag; the install loop acts on it before the next update.
            CANCELED = true;
        }

        /// <summary>
        /// Called just before a FORCE or SHUTDOWN reboot package runs. Each later update that is
        /// not download-failed, already successful or cancelled is set to INSTALL_AFTER_REBOOT in
        /// the database, leaving it for the run started by the Run value. Example: with 5 updates
        /// and the reboot package at index 1, indexes 2 to 4 are examined.
        /// </summary>
        private void SaveStatus()
        {
            logger.Info("Saving status of the updates for the reboot");
            DataBase database = DataBase.Instance;
            for (int i = currentInstallIndex + 1; i < InstallUpdates.Count; i++)
            {
                Update updateToInstall = (Update)InstallUpdates[i];
                if ((updateToInstall.Status != UpdateStatus.DOWNLOAD_FAILED)
                    && (updateToInstall.Status != UpdateStatus.INSTALL_SUCCESSFUL)
                    && (updateToInstall.Status != UpdateStatus.CANCELED)
                    )
                {
                    database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_AFTER_REBOOT);
                }
            }
        }

        /// <summary>
        /// Registers the program under the HKLM Run key with CONTINUEINSTALL SHOWGUI, adding
        /// -exporttowmi when WMI export is on, so it starts again at the next logon. On Windows 8
        /// it also copies ShowDesktop.scf from the install directory into the all-users Startup
        /// folder if it is not already there; copy errors are ignored.
        /// </summary>
        private void WriteInRegistry()
        {
            // set current directory as its home to avoid error for getting working directory when TVSU and PnP are located on a network shared folder
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            logger.Info("Writing in the registry the key necessary for start ConinueAfterReboot module");
            
            if(EnvironmentManager.ExportToWmi)
                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", CONTINUE_AFTER_REBOOT, "\"" + EnvironmentManager.InstallDirectory + TVSU_EXPORT_TO_WMI);
            else
                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", CONTINUE_AFTER_REBOOT, "\"" + EnvironmentManager.InstallDirectory + TVSU);  
            if (Tools.IsWin8())
            {
                string startupDesktopScfPath = System.IO.Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup\ShowDesktop.scf");
                if (!File.Exists(startupDesktopScfPath))
                {
                    try
                    {
                        DiskUtilities.CopyFile(EnvironmentManager.InstallDirectory + @"\ShowDesktop.scf", startupDesktopScfPath, false);
                    }
                    catch (System.Exception e)
                    { }
                }
            }
        }
        /// <summary>
        /// Reverses WriteInRegistry: it deletes the ContinueAfterReboot Run value and removes
        /// ShowDesktop.scf from the Startup folder, ignoring delete errors. It is called after a
        /// failed, cancelled or coreq-failed install, so a resume value written for an earlier
        /// update in the batch is removed as well.
        /// </summary>
        private void CleanRegistry()
        {
            string startupDesktopScfPath = System.IO.Path.Combine(
    System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Windows\Start Menu\Programs\Startup\ShowDesktop.scf");
            // set current directory as its home to avoid error for getting working directory when TVSU and PnP are located on a network shared folder
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
            logger.Info("Cleaning the registry");
            RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", CONTINUE_AFTER_REBOOT, false);

            if (File.Exists(startupDesktopScfPath))
            {
                try
                {
                    DiskUtilities.DeleteFileLongPath(startupDesktopScfPath);
                }
                catch (System.Exception e)
                { }
            }
        }

        /// <summary>
        /// Updates already INSTALL_FAILED in memory get that status, the current time and an
        /// InstallFailed history entry persisted. All others except DECLINED and DEFERRED become
        /// INSTALL_PENDING in the database and pendinginstall in the task list. The in-memory
        /// Status is not changed by this method.
        /// </summary>
        private void ChangePendingStatus()
        {
            if (InstallUpdates != null)
            {
                foreach (Update up in InstallUpdates)
                {
                    if (up.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        database.ChangeStatus(up, UpdateStatus.INSTALL_FAILED);
                        up.InstallDate = DateTime.Now.Ticks;
                        database.ChangeInstallDate(up);
                        UpdateHistoryManager updateManager = new UpdateHistoryManager();
                        updateManager.SaveUpdateHistory(up, "InstallFailed", "");
                     }
                    // Add the condition that won't change status when an update status is DECLINED or DEFERRED
                    else if ((up.Status != UpdateStatus.DECLINED) && (up.Status != UpdateStatus.DEFERRED))
                    {
                        database.ChangeStatus(up, UpdateStatus.INSTALL_PENDING);                        
                        updatetasklistdatabase.ChangeUpdateTaskStatus(up.Package.Id, UpdateTaskStatus.pendinginstall);
                    }

                }
            }
        }
        /// <summary>
        /// Skips null entries, download-failed ones and any update whose coreq chain contains a
        /// failed update. The rest get a deferred date and the DEFERRED status, both in memory and
        /// in the database. Must run after ChangeDownloadFailedUpdates so that those statuses are
        /// visible.
        /// </summary>
        private void ChangeDeferredStatus()
        {
            foreach (Update up in DeferredUpdates)
            {
                if (up != null && up.Status != UpdateStatus.DOWNLOAD_FAILED)
                {
                    if (!(up.Detector != null && CoreqInstallFailed(up.Detector.CoreqUpdates)))
                    {
                        up.DeferredDate = DateTime.Now.Ticks;
                        up.Status = UpdateStatus.DEFERRED;
                        database.ChangeStatus(up, UpdateStatus.DEFERRED);
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the update's dependency rules against freshly reloaded Egather data. The
        /// working directory is set to the update's folder so that relative file references in its
        /// descriptor resolve. Returns true only when evaluation succeeds; a false result or any
        /// exception yields false, and the finally block restores the previous working directory.
        /// </summary>
        private bool CheckDependencies(Update update)
        {
            String temp = System.Environment.CurrentDirectory;
            try
            {
                // set current directory as the update's home to avoid error for getting script file path
                // When there's some inner xml file referred in gur file, we have to change the current directory to the file's location in order to
                // get via getcurrentdirectory
                System.Environment.CurrentDirectory = update.LocalPath;
                EgatherManager.InvalidateEgather();
                GUR2 gur2 = new GUR2();
                gur2.SetXmlDescriptor(update);
                gur2.EGatherParser = EgatherManager.Egather;
                bool result = gur2.EvaluateDependencies(false);
                if (result)
                {
                    logger.Logger.Log(Level.INFO, "Update " + update.Id + " is applicable.");
                    return true;
                }
            }
            catch (System.Exception e)
            {
                logger.Logger.Log(Level.INFO, "Update " + update.Id + " is NOT applicable. Error->" + e.Message);
                return false;
            }
            finally
            {
                System.Environment.CurrentDirectory = temp;
            }
            return false;
        }

        /// <summary>
        /// Starts the coreq walk with an empty visited list.
        /// </summary>
        private bool CoreqInstallFailed(Update[] up)
        {
            return CoreqInstallFailed(up, new ArrayList());
        }

        /// <summary>
        /// Depth-first walk over the coreq graph. Each reached update is tested first, and the walk
        /// returns true at the first DOWNLOAD_FAILED or INSTALL_FAILED one. An update's own coreqs
        /// are walked only the first time it is met, which stops cycles such as A needing B and B
        /// needing A from recursing forever.
        /// </summary>
        private bool CoreqInstallFailed(Update[] up, ArrayList visited)
        {
            bool result = false;
            if (up != null)
                foreach (Update upd in up)
                {
                    if (upd.Status == UpdateStatus.DOWNLOAD_FAILED || upd.Status == UpdateStatus.INSTALL_FAILED)
                        return true;
                    else if (upd.Detector.CoreqUpdates != null && !visited.Contains(upd))
                    {
                        visited.Add(upd);
                        result = CoreqInstallFailed(upd.Detector.CoreqUpdates, visited);
                        if (result)
                            return true;
                    }
                }
            return result;
        }
        /// <summary>
        /// Same walk as CoreqInstallFailed, but looks for a coreq whose reboot type is
        /// SESSION_LOGOFF; the visited list again bounds recursion on cyclic coreq chains.
        /// </summary>
        private bool CoreqHasRebootDelayed(Update[] up)
        {
            return CoreqHasRebootDelayed(up, new ArrayList());
        }

        private bool CoreqHasRebootDelayed(Update[] up, ArrayList visited)
        {
            bool result = false;
            if (up != null)
                foreach (Update upd in up)
                {
                    if (upd.Package.Reboot != null && upd.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SESSION_LOGOFF)
                        return true;
                    else if (upd.Detector.CoreqUpdates != null && !visited.Contains(upd))
                    {
                        visited.Add(upd);
                        result = CoreqHasRebootDelayed(upd.Detector.CoreqUpdates, visited);
                        if (result)
                            return true;
                    }
                }
            return result;
        }

        /// <summary>
        /// Install the updates of the list to install.
        /// </summary>
        private void InstallNewUpdates()
        {

            // Reset so that the progress getter counts shown updates from 1 for this pass.
            totalInstall = 0;
            progressBeforeInstalling += 2;
            UpdateHistoryManager updateManager = new UpdateHistoryManager();
            string user = (System.Environment.UserName.Contains("evritra_tmp_")) ? "user" : "admin";
            // Processes InstallUpdates in order. Each update is skipped because it already failed,
            // stops the loop on cancel, is failed or delayed by its coreqs, or is installed. A
            // successful FORCE or SHUTDOWN package also ends the loop, so the rest wait for the
            // resumed run.
            for (int i = 0; i < InstallUpdates.Count; i++)
            {
                Update up = (Update)InstallUpdates[i];
                if (up != null)
                {
                    // fix bug for install failed package which is previously processed by PackageDownloaderProcess.
                    if (up.Status == UpdateStatus.DOWNLOAD_FAILED ||
                        up.Status == UpdateStatus.INSTALL_FAILED)
                    {
                        if (EnvironmentManager.BEServiceMode)
                        {
                            propertyList.Clear();
                            propertyList.Add("result", "INSTALL_FAIL");
                            XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                            progressList.Clear();
                            progressList.Add("Progress", progress.ToString());
                            XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "DownloadAndInstall", "InstallResult", "Progress", null, progressList, null);
                        }
                        continue;
                    }
                }
                if (EnvironmentManager.BEServiceMode)
                {
                    propertyList.Clear();
                    propertyList.Add("result", "INSTALLing");
                    if (up != null)
                    {
                        XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                    }
                }

                // Cancel is honoured here, before the next installer starts. This update and every
                // remaining one get INSTALL_FAILED with a date, task status installfailed, a
                // NotInstalled history entry and a canceled metric, then the loop ends. The
                // service file records the failure only for the update at which the cancel was
                // seen.
                if (CANCELED)
                {
                    logger.Logger.Log(Level.INFO, "Canceling the intallation process ...");
                    for (; i < InstallUpdates.Count; i++)
                    {
                        Update updCanceled = InstallUpdates[i] as Update;
                        if (updCanceled != null)
                        {
                            updCanceled.InstallDate = DateTime.Now.Ticks;
                            database.ChangeStatus(updCanceled, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(updCanceled);
							updatetasklistdatabase.ChangeUpdateTaskStatus(updCanceled.Package.Id, UpdateTaskStatus.installfailed);
							updateManager.SaveUpdateHistory(updCanceled, "NotInstalled", "");
                            string oldVersion = updCanceled.GetDetectVersion();
                            string version = string.Empty == oldVersion ? "none" : oldVersion;
                            version = version + "," + updCanceled.Package.Version;
                            MetricCollection.InstallUpdate(MetricCollection.LaunchMode, updCanceled.Id, updCanceled.Title, EnumName.Of(updCanceled.Package.Severity.Type), "canceled", updCanceled.RepositoryType.ToString(), version, user, string.Empty, "");
                        }
                    }
					EgatherManager.InvalidateEgather();
                    if (EnvironmentManager.BEServiceMode)
                    {
                        propertyList.Clear();
                        propertyList.Add("result", "INSTALL_FAIL");
                        XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                        propertyList.Clear();
                        propertyList.Add("Date", System.DateTime.Now.ToString());
                        XmlHelp.InsertAttributes(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList);
                    }
                    break; // Stop the for and finnish.
                }
                Update updateToInstall = (Update)InstallUpdates[i];
                // Hidden packages still run, but they are not counted or named in progress events.
                if (!updateToInstall.Package.Hide)
                {
                    totalInstall++;
                    currentUpdateName = updateToInstall.Title;
                }
                else
                    currentUpdateName = "";
                updateToInstall.InstallDate = DateTime.Now.Ticks;
                // Publishing the installer lets the progress getter read its Progress while
                // InstallUpdate runs.
                Tvsu.GenericPackageInstaller.GenericPackageInstaller givenInstaller = GenericPackageInstallerFactory.GetInstaller(updateToInstall);
                currentInstaller = givenInstaller;

                //preparetoruncontinue accord.
                if (updateToInstall.Package.Reboot != null)
                {
                    if (updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.FORCE ||
                        updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN)
                    {
                        // Resume data is written before the installer runs only when totalInstall
                        // is below the list size. Example: with 5 updates, all shown, and the
                        // reboot package third, totalInstall is 3 < 5, so later updates are marked
                        // INSTALL_AFTER_REBOOT and the Run value is written. If the reboot package
                        // is fifth, totalInstall is 5 and nothing is written.
                        if (totalInstall < InstallUpdates.Count)
                        {
                            logger.Logger.Log(Level.INFO, string.Format("********The package has reboot type forced or shutdown********"));
                            currentInstallIndex = i;
                            SaveStatus();
                            WriteInRegistry();
                        }
                    }
                }
                // Saved working directory, restored in finally after the installer has run with
                // the update's own folder as the current directory.
                string temporalCurrent = System.Environment.CurrentDirectory;
                bool installed = false;

                try
                {
                    //set current directory as the update's home to avoid some file relatively missing.
                    if(updateToInstall.RepositoryType == RepositoryTypes.PRELOAD)
                        System.Environment.CurrentDirectory = updateToInstall.ServerURL;
                    else
                        System.Environment.CurrentDirectory = updateToInstall.LocalPath;

                    // Coreq checks come before anything is marked. A failed coreq fails this
                    // update and clears any resume entry. A coreq with a SESSION_LOGOFF reboot
                    // instead leaves this update INSTALL_AFTER_REBOOT, writes the resume entry and
                    // moves to the next update. Both continues still run the finally block.
                    if (updateToInstall.Detector.CoreqUpdates != null)
                    {
                        if (CoreqInstallFailed(updateToInstall.Detector.CoreqUpdates))
                        {
                            CleanRegistry();
                            database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(updateToInstall);
                            updatetasklistdatabase.ChangeUpdateTaskStatus(updateToInstall.Package.Id, UpdateTaskStatus.installfailed);
                            updateManager.SaveUpdateHistory(updateToInstall, "InstallFailed", "");
                            logger.Logger.Log(Level.INFO, string.Format("Because coreq update installation failed, Update {0} installation failed", updateToInstall.Title));
                            continue;
                        }
                        else if (CoreqHasRebootDelayed(updateToInstall.Detector.CoreqUpdates))
                        {
                            DataBase dataBase = DataBase.Instance; //need do wait for reboot layer
                            database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_AFTER_REBOOT);
                            updateManager.SaveUpdateHistory(updateToInstall, "NotInstalled", "");//need do wait for reboot layer
                            WriteInRegistry();
                            continue;
                        }
                    }

                    // Cleared for each update so the reboot flag reflects only this installer; the
                    // failure and cancel paths clear it again.
                    ExitWindows.BNeedReboot = false;

                    // Paths to keep when CleanFolder empties the package folder after a successful
                    // install.
                    ArrayList arrFiles = new ArrayList();
                    FillArrayList(arrFiles, updateToInstall);

                    bool forceRequired = false;
                    string updateTitle = updateToInstall.Title;
                    string updateID = updateToInstall.Id;
                    string severity = "";
                    bool findMatch = false;
                    // Severity text for metrics. Only CRITICAL sets forceRequired, which later
                    // triggers removal from the cached critical list; any other severity type
                    // leaves the text empty.
                    switch (updateToInstall.Package.Severity.Type)
                    {
                        case SeverityType.CRITICAL:
                            severity = "Critical";
                            forceRequired = true;
                            break;
                        case SeverityType.RECOMMENDED:
                            severity = "Recommended";
                            break;
                        case SeverityType.OPTIONAL:
                            severity = "Optional";
                            break;
                    }

                    // Success is written before the installer runs, and the failure and cancel
                    // branches overwrite it afterwards. If the process ends while the installer
                    // runs, for example during a forced reboot, the success status is what
                    // remains.
                    database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_SUCCESSFUL);
                    database.ChangeInstallDate(updateToInstall);
					updatetasklistdatabase.ChangeUpdateTaskStatus(updateToInstall.Package.Id, UpdateTaskStatus.installing);

                    // int.MinValue marks a return code the installer never set; in that case the
                    // failure branch reports InstallResultDesc as the description.
                    int rc = int.MinValue;

                    // These shared environment fields are reset before each run and read back
                    // afterwards for the failure metric; the finally block resets them again.
                    EnvironmentManager.Instance.IsInstallerExecuted = false;
                    EnvironmentManager.Instance.InstallerName = string.Empty;
                    EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                    if (updateToInstall.GetInstallCommands != null
                        && !String.IsNullOrEmpty(updateToInstall.GetInstallCommands.InstallCommand))
                    {
                        EnvironmentManager.Instance.InstallerName = updateToInstall.GetInstallCommands.InstallCommand;
                    }
                    
                    // For FORCE or SHUTDOWN packages, the InstallSuccess history and the WMI
                    // export, when enabled, are written before the installer runs, since the
                    // machine may restart before the code after InstallUpdate is reached.
                    if (updateToInstall.Package.Reboot != null)
                    {
                        if (updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.FORCE ||
                                updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN)
                        {
                            updateManager.SaveUpdateHistory(updateToInstall, "InstallSuccess", "");
                            if (EnvironmentManager.ExportToWmi)
                                updateManager.ExportUpdateHistoryToWmi();
                        }
                    }
                    // InstallUpdate returns success and fills rc by reference with the installer's
                    // return code.
                    if (givenInstaller.InstallUpdate(ref rc))
                    {
                        // Set at once, so an exception in the later bookkeeping does not turn the
                        // success into INSTALL_FAILED in the catch blocks.
                        installed = true;
                        // No success metric is sent for ON_EXIT_WINDOW_SHUTDOWN packages. For the
                        // others, the executed field is "true", unlike the detection-only case in
                        // PostProcess.
                        if (SeverityType.ON_EXIT_WINDOW_SHUTDOWN != updateToInstall.Package.Severity.Type)
                        {
                            string oldVersion = updateToInstall.GetDetectVersion();
                            string version = string.Empty == oldVersion ? "none" : oldVersion;
                            version = version + "," + updateToInstall.Package.Version;
                            MetricCollection.InstallUpdate(MetricCollection.LaunchMode, updateID, updateToInstall.Title, severity, "success", updateToInstall.RepositoryType.ToString(), version, user, "true", "");
                        }
                        if (forceRequired)
                        {
                            UpdateXML(updateTitle);
                        }

                        logger.Logger.Log(Level.INFO, string.Format("Update {0} was installed successfully", updateToInstall.Title));
                        // If the saved working directory is a UNC path that cannot be reached now,
                        // the share is reconnected before switching back to it.
                        if (temporalCurrent.StartsWith(@"\") && !Directory.Exists(temporalCurrent))
                        {
                            IUncAuthenticator uncAu =
                                new TvsuUNCAuthenticator();
                            uncAu.Connect(temporalCurrent);
                        }
                        System.Environment.CurrentDirectory = temporalCurrent;
                        CleanFolder(updateToInstall.LocalPath, arrFiles);
                        updatetasklistdatabase.ChangeUpdateTaskStatus(updateToInstall.Package.Id, UpdateTaskStatus.installed);
						updateManager.SaveUpdateHistory(updateToInstall, "InstallSuccess", "");

                        // After a successful FORCE or SHUTDOWN package the loop ends; the
                        // remaining updates were already marked INSTALL_AFTER_REBOOT. Neither the
                        // service result nor the progress entry is written for this update.
                        if (updateToInstall.Package.Reboot != null)
                        {
                            if (updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.FORCE
                                || updateToInstall.Package.Reboot.Type == Telrevex.XmlPackageProcessor.RebootType.SHUTDOWN)
                            {
                                break;
                            }
                        }

                        if (EnvironmentManager.BEServiceMode && up != null)
                        {
                            propertyList.Clear();
                            propertyList.Add("result", "INSTALL_SUCCESSFUL");
                            XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                            propertyList.Clear();
                            propertyList.Add("Date", System.DateTime.Now.ToString());
                            XmlHelp.InsertAttributes(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList);


                        }
                    }
                    else
                    {
                        // RCcancel holds the package's own cancel return codes; a match with rc
                        // sends the failure down the cancel branch.
                        if (updateToInstall.GetInstallCommands.RCcancel != "")
                        {
                            foreach (long item in StringUtilities.ExtractDataFromRCString(updateToInstall.GetInstallCommands.RCcancel))
                            {
                                if (item == rc)
                                {
                                    findMatch = true;
                                    break;
                                }
                            }
                        }

                        // Cancel applies when rc is in the package's list or in the fixed lists of
                        // MatchCancelCondition. The update becomes CANCELED in both databases, its
                        // history stores rc as text, and the resume entry is removed.
                        if (MatchCancelCondition(rc, updateToInstall) || findMatch)//find matching return code or find matching cancel condition
                        {
                            string oldVersion = updateToInstall.GetDetectVersion();
                            string version = string.Empty == oldVersion ? "none" : oldVersion;
                            version = version + "," + updateToInstall.Package.Version;
                            MetricCollection.InstallUpdate(MetricCollection.LaunchMode, updateID, updateToInstall.Title, severity, "canceled", updateToInstall.RepositoryType.ToString(), version, user, string.Empty, "");
                            ExitWindows.BNeedReboot = false;
                            CleanRegistry();
                            database.ChangeStatus(updateToInstall, UpdateStatus.CANCELED);
                            database.ChangeInstallDate(updateToInstall);
                            updatetasklistdatabase.ChangeUpdateTaskStatus(updateToInstall.Package.Id, UpdateTaskStatus.canceled);

                            updateManager.SaveUpdateHistory(updateToInstall, "Canceled", rc.ToString());//Using it to return the installer return code directly.
                            if (EnvironmentManager.ExportToWmi)
                                new UpdateHistoryManager().ExportUpdateHistoryToWmi();
                            logger.Logger.Log(Level.INFO, string.Format("Update {0} installation canceled", updateToInstall.Title));

                            if (EnvironmentManager.BEServiceMode && up != null)
                            {
                                propertyList.Clear();
                                propertyList.Add("result", "INSTALL_FAIL");
                                XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                                propertyList.Clear();
                                propertyList.Add("Date", System.DateTime.Now.ToString());
                                XmlHelp.InsertAttributes(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList);
                            }
                        }
                        else
                        {
                            // Plain failure. The metric records "failure(rc=...)" and whether the
                            // installer was executed, with InstallResultDesc only when rc kept its
                            // sentinel value. The update then becomes INSTALL_FAILED in both
                            // databases and the resume entry is removed. Example: rc 5 gives
                            // "failure(rc=5)" and an empty description.
                            string oldVersion = updateToInstall.GetDetectVersion();
                            string version = string.Empty == oldVersion ? "none" : oldVersion;
                            version = version + "," + updateToInstall.Package.Version;
                            string rcDesc = string.Empty;
                            if(rc == int.MinValue)
                            {
                                rcDesc = EnvironmentManager.Instance.InstallResultDesc;
                            }
                            if (!EnvironmentManager.Instance.IsInstallerExecuted)
                            {
                                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, updateID, updateToInstall.Title, severity, "failure(rc=" + rc.ToString() + ")", updateToInstall.RepositoryType.ToString(), version, user, "false", rcDesc);
                            }
                            else
                            {
                                MetricCollection.InstallUpdate(MetricCollection.LaunchMode, updateID, updateToInstall.Title, severity, "failure(rc=" + rc.ToString() + ")", updateToInstall.RepositoryType.ToString(), version, user, "true", rcDesc);
                            }
                            EnvironmentManager.Instance.IsInstallerExecuted = false;
                            EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                            ExitWindows.BNeedReboot = false;
                            CleanRegistry();
                            database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_FAILED);
                            database.ChangeInstallDate(updateToInstall);
                            updatetasklistdatabase.ChangeUpdateTaskStatus(updateToInstall.Package.Id, UpdateTaskStatus.installfailed);

                            updateManager.SaveUpdateHistory(updateToInstall, "InstallFailed", "");
                            logger.Logger.Log(Level.INFO, string.Format("Update {0} installation failed", updateToInstall.Title));
                            if (EnvironmentManager.BEServiceMode && up != null)
                            {
                                propertyList.Clear();
                                propertyList.Add("result", "INSTALL_FAIL");
                                XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList, null);
                                propertyList.Clear();
                                propertyList.Add("Date", System.DateTime.Now.ToString());
                                XmlHelp.InsertAttributes(XmlHelp.StrXmlFileForEService, "InstallResult", "Package", "id", up.Id, propertyList);
                            }
                        }
                    }
                    // Progress is written to the service file after each update handled in the try
                    // block, except on the coreq, break and exception exits.
                    if (EnvironmentManager.BEServiceMode)
                    {
                        progressList.Clear();
                        progressList.Add("Progress", progress.ToString());
                        XmlHelp.UpdateNode(XmlHelp.StrXmlFileForEService, "DownloadAndInstall", "InstallResult", "Progress", null, progressList, null);

                    }
                    continue;
                }
                catch (FileNotFoundException fnfe)
                {
                    logger.Logger.Log(Level.ERROR, string.Format("File not found"));
                    if (!installed)
                        database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_FAILED);
                    continue;
                }
                catch (System.Exception e)
                {
                    logger.Logger.Log(Level.ERROR, string.Format("Unknown error ocurred while installing {0}", currentUpdateName), e);
                    if (!installed)
                        database.ChangeStatus(updateToInstall, UpdateStatus.INSTALL_FAILED);
                    continue;
                }
                finally
                {
                    EnvironmentManager.Instance.IsInstallerExecuted = false;
                    EnvironmentManager.Instance.InstallerName = string.Empty;
                    EnvironmentManager.Instance.InstallResultDesc = string.Empty;
                    EgatherManager.InvalidateEgather();
                    currentInstaller = null;
                    if (temporalCurrent.StartsWith(@"\") && !Directory.Exists(temporalCurrent))
                    {
                        IUncAuthenticator uncAu =
                           new TvsuUNCAuthenticator();
                        uncAu.Connect(temporalCurrent);
                    }
                    System.Environment.CurrentDirectory = temporalCurrent;
                }
            }
        }
        /// <summary>
        /// Decides whether a failed return code counts as a cancel; codes are compared as decimal
        /// strings. The common codes apply to any package. The BIOS list applies when the package
        /// name starts with bios_ (any case) or its PackageType is BIOS, and the firmware code
        /// needs an fw_ prefix or FW type. HP-brand BIOS packages accept a longer list, and -1 also
        /// counts when the first install command line mentions .msu. Any single match returns true.
        /// </summary>
        private bool MatchCancelCondition(int iRet, Update upd)
        {
            bool bResult=false;
            List<string> CommonCancelCondition = new List<string> { "1618", "-1073741510"};
            List<string> BiosCancelCondition = new List<string> {"-1", "-10", "10", "11"};
            List<string> FirmwareCancelCondition = new List<string> {"20"};
            List<string> HPCancelCondition = new List<string> {"-1", "-10", "10", "11", "1", "2", "4", "1701", "1702"};

            // Example: rc 1618 returns true for any package, while rc 10 returns true only for
            // BIOS packages, so a driver package returning 10 is a plain failure.
            bResult = CommonCancelCondition.Contains(iRet.ToString()) ? true : bResult;

            if (BiosCancelCondition.Contains(iRet.ToString()))
            {
                // Parsed as the name prefix OR (PackageType not null AND type BIOS), since &&
                // binds tighter than ||; the null test keeps a missing PackageType from being
                // dereferenced.
                if (upd.Package.Name.ToLower().StartsWith("bios_") || upd.Package.PackageType != null && upd.Package.PackageType.Type == Telrevex.XmlPackageProcessor.PackageType.BIOS)
                {
                    bResult = true;
                }
            }

            if (FirmwareCancelCondition.Contains(iRet.ToString()))
            {
                if (upd.Package.Name.ToLower().StartsWith("fw_")|| upd.Package.PackageType !=null && upd.Package.PackageType.Type == Telrevex.XmlPackageProcessor.PackageType.FW)
                {
                    bResult = true;
                }
            }

            if (upd.Package.Brand != null)
            {
                switch (upd.Package.Brand.Type)
                {
                    case Telrevex.XmlPackageProcessor.Brand.HP:
                        if (HPCancelCondition.Contains(iRet.ToString()))
                         {
                             if (upd.Package.Name.ToLower().StartsWith("bios_")|| upd.Package.PackageType !=null && upd.Package.PackageType.Type == Telrevex.XmlPackageProcessor.PackageType.BIOS) 
                             {
                                bResult = true;
                             }
                         }
                        break;
                    default: break;
                }
            }

            // Only the first command line is checked, and only for rc -1.
            if (iRet.ToString()=="-1" && upd.Package.Install.Cmdline != null && upd.Package.Install.Cmdline.Length != 0)
            {
                if(upd.Package.Install.Cmdline[0].Commad.ToLower().Contains(".msu"))
                    bResult=true;
            }

            return bResult;
        }

        /// <summary>
        /// Update criticalupdates.xml which store the cached critical updates
        /// This function is called on Windows after Vista 2008 R2(excluding)
        /// </summary>
        /// <param name="title">Title of Installed Critical</param>
        private static void UpdateXML(string title)
        {
            // Runs only on Windows version 6.2 or later, such as 6.2 or 10.0; version 6.1 returns
            // at once. A missing criticalupdates.xml also ends the call.
            if (System.Environment.OSVersion.Version.Major > 6
                || (System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor >= 2))
            {
                string xmlpath = EnvironmentManager.GetAppDataFolder() + @"sessionSE\criticalupdates.xml";
                if (!File.Exists(xmlpath))
                {
                    return;
                }

                try
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.Load(xmlpath);
                    XmlNode utnode = null;
                    // Finds the first criticalupdate element with a title child equal to the given
                    // title, compared case-sensitively; the outer break stops at that first match.
                    foreach (XmlNode node in xmldoc.DocumentElement.SelectNodes("//criticalupdates//criticalupdate"))
                    {
                        foreach (XmlNode titleNode in node.SelectNodes("title"))
                        {
                            if (titleNode.InnerText == title)
                            {
                                utnode = node;
                                break;
                            }
                        }
                        if (utnode != null)
                            break;
                    }
                    if (utnode != null)
                    {
                        // RemoveChild needs the match to be a direct child of the root element.
                        // Any exception here, or while loading or saving, is swallowed by the
                        // catch.
                        xmldoc.DocumentElement.RemoveChild(utnode);
                        // Keeps the count attribute in step with the removal and never below zero.
                        // "3" becomes 2, while a missing or non-numeric count parses as 0, drops
                        // to -1 and is clamped to 0.
                        string strCount = xmldoc.DocumentElement.GetAttribute("count");
                        int count = 0;
                        Int32.TryParse(strCount, out count);
                        count--;
                        if (count < 0)
                        {
                            count = 0;
                        }
                        xmldoc.DocumentElement.SetAttribute("count", count.ToString());
                        // lastUpdate is written as year-month-day in local time, with two-digit
                        // month and day.
                        xmldoc.DocumentElement.SetAttribute("lastUpdate", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00"));
                        xmldoc.Save(xmlpath);
                        // After saving, the removal is logged through ETW.
                        ETWLib test = new ETWLib();
                        test.Init();
                        test.LogMessage(string.Format("update install successful,title: {0}",title));
                    }

                }
                catch (System.Exception e)
                {
                }
            }
        }


        #region "->Folder and files access"

        /// <summary>
        /// Builds the list of files CleanFolder must keep. External, license, readme and XML
        /// descriptor files are always kept, and installer files only when KeepInstallerFile is YES
        /// in any letter case. The duplicate test uses the raw LocalPath, while the stored entry
        /// has each double backslash collapsed to one.
        /// </summary>
        private void FillArrayList(ArrayList list, Update upd)
        {
            foreach (FileToDownloadBean file in upd.GetExternalFiles())
            {
                if (!list.Contains(file.LocalPath))
                    list.Add(file.LocalPath.Replace(@"\\", @"\"));
            }
            if (EnvironmentManager.Instance.KeepInstallerFile.ToUpper() == "YES")
            {
                foreach (FileToDownloadBean file in upd.GetInstallerFiles())
                {
                    if (!list.Contains(file.LocalPath))
                        list.Add(file.LocalPath.Replace(@"\\", @"\"));
                }
            }
            foreach (FileToDownloadBean file in upd.GetLicenseFiles())
            {
                if (!list.Contains(file.LocalPath))
                    list.Add(file.LocalPath.Replace(@"\\", @"\"));
            }
            foreach (FileToDownloadBean file in upd.GetReadmeFiles())
            {
                if (!list.Contains(file.LocalPath))
                    list.Add(file.LocalPath.Replace(@"\\", @"\"));
            }
            foreach (FileToDownloadBean file in upd.GetXmlDescriptorFile())
            {
                if (!list.Contains(file.LocalPath))
                    list.Add(file.LocalPath.Replace(@"\\", @"\"));
            }
        }

        /// <summary>
        /// Empties a package folder except for the kept files. It does so only when dir contains
        /// sessionSE\Repository followed by its own last segment; a dir ending in
        /// sessionSE\Repository\pkg1\ yields packageName pkg1 and passes. Other folders are left
        /// untouched.
        /// </summary>
        private void CleanFolder(string dir, ArrayList arrList)
        {
            string path = dir.Replace(@"\\", @"\");
            if (path.EndsWith(@"\"))
            {
                path = path.Substring(0, path.Length - 1);
            }
            string packageName = path.Substring(path.LastIndexOf(@"\") + 1);
            if (!dir.Contains(@"sessionSE\Repository\" + packageName))
            {
                return;
            }
            // Every subdirectory is deleted regardless of the keep list; only top-level files are
            // matched against it.
            string[] directories = Directory.GetDirectories(dir);
            if (directories != null)
            {
                foreach (string d in directories)
                {
                    try
                    {
                        DiskUtilities.DeleteDirectory(d);
                    }
                    catch
                    {

                    }
                }
            }
            string[] files = Directory.GetFiles(dir);
            if (files != null)
            {
                foreach (string f in files)
                {
                    // The match is exact, case-sensitive string equality, so kept paths must be
                    // spelled as GetFiles returns them. Delete failures, such as locked files, are
                    // ignored.
                    if (!arrList.Contains(f))
                    {
                        try
                        {
                            File.Delete(f);
                        }
                        catch
                        {

                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Counts non-hidden updates; a null list gives 0.
        /// </summary>
        private int CountUpdateToShow(ArrayList updateList)
        {
            int result = 0;
            if (updateList != null)
                foreach(Update up in updateList)
                    if (!up.Package.Hide)
                        result++;
            return result;
        }
    }
}
