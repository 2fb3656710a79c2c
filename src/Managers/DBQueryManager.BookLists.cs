/*
 * Reads and updates per-user book rows in the local SQLite store and pushes the results into
 * shared view-model singletons. Rows in ioffline_site_user_book are addressed by the three keys
 * dams_id, site_id and user_id; the status methods rewrite download_status, BrightnessLevel or
 * PageMode on those rows. The list loaders run a COUNT query into
 * BooksViewModel.Instance.AllBooksCount, then a paged query that numbers rows with ROW_NUMBER in
 * the chosen sort order and keeps only those above OfflineModel.Instance.booksFrom up to booksTo,
 * and hand the table to bsUpdateData. bsUpdateStatus and bsUpdateExpiry move rows between statuses
 * by comparing subscription_end_date with the app's clock. The highlight insert stores encoded
 * text, then reads the row back and hands it to SaveHighlightViewModel.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Model;
using WinOfflineReader.Commands;
using System.Windows.Forms;
using WinOfflineReader.Properties;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;
using WinOfflineReader.View;
using System.Security.Cryptography;
using WinOfflineReader.Enum;
using Ionic.Zip;

namespace WinOfflineReader.Managers
{
    public partial class DBQueryManager
    {
        //This Class is used to hold all the Queries to be used
        #region DBQueryManager

        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a single-quoted SQL literal,
            // e.g. O'Neil becomes O''Neil; null becomes an empty string. It only applies to values
            // placed between quotes; values appended without quotes, such as numeric site ids
            // further down, are not passed through it.
            return (value ?? "").Replace("'", "''");
        }

        //This Method Query used for RecentShelf bool
        /* used in Sharebook URL*/
        public string bsGetReaderMode(string siteid, string damsid, string userid)
        {
            // The three ids together pick one user's copy of one book; only the first matching row
            // is read.
            string query = "SELECT PageMode from ioffline_site_user_book WHERE dams_id = '" + EscapeSqlText(damsid) + "' AND site_id = '" + EscapeSqlText(siteid) + "' AND user_id = '" + EscapeSqlText(userid) + "'";
            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            // An empty string comes back both when no row matches and when the column holds null,
            // since DBNull prints as empty, so callers cannot tell these cases apart.
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["PageMode"].ToString();
            else
                return "";
        }

        /* used in Sharebook URL*/
        public string bsGetEpubBrightnessLevel(string siteid, string damsid, string userid)
        {
            // Same lookup as bsGetReaderMode, reading BrightnessLevel instead of PageMode.
            string query = "SELECT BrightnessLevel from ioffline_site_user_book WHERE dams_id = '" + EscapeSqlText(damsid) + "' AND site_id = '" + EscapeSqlText(siteid) + "' AND user_id = '" + EscapeSqlText(userid) + "'";
            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["BrightnessLevel"].ToString();
            else
                return "";
        }

        /* used in Sharebook URL*/
        public void bsUpdateEpubBrightness(string siteid, string damsid, string userid, string brightness)
        {
            // The values are bound as named parameters, so no quoting is needed here. If no row
            // matches the three keys, nothing changes and this method raises no error of its own.
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "update ioffline_site_user_book set BrightnessLevel=@brightness WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmdIns.Parameters.Add(new SQLiteParameter("@brightness", brightness));
            cmdIns.Parameters.Add(new SQLiteParameter("@damsid", damsid));
            cmdIns.Parameters.Add(new SQLiteParameter("@siteid", siteid));
            cmdIns.Parameters.Add(new SQLiteParameter("@userid", userid));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
        }

        /* used in Sharebook URL*/
        public void bsUpdateEpubMode(string siteid, string damsid, string userid, string mode)
        {
            // Writes the PageMode value that bsGetReaderMode reads back for the same three keys.
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "update ioffline_site_user_book set PageMode=@mode WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmdIns.Parameters.Add(new SQLiteParameter("@mode", mode));
            cmdIns.Parameters.Add(new SQLiteParameter("@damsid", damsid));
            cmdIns.Parameters.Add(new SQLiteParameter("@siteid", siteid));
            cmdIns.Parameters.Add(new SQLiteParameter("@userid", userid));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
        }

        //This Method Query used for Remove Row in expiredate
        public void bsUpdateExpiryRemoveStatus(string status, string siteid, string damsid, string userid)
        {
            // Sets download_status to whatever text is passed; bsUpdateStatus passes
            // DOWNLOAD_COMPLETE or READY_TO_DOWNLOAD values, and bsUpdateExpiry passes the literal
            // "expired".
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "update ioffline_site_user_book set download_status=@status WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmdIns.Parameters.Add(new SQLiteParameter("@status", status));
            cmdIns.Parameters.Add(new SQLiteParameter("@damsid", damsid));
            cmdIns.Parameters.Add(new SQLiteParameter("@siteid", siteid));
            cmdIns.Parameters.Add(new SQLiteParameter("@userid", userid));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
        }

        //This Method Query used for DeleteRows
        public void bsUpdateStatus()
        {
            // One command object is reused for both bulk updates below by replacing CommandText;
            // it never gets parameters, since the status values are written into the SQL text.
            SQLiteCommand cmdIns = new SQLiteCommand();

            // remove expired books for active user (reader is closed and remains in expired days)
            DataTable dt = bsGetExpiredBooks();
            // Each row from bsGetExpiredBooks carries site_id, dams_id, user_id and
            // subscription_end_date, which are read below.
            int len = dt.Rows.Count;
            for (int i = 0; i < len; i++)
            {
                // subscription_end_date is stored as integer text; an empty or non-numeric value
                // makes Convert.ToInt64 throw and ends the whole method before the bulk updates
                // run.
                long bookexpiredtime = Convert.ToInt64(dt.Rows[i]["subscription_end_date"].ToString());
                // A row is handled only when its end date is later than
                // OfflineModel.Instance.clockRecentTime, e.g. end 2000 against clock 1500 is
                // handled, while end 1500 against clock 1500 is left as it is.
                if (bookexpiredtime > OfflineModel.Instance.clockRecentTime)
                {
                    string siteid = dt.Rows[i]["site_id"].ToString();
                    string damsid = dt.Rows[i]["dams_id"].ToString();
                    string userid = dt.Rows[i]["user_id"].ToString();
                    // site_id comes out of the row as text and is converted to long for the
                    // command, so a non-numeric site_id throws here.
                    BookExpiryHandledCommand _bookExpiryCmd = new BookExpiryHandledCommand(damsid, Convert.ToInt64(siteid), userid);
                    _bookExpiryCmd.execute();

                    // BookExist is read after execute: true gives DOWNLOAD_COMPLETE, false gives
                    // READY_TO_DOWNLOAD, and that value is written back for the same three keys.
                    string status;
                    if (_bookExpiryCmd.BookExist)
                        status = BookDownloadStatus.DOWNLOAD_COMPLETE.Value;
                    else
                        status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;

                    bsUpdateExpiryRemoveStatus(status, siteid, damsid, userid);
                }
            }
            // remove expired books for active user (reader is closed and remains in expired days) END

            //updating download date,percent,download sattus
            cmdIns.CommandText = "update ioffline_site_user_book set download_date=0, download_percent=0, download_status='" + BookDownloadStatus.PAUSE.Value + "' WHERE download_status ='" + BookDownloadStatus.DOWNLOADING.Value + "';";

            // Any row still in DOWNLOADING becomes PAUSE, with download_date and download_percent
            // set to 0; rows updated by the loop above already hold another status and are not
            // touched.
            DBManager.Instance.ExecuteQueryCommand(cmdIns);

            //updating download date,percent,download sattus
            cmdIns.CommandText = "update ioffline_site_user_book set download_date=0, download_percent=0, download_status='" + BookDownloadStatus.READY_TO_DOWNLOAD.Value + "' WHERE  download_status ='" + BookDownloadStatus.RETRY.Value + "' or download_status ='" + BookDownloadStatus.QUEUED.Value + "';";

            // RETRY and QUEUED rows go back to READY_TO_DOWNLOAD with date and percent zeroed.
            // This runs after the PAUSE update, and since it matches only RETRY or QUEUED it
            // cannot undo the rows just moved to PAUSE.
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
        }

        /// <summary>
        /// Marks rows whose subscription has ended as "expired"; it never clears that status, which
        /// is left to other code such as bsUpdateStatus.
        /// </summary>
        public void bsUpdateExpiry()
        {
            // Only dams_id, site_id, user_id and subscription_end_date from this result are used
            // below; the other columns are not read.
            String query = @"SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0' )read_count, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, sm.publishername, sm.site_url FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id";

            DataTable dt = DBManager.Instance.returnDataTable(query);
            int len = dt.Rows.Count;
            // The time to compare against starts as the app's recent time from DateCheckOffline.
            long currentTime = DateCheckOffline.Instance.getAppRecentTime();
            long recentTimeCheck = DateConversion.Instance.convertDateGMT(null);
            // If OfflineModel.Instance.clockRecentTime is behind the GMT reading, the GMT reading
            // replaces currentTime, e.g. clock 100 and GMT 150 gives 150. Otherwise the
            // getAppRecentTime value is kept as it is.
            if (OfflineModel.Instance.clockRecentTime < recentTimeCheck)
            {
                currentTime = recentTimeCheck;
            }
            for (int i = 0; i < len; i++)
            {
                long bookexpiredtime = Convert.ToInt64(dt.Rows[i]["subscription_end_date"].ToString());
                // Only strictly earlier end dates expire, e.g. end 149 against 150 expires, end
                // 150 does not. Rows already marked expired are written again with the same value.
                if (bookexpiredtime < currentTime)
                {
                    string siteid = dt.Rows[i]["site_id"].ToString();
                    string damsid = dt.Rows[i]["dams_id"].ToString();
                    string userid = dt.Rows[i]["user_id"].ToString();
                    bsUpdateExpiryRemoveStatus("expired", siteid, damsid, userid);
                }
            }
        }

        //This Method Query used for GetAllBooks SORT BY DOWNLOAD DATE DESC
        public void bsGetAllBooksDownloadDateSorting()
        {
            // Loads every non-video book with no paging, newest download first, and then updates
            // the per-publisher counts shown on the accounts.
            Console.WriteLine("bsGetAllBooksDownloadDateSorting");
            String query = @"SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages,sub.filesize, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page,ifnull( sub.read_count,  '0' )read_count, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_start_date, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, sm.publishername, sm.site_url FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE sm.site_id=u.site_id  AND sm.site_id = sub.site_id AND sm.site_id = b.site_id AND u.user_id = sub.user_id AND u.user_id = sm.user_id AND b.dams_id = sub.dams_id AND sub.isVideoBook!='YES' order by sub.download_date DESC;";

            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query);
            // After bsUpdateData, AllBookList is pointed at the same BookArrColl object, not a
            // copy, so a later change to one shows in the other.
            bsUpdateData(dt, "bsGetAllBooksDownloadDateSorting");
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;
            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;
            // Each account's subscript shows how many loaded books share its site_id, e.g. 3
            // matches give "(3)"; an account with no books gets "(0)".
            for (var i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {

                var publisher_books = BooksViewModel.instance.AllBookList.Where(x => x.site_id.Equals(BookShelfViewModel.Instance.Accounts[i].site_id));
                // The filtered sequence is copied into a collection here only to take its Count.
                ObservableCollection<BSBookModel> allpublisherbooks = new ObservableCollection<BSBookModel>(publisher_books);
                BookShelfViewModel.Instance.Accounts[i].subscript = "(" + allpublisherbooks.Count.ToString() + ")";
            }
            dt.Dispose();
        }
        
        //This Method Query used for GetAllBooks
        public void bsGetAllBooks(string sortQuery)
        {
            Console.WriteLine("bsGetAllBooks");

            // Both null and empty sort text fall back to ordering by title.
            if (sortQuery == "" || sortQuery == null)
            {
                sortQuery = "b.title";
            }

            // For these two brandings, any sort chosen by the caller is replaced by the stored
            // Bookindex order.
            if (OfflineModel.Instance.publisher_branding == Resources.Ixbetor_eBooks || OfflineModel.Instance.publisher_branding == Resources.Ixbetor_India_ebooks)
            {
                sortQuery = " sub.Bookindex ASC";
            }
            DataTable dt;
            // The total counts every matching row rather than one page, so the view can work out
            // how many pages exist. Expired rows are left out of the count, as they are of the list.
            String queryCount = @"SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE sm.site_id=u.site_id  AND sm.site_id = sub.site_id AND sm.site_id = b.site_id AND u.user_id = sub.user_id AND u.user_id = sm.user_id AND b.dams_id = sub.dams_id AND sub.isVideoBook='NO' AND sub.download_status NOT LIKE 'expired' order by " + sortQuery + ";";

            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(queryCount);
            // The count is written only when the query returns a row; otherwise AllBooksCount
            // keeps its previous value.
            if (dt.Rows.Count > 0)
                BooksViewModel.Instance.AllBooksCount = Convert.ToInt32(dt.Rows[0][0]);

            //SORTING THE EBOOKS WITH CUSTOM SORTING OPTION
            String query = @"SELECT T.* FROM (SELECT DISTINCT ROW_NUMBER() OVER(ORDER BY " + sortQuery + @") AS Rowvalue, ifnull( b.dams_id,'0')dams_id, ifnull( b.site_id,'0')site_id, ifnull(b.product_id,'0')product_id, 
ifnull(b.title,'')title,ifnull(b.subtitle,'')subtitle, ifnull(b.small_desc,'')small_desc,ifnull(b.main_desc,'')main_desc,
ifnull(b.published_date,'0')published_date, ifnull(b.edition,'')edition, ifnull(b.ISBN10,'')ISBN10,ifnull(b.ISBN13,'0')ISBN13,
ifnull(sub.no_of_pages,0)no_of_pages,
ifnull(sub.filesize,'0')filesize,
ifnull(b.bookimage,'')bookimage, ifnull(b.author_name,'')author_name,
ifnull(b.By,'')By, ifnull(b.updated_date,'0')updated_date, ifnull(b.site_rating_summary,'')site_rating_summary,
ifnull(b.encryption_version,'')encryption_version,ifnull(sub.filesize,'0')filesize,ifnull(b.tocpath,'')tocpath,ifnull(b.md5_value,'')md5_value,
ifnull(b.preentitlementfileURL, '')preentitlementfileURL,
ifnull(sub.bookthumbnailimage,'')bookthumbnailimage,
ifnull( sub.download_date,0)download_date, ifnull( sub.download_percent,0)download_percent,
ifnull( sub.download_status,'')download_status, ifnull( sub.download_site_status,'')download_site_status, ifnull( sub.lastread_date,0)lastread_date,
ifnull( sub.fileformat,'')fileformat, ifnull( sub.isVideoBook,'NO')isVideoBook,
sub.lastread_page,ifnull( sub.read_count,  0 )read_count, ifnull(sub.subscription_start_date,0), sub.insightsSite_id, sub.insightTenant_id,
sub.subscription_end_date, sub.insightsSite_id, sub.insightTenant_id, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, sub.Bookindex,
u.apikey, u.institutionName, u.entitlementEndPoint, u.portalSecEndPoint, u.deleteContent, u.deleteUserPersonalization, u.siteCode, u.username,
sm.sessionid, sm.publishername, sm.site_url,b.CP, u.token, u.refreshToken FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u,
ioffline_sites_master as sm WHERE sm.site_id=u.site_id  AND sm.site_id = sub.site_id AND sm.site_id = b.site_id AND u.user_id = sub.user_id AND u.user_id = sm.user_id AND b.dams_id = sub.dams_id AND sub.isVideoBook='NO' AND sub.download_status !='expired'
order by " + sortQuery + @")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + @" order by rowvalue;";

            // The query above uses ifnull defaults so bsUpdateData sees empty text or 0 rather
            // than DBNull for missing values. Rows are numbered in the same sort order, and only
            // numbers above booksFrom up to booksTo are kept; e.g. booksFrom 20 and booksTo 40
            // return rows 21 to 40, which is 20 books, in rowvalue order.
            dt = new DataTable();
            Console.WriteLine(query.ToString());
            dt = DBManager.Instance.returnDataTable(query.ToString());
            bsUpdateData(dt, "bsGetAllBooks");
            // AllBookList now refers to the same collection as BookArrColl, as in the
            // download-date loader.
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;

            // When both flags are set, the loaded page is cleared so no books are shown, but
            // AllBooksCount still holds the count set above. Both names refer to one collection
            // after the assignment above, so the second Clear finds it already empty.
            if(OfflineModel.Instance.Elibrary && OfflineModel.Instance.IsInstCommonUser)
            {
                BooksViewModel.instance.AllBookList.Clear();
                BooksViewModel.Instance.BookArrColl.Clear();
            }
            dt.Dispose();
         }

        /// <summary>
        /// Unlike bsGetAllBooks, no default sort is applied here, so the caller must pass a
        /// non-empty sort expression; an empty one leaves "order by" with nothing after it and the
        /// SQL fails.
        /// </summary>
        public void bsGetAllDownloadedBooks(string sortQuery)
        {
            Console.WriteLine("bsGetAllDownloadedBooks");
            DataTable dt;

            // Counts books whose status is DOWNLOAD_COMPLETE, DOWNLOADING or PAUSED, the same
            // filter the paged query below uses, so the count matches the full list the pages come
            // from.
            String queryCount = @"SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND (sub.download_status='" + BookDownloadStatus.DOWNLOAD_COMPLETE.Value + "' or sub.download_status='" + BookDownloadStatus.DOWNLOADING.Value + "' or sub.download_status='" + BookDownloadStatus.PAUSED.Value + "') order by " + sortQuery + ";";
            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(queryCount);
            // COUNT(*) always yields exactly one row, so Rows[0] exists whenever the query runs.
            BooksViewModel.Instance.AllBooksCount = Convert.ToInt32(dt.Rows[0][0]);

            //SORTING THE DOWNLOADED EBOOKS WITH CUSTOM SORTING OPTION
            String query = @"SELECT T.* FROM (SELECT DISTINCT  ROW_NUMBER() OVER(ORDER BY " + sortQuery + @") AS Rowvalue, b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, 
b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date,ifnull( sub.read_count,  '0' )read_count, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, 
sub.subscription_start_date, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, sm.publishername,
sm.site_url 
FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u,
ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = sm.site_id AND (sub.download_status='" + BookDownloadStatus.DOWNLOAD_COMPLETE.Value + "' or sub.download_status='" + BookDownloadStatus.DOWNLOADING.Value + "' or sub.download_status='" + BookDownloadStatus.PAUSED.Value + "') order by " + sortQuery + @")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + @" order by rowvalue";
            
            // The paged query applies the same booksFrom and booksTo window as bsGetAllBooks, and
            // no ifnull defaults, so bsUpdateData can receive DBNull values here. AllBookList is
            // not reassigned in this method.
            dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);
            bsUpdateData(dt, "bsGetAllDownloadedBooks");
            dt.Dispose();
        }

        //This Method Query used for GetShelfBooks
        public void bsGetShelfBooks(string sortQuery)
        {
            // No count query runs here, so AllBooksCount keeps whatever value an earlier loader
            // left.
            Console.WriteLine("bsGetShelfBooks");

            //SORTING THE SHELF EBOOKS WITH CUSTOM SORTING OPTION
            String query = @"SELECT T.* FROM (SELECT DISTINCT  ROW_NUMBER() OVER(ORDER BY " + sortQuery + @") AS Rowvalue, b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10,
b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath, b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, 
sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date,ifnull( sub.read_count,  '0' )read_count,
sub.insightsSite_id, sub.insightTenant_id, 
sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, sm.publishername,sm.site_url 
FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm, 
addshelf_books as sh WHERE b.dams_id = sub.dams_id  AND sub.dams_id=sh.dams_id AND u.site_id = sub.site_id AND sub.site_id=sh.site_id AND u.user_id = sub.user_id AND u.site_id = sh.site_id AND b.site_id = sh.site_id AND
sub.site_id = sh.site_id AND sm.site_id = sh.site_id and sh.shelf_id='" + OfflineModel.Instance.currentShelfID + "' order by " + sortQuery + @")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + @" order by rowvalue";

            // The query above limits books to those joined through addshelf_books on dams_id and
            // site_id with shelf_id equal to OfflineModel.Instance.currentShelfID; the current
            // shelf must be set before this call. The page window is applied as in the other
            // loaders.
            DataTable dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);
            bsUpdateData(dt, "bsGetShelfBooks");
            dt.Dispose();
        }

        //This Method Query used for GetPublisher Books
        public void bsGetPublisherBooks(AccountModel obj, String sortQuery)
        {
            // obj.site_id is appended to the SQL without quotes, so it has to be numeric for these
            // queries to parse.
            Console.WriteLine("bsGetPublisherBooks");
            DataTable dt;
            // The same site_id filter is applied to every joined table, so only that publisher's
            // books for its users are counted.
            String queryCount = @"SELECT COUNT(*) FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = " + obj.site_id + " AND b.site_id =" + obj.site_id + " AND sub.site_id =" + obj.site_id + " AND sm.site_id =" + obj.site_id + " order by " + sortQuery;
            dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(queryCount);
            // As with the other counts, COUNT(*) returns a single row, so no row check is needed.
            BooksViewModel.Instance.AllBooksCount = Convert.ToInt32(dt.Rows[0][0]);
            //SORTING THE PUBLISHER EBOOKS WITH CUSTOM SORTING OPTION
            string query = @"SELECT T.* FROM (SELECT DISTINCT  ROW_NUMBER() OVER(ORDER BY " + sortQuery + @") AS Rowvalue, b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, 
b.ISBN13, sub.no_of_pages, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath, b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date,ifnull( sub.read_count,  '0' )read_count, 
sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page, sub.subscription_start_date, sub.insightsSite_id, sub.insightTenant_id, 
sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, 
sm.publishername,sm.site_url 
FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, 
ioffline_sites_master as sm WHERE b.dams_id = sub.dams_id AND u.site_id = sub.site_id AND u.user_id = sub.user_id AND u.site_id = " + obj.site_id + " AND b.site_id =" + obj.site_id + @" AND sub.site_id =" + obj.site_id + " AND sm.site_id =" + obj.site_id + @" order by " + sortQuery + @")T Where rowvalue>" + OfflineModel.Instance.booksFrom + " and rowvalue<=" + OfflineModel.Instance.booksTo + @" order by rowvalue";

            // The page query above repeats the count's filters and adds the booksFrom and booksTo
            // window.
            dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);
            bsUpdateData(dt, "bsGetPublisherBooks");
            dt.Dispose();
        }
        
        //This Method Query used for when user Downloaded Book
        public Int64 bsDownload_complete(string fileformat, string bk, string dams_id, string site_id, string user_id)
        {
            // The completion time comes from the local clock as formatted text passed to
            // convertDate. The same number is stored and returned, so the caller can keep its copy
            // in step with the row.
            Int64 download_durationms = DateConversion.Instance.convertDate(DateTime.Now.ToString());
            SQLiteCommand cmdIns = new SQLiteCommand();
            // The decryption key, the complete status, the timestamp and a percent of 100 are all
            // written in one statement, so the row never shows the complete status without its key
            // and date.
            cmdIns.CommandText = "UPDATE ioffline_site_user_book SET decryption_key = @bk, download_status='" + BookDownloadStatus.DOWNLOAD_COMPLETE.Value + "',download_date='" + download_durationms.ToString() + "',download_percent='100' WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id";
            cmdIns.Parameters.Add(new SQLiteParameter("@bk", bk));
            cmdIns.Parameters.Add(new SQLiteParameter("@dams_id", dams_id));
            cmdIns.Parameters.Add(new SQLiteParameter("@site_id", site_id));
            cmdIns.Parameters.Add(new SQLiteParameter("@user_id", user_id));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
            cmdIns.Dispose();
            return download_durationms;
        }

        //This Method Query used for ready to download book
        public void bsReadytoDownloadstatus(string dams_id, string site_id, string user_id)
        {
            // Only download_status changes here; download_date and download_percent keep their old
            // values.
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "UPDATE ioffline_site_user_book SET download_status='" + BookDownloadStatus.READY_TO_DOWNLOAD.Value + "' WHERE dams_id=@dams_id AND site_id=@site_id AND user_id=@user_id";
            cmdIns.Parameters.Add(new SQLiteParameter("@dams_id", dams_id));
            cmdIns.Parameters.Add(new SQLiteParameter("@site_id", site_id));
            cmdIns.Parameters.Add(new SQLiteParameter("@user_id", user_id));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
            cmdIns.Dispose();
        }

        //This Method Query used for update publisher logo
        public void bsDownloadPublisherLogoImageCompleted(string pubLogo, string site_id)
        {
            // The logo is stored per site, so every user of that site shares the same site_logo
            // value.
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "UPDATE ioffline_sites_master SET site_logo = @pubLogo WHERE site_id=@site_id";
            cmdIns.Parameters.Add(new SQLiteParameter("@pubLogo", pubLogo));
            cmdIns.Parameters.Add(new SQLiteParameter("@site_id", site_id));
            DBManager.Instance.ExecuteQueryCommand(cmdIns);
            cmdIns.Dispose();
        }

        //This Method Query used for epub_add_highlight
        public void epubAddHighlight(EpubHighlightModel item)
        {
            // The SQL lists 17 parameters; below, the branch adds @p14 and @p17 in different
            // orders, which works because SQLite binds them by name and not by position.
            AnnotationColorFormConversion formConvert = new AnnotationColorFormConversion();
            SQLiteCommand cmdIns = new SQLiteCommand();
            cmdIns.CommandText = "INSERT INTO ioffline_epub_highlight(userid,damsid,highlightText,opf_id,chapter_number,flag,highlight_value,highlight_color,privacy,type,note_text,site_id,createddate,serverhighlightid,highlightwordcount,selectionTitle,annotationId)VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17)";

            // The fields on item itself are replaced by the encoded text, so after this call item
            // holds the encoded values rather than the ones it came in with.
            item.highlightText = StringEncryption.Encode(item.highlightText);
            item.noteDescription = StringEncryption.Encode(item.noteDescription);

            cmdIns.Parameters.Add(new SQLiteParameter("@p1", item.userid));
            cmdIns.Parameters.Add(new SQLiteParameter("@p2", item.damsid));
            cmdIns.Parameters.Add(new SQLiteParameter("@p3", item.highlightText));
            // pageNum is stored in the opf_id column and is read back into opfid further down.
            cmdIns.Parameters.Add(new SQLiteParameter("@p4", item.pageNum));
            cmdIns.Parameters.Add(new SQLiteParameter("@p5", item.chapter_number));
            cmdIns.Parameters.Add(new SQLiteParameter("@p6", item.flag));
            cmdIns.Parameters.Add(new SQLiteParameter("@p7", item.highlightvalue));
            cmdIns.Parameters.Add(new SQLiteParameter("@p8", item.highlight_color));
            cmdIns.Parameters.Add(new SQLiteParameter("@p9", item.privacy));
            cmdIns.Parameters.Add(new SQLiteParameter("@p10", item.type));
            cmdIns.Parameters.Add(new SQLiteParameter("@p11", item.noteDescription));
            cmdIns.Parameters.Add(new SQLiteParameter("@p12", item.siteid));
            cmdIns.Parameters.Add(new SQLiteParameter("@p13", item.createddate));

            // In Scholar mode the server id is stored, and the annotationId is kept when given or
            // generated when null or empty; in other modes annotationId is empty and the server id
            // is "0".
            if (OfflineModel.Instance.Scholar)
            {
                cmdIns.Parameters.Add(new SQLiteParameter("@p14", item.serverSaveHighlightId));

                if (item.annotationId != "" && item.annotationId != null)
                    cmdIns.Parameters.Add(new SQLiteParameter("@p17", item.annotationId));
                else
                    cmdIns.Parameters.Add(new SQLiteParameter("@p17", formConvert.GenerateUniqueAnnotationId()));
            }
            else
            {
                cmdIns.Parameters.Add(new SQLiteParameter("@p17", ""));
                cmdIns.Parameters.Add(new SQLiteParameter("@p14", "0"));
            }

            cmdIns.Parameters.Add(new SQLiteParameter("@p15", item.highlightWordCount));
            cmdIns.Parameters.Add(new SQLiteParameter("@p16", item.selectionTitle));

            DBManager.Instance.ExecuteQueryCommand(cmdIns);
            cmdIns.Dispose();
            // The highlight list is refreshed only after the insert has run, and before the new
            // row is read back.
            epubGetHighlights();
            // The new row is found again by highlight_value, damsid, site_id and userid; site_id
            // is appended without quotes, so it is numeric here.
            String query1 = "SELECT * FROM ioffline_epub_highlight WHERE highlight_value='" + EscapeSqlText(item.highlightvalue) + "' AND damsid='" + EscapeSqlText(item.damsid) + "' AND site_id=" + item.siteid + " AND userid='" + EscapeSqlText(item.userid) + "';";
            DataTable dt = new DataTable();
            dt = DBManager.Instance.returnDataTable(query1);

            // Each matching row overwrites the same model, so with several matches the last one
            // wins; with none, a blank new model is published.
            EpubHighlightModel epumodel = new EpubHighlightModel();
            for (int j = 0; j < dt.Rows.Count; j++)
            {
                // highlightId is narrowed to a 16-bit value, so an id above 32767 makes
                // Convert.ToInt16 throw an OverflowException.
                epumodel.highlightId = Convert.ToInt16(dt.Rows[j]["highlightId"].ToString());
                
                // serverhighlightid is parsed from text, so a null stored value, which prints as
                // empty, makes this conversion throw.
                epumodel.serverSaveHighlightId = Convert.ToInt32(dt.Rows[j]["serverhighlightid"].ToString());
                epumodel.siteid = Convert.ToInt32(dt.Rows[j]["site_id"]);
                epumodel.highlightWordCount = Convert.ToInt32(dt.Rows[j]["highlightwordcount"]);

                epumodel.userid = dt.Rows[j]["userid"].ToString();
                epumodel.damsid = dt.Rows[j]["damsid"].ToString();
                epumodel.opfid = dt.Rows[j]["opf_id"].ToString();
                epumodel.chapter_number = Convert.ToInt64( dt.Rows[j]["chapter_number"].ToString());
                epumodel.flag = dt.Rows[j]["flag"].ToString();

                epumodel.type = dt.Rows[j]["type"].ToString();
                epumodel.acthighlight = dt.Rows[j]["act_highlight"].ToString();

                epumodel.selectionTitle = dt.Rows[j]["selectionTitle"].ToString();
                // highlightText and note_text come back in the encoded form written by the insert;
                // they are not decoded here.
                epumodel.highlightText = dt.Rows[j]["highlightText"].ToString();
                epumodel.highlightvalue = dt.Rows[j]["highlight_value"].ToString();

                epumodel.createddate = dt.Rows[j]["createddate"].ToString();
                epumodel.noteDescription = dt.Rows[j]["note_text"].ToString();
                String m = "";
                if (dt.Rows[j]["modifieddate"].ToString() != "")
                {
                    m = dt.Rows[j]["modifieddate"].ToString();
                }
                else
                {
                    m = "0";
                }
                String c = "";
                if (dt.Rows[j]["highlight_color"].ToString() != "")
                {
                    c = dt.Rows[j]["highlight_color"].ToString();
                }
                else
                {
                    c = "";
                }
                // An empty stored color stays an empty string on the model.
                epumodel.highlight_color = c;
            }
            dt.Dispose();
            cmdIns.Dispose();
            // The read-back model is published here so the view model receives the row ids
            // assigned by the database.
            SaveHighlightViewModel.Instance.SaveHighlightObj = epumodel;
        }
    }
    #endregion
}
