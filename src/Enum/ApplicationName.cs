namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Branding names; OfflineModel.publisher_branding holds one of them and the main window
    /// title shows it.
    /// </summary>
    public class ApplicationName
    {
        public static readonly ApplicationName PublisherReader = new ApplicationName("PublisherReader");
        public static readonly ApplicationName IPCReader = new ApplicationName("IPCReader");
        public static readonly ApplicationName ZalmeLio = new ApplicationName("ZalmeLio");
        public static readonly ApplicationName JALLAZOReader = new ApplicationName("JALLAZOReader");

        private ApplicationName(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
