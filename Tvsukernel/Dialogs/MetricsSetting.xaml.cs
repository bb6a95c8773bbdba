/*
 * Dialog asking the user to opt in or out of metrics collection. OK stores "YES", while Cancel and
 * the window close button store "NO", in EnvironmentManager's MetricsEnabled setting, but only
 * when no policy decides the value. The change is reported through MetricCollection only when the
 * stored value actually changes. The policy link picks a privacy page by the active UI language
 * and asks the UNC connector to open it. All texts come from ResourceManager when the window is
 * built, and OK receives focus once the window loads.
 */
using System;
using System.Text;
using Telrevex.UNC_Authenticator;
using Tvsu.Environment;
using Tvsu.Util;
using Tvsukernel.Logic;
using System.Windows;
using System.Windows.Controls;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// MetricsSetting.xaml 的交互逻辑
    /// </summary>
    public partial class MetricsSetting : Window
    {
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

        public MetricsSetting()
        {
            logger.Fine("Creating MetricsSetting Dialog");
            InitializeComponent();
            AdjustComponent();
            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        private void AdjustComponent()
        {
            btn_OK.Content = ResourceManager.GetString("EvritraMetrics_Choice_OK");
            btn_Cancel.Content = ResourceManager.GetString("EvritraMetrics_Choice_NO");
            hl_policy.TextContent = ResourceManager.GetString("EvritraMetrics_policy");
            hl_policy.ToolTip = ResourceManager.GetString("EvritraMetrics_policy");
            // Each statement block joins two resource strings with one space, so each translated
            // part can stand alone without trailing spaces.
            tb_statement.Text = ResourceManager.GetString("EvritraMetrics_statement2") + " " + ResourceManager.GetString("EvritraMetrics_statement3");
            tb_statement2.Text = ResourceManager.GetString("EvritraMetrics_statement4") + " " + ResourceManager.GetString("EvritraMetrics_statement5");

            // The policy hyperlink receives this window through its MyParent property.
            hl_policy.MyParent = this;
        }
        private void Window_Loaded(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            // With OK focused first, a keyboard user's first Space or Enter press opts in.
            btn_OK.Focus();
        }

        private void OnWindowBKLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // WPF's DragMove throws unless the left button is down, so this check guards calls
            // that arrive without it pressed.
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void hl_policy_Click(object sender, RoutedEventArgs e)
        {
            // The language code is lowercased and matched against the codes below; any code not
            // listed falls through to the final branch, which uses the same page as English.
            string thisLanguage = EnvironmentManager.Instance.ActiveLanguage.ToLower();
            string addr = "";
            if ("ko" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/kr/ko/";//Korean
            }
            else if ("da" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/dk/da";//Danish
            }
            else if ("pt" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/br/pt/";//Brazilian, portuguese.
            }
            else if ("sv" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/se/sv/";//Swedish
            }
            else if ("en" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/us/en";//English, 
            }
            else if ("chs" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/cn/zh/";//Simplified Chinese
            }
            else if ("cht" == thisLanguage.ToLower()) //zh-Hant
            {
                // The traditional Chinese code alone does not separate regions, so the current
                // culture name decides: exactly "zh-hk" gets the Hong Kong page, and any other
                // culture, such as zh-TW, gets the other page.
                if ("zh-hk" == System.Globalization.CultureInfo.CurrentCulture.Name.ToLower()) //CN: zh-CN, Hong Kong:zh-HK, TW:zh-TW
                {
                    addr = "https://www.vendor.example/privacy/hk/zh/";//Traditional Chinese for Hong Kong
                }
                else
                {
                    addr = "https://www.vendor.example/privacy/tw/zh/";//Traditional Chinese for Traiwan
                }
            }
            else if ("de" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/de/de";//German
            }
            else if ("es" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/es/es";//Spanish
            }
            else if ("fi" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/fi/fi";//Finnish
            }
            else if ("fr" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/fr/fr";//French
            }
            else if ("it" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/it/it";//Italian
            }
            else if ("jp" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/jp/ja";//Japanese
            }
            else if ("nl" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/nl/nl";// Dutch
            }
            else if ("no" == thisLanguage.ToLower())
            {
                addr = "https://www.vendor.example/privacy/no/no";// Norwegian
            }
            else
            {
                addr = "https://www.vendor.example/privacy/us/en";
            }

            // The chosen address is passed to the UNC connector with an open-URL action, not
            // opened directly in this process.
            UNCAuthenticator.UNCConnector.DoEvent(UNCRemoting.UNCAction.LENMETRICS_OPEN_URL,
                    addr);
        }

        private void OnWindowCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // When the nullable policy result has a value, policy fixes the metrics setting, so
            // the user's choice is ignored and the window just closes.
            if (!EnvironmentManager.IsMetricsEnabledByPolicy().HasValue)
            {
                string status = "";
                bool needUpdate = false;
                // Example: a stored "YES" becomes "NO" and "off" is reported, while a stored "NO"
                // changes nothing and nothing is reported. Any other stored value is also switched
                // to "NO".
                if ("NO" != EnvironmentManager.Instance.MetricsEnabled)
                {
                    needUpdate = true;
                    status = "off";
                    EnvironmentManager.Instance.MetricsEnabled = "NO";
                }

                if (needUpdate)
                {
                    MetricCollection.UpdateMetricsStatus(status);
                }
            }

            this.Close();
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Same policy gate as the close button, but here the user opts in.
            if (!EnvironmentManager.IsMetricsEnabledByPolicy().HasValue)
            {
                string status = "";
                bool needUpdate = false;
                // Any stored value other than "YES" is switched to "YES" and reported as "on"; a
                // value that is already "YES" produces no report.
                if ("YES" != EnvironmentManager.Instance.MetricsEnabled)
                {
                    needUpdate = true;
                    status = "on";
                    EnvironmentManager.Instance.MetricsEnabled = "YES";
                }

                if (needUpdate)
                {
                    MetricCollection.UpdateMetricsStatus(status);
                }
            }

            this.Close();
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel does the same as closing the window: both record an opt-out.
            if (!EnvironmentManager.IsMetricsEnabledByPolicy().HasValue)
            {
                string status = "";
                bool needUpdate = false;
                if ("NO" != EnvironmentManager.Instance.MetricsEnabled)
                {
                    needUpdate = true;
                    status = "off";
                    EnvironmentManager.Instance.MetricsEnabled = "NO";
                }

                if (needUpdate)
                {
                    MetricCollection.UpdateMetricsStatus(status);
                }
            }

            this.Close();
        }
    }
}
