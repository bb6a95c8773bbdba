/*
 * Wraps one update package descriptor and derives from it the title, summary and URL text,
 * expanded install commands, and FileToDownloadBean lists for installers, external files, readmes,
 * licenses and the descriptor XML. The path-and-stream constructor parses the descriptor and
 * splits the path into LocalPath and FileName. ServerURL, RepositoryLocation and RepositoryType
 * feed every download bean, and PRELOAD drops installer and external beans and extract commands.
 * Language choices prefer the NLS readme/license language, or the OS language for summary and URL,
 * then the descriptor default. Detection is delegated to a lazily created UpdateDetector.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.Serialization;

using Tvsu.Environment;
using Telrevex.Util;
using Tvsu.Nls;
using Tvsu.Gur;

using Telrevex.XmlPackageProcessor;
using Telrevex.FileDownloader;
using Tvsu.UpdateHistory;

namespace Tvsu.Beans
{
    /// <summary>
    /// Update
    /// </summary>
    [Serializable]
    public class Update : ISerializable
    {
        /// <summary>
        /// Created only by the path-and-stream constructor and kept out of serialization, so a
        /// deserialized Update has none.
        /// </summary>
        [NonSerialized()]
        private PackageProcessor packageProcessor;
        /// <summary>
        /// Kept out of serialization; stays null until LoadUpdateDetector or LoadUpdateCoreqs
        /// creates one bound to this Update.
        /// </summary>
        [NonSerialized()]
        private UpdateDetector detector;

        /// <summary>
        /// Every constructor but the deserializing one starts at CANDIDATE; deserialization
        /// restores the stored value.
        /// </summary>
        private UpdateStatus status;
        private PackageElement packageElement;
        private long deferredDate;
        private string fileName;
        /// <summary>
        /// Prefix for every bean's ServerPath; file names are appended with no separator in
        /// between, so the value has to end with its own separator.
        /// </summary>
        private string serverURL;
        /// <summary>
        /// Folder part of the descriptor path including its trailing backslash, e.g. C:\repo\pkg\,
        /// used as the prefix for every bean's LocalPath.
        /// </summary>
        private string localPath;
        /// <summary>
        /// Static, so one value is shared by all Update instances; GetObjectData writes it, but
        /// DeSerialize only visits instance fields and does not restore it.
        /// </summary>
        private static string language;
        /// <summary>
        /// Cache written by the Title getter; when no description matches on a later read, this
        /// earlier value is returned.
        /// </summary>
        private string title;

        /// <summary>
        /// Schema file names chosen by descriptor version in the path-and-stream constructor and
        /// appended to the install directory.
        /// </summary>
        private const string SCHEMA229 = "PCDSchema2_29.xsd";
        private const string SCHEMA230 = "PCDSchema2_30.xsd";
        private const string SCHEMA230X = "PCDSchema2_30X.xsd";
        private const string SCHEMA231 = "PCDSchema2_31.xsd";


        private long installDate;
        /// <summary>
        /// These two describe the descriptor file itself; GetXmlDescriptorFile copies them into the
        /// bean's Size and CRC.
        /// </summary>
        private long xMLFileSize;
        private string xMLSHA256;
        /// <summary>
        /// PRELOAD here removes extract commands and makes GetFiles return no installer or external
        /// beans.
        /// </summary>
        private RepositoryTypes repositoryType;

        /// <summary>
        /// Field initializers run in every constructor, including the deserializing one, so this is
        /// true unless DisplayLicense is set to false; LicenseAvailable checks it first.
        /// </summary>
        private bool displayLicense = true;

        /// <summary>
        /// Copied into every bean GetFiles builds; starts empty rather than null.
        /// </summary>
        private string repositoryLocation = string.Empty;

        /// <summary>
        /// Blank update in CANDIDATE status; Package and the paths stay unset until assigned.
        /// </summary>
        public Update()
        {
            Status = UpdateStatus.CANDIDATE;
        }

        public Update(RepositoryTypes type)
        {
            Status = UpdateStatus.CANDIDATE;
            RepositoryType = type;
        }

        /// <summary>
        /// Parses a descriptor from fsXmlFile, using path both for PackageProcessor.File and for
        /// LocalPath and FileName. Loading comes first because the schema is chosen from the loaded
        /// PCDDescriptorVersion; the parsed package is then published through Package.
        /// </summary>
        public Update(string path, Stream fsXmlFile)
        {
            string SCHEMA = string.Empty;
            packageProcessor = new PackageProcessor();
            packageProcessor.File = path;
            packageProcessor.LoadFromFile(fsXmlFile);
            Status = UpdateStatus.CANDIDATE;
            if (packageProcessor.Package != null && packageProcessor.Package.PCDDescriptorVersion != null)
            {
                // ToUpper lets "230x" match; "200" shares the 2.29 schema with "229". An unknown
                // version, a missing package or a missing version leaves SCHEMA empty, so Schema
                // becomes the install directory alone.
                switch (packageProcessor.Package.PCDDescriptorVersion.ToUpper())
                {
                    case "200": SCHEMA = SCHEMA229; break;
                    case "229": SCHEMA = SCHEMA229; break;
                    case "230": SCHEMA = SCHEMA230; break;
                    case "230X": SCHEMA = SCHEMA230X; break;
                    case "231": SCHEMA = SCHEMA231; break;
                    default: SCHEMA = ""; break;
                }
            }
            packageProcessor.Schema = Tvsu.Environment.EnvironmentManager.InstallDirectory + SCHEMA;
            Package = packageProcessor.Package;

            // Keeps everything up to and including the last backslash: for C:\repo\pkg\abc.xml,
            // LastIndexOf gives 11 and LocalPath is C:\repo\pkg\.
            LocalPath = path.Substring(0, path.LastIndexOf(@"\") + 1);
            // Takes the remainder after that backslash: length 19 minus 11 for C:\repo\pkg minus 1
            // gives 7, so FileName is abc.xml. A path with no backslash makes Substring(0, -1)
            // throw ArgumentOutOfRangeException.
            FileName = path.Substring(path.LastIndexOf(@"\") + 1, path.Length - path.Substring(0, path.LastIndexOf(@"\")).Length - 1);
        }

        /// <summary>
        /// deserializer
        /// </summary>
        public Update(SerializationInfo info, StreamingContext context)
        {
            // Field initializers have already run before this body, so a field without stored data
            // keeps its initial value.
            DeSerialize(info, context, this);
        }

        /// <summary>
        /// Walks every instance field, public or not, of obj's runtime type and fills it from the
        /// entry whose key equals the field name. A failure for one field, such as a missing key or
        /// a type mismatch, is swallowed and that field keeps its current value; the NonSerialized
        /// detector and packageProcessor end up this way.
        /// </summary>
        public void DeSerialize(SerializationInfo info, StreamingContext context, Object obj)
        {
            foreach (var mi in obj.GetType().GetFields(System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic |
                System.Reflection.BindingFlags.Instance))
            {
                try
                {
                    String keyName = mi.Name;
                    Object value = info.GetValue(keyName, mi.FieldType);
                    mi.SetValue(obj, value);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Keys must equal the field names, since DeSerialize matches entries to fields by name;
        /// renaming a field without changing its key here loses that value on the round trip. The
        /// schema constants are written but, being static, are never read back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("status", status);
            info.AddValue("packageElement", packageElement);
            info.AddValue("deferredDate", deferredDate);
            info.AddValue("fileName", fileName);
            info.AddValue("serverURL", serverURL);
            info.AddValue("localPath", localPath);
            info.AddValue("language", language);
            info.AddValue("title", title);
            info.AddValue("SCHEMA229", SCHEMA229);
            info.AddValue("SCHEMA230", SCHEMA230);
            info.AddValue("SCHEMA230X", SCHEMA230X);
            info.AddValue("SCHEMA231", SCHEMA231);
            info.AddValue("installDate", installDate);
            info.AddValue("xMLFileSize", xMLFileSize);
            info.AddValue("repositoryType", repositoryType);
            info.AddValue("repositoryLocation", repositoryLocation);
        }

        /// <summary>
        /// Gets Update Id
        /// </summary>
        public string Id
        {
            // Needs Package to be set; an Update built with the default constructor throws here
            // until then.
            get { return this.packageElement.Id; }
        }

        public UpdateDetector Detector
        {
            get
            {
                return detector;
            }
            set
            {
                detector = value;
            }
        }

        /// <summary>
        /// Gets or sets Update install status
        /// </summary>
        public UpdateStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }

        public PackageElement Package
        {
            get { return packageElement; }
            set { packageElement = value; }
        }

        public string RepositoryLocation
        {
            get { return repositoryLocation; }
            set { repositoryLocation = value; }
        }

        /// <summary>
        /// Gets or sets DeferredDate
        /// </summary>
        public long DeferredDate
        {
            get { return this.deferredDate; }
            set { this.deferredDate = value; }
        }

        /// <summary>
        /// Gets or sets File Name
        /// </summary>
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Gets or sets Server URL
        /// </summary>
        public string ServerURL
        {
            get
            {
                return this.serverURL;
            }
            set { this.serverURL = value; }
        }

        /// <summary>
        /// Gets and sets the Local Path, 
        /// </summary>
        public string LocalPath
        {
            get { return this.localPath; }
            set { this.localPath = value; }
        }

        /// <summary>
        /// Reads and writes the static language field shared by every Update.
        /// </summary>
        public static string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Reads the descriptor's disk space requirement directly, so Package and its
        /// DiskSpaceNeeded element must be present.
        /// </summary>
        public long DiskSpaceNeeded
        {
            get
            {
                return Package.DiskSpaceNeeded.Space;
            }
        }

        /// <summary>
        /// Sums Size over every installer entry regardless of RepositoryType, unlike GetFiles,
        /// which returns none for PRELOAD; e.g. installers of 1000 and 2500 give 3500, and no
        /// installer list gives 0.
        /// </summary>
        public long DownloadSize
        {
            get
            {
                long downloadSize = 0;
                if (Package.Files.Installers != null)
                {
                    foreach (FileElement install in (ElementList)Package.Files.Installers)
                    {
                        downloadSize += install.Size;
                    }
                }
                return downloadSize;
            }
        }

        public string Title
        {
            get
            {
                // Scans the descriptions once: a match on the NLS readme/license language returns
                // at once, while a match on the default language is stored and used only if no
                // later entry matches the readme language. Both comparisons ignore case. E.g.
                // Descs [EN, JP], default EN, readme language JP: EN is stored at index 0, then JP
                // is returned at index 1.
                for (int i = 0; i < Package.Title.Descs.Length; i++)
                {
                    if (StringUtilities.Compare(Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense, Package.Title.Descs[i].Id.ToString(), true))
                    {
                        return title = Package.Title.Descs[i].Value;
                    }
                    if (StringUtilities.Compare(Package.Title.Default.ToString(), Package.Title.Descs[i].Id.ToString(), true))
                    {
                        title = Package.Title.Descs[i].Value;
                    }
                }
                return title;
            }
        }

        public ManualInstallCommands GetManualInstallCommands
        {
            get
            {
                // Null when the descriptor has no ManualInstall section; otherwise filled with the
                // extract command, the type and the command chosen by ManualCmdlineElement.
                ManualInstallCommands ic = null;
                if (Package.ManualInstall != null)
                {
                    ic = new ManualInstallCommands();
                    // Preload repositories get no extract command, here and in GetInstallCommands.
                    if (Package.ExtractCommand != null && RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        ic.ExtractCommand = PathExpander.getExpandedPath(Package.ExtractCommand.Command, true);
                    }
                    ic.Type = Package.ManualInstall.Type;

                    // Assumes ManualInstall has a Cmdline entry for the readme language or for the
                    // default language.
                    CmdlineElement cmd = ManualCmdlineElement;
                    ic.ManualInstallCommand = PathExpander.getExpandedPath(cmd.Commad, true);
                    ic.UserContext = cmd.UserContext;
                }
                return ic;
            }
        }

        private CmdlineElement ManualCmdlineElement
        {
            get
            {
                // An exact, case-sensitive match of the entry Id text with the readme language
                // wins immediately; otherwise the last entry whose Id equals the default is
                // returned, or null if none does.
                CmdlineElement cmdline = null;
                Language defaultCmd = packageElement.ManualInstall.Default;
                foreach (CmdlineElement cmd in packageElement.ManualInstall.Cmdline)
                {
                    if (cmd.Id.ToString() == Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return cmd;
                    }
                    if (cmd.Id == defaultCmd)
                    {
                        cmdline = cmd;
                    }
                }
                return cmdline;
            }
        }
        /// <summary>
        /// Gets Update Install Commands
        /// </summary>
        public InstallCommands GetInstallCommands
        {
            get
            {
                // Null without an Install section. Otherwise builds InstallCommands from the
                // extract command (unless PRELOAD), the local path, the type and return-code
                // rules, then either INF data or a command line depending on the install type.
                InstallCommands ic = null;
                if (Package.Install != null)
                {
                    ic = new InstallCommands();
                    if (Package.ExtractCommand != null && RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        ic.ExtractCommand = PathExpander.getExpandedPath(Package.ExtractCommand.Command, true);
                    }
                    ic.LocalPath = LocalPath;

                    ic.Type = Package.Install.Type;
                    ic.ReturnType = Package.Install.ReturnType;
                    // RC and RCfailure are mutually exclusive: whichever one ReturnType names is
                    // copied and the other is cleared to null; any other ReturnType leaves both as
                    // InstallCommands initializes them.
                    if (Package.Install.ReturnType == ReturnCodeType.RC)
                    {
                        ic.RC = Package.Install.RC;
                        ic.RCfailure = null;
                    }
                    else if (Package.Install.ReturnType == ReturnCodeType.RCfailure)
                    {
                        ic.RCfailure = Package.Install.RCfailure;
                        ic.RC = null;
                    }

                    // An empty RCcancel is not copied, leaving the InstallCommands value in place.
                    if (Package.Install.RCcancel != "")
                    {
                        ic.RCcancel = Package.Install.RCcancel;
                    }

                    // INF installs take the INF file, manufacturer and device descriptors from
                    // InfLineElement and set no InstallCommand; other types take a command line
                    // instead. Both branches assume a matching entry exists.
                    if (Package.Install.Type == InstallType.INF)
                    {
                        INFCmdElement inf = InfLineElement;
                        ic.InfFile = PathExpander.getExpandedPath(inf.INFfile);
                        ic.Manufacturer = inf.MFG;
                        ic.DeviceDescriptors = inf.DeviceDesc;
                    }
                    else
                    {
                        CmdlineElement cmd = CmdlineElement;
                        ic.InstallCommand = PathExpander.getExpandedPath(cmd.Commad, true);
                        ic.UserContext = cmd.UserContext;
                    }
                }
                return ic;
            }
        }

        private CmdlineElement CmdlineElement
        {
            get
            {
                // Same rule as ManualCmdlineElement, over the Install command lines: exact
                // readme-language match first, else the last entry equal to the default language,
                // else null.
                CmdlineElement cmdline = null;
                Language defaultCmd = packageElement.Install.Default;
                foreach (CmdlineElement cmd in packageElement.Install.Cmdline)
                {
                    if (cmd.Id.ToString() == Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return cmd;
                    }
                    if (cmd.Id == defaultCmd)
                    {
                        cmdline = cmd;
                    }
                }
                return cmdline;
            }
        }

        private INFCmdElement InfLineElement
        {
            get
            {
                // No INF command list gives null; otherwise the readme-language entry is returned,
                // falling back to the last default-language entry.
                if (packageElement.Install.INFCmd == null)
                {
                    return null;
                }
                INFCmdElement[] infCmds = packageElement.Install.INFCmd;
                Language defaultInf = packageElement.Install.Default;
                INFCmdElement infline = null;
                foreach (INFCmdElement inf in infCmds)
                {
                    if (inf.Id.ToString() == Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense)
                    {
                        return inf;
                    }
                    if (inf.Id == defaultInf)
                    {
                        infline = inf;
                    }
                }
                return infline;
            }
        }

        /// <summary>
        /// Gets License Availability
        /// </summary>
        public bool LicenseAvailable
        {
            get
            {
                // The DisplayLicense switch wins over the descriptor; otherwise a license counts
                // as available when GetFiles finds one for the readme language or, failing that,
                // for the default language.
                if (!DisplayLicense)
                {
                    return false;
                }

                if (GetFiles(Package.Files.Licenses).Count > 0)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsReadmeExist
        {
            get
            {
                // Tests the server-side path with File.Exists, so the result can be true only when
                // ServerURL names a file-system folder.
                IList fs = GetFiles(Package.Files.Readmes);
                foreach (FileToDownloadBean file in fs)
                {
                    if (File.Exists(file.ServerPath))
                        return true;
                }
                return false;
            }
        }

        public long InstallDate
        {
            get { return installDate; }
            set { installDate = value; }
        }

        public long XMLFileSize
        {
            get { return xMLFileSize; }
            set { xMLFileSize = value; }
        }

        public string XMLSHA256
        {
            get { return xMLSHA256; }
            set { xMLSHA256 = value; }
        }

        public string URL
        {
            get
            {
                // No Url element gives an empty string.
                if (Package.Url == null)
                {
                    return string.Empty;
                }
                string url = string.Empty;
                string urlDefault = string.Empty;
                for (int i = 0; i < Package.Url.Descs.Length; i++)
                {
                    // The first description whose Id parseOsLang accepts against the OS NLS
                    // language ends the scan; until then, entries matching the default language,
                    // compared case-insensitively, are remembered as the fallback.
                    if (LevelVersionParser.parseOsLang(Package.Url.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang))
                    {
                        url = Package.Url.Descs[i].Desc;
                        break;
                    }
                    if (StringUtilities.Compare(Package.Url.Descs[i].Id.ToString(), Package.Url.Default.ToString(), true))
                    {
                        urlDefault = Package.Url.Descs[i].Desc;
                    }
                }
                // A matched but empty description also falls back to the default text.
                if (url.Length > 0)
                {
                    return url;
                }
                return urlDefault;
            }
        }
        public string Summary
        {
            // Same selection as URL, applied to the summary descriptions, with an empty string
            // when there is no Summary element.
            get
            {
                if (Package.Summary == null)
                {
                    return string.Empty;
                }
                string summary = string.Empty;
                string summaryDefault = string.Empty;
                for (int i = 0; i < Package.Summary.Descs.Length; i++)
                {
                    if (LevelVersionParser.parseOsLang(Package.Summary.Descs[i].Id.ToString(), EnvironmentManager.Instance.NLSOSLang))
                    {
                        summary = Package.Summary.Descs[i].Desc;
                        break;
                    }
                    if (StringUtilities.Compare(Package.Summary.Descs[i].Id.ToString(), Package.Summary.Default.ToString(), true))
                    {
                        summaryDefault = Package.Summary.Descs[i].Desc;
                    }
                }
                if (summary.Length > 0)
                {
                    return summary;
                }
                return summaryDefault;
            }
        }

        /// <summary>
        /// Gets update repository type
        /// </summary>
        public RepositoryTypes RepositoryType
        {
            get { return repositoryType; }
            set { repositoryType = value; }
        }

        public bool DisplayLicense
        {
            get { return displayLicense; }
            set { displayLicense = value; }
        }

        private IList GetFiles(FileList fileType)
        {
            // A missing list yields an empty list, so callers can iterate the result without a
            // null check.
            if (fileType == null)
            {
                return new ArrayList();
            }
            // Installer and external lists give one bean per entry, with LocalPath and serverURL
            // prefixed to the entry name; for PRELOAD the loop adds nothing and the list comes
            // back empty.
            if (fileType.Type == FileListType.Installer || fileType.Type == FileListType.External)
            {
                IList list = new ArrayList();
                for (int i = 0; i < fileType.Count; i++)
                {
                    if (RepositoryType != RepositoryTypes.PRELOAD)
                    {
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = LocalPath + fileType[i].Name;
                        file.ServerPath = serverURL + fileType[i].Name;
                        file.CRC = fileType[i].CRC;
                        file.Size = fileType[i].Size;
                        // Only installer and external beans carry the update Id.
                        file.IdName = Id;
                        file.RepositoryLocation = RepositoryLocation;
                        list.Add(file);
                    }
                }
                return list;
            }
            if (fileType.Type == FileListType.License || fileType.Type == FileListType.Readme)
            {
                // License and readme entries are split into those matching the NLS readme language
                // and those matching the list's default language; an entry matching both lands
                // only in the first list.
                IList nonDefaultList = new ArrayList();
                IList defaultList = new ArrayList();
                for (int i = 0; i < fileType.Count; i++)
                {
                    if (StringUtilities.Compare(Tvsu.Nls.NlsResources.Instance.LanguageForReadmeAndLicense, fileType[i].Id.ToString(), true))
                    {
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = LocalPath + fileType[i].Name;
                        file.ServerPath = serverURL + fileType[i].Name;
                        file.CRC = fileType[i].CRC;
                        file.Size = fileType[i].Size;
                        file.RepositoryLocation = RepositoryLocation;
                        nonDefaultList.Add(file);
                    }
                    else if (StringUtilities.Compare(fileType[i].Id.ToString(), fileType.Default.ToString(), true))
                    {
                        FileToDownloadBean file = new FileToDownloadBean();
                        file.LocalPath = LocalPath + fileType[i].Name;
                        file.ServerPath = serverURL + fileType[i].Name;
                        file.CRC = fileType[i].CRC;
                        file.Size = fileType[i].Size;
                        file.RepositoryLocation = RepositoryLocation;
                        defaultList.Add(file);
                    }
                }

                // The readme-language list wins whenever it has any entry, so default-language
                // files are a fallback only; e.g. entries EN and JP with default EN and readme
                // language FR yield just the EN file.
                if (nonDefaultList.Count > 0) return nonDefaultList;
                return defaultList;
            }
            // Any other list type yields an empty list.
            return new ArrayList();
        }

        /// <summary>
        /// Describes the descriptor XML itself as a one-element download list, using XMLFileSize
        /// and XMLSHA256 for the bean's size and CRC.
        /// </summary>
        public IList GetXmlDescriptorFile()
        {
            FileToDownloadBean file = new FileToDownloadBean();
            file.LocalPath = LocalPath + @"\" + FileName;
            file.ServerPath = ServerURL + FileName;
            file.Size = XMLFileSize;
            file.CRC = XMLSHA256;

            ArrayList list = new ArrayList();
            list.Add(file);
            return list;
        }



        /// <summary>
        /// Creates the detector once and reuses it on later calls, then runs the full install,
        /// dependency and coreq evaluation of UpdateDetector.LoadCoreqDependency.
        /// </summary>
        public void LoadUpdateDetector()
        {
            if (detector == null)
            {
                detector = new UpdateDetector(this);
            }
            Detector.LoadCoreqDependency();
        }

        /// <summary>
        /// Same lazy creation of the detector, but only loads the coreq list, without install or
        /// dependency detection.
        /// </summary>
        public void LoadUpdateCoreqs()
        {
            if (detector == null)
            {
                detector = new UpdateDetector(this);
            }
            Detector.LoadCoreqs();
        }

        public IList GetInstallerFiles()
        {
            return GetFiles(Package.Files.Installers);
        }

        public IList GetExternalFiles()
        {
            // External files and extras image files are merged into one External list first, so
            // GetFiles builds beans for both sources in one pass.
            FileList list = MergeExtrasImagesAndExternal(Package.ExtrasImages, Package.Files.Externals);
            return GetFiles(list);
        }

        private FileList MergeExtrasImagesAndExternal(ExtrasImagesElement extras, FileList external)
        {
            // Both null gives null, which GetFiles turns into an empty list; only external gives
            // it unchanged; only extras starts from an empty External list; both build a new list
            // of the externals followed by the image files.
            if (extras != null && external == null)
            {
                external = new FileList(FileListType.External);
            }
            if (extras == null && external == null)
            {
                return null;
            }
            if (extras == null && external != null)
            {
                return external;
            }
            FileList list = new FileList(FileListType.External);
            IList fileElementList = new ArrayList();

            // The merged list takes the extras default language, not the external list's.
            list.Default = extras.Default;

            for (int i = 0; i < external.Count; i++)
            {
                fileElementList.Add(external[i]);
            }
            foreach (FileElement ff in extras.ImageFiles)
            {
                fileElementList.Add(ff);
            }
            for (int i = 0; i < fileElementList.Count; i++)
            {
                list[i] = ((FileElement)fileElementList[i]);
            }
            return list;
        }

        public IList GetReadmeFiles()
        {
            return GetFiles(Package.Files.Readmes);
        }

        public IList GetLicenseFiles()
        {
            return GetFiles(Package.Files.Licenses);
        }

        /// <summary>
        /// MemberwiseClone is shallow: the clone shares packageElement and detector with this
        /// instance, and that detector still evaluates the original Update.
        /// </summary>
        public Update CloneUpdate()
        {
            return (Update)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns the installed version reported by GUR2, or an empty string; any exception while
        /// creating or querying GUR2 also yields an empty string.
        /// </summary>
        public String GetDetectVersion()
        {
            String ver = string.Empty;
            try
            {
                GUR2 gur = GUR2.CreateGur(this);
                // The flag GetInstalledVersion sets through ref is not consulted here.
                bool loctest = false;
                String installdetectVersion = gur.GetInstalledVersion(ref loctest);
                // For file-version detection the version is used only when the first
                // DetectFileVersion entry names a non-empty file path not ending in explorer.exe,
                // compared in lower case; for other detection types any non-empty version is used.
                if (this.Package != null && this.Package.DetectVersion != null && this.Package.DetectVersion.Type == DetectVersionType.DetectFileVersion)
                {
                    if (this.Package.DetectVersion.DetectFileVersion != null && this.Package.DetectVersion.DetectFileVersion.Length != 0 && this.Package.DetectVersion.DetectFileVersion[0] != null)
                    {
                        string filePath = this.Package.DetectVersion.DetectFileVersion[0].FilePath;
                        if (!string.IsNullOrEmpty(filePath) && !filePath.ToLower().EndsWith("explorer.exe"))
                        {
                            ver = installdetectVersion;
                        }
                    }
                }
                else
                {
                    if (installdetectVersion != "")
                    {
                        ver = installdetectVersion;
                    }
                }

            }
            catch (System.Exception)
            {
 
            }
            return ver;
        }

        public override String ToString()
        {
            StringBuilder buffer = new StringBuilder();
            // Each line calls a getter, so Id, LicenseAvailable and Title need Package to be set.
            buffer.Append(FileName + System.Environment.NewLine);
            buffer.Append(Id.ToString() + System.Environment.NewLine);
            buffer.Append(LicenseAvailable.ToString() + System.Environment.NewLine);
            buffer.Append(LocalPath + System.Environment.NewLine);
            buffer.Append(ServerURL + System.Environment.NewLine);
            buffer.Append(ServerURL + System.Environment.NewLine);
            buffer.Append(EnumName.Of(Status) + System.Environment.NewLine);
            buffer.Append(Title + System.Environment.NewLine);
            return buffer.ToString();
        }

        /// <summary>
        /// Trims the path and, when it contains a %, rewrites it segment by segment on backslashes;
        /// a path without % comes back trimmed and otherwise unchanged.
        /// </summary>
        public static String Substitute(String path)
        {
            path = path.Trim();
            if (-1 < path.IndexOf('%'))
            {
                StringBuilder sb = new StringBuilder();
                String[] pathes = path.Split(new Char[] { '\\' });
                for (int i = 0; i < pathes.Length; i++)
                {
                    // Only a segment containing % is looked up, and the whole segment must equal a
                    // token such as %TEMP%, in any letter case; a segment like %TEMP%abc falls to
                    // the default branch.
                    if (-1 < pathes[i].IndexOf('%'))
                    {
                        String var = pathes[i].ToUpper();
                        String replace = "";
                        switch (var)
                        {
                            case "%DESKTOP%":
                                try { replace = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%MYDOCUMENTS%":
                                try { replace = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%PROGRAMS%":
                                try { replace = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Programs); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%STARTUP%":
                                try { replace = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Startup); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%TEMP%":
                                try { replace = System.IO.Path.GetTempPath(); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%WINDOWS%":
                                try { replace = System.Environment.GetEnvironmentVariable("windir"); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%SYSTEM%":
                                try { replace = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%ALLUSERS%":
                                System.Environment.SpecialFolder specialFolder = System.Environment.SpecialFolder.CommonApplicationData;
                                try { replace = System.Environment.GetFolderPath(specialFolder); }
                                catch (Exception ex) { Console.WriteLine(ex.StackTrace); }
                                break;
                            case "%IBMTOOLS%":
                                // Fixed folder, not read from the system.
                                replace = @"C:\IBMTOOLS";
                                break;
                            case "%PACKAGEPATH%":
                                // Uses the process current directory, which
                                // UpdateDetector.LoadCoreqDependency points at the update's
                                // LocalPath while it evaluates.
                                replace = System.Environment.CurrentDirectory;
                                break;
                            case "%SWDISTAPP%":
                                replace = EnvironmentManager.InstallDirectory;
                                break;
                            case "%MTM%":
                                replace = EnvironmentManager.Instance.MTM;
                                break;
                            // Unknown tokens stay as written, apart from the uppercasing below.
                            default:
                                replace = pathes[i];
                                break;
                        }
                        // Every processed segment, including expanded folder paths, is stored in
                        // upper case; e.g. %WINDOWS%\inf\a.inf with windir C:\Windows becomes
                        // C:\WINDOWS\inf\a.inf.
                        pathes[i] = replace.ToUpper();
                    }
                    sb.Append(pathes[i]);
                    sb.Append("\\");
                }
                // Drops the separator appended after the last segment.
                int length = sb.Length - 1;
                sb.Remove(length, 1);
                // Matched case-sensitively, so it applies to upper-cased expanded segments such as
                // a system folder value containing SysWOW64, and swaps that folder for System32.
                if (sb.ToString().IndexOf(@"\SYSWOW64") > -1)
                {
                    sb.Replace(@"\SYSWOW64", @"\System32");
                }
                return sb.ToString();
            }
            return path;
        }

        /// <summary>
        /// Writes a bean's CRC, paths, size and status to the console, one per line.
        /// </summary>
        private void printFileToDownloadBean(FileToDownloadBean file)
        {
            Console.WriteLine(file.CRC);
            Console.WriteLine(file.LocalPath);
            Console.WriteLine(file.ServerPath);
            Console.WriteLine(file.Size);
            Console.WriteLine(EnumName.Of(file.Status));
            return;
        }
    }
}
