/*
 * Works out how to reach a given URL and proves the route by testing candidates until one answers.
 * GetConnectionForURL resets the shared connectionList and connectionSettingsBean. It then takes
 * candidates from the system proxy when it applies to the URL, and otherwise from the machine
 * proxy policy subkeys for certain accounts or from the current user's Internet Settings, where a
 * script URL wins over a fixed proxy server string. Candidates come from AutoScriptEngine, run on
 * a worker thread that hands results back through fields, or from GetProxyType. Connect tries them
 * in order, and HttpAndDirectConnection or SocksConnection writes the winning route into the
 * returned bean. Logger must be set first, because most paths log without a null check.
 */
using System;
using System.Collections;
using System.Net;
using Microsoft.Win32;
using SocksSSLConnector;
using Telrevex.Util;
using Telrevex.Util.Log;
using System.Collections.Generic;

namespace Telrevex.ConnectionSettings
{
	public class ConnectionSettings : IConnectionSettings
	{
		
		/// <summary>
		/// Static, so switching the credential prompt off affects every instance. When it is false,
		/// a 407 reply fails at once with ProxyAuthenticationException.
		/// </summary>
		static bool showDialog = true;
		
		private const string PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";

		/// <summary>
		/// Passed on as ProxyAuthenticator.MaxFail; stays 3 unless MaxFail is set.
		/// </summary>
		private int maxAttempts = 3;
		
		/// <summary>
		/// Filled by GetConnectionForURL from the registry or policy entry being tried, then parsed
		/// by GetProxyType.
		/// </summary>
		private string proxyServer = "";
		
		private ILogger logger;
		
		private ConnectionSettingsBean connectionSettingsBean;
        
        /// <summary>
        /// Ordered candidates that Connect walks. It is reset at the start of each
        /// GetConnectionForURL and replaced whole when an auto-config script runs.
        /// </summary>
        private ArrayList connectionList; 
        
		/// <summary>
		/// Prompt texts copied onto the ProxyAuthenticator when a proxy asks for credentials.
		/// </summary>
		private string dialogTitle;
		private string dialogHeading;
		private string dialogUser;
		private string dialogPassword;
		private string dialogSavePassword;
		private string dialogOK;
		private string dialogCancel;

		/// <summary>
		/// Set through User and Password. When the user name is non-empty, they are attached to
		/// each HTTP or direct test request and copied into the bean.
		/// </summary>
		private string user = null;
		private string pssword = null;
		/// <summary>
		/// Sent as the User-Agent header on test requests when it is set and non-empty.
		/// </summary>
		private string userAgent = null;

		
		/// <summary>
		/// Inputs and output shared with the worker thread that runs DynamicLoadAutoConfigURL. The
		/// caller sets the first two before starting the thread and reads connectionException after
		/// Join.
		/// </summary>
		private Uri connectionUri;
		private string connectionAutoConfigURL;
		private AutoScriptEvaluationException connectionException;
		
		public ConnectionSettings()
		{
			
		}
		
		/// <summary>
		/// Splits a proxy server string such as "http=proxyhost:8080;https=proxyhost:8443" on
		/// semicolons and appends one candidate per entry. Entries containing "socks" become SOCKS
		/// candidates and the rest become proxy candidates, except entries containing "ftp" or
		/// "gopher", which add no candidate.
		/// </summary>
		private void GetProxyType(string proxy){
				int index;
				
				char[] separators = { ';' };
				
				string[] proxyString = proxy.Split(separators);

				foreach(string proxyUrl in proxyString){
                    index = proxyUrl.IndexOf("http=");
                    if (index >= 0)
                    {
                        connectionList.Add(ConnectionType.ProxyConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("http")) >= 0)
                    {
                        connectionList.Add(ConnectionType.ProxyConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("https=")) >= 0)
                    {
                        connectionList.Add(ConnectionType.ProxyConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("https")) >= 0)
                    {
                        connectionList.Add(ConnectionType.ProxyConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("socks=")) >= 0)
                    {
                        connectionList.Add(ConnectionType.SocksConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("socks")) >= 0)
                    {
                        connectionList.Add(ConnectionType.SocksConnection(proxyUrl));
                    }
                    else if ((index = proxyUrl.IndexOf("ftp")) >= 0 || (index = proxyUrl.IndexOf("gopher")) >= 0)
                    {
                        //not supported.
                    }
                    else
                    {
                        connectionList.Add(ConnectionType.ProxyConnection(proxyUrl));
                    }

                    // The fallback check runs for every entry, skipped ones included, so with
                    // fallback enabled "http=a:80;ftp=b:21" gives proxy a:80, direct, direct.
                    if (IsProxyFailToDirectEnabled())
                    {
                        connectionList.Add(ConnectionType.DirectConnection());
                    }
					
				}
		}
		
        /// <summary>
        /// Tries each candidate in list order and returns on the first success, leaving the result
        /// in connectionSettingsBean as written by the method that succeeded. If every candidate
        /// fails, or the list is empty, it throws ProxyConnectionException.
        /// </summary>
        private void Connect(Uri uri) {
        
            try {    
	            // Only URIs starting with "http" are tested; anything else returns at once and
	            // leaves the bean untouched.
	            if(!uri.OriginalString.ToLower().StartsWith("http")) {
	                return;
	            }
               								
	            
				// The count is taken once before the loop, so it covers the candidates present
				// when testing starts.
				int length = connectionList.Count;
                
                for(int i = 0; i < length; i++) {
                    Connection connection = (Connection)connectionList[i];
                    try{
	                    switch(connection.ConnectionType) {
	                       
	                        case CONNECTION_TYPE.DIRECT:
	                        case CONNECTION_TYPE.PROXY:
	                            
	                            if(HttpAndDirectConnection(uri, connection)) return;
	                            break;
	                            
	                        case CONNECTION_TYPE.SOCK:
	                           
	                            // A SOCKS attempt that does not succeed throws; the inner catch
	                            // turns that into a move to the next candidate.
	                            if(SocksConnection(uri, connection)) return;
	                            throw new SocksConnectionException("Unable to connect to the Socks Server");  
	                            
	                        default:
	                            logger.Log(Level.Warning, string.Format("Uknown connection type: {0}", connection.ConnectionType));
	                            break;
	                    }
                    }catch(Exception e){
                    	// A failed candidate is logged and skipped. When it is the only candidate,
                    	// its own exception goes to the caller instead of the generic
                    	// ProxyConnectionException.
                    	logger.Log(Level.Severe, e.Message);
                    	if(connectionList.Count == 1){
                   			throw e;
                   		}
                    }
                }
            } catch(Exception e) {
            	throw e;
            }        
            // Reached only when no candidate returned true.
            throw new ProxyConnectionException("Unable to connect to the server");
        }
        
        /// <summary>
        /// Tests a SOCKS route by sending a request for the URI through SocksConnector. On success
        /// it records the SOCKS host and port in the bean, with no authentication. Any exception is
        /// wrapped in a SocksConnectionException carrying the original message.
        /// </summary>
        private bool SocksConnection(Uri uri, Connection connection) {
            bool isConnectionSucceeded = false;
            
            try {
                // Host sockshost and port 1080 give "socks=sockshost:1080".
                string proxyString = string.Format("socks={0}:{1}", connection.HostIP, connection.HostPort);
                SocksConnector connector = new SocksConnector();
                connector.url = uri.ToString();
                connector.ProxyName(proxyString);
                connector.ServerName(uri.Host);
                connector.ObjectName(uri.AbsolutePath);
                
                connector.SocksWebConnect();
	            
	            if(this.userAgent != null && this.userAgent != string.Empty)
	            {
	            	string userAgent = "User-Agent: " + this.userAgent + "\n\r";
	            	connector.AddRequestHeaders(userAgent);
	            }
	            
	            // Only a true result marks success; false leaves the bean as it was and returns
	            // false.
	            if(connector.SocksWebRequest()) {
	                connector.CloseInternetHandles();
	                
					this.connectionSettingsBean.ConnectionType = CONNECTION_TYPE.SOCK;
	                this.connectionSettingsBean.HostAddress = connection.HostIP;
	                this.connectionSettingsBean.HostPort = connection.HostPort;
	                this.connectionSettingsBean.NeedsAuthentication = false;
	                this.connectionSettingsBean.StoreCredentials = false;
	                
	                isConnectionSucceeded = true;
	            }
	           
            } catch(Exception e) {
                throw new SocksConnectionException("Error connecting to socks server:" + e.Message);
            }
            return isConnectionSucceeded;
        }
		
		/// <summary>
		/// Tests a direct or HTTP proxy route with a HEAD request for the URI. A normal response
		/// counts as success, and so does an error response that still came back through the route.
		/// A 407 reply leads to the credential prompt, or to ProxyAuthenticationException when
		/// prompting is off. A failure with no response at all becomes ProxyConnectionException.
		/// </summary>
		private bool HttpAndDirectConnection(Uri uri, Connection connection) {

            bool isConnectionSucceeded = false;
            HttpWebRequest request = null;
            HttpWebResponse httpResponse = null;
            logger.Log(Level.Info, string.Format("proxy: {0} port: {1}", connection.HostIP, connection.HostPort));
            
            try {
                
                // The bean is filled before the request, so after a failure it describes the last
                // candidate tried.
                this.connectionSettingsBean.ConnectionType = connection.ConnectionType;
                this.connectionSettingsBean.HostAddress = connection.HostIP;
                this.connectionSettingsBean.HostPort = connection.HostPort;
                //added for consistence in case exceptions and no username/password was entered
                this.connectionSettingsBean.StoreCredentials = false;
                this.connectionSettingsBean.NeedsAuthentication = false;
           
                request = (HttpWebRequest)HttpWebRequest.Create(uri);
                if (this.userAgent != null && this.userAgent != string.Empty)
                {
                    request.UserAgent = this.userAgent;
                }
                                                
				// A proxy candidate routes through its own host and port; a direct candidate gets
				// an empty proxy, so the system proxy is not used.
				if(connection.ConnectionType == CONNECTION_TYPE.PROXY){
                	request.Proxy = new WebProxy(connection.HostIP, connection.HostPort);
				}else if(connection.ConnectionType == CONNECTION_TYPE.DIRECT){
					request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
				}
				
				Console.WriteLine(request.Proxy);
				
                // ConnectionSettingsBean.NetworkCredential splits off a domain from user names
                // such as "DOMAIN\name" or "name@domain".
                if(user != null && user.Length > 0) {
                    request.Proxy.Credentials = connectionSettingsBean.NetworkCredential(user, pssword);
                    this.connectionSettingsBean.User = user;
                    this.connectionSettingsBean.Password = pssword;
                    this.connectionSettingsBean.NeedsAuthentication = true;
                }
                request.Method = "HEAD";
                request.KeepAlive = false;
                // GetResponse throws WebException for HTTP error statuses as well as for transport
                // failures, so the catch below decides the outcome.
                request.Timeout = 30000;//timeout 30s
                httpResponse = (HttpWebResponse)request.GetResponse();              
                
                isConnectionSucceeded = true;
            } catch(WebException exc) {
                //added code for get http status
                //fix issue - connect failed over http proxy authentication required
                int hStatus = 0;
                // hStatus stays 0 unless the inner exception is a WebException that carries an
                // HTTP response; that status is then used to detect a 407 reported this way.
                if(exc.StackTrace != null)
                	logger.Log(Level.Severe, " ExceptionStack trace:" + exc.StackTrace + " status:" + exc.Status.ToString());
                if(exc.InnerException != null){
                	logger.Log(Level.Severe, "InterExcpetion content string:" + exc.InnerException.ToString() + " uri:" + uri.AbsoluteUri);
              		if(exc.InnerException is WebException)
              		{
	              		WebException webE = exc.InnerException as WebException;
	              		if(webE.Response != null)
	                	{
	              			hStatus = (int)((HttpWebResponse)webE.Response).StatusCode;
	                		logger.Log(Level.Severe, "InterExcpetion is WebExcpetion, StatusCode is:" + hStatus);
	                	}
	                	else
	                	{
	                		logger.Log(Level.Severe, "InterExcpetion is WebExcpetion, response is null");
	              		}
              		}
              		else
              		{
              			if(exc.InnerException.StackTrace != null)
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion StackTrace: " + exc.InnerException.StackTrace);
	                	else
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion, stack trace is null");
              			
              			if(exc.InnerException.Message != null)
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion message: " + exc.InnerException.Message);
	                	else
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion, Message is null");
              			
              			if(exc.InnerException.Source != null)
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion Source: " + exc.InnerException.Source);
	                	else
	                		logger.Log(Level.Severe, "InterExcpetion is not WebExcpetion, source is null");
              		}
              	}
              	else
              	{
              		logger.Log(Level.Severe, "InterException is null, uri:" + uri.AbsoluteUri);
              	}
              	//if conn error or error is not caused by authentication required, throw exception
              	if(hStatus != (int)HttpStatusCode.ProxyAuthenticationRequired  && exc.Response == null){
              		logger.Log(Level.Severe, "starts to throw exception code:" + hStatus);
              		throw new ProxyConnectionException("Cannot connect to the proxy server");
              	}
                  	
                HttpStatusCode userError;
                // Example: a server answering 404 through the proxy leaves hStatus at 0 but
                // supplies a response, so userError is NotFound and the route is still treated as
                // working.
                if(hStatus == (int)HttpStatusCode.ProxyAuthenticationRequired)
                {
                	userError = HttpStatusCode.ProxyAuthenticationRequired;
                }
                else
                {
                	userError = ((HttpWebResponse)exc.Response).StatusCode;
                }
                if(userError == HttpStatusCode.ProxyAuthenticationRequired) {
                    
                    if(!showDialog) {
                        throw new ProxyAuthenticationException("Error authenitcating with server");
                    }
                    
                    logger.Log(Level.Warning, "Proxy Authentication required");
                    connectionSettingsBean.NeedsAuthentication = true;

					ProxyAuthenticator proxyAuth = new ProxyAuthenticator();
					proxyAuth.MaxFail = this.maxAttempts;
					proxyAuth.DialogTitle = this.dialogTitle;
					proxyAuth.DialogHeading = this.dialogHeading;
					proxyAuth.DialogUser = this.dialogUser;
					proxyAuth.DialogPassword = this.dialogPassword;
					proxyAuth.DialogSavePassword = this.dialogSavePassword;
					proxyAuth.DialogOk = this.dialogOK;
					proxyAuth.DialogCancel = this.dialogCancel;
					proxyAuth.Logger = this.logger;
					
		            // Authenticate receives the URI and the bean. A false result is reported as a
		            // cancellation when the authenticator says it was canceled, and as an
		            // authentication failure otherwise.
		            if(!proxyAuth.Authenticate(uri, connectionSettingsBean)) {
	                    if(proxyAuth.Canceled) {
	                        throw new ProxyAuthenticationCanceledException("The user canceled the authetincation");
                        }else {
                            throw new ProxyAuthenticationException("Error authenitcating with server");
                        }
	                } 
	                
	                // After a successful prompt, the bean's User and Password are copied into
	                // ProxyAuthenticator's static fields.
	                ProxyAuthenticator.Proxy_user = connectionSettingsBean.User;
		            ProxyAuthenticator.Proxy_password = connectionSettingsBean.Password;
		            
		            isConnectionSucceeded = true;
	            }else {
	                isConnectionSucceeded = true;
	            }
				
            } catch(Exception ex) {
            	  // This clause sees only non-WebException failures from the try body; exceptions
            	  // thrown inside the WebException handler above leave the statement without
            	  // passing through it.
            	  logger.Log(Level.Severe, "System exception at HttpAndDirectConnection");
                  throw ex;
            } finally {
                // Runs on every path; the response is non-null only after GetResponse returned.
                if(httpResponse != null) httpResponse.Close();              
            }

            return isConnectionSucceeded; 
        }
		
		
        
		public string User{
			set{user = value;}
		}
		
		public string Password{
			set{pssword = value;}
		}
		 
		public	ILogger Logger{
			set{logger = value;}
		}
		
        /// <summary>
        /// Decides whether a direct route is added after proxy candidates. The policy value wins
        /// over the preference value, and each is used only when it is set. So policy "no" with
        /// preference "yes" gives false, and when neither is set the answer is false. Both values
        /// are read again from the registry on each call.
        /// </summary>
        public static bool IsProxyFailToDirectEnabled(){
                        
            bool? bPolicyEnabled = IsProxyFailToDirectEnabledByPolicy();
            if(bPolicyEnabled != null)
            {
                return bPolicyEnabled ?? false;
            }
            bool? bConfigEnabled = IsProxyFailToDirectEnabledByRegistry();
            if(bConfigEnabled != null)
            {
                return bConfigEnabled ?? false;
            }
            
            return false;
            
        }
		
        private const string REG_VALUE_ALLOW_PROXY_FAIL_TO_DIRECT = "AllowProxyFailToDirect";
        private const string REG_PATH_IS_PROXY_FAIL_TO_DIRECT_ENABLED = @"SOFTWARE\Evritra\System Update\Preferences\UserSettings\Connection";
        private const string REG_PATH_IS_PROXY_FAIL_TO_DIRECT_ENABLED_BY_POLICY = @"SOFTWARE\Policies\Evritra\System Update\UserSettings\Connection";
        //read config from registry
		private static bool? IsProxyFailToDirectEnabledByRegistry()
		{
		    bool? bEnabled = null;
		    string value = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKLM, REG_PATH_IS_PROXY_FAIL_TO_DIRECT_ENABLED, REG_VALUE_ALLOW_PROXY_FAIL_TO_DIRECT);
		    if(!string.IsNullOrEmpty(value))
		    {
		        if("YES" == value.ToUpper()){
		            bEnabled = true;
		        }
		        else{
		            bEnabled = false;
		        }
		    }
		    return bEnabled;
		}
		
		/// <summary>
		/// Same rules as the preference reader, applied to the policy path.
		/// </summary>
		private static bool? IsProxyFailToDirectEnabledByPolicy()
		{
		    bool? bEnabled = null;
		    string value = RegistryUtilities.ReadSZ(RegistryUtilities.REGUTIL_KEYS.HKLM, REG_PATH_IS_PROXY_FAIL_TO_DIRECT_ENABLED_BY_POLICY, REG_VALUE_ALLOW_PROXY_FAIL_TO_DIRECT);
		    if(!string.IsNullOrEmpty(value))
		    {
		        if("YES" == value.ToUpper()){
		            bEnabled = true;
		        }
		        else{
		            bEnabled = false;
		        }
		    }
		    return bEnabled;
		}
		
		
		
		public static bool ShowDialog{
			get { return showDialog; }
			set { showDialog = value; }
		}
		
		public int MaxFail{
			set { maxAttempts = value; }
		}
		
		public string DialogTitle{
			set { dialogTitle = value;}
		}
		
		public string DialogHeading{
			set { dialogHeading = value; }
		}
		
		public string DialogUser{
			set { dialogUser = value; }
		}
		
		public string DialogPassword{
			set { dialogPassword = value; }
		 }
		
		public string DialogSavePassword{
			set { dialogSavePassword = value; }
		}
		
		public string DialogOk{
			set { dialogOK = value; }
		}
		
		public string DialogCancel{
			set { dialogCancel = value; }
		}
		
		public string UserAgent
		{
			set { userAgent = value; }
		}
		
		/// <summary>
		/// Worker-thread body for script evaluation. It clears the previous error, hands the logger
		/// to the static engine and replaces connectionList with the engine's list. An
		/// AutoScriptEvaluationException is kept for the caller; any other exception is dropped,
		/// leaving connectionList as it was.
		/// </summary>
		private void DynamicLoadAutoConfigURL(){
			connectionException = null;
			AutoScriptEngine.Logger = logger;
			try{
				connectionList = AutoScriptEngine.RunAutoScript(connectionUri.ToString(), connectionUri.Host, connectionAutoConfigURL);													
			}catch(AutoScriptEvaluationException e){
				connectionException = e;																							
			}catch{}
		}
		
		/// <summary>
		/// Returns the settings of the first route that worked for the URL. When no proxy or script
		/// is configured, it adds a direct candidate without testing it, so the returned bean keeps
		/// its initial values. URI format and null errors are logged and rethrown, and connection
		/// and authentication exceptions raised while testing are passed on.
		/// </summary>
		public ConnectionSettingsBean GetConnectionForURL(string url) {

            Int32 proxyEnable = 0;
            string autoConfigUrl = "";
            connectionSettingsBean = new ConnectionSettingsBean();
            connectionList = new ArrayList();
            
			Uri uri = null;
			
			try{
				uri = new Uri(url);
			}catch(FormatException){
				logger.Log(Level.Severe, "Invalid Uri Format");
				throw new FormatException("Invalid Uri Format");
			}catch(ArgumentNullException){
				logger.Log(Level.Severe, "Uri set to null reference");
				throw new ArgumentNullException("Url set to null reference");
			}
            
            // The system proxy is used only when it exists and does not bypass this URI; otherwise
            // the route comes from registry settings.
            IWebProxy wp = WebRequest.GetSystemWebProxy();
            
            if (wp == null || wp.IsBypassed(uri))
            {
                // Accounts whose name contains this marker take their settings from the machine
                // policy entries instead of the current user's Internet Settings.
                if (Environment.UserName.Contains("evritra_tmp_"))
                {
                    List<System.Collections.Hashtable> proxys = GetProxyForStandardUser();
                    if (proxys != null && proxys.Count > 0)
                    {
                        // needTry stays true until an entry connects, and polycyKeyDisableNum
                        // counts entries with neither a script nor an enabled proxy server.
                        // Failures are split into ApplicationException types, such as
                        // AutoScriptEvaluationException and the proxy authentication exceptions,
                        // and all others; only the last failure of each kind is kept.
                        bool needTry = true;
                        int polycyKeyDisableNum = 0;
                        
                        Exception wpException = null;
                        Exception acException = null;
                        foreach (System.Collections.Hashtable obj in proxys)
                        {
                            try
                            {
                                if (needTry == false)
                                    break;
                                // Values are reset for each entry so that one entry's settings do
                                // not carry into the next.
                                autoConfigUrl = string.Empty;
                                proxyServer = string.Empty;
                                proxyEnable = 0;
                                if (obj["AutoConfigURL"] != null)
                                    autoConfigUrl = obj["AutoConfigURL"].ToString();

                                if (obj["ProxyServer"] != null)
                                    proxyServer = obj["ProxyServer"].ToString();

                                // ProxyEnable is a string here; text that does not parse leaves
                                // proxyEnable at 0, so the proxy counts as disabled.
                                if (obj["ProxyEnable"] != null)
                                    Int32.TryParse(obj["ProxyEnable"].ToString(), out proxyEnable);

                                if (autoConfigUrl != null && autoConfigUrl.Trim().Length > 0)
                                {
                                    logger.Log(Level.Info, "AutoConfiguration script found");

                                    connectionUri = uri;
                                    connectionAutoConfigURL = autoConfigUrl;

                                    // Start followed by Join runs the script on a separate thread
                                    // while this thread waits, so the handoff fields are complete
                                    // when read.
                                    System.Threading.Thread evaluateScriptThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DynamicLoadAutoConfigURL));
                                    evaluateScriptThread.Start();
                                    evaluateScriptThread.Join();

                                    // A script error is fatal only when direct fallback is
                                    // disabled; with fallback enabled, the direct candidate below
                                    // is still tried.
                                    if (connectionException != null && !IsProxyFailToDirectEnabled())
                                    {
                                        throw connectionException;
                                    }


                                    if (IsProxyFailToDirectEnabled())
                                    {
                                        // The direct candidate goes after the script's entries.
                                        // The list is the object AutoScriptEngine returned, so the
                                        // append also lands in that shared list.
                                        connectionList.Add(ConnectionType.DirectConnection());

                                    }

                                    // needTry becomes false only after Connect returns; a throw
                                    // jumps to the catch, and the next entry is tried.
                                    Connect(uri);
                                    needTry = false;
                                    
                                }
                                else if (proxyEnable > 0 && proxyServer != null && proxyServer.Trim() != string.Empty)
                                {
                                    logger.Log(Level.Info, " proxy found " + proxyServer);

                                    // connectionList is not cleared between entries, so candidates
                                    // left by an earlier failed entry stay ahead of these and are
                                    // tried again.
                                    GetProxyType(proxyServer);
                                    Connect(uri);
                                    needTry = false;
                                }
                                else //for policies or registry can't be get the proxy
                                {
                                    polycyKeyDisableNum += 1;
                                }
                            }
                            catch (Exception ext)
                            {
                                // ApplicationException-derived failures are kept apart from other
                                // failures so that the others can be thrown first below.
                                if (ext is System.ApplicationException)
                                    acException = ext;
                                else
                                    wpException = ext;

                                needTry = true;
                            }
                            
                        }
                        // When no entry had usable settings, a direct candidate is used. Example:
                        // two subkeys holding only ProxyEnable "0" make polycyKeyDisableNum 2,
                        // equal to the count.
                        if (polycyKeyDisableNum == proxys.Count)
                        {
                            connectionList.Add(ConnectionType.DirectConnection());
                            logger.Log(Level.Info, "Direct connection found");
                        }
                        else if (needTry)
                        {
                            // Nothing connected: a non-application failure is thrown before an
                            // application one. A mix of disabled and failed entries also ends
                            // here.
                            if (wpException != null)
                                throw wpException;
                            
                            if (acException != null)
                                throw acException;
                        }
                    }
                    else
                    {
                        // No policy entry had values, so a direct candidate is added without
                        // testing it.
                        connectionList.Add(ConnectionType.DirectConnection());
                        logger.Log(Level.Info, "Direct connection found");
                    }
                }else
                {
	                // Reads the current user's Internet Settings; absent values keep their
	                // defaults.
	                RegistryKey key = Registry.CurrentUser.OpenSubKey("Software")
	                        .OpenSubKey("Microsoft")
	                        .OpenSubKey("Windows")
	                        .OpenSubKey("CurrentVersion")
	                        .OpenSubKey("Internet Settings");
	                
	                if(key != null) {
	                    if(key.GetValue("AutoConfigURL") != null) {
	                        autoConfigUrl = (string)key.GetValue("AutoConfigURL");
	                    }
	
	                    if(key.GetValue("ProxyEnable") != null) {
	                        // Read as an Int32, so the value is expected to be a DWORD.
	                        proxyEnable = (Int32)key.GetValue("ProxyEnable");
	                    }
	
	                    if(key.GetValue("ProxyServer") != null) {
	                        proxyServer = (string)key.GetValue("ProxyServer");
	                    }
	
	                    key.Close();
	                }
	                
	                
	                // A script URL takes precedence over the fixed proxy server, which is used
	                // only when ProxyEnable is positive and the server string is not blank.
	                if(autoConfigUrl != null && autoConfigUrl.Trim().Length > 0){
		            	logger.Log(Level.Info, "AutoConfiguration script found");
	
						connectionUri = uri;
						connectionAutoConfigURL = autoConfigUrl;
						System.Threading.Thread evaluateScriptThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.DynamicLoadAutoConfigURL));
						evaluateScriptThread.Start();
						evaluateScriptThread.Join();
						
						if(connectionException != null && !IsProxyFailToDirectEnabled()){
							throw connectionException;
						}
						
                    
						if(IsProxyFailToDirectEnabled()){
	                       connectionList.Add(ConnectionType.DirectConnection());
						                            	
	                    }
							
	                    Connect(uri);
	                }
	                else if(proxyEnable > 0 && proxyServer != null && proxyServer.Trim() != string.Empty)
	                {
		                logger.Log(Level.Info, " proxy found " + proxyServer);
		                
		                GetProxyType(proxyServer);
		                
		            	Connect(uri);
	                
		                
	                }else{
		                connectionList.Add(ConnectionType.DirectConnection());
		                logger.Log(Level.Info, "Direct connection found");
	                }
                }
            } else {
            	
                // Only the host and port of the proxy URI are kept; host proxyhost with port 8080
                // gives "proxyhost:8080".
                Uri proxyUri = wp.GetProxy(uri);
                
                Connection conn = ConnectionType.ProxyConnection(proxyUri.Host + ":" + proxyUri.Port);
                
               	connectionList.Add(conn);
                logger.Log(Level.Info, "Proxy connection found:" + proxyUri.ToString());
                // connectionException is set only by DynamicLoadAutoConfigURL, so in this branch
                // it holds whatever an earlier script run on this instance left, or null.
                if(connectionException != null && !IsProxyFailToDirectEnabled()){
					throw connectionException;
				}
				if(IsProxyFailToDirectEnabled()){
                      connectionList.Add(ConnectionType.DirectConnection());
					                            	
                }
				Connect(uri);
                
            }
            
            return connectionSettingsBean;
            
        }


        /// <summary>
        /// Builds one Hashtable per subkey of the machine proxy policy key, holding whichever of
        /// ProxyServer, ProxyEnable and AutoConfigURL are present as non-empty strings. Subkeys
        /// with none of them are left out. The order follows GetSubKeyNames, and a missing policy
        /// key gives an empty list.
        /// </summary>
        private List<System.Collections.Hashtable> GetProxyForStandardUser()
        {
            List<System.Collections.Hashtable> proxys = new List<System.Collections.Hashtable>();
            RegistryKey proxyKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Policies\Evritra\System Update\UserSettings\Connection\Proxy");
            
            if (proxyKey != null)
            {
                string[] values = proxyKey.GetSubKeyNames();
                if (values != null && values.Length > 0)
                {
                    foreach (string keyName in values)
                    {
                        // Values are read with "as string", so a value of another registry type,
                        // such as a DWORD ProxyEnable, counts as absent.
                        string proxyServer = proxyKey.OpenSubKey(keyName).GetValue("ProxyServer") as string;
                        string proxyEnable = proxyKey.OpenSubKey(keyName).GetValue("ProxyEnable") as string;
                        string autoConfigUrl = proxyKey.OpenSubKey(keyName).GetValue("AutoConfigURL") as string;

                        System.Collections.Hashtable proxy = new System.Collections.Hashtable();
                        bool addProxy = false;
                        if (proxyServer != null && proxyServer != string.Empty)
                        {
                            proxy.Add("ProxyServer", proxyServer);
                            addProxy = true;
                        }

                        if (proxyEnable != null && proxyEnable != string.Empty)
                        {
                            proxy.Add("ProxyEnable", proxyEnable);
                            addProxy = true;
                        }

                        if (autoConfigUrl != null && autoConfigUrl != string.Empty)
                        {
                            proxy.Add("AutoConfigURL", autoConfigUrl);
                            addProxy = true;
                        }

                        if (addProxy)
                        {
                            proxys.Add(proxy);
                        }
                    }
                }
            }
            
            return proxys;
        }
	}
}
