using System; 
using System.Resources; 
using System.IO; 
using Telrevex.XmlPackageProcessor.Util;


namespace Telrevex.XmlPackageProcessor
{
    /// <summary>
    /// Wraps a package element within a package XML document and provides functionality
    /// for getting/setting element properties.
    /// </summary>
    [Serializable]
    public class PackageElement : IElement
    {
        public string PCDDescriptorVersion 
        {
            get 
            {
                PCDDescriptorVersionValue p = PCDDescriptorVersionValue.Instance;
                if (p.PCDDescriptorVersion != null)
                {
                    return p.PCDDescriptorVersion;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Gets/sets the hide flag.
        /// </summary>
        public bool Hide
        {
            get
            {
                return hide;
            }
            set
            {
                hide = value;
            }
        }
        /// <summary>
        /// Gets/sets the package id.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }

        /// <summary>
        /// Gets/sets the offer order id.
        /// </summary>
        public int OfferOrderID
        {
            get
            {
                return offerOrderID;
            }

            set
            {
                offerOrderID = value;
            }
        }
       
        /// <summary>
        /// Gets/sets the first offer radio option.
        /// </summary>
        public RadioOptionElement OfferRadio1
        {
            get
            {
                return offerRadio1;
            }
            set
            {
                offerRadio1 = value;
            }
        }
       
        /// <summary>
        /// Gets/sets the second offer radio option.
        /// </summary>
        public RadioOptionElement OfferRadio2
        {
            get
            {
                return offerRadio2;
            }
            set
            {
                offerRadio2 = value;
            }
        }
        /// <summary>
        /// Gets/sets the comment element.
        /// </summary>
        public string[] Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }
        /// <summary>
        /// Gets/sets the priority element.
        /// </summary>
        public string Priority
        {
            get
            {
                return priority;
            }
            set
            {
                priority = value;
            }
        }

        /// <summary>
        /// Gets/sets the package name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets/sets the package version number.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// Gets/sets the package installed version number.
        /// </summary>
        public string InstalledVersion
        {
            get
            {
                return installedVersion;
            }
            set
            {
                installedVersion = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>TitleElement</code>.
        /// </summary>
        public TitleElement Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>SummaryElement</code>.
        /// </summary>
        public SummaryElement Summary
        {
            get
            {
                return summary;
            }
            set
            {
                summary = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>DetectVersion</code>.
        /// </summary>
        public DetectVersionElement DetectVersion
        {
            get
            {
                return detectVersion;
            }
            set
            {
                detectVersion = value;
            }
        }

                /// <summary>
        /// Gets/sets the <code>SeverityElement</code>.
        /// </summary>
        public SeverityElement Severity
        {
            get
            {
                return severity;
            }
            set
            {
                severity = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>SeverityOverrideElement</code>.
        /// </summary>
        public SeverityOverrideElement SeverityOverride
        {
            get
            {
                return severityOverride;
            }
            set
            {
                severityOverride = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>PackageTypeElement</code>.
        /// </summary>
        public PackageTypeElement PackageType
        {
            get
            {
                return packageType;
            }
            set
            {
                packageType = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>VendorElement</code>.
        /// </summary>
        public VendorElement Vendor
        {
            get
            {
                return vendor;
            }
            set
            {
                vendor = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>ExtractCommandElement</code>.
        /// </summary>
        public ExtractCommandElement ExtractCommand
        {
            get
            {
                return extractCommand;
            }
            set
            {
                extractCommand = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>ReleaseDateElement</code>.
        /// </summary>
        public ReleaseDateElement ReleaseDate
        {
            get
            {
                return releaseDate;
            }
            set
            {
                releaseDate = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>DiskSpaceNeededElement</code>.
        /// </summary>
        public DiskSpaceNeededElement DiskSpaceNeeded
        {
            get
            {
                return diskSpaceNeeded;
            }
            set
            {
                diskSpaceNeeded = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>RebootElement</code>.
        /// </summary>
        public RebootElement Reboot
        {
            get
            {
                return reboot;
            }
            set
            {
                reboot = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>BrandElement</code>.
        /// </summary>
        public BrandElement Brand
        {
            get
            {
                return brand;
            }
            set
            {
                brand = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>TargetAppsElement</code>.
        /// </summary>
        public TargetAppsElement TargetApps
        {
            get
            {
                return targetApps;
            }
            set
            {
                targetApps = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>PreloadElement</code>.
        /// </summary>
        public PreloadElement Preload
        {
            get
            {
                return preload;
            }
            set
            {
                preload = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>URLElement</code>.
        /// </summary>
        public URLElement Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }
       
        /// <summary>
        /// Gets/sets the <code>ExtrasImagesElement</code>.
        /// </summary>
        public ExtrasImagesElement ExtrasImages
        {
            get
            {
                return images;
            }
            set
            {
                images = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>InstallElement</code>.
        /// </summary>
        public InstallElement Install
        {
            get
            {
                return install;
            }
            set
            {
                install = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>ManualInstallElement</code>.
        /// </summary>
        public ManualInstallElement ManualInstall
        {
            get
            {
                return manualInstall;
            }
            set
            {
                manualInstall = value;
            }
        }
        /// <summary>
        /// Gets/sets the <code>UninstallElement</code>.
        /// </summary>
        public UninstallElement Uninstall
        {
            get
            {
                return uninstall;
            }
            set
            {
                uninstall = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>DetectInstallElement</code>.
        /// </summary>
        public DetectInstallElement DetectInstall
        {
            get
            {
                return detectInstall;
            }
            set
            {
                detectInstall = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>DependenciesElement</code>.
        /// </summary>
        public DependenciesElement Dependencies
        {
            get
            {
                return dependencies;
            }
            set
            {
                dependencies = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>FilesElement</code>.
        /// </summary>
        public FilesElement Files
        {
            get
            {
                return files;
            }
            set
            {
                files = value;
            }
        }

        /// <summary>
        /// Gets/sets the <code>PublishingInfoElement</code>.
        /// </summary>
        public PublishingInfoElement PublishingInfo
        {
            get
            {
                return publishingInfo;
            }
            set
            {
                publishingInfo = value;
            }
        }
        /// <summary>
        /// Compares the current instance with another package
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>returns <B>TRUE</B> if the supplied object is 
        /// the same as the one which the method is called on otherwise false</returns>
        public override bool Equals(object obj)
        {
            PackageElement comparePackage = obj as PackageElement;
            bool bResult = false;
            if (comparePackage != null)
            {
                bResult =
                    object.Equals(this.Title, comparePackage.Title)
                    && object.Equals(this.DetectVersion, comparePackage.DetectVersion)
                    && object.Equals(this.Summary, comparePackage.Summary)
                    && object.Equals(this.severity, comparePackage.severity)
                    && object.Equals(this.SeverityOverride, comparePackage.SeverityOverride)
                    && object.Equals(this.ExtractCommand, comparePackage.ExtractCommand)
                    && object.Equals(this.Vendor, comparePackage.Vendor)
                    && object.Equals(this.ReleaseDate, comparePackage.ReleaseDate)
                    && object.Equals(this.Preload, comparePackage.Preload)
                    && object.Equals(this.DiskSpaceNeeded, comparePackage.DiskSpaceNeeded)
                    && object.Equals(this.TargetApps, comparePackage.TargetApps)
                    && object.Equals(this.Install, comparePackage.Install)
                    && object.Equals(this.Url, comparePackage.Url)
                    && object.Equals(this.Uninstall, comparePackage.Uninstall)
                    && object.Equals(this.DetectInstall, comparePackage.DetectInstall)
                    && object.Equals(this.Dependencies, comparePackage.Dependencies)
                    && object.Equals(this.Files, comparePackage.Files)
                    && object.Equals(this.PublishingInfo, comparePackage.PublishingInfo);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>PackageElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the PackageElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Package";
            }
        }

        /// <summary>
        /// Array of comments of the package.
        /// </summary>
        private string[] comment;

        /// <summary>
        /// is Id is GUID.
        /// </summary>
        private string id;

        /// <summary>
        /// is the offer order id
        /// </summary>
        private int offerOrderID;

        /// <summary>
        /// is the offer Radio1
        /// </summary>
        private RadioOptionElement offerRadio1;

        /// <summary>
        /// is the offer Radio2
        /// </summary>
        private RadioOptionElement offerRadio2;
        /// <summary>
        /// Priority of the package.
        /// </summary>
        private string priority;

        /// <summary>
        /// Name of the package.
        /// </summary>
        private string name;

        /// <summary>
        /// Version of the package.
        /// </summary>
        private string version;

        /// <summary>
        /// Installed version of the package.
        /// </summary>
        private string installedVersion = string.Empty;

        /// <summary>
        /// true or false
        /// </summary>
        private bool hide;

        /// <summary>
        /// Title element of the package.
        /// </summary>
        private TitleElement title;

        /// <summary>
        /// Summary element of the package.
        /// </summary>
        private SummaryElement summary;

        /// <summary>
        /// DetectVersion element of the package.
        /// </summary>
        private DetectVersionElement detectVersion;

        /// <summary>
        /// Severity element of the package.
        /// </summary>
        private SeverityElement severity;
        /// <summary>
        /// SeverityOverride element of the package.
        /// </summary>
        private SeverityOverrideElement severityOverride;

        /// <summary>
        /// PackageType element of the package.
        /// </summary>
        private PackageTypeElement packageType;

        /// <summary>
        /// Vendor element of the package.
        /// </summary>
        private VendorElement vendor;

        /// <summary>
        /// ExtractCommand element of the package.
        /// </summary>
        private ExtractCommandElement extractCommand;

        /// <summary>
        /// ReleaseDate element of the package.
        /// </summary>
        private ReleaseDateElement releaseDate;

        /// <summary>
        /// DiskSpaceNeeded element of the package.
        /// </summary>
        private DiskSpaceNeededElement diskSpaceNeeded;

        /// <summary>
        /// Reboot element of the package.
        /// </summary>
        private RebootElement reboot;

        /// <summary>
        /// Brand element of the package.
        /// </summary>
        private BrandElement brand;

        /// <summary>
        /// TargetApps element of the package.
        /// </summary>
        private TargetAppsElement targetApps;

        /// <summary>
        /// Preload element of the package.
        /// </summary>
        private PreloadElement preload;
        /// <summary>
        /// Install element of the package.
        /// </summary>
        private InstallElement install;

        /// <summary>
        /// ManualInstall element of the package.
        /// </summary>
        private ManualInstallElement manualInstall;

        /// <summary>
        /// URL element of the package.
        /// </summary>
        private URLElement url;

        /// <summary>
        /// Images element of the package.
        /// </summary>
        private ExtrasImagesElement images;

        /// <summary>
        /// Uninstall element of the package.
        /// </summary>
        private UninstallElement uninstall;

        /// <summary>
        /// DetectInstall element of the package.
        /// </summary>
        private DetectInstallElement detectInstall;

        /// <summary>
        /// Dependencies element of the package.
        /// </summary>
        private DependenciesElement dependencies;

        /// <summary>
        /// Files element of the package.
        /// </summary>
        private FilesElement files;

        /// <summary>
        /// PublishingInfo element of the package.
        /// </summary>
        private PublishingInfoElement publishingInfo;

        /// <summary>
        /// Marks the package as compatible.
        /// </summary>
        public bool compatiblePackage;

    }

    /// <summary>
    /// Wraps a title element within a package XML document.
    /// </summary>
    [Serializable]
    public class TitleElement : IElement
    {
        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the title array.
        /// </summary>
        public DescElement[] Descs
        {
            get
            {
                return descs;
            }
            set
            {
                descs = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>TitleElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>TitleElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>TitleElement</code></returns>
        public override bool Equals(object obj)
        {
            TitleElement compareTitle = obj as TitleElement;
            bool bResult = false;
            if (compareTitle != null)
            {
                bResult = (this.Default == compareTitle.Default && Misc.CompareArrays(this.Descs, compareTitle.Descs, false));
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>TitleElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the TitleElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Title";
            }
        }

        /// <summary>
        /// Default language element of a Title element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of desc elements.
        /// </summary>
        private DescElement[] descs;
    }

    /// <summary>
    /// Wraps a RadioOption element within a package XML document.
    /// </summary>
    [Serializable]
    public class RadioOptionElement : IElement
    {
        #region Construct
        public RadioOptionElement()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the RadioOption array.
        /// </summary>
        public TextElement[] Descs
        {
            get
            {
                return texts;
            }
            set
            {
                texts = value;
            }
        }

        /// <summary>
        /// Gets/sets the Order value.
        /// </summary>
        public int Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
            }
        }
        #endregion

        /// <summary>
        /// Compares the current instance with another <code>RadioOption</code> element
        /// </summary>
        /// <param name="obj">object to be compared to <code>RadioOption</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>RadioOption</code></returns>
        public override bool Equals(object obj)
        {
            RadioOptionElement compare = obj as RadioOptionElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Default == compare.Default &&
                           this.Order == compare.Order &&
                           Misc.CompareArrays(this.Descs, compare.Descs, false));
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>RadioOptionElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the RadioOptionElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "RadioOption";
            }
        }

        /// <summary>
        /// Default language element of a RadioOption element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of desc elements.
        /// </summary>
        private TextElement[] texts;

        /// <summary>
        /// Order of selection
        /// </summary>
        private int order;
    }

    /// <summary>
    /// Wraps a DetectVersion element within a package XML document.
    /// </summary>
    [Serializable]
    public class DetectVersionElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public DetectVersionType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public bool ShowFlag
        {
            get
            {
                return showflag;
            }
            set
            {
                showflag = value;
            }
        }

        /// <summary>
        /// Gets/sets the array of type File in the DetectVersion element.
        /// </summary>
        public FileVersion[] DetectFileVersion
        {
            get
            {
                return fileVersion;
            }
            set
            {
                fileVersion = new FileVersion[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    fileVersion[i] = value[i] ?? new FileVersion();
                }
            }
        }
        /// <summary>
        /// Gets/sets the array of type Inf in the DetectVersion element.
        /// </summary>
        public InfVersion[] DetectInfVersion
        {
            get
            {
                return infVersion;
            }
            set
            {
                infVersion = new InfVersion[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    infVersion[i] = value[i] ?? new InfVersion();
                }

            }
        }
        /// <summary>
        /// Gets/sets the array of type Registry in the DetectVersion element.
        /// </summary>
        public RegistryVersion[] DetectRegistryVersion
        {
            get
            {
                return registryVersion;
            }
            set
            {
                registryVersion = new RegistryVersion[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    registryVersion[i] = value[i] ?? new RegistryVersion();
                }

            }
        }

        /// <summary>
        /// Gets/sets the array of type Service in the DetectVersion element.
        /// </summary>
        public ServiceVersion[] DetectServiceVersion
        {
            get
            {
                return serviceVersion;
            }
            set
            {
                serviceVersion = new ServiceVersion[value.Length];
                for (int i = 0; i < value.Length; i++)
                {
                    serviceVersion[i] = value[i] ?? new ServiceVersion();
                }
            }
        }

        /// <summary>
        /// InnerClass of File element in a Version element.
        /// </summary>
        [Serializable]
        public class FileVersion
        {

            /// <summary>
            /// Gets/sets the file path element.
            /// </summary>
            public string FilePath
            {
                get
                {
                    return filePath;
                }
                set
                {
                    filePath = value;
                }
            }
            /// <summary>
            /// Gets/sets the version element.
            /// </summary>
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                }
            }

            /// <summary>
            /// Gets/sets the path redirect element.
            /// </summary>
            public string Redirect
            {
                get
                {
                    return redirect;
                }
                set
                {
                    redirect = value;
                }
            }
            #region object Property Implementation
          
            /// <summary>
            /// True if the current object is equal to the provided object
            /// </summary>
            /// <param name="obj">object to compare to the current object</param>
            /// <returns>true or false</returns>
            public override bool Equals(object obj)
            {
                FileVersion compareFileVersion = obj as FileVersion;
                bool bResult = false;
                if (compareFileVersion != null)
                {
                    bResult = (this.FilePath == compareFileVersion.FilePath && this.Version == compareFileVersion.Version);
                }
                return bResult;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            #endregion

            /// <summary>
            /// Path of the file.
            /// </summary>
            private string filePath;

            /// <summary>
            /// Version of the file.
            /// </summary>
            private string version;

            /// <summary>
            /// Path redirect of the file.
            /// </summary>
            private string redirect;
        }


        /// <summary>
        /// InnerClass of Inf element in a Version element.
        /// </summary>
        [Serializable]
        public class InfVersion
        {

            /// <summary>
            /// Gets/sets the PnP id element.
            /// </summary>
            public string PnPID
            {
                get
                {
                    return pnpid;
                }
                set
                {
                    pnpid = value;
                }
            }

            /// <summary>
            /// Gets/sets the version element.
            /// </summary>
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                }
            }

            #region object Property Implementation
          
            public override bool Equals(object obj)
            {
                InfVersion compareInfVersion = obj as InfVersion;
                bool bResult = false;
                if (compareInfVersion != null)
                {
                    bResult = (this.PnPID == compareInfVersion.PnPID && this.Version == compareInfVersion.Version);
                }
                return bResult;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            #endregion

            /// <summary>
            /// PnP id of the device.
            /// </summary>
            private string pnpid;

            /// <summary>
            /// Version of the driver.
            /// </summary>
            private string version;
        }

        /// <summary>
        /// InnerClass of Registry element in a Version element.
        /// </summary>
        [Serializable]
        public class RegistryVersion
        {
            /// <summary>
            /// Gets/sets the registry Key element.
            /// </summary>
            public string Key
            {
                get
                {
                    return key;
                }
                set
                {
                    key = value;
                }
            }
            /// <summary>
            /// Gets/sets the version element.
            /// </summary>
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                }
            }

            /// <summary>
            /// Gets/sets the primaryValueName element.
            /// </summary>
            public string ValueName
            {
                get
                {
                    return valueName;
                }
                set
                {
                    valueName = value;
                }
            }

            /// <summary>
            /// Gets/sets the path redirect element.
            /// </summary>
            public string Redirect
            {
                get
                {
                    return redirect;
                }
                set
                {
                    redirect = value;
                }
            }
            #region object Property Implementation
          
            public override bool Equals(object obj)
            {
                RegistryVersion compare = obj as RegistryVersion;
                bool bResult = false;
                if (compare != null)
                {
                    bResult = (this.Key == compare.Key && this.ValueName == compare.ValueName && this.Version == compare.Version);
                }
                return bResult;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            #endregion

            /// <summary>
            /// Registry key.
            /// </summary>
            private string key;

            /// <summary>
            /// Version value.
            /// </summary>
            private string version;

            /// <summary>
            /// Registry value name.
            /// </summary>
            private string valueName;

            /// <summary>
            /// Path redirect of the registry key.
            /// </summary>
            private string redirect;
        }


        /// <summary>
        /// InnerClass of Service element in a Version element.
        /// </summary>
        [Serializable]
        public class ServiceVersion
        {
            /// <summary>
            /// Gets/sets the service name element.
            /// </summary>
            public string ServiceName
            {
                get
                {
                    return servicename;
                }
                set
                {
                    servicename = value;
                }
            }

            /// <summary>
            /// Gets/sets the version element.
            /// </summary>
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                }
            }

            #region object Property Implementation
         
            public override bool Equals(object obj)
            {
                ServiceVersion compareSev = obj as ServiceVersion;
                bool bResult = false;
                if (compareSev != null)
                {
                    bResult = (this.servicename == compareSev.servicename && this.Version == compareSev.Version);
                }
                return bResult;
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
            #endregion

            /// <summary>
            /// Name of the service.
            /// </summary>
            private string servicename;

            /// <summary>
            /// Version of the service.
            /// </summary>
            private string version;
        }

        /// <summary>
        /// Compares the current instance with another DetectVersion
        /// </summary>
        /// <param name="obj">
        /// An object to compare with this DetectVersion element. 
        /// Must be a instance of the <code>DetectVersion</code>
        /// </param>
        /// <returns><code>true</code> if the specified object is equal to this <code>DetectVersionElement</code></returns>
        public override bool Equals(object obj)
        {
            DetectVersionElement compareDetectVersion = obj as DetectVersionElement;
            bool bResult = false;
            if (compareDetectVersion != null)
            {
                bResult = (this.Type == compareDetectVersion.Type);
                if(bResult)
                {
                    // compare DetectFileVersion
                    bResult = Misc.CompareArrays( this.DetectFileVersion, 
                                                                        compareDetectVersion.DetectFileVersion, false );
                }
                if(bResult)
                {
                    // compare DetectInfVersion
                    bResult = Misc.CompareArrays( this.DetectInfVersion, 
                                                                        compareDetectVersion.DetectInfVersion, false );
                }
                if(bResult)
                {
                    // compare DetectRegistryVersion
                    bResult = Misc.CompareArrays( this.DetectRegistryVersion, 
                                                                        compareDetectVersion.DetectRegistryVersion, false );

                }
                if(bResult)
                {
                    // compare DetectServiceVersion
                    bResult = Misc.CompareArrays( this.DetectServiceVersion, 
                                                                        compareDetectVersion.DetectServiceVersion, false );
                }
            }

            return bResult;
        }

        /// <summary>
        /// Prints the <code>DetectVersionElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the DetectElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "DetectVersion";
            }
        }

        /// <summary>
        /// Detection type of the DetectVersion element.
        /// </summary>
        private DetectVersionType type;

        /// <summary>
        /// Array of FileVersion elements.
        /// </summary>
        private FileVersion[] fileVersion = new FileVersion[0];

        /// <summary>
        /// Array of InfVersion elements.
        /// </summary>
        private InfVersion[] infVersion = new InfVersion[0];

        /// <summary>
        /// Array of RegistryVersion elements.
        /// </summary>
        private RegistryVersion[] registryVersion = new RegistryVersion[0];

        /// <summary>
        /// Array of ServiceVersion elements.
        /// </summary>
        private ServiceVersion[] serviceVersion = new ServiceVersion[0];

        private bool showflag = true;

    }

    /// <summary>
    /// Wraps a summary element within a package XML document.
    /// </summary>
    [Serializable]
    public class SummaryElement : IElement
    {
        /// <summary>
        /// Gets/sets the Default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the TextElement array.
        /// </summary>
        public TextElement[] Descs
        {
            get
            {
                return texts;
            }
            set
            {
                texts = value;
            }
        }
      

        /// <summary>
        /// Compares the current instance with another <code>Summary</code> element
        /// </summary>
        /// <param name="obj">object to be compared to <code>Summary</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>Summary</code></returns>
        public override bool Equals(object obj)
        {
            SummaryElement compare = obj as SummaryElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Default == compare.Default && Misc.CompareArrays( this.Descs, compare.Descs, false ));
            }
            return bResult;

        }

        /// <summary>
        /// Prints the <code>SummaryElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the SummaryElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Summary";
            }
        }

        /// <summary>
        /// Default language element of the Summary element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of Desc elements of the Summary element.
        /// </summary>
        private TextElement[] texts;
    }

    /// <summary>
    /// Wraps a Severity element within a package XML document.
    /// </summary>
    [Serializable]
    public class SeverityElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public SeverityType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets/sets the SeverityOverride comments.
        /// </summary>
        public string[] SeverityOverridecomment
        {
            get
            {
                return severityOverridecomment;
            }
            set
            {
                severityOverridecomment = value;
            }
        }


        /// <summary>
        /// Compares the current instance with another <code>SeverityElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>SeverityElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>SeverityElement</code></returns>
        public override bool Equals(object obj)
        {
            SeverityElement comparse = obj as SeverityElement;
            bool bResult = false;
            if (comparse != null)
            {
                bResult = (this.Type == comparse.Type);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>SeverityElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the SeverityElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Severity";
            }
        }

        /// <summary>
        /// Type of the Severity element.
        /// </summary>
        private SeverityType type = SeverityType.Recommended;

        /// <summary>
        /// Array of severity override comments.
        /// </summary>
        private string[] severityOverridecomment;


    }
    /// <summary>
    /// Wraps a SeverityOverride element within a package XML document.
    /// </summary>
    [Serializable]
    public class SeverityOverrideElement : IElement
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public SeverityOverrideElement()
        {
        }

        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public SeverityType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets/sets the rule element.
        /// </summary>
        public IRule Rule
        {
            get
            {
                return rule;
            }
            set
            {
                rule = value;
            }
        }


        /// <summary>
        /// Compares the current instance with another <code>SeverityOverrideElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>SeverityOverrideElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>SeverityOverrideElement</code></returns>
        public override bool Equals(object obj)
        {
            SeverityOverrideElement compare = obj as SeverityOverrideElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (object.Equals(this.Rule, compare.Rule) && this.Type == compare.Type);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>SeverityOverrideElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the SeverityOverrideElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "SeverityOverride";
            }
        }

        /// <summary>
        /// Type of the SeverityOverride element.
        /// </summary>
        private SeverityType type = SeverityType.Recommended;

        /// <summary>
        /// Rule to be applied for the SeverityOverride.
        /// </summary>
        private IRule rule;
    }


    /// <summary>
    /// Wraps a PackageType element within a package XML document.
    /// </summary>
    [Serializable]
    public class PackageTypeElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public PackageType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }


        /// <summary>
        /// Compares the current instance with another <code>PackageTypeElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>PackageTypeElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>PackageTypeElement</code></returns>
        public override bool Equals(object obj)
        {
            PackageTypeElement compare = obj as PackageTypeElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Type == compare.Type);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>PackageTypeElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the PackageTypeElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public string ElementName
        {
            get
            {
                return "PackageType";
            }
        }

        /// <summary>
        /// Type of the PackageType element.
        /// </summary>
        private PackageType type;
    }

    /// <summary>
    /// Wraps a Vendor element within a package XML document.
    /// </summary>
    [Serializable]
    public class VendorElement : IElement
    {
        /// <summary>
        /// Gets/sets the VendorValue element.
        /// </summary>
        public string VendorValue
        {
            get
            {
                return vendorValue;
            }
            set
            {
                vendorValue = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>VendorElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>VendorElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>VendorElement</code></returns>
        public override bool Equals(object obj)
        {
            VendorElement compare = obj as VendorElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = object.Equals(this.VendorValue, compare.VendorValue);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>VendorElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the Vendor</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
      
        public string ElementName
        {
            get
            {
                return "Vendor";
            }
        }

        /// <summary>
        /// Name of the vendor.
        /// </summary>
        private string vendorValue;
    }

    /// <summary>
    /// Wraps a ExtractCommand element within a package XML document.
    /// </summary>
    [Serializable]
    public class ExtractCommandElement : IElement
    {
        /// <summary>
        /// Gets/sets the command element.
        /// </summary>
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>ExtractCommandElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>ExtractCommandElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>ExtractCommandElement</code></returns>
        public override bool Equals(object obj)
        {
            ExtractCommandElement compare = obj as ExtractCommandElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = object.Equals(this.Command, compare.Command);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>ExtractCommandElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the ExtractCommandElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "ExtractCommand";
            }
        }

        /// <summary>
        /// Extract command line.
        /// </summary>
        private string command;
    }

    /// <summary>
    /// Wraps a ReleaseDate element within a package XML document.
    /// </summary>
    [Serializable]
    public class ReleaseDateElement : IElement
    {
        /// <summary>
        /// Gets/sets the Date element.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return date;
            }
            set
            {
                date = value;
            }
        }
        /// <summary>
        /// Compares the current instance with another <code>ReleaseDateElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>ReleaseDateElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>ReleaseDateElement</code></returns>
        public override bool Equals(object obj)
        {
            ReleaseDateElement compare = obj as ReleaseDateElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = object.Equals(this.Date, compare.Date);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>ReleaseDateElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the ReleaseDateElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "ReleaseDate";
            }
        }

        /// <summary>
        /// Release date of the package.
        /// </summary>
        private DateTime date = DateTime.Now;
     }

    /// <summary>
    /// Wraps a DiskSpaceNeeded element within a package XML document.
    /// </summary>
    [Serializable]
    public class DiskSpaceNeededElement : IElement
    {
        /// <summary>
        /// Gets/sets the Space element.
        /// </summary>
        public long Space
        {
            get
            {
                return space;
            }
            set
            {
                space = value;
            }
        }


        /// <summary>
        /// Compares the current instance with another <code>DiskSpaceNeededElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>DiskSpaceNeededElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>DiskSpaceNeededElement</code></returns>
        public override bool Equals(object obj)
        {
            DiskSpaceNeededElement compare = obj as DiskSpaceNeededElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Space == compare.Space);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>DiskSpaceNeededElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the DiskSpaceNeeded</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "DiskSpaceNeeded";
            }
        }

        /// <summary>
        /// Disk space needed by the package.
        /// </summary>
        private long space;
    }

    /// <summary>
    /// Wraps a Reboot element within a package XML document.
    /// </summary>
    [Serializable]
    public class RebootElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public RebootType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        /// <summary>
        /// Compares the current instance with another <code>RebootElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>RebootElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>RebootElement</code></returns>
        public override bool Equals(object obj)
        {
            RebootElement compare = obj as RebootElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Type == compare.Type);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>RebootElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the Reboot</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Reboot";
            }
        }

        /// <summary>
        /// Reboot type of the Reboot element.
        /// </summary>
        private RebootType type;
    }

    /// <summary>
    /// Wraps a Brand element within a package XML document.
    /// </summary>
    [Serializable]
    public class BrandElement : IElement
    {

        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public Brand Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
        #region "object Overriding"
        /// <summary>
        /// Compares the current instance with another <code>BrandElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>BrandElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>BrandElement</code></returns>
        public override bool Equals(object obj)
        {
            BrandElement compare = obj as BrandElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Type == compare.Type);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>BrandElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the Brand</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        /// <summary>
        /// Brand type of the BrandElement.
        /// </summary>
        private Brand type = Brand.All;

        public string ElementName
        {
            get
            {
                return "Brand";
            }
        }
    }

    /// <summary>
    /// Wraps a TargetApps element within a package XML document.
    /// </summary>
    [Serializable]
    public class TargetAppsElement : IElement
    {
        /// <summary>
        /// Gets/sets the name list.
        /// </summary>
        public string[] Names
        {
            get
            {
                return names;
            }
            set
            {
                names = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>TargetAppsElement</code>
        /// </summary>
        /// <param name="obj">TargetAppsElement to be compared to</param>
        /// <returns><code>true</code> or <code>false</code></returns>
        public override bool Equals(object obj)
        {
            TargetAppsElement compare = obj as TargetAppsElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (Misc.CompareArrays(this.Names, compare.Names, false));
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>TargetAppsElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the TargetApps Element</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
   
        public string ElementName
        {
            get
            {
                return "TargetApps";
            }
        }

        /// <summary>
        /// Names of the target applications.
        /// </summary>
        private string[] names;
    }

    /// <summary>
    /// Wraps a Preload element within a package XML document.
    /// </summary>
    [Serializable]
    public class PreloadElement : IElement
    {
        /// <summary>
        /// Gets/sets the comment element.
        /// </summary>
        public string Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>PreloadElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>PreloadElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>PreloadElement</code></returns>
        public override bool Equals(object obj)
        {
            PreloadElement compare = obj as PreloadElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = object.Equals(this.Comment, compare.Comment);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>PreloadElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the PreloadElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "Preload";
            }
        }

        /// <summary>
        /// Comment of the Preload element.
        /// </summary>
        private string comment;
    }

    /// <summary>
    /// Wraps a Images element within a package XML document.
    /// </summary>
    [Serializable]
    public class ExtrasImagesElement : IElement
    {
        #region Properties
        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return defaultLanguage;
            }
            set
            {
                defaultLanguage = value;
            }
        }

        /// <summary>
        /// Gets/sets the file elements array.
        /// </summary>
        public FileElement[] ImageFiles
        {
            get
            {
                return files;
            }
            set
            {
                files = value;
            }
        }
       
     
        #endregion

        /// <summary>
        /// Compares the current instance with another <code>Images</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>Images</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>Images</code></returns>
        public override bool Equals(object obj)
        {
            ExtrasImagesElement compare = obj as ExtrasImagesElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = this.Default == compare.Default;
                if (bResult)
                {
                    bResult = Misc.CompareArrays(this.ImageFiles, compare.ImageFiles, false);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>ExtrasImagesElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the ExtrasImagesElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "ImageFiles";
            }
        }

        /// <summary>
        /// Default language element of the Images element.
        /// </summary>
        private Language defaultLanguage;

        /// <summary>
        /// Array of File elements.
        /// </summary>
        private FileElement[] files;

  }

    /// <summary>
    /// Wraps a URL element within a package XML document.
    /// </summary>
    [Serializable]
    public class URLElement : IElement
    {
        #region Properties
        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the URL text array.
        /// </summary>
        public UrlTextElement[] Descs
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }
        #endregion

        /// <summary>
        /// Compares the current instance with another <code>URLElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>URLElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>URLElement</code></returns>
        public override bool Equals(object obj)
        {
            URLElement compare = obj as URLElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = this.Default == compare.Default;
                if (bResult)
                {
                    bResult = Misc.CompareArrays(this.Descs, compare.Descs, false);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>URLElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the URLElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public string ElementName
        {
            get
            {
                return "URL";
            }
        }

        /// <summary>
        /// Default language element of the URL element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of URL text elements.
        /// </summary>
        private UrlTextElement[] url;
    }

    /// <summary>
    /// Wraps a ManualInstall element within a package XML document.
    /// </summary>
    [Serializable]
    public class ManualInstallElement : IElement
    {

        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public ManualInstallType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }


        /// <summary>
        /// Gets/sets the Cmdline array.
        /// </summary>
        public CmdlineElement[] Cmdline
        {
            get
            {
                return cmdLine;
            }
            set
            {
                cmdLine = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>ManualInstallElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>ManualInstallElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>ManualInstallElement</code></returns>
        public override bool Equals(object obj)
        {
            ManualInstallElement compare = obj as ManualInstallElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Type == compare.Type && this.Default == compare.Default);
                if(bResult)
                {
                    bResult = Misc.CompareArrays(this.Cmdline, compare.Cmdline, false);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>ManualInstallElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the ManualInstallElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public string ElementName
        {
            get
            {
                return "ManualInstall";
            }
        }

        /// <summary>
        /// Manual install type of the ManualInstall element.
        /// </summary>
        private ManualInstallType type;

        /// <summary>
        /// Default language element of the ManualInstall element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of Cmdline elements.
        /// </summary>
        private CmdlineElement[] cmdLine;
    }

    /// <summary>
    /// Wraps a Install element within a package XML document.
    /// </summary>
    [Serializable]
    public class InstallElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public InstallType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public ReturnCodeType ReturnType
        {
            get
            {
                return returntype;
            }
            set
            {
                returntype = value;
            }
        }
        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the rc element.
        /// </summary>
        public string RC
        {
            get
            {
                return rc;
            }
            set
            {
                rc = value;
            }
        }
        /// <summary>
        /// Gets/sets the rccancel element.
        /// </summary>
        public string RCcancel
        {
            get
            {
                return rccancel;
            }
            set
            {
                rccancel = value;
            }
        }

        /// <summary>
        /// Gets/sets the rcfailure element.
        /// </summary>
        public string RCfailure
        {
            get
            {
                return rcfailure;
            }
            set
            {
                rcfailure = value;
            }
        }
        /// <summary>
        /// Gets/sets the Cmdline array.
        /// </summary>
        public CmdlineElement[] Cmdline
        {
            get
            {
                return cmdLine;
            }
            set
            {
                cmdLine = value;
            }
        }

        /// <summary>
        /// Gets/sets the INFCmd array.
        /// </summary>
        public INFCmdElement[] INFCmd
        {
            get
            {
                return infCmd;
            }
            set
            {
                infCmd = value;
            }
        }
        #region "object Overriding"
        /// <summary>
        /// Compares the current instance with another <code>InstallElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>InstallElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>InstallElement</code></returns>
        public override bool Equals(object obj)
        {
            InstallElement compare = obj as InstallElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.Type == compare.Type && 
                                  this.Default == compare.Default && 
                                  this.RC == compare.RC);
                if (bResult && this.Type == InstallType.inf)
                {
                    bResult = Misc.CompareArrays(this.INFCmd, compare.INFCmd, false);
                }
                else if (bResult)
                {
                    bResult = Misc.CompareArrays(this.Cmdline, compare.Cmdline, false);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>InstallElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the InstallElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
        /// <summary>
        /// Install type of the Install element.
        /// </summary>
        private InstallType type= InstallType.cmd;

        /// <summary>
        /// Return code value.
        /// </summary>
        private string rc = "";

        private string rcfailure = "";

        private string rccancel="";

        /// <summary>
        /// Default language element of the Install element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of Cmdline elements.
        /// </summary>
        private CmdlineElement[] cmdLine;

        /// <summary>
        /// Array of INFCmd elements.
        /// </summary>
        private INFCmdElement[] infCmd;

        /// <summary>
        /// Return code type of the Install element.
        /// </summary>
        private ReturnCodeType returntype;

        public string ElementName
        {
            get
            {
                return "Install";
            }
        }
    }

    /// <summary>
    /// Wraps a Uninstall element within a package XML document.
    /// </summary>
    [Serializable]
    public class UninstallElement : IElement
    {
        /// <summary>
        /// Gets/sets the type element.
        /// </summary>
        public UninstallType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Gets/sets the default language element.
        /// </summary>
        public Language Default
        {
            get
            {
                return def;
            }
            set
            {
                def = value;
            }
        }

        /// <summary>
        /// Gets/sets the rc element.
        /// </summary>
        public string RC
        {
            get
            {
                return rc;
            }
            set
            {
                rc = value;
            }
        }

        /// <summary>
        /// Gets/sets the Cmdline array.
        /// </summary>
        public CmdlineElement[] Cmdline
        {
            get
            {
                return cmdLine;
            }
            set
            {
                cmdLine = value;
            }
        }

        /// <summary>
        /// Gets/sets the PNPID array.
        /// </summary>
        public string[] PNPID
        {
            get
            {
                return pnpId;
            }
            set
            {
                pnpId = value;
            }
        }

        /// <summary>
        /// Gets/sets the Command array.
        /// </summary>
        public string[] Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }

        /// <summary>
        /// Compares the current instance with another <code>UninstallElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>UninstallElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>UninstallElement</code></returns>
        public override bool Equals(object obj)
        {
            UninstallElement compare = obj as UninstallElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = (this.RC == compare.RC && this.Type == compare.Type && this.Default == compare.Default);
                if (bResult && this.Type == UninstallType.arp)
                {
                    bResult = Misc.CompareArrays(this.Command, compare.Command, false);
                }
                else if (bResult && this.Type == UninstallType.cmd)
                {
                    bResult = Misc.CompareArrays(this.Cmdline, compare.Cmdline, false);
                }
                else if (bResult)
                {
                    bResult = Misc.CompareArrays(this.PNPID, compare.PNPID, false);
                }
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>UninstallElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the UninstallElement</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        public string ElementName
        {
            get
            {
                return "Uninstall";
            }
        }
        /// <summary>
        /// Uninstall type of the Uninstall element.
        /// </summary>
        private UninstallType type = UninstallType.cmd;

        /// <summary>
        /// Return code value.
        /// </summary>
        private string rc = "";

        /// <summary>
        /// Default language element of the Uninstall element.
        /// </summary>
        private Language def;

        /// <summary>
        /// Array of Cmdline elements.
        /// </summary>
        private CmdlineElement[] cmdLine;

        /// <summary>
        /// Array of PnP ids.
        /// </summary>
        private string[] pnpId;

        /// <summary>
        /// Array of uninstall commands.
        /// </summary>
        private string[] command;
    }

    /// <summary>
    /// Wraps a DetectInstall element within a package XML document.
    /// </summary>
    [Serializable]
    public class DetectInstallElement : IElement
    {
        /// <summary>
        /// Gets/sets the rule element.
        /// </summary>
        public IRule Rule
        {
            get
            {
                return rule;
            }
            set
            {
                rule = value;
            }
        }
        /// <summary>
        /// Gets/sets the comment element.
        /// </summary>
        public string[] Comment
        {
            get
            {
                return comment;
            }
            set
            {
                comment = value;
            }
        }


        /// <summary>
        /// Compares the current instance with another <code>DetectInstallElement</code>
        /// </summary>
        /// <param name="obj">object to be compared to <code>DetectInstallElement</code></param>
        /// <returns><code>true</code> if the specified object is equal to this <code>DetectInstallElement</code></returns>
        public override bool Equals(object obj)
        {
            DetectInstallElement compare = obj as DetectInstallElement;
            bool bResult = false;
            if (compare != null)
            {
                bResult = object.Equals(this.Rule, compare.Rule);
            }
            return bResult;
        }

        /// <summary>
        /// Prints the <code>DetectInstallElement</code> to a <code>String</code> object
        /// </summary>
        /// <returns><code>String</code> representation of the DetectInstall</returns>
        public override string ToString()
        {
            return XmlEngine.GetXml(this);
        }

        /// <summary>
        /// Generates a Hash Code for instances of this class.
        /// uses the base classes GetHashCode method to get a distinct hash code.
        /// </summary>
        /// <returns>object hash code</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public string ElementName
        {
            get
            {
                return "DetectInstall";
            }
        }

        /// <summary>
        /// Rule used to detect the installation.
        /// </summary>
        private IRule rule;

        /// <summary>
        /// Array of comments of the DetectInstall element.
        /// </summary>
        private string[] comment;
    }
}
