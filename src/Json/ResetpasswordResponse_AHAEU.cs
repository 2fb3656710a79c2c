namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of api/v1/user/offlineforgetpassword. Status is "Success" when the mail was sent.
    /// </summary>
    public class ResetpasswordResponse_AHAEU
    {
        public string Status { get; set; }
        public string Message { get; set; }
    }
}
