/*
 * Wraps one package descriptor for loading, validating, filling file details and saving. A caller
 * sets File, which also fixes the directory used to find package files. The descriptor stream then
 * goes to LoadFromFile, which parses it through XmlEngine into the package field. Valid checks
 * that package against the Schema path, and HasRequireFiles walks the package's file lists to fill
 * checksum and size for each file found beside the descriptor. SaveToFile writes the package back
 * to File, and the Logger set here is pushed into the static loggers of XmlEngine,
 * XmlPackageReader and XmlPackageWriter.
 */
using System;
using System.IO;
using System.ComponentModel;
using Telrevex.Util.Log;
using Telrevex.XmlPackageProcessor.Util;
using System.Xml.Schema;
using System.Xml;

namespace Telrevex.XmlPackageProcessor
{

    /// <summary>
    /// Derives from Component so an IContainer can own it and dispose it together with its other
    /// components.
    /// </summary>
    public class PackageProcessor : System.ComponentModel.Component
    {
        private System.ComponentModel.Container components;
        /// <summary>
        /// Descriptor path; assigned only through File, which also recomputes path.
        /// </summary>
        private string file;
        /// <summary>
        /// Full directory of file; FillFileInfo joins each package file name onto it.
        /// </summary>
        private string path;
        private string schema;
        /// <summary>
        /// Parsed descriptor; null until LoadFromFile succeeds, and set back to null when a load
        /// fails.
        /// </summary>
        private PackageElement package;
        /// <summary>
        /// Starts as a NullLogger so logging calls need no null checks; the Logger setter keeps it
        /// non-null.
        /// </summary>
        private ILogger logger = new NullLogger();


        #region PackageProcessor construction

        public PackageProcessor(System.ComponentModel.IContainer container)
        {
            // Registering with the container makes the container dispose this processor when the
            // container itself is disposed.
            container.Add(this);
            InitializeComponent();
        }
        public PackageProcessor()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion


        #region Public interface

        public ILogger Logger
        {
            get { return logger; }
            // Null is rejected. The value is also assigned to static loggers on three other types,
            // so the processor that set it last decides logging for all of them.
            set
            {
                if (value == null)
                    throw new NullReferenceException("The logger can not be null");
                logger = value;
                XmlEngine.Logger = logger;
                XmlPackageReader.Logger = logger;
                XmlPackageWriter.Logger = logger;
            }
        }
        public PackageElement Package {
            get { return (PackageElement)Misc.Clone(package); }
            set
            {
                // The setter rejects null; both the getter and the setter pass the package through
                // Misc.Clone.
                if (value == null)
                    throw new NullReferenceException("The package value is null");
                package = (PackageElement)Misc.Clone(value);
            }
        }

        public string File
        {
            get { return file; }
            // Rejects null and derives path at once: C:\pkg\desc.xml gives path C:\pkg, and
            // FileInfo resolves a relative name against the current directory.
            set {
                if (value == null)
                    throw new NullReferenceException("The file name is null");
                file = value;
                extractPathFromFile();
            }
        }

        public string Schema
        {
            get { return schema; }
            set {
                if (value == null)
                    throw new NullReferenceException("The schema path file is null");
                schema = value; 
            }
        }

        /// <summary>
        /// Re-validates on every read and throws when package or schema is unset, so it needs a
        /// successful LoadFromFile first.
        /// </summary>
        public bool Valid
        {
            get { return validate(); }
        }

        /// <summary>
        /// Not a pure query: each read rewrites CRC and Size on the package's file elements.
        /// </summary>
        public bool HasRequireFiles
        {
            get { return fillFilesInfo(); }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Validates the package's string form against the schema file; an exception inside
        /// XmlEngine.Validate yields false instead of propagating.
        /// </summary>
        private bool validate()
        {
            if (package == null)
                throw new NullReferenceException("The package is null");
            if (schema == null)
                throw new NullReferenceException("The file name is null");
            logger.Log(Level.Info, "Validating the XML Descriptor " + file + " against the schema " + schema);
            bool ret = false;
            if(package!=null)
                ret = XmlEngine.Validate(package.ToString(), schema);
            return ret;
        }

        private void extractPathFromFile()
        {
            if (file != null)
            {
                FileInfo info = new FileInfo(file);
                path = info.Directory.FullName;
            }
        }

        /// <summary>
        /// Lists run in the order Installers, Readmes, Licenses, Externals. Because of &amp;&amp;,
        /// the first file that cannot be found stops all later filling, and the remaining files
        /// keep their old CRC and Size. A package with no Files counts as true.
        /// </summary>
        private bool fillFilesInfo()
        {
            bool ret = true;

            if (package.Files != null)
            {
                ret = ret && fillFileInfoFromList(package.Files.Installers);
                ret = ret && fillFileInfoFromList(package.Files.Readmes);
                ret = ret && fillFileInfoFromList(package.Files.Licenses);
                ret = ret && fillFileInfoFromList(package.Files.Externals);
            }
            return ret;
        }

        /// <summary>
        /// A null list counts as satisfied; after the first false, FillFileInfo is not called for
        /// the rest of the list.
        /// </summary>
        private bool fillFileInfoFromList(FileList list)
        {
            bool ret = true;

            if (list != null)
            {
                foreach (FileElement file in list)
                {
                    ret = ret && FillFileInfo(file);
                }
            }
            return ret;
        }
        #endregion
        #region public methods
        /// <summary>
        /// File is required even though the data comes only from the stream, because it feeds the
        /// log message. Errors are logged as Severe and not rethrown, so a failed load shows only
        /// as a null package.
        /// </summary>
        public void LoadFromFile(Stream fsXmlFile)
        {
            if (file == null)
                    throw new NullReferenceException("The file name is null");
            logger.Log(Level.Info, "Loading XML Descriptor from " + file);
            try
            {
                package = XmlEngine.LoadPackage(fsXmlFile);
                logger.Log(Level.Info, "XML Descriptor loaded");
            }
            catch (Exception ex)
            {
                package = null;
                logger.Log(Level.Severe, "Error loading the XML Descriptor", ex);
            }
        }

        /// <summary>
        /// Writes to the path in File; XmlEngine.SavePackage logs a failure and throws
        /// PackageConversionException, which reaches the caller.
        /// </summary>
        public void SaveToFile()
        {
            if (file == null)
                throw new NullReferenceException("The file name is null");
            logger.Log(Level.Info, "Saving XML Descriptor to " + file);
            XmlEngine.SavePackage(package, file);
            logger.Log(Level.Info, "XML Descriptor saved");
        }

        public bool FillFileInfo(FileElement fileElement)
        {
            if (fileElement != null && fileElement.Name != null)
            {
                // Example: path C:\pkg and Name setup.exe give C:\pkg\setup.exe; path comes only
                // from the File setter, so File must be assigned first.
                string absoluteFile = path + "\\" + fileElement.Name;
                if (FileManager.FileExists(absoluteFile))
                {
                    fileElement.CRC = FileManager.GetSHA256(absoluteFile);
                    fileElement.Size = FileManager.GetSize(absoluteFile);
                    return true;
                }
            }
            // Returns false and leaves the element untouched when the element or its Name is null
            // or when the file does not exist.
            return false;
        }


        /// <summary>
        /// Validates a descriptor file against the given schema.
        /// </summary>
        /// <param name="descriptorPath">The descriptor which is about to be validated</param>
        /// <param name="schemaPath">The path of the schema against which the validation is performed</param>
        /// <returns>TRUE/FALSE</returns>
        public static bool ValidateDescriptor(string descriptorPath, string schemaPath)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // DTDs are ignored and entity expansion is capped at zero characters while the
            // descriptor is read.
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.MaxCharactersFromEntities = 0;

            // The using block disposes the reader after XmlEngine.Validate has read it to the end.
            using (XmlReader reader = XmlReader.Create(descriptorPath, settings))
            {
                return XmlEngine.Validate(reader, schemaPath);
            }

        }
        #endregion
    }
}
