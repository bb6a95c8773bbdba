// Stands in for PowerShell's Signature: what Get-AuthenticodeSignature tells of a file.
namespace System.Management.Automation
{
    public class Signature
    {
        private readonly SignatureStatus status;
        private readonly string statusMessage;

        internal Signature(SignatureStatus status, string statusMessage)
        {
            this.status = status;
            this.statusMessage = statusMessage;
        }

        public SignatureStatus Status
        {
            get { return status; }
        }

        public string StatusMessage
        {
            get { return statusMessage; }
        }
    }
}
