/*
 * String values for the status and additional-info fields of history records. The string, not the
 * constant's name, is what gets stored: InstallCanceled stores Canceled and InsatllerCrcNotMatch
 * stores InsatllerFileCrcNotMatch.
 */
namespace Tvsu.UpdateHistory
{
    public class UpdateStatusForWmi
    {
        public const string NotInstalled = "NotInstalled";
        public const string InstallSuccess = "InstallSuccess";
        public const string InstallFailed = "InstallFailed";
        public const string InstallCanceled = "Canceled";
        public const string DownloadFailed = "DownloadFailed";
        public const string AlreadyInstalled = "AlreadyInstalled";
        public const string NotApplicable = "NotApplicable";
        public const string Applicable = "Applicable";
    }

    public class UpdateAdditionalInfoForWmi
    {
        public const string InstallerFileNotExist = "InstallerFileNotExist";
        public const string InsatllerCrcNotMatch = "InsatllerFileCrcNotMatch";
        public const string ExternalFileNotExist = "ExternalFileNotExist";
        public const string ExternalFileCrcNotMatch = "ExternalFileCrcNotMatch";
    }
}
