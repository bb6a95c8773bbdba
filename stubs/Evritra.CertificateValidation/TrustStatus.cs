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
        Untrusted,
        NotFound,
        FileNotFound = NotFound,
        FileNotExist = NotFound
    }
}
