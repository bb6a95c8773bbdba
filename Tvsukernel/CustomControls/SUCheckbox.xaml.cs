/*
 * A CheckBox that carries an owning object in MyParent and whose TextContent setter shows any
 * value as bold text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for SUCheckbox.xaml
    /// </summary>
    public partial class SUCheckbox : CheckBox
    {
        string strContent = string.Empty;
        private object myParent;
        public object MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }

        public object TextContent
        {
            set
            {
                // The value is converted with ToString, and the old content is cleared before it
                // is replaced with a single bold run.
                string t = value.ToString();
                Content = null;
                Content = new Bold(new Run(t));
            }
        }

        public SUCheckbox()
        {
            InitializeComponent();
        }
    }
}
