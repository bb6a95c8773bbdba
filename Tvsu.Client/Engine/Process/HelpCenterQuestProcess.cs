/*
 * Runs one help-center repository search. It checks the configuration and downloads a catalog
 * descriptor, picked by machine model and OS, over HTTP or a SOCKS proxy. From the descriptor it
 * takes the catalog's location and SHA-256 checksum, reuses or downloads the catalog, and checks
 * its hash. It then validates the catalog against a schema, keeps the package entries that match
 * the OS language, and turns them into Update beans in session.UpdateResponse. Start runs this on
 * a worker thread and waits for it, while the worker records failures in gex and exFlag instead of
 * throwing them; PostProcess rethrows them. The expected checksum stays protected in memory
 * between uses, and every reader unprotects it just before comparing and protects it again
 * afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.Xml.XPath;
using System.Threading;
using System.Text;
using System.Xml.Schema;
using System.IO;
using Tvsu.ConnectionSettings;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Telrevex.Helpcenter.Quest;
using Telrevex.Util.Log;
using Tvsu.Util;
using Tvsu.Environment;
using Tvsu.Util.Log;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Tvsu.FileDownloader;
using Tvsu.Sdk.Event;
using System.Security.Cryptography;
using SocksSSLConnector;
using System.Diagnostics;
using Tvsu.Beans;
using Tvsu.Egather;
using Telrevex.Helpcenter;
using LogLevel = Telrevex.Util.Log.Level;

namespace Tvsu.Engine.Process
{
    /// <summary>
    /// Each instance serves one repository position and carries its failure state in gex and
    /// exFlag, which both the worker thread and Cancel write.
    /// </summary>
    public class HelpCenterQuestProcess : AbstractProcess
    {
        private EnvironmentManager environment = EnvironmentManager.Instance;
        private TvsuLogger tvsuLogger = TvsuLogger.Instance;

        /// <summary>
        /// GetCatalogDescriptorFileName fills these from the environment, so they hold values only
        /// after the descriptor step runs; oslanguage drives the package filter and certificates is
        /// the subject list checked on SOCKS responses.
        /// </summary>
        private string mtm;
        private string os;
        private string oslanguage;
        private string clientLevel;
        private string[] certificates;
        /// <summary>
        /// Prefix that SetUpdates joins directly to package URLs to derive file names, so it keeps
        /// its trailing backslash.
        /// </summary>
        private string sessionTemp = EnvironmentManager.GetAppDataFolder() + @"sessionSE\Repository\";
        private Telrevex.ConnectionSettings.ConnectionSettingsBean connection;
        /// <summary>
        /// Both threads stay null until Start creates them; Cancel checks for null before aborting.
        /// </summary>
        private Thread launchHCP;
        private Thread egathr;

        /// <summary>
        /// GetAndParseCatalogDescriptorFile and GetCatalogFileLocation set these; a failed
        /// descriptor parse sets the catalog URL and path back to null, and a null localCatalogFile
        /// is later reported as a missing catalog.
        /// </summary>
        private string urlOfCatalogDescritorFile;
        private string localCatalogDescritorFile;
        private string urlOfCatalogFile;
        private string localCatalogFile;
        /// <summary>
        /// Expected catalog checksum as UTF-16 bytes. It is kept protected by SUMemoryProtecter
        /// between uses, so code must unprotect it before reading crcOfCatalogFile.
        /// </summary>
        private byte[] crcByteOfCatalogFile = new byte[] { };
        /// <summary>
        /// Descriptors keyed by their package position in the catalog; because this is a
        /// SortedList, GetByIndex in SetUpdates returns them in ascending position even when
        /// filtered packages leave gaps in the keys.
        /// </summary>
        private SortedList descriptors;
        /// <summary>
        /// Built by SetUpdates with one slot per descriptor, in the same order.
        /// </summary>
        private Update[] updates;

        // Egather
        Tvsu.Egather.EgatherParser parser;
        /// <summary>
        /// First meaningful failure of the run; PostProcess throws it when exFlag is set.
        /// </summary>
        System.Exception gex = null;
        bool exFlag = false;

        public string crcOfCatalogFile
        {
            // Decodes the bytes as UTF-16 and trims trailing '\0' characters, so zero bytes at the
            // end of the buffer never reach the hash comparison.
            get { return System.Text.Encoding.Unicode.GetString(crcByteOfCatalogFile).TrimEnd('\0'); }
            set
            {
                if (value != null)
                {
                    crcByteOfCatalogFile = System.Text.Encoding.Unicode.GetBytes(value);
                }
                else
                {
                    // Null clears the stored checksum; GetCatalogFileLocation does this when it
                    // can't parse the descriptor.
                    crcByteOfCatalogFile = null;
                }
            }
        }

        private readonly string ProcessName = "HelpCenterQuestProcess";
        private int percentage = 0;

        private readonly string GROUPPROCESSNAME = "HelpCenterGroup";
        private const string SCHEMACATALOG = "CatalogSchema.xsd";
        /// <summary>
        /// Prefix of the label passed to the progress delegate in PreProcess.
        /// </summary>
        private readonly string EVRITRA_HELP_CENTER = "Evritra Help Center";

        /// <summary>
        /// -1 means no position was supplied; these values are used only in the progress label.
        /// </summary>
        private int indexRep = -1;
        private int totalReps = -1;

        /// <summary>
        /// Called once in PreProcess with the label naming the repository being searched.
        /// </summary>
        private Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfolderDelegate;

        public HelpCenterQuestProcess() { }

        // HelpCenterQuestProcess-new-Delegate
        public HelpCenterQuestProcess(int nIndex, int nTotal, Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate sfDelegate)
        {
            // With nIndex 4 and nTotal 11, PreProcess reports the position as "(4 of 11)".
            indexRep = nIndex;
            totalReps = nTotal;
            sfolderDelegate = sfDelegate;
        }

        /// <summary>
        /// The checks run in order and each throws its own exception type, so the caller can tell
        /// which setting blocked the search: vendor, then the ContactQuest flag (an exact,
        /// case-sensitive "YES"), then the selection server URL, then the package server URL.
        /// </summary>
        public override void PreProcess()
        {
            // Ref Delegate - inform caller of repository currently being searched, and overall progress; eg. "Evritra Help Center (4 of 11)"
            sfolderDelegate(string.Format("{0} ({1} of {2})", EVRITRA_HELP_CENTER, indexRep, totalReps));

            if (string.CompareOrdinal(environment.Vendor, "UNDEFINED") == 0) // #553 and #528
            {
                throw new HelpCenterServiceDisableException("Quest is denied for non-Evritra systems.");
            }

            if (!environment.ContactQuest.Equals("YES"))
            {
                throw new HelpCenterServiceDisableException("Quest has been disabled. ContactQuest is not set to YES");
            }

            // Throw an exception in case environment.SelectionServer is not valid.
            try
            {
                // IndexOf > 0 demands a scheme before "://": "host/path" has none and "://host"
                // has it at index 0, so both are rejected. The Uri is built only so a malformed
                // value throws, and is then discarded.
                if (environment.SelectionServer.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    Uri serverUri = new Uri(environment.SelectionServer + @"/");
                }
                else
                {
                    // Sending the missing-scheme case through UriFormatException lets one catch
                    // map both failures to the same server exception.
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new HelpCenterInvalidServerException();
            }

            // Throw an exception in case environment.HTTPSPackageServerName is not valid.
            try
            {
                // The same test applied to the package server, which SetUpdates later uses as the
                // base for package URLs.
                if (environment.HTTPSPackageServerName.IndexOf(Uri.SchemeDelimiter) > 0)
                {
                    Uri serverUri = new Uri(environment.HTTPSPackageServerName + @"/");
                }
                else
                {
                    throw new UriFormatException();
                }
            }
            catch (UriFormatException)
            {
                throw new PackageContentServerProtocolException();
            }
        }

        /// <summary>
        /// The egather thread runs on its own and is never joined. Start blocks by polling every
        /// 300 ms until the catalog thread ends or is aborted, so a caller sees Start return only
        /// after the catalog work is over. Exceptions on either thread never reach the caller
        /// directly.
        /// </summary>
        public override void Start()
        {
            // Start the egather thread.
            egathr = new Thread(new ThreadStart(this.LaunchEgather));
            egathr.Start();

            launchHCP = new Thread(new ThreadStart(this.LaunchHelpCenterProcess));

            // #906 Assign the culture information on the empty thread. Else, it will apply
            // the culture information from the last finished thread, which is dirty.
            launchHCP.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            launchHCP.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

            launchHCP.Start();

            // Polling instead of Join leaves launchHCP visible to Cancel, which may abort it from
            // another thread while this loop waits.
            while (launchHCP.IsAlive)
            {
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Cancel aborts both threads, then overwrites gex with UserCancelException, so PostProcess
        /// reports the cancellation instead of any error recorded before it.
        /// </summary>
        public override void Cancel()
        {
            tvsuLogger.Info("Begin threads aborting, because of a cancel command at HelpCenterQuestProcess");
            if (launchHCP != null)
            {
                launchHCP.Abort();
            }

            if (egathr != null)
            {
                egathr.Abort();
            }

            tvsuLogger.Info("Threads aborted, because of a cancel command at HelpCenterQuestProcess");
            gex = new UserCancelException();
            exFlag = true;
        }

        /// <summary>
        /// A failure recorded during Start surfaces here; only a clean run moves the session to
        /// CANDIDATE.
        /// </summary>
        public override void PostProcess()
        {
            if (exFlag)
            {
                throw gex;
            }

            session.SessionState = Session.State.CANDIDATE;
        }

        /// <summary>
        /// Builds a new event on every read; Percentage stays 0 until GetDescriptors finishes
        /// parsing a non-empty catalog and sets it to 100, with no steps in between.
        /// </summary>
        public override IEvent progress
        {
            get
            {
                CommonProcessEvent evt = new CommonProcessEvent();
                evt.Progress = Percentage;
                evt.ProcessName = this.processName;
                evt.GroupProcessName = this.GROUPPROCESSNAME;
                return evt;
            }
        }

        private int Percentage
        {
            get { return percentage; }
            set { percentage = value; }
        }

        public override string processName
        {
            get { return ProcessName; }
        }

        public override string GroupProcessName
        {
            get { return GROUPPROCESSNAME; }
        }

        /// <summary>
        /// Runs the catalog steps in order: descriptor, catalog download, schema check, package
        /// parse, publish. A step that fails stores a specific exception in gex and throws a
        /// generic one only to leave the try. The outer catch then keeps that specific error,
        /// except when the network is gone or a proxy failed.
        /// </summary>
        private void LaunchHelpCenterProcess()
        {
            try
            {
                tvsuLogger.Logger.Log(LogLevel.TELREVEX_INFO, "Launching HelpCenter");

                // Only in service mode is the current step pushed to the environment for
                // reporting.
                if (EnvironmentManager.BEServiceMode)
                    EnvironmentManager.Instance.SearchStepReportToEService = "Downloading catalog file";

                GetAndParseCatalogDescriptorFile();

                DownloadCatalogFile();

                // DownloadCatalogFile either returns true or throws, so this guard catches a path
                // that is null or missing on disk even though the earlier steps did not throw.
                if (localCatalogFile == null || File.Exists(localCatalogFile) == false)
                {
                    exFlag = true;

                    if (localCatalogFile == null)
                    {
                        tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "localCatalogFile is null");
                    }
                    else
                    {
                        tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "localCatalogFile doesn't exist");
                    }

                    // An existing CatalogNotFoundException, which carries the downloader's
                    // message, is kept; any other recorded error is replaced.
                    if (gex == null || !(gex is CatalogNotFoundException))
                    {
                        gex = new CatalogNotFoundException("localCatalogFile doesn't exist");
                    }

                    // The message of this exception is only logged; gex holds what PostProcess
                    // reports.
                    throw new Exception("Failed to download Catalog file.");
                }

                try
                {
                    // 1.- Need to validate the Catalog File against Catalog Schema
                    string catalogSchema = SCHEMACATALOG;
                    // The schema is read from the install directory; a false result turns into the
                    // CatalogErrorException below.
                    bool ifValidated = PackageProcessor.ValidateDescriptor(localCatalogFile, EnvironmentManager.InstallDirectory + catalogSchema);
                    if (ifValidated == false)
                    {
                        throw new Exception("Error validating the catalog with local file = " + localCatalogFile);
                    }

                    // 2.- then Parse the descriptors
                    GetDescriptors(oslanguage);
                }
                catch (Exception e)
                {
                    // Schema failures and parse failures look the same to the caller, including
                    // the CatalogErrorException GetDescriptors throws for elements out of order:
                    // each becomes a CatalogErrorException with no message.
                    tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "Parse catalog file error: ", e);
                    exFlag = true;
                    gex = new CatalogErrorException();
                    throw new Exception("Parse catalog descritor file failed!");
                }

                // The list is replaced before publishing, so a catalog with no matching packages
                // leaves an empty list rather than results from an earlier run.
                session.UpdateResponse = new ArrayList();
                if (descriptors != null)
                {
                    if (descriptors.Count > 0)
                    {
                        SetUpdates(descriptors);
                        // Skips publishing when any earlier step set the flag, even one that did
                        // not throw.
                        if (exFlag == false)
                        {
                            foreach (Update u in updates)
                            {
                                session.UpdateResponse.Add(u);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Order of precedence: no network overrides everything with UnknownException.
                // Proxy failures keep the original exception and mark the repository as failed.
                // Any other exception becomes a DownloadException, but only when no specific error
                // was stored before.
                tvsuLogger.Severe("An error ocurred while contacting the help center", e);

                // Check if user lost network connectivity. 
                // If so, set exit message accordingly. 
                if (!Tools.IsNetworkAvailable())
                {
                    tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "Seems it is disconnected from network.");
                    exFlag = true;
                    // network unavailable exception.
                    gex = new UnknownException(e.Message);
                }
                else if ((e is ProxyAuthenticationException) ||
                    (e is ProxyAuthenticationCanceledException) ||
                    (e is ProxyConnectionException))
                {
                    // The check means the failed-repository entry is added only once, however many
                    // runs fail through the proxy.
                    if (!EnvironmentUtilities.FailedRepository.ContainsKey("SUPPORTCENTER"))
                    {
                        EnvironmentUtilities.FailedRepository.Add("SUPPORTCENTER", "SUPPORTCENTER");
                    }
                    exFlag = true;
                    gex = e;
                }
                else if (gex == null)
                {
                    exFlag = true;
                    // other errors.
                    gex = new DownloadException(e.Message);
                }
            }
        }

        /// <summary>
        /// Loads the egather parser on its own thread. A failure here is only logged and sets
        /// neither gex nor exFlag, so it never changes the catalog result.
        /// </summary>
        private void LaunchEgather()
        {
            tvsuLogger.Logger.Log(LogLevel.TELREVEX_INFO, "Launching Egather");

            try
            {
                // HelpCenterQuestProcess-new
                parser = EgatherManager.Egather;
            }
            catch (Exception ex)
            {
                tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "HelpCenterQuestProcess: Launching Egather in LaunchEgather, ex:" + ex.Message);
            }
        }

        /// <summary>
        /// Builds the descriptor URL from SelectionServer, chooses HTTP or SOCKS from the
        /// connection settings for that URL, and passes the response stream to
        /// GetCatalogFileLocation. A WebException is logged and recorded but not rethrown; other
        /// exceptions propagate to LaunchHelpCenterProcess.
        /// </summary>
        private void GetAndParseCatalogDescriptorFile()
        {
            string strCatalogDescriptorFileName = GetCatalogDescriptorFileName();
            Uri catalogURI = new Uri(environment.SelectionServer + @"/" + strCatalogDescriptorFileName);
            urlOfCatalogDescritorFile = catalogURI.ToString();
            localCatalogDescritorFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\" + strCatalogDescriptorFileName);

            HttpWebRequest httpWebRequest = null;
            HttpWebResponse response = null;
            bool isSocksProxy = false;
            System.IO.Stream responseStream = null;

            try
            {
                httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(urlOfCatalogDescritorFile);

                // Settings are looked up per URL, so the descriptor may use a different proxy from
                // other requests.
                Tvsu.ConnectionSettings.ConnectionSettings connection = new Tvsu.ConnectionSettings.ConnectionSettings();
                ConnectionSettingsBean connBean = connection.GetConnectionForURL(urlOfCatalogDescritorFile);
                System.Net.WebProxy webProxy = GetProxy(connBean);
                // GetProxy returns null for DIRECT, so a non-null proxy whose type is not
                // HTTP_PROXY is treated as SOCKS and fetched through the SOCKS connector.
                if (webProxy != null)
                {
                    if (
                        (connBean.ConnectionType == Telrevex.ConnectionSettings.CONNECTION_TYPE.HTTP_PROXY)
                      ||
                        (connBean.ConnectionType == Telrevex.ConnectionSettings.CONNECTION_TYPE.DIRECT)
                    )
                    {
                        httpWebRequest.Proxy = webProxy;
                    }
                    else
                    {
                        isSocksProxy = true;
                    }
                }
                else
                {
                    // The empty proxy sends the request directly instead of through any default
                    // proxy.
                    httpWebRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
                }

                if (!isSocksProxy)
                {
                    httpWebRequest.AllowAutoRedirect = true;
                    httpWebRequest.Method = "GET";
                    // The user agent comes from the environment; the SOCKS path sends its own
                    // fixed header instead.
                    httpWebRequest.UserAgent = environment.HTTPCustomHeader;
                    response = (HttpWebResponse)httpWebRequest.GetResponse();

                    if (response != null)
                    {
                        responseStream = response.GetResponseStream();
                    }
                    else
                    {
                        throw new Exception("The HttpWebResponse for catalog descriptor file is null.");
                    }
                }
                else
                {
                    responseStream = GetResponseStreamBySockProxy(urlOfCatalogDescritorFile, connBean, httpWebRequest);
                }

                try
                {
                    // A null stream skips parsing and leaves the catalog paths unset, which the
                    // checks after DownloadCatalogFile then meet.
                    if (responseStream != null && !GetCatalogFileLocation(responseStream))
                    {
                        exFlag = true;
                        tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "failed to GetCatalogFileLocation");
                        gex = new CatalogDescNotFoundException("Parse catalog descritor file failed!");
                        throw new Exception("Parse catalog descritor file failed!");
                    }
                }
                catch (XmlException)
                {
                    exFlag = true;
                    tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "failed to GetCatalogFileLocation");
                    gex = new CatalogDescEmptyException("catalog descritor file exists but is empty!");
                    throw new Exception("Parse catalog descritor file failed!");
                }
            }
            catch (WebException webEx)
            {
                tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "Failed to get catalog descriptor file:" + webEx.Message);
                exFlag = true;

                // A web failure counts as a network loss only when the machine reports no network;
                // otherwise the descriptor is treated as not found on the server.
                if (!Tools.IsNetworkAvailable())
                {
                    tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "Seems it is disconnected from network.");
                    gex = new UnknownException(webEx.Message);
                }
                else
                {
                    tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "failed to download catalog descriptor file");

                    gex = new CatalogDescNotFoundException(webEx.Message);
                }
            }
            finally
            {
                // Runs on every path, including exceptions that are not caught here, so the
                // connection is always released.
                if (response != null)
                {
                    response.Close();
                }

                if (responseStream != null)
                {
                    responseStream.Close();
                }

                responseStream = null;
            }
        }

        private Stream GetResponseStreamBySockProxy(string serverPath, ConnectionSettingsBean bean, HttpWebRequest httpRequest)
        {
            Telrevex.ConnectionSettings.ConnectionSettingsBean connBean = bean;

            SocksSSLConnector.SocksConnector connector = new SocksSSLConnector.SocksConnector();
            connector.url = serverPath;
            connector.Method("GET");
            string sockvalue = String.Format("socks={0}:{1}", connBean.HostAddress, connBean.HostPort);
            connector.ProxyName(sockvalue);
            Uri uri = new Uri(serverPath);
            connector.ServerName(uri.Host);
            connector.ObjectName(uri.AbsolutePath);
            connector.BlockSize(4096);

            string headers = "User-Agent: TVSUWeb/1\n\r";
            connector.AddRequestHeaders(headers);

            connector.Certificates(certificates);
            connector.SocksWebConnect();
            if (connector.SocksWebRequest() && !CertificateValidation(connector.SubjectInfo))
            {
                // Handles are closed before throwing so that a refused certificate doesn't leave
                // the connection open.
                connector.CloseInternetHandles();
                throw new CertificateValidationException("Invalidate Certificates recieved from the server");
            }

            Stream stream = new MemoryStream();
            connector.SocksWebResponseToStream(stream);

            connector.CloseInternetHandles();

            stream.Position = 0;
            return stream;
        }

        //This method is used to validate the certificates used to look for info to the E-Gather of the system Its an IMP security feature
        private bool CertificateValidation(string certificate)
        {
            try
            {
                foreach (string s in certificates)
                {
                    if (CertificateValidator.SubjectBelongsTo(certificate, s))
                        return true;
                }
            }
            catch
            {
                Console.WriteLine("Exception in the CertificateValidator class");
            }

            return false;
        }

        //Gets the connection Proxy accepted by proxy or direct
        private WebProxy GetProxy(ConnectionSettingsBean connBean)
        {
            WebProxy proxy = null;
            NetworkCredential credential = null;

            if (connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
            {
                return null;
            }
            //Check if connection type is proxy then acquire the individual proxy server details
            if (connBean.HostAddress != null)
            {
                if (connBean.HostPort != 0)
                {
                    proxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
                }
                else
                {
                    proxy = new WebProxy(connBean.HostAddress);
                }

                if (connBean.NeedsAuthentication)
                {
                    if (connBean.User != null)
                    {
                        if (connBean.Password != null)
                        {
                            credential = connBean.NetworkCredential(connBean.User, connBean.Password);
                        }
                        else
                        {
                            credential = connBean.NetworkCredential(connBean.User, "");
                        }

                        proxy.Credentials = credential;
                    }
                    else
                    {
                        throw new ConnectException("Authentication required but not User was provided");
                    }
                }
            }
            else
            {
                throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
            }


            return proxy;
        }

        /// <summary>
        /// Reuses the local catalog when its SHA-256 matches the descriptor's checksum. Otherwise
        /// it downloads the catalog and checks the hash again. It returns true or throws, and
        /// re-protects the checksum on every branch before leaving.
        /// </summary>
        private bool DownloadCatalogFile()
        {
            // 1.- check if the required Catalog File is in the Repository with the same CRC
            if (File.Exists(localCatalogFile))
            {
                // Unprotect crc before reading.
                SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

                // The compare ignores case, so the hex digests "AB12" and "ab12" count as equal.
                if (string.Compare(CrcGenerator.GetSHA256Hash(localCatalogFile), crcOfCatalogFile, true) == 0)
                {
                    // Protect crc after use.
                    SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

                    return true;
                }
                else
                {
                    // Protect crc after use.
                    SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                }
            }

            // 2.- if we did not get it from the Repository, then get it from Server

            FileToDownloadBean fileBean = new FileToDownloadBean();
            fileBean.ServerPath = urlOfCatalogFile;
            fileBean.LocalPath = localCatalogFile;

            GeneralDownloader gd = new GeneralDownloader();
            // Checks both the return value and the bean status; either one failing stores the
            // downloader's message in a CatalogNotFoundException.
            if (gd.Download(fileBean) == false || fileBean.Status == DownloadStatus.FAIL)
            {
                exFlag = true;
                tvsuLogger.Logger.Log(LogLevel.TELREVEX_SEVERE, "failed to download catalog file, fileBean.Status:" + EnumName.Of(fileBean.Status));

                gex = new CatalogNotFoundException(gd.ExceptionMessage);
                throw new Exception(gd.ExceptionMessage);
            }

            // Unprotect crc before reading.
            SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

            if (string.Compare(CrcGenerator.GetSHA256Hash(localCatalogFile), crcOfCatalogFile, true) == 0)
            {
                // Protect crc after use.
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

                return true;
            }
            else
            {
                // Protect crc after use.
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

                // The downloaded file stays on disk; a later run hashes it again and downloads
                // again when it still doesn't match.
                exFlag = true;
                gex = new CatalogErrorException("CRC Match Failed");
                throw new Exception("The downloaded Catalog file did not pass checksum validation.");
            }
        }

        /// <summary>
        /// Maps the OS to a short token, with "Undefined" for any OS not listed. As a side effect
        /// it caches model, language, client level and domains, which later steps need, so it must
        /// run first. The file name uses the trimmed model when the raw value has exactly 5
        /// characters and its first 4 characters otherwise: "20XYZ" on Windows 10 gives
        /// "20XYZ_Win10_DESC.xml", and "20XY123" gives "20XY_Win10_DESC.xml". A model shorter than
        /// 4 characters makes Substring throw.
        /// </summary>
        private string GetCatalogDescriptorFileName()
        {
            string operatingSystems = null;
            switch (environment.QOS)
            {
                case "Windows XP":
                    operatingSystems = "WinXP";
                    break;

                case "Windows Vista":
                    operatingSystems = "WinVista";
                    break;

                case "Windows 7":
                    operatingSystems = "Win7";
                    break;

                case "Windows 8":
                    operatingSystems = "Win8";
                    break;

                case "Windows 10":
                    operatingSystems = "Win10";
                    break;
                case "Windows 11":
                    operatingSystems = "Win11";
                    break;
                default:
                    operatingSystems = "Undefined";
                    break;
            }

            mtm = environment.MTM;
            oslanguage = environment.QOSLang;
            clientLevel = environment.ClientLevel;
            certificates = environment.Domains;

            if (mtm.Length == 5)
            {
                return string.Format("{0}_{1}_DESC.xml", mtm.Trim(), operatingSystems);
            }
            else
            {
                return string.Format("{0}_{1}_DESC.xml", mtm.Trim().Substring(0, 4), operatingSystems);
            }
        }

        private bool GetCatalogFileLocation(System.IO.Stream catalogDescritorFile)
        {
            try
            {
                string fileLocation = null;
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Prohibit;
                XmlReader objReader = XmlReader.Create(catalogDescritorFile, settings);
                while (objReader.Read())
                {
                    if (objReader.Name == "location")
                    {
                        fileLocation = objReader.ReadString().Trim();
                    }

                    if (objReader.Name == "checksum")
                    {
                        crcOfCatalogFile = objReader.ReadString().Trim();

                        // Protect crc.
                        SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
                    }
                }

                if (fileLocation == null)
                {
                    return false;
                }

                // Any "://" counts here, at whatever index; this is looser than the test in
                // PreProcess.
                if (fileLocation.IndexOf(Uri.SchemeDelimiter) > -1)
                {
                    Uri uriCatalogLocation = new Uri(fileLocation);
                    if (uriCatalogLocation.Scheme == Uri.UriSchemeFile)
                    {
                        string path = fileLocation.Substring("file://".Length).TrimStart('/');
                        string fileName = System.IO.Path.GetFileName(path.Replace("/", @"\"));
                        urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + @"/"), path).ToString();
                        localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\" + fileName);
                    }
                    else
                    {
                        urlOfCatalogFile = fileLocation;
                        localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\" + Path.GetFileName(fileLocation));
                    }
                }
                else
                {
                    // A leading slash would resolve to the host root and drop the server's path,
                    // so it is removed first.
                    if (fileLocation.StartsWith("/"))
                    {
                        fileLocation = fileLocation.TrimStart(new char[] { '/' });
                    }

                    urlOfCatalogFile = new Uri(new Uri(environment.SelectionServer + @"/"), fileLocation).ToString();
                    localCatalogFile = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\" + Path.GetFileName(fileLocation));
                }

                tvsuLogger.Info(string.Format("Catalog file server path = {0}, local path = {1}, CRC = {2}",
                    urlOfCatalogFile, localCatalogFile, crcOfCatalogFile));

                return true;
            }
            catch (Exception e)
            {
                if (e is XmlException)
                {
                    // XmlException goes back to GetAndParseCatalogDescriptorFile, which reports it
                    // as an empty descriptor.
                    throw e;
                }

                // Clearing the state makes the false result also mean that no catalog location is
                // known.
                localCatalogFile = null;
                urlOfCatalogFile = null;
                crcOfCatalogFile = null;

                tvsuLogger.Severe("Failed to parse the Catalog Descriptor file.", e);
                return false;
            }
        }

        /// <summary>
        /// Hashes the opened stream again before parsing, so a file changed since download is
        /// rejected. The package count comes from the first attribute of the document's first
        /// child, and a count of 0 returns with no descriptors. Packages are read as the children
        /// of that node's next sibling, each holding location, category, oslangs and checksum in
        /// that order; any other order throws CatalogErrorException. A Signature element ends the
        /// list.
        /// </summary>
        private void GetDescriptors(string osLang)
        {
            descriptors = new SortedList();
            if (File.Exists(localCatalogFile) == false)
            {
                throw new Exception("Failed to download Catalog file.");
            }
            FileStream fs = new FileStream(localCatalogFile, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Unprotect crc before reading.
            SUMemoryProtecter.UnProtect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);
            if (string.Compare(CrcGenerator.GetSHA256Hash(fs), crcOfCatalogFile, true) != 0)
            {
                // Protect crc before use.
                SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

                if (fs != null)
                {
                    fs.Close();
                }
                throw new Exception("Failed to download Catalog file.");
            }

            // Protect crc.
            SUMemoryProtecter.Protect(ref crcByteOfCatalogFile, MemoryProtectionScope.SameProcess);

            // Hashing moved the stream to its end, so it is rewound before the XML load.
            fs.Position = 0;
            try
            {
                XPathDocument doc = new XPathDocument(fs);
                fs.Close();

                XPathNavigator nv = doc.CreateNavigator();
                nv.MoveToFirstChild(); //catalog

                XPathNavigator nvClone = nv.Clone();
                nvClone.MoveToFirstAttribute();
                Int32 no = Int32.Parse(nvClone.Value);
                tvsuLogger.Logger.Log(LogLevel.TELREVEX_INFO, "Package count: " + no.ToString());

                if (no == 0)
                {
                    // The stream was already closed after loading, and Percentage stays 0 on this
                    // path.
                    return;
                }

                nv.MoveToNext();  //packages items

                nv.MoveToFirstChild(); //the first package element

                int i = -1;
                descriptors.Clear();
                do
                {
                    // i is incremented before any filtering, so keys keep catalog positions: with
                    // three packages and the second filtered out, the keys are 0 and 2.
                    i++;
                    XPathNavigator nvTemp = nv.Clone(); //the first package element
                    Descriptor descriptor = new Descriptor();

                    if (nvTemp.Name == "Signature")
                    {
                        break;
                    }
                    nvTemp.MoveToFirstChild(); //Url element

                    if (nvTemp.Name != "location")
                    {
                        throw new CatalogErrorException();
                    }
                    descriptor.Url = nvTemp.Value.Trim();

                    // Adding the HTTP to HTTPS logic at the package level

                    if (descriptor.Url.ToLower().StartsWith("http") && !descriptor.Url.ToLower().StartsWith("https"))
                    {
                        descriptor.Url = "https" + descriptor.Url.Substring(descriptor.Url.ToLower().IndexOf("http") + 4);
                    }

                    nvTemp.MoveToNext(); //file name element
                    if (nvTemp.Name != "category")
                    {
                        throw new CatalogErrorException();
                    }

                    nvTemp.MoveToNext(); //oslangid element
                    if (nvTemp.Name != "oslangs")
                    {
                        throw new CatalogErrorException();
                    }

                    // check the os language
                    if (nvTemp.HasChildren)
                    {
                        bool foundLanguage = false;
                        if (nvTemp.MoveToFirstChild())
                        {
                            do
                            {
                                // Names are compared ignoring case, and a catalog entry "JA" also
                                // matches the OS language code "JP".
                                if (string.Compare(nvTemp.Value.Trim(), osLang, true) == 0 ||
                                   (nvTemp.Value.Trim().ToUpper() == "JA" && osLang.ToUpper() == "JP"))
                                {
                                    foundLanguage = true;
                                    // Returning to oslangs is needed so the next MoveToNext
                                    // reaches checksum.
                                    nvTemp.MoveToParent();
                                    break;
                                }
                            } while (nvTemp.MoveToNext());
                        }

                        if (!foundLanguage)
                        {
                            // In a do-while, continue jumps to nv.MoveToNext(), so the filtered
                            // package is skipped without being added.
                            continue;
                        }
                    }

                    nvTemp.MoveToNext(); //checksum element
                    if (nvTemp.Name != "checksum")
                    {
                        throw new CatalogErrorException();
                    }
                    descriptor.SHA256 = nvTemp.Value.Trim();

                    // add fake data for "type" and "fileName".
                    descriptor.FileName = "PlaceHolder";
                    descriptor.FileDescription = "PlaceHolder";
                    descriptor.Version = "1.0.0.0";
                    descriptor.ReleaseDate = "2011-1-1";
                    descriptor.Size = 4096;
                    descriptor.Mode = "ASCII";

                    // Duplicate keys cannot occur, because i grows by one for every package
                    // visited.
                    descriptors.Add(i, descriptor);

                } while (nv.MoveToNext());//Move to the next package element	
            }
            catch (System.Exception ex)
            {
                // Closes the stream if the failure happened before it was closed after loading,
                // then rethrows so LaunchHelpCenterProcess records a CatalogErrorException.
                if (fs != null)
                {
                    fs.Close();
                }
                throw ex;
            }

            Percentage = 100;
            tvsuLogger.Logger.Log(LogLevel.TELREVEX_INFO, "Finish Processing the catalog file.");
        }

        //Setting all the available updates accordingly
        private void SetUpdates(SortedList list)
        {
            updates = new Tvsu.Beans.Update[list.Count];

            string repositoryLocation = environment.HTTPSPackageServerName;
            string localPath = string.Empty;
            string serverPath = string.Empty;

            for (int i = 0; i < list.Count; i++)
            {
                Tvsu.Beans.Update bean = new Tvsu.Beans.Update(Tvsu.Beans.RepositoryTypes.SUPPORTCENTER);
                Descriptor descriptor = (Descriptor)list.GetByIndex(i);

                try
                {
                    if (descriptor.Url.IndexOf(Uri.SchemeDelimiter) > -1)
                    {
                        Uri uriProgramLocation = new Uri(descriptor.Url);
                        if (uriProgramLocation.Scheme == Uri.UriSchemeFile)
                        {
                            string filePath = sessionTemp + descriptor.Url.Substring("file://".Length).TrimStart('/').Replace("/", @"\");
                            bean.FileName = Path.GetFileName(filePath);

                            serverPath = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
                            // Any "_2_.xml" is removed; a name without it, such as "P1.xml", keeps
                            // its extension in the folder name.
                            serverPath = serverPath.Replace("_2_.xml", "");
                            serverPath = Tvsu.Environment.EnvironmentManager.GetAppDataFolder() + @"sessionSE\Repository\" + serverPath + @"\";
                            // Collapses any doubled backslash produced by joining the app-data
                            // folder and the fixed subpath.
                            serverPath = serverPath.Replace(@"\\", @"\");

                            bean.LocalPath = serverPath;

                            string serverURL = new Uri(new Uri(repositoryLocation + @"/"), descriptor.Url.Substring("file://".Length).TrimStart('/')).ToString();
                            bean.ServerURL = serverURL.Substring(0, (serverURL.LastIndexOf(@"/") + 1));
                        }
                        else
                        {
                            string filePath = sessionTemp + uriProgramLocation.AbsolutePath.Replace("/", @"\");
                            bean.FileName = Path.GetFileName(filePath);

                            serverPath = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
                            serverPath = serverPath.Replace("_2_.xml", "");
                            serverPath = Tvsu.Environment.EnvironmentManager.GetAppDataFolder() + @"sessionSE\Repository\" + serverPath + @"\";
                            serverPath = serverPath.Replace(@"\\", @"\");

                            bean.LocalPath = serverPath;

                            //@"http://somewhere/directory/file.txt"
                            //             Server   AbsPath      ServerPath
                            //               ||     ||           ||
                            bean.ServerURL = uriProgramLocation.ToString().Substring(0, (uriProgramLocation.ToString().LastIndexOf(@"/") + 1));
                        }
                    }
                    else
                    {
                        if (descriptor.Url.StartsWith("/"))
                        {
                            descriptor.Url = descriptor.Url.TrimStart(new char[] { '/' });
                        }

                        //Capture the full path
                        string filePath = sessionTemp + descriptor.Url.Replace("/", @"\");
                        //Getting the file name
                        bean.FileName = Path.GetFileName(filePath);
                        //Getting the file directory path
                        bean.LocalPath = filePath.Substring(0, (filePath.LastIndexOf(@"\") + 1));

                        serverPath = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
                        serverPath = serverPath.Replace("_2_.xml", "");
                        serverPath = Tvsu.Environment.EnvironmentManager.GetAppDataFolder() + @"sessionSE\Repository\" + serverPath + @"\";
                        serverPath = serverPath.Replace(@"\\", @"\");

                        bean.LocalPath = serverPath;

                        //Getting the serve r URL as serveraddress+ relative path
                        Uri uri = new Uri(new Uri(repositoryLocation + @"/"), descriptor.Url.Substring(0, (descriptor.Url.LastIndexOf(@"/") + 1)));
                        bean.ServerURL = uri.ToString();
                    }
                }
                catch (Exception)//Incompleted Catalog.
                {
                    //Set the bean with the invalid fields.
                    bean.FileName = "NonExist.foo";
                    bean.LocalPath = sessionTemp + "NonExist" + @"\";
                    bean.ServerURL = repositoryLocation + @"/";
                }
                //Setting XML file size and relevant parameters 
                bean.XMLFileSize = descriptor.Size;
                bean.RepositoryLocation = repositoryLocation;
                bean.XMLSHA256 = descriptor.SHA256;

                // i is the position in the sorted list, not the descriptor's catalog key, so the
                // array has no gaps.
                updates[i] = bean;

                tvsuLogger.Info(i + ".- " + updates[i].FileName + "Path: " + updates[i].LocalPath);
            }
        }

    }

    /// <summary>
    /// Thrown by PreProcess when the vendor is undefined or ContactQuest is not "YES"; each of the
    /// three constructors only forwards to Exception.
    /// </summary>
    public class HelpCenterServiceDisableException : Exception
    {
        public HelpCenterServiceDisableException()
            : base()
        {
        }

        public HelpCenterServiceDisableException(string msg)
            : base(msg)
        {
        }

        public HelpCenterServiceDisableException(string msg, Exception inner)
            : base(msg, inner)
        {
        }
    }
}
