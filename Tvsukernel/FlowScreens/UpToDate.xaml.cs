/*
 * Shows the screen telling the user that no updates were found, with its title, session text and
 * result text taken from resource strings when it is built. SetActions hides all three shared
 * MainFrame buttons and makes them unfocusable, so this screen offers no way to move on. Once
 * loaded, the title takes focus.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Tvsukernel.FlowScreens
{
	/// <summary>
	/// Interaction logic for UpToDate.xaml
	/// </summary>
	public partial class UpToDate : UserControl, Logic.FocusScreen
	{
		public UpToDate()
		{
			InitializeComponent();
            SetNLSTexts();
        }

        private void SetNLSTexts()
        {
            tb_title.Text = Logic.ResourceManager.GetString("UP_TO_DATE_HEADING_TEXT");
            tb_desc1.Text = Logic.ResourceManager.GetString("RESULTS_SESSION_TEXT");
            tb_result.Text = Logic.ResourceManager.GetString("UP_TO_DATE_EXP_TEXT");
        }

        public void SetFocusScreen()
        {
        }

        /// <summary>
        /// The handler array is never read. The buttons stay hidden even if the caller passes
        /// handlers.
        /// </summary>
        public void SetActions(RoutedEventHandler[] eh)
        {
            MainFrame.Instance.btn_1.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The title gets keyboard focus here because SetFocusScreen does nothing.
            tb_title.Focus();
        }
    }
}
