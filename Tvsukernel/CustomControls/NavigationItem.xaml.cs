/*
 * Turns a text block inside a grid into a clickable navigation entry. Text sets the displayed
 * label on the UI thread, and Tag sets the accessible name. Assigning Click hooks the same handler
 * to a left mouse press on the grid and to Return or Space on the text. The Click getter does not
 * return the handler.
 */
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;
using System.Windows.Input;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for NavigationItem.xaml
    /// </summary>
    public partial class NavigationItem : UserControl
    {
        private bool bold;

        public NavigationItem()
        {
            InitializeComponent();
        }

        public bool Bold
        {
            get { return this.bold; }

            set
            {
            }
        }

        public string Text
        {
            get
            {
                return navi_text.Text;
            }

            set
            {
                // it will be slow down if we call beginInvoke, so try to call invoke here.
                this.Dispatcher.Invoke(() =>
                {
                    navi_text.Text = value;
                });
            }
        }

        public string Tag
        {
            set
            {
                // Writes to the automation name rather than FrameworkElement.Tag, so screen
                // readers announce this value.
                this.navi_text.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, value);
            }
        }

        public RoutedEventHandler Click
        {
            set
            {
                this.grid_navi.MouseLeftButtonDown += new MouseButtonEventHandler(value);
                // Stored so the keyboard path can call the same handler, which it does with a null
                // sender and null args; handlers must not rely on either.
                this.TextRoutedEventHandler = value;
                this.navi_text.KeyDown += new KeyEventHandler(navi_text_KeyDown);
            }
            get
            {
                return null;
            }
        }
        RoutedEventHandler TextRoutedEventHandler = null;

        private void navi_text_KeyDown(object sender, KeyEventArgs e)
        {
            // Return and Space act like a mouse click for keyboard users; other keys are ignored.
            if ((e.Key == Key.Return) || (e.Key == Key.Space))
            {
                if (null != this.TextRoutedEventHandler)
                {
                    this.TextRoutedEventHandler(null, null);
                }
            }
        }
    }
}
