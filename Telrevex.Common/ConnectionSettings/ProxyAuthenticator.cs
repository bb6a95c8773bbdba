/*
 * Gets proxy credentials from the user in a login dialog and tests them with a HEAD request to the
 * target URI through the proxy named in the connection settings. Authenticate calls Connect up to
 * maxAttempts times and stops early on success or when the user cancels. Each Connect shows the
 * dialog on a new STA thread, waits for it, and writes the entered user, password and save choice
 * into the ConnectionSettingsBean. Logger and the dialog texts must be set before Authenticate,
 * since both are used directly.
 */
using System;
using System.Net;
using System.Threading;
using Telrevex.Util.Log;
using Telrevex.UNC_Authenticator;

namespace Telrevex.ConnectionSettings
{
    public class ProxyAuthenticator
    {
        /// <summary>
        /// Set when the user cancels the dialog, which ends Authenticate's retry loop; reset at the
        /// start of each Authenticate call.
        /// </summary>
        private bool canceled = false;

        /// <summary>
        /// Upper bound on dialog-and-request attempts per Authenticate call, overridden by MaxFail;
        /// with 0 or less the loop never runs and Authenticate returns false.
        /// </summary>
        private int maxAttempts = 3;

        public String DialogTitle
        {
            set { dialogTitle = value; }
        }

        public String DialogHeading
        {
            set { dialogHeading = value; }
        }

        public String DialogUser
        {
            set { dialogUser = value; }
        }

        public String DialogPassword
        {
            set { dialogPassword = value; }
        }

        public String DialogSavePassword
        {
            set { dialogSavePassword = value; }
        }

        public String DialogOk
        {
            set { dialogOk = value; }
        }

        public String DialogCancel
        {
            set { dialogCancel = value; }
        }

        public ILogger Logger
        {
            set { logger = value; }
        }

        /// <summary>
        /// Lets a caller tell a user cancel apart from used-up attempts after Authenticate returns
        /// false.
        /// </summary>
        public bool Canceled
        {
            get
            {
                return canceled;
            }
        }

        public int MaxFail
        {
            set { maxAttempts = value; }
        }

        private String dialogTitle;
        private String dialogHeading;

        private String dialogUser;

        private String dialogPassword;

        private String dialogSavePassword;

        private String dialogOk;

        private String dialogCancel;

        /// <summary>
        /// Result of the latest dialog, written by LoadDialog on the UI thread and read by Connect
        /// after Join.
        /// </summary>
        private LoginInfo loginDialog;

        private ILogger logger;

        /// <summary>
        /// Static, so one value is shared by every instance and thread.
        /// </summary>
        public static string Proxy_user
        {
            set { proxy_user = value; }
            get { return proxy_user; }
        }

        public static string Proxy_password
        {
            set { proxy_password = value; }
            get { return proxy_password; }
        }
        private static string proxy_user = string.Empty;
        private static string proxy_password = string.Empty;

        /// <summary>
        /// Performs proxy authentication. At the end it will store the proxy user and password
        /// in the connection settings.
        /// </summary>
        /// <param name="uri">Uri of the destination</param>
        /// <param name="connectionSettingsBean">The connection settings of the proxy</param>
        /// <returns>true, if authenticated. False otherwise.</returns>
        public bool Authenticate(Uri uri, ConnectionSettingsBean connectionSettingsBean)
        {
            int nTries = 0;
            this.canceled = false;		// no 'Cancel' requests yet

            // try to connect to the proxy server
            while ((nTries < maxAttempts) && !canceled)
            {
                if (Connect(uri, connectionSettingsBean))
                {
                    return true;
                }

                nTries++;
            }

            logger.Log(Level.Info, "Could not authenticate to the Http proxy server");

            return false;
        }

        /// <summary>
        /// Returns true only for a WebException carrying an HTTP response whose status is not 407
        /// Proxy Authentication Required, e.g. a 404, and Connect then reports success. Null, a
        /// non-web exception, a WebException without a response, or a 407 all give false. Status
        /// details are also written to the console.
        /// </summary>
        private bool ExceptionForAuthRequired(Exception exc)
        {
            bool isException = false;
            if (exc is System.Net.WebException)
            {
                WebException exception = exc as System.Net.WebException;
                if (exception.Response != null)
                {
                    HttpStatusCode status = ((HttpWebResponse)exception.Response).StatusCode;

                    Console.WriteLine(((HttpWebResponse)exception.Response).StatusDescription);
                    Console.WriteLine(exception.Status);
                    Console.WriteLine(status);

                    if (status != HttpStatusCode.ProxyAuthenticationRequired)
                        isException = true;
                }
            }

            return isException;
        }

        /// <summary>
        /// Sets the proxy setting dynamically. The proxy user and password are taken from the UI. 
        /// </summary>
        /// <param name="uri">The url to connect</param>
        /// <param name="connection">The connect settings</param>
        /// <returns>true, if successfully connected. False otherwise.</returns>
        private bool Connect(Uri uri, ConnectionSettingsBean connection)
        {
            HttpWebResponse response = null;
            String host = connection.HostAddress;
            int port = connection.HostPort;

            bool bReturn = false;
            try
            {
                // HEAD asks only for headers, so the probe transfers no body.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "HEAD";

                // The dialog gets its own single-threaded-apartment thread, as Windows UI
                // requires, and Join blocks until it closes, so loginDialog is set before it is
                // read.
                Thread UIThread = new Thread(new ThreadStart(LoadDialog));
                UIThread.SetApartmentState(ApartmentState.STA);
                UIThread.Start();
                UIThread.Join();

                if (loginDialog.UserCanceled)
                {
                    this.canceled = true;

                    logger.Log(Level.Fine, "The user pressed cancel");
                    // Caught by the catch below, which logs it and returns false; the canceled
                    // flag then stops Authenticate's loop.
                    throw new ProxyAuthenticationException("User Cancel authentication");
                }		

                // add authentication to the connection
                WebProxy proxy = new WebProxy(host, port);
                proxy.Credentials = connection.NetworkCredential(loginDialog.UserName, loginDialog.Password);//construct a new credentials	
                request.Proxy = proxy;

                // Copied into the bean before the request, so the entered values stay there even
                // if the request then fails.
                connection.User = loginDialog.UserName;
                connection.Password = loginDialog.Password;
                connection.StoreCredentials = loginDialog.SavePassword;

                // link to the URL
                response = (HttpWebResponse)request.GetResponse();
                bReturn = true;
            }
            catch (Exception exc)
            {
                // InnerException is null for a plain WebException and counts as false there, so
                // the outer exception is checked next.
                if (this.ExceptionForAuthRequired(exc.InnerException) ||
                    this.ExceptionForAuthRequired(exc))
                {
                    bReturn = true;
                    connection.User = loginDialog.UserName;
                    connection.Password = loginDialog.Password;
                }
                else
                {
                    logger.Log(Level.Info, "Could not authenticate to the server", exc);
                }
            }
            finally
            {
                //close, to allow new Connection
                if (response != null)
                {
                    response.Close();
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Thread entry point: passes the configured texts to the dialog and stores its result in
        /// the shared field.
        /// </summary>
        private void LoadDialog()
        {
            this.loginDialog = LoginDialog.GetLoginInfo(dialogTitle, dialogHeading,
                                                        dialogUser, dialogPassword, dialogSavePassword, dialogOk, dialogCancel);
        }
    }
}
