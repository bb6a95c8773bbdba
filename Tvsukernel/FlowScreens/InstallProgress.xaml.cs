/*
 * Shows the download-and-install progress screen and supplies two comparers for sorting update
 * records. A ProgressThread is handed in through the ProgressThread property, which links the
 * thread back to this screen. The thread then pushes values through the setters and Set* methods,
 * and each of them marshals its work onto the UI thread with Dispatcher.Invoke. Two stopwatches
 * limit how often each progress bar's Tag is copied from the current text; Start starts them, and
 * they stop when a value reaches 99 or on Cancel. ProgressThread must be set before Start, because
 * Start calls progressthread.Start().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Orders MiniUpdate records by their Date strings, earliest first, parsing each with the
    /// invariant culture; a Date that cannot be parsed makes Parse throw FormatException out of the
    /// sort.
    /// </summary>
    public class DateTimeComparer : IComparer<MiniUpdate>
    {
        public int Compare(MiniUpdate x, MiniUpdate y)
        {
            DateTime first = DateTime.Parse(x.Date, System.Globalization.CultureInfo.InvariantCulture);
            DateTime second = DateTime.Parse(y.Date, System.Globalization.CultureInfo.InvariantCulture);
            return first.CompareTo(second);
        }
    }

    /// <summary>
    /// Compares objects of type T by one public property named at construction, read through
    /// reflection and ordered by Comparer.Default, which puts null before any value and throws
    /// ArgumentException when the values are not IComparable.
    /// </summary>
    public class PropertyComparer<T> : IComparer<T>
    {
        private PropertyInfo _propertyInfo;
        private ListSortDirection _direction;

        public PropertyComparer(string propertyName)
        {
            // The property is looked up once here rather than on every comparison; if T has no
            // public property of that name this stays null and Compare then throws
            // NullReferenceException.
            _propertyInfo = typeof(T).GetProperty(propertyName);
        }

        public int Compare(T x, T y)
        {
            object xValue = _propertyInfo.GetValue(x, null);
            object yValue = _propertyInfo.GetValue(y, null);

            return Comparer.Default.Compare(xValue, yValue);
        }
    }

    /// <summary>
    /// Interaction logic for InstallProgress.xaml
    /// </summary>
    public partial class InstallProgress : System.Windows.Controls.UserControl, FocusScreen, Logic.ProgressScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private ProgressThread progressthread;
        private PickList.PickListMode mode;
        /// <summary>
        /// Time base for throttling the install bar's Tag; it is shared by Percentaje,
        /// SetInstallNumber and SetPercentaje, and each uses its own interval.
        /// </summary>
        private Stopwatch watchDeatails = new Stopwatch();
        private Stopwatch watchOverall = new Stopwatch();
        /// <summary>
        /// Elapsed milliseconds of watchDeatails at the last Tag refresh; lLastWatchTimeOverall
        /// plays the same role for watchOverall.
        /// </summary>
        private long lLastWatchTimeDetails = 0;
        private long lLastWatchTimeOverall = 0;

        /// <summary>
        /// Runs on the UI thread and registers this screen on the thread, so the thread can call
        /// back into it.
        /// </summary>
        public ProgressThread ProgressThread { set { Dispatcher.Invoke(() => { progressthread = value; progressthread.ProgressScreen = this; }); } }

        /// <summary>
        /// A value above zero shows the percent text, and zero or less blanks the details line; the
        /// bar always takes the value.
        /// </summary>
        public int Percentaje
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    if (value > 0)
                    {
                        details.Text = ResourceManager.GetString("PERCENT_COMPLETE_TEXT", value.ToString());
                    }
                    else
                    {
                        details.Text = " ";
                    }
                    pb_progress_install.Value = value;

                    // Worked example: elapsed 7200 and last 4000 gives 3200, which exceeds 3000,
                    // so Tag is refreshed and last becomes 7200. Once the watch stops, elapsed is
                    // frozen, so at most one further refresh can happen.
                    if (watchDeatails.ElapsedMilliseconds - lLastWatchTimeDetails > 3000)
                    {
                        pb_progress_install.Tag = details.Text;
                        lLastWatchTimeDetails = watchDeatails.ElapsedMilliseconds;
                    }

                    if (value >= 99)
                    {
                        if (watchDeatails.IsRunning)
                        {
                            watchDeatails.Stop();
                        }
                    }
                });
            }
        }

        public string InstallingUpdate
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    details.Text = ResourceManager.GetString("INSTALLING_PACKAGE_TEXT", value);
                });
            }
        }

        public System.Windows.Controls.Image ProgressImage
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                });
            }
        }

        /// <summary>
        /// Same pattern as Percentaje for the overall bar, but with a 5-second refresh interval and
        /// no blanking at zero.
        /// </summary>
        public int OverallProgress
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", value.ToString());
                    pb_progress_overall.Value = value;

                    if (watchOverall.ElapsedMilliseconds - lLastWatchTimeOverall > 5000)
                    {
                        pb_progress_overall.Tag = overall.Text;
                        lLastWatchTimeOverall = watchOverall.ElapsedMilliseconds;
                    }

                    if (value >= 99)
                    {
                        if (watchOverall.IsRunning)
                        {
                            watchOverall.Stop();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The mode only decides which heading SetNLSTexts shows.
        /// </summary>
        public InstallProgress(PickList.PickListMode m)
        {
            mode = m;
            InitializeComponent();
            AdjustComponent();
        }

        /// <summary>
        /// Prepares the shared MainFrame buttons for this screen: btn_1 is hidden, btn_2 (pause) is
        /// disabled when BDefaultUpdate is set, btn_3 (cancel) is enabled, and step 1 is shown as
        /// done straight away.
        /// </summary>
        private void AdjustComponent()
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = true;
            MainFrame.Instance.btn_3.Focusable = true;
            if (EnvironmentManager.BDefaultUpdate)
            {
                MainFrame.Instance.btn_2.IsEnabled = false;
            }
            else
            {
                MainFrame.Instance.btn_2.IsEnabled = true;
            }
            MainFrame.Instance.btn_3.IsEnabled = true;
            step1.Image = Tvsukernel.CustomControls.Step.StepImage.DONE;
            SetNLSTexts();
        }

        /// <summary>
        /// The heading depends on the mode and on HasRebootDelayed, and the delayed-reboot case
        /// appends a power reminder. Any exception from the resource lookups is swallowed so the
        /// screen still opens; texts not yet assigned at that point keep their earlier content.
        /// </summary>
        private void SetNLSTexts()
        {
            try
            {
                if (mode.Equals(PickList.PickListMode.NORMAL))
                {
                    if (EnvironmentManager.HasRebootDelayed)
                    {
                        tb_head.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT") + ResourceManager.GetString("REMIND_FOR_NOT_REMOVE_POWER");
                    }
                    else
                    {
                        tb_head.Text = ResourceManager.GetString("DOWNLOADING_AND_INSTALLING_HEADING_TEXT");
                    }
                }
                else
                {
                    if (EnvironmentManager.HasRebootDelayed)
                    {
                        tb_head.Text = ResourceManager.GetString("INSTALLING_HEADING_TEXT") + ResourceManager.GetString("REMIND_FOR_NOT_REMOVE_POWER");
                    }
                    else
                    {
                        tb_head.Text = ResourceManager.GetString("INSTALLING_HEADING_TEXT");
                    }
                }
                step1.Text = ResourceManager.GetString("CONNECTING_TO_SERVER_STEP_TEXT");
                step2.Text = ResourceManager.GetString("DOWNLOADING_STEP_TEXT");
                step3.Text = ResourceManager.GetString("INSTALLING_NONE_STEP_TEXT");
                details.Text = " ";
                overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "0");
            }
            catch (Exception)
            {
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Only steps 1 to 3 are handled and other numbers are ignored. Steps 1 and 2 show the
        /// pause button and step 3 hides it, so pausing is offered only before installing begins.
        /// </summary>
        public void SetBoldStep(int which, bool bold)
        {
            Dispatcher.Invoke(() =>
            {
                switch (which)
                {
                    case 1:
                        step1.Bold = bold;
                        SetPauseButtonVisible(true);
                        break;
                    case 2:
                        step2.Bold = bold;
                        SetPauseButtonVisible(true);
                        break;
                    case 3:
                        step3.Bold = bold;
                        SetPauseButtonVisible(false);
                        break;
                }
            });
        }

        /// <summary>
        /// Uses the same step numbering and the same pause-button rule as SetBoldStep.
        /// </summary>
        public void SetStepImage(int which, Tvsukernel.CustomControls.Step.StepImage image)
        {
            Dispatcher.Invoke(() =>
            {
                switch (which)
                {
                    case 1:
                        step1.Image = image;
                        SetPauseButtonVisible(true);
                        break;
                    case 2:
                        step2.Image = image;
                        SetPauseButtonVisible(true);
                        break;
                    case 3:
                        step3.Image = image;
                        SetPauseButtonVisible(false);
                        break;
                }
            });
        }

        /// <summary>
        /// Puts the current and total package counts into step 3's label and sets the install bar.
        /// The Tag is copied from details.Text, not from the step label, every 5 seconds.
        /// </summary>
        public void SetInstallNumber(int current, int total, int progress)
        {
            Dispatcher.Invoke(() =>
            {
                step3.Text = ResourceManager.GetString("INSTALLING_STEP_TEXT", current.ToString(), total.ToString());
                pb_progress_install.Value = progress;

                if (watchDeatails.ElapsedMilliseconds - lLastWatchTimeDetails > 5000)
                {
                    pb_progress_install.Tag = details.Text;
                    lLastWatchTimeDetails = watchDeatails.ElapsedMilliseconds;
                }

                if (progress >= 99)
                {
                    if (watchDeatails.IsRunning)
                    {
                        watchDeatails.Stop();
                    }
                }
            });
        }

        /// <summary>
        /// The details line is always updated with the byte counts, but a value of zero or less
        /// leaves the bar and Tag untouched. The Tag refresh interval here is 10 seconds.
        /// </summary>
        public void SetPercentaje(int val, string downloaded, string total, string remaining)
        {
            Dispatcher.Invoke(() =>
            {
                details.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT", downloaded, total, remaining);
                if (val > 0)
                {
                    pb_progress_install.Value = val;

                    if (watchDeatails.ElapsedMilliseconds - lLastWatchTimeDetails > 10000)
                    {
                        pb_progress_install.Tag = details.Text;
                        lLastWatchTimeDetails = watchDeatails.ElapsedMilliseconds;
                    }

                    if (val >= 99)
                    {
                        if (watchDeatails.IsRunning)
                        {
                            watchDeatails.Stop();
                        }
                    }
                }
            });
        }

        public void SetPauseButtonVisible(bool visible)
        {
            Dispatcher.Invoke(() =>
            {
                // Changes the button only when its state differs from the one requested, so
                // repeated calls from the step methods make no redundant changes.
                if (MainFrame.Instance.btn_2.IsVisible != visible)
                {
                    if (!visible)
                    {
                        MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
                        MainFrame.Instance.btn_2.Focusable = false;
                    }
                    else
                    {
                        MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
                        MainFrame.Instance.btn_2.Focusable = true;
                    }
                }
            });
        }

        /// <summary>
        /// Lets the progress thread run any action synchronously on this screen's UI thread.
        /// </summary>
        public void InvokeMethod(System.Action invoker)
        {
            Dispatcher.Invoke(invoker);
        }

        /// <summary>
        /// The watches start before the thread so that its first updates are measured from the same
        /// start.
        /// </summary>
        public void Start()
        {
            watchDeatails.Start();
            watchOverall.Start();
            progressthread.Start();
        }

        /// <summary>
        /// Stops both watches so Tag refreshing ends, then disables cancel so it cannot be pressed
        /// again while the work finishes.
        /// </summary>
        public void Cancel()
        {
            if (watchDeatails.IsRunning)
            {
                watchDeatails.Stop();
            }
            if (watchOverall.IsRunning)
            {
                watchOverall.Stop();
            }
            Dispatcher.Invoke(() =>
            {
                MainFrame.Instance.btn_3.IsEnabled = false; // We can not cancel this operation, the user should wait until the end.
            });
        }

        public void SetFocusScreen()
        {
            Dispatcher.Invoke(() =>
            {
                MainFrame.Instance.btn_3.Focus();
            });
        }

        /// <summary>
        /// Expects at least two handlers: eh[0] goes to btn_3 (cancel) and eh[1] to btn_2 (pause).
        /// Earlier handlers are cleared first so a previous screen's actions do not also fire. This
        /// method is not dispatched, so it must be called on the UI thread.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            MainFrame.Instance.btn_2.Content = ResourceManager.GetString("PAUSE_TEXT", "0");
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", "0");
        }
    }
}
