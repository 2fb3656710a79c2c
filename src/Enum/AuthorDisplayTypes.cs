namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Label shown before a book's author line: its authors, or the "By" column when there
    /// are none.
    /// </summary>
    public class AuthorDisplayTypes
    {
        public static readonly AuthorDisplayTypes Author = new AuthorDisplayTypes("Author: ");
        public static readonly AuthorDisplayTypes By = new AuthorDisplayTypes("By: ");

        private AuthorDisplayTypes(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
