// Stands in for the vendor's SUMemoryProtecter (DPAPI memory protection of secrets such as the catalog checksum):
// data is padded with zero bytes to 16-byte blocks and encrypted in place with an AES key that lives only in this process.
using System;
using System.Security.Cryptography;

public static class SUMemoryProtecter
{
    private const int BLOCK = 16;
    private static readonly byte[] key = NewKey();

    public static void Protect(ref byte[] data, MemoryProtectionScope scope)
    {
        if (data == null || data.Length == 0)
            return;
        byte[] padded = new byte[(data.Length + BLOCK - 1) / BLOCK * BLOCK];
        Buffer.BlockCopy(data, 0, padded, 0, data.Length);
        using (ICryptoTransform encryptor = Cipher().CreateEncryptor())
            data = encryptor.TransformFinalBlock(padded, 0, padded.Length);
    }

    public static void UnProtect(ref byte[] data, MemoryProtectionScope scope)
    {
        if (data == null || data.Length == 0)
            return;
        if (data.Length % BLOCK != 0)
            throw new CryptographicException("The data was not protected.");
        using (ICryptoTransform decryptor = Cipher().CreateDecryptor())
            data = decryptor.TransformFinalBlock(data, 0, data.Length);
    }

    private static SymmetricAlgorithm Cipher()
    {
        Aes aes = Aes.Create();
        aes.Key = key;
        aes.Mode = CipherMode.ECB;
        aes.Padding = PaddingMode.None;
        return aes;
    }

    private static byte[] NewKey()
    {
        byte[] bytes = new byte[32];
        using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            random.GetBytes(bytes);
        return bytes;
    }
}
