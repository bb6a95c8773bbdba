/*
 * Read-only result of one login prompt: user name, password, the save-password choice, and whether
 * the prompt ended without OK. LoginDialog.ShowMyDialog fills it once, after its window closes.
 * UNCAuthenticator.Connect then reads it on the caller's thread to decide between stopping and
 * saving credentials. Shutdown uses the save flag later.
 */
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

namespace Telrevex.UNC_Authenticator
{
    public class LoginInfo
    {
        private string username;
        private string password;
        private bool savepassword;
        private bool usercanceled;

        /// <summary>
        /// All four values are fixed here. No setters exist, so a new prompt always yields a new
        /// instance.
        /// </summary>
        public LoginInfo(string user, string pass, bool save, bool cancel)
        {
            this.username = user;
            this.password = pass;
            this.savepassword = save;
            this.usercanceled = cancel;
        }

        public string UserName
        {
            get { return username; }
        }

        public string Password
        {
            get { return password; }
        }

        public bool SavePassword
        {
            get { return savepassword; }
        }

        public bool UserCanceled
        {
            get { return usercanceled; }
        }
    }
}
