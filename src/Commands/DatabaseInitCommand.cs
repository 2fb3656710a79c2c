using System;
using System.IO;
using System.Windows;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Opens the local database before the first query: points DBManager at
    /// Documents\&lt;ApplicationFolder&gt;\content.db (the file AuthenticateUserCommand opens),
    /// creates the folder and every missing table.
    /// </summary>
    class DatabaseInitCommand : AbstractCommand
    {
        public RoutedEventArgs RoutedEventArgs { get; set; }

        public override void execute()
        {
            try
            {
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder;
                Directory.CreateDirectory(folder);
                DBManager.DatabasePath = folder + "\\content.db";
                DBQueryManager.Instance.createTables();
                notifyComplete(this, this.RoutedEventArgs);
            }
            catch (Exception ex)
            {
                notifyError(ex.Message);
            }
        }
    }
}
