/*
 * Shows the usage-metrics opt-in dialog: a checkbox, localized texts and a privacy link whose page
 * depends on the active language. A policy value from EnvironmentManager, when present, decides
 * the checkbox and locks it; without one, the stored MetricsEnabled setting fills the checkbox and
 * OK writes any change back. Status changes go to MetricCollection only when the stored value
 * really changes.
 */
using Tvsukernel.CustomControls;
using System;
using System.Windows;
using System.Windows.Input;
using Tvsukernel.Logic;
using Tvsu.Util.Log;
using Telrevex.UNC_Authenticator;
using UNCRemoting;
using Tvsu.Util;
using Tvsu.Environment;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for Metrics Dialog
    /// </summary>
    public partial class Metrics : Window
    {
        private TvsuLogger logger = TvsuLogger.Instance;

        /// <summary>
        /// Panel constructor
        /// </summary>
        public Metrics()
        {
            logger.Fine("Creating Metrics Dialog");
            InitializeComponent();
            AdjustComponent();
        }

        #region Prepare the UI
        /// <summary>
        /// Adjust dialog text depending on the language selected.
        /// </summary>
        private void AdjustComponent()
        {
            // A null policy result means no policy applies, so the checkbox mirrors the stored
            // setting; any stored value other than exactly "YES", including null, leaves it
            // unchecked.
            if (EnvironmentManager.IsMetricsEnabledByPolicy() == null)
            {
                if ("YES" == EnvironmentManager.Instance.MetricsEnabled)
                {
                    cb_accept.IsChecked = true;
                }
                else
                {
                    cb_accept.IsChecked = false;
                }
            }
            else
            {
                // With a policy present, its true or false value decides the checkbox.
                if(EnvironmentManager.IsMetricsEnabledByPolicy() == true)
                {
                    cb_accept.IsChecked = true;
                }
                else if (false == EnvironmentManager.IsMetricsEnabledByPolicy())
                {
                    cb_accept.IsChecked = false;
                }
                // The checkbox is locked whenever a policy exists, so the user cannot change a
                // policy-set choice here.
                cb_accept.IsEnabled = false;
            }

            // All dialog texts come from resources, so the language is fixed when the dialog is
            // built.
            btn_OK.Content = ResourceManager.GetString("OK_TEXT");
            at_accept.Text = ResourceManager.GetString("EvritraMetrics_content");

            hl_policy.TextContent = ResourceManager.GetString("EvritraMetrics_policy");
            hl_policy.ToolTip = ResourceManager.GetString("EvritraMetrics_policy");
            tb_statement.Text = ResourceManager.GetString("EvritraMetrics_statement");
            // Gives the policy hyperlink control a reference to this dialog.
            hl_policy.MyParent = this;
        }

        #endregion

        #region Button Management
        /// <summary>
        /// Saves the user's metrics choice when no policy sets it, then closes the dialog.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {          
            // Under a policy nothing is stored or sent; OK only closes the dialog.
            if (EnvironmentManager.IsMetricsEnabledByPolicy() == null)
            {
                string status = "";
                bool needUpdate = false;

                // Writes only on a real change: with "NO" stored and the box checked, "YES" is
                // stored and "on" is sent; with "YES" stored and the box checked, nothing happens.
                if (cb_accept.IsChecked == true)
                {
                    if ("YES" != EnvironmentManager.Instance.MetricsEnabled)
                    {
                        needUpdate = true;
                        status = "on";
                        EnvironmentManager.Instance.MetricsEnabled = "YES";
                    }
                }
                else if ("NO" != EnvironmentManager.Instance.MetricsEnabled)
                {
                    // Any stored value other than exactly "NO", null included, is replaced by "NO"
                    // and sends "off" when the box is unchecked.
                    needUpdate = true;
                    status = "off";
                    EnvironmentManager.Instance.MetricsEnabled = "NO";
                }

                // Skipping the call when nothing changed avoids reporting a status that is already
                // in effect.
                if (needUpdate)
                {
                    MetricCollection.UpdateMetricsStatus(status);
                }
            }
            Close();
        }
        #endregion

        #region Window Dragging Handlers
        /// <summary>
        /// Focus on the OK button when the window opens.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btn_OK.Focus();
        }

        /// <summary>
        /// Raise dialog close event.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void OnWindowCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Move dialog when left button pressed
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">Mouse button event args</param>
        private void OnWindowBKLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
        #endregion

        /// <summary>
        /// Launch default browser when clicking 'More about privacy'.
        /// </summary>
        /// <param name="sender">N/A</param>
        /// <param name="e">N/A</param>
        private void hl_policy_Click(object sender, RoutedEventArgs e)
        {
            // Maps the lowercase active language code to a regional privacy page; each comparison
            // lowercases again, so mixed-case codes match the same way.
            string lang = EnvironmentManager.Instance.ActiveLanguage.ToLower();
            string target = "";
            if ("ko" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/kr/ko/";
            }
            else if ("da" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/dk/da";
            }
            else if ("pt" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/br/pt/";
            }
            else if ("sv" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/se/sv/";
            }
            else if ("en" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/us/en";
            }
            else if ("chs" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/cn/zh/";
            }
            else if ("cht" == lang.ToLower())
            {
                // Traditional Chinese is split by the current culture: only "zh-hk" gets the Hong
                // Kong page, every other culture the Taiwan page.
                if("zh-hk" == System.Globalization.CultureInfo.CurrentCulture.Name.ToLower())
                {
                    target = @"https://www.vendor.example/privacy/hk/zh/";
                }
                else
                {
                    target = @"https://www.vendor.example/privacy/tw/zh/";
                }
            }
            else if ("de" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/de/de";
            }
            else if ("es" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/es/es";
            }
            else if ("fi" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/fi/fi";
            }
            else if ("fr" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/fr/fr";
            }
            else if ("it" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/it/it";
            }
            else if ("jp" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/jp/ja";
            }
            else if ("nl" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/nl/nl";
            }
            else if ("no" == lang.ToLower())
            {
                target = @"https://www.vendor.example/privacy/no/no";
            }
            else
            {
                // Any language not listed above falls back to the US English page.
                target = @"https://www.vendor.example/privacy/us/en";
            }
             // The page is opened through the remoting connector, not started directly from this
             // process.
             UNCAuthenticator.UNCConnector.DoEvent(UNCAction.WEB_LAUNCH_URL, target);
        }
    }
}
