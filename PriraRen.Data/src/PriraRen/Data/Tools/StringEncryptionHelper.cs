/*
 * Encrypts strings with AES in CBC mode under a key derived from a passphrase and a random salt,
 * and decrypts that byte layout back to text. Encrypt writes one version byte, a 16-byte IV, a
 * 16-byte salt and then the ciphertext, and Decrypt reads the fields in that same order.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PriraRen.Data.Tools;

public static class StringEncryptionHelper
{
    /// <summary>
    /// Key size in bits; 256 / 8 gives the 32 key bytes taken from the derivation.
    /// </summary>
    const int keysize = 256;

    public static byte[] Encrypt(string plainText, string passPhrase, int version)
    {
        using (var rnd = RandomNumberGenerator.Create())
        {
            var saltStringBytes = new byte[16];

            rnd.GetBytes(saltStringBytes);
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Because each call uses a fresh random salt and IV, the same text and passphrase give
            // different output every time.
            var password = new PasswordDeriveBytes(passPhrase, saltStringBytes);
            var keyBytes = password.GetBytes(keysize / 8);
            using var symmetricKey = Aes.Create("System.Security.Cryptography.AesManaged");
            if (symmetricKey == null)
                throw new InvalidOperationException("Konnte AesManaged nicht erzeugen");
            symmetricKey.GenerateIV();
            symmetricKey.Mode = CipherMode.CBC;
            using var msEncrypt = new MemoryStream();
            using ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, symmetricKey.IV);
            using CryptoStream csEncrypt = new(msEncrypt, encryptor, CryptoStreamMode.Write);
            // The header is written straight to the memory stream, before any ciphertext, so it
            // stays readable for Decrypt.
            msEncrypt.WriteByte((byte)version);
            msEncrypt.Write(symmetricKey.IV, 0, symmetricKey.IV.Length);
            // The count is the IV length; the IV and salt are both 16 bytes, matching the two
            // 16-byte reads in Decrypt.
            msEncrypt.Write(saltStringBytes, 0, symmetricKey.IV.Length);
            csEncrypt.Write(plainTextBytes, 0, plainTextBytes.Length);
            // FlushFinalBlock writes the padded last block; reading the array before this call
            // would lose it.
            csEncrypt.FlushFinalBlock();
            return msEncrypt.ToArray();

        }
    }

    public static string Decrypt(byte[] cipherTextBytes, string passPhrase)
    {
        return Decrypt(cipherTextBytes, passPhrase, out var _);

    }

    public static string Decrypt(byte[] cipherTextBytesOrig, string passPhrase, out int version)
    {
        // Repair mode is on when the process command line contains " -repair", in any case.
        bool tryToRecover = Environment.CommandLine?.ToLower().Contains(" -repair") ?? false;

        // Without repair the loop runs once on the full array. With repair it tries ever shorter
        // prefixes, such as 48, 47, 46 and so on of a 48-byte input down to 1, and returns the
        // first that decrypts without a CryptographicException.
        for (int pos = cipherTextBytesOrig.Length; (tryToRecover && pos > 0) || (!tryToRecover && pos == cipherTextBytesOrig.Length); pos--)
        {
            var cipherTextBytes = new byte[pos];
            Array.Copy(cipherTextBytesOrig, cipherTextBytes, cipherTextBytes.Length);

            try
            {
                using var symmetricKey = Aes.Create("System.Security.Cryptography.AesManaged");
                if (symmetricKey == null)
                    throw new InvalidOperationException("Konnte AesManaged nicht erzeugen");
                symmetricKey.Mode = CipherMode.CBC;

                using MemoryStream msDecrypt = new(cipherTextBytes);

                byte[] versionByte = new byte[1];

                // Short reads are not checked, so a truncated input leaves zero bytes in the
                // buffers instead of failing here.
                _ = msDecrypt.Read(versionByte, 0, 1);
                version = versionByte[0];

                byte[] ivStringBytes = new byte[16];
                _ = msDecrypt.Read(ivStringBytes, 0, 16);

                byte[] saltStringBytes = new byte[16];
                _ = msDecrypt.Read(saltStringBytes, 0, 16);

                var password = new PasswordDeriveBytes(passPhrase, saltStringBytes);
                var keyBytes = password.GetBytes(keysize / 8);


                using ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes);
                using CryptoStream csDecrypt = new(msDecrypt, decryptor, CryptoStreamMode.Read);
                using var ms = new MemoryStream();
                csDecrypt.CopyTo(ms);
                var plainTextBytes = ms.ToArray();
                return Encoding.UTF8.GetString(plainTextBytes);

            }
            catch (CryptographicException)
            {

            }
        }
        // Reached only when every attempt failed.
        throw new CryptographicException();
    }


}
