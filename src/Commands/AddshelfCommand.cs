using System;
using System.Data.SQLite;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The user's own shelves: loading them, and creating a shelf with books on it.
    /// </summary>
    class AddshelfCommand : AbstractCommand
    {
        public String action = "";

        /// <summary>
        /// GETALLSHELF reloads the shelves into BookShelfViewModel and completes; an action that
        /// matches no event does nothing.
        /// </summary>
        public override void execute()
        {
            if (action == AddshelfEvent.GETALLSHELF.Value)
            {
                BookShelfViewModel.Instance.getShelf();
                notifyComplete(this, null);
            }
        }

        /// <summary>
        /// The number of shelves titled exactly title.
        /// </summary>
        public int duplicateShelfcount(string title)
        {
            return DBQueryManager.Instance.bsDuplicateCount(title);
        }

        /// <summary>
        /// Creates the shelf item.AddShelfTitle for the current site and returns its id.
        /// </summary>
        public int addShelfWithID(AddShlefModel item)
        {
            item.AddShelfSiteID = OfflineModel.Instance.currentSiteID;
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO addShelf(shelf_title,shelf_siteid) VALUES(@p1,@p2); SELECT last_insert_rowid();", conn))
            {
                cmd.Parameters.Add(new SQLiteParameter("@p1", item.AddShelfTitle));
                cmd.Parameters.Add(new SQLiteParameter("@p2", item.AddShelfSiteID));
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// Puts a book on the shelf item (once).
        /// </summary>
        public void addBooks(AddShlefModel item, string dams_id, string site_id, string user_id)
        {
            DBQueryManager.Instance.bsAddBook(item, dams_id, site_id, user_id);
        }
    }
}
