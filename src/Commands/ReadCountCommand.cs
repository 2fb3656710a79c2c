using System.Data.SQLite;
using WinOfflineReader.Managers;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Counts one more opening of a book, for the "Most Read" sort.
    /// </summary>
    class ReadCountCommand : AbstractCommand
    {
        public string dams_id;

        public override void execute()
        {
            SQLiteCommand command = new SQLiteCommand();
            command.CommandText = "UPDATE ioffline_site_user_book SET read_count=ifnull(read_count,0)+1 WHERE dams_id=@dams_id;";
            command.Parameters.Add(new SQLiteParameter("@dams_id", dams_id));
            DBManager.Instance.ExecuteQueryCommand(command);
            command.Dispose();
        }
    }
}
