namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Property names BookShelfViewModel raises when an account list changes.
    /// </summary>
    public class AccountTypeEvent
    {
        public static readonly AccountTypeEvent NORMAL = new AccountTypeEvent("NORMAL");

        private AccountTypeEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
