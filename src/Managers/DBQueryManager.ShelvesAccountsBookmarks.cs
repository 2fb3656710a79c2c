/*
 * Stores and reads the local SQLite data behind shelves, reader accounts and EPUB bookmarks, and
 * pushes the results into view-model singletons. Shelf duplication takes two calls:
 * bsDuplicateShelf creates the copy and links it to its source, and bsBookMapping copies book rows
 * from one shelf id to another. Adding an account starts in accAddUserAccounts, which inserts or
 * updates the site row and may queue a background sync. It then runs accValidateUserTable, which
 * ends in accInsertUserTable or accQueryUserTable. Either way the account lists in
 * BookShelfViewModel are rebuilt. Bookmark methods keep rows that have a server id and only change
 * their dataStatus, while the reader's list leaves out rows marked DELETE.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;

using System.Data.SQLite;


using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Windows.Controls.Primitives;

using System.Collections.Concurrent;
using System.Windows.Threading;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows;
using System.Windows.Interop;


using System.Windows.Forms;

using WinOfflineReader.ViewModel;
using Button = System.Windows.Controls.Button;
using Grid = System.Windows.Controls.Grid;
using Image = System.Windows.Controls.Image;
using TextBox = System.Windows.Controls.TextBox;
using ListView = System.Windows.Controls.ListView;
namespace WinOfflineReader.Managers
{
    public partial class DBQueryManager
    {
        /// <summary>
        /// Counts addShelf rows whose title equals shelfName exactly. Single quotes are doubled so
        /// the name stays inside the SQL literal, so O'Brien is sent as O''Brien. A null name makes
        /// the concatenation compare against an empty title. A COUNT query without GROUP BY returns
        /// one row, so the row check only guards the read, and 0 is returned when nothing comes
        /// back.
        /// </summary>
        public int bsDuplicateCount(string shelfName)
        {
            string string_query_site = "select count(shelf_id) as dup_count from addShelf where shelf_title='" + shelfName?.Replace("'", "''") + "'";
            DataTable dtable_site = new DataTable();
            dtable_site = DBManager.Instance.returnDataTable(string_query_site);
            int dup_count = 0;
            if (dtable_site.Rows.Count > 0)
            {
                dup_count = Convert.ToInt32(dtable_site.Rows[0]["dup_count"]);
            }
            dtable_site.Dispose();

            return dup_count;
        }

        /// <summary>
        /// Creates a copy of a shelf and returns the new shelf's id. The new addShelf row takes the
        /// item's title and site id. Its id is then read back as the largest shelf_id, and 0 is
        /// kept if no row is returned. Finally a duplicateShelf row pairs the two shelves:
        /// dup_shelf_id holds the new id and shelf_id holds the source item's AddShelfId. For
        /// example, copying shelf 4 into a new row 9 writes (dup_shelf_id=9, shelf_id=4) and
        /// returns 9. Books are not copied here.
        /// </summary>
        public int bsDuplicateShelf(AddShlefModel item)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();

            cmd_site.CommandText = "INSERT INTO addshelf(shelf_title,shelf_siteid) VALUES(@p1,@p2)";
            cmd_site.Parameters.Add(new SQLiteParameter("@p1", item.AddShelfTitle));
            cmd_site.Parameters.Add(new SQLiteParameter("@p2", item.AddShelfSiteID));
            DBManager.Instance.ExecuteQueryCommand(cmd_site);

            string string_query_max_id = "select max(shelf_id) as shelf_id from addShelf";
            DataTable dtable_site = new DataTable();
            dtable_site = DBManager.Instance.returnDataTable(string_query_max_id);
            int shelf_id = 0;
            if (dtable_site.Rows.Count > 0)
            {
                shelf_id = Convert.ToInt32(dtable_site.Rows[0]["shelf_id"]);
            }
            dtable_site.Dispose();

            // The same command object runs the second insert, so it is disposed only after both
            // statements have executed.
            cmd_site.CommandText = "INSERT INTO duplicateShelf(dup_shelf_id,shelf_id) VALUES(@p1,@p2)";
            cmd_site.Parameters.Add(new SQLiteParameter("@p1", shelf_id));
            cmd_site.Parameters.Add(new SQLiteParameter("@p2", item.AddShelfId));
            DBManager.Instance.ExecuteQueryCommand(cmd_site);
            cmd_site.Dispose();
         return shelf_id;
         
        }

        /// <summary>
        /// Copies every book row of shelf_id onto dup_shelf_id, keeping each row's dams_id, site_id
        /// and user_id as strings. A source shelf with three books gives three new addshelf_books
        /// rows under the target id. A source shelf with no books inserts nothing. The argument
        /// order is source first, target second.
        /// </summary>
        public void bsBookMapping(int shelf_id, int dup_shelf_id)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();
            // shelf_id is an int, so it is written straight into the quoted literal rather than
            // bound as a parameter.
            string string_query_site = "SELECT dams_id, site_id, user_id from addshelf_books where shelf_id='" + shelf_id + "';";
            DataTable dtable_site = new DataTable();
            dtable_site = DBManager.Instance.returnDataTable(string_query_site);

            for (int i = 0; i < dtable_site.Rows.Count; i++)
            {
                cmd_site.CommandText = "insert into addshelf_books(shelf_id,dams_id,site_id,user_id) values(@p1,@p2,@p3,@p4)";
                cmd_site.Parameters.Add(new SQLiteParameter("@p1", dup_shelf_id));
                cmd_site.Parameters.Add(new SQLiteParameter("@p2", dtable_site.Rows[i]["dams_id"].ToString()));
                cmd_site.Parameters.Add(new SQLiteParameter("@p3", dtable_site.Rows[i]["site_id"].ToString()));
                cmd_site.Parameters.Add(new SQLiteParameter("@p4", dtable_site.Rows[i]["user_id"].ToString()));
                DBManager.Instance.ExecuteQueryCommand(cmd_site);
            }
            dtable_site.Dispose();
            cmd_site.Dispose();
        }

        /// <summary>
        /// Adds a book to the item's shelf only when no row already has the same shelf_id, dams_id
        /// and site_id. user_id is not part of that check, so the same book is not added twice even
        /// when a different user id is passed. The lookup binds all three values as strings. The
        /// insert binds them as given.
        /// </summary>
        public void bsAddBook(AddShlefModel item, String dams_id, String site_id, String user_id)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();
            SQLiteCommand cmd_select = new SQLiteCommand();
            cmd_select.CommandText = "SELECT * FROM addshelf_books where shelf_id=@s1 and dams_id=@s2 and  site_id=@s3;";
            cmd_select.Parameters.Add(new SQLiteParameter("@s1", Convert.ToString(item.AddShelfId)));
            cmd_select.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(dams_id)));
            cmd_select.Parameters.Add(new SQLiteParameter("@s3", Convert.ToString(site_id)));

            DataTable dtableaddShelf = new DataTable();
            dtableaddShelf = fillDataTable(cmd_select);
            cmd_select.Dispose();
            if (dtableaddShelf.Rows.Count == 0)
            {
                cmd_site.CommandText = "INSERT INTO addshelf_books(shelf_id,dams_id,site_id,user_id) VALUES(@p1,@p2,@p3,@p4)";
                cmd_site.Parameters.Add(new SQLiteParameter("@p1", item.AddShelfId));
                cmd_site.Parameters.Add(new SQLiteParameter("@p2", dams_id));
                cmd_site.Parameters.Add(new SQLiteParameter("@p3", site_id));
                cmd_site.Parameters.Add(new SQLiteParameter("@p4", user_id));
                DBManager.Instance.ExecuteQueryCommand(cmd_site);
            }

            dtableaddShelf.Dispose();
            cmd_site.Dispose();
        }

        /// <summary>
        /// Registers a site account from a Hashtable keyed by site_id, publisherID, userId,
        /// siteUrl, siteLogoUrl, publisherName, last_sync_time, userType and CoverType, plus
        /// sessionid in Scholar mode. If no site row exists, one is inserted with status ACTIVE and
        /// a background sync is queued. If exactly one exists and either the stored type is
        /// INSTITUTIONAL or the incoming type is INSTITUTIONAL_USER, the row is updated. Any other
        /// existing row is left as it is. In every case the user table is then checked via
        /// accValidateUserTable.
        /// </summary>
        public void accAddUserAccounts(Hashtable data)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();

            SQLiteCommand cmd_select = new SQLiteCommand();
            cmd_select.CommandText = "SELECT site_id, usertype, publishername FROM ioffline_sites_master where site_id=@s1";
            cmd_select.Parameters.Add(new SQLiteParameter("@s1", data["site_id"]));

            DataTable dtable_site = new DataTable();
            dtable_site = fillDataTable(cmd_select);
            cmd_select.Dispose();
            if (dtable_site.Rows.Count == 0)
            {

                // logo_url and site_logo both take siteLogoUrl, last_auth_date and last_sync_date
                // both take last_sync_time, and server_sync_time starts at "0".
                cmd_site.CommandText = "INSERT INTO ioffline_sites_master(site_id,site_status,publisher_id,user_id,site_url,logo_url, site_logo, publishername,last_auth_date,last_sync_date,server_sync_time,usertype, coverType,sessionid) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14)";
                cmd_site.Parameters.Add(new SQLiteParameter("@p1", data["site_id"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p2", "ACTIVE"));
                cmd_site.Parameters.Add(new SQLiteParameter("@p3", data["publisherID"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p4", data["userId"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p5", data["siteUrl"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p6", data["siteLogoUrl"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p7", data["siteLogoUrl"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p8", data["publisherName"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p9", data["last_sync_time"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p10", data["last_sync_time"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p11", "0"));
                cmd_site.Parameters.Add(new SQLiteParameter("@p12", data["userType"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p13", data["CoverType"]));
                // sessionid is stored only in Scholar mode. Otherwise it is an empty string.
                if (OfflineModel.Instance.Scholar)
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p14", data["sessionid"]));
                }
                else
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p14", ""));
                }

                DBManager.Instance.ExecuteQueryCommand(cmd_site);

                // The sync settings are copied off the Hashtable before the work item is queued. A
                // missing siteUrl, userId or site_id key makes the indexer return null, so
                // ToString throws here on the calling thread. The site row is already written by
                // this point, so the sync runs after it exists.
                SyncCommand sync = new SyncCommand();
                sync.siteUrl = data["siteUrl"].ToString();
                sync.uid = data["userId"].ToString();
                sync.site_id = data["site_id"].ToString();
                // The userType test runs inside the work item, so institutional accounts still
                // queue an item, which then does nothing. Any exception from the sync is caught
                // and written to the console, because an unhandled exception on a thread-pool
                // thread would end the process.
                System.Threading.ThreadPool.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        if (data["userType"].ToString() != AccountType.INSTITUTIONAL.Value)
                        {
                            System.Threading.Thread.CurrentThread.Name = "SYNC " + sync.uid + " " + sync.site_id;
                            sync.execute();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Message :-138-: " + ex);
                    }
                });


            }
            else if (dtable_site.Rows.Count == 1 && (dtable_site.Rows[0]["usertype"].ToString() == AccountType.INSTITUTIONAL.Value || data["userType"].ToString() == AccountType.INSTITUTIONAL_USER.Value))
            {
                // The update reuses @u3 for both logo columns and @u5 for both date columns, and
                // resets server_sync_time to 0. site_status, publisher_id, coverType and sessionid
                // keep their stored values.
                cmd_site.CommandText = "UPDATE ioffline_sites_master set user_id=@u1, site_url=@u2, logo_url =@u3, site_logo =@u3, publishername =@u4, last_auth_date =@u5, last_sync_date =@u5, server_sync_time = 0, usertype =@u6 WHERE site_id=@u7";
                cmd_site.Parameters.Add(new SQLiteParameter("@u1", data["userId"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u2", data["siteUrl"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u3", data["siteLogoUrl"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u4", data["publisherName"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u5", data["last_sync_time"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u6", data["userType"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u7", data["site_id"]));

                DBManager.Instance.ExecuteQueryCommand(cmd_site);
            }

            cmd_site.Dispose();

            dtable_site.Dispose();

            // Runs in every branch, including the one where the site row was neither inserted nor
            // updated.
            accValidateUserTable(data);

        }

        /// <summary>
        /// Nothing happens when bsCPAccountExists returns null. Otherwise it looks up ioffline_user
        /// with a query chosen by userType. NORMAL matches site, type and user id.
        /// INSTITUTIONAL_USER also matches the institution id. INSTITUTIONAL matches site, type and
        /// institution id without the user id. With no matching row, accInsertUserTable runs, and
        /// it refreshes the lists itself. With a match, accQueryUserTable refreshes them directly.
        /// A missing institutionId key throws at the ToString call before any query runs.
        /// </summary>
        void accValidateUserTable(Hashtable data)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();
            string type = data["userType"].ToString();

            DataTable dtable_name = bsCPAccountExists(data["site_id"].ToString(), data["institutionId"].ToString());

            if (dtable_name == null)
            {

            }
            else
            {
                if (type == AccountType.NORMAL.Value)
                {
                    cmd_site.CommandText = "SELECT site_id, usertype, user_id FROM ioffline_user where site_id=@s1 AND usertype=@s2 AND user_id=@s3;";
                    cmd_site.Parameters.Add(new SQLiteParameter("@s1", data["site_id"]));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(data["userType"])));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s3", Convert.ToString(data["userId"])));
                }
                else if (type == AccountType.INSTITUTIONAL_USER.Value)
                {
                    cmd_site.CommandText = "SELECT site_id, usertype, user_id, institution_id FROM ioffline_user where site_id=@s1 AND usertype=@s2 AND user_id=@s3 AND institution_id=@s4;";
                    cmd_site.Parameters.Add(new SQLiteParameter("@s1", data["site_id"]));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(data["userType"])));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s3", Convert.ToString(data["userId"])));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s4", Convert.ToString(data["institutionId"])));
                }
                else if (type == AccountType.INSTITUTIONAL.Value)
                {
                    cmd_site.CommandText = "SELECT site_id, usertype, institution_id FROM ioffline_user where site_id=@s1 AND usertype=@s2 AND institution_id=@s3;";
                    cmd_site.Parameters.Add(new SQLiteParameter("@s1", data["site_id"]));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(data["userType"])));
                    cmd_site.Parameters.Add(new SQLiteParameter("@s3", data["institutionId"]));
                }

                // The command built above is filled through fillDataTable, which attaches the
                // connection to it.
                DataTable dtable = new DataTable();
                dtable = fillDataTable(cmd_site);

                if (dtable.Rows.Count == 0)
                    accInsertUserTable(data);
                else
                    accQueryUserTable();

                dtable.Dispose();
                cmd_site.Dispose();
            }
            
        }

       

        /// <summary>
        /// Shared read helper. It puts DBManager's open connection on the given command, then fills
        /// a new DataTable through an adapter. The adapter is disposed here, but the command stays
        /// with the caller, who disposes it after the call.
        /// </summary>
        private DataTable fillDataTable(SQLiteCommand cmd)
        {
            cmd.Connection = DBManager.Instance.Openconn();
            DataTable dtable = new DataTable();
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
            {
                adapter.Fill(dtable);
            }
            return dtable;
        }

        /// <summary>
        /// Inserts or updates the user's ioffline_user row. When publisher_branding equals the
        /// branding resource compared below, the lookup uses institution id and site. Otherwise it
        /// uses user id and site. After the write it calls accQueryUserTable, so the account lists
        /// show the change.
        /// </summary>
        void accInsertUserTable(Hashtable data)
        {
            SQLiteCommand cmd_site = new SQLiteCommand();
            cmd_site.Connection = DBManager.Instance.Openconn();

            if (OfflineModel.Instance.publisher_branding == Resources.CYLATIX_Reader)
            {
                cmd_site.CommandText = "SELECT *  FROM ioffline_user WHERE institution_id=@s1 AND site_id=@s2";
                cmd_site.Parameters.Add(new SQLiteParameter("@s1", Convert.ToString(data["institutionId"])));
            }
            else
            {
                cmd_site.CommandText = "SELECT *  FROM ioffline_user WHERE user_id=@s1 AND site_id=@s2";
                cmd_site.Parameters.Add(new SQLiteParameter("@s1", Convert.ToString(data["userId"])));
            }
            cmd_site.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(data["site_id"])));

            SQLiteDataAdapter lsitesmaster = new SQLiteDataAdapter();
            lsitesmaster.SelectCommand = cmd_site;

            DataTable dtable = new DataTable();
            lsitesmaster.Fill(dtable);
            // Removes the lookup parameters so the same command can carry only the update or
            // insert parameters.
            cmd_site.Parameters.Clear();

            // When a row exists, it is updated in place, keyed on the site and on the same
            // institution or user id that found the row.
            if (dtable.Rows.Count > 0)
            {
                // @u6 is bound in both modes, but only the institution-keyed form of the statement
                // refers to it. In the user-keyed form the row is matched on @u1, the same user id
                // being written.
                cmd_site.CommandText = "UPDATE ioffline_user set user_id=@u1, usertype =@u2, username =@u3, last_sync_date =@u4 WHERE site_id=@u5 AND " + (OfflineModel.Instance.publisher_branding == Resources.CYLATIX_Reader ? "institution_id=@u6;" : "user_id=@u1;");
                cmd_site.Parameters.Add(new SQLiteParameter("@u1", Convert.ToString(data["userId"])));
                cmd_site.Parameters.Add(new SQLiteParameter("@u2", Convert.ToString(data["userType"])));
                cmd_site.Parameters.Add(new SQLiteParameter("@u3", Convert.ToString(data["username"])));
                cmd_site.Parameters.Add(new SQLiteParameter("@u4", data["last_sync_time"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u5", data["site_id"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@u6", Convert.ToString(data["institutionId"])));
            }
            else
            {
                // Defaults for a new row: empty password, title "Mr", "Imp" for any missing first
                // or last name, "0" for lastreadpage and encryption_id, empty institutionName when
                // the key is absent. Tokens come from OfflineModel. Hashtable keys are
                // case-sensitive by default, so only the lowercase "institutionname" key is read
                // here, not "institutionId".
                cmd_site.CommandText = "INSERT INTO ioffline_user(user_id,site_id,institution_id,usertype,username,password,title,firstname,lastname,lastreadpage,encryption_id,token,refreshToken,institutionName) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14)";
                cmd_site.Parameters.Add(new SQLiteParameter("@p1", data["userId"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p2", data["site_id"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p3", data["institutionId"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p4", data["userType"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p5", data["username"]));
                cmd_site.Parameters.Add(new SQLiteParameter("@p6", ""));
                cmd_site.Parameters.Add(new SQLiteParameter("@p7", "Mr"));
                if (data.ContainsKey("firstname"))
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p8", data["firstname"]));
                }
                else
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p8", "Imp"));
                }

                if (data.ContainsKey("lastname"))
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p9", data["lastname"]));
                }
                else
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p9", "Imp"));
                }

                cmd_site.Parameters.Add(new SQLiteParameter("@p10", "0"));
                cmd_site.Parameters.Add(new SQLiteParameter("@p11", "0"));
                cmd_site.Parameters.Add(new SQLiteParameter("@p12", OfflineModel.Instance.Token));
                cmd_site.Parameters.Add(new SQLiteParameter("@p13", OfflineModel.Instance.RefreshToken));
                if (data.ContainsKey("institutionname"))
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p14", data["institutionname"]));
                }
                else
                {
                    cmd_site.Parameters.Add(new SQLiteParameter("@p14", ""));
                }
            }

            // Executes whichever statement was prepared, then rebuilds the account lists.
            DBManager.Instance.ExecuteQueryCommand(cmd_site);
            accQueryUserTable();
            cmd_site.Dispose();

        }

        /// <summary>
        /// Rebuilds the account lists from a join of ioffline_sites_master and ioffline_user on
        /// site_id, giving one row per user per site. Three collections are built. Accounts
        /// receives every row, accountsNor receives NORMAL rows and accountsIns receives
        /// INSTITUTIONAL rows. Any other type, such as INSTITUTIONAL_USER, appears only in
        /// Accounts. Each collection is sorted by publishername and assigned to BookShelfViewModel.
        /// </summary>
        public void accQueryUserTable()
        {
            ObservableCollection<AccountModel> Accounts = new ObservableCollection<AccountModel>();
            ObservableCollection<AccountModel> accountsNor = new ObservableCollection<AccountModel>();
            ObservableCollection<AccountModel> accountsIns = new ObservableCollection<AccountModel>();

            DataTable dtable_sites = new DataTable();
            string string_query = "SELECT sm.site_id,sm.site_url,sm.site_status, sm.site_logo, sm.logo_url, sm.last_auth_date,sm.last_sync_date,sm.sessionid, u.user_id,u.username,u.password,u.firstname,u.lastname,u.institutionName,u.usertype,u.last_sync_date,u.auth_status,u.auth_message,u.sync_status,u.sync_message, sm.publishername,u.encryption_id FROM ioffline_sites_master as sm, ioffline_user as u WHERE sm.site_id=u.site_id";
            dtable_sites = DBManager.Instance.returnDataTable(string_query);
            string accountType = "";

            for (int i = 0; i < dtable_sites.Rows.Count; i++)
            {
                string userID = dtable_sites.Rows[i]["user_id"].ToString();
                string username = dtable_sites.Rows[i]["username"].ToString();
                string lastsyncdate = dtable_sites.Rows[i]["last_sync_date"].ToString();
                string siteurl = dtable_sites.Rows[i]["site_url"].ToString();
                string publisherName = dtable_sites.Rows[i]["publishername"].ToString();
                string site_logo = dtable_sites.Rows[i]["logo_url"].ToString();
                int site_id = Convert.ToInt32(dtable_sites.Rows[i]["site_id"]);

                int user_id = 0;
                // In Scholar mode a "CP" row gets user id 0 without parsing. Every other row's
                // user_id, like encryption_id below, must hold an integer, or Convert.ToInt32
                // throws and the rebuild stops.
                if (OfflineModel.Instance.Scholar && dtable_sites.Rows[i]["usertype"].ToString() == "CP")
                {
                    user_id = 0;
                }
                else
                {
                    user_id = Convert.ToInt32(dtable_sites.Rows[i]["user_id"]);
                }

                string InstitutionName = dtable_sites.Rows[i]["institutionName"].ToString();

                string auth_status = dtable_sites.Rows[i]["auth_status"].ToString();
                string auth_message = dtable_sites.Rows[i]["auth_message"].ToString();
                int encryptID = Convert.ToInt32(dtable_sites.Rows[i]["encryption_id"]);
                string firstname = dtable_sites.Rows[i]["firstname"].ToString();
                string last_auth_date = dtable_sites.Rows[i]["last_auth_date"].ToString();
                string lastname = dtable_sites.Rows[i]["lastname"].ToString();
                string last_sync_date = dtable_sites.Rows[i]["last_sync_date"].ToString();
                string password = dtable_sites.Rows[i]["password"].ToString();
                string site_status = dtable_sites.Rows[i]["site_status"].ToString();
                string site_url = dtable_sites.Rows[i]["site_url"].ToString();
                string sync_message = dtable_sites.Rows[i]["sync_message"].ToString();
                string sync_status = dtable_sites.Rows[i]["sync_status"].ToString();
                accountType = dtable_sites.Rows[i]["usertype"].ToString();

                // NORMAL accounts get a book count (subscript). INSTITUTIONAL accounts show
                // firstname as username. Every row, of any type, also goes into Accounts, with its
                // book count.
                if (accountType == AccountType.NORMAL.Value)
                {
                    // getPublisherBooksCount runs twice for each NORMAL row, once for this entry
                    // and once for the Accounts entry below.
                    accountsNor.Add(new AccountModel
                    {
                        publishername = publisherName,
                        site_logo = site_logo,
                        site_id = site_id,
                        auth_message = auth_message,
                        user_id = user_id,
                        auth_status = auth_status,
                        encryption_id = encryptID,
                        firstname = firstname,
                        last_auth_date = last_auth_date,
                        lastname = lastname,
                        last_sync_date = last_sync_date,
                        password = password,
                        site_status = site_status,
                        site_url = site_url,
                        sync_message = sync_message,
                        sync_status = sync_status,
                        username = username,
                        usertype = accountType,
                        InstitutionName = InstitutionName,
                        subscript = getPublisherBooksCount(site_id.ToString(), user_id.ToString())
                    });

                }
                else if (accountType == AccountType.INSTITUTIONAL.Value)
                {
                    // These entries have no subscript, so it keeps the model's default value.
                    accountsIns.Add(new AccountModel
                    {
                        publishername = publisherName,
                        site_logo = site_logo,
                        site_id = site_id,
                        auth_message = auth_message,
                        user_id = user_id,
                        auth_status = auth_status,
                        encryption_id = encryptID,
                        firstname = firstname,
                        last_auth_date = last_auth_date,
                        lastname = lastname,
                        last_sync_date = last_sync_date,
                        password = password,
                        site_status = site_status,
                        site_url = site_url,
                        sync_message = sync_message,
                        sync_status = sync_status,
                        username = firstname,
                        InstitutionName = InstitutionName,
                        usertype = accountType
                    });

                }
                Accounts.Add(new AccountModel
                {
                    publishername = publisherName,
                    site_logo = site_logo,
                    site_id = site_id,
                    auth_message = auth_message,
                    user_id = user_id,
                    auth_status = auth_status,
                    encryption_id = encryptID,
                    firstname = firstname,
                    last_auth_date = last_auth_date,
                    lastname = lastname,
                    last_sync_date = last_sync_date,
                    password = password,
                    site_status = site_status,
                    site_url = site_url,
                    sync_message = sync_message,
                    sync_status = sync_status,
                    username = username,
                    InstitutionName = InstitutionName,
                    subscript = getPublisherBooksCount(site_id.ToString(), user_id.ToString()),
                    usertype = accountType
                });
            }

            // normal accounts list
            accountsNor = new ObservableCollection<AccountModel>(accountsNor.OrderBy(i => i.publishername));
            BookShelfViewModel.Instance.AccountsNor = accountsNor;

            // institution account list
            accountsIns = new ObservableCollection<AccountModel>(accountsIns.OrderBy(i => i.publishername));
            BookShelfViewModel.Instance.AccountsIns = accountsIns;

            //collection for alphabatical ordering
            Accounts = new ObservableCollection<AccountModel>(Accounts.OrderBy(i => i.publishername));
            // The old collection is emptied before it is replaced, so anything still holding the
            // previous instance sees it become empty. In Scholar mode curAccount is set to the
            // same sorted collection.
            BookShelfViewModel.Instance.Accounts.Clear();
            BookShelfViewModel.Instance.Accounts = Accounts;
            if (OfflineModel.Instance.Scholar)
            {
                BookShelfViewModel.Instance.curAccount = Accounts;
            }
            dtable_sites.Dispose();
        }

        /// <summary>
        /// Deletes a bookmark by its local bookmarkid. A row whose serverbookmarkid is above 0 is
        /// kept, and only its dataStatus changes to the item's value. epubGetBookmarks then hides
        /// it if that value is DELETE. A row with 0 or less is removed outright. When no row has
        /// that id, nothing is done. A null serverbookmarkid would make the conversion throw.
        /// </summary>
        public void epubBookmarkDelete(Bookmark item)
        {
            string query1 = "select serverbookmarkid FROM ioffline_epub_bookmark WHERE  bookmarkid=" + item.bookmarkid;

            DataTable dtable = DBManager.Instance.returnDataTable(query1);
            if (dtable.Rows.Count > 0)
            {
                SQLiteCommand cmd = new SQLiteCommand();

                if (Convert.ToInt32(dtable.Rows[0]["serverbookmarkid"]) > 0)
                {
                    cmd.CommandText = "UPDATE ioffline_epub_bookmark set dataStatus=@p1 WHERE bookmarkid=" + item.bookmarkid;
                    cmd.Parameters.Add(new SQLiteParameter("@p1", item.dataStatus));
                }
                else
                    cmd.CommandText = "DELETE FROM ioffline_epub_bookmark WHERE bookmarkid=" + item.bookmarkid;

                DBManager.Instance.ExecuteQueryCommand(cmd);
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Chooses the user id to store with a new bookmark. While the network is available, each
        /// non-institutional account overwrites uid, so the last one in Accounts wins. With
        /// accounts [NORMAL 12, INSTITUTIONAL, NORMAL 30] online, the bookmark gets "30". Offline,
        /// or with only institutional accounts, item.userid is used. The SyncCommand only carries
        /// the id here and is never executed.
        /// </summary>
        public void epubAddBookmark(Bookmark item)
        {
            string userid;
            string uid = "";
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                if (BookShelfViewModel.Instance.Accounts[i].usertype != AccountType.INSTITUTIONAL.Value && NetworkMonitor.Instance.netAvailable())
                {
                    SyncCommand sync = new SyncCommand();
                    sync.uid = BookShelfViewModel.Instance.Accounts[i].user_id.ToString();
                    uid = sync.uid;
                }
            }

            if (uid != "")
                userid = uid;
            else
                userid = item.userid;


            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "INSERT INTO ioffline_epub_bookmark(userid,damsid,chapter_number,bookmarktitle,opf_id,flag,site_id,createddate,serverbookmarkid,act_bkmark,dataStatus)VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11)";

            cmd.Parameters.Add(new SQLiteParameter("@p1", userid));
            cmd.Parameters.Add(new SQLiteParameter("@p2", item.damsid));
            cmd.Parameters.Add(new SQLiteParameter("@p3", item.chapter_number));
            cmd.Parameters.Add(new SQLiteParameter("@p4", item.bookmarktitle));
            cmd.Parameters.Add(new SQLiteParameter("@p5", item.opf_id));
            cmd.Parameters.Add(new SQLiteParameter("@p6", item.flag));
            cmd.Parameters.Add(new SQLiteParameter("@p7", item.site_id));
            cmd.Parameters.Add(new SQLiteParameter("@p8", item.createddate));
            // Outside Scholar mode serverbookmarkid is stored as "0". Unless it is changed later,
            // epubBookmarkDelete then removes such a row outright instead of marking it.
            if (OfflineModel.Instance.Scholar)
            {
                cmd.Parameters.Add(new SQLiteParameter("@p9", item.serverbookmarkid));
            }
            else
            {
                cmd.Parameters.Add(new SQLiteParameter("@p9", "0"));
            }
            cmd.Parameters.Add(new SQLiteParameter("@p10", item.act_bkmark));
            cmd.Parameters.Add(new SQLiteParameter("@p11", item.dataStatus));
            DBManager.Instance.ExecuteQueryCommand(cmd);

            cmd.Dispose();
        }

        /// <summary>
        /// Loads the bookmarks of the book open in ReaderViewModel for the chosen user and site,
        /// leaving out rows whose dataStatus is DELETE. The user id is chosen the same way as in
        /// epubAddBookmark, but it falls back to the open book's user_id. The rows become Bookmark
        /// objects, are sorted by chapter and are set on BookmarkViewModel. Any exception, for
        /// example a non-numeric createddate, is logged to the console and leaves the previous
        /// bookmark list in place.
        /// </summary>
        public void epubGetBookmarks()
        {
            // Read Bookmarks from SQL DB
            try
            {
                string userid;
                string uid = "";

                for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                {
                    if (BookShelfViewModel.Instance.Accounts[i].usertype != AccountType.INSTITUTIONAL.Value && NetworkMonitor.Instance.netAvailable())
                    {
                        SyncCommand sync = new SyncCommand();
                        sync.uid = BookShelfViewModel.Instance.Accounts[i].user_id.ToString();
                        uid = sync.uid;
                    }
                }

                if (uid != "")
                    userid = uid;
                else
                    userid = ReaderViewModel.Instance.Book.user_id;


                SQLiteCommand cmd_select = new SQLiteCommand();
                cmd_select.CommandText = "SELECT * from ioffline_epub_bookmark where userid=@s1 and damsid=@s2 and site_id=@s3 and dataStatus!=@s4;";
                cmd_select.Parameters.Add(new SQLiteParameter("@s1", Convert.ToString(userid)));
                cmd_select.Parameters.Add(new SQLiteParameter("@s2", Convert.ToString(ReaderViewModel.Instance.Book.dams_id)));
                cmd_select.Parameters.Add(new SQLiteParameter("@s3", ReaderViewModel.Instance.Book.site_id.ToString()));
                cmd_select.Parameters.Add(new SQLiteParameter("@s4", Convert.ToString(SyncdataStatus.DELETE.Value)));

                DataTable dt_Bookmaarks = new DataTable();
                dt_Bookmaarks = fillDataTable(cmd_select);
                cmd_select.Dispose();

                ObservableCollection<Bookmark> books = new ObservableCollection<Bookmark>();

                for (int i = 0; i < dt_Bookmaarks.Rows.Count; i++)
                {
                    int bookmarkid = Convert.ToInt32(dt_Bookmaarks.Rows[i]["bookmarkid"].ToString());
                    string userid_1 = dt_Bookmaarks.Rows[i]["userid"].ToString();
                    string damsid = dt_Bookmaarks.Rows[i]["damsid"].ToString();
                    string bookmarktitle = dt_Bookmaarks.Rows[i]["bookmarktitle"].ToString();
                    string opf_id = dt_Bookmaarks.Rows[i]["opf_id"].ToString();
                    string act_bkmark = dt_Bookmaarks.Rows[i]["act_bkmark"].ToString();
                    string serverbookmarktitle = dt_Bookmaarks.Rows[i]["serverbookmarktitle"].ToString();
                    string flag = dt_Bookmaarks.Rows[i]["flag"].ToString();
                    string deleteflag = dt_Bookmaarks.Rows[i]["deleteflag"].ToString();
                    int site_id = Convert.ToInt32(dt_Bookmaarks.Rows[i]["site_id"]);

                    int chapter_num = Convert.ToInt32(dt_Bookmaarks.Rows[i]["chapter_number"]);
                    if (opf_id != "")
                    {

                        // A stored chapter of 0 is resolved from the opf_id through
                        // ePubChapterTitle. A row with an empty opf_id keeps chapter 0 and sorts
                        // first.
                        if (chapter_num == 0)
                            chapter_num = ePubChapterTitle.Instance.getChapterNumber(dt_Bookmaarks.Rows[i]["opf_id"].ToString());

                    }

                    string page_no = dt_Bookmaarks.Rows[i]["page_no"].ToString();
                    string createddate = dt_Bookmaarks.Rows[i]["createddate"].ToString();
                    string modifieddate;
                    // An empty modifieddate becomes "0", so the Int64 conversion below does not
                    // fail.
                    if (dt_Bookmaarks.Rows[i]["modifieddate"].ToString() != "")
                    {
                        modifieddate = dt_Bookmaarks.Rows[i]["modifieddate"].ToString();
                    }
                    else
                    {
                        modifieddate = "0";
                    }

                    // createddate is read as seconds added to midnight 1 January 1970 on the local
                    // clock, with no time-zone conversion. For example, 90000 seconds gives
                    // 1970-01-02 01:00, shown as 02-01-1970.
                    DateTime dt = new DateTime(1970, 01, 01, 00, 00, 00, 000, DateTimeKind.Local);
                    dt = dt.AddSeconds(Convert.ToDouble(createddate.ToString()));

                    // Every bookmark gets the same privacy visibility, taken from the global
                    // privacyEnabled flag.
                    Visibility pri = Visibility.Collapsed;
                    if (OfflineModel.Instance.privacyEnabled)
                        pri = Visibility.Visible;
                    else
                        pri = Visibility.Collapsed;

                    int serverbookmarkid = Convert.ToInt32(dt_Bookmaarks.Rows[i]["serverbookmarkid"].ToString());

                    books.Add(new Bookmark { act_bkmark = act_bkmark, bookmarkid = bookmarkid, page_no = page_no, bookmarktitle = bookmarktitle, createddate = Convert.ToInt64(createddate), damsid = damsid, deleteflag = deleteflag, flag = flag, modifieddate = Convert.ToInt64(modifieddate), opf_id = opf_id, serverbookmarkid = serverbookmarkid, serverbookmarktitle = serverbookmarktitle, site_id = site_id, userid = userid_1, privacy = pri, displayDate = dt.ToString("dd-MM-yyyy"), chapter_number = chapter_num });
                }

                Console.WriteLine("get bookmarks items completed");

                // OrderBy is stable, so bookmarks in the same chapter keep the order the query
                // returned them in.
                ObservableCollection<Bookmark> booksort = new ObservableCollection<Bookmark>(books.OrderBy(x => x.chapter_number));

                BookmarkViewModel.Instance.BookmarkArrColl = booksort;
                dt_Bookmaarks.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message :-59-: " + ex);
            }
        }
    }
}
