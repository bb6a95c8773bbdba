/*
 * Shows one message in a text block as a full panel of the flow; the text comes from the
 * constructor or the write-only Message setter. When the control loads, it hides the three shared
 * MainFrame buttons, makes them unfocusable and moves keyboard focus to the message, so no frame
 * button can take focus while this panel is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tvsukernel.Logic;
using Tvsu.Util.Log;

namespace Tvsukernel.FlowScreens
{
	public partial class EmptyPanel: UserControl, FocusScreen
	{
        TvsuLogger logger = TvsuLogger.Instance;
        
        public EmptyPanel()
		{
			this.InitializeComponent();
		}
        
        public EmptyPanel(String m)
		{
			this.InitializeComponent();

            tb_content.Text = m;
		}

        public String Message 
        {
            set 
            {
                tb_content.Text = value;
            }
        }
        
        public void SetFocusScreen()
        {
            
        }

        public void SetActions(RoutedEventHandler[] eh)
        {
            
        }
        
        void UserControl_Loaded(Object sender, RoutedEventArgs e)
        {
            MainFrame.Instance.btn_1.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_2.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_3.Visibility = System.Windows.Visibility.Hidden;
            MainFrame.Instance.btn_1.Focusable = false;
            MainFrame.Instance.btn_2.Focusable = false;
            MainFrame.Instance.btn_3.Focusable = false;

            tb_content.Focus();
        }

	}
}
