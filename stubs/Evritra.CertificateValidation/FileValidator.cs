// Stands in for the vendor library Evritra.CertificateValidation: Authenticode check of a signed file.
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Mono.Security.Authenticode;

namespace Evritra.CertificateValidation
{
    public static class FileValidator
    {
        public static TrustStatus GetTrustStatus(string path)
        {
            if (!File.Exists(path)) return TrustStatus.NotFound;
            try
            {
                // Reason 0: the file's hash matches the signed digest and the signature verifies.
                AuthenticodeDeformatter signature = new AuthenticodeDeformatter(path);
                if (signature.Reason != 0 || signature.SigningCertificate == null) return TrustStatus.Invalid;
                X509Certificate2Collection others = new X509Certificate2Collection();
                foreach (Mono.Security.X509.X509Certificate c in signature.Certificates) others.Add(new X509Certificate2(c.RawData));
                return ChainTrust.Check(new X509Certificate2(signature.SigningCertificate.RawData), others);
            }
            catch (System.Exception)
            {
                return TrustStatus.Invalid;
            }
        }
    }
}
