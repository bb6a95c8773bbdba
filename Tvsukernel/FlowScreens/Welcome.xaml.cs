/*
 * Builds the welcome screen. It shows only btn_3 of the shared MainFrame buttons and loads a
 * welcome document into rtb_welcome. The lock option chooses the file: NO_SCHEDULER or NO_ACCESS
 * picks the no-scheduler text, and every other option picks the standard text. A load first uses
 * the format given by the file's extension. It falls back to plain text on any error other than a
 * missing file. The plain text that was loaded also becomes the box's automation name. SetActions
 * later wires btn_3 to the first handler it is given.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System;
using static Tvsu.Util.Tools;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for Welcome.xaml
    /// </summary>
    public partial class Welcome : UserControl, Logic.FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;

        public Welcome(Tvsu.Util.Tools.SchedulerLockOption schedulerlock)
        {
            InitializeComponent();
            AdjustComponent(schedulerlock);
        }

        public void SetFocusScreen()
        {
            MainFrame.Instance.btn_3.Focus();
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            // Handlers are cleared before one is added, so calling this more than once leaves
            // btn_3 with only eh[0]. A null or empty eh throws here.
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            // This replaces the label set in SetNLSTexts, this time passing "0" as an extra
            // argument.
            MainFrame.Instance.btn_3.Content = Logic.ResourceManager.GetString("NEXT_TEXT", "0");
        }

        private void AdjustComponent(SchedulerLockOption schedulerlock)
        {
            logger.Fine("Adjusting Welcome Panel");
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = true;
            MainFrame.Instance.btn_3.IsEnabled = true;
            SetNLSTexts(schedulerlock);
        }

        private void SetNLSTexts(SchedulerLockOption schedulerlock)
        {
            logger.Fine("Loading Welcome Panel NLS Strings");
            // This value stays empty if neither load reaches the file, for example when the name
            // is empty or the file does not exist. The automation name is then empty too.
            string content = "";
            try
            {
                // Both options mean there is no usable scheduler, so they share the same welcome
                // text.
                if (schedulerlock.Equals(SchedulerLockOption.NO_SCHEDULER) || schedulerlock.Equals(SchedulerLockOption.NO_ACCESS))
                {
                    LoadFile(Logic.ResourceManager.WelcomeTextNoScheduler, rtb_welcome, ref content);
                }
                else
                {
                    LoadFile(Logic.ResourceManager.WelcomeText, rtb_welcome, ref content);
                }
            }
            catch (FileNotFoundException e)
            {
                logger.Severe("Welcome file was not found!", e);
            }
            catch (Exception e)
            {
                logger.Info("Error trying to load Welcome text as RTF, will use Plain stream type", e);
                if (schedulerlock.Equals(SchedulerLockOption.NO_SCHEDULER) || schedulerlock.Equals(SchedulerLockOption.NO_ACCESS))
                {
                    LoadPlainFile(Logic.ResourceManager.WelcomeTextNoScheduler, rtb_welcome, ref content);
                }
                else
                {
                    LoadPlainFile(Logic.ResourceManager.WelcomeText, rtb_welcome, ref content);
                }
            }

            // This lets the user click hyperlinks inside the document.
            rtb_welcome.IsDocumentEnabled = true;
            AutomationProperties.SetName(noteHyperLink, Logic.ResourceManager.GetString("CLICK_HERE_TO_LEARN_MORE_TEXT"));
            hyperLinkTxt.Text = Logic.ResourceManager.GetString("CLICK_HERE_TO_LEARN_MORE_TEXT");
            rtb_welcome.SetValue(AutomationProperties.NameProperty, content);
            // All three buttons get the same label, even though only btn_3 is visible.
            MainFrame.Instance.btn_1.Content = Logic.ResourceManager.GetString("NEXT_TEXT");
            MainFrame.Instance.btn_2.Content = Logic.ResourceManager.GetString("NEXT_TEXT");
            MainFrame.Instance.btn_3.Content = Logic.ResourceManager.GetString("NEXT_TEXT");
        }

        /// <summary>
        /// The format follows the extension, ignoring case. For example, "WELCOME.RTF" loads as
        /// Rtf, ".xaml" loads as Xaml, and ".txt" loads as Text. The range covers the whole
        /// document, so loading replaces what was there before. richContent is left unchanged when
        /// the method returns early.
        /// </summary>
        private static void LoadFile(string filename, RichTextBox richTextBox, ref string richContent)
        {
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return;
            }

            using (FileStream fs = File.OpenRead(filename))
            {
                TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                string format = DataFormats.Text;
                string ext = Path.GetExtension(filename);
                if (String.Compare(ext, ".xaml", true) == 0)
                    format = DataFormats.Xaml;
                else if (String.Compare(ext, ".rtf", true) == 0)
                    format = DataFormats.Rtf;
                range.Load(fs, format);
                richContent = range.Text;
            }
        }

        /// <summary>
        /// Same as LoadFile, but the format is always Text. This lets a file whose markup failed to
        /// parse still be shown as raw text.
        /// </summary>
        private static void LoadPlainFile(string filename, RichTextBox richTextBox, ref string richContent)
        {
            if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
            {
                return;
            }

            using (FileStream fs = File.OpenRead(filename))
            {
                TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                range.Load(fs, DataFormats.Text);
                richContent = range.Text;
            }
        }

        /// <summary>
        /// e.Uri is ignored. A fixed address is always sent as a ChangeUrl action. Any exception is
        /// swallowed, so a failed request leaves the screen unchanged.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Telrevex.UNC_Authenticator.UNCAuthenticator.UNCConnector.DoEvent(UNCRemoting.UNCAction.ChangeUrl, "https://support.example/docs/HT102010");
            }
            catch (Exception)
            {
            }
        }
    }
}
