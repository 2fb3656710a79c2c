using System.Collections.Generic;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of catalog/v1/subscriptions:removed: the products taken off the user's shelf.
    /// </summary>
    public class BookshelfRemovedBooks
    {
        public RemovedData Data { get; set; }

        public class RemovedData
        {
            public List<RemovedProduct> Products { get; set; }
        }

        public class RemovedProduct
        {
            public string ID { get; set; }
        }
    }
}
