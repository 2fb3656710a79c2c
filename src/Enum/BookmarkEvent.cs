namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Actions of BookmarkCommand; GETALLBOOKMARK is also the property name BookmarkViewModel
    /// raises.
    /// </summary>
    public class BookmarkEvent
    {
        public static readonly BookmarkEvent ADDBOOKMARK = new BookmarkEvent("ADDBOOKMARK");
        public static readonly BookmarkEvent DELETEBOOKMARK = new BookmarkEvent("DELETEBOOKMARK");
        public static readonly BookmarkEvent GETALLBOOKMARK = new BookmarkEvent("GETALLBOOKMARK");

        private BookmarkEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
