/*
 * A Button that can carry a reference to an owning object in MyParent, which ReviewUpdate sets to
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for SUButton.xaml
    /// </summary>
    public partial class SUButton : Button
    {
        private object myParent;
        public object MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }

        public SUButton()
        {
            InitializeComponent();
        }
    }
}
