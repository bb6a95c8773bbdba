/*
 * Decides on server certificates by their problem code, checks whether a certificate subject's
 * first CN names a domain or a host in it, and compares a string array with the shared static
 * certificates list without regard to order. Main runs that comparison before and after setting
 * the list.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;

namespace Telrevex.Util
{
    public class CertificateValidator : ICertificatePolicy
    {    
        /// <summary>
        /// 证书验证回调方法
        /// </summary>
        /// <param name="srvPoint"></param>
        /// <param name="certificate"></param>
        /// <param name="request"></param>
        /// <param name="certificateProblem"></param>
        /// <returns></returns>
        public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate certificate, WebRequest request, int certificateProblem)
        {
            bool result = false;
            // CertVALID and CertEXPIRED both accept the certificate. Every other code, including
            // codes missing from the enum, is written to the console and rejected.
            switch ((CertProblem)certificateProblem)
            {
                case CertProblem.CertVALID:
                    result = true;
                    break;
                case CertProblem.CertEXPIRED:
                    result = true;
                    break;                
                default:
                    Console.WriteLine("Error type code {0} occur while validating certificate.", certificateProblem);
                    break;
            }
            return result;
        }

        /// <summary>
        /// True when tester.txt lies in the directory of the running process's main module. Any
        /// exception while resolving that path gives false.
        /// </summary>
        bool FileExists
        {
            get
            {
                try
                {
                    FileInfo info = new FileInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                    return File.Exists(info.Directory.FullName + @"\tester.txt");
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The unchecked casts keep values with the high bit set as negative ints, so they fit the
        /// int-based enum and match the int that CheckValidationResult receives.
        /// </summary>
        public enum CertProblem 
        { 
            CertVALID = 0x00000000,
            CertEXPIRED = unchecked((int)0x800B0101),
            CertVALIDITYPERIODNESTING = unchecked((int)0x800B0102),
            CertROLE = unchecked((int)0x800B0103),
            CertPATHLENCONST = unchecked((int)0x800B0104),
            CertCRITICAL = unchecked((int)0x800B0105),
            CertPURPOSE = unchecked((int)0x800B0106),
            CertISSUERCHAINING = unchecked((int)0x800B0107),
            CertMALFORMED = unchecked((int)0x800B0108),
            CertUNTRUSTEDROOT = unchecked((int)0x800B0109),
            CertCHAINING = unchecked((int)0x800B010A),
            CertREVOKED = unchecked((int)0x800B010B),
            CertUNTRUSTEDTESTROOT = unchecked((int)0x800B010C),
            CertREVOCATION_FAILURE = unchecked((int)0x800B010D),
            CertCN_NO_MATCH = unchecked((int)0x800B010E),
            CertWRONG_USAGE = unchecked((int)0x800B010F),
            CertUNTRUSTEDCA = unchecked((int)0x800B0110),
        }

        /// <summary>
        /// The list that Equals compares against. It starts null, and a null list matches only a
        /// null argument.
        /// </summary>
        public static String[] certificates = null;

        /// <summary>
        /// Whether the certificate subject ("CN=host, O=...") names the domain or a host in it.
        /// </summary>
        public static bool SubjectBelongsTo(String subject, String domain)
        {
            foreach (String part in subject.Split(','))
            {
                String name = part.Trim();
                if (name.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                {
                    name = name.Substring(3);
                    return name.Equals(domain, StringComparison.OrdinalIgnoreCase) || name.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase);
                }
            }
            return false;
        }
        

        public static bool Equals(String[] certs)
        {
            // Both null count as equal, and exactly one null counts as unequal.
            if (certs == null && certificates == null) return true;
            if (certs == null || certificates == null) { if (certs != null || certificates != null) return false; };

            // Past the length check, each entry of certs only has to occur somewhere in
            // certificates, so order is ignored; {a,a} against {a,b} counts as equal.
            if (certs.Length != certificates.Length) return false;

            System.Collections.IList list = certificates;
            foreach (String s in certs)
                if (!list.Contains(s)) return false;
            return true;
        }

        public static void Main()
        {
            // Prints False (list still null), True (both null), True (same entries), then False
            // (three entries against two).
            String[] other = { "alpha.example", "beta.example" };
            Console.WriteLine(Equals(other));
            Console.WriteLine(Equals(null));
            certificates = new string[] { "alpha.example", "beta.example" };
            Console.WriteLine(Equals(other));
            other = new string[] { "alpha.example", "beta.example", "gamma.example" };
            Console.WriteLine(Equals(other));
        }
    }
}
