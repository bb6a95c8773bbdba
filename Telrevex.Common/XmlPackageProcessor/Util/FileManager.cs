/*
 * File helpers that turn errors into neutral results. GetSize returns 0 for a missing or
 * unreadable file, and GetSHA256 returns null when the file cannot be opened or hashed. FileExists
 * reports existence through FileInfo. The hash is uppercase hex without separators, the same
 * format as CrcGenerator.GetSHA256Hash.
 */
using System;
using System.Security.Cryptography;
using System.IO;

namespace Telrevex.XmlPackageProcessor.Util
{
    class FileManager
    {
        public static long GetSize(string filePath)
        {
            try
            {
                FileInfo fileInfo=new FileInfo(filePath);
                return fileInfo.Length;

            }
            catch(Exception ex)
            {
                return 0;
            }
        }

        public static string GetSHA256(string filePath)
        {
            string strHash = null;
            try
            {
                using (SHA256CryptoServiceProvider SHA256CSP = new SHA256CryptoServiceProvider())
                {
                    FileStream fs = new FileStream(filePath, FileMode.Open,
                    FileAccess.Read, FileShare.Read);
                    byte[] bytHash = SHA256CSP.ComputeHash(fs);
                    fs.Close();
                    strHash = BitConverter.ToString(bytHash);
                    strHash = strHash.Replace("-", "");
                }
            }
            catch (Exception ex)
            {

            }
            return strHash;
           
        }

        public static bool FileExists(string filePath)
        {
            return new FileInfo(filePath).Exists;
        }
        
    }
}
