using System;
using System.IO;
using System.Windows;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Tells whether a book whose expiry was lifted is still downloaded, so its status can go
    /// back to complete rather than ready to download. The book lives in
    /// Documents\&lt;ApplicationFolder&gt;\&lt;site_id&gt;\&lt;user_id&gt;\&lt;dams_id&gt;.
    /// </summary>
    class BookExpiryHandledCommand : AbstractCommand
    {
        private readonly string damsId;
        private readonly long siteId;
        private readonly string userId;

        public bool BookExist { get; private set; }

        public RoutedEventArgs RoutedEventArgs { get; set; }

        public BookExpiryHandledCommand(string damsId, long siteId, string userId)
        {
            this.damsId = damsId;
            this.siteId = siteId;
            this.userId = userId;
        }

        public override void execute()
        {
            string bookPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + siteId.ToString() + Path.DirectorySeparatorChar + userId + Path.DirectorySeparatorChar + damsId;
            BookExist = Directory.Exists(bookPath) && Directory.GetFiles(bookPath, "*", SearchOption.AllDirectories).Length > 0;
            notifyComplete(this, this.RoutedEventArgs);
        }
    }
}
