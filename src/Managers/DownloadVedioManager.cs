namespace WinOfflineReader.Managers
{
    /// <summary>
    /// Closes the downloads when the program exits (App_Exit).
    /// </summary>
    class DownloadVedioManager
    {
        public static DownloadVedioManager downloadManager = new DownloadVedioManager();

        /// <summary>
        /// Stops the book downloading now, keeping its partial package for a later resume, and
        /// drops the books still waiting.
        /// </summary>
        public void UpdateAppClose()
        {
            DownloadQueueManager.Instance.Close();
        }
    }
}
