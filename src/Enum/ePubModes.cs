namespace WinOfflineReader.Enum
{
    /// <summary>
    /// EPUB colour theme, kept in OfflineModel.ePubMode (EpubSPView also compares it with these
    /// literals).
    /// </summary>
    public class ePubModes
    {
        public static readonly ePubModes Normal = new ePubModes("normal");
        public static readonly ePubModes Sepia = new ePubModes("sepia");
        public static readonly ePubModes Night = new ePubModes("night");

        private ePubModes(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
