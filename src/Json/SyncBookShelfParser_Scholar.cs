using System.Collections.Generic;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of the catalogue searches (catalog/v1/advancedSearch, subscriptions:fetch).
    /// Status is "200" on success. Dates stay the server's text: callers parse them with the
    /// format "yyyy-MM-dd'T'HH:mm:ss.fff'Z'".
    /// </summary>
    public class SyncBookShelfParser_Scholar
    {
        public string Status { get; set; }
        public ScholarError Error { get; set; }
        public CatalogData Data { get; set; }

        public class CatalogData
        {
            public string ServerTime { get; set; }
            public Pagination _Pagination { get; set; }
            public List<Product> Products { get; set; }
        }

        public class Pagination
        {
            public bool IsLast { get; set; }
            public long PageNumber { get; set; }
        }

        public class Product
        {
            public string ID { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string AvailableAt { get; set; }
            public string ProductId { get; set; }
            public string PreviewPath { get; set; }
            /// <summary>
            /// Null when the subscription does not end.
            /// </summary>
            public string SubscriptionEnd { get; set; }
            /// <summary>
            /// Null when the book is not on loan from an e-library.
            /// </summary>
            public ELibraryLoan ELibrary { get; set; }
        }

        public class ELibraryLoan
        {
            public string CheckInAt { get; set; }
        }
    }
}
