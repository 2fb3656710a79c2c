using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Keeps the latest time the reader has seen (OfflineModel.clockRecentTime, stored in the
    /// database) for the offline clock checks: it only moves forward, so setting the computer's
    /// clock back cannot make an expired book readable or pass the clock check.
    /// </summary>
    class DateCheckOffline
    {
        private static DateCheckOffline _instance = null;

        public static DateCheckOffline Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DateCheckOffline();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads the stored time into OfflineModel.clockRecentTime and returns it (0 before any
        /// time was stored).
        /// </summary>
        public long getAppRecentTime()
        {
            OfflineModel.Instance.clockRecentTime = DBQueryManager.Instance.systemTimeGet();
            return OfflineModel.Instance.clockRecentTime;
        }

        /// <summary>
        /// Records the local time (Unix seconds) when it is later than the stored time.
        /// </summary>
        public void updateLocalTime(long localTime)
        {
            if (localTime > DBQueryManager.Instance.systemTimeGet())
            {
                DBQueryManager.Instance.systemTimeUpdate(localTime);
            }
            getAppRecentTime();
        }
    }
}
