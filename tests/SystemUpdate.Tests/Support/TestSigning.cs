// Test support: signs XML and PE files with a self-signed test certificate trusted in this user's Root store (as Mono sees it).
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Mono.Security.Authenticode;

namespace SystemUpdate.Tests.Support
{
    public static class TestSigning
    {
        private const string Name = "CN=SystemUpdate Tests Signing";
        private static readonly object Sync = new object();
        private static RSA key;
        private static X509Certificate2 certificate;

        // Makes the certificate once per test run and trusts it; it expires after a day, and a later run drops expired ones from the store.
        private static void Init()
        {
            lock (Sync)
            {
                if (certificate != null) return;
                var rsa = new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
                X509Certificate2 cert = NewCertificate(Name, rsa);
                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    foreach (var old in store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, Name, false))
                        if (old.NotAfter < DateTime.Now) store.Remove(old);
                    store.Add(cert);
                }
                key = rsa;
                certificate = cert;
            }
        }

        private static X509Certificate2 NewCertificate(string name, RSA rsa)
        {
            var builder = new Mono.Security.X509.X509CertificateBuilder(3)
            {
                SerialNumber = Guid.NewGuid().ToByteArray(),
                IssuerName = name,
                SubjectName = name,
                NotBefore = DateTime.UtcNow.AddHours(-1),
                NotAfter = DateTime.UtcNow.AddDays(1),
                SubjectPublicKey = rsa,
                Hash = "SHA256",
            };
            return new X509Certificate2(builder.Sign(rsa));
        }

        // Adds an enveloped XML signature over the whole document, with the signer's certificate in KeyInfo.
        public static void SignXml(string path)
        {
            Init();
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.Load(path);
            var signed = new SignedXml(doc) { SigningKey = key };
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.KeyInfo = new KeyInfo();
            signed.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
            signed.ComputeSignature();
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            doc.Save(path);
        }

        // Writes an Authenticode signature into the PE file, made with the trusted test certificate or one that no store trusts.
        public static void SignFile(string pePath, bool trusted = true)
        {
            Init();
            RSA signer = trusted ? key : new RSACryptoServiceProvider(2048) { PersistKeyInCsp = false };
            X509Certificate2 cert = trusted ? certificate : NewCertificate("CN=SystemUpdate Tests Untrusted", signer);
            var formatter = new AuthenticodeFormatter { RSA = signer, Hash = "SHA256" };
            formatter.Certificates.Add(new Mono.Security.X509.X509Certificate(cert.RawData));
            if (!formatter.Sign(pePath)) throw new InvalidOperationException("Authenticode signing failed: " + pePath);
        }
    }
}
