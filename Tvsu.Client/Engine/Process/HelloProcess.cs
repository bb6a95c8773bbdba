/*
 * Runs the client's start-up Hello step. It fetches a help file if it is absent, then downloads an
 * XML level descriptor named after the client level and reads from it a file list, property
 * overrides and the restart and admin flags. It downloads those files and writes the properties
 * into the EnvironmentManager singleton through reflection. It then reads OS and machine data from
 * the eGather minimal parser, maps OS and UI language through an embedded MappingInterface.xml,
 * and stores the Quest, MTM, serial and NLS values back on EnvironmentManager. Start drives every
 * step in order; ParseUDF must run before DownloadFiles and UpdateProperties because it fills the
 * fileList and propertiesHashTable fields they read. Progress counts milestones out of 13, and
 * cancelling only raises a flag that Start checks between steps.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Tvsu.Environment;
using Tvsu.Sdk.Event;
using Tvsu.Util.Log;
using Telrevex.Util.Log;
using Telrevex.Mapping;
using Telrevex.XmlPackageProcessor;
using Tvsu.Egather;
 using Telrevex.FileDownloader;
using Telrevex.ConnectionSettings;
using Tvsu.ConnectionSettings;
using Tvsu.FileDownloader;
using System.Linq;
using System.Runtime.InteropServices;

namespace Tvsu.Engine.Process
{
	/// <summary>
	/// This Hello Process will be in charge of:
	///		- Download the UDF and send LPS process to download the files defined there
	///		- Call eGather and set QuestOS, QuestLang and MTM values 
	/// </summary>
	public class HelloProcess : AbstractProcess
	{
		#region constants
		private const string PROCESS_NAME = "HelloProcess";
		private const string GROUP_PROCESS_NAME = "HelloGroup";
		/// <summary>
		/// XPath locations inside the level descriptor; for File and Property the child elements
		/// are later read by position, see ParseUDF.
		/// </summary>
		private const string UDF_DESCRIPTION_PATH = "/LevelDescriptor/Description";
		private const string UDF_CURRENT_VERSION_PATH = "/LevelDescriptor/CurrentVersion";
		private const string UDF_NEW_VERSION_PATH = "/LevelDescriptor/NewVersion";
		private const string UDF_FILE_PATH = "/LevelDescriptor/File";
		private const string UDF_PROPERTY_PATH = "/LevelDescriptor/Properties/Property";
		private const string UDF_RESTART_PATH = "/LevelDescriptor/Restart";
		private const string UDF_EXECUTE_AS_ADMIN = "/LevelDescriptor/ExecuteAsAdministrator";
		private const string YES = "YES"; //Used for the Restart and XA elements
		/// <summary>
		/// Registry key and value under HKEY_CURRENT_USER read by InternationalValue to pick the
		/// language entry in the mapping table.
		/// </summary>
		private const string INTERNATIONAL_KEY = @"Control Panel\International";
		private const string SLANGUAGE_VALUE = "sLanguage";
		/// <summary>
		/// Key queued in propertiesHashTable when the descriptor announces a different version, so
		/// UpdateProperties writes it to the EnvironmentManager property of the same name.
		/// </summary>
		private const string HELLOCLIENTLEVEL = "HelloClientLevel";
		/// <summary>
		/// Sent as the user agent by SetHttpsHelloSettings.
		/// </summary>
		private const string HTTP_HELLO_IDENTIFIER = "TVSUWeb/1";
		private const string UACProcessName = "UACExecuter";
		#endregion

		#region fields
		/// <summary>
		/// Set by Cancel and read only by IsProcessCancelled; nothing in this class resets it, so
		/// once set every later check throws.
		/// </summary>
		private bool cancel;
		/// <summary>
		/// Set when the descriptor's ExecuteAsAdministrator element reads exactly YES.
		/// </summary>
		private bool adminRigthsRequired;
		private int milestones;//milestones is used to calculate the progress of the process.
		/// <summary>
		/// Divisor for the progress property; Start sets milestones to this value when it finishes
		/// and when test mode is detected.
		/// </summary>
		private const int TOTAL_MILESTONES = 13;
		/// <summary>
		/// Set by ParseUDF from the Restart element; Start checks it only after the properties have
		/// been applied.
		/// </summary>
		private bool restartRequired;

		/// <summary>
		/// Created lazily by ParseUDF with one FileToDownloadBean per File element whose local path
		/// starts with a drive letter; it stays null when the descriptor has no File element, which
		/// DownloadFiles treats as success.
		/// </summary>
		private System.Collections.IList fileList;//lista de tipo FileToDownloadBean
		/// <summary>
		/// Created lazily; maps EnvironmentManager property names to string values from the
		/// descriptor's Property elements and from a differing NewVersion. Hashtable.Add throws on
		/// a duplicate key.
		/// </summary>
		private System.Collections.Hashtable propertiesHashTable;
		private Tvsu.Util.Log.TvsuLogger logger = Tvsu.Util.Log.TvsuLogger.Instance;
		/// <summary>
		/// Deleted by Start when downloading the descriptor's files fails.
		/// </summary>
		private readonly string NEWCLIENT_FOLDER = Path.Combine(EnvironmentManager.GetAppDataFolder(), @"sessionSE\NEWCLIENT");
		private static readonly EnvironmentManager em = EnvironmentManager.Instance;

		/// <summary>
		/// Path of the optional test file read by CheckForPropertiesFile, built by plain
		/// concatenation with InstallDirectory.
		/// </summary>
		private static readonly string PROPERTIES_FILE = EnvironmentManager.InstallDirectory + "test.properties";
		private static readonly char[] PROPERTIES_PAIR_DELIMITER = new char[] { '=' };
		/// <summary>
		/// Both help file locations are computed once, when the type is initialized, so a later
		/// change of ActiveLanguage does not affect them.
		/// </summary>
		private static readonly string HELP_FILE = EnvironmentManager.InstallDirectory + @"\resources\translated\" + em.ActiveLanguage + @"\help\" + em.HelpFileName;
		private static readonly string HELP_FILE_URL = em.HTTPSHelloServerName + "resources/translated/" + em.ActiveLanguage + "/help/" + em.HelpFileName;
		#endregion

		public HelloProcess()
		{

		}

		public override Tvsu.Sdk.Event.IEvent progress
		{
			get
			{
				// A new event is built on each read. The percentage is truncated: with milestones
				// at 7 it is (int)(7 / 13.0 * 100) = (int)53.8 = 53, while 13 takes the branch
				// below and returns exactly 100.
				CommonProcessEvent cpe = new CommonProcessEvent();
				cpe.ProcessName = this.processName;
				cpe.GroupProcessName = this.GroupProcessName;

				if (milestones == TOTAL_MILESTONES)
				{
					cpe.Progress = 100;
					return cpe;
				}

				cpe.Progress = (int)((milestones / (double)TOTAL_MILESTONES) * 100);
				return cpe;
			}
		}

		public override void PreProcess()
		{
			//Not used
		}

		public override void PostProcess()
		{
			//Not used
		}

		/// <summary>
		/// Steps run strictly in order, and each block between IsProcessCancelled calls raises
		/// milestones. Errors while fetching or applying the descriptor are logged and the run goes
		/// on, while errors in the eGather and mapping part are rethrown as EgatherException,
		/// MappingInterfaceException or HelloProcessException. UserCancelException and
		/// RestartNeededException are rethrown rather than logged.
		/// </summary>
		public override void Start()
		{
			this.IsProcessCancelled();
			DownloadHelpFile();//this method will not throw any exception. If the file can't be downloaded it doesn't matter :-)
			this.milestones++;
			this.IsProcessCancelled();
			// Set only when test.properties was loaded; it makes Start return before the Quest
			// section.
			bool inTestMode = false;

			#region Test properties file
			// With BOOBEUpdate set, the whole test file and descriptor block is skipped and the
			// run goes straight to the MTM section.
			if (!EnvironmentManager.BOOBEUpdate)
			{
				//Check if the test.properties file is present. If it is there there will be no point in continuing.
				if (CheckForPropertiesFile())
				{
					// Progress jumps to 100% here, yet the descriptor steps below still run in
					// test mode; only the Quest section is skipped, by the return further down.
					inTestMode = true;
					this.milestones = HelloProcess.TOTAL_MILESTONES;
					this.logger.Logger.Log(Level.INFORM, "We will return the control since a properties file was found and loaded properly.");
				}
				else
				{
					this.logger.Logger.Log(Level.INFORM, "The test.properties file was not found, the normal Hello process will continue.");
				}
				#endregion
				this.IsProcessCancelled();

				//Client Level
				logger.Logger.Log(Level.INFORM, "HelloProcess Started");

				// Turns the level into a file-name stem: a level of 1.2/3 becomes 1_2_3, so the
				// descriptor fetched is 1_2_3.xml.
				string helloClientLevel = em.HelloClientLevel.Replace(".", "_").Replace(@"/", "_");
				logger.Logger.Log(Level.INFORM, "Client level: " + helloClientLevel);
				this.milestones++;

				//Download the UDF
				this.IsProcessCancelled();
				FileToDownloadBean fBean = DownloadUDF(helloClientLevel);
				logger.Logger.Log(Level.INFORM, "UDF download status is -> " + Telrevex.Util.EnumName.Of(fBean.Status));
				this.milestones++;
				this.IsProcessCancelled();
				// Parsing happens only on DOWNLOADED, which DownloadUDF sets when the local file
				// exists after the download.
				if (fBean.Status == DownloadStatus.DOWNLOADED)
				{
					try
					{
						//Si se pudo descargar la UDF: start a LPS, set properties etc.
						this.IsProcessCancelled();
						ParseUDF(fBean.LocalPath);
						this.milestones++;

						#region SkippedSignificantUpdates Verify
						this.IsProcessCancelled();
						// If any value name under this key contains UTSSkipped, the values named
						// exactly UTSSkipped are deleted and the descriptor's files, properties
						// and restart are not applied on this run. The key is opened twice,
						// writable for deleting and plain for reading names; a missing key yields
						// null and ends in the general catch below.
						Microsoft.Win32.RegistryKey BaseRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General", true);
						string[] names = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Evritra\System Update\Preferences\UserSettings\General").GetValueNames();
						if (names.Any(x => x.Contains("UTSSkipped")))
						{
							using (BaseRegKey)
							{
								foreach (string name in names)
								{
									if (name == "UTSSkipped")
										BaseRegKey.DeleteValue(name);
								}
							}
						}
						else
						{
							#endregion

							// Properties and the restart flag are applied only when DownloadFiles
							// reports no failed file.
							if (DownloadFiles())
							{
								this.milestones++;
								this.IsProcessCancelled();

								//Update properties
								UpdateProperties();
								this.milestones++;
								if (this.restartRequired)
								{
									//The batchHandler singleton does not let two applications run at the same time.
									Telrevex.Singleton.ReleaseMutex();
									// The catch below rethrows this, so it leaves Start after the
									// mutex is released.
									throw new RestartNeededException();
								}
								else
								{
									this.milestones++;
								}

							}
							else
							{
								// Counts the three skipped steps so later progress stays in line,
								// and removes the NEWCLIENT folder under the app data folder.
								this.milestones += 3;
								this.DeleteFolder(this.NEWCLIENT_FOLDER);
							}
						}
					}

					catch (System.Xml.XmlException exc)
					{
						logger.Logger.Log(Level.ERROR, "Error reading " + fBean.LocalPath + ", this XML file is not well-formed", exc);
					}
					catch (System.IO.FileNotFoundException exc)
					{
						logger.Logger.Log(Level.ERROR, "Error reading " + fBean.LocalPath + ", this XML file is not found", exc);
					}
					catch (Exception exc)
					{
						// Cancel and restart signals must leave Start; any other error is logged
						// and the run continues with the MTM section.
						if (exc is RestartNeededException || exc is UserCancelException)
						{
							throw;
						}

						logger.Logger.Log(Level.ERROR, "An error ocurred while processing the UDF, the application will continue", exc);
					}
				}
				else
				{
					logger.Logger.Log(Level.ERROR, "Could't connect to the HelloServer, no UDF file was downloaded");
				}
			}
			#region Configure MTMUpdate
			// Progress is pinned to 7 whichever path came before, so the Quest steps count from 8
			// to 13.
			milestones = 7;
			try
			{
				// Any failure here is ignored.
				Tvsu.Util.Tools.EnsureWMIWorking();
			}
			catch (Exception) { }

			#endregion

			#region Skip Quest
			// Test mode stops here, leaving the values loaded from test.properties in place of the
			// Quest values.
			if (inTestMode) return;
			#endregion

			this.IsProcessCancelled();

			#region Quest values

			//Use the MappingInterface.xml file to get the Quest values from the eGather minimal values
			EgatherParser egather = null;
			try
			{
				milestones++;
				// Any failure other than a cancel becomes an EgatherException carrying only the
				// original message.
				egather = EgatherManager.EgatherMinimal;
				this.IsProcessCancelled();
			}
			catch (Exception exc)
			{
				if (exc is UserCancelException)
				{
					throw;
				}

				logger.Logger.Log(Level.ERROR, "Error getting the Egather parser", exc);
				throw new EgatherException(exc.Message);
			}

			string QuestOS = null;
			string QuestLanguage = null;
			string OSLps = null;
			string NLSOSLang = null;
			string NLSOS = null;
			string MTM = null;
			string SerialNumber = null;

			try
			{
				this.IsProcessCancelled();

				MappingParser mappingParser = null;
				OSeGatherer eGatherOS;
				try
				{
					// The mapping table is an embedded resource of the running assembly; a failure
					// to load it or to build the OS gatherer becomes a MappingInterfaceException,
					// which the outer catch then wraps again.
					mappingParser = new MappingParser(Assembly.GetExecutingAssembly().GetManifestResourceStream("Client.MappingInterface.xml"));
					milestones++;
					eGatherOS = new OSeGatherer();
				}
				catch (Exception exc)
				{
					logger.Logger.Log(Level.ERROR, "A MappingInterface exception was generated", exc);
					throw new MappingInterfaceException("Error in the HelloProcess while using the MappingInteface", exc);
				}

				//Reading EgatherMinimal properties
				try
				{
					milestones++;
					eGatherOS.OSTvtia = egather.OS;
					MTM = egather.MTM;
					SerialNumber = egather.SerialNumber;
					logger.Logger.Log(Level.INFORM, "MTM received from eGather: " + (MTM == null ? "NULL" : MTM));

					// Null, blank, or INVALID in any case with surrounding spaces becomes empty;
					// anything else is upper-cased with the invariant culture and trimmed, so "
					// abc1 " becomes "ABC1".
					if (MTM == null || MTM.Trim() == string.Empty || MTM.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim() == INVALID_MTM_TEXT)
					{
						MTM = string.Empty;
					}
					else
					{
						MTM = MTM.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Trim();
					}
				}
				catch (Exception exc)
				{
					logger.Logger.Log(Level.ERROR, "An error ocurred while accessing the egather minimal parser", exc);
					throw new EgatherException("An error ocurred while accessing the eGather minimal parser properties", exc);
				}

				try
				{
					// The HKCU sLanguage value selects the language entry; any failure here, such
					// as a code absent from the table, falls back to the ENU entry, and a failure
					// there reaches the outer catch.
					QuestLanguage = mappingParser.Languages[InternationalValue].Quest;
					OSLps = mappingParser.Languages[InternationalValue].LPS;
				}
				catch (Exception)
				{
					QuestLanguage = mappingParser.Languages["ENU"].Quest;
					OSLps = mappingParser.Languages["ENU"].LPS;
				}
				//Using the MappingParser
				try
				{
					milestones++;
					// Looks up the OS entry with the gatherer whose OSTvtia was set from eGather's
					// OS above; NLSOSLang takes the native UI language name from GetNativeLCID.
					QuestOS = mappingParser.OSs[eGatherOS].OSQuest;
					NLSOS = mappingParser.OSs[eGatherOS].OSPCDPackSpec;
					NLSOSLang = NativeValue;
				}
				catch (Exception exc)
				{
					logger.Logger.Log(Level.ERROR, "An error ocurred while using the MappingParser", exc);
					throw new MappingInterfaceException("Error getting MappingParser properties", exc);
				}
			}
			catch (Exception exc)
			{
				if (exc is UserCancelException)
				{
					throw;
				}

				// The new message is the OS note joined directly onto the inner message, such as
				// "OS tag is " plus the OS value followed by the inner text; when egather is null
				// the note is empty.
				logger.Logger.Log(Level.ERROR, "A value could not be mapped when using the MappingParser or eGather execution failed", exc);
				string MappingKey = string.Empty;
				if (egather != null)
				{
					if (string.IsNullOrWhiteSpace(egather.OS))
					{
						MappingKey = "OS tag is empty";
					}
					else
					{
						MappingKey = "OS tag is " + egather.OS;
					}
				}
				throw new HelloProcessException(MappingKey + exc.Message);
			}

			// On success the four increments above already bring progress to 11, so this only
			// restates it.
			this.milestones = 11;
			this.IsProcessCancelled();

			logger.Logger.Log(Level.INFORM, "Data to be set in the Environment Manager to use with Quest: " +
				System.Environment.NewLine + "QOS (Quest OS): " + QuestOS + System.Environment.NewLine + "QOSLang (Quest language): " + QuestLanguage + System.Environment.NewLine + "MTM: " + MTM);

			try
			{
				milestones++;
				em.QOS = QuestOS;
				em.QOSLang = QuestLanguage;
				em.MTM = MTM;
				em.SerialNumber = SerialNumber;
				em.NLSOS = NLSOS;
				// NLSOSLang receives the LPS language from the mapping table and NLSOSNLang the
				// native UI language name.
				em.NLSOSLang = OSLps;
				em.NLSOSNLang = NLSOSLang;

				this.IsProcessCancelled();
			}
			catch (Exception exc)
			{
				if (exc is UserCancelException)
				{
					throw;
				}

				logger.Logger.Log(Level.ERROR, "Can't set Quest values in the Environment Manager", exc);
				throw new HelloProcessException("An error ocurred while setting the Quest values in the Environment Manager", exc);
			}
			#endregion
			this.milestones = HelloProcess.TOTAL_MILESTONES;
			this.IsProcessCancelled();
		}

		public override void Cancel()
		{
			// Only raises the flag; the run stops at the next IsProcessCancelled call in Start,
			// not at once.
			cancel = true;
		}

		private void IsProcessCancelled()
		{
			// Throws UserCancelException when the flag is set, logging the milestone count reached
			// so far.
			if (cancel)
			{
				this.logger.Logger.Log(Level.DEBUG, "The user cancelled the Hello Process. " + this.milestones.ToString());
				throw new UserCancelException();
			}
		}

		public override string processName
		{
			get
			{
				return HelloProcess.PROCESS_NAME;
			}
		}

		public override string GroupProcessName
		{
			get
			{
				return HelloProcess.GROUP_PROCESS_NAME;
			}
		}

		/// <summary>
		/// Downloads the help file over HTTPS only when it is absent locally, using a one-item list
		/// on an HttpsFileDownloader, and logs the status read back from that list's first entry;
		/// every exception is caught and logged.
		/// </summary>
		private void DownloadHelpFile()
		{
			try
			{
				//Verifica si el archivo de ayuda existe o no en la máquina
				if (!File.Exists(HelloProcess.HELP_FILE))
				{
					logger.Logger.Log(Level.INFORM, "The chm help file was not found, we'll try downloading this file.");

					//Download with the following information
					FileToDownloadBean fBean = new FileToDownloadBean();
					fBean.ServerPath = HelloProcess.HELP_FILE_URL;
					logger.Logger.Log(Level.INFORM, "The Help file will be downloaded from: " + fBean.ServerPath);

					fBean.LocalPath = HelloProcess.HELP_FILE;
					logger.Logger.Log(Level.INFORM, "The Help file will be downloaded to-> " + fBean.LocalPath);

					System.Collections.IList list = new System.Collections.ArrayList();
					list.Add(fBean);

					//Download!
					HttpsFileDownloader fd = new HttpsFileDownloader();
					fd.FileToDownloadBeanList = list;
					// Settings go on before StartDownloadProcess; a bad setting leaves the later
					// ones unset but does not stop the download.
					this.SetHttpsHelloSettings(fd);
					logger.Logger.Log(Level.INFORM, "We will start downloading the Help file");
					fd.StartDownloadProcess();

					//Status
					FileToDownloadBean downloadBean = fd.FileToDownloadBeanList[0] as FileToDownloadBean;
					logger.Logger.Log(Level.INFORM, "Status for the Help file download: " + Telrevex.Util.EnumName.Of(downloadBean.Status));
				}
				else
				{
					logger.Logger.Log(Level.INFORM, "The chm help file is already present in the system");
				}
			}
			catch (Exception exc)
			{
				logger.Logger.Log(Level.ERROR, "An error occured while downloading the help file, the Hello process will continue", exc);
			}
		}

		/// <summary>
		/// Returns a bean whose status tells Start whether to parse; it also returns a bean when
		/// the download fails. The URL is the server name, then SSClientCommon/, the level stem and
		/// .xml, and the local copy goes under sessionSE\system\SSClientCommon in the app data
		/// folder.
		/// </summary>
		private FileToDownloadBean DownloadUDF(string helloClientLevel)
		{
			FileToDownloadBean fBean = new FileToDownloadBean();

			try
			{
				string helloServerName = em.HTTPSHelloServerName;

				//Delete the \ or / characters at the end of the URI
				if (!string.IsNullOrEmpty(helloServerName))
				{
					// Strips every trailing slash or backslash from a local copy, so a name made
					// only of separators becomes empty and counts as no server; the URL below is
					// still built from the untrimmed value.
					while (helloServerName.EndsWith("/") || helloServerName.EndsWith(@"\"))
						helloServerName = helloServerName.Remove(helloServerName.Length - 1, 1);
				}

				// A null server name throws on Trim here and ends in the catch below with FAILED.
				if (!string.IsNullOrEmpty(helloServerName.Trim()))
				{
					fBean.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + helloClientLevel + ".xml";
					logger.Logger.Log(Level.INFORM, "The UDF will be downloaded from: " + fBean.ServerPath);
					// A server name starting with a backslash is also passed as
					// RepositoryLocation.
					if (em.HTTPSHelloServerName.StartsWith(@"\"))
					{
						fBean.RepositoryLocation = em.HTTPSHelloServerName;
					}
					// Define the download destination path/local path						
					fBean.LocalPath = EnvironmentManager.GetAppDataFolder() + @"sessionSE\system\SSClientCommon\" + helloClientLevel + ".xml";
					logger.Logger.Log(Level.INFORM, "The UDF will be downloaded to-> " + fBean.LocalPath);

					//HelloClient downloads the UDF
					Tvsu.FileDownloader.GeneralDownloader fd = new Tvsu.FileDownloader.GeneralDownloader();
					fd.Download(fBean);
					// DOWNLOADED is set only when the file is on disk afterwards; otherwise the
					// status is whatever the downloader left.
					if (File.Exists(fBean.LocalPath))
						fBean.Status = DownloadStatus.DOWNLOADED;
				}
				else
				{
					fBean.Status = DownloadStatus.FAILED;
				}
			}
			catch (Exception exc)
			{
				// Proxy and SOCKS errors propagate only when the sole local repository is
				// SUPPORTCENTER, and a missing SocksSSLConnector.dll always propagates; every
				// other exception turns into FAILED.
				if (exc is ProxyAuthenticationException ||
					exc is ProxyAuthenticationCanceledException ||
					exc is SocksConnectionException ||
					exc is ProxyConnectionException)
				{
					if (em.AryStrLocalRepositories.Length == 1 && (em.AryStrLocalRepositories[0] == "SUPPORTCENTER"))
					{
						throw exc;
					}
				}
				if (exc is System.IO.FileNotFoundException && exc.Message != null && exc.Message.Contains("SocksSSLConnector.dll"))
				{
					throw exc;
				}
				fBean.Status = DownloadStatus.FAILED;
				logger.Logger.Log(Level.ERROR, "An exception ocurred while downloading the UDF file, the Hello process will continue.", exc);
			}
			return fBean;
		}

		/// <summary>
		/// Reads the descriptor once and fills the instance state Start uses later:
		/// adminRigthsRequired, restartRequired, fileList and propertiesHashTable. XML and file
		/// errors are not caught here and reach Start's catch blocks.
		/// </summary>
		private void ParseUDF(string udfPath)
		{
			logger.Logger.Log(Level.INFORM, "Parsing the UDF file");

			//Lee la lista de archivos a descargar
			XPathNavigator nav = null;

			StreamReader sr = new StreamReader(udfPath, true);
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
			// With no resolver and DTDs ignored, nothing outside the file is fetched while reading
			// it.
			settings.XmlResolver = null;
			settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;

			XPathDocument doc = new XPathDocument(XmlReader.Create(sr, settings));

			nav = doc.CreateNavigator();

			//Execute as admin?
			XPathNodeIterator iter = nav.Select(HelloProcess.UDF_EXECUTE_AS_ADMIN);
			while (iter.MoveNext())
			{
				logger.Logger.Log(Level.INFORM, iter.Current.Name + " -> " + iter.Current.Value);
				// The comparison is exact and case-sensitive, so yes or Yes leave the flag false.
				if (iter.Current.Value == HelloProcess.YES)
				{
					this.adminRigthsRequired = true;
				}
			}

			iter = nav.Select(HelloProcess.UDF_DESCRIPTION_PATH);
			while (iter.MoveNext())
			{
				logger.Logger.Log(Level.INFORM, iter.Current.Name + " -> " + iter.Current.Value);
			}

			iter = nav.Select(HelloProcess.UDF_CURRENT_VERSION_PATH);
			while (iter.MoveNext())
			{
				logger.Logger.Log(Level.INFORM, iter.Current.Name + " -> " + iter.Current.Value);
			}

			iter = nav.Select(HelloProcess.UDF_NEW_VERSION_PATH);
			while (iter.MoveNext())
			{
				logger.Logger.Log(Level.INFORM, iter.Current.Name + " -> " + iter.Current.Value);

				//Update client level
				if (em.HelloClientLevel != iter.Current.Value)
				{
					if (this.propertiesHashTable == null)
					{
						this.propertiesHashTable = new System.Collections.Hashtable();
					}
					propertiesHashTable.Add(HELLOCLIENTLEVEL, iter.Current.Value);
				}
			}

			iter = nav.Select(HelloProcess.UDF_FILE_PATH);
			// Keeps only local paths that start with a drive letter and a colon; others are logged
			// and dropped.
			Regex re = new Regex(@"^[a-zA-Z]:");
			while (iter.MoveNext())
			{
				if (this.fileList == null)
				{
					this.fileList = new System.Collections.ArrayList();
				}
				// Children are read by position, not by name: first the server file name, then the
				// local path, then one skipped element, then the CRC.
				XPathNavigator temp = iter.Current.Clone();
				if (temp.MoveToFirstChild())
				{
					FileToDownloadBean fileBean = new FileToDownloadBean();

					// server path
					fileBean.ServerPath = em.HTTPSHelloServerName + "SSClientCommon/" + temp.Value.Trim();

					temp.MoveToNext();
					// The descriptor path, with %SWDISTAPP% removed, is appended to the sessionSE
					// folder by plain concatenation, so it must begin with a separator to land
					// inside that folder.
					fileBean.LocalPath = Path.Combine(EnvironmentManager.GetAppDataFolder(), "sessionSE") + temp.Value.Replace("%SWDISTAPP%", "");

					temp.MoveToNext();
					temp.MoveToNext();
					fileBean.CRC = temp.Value;
					//Descargar solo archivos con path absoluto
					if (re.IsMatch(fileBean.LocalPath))
					{
						logger.Logger.Log(Level.INFORM, "(DownloadInfo) Server-> " + fileBean.ServerPath + "\nLocalPath-> " + fileBean.LocalPath);
						this.fileList.Add(fileBean);
					}
					else
					{
						logger.Logger.Log(Level.WARN, fileBean.LocalPath + " is not a valid absolute path, it won't be downloaded.");
					}
				}
			}

			iter = nav.Select(HelloProcess.UDF_PROPERTY_PATH);
			while (iter.MoveNext())
			{
				// The first child is the EnvironmentManager property name and the next sibling its
				// value; a repeated name makes Hashtable.Add throw.
				XPathNavigator temp = iter.Current.Clone();
				if (temp.MoveToFirstChild())
				{
					string key = null;
					string value = null;
					key = temp.Value;
					temp.MoveToNext();
					value = temp.Value;
					logger.Logger.Log(Level.INFORM, "Property found in the UDF-> " + key + ", Value to set-> " + value);

					if (this.propertiesHashTable == null)
					{
						this.propertiesHashTable = new System.Collections.Hashtable();
					}
					propertiesHashTable.Add(key, value);
				}
			}

			iter = nav.Select(HelloProcess.UDF_RESTART_PATH);
			while (iter.MoveNext())
			{
				logger.Logger.Log(Level.INFORM, iter.Current.Name + " -> " + iter.Current.Value);

				// The same exact, case-sensitive YES test as for the admin flag.
				if (iter.Current.Value == HelloProcess.YES)
				{
					logger.Logger.Log(Level.INFORM, "RESTART NEEDED-> The application must be restarted when the Hello process finishes.");
					this.restartRequired = true;
				}
			}
		}

		private bool DownloadFiles()
		{
			// Returns false at the first bean whose status is FAILED or on any exception, leaving
			// later files unattempted; a status that is neither DOWNLOADED nor FAILED does not
			// stop the loop. A null fileList counts as success.
			bool downloaded = true;
			try
			{
				if (fileList == null) return true;

				Tvsu.FileDownloader.GeneralDownloader fd = new Tvsu.FileDownloader.GeneralDownloader();
				foreach (FileToDownloadBean fd_ in fileList)
				{
					if (EnvironmentManager.Instance.HTTPSHelloServerName.StartsWith(@"\"))
					{
						fd_.RepositoryLocation = EnvironmentManager.Instance.HTTPSHelloServerName;
					}
					fd.Download(fd_);
					if (File.Exists(fd_.LocalPath))
						fd_.Status = DownloadStatus.DOWNLOADED;

					// Both outcomes are logged at ERROR level.
					logger.Logger.Log(Level.ERROR, fd_.Status == DownloadStatus.DOWNLOADED ? "fBean status is downloaded" : "fBean status is failed");
					if (fd_.Status == DownloadStatus.FAILED)
					{
						downloaded = false;
						break;
					}
				}
			}
			catch (Exception exc)
			{
				logger.Logger.Log(Level.ERROR, "An exception ocurred while downloading the files defined in the UDF", exc);
				downloaded = false;
			}
			return downloaded;
		}

		private void SetHttpsHelloSettings(HttpsFileDownloader fd)
		{
			// Parses the block size, retry limit and wait time from EnvironmentManager strings;
			// the first parse failure skips the remaining assignments and is logged, not rethrown.
			try
			{
				fd.BlockSize = System.Int32.Parse(em.HTTPSHelloBlockSize);
				fd.Certificates = em.HTTPSHelloDomains;
				fd.RetryLimit = System.Int32.Parse(em.HTTPSHelloRetryLimit);
				fd.RetryWaitTime = System.Int32.Parse(em.HTTPSHelloRetryWaitTime);
				fd.ConnectionSettingsHandler = new Tvsu.ConnectionSettings.ConnectionSettings();
				fd.Logger = this.logger.Logger;
				fd.UserAgent = HTTP_HELLO_IDENTIFIER;
			}
			catch (Exception exc)
			{
				logger.Logger.Log(Level.ERROR, "An exception ocurred while reading HTTPSHello setting from the Environment Manager", exc);
			}
		}

		/// <summary>
		/// Reads the properties in the UDF
		/// </summary>
		/// <returns></returns>
		private void UpdateProperties()
		{
			//If there are UDF properties, update those values in the Environment Manager
			if (propertiesHashTable != null)
			{
				// Applies each queued pair on its own in Hashtable order, which is unspecified; a
				// failing pair is logged and the others still apply.
				System.Collections.IDictionaryEnumerator IDict = propertiesHashTable.GetEnumerator();
				while (IDict.MoveNext())
				{
					string key = (string)IDict.Key;
					string val = (string)IDict.Value;
					try
					{
						this.SetEnvironmentManagerProperty(key, val);
					}
					catch (Exception exc)
					{
						logger.Logger.Log(Level.ERROR, "It was not possible to set '" + key + "' to '" + val + ".", exc);
					}
				}
			}
		}

		/// <summary>
		/// If the test.properties file is in the working directory, we will return the control
		/// since there will be no need to run anything else.
		/// </summary>
		/// <returns></returns>
		private bool CheckForPropertiesFile()
		{
			// Each trimmed line that is not blank and not starting with # must split on = into
			// exactly two parts, so a=b=c or a line without = returns false; pairs set before that
			// line stay applied. An empty file returns true.
			if (File.Exists(PROPERTIES_FILE))
			{
				//Read the file
				StreamReader sr = null;
				try
				{
					//We have a test.properties mode invocation
					sr = new StreamReader(PROPERTIES_FILE, true);
					while (sr.Peek() != -1)
					{
						string line = sr.ReadLine().Trim();
						if (!line.StartsWith("#") && line.Length > 0)
						{
							string[] values = line.Split(PROPERTIES_PAIR_DELIMITER);
							if (values.Length != 2)
							{
								return false;
							}
							try
							{
								this.SetEnvironmentManagerProperty(values[0], values[1]);//Key, Value
							}
							catch (Exception exc)
							{
								logger.Logger.Log(Level.ERROR, "An error ocurred while setting a property from the test.properties file", exc);
								return false;
							}
						}
					}
					return true;
				}
				catch
				{
					return false;
				}
				finally
				{
					if (sr != null)
					{
						sr.Close();
					}
				}
			}
			else
			{
				return false;
			}
		}

		private void SetEnvironmentManagerProperty(string Key, string Value)
		{
			string[] NameArray = null;

			// A key ending in Domains is set as a string array split on single spaces, so "a b"
			// gives two entries and a double space gives an empty one.
			if (Key.EndsWith("Domains"))
			{
				NameArray = Value.Split(' ');
			}
			//If an invalid property is retrieved an ConnectionSettingsException will be thrown
			System.Reflection.PropertyInfo pi = typeof(Tvsu.Environment.EnvironmentManager).GetProperty(Key);
			if (NameArray != null)
			{
				this.logger.Logger.Log(Level.INFORM, "Property-> " + Key + " is going to be updated with the values->" + NameArray);
				pi.SetValue(em, NameArray, null);
			}
			else
			{
				this.logger.Logger.Log(Level.INFORM, "Property-> " + Key + " is going to be updated with the value->" + Value);
				pi.SetValue(em, Value, null);
			}
		}

		private static string InternationalValue
		{
			get
			{
				// The value read here is the key into the mapping table's Languages, with ENU as
				// Start's fallback.
				return Telrevex.Util.RegistryUtilities.ReadSZ( Telrevex.Util.RegistryUtilities.REGUTIL_KEYS.HKEY_CURRENT_USER, INTERNATIONAL_KEY, SLANGUAGE_VALUE );
			}
		}

		private static string GetNativeLCID()
		{
			// Returns the name of the NativeLanguage member for the system UI language ID, or the
			// number as text when no member matches; LCID stays 0 when the API call fails or
			// throws.
			int LCID = 0;
			const UInt32 MUI_LANGUAGE_ID = 0x4;
			const UInt32 MUI_MACHINE_LANGUAGE_SETTINGS = 0x400;
			StringBuilder mszLanguagesBuffer = new StringBuilder(1024);
			ulong pulNumLanguages = 0;
			ulong cchLanguagesBuffer = 1024;
			string lcid_hexString = string.Empty;

			if (System.Environment.OSVersion.Version.Major < 6)
			{
				//XP: using API get default UI Language
				lcid_hexString = (GetSystemDefaultUILanguage() & 0xFFFF).ToString();
				LCID = Int32.Parse(lcid_hexString);
				Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.DEBUG, "Get Native Language ID successfully, the LCID is:" + lcid_hexString);
			}
			else
			{
				//Vista and above: using API get MUI Language
				try
				{
					// The buffer receives language IDs as hex strings; StringBuilder marshaling
					// keeps only the text before the first null, so only the first language is
					// parsed, and 0409 gives 1033.
					if (GetSystemPreferredUILanguages(MUI_LANGUAGE_ID | MUI_MACHINE_LANGUAGE_SETTINGS, ref pulNumLanguages, mszLanguagesBuffer, ref cchLanguagesBuffer))
					{
						lcid_hexString = mszLanguagesBuffer.ToString();
						LCID = Convert.ToInt32(lcid_hexString, 16);
						Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.DEBUG, "Get Native Language ID successfully, the LCID is:" + mszLanguagesBuffer.ToString());
					}
					else
					{
						Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.WARN, "Get Native Language ID failed, the error code is:" + Marshal.GetLastWin32Error().ToString());
					}
				}
				catch (Exception exc)
				{
					Tvsu.Util.Log.TvsuLogger.Instance.Logger.Log(Level.ERROR, "An exception is occured when get native lanuage ID, the exception message is: " + exc.Message, exc);
					LCID = 0;
				}
			}

			// Casting to the enum and calling ToString gives the member name when one is defined.
			return ((NativeLanguage)LCID).ToString();
		}

		private static string NativeValue
		{
			get
			{
				// Calls the native API again on each read.
				return HelloProcess.GetNativeLCID();
			}
		}

		private const string INVALID_MTM_TEXT = "INVALID";

		/// <summary>
		/// Returns the system UI language ID; used only when the Windows major version is below 6.
		/// </summary>
		[DllImport("Kernel32.dll", EntryPoint = "GetSystemDefaultUILanguage",
		SetLastError = true, CharSet = CharSet.Auto)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int GetSystemDefaultUILanguage();

		[DllImport("Kernel32.dll", EntryPoint = "GetSystemPreferredUILanguages",
		SetLastError = true, CharSet = CharSet.Unicode)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern bool GetSystemPreferredUILanguages(uint dwFlags,
		ref ulong pulNumLanguages, StringBuilder pwszLanguagesBuffer,
		ref ulong pcchLanguagesBuffer);

		/// <summary>
		/// Returns true only when the folder existed and the delete call did not throw; errors are
		/// logged as warnings.
		/// </summary>
		private bool DeleteFolder(string folder)
		{
			bool deleted = false;
			try
			{
				if (Directory.Exists(folder))
				{
					Telrevex.Util.DiskUtilities.DeleteDirectory(folder);
					deleted = true;
				}
			}
			catch (Exception exc)
			{
				logger.Logger.Log(Level.WARN, "It was not possible to delete the folder " + folder + " because of the following error->" + exc.Message, exc);
			}
			return deleted;
		}

		#region Skip Quest
		/// <summary>
		/// Runs the process standalone after printing both language values, keeping the PreProcess,
		/// Start, PostProcess order.
		/// </summary>
		private static void Main()
		{
			Console.WriteLine(HelloProcess.InternationalValue);
			Console.WriteLine(HelloProcess.NativeValue);
			HelloProcess proc = new HelloProcess();
			proc.PreProcess();
			proc.Start();
			proc.PostProcess();
		}
		#endregion
	}
}
