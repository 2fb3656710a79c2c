/*
 * Exchanges a nonce key for access and refresh tokens and then drives a chain of sign-in commands.
 * resulthandeler stores the tokens and derives the account type, eLibrary and classroom flags from
 * the parsed token. For Scholar builds without Ixbetor branding, it logs out the first stored
 * account when its username differs and refreshes the publisher record through
 * ScholarLoginCommand. Institutional-user and normal accounts, and other accounts outside the
 * eLibrary model, then fetch institution data. resulthandler fills EntitlementModel and runs
 * EntitleSyncBookshelfCommand, and its completion leads through SyncBookshelfCommand or straight
 * on to BooksDetailsCommand, ending in notifyComplete. Failures are reported through notifyError.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    class TokenLoginCommand : AbstractCommand
    {
        /// <summary>
        /// Appended unencoded as the last path segment of the launch-token URL; set before execute.
        /// </summary>
        public String noncekey;
        public override void execute()
        {
            Console.WriteLine("Get Token From Nonce Key");
            StringBuilder url = new StringBuilder();
            url.Append(OfflineModel.Instance.pub_SiteURL);
            url.Append("/account/v1/launchToken/");
            url.Append(noncekey);            
            // The handler is subscribed before the request is sent, so the response cannot arrive
            // before anything is listening.
            RESTService.Instance.GetTokenCompletedEventScholar += resulthandeler;
            var resp = RESTService.Instance.HttpGetToken(url.ToString());
        }
        private void resulthandeler(AuthResponse_ScholarJParser results)
        {
            // Unsubscribing first keeps later token responses on the shared RESTService singleton
            // from reaching this instance again.
            RESTService.Instance.GetTokenCompletedEventScholar -= resulthandeler;
            // STATUS is compared as the string "200"; any other value takes the error branch,
            // which reads Error.Message.
            if (results.STATUS == "200")
            {

                OfflineModel.Instance.Token = results.Data.TOKEN.ToString();
                // ParseUserInfoFromToken yields JSON text that is deserialized into the token
                // claims used by every decision below.
                OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                OfflineModel.Instance.currentInstitutionId = OfflineModel.Instance.ParsedToken.InstitutionId;
                OfflineModel.Instance.RefreshToken = results.Data.REFRESHTOKEN.ToString();
                // itemType, Elibrary and IsClassRoom are all derived from the parsed token, and
                // the branches below depend on them.
                EntitlementModel.Instance.itemType = AccountType.ScholarAccounttype(OfflineModel.Instance.ParsedToken);
                OfflineModel.Instance.Elibrary = AccountType.ScholarBussinessmodel(OfflineModel.Instance.ParsedToken);
                OfflineModel.Instance.IsClassRoom = AccountType.IsClassroomModel(OfflineModel.Instance.ParsedToken);
                if (OfflineModel.Instance.Scholar == true)
                {
                    if (OfflineModel.Instance.publisher_branding != Resources.Ixbetor)
                    {
                        if (BookShelfViewModel.Instance.Accounts.Count > 0)
                        {
                            // Only the first stored account is compared; when the username
                            // differs, that account's site_id and user_id are passed to
                            // LogoutUser.
                            if (OfflineModel.Instance.ParsedToken.UserName == BookShelfViewModel.Instance.Accounts[0].username)
                            {
                            }
                            else
                            {
                                LogoutUser(Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.site_id).FirstOrDefault()), Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.user_id).FirstOrDefault()));
                            }
                        }

                        // In the eLibrary model a "CP" item type skips the publisher refresh;
                        // outside that model the refresh always runs.
                        if (OfflineModel.Instance.Elibrary)
                        {
                            if (EntitlementModel.Instance.itemType != "CP")
                            {
                                UpdatePublisher();
                            }
                        }
                        else
                        {
                            UpdatePublisher();
                        }


                    }

                }
                // Institutional users and normal accounts get their real user id and an
                // institution lookup whose response goes to resulthandler.
                if (EntitlementModel.Instance.itemType == AccountType.INSTITUTIONAL_USER.Value || (EntitlementModel.Instance.itemType == AccountType.NORMAL.Value))
                {
                    EntitlementModel.Instance.UserID = OfflineModel.Instance.ParsedToken.USERID.ToString();
                    StringBuilder url = new StringBuilder();
                    url.Append(OfflineModel.Instance.pub_SiteURL);
                    url.Append("/account/v1/institutions/");
                    url.Append(OfflineModel.Instance.ParsedToken.InstitutionId);
                    url.Append("?settingsData=true&contactData=true&userData=true");
                    RESTService.Instance.GetInstdataCompletedEventScholar += resulthandler;
                    RESTService.Instance.GetInstituiondata(url.ToString());
                    OfflineModel.Instance.Token = results.Data.TOKEN.ToString();
                    OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                    OfflineModel.Instance.RefreshToken = results.Data.REFRESHTOKEN.ToString();
                    OfflineModel.Instance.currentInstitutionId = OfflineModel.Instance.ParsedToken.InstitutionId;

                }
                else
                {
                    // Every other account type gets user id "0".
                    EntitlementModel.Instance.UserID = "0";

                    if (OfflineModel.Instance.Elibrary)
                    {
                        // eLibrary accounts of other types stop here with a message, so no
                        // institution lookup runs and notifyComplete is not raised on this path.
                        notifyError("Welcome to " + OfflineModel.Instance.ParsedToken.SUB.ToString() + ". You will have to login with your sub-user account on the portal and check-out the titles to access the Books on the App.");
                    }
                    else {
                        StringBuilder url = new StringBuilder();
                        url.Append(OfflineModel.Instance.pub_SiteURL);
                        url.Append("/account/v1/institutions/");
                        url.Append(OfflineModel.Instance.ParsedToken.InstitutionId);
                        url.Append("?settingsData=true&contactData=true&userData=true");
                        RESTService.Instance.GetInstdataCompletedEventScholar += resulthandler;
                        RESTService.Instance.GetInstituiondata(url.ToString());
                        OfflineModel.Instance.Token = results.Data.TOKEN.ToString();
                        OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                        OfflineModel.Instance.RefreshToken = results.Data.REFRESHTOKEN.ToString();
                    }
                }
            }
            else
            {
                Console.WriteLine("Error ::" + results.Error.Message);
                notifyError(results.Error.Message);                
            }
        }

    /// <summary>
    /// Runs ScholarLoginCommand only when a token is held and the internet is reachable, and shows
    /// a toast when it is not; a missing username or site URL leaves that property of the command
    /// unset.
    /// </summary>
    private void UpdatePublisher()
        {
            if (!string.IsNullOrEmpty(OfflineModel.Instance.Token))
            {
                if (RESTService.Instance.IsInternetAvailable(""))
                {
                    ScholarLoginCommand comd = new ScholarLoginCommand();
                    if (OfflineModel.Instance.ParsedToken != null && OfflineModel.Instance.ParsedToken.UserName != null)
                    {
                        comd.EmailId = OfflineModel.Instance.ParsedToken.UserName.ToString();
                    }
                    if (OfflineModel.Instance.pub_SiteURL != null)
                    {
                        comd.SiteUrl = OfflineModel.Instance.pub_SiteURL.ToString();
                    }
                    comd.CompleteEvent += ScholarLogin_CompleteEvent;
                    comd.ErrorEvent += ScholarLogin_ErrorEvent;
                    comd.execute();
                }
                else
                {
                    Utils.Toast.Show(WinOfflineReader.Properties.Resources.Please_Check_InternetConnection);
                }
            }
        }
        private void ScholarLogin_ErrorEvent(string msg)
        {
            notifyError(msg);
        }
        /// <summary>
        /// ScholarLoginCommand passes the tenant list as sender; a sender of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        private void ScholarLogin_CompleteEvent(object sender, EventArgs e)
        {
            Console.WriteLine("ScholarLogin_CompleteEvent");
            GetBooksViewModel.Instance.PublisherList.Clear();
            ObservableCollection<Tenants_Data> listCollection = new ObservableCollection<Tenants_Data>((System.Collections.Generic.List<Tenants_Data>)sender);
            // Picks the tenant whose TenantId equals the token's Tenant_ISS; with no match,
            // nothing is stored and the logo stays as it was.
            var Listcollection = listCollection.Where(x => x.TenantId == OfflineModel.Instance.ParsedToken.Tenant_ISS).FirstOrDefault();
            if (Listcollection != null)
            {
                // TenantId is converted to int for the publisher row, so non-numeric ids throw
                // here.
                DBQueryManager.Instance.BSPublisherInsert(Convert.ToInt32(Listcollection.TenantId), Listcollection.Tenantname, Listcollection.Logo, Listcollection.UserVerified.ToString());
                BSToolBar.Instance.TenantLogoUrl = Listcollection.Logo;
            }
        }
        /// <summary>
        /// Appends a line to a log file under the user's documents folder, clears the stored
        /// session, reloads the book list, recounts each account's books and deletes the logged-out
        /// site's folder.
        /// </summary>
        private void LogoutUser(string site_id, string user_id)
        {
            System.IO.File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Logout User" });
            DBQueryManager.Instance.bsLogout(site_id, user_id);
            DBQueryManager.Instance.bsScholarLogout();
            DBQueryManager.Instance.accQueryUserTable();

            // PublisherReader branding lists every book; other brandings list only downloaded
            // ones, both sorted by title.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
                DBQueryManager.Instance.bsGetAllBooks("b.title");
            else
                DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;
            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;
            // Each account's subscript shows how many loaded books share its site_id; three
            // matching books give "(3)".
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                var n = BooksViewModel.instance.AllBookList.Where(x => x.site_id.Equals(BookShelfViewModel.Instance.Accounts[i].site_id));
                var newList = new ObservableCollection<BSBookModel>(n);
                BookShelfViewModel.Instance.Accounts[i].subscript = "(" + newList.Count + ")";
            }
            DBQueryManager.Instance.bsShelfUpdate();
            // The folder path is the application folder under the user's documents folder,
            // followed by the site id.
            var path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + site_id;
            // The delete is retried once after a failure, and a second failure is ignored so the
            // shelf refresh below still runs.
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Message : : : :" + e.ToString());
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                }
                catch (Exception) { }
            }
            BSShelvesBookPanelView.Instance.SortRefresh();
        }


        /// <summary>
        /// Unsubscribes from the shared event, then copies the institution's id, name and tenant
        /// into EntitlementModel; Convert.ToInt64 throws if the TenantId is not numeric.
        /// </summary>
        private void resulthandler(Scholar_Institution_Data results)
        {
            RESTService.Instance.GetInstdataCompletedEventScholar -= resulthandler;
            EntitlementModel.Instance.portalEndPoint = OfflineModel.Instance.pub_SiteURL;
            EntitlementModel.Instance.InstitutionID = results.data.institution.ID;
            OfflineModel.Instance.currentSiteID = results.data.institution.TenantId;
            EntitlementModel.Instance.userName = OfflineModel.Instance.ParsedToken.UserName;
            EntitlementModel.Instance.InstitutionName = results.data.institution.Name;
            EntitlementModel.Instance.SiteID = results.data.institution.TenantId;
            EntitlementModel.Instance.LmSiteID = Convert.ToInt64(results.data.institution.TenantId);

            EntitleSyncBookshelfCommand entitle = new EntitleSyncBookshelfCommand();
            entitle.CompleteEvent += new Complete(EntitleSyncBookshelf_CompleteEvent);
            entitle.execute();

        }

        private void EntitleSyncBookshelf_CompleteEvent(object sender, EventArgs e)
        {
            // Marshals onto the UI thread through the dispatcher to start the main window's
            // progress ring.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = true; }), System.Windows.Threading.DispatcherPriority.Normal);
            OfflineModel.Instance.currentSiteID = OfflineModel.Instance.currentSiteID;
            // The sync is built for a first login, with the user id from EntitlementModel in both
            // uid and userID.
            SyncBookshelfCommand syncBookshelf = new SyncBookshelfCommand() { userType = EntitlementModel.Instance.itemType, uid = EntitlementModel.Instance.UserID, siteID = EntitlementModel.Instance.LmSiteID, firstlogin = true, siteUrl = OfflineModel.Instance.pub_SiteURL, userID = EntitlementModel.Instance.UserID };
            if (OfflineModel.Instance.Elibrary)
            {
                // eLibrary institutional accounts skip the bookshelf sync, go straight to the
                // book-details step and hide the bookshelf preloader.
                if(EntitlementModel.Instance.itemType == AccountType.INSTITUTIONAL.Value)
                {
                    this.syncBookDetails_CompleteEvent(this, null);
                    Offline off = (Offline)System.Windows.Application.Current.MainWindow;
                    off.BookshelfPreoaderText.Visibility = Visibility.Collapsed;
                    off.BookshelfProgressRing.IsActive = false;
                    off.bsView.IsEnabled = true;
                }
                else
                {
                    syncBookshelf.CompleteEvent += new AbstractCommand.Complete(this.syncBookDetails_CompleteEvent);
                    syncBookshelf.execute();
                }
            }
            else {
                syncBookshelf.CompleteEvent += new AbstractCommand.Complete(this.syncBookDetails_CompleteEvent);
                syncBookshelf.execute();
            }
            
            // Both branches read Accounts[0], so at least one stored account must exist or
            // ArgumentOutOfRangeException is thrown.
            if (OfflineModel.Instance.Scholar && (syncBookshelf.userType == AccountType.INSTITUTIONAL_USER.Value || syncBookshelf.userType == AccountType.NORMAL.Value))
            {
                BSToolBar.Instance.Welcome.Text = "Welcome";
                BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[0].firstname;
            }
            else
            {
                BSToolBar.Instance.Welcome.Text = "Welcome To";
                BSToolBar.Instance.TenantName = BookShelfViewModel.Instance.Accounts[0].InstitutionName;
            }
        }
        /// <summary>
        /// Loads the shelf contents through BooksDetailsCommand after the sync, or directly from
        /// the institutional path, with the sort key cleared.
        /// </summary>
        private void syncBookDetails_CompleteEvent(object sender, EventArgs e)
        {
            var newSyncBooksObj = sender as SyncBookshelfCommand;
            OfflineModel.Instance.sortKey = "";
            BooksDetailsCommand b = new BooksDetailsCommand();
            OfflineModel.Instance.booksTo = 20;
            // Scholar builds without Ixbetor branding load only the current site's publisher
            // books; all other builds load all books.
            if (OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding != Resources.Ixbetor)
            {
                var AccObj = new AccountModel()
                {
                    site_id = Convert.ToInt64(OfflineModel.Instance.currentSiteID),
                };
                b.obj = AccObj;
                b.action = ShelvesEvent.PUBLISHERBOOKS.Value;
            }
            else
            {
                b.action = ShelvesEvent.ALLBOOKS.Value;
            }
            b.CompleteEvent += bookshelf_CompleteEvent;
            b.ErrorEvent += bookshelf_ErrorEvent;
            b.execute();
        }
        void bookshelf_CompleteEvent(object sender, EventArgs e)
        {
            // Errors while refreshing the book view are swallowed, so completion is still
            // reported.
            try
            {
                ((Offline)System.Windows.Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.ListRefresh();
                BSToolBar.Instance.SearchTextBox.Text = "";
                OfflineModel.Instance.SearchContent = "";
                ((Offline)System.Windows.Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.UpdateLayout();
            }
            catch { }
            // Passes on the RoutedEventArgs property, which stays null unless the caller set it.
            notifyComplete(this, RoutedEventArgs);
        }
        void bookshelf_ErrorEvent(string msg)
        {
            // Stops the progress ring on the UI thread before the error is reported.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = false; }), System.Windows.Threading.DispatcherPriority.Normal);
            notifyError(msg);
        }
        public RoutedEventArgs RoutedEventArgs { get; set; }
    }
}
