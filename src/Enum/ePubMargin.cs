namespace WinOfflineReader.Enum
{
    /// <summary>
    /// EPUB page margin in pixels: the left margin and the column gap of the paged layout
    /// (OfflineModel.epubMargin).
    /// </summary>
    public class ePubMargin
    {
        public static readonly ePubMargin Narrow = new ePubMargin(20);
        public static readonly ePubMargin Medium = new ePubMargin(40);
        public static readonly ePubMargin Wide = new ePubMargin(60);

        private ePubMargin(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }
    }
}
