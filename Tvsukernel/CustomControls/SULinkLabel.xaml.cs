/*
 * A user control that wraps the hyperlink hl_hide inside tb_hide, exposing setters for alignment,
 * link text and click handlers, plus an owner slot in MyParent.
 */
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;
using Tvsu.Util.Log;


namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for SULinkLabel.xaml
    /// </summary>
    public partial class SULinkLabel : UserControl
    {
        string strContent = string.Empty;
        private object myParent;

        public HorizontalAlignment SULinkLabelHorizontalAlignment
        {
            set
            {
                tb_hide.HorizontalAlignment = value;
            }
        }
        public string TextContent
        {
            set
            {
                // Replaces all existing inline content of the link with the one given string.
                hl_hide.Inlines.Clear();
                hl_hide.Inlines.Add(value.ToString());
            }
        }

        public object MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }

        public RoutedEventHandler LinkClick
        {
            // The getter always returns null. Each assignment adds another handler to the link's
            // Click event rather than replacing the earlier one.
            get { return null; }
            set
            {
                hl_hide.Click += value;
            }
        }

        public SULinkLabel()
        {
            InitializeComponent();
        }
     }
}
