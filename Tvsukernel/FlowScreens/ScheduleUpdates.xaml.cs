using System;
using System.Windows;
using System.Windows.Controls;
using Tvsu.Util;
using Tvsu.Util.Log;
using Tvsukernel.Logic;

namespace Tvsukernel.FlowScreens
{
    /// <summary>
    /// Interaction logic for ScheduleUpdates.xaml: edits the scheduler settings (enabled, type of updates,
    /// weekly or monthly run, day and time, notify or download and install).
    /// </summary>
    public partial class ScheduleUpdates : UserControl, FocusScreen
    {
        private TvsuLogger logger = TvsuLogger.Instance;
        private SchedulerInfo original;
        private string seconds = "00";

        private const int WEEKLY = 0;
        private const int DOWNLOADANDINSTALL = 0;

        public ScheduleUpdates(SchedulerInfo info)
        {
            InitializeComponent();
            original = info;
            AdjustComponent();
        }

        /// <summary>
        /// The settings as the screen shows them.
        /// </summary>
        public SchedulerInfo SchedulerInfo
        {
            get
            {
                SchedulerInfo info = new SchedulerInfo();
                info.Enabled = cb_enabled.IsChecked == true;
                info.TypeOfUpdates = cmb_types.SelectedIndex;
                info.TypeOfUpdatesKey = ((SchedulerInfo.UpdateTypeEnum)cmb_types.SelectedIndex).ToString();
                info.Frequency = cmb_frequency.SelectedIndex;
                info.RunOn = (info.Frequency == WEEKLY) ? cmb_runon.SelectedIndex : cmb_runon.SelectedIndex + 1;
                info.RunAt = cmb_hour.SelectedIndex.ToString("00") + ":" + cmb_minute.SelectedIndex.ToString("00") + ":" + seconds;
                info.NotifyOptions = cmb_notify.SelectedIndex;
                info.IncludReboot = (info.NotifyOptions == DOWNLOADANDINSTALL) && cb_includereboot.IsChecked == true;
                return info;
            }
        }

        /// <summary>
        /// Whether the settings shown differ from the saved ones.
        /// </summary>
        public bool ChangesMade
        {
            get
            {
                SchedulerInfo info = SchedulerInfo;
                return info.EnabledKey != original.EnabledKey
                    || info.TypeOfUpdatesKey != original.TypeOfUpdatesKey
                    || info.FrequencyKey != original.FrequencyKey
                    || info.RunOnKey != original.RunOnKey
                    || info.RunAtKey != original.RunAtKey
                    || info.NotifyOptionsKey != original.NotifyOptionsKey;
            }
        }

        private void AdjustComponent()
        {
            logger.Fine("Adjusting Schedule Updates Panel");
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_3.Visibility = Visibility.Visible;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = true;
            MainFrame.Instance.btn_3.Focusable = true;
            MainFrame.Instance.btn_2.IsEnabled = true;
            MainFrame.Instance.btn_3.IsEnabled = true;
            SetNLSTexts();

            for (int i = 0; i < 24; i++)
            {
                cmb_hour.Items.Add(i.ToString("00"));
            }
            for (int i = 0; i < 60; i++)
            {
                cmb_minute.Items.Add(i.ToString("00"));
            }

            string[] time = original.RunAtKey.Split(':');
            cb_enabled.IsChecked = original.Enabled;
            cmb_types.SelectedIndex = original.TypeOfUpdates;
            cmb_frequency.SelectedIndex = original.Frequency;
            cmb_runon.SelectedIndex = (original.Frequency == WEEKLY) ? original.RunOn : Math.Max(original.RunOn - 1, 0);
            cmb_hour.SelectedIndex = int.Parse(time[0]);
            cmb_minute.SelectedIndex = (time.Length > 1) ? int.Parse(time[1]) : 0;
            seconds = (time.Length > 2) ? time[2] : "00";
            cmb_notify.SelectedIndex = original.NotifyOptions;
            cb_includereboot.IsChecked = original.IncludReboot;
        }

        private void SetNLSTexts()
        {
            tb_head.Text = ResourceManager.GetString("SCHEDULE_UPDATES_HEADING_TEXT");
            cb_enabled.Content = ResourceManager.GetString("SCHEDULE_ENABLE_TEXT");
            tb_types.Text = ResourceManager.GetString("SCHEDULE_TYPE_OF_UPDATES_TEXT");
            cmb_types.Items.Add(ResourceManager.GetString("CRITICAL_TEXT"));
            cmb_types.Items.Add(ResourceManager.GetString("RECOMMENDED_TEXT"));
            tb_frequency.Text = ResourceManager.GetString("SCHEDULE_FREQUENCY_TEXT");
            cmb_frequency.Items.Add(ResourceManager.GetString("WEEKLY_TEXT"));
            cmb_frequency.Items.Add(ResourceManager.GetString("MONTHLY_TEXT"));
            tb_runon.Text = ResourceManager.GetString("SCHEDULE_RUN_ON_TEXT");
            tb_runat.Text = ResourceManager.GetString("SCHEDULE_RUN_AT_TEXT");
            tb_notify.Text = ResourceManager.GetString("SCHEDULE_NOTIFY_OPTIONS_TEXT");
            cmb_notify.Items.Add(ResourceManager.GetString("DOWNLOAD_AND_INSTALL_TEXT"));
            cmb_notify.Items.Add(ResourceManager.GetString("NOTIFY_TEXT"));
            cb_includereboot.Content = ResourceManager.GetString("INCLUDE_REBOOT_PACKAGES_TEXT");
        }

        // A week runs on a day of the week, a month on one of its days 1-28.
        private void cmb_frequency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            cmb_runon.Items.Clear();
            if (cmb_frequency.SelectedIndex == WEEKLY)
            {
                foreach (string day in System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.DayNames)
                {
                    cmb_runon.Items.Add(day);
                }
            }
            else
            {
                for (int i = 1; i <= 28; i++)
                {
                    cmb_runon.Items.Add(i.ToString());
                }
            }
            cmb_runon.SelectedIndex = 0;
        }

        public void SetFocusScreen()
        {
            cb_enabled.Focus();
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_3);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_3, eh[0]);
            MainFrame.ClearButtonEvent(MainFrame.Instance.btn_2);
            MainFrame.AddButtonEvent(MainFrame.Instance.btn_2, eh[1]);
            MainFrame.Instance.btn_3.Content = ResourceManager.GetString("SAVE_TEXT", "0");
            MainFrame.Instance.btn_2.Content = ResourceManager.GetString("CANCEL_TEXT", "0");
        }
    }
}
