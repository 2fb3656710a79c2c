namespace WinOfflineReader.Model
{
    /// <summary>
    /// A publisher (tenant) offered at sign-in; the login screen binds accountName and logoUrl.
    /// </summary>
    public class PublisherModel
    {
        public string accountId { get; set; }
        public string accountName { get; set; }
        public string categoryId { get; set; }
        public string description { get; set; }
        public string portalUrl { get; set; }
        public string logoUrl { get; set; }
        public string enable { get; set; }
    }
}
