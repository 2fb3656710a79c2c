namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Book format as the shelf holds it in BSBookModel.fileformat (the database stores "7" for
    /// EPUB and "8" for PDF; DBQueryManager turns them into these). The citation text shows it.
    /// </summary>
    public class BookType
    {
        public static readonly BookType EPUB = new BookType("EPUB");
        public static readonly BookType PDF = new BookType("PDF");
        public static readonly BookType VideoBook = new BookType("VideoBook");

        private BookType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
