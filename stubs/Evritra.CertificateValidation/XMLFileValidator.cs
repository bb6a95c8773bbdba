// Stands in for the vendor library Evritra.CertificateValidation: XML-signature check of a signed XML file.
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Evritra.CertificateValidation
{
    public class XMLFileValidator
    {
        public TrustStatus GetTrustStatus(string path)
        {
            if (!File.Exists(path)) return TrustStatus.NotFound;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            doc.XmlResolver = null;
            try { doc.Load(path); }
            catch (XmlException) { return TrustStatus.Invalid; }
            return GetTrustStatus(doc);
        }

        public TrustStatus GetTrustStatus(XmlDocument doc)
        {
            try
            {
                XmlNodeList nodes = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
                if (nodes.Count != 1) return TrustStatus.Invalid;
                SignedXml signedXml = new SignedXml(doc);
                signedXml.LoadXml((XmlElement)nodes[0]);
                bool wholeDocument = false;
                foreach (Reference r in signedXml.SignedInfo.References) wholeDocument |= r.Uri == "";
                X509Certificate2 signer = null;
                X509Certificate2Collection others = new X509Certificate2Collection();
                foreach (KeyInfoClause clause in signedXml.KeyInfo)
                {
                    KeyInfoX509Data data = clause as KeyInfoX509Data;
                    if (data == null || data.Certificates == null) continue;
                    foreach (X509Certificate c in data.Certificates)
                    {
                        X509Certificate2 c2 = new X509Certificate2(c);
                        if (signer == null) signer = c2; else others.Add(c2);
                    }
                }
                if (!wholeDocument || signer == null || !signedXml.CheckSignature(signer, true)) return TrustStatus.Invalid;
                return ChainTrust.Check(signer, others);
            }
            catch (System.Exception)
            {
                return TrustStatus.Invalid;
            }
        }
    }
}
