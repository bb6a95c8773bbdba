/*
 * Adapts the Telrevex UNC share connector to the IUncAuthenticator interface. The constructor
 * reads the allowed failure count from the environment. The first Connect call builds one
 * UNCAuthenticator, wiring in a command executor, the dialog texts, the logger and the install
 * directory. Every later call reuses that connector, setting only ShareName before connecting.
 * Connect logs each known failure type and rethrows it, and Disconnect works on the same
 * connector. WindowsCommandExecutor is the executor given to the connector and forwards each
 * command to the engine's service installer.
 */
using System;
using Telrevex.UNC_Authenticator;
using Telrevex.Util.Log;
using Tvsu.Engine;
using Tvsu.Environment;
using Tvsu.Nls;
using Tvsu.Util.Log;

namespace Tvsu.UNC_Authenticator
{
    public class TvsuUNCAuthenticator : IUncAuthenticator
    {
        /// <summary>
        /// Created by the first Connect and kept for the object's lifetime; Disconnect calls
        /// through it directly.
        /// </summary>
        private Telrevex.UNC_Authenticator.UNCAuthenticator connector;
        private string appName = "TVSUAPPLICATION";
        /// <summary>
        /// Passed to the connector as MaxFail; it stays 3 unless the environment supplies a value
        /// that parses.
        /// </summary>
        private int maxAttempts = 3;
        private TvsuLogger logger = TvsuLogger.Instance;

        #region NLS

        /// <summary>
        /// Dialog texts are looked up once per instance at construction and copied onto the
        /// connector when it is first built.
        /// </summary>
        private string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_TITLE"];
        private string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings["UNC_DIALOG_HEADING"];

        private string DIALOG_USER = NlsResources.Instance.TranslatedStrings["DIALOG_USER"];
        private string DIALOG_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_PSSWORD"];
        private string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings["DIALOG_SAVE_PSSWORD"];
        private string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
        private string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");

        #endregion

        public TvsuUNCAuthenticator()
        {
            try
            {
                // Int32.Parse throws on a null, non-numeric or out-of-range setting, such as "abc"
                // or "99999999999". That lands in the catch, which restores the default of 3.
                maxAttempts = Int32.Parse(EnvironmentManager.Instance.UNCMaxAttempts);
            }
            catch (Exception)
            {
                maxAttempts = 3;
                logger.Logger.Log(Level.ERROR, "Error ocurred reading from " +
                    "Environment Manager property HttpsPackageRetryLimit");
            }
        }

        public void Connect(string shareName)
        {
            // Only the exact empty string is rejected here; a value such as " " passes on to the
            // connector.
            if (shareName.Equals(""))
            {
                logger.Logger.Log(Level.FATAL, "Share name can not be empty");
                throw new ConnectionFailureException("Share name can not be empty");
            }

            if (connector == null)
            {
                bool showDialog = false;
                // The comparison ignores case, so "manual" or "Manual" also turns the login dialog
                // on; any other invoke style leaves it off.
                if (String.Compare(EnvironmentManager.Instance.InvokeStyle, "MANUAL", true) == 0)
                {
                    showDialog = true;
                }

                // The share from the first call is used to construct the connector, and it is
                // assigned again below on every call, including this one.
                connector = new UNCAuthenticator(appName, shareName);
                
                WindowsCommandExecutor executor = new WindowsCommandExecutor();
                connector.CommandExecutor = executor;

                connector.ShowDialog = showDialog;
                connector.MaxFail = maxAttempts;

                connector.DialogTitle = DIALOG_TITLE;
                connector.DialogHeading = DIALOG_HEADING;
                connector.DialogUser = DIALOG_USER;
                connector.DialogPassword = DIALOG_PASSWORD;
                connector.DialogSavePassword = DIALOG_SAVE_PASSWORD;
                connector.DialogOk = DIALOG_OK;
                connector.DialogCancel = DIALOG_CANCEL;

                connector.Logger = logger.Logger;
                connector.InstallDirectory = EnvironmentManager.InstallDirectory;
            }

            // Each catch logs a message for its exception type and rethrows the same object, so
            // callers see the connector's exception type unchanged. The general Exception catch
            // has to stay last.
            try
            {
                connector.ShareName = shareName;

                connector.Connect();
            }
            catch (UNCInvalidConnectionException e)
            {
                logger.Logger.Log(Level.FATAL, "No network or address invalid");
                throw e;
            }
            catch (Telrevex.UNC_Authenticator.ConnectionFailureException e)
            {
                logger.Logger.Log(Level.FATAL, "User Cancel the connection, " +
                    "or an error ocurred on the net");
                throw e;
            }
            catch (MaxAttemptException e)
            {
                logger.Logger.Log(Level.INFO, "Maximum number of connection failure has been reach");
                throw e;
            }
            catch (NullReferenceApplicationIDException e)
            {
                logger.Logger.Log(Level.FATAL, "Application ID can not be null");
                throw e;
            }
            catch (NullReferenceShareNameException e)
            {
                logger.Logger.Log(Level.FATAL, "Share name can not be null");
                throw e;
            }
            catch (Exception e)
            {
                logger.Logger.Log(Level.FATAL, "System error while " +
                    String.Format("connecting to {0}", shareName));
                throw e;
            }
        }

        /// <summary>
        /// As an explicit interface implementation, it can only be called through an
        /// IUncAuthenticator reference. A connector ConnectionFailureException is replaced by a new
        /// ConnectionFailureException with no message or inner exception. Any other error is logged
        /// and swallowed, so the call returns normally.
        /// </summary>
        void Telrevex.UNC_Authenticator.IUncAuthenticator.Disconnect()
        {
            try
            {
                connector.Disconnect();
            }
            catch (Telrevex.UNC_Authenticator.ConnectionFailureException)
            {
                throw new ConnectionFailureException();
            }
            catch (Exception)
            {
                logger.Logger.Log(Level.ERROR, "Error disconnecting from Local Repository");
            }
        }
    }

    public class WindowsCommandExecutor : IWindowsServiceCommandExecutor
    {
        public int ExecuteCommand(string cmd, string args)
        {
            // When the installer call throws, this -1111 value is returned instead of the
            // exception propagating.
            int retVal = -1111;

            try
            {
                retVal = Tvsu.Engine.WindowsServiceInstaller.ExecuteCommand(
                    EnvironmentManager.InstallDirectory, cmd, args);
            }
            catch (Exception)
            {
            }

            return retVal;
        }
    }
}
