/*
 * Main application window that shows one screen at a time in its action pane and keeps the side
 * navigation panel, window placement and session-end handling in step with that screen. A
 * GUIController is attached through SetController. After that, SetScreen builds the control for a
 * screen name, swaps it in through SetActionPanel, sets which navigation items are disabled, and
 * last repaints the highlight through SetCurrentScreen. Screens pass data forward through fields
 * kept here (picklist, reviewupdates, showMode) and through static members of EvritraOffer. On
 * close, window state and monitor DPI are written to settings and the General preferences registry
 * key, and the next start reads them back to decide whether to center the window. Closing is gated
 * by the controller unless a session-end message was seen, and a native message hook plus several
 * Win32 calls handle session end and bringing the window to the foreground.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.IO;
using Tvsukernel.Dialogs;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using Tvsu.Environment;
using System.Windows.Automation;
using System.Reflection;
using System.Windows.Interop;
using System.ComponentModel;
using Microsoft.Win32;
using Telrevex.Util;
using System.Text;
using System.Runtime.Remoting.Contexts;

namespace Tvsukernel.FlowScreens
{
    public partial class MainFrame : Window
    {
        #region SetWindowToFront
        /// <summary>
        /// First function for active window
        /// </summary>
        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        public static extern IntPtr GetWindowThreadProcessId( IntPtr hWnd , IntPtr ProcessId );

        /// <summary>
        /// Second function for acitve the window
        /// </summary>
        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        public static extern IntPtr AttachThreadInput( IntPtr idAttach , IntPtr idAttachTo , int fAttach );

        /// <summary>
        /// Third function for active the current window
        /// </summary>
        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        public static extern bool SetForegroundWindow( IntPtr hWnd );

        /// <summary>
        /// Get the current foreground window
        /// </summary>
        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Set Window position
        /// </summary>
        [DllImport( "user32.dll" )]
        [DefaultDllImportSearchPaths( DllImportSearchPath.System32 )]
        public static extern bool SetWindowPos( IntPtr hWnd , IntPtr hWndInsertAfter , int x , int y , int cx , int cy , uint uFlags );
        #endregion // SetWindowToFront

        /// <summary>
        /// Set to the most recently constructed window in the constructor and null until then, so
        /// any use of Instance has to come after a MainFrame has been built.
        /// </summary>
        private static MainFrame instance = null;
        /// <summary>
        /// Static and shared by every window. Each button passed to AddButtonEvent is a key whose
        /// value is the combined Click handlers recorded for it, so ClearButtonEvent can later
        /// detach exactly those handlers and no others.
        /// </summary>
        private static EventHandlerList myEventHandlerList = new EventHandlerList();

        /// <summary>
        /// Set by WndProc when a session-end query or notice arrives and never cleared. OnClosing
        /// reads it so the window still closes when the controller's AskBeforeClosing returns
        /// false.
        /// </summary>
        private static bool systemShutdown = false;

        /// <summary>
        /// Win32 insert-after values for SetWindowPos. OnMainWindowLoaded moves the window to
        /// topmost and straight back to not-topmost, which raises it in the z-order without leaving
        /// it pinned above other windows.
        /// </summary>
        private IntPtr HWND_TOPMOST = new IntPtr( -1 );
        private IntPtr HWND_NOTOPMOST = new IntPtr( -2 );
        private IntPtr HWND_TOP = new IntPtr( 0 );

        /// <summary>
        /// SetWindowPos flags that keep the current size and position. Because they are combined in
        /// OnMainWindowLoaded, the zero x, y, cx and cy passed there are ignored and only the
        /// z-order changes.
        /// </summary>
        private uint SWP_NOSIZE = 0x0001;

        private uint SWP_NOMOVE = 0x0002;

        /// <summary>
        /// Set only by SetController. SetScreen, the keyboard shortcuts, activation, context help
        /// and OnClosing all dereference it, so SetController has to run before any of them.
        /// </summary>
        private GUIController controller;

        /// <summary>
        /// Kept across screen changes. The review branch of SetScreen reads this pick list's three
        /// category lists and mode, and the deferred branch can put this same instance back into
        /// the pane.
        /// </summary>
        private PickList picklist;
        /// <summary>
        /// Last review screen built by SetScreen. Its mode and full update list feed the pick list
        /// and install progress branches, and it stays set after the pane moves on to other
        /// screens.
        /// </summary>
        private ReviewUpdates reviewupdates;
        /// <summary>
        /// Last offer screen placed in the pane; the data it works with is passed through static
        /// EvritraOffer members rather than through this field.
        /// </summary>
        private EvritraOffer evritraOffer;
        /// <summary>
        /// The control currently inside sp_content. It is replaced only through SetActionPanel and
        /// is null before the first screen is shown.
        /// </summary>
        private UserControl currentcontrol;
        public UserControl CurrentControl
        {
            get { return currentcontrol; }
        }
        /// <summary>
        /// Shared logger instance. OnClosing closes it, so nothing in this window logs after that
        /// point.
        /// </summary>
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        /// <summary>
        /// One-shot flag set by SetPauseAndResumeMode. The next install progress branch of
        /// SetScreen clears it and puts the navigation panel into the Searching state even when the
        /// panel is in the Deferred state.
        /// </summary>
        private bool pauseAndResumeMode = false;

        /// <summary>
        /// Tells whether the current update flow is a normal or a deferred install. The search
        /// branch sets NORMAL, the deferred branch sets DEFER and the install branch copies the
        /// mode of the last review screen. SetCurrentScreen and the results branch read it to
        /// choose the highlight and the disabled items.
        /// </summary>
        private PickList.PickListMode showMode = PickList.PickListMode.NORMAL;

        /// <summary>
        /// Builds a new WindowInteropHelper on every read. Its handle is zero until the native
        /// window exists, so this is only meaningful from source initialization onward.
        /// </summary>
        public IntPtr Handle
        {
            get
            {
                WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper( this );
                return helper.Handle;
            }
        }
        /// <summary>
        /// Returns whatever the constructor last stored, with no lazy creation, so it is null if no
        /// MainFrame has been constructed yet.
        /// </summary>
        public static MainFrame Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// Subscribes the handler to Click and also records it under the button in the shared list.
        /// A second call for the same button combines both handlers under the one entry, and only
        /// handlers added through this method are known to ClearButtonEvent.
        /// </summary>
        public static void AddButtonEvent( Button btn , RoutedEventHandler eventhandler )
        {
            btn.Click += eventhandler;
            myEventHandlerList.AddHandler( btn , eventhandler );
        }

        /// <summary>
        /// Detaches every handler that AddButtonEvent recorded for the button, then drops its
        /// entry. A button with no entry is left untouched, and handlers attached to Click by other
        /// means stay attached.
        /// </summary>
        public static void ClearButtonEvent( Button btn )
        {
            Delegate eventhandlerDelegate = myEventHandlerList[btn];
            if ( eventhandlerDelegate == null )
                return;

            // The recorded value is a multicast delegate when several handlers were added, so each
            // one is unsubscribed separately. For example, two AddButtonEvent calls give a
            // two-element invocation list and two removals from Click.
            Delegate[] delegateArr = eventhandlerDelegate.GetInvocationList();
            foreach ( Delegate delegateElement in delegateArr )
            {
                btn.Click -= (RoutedEventHandler)delegateElement;
            }
            // Removing the whole combined delegate empties the entry, so a later AddButtonEvent on
            // the same button starts a fresh record.
            myEventHandlerList.RemoveHandler( btn , eventhandlerDelegate );
        }

        public MainFrame()
        {

            // Named elements such as the menus, buttons and grid columns exist only after
            // InitializeComponent, so every later step depends on running after it.
            InitializeComponent();
            SetNLSTexts();
            AppendMetricsMenu();
            // CheckGUILocation and then SetStartupLocation can each switch WindowStartupLocation
            // to CenterScreen, and neither ever sets it back. If either one finds a reason, the
            // window opens centered.
            CheckGUILocation();
            // Static SystemEvents subscription added on each construction. Its handler marks
            // EnvironmentManager when the user logs off or the system shuts down.
            SystemEvents.SessionEnding += SessionEndingEvent;
            // Instance has to be assigned before the button texts below, because they reach the
            // buttons through Instance rather than through this.
            instance = this;

            // get the values from resource file
            Instance.btn_1.Content = ResourceManager.GetString( "NEXT_TEXT" );
            Instance.btn_2.Content = ResourceManager.GetString( "NEXT_TEXT" );
            Instance.btn_3.Content = ResourceManager.GetString( "NEXT_TEXT" );

            // Runs after the buttons and menus are set up, and only affects where the window first
            // appears.
            SetStartupLocation();
        }

        /// <summary>
        /// SessionEndReasons has exactly the two values handled here, and both set the same flag;
        /// the switch only decides which case label is taken.
        /// </summary>
        private void SessionEndingEvent( Object sender , SessionEndingEventArgs e )
        {
            switch ( e.Reason )
            {
                case SessionEndReasons.SystemShutdown:
                    EnvironmentManager.BLogoffShutdownProcess = true;
                    break;
                case SessionEndReasons.Logoff:
                    EnvironmentManager.BLogoffShutdownProcess = true;
                    break;
            }
        }
        /// <summary>
        /// Set the main frame start up location if not need to keep the position as last time.
        /// </summary>
        private void SetStartupLocation()
        {
            try
            {
                // Reads the DPI string that SaveSizeAndLocation wrote on an earlier close. A
                // missing value means no earlier close stored one, and the window is centered.
                string strDPI = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General").GetValue("DPI") as string;
                if (strDPI == null)
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
                else
                {
                    // Compares as text against the current monitor DPI. For example, a stored "96"
                    // with a current value of 120 does not match, so coordinates saved at a
                    // different scale are not reused and the window is centered.
                    if (!EnvironmentUtilities.GetMonitorDPI().ToString().Equals(strDPI))
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                    // Centers when the saved rectangle starts left of or above the virtual screen,
                    // or when its right or bottom edge passes VirtualScreenWidth or
                    // VirtualScreenHeight. For example, a saved left of 1200 and width of 785
                    // against a virtual width of 1920 gives 1985, which is more than 1920, so the
                    // window is centered.
                    if (Tvsukernel.Properties.Settings.Default.MainWndLeft < SystemParameters.VirtualScreenLeft
                    || Tvsukernel.Properties.Settings.Default.MainWndTop < SystemParameters.VirtualScreenTop
                    || Tvsukernel.Properties.Settings.Default.MainWndLeft + Tvsukernel.Properties.Settings.Default.MainWndWidth > SystemParameters.VirtualScreenWidth
                    || Tvsukernel.Properties.Settings.Default.MainWndTop + Tvsukernel.Properties.Settings.Default.MainWndHeight > SystemParameters.VirtualScreenHeight)
                    {
                        WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Start the window in a default window position if SU GUI has never been opened by current user.
        /// </summary>
        private void CheckGUILocation()
        {
            try
            {
                // The running assembly version string is used as the name of a per-version folder
                // under each user folder.
                String strCurrentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                bool bShouldDefaultPosition = false;
                // Scans every user folder under the local application data folder for a subfolder
                // named after this version that contains a user.config file.
                DirectoryInfo localAppDataUserFolder = new DirectoryInfo( EnvironmentManager.GetLocalAppDataFolder() );
                if ( localAppDataUserFolder.Exists )
                {
                    DirectoryInfo[] usersWithData = localAppDataUserFolder.GetDirectories();
                    if ( usersWithData != null && usersWithData.Length > 0 )
                    {
                        foreach ( DirectoryInfo usernameDir in usersWithData )
                        {
                            // GetDirectories with the version string as its search pattern runs up
                            // to three times per user folder, and the first match is the folder
                            // whose user.config is checked.
                            if ( usernameDir.GetDirectories( strCurrentVersion ) != null &&
                                 usernameDir.GetDirectories( strCurrentVersion ).Length > 0 &&
                                 File.Exists( System.IO.Path.Combine( usernameDir.GetDirectories( strCurrentVersion )[0].FullName , "user.config" ) ) )
                            {
                                // One matching folder is enough, so the scan stops at the first
                                // user folder that has the file.
                                bShouldDefaultPosition = true;
                                break;
                            }
                        }
                    }
                }
                // The window opens centered when no user folder has a user.config for this
                // version, or when the local data folder does not exist at all. Otherwise the
                // startup location is left unchanged, and any file system error in the try is
                // swallowed with the same result.
                if ( !bShouldDefaultPosition )
                {
                    WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                }
            }
            catch ( Exception )
            {

            }
        }

        /*Appends a sub menu for DataCollectionSetting in Help Menu*/

        private void AppendMetricsMenu()
        {
            // Always false, so the comparison below adds the menu item whenever the policy check
            // returns true or null. Only an explicit false from IsMetricsEnabledByPolicy leaves
            // the help menu without it.
            bool metricsFlag = false; // Inorder to disable the maticsflag programatically 
            bool? check = EnvironmentManager.IsMetricsEnabledByPolicy();
            if ( metricsFlag != check )
            {
                MenuItem settings = new MenuItem();
                settings.SetValue( AutomationProperties.NameProperty , "settings" );
                settings.Uid = "MenuItem_4";
                settings.Header = ResourceManager.GetString( "EvritraMetrics_settings" );
                settings.Name = "menu_settings";
                // The new item opens the Metrics dialog through cmSettings_Click. Its automation
                // name, Uid and Name let UI automation find it like the items declared in markup.
                settings.Click += new RoutedEventHandler( cmSettings_Click );

                // Inserted at index 2 of the help context menu, so it lands after the two items
                // already in the first positions.
                cmHelp.Items.Insert( 2 , settings );
            }
        }

        /// <summary>
        /// Fills the help menu headers from the resource strings. Only "jp" and "es" change the
        /// three menu column widths, to 107 and 97 respectively; any other language keeps the
        /// widths from markup.
        /// </summary>
        private void SetNLSTexts()
        {
            logger.Fine( "Loading required NLS strings for MainFrame..." );
            this.menu_help.Header = ResourceManager.GetString( "HELP_TOPICS_TEXT" );
            this.menu_Contexthelp.Header = ResourceManager.GetString( "CONTEXT_HELP_TEXT" );
            this.menu_about.Header = ResourceManager.GetString( "ABOUT_TEXT" );
            this.menu_OSC.Header = ResourceManager.GetString( "OtherSoftwareLicense" );
            // The language code is lowercased before comparing. The two checks are independent,
            // but at most one can match a given ActiveLanguage value.
            if ( ( Tvsu.Nls.NlsResources.Instance.ActiveLanguage.ToLower() == "jp" ) )
            {
                //adjust the width of mainfram menu to be fit for Japanese 
                this.Column_4.Width = new GridLength( 107 );
                this.Column_5.Width = new GridLength( 107 );
                this.Column_6.Width = new GridLength( 107 );
            }
            if ( ( Tvsu.Nls.NlsResources.Instance.ActiveLanguage.ToLower() == "es" ) )
            {
                //adjust the column width to be fit for Spanish 
                this.Column_4.Width = new GridLength( 97 );
                this.Column_5.Width = new GridLength( 97 );
                this.Column_6.Width = new GridLength( 97 );
            }
        }

        /// <summary>
        /// The hook can only be added once the native window exists, which is first guaranteed here
        /// rather than in the constructor.
        /// </summary>
        protected override void OnSourceInitialized( EventArgs e )
        {
            base.OnSourceInitialized( e );
            HwndSource source = PresentationSource.FromVisual( this ) as HwndSource;
            // From here on WndProc sees every message sent to this window, before WPF handles it.
            source.AddHook( new HwndSourceHook( WndProc ) );
        }

        /// <summary>
        /// Activated fires every time the window gains focus. The Welcome screen gets its focus
        /// restored on every activation, while OnFirstRunResume runs only on the first activation,
        /// and not at all if DisableShowFlag cleared the flag beforehand.
        /// </summary>
        private void MainFrame_Activated( object sender , EventArgs e )
        {
            if ( currentcontrol is Welcome )
            {
                SetFocusOnShowingScreen();
            }

            if ( bIsFirstShow )
            {
                bIsFirstShow = false;
                this.controller.OnFirstRunResume();
            }
        }
        private static int WM_QUERYENDSESSION = 0x0011; //The WM_QUERYENDSESSION message is sent when the user chooses to end the session or when an application calls one of the system shutdown functions. If any application returns zero, the session is not ended. The system stops sending WM_QUERYENDSESSION messages as soon as one application returns zero.
        private static int WM_ENDSESSION = 0x0016; //The WM_ENDSESSION message is sent to an application after the system processes the results of the WM_QUERYENDSESSION message. The WM_ENDSESSION message informs the application whether the session is ending.

        /// <summary>
        /// Acts only on the two session-end messages and never changes the reply value itself, so
        /// for every other message WPF's own handling continues.
        /// </summary>
        private IntPtr WndProc( System.IntPtr hwnd , int msg , System.IntPtr wParam , System.IntPtr lParam , ref bool handled )
        {
            if ( msg == WM_QUERYENDSESSION || msg == WM_ENDSESSION )
            {

                // Latched for the rest of the run so that a close arriving during session end is
                // not held back by the controller in OnClosing.
                systemShutdown = true;
                // While the process checked by IsIMERunning exists, the message is marked handled.
                // WPF then stops processing it and uses the zero returned below as the window's
                // reply, which for WM_QUERYENDSESSION means not agreeing to end the session.
                if ( IsIMERunning() )
                {
                    handled = true;
                }
            }
            // The zero is used as the reply only when handled was set above; otherwise it is
            // ignored.
            return System.IntPtr.Zero;
        }

        /// <summary>
        /// Check if IMe5 is running
        /// </summary>
        /// <returns></returns>
        private bool IsIMERunning()
        {
            if ( Telrevex.Util.ProcessRunningUtil.IsProcessRunning( "SetupME" ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each Ctrl shortcut calls a fixed index of controller.NavigationEvents: W uses 0, U 1, D
        /// 2, S 3, H 4 and R 5. The indices assume the array lists its handlers in the same order
        /// as these navigation items.
        /// </summary>
        protected override void OnKeyDown( KeyEventArgs e )
        {
            // Ctrl+E closes through Close, so OnClosing still runs and can still cancel the close.
            if ( e.Key == Key.E && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                logger.Info( "Shortcut used. Closing..." );
                Close();
            }
            else if ( e.Key == Key.W && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                // A shortcut does nothing while its navigation item is disabled, so the keyboard
                // cannot reach a screen the panel blocks.
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.Welcome ) )
                {
                    logger.Info( "Shortcut used. Setting Welcome screen..." );
                    // The navigation handler runs synchronously on the UI dispatcher and receives
                    // a null sender and null event arguments.
                    Dispatcher.Invoke( controller.NavigationEvents[0] , null , null );
                }
            }
            else if ( e.Key == Key.U && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.Search ) )
                {
                    logger.Info( "Shortcut used. Setting Get New Updates screen..." );
                    Dispatcher.Invoke( controller.NavigationEvents[1] , null , null );
                }
            }
            else if ( e.Key == Key.D && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.Defer ) )
                {
                    logger.Info( "Shortcut used. Setting Install Deferred Updates screen..." );
                    Dispatcher.Invoke( controller.NavigationEvents[2] , null , null );
                }
            }
            else if ( e.Key == Key.S && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.Scheduler ) )
                {
                    logger.Info( "Shortcut used. Setting Schedule Updates screen..." );
                    Dispatcher.Invoke( controller.NavigationEvents[3] , null , null );
                }
            }
            else if ( e.Key == Key.H && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.History ) )
                {
                    logger.Info( "Shortcut used. Setting Installation History screen..." );
                    Dispatcher.Invoke( controller.NavigationEvents[4] , null , null );
                }
            }
            else if ( e.Key == Key.R && ( Keyboard.Modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
            {
                if ( navigationpanel.IsItemEnabled( CustomControls.NavigationPanel.NavigationItems.Hidden ) )
                {
                    logger.Info( "Shortcut used. Setting Restore Hidden Updates screen..." );
                    Dispatcher.Invoke( controller.NavigationEvents[5] , null , null );
                }
            }
            else if ( e.Key == Key.F1 )
            {
                logger.Info( "Shortcut used. Displaying context help..." );
                // F1 goes through the same handler as the context help menu item, which shows help
                // for controller.Model.CurrentScreen.
                cmContextHelpSUhelp_Click( null , null );
            }
            // The base handler runs for every key, including the shortcuts handled above, because
            // e.Handled is never set here.
            base.OnKeyDown( e );
        }

        /// <summary>
        /// Consumed and cleared by the next install progress branch of SetScreen.
        /// </summary>
        public void SetPauseAndResumeMode()
        {
            pauseAndResumeMode = true;
        }

        /// <summary>
        /// Repaints six navigation items so that only those matching the screen look selected. A
        /// selected item shows its marker with white text and a gradient background, or the system
        /// window text brush in high contrast. Every other item hides its marker, takes its text
        /// color from its current IsEnabled value and gets a fixed solid background outside high
        /// contrast.
        /// </summary>
        private void SetCurrentScreen( string screen )
        {
            // Welcome is selected only for the Welcome screen itself.
            if ( screen == ScreenNames.WELCOME )
            {
                navigationpanel.navi_welcome.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    navigationpanel.navi_welcome.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_welcome.grid_navi.Background = gradbrush;
                }
                else
                {
                    navigationpanel.navi_welcome.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
            }
            else
            {
                navigationpanel.navi_welcome.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_welcome.IsEnabled )
                    {
                        navigationpanel.navi_welcome.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_welcome.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    navigationpanel.navi_welcome.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_welcome.IsEnabled )
                    {
                        navigationpanel.navi_welcome.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_welcome.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
            // The search, install, up-to-date, pick list, review and results screens select Get
            // New Updates only in NORMAL mode. For example, RESULTS after a deferred install, with
            // showMode DEFER, leaves this item unselected.
            if ( screen == ScreenNames.SEARCH_PROGRESS ||
                screen == ScreenNames.INSTALL_PROGRESS ||
                screen == ScreenNames.UP_TO_DATE ||
                screen == ScreenNames.PICK_LIST ||
                screen == ScreenNames.REVIEW_UPDATES ||
                screen == ScreenNames.RESULTS )
            {
                if ( showMode == PickList.PickListMode.NORMAL )
                {
                    navigationpanel.navi_GetNewUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                    if ( !System.Windows.SystemParameters.HighContrast )
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                        navigationpanel.navi_GetNewUpdate.grid_navi.Background = gradbrush;
                    }
                    else
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                }
                else
                {
                    navigationpanel.navi_GetNewUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                    if ( !System.Windows.SystemParameters.HighContrast )
                    {
                        if ( navigationpanel.navi_GetNewUpdate.IsEnabled )
                        {
                            navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                        }
                        else
                        {
                            navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                        }
                        LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                        navigationpanel.navi_GetNewUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                    }
                    else
                    {
                        if ( navigationpanel.navi_GetNewUpdate.IsEnabled )
                        {
                            navigationpanel.navi_GetNewUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                        }
                        else
                        {
                            navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                        }
                    }
                }
            }
            else
            {
                navigationpanel.navi_GetNewUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_GetNewUpdate.IsEnabled )
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_GetNewUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_GetNewUpdate.IsEnabled )
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_GetNewUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
            // The same screens plus DEFERRED select Install Deferred Updates, but only when
            // showMode is DEFER. Because the deferred branch of SetScreen sets DEFER before it
            // calls here, the DEFERRED screen always selects this item.
            if ( screen == ScreenNames.DEFERRED ||
                screen == ScreenNames.SEARCH_PROGRESS ||
                screen == ScreenNames.INSTALL_PROGRESS ||
                screen == ScreenNames.UP_TO_DATE ||
                screen == ScreenNames.PICK_LIST ||
                screen == ScreenNames.REVIEW_UPDATES ||
                screen == ScreenNames.RESULTS )
            {
                if ( showMode == PickList.PickListMode.DEFER )
                {

                    navigationpanel.navi_InstallDeferredUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                    if ( !System.Windows.SystemParameters.HighContrast )
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                        LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                        navigationpanel.navi_InstallDeferredUpdate.grid_navi.Background = gradbrush;
                    }
                    else
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                }
                else
                {
                    navigationpanel.navi_InstallDeferredUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                    if ( !System.Windows.SystemParameters.HighContrast )
                    {
                        if ( navigationpanel.navi_InstallDeferredUpdate.IsEnabled )
                        {
                            navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                        }
                        else
                        {
                            navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                        }
                        LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                        navigationpanel.navi_InstallDeferredUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                    }
                    else
                    {
                        if ( navigationpanel.navi_InstallDeferredUpdate.IsEnabled )
                        {
                            navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                        }
                        else
                        {
                            navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                        }
                    }
                }
            }
            else
            {
                navigationpanel.navi_InstallDeferredUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_InstallDeferredUpdate.IsEnabled )
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_InstallDeferredUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_InstallDeferredUpdate.IsEnabled )
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_InstallDeferredUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
            // History, hidden updates and the scheduler are each tied to a single screen name and
            // do not look at showMode.
            if ( screen == ScreenNames.HISTORY )
            {
                navigationpanel.navi_ViewHistory.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    navigationpanel.navi_ViewHistory.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_ViewHistory.grid_navi.Background = gradbrush;
                }
                else
                {
                    navigationpanel.navi_ViewHistory.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
            }
            else
            {
                navigationpanel.navi_ViewHistory.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_ViewHistory.IsEnabled )
                    {
                        navigationpanel.navi_ViewHistory.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_ViewHistory.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_ViewHistory.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_ViewHistory.IsEnabled )
                    {
                        navigationpanel.navi_ViewHistory.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_ViewHistory.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
            if ( screen == ScreenNames.HIDDEN )
            {
                navigationpanel.navi_RestoreHiddenUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_RestoreHiddenUpdate.grid_navi.Background = gradbrush;
                }
                else
                {
                    navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
            }
            else
            {
                navigationpanel.navi_RestoreHiddenUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_RestoreHiddenUpdate.IsEnabled )
                    {
                        navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_RestoreHiddenUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_RestoreHiddenUpdate.IsEnabled )
                    {
                        navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_RestoreHiddenUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
            if ( screen == ScreenNames.SCHEDULE_UPDATES )
            {
                navigationpanel.navi_ScheduleUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Visible;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_ScheduleUpdate.grid_navi.Background = gradbrush;
                }
                else
                {
                    navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                }
            }
            else
            {
                navigationpanel.navi_ScheduleUpdate.navi_eclipse.Visibility = System.Windows.Visibility.Hidden;
                if ( !System.Windows.SystemParameters.HighContrast )
                {
                    if ( navigationpanel.navi_ScheduleUpdate.IsEnabled )
                    {
                        navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    }
                    else
                    {
                        navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                    LinearGradientBrush gradbrush = new LinearGradientBrush( System.Windows.Media.Colors.Black , System.Windows.Media.Colors.White , new Point( 0 , 0 ) , new Point( 1 , 1 ) );
                    navigationpanel.navi_ScheduleUpdate.grid_navi.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(233 , 233 , 234));
                }
                else
                {
                    if ( navigationpanel.navi_ScheduleUpdate.IsEnabled )
                    {
                        navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = System.Windows.SystemColors.WindowTextBrush;
                    }
                    else
                    {
                        navigationpanel.navi_ScheduleUpdate.navi_text.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(109 , 109 , 109));
                    }
                }
            }
        }

        /// <summary>
        /// Main entry point for every screen change. It builds the control for the name, hands eh
        /// to the control's SetActions, updates the navigation panel's disabled set and then the
        /// highlight. The whole body is in one try, so any exception, such as a null name or a
        /// missing earlier screen, silently abandons the change and skips SetCurrentScreen. A name
        /// that matches no branch leaves the pane as it was and only repaints the highlight.
        /// </summary>
        public void SetScreen( string screen , RoutedEventHandler[] eh )
        {
            try
            {
                if ( screen.Equals( ScreenNames.WELCOME ) )
                {
                    logger.Info( "Loading Welcome screen on Action pane." );
                    // The Welcome screen is built with the model's scheduler lock, and the
                    // navigation panel is put into its Welcome state.
                    SetActionPanel( new Welcome( controller.Model.SchedulerLock ) , eh );
                    navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Welcome;
                }
                else if ( screen.Equals( ScreenNames.SEARCH_PROGRESS ) )
                {
                    showMode = PickList.PickListMode.NORMAL;
                    logger.Info( "Loading Search screen on Action pane." );
                    // The progress screen gets the controller's progress thread and is placed in
                    // the pane before Start is called on it.
                    SearchProgress sp = new SearchProgress();
                    sp.ProgressThread = controller.ProgressThread;
                    SetActionPanel( sp , eh );
                    sp.Start();
                    navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Searching;
                }
                else if ( screen.Equals( ScreenNames.PICK_LIST ) )
                {
                    // With no screen shown yet, the panel is first put into the Searching state.
                    if ( currentcontrol == null )
                    {
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Searching;
                    }

                    // Coming back from the review or offer screen rebuilds the pick list from the
                    // data those screens held, rather than from controller.PickListUpdates.
                    if ( currentcontrol is ReviewUpdates || currentcontrol is EvritraOffer )
                    {
                        // When an offer package exists, the source is the static EvritraOffer data
                        // filled by the offer branch below. AllUpdateDetailsFromReviewUpdate, when
                        // set, came from a review screen and takes precedence over
                        // AllUpdateDetails.
                        if ( EnvironmentManager.OfferPackage != null )
                        {
                            if ( EvritraOffer.Mode.Equals( PickList.PickListMode.DEFER ) )
                            {
                                logger.Info( "Loading Defer screen on Action pane." );

                                if ( EvritraOffer.AllUpdateDetailsFromReviewUpdate == null )
                                {
                                    picklist = new PickList( EvritraOffer.AllUpdateDetails , controller.UpdateEvents , PickList.PickListMode.DEFER );
                                }
                                else
                                {
                                    picklist = new PickList( EvritraOffer.AllUpdateDetailsFromReviewUpdate , controller.UpdateEvents , PickList.PickListMode.DEFER );
                                }
                                // In DEFER mode the model's current screen becomes DEFERRED, which
                                // is also what context help reads.
                                controller.Model.CurrentScreen = ScreenNames.DEFERRED;
                            }
                            else
                            {
                                logger.Info( "Loading Pick List screen on Action pane." );

                                if ( EvritraOffer.AllUpdateDetailsFromReviewUpdate == null )
                                {
                                    picklist = new PickList( EvritraOffer.AllUpdateDetails , controller.UpdateEvents , PickList.PickListMode.NORMAL );
                                }
                                else
                                {
                                    picklist = new PickList( EvritraOffer.AllUpdateDetailsFromReviewUpdate , controller.UpdateEvents , PickList.PickListMode.NORMAL );
                                }
                            }

                        }
                        else
                        {
                            // Without an offer package, the source is the last review screen, so
                            // reviewupdates has to be set by now.
                            if ( reviewupdates.Mode.Equals( PickList.PickListMode.DEFER ) )
                            {
                                logger.Info( "Loading Defer screen on Action pane." );

                                picklist = new PickList( reviewupdates.AllUpdateDetails , controller.UpdateEvents , PickList.PickListMode.DEFER );
                                controller.Model.CurrentScreen = ScreenNames.DEFERRED;
                            }
                            else
                            {
                                logger.Info( "Loading Pick List screen on Action pane." );

                                picklist = new PickList( reviewupdates.AllUpdateDetails , controller.UpdateEvents , PickList.PickListMode.NORMAL );
                            }
                        }
                        SetActionPanel( picklist , eh );
                    }
                    else
                    {
                        logger.Info( "Loading Pick List screen on Action pane." );
                        // Resetting the old review screen's mode keeps a later install branch,
                        // which copies reviewupdates.Mode, from picking up DEFER from it.
                        if ( reviewupdates != null )
                        {
                            reviewupdates.Mode = PickList.PickListMode.NORMAL;
                        }
                        // A fresh pick list from the controller's updates, always in NORMAL mode.
                        picklist = new PickList( controller.PickListUpdates , controller.UpdateEvents , PickList.PickListMode.NORMAL );
                        SetActionPanel( picklist , eh );
                    }
                }
                else if ( screen.Equals( ScreenNames.REVIEW_UPDATES ) )
                {
                    logger.Info( "Loading Review screen on Action pane." );
                    // Needs picklist from an earlier pick list or deferred screen. The review
                    // screen takes its three category lists and inherits its mode.
                    reviewupdates = new ReviewUpdates( picklist.CriticalDetails , picklist.RecommendedDetails , picklist.OptionalDetails , picklist.Mode );
                    SetActionPanel( reviewupdates , eh );
                }
                else if ( screen.Equals( ScreenNames.LENOVOOFFER ) )
                {

                    // Copies the current screen's data into static EvritraOffer members before the
                    // offer screen replaces it. Exactly one source is kept and the other is
                    // cleared: the three category lists when coming from a pick list, or the
                    // combined list when coming from a review. The pick list branch above checks
                    // which one is set.
                    if ( CurrentControl is PickList )
                    {
                        EvritraOffer.CriticalDetails = ( (PickList)CurrentControl ).CriticalDetails;
                        EvritraOffer.RecommendedDetails = ( (PickList)CurrentControl ).RecommendedDetails;
                        EvritraOffer.OptionalDetails = ( (PickList)CurrentControl ).OptionalDetails;
                        EvritraOffer.AllUpdateDetailsFromReviewUpdate = null;
                        EvritraOffer.Mode = ( (PickList)CurrentControl ).Mode;
                    }
                    else if ( CurrentControl is ReviewUpdates )
                    {
                        EvritraOffer.AllUpdateDetailsFromReviewUpdate = ( (ReviewUpdates)CurrentControl ).AllUpdateDetails;
                        EvritraOffer.CriticalDetails = null;
                        EvritraOffer.RecommendedDetails = null;
                        EvritraOffer.OptionalDetails = null;
                        EvritraOffer.Mode = ( (ReviewUpdates)CurrentControl ).Mode;
                    }
                    logger.Info( "Loading EvritraOffer screen on Action pane." );
                    evritraOffer = new EvritraOffer();
                    SetActionPanel( evritraOffer , eh );
                }
                else if ( screen.Equals( ScreenNames.INSTALL_PROGRESS ) )
                {
                    try
                    {
                        // When ShowDialog is set, this saves the settings and brings the registry
                        // WindowState value in line with the window, writing only when the stored
                        // value is the opposite one. Any error is ignored so the install screen
                        // still loads.
                        if ( Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog )
                        {
                            Tvsukernel.Properties.Settings.Default.Save();
                            if ( WindowState == System.Windows.WindowState.Maximized )
                            {
                                if ( "Normal" == RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" ).ToString() )
                                    RegistryUtilities.WriteRegistryValue( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Maximized" );
                            }
                            else
                            {
                                if ( "Maximized" == RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" ).ToString() )
                                    RegistryUtilities.WriteRegistryValue( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Normal" );
                            }
                        }
                    }
                    catch
                    {
                    }

                    logger.Info( "Loading Install screen on Action pane." );
                    // In pause-and-resume mode the panel goes to Searching and the flag is
                    // cleared. Otherwise Searching is applied unless the panel is already in the
                    // Deferred state, which is then kept.
                    if ( pauseAndResumeMode )
                    {
                        pauseAndResumeMode = false;
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Searching;
                    }
                    else if ( navigationpanel.DisableItems != CustomControls.NavigationPanel.DisableOptions.Deferred )
                    {
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Searching;
                    }
                    // The install mode follows the last review screen, so a deferred review
                    // installs in DEFER. With no review screen, the current showMode stays.
                    if ( reviewupdates != null )
                    {
                        showMode = reviewupdates.Mode;
                    }

                    // InstallProgress receives the mode and the controller's progress thread, and
                    // is put in the pane before Start is called, just like the search screen.
                    InstallProgress ip = new InstallProgress( showMode );
                    ip.ProgressThread = controller.ProgressThread;
                    SetActionPanel( ip , eh );
                    ip.Start();
                }
                else if ( screen.Equals( ScreenNames.UP_TO_DATE ) )
                {
                    logger.Info( "Loading Up2Date screen on Action pane." );
                    SetActionPanel( new UpToDate() , eh );
                    navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Summary;
                }
                else if ( screen.Equals( ScreenNames.RESULTS ) )
                {
                    // Results come from the model's installation summary. showMode decides whether
                    // the panel uses the normal or the deferred summary state.
                    SetActionPanel( new Results( controller.Model.InstallationSummary ) , eh );
                    if ( showMode == PickList.PickListMode.NORMAL )
                    {
                        logger.Info( "Loading Results screen on Action pane." );
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Summary;
                    }
                    else
                    {
                        logger.Info( "Loading Defer Results screen on Action pane." );
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.DeferredSummary;
                    }
                }
                else if ( screen.Equals( ScreenNames.SCHEDULE_UPDATES ) )
                {
                    logger.Info( "Loading Scheduler screen on Action pane." );

                    // The scheduler screen is built from the model's scheduler information, and
                    // the panel switches to its Scheduler state.
                    SetActionPanel( new ScheduleUpdates( controller.Model.SchedulerInfo ) , eh );
                    navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Scheduler;


                }
                else if ( screen.Equals( ScreenNames.HISTORY ) )
                {
                    // An empty history array shows a text panel instead of a list. In both cases
                    // the panel switches to its History state and focus moves to the help button.
                    if ( controller.Model.HistoryUpdates.Length == 0 )
                    {
                        logger.Info( "Loading History (none) screen on Action pane." );
                        SetActionPanel( new EmptyPanel( ResourceManager.GetString( "HISTORY_NO_PACKAGES_TEXT" ) ) , eh );
                    }
                    else
                    {
                        logger.Info( "Loading History screen on Action pane." );
                        SetActionPanel( new History( controller.Model.HistoryUpdates ) , eh );
                    }
                    navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.History;
                    BtnHelp.Focus();
                }
                else if ( screen.Equals( ScreenNames.DEFERRED ) )
                {
                    // Set first, so SetCurrentScreen highlights the deferred item even when the
                    // list below turns out to be empty.
                    showMode = PickList.PickListMode.DEFER;
                    if ( controller.Model.DeferredUpdates.Length == 0 )
                    {
                        logger.Info( "Loading Defer (none) screen on Action pane." );
                        SetActionPanel( new EmptyPanel( ResourceManager.GetString( "INSTALL_DEFERRED_NO_PACKAGES_TEXT" ) ) , eh );
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.NoneDeferred;
                        BtnHelp.Focus();
                    }
                    else
                    {
                        logger.Info( "Loading Defer screen on Action pane." );
                        // Coming back from a review, the existing picklist is put back through the
                        // one-argument SetActionPanel, so SetActions is not called again with eh.
                        // Otherwise a new deferred list is built from the model.
                        if ( !( currentcontrol is ReviewUpdates ) )
                        {
                            picklist = new PickList( controller.Model.DeferredUpdates , controller.UpdateEvents , PickList.PickListMode.DEFER );
                            SetActionPanel( picklist , eh );
                        }
                        else
                        {
                            SetActionPanel( picklist );
                        }
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Deferred;
                    }
                }
                else if ( screen.Equals( ScreenNames.HIDDEN ) )
                {
                    // The hidden screen uses the same Hidden panel state whether the list is empty
                    // or not; only the empty case moves focus to the help button.
                    if ( controller.Model.HiddenUpdates.Length == 0 )
                    {
                        logger.Info( "Loading Hidden (none) screen on Action pane." );
                        SetActionPanel( new EmptyPanel( ResourceManager.GetString( "RESTORE_HIDDEN_NO_PACKAGES_TEXT" ) ) , eh );
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Hidden;
                        BtnHelp.Focus();
                    }
                    else
                    {
                        logger.Info( "Loading Hidden screen on Action pane." );

                        SetActionPanel( new HiddenUpdates( controller.Model.HiddenUpdates , controller.UpdateEvents ) , eh );
                        navigationpanel.DisableItems = CustomControls.NavigationPanel.DisableOptions.Hidden;
                    }
                }
                // Runs last so that it sees showMode and the navigation items' enabled state as
                // just set by the branch above.
                SetCurrentScreen( screen );
            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Swaps the pane content: the previous control is removed and a full garbage collection is
        /// forced before the new control is added, made current, given tab index 0 and asked to
        /// take focus. Every control passed here has to implement FocusScreen; otherwise the cast
        /// gives null and the call throws after the control is already in the pane.
        /// </summary>
        private void SetActionPanel( UserControl uc )
        {
            logger.Fine( "Adding " + uc.ToString() + " to Action Pane" );
            if ( null != currentcontrol )
            {
                sp_content.Children.Remove( currentcontrol );
                currentcontrol = null;
                GC.Collect();
            }
            sp_content.Children.Add( uc );
            currentcontrol = uc;
            uc.TabIndex = 0;
            ( uc as FocusScreen ).SetFocusScreen();
        }

        /// <summary>
        /// The actions are wired after the control is in place and focused. The array is passed on
        /// exactly as received, including null.
        /// </summary>
        private void SetActionPanel( UserControl uc , RoutedEventHandler[] eh )
        {
            SetActionPanel( uc );
            ( uc as FocusScreen ).SetActions( eh );
        }

        /// <summary>
        /// Has to run before SetScreen, the shortcuts or closing, since all of them use controller.
        /// It also gives the navigation panel its click handlers and the scheduler lock that
        /// decides which options it shows.
        /// </summary>
        public void SetController( GUIController c )
        {
            controller = c;
            navigationpanel.SetActions( controller.NavigationEvents );
            navigationpanel.ShowOptions( controller.Model.SchedulerLock );
        }

        /// <summary>
        /// With no current control, or one that is not a FocusScreen, the resulting null reference
        /// is caught and only logged at the finest level.
        /// </summary>
        public void SetFocusOnShowingScreen()
        {
            try
            {
                ( currentcontrol as FocusScreen ).SetFocusScreen();
            }
            catch ( Exception )
            {
                logger.Finest( "Error trying to set the focus on the current screen. No problem." );
            }
        }

        /// <summary>
        /// True until the first activation or a call to DisableShowFlag. MainFrame_Activated uses
        /// it so OnFirstRunResume runs at most once.
        /// </summary>
        private bool bIsFirstShow = true;
        public void DisableShowFlag()
        {
            bIsFirstShow = false;
        }

        /// <summary>
        /// The close goes ahead when the controller's AskBeforeClosing returns true or a
        /// session-end message was seen. AskBeforeClosing is evaluated first, so it is called even
        /// during shutdown. If neither holds, the close is cancelled and the window stays open.
        /// </summary>
        protected override void OnClosing( CancelEventArgs e )
        {
            if ( controller.AskBeforeClosing() || systemShutdown )
            {
                // Saves settings and DPI first. The WindowState value is then written
                // unconditionally below, whatever SaveSizeAndLocation wrote.
                SaveSizeAndLocation();

                if ( WindowState == System.Windows.WindowState.Maximized )
                    Telrevex.Util.RegistryUtilities.WriteRegistryValue( Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Maximized" );
                else
                    Telrevex.Util.RegistryUtilities.WriteRegistryValue( Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Normal" );
                logger.Info( "User wanted to close System Update, or the package force a reboot." );

                //use ShutDownApplication() to send cancel msg when SU is closing.
                controller.Sdk.ShutDownApplication();
                // The base class raises Closing only after the settings and registry are written,
                // so its listeners see the saved state.
                base.OnClosing( e );

                // After this point the remaining close steps run without logging.
                logger.Close();

                // The kill helper is an optional delegate. When it is null, the named process is
                // left running.
                if ( Common.telrevex_util.DllImportWrapper.KillProcessFunc != null )
                {
                    Common.telrevex_util.DllImportWrapper.KillProcessFunc( "UNCServer.exe" );
                }

                // hide the main window
                this.Visibility = System.Windows.Visibility.Hidden;
                // Exit is queued on the dispatcher rather than run inline, so OnClosing returns
                // and the close finishes before SUExitEnvironment runs.
                this.Dispatcher.BeginInvoke( new Action( () =>
                {
                    Tvsu.Util.Tools.SUExitEnvironment();
                }
                ) , null );
            }
            else
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Called only from OnClosing. Any error, such as a missing General key, stops the
        /// remaining steps and is ignored.
        /// </summary>
        private void SaveSizeAndLocation()
        {
            try
            {
                if ( Telrevex.ConnectionSettings.ConnectionSettings.ShowDialog )
                {
                    Tvsukernel.Properties.Settings.Default.Save();
                    if ( WindowState == System.Windows.WindowState.Maximized )
                    {
                        if ( "Normal" == RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" ).ToString() )
                            RegistryUtilities.WriteRegistryValue( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Maximized" );
                    }
                    else
                    {
                        if ( "Maximized" == RegistryUtilities.ReadSZ( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" ).ToString() )
                            RegistryUtilities.WriteRegistryValue( RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE , "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , "WindowState" , "Normal" );
                    }
                }
                // The DPI is stored as text and rewritten only when it is missing or different.
                // For example, a stored "96" with a current value of 144 writes "144", which
                // SetStartupLocation compares on the next start.
                object objDPI = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General").GetValue("DPI");
                string strDPI = objDPI as string;
                string strCurrenttDPI = EnvironmentUtilities.GetMonitorDPI().ToString();
                if (strDPI == null || (strDPI != null && !strDPI.Equals(strCurrenttDPI)))
                {
                    RegistryUtilities.WriteRegistryValue(RegistryUtilities.REGUTIL_KEYS.HKEY_LOCAL_MACHINE, "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General", "DPI", strCurrenttDPI);
                }
            }
            catch { }

        }
        /// <summary>
        /// The main window is loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>

        private void OnMainWindowLoaded( object sender , RoutedEventArgs e )
        {
            // Rendering for this window is forced to software.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            // The foreground steps run only when another window holds the foreground; Activate
            // below runs in every case.
            if ( this.Handle != GetForegroundWindow() )
            {
                // With a null process pointer, GetWindowThreadProcessId returns only the thread id
                // of the window's creator.
                IntPtr intForeID = GetWindowThreadProcessId( GetForegroundWindow() , IntPtr.Zero );
                IntPtr intCurID = GetWindowThreadProcessId( Handle , IntPtr.Zero );
                if ( intCurID != intForeID )
                {
                    // Attaching this thread's input to the foreground window's thread lets
                    // SetForegroundWindow take effect. The topmost/not-topmost pair raises the
                    // window without pinning it, and input is detached again right after.
                    AttachThreadInput( intCurID , intForeID , 1 );
                    SetWindowPos( Handle , HWND_TOPMOST , 0 , 0 , 0 , 0 , SWP_NOMOVE | SWP_NOSIZE );
                    SetWindowPos( Handle , HWND_NOTOPMOST , 0 , 0 , 0 , 0 , SWP_NOMOVE | SWP_NOSIZE );
                    SetForegroundWindow( Handle );
                    AttachThreadInput( intCurID , intForeID , 0 );
                }
                else
                {
                    SetForegroundWindow( Handle );
                }
            }
            Activate();
            // Initial keyboard focus goes to btn_3.
            btn_3.Focus();
            // Restores the maximized state written on the last close. Any other stored value, or
            // no value at all, leaves the window in its normal state.
            if ( Microsoft.Win32.Registry.LocalMachine.OpenSubKey( "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , false ).GetValue( "WindowState" ) != null )
                if ( "Maximized" == Microsoft.Win32.Registry.LocalMachine.OpenSubKey( "SOFTWARE\\Evritra\\System Update\\Preferences\\UserSettings\\General" , false ).GetValue( "WindowState" ).ToString() )
                    this.WindowState = System.Windows.WindowState.Maximized;

            // Set once the window has loaded.
            Startup.BKillUNCServer = true;
        }

        private void OnWindowCloseClick( object sender , RoutedEventArgs e )
        {
            Close();
        }

        private void OnWindowMinClick( object sender , RoutedEventArgs e )
        {
            WindowState = System.Windows.WindowState.Minimized;
        }

        /// <summary>
        /// On the primary screen, only MaxHeight is capped, at the maximized primary height. On any
        /// other screen, both limits are that screen's bounds scaled by the primary screen's
        /// maximized-to-full ratio. For example, a primary 1080 high that maximizes to 1040 gives
        /// about 0.963, so a 1200-high secondary caps MaxHeight at about 1155.6.
        /// </summary>
        private void OnWindowMaxClick( object sender , RoutedEventArgs e )
        {
            if ( WindowState == System.Windows.WindowState.Normal )
            {
                System.Windows.Forms.Screen currentscreen = System.Windows.Forms.Screen.FromHandle( new WindowInteropHelper( this ).Handle );
                if ( currentscreen.Primary == true )
                {
                    this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
                }
                else
                {
                    double MaxMainFramePrimaryScreenHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
                    double PrimaryScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

                    double MaxMainFramePrimaryScreenWidth = System.Windows.SystemParameters.MaximizedPrimaryScreenWidth;
                    double PrimaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;

                    this.MaxHeight = currentscreen.Bounds.Height * ( MaxMainFramePrimaryScreenHeight / PrimaryScreenHeight );
                    this.MaxWidth = currentscreen.Bounds.Width * ( MaxMainFramePrimaryScreenWidth / PrimaryScreenWidth );
                }

                WindowState = System.Windows.WindowState.Maximized;
            }
            else if ( WindowState == System.Windows.WindowState.Maximized )
            {
                // Restoring always sets a fixed 785 by 535 size instead of the size before
                // maximizing. MaxHeight and MaxWidth set when maximizing are not reset.
                WindowState = System.Windows.WindowState.Normal;
                this.Height = 535;
                this.Width = 785;
            }
        }

        /// <summary>
        /// Opens the help button's context menu in place, without choosing any item.
        /// </summary>
        private void BtnHelp_Click( object sender , RoutedEventArgs e )
        {
            MenuItem item = (MenuItem)BtnHelp.ContextMenu.Items.GetItemAt(0);
            BtnHelp.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Shows help for the model's current screen, which the pick list branch of SetScreen may
        /// have set to DEFERRED. F1 also calls this with null arguments.
        /// </summary>
        private void cmContextHelpSUhelp_Click( object sender , RoutedEventArgs e )
        {
            logger.Info( "Context Help will be displayed." );
            HelpManager.ShowHelp( controller.Model.CurrentScreen );
        }

        /// <summary>
        /// The About dialog is modal and owned by this window. Any exception from building or
        /// showing it is ignored.
        /// </summary>
        private void cmHelpAboutSU_Click( object sender , RoutedEventArgs e )
        {
            try
            {
                About dlgAbout = new About();
                dlgAbout.Owner = this;
                dlgAbout.ShowDialog();
            }
            catch ( Exception )
            {
            }
        }

        private void cmOtherSoftwareLicense_Click( object sender , RoutedEventArgs e )
        {
            HelpManager.ShowOSCLicense();
        }

        /// <summary>
        /// Opens the Metrics dialog modally without setting an owner.
        /// </summary>
        private void cmSettings_Click( object sender , RoutedEventArgs e )
        {
            logger.Info("Setting will be displayed.");
            Metrics dlgMetrics = new Metrics();
            dlgMetrics.ShowDialog();
        }

        /// <summary>
        /// Opens the general help, unlike the context help handler, which passes the current
        /// screen.
        /// </summary>
        private void cmHelpSUhelp_Click( object sender , RoutedEventArgs e )
        {
            logger.Info( "Help will be displayed." );
            HelpManager.ShowHelp();
        }

        /// <summary>
        /// DragMove is only called while the left button is still down, because WPF throws when
        /// DragMove is called without it.
        /// </summary>
        private void OnWindowBKLeftButtonDown( object sender , MouseButtonEventArgs e )
        {
            if ( Mouse.LeftButton == MouseButtonState.Pressed )
            {
                DragMove();
            }
        }

        /// <summary>
        /// Double-clicking the label toggles between maximized and normal, using the same size
        /// limits and fixed restore size as the maximize button.
        /// </summary>
        private void Label_MouseDoubleClick( object sender , MouseButtonEventArgs e )
        {
            if ( WindowState == System.Windows.WindowState.Normal )
            {
                System.Windows.Forms.Screen currentscreen = System.Windows.Forms.Screen.FromHandle( new WindowInteropHelper( this ).Handle );
                if ( currentscreen.Primary == true )
                {
                    this.MaxHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
                }
                else
                {
                    double MaxMainFramePrimaryScreenHeight = System.Windows.SystemParameters.MaximizedPrimaryScreenHeight;
                    double PrimaryScreenHeight = System.Windows.SystemParameters.PrimaryScreenHeight;

                    double MaxMainFramePrimaryScreenWidth = System.Windows.SystemParameters.MaximizedPrimaryScreenWidth;
                    double PrimaryScreenWidth = System.Windows.SystemParameters.PrimaryScreenWidth;

                    this.MaxHeight = currentscreen.Bounds.Height * ( MaxMainFramePrimaryScreenHeight / PrimaryScreenHeight );
                    this.MaxWidth = currentscreen.Bounds.Width * ( MaxMainFramePrimaryScreenWidth / PrimaryScreenWidth );
                }
                WindowState = System.Windows.WindowState.Maximized;
            }
            else if ( WindowState == System.Windows.WindowState.Maximized )
            {
                WindowState = System.Windows.WindowState.Normal;
                this.Height = 535;
                this.Width = 785;
            }
        }
    }
}
