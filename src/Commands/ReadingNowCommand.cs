using System;
using System.Data.SQLite;
using WinOfflineReader.Managers;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Marks a book as opened now, which puts it on the Reading Now shelf and orders it for the
    /// "Last Read" sort.
    /// </summary>
    class ReadingNowCommand : AbstractCommand
    {
        public long dams_id;
        public long site_ID;
        public string user_id;

        public override void execute()
        {
            SQLiteCommand command = new SQLiteCommand();
            command.CommandText = "UPDATE ioffline_site_user_book SET lastread_date=@date WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id;";
            command.Parameters.Add(new SQLiteParameter("@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            command.Parameters.Add(new SQLiteParameter("@dams_id", dams_id.ToString()));
            command.Parameters.Add(new SQLiteParameter("@site_id", site_ID));
            command.Parameters.Add(new SQLiteParameter("@user_id", user_id));
            DBManager.Instance.ExecuteQueryCommand(command);
            command.Dispose();
        }
    }
}
