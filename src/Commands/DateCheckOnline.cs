using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The online half of the clock check: the server's clock, once known, becomes the app's
    /// recent time (OfflineModel.clockRecentTime, kept by DateCheckOffline), which the book-open
    /// check compares the local clock with.
    /// </summary>
    class DateCheckOnline : AbstractCommand
    {
        private static DateCheckOnline _instance = null;

        public static DateCheckOnline Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DateCheckOnline();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The server clock SetServerTimeCommand last read, in Unix seconds; 0 until then.
        /// </summary>
        public long serverTime = 0;

        public override void execute()
        {
            getSeverTime();
        }

        /// <summary>
        /// Takes the server clock SetServerTimeCommand read into the app's clock and returns it
        /// (0, changing nothing, when none was read).
        /// </summary>
        public long getSeverTime()
        {
            if (serverTime > 0)
            {
                systemTimeUpdate(serverTime);
            }
            return serverTime;
        }

        /// <summary>
        /// A time the server gave (Unix seconds) is stored as the app's recent time, also when it
        /// is earlier than the stored one (the server's clock corrects a local clock that was set
        /// ahead), and loaded into OfflineModel.clockRecentTime.
        /// </summary>
        public void systemTimeUpdate(long time)
        {
            DBQueryManager.Instance.systemTimeUpdate(time);
            DateCheckOffline.Instance.getAppRecentTime();
            OfflineModel.Instance.lastServerTime = true;
        }
    }
}
