/*
 * Hands out a ConnectionSettingsBean for each URL host and caches it in a static table, so each
 * host is set up once per process. On a cache miss, GetConnectionForURL configures a Telrevex
 * ConnectionSettings with localized dialog strings, a retry limit, the current credentials and a
 * user agent, and asks it for the bean. The credentials it returns are then kept for later hosts.
 * The IConnectionSettings setters write static fields, so a value set through any instance applies
 * to every connection created afterwards, but not to beans already cached.
 */
using System;
using System.Text;
using System.Collections;
using Telrevex.ConnectionSettings;
using Telrevex.Util.Log;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Tvsu.Nls;
using Telrevex.FileDownloader;

namespace Tvsu.ConnectionSettings
{
	/// <summary>
	/// Summary description for ConnectionSettings.
	/// </summary>
	public class ConnectionSettings : IConnectionSettings
	{

		// data members
		private static string DIALOG_TITLE = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_TITLE");
		private static string DIALOG_HEADING = NlsResources.Instance.TranslatedStrings.GetString("CS_DIALOG_HEADING");
		private static string DIALOG_USER = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_USER");
		private static string DIALOG_PASSWORD =  NlsResources.Instance.TranslatedStrings.GetString("DIALOG_PSSWORD");
		private static string DIALOG_SAVE_PASSWORD = NlsResources.Instance.TranslatedStrings.GetString("DIALOG_SAVE_PSSWORD");
		private static string DIALOG_OK = NlsResources.Instance.TranslatedStrings.GetString("OK_TEXT");
		private static string DIALOG_CANCEL = NlsResources.Instance.TranslatedStrings.GetString("CANCEL_TEXT");

		/// <summary>
		/// Each call to GetConnectionForURL overwrites this from EnvironmentManager's CSMaxAttempts
		/// and falls back to 3 when that value does not parse.
		/// </summary>
		private static int maxAttempts = 3;
		/// <summary>
		/// These are read from EnvironmentManager when the class is first used. Each new bean then
		/// replaces them, so the next host starts with the credentials most recently entered.
		/// </summary>
		private static string user = EnvironmentManager.Instance.User.Trim();
		private static string pssword = EnvironmentManager.Instance.Password.Trim();

		#region Member variables
			// tvsu logger instance
		private static readonly TvsuLogger logger = TvsuLogger.Instance;
		/// <summary>
		/// The key is the host name only, so two URLs that differ in scheme, port or path but share
		/// a host reuse the same bean.
		/// </summary>
		private static Hashtable connectionList = new Hashtable();
		#endregion

		public ConnectionSettings()
		{
		}
		
		public ConnectionSettingsBean GetConnectionForURL(string url)
		{
			ConnectionSettingsBean bean = null; 

			try
			{
				maxAttempts = Int32.Parse(EnvironmentManager.Instance.CSMaxAttempts);
			}
			catch(Exception)
			{
				maxAttempts = 3;
				logger.Logger.Log(Level.WARNING, "Error ocurred reading from Environment Manager property HttpsPackageRetryLimit");
			}

			try
			{
				// use the uri class to get the host 
				Uri uri = new Uri(url);
				bean = (ConnectionSettingsBean)connectionList[uri.Host]; 
				
				if( bean == null )
				{
					logger.Logger.Log(Level.INFO, 
						string.Format("Creating a new Connection Settings Bean instance to Host: {0}", uri.Host));
					IConnectionSettings cs = new Telrevex.ConnectionSettings.ConnectionSettings();
					cs.Logger = connectionLogger != null ? connectionLogger : logger.Logger;
					cs.DialogTitle = DIALOG_TITLE;
					cs.DialogHeading = DIALOG_HEADING;
					cs.DialogUser = DIALOG_USER;
					cs.DialogPassword = DIALOG_PASSWORD;
					cs.DialogSavePassword = DIALOG_SAVE_PASSWORD;
					cs.DialogOk = DIALOG_OK;
					cs.DialogCancel = DIALOG_CANCEL;
					// A positive MaxFail set through the interface wins; zero or a negative value
					// falls back to maxAttempts.
					cs.MaxFail = maxFail > 0 ? maxFail : maxAttempts;
					cs.User = user;
					cs.Password = pssword;

					cs.UserAgent = userAgent != null ? userAgent : EnvironmentManager.Instance.HTTPCustomHeader;

					bean = cs.GetConnectionForURL(url); 

					user = bean.User;
					pssword = bean.Password;

					// The credentials are written back to EnvironmentManager only when the bean
					// asks to store them; otherwise they live only in the static fields for this
					// process.
					if (bean.StoreCredentials) 
					{
						EnvironmentManager.Instance.User = bean.User;
						EnvironmentManager.Instance.Password = bean.Password;
					}

					// add it to the list of connectionsettings
					connectionList.Add(uri.Host, bean);
				}
				else
				{
					logger.Logger.Log(Level.INFO, 
						string.Format("Connection settings bean found for {0}", uri.Host));
				}
			}
			catch(Exception e)
			{
				// log it 
				logger.Logger.Log(Level.ERROR, "An error ocurred getting a connection settings bean: ", e);
				
				// A null reference anywhere in the lookup is reported as a ConnectException. Other
				// failures, such as a malformed url rejected by Uri, propagate unchanged.
				if(e is NullReferenceException)
				{
					throw new ConnectException("An error ocurred trying to get a Connection Settings bean.");
				}
				else
				{
					throw e; // rethow the original exception
				}
			} // end of try/catch block

			return bean;
		} // end of method

		#region IConnectionSettings settings of the connections created from now on
		/// <summary>
		/// Null or zero means not set. The lookup then uses the TvsuLogger logger, maxAttempts and
		/// EnvironmentManager's HTTPCustomHeader instead.
		/// </summary>
		private static ILogger connectionLogger;
		private static int maxFail;
		private static string userAgent;

		public ILogger Logger { set { connectionLogger = value; } }
		public string DialogTitle { set { DIALOG_TITLE = value; } }
		public string DialogHeading { set { DIALOG_HEADING = value; } }
		public string DialogUser { set { DIALOG_USER = value; } }
		public string DialogPassword { set { DIALOG_PASSWORD = value; } }
		public string DialogSavePassword { set { DIALOG_SAVE_PASSWORD = value; } }
		public string DialogOk { set { DIALOG_OK = value; } }
		public string DialogCancel { set { DIALOG_CANCEL = value; } }
		public int MaxFail { set { maxFail = value; } }
		public string User { set { user = value; } }
		public string Password { set { pssword = value; } }
		public string UserAgent { set { userAgent = value; } }
		#endregion
	}
}
