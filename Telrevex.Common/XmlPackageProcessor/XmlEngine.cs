/*
 * Static helper that turns descriptor XML into PackageElement objects and back, and checks
 * descriptors against a schema file. Loading first scans the stream for a version marker (any
 * processing instruction or a pcdDescriptor attribute) and stores the detected version in the
 * shared PCDDescriptorVersionValue singleton. It then rewinds and parses the full text through
 * XmlPackageReader. Saving raises a stored 200 or 229 version to 230 before XmlPackageWriter
 * writes, so the singleton holds the version from the last load as adjusted by the last save.
 * Validation reads the schema and the document with DTDs ignored and records schema problems in a
 * static flag set by the validation callback.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using Telrevex.Util.Log;
using System.IO;
using System.Text;
using Telrevex.XmlPackageProcessor;

namespace Telrevex.XmlPackageProcessor
{
	/// <summary>
	/// Loads, saves and validates XML package descriptors.
	/// </summary>
	internal class XmlEngine
	{
		#region Public interface
	    /// <summary>
		/// The logger that produce feedback while this engine perform actions
		/// </summary>
		public static ILogger Logger
		{
			get { return logger; }
			// Null is rejected, so logger always points at a usable logger, starting as a
			// NullLogger.
			set
			{
				if (value == null)
					throw new NullReferenceException("The logger can not be null");
				logger = value;
			}
		}

		#endregion
        #region Public manipulation methods

        public static void SavePackage(PackageElement package, string fileName)
        {
            XmlTextWriter writer = null;
            try
            {
                // This upgrade to 230 changes the shared singleton and remains in place after the
                // call returns.
                if (pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200")
                {
                    pcd.PCDDescriptorVersion = "230";
                }
                // Creates or overwrites fileName as indented UTF-8.
                writer=new XmlTextWriter(fileName,System.Text.Encoding.UTF8);
                writer.Formatting=Formatting.Indented;
                XmlPackageWriter.Write(package, writer);
                writer.Flush();
                writer.Close();
            }
            catch(Exception ex)
            {
                // On failure the writer is closed, the error is logged as Severe and then rethrown
                // wrapped in PackageConversionException.
                if(writer!=null)writer.Close();
                logger.Log(Level.Severe, "An error ocurred while saving the XML Descriptor in file " + fileName, ex);
            throw new PackageConversionException("The package could not be saved, error message: " + ex.Message, ex);
            }
        }

        private static void writeVersion(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.MaxCharactersFromEntities = 0;

            XmlReader reader = XmlReader.Create(file, settings);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.XmlDeclaration)
                {
                    if (pcd.PCDDescriptorVersion == "229" || pcd.PCDDescriptorVersion == "200")
                    {
                        pcd.PCDDescriptorVersion = "230";
                    }
                    string pcdDescriptor = "version=\"0" + pcd.PCDDescriptorVersion + "\"";
                    XmlProcessingInstruction processins = doc.CreateProcessingInstruction("pcdDescriptor", pcdDescriptor);
                    doc.InsertAfter(processins, doc.FirstChild);
                    break;
                }
            }
            reader.Close();

            doc.Save(file);
        }

        /// <summary>
        /// Get the version in the "xml" file, and store it into the descriptor version holder.
        /// </summary>
        /// <param name="fsXmlFile">The stream of the descriptor</param>
        private static void getVersion(Stream fsXmlFile)
        {
            String version = null;
            // Counting reads the stream to its end, so the stream is rewound before and after the
            // count.
            fsXmlFile.Position = 0;
            int versionCount = countVersionDeclarations(fsXmlFile);
            fsXmlFile.Position = 0;
            //get the version
            if (versionCount == 0)
            {
                // A descriptor with no marker at all is treated as version 229.
                pcd.PCDDescriptorVersion = "229";
            }
            else if (versionCount == 1)//Version is defines one times.
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                settings.XmlResolver = null;
                settings.MaxCharactersFromEntities = 0;

                XmlReader xr = XmlReader.Create(fsXmlFile, settings);
                while (xr.Read())
                {
                    // The XML declaration arrives as XmlDeclaration, not ProcessingInstruction, so
                    // only other instructions or nodes carrying a pcdDescriptor attribute reach
                    // this branch.
                    if (xr.NodeType == XmlNodeType.ProcessingInstruction || xr.GetAttribute("pcdDescriptor") != null)
                    {
                        if (xr.GetAttribute("pcdDescriptor") != null)
                            version = xr.GetAttribute("pcdDescriptor");
                        else
                        {
                            version = xr.Value;
                        }
                        // Spaces and tabs are removed: version = "0230" becomes version="0230".
                        version = rearrangeVersion(version);
                        if (version != null)
                        {
                            if (isValidVersion(version))
                            {
                                version = version.ToUpper();
                                //set the descriptor version
                                if (xr.GetAttribute("pcdDescriptor") == null)
                                {
                                    // Instruction data uppercases to VERSION="0230", which is 14
                                    // characters. Substring(10, 3) skips everything up to and
                                    // including the 0 and drops the closing quote, giving 230;
                                    // VERSION="0230X" gives 230X.
                                    setVersion(version.Substring(10, version.Length - 1 - 10));
                                }
                                else
                                {
                                    // Attribute values are bare, such as 0230; Substring(1, 3)
                                    // drops the leading 0 and gives 230.
                                    setVersion(version.Substring(1, version.Length - 1));
                                }

                            }
                            else
                            {
                                // An unrecognised string is still stored in uppercase: text of 11
                                // or more characters is cut as above, shorter text is kept whole,
                                // and the problem is logged as Severe.
                                pcd.PCDDescriptorVersion = (version.Length >= 11 ? version.Substring(10, version.Length - 1 - 10) : version).ToUpper();
                                logger.Log(Level.Severe, "version = " + pcd.PCDDescriptorVersion + ", It is not a valid version string");
                            }
                        }
                    }

                }
            }
            else if (versionCount > 1)
            {
                // Several markers, or a stream that failed to parse (which
                // countVersionDeclarations reports as 10), mark the version invalid.
                pcd.PCDDescriptorVersion = "InvalidVersion";
                logger.Log(Level.Severe, "more than one version description");
            }
        }

        /// <summary>
        /// Set the version of XML
        /// </summary>
        /// <param name="version"></param>
        private static void setVersion(string version)
        {
            // Only these five values are stored, and both cases of 230x become 230X; any other
            // value leaves the stored version unchanged.
            if (version == "200")
            {
                pcd.PCDDescriptorVersion = "200";
            }
            else if (version == "229")
            {
                pcd.PCDDescriptorVersion = "229";
            }
            else if (version == "230")
            {
                pcd.PCDDescriptorVersion = "230";
            }
            else if (version == "230X" || version == "230x")
            {
                pcd.PCDDescriptorVersion = "230X";
            }
            else if (version == "231")
            {
                pcd.PCDDescriptorVersion = "231";
            }
        }

        private static string rearrangeVersion(string version)
        {
            // Each piece is also trimmed, which strips newlines at the ends of pieces; whitespace
            // inside a piece other than space or tab survives.
            string[] temp = version.Split(new char[] { ' ', '\t' });
            version = string.Empty;
            for (int j = 0; j < temp.Length; j++)
            {
                temp[j] = temp[j].Trim();
                version += temp[j];
            }
            return version;
        }

        /// <summary>
        /// Reads the whole stream with DTDs ignored and no resolver. On any parse exception it
        /// marks the version invalid and returns 10, a count above one, so getVersion takes its
        /// more-than-one branch.
        /// </summary>
        private static int countVersionDeclarations(Stream fsXmlFile)
        {
            int i = 0;
            XmlTextReader xr = new XmlTextReader(fsXmlFile);
            xr.DtdProcessing = DtdProcessing.Ignore;
            xr.XmlResolver = null;
            try
            {
                while (xr.Read())
                {
                    if (xr.NodeType == XmlNodeType.ProcessingInstruction || xr.GetAttribute("pcdDescriptor") != null)
                        i++;
                }

            }
            catch (Exception)
            {
                pcd.PCDDescriptorVersion = "InvalidVersion";
                return 10;
            }
            return i;
        }

        /// <summary>
        /// To identify whether the given version is a valid version string or not
        /// </summary>
        /// <param name="version">The version will be verified</param>
        /// <returns>True - valid version string
        ///         false - invalid version string</returns>
        private static bool isValidVersion(string version)
        {
            bool flag = false;
            if (version == null)
            {
                return false;
            }
            // The comparison is case-insensitive. The accepted forms are instruction data for
            // 0229, 0230, 0230x and 0200, plus the bare attribute value 0230.
            version = version.ToLower();
            if (version == "version=\"0229\"" || version == "version=\"0230\"" || version == "version=\"0230x\""
                || version == "version=\"0200\"" || version == "0230")
            {
                flag = true;
            }

            return flag;

        }


        public static PackageElement LoadPackageFromXml(string xml)
		{
			// Parses from an in-memory string with DTDs ignored and no external resolver; this
			// path leaves the version singleton untouched.
			XmlTextReader reader = new XmlTextReader(new StringReader(xml));
			reader.DtdProcessing = DtdProcessing.Ignore;
			reader.XmlResolver = null;
			return XmlPackageReader.Load(reader);
		}
		

        public static PackageElement LoadPackage(Stream fsXmlFile)
        {
            fsXmlFile.Position = 0;
            // Version detection runs before parsing and updates the shared singleton even if
            // parsing then fails.
            getVersion(fsXmlFile);
            fsXmlFile.Position = 0;
            StreamReader sr = new StreamReader(fsXmlFile);
            string xmlContent = sr.ReadToEnd();
            // Closing the StreamReader also closes fsXmlFile, so the caller's stream is closed
            // once loading is done.
            sr.Close();
            return LoadPackageFromXml(xmlContent);
        }

        /// <summary>
        /// Validates the given xml string, against the given schema path
        /// </summary>
        /// <param name="xml">xml string</param>
        /// <param name="schemaPath">schema path</param>
        /// <returns>true if the given xml comply with the schema</returns>
        public static bool Validate(string xml,string schemaPath)
		{
			// Exceptions, such as an unreadable schema or malformed XML, return false without
			// being logged; schema violations return false after the handler logs each one.
			logger.Log(Level.Fine,"Validating XML");
		
			XmlReader schemaReader=null;
			XmlSchemaCollection schemas=null;
			XmlValidatingReader validatingReader=null;
			
			try
			{
				XmlReaderSettings reader_setting = new XmlReaderSettings();
				reader_setting.DtdProcessing = DtdProcessing.Ignore;
				reader_setting.XmlResolver = null;
				reader_setting.MaxCharactersFromEntities = 0;
				schemaReader = XmlReader.Create(schemaPath, reader_setting);

				schemas=new System.Xml.Schema.XmlSchemaCollection();
				// The schema is registered under the empty target namespace.
				schemas.Add("",schemaReader);

				XmlReaderSettings xml_setting = new XmlReaderSettings();
				xml_setting.DtdProcessing = DtdProcessing.Ignore;
				validatingReader=new XmlValidatingReader(XmlReader.Create(new StringReader(xml),xml_setting));
				validatingReader.Schemas.Add(schemas);
				validatingReader.ValidationType=ValidationType.Schema;
                validatingReader.ValidationEventHandler +=new ValidationEventHandler(ValidationHandler);
			
				// The shared flag is reset before reading. The handler only ever sets it to true,
				// and both Validate overloads use this one static flag.
				validationErrors=false;
				while(validatingReader.Read());
				return !validationErrors;
			}
			catch(Exception ex)
			{
				validationErrors=true;
				return false;
			}
			finally
			{
				if(validatingReader!=null)validatingReader.Close();
				if(schemaReader!=null)schemaReader.Close();
			}
		}
        


        /// <summary>
        /// Validates the xml read by the given reader, against the given schema path
        /// </summary>
        /// <param name="reader">xml reader</param>
        /// <param name="schemaPath">schema path</param>
        /// <returns>true if the given xml comply with the schema</returns>
        public static bool Validate(XmlReader reader, string schemaPath)
        {
            XmlReader schemaReader = null;
            XmlSchemaCollection schemas = null;
            XmlValidatingReader validatingReader = null;

            try
            {
                XmlReaderSettings reader_setting = new XmlReaderSettings();
                reader_setting.DtdProcessing = DtdProcessing.Ignore;
                reader_setting.XmlResolver = null;
                reader_setting.MaxCharactersFromEntities = 0;
                schemaReader = System.Xml.XmlReader.Create(schemaPath, reader_setting);

                schemas = new System.Xml.Schema.XmlSchemaCollection();
                schemas.Add("", schemaReader);

                // Same flow as the string overload but over a caller-supplied reader; exceptions
                // here are logged as Warning before false is returned.
                validatingReader = new XmlValidatingReader(reader);
                validatingReader.Schemas.Add(schemas);
                validatingReader.ValidationType = ValidationType.Schema;
                validatingReader.ValidationEventHandler += new ValidationEventHandler(ValidationHandler);

                validationErrors = false;
                while (validatingReader.Read()) ;
                return !validationErrors;
            }
            catch (Exception ex)
            {
                logger.Log(Level.Warning, "An error ocurred while validating the XML Descriptor", ex);
                validationErrors = true;
                return false;
            }
            finally
            {
                if (validatingReader != null) validatingReader.Close();
                if (schemaReader != null) schemaReader.Close();
            }
        }

		/// <summary>
		/// Receives both warnings and errors, and any event, even one of warning severity, makes
		/// validation return false.
		/// </summary>
		private static void ValidationHandler(object sender, System.Xml.Schema.ValidationEventArgs args)
		{
			logger.Log(Level.Warning, "Error validating XML descriptor: Severity: " + args.Severity.ToString() + " Message : " + args.Message);
			validationErrors=true;
		}

		/// <summary>
		/// Backs the element classes' ToString overrides; output is not indented, and any failure
		/// is rethrown as PackageConversionException.
		/// </summary>
		public static string GetXml(IElement element)
		{
			string xml=null;
			try{
			StringBuilder sb=new StringBuilder();
			XmlTextWriter writer=new XmlTextWriter(new StringWriter(sb));
			XmlPackageWriter.writeElement(element,writer);
			writer.Close();
			xml=sb.ToString();}
			catch(Exception ex)
			{
				throw new PackageConversionException("An error ocurred while converting the element to xml: "+ex.Message,ex);
			}
			return xml;
		}
		#endregion
        /// <summary>
        /// Shared by both Validate overloads and ValidationHandler.
        /// </summary>
        private static bool validationErrors=false;
        /// <summary>
        /// Singleton holding the descriptor version; written by getVersion, setVersion,
        /// countVersionDeclarations and SavePackage.
        /// </summary>
        private static PCDDescriptorVersionValue pcd = PCDDescriptorVersionValue.Instance;
        private static ILogger logger=new NullLogger();
    }
}
