using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Managers
{
    /// <summary>
    /// The schema, and the queries the rest of DBQueryManager calls that it does not hold itself.
    /// Values go in as parameters.
    /// </summary>
    public partial class DBQueryManager
    {
        private static DBQueryManager _instance = null;

        public static DBQueryManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DBQueryManager();
                }
                return _instance;
            }
        }

        #region Schema

        /// <summary>
        /// Every table, as the queries use it. Dates are Unix seconds (INTEGER), the sync dates
        /// text as the servers send them. Columns the code converts without ifnull are NOT NULL with
        /// a default that also replaces an explicit NULL.
        /// </summary>
        private static readonly string[] Tables =
        {
            "CREATE TABLE IF NOT EXISTS ioffline_sites_master (site_id INTEGER PRIMARY KEY, site_status TEXT, publisher_id TEXT, user_id TEXT, site_url TEXT, logo_url TEXT, site_logo TEXT, publishername TEXT, last_auth_date TEXT, last_sync_date TEXT, server_sync_time TEXT, usertype TEXT, coverType TEXT, sessionid TEXT)",
            "CREATE TABLE IF NOT EXISTS ioffline_user (user_id TEXT, site_id INTEGER, institution_id TEXT, usertype TEXT, username TEXT, password TEXT, title TEXT, firstname TEXT, lastname TEXT, lastreadpage TEXT, encryption_id INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, token TEXT, refreshToken TEXT, institutionName TEXT, last_sync_date TEXT, auth_status TEXT, auth_message TEXT, sync_status TEXT, sync_message TEXT, apikey TEXT, entitlementEndPoint TEXT, portalSecEndPoint TEXT, deleteContent TEXT, deleteUserPersonalization TEXT, siteCode TEXT)",
            "CREATE TABLE IF NOT EXISTS ioffline_book (dams_id TEXT, site_id INTEGER, product_id TEXT, title TEXT, subtitle TEXT, small_desc TEXT, main_desc TEXT, published_date INTEGER, edition TEXT, ISBN10 TEXT, ISBN13 TEXT, bookimage TEXT, author_name TEXT, By TEXT, updated_date INTEGER, site_rating_summary TEXT, encryption_version TEXT, tocpath TEXT, md5_value TEXT, CP TEXT, preentitlementfileURL TEXT, PRIMARY KEY (dams_id, site_id))",
            "CREATE TABLE IF NOT EXISTS ioffline_site_user_book (site_id INTEGER, user_id TEXT, dams_id TEXT, download_date INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, download_percent REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0, download_status TEXT, download_site_status TEXT, lastread_date INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, lastread_page TEXT, lastread_chapter INTEGER, read_count INTEGER, bookthumbnailimage TEXT, subscription_start_date INTEGER, subscription_end_date INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, expiry_date TEXT, fileformat TEXT, institution_id TEXT, applyrule TEXT, filesize TEXT, no_of_pages INTEGER, BrightnessLevel TEXT, PageMode TEXT, isVideoBook TEXT NOT NULL ON CONFLICT REPLACE DEFAULT 'NO', Bookindex INTEGER, Lastaccess TEXT, decryption_key TEXT, CPFilePath TEXT, insightsSite_id TEXT, insightTenant_id TEXT, access_type TEXT, PRIMARY KEY (site_id, user_id, dams_id))",
            "CREATE TABLE IF NOT EXISTS addShelf (shelf_id INTEGER PRIMARY KEY AUTOINCREMENT, shelf_title TEXT, shelf_siteid TEXT)",
            "CREATE TABLE IF NOT EXISTS addshelf_books (shelf_id INTEGER, dams_id TEXT, site_id INTEGER, user_id TEXT)",
            "CREATE TABLE IF NOT EXISTS duplicateShelf (dup_shelf_id INTEGER, shelf_id INTEGER)",
            "CREATE TABLE IF NOT EXISTS ioffline_epub_bookmark (bookmarkid INTEGER PRIMARY KEY AUTOINCREMENT, userid TEXT, damsid TEXT, site_id INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, chapter_number INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, bookmarktitle TEXT, opf_id TEXT, page_no TEXT, flag TEXT, deleteflag TEXT, act_bkmark TEXT, createddate INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, modifieddate INTEGER, serverbookmarkid INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, serverbookmarktitle TEXT, dataStatus TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
            "CREATE TABLE IF NOT EXISTS ioffline_epub_highlight (highlightId INTEGER PRIMARY KEY AUTOINCREMENT, userid TEXT, damsid TEXT, site_id INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, highlightText TEXT, opf_id TEXT, chapter_number INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, flag TEXT, highlight_value TEXT, highlight_color TEXT, privacy TEXT, type TEXT, note_text TEXT, act_highlight TEXT, createddate INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, modifieddate INTEGER, serverhighlightid INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, highlightwordcount INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, selectionTitle TEXT, annotationId TEXT, dataStatus TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '')",
            // The PDF reader's notes ('N'), highlights ('H') and bookmarks ('B').
            "CREATE TABLE IF NOT EXISTS ioffline_pdf_notes (noteid INTEGER PRIMARY KEY AUTOINCREMENT, userid TEXT, site_id INTEGER, damsid TEXT, type TEXT, servernoteid INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, createddate INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, modifieddate INTEGER, dataStatus TEXT NOT NULL ON CONFLICT REPLACE DEFAULT '', notepagenumber INTEGER, notenextpagenumber INTEGER, selectedtext TEXT, notetitle TEXT, notedescription TEXT, servernotetitle TEXT, servernotedescription TEXT, notexcoordinate TEXT, notex2coordinate TEXT, noteycoordinate TEXT, notey2coordinate TEXT, notepage2xcoordinate TEXT, notepage2x2coordinate TEXT, notepage2ycoordinate TEXT, notepage2y2coordinate TEXT, xfdfcoordinates TEXT, notewindowcolor TEXT, notepagewidth TEXT, origin TEXT, deleteflag TEXT, flag TEXT)",
            // The PDF reader's settings of a book (DBQueryManager.Pdf).
            "CREATE TABLE IF NOT EXISTS ioffline_pdf_settings (userid TEXT, site_id INTEGER, damsid TEXT, brightness REAL NOT NULL ON CONFLICT REPLACE DEFAULT 0, pdfview TEXT, coverview TEXT, pageview TEXT)",
            // Usage events waiting to be sent (InsightCommand).
            "CREATE TABLE IF NOT EXISTS ioffline_insight (insight_id INTEGER PRIMARY KEY AUTOINCREMENT, insight_kind TEXT NOT NULL, event_data TEXT NOT NULL, created_date INTEGER NOT NULL DEFAULT 0)",
            // The tenants (publishers) a Scholar login offers.
            "CREATE TABLE IF NOT EXISTS ioffline_publisher (accountId TEXT PRIMARY KEY, accountName TEXT, categoryId TEXT, description TEXT, portalUrl TEXT, logoUrl TEXT, enable TEXT)",
            // Per book and user: the print rights (print_enabled from the book's pre-entitlement,
            // printEnabled from the publisher's print settings; either allows printing, both
            // written by PrintBooksCommand) with the print rule the last allowance came with, the
            // characters copied so far and the most that may be copied (the pre-entitlement's).
            "CREATE TABLE IF NOT EXISTS ioffline_book_config (site_id INTEGER, user_id TEXT, dams_id TEXT, print_enabled BOOLEAN, printEnabled BOOLEAN, printRangeType TEXT, printRange TEXT, printWatermark TEXT, currentCopy INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, copyLimit INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0, PRIMARY KEY (site_id, user_id, dams_id))",
            // Per account: the reading features its site allows (SiteConfigurationCommand).
            "CREATE TABLE IF NOT EXISTS ioffline_site_config (site_id INTEGER, user_id TEXT, bookmarkEnabled BOOLEAN, highlightEnabled BOOLEAN, noteEnabled BOOLEAN, copyEnabled BOOLEAN, printEnabled BOOLEAN, PRIMARY KEY (site_id, user_id))",
            // The media of a book, which mediaDeleteAll clears. Nothing in this program stores
            // rows here: a video book's media come inside its package.
            "CREATE TABLE IF NOT EXISTS ioffline_media (dams_id TEXT)",
            // One row: the latest time seen (Unix seconds), for the offline clock checks.
            "CREATE TABLE IF NOT EXISTS ioffline_system_time (id INTEGER PRIMARY KEY CHECK (id = 1), system_time INTEGER NOT NULL ON CONFLICT REPLACE DEFAULT 0)"
        };

        /// <summary>
        /// Creates the tables that do not exist yet in the database DBManager points at.
        /// </summary>
        public void createTables()
        {
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteTransaction trans = conn.BeginTransaction())
            {
                foreach (string table in Tables)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(table, conn, trans))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                trans.Commit();
            }
        }

        #endregion

        #region Helpers

        private static SQLiteCommand newCommand(string sql, params object[] nameValuePairs)
        {
            SQLiteCommand cmd = new SQLiteCommand(sql);
            for (int i = 0; i < nameValuePairs.Length; i += 2)
            {
                cmd.Parameters.Add(new SQLiteParameter((string)nameValuePairs[i], nameValuePairs[i + 1]));
            }
            return cmd;
        }

        /// <summary>
        /// Runs a parameterised query on a connection of its own and returns its rows.
        /// </summary>
        private static DataTable selectTable(string sql, params object[] nameValuePairs)
        {
            DataTable dt = new DataTable();
            using (SQLiteCommand cmd = newCommand(sql, nameValuePairs))
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            {
                cmd.Connection = conn;
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
            }
            return dt;
        }

        private static long selectLong(string sql, params object[] nameValuePairs)
        {
            using (SQLiteCommand cmd = newCommand(sql, nameValuePairs))
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            {
                cmd.Connection = conn;
                object result = cmd.ExecuteScalar();
                return result == null || result is DBNull ? 0 : Convert.ToInt64(result);
            }
        }

        private static void runStatement(string sql, params object[] nameValuePairs)
        {
            using (SQLiteCommand cmd = newCommand(sql, nameValuePairs))
            {
                DBManager.Instance.ExecuteQueryCommand(cmd);
            }
        }

        /// <summary>
        /// Runs several statements, all with the same parameters, in one transaction.
        /// </summary>
        private static void runStatements(string[] statements, params object[] nameValuePairs)
        {
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteTransaction trans = conn.BeginTransaction())
            {
                foreach (string sql in statements)
                {
                    using (SQLiteCommand cmd = newCommand(sql, nameValuePairs))
                    {
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        cmd.ExecuteNonQuery();
                    }
                }
                trans.Commit();
            }
        }

        #endregion

        #region Clock

        /// <summary>
        /// The latest time the reader has seen (Unix seconds), 0 before any was stored.
        /// </summary>
        public long systemTimeGet()
        {
            return selectLong("SELECT system_time FROM ioffline_system_time WHERE id = 1");
        }

        /// <summary>
        /// Stores the time systemTimeGet returns (the server's time, or a later local time).
        /// </summary>
        public void systemTimeUpdate(long time)
        {
            runStatement("INSERT OR REPLACE INTO ioffline_system_time(id, system_time) VALUES(1, @time)", "@time", time);
        }

        #endregion

        #region Sync dates

        /// <summary>
        /// The site's last sync date as stored (GetSyncdate).
        /// </summary>
        public string bsGetSyncDate(string site_id)
        {
            return GetSyncdate(site_id);
        }

        /// <summary>
        /// Stores the time stamp of the server's answer as the site's last sync date; the next
        /// sync asks only for what changed after it.
        /// </summary>
        public void bsupdateSyncDate(string site_id, string timeStamp)
        {
            runStatement("UPDATE ioffline_sites_master SET last_sync_date=@ts WHERE site_id=@site_id", "@ts", timeStamp, "@site_id", site_id);
        }

        #endregion

        #region Accounts

        /// <summary>
        /// Reloads the account lists (accQueryUserTable).
        /// </summary>
        public void accGetAccounts()
        {
            accQueryUserTable();
        }

        /// <summary>
        /// The number of accounts stored for the site.
        /// </summary>
        public long accAccountCheck(string site_id)
        {
            return selectLong("SELECT COUNT(*) FROM ioffline_user WHERE site_id=@site_id", "@site_id", site_id);
        }

        /// <summary>
        /// The institutional (CP) accounts of the site and institution; null when the lookup
        /// fails, which makes accValidateUserTable skip the user check.
        /// </summary>
        public DataTable bsCPAccountExists(string site_id, string institution_id)
        {
            try
            {
                return selectTable("SELECT site_id, user_id, institution_id, usertype FROM ioffline_user WHERE site_id=@site_id AND institution_id=@inst AND usertype=@type",
                    "@site_id", site_id, "@inst", institution_id, "@type", AccountType.INSTITUTIONAL.Value);
            }
            catch (Exception ex)
            {
                Console.WriteLine("bsCPAccountExists: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The account's number of books on the publisher shelf, as the shelf shows it: "(n)".
        /// </summary>
        public string getPublisherBooksCount(string site_id, string user_id)
        {
            long count = selectLong("SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = @site_id AND b.site_id = @site_id AND sub.site_id = @site_id AND sm.site_id = @site_id AND u.user_id = @user_id",
                "@site_id", site_id, "@user_id", user_id);
            return "(" + count + ")";
        }

        /// <summary>
        /// The stored sign-in token of the user at the site; "" when there is none.
        /// </summary>
        public string getScholarToken(string user_id, long site_id)
        {
            DataTable dt = selectTable("SELECT token FROM ioffline_user WHERE user_id=@user_id AND site_id=@site_id", "@user_id", user_id, "@site_id", site_id);
            return dt.Rows.Count > 0 ? dt.Rows[0]["token"].ToString() : "";
        }

        /// <summary>
        /// Removes the account of the user at the site: its books, shelf entries and book
        /// settings, the catalogue entries no account holds any more, the user, and the site once
        /// no user is left on it.
        /// </summary>
        public void bsLogout(string site_id, string user_id)
        {
            runStatements(new string[]
            {
                "DELETE FROM ioffline_site_user_book WHERE site_id=@site_id AND user_id=@user_id",
                "DELETE FROM addshelf_books WHERE site_id=@site_id AND user_id=@user_id",
                "DELETE FROM ioffline_book_config WHERE site_id=@site_id AND user_id=@user_id",
                "DELETE FROM ioffline_book WHERE site_id=@site_id AND NOT EXISTS (SELECT 1 FROM ioffline_site_user_book as sub WHERE sub.site_id = ioffline_book.site_id AND sub.dams_id = ioffline_book.dams_id)",
                "DELETE FROM ioffline_user WHERE site_id=@site_id AND user_id=@user_id",
                "DELETE FROM ioffline_sites_master WHERE site_id=@site_id AND NOT EXISTS (SELECT 1 FROM ioffline_user as u WHERE u.site_id = ioffline_sites_master.site_id)"
            }, "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Forgets the tenants the last Scholar login offered, so the next login asks again.
        /// </summary>
        public void bsScholarLogout()
        {
            runStatement("DELETE FROM ioffline_publisher");
        }

        /// <summary>
        /// Before a user of the institution signs in, removes the institution users (CP-USER)
        /// signed in before, with their books and shelf entries.
        /// </summary>
        public void subuserLoginDeleteTable()
        {
            const string subUsers = "SELECT u.site_id, u.user_id FROM ioffline_user as u WHERE u.usertype=@type";
            runStatements(new string[]
            {
                "DELETE FROM ioffline_site_user_book WHERE EXISTS (SELECT 1 FROM (" + subUsers + ") s WHERE s.site_id = ioffline_site_user_book.site_id AND s.user_id = ioffline_site_user_book.user_id)",
                "DELETE FROM addshelf_books WHERE EXISTS (SELECT 1 FROM (" + subUsers + ") s WHERE s.site_id = addshelf_books.site_id AND s.user_id = addshelf_books.user_id)",
                "DELETE FROM ioffline_book_config WHERE EXISTS (SELECT 1 FROM (" + subUsers + ") s WHERE s.site_id = ioffline_book_config.site_id AND s.user_id = ioffline_book_config.user_id)",
                "DELETE FROM ioffline_user WHERE usertype=@type"
            }, "@type", AccountType.INSTITUTIONAL_USER.Value);
        }

        /// <summary>
        /// Stores a tenant of a Scholar login (replacing one with the same id).
        /// </summary>
        public void BSPublisherInsert(int accountId, string accountName, string logoUrl, string enable)
        {
            runStatement("INSERT OR REPLACE INTO ioffline_publisher(accountId, accountName, logoUrl, enable) VALUES(@id, @name, @logo, @enable)",
                "@id", accountId, "@name", accountName, "@logo", logoUrl, "@enable", enable);
        }

        /// <summary>
        /// The stored tenants, by name.
        /// </summary>
        public DataTable BSGetGetPublisher()
        {
            return selectTable("SELECT accountId, accountName, categoryId, description, portalUrl, logoUrl, enable FROM ioffline_publisher ORDER BY accountName");
        }

        #endregion

        #region Shelf counts and lists

        /// <summary>
        /// The number of books on the Reading now shelf (as bsGetReadNowBooks counts them).
        /// </summary>
        public int BSGetReadingNowCount()
        {
            return (int)selectLong("SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.lastread_date!=0");
        }

        /// <summary>
        /// The number of video books (as bsGetVideoBooks counts them).
        /// </summary>
        public int BSGetVideoBookCount()
        {
            return (int)selectLong("SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.isVideoBook='YES'");
        }

        /// <summary>
        /// The number of books downloaded, downloading or paused (as bsGetAllDownloadedBooks
        /// counts them).
        /// </summary>
        public int BSGetDowloadedBooksCount()
        {
            return (int)selectLong("SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND (sub.download_status=@complete or sub.download_status=@downloading or sub.download_status=@paused)",
                "@complete", BookDownloadStatus.DOWNLOAD_COMPLETE.Value, "@downloading", BookDownloadStatus.DOWNLOADING.Value, "@paused", BookDownloadStatus.PAUSED.Value);
        }

        /// <summary>
        /// Loads every book of every account, whatever its status, into SearchBooksColl for the
        /// shelf search; the shown list (BookArrColl, FilterBookArrColl) is put back afterwards.
        /// </summary>
        public void bsGetSearchAllBooks()
        {
            DataTable dt = DBManager.Instance.returnDataTable("SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath, b.md5_value, b.CP, b.preentitlementfileURL, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook, sub.lastread_page, sub.subscription_start_date, ifnull(sub.read_count, '0') read_count, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, sub.access_type, u.username, sm.publishername, sm.site_url FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND b.site_id = sub.site_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id ORDER BY b.title");
            // Copies: bsUpdateData clears BookArrColl, which may be the same list as FilterBookArrColl.
            ObservableCollection<BSBookModel> shown = new ObservableCollection<BSBookModel>(BooksViewModel.Instance.BookArrColl);
            ObservableCollection<BSBookModel> filterSource = new ObservableCollection<BSBookModel>(BooksViewModel.Instance.FilterBookArrColl);

            bsUpdateData(dt, "bsGetSearchAllBooks");
            List<BSBookModel> all = BooksViewModel.Instance.FilterBookArrColl.ToList();

            BooksViewModel.Instance.FilterBookArrColl = filterSource;
            BooksViewModel.Instance.BookArrColl = shown;
            // SearchBooksColl keeps its instance: the tool bar listens to its changes.
            BooksViewModel.Instance.SearchBooksColl.Clear();
            foreach (BSBookModel book in all)
            {
                BooksViewModel.Instance.SearchBooksColl.Add(book);
            }
            dt.Dispose();
        }

        #endregion

        #region Custom shelves

        /// <summary>
        /// Loads the custom shelves into BookShelfViewModel.AddShelfColl, each with its number of
        /// books as the shelf lists them ("(n)") and the number of copies made of it.
        /// </summary>
        public void bsGetShef()
        {
            DataTable dt = DBManager.Instance.returnDataTable("SELECT s.shelf_id, s.shelf_title, s.shelf_siteid, " +
                "(SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm, addshelf_books as sh WHERE b.dams_id = sub.dams_id AND sub.dams_id = sh.dams_id AND u.site_id = sub.site_id AND sub.site_id = sh.site_id AND u.user_id = sub.user_id AND sub.user_id = sh.user_id AND u.site_id = sh.site_id AND b.site_id = sh.site_id AND sm.site_id = sh.site_id AND sh.shelf_id = s.shelf_id) AS book_count, " +
                "(SELECT COUNT(*) FROM duplicateShelf as d WHERE d.shelf_id = s.shelf_id) AS dup_count " +
                "FROM addShelf as s ORDER BY s.shelf_id");
            ObservableCollection<AddShlefModel> shelves = new ObservableCollection<AddShlefModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                shelves.Add(new AddShlefModel
                {
                    AddShelfId = Convert.ToInt32(dt.Rows[i]["shelf_id"]),
                    AddShelfTitle = dt.Rows[i]["shelf_title"].ToString(),
                    AddShelfSiteID = dt.Rows[i]["shelf_siteid"].ToString(),
                    AddShelfBookCount = "(" + dt.Rows[i]["book_count"].ToString() + ")",
                    DuplicateCount = Convert.ToInt32(dt.Rows[i]["dup_count"])
                });
            }
            dt.Dispose();
            BookShelfViewModel.Instance.AddShelfColl = shelves;
        }

        /// <summary>
        /// Drops the shelf entries of books no account holds any more (after a logout), then
        /// reloads the shelves.
        /// </summary>
        public void bsShelfUpdate()
        {
            runStatement("DELETE FROM addshelf_books WHERE NOT EXISTS (SELECT 1 FROM ioffline_site_user_book as sub WHERE sub.dams_id = addshelf_books.dams_id AND sub.site_id = addshelf_books.site_id AND sub.user_id = addshelf_books.user_id)");
            bsGetShef();
        }

        /// <summary>
        /// True when the book is on the shelf already; same key as bsAddBook's check (shelf, book
        /// and site; the user is not part of it).
        /// </summary>
        public bool checkBookExist(AddShlefModel item, string dams_id, string user_id, string site_id)
        {
            return selectLong("SELECT COUNT(*) FROM addshelf_books WHERE shelf_id=@shelf_id AND dams_id=@dams_id AND site_id=@site_id",
                "@shelf_id", item.AddShelfId, "@dams_id", dams_id, "@site_id", site_id) > 0;
        }

        /// <summary>
        /// The books on a shelf.
        /// </summary>
        public List<AddShelfBookModel> getAddshelfBookIds(int shelf_id)
        {
            DataTable dt = selectTable("SELECT dams_id FROM addshelf_books WHERE shelf_id=@shelf_id", "@shelf_id", shelf_id);
            List<AddShelfBookModel> books = new List<AddShelfBookModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                books.Add(new AddShelfBookModel { damsId = dt.Rows[i]["dams_id"].ToString() });
            }
            return books;
        }

        /// <summary>
        /// Takes a book off one shelf.
        /// </summary>
        public void bsRemoveShelfBook(int shelf_id, string dams_id, string site_id, string user_id)
        {
            runStatement("DELETE FROM addshelf_books WHERE shelf_id=@shelf_id AND dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "@shelf_id", shelf_id, "@dams_id", dams_id, "@site_id", site_id, "@user_id", user_id);
        }

        #endregion

        #region Books

        /// <summary>
        /// The catalogue entry of a book at a site (no rows when it is new).
        /// </summary>
        public DataTable bschkBookExists(string dams_id, string site_id)
        {
            return selectTable("SELECT dams_id, site_id FROM ioffline_book WHERE dams_id=@dams_id AND site_id=@site_id", "@dams_id", dams_id, "@site_id", site_id);
        }

        /// <summary>
        /// The user's entry for a book (no rows when the user does not hold it yet). The rule and
        /// institution are not part of the key: the update that follows a found row rewrites them.
        /// </summary>
        public DataTable bscheckBook(string dams_id, string site_id, string user_id, int applyRule, int institutionId)
        {
            return selectTable("SELECT site_id, user_id, dams_id, applyrule, institution_id FROM ioffline_site_user_book WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "@dams_id", dams_id, "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Removes a book from this computer's shelf: the user's entry, its shelf entries and
        /// settings, and the catalogue entry once no account holds the book.
        /// </summary>
        public void removeBookFromTablet(string dams_id, string site_id, string user_id)
        {
            runStatements(new string[]
            {
                "DELETE FROM ioffline_site_user_book WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "DELETE FROM addshelf_books WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "DELETE FROM ioffline_book_config WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "DELETE FROM ioffline_book WHERE dams_id=@dams_id AND site_id=@site_id AND NOT EXISTS (SELECT 1 FROM ioffline_site_user_book as sub WHERE sub.dams_id=@dams_id AND sub.site_id=@site_id)"
            }, "@dams_id", dams_id, "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Forgets the downloaded media of a book.
        /// </summary>
        public void mediaDeleteAll(string dams_id)
        {
            runStatement("DELETE FROM ioffline_media WHERE dams_id=@dams_id", "@dams_id", dams_id);
        }

        /// <summary>
        /// Sets a book's download state: status, percent done and download date.
        /// </summary>
        public void updateBookDownloadStatus(string dams_id, string site_id, string user_id, string status, string percent, long download_date)
        {
            runStatement("UPDATE ioffline_site_user_book SET download_status=@status, download_percent=@percent, download_date=@date WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "@status", status, "@percent", percent, "@date", download_date, "@dams_id", dams_id, "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Marks a book as downloading, with the rule and institution it is downloaded under.
        /// </summary>
        public void downloadSetToDownloading(string dams_id, long site_id, string user_id, string applyrule, string institution_id)
        {
            runStatement("UPDATE ioffline_site_user_book SET download_status=@status, applyrule=@applyrule, institution_id=@inst WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id",
                "@status", BookDownloadStatus.DOWNLOADING.Value, "@applyrule", applyrule, "@inst", institution_id, "@dams_id", dams_id, "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Makes the book's config row of the user where the user holds the book (@user_id,
        /// @dams_id).
        /// </summary>
        private const string AddHeldBookConfig = "INSERT OR IGNORE INTO ioffline_book_config(site_id, user_id, dams_id) SELECT site_id, user_id, dams_id FROM ioffline_site_user_book WHERE user_id=@user_id AND dams_id=@dams_id";

        /// <summary>
        /// Makes the config row of @site_id, @user_id, @dams_id.
        /// </summary>
        private const string AddBookConfig = "INSERT OR IGNORE INTO ioffline_book_config(site_id, user_id, dams_id) VALUES(@site_id, @user_id, @dams_id)";

        /// <summary>
        /// The print rights of a book for the user (print_enabled, printEnabled) with their rule
        /// (printRangeType, printRange, printWatermark); no rows when no rule was stored for the
        /// book, which leaves printing off.
        /// </summary>
        public DataTable pdfPrintEnabled(string user_id, string dams_id)
        {
            return selectTable("SELECT print_enabled, printEnabled, printRangeType, printRange, printWatermark FROM ioffline_book_config WHERE user_id=@user_id AND dams_id=@dams_id AND printRangeType IS NOT NULL", "@user_id", user_id, "@dams_id", dams_id);
        }

        /// <summary>
        /// Stores whether the user may print the book, as pdfPrintEnabled reads it: from the
        /// book's pre-entitlement (print_enabled) or from the publisher's print settings
        /// (printEnabled). An allowance stores its rule; a refusal keeps the rule an allowance of
        /// the other source brought. Only a book the user holds gets a row.
        /// </summary>
        public void pdfUpdatePrintEnabled(string user_id, string dams_id, bool enabled, bool fromPreEntitlement, string rangeType, string range, string watermark)
        {
            runStatements(new string[]
            {
                AddHeldBookConfig,
                fromPreEntitlement
                    ? "UPDATE ioffline_book_config SET print_enabled=@enabled WHERE user_id=@user_id AND dams_id=@dams_id"
                    : "UPDATE ioffline_book_config SET printEnabled=@enabled WHERE user_id=@user_id AND dams_id=@dams_id",
                "UPDATE ioffline_book_config SET printRangeType=@type, printRange=@range, printWatermark=@watermark WHERE user_id=@user_id AND dams_id=@dams_id AND @enabled"
            }, "@user_id", user_id, "@dams_id", dams_id, "@enabled", enabled, "@type", rangeType ?? "", "@range", range, "@watermark", watermark);
        }

        /// <summary>
        /// The characters copied from the book so far (currentCopy) and the most that may be
        /// copied (copyLimit, 0 when none is known); always one row.
        /// </summary>
        public DataTable getCopyConfiguration(long site_id, string user_id, long dams_id)
        {
            runStatement(AddBookConfig, "@site_id", site_id, "@user_id", user_id, "@dams_id", dams_id.ToString());
            return selectTable("SELECT currentCopy, copyLimit FROM ioffline_book_config WHERE site_id=@site_id AND user_id=@user_id AND dams_id=@dams_id", "@site_id", site_id, "@user_id", user_id, "@dams_id", dams_id.ToString());
        }

        /// <summary>
        /// Stores the most characters the user may copy from the book, as getCopyConfiguration
        /// reads it. Only a book the user holds gets a row.
        /// </summary>
        public void UpdateCopyLimit(string user_id, string dams_id, long copyLimit)
        {
            runStatements(new string[]
            {
                AddHeldBookConfig,
                "UPDATE ioffline_book_config SET copyLimit=@limit WHERE user_id=@user_id AND dams_id=@dams_id"
            }, "@user_id", user_id, "@dams_id", dams_id, "@limit", copyLimit);
        }

        /// <summary>
        /// Stores the reading features the site gave the account.
        /// </summary>
        public void siteUpdateConfiguration(long site_id, string user_id, bool bookmark, bool highlight, bool note, bool copy, bool print)
        {
            runStatement("INSERT OR REPLACE INTO ioffline_site_config(site_id, user_id, bookmarkEnabled, highlightEnabled, noteEnabled, copyEnabled, printEnabled) VALUES(@site_id, @user_id, @bookmark, @highlight, @note, @copy, @print)",
                "@site_id", site_id, "@user_id", user_id, "@bookmark", bookmark, "@highlight", highlight, "@note", note, "@copy", copy, "@print", print);
        }

        /// <summary>
        /// The reading features last stored for the account (no rows when none were).
        /// </summary>
        public DataTable siteGetConfiguration(long site_id, string user_id)
        {
            return selectTable("SELECT bookmarkEnabled, highlightEnabled, noteEnabled, copyEnabled, printEnabled FROM ioffline_site_config WHERE site_id=@site_id AND user_id=@user_id", "@site_id", site_id, "@user_id", user_id);
        }

        /// <summary>
        /// Stores the characters copied from the book so far.
        /// </summary>
        public void UpdateeLibroCopyCount(long site_id, string user_id, long dams_id, long copyCount)
        {
            runStatements(new string[]
            {
                AddBookConfig,
                "UPDATE ioffline_book_config SET currentCopy=@count WHERE site_id=@site_id AND user_id=@user_id AND dams_id=@dams_id"
            }, "@site_id", site_id, "@user_id", user_id, "@dams_id", dams_id.ToString(), "@count", copyCount);
        }

        #endregion

        #region EPUB highlights and notes

        /// <summary>
        /// Loads the open book's highlights and notes (not those waiting to be deleted on the
        /// server) into SaveHighlightViewModel.SavehighlightArrColl, by chapter, texts decoded.
        /// </summary>
        public void epubGetHighlights()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            DataTable dt = selectTable("SELECT * FROM ioffline_epub_highlight WHERE userid=@userid AND damsid=@damsid AND site_id=@site_id AND dataStatus!=@deleted ORDER BY chapter_number, highlightId",
                "@userid", book.user_id, "@damsid", book.dams_id, "@site_id", book.site_id, "@deleted", SyncdataStatus.DELETE.Value);
            // Refilled rather than replaced, so a list showing it stays current.
            ObservableCollection<EpubHighlightModel> list = SaveHighlightViewModel.Instance.SavehighlightArrColl;
            list.Clear();
            foreach (EpubHighlightModel item in highlightsFromTable(dt, true))
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// The open book's highlights and notes on one chapter page (its OPF id), texts decoded.
        /// </summary>
        public ObservableCollection<EpubHighlightModel> epubGetPageHighlights(string opf_id)
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            DataTable dt = selectTable("SELECT * FROM ioffline_epub_highlight WHERE userid=@userid AND damsid=@damsid AND site_id=@site_id AND opf_id=@opf_id AND dataStatus!=@deleted ORDER BY highlightId",
                "@userid", book.user_id, "@damsid", book.dams_id, "@site_id", book.site_id, "@opf_id", opf_id, "@deleted", SyncdataStatus.DELETE.Value);
            return highlightsFromTable(dt, true);
        }

        /// <summary>
        /// One highlight or note by id, texts as stored; null when there is none.
        /// </summary>
        public EpubHighlightModel epubGetHighlight(int highlightId)
        {
            DataTable dt = selectTable("SELECT * FROM ioffline_epub_highlight WHERE highlightId=@id", "@id", highlightId);
            ObservableCollection<EpubHighlightModel> found = highlightsFromTable(dt, false);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Stores a changed colour, type and note (the note as stored, see SaveHighlightViewModel);
        /// one the server knows is marked 'update' for the next sync.
        /// </summary>
        public void epubUpdateHighlight(EpubHighlightModel item, long modifiedDate)
        {
            runStatement("UPDATE ioffline_epub_highlight SET highlight_color=@color, type=@type, note_text=@note, modifieddate=@modified, dataStatus=CASE WHEN serverhighlightid > 0 THEN 'update' ELSE dataStatus END WHERE highlightId=@id",
                "@color", item.highlight_color, "@type", item.type, "@note", item.noteDescription, "@modified", modifiedDate, "@id", item.highlightId);
        }

        /// <summary>
        /// Deletes a highlight or note; one the server knows is only marked for deletion, so the
        /// next sync can remove it there (as epubBookmarkDelete does for bookmarks).
        /// </summary>
        public void epubDeleteHighlight(string type, int highlightId)
        {
            runStatements(new string[]
            {
                "UPDATE ioffline_epub_highlight SET dataStatus=@deleted WHERE highlightId=@id AND type=@type AND serverhighlightid > 0",
                "DELETE FROM ioffline_epub_highlight WHERE highlightId=@id AND type=@type AND serverhighlightid <= 0"
            }, "@deleted", SyncdataStatus.DELETE.Value, "@id", highlightId, "@type", type);
        }

        /// <summary>
        /// The colour of the latest highlight made; "" when there is none.
        /// </summary>
        public string epubGetLastHighlightColor()
        {
            DataTable dt = selectTable("SELECT highlight_color FROM ioffline_epub_highlight WHERE type=@type AND ifnull(highlight_color, '') != '' AND highlight_color != @underline ORDER BY highlightId DESC LIMIT 1",
                "@type", "H", "@underline", ColorCode.underline.Value);
            return dt.Rows.Count > 0 ? dt.Rows[0]["highlight_color"].ToString() : "";
        }

        /// <summary>
        /// decoded: highlightText and noteDescription as written, else as stored (encoded).
        /// </summary>
        private static ObservableCollection<EpubHighlightModel> highlightsFromTable(DataTable dt, bool decoded)
        {
            ObservableCollection<EpubHighlightModel> items = new ObservableCollection<EpubHighlightModel>();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataRow row = dt.Rows[i];
                items.Add(new EpubHighlightModel
                {
                    highlightId = Convert.ToInt32(row["highlightId"]),
                    userid = row["userid"].ToString(),
                    damsid = row["damsid"].ToString(),
                    siteid = Convert.ToInt32(row["site_id"]),
                    highlightText = decoded ? StringEncryption.Decode(row["highlightText"].ToString()) : row["highlightText"].ToString(),
                    pageNum = row["opf_id"].ToString(),
                    opfid = row["opf_id"].ToString(),
                    chapter_number = Convert.ToInt64(row["chapter_number"]),
                    flag = row["flag"].ToString(),
                    highlightvalue = row["highlight_value"].ToString(),
                    highlight_color = row["highlight_color"].ToString(),
                    privacy = row["privacy"].ToString(),
                    type = row["type"].ToString(),
                    noteDescription = decoded ? StringEncryption.Decode(row["note_text"].ToString()) : row["note_text"].ToString(),
                    acthighlight = row["act_highlight"].ToString(),
                    createddate = row["createddate"].ToString(),
                    serverSaveHighlightId = Convert.ToInt32(row["serverhighlightid"]),
                    highlightWordCount = Convert.ToInt32(row["highlightwordcount"]),
                    selectionTitle = row["selectionTitle"].ToString(),
                    annotationId = row["annotationId"].ToString()
                });
            }
            return items;
        }

        #endregion
    }
}
