namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of webcall/bookdownloadurl. S is "1" on success; otherwise E holds the error
    /// code. Data.URL is the address of the book's package; Data.Key the book key, empty for
    /// books that need none.
    /// </summary>
    public class BookDownloadResponse
    {
        public string S { get; set; }
        public string E { get; set; }
        public DownloadData Data { get; set; }

        public class DownloadData
        {
            public string URL { get; set; }
            public string Key { get; set; }
        }
    }
}
