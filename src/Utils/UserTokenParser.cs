using System;
using System.Text;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Reads the claims of a sign-in token (a JWT: header.payload.signature, each part base64url).
    /// </summary>
    public class UserTokenParser
    {
        private static UserTokenParser _instance = null;

        public static UserTokenParser Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UserTokenParser();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the token's payload as its JSON text. A missing or malformed token gives "",
        /// which JsonConvert.DeserializeObject turns into null.
        /// </summary>
        public string ParseUserInfoFromToken(string token)
        {
            if (string.IsNullOrEmpty(token))
            {
                return "";
            }
            string[] parts = token.Split('.');
            if (parts.Length < 2 || parts[1].Length == 0)
            {
                return "";
            }
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
                case 1: return "";
            }
            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(payload));
            }
            catch (FormatException)
            {
                return "";
            }
        }
    }
}
