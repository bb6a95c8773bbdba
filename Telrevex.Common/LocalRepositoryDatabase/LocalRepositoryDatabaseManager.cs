/*
 * Finds the packages for a machine type and operating system in a file-share or HTTPS repository.
 * GetDescriptors copies the repository's database.xml and database.xsd into a fixed working
 * folder, validates the XML against the schema and passes it to DatabaseProcessor. When either
 * file is absent, it falls back to RepositoryFolderSearch, and both working copies are deleted
 * afterwards. All state is static and shared by every caller: the working folder, the HTTPS
 * downloader set up by SetHttpsFileDownloaderHelloSetting, the logger and the progress counters
 * read by Progress. DatabaseCustomContext supplies the case-insensitive equals function used by
 * the database queries.
 */
using System;
using System.IO;
using Telrevex.FileDownloader;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util;
using Telrevex.Helpcenter.Quest;

using Telrevex.Helpcenter.LocalRepositoryIndexProcessor;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using System.Globalization;

using Telrevex.Util.Log;
using Telrevex.Helpcenter.LocalRepository;

namespace Telrevex.LocalRepositoryDatabase
{
	/// <summary>
	/// This class reads the database of the local repository, and finds packages
	/// base on the given system (mtm or machine type) and the operating system.
	/// The main operation is GetDescriptors, given a MTM and OS returns an array
	/// of descriptors.
	/// </summary>
    public partial class LocalRepositoryDatabaseManager
    {
        const string DATABASE_FILE = "database.xml";
        const string SCHEMA_FILE = "database.xsd";
        /// <summary>
        /// Working folder for the copied database files, set once by the static constructor beneath
        /// the all-users profile folder.
        /// </summary>
        private static string appDataFolder = "";
        /// <summary>
        /// Progress counters, reset at the start of each lookup and updated by DataEvent or by the
        /// folder-search fallback.
        /// </summary>
        private static int totalDescriptors = 0;
        private static int currentDescriptor = 0;
        /// <summary>
        /// One downloader is shared by every HTTPS lookup and keeps whatever settings were applied
        /// last.
        /// </summary>
        private static HttpsFileDownloader downloader = new HttpsFileDownloader();        
        private static ILogger logger = null;
        static LocalRepositoryDatabaseManager()
        {
            appDataFolder = Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), @"Evritra\SystemUpdate\sessionSE");
        }


        /// <summary>
        /// Copies the block size, retry limits and connection settings into the shared downloader
        /// along with the current logger, so Logger should be assigned before this call; errors are
        /// logged rather than thrown.
        /// </summary>
        public static void SetHttpsFileDownloaderHelloSetting(int blockSize, int retryLimit, int retryWaitTime, Telrevex.ConnectionSettings.IConnectionSettings settings)
        {
            //try to set HTTPSFileDownloader
            try
            {
                downloader.BlockSize = blockSize;
                downloader.RetryLimit = retryLimit;
                downloader.RetryWaitTime = retryWaitTime;
                downloader.ConnectionSettingsHandler = settings;
                downloader.Logger = logger;
                downloader.UserAgent = "TVSUWeb / 1";
            }
            catch (Exception ex)
            {
                logger.Log(Level.Severe, "An exception ocurred while reading HTTPSHello setting from the Environment Manager", ex);
            }
        }


        /// <summary>
        /// Replaces all attributes with Archive alone, clearing the read-only, hidden and system
        /// flags so a later delete or overwrite is not refused; a missing file is ignored and
        /// errors are logged.
        /// </summary>
        private static void NormalizeFileAccess(String file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }
                FileInfo fileInfo = new FileInfo(file);
                fileInfo.Attributes = FileAttributes.Archive;
            }
            catch (Exception ex)
            {
                logger.Log(Level.Severe, "Unable to modify the file: " + file, ex);
            }
        }

        /// <summary>
        /// Clears the attributes first so a read-only copy can still be removed; a missing file is
        /// a no-op, and failures are logged, not thrown.
        /// </summary>
        private static void DeleteFile(String file)
        {
            try
            {
                if (!File.Exists(file))
                {
                    return;
                }
                NormalizeFileAccess(file);
                DiskUtilities.DeleteFileLongPath(file);
            }
            catch (Exception ex)
            {
                logger.Log(Level.Severe, "Unable to delete the file: " + file, ex);
            }
        }

        /// <summary>
        /// Overload that asks for descriptors rather than only validating the repository.
        /// </summary>
        public static Descriptor[] GetDescriptors(String shareName, String mtm, String os, String oslang, String agent)
        {
            return GetDescriptors(shareName, mtm, os, oslang, agent, false);
        }

        /// <summary>
        /// Removes any existing copy and downloads the file. Every exception is swallowed, so a
        /// failed download shows up only as a missing local file, which sends GetDescriptors to the
        /// folder-search fallback.
        /// </summary>
        private static void DownloadHttpsDataBaseFile(string serverPath, string fileName)
        {
            FileToDownloadBean fileDatabase = new FileToDownloadBean();
            try
            {
                fileDatabase.ServerPath = serverPath;
                fileDatabase.LocalPath = fileName;
                //delete olde file
                if (File.Exists(fileDatabase.LocalPath))
                {
                    File.Delete(fileDatabase.LocalPath);
                }
                logger.Log(Level.Info, "We will start downloading database.xml");
                downloader.GeneralDownload(fileDatabase, null);
                logger.Log(Level.Info, "download file:" + serverPath + " " + EnumName.Of(fileDatabase.Status));
            }
            catch (Exception)
            {

            }
        }
        

        public static Descriptor[] GetDescriptors(String shareName, String mtm, String os, String oslang, String agent, bool bValidateLocalRepository)
        {
            // In validation mode the database is checked against its schema but no descriptors are
            // built, so an empty array comes back when both files are present.
            if(bValidateLocalRepository)
            {
                logger.Log(Level.Info, "Validating the local repository structure in " + shareName);
            }
            else
            {
                logger.Log(Level.Info, "Received data -> ShareName: " + shareName + ", OS: " + os + ", OSLang: " + oslang + ", Agent: " + agent);
            }
            
            Descriptor[] descriptors = new Descriptor[] { };

            try
            {
                totalDescriptors = 0;
                currentDescriptor = 0;

                //name the database file and schema file, we will create file under appdata folder
                string databaseXmlFile = Path.Combine(appDataFolder, DATABASE_FILE);
                string schemaFile = Path.Combine(appDataFolder, SCHEMA_FILE);

                //if the reposity is hosted on https server, use HTTPSFileDownloader we did for communication 
                if (shareName.ToUpper().StartsWith("HTTPS"))
                {
                    string newShareName = shareName.TrimEnd(new char[] {'/'});
                    
                    logger.Log(Level.Info, "The database.xml file was found in " + shareName);

                    //process database xml file
                    logger.Log(Level.Info, "Processing the data base xml file");
                    // Each file is deleted, fetched and then given normal attributes, so a stale
                    // copy from an earlier run cannot be validated in its place.
                    DeleteFile(databaseXmlFile);
                    DownloadHttpsDataBaseFile(newShareName + @"\database.xml", databaseXmlFile);
                    NormalizeFileAccess(databaseXmlFile);

                    logger.Log(Level.Info, "Processing the data base schema file");
                    DeleteFile(schemaFile);
                    DownloadHttpsDataBaseFile(newShareName + @"\database.xsd", schemaFile);
                    NormalizeFileAccess(schemaFile);                  
                }
                else 
                {
                    // For a file share only database.xml is checked for here; the schema copy is
                    // attempted regardless, and if it does not exist afterwards, the folder search
                    // below is used.
                    if (IsFileExist(shareName + @"\database.xml"))
                    {
                        //there is a database file in the repository
                        logger.Log(Level.Info, "The database.xml file was found in " + shareName);
                    
                        //process database xml file
                        logger.Log(Level.Info, "Processing the data base xml file");
                        DeleteFile(databaseXmlFile);
                        DownloadDataBaseFile(shareName + @"\database.xml", databaseXmlFile);
                        NormalizeFileAccess(databaseXmlFile);

                        logger.Log(Level.Info, "Processing the data base schema file");
                        DeleteFile(schemaFile);
                        DownloadDataBaseFile(shareName + @"\database.xsd", schemaFile);
                        NormalizeFileAccess(schemaFile);
                    }
                }
                
                //if the database file exists and it's valid
                if (File.Exists(databaseXmlFile) && File.Exists(schemaFile))
                {
                    //validate the database file against XML schema
                    if (!XmlEngine.Validate(LoadFile(databaseXmlFile), schemaFile))
                    {
                        // The exception thrown next is caught below and rethrown as a new
                        // LocalRepositoryDatabaseException with this one as its inner exception.
                        logger.Log(Level.Severe, "The database.xml file is not valid against the database.xsd schema");
                        throw new LocalRepositoryDatabaseException("Invalid XML file");
                    }
                    if (!bValidateLocalRepository)
                    {
                        //process descriptors
                        DatabaseProcessor.DataEvent += new DatabaseEvent(_Progress);
                        descriptors = DatabaseProcessor.getDescriptors(databaseXmlFile, mtm, os, oslang, agent);
                    }
                }
                else 
                {
                    //no database.xml file
                    logger.Log(Level.Info, "No database.xml file found. The application will start searching folders for updates.");
                    // The folder search raises no per-item events, so progress is set to 1 of 2
                    // and then 2 of 2, which Progress reports as 100 before the search starts.
                    // This branch also runs in validation mode.
                    totalDescriptors = 2;
                    currentDescriptor = 1;
                    RepositoryFolderSearch.Logger = logger;
                    currentDescriptor = 2;
                    descriptors = RepositoryFolderSearch.GetPackagesFromFolder(shareName);
                }            
            }
            catch (Exception ex)
            {
                // Any failure above, including a schema mismatch and errors from the folder
                // search, reaches the caller as LocalRepositoryDatabaseException wrapping the
                // original exception.
                throw new LocalRepositoryDatabaseException("The database file wasn't found, or is not valid", ex);
            }
            finally
            {
                // The working copies are removed on every exit path, so each lookup starts from
                // fresh files and none are left behind.
                if (File.Exists(Path.Combine(appDataFolder, DATABASE_FILE)))
                {
                    DiskUtilities.DeleteFileLongPath(Path.Combine(appDataFolder, DATABASE_FILE));
                }
                if (File.Exists(Path.Combine(appDataFolder, SCHEMA_FILE)))
                {
                    DiskUtilities.DeleteFileLongPath(Path.Combine(appDataFolder, SCHEMA_FILE));                
                }
            }
            return descriptors;
        }



        /// <summary>
        /// Reads the whole file, detecting its encoding from a byte order mark. A read error gives
        /// an empty string, and the reader is still closed because the exception is caught first.
        /// </summary>
        private static string LoadFile(string file)
        {
            string xml = string.Empty;
            TextReader reader = new StreamReader(file, true);

            try
            {
                xml = reader.ReadToEnd();
            }
            catch (Exception)
            {
            }
            
            //close the reader
            reader.Close();

            return xml;
        }

        public static ILogger Logger
        {
            get { return logger; }
            set { logger = value; }
        }

        /// <summary>
        /// Returns current over total as a whole percentage; for example, 3 of 8 gives 37 after
        /// truncation. It returns 0 when nothing has been counted and exactly 100 when the counters
        /// are equal.
        /// </summary>
        public static int Progress()
        {
            if (currentDescriptor == 0)
            {
                return 0;
            }
            if (totalDescriptors == currentDescriptor)
            {
                return 100;
            }
            return (int)((double)currentDescriptor / (double)totalDescriptors * 100);
        }

        /// <summary>
        /// DataEvent handler that stores the processor's total and position in the shared counters
        /// and prints the resulting percentage.
        /// </summary>
        private static void _Progress(int total, int current)
        {
            System.Console.WriteLine("*******************************************************");
            totalDescriptors = total;
            currentDescriptor = current;
            System.Console.WriteLine("Progress: " + Progress() + " %");
        }

        /// <summary>
        /// Standalone sample run that performs one lookup against a fixed file share and then waits
        /// for a key press.
        /// </summary>
        private static void Main()
        {
            GetDescriptors("\\\\203.0.113.10\\shared\\samplePackages\\updated 728\\", "2373MS1", "Windows XP", "EN", "");
            System.Console.ReadLine();
        }
    }
    
    /// <summary>
    /// This class inherit XsltContext class to provide some customized xpath function.
    /// </summary>
    internal class DatabaseCustomContext : XsltContext
    {
        public DatabaseCustomContext()
        {
        }

        public DatabaseCustomContext(NameTable table)
            : base(table)
        {
        }

        /// <summary>
        /// Reports that whitespace nodes are kept; PreserveWhitespace below says the same for every
        /// node.
        /// </summary>
        public override bool Whitespace
        {
            get { return true; }
        }

        public override int CompareDocument(string baseUri, string nextbaseUri)
        {
            return 0;
        }

        public override bool PreserveWhitespace(System.Xml.XPath.XPathNavigator node)
        {
            return true;
        }

        /// <summary>
        /// Returns the equals function only when some declared prefix maps to its namespace and the
        /// local name is equals. The prefix passed in is not itself compared, and any other name
        /// resolves to null.
        /// </summary>
        public override IXsltContextFunction ResolveFunction(string prefix, string name, System.Xml.XPath.XPathResultType[] ArgTypes)
        {
            IXsltContextFunction fun = null;
            bool has_added = false;

            //check the local namespace, add "equal" function
            foreach (string declaredPrefix in this)
            {
                if (this.LookupNamespace(declaredPrefix) == EqualsFunction.Namespace)
                {
                    has_added = true;
                    break;
                }
            }

            if (has_added)
            {
                if (name == EqualsFunction.FunctionName)
                {
                    fun = new EqualsFunction();
                }
            }

            return fun;
        }

        /// <summary>
        /// No XPath variables are supported; every variable reference resolves to null.
        /// </summary>
        public override IXsltContextVariable ResolveVariable(string prefix, string name)
        {
            return null;
        }

        private class EqualsFunction : IXsltContextFunction
        {
            public const string Namespace = "http://telrevex.local/";
            public const string FunctionName = "equals";

            public XPathResultType[] ArgTypes
            {
                get { return m_argTypes; }
            }

            private string GetStringFromInvokeArgument(object arg)
            {
                string str;
                if (arg is string)
                {
                    str = (string)arg;
                }
                else if (arg is XPathNodeIterator)
                {
                    XPathNodeIterator nliter = (XPathNodeIterator)arg;

                    if (nliter.MoveNext())
                    {
                        str = nliter.Current.ToString();
                    }
                    else
                    {
                        throw new ArgumentException("One of argument doesn't expand as string.");
                    }
                }
                else
                {
                    throw new ArgumentException("Equals() only support string or node path");
                }

                return str;
            }

            /// <summary>
            /// Compares both arguments after upper-casing them with the invariant culture, so
            /// windows xp and Windows XP are equal; any argument count other than two throws.
            /// </summary>
            public object Invoke(XsltContext xsltContext, object[] args, XPathNavigator docContext)
            {
                if (args.Length != 2)
                {
                    throw new ArgumentException("Equals() only takes two arguments");
                }

                string l_sArg1 = GetStringFromInvokeArgument(args[0]).ToUpper(CultureInfo.InvariantCulture);
                string l_sArg2 = GetStringFromInvokeArgument(args[1]).ToUpper(CultureInfo.InvariantCulture);

                return l_sArg1 == l_sArg2;
            }

            public int Maxargs
            {
                get
                {
                    return 2;
                }
            }

            public int Minargs
            {
                get
                {
                    return 2;
                }
            }

            public XPathResultType ReturnType
            {
                get
                {
                    return XPathResultType.Boolean;
                }
            }

            /// <summary>
            /// Both arguments are declared as Any, so the function accepts string literals and
            /// attribute paths alike.
            /// </summary>
            XPathResultType[] m_argTypes = { XPathResultType.Any, XPathResultType.Any };
        }
    }
}
