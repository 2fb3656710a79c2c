namespace WinOfflineReader.Enum
{
    /// <summary>
    /// The main screen shown, kept in OfflineModel.currentPage.
    /// </summary>
    public class Screen
    {
        public static readonly Screen BOOKSHELF = new Screen("BOOKSHELF");
        public static readonly Screen GETBOOKS = new Screen("GETBOOKS");

        private Screen(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
