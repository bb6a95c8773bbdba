/*
 * Shows a modal message box whose icon, button labels and optional "do not show again" checkbox
 * depend on a MessageType, and reports the user's pick as a MessageChoice. ShowStaticMessage
 * builds the window through the private constructor, which fills the texts and calls
 * AdjustComponent(string, string, MessageType), which in turn calls SetButtons and wires the OK
 * handler. The result lives in the choice field, preset to CANCEL, so any way of closing that does
 * not go through an accepting handler returns CANCEL. The most recently shown dialog is kept in a
 * static field that ShowStaticMessage reads its result from and that HideMessage uses to dismiss
 * it from code.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;
using Telrevex.UNC_Authenticator;
using UNCRemoting;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for Messages Dialog
    /// </summary>
    public partial class Messages : Window
    {
        /** Message type enumerator that determines the color of the message dialog and if the message will have 1 or 2 buttons*/
        public enum MessageType
        {
            /// <summary>
            /// The member order sets the underlying values, so ErrorShowSupportLink is 0 and is the
            /// value a MessageType field holds before anything assigns it.
            /// </summary>
            ErrorShowSupportLink,
            ERROR,
            QUESTION,
            WARNING,
            INFORMATION,
            LICENSE,
            RETRY,
            INSTALLNOW,
            INFORMATIONWITHCANCEL,
            UTSERROR
        };
        /** Message Choice types available for the user*/
        public enum MessageChoice
        {
            ACCEPT,
            CANCEL,
            DONOTSHOW,
            /// <summary>
            /// OK is an alias with the same value as ACCEPT (0), so OK and ACCEPT compare equal and
            /// default(MessageChoice) is ACCEPT.
            /// </summary>
            OK = ACCEPT
        };

        // Handle to window
        private static Messages instance;

        private TvsuLogger logger = TvsuLogger.Instance;
        /// <summary>
        /// Stays at its default, ErrorShowSupportLink, for a dialog made with the parameterless
        /// constructor, because only the four-argument path assigns it.
        /// </summary>
        private MessageType type;
        /// <summary>
        /// Starts as ACCEPT (value 0) and is set to CANCEL by both AdjustComponent overloads before
        /// the window can be shown.
        /// </summary>
        private MessageChoice choice;
        /// <summary>
        /// Set in the constructor before AdjustComponent runs, because SetButtons and Window_Loaded
        /// both read it.
        /// </summary>
        private bool showcheckbox;

        /** Gets the Name of the user choice. Default=CANCEL*/
        private MessageChoice Choice
        {
            // Read by ShowStaticMessage after ShowDialog returns, so it holds whatever the last
            // handler to run stored before the window closed.
            get { return choice; }
        }

        /**
         * Get system-provided foreground window. Used for setting this window prompt on top
         */

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        [System.Runtime.InteropServices.DefaultDllImportSearchPaths(System.Runtime.InteropServices.DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();

        // Default init
        public Messages()
        {
            // Wires only the OK handler and never calls SetButtons, so button texts and checkbox
            // visibility stay as the window markup defines them.
            logger.Fine("Creating Message Dialog");
            InitializeComponent();
            AdjustComponent();
        }

        /// <summary>
        /// Private, so the typed dialog can be built only through ShowStaticMessage.
        /// </summary>
        private Messages(string m, string title, MessageType t, bool check)
        {
            logger.Fine("Creating Message Dialog");
            InitializeComponent();
            showcheckbox = check;
            AdjustComponent(m, title, t);
        }

        /// <summary>
        /// Set the info dialog textblocks and colors according to the message given.
        /// </summary>
        /// <param name="m">Message body as string</param>
        /// <param name="title">Message title as string</param>
        /// <param name="t">Type (warning, error, etc) of the message</param>
        private void AdjustComponent(string m, string title, MessageType t)
        {
            logger.Fine("Adjusting Message");

            tb_content.Text = m;
            tb_title.Text = title;
            type = t;
            // Hidden by default and made visible only by InitEvritraSupportWebSite when its link
            // text could be built.
            this.tb_SupportSite.Visibility = Visibility.Hidden;

            switch (type) {
                case MessageType.ErrorShowSupportLink:
                    infoIcon.Source = ResourceManager.Error;
                    // Adds the support-site link in the separate tb_SupportSite block, not inside
                    // the message body.
                    InitEvritraSupportWebSite();
                    break;
                case MessageType.ERROR:
                    infoIcon.Source = ResourceManager.Error;
                    break;
                case MessageType.WARNING:
                    infoIcon.Source = ResourceManager.Warning;
                    break;
                case MessageType.INFORMATION:
                case MessageType.RETRY:
                case MessageType.INFORMATIONWITHCANCEL:
                    infoIcon.Source = ResourceManager.Info;
                    break;
                case MessageType.QUESTION:
                case MessageType.LICENSE:
                case MessageType.INSTALLNOW:
                    infoIcon.Source = ResourceManager.Question;
                    break;
                case MessageType.UTSERROR:
                    infoIcon.Source = ResourceManager.Error;
                    // Adds the manual-download link after the message text in tb_content itself.
                    ShowManualDownloadWebSite();
                    break;
                default:
                    break;
            }


            // Needs type and showcheckbox already set, because it picks labels and checkbox
            // visibility from them.
            SetButtons();

            // Subscribed after SetButtons, so for INFORMATIONWITHCANCEL the btn_OK_Click handler
            // added there runs before UserAccepted on the same click.
            choice = MessageChoice.CANCEL;
            btn_OK.Click += UserAccepted;

          
        }

        /// <summary>
        /// Takes a localized sentence that contains the marker string, splits it into the text
        /// before and after the marker, and appends before-text, hyperlink, after-text to the
        /// message already in tb_content.
        /// </summary>
        private void ShowManualDownloadWebSite() {
            String tagStr = ResourceManager.GetString("VALIDATE_UTS_ERR");
            String linkStr = "?????";
            String[] separator = { linkStr };
            // With RemoveEmptyEntries, a marker at the very start or end of the sentence leaves
            // only one piece, and no link is added.
            string[] splitStr = tagStr.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

            // Any count other than exactly two pieces leaves the content as the plain message.
            if( splitStr != null && splitStr.Length == 2) {
                this.tb_content.Inlines.Add(splitStr[0]);
                Hyperlink hp = new Hyperlink();
                hp.Inlines.Add(ResourceManager.GetString("MANUAL_LINK"));
                hp.Click += manuallink_Click;
                this.tb_content.Inlines.Add(hp);
                this.tb_content.Inlines.Add(splitStr[1]);
            }

        }

        #region Evritra Support website

        private void manuallink_Click(object sender, EventArgs e) {
            try
            {
                // Failures while launching the page are swallowed, so the click does nothing
                // visible when the launch fails.
                UNCAuthenticator.UNCConnector.DoEvent(UNCAction.WEB_LAUNCH_URL, @"https://support.vendor.example/solutions/ht037099#tvsu");
            }
            catch 
            {

            }
        }

        /// <summary>
        /// Builds the same before/link/after layout as ShowManualDownloadWebSite, but in the
        /// tb_SupportSite block, and shows that block only when the split succeeds.
        /// </summary>
        private void InitEvritraSupportWebSite() {
            String tagStr = ResourceManager.GetString("VISIT_EVRITRA_SUPPORT_FOR_MORE");
            String linkStr = "?????";
            String[] separator = { linkStr };
            string[] splitStr = tagStr.Split(separator, System.StringSplitOptions.RemoveEmptyEntries);

            if (splitStr != null && splitStr.Length == 2) {
                tb_SupportSite.Inlines.Add(splitStr[0]);
 
                Hyperlink hp = new Hyperlink();
                // When the split gave two pieces the marker must be present, so this sets the
                // hyperlink's accessible name to the whole sentence with the marker replaced by a
                // fixed English phrase.
                if (tagStr.Contains(linkStr)) {
                    string content = tagStr.Replace(linkStr, "Evritra Support Website");
                    System.Windows.Automation.AutomationProperties.SetName(hp, content);
                }

                hp.Inlines.Add(ResourceManager.GetString("EVRITRA_SUPPORT_WEBSITE"));
                hp.Click += link_Click;
                tb_SupportSite.Inlines.Add(hp);

                tb_SupportSite.Inlines.Add(splitStr[1]);
                tb_SupportSite.Visibility = Visibility.Visible;
            }
        }

        private void link_Click(object sender, EventArgs e) {
            // The base support address is used as is unless both machine identifiers are known.
            string url = "https://support.vendor.example/";

            // Both values must be non-empty; with serial S1 and MTM M1 the query appended is
            // "qrcode?sn=S1&mtm=M1", and with either one missing no query is added.
            if(!string.IsNullOrEmpty(EnvironmentManager.Instance.MTM) && !string.IsNullOrEmpty(EnvironmentManager.Instance.SerialNumber)) {
                url += "qrcode?";
                url += "sn=" + EnvironmentManager.Instance.SerialNumber;
                url += "&";
                url += "mtm=" + EnvironmentManager.Instance.MTM;

            }
            
            try
            {
                UNCAuthenticator.UNCConnector.DoEvent(UNCAction.WEB_LAUNCH_URL, url);
            }
            catch 
            {

            }
        }

        #endregion

        /// <summary>
        /// Prepares the component to accept cancel events
        /// </summary>
        private void AdjustComponent()
        {
            // Parameterless-path setup: only presets CANCEL and wires UserAccepted, without
            // touching labels or the icon.
            logger.Fine("Adjusting Message");
            choice = MessageChoice.CANCEL;
            btn_OK.Click += UserAccepted;
        }

        /// <summary>
        /// Assigns the appropriate value of the user's choice. Default=CANCEL
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="args">N/A</param>
        private void UserAccepted(object sender, EventArgs args)
        {
            // A checked "do not show" box wins over the type, returning DONOTSHOW; otherwise only
            // QUESTION, LICENSE, INSTALLNOW and INFORMATION turn OK into ACCEPT, and every other
            // type keeps the value already in choice.
            if (cb_acceptAlways.IsChecked == true)
                choice = MessageChoice.DONOTSHOW;
            else if (type.Equals(MessageType.QUESTION) || type.Equals(MessageType.LICENSE) || type.Equals(MessageType.INSTALLNOW) || type.Equals(MessageType.INFORMATION))
                choice = MessageChoice.ACCEPT;

            Close();
        }

        /// <summary>
        /// This static method is used to show a new message dialog.
        /// </summary>
        /// <param name="message">The actual text of the message</param>
        /// <param name="title">The title used in the message</param>
        /// <param name="t">The type of message. This defines the color of the message, and the amount of buttons in the dialog</param>
        /// <returns>Returns Message Choice from the Message created</returns>
        public static MessageChoice ShowStaticMessage(String message, String title, MessageType t, bool check = false)
        {
            // Records a failure of the owned attempt so a second, ownerless dialog can be shown
            // after the catch.
            bool doShowMessageException = false;
            try{
                // Overwrites the static instance, so HideMessage and the returned Choice refer to
                // this newest dialog.
                instance = new Messages(message, title, t, check);
                TvsuLogger.Instance.Info("Showing " + t.ToString() + " Message: < " + message + " >");
                instance.Topmost = true;

                // First we will create that handle to the dialog and set it as the owner
                if (MainFrame.Instance == null)
                {
                    // With no main frame to own the dialog, the raw Win32 foreground window handle
                    // is set as owner through the interop helper so the prompt stays in front of
                    // it.
                    System.Windows.Interop.WindowInteropHelper wndHelper = new System.Windows.Interop.WindowInteropHelper(instance);
                    wndHelper.Owner = GetForegroundWindow();
                }
                else
                {
                    // Owning the dialog by the main frame keeps it above that window and centered
                    // relative to the app's session.
                    instance.Owner = MainFrame.Instance;
                }

                instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                instance.ShowDialog();
            }
            catch (Exception){
                // Any exception from the owned attempt, including one raised while the dialog is
                // open, leads to a new dialog with no owner set.
                doShowMessageException = true;
            }
            if (doShowMessageException) {
                instance = new Messages(message, title, t, check);
                TvsuLogger.Instance.Info("Showing " + t.ToString() + " Message: < " + message + " >");
                instance.Topmost = true;
                instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                instance.ShowDialog();
            }
            // Returns the choice of whichever dialog was shown last, the retry dialog if the first
            // attempt failed.
            return instance.Choice;
        }

        /// <summary>
        /// Defines the dialog's buttons according to the selected type
        /// </summary>
        private void SetButtons()
        {
            // When shown, the checkbox label comes from resources; when hidden, height 0 and no
            // focus keep it from taking space or receiving keyboard focus.
            if (showcheckbox) {
                cb_acceptAlways.Visibility = Visibility.Visible;
                cb_acceptAlways.Focusable = true;
                tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_MESSAGE_TEXT");
            }
            else {
                cb_acceptAlways.Visibility = Visibility.Collapsed;
                cb_acceptAlways.Focusable = false;
                this.cb_acceptAlways.Height = 0;
            }

            // These five types get a single OK button; the cancel button is collapsed and removed
            // from the tab order.
            if (type == MessageType.ERROR || type == MessageType.ErrorShowSupportLink || type == MessageType.WARNING || type == MessageType.INFORMATION || type == MessageType.UTSERROR)
            {
                try
                {
                    // If the resource lookup throws, the error is logged and a literal "OK" label
                    // is used instead.
                    btn_OK.Content = ResourceManager.GetString("OK_TEXT");
                }
                catch (Exception e)
                {
                    logger.Severe("No Nls object was found, using hardcoded 'OK'", e);
                    btn_OK.Content = "OK";
                }
                btn_Cancel.Visibility = Visibility.Collapsed;
                btn_Cancel.Focusable = false;
            }
            else if (type == MessageType.QUESTION)
            {
                btn_OK.Content = ResourceManager.GetString("YES_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("NO_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.LICENSE)
            {
                btn_OK.Content = ResourceManager.GetString("ACCEPT_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("DECLINE_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.RETRY)
            {
                btn_OK.Content = ResourceManager.GetString("AU_RETRY_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("DECLINE_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.INSTALLNOW)
            {
                btn_OK.Content = ResourceManager.GetString("AU_INSTALL_NOW_TEXT");
                btn_Cancel.Content = ResourceManager.GetString("AU_INSTALL_LATER_TEXT");
                btn_Cancel.Visibility = Visibility.Visible;
                btn_Cancel.Focusable = true;
            }
            else if (type == MessageType.INFORMATIONWITHCANCEL)
            {
                try
                {
                    btn_OK.Content = ResourceManager.GetString("OK_TEXT");
                    // Adds a second OK handler that stores ACCEPT and closes; because UserAccepted
                    // runs after it, the result stays ACCEPT unless the checkbox turns it into
                    // DONOTSHOW.
                    btn_OK.Click += btn_OK_Click;
                    btn_Cancel.Content = ResourceManager.GetString("CANCEL_TEXT");
                }
                catch (Exception exception)
                {
                    logger.Severe("No Nls object was found, using hardcoded 'OK'", exception);
                    btn_OK.Content = "OK";
                    btn_Cancel.Content = "Cancel";
                }
                btn_Cancel.Visibility = Visibility.Visible;
                btn_OK.Focusable      = true;
                // Makes the message text focusable for this type only, so keyboard users can reach
                // it.
                tb_content.Focusable  = true;
            }
            
        }

        /// <summary>
        /// Used only by INFORMATIONWITHCANCEL, whose type is not in UserAccepted's accepting list,
        /// so this is what makes its OK return ACCEPT.
        /// </summary>
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            choice = MessageChoice.ACCEPT;
            this.Close();
        }
        
        public void HideMessage()
        {
            // Dispatcher.Invoke runs the click on this window's UI thread and blocks the caller
            // until it has run.
            Dispatcher.Invoke(delegate()
            {
                if (instance != null)
                {
                    try{
                        // Raising the cancel button's Click event runs whatever handlers it has,
                        // as a user click would; exceptions from them are swallowed.
                        instance.btn_Cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    }
                    catch (Exception)
                    {
                    }                    
                }
            });
        }

        /// <summary>
        /// Stores CANCEL explicitly before closing, overriding any value an earlier handler left.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            choice = MessageChoice.CANCEL;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Copies the displayed texts into the automation names so screen readers announce the
            // title and message.
            tb_title.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_title.Text);
            tb_content.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_content.Text);

            double max = 0;
            // Multi-line text is sized to the widest line at font size 10.5, each line being
            // measured separately.
            if (tb_content.Text.Contains("\n"))
            {
                string[] contentlines = tb_content.Text.Split('\n');
                foreach (string line in contentlines)
                {
                    if (line != null)
                    {
                        if (ResourceManager.MeasureTextSize(line, 10.5).Width > max)
                        {
                            max = ResourceManager.MeasureTextSize(line, 10.5).Width;
                        }
                    }
                }

                // Counts newline characters, not lines: for "a\nb\nc" the count is 2 and the
                // content row becomes 35 + 20 × 2 = 75.
                int linecount = System.Text.RegularExpressions.Regex.Matches(tb_content.Text, "\n").Count;
                columnMiddle.Width = new GridLength(max);
                RowContent.Height = new GridLength(35 + 20 * linecount);
            }
            else
            {
                // Single-line text gets a column half as wide as the measured text, e.g. 400
                // measured units give a 200-unit column.
                columnMiddle.Width = new GridLength(ResourceManager.MeasureTextSize(tb_content.Text, 10.5).Width / 2);
            }

            if (btn_Cancel.Visibility != Visibility.Visible)
            {
                // With no cancel button shown, the lone OK button gets its own margin.
                btn_OK.Margin = new Thickness(0, 5, 7, 12);
            }

            if (!showcheckbox)
            {
                // Shrinks the checkbox row to a 10-unit spacer when the checkbox is not shown.
                RowCheckbox.Height = new GridLength(10);
            }
            btn_OK.Focus();
        }

        /// <summary>
        /// Raise dialog close event.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void OnWindowCloseClick(object sender, RoutedEventArgs e)
        {
            choice = MessageChoice.CANCEL;
            Close();
        }

        /// <summary>
        /// Move dialog when left button pressed
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">Mouse button event args</param>
        private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so it is called only when the button
            // is still pressed.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
