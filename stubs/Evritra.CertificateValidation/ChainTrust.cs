// Stands in for the vendor library Evritra.CertificateValidation: the signer's chain checked against the machine's certificate store.
using System.Security.Cryptography.X509Certificates;

namespace Evritra.CertificateValidation
{
    internal static class ChainTrust
    {
        internal static TrustStatus Check(X509Certificate2 signer, X509Certificate2Collection others)
        {
            X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.AddRange(others);
            return chain.Build(signer) ? TrustStatus.Trusted : TrustStatus.Untrusted;
        }
    }
}
