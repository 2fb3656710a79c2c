namespace WinOfflineReader.Enum
{
    /// <summary>
    /// PDF page layout saved in the PDF settings (pageView).
    /// </summary>
    public class PageType
    {
        public static readonly PageType SINGLE = new PageType("Single");
        public static readonly PageType DOUBLE = new PageType("Double");

        private PageType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
