/*
 * Decides whether one detection rule from a package matches the current machine by dispatching on
 * the rule's element name to a type-specific evaluator. EvalDetectionMethod is the single public
 * entry point: it records the element name on the environment manager, then casts the rule to its
 * concrete element type. It hands that element's fields to EgatherDetectionMethods (built over the
 * parser given to the constructor), to RegistryDetectionMethods, or to static
 * NoEgatherDetectionMethods helpers. Driver, external detection, file date, file version and file
 * exists rules are first checked with WOW64 file-system redirection disabled and, only if nothing
 * matched, checked again with it enabled. An unrecognised element name raises ArgumentException.
 */
using System;
using Tvsu.Environment;
using logger=Tvsu.Util.Log.TvsuLogger;
using Telrevex.XmlPackageProcessor;
using Tvsu.Egather;
using System.Threading;
using KeyType = Telrevex.XmlPackageProcessor.KeyType;


namespace Tvsu.Gur
{
    /// <summary>
    /// Handles the evaluation of detection methods 
    /// </summary>
    public partial class DetectionMethodEvaluator
    {
        /// <summary>
        /// Gets a reference to the logger.
        /// </summary>
        private static logger logger = logger.Instance;
        private static Mutex commandLauncherMutex = null;
        /// <summary>
        /// Each constant is compared against IRule.ElementName in EvalDetectionMethod; a rule whose
        /// name matches none of them makes that method throw.
        /// </summary>
        public const string ADD_REMOVE_PROGRAMS = "_AddRemovePrograms";
        public const string BIOS = "_Bios";
        public const string BIOS_DATE = "_BiosDate";
        public const string COREQ = "_Coreq";
        public const string DRIVER = "_Driver";
        public const string EMBEDDED_CONTROLLER_VERSION = "_EmbeddedControllerVersion";
        public const string EXTERNAL_DETECTION = "_ExternalDetection";
        public const string FILE_VERSION = "_FileVersion";
        public const string FILE_DATE = "_FileDate";
        public const string FILE_EXISTS = "_FileExists";
        public const string FREE_SPACE = "_FreeSpace";
        public const string HDD = "_HDD";
        public const string MEM_DETECT = "_MemDetect";
        public const string OS = "_OS";
        public const string OS_LANG = "_OSLang";
        public const string OS_NLANG = "_OSNLang";
        public const string PNP_ID = "_PnPID";
        public const string REGISTRY_KEY = "_RegistryKey";
        public const string REGISTRY_KEY_VALUE = "_RegistryKeyValue";
        public const string SUPPORTED_SYSTEMS = "_SupportedSystems";
        public const string SYSTEM_VENDOR = "_SystemVendor";
        public const string CPU = "_CPUAddressWidth";
        public const string IOCtl = "_Ioctl";
        public const string OpticalDrive = "_OpticalDriveDetection";
        public const string WINDOWS_BUILD_VERSION = "_WindowsBuildVersion";
        public const string FIRMWARE = "_Firmware";
        #region Fields

        /// <summary>
        /// Set once by the constructor and shared with egatherDetectionMethods, which is built from
        /// it; no method below replaces either instance.
        /// </summary>
        private EgatherParser parser;
        private EgatherDetectionMethods egatherDetectionMethods;
        private RegistryDetectionMethods registryDetectionMethods;

        #endregion
        
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="DetectionMethodEvaluator"/>.
        /// </summary>
        public DetectionMethodEvaluator(EgatherParser parser)
        {
            this.parser = parser;            
            // Built once per evaluator, so every Egather-backed check made through this instance
            // reuses the same parser.
            egatherDetectionMethods = new EgatherDetectionMethods(this.parser);
            registryDetectionMethods = new RegistryDetectionMethods();
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Evaluates the specified detection method.
        /// </summary>
        /// <param name="detectionMethod">The detection method to evaluate.</param>
        /// <returns>True if detected, false otherwise.</returns>
        public bool EvalDetectionMethod(IRule detectionMethod, bool isForSeverityOverride, ref bool isInboxDriver)
        {
            // Assigned before the switch, so it holds this rule's name even when the name is
            // unknown and the default branch throws.
            EnvironmentManager.Instance.CurrentDetectMethod = detectionMethod.ElementName;

            switch (detectionMethod.ElementName)
            {
                case ADD_REMOVE_PROGRAMS:

                    return EvalAddRemovePrograms(detectionMethod);

                case BIOS:

                    return EvalBios(detectionMethod);

                case BIOS_DATE:

                    return EvalBiosDate(detectionMethod);

                case COREQ:

                    return EvalCoreq(detectionMethod);

                case DRIVER:

                    
                    // The driver is looked up first with WOW64 redirection off, then redirection
                    // is restored. Only if that first pass found nothing does the same check run
                    // again with redirection on. The same isInboxDriver reference goes to both
                    // calls.
                    bool driverKeyDetected = false;
                    Wow64.DisableRedirection();
                    driverKeyDetected = EvalDriver(detectionMethod, isForSeverityOverride, ref isInboxDriver);
                    Wow64.EnableRedirection();
                    if (!driverKeyDetected)
                    {
                        driverKeyDetected = EvalDriver(detectionMethod, isForSeverityOverride, ref isInboxDriver);
                    }
                    return driverKeyDetected;

                case EMBEDDED_CONTROLLER_VERSION:

                    return EvalEmbeddedControllerVersion(detectionMethod);

                case EXTERNAL_DETECTION:

                    // Same two-pass pattern as the driver case: a match with redirection disabled
                    // is returned as is, otherwise a second pass runs with redirection re-enabled.
                    bool externalDetectionKeyDetected = false;
                    Wow64.DisableRedirection();
                    externalDetectionKeyDetected = EvalExternalDetection(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!externalDetectionKeyDetected)
                    {
                        externalDetectionKeyDetected = EvalExternalDetection(detectionMethod);
                    }
                    return externalDetectionKeyDetected;

                case FILE_DATE:

                    // File dates use the two-pass redirection pattern, so a file found through
                    // either view of the file system can satisfy the rule.
                    bool fileDetectionKeyDetected = false;
                    Wow64.DisableRedirection();
                    fileDetectionKeyDetected = EvalFileDate(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!fileDetectionKeyDetected)
                    {
                        fileDetectionKeyDetected = EvalFileDate(detectionMethod);
                    }
                    return fileDetectionKeyDetected;

                case FILE_VERSION:

                    // File versions follow the same order: redirection disabled first, then a
                    // retry with it enabled only when the first pass fails.
                    bool fileVersionDetectionKeyDetected = false;
                    Wow64.DisableRedirection();
                    fileVersionDetectionKeyDetected = EvalFileVersion(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!fileVersionDetectionKeyDetected)
                    {
                        fileVersionDetectionKeyDetected = EvalFileVersion(detectionMethod);
                    }
                    return fileVersionDetectionKeyDetected;

                case FILE_EXISTS:

                    // An existence check succeeds if the file is visible with redirection disabled
                    // or, failing that, with it enabled.
                    bool fileExistsKeyDetected = false;
                    Wow64.DisableRedirection();
                    fileExistsKeyDetected = EvalFileExists(detectionMethod);
                    Wow64.EnableRedirection();
                    if (!fileExistsKeyDetected)
                    {
                        fileExistsKeyDetected = EvalFileExists(detectionMethod);
                    }
                    return fileExistsKeyDetected;

                case FREE_SPACE:

                    return EvalFreeSpace(detectionMethod);

                case HDD:

                    return EvalHDD(detectionMethod);

                case MEM_DETECT:

                    return EvalMemDetect(detectionMethod);

                case OS:

                    return EvalOS(detectionMethod);

                case OS_LANG:

                    return EvalOsLang(detectionMethod);

                case OS_NLANG:

                    return EvalOsNLang(detectionMethod);

                case PNP_ID:

                    return EvalPnpID(detectionMethod);

                case REGISTRY_KEY:

                    return EvalRegistryKey(detectionMethod);

                case REGISTRY_KEY_VALUE:

                    return EvalRegistryKeyValue(detectionMethod);

                case SUPPORTED_SYSTEMS:

                    return EvalSupportedSystems(detectionMethod);

                case SYSTEM_VENDOR:

                    return EvalSystemVendor(detectionMethod);

                case CPU:

                    return EvalCPU(detectionMethod);

                // Ioctl rules are recognised here so they do not reach the default branch, but
                // they never report a detection.
                case IOCtl:
                    return false;
                case OpticalDrive:

                    return EvalOpticalDrive(detectionMethod);

                case WINDOWS_BUILD_VERSION:

                    return EvalWindowsBuildVersion(detectionMethod);

                case FIRMWARE:

                    return EvalFirmware(detectionMethod);

                default:

                    // Any element name outside the constants above is rejected rather than treated
                    // as not detected.
                    throw new ArgumentException(detectionMethod.ElementName +
                          " is not a valid element.");
            }


        }

        /// <summary>
        /// Compares a firmware version against the devices listed by hardware ID. When HexToDecimal
        /// is set, the rule's version must pass IsHexVersion and is converted by
        /// HexVersionConverter before comparison; a version that is not hex makes the rule fail at
        /// once. Without the flag the version text is used as given. A null or empty HardwareIDs
        /// array also yields false, so the comparison only runs with at least one ID. The direct
        /// cast requires the rule to be a _FirmwareElement.
        /// </summary>
        private bool EvalFirmware(IRule firmware)
        {
            _FirmwareElement firmwareElement = (_FirmwareElement)firmware;
            string hexToDecimalVersion = null;
            if (firmwareElement.HexToDecimal)
            {
                if (egatherDetectionMethods.IsHexVersion(firmwareElement.Version))
                {
                    hexToDecimalVersion = egatherDetectionMethods.HexVersionConverter(firmwareElement.Version);
                }
                else
                {
                    return false;
                }
            }

            // The converted text is chosen only when HexToDecimal is set, and by then the hex
            // check has passed, so hexToDecimalVersion has been assigned.
            string version = firmwareElement.HexToDecimal ? hexToDecimalVersion : firmwareElement.Version;
            string[] hardwareIDs = firmwareElement.HardwareIDs;

            if (hardwareIDs == null || hardwareIDs.Length == 0)
            {
                return false;
            }

            return egatherDetectionMethods.EvalFirmwareVersionByHardwareIDsByVersion(hardwareIDs, version, firmwareElement.HexToDecimal);
        }



        /// <summary>
        /// Evals the coreq.
        /// </summary>
        /// <param name="coreq">The coreq.</param>
        /// <returns></returns>
       private bool EvalCoreq(IRule coreq)
        {
            // Level takes precedence: when it is set, Version is ignored; otherwise the comparison
            // uses Version whatever its value.
            _CoreqElement coreqElement = coreq as _CoreqElement;

            if (coreqElement.Level != null)
            {
                return
                    NoEgatherDetectionMethods.evalCoreqByLevel(
                     coreqElement.Name,
                     coreqElement.Level);
            }

            return
                NoEgatherDetectionMethods.evalCoreqByVersion(
                 coreqElement.Name,
                coreqElement.Version);
        }

        /// <summary>
        /// Evals the driver.
        /// </summary>
        /// <param name="driver">The driver.</param>
        /// <returns></returns>
        private bool EvalDriver(IRule driver, bool isForSeverityOverride, ref bool isInboxDriver)
       {
           // Picks one lookup strategy from the fields that are present: hardware IDs first, then
           // service name, then file. Within each strategy, Level is preferred over Version, and
           // the optional date is passed along to every lookup. Only the hardware-ID lookups
           // receive isInboxDriver.
           bool detected = false;
           _DriverElement driverElement = driver as _DriverElement;
           
            string date = null;
            // The optional date is formatted with the invariant culture as a four-digit year,
            // two-digit month and two-digit day joined by hyphens, so the text does not depend on
            // regional settings; without a date, null is passed on.
            if (driverElement.HasDate)
            {
              System.Globalization.CultureInfo culInfo = System.Globalization.CultureInfo.InvariantCulture;
               date = driverElement.Date.ToString("yyyy-MM-dd", culInfo);
            }

            string serviceName = driverElement.ServiceName;
            string file = driverElement.File;
            var hardwareIDs = driverElement.HardwareID;
            string level = driverElement.Level;
            string version = driverElement.Version;

            // A non-empty hardware ID array selects this branch even when the service name or file
            // is also set.
            if (hardwareIDs != null && hardwareIDs.Length > 0)
            {
                if (level != null)
                {
                    detected = egatherDetectionMethods.EvalDriverVersionByHardwareIDByLevel(
                     hardwareIDs,
                     level, date, ref isInboxDriver);
                }
                else
                {
                    detected = egatherDetectionMethods.EvalDriverVersionByHardwareIDByVersion(
                     hardwareIDs,
                     version, date, ref isInboxDriver);
                }
                // In a severity-override evaluation, a driver flagged as inbox by the hardware-ID
                // check counts as not detected, whatever the version comparison returned.
                if (isForSeverityOverride && isInboxDriver)
                {
                    return false;
                }
            }
            else if (serviceName != null)
            {
                if (level != null)
                {
                    // A service name is used only when no hardware IDs are given; the level
                    // comparison is preferred when Level is set.
                    detected = egatherDetectionMethods.EvalDriverByServiceNameByLevel(
                         serviceName,
                         level, date);
                }
                else
                {
                    detected = egatherDetectionMethods.EvalDriverByServiceNameByVersion(
                        serviceName,
                         version,
date);
                }
            }
            else if (level != null)
            {
                // With neither hardware IDs nor a service name, the driver is identified by its
                // file, again preferring level over version.
                detected = egatherDetectionMethods.EvalDriverByFileByLevel(
                     file, level, date);
            }
            else
            {
                detected = egatherDetectionMethods.EvalDriverByFileByVersion(
                    file, version, date);
            }
            return detected;
           }
        /// <summary>
        /// Evals the file version.
        /// </summary>
        /// <param name="fileVersion">The file version.</param>
        /// <returns></returns>
       private bool EvalFileVersion(IRule fileVersion)
       {
           _FileVersionElement fileVersionElement = (_FileVersionElement)fileVersion;
          
            // A set Level decides the comparison; otherwise the file's version is checked against
            // Version.
            if (fileVersionElement.Level != null)
            {
                return
                    NoEgatherDetectionMethods.evalFileVersionByLevel(
                        fileVersionElement.File,
                        fileVersionElement.Level);
            }

            return
                NoEgatherDetectionMethods.evalFileVersionByVersion(
                    fileVersionElement.File,
                    fileVersionElement.Version);
           }
        /// <summary>
        /// Evals the file exists.
        /// </summary>
        /// <param name="fileExist">The file exists rule.</param>
        /// <returns></returns>
       private bool EvalFileExists(IRule fileExist)
       {
           _FileExistsElement fileExistsElement = (_FileExistsElement)fileExist;
                // The single file path is wrapped in a one-element array to match the helper's
                // array parameter.
                return
                    NoEgatherDetectionMethods.evalFileExists(
                    new string[] { fileExistsElement.File}
                );
            
        }
        /// <summary>
        /// Evals the HDD.
        /// </summary>
        /// <param name="HDD">The HDD.</param>
        /// <returns></returns>
       private bool EvalHDD(IRule HDD)
       {
           _HDDElement hddElement = (_HDDElement)HDD;
            // The drive model is compared by Level when one is given, otherwise by Version.
            if (hddElement.Level != null)
            {
                return egatherDetectionMethods.EvalHDDByLevel(
                      hddElement.Model, hddElement.Level);
            }
            return egatherDetectionMethods.EvalHDDByVersion(
                 hddElement.Model, hddElement.Version);

         }
        /// <summary>
        /// Evals the os.
        /// </summary>
        /// <param name="OS">The OS.</param>
        /// <returns></returns>
       private bool EvalOS(IRule OS)
       {
           _OSElement oSElement = (_OSElement)OS;
           // The whole list of OS names on the element is passed through, and the Egather helper
           // decides how they are matched.
           return egatherDetectionMethods.EvalOs(oSElement.OsNames);

        }
        /// <summary>
        /// Evals the os N lang.
        /// </summary>
        /// <param name="osNLang">The os N lang.</param>
        /// <returns></returns>
       private bool EvalOsNLang(IRule osNLang)
       {
           _OSNLangElement osNLangElement = (_OSNLangElement)osNLang;
           // The element's language list is handed to the Egather helper unchanged.
           return egatherDetectionMethods.EvalOsNLangs(osNLangElement.Langs);

        }
        /// <summary>
        /// Evals the pnp ID.
        /// </summary>
        /// <param name="pnpId">The pnp ID.</param>
        /// <returns></returns>
       private bool EvalPnpID(IRule pnpId)
       {
           _PnPIDElement pnpIdElement = (_PnPIDElement)pnpId;
           // The single PnP ID is wrapped in a one-element array because EvalPnPID takes an array.
           string[] pnpIdArray = new string[1];
           pnpIdArray[0] = pnpIdElement.PnPId;
           return egatherDetectionMethods.EvalPnPID(pnpIdArray);

        }
        /// <summary>
        /// Evals the RegistryKey.
        /// </summary>
        /// <param name="registryKey">The RegistryKey.</param>
        /// <returns></returns>
        private bool EvalRegistryKey(IRule registryKey)
        {
            _RegistryKeyElement registryKeyElement = registryKey as _RegistryKeyElement;
            // Only the key path is checked here; value names and data are handled by the
            // _RegistryKeyValue rule.
            return registryDetectionMethods.EvalRegistryKey(registryKeyElement.Key);
        }

        /// <summary>
        /// Evals the RegistryKeyValue.
        /// </summary>
        /// <param name="registryKeyValues">The RegistryKeyValue.</param>
        /// <returns></returns>
        private bool EvalRegistryKeyValue(IRule registryKeyValues)
        {
            _RegistryKeyValueElement registryElement = registryKeyValues as _RegistryKeyValueElement;

            // Checks run in a fixed order: an exact KeyValue beats Level, which beats Version. A
            // rule with none of the three is never detected.
            if (registryElement.KeyValue != null)
            {
                return EvalRegistryKeyValueByValue(registryElement);
            }

            if (registryElement.Level != null)
            {
                return EvalRegistryKeyValueByLevel(registryElement);
            }

            if (registryElement.Version != null)
            {
                return EvalRegistryKeyValueByVersion(registryElement);
            }

            return false;
        }

        /// <summary>
        /// Converts the rule's KeyValue text to the registry type named by Type and compares it
        /// with the stored value. Any exception during parsing or comparison is logged and rethrown
        /// as ArgumentException with the original as its inner exception, so callers see one
        /// exception type for bad data and registry failures alike. Types other than the four
        /// handled leave the switch and reach the final return false.
        /// </summary>
        private bool EvalRegistryKeyValueByValue(_RegistryKeyValueElement registryKeyValues)
        {

            try
            {

             	switch(registryKeyValues.Type)
	            {
                    case KeyType.REG_BINARY:                    
                        // REG_BINARY values are space-separated hex bytes: "0A FF 1" splits into
                        // three tokens and becomes bytes 10, 255 and 1. A token outside 00 to FF,
                        // or an empty token from two adjacent spaces, makes Convert.ToByte throw,
                        // which ends in the ArgumentException below.
                        string[] splitValue = registryKeyValues.KeyValue.Split(' ');
                        byte[] bValue = new byte[splitValue.Length];
                        for (int i = 0; i < splitValue.Length; ++i)
                        {
                            bValue[i] = Convert.ToByte(splitValue[i],16);
                        }

                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, bValue);
                    case KeyType.REG_DWORD:
                        // REG_DWORD text is parsed as a decimal int, so "10" compares as 10, while
                        // a hex string such as "0A" fails to parse and is rethrown as
                        // ArgumentException.
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, int.Parse(registryKeyValues.KeyValue));
                    case KeyType.REG_SZ:
                        // REG_SZ data is compared as the KeyValue text unchanged.
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
                    case KeyType.REG_MULTI_SZ:
                        // REG_MULTI_SZ uses the same string overload as REG_SZ, passing the raw
                        // KeyValue text.
                        return registryDetectionMethods.EvalRegistryKeyValueByValue(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.KeyValue);
                  	}
                    
            }
            catch (Exception e)
            {
                logger.Logger.Log(Telrevex.Util.Log.Level.ERROR, "Exception evaluating RegistryKeyValueByValue", e);
                throw new ArgumentException("Somoe of the provided values are not valid or there was a problem accessing the Windows Registry", e);
            }
            
            return false;
        }

        private bool EvalRegistryKeyValueByLevel(_RegistryKeyValueElement registryKeyValues)
        {
            // Reached only when KeyValue is null and Level is set; the named value is compared
            // against the level.
            return registryDetectionMethods.EvalRegistryValueByLevel(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Level);
        }

        private bool EvalRegistryKeyValueByVersion(_RegistryKeyValueElement registryKeyValues)
        {
            // Reached only when KeyValue and Level are both null and Version is set.
            return registryDetectionMethods.EvalRegistryValueByVersion(registryKeyValues.Key, registryKeyValues.KeyName, registryKeyValues.Version);
        }
        
        /// <summary>
        /// Evals the supported systems.
        /// </summary>
        /// <param name="supportedSystems">The supported systems.</param>
        /// <returns></returns>
       private bool EvalSupportedSystems(IRule supportedSystems)
       {
           _SupportedSystemsElement supportedSysElement = supportedSystems as _SupportedSystemsElement;
           // The element's System value is passed straight to the Egather helper.
           return egatherDetectionMethods.EvalSupportedSystems(supportedSysElement.System);

        }
        /// <summary>
        /// Evals the system vendor.
        /// </summary>
        /// <param name="systemVendor">The system vendor.</param>
        /// <returns></returns>
       private bool EvalSystemVendor(IRule systemVendor)
       {
           _SystemVendorElement systemVendorElement = systemVendor as _SystemVendorElement;
           // The vendor name from the rule is passed straight to the Egather helper for
           // comparison.
           return egatherDetectionMethods.EvalSystemVendor(systemVendorElement.Name);

        }
       private bool EvalCPU(IRule cpu)
       {
           _CPUElement cPUTypes = cpu as _CPUElement;
           // The element's CPUTypes value is handed to the Egather helper unchanged.
           return egatherDetectionMethods.EvalCPU(cPUTypes.CPUTypes);

       }
       private bool EvalOpticalDrive(IRule opticalDrive)
       {
           _OpticalDriveDetectionElement driveElement = opticalDrive as _OpticalDriveDetectionElement;
           // Drive type and device name go to a static helper that does not use the Egather
           // parser.
           return NoEgatherDetectionMethods.evalOpticalDrive(driveElement.DriveType,driveElement.DeviceName);

       }
       #endregion
    }
}
