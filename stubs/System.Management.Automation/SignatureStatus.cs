// Stands in for PowerShell's SignatureStatus.
namespace System.Management.Automation
{
    public enum SignatureStatus
    {
        Valid,
        UnknownError,
        NotSigned,
        HashMismatch,
        NotTrusted,
        NotSupportedFileFormat,
        Incompatible
    }
}
