using System.Collections.Generic;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of webcall/mybookshelf. S is "1" on success; TimeStamp (Unix seconds, as text)
    /// becomes the next sync date.
    /// </summary>
    public class SyncBookShelfParser
    {
        public string S { get; set; }
        public string E { get; set; }
        public string TimeStamp { get; set; }
        public string TotalRecords { get; set; }
        /// <summary>
        /// The ids of books the user no longer holds.
        /// </summary>
        public List<string> booksToBeDeleted { get; set; }
        public List<Book> Data { get; set; }

        public class Book
        {
            public string BID { get; set; }
            /// <summary>
            /// "7" or "8" for the formats the reader stores.
            /// </summary>
            public string BookFormat { get; set; }
            public string BookName { get; set; }
            public string SortTitleName { get; set; }
            public string Desc { get; set; }
            public string published_date { get; set; }
            public string ProductCode { get; set; }
            public string StartDate { get; set; }
            public string ExpiryDate { get; set; }
            public string LargeImageURL { get; set; }
            public string MediumImageURL { get; set; }
            public List<AdditionalInfo> additionalInfo { get; set; }
            /// <summary>
            /// A free-form object read by key (extraMeta["video-enabled"].Value), so it stays a
            /// JSON object.
            /// </summary>
            public dynamic extraMeta { get; set; }
        }

        public class AdditionalInfo
        {
            public List<string> author { get; set; }
            public List<string> By { get; set; }
            public List<string> filesize { get; set; }
            public List<string> pages { get; set; }
        }
    }
}
