using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using Evritra.Tools.Logging;
using QualityStats.Services.FileDownloader;
using System;
using System.Collections.Generic;

namespace QualityStats.Services.ConversionManager
{
    internal sealed class ConversionManager : IConversionManager
    {
        #region Init

        /// <summary>
        /// Creates instance with the path to where the conversion file is found
        /// </summary>
        /// <param name="fileLocation">Application FieCache Location</param>
        /// <param name="appName">Application Name</param>
        /// <param name="appVersion">Application Version</param>
        public ConversionManager(string fileLocation, string appName, string appVersion)
        {
            if (string.IsNullOrEmpty(fileLocation))
            {
                throw new ArgumentNullException(fileLocation);
            }
            _conversionFileCacheLocation = fileLocation;
            _conversionFileName = string.Format("{0}-{1}.xml", appName,appVersion);
            _conversionFileAndPath = Path.Combine(_conversionFileCacheLocation, _conversionFileName);
            _standardTable = new List<ConversionMapping>();
            PopulateStandardTable(_standardTable); 
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Return what should appear when the conversion can not be determined.  
        /// The initial intended use is for web display to still show that there is an 
        /// id to translate but for some reason it cannot be done at this time. 
        /// </summary>
        public string UnknownValue
        {
            get
            {
                return "Unknown";
            }
        }
        #endregion


        #region Methods

        private void PopulateStandardTable(List<ConversionMapping> internalTable)
        {
            internalTable.Add(new ConversionMapping(1, "UserID"));
            internalTable.Add(new ConversionMapping(2, "Debug"));
            internalTable.Add(new ConversionMapping(3, "AppName"));
            internalTable.Add(new ConversionMapping(4, "CollectedDate"));
            internalTable.Add(new ConversionMapping(5, "CollectedAppVersion"));
            internalTable.Add(new ConversionMapping(6, "ReportedDate"));
            internalTable.Add(new ConversionMapping(7, "ReportedAppVersion"));
            internalTable.Add(new ConversionMapping(8, "MTM"));
            internalTable.Add(new ConversionMapping(9, "Brand"));
            internalTable.Add(new ConversionMapping(10, "SubBrand"));
            internalTable.Add(new ConversionMapping(11, "Family"));
            internalTable.Add(new ConversionMapping(12, "OSVersion"));
            internalTable.Add(new ConversionMapping(13, "Country"));
            internalTable.Add(new ConversionMapping(14, "Locale"));
            internalTable.Add(new ConversionMapping(15, "SessionID"));
            internalTable.Add(new ConversionMapping(16, "Reserved"));
            internalTable.Add(new ConversionMapping(17, "Reserved"));
            internalTable.Add(new ConversionMapping(18, "Reserved"));
            internalTable.Add(new ConversionMapping(19, "Reserved"));
        }

        /// <summary>
        /// Returns the Friendly Name from the conversion file that matches the value of the input id
        /// </summary>
        /// <param name="tableName">The name of the table that contains the id (i.e. eVarToString)</param>
        /// <param name="id">the id as it appears in the conversion table</param>
        /// <returns>Friendly Name</returns>
        /// <remarks>Example Row: 291426,SIH_OS_Version</remarks>
        public string IdToString(string tableName, int id)
        {
            string result = UnknownValue; // see property
            if (string.IsNullOrEmpty(tableName) == false)
            {
                var mappingTable = GetMappingTable(tableName);
                var tableEntry = GetTableEntry(mappingTable, id);
                if (tableEntry != null)
                {
                    result = tableEntry.FriendlyName;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the Friendly Names from the conversion file that match the values of the input eVar elements
        /// </summary>
        /// <param name="tableName">The name of the table that contains the id (i.e. eVarToString)</param>
        /// <param name="eVars">the eVar elements (including the number) as they appear in the conversion table</param>
        /// <returns>Friendly Names</returns>
        public List<string> EvarstoString(string tableName, eVarElement[] eVars)
        {
            List<string> result = new List<string>();
            if (string.IsNullOrEmpty(tableName) == false && eVars != null)
            {
                var mappingTable = GetMappingTable(tableName);
                ConversionMapping tableEntry;
                foreach(eVarElement eVar in eVars)
                {
                    tableEntry = GetTableEntry(mappingTable, eVar.Number);
                    if (tableEntry != null)
                    {
                        result.Add(tableEntry.FriendlyName);
                    }
                    else
                    {
                        result.Add("eVar" + eVar.Number.ToString()); //in the unlikely event the enum is not defined
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Checks flag to determine whether a conversion file has been loaded.
        /// </summary>
        public bool ConversionFileLoaded
        {
            get { return _conversionTables != null; }
        }

        /// <summary>
        /// Finds the mapping for the id, falling back to the standard table
        /// </summary>
        private ConversionMapping GetTableEntry(List<ConversionMapping> mappingTable, int id)
        {
            ConversionMapping mapping = null;
            if (mappingTable != null)
            {
                mapping = mappingTable.FirstOrDefault(x => x.Id.Equals(id.ToString()));
            }
            if(mapping == null)
            {
                mapping = _standardTable.FirstOrDefault(x => x.Id.Equals(id.ToString()));
            }
            return mapping;
        }

        /// <summary>
        /// Gets the table data that correspond to the passed string as a list of ConversionMappings
        /// </summary>
        /// <param name="tableName">The name of the table to look in (i.e. IdToString)</param>
        /// <returns>A conversion mapping</returns>
        private List<ConversionMapping> GetMappingTable(string tableName)
        {
            List<ConversionMapping> retVal = new List<ConversionMapping>();
            var data = DeserializeConversionFile();
            if (data != null && data.ConversionList != null)
            {
                ConversionData table = data.ConversionList.FirstOrDefault(x => x.TableName.Equals(tableName, StringComparison.OrdinalIgnoreCase));
                if (table != null)
                {
                    foreach(string pair in table.TableData.Split(';'))
                    {
                        string[] idAndName = pair.Split(',');
                        if (idAndName.Length == 2)
                        {
                            retVal.Add(new ConversionMapping(idAndName[0], idAndName[1]));
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Strips characters that are not valid in XML from the stream.
        /// Returns null when the stream is too large.
        /// </summary>
        private Stream CleanedStream(Stream dirtyStream)
        {
            MemoryStream cleanedStream = null;
            //size check in case this file is tampered with anyway.
            string toCleanString = string.Empty;
            if (dirtyStream.Length < 10000)
            {
                cleanedStream = new MemoryStream();
                StreamWriter sw = new StreamWriter(cleanedStream);
                using (StreamReader sr = new StreamReader(dirtyStream))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        var validXmlChar = line.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray() ;
                        toCleanString += new string(validXmlChar);
                    }
                }
                sw.Write(toCleanString);
                sw.Flush();
                cleanedStream.Position = 0;
            }
            return cleanedStream;
        }

        /// <summary>
        /// Deserialize Conversion File
        /// </summary>
        private QualityStatsConversion DeserializeConversionFile()
        {
            StreamReader srFile = null;
            //ensure we haven't deserialized already
            try
            {
                if (_conversionTables == null)
                {
                    // make sure can be trusted
                    if (SubscriptionFileDownloader.IsFileTrusted(_conversionFileAndPath, true))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(QualityStatsConversion));
                        srFile = new StreamReader(_conversionFileAndPath);
                        Stream cleanStream = CleanedStream(srFile.BaseStream);
                        if (cleanStream != null)
                        {
                            XmlReaderSettings readerSettings = new XmlReaderSettings
                            {
                                DtdProcessing = DtdProcessing.Ignore,
                                XmlResolver = null
                            };
                            using (XmlReader xmlReader = XmlReader.Create(cleanStream, readerSettings))
                            {
                                _conversionTables = (QualityStatsConversion)xmlSerializer.Deserialize(xmlReader);
                            }
                        }
                        else
                        {
                            _conversionTables = new QualityStatsConversion();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log(Logger.LogSeverity.Information, "Exception Thrown in DeserialzeConversionFile. {0}", e.Message);
            }
            finally
            {
                if (srFile != null)
                {
                    srFile.Close();
                }
            }

            return _conversionTables;
        }

        #endregion

        #region Members

        private readonly string _conversionFileName;
        private readonly string _conversionFileCacheLocation;
        private readonly string _conversionFileAndPath;
        private QualityStatsConversion _conversionTables;
        private List<ConversionMapping> _standardTable;

        #endregion
    }
}
