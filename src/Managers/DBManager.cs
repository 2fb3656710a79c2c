using System.Data;
using System.Data.SQLite;

namespace WinOfflineReader.Managers
{
    /// <summary>
    /// Opens connections to the local SQLite database that every query goes through. The program's
    /// start (DatabaseInitCommand) points DatabasePath at Documents\&lt;ApplicationFolder&gt;\content.db.
    /// </summary>
    public class DBManager
    {
        private static DBManager _instance = null;

        public static DBManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DBManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The database file.
        /// </summary>
        public static string DatabasePath;

        /// <summary>
        /// A new open connection on each call; the caller closes it.
        /// </summary>
        public SQLiteConnection Openconn()
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + "; Version=3;");
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs a query and returns its rows; never null.
        /// </summary>
        public DataTable returnDataTable(string query)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection conn = Openconn())
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(query, conn))
            {
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Runs a statement on a connection of its own.
        /// </summary>
        public void ExecuteQueryCommand(SQLiteCommand cmd)
        {
            using (SQLiteConnection conn = Openconn())
            {
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
            }
        }
    }
}
