/*
 * Shows a modal license or readme window and reports which button the user chose. A caller uses
 * one of the two static show methods, which build the window, give it an owner, block in
 * ShowDialog until it closes, and then read the choice field. Each constructor first runs
 * SetLayout, which picks the texts, visible controls and grid sizes by LicenseType. It then fills
 * the rich text box from a file or a resource string. The loaded text is kept in the static
 * strContent and becomes the box's automation name, while the OK click and the key filter decide
 * what choice comes back.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for LicenseNotice.xaml
    /// </summary>
    public partial class LicenseNotice : Window
    {
        /// <summary>
        /// Selects the layout in SetLayout: Readme shows only the text, PackageLicense adds one
        /// heading with OK and Cancel, and the other kinds also show a second description.
        /// </summary>
        public enum LicenseType
        {
            Readme,
            PackageLicense,
            PicklistLicense,
            ScheduleLicense,
            UTSLicense
        };
        LicenseType licenseType;
        /// <summary>
        /// Only read by SetLayout for Readme and UTSLicense; the second constructor never sets it.
        /// </summary>
        string title;
        /// <summary>
        /// Static, so every instance shares it; it holds the plain text of whatever was loaded last
        /// and is used as the rich text box's automation name. A load that returns early leaves it
        /// unchanged.
        /// </summary>
        private static string strContent;

        public enum Choice { ACCEPT, DECLINE, DONOTSHOW };
        /// <summary>
        /// Starts as DECLINE, so closing the window any way other than OK returns DECLINE; only
        /// btn_OK_Click changes it.
        /// </summary>
        Choice choice = Choice.DECLINE;

        #region Constructor
        /// <summary>
        /// InitializeComponent must run first because SetLayout and LoadFile use the named
        /// controls, and the automation names are set last so they pick up the texts SetLayout
        /// wrote.
        /// </summary>
        public LicenseNotice(string path, string title, LicenseType showType)
        {
            this.title = title;
            this.licenseType = showType;
            InitializeComponent();
            SetLayout(licenseType);
            LoadFile(path, rtb_license);
            rtb_license.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, strContent);
            tb_desc1.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_desc1.Text);
            tb_desc2.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_desc2.Text);
        }

        /// <summary>
        /// Fills the box from the ResourceManager.LicenseNotice string instead of a file; title
        /// stays null here.
        /// </summary>
        public LicenseNotice(LicenseType showType)
        {
            this.licenseType = showType;
            InitializeComponent();
            SetLayout(licenseType);
            LoadString(ResourceManager.LicenseNotice, rtb_license);
            rtb_license.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, strContent);
            tb_desc1.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_desc1.Text);
            tb_desc2.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, tb_desc2.Text);
        }
        #endregion

        #region Show dialog method

        /// <summary>
        /// Show dialog for license notice with path string
        /// </summary>
        /// <param name="path">path string</param>
        /// <param name="title">title string</param>
        /// <returns>Choice enum</returns>
        public static Choice ShowTextDialog(string path, string title, LicenseType showType)
        {
            // Set when owner setup or ShowDialog throws; a new dialog is then built and shown with
            // no owner assigned.
            bool wrongOwner = false;
            LicenseNotice tld = new LicenseNotice(path, title, showType);
            try
            {
                tld.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                // With no main frame, the interop helper sets the Win32 owner to the current
                // foreground window; otherwise the WPF owner is the main frame.
                if (MainFrame.Instance == null)
                {
                    WindowInteropHelper helper = new WindowInteropHelper(tld);
                    helper.Owner = GetForegroundWindow();
                }
                else
                {
                    tld.Owner = MainFrame.Instance;
                }

                tld.Activate();
                tld.ShowDialog();
            }
            catch (Exception)
            {
                wrongOwner = true;
            }
            if (wrongOwner)
            {
                tld = new LicenseNotice(path, title, showType);
                tld.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tld.Activate();
                tld.ShowDialog();
            }
            // Returns the choice of whichever instance was shown last.
            return tld.choice;
        }

        /// <summary>
        /// Win32 call returning the handle of the window currently in the foreground, used as owner
        /// when no main frame exists.
        /// </summary>
        [DllImport("user32.dll", SetLastError = false)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Show dialog for license notice with LicenseNotice string
        /// </summary>
        /// <param name="licenseType">license type</param>
        /// <returns>Choice enum</returns>
        public static Choice ShowLicenseNotice(LicenseType licenseType)
        {
            // Same owner and retry pattern as ShowTextDialog, but the window is made topmost and
            // no startup location is set in this method.
            bool wrongOwner = false;
            LicenseNotice licenseNotice = new LicenseNotice(licenseType);
            try
            {
                if (MainFrame.Instance == null)
                {
                    WindowInteropHelper helper = new WindowInteropHelper(licenseNotice);
                    helper.Owner = GetForegroundWindow();
                }
                else
                {
                    licenseNotice.Owner = MainFrame.Instance;
                }

                licenseNotice.Topmost = true;
                licenseNotice.ShowDialog();
            }
            catch (Exception)
            {
                wrongOwner = true;
            }
            if (wrongOwner)
            {
                licenseNotice = new LicenseNotice(licenseType);
                licenseNotice.Topmost = true;
                licenseNotice.ShowDialog();
            }
            return licenseNotice.choice;
        }
        #endregion

        #region Layout
        private void SetLayout(LicenseType showType)
        {
            // Rows for the first heading get 25 units for each estimated text line of that
            // heading.
            int iMeasure = 0;
            switch (showType)
            {
                case LicenseType.Readme:
                    tb_desc1.Visibility = Visibility.Collapsed; tb_desc2.Visibility = Visibility.Collapsed;
                    tb_desc1.Text = "";
                    tb_desc2.Text = "";
                    btn_Cancel.Visibility = Visibility.Collapsed; btn_OK.Visibility = Visibility.Collapsed; cb_acceptAlways.Visibility = Visibility.Collapsed;
                    tb_desc1.Focusable = false; tb_desc2.Focusable = false; btn_Cancel.Focusable = false; btn_OK.Focusable = false;
                    // Zero heights remove the description and checkbox rows, leaving a 440 content
                    // area and a 7 high row where the buttons would be.
                    descDesc1Row.Height = new GridLength(0);
                    descContentRow.Height = new GridLength(440);
                    buttonRow.Height = new GridLength(7);
                    descDesc2Row.Height = new GridLength(0);
                    descCheckboxRow.Height = new GridLength(0);
                    column2.Width = new GridLength(150);
                    tb_title.Text = title;
                    break;
                case LicenseType.PackageLicense:
                    tb_desc2.Visibility = Visibility.Collapsed;
                    tb_desc2.Text = "";
                    cb_acceptAlways.Visibility = Visibility.Collapsed;
                    tb_desc2.Focusable = false; cb_acceptAlways.Focusable = false;

                    // The measured width at size 10.5 is cut to an integer, divided by 450 and
                    // rounded down, and then one is added. A heading 1000.7 wide gives 1000 / 450
                    // = 2, plus 1 is 3 lines, so the row is 75 high.
                    iMeasure = (int)ResourceManager.MeasureTextSize(ResourceManager.GetString("PACKAGE_LICENSE_HEADING_TEXT"), 10.5).Width / 450 + 1;

                    descDesc1Row.Height = new GridLength(25 * iMeasure);
                    descContentRow.Height = new GridLength(370);
                    descDesc2Row.Height = new GridLength(0);
                    descCheckboxRow.Height = new GridLength(0);
                    column2.Width = new GridLength(200);
                    tb_desc1.Text = ResourceManager.GetString("PACKAGE_LICENSE_HEADING_TEXT");
                    tb_title.Text = ResourceManager.GetString("PACKAGE_LICENSE_TEXT");
                    break;
                case LicenseType.ScheduleLicense:
                    // Unlike PackageLicense, the second description and the do-not-show checkbox
                    // stay visible and are labelled here.
                    iMeasure = (int)ResourceManager.MeasureTextSize(ResourceManager.GetString("LICENSE_NOTICE_HEADING2_TEXT"), 10.5).Width / 450 + 1;
                    descDesc1Row.Height = new GridLength(25 * iMeasure);
                    descContentRow.Height = new GridLength(230);
                    tb_desc1.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING2_TEXT");
                    tb_desc2.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
                    tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_LICENSE_TEXT");
                    tb_title.Text = ResourceManager.GetString("LICENSE_NOTICE_TEXT");
                    break;
                case LicenseType.PicklistLicense:
                    iMeasure = (int)ResourceManager.MeasureTextSize(ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT"), 10.5).Width / 450 + 1;
                    descDesc1Row.Height = new GridLength(25 * iMeasure);
                    descContentRow.Height = new GridLength(230);
                    tb_desc1.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT");
                    tb_desc2.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
                    tb_acceptAlways.Text = ResourceManager.GetString("DO_NOT_SHOW_LICENSE_TEXT");
                    tb_title.Text = ResourceManager.GetString("LICENSE_NOTICE_TEXT");
                    break;
                // Uses the caller's title rather than a resource string, and collapses the
                // checkbox label text.
                case LicenseType.UTSLicense:
                    iMeasure = (int)ResourceManager.MeasureTextSize(ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT"), 10.5).Width / 450 + 1;
                    descDesc1Row.Height = new GridLength(25 * iMeasure);
                    descContentRow.Height = new GridLength(230);
                    tb_desc1.Text = ResourceManager.GetString("LICENSE_NOTICE_HEADING1_TEXT");
                    tb_desc2.Text = ResourceManager.GetString("LICENSE_NOTICE_EXP_TEXT");
                    tb_acceptAlways.Visibility = Visibility.Collapsed;
                    tb_title.Text = title;
                    break;
            }
            // Button captions are set for every kind, even Readme, where both buttons are hidden.
            btn_OK.Content = ResourceManager.GetString("OK_TEXT");
            btn_Cancel.Content = ResourceManager.GetString("CANCEL_TEXT");
        }
        #endregion Layout

        private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is not down, so the drag starts only while it
            // is pressed.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void OnWindowCloseClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region LoadLicense
        /// <summary>
        /// Skips null or empty strings, leaving both the box and strContent as they were; otherwise
        /// appends to the box's existing content.
        /// </summary>
        private static void LoadString(string str, RichTextBox richTextBox)
        {
            if (str == null || str == "")
                return;
            richTextBox.AppendText(str);
            strContent = str;
        }

        /// <summary>
        /// Chooses how to load by file extension, compared without regard to case: .xaml and .rtf
        /// are parsed into the document, .html shows only a link to the file, and anything else is
        /// read as plain text. Empty paths and missing files return without loading anything.
        /// </summary>
        private static void LoadFile(string filename, RichTextBox richTextBox)
        {
            if (string.IsNullOrEmpty(filename))
                return;

            if (!System.IO.File.Exists(filename))
                return;

            // The encoding is found in a separate pass over the first bytes; only the plain text
            // branch uses it for decoding.
            Encoding encoding = GetEncoding(filename);

            Stream fileStream = null;
            using (StreamReader sr = new StreamReader(filename, encoding))
            {
                if (sr != null)
                {
                    fileStream = sr.BaseStream;
                    if (fileStream != null)
                    {
                        // The range spans the whole document, so Load replaces all of its content.
                        TextRange range = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                        string dataFormat = DataFormats.Text;

                        string fileExtension = Path.GetExtension(filename);

                        if (String.Compare(fileExtension, ".xaml", true) == 0)
                        {
                            dataFormat = DataFormats.Xaml;
                            range.Load(fileStream, dataFormat);
                            strContent = range.Text;
                        }
                        else if (String.Compare(fileExtension, ".rtf", true) == 0)
                        {
                            dataFormat = DataFormats.Rtf;
                            range.Load(fileStream, dataFormat);
                            strContent = range.Text;
                        }
                        else if (String.Compare(fileExtension, ".html", true) == 0)
                        {
                            // The .html file is not read; its path becomes both the link text and
                            // its URI, and clicking the link runs
                            // Hyperlink_PreviewMouseLeftButtonDown.
                            Hyperlink hyperlink = new Hyperlink(new Run(filename)) { NavigateUri = new Uri(filename, UriKind.RelativeOrAbsolute) };
                            hyperlink.MouseEnter += Hyperlink_MouseEnter;
                            hyperlink.PreviewMouseLeftButtonDown += Hyperlink_PreviewMouseLeftButtonDown;
                            hyperlink.Foreground = Brushes.Blue;
                            richTextBox.Document.Blocks.Clear();
                            Paragraph paragraph = new Paragraph();
                            paragraph.Inlines.Add(hyperlink);
                            richTextBox.Document.Blocks.Add(paragraph);
                            strContent = range.Text;
                        }
                        else
                        {
                            // The inner reader wraps the same stream with the detected encoding
                            // and reads the whole file at once.
                            using (StreamReader sr2 = new StreamReader(fileStream, encoding))
                            {
                                strContent = sr2.ReadToEnd();
                                richTextBox.AppendText(strContent);
                            }
                        }
                    }
                }
            }

        }

        private static void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            ((Hyperlink)sender).Cursor = Cursors.Hand;
        }


        /// <summary>
        /// Starts a process whose file name is the link's URI string; the Process object is
        /// disposed right after it starts.
        /// </summary>
        private static void Hyperlink_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            using (Process p = new Process())
            {
                p.StartInfo.FileName = ((Hyperlink)sender).NavigateUri.ToString();
                p.Start();
            }
        }
        /// <summary>
        /// Opens the file only to inspect its byte order mark, and closes it before LoadFile opens
        /// it again.
        /// </summary>
        private static Encoding GetEncoding(string name)
        {
            FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read);
            Encoding r = GetEncoding(fs);
            fs.Close();
            return r;
        }

        /// <summary>
        /// Reads up to three bytes and maps a byte order mark to an encoding: EF BB BF gives UTF-8,
        /// FE FF gives big-endian UTF-16, and FF FE gives little-endian UTF-16. Files shorter than
        /// two bytes, files whose first byte is below 0xEF, and all other byte pairs fall back to
        /// Encoding.Default. For example, a file starting with FF FE 41 returns Encoding.Unicode.
        /// </summary>
        private static Encoding GetEncoding(FileStream fs)
        {
            BinaryReader r = new BinaryReader(fs, Encoding.Default);
            byte[] ss = r.ReadBytes(3);
            // Closing the reader also closes the stream it wraps.
            r.Close();

            if (ss.Length >= 2 && ss[0] >= 0xEF)
            {
                if (ss.Length >= 3 && ss[0] == 0xEF && ss[1] == 0xBB && ss[2] == 0xBF)
                {
                    return Encoding.UTF8;
                }
                else if (ss[0] == 0xFE && ss[1] == 0xFF)
                {
                    return Encoding.BigEndianUnicode;
                }
                else if (ss[0] == 0xFF && ss[1] == 0xFE)
                {
                    return Encoding.Unicode;
                }
                else
                {
                    return Encoding.Default;
                }
            }
            else
            {
                return Encoding.Default;
            }
        }
        #endregion LoadLicense


        #region Event Handler
        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // The checkbox is collapsed for Readme and PackageLicense, so the user cannot check it
            // in those layouts.
            if (cb_acceptAlways.IsChecked == true)
                choice = Choice.DONOTSHOW;
            else
                choice = Choice.ACCEPT;
            Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
           
            // Leaves choice at DECLINE.
            Close();
        }
        #endregion Event Handler

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // OK is hidden for Readme, so focus moves to it only when it is visible.
            if (btn_OK.Visibility == Visibility.Visible)
                btn_OK.Focus();
        }

        private void rtb_license_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //only look for right, left, up, and down arrow keys and tab
            if (e.Key != Key.Right
                   && e.Key != Key.Left
                   && e.Key != Key.Up
                   && e.Key != Key.Down
                   && e.Key != Key.Tab)
            {
                // Every other key is marked handled, so typing cannot edit the text, while the
                // arrow keys still move the caret.
                e.Handled = true;
            }
        }
    }
}
