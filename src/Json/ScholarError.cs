namespace WinOfflineReader.Json
{
    /// <summary>
    /// The error object of the account and catalogue services. Callers pass Error.ToString() to
    /// notifyError, so it gives the message.
    /// </summary>
    public class ScholarError
    {
        public string Message { get; set; }

        public override string ToString()
        {
            return Message;
        }
    }
}
