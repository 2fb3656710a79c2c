using System.Net.NetworkInformation;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Tells whether the machine has a network connection (it sends nothing).
    /// </summary>
    public class NetworkMonitor
    {
        private static NetworkMonitor _instance = null;

        public static NetworkMonitor Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NetworkMonitor();
                }
                return _instance;
            }
        }

        public bool netAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
