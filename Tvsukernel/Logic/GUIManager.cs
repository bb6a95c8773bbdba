/*
 * Starts the application's windowed interface on a chosen first screen, and handles the restart
 * countdown at the end of a session. Every Start method runs the same sequence. InitializeGUI
 * copies the skin, language and content-mode settings into ResourceManager and
 * EnvironmentUtilities, then SuSdk.Instance is fetched. Any exception from either step becomes an
 * error message, a closed logger and a call to Tools.SUExitEnvironment. On success the method
 * builds a GUIModel naming the first screen, adds the data that screen needs, and hands it with
 * the SDK to a new GUIController. The static noReboot flag is read and cleared by StartResultsGUI,
 * and RebootSystemWithCountingDown runs a five-minute timer alongside a countdown window.
 */
using System;
using Telrevex.Nls;
using Tvsu.Nls;
using Tvsu.Sdk.Exceptions;
using Tvsu.Util.Log;
using Tvsukernel.Dialogs;
using Tvsu.Sdk;
using Tvsukernel.FlowScreens;
using Tvsu.Environment;
using Telrevex.Util;
using Tvsu.Beans;
using static Tvsu.Beans.Update;
using Tvsu.Util;
using Common.telrevex_util;
using Tvsu.UpdateHistory;
using System.Windows;
using System.Threading.Tasks;
using System.Timers;
using Tvsukernel.Properties;

namespace Tvsukernel.Logic
{
    /// <summary>
    /// Holds only static members, so no instance is ever needed. Apart from noReboot, nothing is
    /// kept between calls, and each Start method builds its own model and controller from scratch.
    /// </summary>
    public class GUIManager
    {
        /// <summary>
        /// Set outside these methods. When it is true as StartResultsGUI runs, the results summary
        /// is forced to report no reboot and the flag is reset to false, so it affects a single
        /// results screen. It is a plain public static field with no synchronization.
        /// </summary>
        public static bool noReboot = false;

        /// <summary>
        /// Load the settings defined by the user and the resources.
        /// </summary>
        public static void InitializeGUI()
        {
            // Enum.Parse is called with ignoreCase true, so a stored skin value that differs from
            // a DualSkins member name only in letter case still parses. A value matching no member
            // makes Enum.Parse throw, and the Start methods handle that in their general Exception
            // branch.
            ResourceManager.Skin = (ResourceManager.DualSkins)Enum.Parse(typeof(ResourceManager.DualSkins), EnvironmentManager.Instance.Skin, true);
            // Runs only if the skin parsed. An exception on the previous line leaves both Nls and
            // ContentMode as they were.
            ResourceManager.Nls = NlsResources.Instance;
            EnvironmentUtilities.ContentMode = EnvironmentManager.Instance.ContentMode;
        }

        /// <summary>
        /// Start the GUI with the welcome screen and make sure to clean any previous output.
        /// Also, create the GUI Controller and the generic Model and delete Temporal folders.
        /// </summary>
        public static void StartGUI()
        {
            // The logger is fetched before the try block so that every catch branch and the
            // failure path at the end can use it.
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            // result stays true only if InitializeGUI and SuSdk.Instance both complete. Every
            // catch branch sets it to false, which selects the exit path instead of creating a
            // controller.
            bool result = true;

            // The catch clauses must stay ordered from specific types to the general Exception. C#
            // rejects a specific catch placed after a catch of its base type, and the last clause
            // takes anything else, including an Enum.Parse failure from InitializeGUI.
            try
            {
                InitializeGUI();

                // Fetching the SDK singleton is inside the guarded block because the instance,
                // reboot and shutdown exceptions handled below are raised during this block. sdk
                // stays null if an earlier step throws, but result is then false and sdk is not
                // used.
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                // The text is a literal rather than a ResourceManager lookup, so it does not
                // depend on the language resources whose loading has just failed.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                // Resources that could not be loaded are handled exactly like a missing language:
                // the user sees the literal message and startup stops.
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                // Unlike the language branches, this message is looked up through ResourceManager,
                // which assumes the resources are usable when this exception is raised.
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                // The restart is requested after the message box is dismissed. If
                // RestartApplication returns, the method still takes the failure path below,
                // closing the logger and calling the exit routine in this process.
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                // The shutdown case only reports and fails; unlike the reboot case, no restart is
                // requested.
                result = false;
            }
            catch (Exception ex)
            {
                // Concatenating the exception uses its ToString, so the type, message and stack
                // trace reach the log as text. No exception object is passed, unlike the language
                // branches.
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                // WELCOME is the first screen here. Only this entry point passes clearFolder true
                // to the controller, so only a fresh start clears earlier output; every other
                // Start method keeps it.
                GUIModel newModel = new GUIModel(ScreenNames.WELCOME);

                GUIController controller = new GUIController(sdk, newModel);

                controller.StartGUI(clearFolder: true);
            }
            else
            {
                // Failure path: the logger is closed first, then the named helper process is
                // killed if KillProcessFunc is set (the ?. makes a null delegate a no-op), and
                // finally Tools.SUExitEnvironment is called. Every Start method uses this same
                // order.
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the pick list screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartPickListGUI(Update[] updates)
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();
                
                sdk = SuSdk.Instance;
                // ReloadUpdates sits inside the try so its failures get the same message-and-exit
                // handling. It receives the same array that the model gets below, so the SDK and
                // the pick-list screen start from one set of updates.
                sdk.ReloadUpdates(updates);
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            // Reached only when initialization succeeded, so sdk holds what SuSdk.Instance
            // returned.
            if (result)
            {
                GUIModel newModel = new GUIModel(ScreenNames.PICK_LIST);
                // The array reference is stored as given; a null or empty array is passed through
                // without any check here.
                newModel.PickListUpdates = updates;

                GUIController controller = new GUIController(sdk, newModel);

                // clearFolder false keeps the output of the run that produced these updates.
                controller.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the deferred screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartDeferredGUI()
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();

                sdk = SuSdk.Instance;

            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                GUIModel newModel = new GUIModel(ScreenNames.DEFERRED);
                // The deferred list is queried from the SDK by status rather than passed in. This
                // call runs after the try block, so an exception from it propagates to the caller
                // instead of reaching the handlers above.
                newModel.DeferredUpdates = sdk.GetUpdatesByStatus(UpdateStatus.DEFERRED);

                GUIController controller = new GUIController(sdk, newModel);

                controller.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the results screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartResultsGUI(Update[] updates)
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();
                
                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                GUIModel newModel = new GUIModel(ScreenNames.RESULTS);
                // The summary shown on the RESULTS screen is built from the passed updates by
                // Tools.ParseResults, including whether a reboot is needed.
                newModel.InstallationSummary = Tools.ParseResults(updates, 0);
                // One-shot override: when noReboot is true, RebootNeeded is cleared whatever
                // ParseResults computed, and the flag is reset so a later results screen uses the
                // computed value. For example, with noReboot true and a summary needing a reboot,
                // the screen reports none and noReboot becomes false.
                if (noReboot)
                {
                    newModel.InstallationSummary.RebootNeeded = false;
                    noReboot = false;
                }

                GUIController controller = new GUIController(sdk, newModel);

                controller.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the installation screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartInstallProgressGUI()
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();

                sdk = SuSdk.Instance;
            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                // Only the screen name is set on the model; unlike the pick-list, deferred and
                // results entry points, no update list or summary is attached.
                GUIModel newModel = new GUIModel(ScreenNames.INSTALL_PROGRESS);

                GUIController controller = new GUIController(sdk, newModel);

                controller.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the search screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartSearchProgressGUI()
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();

                sdk = SuSdk.Instance;

            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                // As with the install-progress entry point, the model carries only the screen
                // name, and earlier output is kept.
                GUIModel newModel = new GUIModel(ScreenNames.SEARCH_PROGRESS);

                GUIController controller = new GUIController(sdk, newModel);

                controller.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Start the GUI with the history screen and make sure to NOT clean any previous output.
        /// Also, create the GUI Controller and the generic Model.
        /// </summary>
        public static void StartHistoryGUI()
        {
            TvsuLogger tvsuLogger = TvsuLogger.Instance;
            SuSdk sdk = null;
            bool result = true;

            try
            {
                InitializeGUI();

                sdk = SuSdk.Instance;

            }
            catch (LanguageNotFoundException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (ResourceNotLoadedException ex)
            {
                Messages.ShowStaticMessage("System Update has detected a serious problem loading language files and can not continue. Please contact the Evritra Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                tvsuLogger.Severe("Critical Nls problem detected.", ex);
                result = false;
            }
            catch (AnotherInstanceRunningException)
            {
                tvsuLogger.Info("Instance Already Running Exception");
                Messages.ShowStaticMessage(ResourceManager.GetString("MSG_PREVIOUS_INSTANCE_RUNNING"), ResourceManager.ProductName, Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (EnvManRebootException)
            {
                tvsuLogger.Info("Environment Manager will restart the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please wait while System Update restarts.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
                SuSdk.RestartApplication();
            }
            catch (EnvManShutDownException)
            {
                tvsuLogger.Info("Environment Manager will shutdown the application.");
                Messages.ShowStaticMessage("A problem occurred while loading the System Update configuration settings. Please contact the Support Center.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }
            catch (Exception ex)
            {
                tvsuLogger.Severe("Exception not expected was received." + ex);
                Messages.ShowStaticMessage("System Update could not start properly.", "Evritra System Update", Messages.MessageType.ERROR, false);
                result = false;
            }

            if (result)
            {
                // The nested object initializer sets CurrentScreen on the model the controller
                // holds after construction, repeating the HISTORY name already given to GUIModel.
                // StartGUI is then called directly on the unnamed controller.
                new GUIController(sdk, new GUIModel(ScreenNames.HISTORY)){Model = { CurrentScreen = ScreenNames.HISTORY } }.StartGUI(clearFolder: false);
            }
            else
            {
                tvsuLogger.Close();
                DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                Tools.SUExitEnvironment();
            }
        }

        /// <summary>
        /// Exports update history to WMI when that is enabled and shuts the application down
        /// through the SDK. It then queues a background task that starts a five-minute restart
        /// timer and shows a countdown window offering an immediate restart. The method returns
        /// once the task is queued, without waiting for either.
        /// </summary>
        public static void RebootSystemWithCountingDown()
        {
            if (EnvironmentManager.ExportToWmi)
            {
                new UpdateHistoryManager().ExportUpdateHistoryToWmi();
            }
            // ShutDownApplication is called before the task is queued, so the countdown window
            // appears only after the SDK has been told to shut down.
            SuSdk.Instance.ShutDownApplication();

            // In minutes. Both the timer and the delay below use timeout * 60 * 1000, which for 5
            // is 300000 ms.
            int timeout = 5;
            Task.Factory.StartNew(() =>
            {
                // The timer starts counting when Enabled is set, before the window appears. The
                // restart therefore comes five minutes after this point, whatever happens in the
                // window.
                var t = new System.Timers.Timer(timeout * 60 * 1000);

                t.Enabled = true;
                // Elapsed runs on a thread-pool thread. Setting Enabled to false first stops the
                // default AutoReset from firing again, and Close releases the timer before
                // RestartSystem is called.
                t.Elapsed += new ElapsedEventHandler(delegate (object o, ElapsedEventArgs e)
                {
                    t.Enabled = false;
                    t.Close();
                    ExitWindows.RestartSystem();
                    return;
                });

                // When no MainFrame exists, one is created on the application's dispatcher thread,
                // because WPF windows must be built on a dispatcher thread. The next check relies
                // on construction setting MainFrame.Instance; if it stays null, no window is shown
                // and only the timer leads to the restart.
                if (MainFrame.Instance == null)
                    Application.Current.Dispatcher.Invoke(() => new MainFrame());
                if (MainFrame.Instance != null)
                {
                    // Invoke is synchronous, so the background task waits here until the lambda
                    // finishes. Hide, the countdown window and SaveMainWindowState all run on the
                    // window's own thread, which WPF requires for reading WindowState.
                    MainFrame.Instance.Dispatcher.Invoke(() =>
                    {
                        MainFrame.Instance.Hide();
                        // OK restarts at once. The window state is saved first so it is stored
                        // before the restart, then RestartSystem, the helper process kill and the
                        // exit routine run in that order.
                        if (RebootCountingDownWindow.ShowWindow() == Messages.MessageChoice.OK)
                        {
                            SaveMainWindowState();
                            ExitWindows.RestartSystem();
                            DllImportWrapper.KillProcessFunc?.Invoke("UNCServer.exe");
                            Tools.SUExitEnvironment();
                        }
                        else
                        {
                            // Any other choice blocks this dispatcher thread for the same 300000
                            // ms used by the timer. The window stays hidden while the timer's
                            // Elapsed handler, on its own thread, performs the restart.
                            Task.Delay(timeout * 60 * 1000).Wait();
                        }
                    });
                }
            });
        }

        /// <summary>
        /// Saves the user settings and keeps the registry WindowState value in step with
        /// MainFrame's current state, but only when ConnectionSettings.ShowDialog is true. Any
        /// exception is discarded by the empty catch, so a failure here does not stop the restart
        /// that follows the call.
        /// </summary>
        private static void SaveMainWindowState()
        {
            try
            {
                if (Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog)
                {
                    // Settings are saved whenever ShowDialog is true, even if MainFrame.Instance
                    // is null and the registry step is skipped.
                    Properties.Settings.Default.Save();
                    if (MainFrame.Instance != null)
                    {
                        // Only two stored values are acted on. A maximized window with stored
                        // "Normal" writes "Maximized", and any other window state with stored
                        // "Maximized" writes "Normal". The string comparison is ordinal and
                        // case-sensitive, so any other stored value, such as "normal", is left
                        // unchanged.
                        if (WindowState.Maximized == MainFrame.Instance.WindowState)
                        {
                            // The value is read before writing, so the registry is written only
                            // when it disagrees with the window. A read that fails throws into the
                            // empty catch, and nothing is written.
                            if ("Normal" == RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", "WindowState").ToString())
                            {
                                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", "WindowState", "Maximized");
                            }
                        }
                        else
                        {
                            if ("Maximized" == RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", "WindowState").ToString())
                            {
                                RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", "WindowState", "Normal");
                            }
                        }
                    }
                }
            }
            catch
            { 
            }
        }
    }
}
