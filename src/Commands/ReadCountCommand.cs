using System.Data.SQLite;
using WinOfflineReader.Managers;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Counts one more opening of an account's copy of a book, for the "Most Read" sort.
    /// </summary>
    class ReadCountCommand : AbstractCommand
    {
        public string dams_id;
        public long site_ID;
        public string user_id;

        public override void execute()
        {
            SQLiteCommand command = new SQLiteCommand();
            command.CommandText = "UPDATE ioffline_site_user_book SET read_count=ifnull(read_count,0)+1 WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id;";
            command.Parameters.Add(new SQLiteParameter("@dams_id", dams_id));
            command.Parameters.Add(new SQLiteParameter("@site_id", site_ID));
            command.Parameters.Add(new SQLiteParameter("@user_id", user_id));
            DBManager.Instance.ExecuteQueryCommand(command);
            command.Dispose();
        }
    }
}
