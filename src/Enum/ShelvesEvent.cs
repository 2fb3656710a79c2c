/*
 * Seven shelf list or action names as shared single instances, each Value equal to its field name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Which book list the shelf shows; also the action BooksDetailsCommand runs.
    /// </summary>
    public class ShelvesEvent
    {
        public static readonly ShelvesEvent ALLBOOKS = new ShelvesEvent("ALLBOOKS");
        public static readonly ShelvesEvent DOWNLOADEDBOOKS = new ShelvesEvent("DOWNLOADEDBOOKS");
        public static readonly ShelvesEvent PUBLISHERBOOKS = new ShelvesEvent("PUBLISHERBOOKS");
        /// <summary>
        /// The Value keeps the underscore, so READING_NOW matches "READING_NOW" and not
        /// "READINGNOW".
        /// </summary>
        public static readonly ShelvesEvent READING_NOW = new ShelvesEvent("READING_NOW");
        public static readonly ShelvesEvent VIDEOBOOKS = new ShelvesEvent("VIDEOBOOKS");
        public static readonly ShelvesEvent GETSHELFBOOKS = new ShelvesEvent("GETSHELFBOOKS");
        public static readonly ShelvesEvent REFRESHSTATUS = new ShelvesEvent("REFRESHSTATUS");

        /// <summary>
        /// Private, so these fields are the only instances, and reference comparison between them
        /// is reliable.
        /// </summary>
        private ShelvesEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
