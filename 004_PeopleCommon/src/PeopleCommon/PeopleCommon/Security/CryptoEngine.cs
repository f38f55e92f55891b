/*
 * Turns text into Base64 AES ciphertext and back. Encrypt puts the cipher's random IV in front of
 * the ciphertext, and Decrypt reads it back from the first block, so both sides need only the same
 * pass key. CreateCipher derives the same 256-bit key from that pass key and the fixed Salt each
 * time.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PeopleCommon.Security
{
    /// <summary>
    /// Encrypts the secrets kept in configuration files (AES, Base64 text)
    /// </summary>
    public static class CryptoEngine
    {
        private static readonly byte[] Salt = Encoding.UTF8.GetBytes("PeopleCommon.CryptoEngine");

        public static string Encrypt(string text, string passKey)
        {
            // Null or empty text gives "", and Decrypt turns "" back into "", so an empty setting
            // round-trips without any ciphertext.
            if (string.IsNullOrEmpty(text)) return "";

            using (var aes = CreateCipher(passKey))
            using (var output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                // Disposing the CryptoStream flushes the final padded block, so output is read
                // only after this block ends.
                using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    crypto.Write(bytes, 0, bytes.Length);
                }

                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string Decrypt(string text, string passKey)
        {
            if (string.IsNullOrEmpty(text)) return "";

            var data = Convert.FromBase64String(text);
            using (var aes = CreateCipher(passKey))
            {
                // AES blocks are 128 bits, so the first 16 bytes are the IV; data shorter than
                // that makes Array.Copy throw.
                var iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;

                using (var input = new MemoryStream(data, iv.Length, data.Length - iv.Length))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(crypto, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static Aes CreateCipher(string passKey)
        {
            var aes = Aes.Create();
            using (var derived = new Rfc2898DeriveBytes(passKey ?? "", Salt, 10000))
            {
                aes.Key = derived.GetBytes(32);
            }

            return aes;
        }
    }
}
