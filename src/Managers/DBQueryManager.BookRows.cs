/*
 * Reads bookshelf rows from the local SQLite tables and turns them into BSBookModel items for
 * BooksViewModel. The tables are the book, per-user book, user and site tables, joined on dams_id,
 * site_id and user_id. Each bs*Books query method builds a SELECT and runs it through
 * DBManager.Instance.returnDataTable. All but bsGetExpiredBooks hand the resulting DataTable to
 * bsUpdateData, which works out each row's status text, opacity, font brush and sort index and
 * then replaces BookArrColl and FilterBookArrColl. Paged queries number rows with ROW_NUMBER over
 * the caller's sort expression and keep only the window set by OfflineModel.Instance.booksFrom and
 * booksTo. Other methods read or write single values (last read page and chapter, a site's last
 * sync date), with string keys quoted through SqlEscape.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Managers

{
    public partial class  DBQueryManager
    {
        #region ByShelf API

        /// <summary>
        /// Stores the reader's position for the book currently open in
        /// ReaderViewModel.Instance.Book, so that book must be set before the call.
        /// </summary>
        public void bsUpdateLastReadPage(int page_no, int chapter_no)
        {
            // The row is matched on the three keys of the per-user book table. dams_id and user_id
            // go through SqlEscape because they are free text; site_id is numeric and goes in as
            // its ToString form.
            string query = "update ioffline_site_user_book set lastread_page='" + page_no.ToString() + "',lastread_chapter='" + chapter_no.ToString() + "' WHERE dams_id = '" + SqlEscape(ReaderViewModel.Instance.Book.dams_id) + "' AND site_id = '" + ReaderViewModel.Instance.Book.site_id.ToString() + "' AND user_id = '" + SqlEscape(ReaderViewModel.Instance.Book.user_id) + "'";;
            var bsubooks_cmd = new SQLiteCommand();
            bsubooks_cmd.CommandText = query;

            // The command is built without a connection of its own and is handed to DBManager to
            // run, then disposed straight after.
            DBManager.Instance.ExecuteQueryCommand(bsubooks_cmd);

            bsubooks_cmd.Dispose();
        }
        // By Shelf 
        public void bsGetReadNowBooks(string sortQuery)
        {
            // Null or empty sort text falls back to the title column, so the ORDER BY clauses
            // below always have an expression.
            if (sortQuery == "" || sortQuery == null)
            {
                sortQuery = "b.title";
            }
            string query; DataTable dt;
            
            // Counts every book that has been opened at least once (lastread_date not 0), ignoring
            // the page window, so ReadingNowCount holds the full total while only one page is
            // loaded.
            query = "SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm " +
                    "WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND " +
                     "sub.lastread_date!=0 order by " + sortQuery;

            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            // COUNT(*) always returns exactly one row, so reading cell [0][0] is safe here.
            BooksViewModel.Instance.ReadingNowCount = Convert.ToInt32(dt.Rows[0][0]);
            
            // sortQuery is inserted as-is into both the ROW_NUMBER window and the inner ORDER BY,
            // so it must be a valid column expression such as b.title. Rows are numbered in that
            // order and only numbers above booksFrom up to booksTo are kept. For example,
            // booksFrom 12 and booksTo 24 keep rows 13 to 24. The outer ORDER BY rowvalue keeps
            // the caller's sort order.
            query = "SELECT T.* FROM (" +
                "SELECT DISTINCT ROW_NUMBER() OVER(ORDER BY " + sortQuery + ") AS Rowvalue, b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, " +
                "sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date, sub.insightsSite_id, sub.insightTenant_id, ifnull( sub.read_count, '0' )read_count, " +
                "sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath " +
                ", u.username, sm.publishername, sm.site_url " +
                "FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm " + 
                "WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND " + 
                 "sub.lastread_date!=0 order by " + sortQuery + ")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + " order by rowvalue;";

            dt = new DataTable();
            Console.WriteLine("SQL Query Of :: bsGetReadNowBooks :: " + query);
            dt = DBManager.Instance.returnDataTable(query);
            // The name argument only labels the call. bsUpdateData replaces the shelf collections
            // with these rows.
            bsUpdateData(dt, "bsGetReadNowBooks");
            dt.Dispose();
        }


        /// <summary>
        /// Unlike bsGetReadNowBooks, no default is applied to sortQuery here, so callers must pass
        /// a non-empty sort expression.
        /// </summary>
        public void bsGetVideoBooks(string sortQuery)
        {
            // For the two publisher names compared here, all video books are loaded in one unpaged
            // query. For every other publisher, a count query is followed by a paged query.
            if (OfflineModel.Instance.pub_Name == Resources.AHA || OfflineModel.Instance.pub_Name == Resources.AHA_EU)
            {
                // This query selects no insightsSite_id or insightTenant_id columns, so
                // bsUpdateData gives those fields empty strings for these rows.
                string query = "SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0') read_count, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath " +
                "                      , u.username, sm.publishername, sm.site_url FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.isVideoBook='YES' order by " + sortQuery + ";";


                DataTable dt = new DataTable();
                dt = DBManager.Instance.returnDataTable(query);

                bsUpdateData(dt, "bsGetVideoBooks");
                
                // The count comes from BookArrColl after bsUpdateData has applied the access
                // filter and any enterprise trimming. When that collection is empty,
                // VideoBookCount keeps whatever value it had before.
                if (BooksViewModel.Instance.BookArrColl.Count > 0) {
                    BooksViewModel.Instance.VideoBookCount = BooksViewModel.Instance.BookArrColl.Count;
                }
                dt.Dispose();
            }
            else
            {
            string query;DataTable dt;
                // Counts all video books for the total shown, independent of the page window.
                query = "SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm " +
                                   "WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.isVideoBook='YES' order by " + sortQuery;

            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            BooksViewModel.Instance.VideoBookCount = Convert.ToInt32(dt.Rows[0][0]);

                // The window works as in bsGetReadNowBooks, but LIMIT 10 also caps the page. With
                // booksFrom 0 and booksTo 12, rows 1 to 12 match and only the first 10 are
                // returned.
                query = "SELECT T.* FROM (SELECT DISTINCT ROW_NUMBER() OVER(ORDER BY " + sortQuery + ") AS Rowvalue, b.dams_id, " +
                          "b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, " +
                           "b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, " +
                          " b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook, " +
                          "sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0' )read_count, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath " +
                                  ", u.username, sm.publishername, sm.site_url  " +
                                  "FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.isVideoBook='YES' order by " + sortQuery + ")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + " order by rowvalue LIMIT 10";

            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);

            bsUpdateData(dt, "bsGetVideoBooks");
            dt.Dispose();
        }
        }
        /// <summary>
        /// Loads books whose download_status is 'removed' into the shelf and returns how many there
        /// were.
        /// </summary>
        public int bsGetRemovedBooks()
        {
            string query = "SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0' )read_count, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath " +
            ", u.username, sm.publishername, sm.site_url  FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.download_status='removed';";
            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            int removeValue = dt.Rows.Count;
            // bsUpdateData is skipped when no rows match. An empty table would otherwise clear
            // BookArrColl, so with zero removed books the current shelf stays as it is.
            if (dt.Rows.Count > 0)
            {
                bsUpdateData(dt, "bsGetRemovedBooks");
            }
            dt.Dispose();
            return removeValue;

        }
        /// <summary>
        /// Returns the expired rows as a raw DataTable without touching any view model; the caller
        /// owns and disposes the table.
        /// </summary>
        public DataTable bsGetExpiredBooks()
        {
            string query = "SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0' )read_count, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath " +
            ", u.username, sm.publishername, sm.site_url  FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND sub.download_status='expired';";
            DataTable dt = new DataTable();
            return DBManager.Instance.returnDataTable(query);

        }
        /// <summary>
        /// Returns a site's last_sync_date as text, or "0" when no row matches or anything fails.
        /// </summary>
        public string GetSyncdate(string site_id)
        {
            try
            {
                // A fresh connection is opened from a new DBManager, and both it and the command
                // are disposed by the using blocks.
                using (SQLiteConnection conn = new DBManager().Openconn())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT last_sync_date FROM ioffline_sites_master where  site_id='" + SqlEscape(site_id) + "'"))
                    {
                        cmd.Connection = conn;
                        object res = cmd.ExecuteScalar();
                        // ExecuteScalar returns null when no row matches, which becomes "0". A
                        // stored NULL comes back as DBNull, whose ToString is an empty string, so
                        // that case yields "" rather than "0".
                        return (res == null) ? "0" : res.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while opening or querying, including a missing table, is reported as
                // "0", the same as no sync.
                return "0";
            }
        }
         /// <summary>
         /// Reads the same value as GetSyncdate, but through DBManager.Instance.returnDataTable
         /// with the command text, taking the first cell of the result.
         /// </summary>
         public string GetSyncdate_Scholar(string site_id)
        {
            DataTable dt= new DataTable();

            try
            {
                
                using (SQLiteConnection conn = new DBManager().Openconn())
                {
                    using (SQLiteCommand cmd = new SQLiteCommand("SELECT last_sync_date FROM ioffline_sites_master where  site_id='" + SqlEscape(site_id) + "'"))
                    {
                        cmd.Connection = conn;
                        dt = DBManager.Instance.returnDataTable(cmd.CommandText);
                    }

                }
                 // When no row matches, Rows[0] throws and the catch below returns "0". A NULL
                 // stored value gives an empty string.
                 string  date = dt.Rows[0][0].ToString();
                return date;
            }
            catch (Exception ex)
            {
                return "0";
            }

        }
        #endregion

        /// <summary>
        /// Turns each row of DT into a BSBookModel, then replaces the shelf collections. Columns
        /// are looked up by name, and most missing columns fall back to "" or 0, so the query
        /// methods can select different column sets. ISBN10 and ISBN13 are the exception: they are
        /// read before any Contains check, so every input table must have both. The method also
        /// updates OfflineModel token fields for every row.
        /// </summary>
        public void bsUpdateData(DataTable DT,  string name)
        {
            //Set Expiry Date
            DateTime expiry = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);

            //authornames add and/or
            string author_name, author_name_disp, title, expiry_status, readerStatus, publishDate;

            // The baseline starts from 1970-01-01 local time plus systemTimeGet() seconds. Because
            // the Kind is Local, the seconds are counted from local midnight, not UTC.
            expiry = expiry.AddSeconds(Convert.ToDouble(systemTimeGet().ToString()));

            // The baseline ends up as the later of that time and today's midnight. For example, if
            // systemTimeGet() returns 0, the 1970 date is replaced by DateTime.Today.
            if (DateTime.Compare(expiry, DateTime.Today) < 0)
            {
                //By default friday 14th system time epoch value as DateTime.Today comes between this and bookexpiry so its removes book from bs
                expiry = DateTime.Today;
            }

            // New items are collected here first and only placed into the view model once the loop
            // ends.
            var bookArr = new ObservableCollection<BSBookModel>();
            string num;
            long expiryinLong, isbn13 = 0, published_date, isbn10 = 0;
            long downloadDate = 0;
            int no_of_pages;
            double percent = 0;
            string damsid, imageUrl, thumbnailUrl, fileformat, filesize, downloadstatus, institution_id_val;
            string expiryStr = "expr", isVideoBook_val;
            string site_url_val;
            string main_desc_val;
            string publisherName;
            long siteId;
            string userId;
            string applyRule_val, decryption_key, filepath;
            string apikey_val, deleteContent_val, deleteUserPersonalization_val, entitlementEndPoint_val, institutionName_val, preentitlementfileURL_val, portalSecEndPoint_val, siteCode_val, insightsSiteiD, insightTenantiD;
            bool cp = false;
            int read_count_val;


            double imgop = 1;
            SolidColorBrush fnt = Brushes.Gray;
            readerStatus = "";
            long Book_Index = 0;

            // cp, readerStatus, fnt and Book_Index are declared outside this loop, so any branch
            // that does not assign them carries over the previous row's value.
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                //Set default values for expiry and published time to 0
                DateTime ExpiryTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                DateTime pub_Time = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);

              
                //title
                title = !DT.Columns.Contains("title") ? "" : DT.Rows[i]["title"].ToString();

                //Author Name
                {
                    //remove ::, even if for single author..
                    author_name = !DT.Columns.Contains("author_name") ? "" : DT.Rows[i]["author_name"].ToString().Replace("::", ",");
                    // The display type starts as Author and switches to By only when the author
                    // column is empty. A value such as "A::B" shows as "A,B".
                    author_name_disp = AuthorDisplayTypes.Author.Value;

                    fnt = Brushes.Gray;

                    //By check, if authors null
                    if (author_name == "")
                    {
                        author_name = !DT.Columns.Contains("By") ? "" : DT.Rows[i]["By"].ToString();
                        author_name_disp = AuthorDisplayTypes.By.Value;
                    }
                }

                //Set Expiry Date
                expiryinLong = !DT.Columns.Contains("subscription_end_date") ? 0 : Convert.ToInt64(DT.Rows[i]["subscription_end_date"]);
                // subscription_end_date is seconds since 1970 local time. Convert.ToInt64 throws
                // on a NULL value here, so every row needs a stored end date. For example, 86400
                // gives 1970-01-02.
                ExpiryTime = ExpiryTime.AddSeconds(expiryinLong);

                //Set Published Date
                published_date = !(DT.Columns.Contains("published_date") && DT.Rows[i]["published_date"].ToString() != "") ? 0 : Convert.ToInt64(DT.Rows[i]["published_date"]);
            
                // DBNull turns into "" through ToString, so a NULL published_date counts as 0 and
                // shows as "01 Jan 1970".
                pub_Time = pub_Time.AddSeconds(published_date);      
                    
                publishDate = pub_Time.ToString("dd MMM yyyy");

                //Edition
                {
                    // A missing or empty edition shows as "1".
                    num = !DT.Columns.Contains("edition") || DT.Rows[i]["edition"].ToString() == "" ? "1" : DT.Rows[i]["edition"].ToString();
                }

                //isbn10
                {
                    // Both ISBNs reset to 0 for each row, so a non-numeric value such as one
                    // ending in "X" leaves 0 instead of the previous row's number.
                    isbn10 = 0; isbn13 = 0;
                    // checkNumeric uses long.TryParse, so only text that fits a long is converted.
                    // Anything else keeps 0 and avoids a FormatException from Convert.ToInt64.
                    bool IsNumeric = checkNumeric(DT.Rows[i]["ISBN10"].ToString());
                    if (DT.Rows[i]["ISBN10"].ToString() != "" && IsNumeric)
                    {
                        isbn10 = !DT.Columns.Contains("ISBN10") ? 0 : Convert.ToInt64(DT.Rows[i]["ISBN10"]);
                    }
                }

                //isbn13
                {
                    bool IsNumeric = checkNumeric(DT.Rows[i]["ISBN13"].ToString());
                    if (DT.Rows[i]["ISBN13"].ToString() != "" && IsNumeric)
                    {
                        isbn13 = !DT.Columns.Contains("ISBN13") ? 0 : Convert.ToInt64(DT.Rows[i]["ISBN13"]);
                    }
                }
                try
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case. Any
                    // other text, such as "1", throws and is swallowed by the empty catch, so cp
                    // keeps the previous row's value, or false on the first row.
                    cp = (DT.Columns.Contains("CP")) ? (DT.Rows[i]["CP"] != null && DT.Rows[i]["CP"].ToString() != String.Empty && Convert.ToBoolean(DT.Rows[i]["CP"].ToString())) : false;

                }
                catch { }
                //Get date (string) from expiry long
                expiry_status = ExpiryTime.ToString("yyyy MMM dd");
                // Scholar mode uses a day-month-year format for the expiry field; otherwise it
                // stays "yyyy MMM dd".
                if (OfflineModel.Instance.Scholar) expiry_status = ExpiryTime.ToString("dd-MM-yyyy");
                // This default "Expires on" text is usually replaced by the download status
                // branches below.
                expiryStr = Resources.Expires_on + ExpiryTime.ToString("yyyy MMM dd");

                //Get Dams and ImageURL
                damsid = !DT.Columns.Contains("dams_id") ? "" : DT.Rows[i]["dams_id"].ToString();
                imageUrl = !DT.Columns.Contains("bookimage") ? "" : DT.Rows[i]["bookimage"].ToString();
                thumbnailUrl = !DT.Columns.Contains("bookthumbnailimage") ? "" : DT.Rows[i]["bookthumbnailimage"].ToString();
                siteId = !DT.Columns.Contains("site_id") ? 0 : Convert.ToInt64(DT.Rows[i]["site_id"]);
                userId = !DT.Columns.Contains("user_id") ? "" : DT.Rows[i]["user_id"].ToString();

                downloadstatus = !DT.Columns.Contains("download_status") ? "" : DT.Rows[i]["download_status"].ToString();

                //set image opacity to downloadpercent as well as percent
                percent = !DT.Columns.Contains("download_percent") ? 0 : Convert.ToDouble(DT.Rows[i]["download_percent"]);
                // download_percent is stored on a 0 to 100 scale, so 50 gives an opacity of 0.5.
                // Most status branches below then overwrite it with a fixed value.
                imgop = percent / 100;
                institution_id_val = !DT.Columns.Contains("institution_id") ? "" : DT.Rows[i]["institution_id"].ToString();
                isVideoBook_val = !DT.Columns.Contains("isVideoBook") ? "" : DT.Rows[i]["isVideoBook"].ToString();
                // access_type is not selected by the queries in this file, so it is "" here. Under
                // the filter at the end of this method, "" counts as restricted access.
                string access_type = !DT.Columns.Contains("access_type") ? "" : DT.Rows[i]["access_type"].ToString();

                // Each known download status sets the status text, readerStatus and opacity.
                // Expired and removed rows also get a red font, and any unknown status is treated
                // as ready to download.
                if (downloadstatus == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                    if(OfflineModel.Instance.Enterprise)
                    {
                        // Enterprise mode shows no expiry text for fully downloaded books.
                        expiryStr = "";
                    }
                    else
                    {
                        expiryStr = Resources.Expires_on + ExpiryTime.ToString("yyyy MMM dd");
                    }
                    readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    imgop = 1;
                }
                else if (downloadstatus == BookDownloadStatus.READY_TO_DOWNLOAD.Value)
                {
                    expiryStr = "";
                    readerStatus = "";  
                    // When publisher_branding equals the IPCReader value, readerStatus stays
                    // empty; otherwise it is set to the DOWNLOADING value.
                    if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value) readerStatus = "";
                    else readerStatus = BookDownloadStatus.DOWNLOADING.Value;        
                    imgop = 0.1;

                }
                else if (downloadstatus == BookDownloadStatus.PAUSE.Value)
                {
                    expiryStr = Resources.Pause;
                    readerStatus = "";
                    if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value) readerStatus = "";
                    else readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    imgop = 0.4;
                }
                else if (downloadstatus == BookDownloadStatus.DOWNLOADING.Value)
                {
                    expiryStr = Resources.Downloading;
                    readerStatus = ""; 
                    if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value) readerStatus = "";
                    else readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    imgop = 0.4;
                }
                else if (downloadstatus == BookDownloadStatus.QUEUED.Value)
                {
                    // A queued row with an institution id other than "" or "0" is shown as ready
                    // to download. Only queued rows without an institution keep the QUEUED text.
                    if (institution_id_val != "" && institution_id_val != "0")
                    {
                        expiryStr = "";
                        downloadstatus = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                        readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                        imgop = 0.1;
                    }
                    else
                    {
                        expiryStr = BookDownloadStatus.QUEUED.Value;
                        readerStatus = "";
                    }
                    imgop = 0.1;
                }
                else if (downloadstatus == BookDownloadStatus.EXPIRED.Value)
                {
                    fnt = Brushes.Red;
                    expiryStr = Resources.Expired;
                    readerStatus = BookDownloadStatus.EXPIRED.Value;

                }
                else if (downloadstatus == BookDownloadStatus.REMOVED.Value)
                {
                    fnt = Brushes.Red;
                    expiryStr = Resources.Removed;
                    readerStatus = BookDownloadStatus.REMOVED.Value;
                }
                else
                {
                    expiryStr = "";
                    downloadstatus = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                    readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    imgop = 0.1;
                }
                applyRule_val = !DT.Columns.Contains("applyrule") ? "" : DT.Rows[i]["applyrule"].ToString();
                fileformat = !DT.Columns.Contains("fileformat") ? "" : DT.Rows[i]["fileformat"].ToString();
                // read_count arrives as text because the queries wrap it in ifnull(..., '0'), so a
                // NULL count becomes 0.
                read_count_val = !DT.Columns.Contains("read_count") ? 0 : Convert.ToInt32(DT.Rows[i]["read_count"].ToString());
                
                //set icon to epub / pdf
                if (fileformat == "7")
                {
                    fileformat = BookType.EPUB.Value;
                }
                else if (fileformat == "8")
                {
                    fileformat = BookType.PDF.Value;
                }

                site_url_val = !DT.Columns.Contains("site_url") ? "" : DT.Rows[i]["site_url"].ToString();
                main_desc_val = !DT.Columns.Contains("main_desc") ? "" : DT.Rows[i]["main_desc"].ToString();
                filesize = !DT.Columns.Contains("filesize") ? "" : DT.Rows[i]["filesize"].ToString();
                publisherName = !DT.Columns.Contains("publishername") ? "" : DT.Rows[i]["publishername"].ToString();
                // Convert.ToInt16 limits page counts to 32767; a larger stored value throws an
                // OverflowException.
                no_of_pages = DT.Columns.Contains("no_of_pages") && DT.Rows[i]["no_of_pages"] != null && DT.Rows[i]["no_of_pages"].ToString() != "" ? Convert.ToInt16(DT.Rows[i]["no_of_pages"]) : 0;
                downloadDate = !DT.Columns.Contains("download_date") ? 0 : Convert.ToInt64(DT.Rows[i]["download_date"]);
                // Neither token column is selected by the queries in this file, so the existing
                // Token and RefreshToken values are kept.
                OfflineModel.Instance.Token = !DT.Columns.Contains("token") ? OfflineModel.Instance.Token : DT.Rows[i]["token"].ToString();
                OfflineModel.Instance.RefreshToken = !DT.Columns.Contains("Refreshtoken") ? OfflineModel.Instance.RefreshToken : DT.Rows[i]["Refreshtoken"].ToString();
                // The token is parsed on every row, once for ParsedToken and once more for
                // AccountType.ScholarBussinessmodel. currentInstitutionId becomes "" when parsing
                // yields null.
                OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                OfflineModel.Instance.currentInstitutionId = OfflineModel.Instance.ParsedToken != null ? OfflineModel.Instance.ParsedToken.InstitutionId : "";
                AccountType.ScholarBussinessmodel(Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));


                //Image not found..redirect to sample
                if (string.IsNullOrEmpty(imageUrl) || imageUrl == "" || imageUrl == "@")
                {
                    imageUrl = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "/images/" + siteId + "-" + userId + "-" + damsid + ".jpg";
                    if (!System.IO.File.Exists(imageUrl))
                    {
                        imageUrl = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                    }
                }

                // After this step download_percent is 0.1 for ready or downloading rows and 1 for
                // complete ones. Paused and other rows keep the raw 0 to 100 value.
                if (downloadstatus == BookDownloadStatus.READY_TO_DOWNLOAD.Value || downloadstatus == BookDownloadStatus.DOWNLOADING.Value)
                {
                    percent = 0.1;
                    imgop = 0.1;
                }
                else if (downloadstatus == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                    percent = 1;
                }
                //Check for book expiry
                if (DateTime.Compare(ExpiryTime, expiry) >= 0)
                {
                    fnt = Brushes.Gray;
                }
                else if (ExpiryTime < expiry && expiryStr != BookDownloadStatus.EXPIRED.Value && expiryStr != BookDownloadStatus.REMOVED.Value && OfflineModel.Instance.pub_Name != Resources.CYLATIX_Reader)
                {
                    //set book status to removed if cp file
                    if (cp && OfflineModel.Instance.pub_Name != Resources.zalleNor_Reader)
                    {
                        expiryStr = BookDownloadStatus.REMOVED.Value;
                    }
                    else
                    {
                        expiryStr = BookDownloadStatus.EXPIRED.Value;
                    }
                    fnt = Brushes.Red;
                    bsUpdateExpiryRemoveStatus(expiryStr, siteId.ToString(), damsid, userId);
                }
                filepath = !DT.Columns.Contains("CPFilePath") ? "" : DT.Rows[i]["CPFilePath"].ToString();
                decryption_key = !DT.Columns.Contains("decryption_key") ? "" : DT.Rows[i]["decryption_key"].ToString();

                //FETCH CP TENANT OPERATION DATA
                apikey_val = !DT.Columns.Contains("apikey") ? "" : DT.Rows[i]["apikey"].ToString();
                deleteContent_val = !DT.Columns.Contains("deleteContent") ? "" : DT.Rows[i]["deleteContent"].ToString();
                deleteUserPersonalization_val = !DT.Columns.Contains("deleteUserPersonalization") ? "" : DT.Rows[i]["deleteUserPersonalization"].ToString();
                entitlementEndPoint_val = !DT.Columns.Contains("entitlementEndPoint") ? "" : DT.Rows[i]["entitlementEndPoint"].ToString();
                institutionName_val = !DT.Columns.Contains("institutionName") ? "" : DT.Rows[i]["institutionName"].ToString();
                preentitlementfileURL_val = !DT.Columns.Contains("preentitlementfileURL") ? "" : DT.Rows[i]["preentitlementfileURL"].ToString();
                portalSecEndPoint_val = !DT.Columns.Contains("portalSecEndPoint") ? "" : DT.Rows[i]["portalSecEndPoint"].ToString();
                siteCode_val = !DT.Columns.Contains("siteCode") ? "" : DT.Rows[i]["siteCode"].ToString();
                //Insight Data
                insightsSiteiD = !DT.Columns.Contains("insightsSite_id") ? "" : DT.Rows[i]["insightsSite_id"].ToString();
                insightTenantiD = !DT.Columns.Contains("insightTenant_id") ? "" : DT.Rows[i]["insightTenant_id"].ToString();
                //book index for skeletal screen
                if (DT.Columns.Contains("Bookindex"))
                {
                    // A NULL Bookindex skips the assignment, so Book_Index keeps the previous
                    // row's value. On the first row that value is 0, which the check below turns
                    // into 99999999.
                    if (DT.Rows[i]["Bookindex"] != System.DBNull.Value && DT.Rows[i]["Bookindex"] != "")
                    {
                        Book_Index = Convert.ToInt64(DT.Rows[i]["Bookindex"]);
                        if(Book_Index == 0)
                        {
                        Book_Index = Convert.ToInt64("99999999");
                        }
                    }
                }
                else
                {
                    Book_Index = Convert.ToInt64("99999999");
                }
                //if db is updated and then books are not opened, book index shows as null i.e, no index present.
                if(Book_Index == 0)
                {
                    Book_Index = Convert.ToInt64("99999999");
                }
                //add new books
                bookArr.Add(new BSBookModel()
                {
                    cp = cp,
                    title = title,
                    read_count = read_count_val,
                    author_name = author_name,
                    expiry_date = expiryinLong,
                    subscription_start_date = !DT.Columns.Contains("subscription_start_date") || DT.Rows[i]["subscription_start_date"] == System.DBNull.Value ? null : DT.Rows[i]["subscription_start_date"].ToString(),
                    published_date_str = publishDate,
                    expiry = expiry_status,
                    edition = num,
                    ISBN13 = isbn13,
                    ISBN10 = isbn10,
                    dams_id = damsid,
                    bookimage = imageUrl,
                    site_id = siteId,
                    user_id = userId,
                    download_status = downloadstatus,
                    fileformat = fileformat,
                    site_url = site_url_val,
                    download_percent = percent,
                    status = expiryStr,
                    main_desc = main_desc_val,
                    no_of_pages = no_of_pages,
                    filesize = filesize,
                    image_opacity = imgop,
                    applyrule = applyRule_val,
                    institution_id = institution_id_val,
                    foreground = fnt,
                    readerStatus = readerStatus,
                    author_disp_type = author_name_disp,
                    imageUrl = thumbnailUrl,
                    download_date = downloadDate,
                    decryption_key = decryption_key,
                    filepath = filepath,
                    isVideoBook = isVideoBook_val,
                    apikey = apikey_val,
                    deleteContent = deleteContent_val,
                    deleteUserPersonalization = deleteUserPersonalization_val,
                    entitlementEndPoint = entitlementEndPoint_val,
                    institutionName = institutionName_val,
                    preentitlementfileURL = preentitlementfileURL_val,
                    portalSecEndPoint = portalSecEndPoint_val,
                    siteCode = siteCode_val,
                    insightsSiteId = insightsSiteiD,
                    insightTenantId = insightTenantiD,
                    Book_index = Book_Index,
                    access_type = access_type
                }); ;
            }

            // The old items are cleared before the new collection is assigned.
            BooksViewModel.Instance.BookArrColl.Clear();
            // FilterBookArrColl keeps every loaded book; the shelf shows those filterKey selects
            // ("All", "RESTRICTED_ACCESS" or "OPEN_ACCESS"; any other key shows none).
            BooksViewModel.Instance.FilterBookArrColl = bookArr;
            // For example, with filterKey "OPEN_ACCESS" only rows whose access_type is exactly
            // "OPEN_ACCESS" stay in BookArrColl.
            BooksViewModel.Instance.BookArrColl = new ObservableCollection<BSBookModel>(bookArr.Where(b => OfflineModel.Instance.filterKey == "All" || (OfflineModel.Instance.filterKey == "RESTRICTED_ACCESS" && b.access_type != "OPEN_ACCESS") || (OfflineModel.Instance.filterKey == "OPEN_ACCESS" && b.access_type == "OPEN_ACCESS")));

            // The trim runs only when at least one account exists, so Accounts[0] can be read.
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                //else bookshelf has limited books
                if (OfflineModel.Instance.Enterprise && BookShelfViewModel.Instance.Accounts[0].usertype!=AccountType.INSTITUTIONAL.Value)
                {
                    //take only from dams gathered from publisher and update database
                     var before = BooksViewModel.instance.BookArrColl.OrderBy(x => x.Book_index).Take(12);
                    //sort by book index and load
                    Console.WriteLine("Justa break");
                    // The ordered Take is a deferred LINQ query over BookArrColl, so it has to be
                    // copied into newBookArr before BookArrColl is cleared. Otherwise it would
                    // enumerate an empty list. OrderBy is stable, so equal indexes keep their
                    // filtered order, and at most 12 books are kept.
                    var newBookArr = new ObservableCollection<BSBookModel>(before);

                    BooksViewModel.instance.BookArrColl.Clear();
                    // When the trim leaves nothing, BookArrColl stays the cleared, empty
                    // collection.
                    if (newBookArr.Count != 0)
                        BooksViewModel.instance.BookArrColl = newBookArr;

                    // AllBooksCount is set only on this enterprise path and reflects the trimmed
                    // count of at most 12.
                    BooksViewModel.Instance.AllBooksCount = BooksViewModel.instance.BookArrColl.Count();
                }
            }
        }
        /// <summary>
        /// Returns true only for text that long.TryParse accepts, which means an optional sign and
        /// digits that fit in 64 bits.
        /// </summary>
        private bool checkNumeric(string val)
        {
            long temp;
            return long.TryParse(val, out temp);
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; "O'Brien"
        /// becomes "O''Brien". Null is returned as null, and concatenating null adds nothing to the
        /// query text.
        /// </summary>
        private static string SqlEscape(string val)
        {
            return val == null ? null : val.Replace("'", "''");
        }
        /// <summary>
        /// Get last read page for ebook
        /// </summary>
        /// <param name="siteid"></param>
        /// <param name="damsid"></param>
        /// <param name="userid"></param>
        /// <returns></returns>
        public System.Collections.Generic.List<int> bsGetLastRead(string siteid, string damsid, string userid)
        {
            // All three keys are escaped because this method takes them as text from the caller.
            string query = "SELECT lastread_page,lastread_chapter from ioffline_site_user_book WHERE dams_id = '" + SqlEscape(damsid) + "' AND site_id = '" + SqlEscape(siteid) + "' AND user_id = '" + SqlEscape(userid) + "'";
            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            int lastread_page = 0;
            int lastread_chapter = 0;
            // With no matching row, both values stay 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                try
                {
                    // If lastread_page is NULL or not a whole number, the conversion throws and
                    // the catch leaves both values at 0. A failure on the chapter alone keeps the
                    // page that was already read.
                    lastread_page = Convert.ToInt32(dt.Rows[0]["lastread_page"].ToString());
                    if (!String.IsNullOrEmpty(dt.Rows[0]["lastread_chapter"].ToString()))
                    {
                        lastread_chapter = Convert.ToInt32(dt.Rows[0]["lastread_chapter"].ToString());
                    }
                }
                catch { }
            }
            // The list always has two items: index 0 is the page and index 1 is the chapter.
            System.Collections.Generic.List<int> lastread = new System.Collections.Generic.List<int>();
            lastread.Add(lastread_page);
            lastread.Add(lastread_chapter);
            if (dt != null)
            {
                dt.Dispose();
            }
            return lastread;
        }
    }
}
