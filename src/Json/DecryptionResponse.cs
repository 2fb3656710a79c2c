namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of the entitlement user-name decryption. Status "1" means UsernameDecrypted
    /// holds the Base64 text of the name; "0" means the name was refused.
    /// </summary>
    public class DecryptionResponse
    {
        public string Status { get; set; }
        public string UsernameDecrypted { get; set; }
    }
}
