using System;
using System.Windows;
using Tvsu.Util.Log;
using Tvsukernel.CustomControls;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for SearchProgress.xaml: the progress of the search for updates
    /// (connecting, gathering the system information, getting the package list, searching for the updates).
    /// </summary>
    public partial class SearchProgress : System.Windows.Controls.UserControl, FocusScreen, Logic.ProgressScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private ProgressThread progressthread;

        public ProgressThread ProgressThread { set { Dispatcher.Invoke(() => { progressthread = value; progressthread.ProgressScreen = this; }); } }

        public int Percentaje
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    details.Text = (value > 0) ? ResourceManager.GetString("PERCENT_COMPLETE_TEXT", value.ToString()) : " ";
                    pb_progress_search.Value = value;
                });
            }
        }

        public string InstallingUpdate
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    details.Text = value;
                });
            }
        }

        public System.Windows.Controls.Image ProgressImage
        {
            set
            {
            }
        }

        public int OverallProgress
        {
            set
            {
                Dispatcher.Invoke(() =>
                {
                    overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", value.ToString());
                    pb_progress_overall.Value = value;
                });
            }
        }

        public SearchProgress()
        {
            InitializeComponent();
            AdjustComponent();
        }

        private void AdjustComponent()
        {
            logger.Fine("Adjusting Search Progress Panel");
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = true;
            MainFrame.Instance.btn_3.IsEnabled = true;
            SetNLSTexts();
        }

        private void SetNLSTexts()
        {
            tb_head.Text = ResourceManager.GetString("SEARCHING_HEADING_TEXT");
            step1.Text = ResourceManager.GetString("CONNECTING_TO_SERVER_STEP_TEXT");
            step2.Text = ResourceManager.GetString("GATHERING_SYSTEM_INFO_STEP_TEXT");
            step3.Text = ResourceManager.GetString("DOWNLOADING_PACKAGE_LIST_STEP_TEXT");
            step4.Text = ResourceManager.GetString("SEARCHING_UPDATES_STEP_TEXT");
            details.Text = " ";
            overall.Text = ResourceManager.GetString("OVERALL_PROGRESS_TEXT", "0");
        }

        private Step GetStep(int which)
        {
            switch (which)
            {
                case 1: return step1;
                case 2: return step2;
                case 3: return step3;
                case 4: return step4;
                default: return null;
            }
        }

        public void SetBoldStep(int which, bool bold)
        {
            Dispatcher.Invoke(() =>
            {
                Step step = GetStep(which);
                if (step != null)
                {
                    step.Bold = bold;
                }
            });
        }

        public void SetStepImage(int which, Step.StepImage image)
        {
            Dispatcher.Invoke(() =>
            {
                Step step = GetStep(which);
                if (step != null)
                {
                    step.Image = image;
                }
            });
        }

        public void SetInstallNumber(int current, int total, int progress)
        {
            Dispatcher.Invoke(() =>
            {
                pb_progress_search.Value = progress;
            });
        }

        public void SetPercentaje(int val, string downloaded, string total, string remaining)
        {
            Dispatcher.Invoke(() =>
            {
                details.Text = ResourceManager.GetString("BYTES_DOWNLOADED_TEXT", downloaded, total, remaining);
                if (val > 0)
                {
                    pb_progress_search.Value = val;
                }
            });
        }

        /// <summary>
        /// Shows the repository folder (or the help center) being searched.
        /// </summary>
        public void OnSearchingRepFolder(string text, string folder)
        {
            Dispatcher.Invoke(() =>
            {
                details.Text = (text != null) ? text : folder;
            });
        }

        public void InvokeMethod(Action invoker)
        {
            Dispatcher.Invoke(invoker);
        }

        public void Start()
        {
            progressthread.Start();
        }

        public void Cancel()
        {
            Dispatcher.Invoke(() =>
            {
                MainFrame.Instance.btn_3.IsEnabled = false; // The search is being stopped, it can not be canceled twice.
            });
        }

        public void SetFocusScreen()
        {
            Dispatcher.Invoke(() =>
            {
                MainFrame.Instance.btn_3.Focus();
            });
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("CANCEL_TEXT", "0");
        }
    }
}
