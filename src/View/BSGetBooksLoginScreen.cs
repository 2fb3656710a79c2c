namespace WinOfflineReader.View
{
    public partial class BSGetBooksLoginScreen
    {
        /// <summary>
        /// The version check the user asked for in settings (flag 1): a newer version is offered
        /// for download, otherwise the current version is shown as up to date.
        /// </summary>
        public void Check_VersionUpdate()
        {
            VersionUpdater.CheckLatestVersion(1);
        }
    }
}
