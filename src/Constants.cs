namespace WinOfflineReader
{
    /// <summary>
    /// Process-wide constants. OfflineModel (WinOfflineReader.Model) and ShelvesView
    /// (WinOfflineReader.View) name this class without a using, so it lives in the root namespace.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The application version sent to the server; OfflineModel sets it for the chosen
        /// publisher setup.
        /// </summary>
        public static string version = "";

        /// <summary>
        /// Turns on the console dump of the parsed pre-entitlement values.
        /// </summary>
        public static bool localSetting = false;
    }
}
