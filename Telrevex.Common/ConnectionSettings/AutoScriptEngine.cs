/*
 * Turns the result of an auto-configuration script for one URL into an ordered list of Connection
 * candidates. RunAutoScript resets the static list and fills a buffer through
 * DllImportWrapper.GetURLProxyFunc. It then adds a single direct entry, parses each
 * semicolon-separated entry with InsertToConnectionList, or throws AutoScriptEvaluationException
 * for a known error marker. The logger and the list are static and shared by every caller, so
 * Logger must be set before the first run, and each run replaces the list that the previous call
 * returned.
 */
using System.Collections;
using System.Text;
using Telrevex.Util.Log;
using Common.telrevex_util;

namespace Telrevex.ConnectionSettings
{

	public class AutoScriptEngine
	{
		
        private static ArrayList connectionList;
        
        private static ILogger logger;
		
		private const string JSPROXY_LIBRARY_LOAD_ERROR = "JSPROXY_LIBRARY_LOAD_ERROR";
		private const string INITIALIZE_AUTO_PROXY_DLL_ERROR = "INITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const string DEINITIALIZE_AUTO_PROXY_DLL_ERROR = "DEINITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const string INTERNET_PROXY_INFO_ERROR = "INTERNET_PROXY_INFO_ERROR";
		
		/// <summary>
		/// The returned list is the static field itself. Example: a result of "PROXY
		/// proxyhost:3128; DIRECT" yields a proxy entry for proxyhost on port 3128, followed by a
		/// direct entry.
		/// </summary>
		public static ArrayList RunAutoScript(string serverUrl, string serverHost, string pacFile) {
			
			connectionList = new ArrayList();
			string configurationString = null;
			char[] separators = { ';' };
			try
			{
                StringBuilder pProxyInfoBuffer = new StringBuilder(256);

                // When the function is not set, the buffer stays empty and the call falls through
                // to a direct connection.
                if (DllImportWrapper.GetURLProxyFunc != null)
                {
                    DllImportWrapper.GetURLProxyFunc(serverUrl, serverHost, pacFile, pProxyInfoBuffer);
                }

				configurationString = pProxyInfoBuffer.ToString() ;
			}catch(System.Exception exc){
				// A failing call is only logged; configurationString stays null, which also leads
				// to the direct fallback.
				logger.Log(Level.Severe, "An error ocurred while executing the autoconfiguration script", exc);
			}
			
			if(string.IsNullOrEmpty(configurationString)){
            	connectionList.Add(ConnectionType.DirectConnection());
            	logger.Log(Level.Info, "Autoconfiguration script returned a NULL");
            }else if(!IsThereAnyErrorAutoScript(configurationString)){
            	logger.Log(Level.Info, "Autoconfiguration script returned: " + configurationString);
	            string[] connectionStrings = configurationString.Split(separators);
	            foreach(string connection in connectionStrings) {
	                InsertToConnectionList(connection);
	            }
            }else{
            	throw new AutoScriptEvaluationException("Error executing autoconfiguration script file");
            }     
            return connectionList;
        }
		
		/// <summary>
		/// Only an exact match with one of the four markers counts as an error; any other text is
		/// parsed as connection entries.
		/// </summary>
		private static bool IsThereAnyErrorAutoScript(string configurationString){
			switch(configurationString){
				case JSPROXY_LIBRARY_LOAD_ERROR : logger.Log(Level.Severe, "Auto-Script-Engine returned: JSPROXY_LIBRARY_LOAD_ERROR"); return true;
				case INITIALIZE_AUTO_PROXY_DLL_ERROR : logger.Log(Level.Severe, "Auto-Script-Engine returned: INITIALIZE_AUTO_PROXY_DLL_ERROR"); return true;
				case DEINITIALIZE_AUTO_PROXY_DLL_ERROR : logger.Log(Level.Severe, "Auto-Script-Engine returned: DEINITIALIZE_AUTO_PROXY_DLL_ERROR"); return true;
				case INTERNET_PROXY_INFO_ERROR : logger.Log(Level.Severe, "Auto-Script-Engine returned: INTERNET_PROXY_INFO_ERROR"); return true;
				default : return false;
			}
		}
		
		private static void InsertToConnectionList(string connection) {
			
		    connection = connection.Trim();
		    
            // Keywords are matched anywhere in the trimmed entry, in this order. Entries
            // containing none of them, such as the empty piece after a trailing semicolon, add
            // nothing.
            if(connection.IndexOf("DIRECT") >= 0) {
	            connectionList.Add(ConnectionType.DirectConnection());
	        } else if(connection.IndexOf("PROXY") >= 0) {
	            // The text from the first space onward is the host part, which ProxyConnection
	            // trims and splits at the colon.
	            connectionList.Add(ConnectionType.ProxyConnection(connection.Substring(connection.IndexOf(" "))));
	        } else if(connection.IndexOf("SOCKS") >= 0) {
	            connectionList.Add(ConnectionType.SocksConnection(connection.Substring(connection.IndexOf(" "))));
	        }
        }
		
		public static ILogger Logger{
			set {logger = value;}
		}
	}
}
