using System.Windows;
using System.Windows.Input;
using Tvsu.Environment;

namespace Tvsukernel.Dialogs
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        private bool isEvritra;
        private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;

        public About()
        {
            InitializeComponent();
            // Exact, case-sensitive comparison, so only a vendor string of exactly "EVRITRA" sets
            // the flag.
            isEvritra = ("EVRITRA" == EnvironmentManager.Instance.Vendor);
            //Event handlers binding for both ESC and Enter key. Both of them is to close the dialog
            CommandBindings.Add(new CommandBinding(EscCommand, CloseCommandHandler));
            CommandBindings.Add(new CommandBinding(EnterCommand, CloseCommandHandler));
            tb_copyright.Text = Logic.ResourceManager.GetString("COPYRIGHT_EVRITRA_TEXT");
		    // The current version is passed as the argument to the VERSION_TEXT resource string.
		    tb_version.Text = Logic.ResourceManager.GetString("VERSION_TEXT", EnvironmentManager.Version);
        }

        /// <summary>
        /// These are static, so every About window shares the same command objects; each instance
        /// adds its own CommandBindings to close itself.
        /// </summary>
        public static RoutedUICommand EscCommand = new RoutedUICommand();
        public static RoutedUICommand EnterCommand = new RoutedUICommand();

        private void CloseCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            Close();
        }

        // Used to close the dialog in anywhere of the dialog by pressing left mouse button
        private void OnAboutLBtnDown(object sender, MouseButtonEventArgs e)
        {
            Close();
        }
    }
}
