namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of account/v1/login and account/v1/launchToken. STATUS is "200" on success;
    /// Data.TOKEN is the access token whose payload Scholar_Token_Parser reads.
    /// </summary>
    public class AuthResponse_ScholarJParser
    {
        public string STATUS { get; set; }
        public TokenData Data { get; set; }
        public ScholarError Error { get; set; }

        public class TokenData
        {
            public string TOKEN { get; set; }
            public string REFRESHTOKEN { get; set; }
            public LoginUser UserData { get; set; }
        }

        public class LoginUser
        {
            public string ID { get; set; }
            public string Firstname { get; set; }
            public string Lastname { get; set; }
            /// <summary>
            /// Kept as the server's text ("2020-01-02T03:04:05..."): callers strip its dashes and
            /// colons to store it as the sync date.
            /// </summary>
            public string LoginAt { get; set; }
        }
    }
}
