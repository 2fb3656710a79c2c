namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Sync state stored in the dataStatus column of notes and bookmarks (next to 'update').
    /// </summary>
    public class SyncdataStatus
    {
        public static readonly SyncdataStatus DELETE = new SyncdataStatus("delete");

        private SyncdataStatus(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
