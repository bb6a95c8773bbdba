/*
 * Modal WPF login window that collects a user name, password and save-password choice and returns
 * them as a LoginInfo. Callers go through the static GetLoginInfo, which builds the window with
 * caller-supplied label texts and blocks in ShowDialog until the window closes. The usercanceled
 * field starts as true for every showing, and only the OK handler clears it. Every other way of
 * closing, including a specific private window message caught by a native hook, therefore reports
 * a cancel.
 */
using System;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Media.Converters;
using System.Windows.Markup;
using System.Windows.Interop;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.IO.Compression;
using System.Security;
using System.ServiceProcess;
using System.Windows.Forms;
using UNCRemoting;
using System.Runtime.Serialization.Formatters;

namespace Telrevex.UNC_Authenticator
{
    public partial class LoginDialog : Window
    {
        /// <summary>
        /// Set to true before each showing, and only ok_Click sets it to false.
        /// </summary>
        bool usercanceled;
        /// <summary>
        /// 0x400 is the Win32 WM_USER base, so this is an application-defined message and not a
        /// system one.
        /// </summary>
        private static int WM_CLOSEMYWINDOW = 0X400;

        /// <summary>
        /// Private, so GetLoginInfo is the only way to create and show the window.
        /// </summary>
        private LoginDialog(string title, string heading, string user, string password, string savepassword, string ok, string cancel)
        {
            InitializeComponent();
            AdjustComponent(title, heading, user, password, savepassword, ok, cancel);
            Topmost = true;
        }

        public LoginInfo ShowMyDialog()
        {
            // Assumes cancel so that closing by the title-bar button, the close handler or the
            // hooked message counts as a cancel.
            usercanceled = true;
            Topmost = true;
            try
            {
                // Blocks until Close runs; the fields are read only after that.
                this.ShowDialog();
                string pwd = tbt_password.Password;
                return new LoginInfo(tbt_username.Text, pwd,
                    cb_acceptAlways.IsChecked.Value, usercanceled);
            }
            catch (Exception) { }
            // Reached only when showing or reading the fields threw. The credentials come back
            // empty, while the save flag and cancel state are kept as they were.
            return new LoginInfo("", "", cb_acceptAlways.IsChecked.Value, usercanceled);
        }

        private void AdjustComponent(string title, string heading, string user,
            string password, string savepassword, string ok, string cancel)
        {
            tb_title.Text = title;
            tb_desc.Text = heading;
            tb_username.Text = user;
            tb_password.Text = password;
            cb_acceptAlways.Content = savepassword;
            btn_OK.Content = ok;
            btn_Cancel.Content = cancel;
        }

        public static LoginInfo GetLoginInfo(string title, string heading, string user,
            string password, string savepassword, string ok, string cancel)
        {
            LoginDialog l = new LoginDialog(title, heading, user, password, savepassword, ok, cancel);

            return l.ShowMyDialog();
        }

        /// <summary>
        /// Lets the user drag the window by its background while the left button is held.
        /// </summary>
        private void OnWindowBKLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void OnWindowCloseClick(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Close();
        }

        private void ok_Click(System.Object sender, System.EventArgs e)
        {
            usercanceled = false;
            Close();
        }

        private void cancel_Click(System.Object sender, System.EventArgs e)
        {
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbt_username.Focus();
        }

        /// <summary>
        /// The native hook needs the HWND, which exists only from this point on. Adding the hook
        /// earlier would find no HwndSource.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
        }

        private System.IntPtr WndProc(
 System.IntPtr hwnd, int msg, System.IntPtr wParam, System.IntPtr lParam, ref bool handled)
        {
            // The window closes only for this message with exactly these wParam and lParam values.
            // Every other message passes through unhandled.
            if (msg == WM_CLOSEMYWINDOW)
            {
                if (lParam == new System.IntPtr(0x00000800) && wParam == new System.IntPtr(8))
                {
                    handled = true;
                    this.Close();
                }
            }
            return IntPtr.Zero;
        }
    }
}
