// Stands in for PowerShell's SignatureStatus.
namespace System.Management.Automation
{
    public enum SignatureStatus
    {
        Valid,
        NotSigned,
        NotTrusted
    }
}
