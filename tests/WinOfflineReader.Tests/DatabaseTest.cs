using System;
using System.Data.SQLite;
using System.IO;
using WinOfflineReader.Managers;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// A test class with a new SQLite file made by the program's schema, which DBManager points at
    /// while the class's tests run and which is deleted after each. DBManager.DatabasePath is
    /// global: the classes belong to the "Database" collection, so they do not run at the same time.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly string path;

        protected DatabaseTest(string name)
        {
            path = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".db");
            DBManager.DatabasePath = path;
            DBQueryManager.Instance.createTables();
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try
            {
                File.Delete(path);
            }
            catch (IOException)
            {
            }
        }

        protected static void Exec(string sql, params object[] nameValuePairs)
        {
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < nameValuePairs.Length; i += 2)
                {
                    cmd.Parameters.Add(new SQLiteParameter((string)nameValuePairs[i], nameValuePairs[i + 1]));
                }
                cmd.ExecuteNonQuery();
            }
        }
    }
}
