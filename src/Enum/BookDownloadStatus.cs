namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Download state of a book as stored in ioffline_site_user_book.download_status and
    /// mirrored in BSBookModel.download_status and status. "expired" and "removed" are also written
    /// as literals in SQL, and a failed download stores "Retry" in status. PAUSE and PAUSED are
    /// the same state under two names.
    /// </summary>
    public class BookDownloadStatus
    {
        public static readonly BookDownloadStatus READY_TO_DOWNLOAD = new BookDownloadStatus("ready");
        public static readonly BookDownloadStatus CONNECTING = new BookDownloadStatus("connecting");
        public static readonly BookDownloadStatus QUEUED = new BookDownloadStatus("queued");
        public static readonly BookDownloadStatus DOWNLOADING = new BookDownloadStatus("downloading");
        public static readonly BookDownloadStatus PAUSE = new BookDownloadStatus("paused");
        public static readonly BookDownloadStatus PAUSED = new BookDownloadStatus("paused");
        public static readonly BookDownloadStatus RESUME = new BookDownloadStatus("resume");
        public static readonly BookDownloadStatus RETRY = new BookDownloadStatus("Retry");
        public static readonly BookDownloadStatus DOWNLOAD_COMPLETE = new BookDownloadStatus("completed");
        public static readonly BookDownloadStatus EXPIRED = new BookDownloadStatus("expired");
        public static readonly BookDownloadStatus REMOVED = new BookDownloadStatus("removed");

        private BookDownloadStatus(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
