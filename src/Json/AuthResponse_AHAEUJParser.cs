namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of the EU login. STATUS is "Success" on success.
    /// </summary>
    public class AuthResponse_AHAEUJParser
    {
        public string STATUS { get; set; }
        public string USERID { get; set; }
        public string MESSAGE { get; set; }
    }
}
