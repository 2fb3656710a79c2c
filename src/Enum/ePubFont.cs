namespace WinOfflineReader.Enum
{
    /// <summary>
    /// EPUB font names as the settings font list matches them.
    /// </summary>
    public class ePubFont
    {
        public static readonly ePubFont DefaultBrigthtness = new ePubFont("Default");

        private ePubFont(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
