using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// File encryption: the device key file, and the book files kept on disk. Book files are
    /// AES-256-CBC with the SHA-256 of the key text as key and a random IV written in front of
    /// the cipher text. The key file is AES-256-CBC with a key derived from its password
    /// (PBKDF2-SHA256, 100000 rounds) and holds salt, IV and cipher text.
    /// </summary>
    public static class SymetricDEncrypt
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int Rounds = 100000;

        /// <summary>
        /// Writes secret, encrypted with password, to path (replacing the file).
        /// </summary>
        public static void elsFileEncrypt(string secret, string path, string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Rounds, HashAlgorithmName.SHA256, 32);
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(secret), iv, PaddingMode.PKCS7);
                using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    file.Write(salt, 0, salt.Length);
                    file.Write(iv, 0, iv.Length);
                    file.Write(cipher, 0, cipher.Length);
                }
            }
        }

        /// <summary>
        /// Reads back the secret elsFileEncrypt wrote; a wrong password throws
        /// CryptographicException.
        /// </summary>
        public static string elsFileDecrypt(string path, string password)
        {
            byte[] data = File.ReadAllBytes(path);
            byte[] salt = new byte[SaltSize];
            byte[] iv = new byte[IvSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            Buffer.BlockCopy(data, SaltSize, iv, 0, IvSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Rfc2898DeriveBytes.Pbkdf2(password, salt, Rounds, HashAlgorithmName.SHA256, 32);
                byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, SaltSize + IvSize, data.Length - SaltSize - IvSize), iv, PaddingMode.PKCS7);
                return Encoding.UTF8.GetString(plain);
            }
        }

        /// <summary>
        /// Encrypts the book file src into dst with key.
        /// </summary>
        public static void EncryptFile(string src, string dst, string key)
        {
            byte[] iv = RandomNumberGenerator.GetBytes(IvSize);
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                aes.IV = iv;
                using (FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read))
                using (FileStream output = new FileStream(dst, FileMode.Create, FileAccess.Write))
                {
                    output.Write(iv, 0, iv.Length);
                    using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        input.CopyTo(crypto);
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a book file (an image or any other part) that EncryptFile wrote with key.
        /// </summary>
        public static void DecryptImgFile(string src, string dst, string key)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                using (FileStream input = new FileStream(src, FileMode.Open, FileAccess.Read))
                {
                    byte[] iv = new byte[IvSize];
                    input.ReadExactly(iv, 0, IvSize);
                    aes.IV = iv;
                    using (CryptoStream crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                    using (FileStream output = new FileStream(dst, FileMode.Create, FileAccess.Write))
                    {
                        crypto.CopyTo(output);
                    }
                }
            }
        }

        /// <summary>
        /// Decrypts a book file with the device key (ReaderViewModel.encryptKey, which
        /// AppSecurityCommand loads at start).
        /// </summary>
        public static void DecryptFile(string src, string dst)
        {
            DecryptImgFile(src, dst, ReaderViewModel.Instance.encryptKey);
        }
    }
}
