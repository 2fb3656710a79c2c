using System;
using System.Text;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// The reversible encoding the note and highlight texts are stored in (Base64 of the UTF-8
    /// text), so the database holds no readable notes. Empty or null text stays empty.
    /// </summary>
    public static class StringEncryption
    {
        public static string Encode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The inverse of Encode; text that is not in the stored form throws FormatException.
        /// </summary>
        public static string Decode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return Encoding.UTF8.GetString(Convert.FromBase64String(text));
        }
    }
}
