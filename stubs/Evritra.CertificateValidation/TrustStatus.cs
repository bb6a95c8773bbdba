// Stands in for the vendor library Evritra.CertificateValidation: the result of a signature/trust check.
namespace Evritra.CertificateValidation
{
    public enum TrustStatus
    {
        Trusted,
        Success = Trusted,
        SUCCESS = Trusted,
        Healthy = Trusted,
        TRUST = Trusted,
        TRUSTED = Trusted,
        TrustOK = Trusted,
        TrustOk = Trusted,
        VALID = Trusted,
        Valid = Trusted,
        // Signed and intact, but the signer's chain is not trusted.
        Untrusted,
        NotFound,
        FileNotFound = NotFound,
        FileNotExist = NotFound,
        // No signature, a file altered after signing, or one that cannot be read.
        Invalid
    }
}
