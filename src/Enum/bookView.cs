namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Layout of the bookshelf, kept in OfflineModel.BookView.
    /// </summary>
    public class bookView
    {
        public static readonly bookView Thumbnailview = new bookView("ThumbnailView");
        public static readonly bookView Listview = new bookView("ListView");

        private bookView(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
