namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of webcall/login. S is "1" on success; otherwise E (or C) holds the error code.
    /// </summary>
    public class AuthResponseJParser
    {
        public string S { get; set; }
        public string E { get; set; }
        public string C { get; set; }
        public string TimeStamp { get; set; }
        public LoginData Data { get; set; }

        public class LoginData
        {
            public string ID { get; set; }
            public string InstitutionId { get; set; }
        }
    }
}
