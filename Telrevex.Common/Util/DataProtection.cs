using System;
using System.Security.Cryptography;

namespace Telrevex.Util
{
	public class DataProtection
	{
		/// <summary>
		/// Encrypt string based on the specific secretKey.
		/// </summary>
		/// <param name="encryptStr">The string will be encrypted.</param>
		/// <param name="secretKey">The secret string.</param>
		/// <returns></returns>
		public static byte[] Encrypt(byte[] encryptStr, byte[] secretKey)
		{
			try
			{
				// LocalMachine scope lets any account on this machine unprotect the data.
				// secretKey acts as additional entropy and must be passed again unchanged to
				// Decrypt.
				return ProtectedData.Protect(encryptStr, secretKey, DataProtectionScope.LocalMachine);
			}
			catch (Exception ex)
			{
				if(ex is CryptographicException)
				{
					Console.WriteLine("DataProtection encrypt data failed:" + ex.Message);
				}
				else
				{
					Console.WriteLine("DataProtection encrypt function got exception:" + ex.Message);
				}
				// Failures are written to the console and returned as null, so callers must test
				// for null instead of catching.
				return null;
			}
		}

		/// <summary>
		/// Decrypt string based on the specific secretKey.
		/// </summary>
		/// <param name="decryptStr">The string will be decrypted.</param>
		/// <param name="secretKey">The secret string.</param>
		/// <returns></returns>
		public static byte[] Decrypt(byte[] decryptStr, byte[] secretKey)
		{
			try
			{
				// Unprotecting with a secretKey other than the one used to encrypt fails and ends
				// here with a null result.
				return ProtectedData.Unprotect(decryptStr, secretKey, DataProtectionScope.LocalMachine);
			}
			catch (Exception ex)
			{
				if(ex is CryptographicException)
				{
					Console.WriteLine("DataProtection decrypt data failed:" + ex.Message);
				}
				else
				{
					Console.WriteLine("DataProtection decrypt function got exception:" + ex.Message);
				}
				return null;
			}
		}
	}
}
