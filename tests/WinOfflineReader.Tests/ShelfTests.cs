using System;
using System.Data;
using System.Data.SQLite;
using WinOfflineReader.Commands;
using WinOfflineReader.Managers;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// What opening a book from the shelf records: the Reading Now mark and the read count. The
    /// tests point DBManager at a database of their own, so they share the "Database" collection
    /// with every other test that does.
    /// </summary>
    [Collection("Database")]
    public class ShelfTests : DatabaseTest
    {
        public ShelfTests() : base("shelf")
        {
        }

        /// <summary>
        /// Site 3 with book 1001 on the shelves of users 42 and 43.
        /// </summary>
        private static void AddSiteWithTwoReaders()
        {
            Exec("INSERT INTO ioffline_sites_master (site_id, user_id, publishername) VALUES (3, '42', 'Pub')");
            Exec("INSERT INTO ioffline_user (user_id, site_id, usertype) VALUES ('42', 3, 'normal'), ('43', 3, 'normal')");
            Exec("INSERT INTO ioffline_book (dams_id, site_id, title) VALUES ('1001', 3, 'Anatomy')");
            Exec("INSERT INTO ioffline_site_user_book (site_id, user_id, dams_id, download_status) VALUES (3, '42', '1001', 'completed'), (3, '43', '1001', 'completed')");
        }

        private static DataRow Copy(string user)
        {
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT lastread_date, read_count FROM ioffline_site_user_book WHERE user_id=@user", conn))
            {
                cmd.Parameters.Add(new SQLiteParameter("@user", user));
                DataTable rows = new DataTable();
                rows.Load(cmd.ExecuteReader());
                return rows.Rows[0];
            }
        }

        [Fact]
        public void OpeningABookPutsThatReadersCopyOnTheReadingNowShelf()
        {
            AddSiteWithTwoReaders();
            Assert.Equal(0, DBQueryManager.Instance.BSGetReadingNowCount());

            new ReadingNowCommand { dams_id = 1001, site_ID = 3, user_id = "42" }.execute();

            Assert.Equal(1, DBQueryManager.Instance.BSGetReadingNowCount());
            Assert.True(Convert.ToInt64(Copy("42")["lastread_date"]) > 0);
            // The other reader of the same book has not opened it.
            Assert.Equal(0L, Convert.ToInt64(Copy("43")["lastread_date"]));
        }

        [Fact]
        public void EachOpeningCountsOnceForThatReadersCopy()
        {
            AddSiteWithTwoReaders();
            Assert.Equal(DBNull.Value, Copy("42")["read_count"]);

            new ReadCountCommand { dams_id = "1001", site_ID = 3, user_id = "42" }.execute();
            new ReadCountCommand { dams_id = "1001", site_ID = 3, user_id = "42" }.execute();

            Assert.Equal(2L, Convert.ToInt64(Copy("42")["read_count"]));
            Assert.Equal(DBNull.Value, Copy("43")["read_count"]);
        }
    }
}
