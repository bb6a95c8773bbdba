/*
 * Computes SHA-256 digests of files or streams as uppercase hex strings and checks a file against
 * an expected digest. ValidateCrc hashes the file only when the expected value has 64 characters.
 * Any other length is logged and no hash is computed, so the expected value is compared with the
 * initial empty string through StringUtilities.Compare.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Telrevex.Util
{
    public class CrcGenerator
    {
        public static bool ValidateCrc(string filename, string crcToValidate, bool ignoreCase)
        {
            string crc = string.Empty;
            // 64 is the hex length of a 32-byte SHA-256 digest, the format GetSHA256Hash produces.
            if (crcToValidate.Length == 64)
            {
                crc = GetSHA256Hash(filename);
            }
            else
            {
                Console.WriteLine("Length of CRC is not proper:" + filename);
            }

            return StringUtilities.Compare(crc, crcToValidate, ignoreCase);
        }

        public static string GetSHA256Hash(string fileName)
        {
            if (fileName == null)
            {
                throw new NullReferenceException("The file name is null");
            }

            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("Can not find the file to compute SHA256 Hash.");
            }

            FileStream fs = new FileStream(fileName, FileMode.Open,
                FileAccess.Read, FileShare.Read);

            SHA256Managed sha256Hasher = new SHA256Managed();
            byte[] byteHash = sha256Hasher.ComputeHash(fs);

            fs.Close();

            // BitConverter gives pairs such as "AB-CD-…" in uppercase. Removing the dashes leaves
            // 64 hex characters, so lowercase expected values match only when ignoreCase is true.
            return BitConverter.ToString(byteHash).Replace("-", "");
        }

        /// <summary>
        /// Hashes from the stream's current position to its end. The caller keeps ownership, and
        /// the stream is not closed here.
        /// </summary>
        public static string GetSHA256Hash(Stream fs)
        {
            if (fs == null)
            {
                throw new NullReferenceException("The file name is null");
            }

            SHA256Managed sha256Hasher = new SHA256Managed();
            byte[] byteHash = sha256Hasher.ComputeHash(fs);

            return BitConverter.ToString(byteHash).Replace("-", "");
        }
    }
}
