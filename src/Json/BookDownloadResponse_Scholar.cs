namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of catalog/v1/products/{id}/subscriptionContentUrl?type=offline: Data.URL is the
    /// address of the book's package; without it Error says why.
    /// </summary>
    public class BookDownloadResponse_Scholar
    {
        public ScholarError Error { get; set; }
        public ContentData Data { get; set; }

        public class ContentData
        {
            public string URL { get; set; }
        }
    }
}
