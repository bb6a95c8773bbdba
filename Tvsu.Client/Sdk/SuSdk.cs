using System;
using System.Collections;
using Telrevex.FileDownloader;
using Telrevex.Helpcenter.LocalRepository;
using Telrevex.Nls;
using Tvsu.Beans;
using Tvsu.Engine;
using Tvsu.Engine.Task;
using Tvsu.Environment;
using Tvsu.Nls;
using Tvsu.Sdk.Event;
using Tvsu.Util.Log;
using Telrevex.UNC_Authenticator;
using Tvsu.Engine.Process;
using System.IO;
using Microsoft.Win32;
using Tvsu.UpdateHistory;
using Tvsu.Util;
using Common.telrevex_util;
using Telrevex.Util;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor;

namespace Tvsu.Sdk
{
    /// <summary>
    /// This class contains the operations for the Client
    /// </summary>
    public class SuSdk
    {
        private static SuSdk instance = null;

        private static string startMode = "";

        private TvsuLogger tvsuLogger;
        private DataBase db;
        private EnvironmentManager env;
        private UNCAuthenticator unc;

        private Task task;

        private const string PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";
        private const string VALUE_DIRECTORY = "InstallationDir";
        private const string LAUNCHED = "LastLaunchedArgs";

        const string keyname = "disabled";
        const string APPNAME = "Tvsu";
        const string REGISTRY_SUBKEY = @"SOFTWARE\Evritra\MND\TVSUAPPLICATION\";
        const string UNC = "NetPath";
        String appName = "TVSUAPPLICATION";


        private bool isInstallAfterReboot = false;

        #region Constructor

        private SuSdk()
        {

        }

        #endregion

        #region Properties

        public static string StartMode
        {
            get
            {
                return startMode;
            }
            set
            {
                startMode = value;
            }
        }

        public bool IsAplicationEnabled()
        {
            try
            {
                if (string.Compare(env.Disable, "YES", true) == 0)
                {
                    return false;
                }

            }
            catch (NullReferenceException e)
            {

                System.Console.WriteLine(e.Message.ToString());
            }

            return true;
        }

        public static SuSdk Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SuSdk();
                    instance.StartApplication();
                }

                return instance;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method initializes the application when the instance is created; if the application is disabled it exits the environment
        /// </summary>
        private void StartApplication()
        {
            tvsuLogger = TvsuLogger.Instance;
            env = EnvironmentManager.Instance;

            try
            {
                tvsuLogger.Severe("Application runs with the framework: " + System.Environment.Version.ToString());
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to detect the version", e);
            }

            Unc_Connect();

            if (! IsAplicationEnabled())
            {
                this.ShutDownApplication();
				
                tvsuLogger.Warning("The application is disabled, then we must finish right here.");
                tvsuLogger.Close();
		        
				if (DllImportWrapper.KillProcessFunc != null)
		        {
			        DllImportWrapper.KillProcessFunc("UNCServer.exe");
		        }
		        Tools.SUExitEnvironment();
            }

            env.InvokeStyle = StartMode;
            TvsuLogger.LogName = env.LoggerFileName;
            TvsuLogger.LogLevel = env.LoggerLevel;

            db = DataBase.Instance;
            Beans.Update.Language = NlsResources.Instance.ActiveLanguage;

            tvsuLogger.Info("Starting the Application");

        }

        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            if (alist != null)
            {
                return (Update[])alist.ToArray(typeof(Update));
            }

            return (Update[])new ArrayList().ToArray(typeof(Update));
        }


        /// <summary>
        /// This method must be executed whenever process does not longer execute otherwise it will 
        /// have an inconsisten state
        /// </summary>
        public void ShutDownApplication()
        {

            try
            {
                try
                {
                    if (EnvironmentManager.BRollbackLicenseDisplay)
                    {
                        EnvironmentManager.Instance.DisplayLicenseNotice = "YES";
                    }

                    unc = new UNCAuthenticator(appName, env.NetworkShareFolder);
                    unc.Shutdown();

                    String sshSessionPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "TvsuSession");
                    if (Directory.Exists(sshSessionPath))
                    {
                        DiskUtilities.DeleteFolderAsUser(sshSessionPath);
                    }
                }
                catch (Exception e)
                {
                    tvsuLogger.Severe("Has happened an exception while the UNCAuthenticator.Shutdown() was executed" + e.Message);
                }

                this.db.ShutDownDataBase();

                if (EnvironmentManager.ExportToWmi)
                {
                    UpdateHistoryManager uhManager = new UpdateHistoryManager();

                    uhManager.ExportUpdateHistoryToWmi();
                }

                env.closeEM();

                tvsuLogger.Info("Shut Down the Application");
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Error shutting down the application", e);
            }
            finally
            {
                instance = null;
            }

        }


        /// <summary>
        /// This method executes a task to get the applicable updates
        /// </summary>
        /// <param name="spd">A delegate to notify to the application (UI) a change to displays info about the local repositories.</param>
        /// <param name="sed">A delegate to notify to the application (UI) a failure when is trying to get the updates</param>
        /// <returns></returns>
        /// <exception cref="HelpCenterInvalidServerException">If the server URL is invalid</exception>
        public Update[] GetApplicableUpdates(searchingFolderDelegate spd, showErrMsgDelegate sed)
        {
            EnvironmentManager.IsOfferEnabled();
            this.CheckServerURL();
            
            tvsuLogger.Info("Get Applicable Updates");

            task = new ApplicableUpdatesTask();

            task.spDelegate = spd;
            task.seDelegate = sed;

            task.StartExecution();

            tvsuLogger.Info("Return Applicable Updates");

            ArrayList downloadFiltered = RemoveDownloadFailedUpdates((ArrayList)task.Response);

            Update[] updates = ArrayListToUpdate(downloadFiltered);
            
            SaveScanDateInReg();
            
            SaveApplicableUpdatesInHistoryDatabase(updates);

            SetNumberOfCriticalPending(updates);

            return updates;
        }

        private void SaveApplicableUpdatesInHistoryDatabase(Update[] updates)
        {
            UpdateHistoryManager uhManager = new UpdateHistoryManager();

            foreach (Update up in updates)
            {
                uhManager.SaveUpdateHistory(up, "Applicable", "");
            }
        }

        private void SaveScanDateInReg()
        {
            string keyLocation = PRODUCT_KEY;
            string valueName = "LastScanDate";
            string valueFormat = @"yyyy-MM-dd HH:mm:ss";

            RegistryKey key = Registry.LocalMachine;
            RegistryKey productKey = key.OpenSubKey(keyLocation, true);

            if (productKey == null)
            {
                productKey = key.CreateSubKey(keyLocation);
            }

            if (productKey != null)
            {
                productKey.SetValue(valueName, DateTime.Now.ToString(valueFormat, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// This method CheckServerURL checks that the selection server URL is valid, otherwise it throws an exception of type HelpCenterInvalidServerException.
        /// </summary>
        private void CheckServerURL()
        {
            if (!EnvironmentManager.Instance.SelectionServer.ToLower().StartsWith("https://download.evritra.com/"))
            {
                tvsuLogger.Severe("The server URL is invalid, pls check the configuration and try again!:" + EnvironmentManager.Instance.SelectionServer);
                throw new HelpCenterInvalidServerException();
            }
        }

        /// <summary>
        /// Remove all update that are in the list and was not downloaded correctly
        /// </summary>
        /// <param name="list"></param>
        private ArrayList RemoveDownloadFailedUpdates(ArrayList list)
        {
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    Update tmpUpdate = (Update)list[i];
                    if (tmpUpdate != null)
                    {
                        IList tmpFiles = tmpUpdate.GetExternalFiles();

                        foreach (FileToDownloadBean fileBean in tmpFiles)
                        {
                            if (!(System.IO.File.Exists(fileBean.LocalPath) && StringUtil.CheckFileCRC(fileBean.LocalPath, fileBean.CRC)))
                            {
                                list.RemoveAt(i);
                                i--;

                                string errorCause = File.Exists(fileBean.LocalPath) ? "ExternalFileCrcNotMatch" : "ExternalFileNotExist";
                                new UpdateHistoryManager().SaveUpdateHistory(tmpUpdate, "NotApplicable", errorCause);
                                tvsuLogger.Logger.Log(Level.INFO, string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", tmpUpdate.Title, tmpUpdate.LocalPath));
                                break;
                            }
                        }
                    }

                }

            }

            return RemoveDuplicateIDs(list);
        }

        private ArrayList RemoveDuplicateIDs(ArrayList arr)
        {
            if (arr != null)
            {
                for (int i = 0; i < arr.Count; i++)
                {
                    Update up1 = (Update)arr[i];
                    for (int j = i + 1; j < arr.Count; j++)
                    {
                        Update up2 = (Update)arr[j];
                        if (up1 != null && up2 != null && up1.Id.ToLower() == up2.Id.ToLower())
                        {
                            arr.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }

            return arr;
        }

        /// <summary>
        /// This method executes a task to install the updates
        /// </summary>
        /// <param name="updatesInstall">The updates to install now</param>
        /// <param name="updatesDefer">The updates to defer installation</param>
        /// <param name="downDelegate">A delegate to Update the UI for a determinant progress bar</param>
        /// <returns></returns>
        public Update[] InstallUpdates(Update[] updatesInstall, Update[] updatesDefer, downloadingDelegate downDelegate)
        {
            tvsuLogger.Info("Install Updates");

            CheckRebootStatus(updatesInstall);



            task = new InstallUpdatesTask(downDelegate, true);
            ((InstallUpdatesTask)task).InstallDeferred = false;
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
            task.StartExecution();

            tvsuLogger.Info("Return install Updates");

            Update[] result = ArrayListToUpdate((ArrayList)task.Response);

            if (updatesInstall != null && updatesInstall.Length != 0)
            {
                SetLastNumberOfUpdatesInstalled(result);
            }

            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }

            return result;
        }

        /// <summary>
        /// This method executes a task to install the updates that have been defered previously
        /// </summary>
        /// <param name="updatesInstall">The defered updates to install now</param>
        /// <returns></returns>
        public Update[] InstallDeferredUpdates(Update[] updatesInstall)
        {
            tvsuLogger.Info("Install Deferred Updates");

            CheckRebootStatus(updatesInstall);

            task = new InstallUpdatesTask(null, true);
            ((InstallUpdatesTask)task).InstallDeferred = true;
            task.Request = updatesInstall;
            task.StartExecution();
            tvsuLogger.Info("Return Install Deferred Updates");

            Update[] result = ArrayListToUpdate((ArrayList)task.Response);

            SetLastNumberOfUpdatesInstalled(result);

            if (ExitWindows.BNeedReboot)
            {
                ExitWindows.RestartSystem();
            }

            return result;
        }


        /// <summary>
        /// Check reboot status of incoming install updates array.
        /// </summary>
        /// <param name="ups">Applicable update to be installed.</param>
        private void CheckRebootStatus(Update[] ups)
        {
            if (null == ups)
            {
                return;
            }
            foreach (Update up in ups)
            {
                if (up.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                {
                    this.isInstallAfterReboot = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Calculate the number of pending critical updates when app is starting
        /// </summary>
        /// <param name="ups"></param>
        private void SetNumberOfCriticalPending(Update[] ups)
        {
            if (ups != null)
            {
                int cnt = 0;
                foreach (Update up in ups)
                {
                    if (up.Status != UpdateStatus.DECLINED && up.Package != null && up.Package.Severity.Type == SeverityType.CRITICAL && !up.Package.Hide)
                    {
                        cnt++;
                    }
                }

                // Set the pending and the last installed flag.
                EnvironmentManager.Instance.NumberOfCriticalPending = cnt;
                EnvironmentManager.Instance.LastNumberOfUpdatesInstalled = 0;
            }
        }

        private void SetLastNumberOfUpdatesInstalled(Update[] ups)
        {
            if (ups != null && ups.Length > 0)
            {
                int installedCnt = 0;        // counts the installed updates
                int criticalInstalledCnt = 0;  // counts the critical installed updates
                foreach (Update up in ups)
                {
                    if (up != null && up.Package != null && up.Status == UpdateStatus.INSTALL_SUCCESSFUL && !up.Package.Hide)
                    {
                        installedCnt++;

                        if (up.Package.Severity.Type == SeverityType.CRITICAL)
                        {
                            criticalInstalledCnt++;
                        }
                    }
                }

                if (this.isInstallAfterReboot)
                {
                    EnvironmentManager.Instance.LastNumberOfUpdatesInstalled += installedCnt;
                }
                else
                {
                    EnvironmentManager.Instance.LastNumberOfUpdatesInstalled = installedCnt;
                }
                EnvironmentManager.Instance.NumberOfCriticalPending -= criticalInstalledCnt;

                // Avoid NumberOfCriticalPending less than 0.
                if (EnvironmentManager.Instance.NumberOfCriticalPending < 0)
                {
                    EnvironmentManager.Instance.NumberOfCriticalPending = 0;
                }
            }
        }

        /// <summary>
        /// This method gets the progess of the current task
        /// </summary>
        /// <returns></returns>
        public TaskEvent getCurrentTaskProgress()
        {
            return task.Progress;
        }

        /// <summary>
        /// This method executes a task to download the readme
        /// </summary>
        /// <returns>The path to the file, if unexistent then a null value will be returned </returns>
        public string GetReadme(Update update)
        {
            return this.GetLicenseOrReadme(update, true);
        }

        /// <summary>
        /// This method executes a task to download the license 
        /// </summary>
        /// <returns>The path to the file, if unexistent then a null value will be returned</returns>
        public string GetLicense(Update update)
        {
            return this.GetLicenseOrReadme(update, false);
        }

        private string GetLicenseOrReadme(Update update, bool ReadmeFile)
        {            
            tvsuLogger.Fine("Getting the license for update: " + update);
            tvsuLogger.Fine("Getting the Readme files: " + ReadmeFile);
            IList req = new ArrayList();
            FileToDownloadBean file = null;

            string path = "";

            req.Add(update);

            if (ReadmeFile)
            {
                file = (FileToDownloadBean)update.GetReadmeFiles()[0];
                if (file == null)
                {
                    tvsuLogger.Fine("the readme file bean is null");
                    return null;
                }

                path = file.LocalPath;
            }
            else
            {
                file = (FileToDownloadBean)update.GetLicenseFiles()[0];

                if (file == null)
                {
                    tvsuLogger.Fine("the readme file bean is null");
                    return null;
                }

                path = file.LocalPath;
            }

            if (File.Exists(path))
            {
                return path;
            }

            task = new DocsDownloadTask(EnvironmentManager.Instance.IgnoreRMLicCRCSize);
            ((DocsDownloadTask)task).Readme = ReadmeFile;
            task.Request = req;
            task.StartExecution();

            if (File.Exists(path))
            {
                return path;
            }

            return null;

        }

        /// <summary>
        /// This method reload all the updates from database and set its default status
        /// </summary>
        public void ReloadUpdateData()
        {
            this.db.LoadUpdateData();
        }



        /// <summary>
        /// This method gets all the updates that match an specific status
        /// </summary>
        /// <returns></returns>
        public Update[] GetUpdatesByStatus(UpdateStatus status)
        {
            return ArrayListToUpdate((ArrayList)this.db.GetUpdateWithStatus(status));
        }

        /// <summary>
        /// This method executes a task to get the os 
        /// </summary>
        /// <returns></returns>
        public SystemProperties GetSystemProperties()
        {
            CheckServerURL();

            tvsuLogger.Info("Get the System Properties");

            task = new HelloTask();
            task.StartExecution();

            SystemProperties sp = new SystemProperties();
            sp.Os = env.QOS;
            sp.OsLanguage = env.QOSLang;
            sp.Mtm = env.MTM;

            tvsuLogger.Info("Return the System Properties");

            return sp;
        }

        /// <summary>
        /// This method gets some properties that does not required a Server access.
        /// </summary>
        /// <returns></returns>
        public SystemProperties GetMTMProperties()
        {
            tvsuLogger.Info("Get the System Properties");

            try
            {
                System.Diagnostics.Process[] processlist = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process theprocess in processlist)
                {
                    if (StringUtilities.Compare(theprocess.ProcessName, "IA", true))
                    {
                        theprocess.WaitForExit(120000);
                        break;
                    }
                }
            }
            catch (Exception)
            {
                tvsuLogger.Severe("An error occurred while checking if IA is running.");
            }

            SystemProperties sp = new SystemProperties();
            sp.Os = env.QOS;
            sp.OsLanguage = env.QOSLang;
            sp.Mtm = env.MTM;

            tvsuLogger.Info("Return the System Properties");

            return sp;
        }


        /// <summary>
        /// This method return true if the thread is running
        /// </summary>
        /// <returns></returns>
        public bool IsTaskRunning()
        {
            if (task == null)
            {
                tvsuLogger.Finest("The task is not running and is null");
                return false;
            }
            else
            {
                tvsuLogger.Finest("Is the task running? " + task.Running);
                return task.Running;
            }
        }



        /// <summary>
        /// This method cancels the current task, if there is one
        /// </summary>
        public void CancelCurrentTask()
        {
            if (task == null) return;

            tvsuLogger.Info("Cancelling the current Task");
            task.Cancel();
        }
        /// <summary>
        /// This method decline an especific update, this update won't be deleted but its status will be changed in the database
        /// </summary>
        /// <param name="update">The update to decline</param>
        public void DeclineUpdate(Update update)
        {
            tvsuLogger.Info("Decline update");

            try
            {
                db.ChangeStatus(update, UpdateStatus.DECLINED);
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to decline the update", e);
            }

            tvsuLogger.Info("Decline update success");
            return;
        }

        /// <summary>
        /// This method changes the status of the updates that were declined
        /// </summary>
        /// <param name="updates">The updates that were declined</param>
        public void RestoreDeclinedUpdates(Update[] updates)
        {
            tvsuLogger.Info("Restore Declined updates");

            try
            {
                foreach (Update update in updates)
                {
                    db.ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Unable to restore the declined update", e);
            }
            tvsuLogger.Info("Restore Declined updates success");
            return;
        }

        /// <summary>
        /// This method must be executed in order to remove all the updates that are expired or that have a p.xml that is not supported by the client
        /// </summary>
        public void DeleteExpiredAndNotSupportedUpdates()
        {
            tvsuLogger.Info("Deleting expired and not supported");
            db.DeleteExpiredAndNotSupportedUpdates();
            tvsuLogger.Info("Deleting expired and not supported success");
        }

        /// <summary>
        /// This method Restarts the client
        /// </summary>
        public static void RestartApplication()
        {
            string installDir = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(VALUE_DIRECTORY).ToString();

            string processName = GetProcessName();
            string args = Registry.LocalMachine.OpenSubKey(PRODUCT_KEY).GetValue(LAUNCHED).ToString();

            try
            {
                System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(installDir + processName);

                startInfo.Arguments = args;

                startInfo.CreateNoWindow = true;
                startInfo.ErrorDialog = false;
                startInfo.UseShellExecute = false;

                System.Diagnostics.Process.Start(startInfo);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private static string GetProcessName()
        {
            string[] tmp = System.Windows.Forms.Application.ExecutablePath.Split('\\');
            return tmp[tmp.Length - 1];
        }

        private string Read(string KeyName)
        {
            // Opening the registry key
            string s = null;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(REGISTRY_SUBKEY);
            // Open a subKey as read-only
            if (rk == null)
            {
                return null;
            }
            try
            {
                // If the RegistrySubKey doesn't exist -> (null)
                s = (string)rk.GetValue(KeyName.ToUpper()); // If the RegistryKey exists I get its value
                // or null is returned.
            }
            catch (Exception e)
            {
                tvsuLogger.Severe("Error reading from the registry: " + KeyName + " key", e);
                s = null;
            }
            // Closing the key and returning the value
            rk.Close();
            return s;
        }


        /// <summary>
        /// Unc_Connect - Compares the current network share path with the one saved in the registry
        /// and, when it changed to a UNC path, stores empty credentials using the UNCAuthenticator.
        /// </summary>
        private void Unc_Connect()
        {
            UNCAuthenticator unc = new UNCAuthenticator(this.appName, "//build");
            string previousWorkingDirectory = "";
            string workingDirectory = "";

            //NetPathName of the current running instance
            workingDirectory = env.NetworkShareFolder;
            //Saved NetPathName
            try
            {
                previousWorkingDirectory = this.Read(UNC);
            }
            catch (Exception ioe)
            {
                this.tvsuLogger.Severe("Unable to read from the registry - ", ioe);
            }
            if (null == previousWorkingDirectory || null == workingDirectory)
            {
                return;
            }
            if (workingDirectory.EndsWith("\\"))
            {
                workingDirectory = workingDirectory.Substring(0, workingDirectory.Length - 1);
            }
            if (previousWorkingDirectory.EndsWith("\\"))
            {
                previousWorkingDirectory = previousWorkingDirectory.Substring(0, previousWorkingDirectory.Length - 1);
            }

            if (!workingDirectory.Equals(previousWorkingDirectory))
            {
                System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;
                //Performing any NULL session closure     
                if (workingDirectory.StartsWith("\\\\"))
                {
                    unc.StoreCredentials("", "");
                }
            }
        }

        /// <summary>
        /// Check whether current update list contains any critical update which need to be installed.
        /// </summary>
        /// <param name="ups">array to be checked.</param>
        /// <returns>true to contain critical updates, false to not contain critical update.</returns>
        private bool HasCriticalUpdates(Update[] ups)
        {
            bool hasCritical = false;
            foreach (Update up in ups)
            {
                if (!up.Package.Hide && up.Status != UpdateStatus.DECLINED && up.Status != UpdateStatus.DEFERRED &&
                    SeverityType.CRITICAL == up.Package.Severity.Type)
                {
                    hasCritical = true;
                    break;
                }
            }

            return hasCritical;
        }


        /// <summary>
        /// ReloadUpdates - Restores a list of past updates to the database for the 
        /// client's use.
        /// </summary>
        /// <param name="updArr"> the updates to restore.</param>
        public void ReloadUpdates(Update[] updArr)
        {
            this.db.ReloadUpdates(updArr);
        }

        public void DeletePauseUpdates()
        {
            this.db.DeletePauseUpdates();
        }

        public bool PauseCurrentTask(bool bPause)
        {
            if (task == null)
            {
                return false;
            }
            tvsuLogger.Info("Pausing the current Task");
            return task.Pause(bPause);
        }


        public static void Main()
        {
            SuSdk sdk = Instance;

            SystemProperties ssp = sdk.GetSystemProperties();
            Update[] ps = sdk.GetApplicableUpdates(null, null);
            System.Console.WriteLine(ssp.Mtm);
            System.Console.WriteLine(ssp.Os);
            System.Console.WriteLine(ssp.OsLanguage);

            sdk.GetLicenseOrReadme(ps[0], true);


            sdk.ShutDownApplication();
        }

        #endregion

    }
}
