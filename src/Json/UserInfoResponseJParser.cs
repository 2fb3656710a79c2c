using System.Collections.Generic;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of webcall/getuseraccountinfo. S is "1" on success; Data holds the account.
    /// </summary>
    public class UserInfoResponseJParser
    {
        public string S { get; set; }
        public string E { get; set; }
        public List<UserInfo> Data { get; set; }

        public class UserInfo
        {
            public string uname { get; set; }
            public string firstName { get; set; }
            public string lastName { get; set; }
        }
    }
}
