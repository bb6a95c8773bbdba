/*
 * Groups shared declarations for an update client: ETW interop structs with fixed byte layouts,
 * enums for update progress, download state, settings and registry values, and interfaces for
 * processes, downloaders and installers. None of it holds logic, so callers only have to agree on
 * these numbers and signatures.
 */
using System;
using System.Runtime.InteropServices;

namespace Tvsu.ETW
{
    /// <summary>
    /// Matches the 16-byte native ETW data descriptor: the address is stored as a ulong, so the
    /// layout is the same in 32- and 64-bit processes, followed by a 4-byte size and a 4-byte
    /// reserved field.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 16)]
    internal unsafe struct EventDataDescriptor {
        [FieldOffset(0)]
        internal ulong DataPointer;
        [FieldOffset(8)]
        internal uint Size;
        [FieldOffset(12)]
        internal int Reserved;
    }

    /// <summary>
    /// Size and Type sit at fixed offsets 8 and 12, so the struct is 16 bytes whether Ptr takes 4
    /// or 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    unsafe internal struct EventFilterDescriptor {
        [FieldOffset(0)]
        public byte* Ptr;
        [FieldOffset(8)]
        public int Size;
        [FieldOffset(12)]
        public int Type;
    }
}

namespace Tvsu.Engine
{
    public enum UpdateTaskStage
    { idle, checking, downloading, installing };

    /// <summary>
    /// Values are implicit in declaration order, from pendingdownload as 0 to canceled as 9.
    /// </summary>
    public enum UpdateTaskStatus
    {
        pendingdownload, downloading, downloaded, downloadfailed,
        pendinginstall, installing, installed, installfailed, IgnoredDueToACNotPlugged, canceled
    }
}

namespace Tvsu.Engine.Process
{
    public interface IProcess
    {
        Tvsu.Sdk.Event.IEvent progress { get; }
        string processName { get; }
        Session session { get; set; }
        string GroupProcessName { get; }
        void PreProcess();
        void PostProcess();
        void Start();
        void Cancel();
        bool Pause(bool bPause);
    }
}

namespace Tvsu.Environment
{
    /// <summary>
    /// Values are implicit and follow declaration order, with LanguageOverride as 0, so inserting a
    /// member renumbers every later one.
    /// </summary>
    public enum EnviromentSettingName
    {
        LanguageOverride,
        LiveFeed,
        LocalRepositoryBlockSize,
        RecoveryFlag,
        ClientLevel,
        ContactQuest,
        Disable,
        HelloClientLevel,
        Domains,
        SelectionServer,
        LoggerFileName,
        LoggerLevel,

        HTTPSPackageBlockSize,
        HTTPSPackageRetryLimit,
        HTTPSPackageRetryWaitTime,
        HTTPSPackageServerName,
        HTTPSPackageDomains,
        
        HTTPSHelloBlockSize,
        HTTPSHelloRetryLimit,
        HTTPSHelloRetryWaitTime,
        HTTPSHelloServerName,
        HTTPSHelloDomains,

        InvokeStyle,
        HelpFileName,
        MTM,
        NLSOS,
        QOS,
        NLSOSLang,
        NLSOSNLang,
        QOSLang,
        ActiveLanguage,
        Valid_TimeSpan,
        AryStrLocalRepositories,
        IgnoreRMLicCRCSize,
        IsNetworkShared,
        NetworkShareFolder,
        AskBeforeClosing,
        DisplayInformationScreen,
        DisplayLicenseNotice,
        DisplayLicenseNoticeSU,
        UNCMaxAttempts,
        DebugEnable,
        NotifyInterval,
        User,
        Password,
        CSMaxAttempts,
        SchedulerAbility,
        SchedulerLock,
        SchedulerSearchMode,
        SchedulerNotifyOptions,
        SchedulerFrecuency,
        SchedulerRunOn,
        SchedulerRunAt,
        SchedulerSettingChangedByUser,
        Extras,
        IgnoreLocalLicense,
        NumberOfCriticalPending,
        LastNumberOfUpdatesInstalled,
        ContentMode,
        KeepInstallerFile,
        DeclinedOffer,
        MetricsEnabled,
    }

    public enum KeyType
    {
        str,
        strArray
    };
}

namespace Tvsu.FileDownloader
{
    public enum DOWNLOADING_STATES
    {
        IDLE,
        DOWNLOADING
    }

    public enum FileDownloadStatus
    {
        BeginDownloaded,
        DownLoadFinished,
        AlreadyDownloaded,
        NotFoundAlready,
        Failed,
        Cancel,
        NeedRetryAgain
    }

    public interface IFileDownloadBase
    {
        void Cancel();
        void StartDownload(FileDownloadInfo fileInfo, Telrevex.FileDownloader.downloadingDelegate downDelegate);
    }
}

namespace Tvsu.GenericPackageInstaller
{
    public interface IUpdateInstaller
    {
        /// <summary>
        /// The installer's return code comes back through the ref parameter, alongside the bool
        /// result.
        /// </summary>
        bool InstallUpdate(ref int iReturnCode);
    }
}

namespace Tvsu.Gur
{
    /// <summary>
    /// Values 1, 3, 4 and 7 equal the Win32 registry type codes for string, binary, 32-bit and
    /// multi-string values; UNKNOWN uses 1000, outside those codes.
    /// </summary>
    public enum RegType
    {
        UNKNOWN = 1000,
        STRING = 1,
        BYTEARRAY = 3,
        INT32 = 4,
        STRINGARRAY = 7
    };

    /// <summary>
    /// Valid levels run from 1 to 6; InvalidLevel is 1000, so it cannot collide with them.
    /// </summary>
    public enum RegistryLevel
    {
        ComputerPolicies = 1,

        UserPolicies = 2,

        DefaultUserPolicies = 3,


        ComputerPreferences = 4,

        UserPreferences = 5,

        DefaultUserPreferences = 6,

        InvalidLevel = 1000
    }
}
