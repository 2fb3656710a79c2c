using System;
using System.Security.Cryptography;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Makes the device's own content key the first time the application runs.
    /// </summary>
    public static class NIKey
    {
        /// <summary>
        /// 32 random bytes from the system's cryptographic generator, as Base64 text.
        /// </summary>
        public static string GenerateKey()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }
    }
}
