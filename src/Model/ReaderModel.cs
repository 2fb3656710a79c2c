namespace WinOfflineReader.Model
{
    /// <summary>
    /// Reader state kept across chapter loads: the vertical scroll position in scroll mode.
    /// </summary>
    public class ReaderModel
    {
        private static ReaderModel _instance = null;

        public static ReaderModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReaderModel();
                }
                return _instance;
            }
        }

        public double Scrollpoint;
    }
}
