/*
 * A Hyperlink that carries an owning object in MyParent and whose TextContent setter replaces all
 * inline content with the given text.
 */
using System.Windows;
using System.Windows.Documents;

namespace Tvsukernel.CustomControls
{
    /// <summary>
    /// Interaction logic for SUHyperLink.xaml
    /// </summary>
    public partial class SUHyperLink : Hyperlink
    {
        private object myParent;
        public object MyParent
        {
            get { return myParent; }
            set { myParent = value; }
        }

        public string TextContent
        {
            set
            {
                Inlines.Clear();
                Inlines.Add(value);
            }
        }

        public SUHyperLink()
        {
            InitializeComponent();
        }
    }
}
