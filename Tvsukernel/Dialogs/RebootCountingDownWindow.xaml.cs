/*
 * Shows a topmost five-minute countdown before a forced restart and returns whether the restart is
 * accepted. The static ShowWindow builds the window and sets its owner to the main frame or to the
 * current foreground window. It then starts a one-second timer whose ticks update the countdown on
 * the UI thread, and blocks on ShowDialog. Choice starts as CANCEL and becomes ACCEPT when the
 * user clicks the reboot button or the countdown reaches zero; closing the window any other way
 * keeps CANCEL.
 */
using System;
using System.Text;
using System.Windows;
using Tvsu.Nls;
using System.Threading.Tasks;
using Tvsukernel.FlowScreens;
using Tvsukernel.Logic;
using static Tvsukernel.Dialogs.Messages;
using System.Runtime.InteropServices;
using Tvsu.Util;
using System.Windows.Interop;
using System.Timers;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for RebootCountingDownWindow.xaml
    /// </summary>
    public partial class RebootCountingDownWindow : Window
    {
        /// <summary>
        /// Win32 call used to set the owner when no main frame exists; DefaultDllImportSearchPaths
        /// limits loading to System32.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetForegroundWindow")]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();
        MessageChoice choice;
        /// <summary>
        /// Shared by ShowWindow and the timer callback, and replaced on each call.
        /// </summary>
        static RebootCountingDownWindow instance = null;

        public MessageChoice Choice
        {
            get { return choice; }
        }

        Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
        int timeout = 5;

        public RebootCountingDownWindow()
        {
            InitializeComponent();
            SetContent();
        }
        private void SetContent()
        {
            this.choice = MessageChoice.CANCEL;
            infoIcon.Source = ResourceManager.Warning;
            btn_OK.Content = NlsResources.Instance.TranslatedStrings.GetString("REBOOT_NOW");
            // The minutes argument is fixed at "5" to match the duration used in ShowWindow.
            tb_content.Text = NlsResources.Instance.TranslatedStrings.GetString("Force_RebootSystem_WithMinutes", "5");
            tb_description.Text = NlsResources.Instance.TranslatedStrings.GetString("Force_RebootSystem_MessageBox_Content") + "\n\n" + NlsResources.Instance.TranslatedStrings.GetString("DontSuspendReminderText");
            tb_description.Focusable = true;
            System.Windows.Automation.AutomationProperties.SetName(btn_OK, btn_OK.Content.ToString());
            System.Windows.Automation.AutomationProperties.SetName(tb_content,tb_content.Text);
            System.Windows.Automation.AutomationProperties.SetName(tb_description, tb_description.Text);
        }

        public static MessageChoice ShowWindow()
        {
            bool broken = false;
            try
            {
                instance = new RebootCountingDownWindow();
                instance.Topmost = true;
                if(null== MainFrame.Instance)
                {
                    // With no WPF owner available, the native foreground window becomes the owner,
                    // so the dialog stays above that window.
                    var wih = new WindowInteropHelper(instance);
                    wih.Owner = GetForegroundWindow();
                }
                else
                {
                    instance.Owner = MainFrame.Instance;
                }
                instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                TimeSpan duration = new TimeSpan(0, 5, 0);
                TimeSpan interval = new TimeSpan(0, 0, 1);
                TimeSpan remains = duration;
                // Elapsed runs on thread-pool threads, so the handler uses Dispatcher.Invoke
                // before it touches controls.
                System.Timers.Timer timer = new System.Timers.Timer(1000);
                Task.Factory.StartNew(() =>
                {
                    timer.Enabled = true;

                    timer.Elapsed += (object o, ElapsedEventArgs e) =>
                      {
                          instance.Dispatcher.Invoke(() =>
                          {
                              remains = remains - interval;
                              // Trace: after the first tick, remains is 4:59 and shows "4:59";
                              // with 5 seconds left it shows "0:05". After the 300th tick remains
                              // is zero, so the timer stops, Choice becomes ACCEPT and the window
                              // closes.
                              instance.tb_countingdown.Text = string.Format("{0:D1}", remains.Minutes) + ":" + string.Format("{0:D2}", remains.Seconds);
                              System.Windows.Automation.AutomationProperties.SetName(instance.tb_countingdown, remains.Minutes.ToString() + "Minutes" + remains.Seconds.ToString() + "seconds before restart");
                              if (remains <= TimeSpan.Zero)
                              {
                                  timer.Enabled = false;
                                  instance.choice = MessageChoice.ACCEPT;
                                  instance.Close();
                              }
                          });
                      };
                });
                instance.ShowDialog();
                // ShowDialog has returned by this point, so the timer is stopped and released
                // whether the user clicked or the countdown finished.
                timer.Enabled = false;
                timer.Close();
            }
            catch (Exception)
            {
                broken = true;
            }
            // Fallback after any exception: a fresh window with no owner and no countdown, so the
            // only outcomes are the OK click (ACCEPT) or closing the window (CANCEL).
            if (broken)
            {
                instance = new RebootCountingDownWindow();
                instance.Topmost = true;
                instance.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                instance.ShowDialog();
            }
            return instance.Choice;
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Sets ACCEPT explicitly before closing; without it, the default CANCEL would be
            // returned.
            this.choice = MessageChoice.ACCEPT;
            this.Close();
        }

        private void OnWindowMinimizeClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void OnWindowBKLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }
    }
}
