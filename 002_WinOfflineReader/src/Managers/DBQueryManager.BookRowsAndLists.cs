/*
 * Turns rows from the local SQLite book tables into BSBookModel items for the bookshelf, and reads
 * or writes per-user, per-book reader settings. bsGetAllBooksDownloadDateSorting runs the shelf
 * query and hands the table to bsUpdateData. bsUpdateData works out display status, opacity,
 * colour and expiry for each row, and writes newly expired rows back through
 * bsUpdateExpiryRemoveStatus. It then fills BooksViewModel's collections according to
 * OfflineModel.filterKey. bsUpdateStatus resets interrupted or queued download states, and the
 * small bs* getters and setters read or write single columns of ioffline_site_user_book keyed by
 * dams_id, site_id and user_id.
 */
namespace WinOfflineReader.Managers
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Data.SQLite;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using Newtonsoft.Json;
	using WinOfflineReader.Utils;
	using WinOfflineReader.Enum;
	using WinOfflineReader.Json;
	using WinOfflineReader.Commands;
	using WinOfflineReader.Model;
	using WinOfflineReader.ViewModel;

	public partial class DBQueryManager
    {
        /// <summary>
        /// Builds one BSBookModel per row of DT and publishes the result to BooksViewModel,
        /// replacing BookArrColl. Missing columns mostly fall back to empty strings or 0. The name
        /// argument is only written to the console. Each row also overwrites the shared token
        /// fields on OfflineModel, so those fields hold the values from the last row that has token
        /// columns.
        /// </summary>
        public void bsUpdateData(DataTable DT, string name)
        {
            Console.WriteLine("Row Count " + DT.Rows.Count.ToString());
            Console.WriteLine("***** Name :::: " + name);
            // The reference "now" is the Unix epoch in local time plus the seconds returned by
            // systemTimeGet. If that lands before today's midnight, today's midnight is used, so
            // the comparison time is never earlier than the start of the current day.
            DateTime selectedDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
            selectedDate = selectedDate.AddSeconds(Convert.ToDouble(systemTimeGet().ToString()));
            if (!(DateTime.Compare(selectedDate, DateTime.Today) < 0))
            {
                // Date is later than now
            }
            else
            {   // Date is less than today
                selectedDate = DateTime.Today;
            }
            ObservableCollection<WinOfflineReader.Model.BSBookModel> list = new ObservableCollection<WinOfflineReader.Model.BSBookModel>();
            ObservableCollection<WinOfflineReader.Model.BSBookModel> temp = new ObservableCollection<WinOfflineReader.Model.BSBookModel>();
            string title, dateStr, author_disp_type, author_name, expiry, ed, dams_id, bookimage,
                   bookthumbnailimage, user_id, download_status, site_url, expiry_status, readerStatus,
                   main_desc, filesize, fileformat, apprule, institution_id, isVideoBook, decryption_Key = "",
                   insightsSite_id, insightTenant_id, CPFilePath, apikey, deleteContent, portalSecEndPoint,
                   deleteUserPersonalization, entitlementEndPoint, institutionName,
                   preentitlementfileURL, siteCode = "";
            long expires_date, publishedtime, site_id, download_date, isbn10 = 0, isbn13 = 0, pages;
            int read_count;
            double download_precentage = 0, opacity = 1;
            bool cp = false;

            SolidColorBrush forecolor = Brushes.Gray;
            for (int i = 0; i < DT.Rows.Count; i++)
            {
                // Both dates restart at the epoch for each row and are then moved forward by that
                // row's seconds value, so nothing carries over from the previous row.
                DateTime selectedDateTemp = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);

                title = !DT.Columns.Contains("title") ? "" : DT.Rows[i]["title"].ToString();

                author_disp_type = AuthorDisplayTypes.Author.Value;

                // Multiple authors are stored joined by "::" and shown comma separated; for
                // example "A::B" becomes "A,B".
                author_name = !DT.Columns.Contains("author_name") ? "" : DT.Rows[i]["author_name"].ToString().Replace("::", ",");

                forecolor = Brushes.Gray;

                // An empty author_name falls back to the By column, and the display type switches
                // to By so the view can label the name differently.
                if (author_name == "")
                {
                    author_name = !DT.Columns.Contains("By") ? "" : DT.Rows[i]["By"].ToString();

                    author_disp_type = AuthorDisplayTypes.By.Value;
                }

                // subscription_end_date and published_date are seconds since the epoch. For
                // example, 86400 gives one day after the epoch. An empty published_date is treated
                // as 0, which shows the epoch date itself.
                expires_date = !DT.Columns.Contains("subscription_end_date") ? 0 : Convert.ToInt64(DT.Rows[i]["subscription_end_date"]);
                selectedDateTemp = selectedDateTemp.AddSeconds(expires_date);
                publishedtime = !(DT.Columns.Contains("published_date") && DT.Rows[i]["published_date"].ToString() != "") ? 0 : Convert.ToInt64(DT.Rows[i]["published_date"]);
                dt = dt.AddSeconds(publishedtime);
                dateStr = dt.ToString("dd MMM yyyy");

                if (DT.Columns.Contains("edition").ToString() == "")
                {
                    ed = "1";
                }
                else
                {
                    ed = DT.Rows[i]["edition"].ToString();
                }

                // ISBN values that do not parse as a long are skipped; isbn10 and isbn13 are
                // reset for each row, so such a row gets 0.
                isbn10 = 0;
                isbn13 = 0;
                bool result = checkNumeric(DT.Rows[i]["ISBN10"].ToString());

                if (DT.Rows[i]["ISBN10"].ToString() != "" && result == true)
                {
                    isbn10 = !DT.Columns.Contains("ISBN10") ? 0 : Convert.ToInt64(DT.Rows[i]["ISBN10"]);
                }

                bool resultn = checkNumeric(DT.Rows[i]["ISBN13"].ToString());

                if (DT.Rows[i]["ISBN13"].ToString() != "" && resultn == true)
                {
                    isbn13 = !DT.Columns.Contains("ISBN13") ? 0 : Convert.ToInt64(DT.Rows[i]["ISBN13"]);
                }

				// CP is true only when the column exists, is non-empty and converts to true; any
				// other present value gives false.
				try
				{
					if (DT.Columns.Contains("CP") && DT.Rows[i]["CP"] != null && DT.Rows[i]["CP"].ToString() != string.Empty && Convert.ToBoolean(DT.Rows[i]["CP"].ToString()))
						cp = true;
					else
						cp = false;
				}
				catch (Exception ex)
				{

				}


				// The Scholar mode shows the expiry as day-month-year digits, and other modes use
				// the year, short month and day form. The status text uses the year-first form in
				// both cases.
				expiry = selectedDateTemp.ToString("yyyy MMM dd");
                if (OfflineModel.Instance.Scholar)
                {
                    expiry = selectedDateTemp.ToString("dd-MM-yyyy");
                }
                expiry_status = Properties.Resources.Expires_on + selectedDateTemp.ToString("yyyy MMM dd");

                dams_id = !DT.Columns.Contains("dams_id") ? "" : DT.Rows[i]["dams_id"].ToString();

                bookimage = !DT.Columns.Contains("bookimage") ? "" : DT.Rows[i]["bookimage"].ToString();

                bookthumbnailimage = !DT.Columns.Contains("bookthumbnailimage") ? "" : DT.Rows[i]["bookthumbnailimage"].ToString();

                site_id = !DT.Columns.Contains("site_id") ? 0 : Convert.ToInt64(DT.Rows[i]["site_id"]);

                user_id = !DT.Columns.Contains("user_id") ? "" : DT.Rows[i]["user_id"].ToString();

                download_status = !DT.Columns.Contains("download_status") ? "" : DT.Rows[i]["download_status"].ToString();

                download_precentage = !DT.Columns.Contains("download_percent") ? 0 : Convert.ToDouble(DT.Rows[i]["download_percent"]);

                // The download percent is turned into an image opacity, so 50 gives 0.5. Every
                // status branch below overwrites this except EXPIRED and REMOVED, so only those
                // two keep percent/100.
                opacity = download_precentage / 100;

                institution_id = !DT.Columns.Contains("institution_id") ? "" : DT.Rows[i]["institution_id"].ToString();

                isVideoBook = !DT.Columns.Contains("isVideoBook") ? "" : DT.Rows[i]["isVideoBook"].ToString();

                string access_type = !DT.Columns.Contains("access_type") ? "" : DT.Rows[i]["access_type"].ToString();

                // Each stored download_status maps to a status caption, a readerStatus and an
                // opacity. Under the IPCReader branding, in-progress and ready books get an empty
                // readerStatus. Any unrecognised status is shown as READY_TO_DOWNLOAD.
                if (download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                    expiry_status = Properties.Resources.Expires_on + selectedDateTemp.ToString("yyyy MMM dd");
                    readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    opacity = 1;
				}
				else if (download_status == BookDownloadStatus.READY_TO_DOWNLOAD.Value)
                {
                    expiry_status = "";
					if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
						readerStatus = "";
					else
						readerStatus = BookDownloadStatus.DOWNLOADING.Value;
					opacity = 0.1;
                }
                else if (download_status == BookDownloadStatus.PAUSE.Value)
                {
                    expiry_status = Properties.Resources.Pause;
					if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
						readerStatus = "";
					else
						readerStatus = BookDownloadStatus.DOWNLOADING.Value;
					opacity = 0.4;
                }
                else if (download_status == BookDownloadStatus.DOWNLOADING.Value)
                {
                    expiry_status = Properties.Resources.Downloading;
					if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
						readerStatus = "";
					else
						readerStatus = BookDownloadStatus.DOWNLOADING.Value;
					opacity = 0.4;
                }
                else if (download_status == BookDownloadStatus.QUEUED.Value)
                {
                    
                        // A queued row with a non-empty, non-zero institution_id is shown as ready
                        // to download. Otherwise the caption reads QUEUED with no reader status.
                        // Both paths end with opacity 0.1.
                        if (institution_id != "" && institution_id != "0") //for legacy bs migration.
                        {
                            expiry_status = "";
                            download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                            readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                            opacity = 0.1;
                        }
                        else
                        {
                            expiry_status = BookDownloadStatus.QUEUED.Value;

                            readerStatus = "";
                        }
                    opacity = 0.1;
                }

                else if (download_status == BookDownloadStatus.EXPIRED.Value)
                {
                    forecolor = Brushes.Red;
                    expiry_status = Properties.Resources.Expired;
                    readerStatus = BookDownloadStatus.EXPIRED.Value;
                }
                else if (download_status == BookDownloadStatus.REMOVED.Value)
                {
                    forecolor = Brushes.Red;
                    expiry_status = Properties.Resources.Removed;
                    readerStatus = BookDownloadStatus.REMOVED.Value;
                }
                else
                {
                    expiry_status = "";

                    download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                    readerStatus = BookDownloadStatus.DOWNLOADING.Value;
                    opacity = 0.1;
                }

                apprule = !DT.Columns.Contains("applyrule") ? "" : DT.Rows[i]["applyrule"].ToString();

                fileformat = !DT.Columns.Contains("fileformat") ? "" : DT.Rows[i]["fileformat"].ToString();

                // read_count is converted from its string form, so a non-numeric value would throw
                // rather than default to 0.
                read_count = !DT.Columns.Contains("read_count") ? 0 : Convert.ToInt32(DT.Rows[i]["read_count"].ToString());

                // Numeric format codes are mapped to book type values: "7" becomes EPUB and "8"
                // becomes PDF. Any other value passes through unchanged.
                if (fileformat == "7")
                {
                    fileformat = BookType.EPUB.Value;
                }
                else if (fileformat == "8")
                {
                    fileformat = BookType.PDF.Value;
                }

                site_url = !DT.Columns.Contains("site_url") ? "" : DT.Rows[i]["site_url"].ToString();

                main_desc = !DT.Columns.Contains("main_desc") ? "" : DT.Rows[i]["main_desc"].ToString();

                filesize = !DT.Columns.Contains("filesize") ? "" : DT.Rows[i]["filesize"].ToString();

                // The page count is converted to a 16-bit integer, so values above 32767 would
                // overflow the conversion. A null or empty value gives 0.
                pages = DT.Columns.Contains("no_of_pages") && DT.Rows[i]["no_of_pages"] != null && DT.Rows[i]["no_of_pages"].ToString() != "" ? Convert.ToInt16(DT.Rows[i]["no_of_pages"]) : 0;

                download_date = !DT.Columns.Contains("download_date") ? 0 : Convert.ToInt64(DT.Rows[i]["download_date"]);


                // The token and refresh token are only replaced when the table has those columns.
                // ParsedToken is rebuilt from the current token on every row, and
                // currentInstitutionId falls back to "" when parsing yields null.
                OfflineModel.Instance.Token = !DT.Columns.Contains("token") ? OfflineModel.Instance.Token : DT.Rows[i]["token"].ToString();
                OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(Utils.UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

                OfflineModel.Instance.RefreshToken = !DT.Columns.Contains("Refreshtoken") ? OfflineModel.Instance.RefreshToken : DT.Rows[i]["Refreshtoken"].ToString();
                OfflineModel.Instance.currentInstitutionId = OfflineModel.Instance.ParsedToken != null ? OfflineModel.Instance.ParsedToken.InstitutionId : "";

                // With no usable cover URL ("" or "@"), the code looks for a cached cover in the
                // application folder under the user's Personal folder, named site-user-dams. For
                // example, site 5, user "u1" and dams "d9" give "5-u1-d9.jpg". If that file does
                // not exist, the bundled no-cover image is used.
                if (string.IsNullOrEmpty(bookimage) || bookimage == "" || bookimage == "@")
                {
                    bookimage = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "/images/" + site_id + "-" + user_id + "-" + dams_id + ".jpg";
                    if (!File.Exists(bookimage))
                    {
                        bookimage = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                    }
                }

                // The percent shown in the model is reset by state: ready or downloading rows get
                // 0.1 (opacity 0.1 too), completed rows get 1, and other states keep the raw
                // stored value.
                if (download_status == BookDownloadStatus.READY_TO_DOWNLOAD.Value || download_status == BookDownloadStatus.DOWNLOADING.Value)
                {
                    download_precentage = 0.1;
                    opacity = 0.1;
                }
                else if (download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                    download_precentage = 1;
                }

                // An expiry at or after the reference time stays gray. An earlier expiry turns red
                // and writes the new status to the database, unless the caption already equals the
                // EXPIRED or REMOVED value or the publisher name is the CYLATIX reader. In that
                // case expiry_status becomes the BookDownloadStatus value rather than a resource
                // caption.
                if (!(DateTime.Compare(selectedDateTemp, selectedDate) < 0))
                {


                    forecolor = Brushes.Gray;

                }
                else if (selectedDateTemp < selectedDate && expiry_status != BookDownloadStatus.EXPIRED.Value && expiry_status != BookDownloadStatus.REMOVED.Value && OfflineModel.Instance.pub_Name != Properties.Resources.CYLATIX_Reader)
                {
                    // Books with the CP flag become REMOVED on expiry rather than EXPIRED, except
                    // under the zalleNor reader name; the CYLATIX reader name skips this whole
                    // step.
                    if (cp && OfflineModel.Instance.pub_Name != Properties.Resources.zalleNor_Reader)
                    {
                        expiry_status = BookDownloadStatus.REMOVED.Value;
                    }
                    else
                    {
                        expiry_status = BookDownloadStatus.EXPIRED.Value;
                    }
                    forecolor = Brushes.Red;
                    // Update the database according to the icon status
                    bsUpdateExpiryRemoveStatus(expiry_status, site_id.ToString(), dams_id.ToString(), user_id);
                }

                CPFilePath = !DT.Columns.Contains("CPFilePath") ? "" : DT.Rows[i]["CPFilePath"].ToString();

                decryption_Key = !DT.Columns.Contains("decryption_key") ? "" : DT.Rows[i]["decryption_key"].ToString();

                apikey = !DT.Columns.Contains("apikey") ? "" : DT.Rows[i]["apikey"].ToString();

                deleteContent = !DT.Columns.Contains("deleteContent") ? "" : DT.Rows[i]["deleteContent"].ToString();

                deleteUserPersonalization = !DT.Columns.Contains("deleteUserPersonalization") ? "" : DT.Rows[i]["deleteUserPersonalization"].ToString();

                entitlementEndPoint = !DT.Columns.Contains("entitlementEndPoint") ? "" : DT.Rows[i]["entitlementEndPoint"].ToString();

                institutionName = !DT.Columns.Contains("institutionName") ? "" : DT.Rows[i]["institutionName"].ToString();

                preentitlementfileURL = !DT.Columns.Contains("preentitlementfileURL") ? "" : DT.Rows[i]["preentitlementfileURL"].ToString();

                portalSecEndPoint = !DT.Columns.Contains("portalSecEndPoint") ? "" : DT.Rows[i]["portalSecEndPoint"].ToString();

                siteCode = !DT.Columns.Contains("siteCode") ? "" : DT.Rows[i]["siteCode"].ToString();

                insightsSite_id = !DT.Columns.Contains("insightsSite_id") ? "" : DT.Rows[i]["insightsSite_id"].ToString();

                insightTenant_id = !DT.Columns.Contains("insightTenant_id") ? "" : DT.Rows[i]["insightTenant_id"].ToString();


                // expiry_date keeps the raw seconds value, while expiry and status carry the
                // formatted strings worked out above.
                list.Add(new WinOfflineReader.Model.BSBookModel { cp = cp, title = title, read_count = read_count, author_name = author_name, expiry_date = expires_date, published_date_str = dateStr, expiry = expiry, edition = ed, ISBN13 = isbn13, ISBN10 = isbn10, dams_id = dams_id, bookimage = bookimage, site_id = site_id, user_id = user_id, download_status = download_status, fileformat = fileformat, site_url = site_url, download_percent = download_precentage, status = expiry_status, main_desc = main_desc, no_of_pages = Convert.ToInt16(pages.ToString()), filesize = filesize, image_opacity = opacity, applyrule = apprule, institution_id = institution_id, foreground = forecolor, readerStatus = readerStatus, author_disp_type = author_disp_type, imageUrl = bookthumbnailimage, download_date = download_date, decryption_key = decryption_Key, filepath = CPFilePath, isVideoBook = isVideoBook, apikey = apikey, deleteContent = deleteContent, deleteUserPersonalization = deleteUserPersonalization, entitlementEndPoint = entitlementEndPoint, institutionName = institutionName, preentitlementfileURL = preentitlementfileURL, portalSecEndPoint = portalSecEndPoint, siteCode = siteCode, insightsSiteId = insightsSite_id, insightTenantId = insightTenant_id, access_type = access_type });


            }

            // BookArrColl is emptied before filtering. When the filter matches no books, it is
            // left empty rather than keeping the previous shelf.
            BooksViewModel.Instance.BookArrColl.Clear();

            // FilterBookArrColl keeps the full unfiltered list, and the filter branches below read
            // from it.
            BooksViewModel.Instance.FilterBookArrColl = list;

            var filteredlist = new List<WinOfflineReader.Model.BSBookModel>();
            // The "All" filter keeps every book, "RESTRICTED_ACCESS" keeps books whose access_type
            // is anything other than "OPEN_ACCESS", and "OPEN_ACCESS" keeps only those. Any other
            // filterKey leaves BookArrColl empty.
            if (OfflineModel.Instance.filterKey == "All")
            {

                filteredlist = ((ObservableCollection<WinOfflineReader.Model.BSBookModel>)BooksViewModel.instance.FilterBookArrColl).Where(b => b.access_type != "OPEN_ACCESS" || b.access_type == "OPEN_ACCESS").ToList<WinOfflineReader.Model.BSBookModel>();


                temp = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(filteredlist);

                // Skip(0).Take(count) over the whole list copies every filtered book into a new
                // collection assigned to BookArrColl.
                if (filteredlist.Count > 0)
                {
                    var books = temp.Skip(0).Take(filteredlist.Count);

                    var b = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(books);
                    BooksViewModel.instance.BookArrColl = b;
                }

            }
            else if (OfflineModel.Instance.filterKey == "RESTRICTED_ACCESS")
            {
                filteredlist = ((ObservableCollection<WinOfflineReader.Model.BSBookModel>)BooksViewModel.instance.FilterBookArrColl).Where(b => b.access_type != "OPEN_ACCESS").ToList<WinOfflineReader.Model.BSBookModel>();


                temp = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(filteredlist);

                if (filteredlist.Count > 0)
                {
                    var books = temp.Skip(0).Take(filteredlist.Count);

                    var b = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(books);
                    BooksViewModel.instance.BookArrColl = b;
                }
            }
            else if (OfflineModel.Instance.filterKey == "OPEN_ACCESS")
            {
                filteredlist = ((ObservableCollection<WinOfflineReader.Model.BSBookModel>)BooksViewModel.instance.FilterBookArrColl).Where(b => b.access_type == "OPEN_ACCESS").ToList<WinOfflineReader.Model.BSBookModel>();


                temp = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(filteredlist);

                if (filteredlist.Count > 0)
                {
                    var books = temp.Skip(0).Take(filteredlist.Count);

                    var b = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(books);
                    BooksViewModel.instance.BookArrColl = b;
                }
            }
        }

        /// <summary>
        /// A value is numeric only if it parses as a long, so "" and values with spaces or dashes
        /// count as non-numeric.
        /// </summary>
        bool checkNumeric(string val)
        {
            long result;
            return (long.TryParse(val, out result));
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal; for example "a'b"
        /// becomes "a''b". Null becomes "".
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns a two-item list: the last-read page first and the last-read chapter second. Both
        /// are 0 when there is no matching row or the page cannot be converted.
        /// </summary>
        public List<int> bsGetLastRead(string siteid, string damsid, string userid)
        {
            string query = "SELECT lastread_page,lastread_chapter from ioffline_site_user_book WHERE dams_id = '" + escapeSqlValue(damsid) + "' AND site_id = '" + escapeSqlValue(siteid) + "' AND user_id = '" + escapeSqlValue(userid) + "'";
            DataTable dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);
            int page = 0;
            int visited_chapterid = 0;

            if (dt != null && dt.Rows.Count > 0)
            {
                try
                {
                    // If the page conversion throws, the catch also skips the chapter read, so the
                    // chapter stays 0 even when it is valid.
                    page = Convert.ToInt32(dt.Rows[0]["lastread_page"].ToString());

                    if (!string.IsNullOrEmpty(dt.Rows[0]["lastread_chapter"].ToString()))
                    {

                        visited_chapterid = Convert.ToInt32(dt.Rows[0]["lastread_chapter"].ToString());
                    }
                }
                catch
                {

                }
            }
            // The list order (page, then chapter) is the contract callers index by.
            List<int> ints = new List<int>();
            ints.Add(page);
            ints.Add(visited_chapterid);

            if (dt != null)
            {
                dt.Dispose();
            }
            return ints;

        }


        /// <summary>
        /// Returns the stored PageMode of the first matching row, or "" when no row matches or the
        /// query returns null.
        /// </summary>
        public string bsGetReaderMode(string siteid, string damsid, string userid)
        {
            string query = "SELECT PageMode from ioffline_site_user_book WHERE dams_id = '" + escapeSqlValue(damsid) + "' AND site_id = '" + escapeSqlValue(siteid) + "' AND user_id = '" + escapeSqlValue(userid) + "'";
            DataTable dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);


            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["PageMode"].ToString();
            else return "";

        }

        /// <summary>
        /// Returns the stored BrightnessLevel as text, or "" when no row matches. The caller does
        /// any numeric conversion.
        /// </summary>
        public string bsGetEpubBrightnessLevel(string siteid, string damsid, string userid)
        {
            string query = "SELECT BrightnessLevel from ioffline_site_user_book WHERE dams_id = '" + escapeSqlValue(damsid) + "' AND site_id = '" + escapeSqlValue(siteid) + "' AND user_id = '" + escapeSqlValue(userid) + "'";
            DataTable dt = new DataTable();

            dt = DBManager.Instance.returnDataTable(query);


            if (dt != null && dt.Rows.Count > 0)
                return dt.Rows[0]["BrightnessLevel"].ToString();
            else return "";

        }

        /// <summary>
        /// Uses bound parameters instead of escaped literals. A null argument is sent as "", which
        /// only matches rows whose key column is empty.
        /// </summary>
        public void bsUpdateEpubBrightness(string siteid, string damsid, string userid, string brightness)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "update ioffline_site_user_book set BrightnessLevel=@brightness WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmd.Parameters.AddWithValue("@brightness", brightness ?? "");
            cmd.Parameters.AddWithValue("@damsid", damsid ?? "");
            cmd.Parameters.AddWithValue("@siteid", siteid ?? "");
            cmd.Parameters.AddWithValue("@userid", userid ?? "");

            DBManager.Instance.ExecuteQueryCommand(cmd);

        }

        /// <summary>
        /// Stores the reading mode that bsGetReaderMode returns, under the same three-part key.
        /// </summary>
        public void bsUpdateEpubMode(string siteid, string damsid, string userid, string mode)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "update ioffline_site_user_book set PageMode=@mode WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmd.Parameters.AddWithValue("@mode", mode ?? "");
            cmd.Parameters.AddWithValue("@damsid", damsid ?? "");
            cmd.Parameters.AddWithValue("@siteid", siteid ?? "");
            cmd.Parameters.AddWithValue("@userid", userid ?? "");

            DBManager.Instance.ExecuteQueryCommand(cmd);

        }

        /// <summary>
        /// Writes any status string into download_status for one book. bsUpdateData calls it with
        /// EXPIRED or REMOVED, and bsUpdateStatus calls it with DOWNLOAD_COMPLETE or
        /// READY_TO_DOWNLOAD.
        /// </summary>
        public void bsUpdateExpiryRemoveStatus(string status, string siteid, string damsid, string userid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "update ioffline_site_user_book set download_status=@status WHERE dams_id = @damsid AND site_id = @siteid AND user_id = @userid";
            cmd.Parameters.AddWithValue("@status", status ?? "");
            cmd.Parameters.AddWithValue("@damsid", damsid ?? "");
            cmd.Parameters.AddWithValue("@siteid", siteid ?? "");
            cmd.Parameters.AddWithValue("@userid", userid ?? "");

            DBManager.Instance.ExecuteQueryCommand(cmd);

        }

        /// <summary>
        /// Restores book states, for example at start-up. Books returned by bsGetExpiredBooks whose
        /// end date is later than clockRecentTime are set back to complete or ready depending on
        /// whether BookExpiryHandledCommand finds the book present. Then every DOWNLOADING row
        /// becomes PAUSE, and every RETRY or QUEUED row becomes READY_TO_DOWNLOAD, with
        /// download_date and download_percent zeroed.
        /// </summary>
        public void bsUpdateStatus()
        {
            SQLiteCommand cmd = new SQLiteCommand();

            DataTable expiredBooks = bsGetExpiredBooks();

            var count = expiredBooks.Rows.Count;
            long expires_date = 0;

            for (int i = 0; i < count; i++)
            {
                expires_date = Convert.ToInt64(expiredBooks.Rows[i]["subscription_end_date"].ToString());
                // Only rows whose subscription_end_date is greater than clockRecentTime are
                // restored. Rows still past their end date keep their stored status.
                if (expires_date > OfflineModel.Instance.clockRecentTime)
                {
                    string site_id = expiredBooks.Rows[i]["site_id"].ToString();
                    string damsId = expiredBooks.Rows[i]["dams_id"].ToString();
                    string userId = expiredBooks.Rows[i]["user_id"].ToString();

                    // The command is run before reading BookExist, which decides between
                    // DOWNLOAD_COMPLETE and READY_TO_DOWNLOAD.
                    BookExpiryHandledCommand bookExpiryHandledCommand = new BookExpiryHandledCommand(damsId, Convert.ToInt64(site_id), userId);
                    bookExpiryHandledCommand.execute();
                    string status;
                    if (bookExpiryHandledCommand.BookExist)
                        status = WinOfflineReader.Enum.BookDownloadStatus.DOWNLOAD_COMPLETE.Value;
                    else
                        status = WinOfflineReader.Enum.BookDownloadStatus.READY_TO_DOWNLOAD.Value;

                    bsUpdateExpiryRemoveStatus(status, site_id, damsId, userId);
                }
            }

            // The same command object is reused for both bulk updates, and the status values are
            // built into the SQL text from BookDownloadStatus values.
            cmd.CommandText = "update ioffline_site_user_book set download_date=0, download_percent=0, download_status='" + WinOfflineReader.Enum.BookDownloadStatus.PAUSE.Value + "' WHERE download_status ='" + WinOfflineReader.Enum.BookDownloadStatus.DOWNLOADING.Value + "';";

            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.CommandText = "update ioffline_site_user_book set download_date=0, download_percent=0, download_status='" + WinOfflineReader.Enum.BookDownloadStatus.READY_TO_DOWNLOAD.Value + "' WHERE  download_status ='" + WinOfflineReader.Enum.BookDownloadStatus.RETRY.Value + "' or download_status ='" + WinOfflineReader.Enum.BookDownloadStatus.QUEUED.Value + "';";
            DBManager.Instance.ExecuteQueryCommand(cmd);

        }


        /// <summary>
        /// Loads every non-video book across all accounts, newest download first, then builds the
        /// shelf and per-account counts. It must run bsUpdateData before reading BookArrColl,
        /// because that call is what fills it.
        /// </summary>
        public void bsGetAllBooksDownloadDateSorting()
        {
            Console.WriteLine("bsGetAllBooksDownloadDateSorting");
            // Joins books, user-book rows, users and sites on site_id, user_id and dams_id, and
            // excludes rows where isVideoBook is 'YES'. DISTINCT removes duplicate joined rows,
            // and read_count defaults to '0' when null.
            var query = "SELECT DISTINCT b.dams_id, b.site_id, b.product_id, b.title, b.subtitle, b.small_desc, b.main_desc, b.published_date, b.edition, b.ISBN10, b.ISBN13, sub.no_of_pages,sub.filesize, b.bookimage, b.author_name, b.By, b.updated_date, b.site_rating_summary, b.encryption_version, sub.filesize, b.tocpath,b.md5_value, b.CP, sub.bookthumbnailimage, sub.download_date, sub.download_percent, sub.download_status, sub.download_site_status, sub.lastread_date, sub.fileformat, sub.isVideoBook,sub.lastread_page,ifnull( sub.read_count,  '0' )read_count, sub.insightsSite_id, sub.insightTenant_id, sub.subscription_start_date, sub.subscription_end_date, sub.expiry_date, sub.user_id, sub.institution_id, sub.applyrule, sub.decryption_key, sub.CPFilePath, u.username, sm.publishername, sm.site_url FROM ioffline_book as b, ioffline_site_user_book as sub, ioffline_user as u, ioffline_sites_master as sm WHERE sm.site_id=u.site_id  AND sm.site_id = sub.site_id AND sm.site_id = b.site_id AND u.user_id = sub.user_id AND u.user_id = sm.user_id AND b.dams_id = sub.dams_id AND sub.isVideoBook!='YES' order by sub.download_date DESC;";


            DataTable dataTable = new DataTable();
            dataTable = DBManager.Instance.returnDataTable(query);
            bsUpdateData(dataTable, "bsGetAllBooksDownloadDateSorting");
            // Make global copy of all books here
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;

            // Accounts total books count updating with default account
            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;
            // Each account's subscript shows how many loaded books share its site_id; for example,
            // three matching books give "(3)". The count comes from AllBookList, which is the
            // collection that bsUpdateData left in BookArrColl after filtering.
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                var b = BooksViewModel.instance.AllBookList.Where(book => book.site_id.Equals(BookShelfViewModel.Instance.Accounts[i].site_id));
                var x = new ObservableCollection<WinOfflineReader.Model.BSBookModel>(b);
                BookShelfViewModel.Instance.Accounts[i].subscript = "(" + x.Count + ")";
            }



            // The DataTable is disposed only after bsUpdateData has copied every value into the
            // models.
            dataTable.Dispose();
        }
    }
}
