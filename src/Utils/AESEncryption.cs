using System;
using System.Security.Cryptography;
using System.Text;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// AES for short texts: the password sent at login and the protected values of a
    /// pre-entitlement file. The AES key is the SHA-256 of the key text, so any key text gives a
    /// 256-bit key. Cipher texts are Base64; Encrypt puts the 16-byte IV in front of the cipher
    /// bytes.
    /// </summary>
    public class AESEncryption
    {
        private static AESEncryption _instance = null;

        public static AESEncryption Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AESEncryption();
                }
                return _instance;
            }
        }

        /// <summary>
        /// AES-CBC with a fresh random IV, PKCS7 padding.
        /// </summary>
        public string Encrypt(string plainText, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = KeyBytes(key);
                byte[] iv = RandomNumberGenerator.GetBytes(16);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), iv, PaddingMode.PKCS7);
                byte[] result = new byte[iv.Length + cipher.Length];
                Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                Buffer.BlockCopy(cipher, 0, result, iv.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// mode is "CBC" or "ECB". With ivPrefixed the first 16 bytes are the IV, as Encrypt
        /// writes them; otherwise CBC uses a zero IV. An empty or null text gives null (a value
        /// the file leaves blank); text that is not Base64 or not encrypted with this key throws.
        /// </summary>
        public string Decrypt(string cipherText, string key, string mode, bool ivPrefixed)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return null;
            }
            byte[] data = Convert.FromBase64String(cipherText.Trim());
            using (Aes aes = Aes.Create())
            {
                aes.Key = KeyBytes(key);
                byte[] plain;
                if (string.Equals(mode, "ECB", StringComparison.OrdinalIgnoreCase))
                {
                    plain = aes.DecryptEcb(data, PaddingMode.PKCS7);
                }
                else if (ivPrefixed)
                {
                    byte[] iv = new byte[16];
                    Buffer.BlockCopy(data, 0, iv, 0, 16);
                    plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv, PaddingMode.PKCS7);
                }
                else
                {
                    plain = aes.DecryptCbc(data, new byte[16], PaddingMode.PKCS7);
                }
                return Encoding.UTF8.GetString(plain);
            }
        }

        private static byte[] KeyBytes(string key)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(key));
        }
    }
}
