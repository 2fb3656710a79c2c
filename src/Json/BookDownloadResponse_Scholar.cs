namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of catalog/v1/products/{id}/subscriptionContentUrl?type=offline. Status is "200"
    /// on success and Data.URL the address of the book's package; otherwise Error says why.
    /// </summary>
    public class BookDownloadResponse_Scholar
    {
        public string Status { get; set; }
        public ScholarError Error { get; set; }
        public ContentData Data { get; set; }

        public class ContentData
        {
            public string URL { get; set; }
        }
    }
}
