/*
 * Modal yes/no prompt for installing a service. The constructor fills the prompt and button texts
 * from NLS resources. ShowConfirmationDialog can append a reminder not to remove power, then
 * blocks until a button sets DialogResult. Install gives true and Cancel gives false; WPF returns
 * that value from ShowDialog and keeps it in DialogResult for the caller.
 */
using System.Text;
using System.Windows;
using Tvsu.Nls;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for PromptForEService.xaml
    /// </summary>
    public partial class PromptForEService : Window
    {

        public PromptForEService()
        {
            InitializeComponent();
            tb_content.Text = NlsResources.Instance.TranslatedStrings.GetString("ESERVICE_INSTALL_PROMPT");

            bt_install.Content = NlsResources.Instance.TranslatedStrings.GetString("AU_INSTALL_NOW_TEXT");
            bt_cancel.Content = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");
        }

        private void bt_install_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window shown with ShowDialog also closes it.
            DialogResult = true;
        }

        private void bt_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnWindowBKLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        public void ShowConfirmationDialog(bool hasRebootDelayed)
        {
            if (hasRebootDelayed)
            {
                tb_content.Text = NlsResources.Instance.TranslatedStrings.GetString("ESERVICE_INSTALL_PROMPT") + NlsResources.Instance.TranslatedStrings.GetString("REMIND_FOR_NOT_REMOVE_POWER");
                // The automation name is refreshed so screen readers read the combined text, not
                // only the first prompt.
                System.Windows.Automation.AutomationProperties.SetName(tb_content, tb_content.Text);
            }
            //Modal-Window
            this.ShowDialog();
        }
    }
}
