using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using Common.telrevex_util;
using Evritra.CertificateValidation;
using Tvsukernel.CustomControls;
using Tvsukernel.Dialogs;
using Tvsukernel.FlowScreens;
using Tvsu.Beans;
using Tvsu.Coreq;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Engine.Process;
using Tvsu.Installer;
using Tvsu.Sdk;
using Tvsu.UpdateHistory;
using Tvsu.Util;
using Tvsu.Util.Log;
using XmlPackageProcessor = Telrevex.XmlPackageProcessor;

namespace Tvsukernel.Logic
{
    /**
     * This class assumes no existing components (SDK or GUI), and
     * then starts them. Therefore, the call to startGUI() must be the one that
     * creates the application window.
     */
    public class GUIController
    {
        /// <summary>
        /// Folder under the application data directory that holds the downloaded executable;
        /// UTS_FILE is the executable inside it whose signature ShowErrorMessage checks before a
        /// restart, and the whole folder is deleted when that check fails.
        /// </summary>
        private static readonly string UTS_FILE_DIRECTORY = System.IO.Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\newclient");
        private static readonly string UTS_FILE = UTS_FILE_DIRECTORY + @"\uts.exe";

        /**
         * Our logger.
         */
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Set once by the constructor and used for every query and change of update status; the
        /// public Sdk property returns the same instance.
        /// </summary>
        private SuSdk sdk;
        private FlowScreens.MainFrame mainframe;
        private GUIModel model;
        private EnvironmentManager environment;
        private ProgressThread progressthread;

        /// <summary>
        /// Read from Tools.SystemVendor in the constructor.
        /// </summary>
        private Tools.Vendor systemVendor = Tools.Vendor.OTHER;
        private String richHead = String.Empty;
        private String richBody = String.Empty;

        /// <summary>
        /// Handler arrays built once in the constructor and passed to the main frame with a screen
        /// name in SetScreen, or exposed through NavigationEvents and UpdateEvents for controls
        /// that fetch them themselves.
        /// </summary>
        private RoutedEventHandler[] navigationevents;
        private RoutedEventHandler[] searchevents;
        private RoutedEventHandler[] searchprogressevents;
        private RoutedEventHandler[] picklistevents;
        private RoutedEventHandler[] updateevents;
        private RoutedEventHandler[] reviewevents;
        private RoutedEventHandler[] evritraOfferevents;
        private RoutedEventHandler[] installevents;
        private RoutedEventHandler[] up2dateevents;
        private RoutedEventHandler[] resultsevents;
        private RoutedEventHandler[] settingsevents;
        private RoutedEventHandler[] hiddenevents;

        /// <summary>
        /// Shared dialog state: a caller fills message, title and messagetype, ShowMessage reads
        /// them, and the user's answer lands in messagechoice, so these must be set before each
        /// Dispatcher.Invoke and read right after it.
        /// </summary>
        private Messages.MessageType messagetype = Messages.MessageType.INFORMATION;
        private Messages.MessageChoice messagechoice = Messages.MessageChoice.ACCEPT;
        /// <summary>
        /// Answers written by ShowLicenseNotice and ShowPackageLicense respectively; callers read
        /// them right after the Dispatcher call returns.
        /// </summary>
        private LicenseNotice.Choice licensenoticechoice = LicenseNotice.Choice.ACCEPT;
        private LicenseNotice.Choice licenseaccepted = LicenseNotice.Choice.ACCEPT;

        /// <summary>
        /// Text, title and masthead for the next ShowMessage call; each dialog-raising method
        /// overwrites them before showing.
        /// </summary>
        private String message = String.Empty;
        private String title = String.Empty;
        private String masthead = String.Empty;

        /// <summary>
        /// Inputs for ShowPackageLicense: the license file path from the SDK and the update title
        /// for the dialog caption.
        /// </summary>
        private String filepath = String.Empty;
        private String dialogtitle = String.Empty;
        /// <summary>
        /// True once the pick list is shown while expired or not-supported updates exist; whichever
        /// of close, review, cancel, empty list or offer page comes next calls
        /// DeleteExpiredAndNotSupportedUpdates, which clears it again.
        /// </summary>
        private bool expirednotsupported = false;

        private LicenseNotice.LicenseType licenseType = LicenseNotice.LicenseType.Readme;

        /// <summary>
        /// Kept by SetScreen: true only on the search or install progress screens, where
        /// AskBeforeClosing must stop the running thread before the window may close.
        /// </summary>
        private bool isprogressscreen = false;
        /// <summary>
        /// Set when an install includes a forced or immediate reboot; it skips the close question
        /// and keeps ShowRebootMessage from asking again after installation. A successful cancel
        /// resets it.
        /// </summary>
        private bool rebooting = false;
        private bool forceRebootDueToRebootDelayed = false;
        /// <summary>
        /// Set when a close request comes during a critical step that cannot be stopped; any later
        /// AskBeforeClosing call then returns false without asking.
        /// </summary>
        private bool closing = false;
        /// <summary>
        /// True while the install thread is paused through PauseInstall; cancel and close paths
        /// check it to ask about the paused install first.
        /// </summary>
        private bool pausing = false;
        /// <summary>
        /// Set once the progress thread has been stopped for exit; from then on ShowErrorMessage
        /// shows nothing.
        /// </summary>
        private bool exiting = false;

        /// <summary>
        /// Parts of the command line built in SaveTaskScheduler; each starts and ends with a space
        /// so they can be joined directly with the values between them.
        /// </summary>
        private const String ACTION_PARAM = " /execute ";
		private const String DIRECTORY_PARAM = " /directory ";
		private const String INSTALL_TYPE_PARAM = " /type COMMAND ";
		private const String ARGS_PARAM = " /arguments ";

        private const int REBOOT_TIMEOUT = 5;

        /// <summary>
        /// Win32 FindWindow, limited to System32 for loading; used to find the credential dialog by
        /// its window title.
        /// </summary>
        [DllImport("User32", EntryPoint = "FindWindow")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr FindWindow(string className, string windowName);
        /// <summary>
        /// Win32 SendMessage, used to post a WM_USER message to the credential dialog when a search
        /// is cancelled.
        /// </summary>
        [DllImport("User32", EntryPoint = "SendMessage")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Stores the SDK and model and builds the handler arrays; the main frame is not created
        /// here, so no dialog method works until StartGUI has run.
        /// </summary>
        public GUIController(SuSdk s, GUIModel mo)
        {
            logger.Fine("Creating GUIController...");

            environment = EnvironmentManager.Instance;
            sdk = s;
            model = mo;
            systemVendor = Tools.SystemVendor;

            // Navigation panel handlers, fetched by the panel through NavigationEvents rather than
            // passed in SetScreen.
            navigationevents = new RoutedEventHandler[] {
                new RoutedEventHandler(BackToMain),
                new RoutedEventHandler(SearchUpdates),
                new RoutedEventHandler(ShowDeferred),
                new RoutedEventHandler(ShowScheduler),
                new RoutedEventHandler(ShowHistory),
                new RoutedEventHandler(ShowHidden)
            };

            // Welcome screen, set by BackToMain: its only action starts a search.
            searchevents = new RoutedEventHandler[] {
                new RoutedEventHandler(SearchUpdates)
            };

            searchprogressevents = new RoutedEventHandler[] {
                new RoutedEventHandler(CancelSearch)
            };

            // Used for both the pick list and the deferred screen: continue to the offer page,
            // cancel, or react to the list becoming empty.
            picklistevents = new RoutedEventHandler[] {
                new RoutedEventHandler(EvritraOfferPage),
                new RoutedEventHandler(CancelPickList),
                new RoutedEventHandler(EmptyPickList)
            };

            // Per-update link actions, fetched by update rows through UpdateEvents; ShowUrl
            // expects the URL string itself as the sender.
            updateevents = new RoutedEventHandler[] {
                new RoutedEventHandler(ShowDetails),
                new RoutedEventHandler(ShowLicense),
                new RoutedEventHandler(HideUpdate),
                new RoutedEventHandler(RestoreUpdate),
                new RoutedEventHandler(ShowUrl)
            };

            // Review screen: back to the offer page, install the selection, or cancel.
            reviewevents = new RoutedEventHandler[] {
                new RoutedEventHandler(EvritraOfferPage),
                new RoutedEventHandler(InstallUpdates),
                new RoutedEventHandler(CancelPickList)
            };

            // Offer screen: back to the pick list, forward to review, or cancel.
            evritraOfferevents = new RoutedEventHandler[] {
                new RoutedEventHandler(SetPickList),
                new RoutedEventHandler(ReviewUpdates),
                new RoutedEventHandler(CancelPickList)
            };

            // Install progress screen: cancel, and a pause button that PauseInstall toggles
            // between pause and continue.
            installevents = new RoutedEventHandler[] {
                new RoutedEventHandler(CancelInstall),
                new RoutedEventHandler(PauseInstall)
            };

            up2dateevents = new RoutedEventHandler[] {
                new RoutedEventHandler(BackToMain)
            };

            resultsevents = new RoutedEventHandler[] {
                new RoutedEventHandler(BackToMain)
            };

            // Schedule screen: save or cancel the scheduler settings.
            settingsevents = new RoutedEventHandler[] {
                new RoutedEventHandler(SaveSettings),
                new RoutedEventHandler(CancelSettings)
            };

            // Hidden updates screen, whose only action reloads the same screen.
            hiddenevents = new RoutedEventHandler[] {
                new RoutedEventHandler(ShowHidden)
            };
        }
        
        [Description("Gets the ProgressThread that performs the progress report task.")]
        public ProgressThread ProgressThread
        {
            get { return progressthread; }
        }

        [Description("Gets the Sdk instance.")]
        public SuSdk Sdk
        {
            get { return sdk; }
        }

        [Description("Gets the GUIModel instance.")]
        public GUIModel Model
        {
            get { return model; }
        }

        [Description("Gets the Navigation Panel's events")]
        public RoutedEventHandler[] NavigationEvents
        {
            get { return navigationevents; }
        }

        [Description("Gets the Updates to be displayed on the PickList screen. This array includes the Expired and Not Supported updates too.")]
        public Update[] PickListUpdates
        {
			// Joins the model's pick list with the SDK's not-supported and then expired updates,
			// in that order, so the pick list shows updates that will be removed later too.
			get { return Tools.JoinLists(model.PickListUpdates, Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.NOTSUPPORTED), sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED))); }
        }

        [Description("Gets the events that each update can perform (show readme, license, hide...)")]
        public RoutedEventHandler[] UpdateEvents
        {
            get { return updateevents; }
        }

		/// <summary>
		/// Reads FreeSpace for the model's logical disk through WMI. A ManagementException on the
		/// first try restarts the WMI service and retries once; a second failure is thrown to the
		/// caller. Example: retries 0, query fails, service restarted, retries 1, query fails
		/// again, exception thrown.
		/// </summary>
		[Description("Gets the free disk space, in bytes.")]
		private Int64 FreeDiskSpace
		{
			get
			{
				String freespace = "0";
				Int32 retries = 0;
				while (true)
				{
					// do not dispose ManagementObject: dispose is fatal for the application due to external library implementation
					try
					{
						// The device id is quoted into the WMI object path, so model.LogicalDisk
						// must be a drive id such as "C:".
						System.Management.ManagementObject disk = new System.Management.ManagementObject("win32_logicaldisk.deviceid=\"" + model.LogicalDisk + "\"");
						disk.Get();
						freespace = disk["FreeSpace"].ToString();
					}
					catch (System.Management.ManagementException me)
					{
						if (retries < 1)
						{
							retries++;
							Tools.RestartWMIService();
							continue;
						}
						else
							throw me;
					}
					break;
				}
				// FreeSpace comes back as an unsigned byte count; parsing it into Int64 gives the
				// value compared against DiskSpaceNeeded.
				return Int64.Parse(freespace);
			}
		}

        /**
         * Changes the screen.
         */
        private void SetScreen(String screen, RoutedEventHandler[] eh)
        {
            // Records whether the new screen is a progress screen before switching, then updates
            // the model before the main frame. Any exception is logged and swallowed, so a failed
            // switch leaves the old screen showing with the model already pointing at the new
            // name.
            try
            {
                if (screen.Equals(ScreenNames.SEARCH_PROGRESS) ||
                    screen.Equals(ScreenNames.INSTALL_PROGRESS))
                    isprogressscreen = true;
                else
                    isprogressscreen = false;

                model.CurrentScreen = screen;
                mainframe.SetScreen(screen, eh);
            }
            catch (Exception ex)
            {
                logger.Severe("Could not set the ActionScreen " + screen + " due to:" + ex.ToString());
            }
        }


        /**
         * Displays a message in a Dialog box.
         */
        private void ShowMessage()
        {
            // Locks the shared message object so two threads cannot show a dialog at once; the
            // answer is kept in messagechoice for the caller that started the Invoke.
            lock (model.Messages)
            {
                messagechoice = Messages.ShowStaticMessage(message, title, messagetype, false);
            }
        }

        /**
         * Displays a License Agreement for an Update in a Dialog box.
         */
        private void ShowPackageLicense()
        {
            // Runs on the UI thread through Dispatcher.Invoke; AskForLicenseAgreement reads
            // licenseaccepted after the call returns.
            licenseaccepted = LicenseNotice.ShowTextDialog(filepath, dialogtitle, licenseType);
        }

        /**
         * Displays a License Notice in a Dialog box.
         */
        private void ShowLicenseNotice()
        {
            // Shows the notice of the type currently in licenseType; callers set that field first
            // and read licensenoticechoice afterwards.
            licensenoticechoice = LicenseNotice.ShowLicenseNotice(licenseType);
        }

        /// <summary>
        /// Asks whether to stop the search, but only when no other message is visible; with a
        /// message already open it returns false and the search goes on. On acceptance it also
        /// signals the credential dialog so a pending login prompt does not block the stop.
        /// </summary>
        private bool CancelSearching()
        {
            bool ret = false;
            if(!model.Messages.IsVisible)
            {
                message = ResourceManager.GetString("STOP_SEARCH_UPDATES_MESSAGE");
				title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.QUESTION;

                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
                if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
                {
                    ret = true;
                    SendMessageToCredentialDialog();
                }
            }
            return ret;
        }

        /// <summary>
        /// Looks for a top-level window titled LoginDialog and, if one exists, sends it a WM_USER
        /// message with fixed wParam and lParam values; if none is found nothing is sent.
        /// </summary>
        private static void SendMessageToCredentialDialog()
        {
			const uint WM_USER = 0x0400;
            IntPtr lParam = new IntPtr(2048); //512x4
            IntPtr wParam = new IntPtr(8);

            string strDlgName = "LoginDialog";
            IntPtr dialog = new IntPtr(0);

            dialog = FindWindow(null, strDlgName);
            if (!dialog.Equals(IntPtr.Zero))
            {
                SendMessage(dialog, WM_USER, wParam, lParam);
            }
        }

		/// <summary>
		/// Asks whether to discard unsaved schedule changes; true only when the user accepts.
		/// </summary>
		private bool CancelOperation()
		{
			bool ret = false;
			message = ResourceManager.GetString("CANCEL_OPERATION_MESSAGE");
			title = ResourceManager.ProductName;
			messagetype = Messages.MessageType.QUESTION;

			mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
			{
				ret = true;
			}
			return ret;
		}

        /// <summary>
        /// Asks whether to cancel; used both by the install progress screen and by pick list
        /// cancelling, and true only on acceptance.
        /// </summary>
        private bool CancelInstallation()
        {
            bool ret = false;
            message = ResourceManager.GetString("CANCEL_INSTALLATION_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = Messages.MessageType.QUESTION;

            mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Second question shown when a cancel or close arrives while the install is paused; a
        /// false result makes callers resume the paused thread.
        /// </summary>
        private bool CancelPausedInstallation()
        {
            bool ret = false;
            message = ResourceManager.GetString("CANCEL_PAUSED_INSTALLATION_MESSAGE");
            title = ResourceManager.ProductName;
            messagetype = Messages.MessageType.QUESTION;

            mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Shows a reboot notice with the resource text for the given key plus the list of affected
        /// update titles, and returns true when the user accepts. On acceptance, when the
        /// connection-settings dialog flag is set, it saves the settings and writes the window
        /// state to the registry so it can be restored after the reboot.
        /// </summary>
        private bool RebootSystemMessage(String message, String updateTitles = "")
        {
            bool ret = false;
            this.message = ResourceManager.GetString(message) + "\r\n\r\n" + updateTitles;
            title = ResourceManager.ProductName;
            messagetype = Messages.MessageType.INFORMATIONWITHCANCEL;

            mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
            {
                //WindowState get lost after reboot so we need to Save
                //the state in registry key to be restored later on
                try
                {
                    // The registry value is rewritten only when it disagrees with the window:
                    // Maximized window and stored Normal becomes Maximized, non-maximized window
                    // and stored Maximized becomes Normal. Any failure here is swallowed and the
                    // method still returns true.
                    if (Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog)
                    {
                        Tvsukernel.Properties.Settings.Default.Save();
                        //record the current state of window state
                        if (System.Windows.WindowState.Maximized == this.mainframe.WindowState)
                        {
                            string strwindowstate = Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE
                                                    , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "WindowState").ToString();
                            if ("Normal" == strwindowstate)
                            {
                                Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE
                                                               , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "WindowState", "Maximized");
                            }
                        }
                        else
                        {
                            string strwindowstate = Telrevex.Util.RegistryUtilities.ReadSZ(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE
                                                                    , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "WindowState").ToString();
                            if ("Maximized" == strwindowstate)
                            {
                                Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE
                                                               , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "WindowState", "Normal");
                            }
                        }
                    }
  
                }
                catch (Exception ex)
                {
                }
                ret = true;
            }
            return ret;
        }

        /**
         * Closes the application and restarts the system.
         */
        private void RebootSystem()
        {
            // Exports update history to WMI first, while the SDK is still running; then the SDK is
            // shut down, the restart is requested, the log closed, the UNC server process ended
            // when a kill function exists, and the environment exited.
            if (EnvironmentManager.ExportToWmi)
            {
                new UpdateHistoryManager().ExportUpdateHistoryToWmi();
            }

            sdk.ShutDownApplication();
            ExitWindows.RestartSystem();
            logger.Close();

            if (DllImportWrapper.KillProcessFunc != null)
            {
                DllImportWrapper.KillProcessFunc("UNCServer.exe");
            }

            Tools.SUExitEnvironment();
        }


        /**
         * This function starts the GUI part, including the main window, any
         * construction dialog (eg. Splash), and finally shows the Welcome screen.
         */
        public void StartGUI(bool clearFolder)
        {
            // The App must exist and be initialized before MainFrame is created, because MainFrame
            // is the window Run later shows. The first screen follows model.CurrentScreen; a
            // screen not listed here gets no handler call before Run.
            Startup.MyApp = new App();
            Startup.MyApp.InitializeComponent();
            logger.Info("Starting GUI...");

            mainframe = new FlowScreens.MainFrame();
            logger.Info("MainFrame created successfully");
            mainframe.SetController(this);

            if (model.CurrentScreen.Equals(ScreenNames.WELCOME))
            {
                logger.Info("GUI -- Welcome screen");
                BackToMain(this, EventArgs.Empty);
            }
            else if (model.CurrentScreen.Equals(ScreenNames.SEARCH_PROGRESS))
            {
                logger.Info("GUI -- Search Progress screen");
                SearchUpdates(this, EventArgs.Empty);
            }
            else if (model.CurrentScreen.Equals(ScreenNames.PICK_LIST))
            {
                logger.Info("GUI -- Pick List screen");
                SetPickList();
            }
            else if (model.CurrentScreen.Equals(ScreenNames.DEFERRED))
            {
                logger.Info("GUI -- Deferred screen");
                ShowDeferred(this, EventArgs.Empty);
            }
            else if (model.CurrentScreen.Equals(ScreenNames.RESULTS))
            {
                logger.Info("GUI -- Results screen");
                ShowResults();
            }
            else if (model.CurrentScreen.Equals(ScreenNames.INSTALL_PROGRESS))
            {
                logger.Info("GUI -- Install Progress screen");
                ShowInstallProgress(this, EventArgs.Empty);
            }
            else if (model.CurrentScreen.Equals(ScreenNames.HISTORY))
            {
                logger.Info("GUI -- HISTORY screen");
                ShowHistory(this, EventArgs.Empty);
            }

            // Lets the first screen render before the splash window is closed, so the user never
            // sees an empty window.
            App.DoEvents();
            Tools.KillSplash();

            // In manual launch mode the metrics consent dialog may appear before the message loop
            // starts.
            if ("manual" == MetricCollection.LaunchMode)
            {
                ShowMetricsConfirmationDialog();
            }

            // Starts the WPF application with the main frame as its window; this call blocks until
            // the application ends.
            Startup.MyApp.Run(this.mainframe);
        }

        /**
         * This function checks out if the user truly wants to close the application.
         * Waning: environment.AskBeforeClosing adds functional complexity here
         */
        public bool AskBeforeClosing()
        {
            // Decides whether the window may close. Without a question (ask setting off, or a
            // reboot underway) the answer is yes; with one, ACCEPT or DONOTSHOW allow closing and
            // DONOTSHOW also turns the question off. On a progress screen the thread must stop
            // first; if it cannot, closing is set and the window stays open.
            logger.Info("Close System Update?");
            bool ret = false;
            Messages.MessageChoice messagechoice = Messages.MessageChoice.ACCEPT; // default to accept

            if (!closing)
            {
                // Expired and not-supported updates are removed before closing, whatever the user
                // answers next.
                if (expirednotsupported)
                {
                    DeleteExpiredAndNotSupportedUpdates();
                }

                if (!rebooting && Tools.ParseTrueFalse(environment.AskBeforeClosing))
                {
                    try
                    {
                        // A failure to show the question counts as acceptance so the application
                        // can still close.
                        messagechoice = Dialogs.Messages.ShowStaticMessage(ResourceManager.GetString("CLOSE_APPLICATION_MESSAGE"), ResourceManager.ProductName, Messages.MessageType.QUESTION, true);
                    }
                    catch(Exception)
                    {
                        // Could not display right message, then exit by default
                        messagechoice = Messages.MessageChoice.ACCEPT;		
                    }

                    if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
                    {
                        ret = true;
                    }
                    else if (messagechoice.Equals(Messages.MessageChoice.DONOTSHOW))
                    {
                        ret = true;
                        environment.AskBeforeClosing = "NO";
                    }
                    //else ret=false, so the user didn't till respond.
                    //The system doesn't know if it's ok to close.
                }
                else
                {
                    ret = true;
                }

                // A paused install is asked about first; if the user declines to cancel it, the
                // pause data is deleted and the thread resumed before Stop is called.
                if (ret && isprogressscreen)
                {
                    if (pausing)
                    {
                        pausing = false;
                        if (!CancelPausedInstallation())
                        {
                            sdk.DeletePauseUpdates();
                            progressthread.Pause(false);
                        }
                    }

                    // Only a CancelSuccessful status allows exit, and exiting then silences later
                    // error dialogs. Any other status means a critical step is running, so the
                    // close is refused and later close requests are refused too.
                    if (progressthread.Stop("EXIT").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
                    {
                        exiting = true;
                        ret = true;
                    }
                    else
                    {
                        logger.Info("Critical process running... Application will close when the process finishes.");
                        closing = true;
                        ret = false;
                    }
                }
            }

            logger.Info("Application will close now? " + ret);
            return ret;
        }

		/**
		  * This function checks out if the user accepts a specific update's License Agreement.
		  */
		public bool AskForLicenseAgreement(Update u)
		{
			// Shows the package license and returns whether the user accepts. A decline gets a
			// second question; accepting that still returns true. Any choice other than ACCEPT or
			// DECLINE in the license dialog returns false.
			logger.Info("Asking for user approval on a License agreement: " + u.Title);
			bool ret = false;
			filepath = sdk.GetLicense(u);
			dialogtitle = u.Title;
			licenseType = LicenseNotice.LicenseType.PackageLicense;

			mainframe.Dispatcher.Invoke(new Action(ShowPackageLicense));
			if (licenseaccepted.Equals(LicenseNotice.Choice.DECLINE))
			{
				message = ResourceManager.GetString("PACKAGE_LICENSE_MESSAGE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.QUESTION;

				logger.Info("A second-chance for accepting a package license is displayed for: " + u.Title);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
				if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
				{
					ret = true;
				}
			}
			else if (licenseaccepted.Equals(LicenseNotice.Choice.ACCEPT))
			{
				ret = true;
			}

			logger.Info("User accepted " + u.Title + "? " + ret);
			return ret;
		}



		/**
		 * This function checks out if the user accepts a License Notice.
		 */
		public bool DisplayLicenseNotice(LicenseNotice.LicenseType type)
		{
			// Returns true at once when the notice is off for this session. ACCEPT turns it off
			// only for the session; DONOTSHOW turns off the stored setting. Any other choice
			// returns false and leaves both flags unchanged.
			logger.Info("Displaying License Notice.");
			model.Messages.HideMessage();
			bool ret = false;
			if (model.SessionDisplayLicenseOnPickList)
			{
				licenseType = type;
				mainframe.Dispatcher.Invoke(new Action(ShowLicenseNotice));
				if (licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT))
				{
					ret = true;
					model.SessionDisplayLicenseOnPickList = false;
				}
				else if (licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW))
				{
					ret = true;
					model.DisplayLicenseOnPickList = false;
				}
			}
			else
			{
				ret = true;
			}
			return ret;
		}

        /**
         * Shows an Exception with the corresponding message
         * to the user
         */
        public void ShowErrorMessage(Exception e)
        {
            // Once the application is exiting no error dialog is shown; otherwise any open message
            // is hidden first so the error dialog does not stack on top of it.
            if (exiting)
            {
                return;
            }

            //first hide any active popup messages
            model.Messages.HideMessage();

            // A restart request shows the notice and records in the registry whether the user
            // accepted. The executable in UTS_FILE_DIRECTORY must pass the trust check; if it does
            // not, an error is shown, the folder deleted and the application shut down and exited.
            // Then the SDK is shut down, a restart requested and the environment exited.
            if (e is RestartNeededException)
            {
                message = ResourceManager.GetString("MSG_UTS");
                title = ResourceManager.GetString("TXT_UTS_TITLE");
                messagetype = Messages.MessageType.INFORMATION;

                logger.Info("UTS will be applied.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
                if (messagechoice == Messages.MessageChoice.ACCEPT)
                {
                    Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "utsaccepted", "true");
                }

                if (FileValidator.GetTrustStatus(UTS_FILE) != TrustStatus.VALID)
                {
                    message = "";
                    title = ResourceManager.GetString("TXT_UTS_TITLE");
                    messagetype = Messages.MessageType.UTSERROR;

                    logger.Info("UTS validated failed.", e);
                    mainframe.Dispatcher.Invoke(new Action(ShowMessage));
                    Telrevex.Util.DiskUtilities.DeleteDirectory(UTS_FILE_DIRECTORY);
                    sdk.ShutDownApplication();
                    logger.Close();

                    Tools.SUExitEnvironment();
                }

                // Shutdown runs before RestartApplication so the new instance starts after the SDK
                // has released its resources.
                sdk.ShutDownApplication();
                SuSdk.RestartApplication();
                logger.Close();

                Tools.SUExitEnvironment();

            }
            else if (e is EgatherException)
            {
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
				title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                logger.Info("Error while gathering user information.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
            else if (e is Tvsu.Engine.Process.MappingInterfaceException)
            {
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                logger.Info("Error while gathering user information.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
			else if (e is HelloProcessException)
			{
                message = ResourceManager.GetString("HELLO_ERR_PROCESS");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while gathering user information.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.FileDownloader.CertificateValidationException)
			{
				message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Error establishing a trusted connection.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.FileDownloader.DownloadException)
			{
				message = ResourceManager.GetString("MSG_ERR_DOWNLOADING");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Error while downloading packages.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.FileDownloader.ConnectException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_HTTPS");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.FileDownloader.NotEnoughDiskSpace)
			{
				message = ResourceManager.GetString("MSG_ERR_NOT_ENGH_SPACE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Not enough disk space.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.ConnectionSettings.ProxyAuthenticationCanceledException)
			{
//			     ignore
			}
			else if (e is Telrevex.ConnectionSettings.ProxyAuthenticationException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY_PASSWORD");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Incorrect authentication information provided.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.ConnectionSettings.ProxyConnectionException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_PROXY");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to Proxy server.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.ConnectionSettings.SocksConnectionException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_SOCKS");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to Socks server.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.ConnectionSettings.AutoScriptEvaluationException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_AUTOPROXY");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Error evaluating autoconfiguration script.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.UNC_Authenticator.ConnectionFailureException)
			{
				message = ResourceManager.GetString("MSG_ERR_CONNECT_FAILURE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Unable to connect to the local repository.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException)
			{
				message = ResourceManager.GetString("CORRUPTED_DATABASE_MESSAGE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("The Local Repository database was deleted, or is corrupted.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is HelpCenterServiceDisableException)
			{
				message = ResourceManager.GetString("QUEST_DISABLED_MESSAGE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Contact Quest is disabled.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.Helpcenter.Quest.NoResultsFoundException)
			{
				logger.Info("No results found on Quest for the current system.", e);
			}
			else if (e is HelpCenterInvalidServerException)
			{
				message = ResourceManager.GetString("QUEST_NO_HTTPS_MESSAGE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Error trying to connect to an invalid Server.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.Helpcenter.Quest.CatalogNotFoundException || e is Telrevex.Helpcenter.Quest.CatalogDescNotFoundException || e is Telrevex.Helpcenter.Quest.CatalogDescEmptyException)
			{
				message = ResourceManager.GetString("CATALOG_NOT_FOUND_MESSAGE");
				title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ErrorShowSupportLink;

				logger.Info("Error trying to connect to an invalid Server.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if (e is Telrevex.Helpcenter.Quest.CatalogErrorException)
			{
                // The CRC failure is recognised only by an exact match of the exception message
                // text; any other catalog error gets the general catalog message.
                if (e.Message == "CRC Match Failed")
                    this.message = ResourceManager.GetString("CATALOG_CRC_ERROR_MESSAGE");
                else
                    this.message = ResourceManager.GetString("CATALOG_ERROR_MESSAGE");
				this.title = ResourceManager.ProductName;
				this.messagetype = Messages.MessageType.ERROR;

				logger.Info("Error trying to connect to an invalid Server.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
            else if (e is PackageContentServerProtocolException)
            {
                message = ResourceManager.GetString("MSG_ERR_INVALID_SERVER");
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                logger.Info("Error contacting the Content Server.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
            else if (e is Telrevex.UNC_Authenticator.UNCInvalidConnectionException)
            {
                // The exception message is passed as an argument into the localized text, so the
                // user sees the failing share.
                message = ResourceManager.GetString("MSG_ERR_INVALID_UNC_CONNECTION", e.Message);
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                logger.Info("Error trying to connect to share folder. No network or address invalid", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
            else if ((e is System.IO.FileNotFoundException) && (e.Message!=null) && e.Message.Contains("SocksSSLConnector.dll"))
            {
                // A missing SocksSSLConnector.dll is shown as a missing runtime: two resource
                // texts with the required package name between them.
                message = ResourceManager.GetString("REDISTRIBUTABLE_REQUIRED_TEXT");
                message += "\n\n" + "Microsoft Visual C++ 2013 Redistributable Package (x86)" + "\n\n";
                message += ResourceManager.GetString("REDISTRIBUTABLE_REQUIRED2_TEXT");
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                logger.Info("Unknown error was encountered.", e);
                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
            else if (e is Tvsu.Engine.UnknownException)
			{
				message = ResourceManager.GetString("QUEST_UNAVAILABLE_MESSAGE");
                title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Info("Unknown error was encountered.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
			else if(e is UserCancelException || e is HostedRepositoryException)
			{
				//no need to show message
			}	
			else
			{
				// Fallback for any exception type not matched above; the text is not localized and
				// the event is logged as severe.
				message = "Exception Not Expected was encountered!";
                title = ResourceManager.ProductName;
				messagetype = Messages.MessageType.ERROR;

				logger.Severe("This exception was NOT expected. This is supposed to never be logged.", e);
				mainframe.Dispatcher.Invoke(new Action(ShowMessage));
			}
		}

        /**
         * Closes the application
         */
        public void ShutdownApplication()
        {
            // Same order as RebootSystem without the restart: the SDK is shut down and the log
            // closed before the UNC server is killed and the environment exited.
            logger.Info("Shutting down the application");
            sdk.ShutDownApplication();
            logger.Close();

            if (DllImportWrapper.KillProcessFunc != null)
            {
                DllImportWrapper.KillProcessFunc("UNCServer.exe");
            }

            Tools.SUExitEnvironment();
        }

        /**
         * Checks out if there are Deferred Updates than can be installed. Otherwise,
         * shows "Welcome"
         * This code is executed when other screens than "Search Updates" are displayed first.
         */
        public bool OnFirstRunResume()
        {
            // Resumes a saved install: when updates marked to install or to defer remain and no
            // message is open, the user is asked whether to continue. Accepting sets them in the
            // model and shows the install progress screen in pause-and-resume mode; declining
            // deletes the saved pause data. With a message already open it returns false without
            // asking.
            bool ret = false;
            Update[] updates = sdk.GetUpdatesByStatus(UpdateStatus.TOBEINSTALLED);
            Update[] defers = sdk.GetUpdatesByStatus(UpdateStatus.TODEFER);

            if (updates.Length > 0 || defers.Length > 0)
            {
                if (!model.Messages.IsVisible)
                {
                    message = ResourceManager.GetString("LAST_SAVED_INSTALLATION_MESSAGE");
					title = ResourceManager.ProductName;
                    messagetype = Messages.MessageType.QUESTION;

                    mainframe.Dispatcher.Invoke(new Action(ShowMessage));
                    if (messagechoice.Equals(Messages.MessageChoice.ACCEPT))
                    {
                        ret = true;
                    }
                    else
                    {
						sdk.DeletePauseUpdates();
                    }
                }
                if (ret)
                {
                    // The thread is created before the screen changes so the progress screen finds
                    // it ready.
                    progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
                    model.UpdatesToInstall = updates;
                    model.UpdatesToDefer = defers;
                    model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
                    mainframe.SetPauseAndResumeMode();
                    SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
                }
            }
            return ret;
        }

        /** Shows the metrics confirmation dialog */
        public void ShowMetricsConfirmationDialog()
        {
            // Shown only when no policy controls metrics (the policy check returns null) and the
            // stored setting is neither YES nor NO; after the dialog the application-opened event
            // is recorded in manual mode. Any exception is swallowed.
            try
            {
                if ((null == EnvironmentManager.IsMetricsEnabledByPolicy())
                    && ("YES" != EnvironmentManager.Instance.MetricsEnabled)
                    && ("NO" != EnvironmentManager.Instance.MetricsEnabled))
                {
                    ResourceManager.Nls = Tvsu.Nls.NlsResources.Instance;
                    MetricsSetting frm = new MetricsSetting();
                    frm.ShowDialog();

                    MetricCollection.AppOpened("manual");
                }
            }
            catch { }
        }

        /**
         * Checks out if there are Undeferred Updates to install.
         */
        public static bool HasUpdatesToInstall(Update[] ups)
        {
            // True as soon as one update is not hidden, not declined, not deferred and not of URL
            // severity. An empty array gives false; a null array throws in foreach.
            bool ret = false;

            foreach (Update u in ups)
            {
                if (!u.Package.Hide && u.Status != UpdateStatus.DECLINED
                    && u.Status != UpdateStatus.DEFERRED
                    && XmlPackageProcessor.SeverityType.Url != u.Package.Severity.Type)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /**
         * Checks out if there are Critical Updates to install.
         */
        public static bool HasCriticalUpdates(Update[] ups)
        {
            // Same filter as HasUpdatesToInstall, but an update counts only when its severity is
            // Critical; an empty array gives false.
            bool ret = false;

            foreach (Update u in ups)
            {
                if (!u.Package.Hide && u.Status != UpdateStatus.DECLINED
                    && u.Status != UpdateStatus.DEFERRED
                    && XmlPackageProcessor.SeverityType.Critical == u.Package.Severity.Type)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /**
         * Searches the Updates available for the current system.
         */
        private void SearchUpdates(object sender, System.EventArgs args)
        {
            // A saved installation takes priority: when OnFirstRunResume resumes it, no search
            // starts.
            if (OnFirstRunResume())    //display "last saved installation" first
            {
                return;
            }

            logger.Info("Starting the Search process...");
            // Creating the thread before switching to the search progress screen is what starts
            // the search; the thread is kept in progressthread for cancelling.
            progressthread = new ProgressThread(this, ProgressThread.ProgressType.SEARCH);
            SetScreen(ScreenNames.SEARCH_PROGRESS, searchprogressevents);
        }

        /**
         * Displays the Deferred Updates found in a previous search.
         */
        private void ShowDeferred(object sender, System.EventArgs args)
        {
            logger.Info("Displaying the Deferred Updates screen...");

            // Reloads stored update data so the deferred list reflects changes made elsewhere,
            // then loads co-requisites for the deferred updates before they reach the model.
            sdk.ReloadUpdateData();

            Update[] deferred = new LoadCoreqsProcessor().ProcessUpdates(sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED));
            model.DeferredUpdates = deferred;

            // The deferred screen reuses the pick list handlers.
            SetScreen(ScreenNames.DEFERRED, picklistevents);
        }

        /**
         * Displays the Schedule Updates screen.
         */
        private void ShowScheduler(object sender, System.EventArgs args)
        {
            logger.Info("Displaying the Schedule Updates screen...");

            // The schedule screen gets the save and cancel handlers.
            SetScreen(ScreenNames.SCHEDULE_UPDATES, settingsevents);
        }

        /**
         * Displays the list of packages successfully applied
         */
        private void ShowHistory(object sender, System.EventArgs args)
        {
            logger.Info("Displaying the Installation History screen...");
            // History lists successful, failed, need-reboot and canceled updates, joined in that
            // order; the history screen gets no handler array.
            model.HistoryUpdates = Tools.JoinLists(Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.SUCCESSFUL), sdk.GetUpdatesByStatus(UpdateStatus.FAILED)), Tools.JoinLists(sdk.GetUpdatesByStatus(UpdateStatus.NEEDREBOOT),sdk.GetUpdatesByStatus(UpdateStatus.CANCELED)));
            SetScreen(ScreenNames.HISTORY, null);
        }

        /**
        * Displays the list of hidden updates
        */
        private void ShowHidden(object sender, System.EventArgs args)
        {
            logger.Info("Displaying the Hidden Updates screen...");

            // Reloads stored data so updates declined since the last query show up in the hidden
            // list.
            sdk.ReloadUpdateData();

            Update[] hidden = sdk.GetUpdatesByStatus(UpdateStatus.DECLINED);
            model.HiddenUpdates = hidden;

            SetScreen(ScreenNames.HIDDEN, hiddenevents);
        }

        /**
         * Displays the Install Progress screen, passing the updates to install in the GUIModel.
         */
        private void ShowInstallProgress(object sender, System.EventArgs args)
        {
            // Chooses what to install: the OOBE list when the default-update flag is set or that
            // list is not empty, otherwise SDK updates with status TOINSTALL. With the default
            // flag set and no OOBE list the model gets null, which the check below allows.
            logger.Info("Displaying the Install Progress screen...");

            progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);

            if (EnvironmentManager.BDefaultUpdate ||
                (EnvironmentManager.UpdatesToInstallForOOBE != null && EnvironmentManager.UpdatesToInstallForOOBE.Length != 0))
			{
				model.UpdatesToInstall = EnvironmentManager.UpdatesToInstallForOOBE;
			}
			else
			{
				model.UpdatesToInstall = sdk.GetUpdatesByStatus(UpdateStatus.TOINSTALL);
			}

            // Any update with a forced or immediate reboot sets rebooting, which suppresses the
            // close question and the later reboot prompt; the loop stops at the first match.
            if (model.UpdatesToInstall != null && model.UpdatesToInstall.Length != 0)
            {
                foreach (Update update in model.UpdatesToInstall)
                {
                    if (update.Package.Reboot != null)
                    {
                        if (update.Package.Reboot.Type == XmlPackageProcessor.RebootType.FORCE ||
                            update.Package.Reboot.Type == XmlPackageProcessor.RebootType.IMMEDIATE)
                        {
                            rebooting = true;
                            break;
                        }
                    }
                }
            }

            model.CurrentScreen = ScreenNames.INSTALL_PROGRESS;
            SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
        }

        /**
         * Cancels the search.
         */
        private void CancelSearch(object sender, System.EventArgs args)
        {
            // The search thread is stopped only when the user confirms; otherwise the search goes
            // on unchanged.
            logger.Info("Canceling the search process...");
            if (CancelSearching())
            {
                progressthread.Stop("CANCEL");
            }
        }

        /**
         * Displays the Pick List Screen.
         */
        public void SetPickList()
        {
            // Any open message is hidden before the switch. After the switch, expirednotsupported
            // is raised when the SDK holds expired or not-supported updates, so the next step
            // removes them.
            logger.Info("Setting Pick List screen...");
            model.Messages.HideMessage();
            SetScreen(ScreenNames.PICK_LIST, picklistevents);

            //only updates on normal mode can be removed due to unavailable status
            if (sdk.GetUpdatesByStatus(UpdateStatus.EXPIRED).Length!=0 || sdk.GetUpdatesByStatus(UpdateStatus.NOTSUPPORTED).Length!=0)
            {
                expirednotsupported = true;
            }
        }

        /**
         * Displays the Welcome screen.
         */
        public void BackToMain()
        {
            // The hidden counter is reset on each return to the Welcome screen.
            logger.Info("Setting Welcome screen...");
            SetScreen(ScreenNames.WELCOME, searchevents);
            model.HiddenUpdatesCount = 0;
        }

        /**
         * Displays the Up2Date screen
         */
        public void ShowUpToDate()
        {
            // Hides any open message before showing the up-to-date screen.
            logger.Info("Setting Up2Date screen...");
            model.Messages.HideMessage();
            SetScreen(ScreenNames.UP_TO_DATE, up2dateevents);
        }

        /**
         * Displays the Review screen
         */
        private void ReviewUpdates(Object sender, System.EventArgs args)
        {
            // With an offer package the pick list checks are skipped and review opens directly.
            // Otherwise stale updates are removed, and the current control must be the PickList,
            // whose needed space is compared with free disk space; too little space shows a
            // warning and stays on the pick list.
            logger.Info("Setting Review screen...");

            if (EnvironmentManager.OfferPackage != null)  // client offer installation flow
            {
                // skip the pick list
                SetScreen(ScreenNames.REVIEW_UPDATES, reviewevents);
                return;
            }

            if (expirednotsupported)
            {
                DeleteExpiredAndNotSupportedUpdates();
            }

            if (((PickList)mainframe.CurrentControl).DiskSpaceNeeded > FreeDiskSpace)
            {
                logger.Info("Disk space alert!");
                message = ResourceManager.GetString("DISK_SPACE_MESSAGE");
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.WARNING;
                // Called directly rather than through the Dispatcher because routed event handlers
                // already run on the UI thread.
                ShowMessage();
            }
            else
            {
                SetScreen(ScreenNames.REVIEW_UPDATES, reviewevents);
            }
        }

        /**
         * The user decided not to install any package
         */
        private void CancelPickList(object sender, System.EventArgs args)
        {
            // Stale updates are removed before the cancel question, so they are gone even when the
            // user goes on with the pick list.
            logger.Info("Canceling Pick List...");

            if (expirednotsupported)
            {
                DeleteExpiredAndNotSupportedUpdates();
            }
            if (CancelInstallation())
            {
                BackToMain();
            }
        }

        /// <summary>
        /// Shows the information message first, then asks the SDK to remove expired and
        /// not-supported updates, and clears the flag so this runs once per pick list.
        /// </summary>
        private void DeleteExpiredAndNotSupportedUpdates()
        {
            logger.Info("Deleting Expired and Not Supported updates...");
            message = ResourceManager.GetString("INVALID_UPDATES_MESSAGE");
			title = ResourceManager.ProductName;
            messagetype = Messages.MessageType.INFORMATION;

            ShowMessage();

            sdk.DeleteExpiredAndNotSupportedUpdates();
            expirednotsupported = false;
        }

        /**
         * Shows the package readme
         */
        private void ShowDetails(object sender, System.EventArgs args)
        {
            // The sender must be an SUHyperLink whose parent is an UpdatePanel or a ReviewUpdate;
            // the update comes from whichever it is. Any failure, including a wrong sender type,
            // is swallowed and no dialog appears.
            try
            {
                logger.Info("Displaying readme...");

                UserControl userControl = (UserControl)((SUHyperLink)sender).MyParent;

                Update u = null;

                if (userControl is UpdatePanel)
                {
                    u = (userControl as UpdatePanel).Update;
                }
                else
                {
                    u = (userControl as ReviewUpdate).UpdateDetails.Update;
                }

                String readmefilename = this.sdk.GetReadme(u);

                LicenseNotice.ShowTextDialog(readmefilename, u.Title, LicenseNotice.LicenseType.Readme);
            }
            catch (Exception) {}
        }

        /**
         * Shows the package license
         */
        private void ShowLicense(object sender, System.EventArgs args)
        {
            // Finds the update the same way as ShowDetails and shows the SDK's license file for
            // it; unlike ShowDetails, exceptions are not caught here.
            logger.Info("Displaying license...");
            UserControl userControl = (UserControl)((SUHyperLink)sender).MyParent;

            Update u;
            if (userControl is UpdatePanel)
            {
                u = (userControl as UpdatePanel).Update;
            }
            else
            {
                u = (userControl as ReviewUpdate).UpdateDetails.Update;
            }
            String licensefilename = this.sdk.GetLicense(u);

            LicenseNotice.ShowTextDialog(licensefilename, u.Title, LicenseNotice.LicenseType.Readme);
        }

        /**
         * Hides the package
         */
        private void HideUpdate(object sender, System.EventArgs args)
        {
            // The sender's parent must be an UpdatePanel. The SDK declines the update and the
            // model's hidden counter grows, which EmptyPickList carries into the results.
            logger.Info("Hiding update: " + ((UpdatePanel)((SUHyperLink)sender).MyParent).Update.Title);
            Update u = ((UpdatePanel)((SUHyperLink)sender).MyParent).Update;
            Sdk.DeclineUpdate(u);
            model.HiddenUpdatesCount++;
        }

        /**
         * The Pick List has become empty.
         */
        private void EmptyPickList(object sender, System.EventArgs args)
        {
            // Clears the no-AC-power ignore list and builds an empty summary that keeps only the
            // hidden count, then shows the results screen.
            logger.Info("Pick List got empty...");

            if (expirednotsupported)
            {
                DeleteExpiredAndNotSupportedUpdates();
            }

            EnvironmentManager.UpdatesToIgnoreDueToNoACPower = null;

            model.InstallationSummary = new ResultsInfo(0, null, null, 0, 0, model.HiddenUpdatesCount,false,false);

            ShowResults();
        }

        /**
        * Open url in a new window
        */
        private void ShowUrl(object sender, System.EventArgs e)
        {
            logger.Info("Displaying url...");
            // Unlike the other handlers, the sender here is the URL string itself. The URL is
            // opened only when the UNC server process is running; otherwise nothing happens.
            // Errors from opening it show an error message.
            string url = (string)sender;
            try
            {
                if (Telrevex.Util.ProcessRunningUtil.IsProcessRunning(EnvironmentManager.UncServerProcess))
                {
                    Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector.DoEvent(UNCRemoting.UNCAction.ExecuteExplorer, url);
                }

            }
            catch (Exception ex)
            {
                message = ResourceManager.GetString("MSG_ERR_OPEN_URL");
                logger.Info("Can open the url ", ex);
                title = ResourceManager.ProductName;
                messagetype = Messages.MessageType.ERROR;

                mainframe.Dispatcher.Invoke(new Action(ShowMessage));
            }
        }

        /**
         * Returns the user to the Pick List Screen.
         */
        private void SetPickList(object sender, System.EventArgs args)
        {
            // Event-handler form of SetPickList, used by the offer screen's back action.
            SetPickList();
        }

        /**
         * Displays the offer screen when an offer package exists, otherwise
         * goes on with the review or the pick list.
         */
        private void EvritraOfferPage(object sender, System.EventArgs args)
        {
            // With an offer package, stale updates are removed and, when leaving the pick list,
            // disk space is checked before the offer screen opens. Without one, a PickList goes
            // forward to review and any other screen goes back to the pick list.
            if (EnvironmentManager.OfferPackage != null)
            {
                if (expirednotsupported)
                {
                    DeleteExpiredAndNotSupportedUpdates();
                }
				// The disk check applies only when the pick list is current; coming back from
				// review opens the offer screen without it.
				if (mainframe.CurrentControl is PickList && ((PickList)mainframe.CurrentControl).DiskSpaceNeeded > FreeDiskSpace)
				{
					logger.Info("Disk space alert!");
					message = ResourceManager.GetString("DISK_SPACE_MESSAGE");
					title = ResourceManager.ProductName;
					messagetype = Messages.MessageType.WARNING;
					ShowMessage();
				}
				else
				{
					SetScreen(ScreenNames.LENOVOOFFER, evritraOfferevents);
				}
            }
            else
            {
                // back to pick list
                if( mainframe.CurrentControl is PickList)
                {
                    // no offer package, just let user install recommended update
                    ReviewUpdates(null, null);
                }
                else
                {
                    // back to pick list
                    SetPickList(null, null);
                }
            }
        }

        /**
         * Installs the packages.
         */
        private void InstallUpdates(Object sender, System.EventArgs args)
        {
            // The current control must be the ReviewUpdates screen. License handling splits the
            // selection into install and defer lists; any error there shows the error dialog and
            // returns to the Welcome screen. Nothing happens when both lists are empty.
            logger.Info("Installing updates...");
            ReviewUpdates review = (ReviewUpdates)mainframe.CurrentControl;
            LicenseHandling license;

            try
            {
                license = new LicenseHandling(review.UpdatesToInstall, review.UpdatesToDefer, review.AllUpdates, this);
                license.ProcessUpdates();
            }
            catch (Exception e)
            {
                ShowErrorMessage(e);
                BackToMain();
                return;
            }

            if ((license.InstallDetails.Length + license.DeferDetails.Length) != 0)
            {
                logger.Info("**About to Install " + license.InstallDetails.Length + " updates.\n**About to Defer " + license.DeferDetails.Length + " updates.");
                EnvironmentManager.PackageFromUser = true;
                model.UpdatesToInstall = license.InstallDetails;
                model.UpdatesToDefer = license.DeferDetails;

                bool bRestart = false;
                bool bRebootDelayed = false;
                bool bOK = false;

				// Scans the install list for reboot needs: REBOOTDELAYED sets one flag, FORCE or
				// IMMEDIATE the other; packages without reboot data are skipped.
				foreach (Update udetails in license.InstallDetails)
				{
					if (udetails.Package.Reboot != null)
					{
						if (udetails.Package.Reboot.Type == XmlPackageProcessor.RebootType.REBOOTDELAYED)
						{
							bRebootDelayed = true;
						}
						else if (udetails.Package.Reboot.Type == XmlPackageProcessor.RebootType.FORCE ||
						         udetails.Package.Reboot.Type == XmlPackageProcessor.RebootType.IMMEDIATE)
						{
							bRestart = true;
						}
					}
				}

                // Builds a bullet line for every package needing any kind of reboot, e.g. two such
                // updates give "•  A\r\n•  B\r\n".
                if (bRebootDelayed || bRestart)
				{
					char delim = '\u2022';   // Bullet key
					string bullet = delim.ToString() + "  ";
					string need_restart_titles = string.Empty;

					foreach (Update needRestartUpdate in license.InstallDetails)
					{
						if (null != needRestartUpdate.Package.Reboot)
						{
							if (needRestartUpdate.Package.Reboot.Type == XmlPackageProcessor.RebootType.REBOOTDELAYED ||
							    needRestartUpdate.Package.Reboot.Type == XmlPackageProcessor.RebootType.FORCE ||
							    needRestartUpdate.Package.Reboot.Type == XmlPackageProcessor.RebootType.IMMEDIATE)
							{
								need_restart_titles = need_restart_titles + bullet + needRestartUpdate.Title + "\r\n";
							}
						}
					}
					logger.Info("Updates selected to install require a system reboot...");

					// A delayed reboot takes precedence in choosing the message; accepting it sets
					// the delayed-reboot flags, while accepting the immediate one sets rebooting.
					// If the user declines, bOK stays false and the install does not start.
					if (bRebootDelayed)
					{
						if (RebootSystemMessage("REBOOTDELAYED_BEFORE_INSTALL_MESSAGE", need_restart_titles))
						{
							bOK = true;
							forceRebootDueToRebootDelayed = true;
							EnvironmentManager.HasRebootDelayed = true;
						}
					}
					else
					{
						if (RebootSystemMessage("REBOOT_BEFORE_INSTALL_MESSAGE2", need_restart_titles))
						{
							bOK = true;
							rebooting = true;
						}
					}
				}
				else
				{
					bOK = true;   // There is no reboot required before install
				}

                if (bOK)
                {
                    EnvironmentManager.UpdatesToIgnoreDueToNoACPower = null;
                    // move user to applying updates
                    if (bRebootDelayed && System.Windows.Forms.PowerLineStatus.Online != System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus)
                    {
                        EnvironmentManager.UpdatesToIgnoreDueToNoACPower = null;

                        // On a delayed-reboot install without AC power (battery or unknown), each
                        // delayed-reboot package and all of its child updates are marked canceled
                        // and moved to an ignore list; the rest, without duplicates and in the
                        // original order, becomes the install list.
                        List<Update> ignoreDueToNoACPower = new List<Update>();
                        List<Update> updatesToInstall = new List<Update>();

                        foreach (Update u in license.InstallDetails)
                        {
                            if (null != u.Package.Reboot && u.Package.Reboot.Type == XmlPackageProcessor.RebootType.REBOOTDELAYED)
                            {
                                IgnoreChildUpdates(u, ref ignoreDueToNoACPower);
                            }
                        }

                        // Keeps the original order and drops duplicates: an update is added only
                        // if it is not ignored and not added before.
                        foreach (Update u in license.InstallDetails)
                        {
                            if (!ignoreDueToNoACPower.Contains(u) && !updatesToInstall.Contains(u))
                            {
                                updatesToInstall.Add(u);
                            }
                        }
                        model.UpdatesToInstall = updatesToInstall.ToArray();
                        EnvironmentManager.UpdatesToIgnoreDueToNoACPower = ignoreDueToNoACPower.ToArray();
                    }

                    // Normal pick list mode starts a regular install thread; any other mode
                    // installs deferred updates.
                    if (EvritraOffer.Mode.Equals(PickList.PickListMode.NORMAL))
                    {
                        progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALL);
                    }
                    else
                    {
                        progressthread = new ProgressThread(this, ProgressThread.ProgressType.INSTALLDEFERRED);
                    }
                    SetScreen(ScreenNames.INSTALL_PROGRESS, installevents);
                }
            }
        }

        /// <summary>
        /// Adds the update to the ignore list, records it as canceled, loads its co-requisites and
        /// recurses into each child not yet in the list. Adding an update before visiting its
        /// children keeps a cycle of children from recursing forever.
        /// </summary>
        private void IgnoreChildUpdates(Update u, ref List<Update> ignoreDueToNoACPower)
        {
            if (!ignoreDueToNoACPower.Contains(u))
            {
                ignoreDueToNoACPower.Add(u);
            }

            //record cancelled metric event
            RecordInstallCancelledMetricEvent(u);

            u.LoadUpdateCoreqs();

            if ((null != u.Detector) && (null != u.Detector.ChildUpdates))
            {
                foreach (Update childu in u.Detector.ChildUpdates)
                {
                    if (!ignoreDueToNoACPower.Contains(childu))
                        IgnoreChildUpdates(childu, ref ignoreDueToNoACPower);
                }
            }
        }

        /// <summary>
        /// Null is ignored. Otherwise the update gets the current time in ticks as install date,
        /// status CANCELED and task status ignored for no AC power, and an install metric is sent.
        /// The version field is detected plus package version, e.g. detected "" and package "1.2"
        /// give "none,1.2".
        /// </summary>
        private void RecordInstallCancelledMetricEvent(Update upd)
        {
            if (null != upd)
            {
                upd.InstallDate = DateTime.Now.Ticks;
                Tvsu.Engine.DataBase.Instance.ChangeStatus(upd, UpdateStatus.CANCELED);
                Tvsu.Engine.DataBase.Instance.ChangeInstallDate(upd);
                Tvsu.Engine.UpdateTaskListDataBase.Instance.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.IgnoredDueToACNotPlugged);

                string oldver = upd.GetDetectVersion();
                string strOldVer = ((string.Empty == oldver) ? "none" : oldver);
                strOldVer += "," + upd.Package.Version;
                // A user name containing the temporary-account marker is reported as "user"; any
                // other name as "admin".
                string strUserRight = (System.Environment.UserName.Contains("evritra_tmp_") ? "user" : "admin");

                Tvsu.Util.MetricCollection.InstallUpdate(Tvsu.Util.MetricCollection.LaunchMode, upd.Id, upd.Title, Telrevex.Util.EnumName.Of(upd.Package.Severity.Type), "canceled", upd.RepositoryType.ToString(), strOldVer, strUserRight, "Cancelled-ACAdapterNotPluggedIn", "");
            }
        }

        /**
         * Cancels the currently installing packages.
         */
        private void CancelInstall(Object sender, System.EventArgs args)
        {
            // After the cancel is confirmed, a paused install gets a second question; declining
            // that resumes the thread before Stop is called. Only a CancelSuccessful stop clears
            // rebooting, so a reboot plan stays if the thread could not stop.
            if (CancelInstallation())
            {
                if (pausing)
                {
                    pausing = false;
                    if (!CancelPausedInstallation())
					{
						progressthread.Pause(false);
					}
                }
				logger.Info("User canceled the installation...");
                if (progressthread.Stop("CANCEL").Equals(ProgressThread.ThreadStatus.CancelSuccessful))
                {
                    rebooting = false; // make sure this is off
                }
            }
        }

        /**
         * Pauses or Resumes the currently installing packages.
         */
        private void PauseInstall(Object sender, System.EventArgs args)
        {
            // The sender must be a Button, otherwise nothing happens. It is disabled during the
            // toggle, and its label and the pausing flag change only when the thread reports that
            // Pause succeeded.
            Button b = sender as Button;
            if (b != null)
            {
                b.IsEnabled = false;

                if (!pausing)
                {
                    if (progressthread.Pause(true))
                    {
                        b.Content = ResourceManager.GetString("CONTINUE_TEXT", "0");
                        pausing = true;
                    }
                }
                else
                {
                    if (progressthread.Pause(false))
                    {
                        b.Content = ResourceManager.GetString("PAUSE_TEXT", "0");
                        pausing = false;
                    }
                }
                b.IsEnabled = true;
            }
        }

        /**
         * Displays the results of the installation
         */
        public void ShowResults()
        {
            // Hides any open message, shows the results screen and resets the hidden counter.
            logger.Info("Displaying install results...");
            model.Messages.HideMessage();
            SetScreen(ScreenNames.RESULTS, resultsevents);
            model.HiddenUpdatesCount = 0;
        }

        /**
         * Shows the dialog to ask the user to restart the system.
         */
        public void ShowRebootMessage()
        {
            // A forced reboot starts the countdown without asking. Otherwise the user is asked
            // only when a reboot is needed and none was planned already, and accepting reboots
            // right away.
            if (model.InstallationSummary.ForceRebootNeeded)
            {
                GUIManager.RebootSystemWithCountingDown();
            }
            else
            {
                if (!rebooting && model.InstallationSummary.RebootNeeded && RebootSystemMessage("REBOOT_AFTER_INSTALL_MESSAGE"))
                {
                    RebootSystem();
                }
            }
        }

        //Connect the backtomain method with event handler
        private void BackToMain(object sender, System.EventArgs args)
        {
            // Lets the parameterless BackToMain serve as a routed event handler.
            BackToMain();
        }

        /**
         * Displays the Welcome screen, and saves the scheduler's settings.
         */
        private void SaveSettings(object sender, System.EventArgs args)
        {
            // The current control must be the ScheduleUpdates screen. For notify options 0 or 2
            // the schedule license notice may have to be accepted first; a decline leaves the
            // screen open without saving. On success the metric is recorded, the task scheduler
            // updated, the model given the new info and the Welcome screen shown.
            logger.Info("Save button pressed...");
            bool ret = false;

            SchedulerInfo info = ((ScheduleUpdates)mainframe.CurrentControl).SchedulerInfo;
            if ((info.NotifyOptions == 0) || (info.NotifyOptions == 2))
            {
                if (model.SessionDisplayLicenseOnSettings)
                {
                    licenseType = LicenseNotice.LicenseType.ScheduleLicense;
                    mainframe.Dispatcher.Invoke(new Action(ShowLicenseNotice));

                    if (licensenoticechoice.Equals(LicenseNotice.Choice.ACCEPT))
                    {
                        ret = true;
                        model.SessionDisplayLicenseOnSettings = false;
                    }
                    else if (licensenoticechoice.Equals(LicenseNotice.Choice.DONOTSHOW))
                    {
                        ret = true;
                        model.DisplayLicenseOnSettings = false;
                    }
                }
                else
                {
                    ret = true;
                }
            }
            else
            {
                ret = true;
            }


            if (ret)
            {
                ScheduleinfoMetricCollection(info);
                SaveTaskScheduler(info);
                logger.Info("Saving scheduler information...");
                model.SchedulerInfo = info;
                BackToMain();
            }
        }

        /// <summary>
        /// Maps schedule settings to metric values: disabled gives "off"/"off" with empty
        /// scheduling; enabled gives "on" and notify "off" for type 0, "on" otherwise. Scheduling
        /// is download-and-install with or without reboot for notify option 0, and notify-only for
        /// any other value.
        /// </summary>
        private void ScheduleinfoMetricCollection(SchedulerInfo scheInfo)
        {
            string strUpdtType = "";
            string strNotifyOpts = "";
            string strScheduling = "";

            if (scheInfo.Enabled)
            {
                if (scheInfo.TypeOfUpdates == 0)//Critical
                {
                    strUpdtType = "on";
                    strNotifyOpts = "off";
                }
                else//all updates
                {
                    strUpdtType = "on";
                    strNotifyOpts = "on";
                }

                if (scheInfo.NotifyOptions == 0)
                {
                    if (scheInfo.IncludReboot)
                    {
                        strScheduling = "downloadinstall_includereboot";
                    }
                    else
                    {
                        strScheduling = "downloadinstall_excludereboot";
                    }
                }
                else
                {
                    strScheduling = "notifyonly";
                }

            }
            else
            {
                strUpdtType = "off";
                strNotifyOpts = "off";
            }

            MetricCollection.ScheduledUpdates(strUpdtType, strNotifyOpts,strScheduling);
        }

        /// <summary>
        /// Builds arguments for susetsched.exe and runs it through Executor. Any failure, including
        /// a badly formed time, is swallowed, so the scheduler may stay unchanged with no message
        /// to the user.
        /// </summary>
        private void SaveTaskScheduler(SchedulerInfo scheInfo)
        {
            try
            {
                // Argument code from update type and notify option: recommended gives 4, 5, 6 for
                // notify, download-and-install, and download-and-install with reboot; any other
                // type gives 1, 2, 3. If no key matches, the starting value 6 is used.
                int scriptArg = 6;

                // RunAtKey must hold hours, minutes and seconds split by colons; fewer parts throw
                // and end in the catch.
                string[] timeval = scheInfo.RunAtKey.Split(new char[] { ':' });

                string hh = timeval[0];
                string mm = timeval[1];
                string ss = timeval[2];

                string strArgs = "";
                if (scheInfo.Enabled)
                {
                    if (scheInfo.TypeOfUpdatesKey == "RECOMMENDED")
                    {
                        if (scheInfo.NotifyOptionsKey == "NOTIFY")
                        {
                            scriptArg = 4;
                        }
                        if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL")
                        {
                            scriptArg = 5;
                        }
                        if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL -INCLUDEREBOOT")
                        {
                            scriptArg = 6;
                        }
                    }
                    else
                    {
                        if (scheInfo.NotifyOptionsKey == "NOTIFY")
                        {
                            scriptArg = 1;
                        }
                        if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL")
                        {
                            scriptArg = 2;
                        }
                        if (scheInfo.NotifyOptionsKey == "DOWNLOADANDINSTALL -INCLUDEREBOOT")
                        {
                            scriptArg = 3;
                        }
                    }

                    string day = string.Empty;
                    if (scheInfo.Frequency == 0)//Weekly
                    {
                        // Weekly schedules parse the day name case-insensitively into its
                        // DayOfWeek number, e.g. "tuesday" gives "2".
                        day = ((int)System.Enum.Parse(typeof(System.DayOfWeek), scheInfo.RunOnKey, true)).ToString();
                    }
                    else
                    {
                        // Other frequencies use the day of month padded to two digits, e.g. 5
                        // gives "05".
                        day = scheInfo.RunOn.ToString("00");
                    }

                    // The date part is fixed; only the time matters. Example: 09:30:00, Tuesday,
                    // weekly, notify, recommended gives "update time=2000-01-01T09:30:00 day=2
                    // frequency=0 argument=4". An enabled save also marks the scheduler as changed
                    // by the user.
                    strArgs = "update time=2000-01-01T" + hh + ":" + mm + ":" + ss + " day=" + day + " frequency=" + scheInfo.Frequency.ToString("0") + " argument=" + scriptArg.ToString();
                    Telrevex.Util.RegistryUtilities.WriteRegistryValue(Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\Scheduler", "SchedulerSettingChangedByUser", "YES");
                }
                else
                {
                    strArgs = "disable";
                }

                string strInstDir = EnvironmentManager.InstallDirectory;
                // One trailing backslash is removed from the install directory before it goes on
                // the command line.
                if (strInstDir.EndsWith("\\"))
                {
                    strInstDir = strInstDir.Substring(0, strInstDir.Length - 1);
                }

                Executor executor = new Executor(ACTION_PARAM + "susetsched.exe" + ARGS_PARAM + strArgs + DIRECTORY_PARAM + strInstDir + INSTALL_TYPE_PARAM);
                executor.Execute();
            }
            catch
            {
                // No care
            }
        }

        //Returns to the Welcome screen, asking first when there are unsaved changes
        private void CancelSettings(object sender, System.EventArgs args)
        {
            // The current control must be the ScheduleUpdates screen; unsaved changes need
            // confirmation before returning to the Welcome screen.
            logger.Info("Cancel button pressed...");
            if (((ScheduleUpdates)mainframe.CurrentControl).ChangesMade)
            {
                if (CancelOperation())
                {
                    BackToMain();
                }
            }
            else
            {
                BackToMain();
            }
        }

        /**
         * Restores a Declined/Hidden package
         */
        private void RestoreUpdate(Object sender, EventArgs args)
        {
            // The sender must be an SUButton whose parent is a ReviewUpdate; its one update is
            // passed to the SDK as a one-element array to restore.
            logger.Info("Restoring hidden update: " + ((ReviewUpdate)((SUButton)sender).MyParent).UpdateDetails.Update.Title);

            Update[] u = { ((ReviewUpdate)((SUButton)sender).MyParent).UpdateDetails.Update };
            this.sdk.RestoreDeclinedUpdates(u);
        }
    }
}
