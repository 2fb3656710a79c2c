namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Reading mode of a book (PDF settings pdfView, EPUB PageMode column).
    /// </summary>
    public class ReaderViewType
    {
        public static readonly ReaderViewType SCROLL = new ReaderViewType("Scroll");
        public static readonly ReaderViewType SWIPE = new ReaderViewType("Swipe");

        private ReaderViewType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
