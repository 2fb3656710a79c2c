namespace WinOfflineReader.Model
{
    /// <summary>
    /// The device id and the path of the device service. OfflineModel sets apiPath while it
    /// initialises, so this class must not use OfflineModel when it is created.
    /// </summary>
    public class UUIDModel
    {
        private static UUIDModel _instance = null;

        public static UUIDModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new UUIDModel();
                }
                return _instance;
            }
        }

        public string uuid;
        public string apiPath;
        public string serverPath;
    }
}
