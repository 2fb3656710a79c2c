namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Which search the toolbar runs, kept in OfflineModel.currentSearch.
    /// </summary>
    public class Search
    {
        public static readonly Search EBOOKSEARCH = new Search("EBOOKSEARCH");
        public static readonly Search GETBOOKSEARCH = new Search("GETBOOKSEARCH");

        private Search(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
