/*
 * Signs a user in from a token and then rebuilds the bookshelf through a chain of asynchronous
 * steps. The token comes either preset, through Token and RefreshToken with IsShibolath, or from
 * the launch-token service queried with noncekey. HandleResult decodes the token into OfflineModel
 * and EntitlementModel, may log out a different earlier user, and requests the institution record.
 * Each service response reaches a handler that detaches itself from the RESTService singleton and
 * starts the next step: entitlement sync, then bookshelf sync, then book details, and finally
 * CompleteEvent.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using WinOfflineReader.Json;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using WinOfflineReader.WPFLocalizeExtension.Engine;
using static WinOfflineReader.Enum.AccountType;
using System.IO;
using WinOfflineReader.View;
using WinOfflineReader.Managers;
using WinOfflineReader.Model.buildmodel;
using Newtonsoft.Json;
using WinOfflineReader.Model.Annotation;
using System.Collections.ObjectModel;

namespace WinOfflineReader.Commands
{
    class TokenLoginCommand : AbstractCommand
    {
        /// <summary>
        /// Appended to the launch-token URL; used only when neither IsShibolath nor _isIP is set.
        /// </summary>
        public string noncekey;
        /// <summary>
        /// When true, execute makes no service call and uses Token and RefreshToken as given.
        /// </summary>
        public bool IsShibolath = false;
        /// <summary>
        /// Selects the IP flow: execute sends no request, and resulthandeler accepts a response
        /// only when its AUTHTYPE is "INST_IP".
        /// </summary>
        public bool _isIP = false;
        /// <summary>
        /// Set by execute from _isIP and read in resulthandeler to decide whether to accept the
        /// token and whether to report failures.
        /// </summary>
        public bool _isNounceAPI = false;
        public string Token = string.Empty;
        public string RefreshToken = string.Empty;
        /// <summary>
        /// Passed unchanged as the event args of notifyComplete at the end of the chain.
        /// </summary>
        public RoutedEventArgs RoutedEventArgs { get; set; }
        public override void execute()
        {
            if (IsShibolath == true)
            {
                HandleResult(Token, RefreshToken);
            }
            else
            {
                Console.WriteLine("Get Token From Nonce Key");

                var apiPath = new StringBuilder();
                if (_isIP)
                {
                    _isNounceAPI = false;
                }
                else
                {
                    _isNounceAPI = true;
                    apiPath.Append(OfflineModel.Instance.pub_SiteURL);
                    apiPath.Append("/account/v1/launchToken/");
                    apiPath.Append(noncekey);
                    // The handler is attached before the request starts, so the response raised
                    // through the shared event reaches it.
                    RESTService.Instance.GetTokenCompletedEventScholar += resulthandeler;
                    string response = RESTService.Instance.HttpGetToken(apiPath.ToString());
                }
            }
        }

        private void resulthandeler(AuthResponse_ScholarJParser results)
        {
            // Detaching first keeps this command from reacting to later token responses that the
            // same singleton raises for other requests.
            RESTService.Instance.GetTokenCompletedEventScholar -= resulthandeler;
            if (results.STATUS == "200")
            {
                // Example: a nonce request with STATUS "200" is accepted whatever its AUTHTYPE. In
                // the IP flow, a "200" response is accepted only with AUTHTYPE "INST_IP" and is
                // otherwise dropped.
                if (_isNounceAPI == true || (_isIP == true && results.Data.AUTHTYPE == "INST_IP"))
                {
                    HandleResult(results.Data.TOKEN.ToString(), results.Data.REFRESHTOKEN.ToString());
                }
            }
            else
            {
                // Failures are reported only in the nonce flow; in the IP flow no event is raised.
                if (_isNounceAPI==true) notifyError(results.Error.Message);
            }
                       
        }

        public void HandleResult(string token, string refreshtocken)
        {
            // UserTokenParser turns the token into JSON claims that are read here; ParsedToken
            // below is built the same way from the same token.
            Scholar_Token_Parser scholar_Token_Parser = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(token));

            OfflineModel.Instance.Token = token;
            OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

            OfflineModel.Instance.RefreshToken = refreshtocken;
            // The itemType set here drives the later branches: the enterprise tab, the logout
            // check and which UserID is stored.
            EntitlementModel.Instance.itemType = ScholarAccounttype(scholar_Token_Parser);
            ScholarBussinessmodel(scholar_Token_Parser);

            OfflineModel.Instance.IsClassRoom = IsClassroomModel(OfflineModel.Instance.ParsedToken);

            // Example: with Enterprise set, a non-institutional account and seven items in
            // allBooks, Last_Access is added as the eighth item and selected at index 7. With
            // eight or more items nothing is added.
            if (OfflineModel.Instance.Enterprise && EntitlementModel.Instance.itemType != INSTITUTIONAL.Value)
            {
                if (((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.allBooks.Items.Count < 8)
                {
                    ((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.allBooks.Items.Add(WinOfflineReader.Properties.Resources.Last_Access);
                    ((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.allBooks.SelectedIndex = 7;
                }
            }

            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {

                // Only the first stored account is compared. If its user_id differs from the
                // token's USERID and the type is not INSTITUTIONAL, that account's site and user
                // are logged out and their local folder removed before the new user's data loads.
                if (OfflineModel.Instance.ParsedToken.USERID != BookShelfViewModel.Instance.Accounts[0].user_id.ToString() && EntitlementModel.Instance.itemType != INSTITUTIONAL.Value)
                {
                    LogoutUser(Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.site_id).FirstOrDefault()), Convert.ToString(BookShelfViewModel.Instance.Accounts.Select(X => X.user_id).FirstOrDefault()));
                }
                else
                {
                   
                }
            }

            // Both branches request the same institution record and refresh the token fields. They
            // differ only in UserID: the token's USERID for institutional users and normal
            // accounts, and "0" for any other type.
            if (EntitlementModel.Instance.itemType == INSTITUTIONAL_USER.Value || EntitlementModel.Instance.itemType == NORMAL.Value )
            {
                EntitlementModel.Instance.UserID = scholar_Token_Parser.USERID.ToString();

                var apiPath = new StringBuilder();
                apiPath.Append(OfflineModel.Instance.pub_SiteURL);
                apiPath.Append("/account/v1/institutions/");
                apiPath.Append(scholar_Token_Parser.InstitutionId);
                apiPath.Append("?settingsData=true&contactData=true&userData=true");
                
                // resulthandler is attached before the request, as with the token call.
                RESTService.Instance.GetInstdataCompletedEventScholar += resulthandler;
                RESTService.Instance.GetInstituiondata(apiPath.ToString());
                OfflineModel.Instance.Token = token;

                OfflineModel.Instance.RefreshToken = refreshtocken;
                OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

                Scholar_Token_Parser scholar_Token_Parser1 = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

                ScholarBussinessmodel(scholar_Token_Parser1);

            }
            else
            {
                // "0" becomes both uid and userID of the later bookshelf sync.
                EntitlementModel.Instance.UserID = "0";

                var apiPath = new StringBuilder();
                apiPath.Append(OfflineModel.Instance.pub_SiteURL); 
                apiPath.Append("/account/v1/institutions/");
                apiPath.Append(scholar_Token_Parser.InstitutionId);
                apiPath.Append("?settingsData=true&contactData=true&userData=true");

                RESTService.Instance.GetInstdataCompletedEventScholar += resulthandler;
                RESTService.Instance.GetInstituiondata(apiPath.ToString());
                OfflineModel.Instance.Token = token;

                OfflineModel.Instance.RefreshToken = refreshtocken;
                OfflineModel.Instance.ParsedToken = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

                Scholar_Token_Parser scholar_Token_Parser1 = JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));

                ScholarBussinessmodel(scholar_Token_Parser1);
            }
        }

        private void resulthandler(Scholar_Institution_Data results)
        {
            RESTService.Instance.GetInstdataCompletedEventScholar -= resulthandler;
              // Institution data fills EntitlementModel; TenantId is stored as the current and
              // entitlement site id and is also converted to long for LmSiteID, which becomes the
              // sync command's siteID.
              EntitlementModel.Instance.portalEndPoint = OfflineModel.Instance.pub_SiteURL;
            EntitlementModel.Instance.InstitutionID = results.data.institution.ID;


            OfflineModel.Instance.currentSiteID = results.data.institution.TenantId;
            EntitlementModel.Instance.userName = results.data.institution.Name;
            EntitlementModel.Instance.SiteID = results.data.institution.TenantId;

               EntitlementModel.Instance.LmSiteID = Convert.ToInt64(results.data.institution.TenantId);
      
            EntitleSyncBookshelfCommand entitlesyncCmd = new EntitleSyncBookshelfCommand();
            // Completion of the entitlement sync continues the chain in
            // EntitleSyncBookshelf_CompleteEvent.
            entitlesyncCmd.CompleteEvent += new Complete(EntitleSyncBookshelf_CompleteEvent);         
               entitlesyncCmd.execute();
        }
        private void EntitleSyncBookshelf_CompleteEvent(object sender, EventArgs e)
        {
            // Dispatcher.Invoke runs the progress-ring change on the UI thread and waits for it,
            // so it works from whichever thread the entitlement command raises its event on.
            Application.Current.Dispatcher.Invoke(
                                                  System.Windows.Threading.DispatcherPriority.Normal,
                                                  new Action(
                                                        delegate ()
                                                        {
                                                            ((WinOfflineReader.View.Offline)Application.Current.MainWindow).progressRing.IsActive = true;
                                                        }
                                                        ));


            SyncBookshelfCommand cmd = new SyncBookshelfCommand();
            cmd.userType = EntitlementModel.Instance.itemType;
            cmd.uid = EntitlementModel.Instance.UserID;
            cmd.siteID = EntitlementModel.Instance.LmSiteID;
            cmd.firstlogin = true;
            OfflineModel.Instance.currentSiteID = OfflineModel.Instance.currentSiteID;
            cmd.siteUrl = OfflineModel.Instance.pub_SiteURL;
            cmd.userID = EntitlementModel.Instance.UserID;
            // For an eLibrary institutional account the bookshelf sync is skipped: book details
            // load directly, and here the preloader is hidden and the shelf view enabled.
            if (OfflineModel.Instance.Elibrary == true && EntitlementModel.Instance.itemType == INSTITUTIONAL.Value)
            {
                syncBookDetails_CompleteEvent(this, null);
                ((WinOfflineReader.View.Offline)Application.Current.MainWindow).BookshelfPreoaderText.Visibility = System.Windows.Visibility.Hidden;
                ((WinOfflineReader.View.Offline)Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                ((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.IsEnabled = true;
            }
            else
            {
                //bookshelf sync
                cmd.CompleteEvent += new Complete(syncBookDetails_CompleteEvent);
                // When the bookshelf sync completes, syncBookDetails_CompleteEvent runs.
                cmd.execute();
            }

        }
        private void syncBookDetails_CompleteEvent(object sender, EventArgs e)
        {
            var data = sender as SyncBookshelfCommand;

            // The sort key is cleared and the all-books shelf is selected with booksTo 20 before
            // book details load.
            OfflineModel.Instance.sortKey = "";
            var cmd = new BooksDetailsCommand();
            OfflineModel.Instance.ShelvesEvent = WinOfflineReader.Enum.ShelvesEvent.ALLBOOKS.Value;
            OfflineModel.Instance.booksTo = 20;
            cmd.action = WinOfflineReader.Enum.ShelvesEvent.ALLBOOKS.Value;
            cmd.CompleteEvent += new Complete(bookshelf_CompleteEvent);
            cmd.ErrorEvent += new Error(bookshelf_ErrorEvent);
            cmd.execute();
        }

        private void bookshelf_CompleteEvent(object sender, EventArgs e)
        {
            // UI refresh errors are swallowed so that notifyComplete below still runs and the
            // caller learns that login finished.
            try
            {
                ((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.ListRefresh();

                BSToolBar.Instance.SearchTextBox.Text = "";

                ((WinOfflineReader.View.Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.UpdateLayout();
            }

            catch
            {
            }
            // End of the chain: this command is the sender, with the RoutedEventArgs the caller
            // supplied.
            notifyComplete(this, this.RoutedEventArgs);
            
        }

        private void bookshelf_ErrorEvent(string msg)
        {
            // Book-details errors go through notifyError, which maps known codes to localized
            // text.
            notifyError(msg);
        }

        /// <summary>
        /// Clears an earlier user's local state in this order: logs the logout, runs the database
        /// logout steps, reloads the book list, recounts each account's books, updates shelves,
        /// deletes the site folder and re-sorts the shelf view.
        /// </summary>
        private void LogoutUser(string site_id, string user_id)
        {
            System.IO.File.AppendAllLines(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\My WinOffline Books\\iofflineLog.txt", new[] { "Logout User" });


            DBQueryManager.Instance.bsLogout(site_id, user_id);
            DBQueryManager.Instance.bsScholarLogout(); 
            DBQueryManager.Instance.accQueryUserTable();
            // Publisher-branded builds list all books and others only downloaded ones; both
            // queries take "b.title" as their argument.
            if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Enum.ApplicationName.PublisherReader.Value) DBQueryManager.Instance.bsGetAllBooks("b.title"); else DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");
            BooksViewModel.instance.AllBookList = BooksViewModel.Instance.BookArrColl;

            BooksViewModel.Instance.AllBooksCount = BooksViewModel.Instance.BookArrColl.Count;
            // Example: if three books in AllBookList share an account's site_id, that account's
            // subscript becomes "(3)".
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                var bookArr = new System.Collections.ObjectModel.ObservableCollection<BSBookModel>(from x in BooksViewModel.instance.AllBookList where x.site_id.Equals(BookShelfViewModel.Instance.Accounts[i].site_id) select x);
                var acct = BookShelfViewModel.Instance.Accounts[i];
                acct.subscript = ("(" + bookArr.Count.ToString() + ")");
            }

            DBQueryManager.Instance.bsShelfUpdate();

            // The folder is the Personal folder, then ApplicationFolder, then the site id; for
            // site 12 that ends in ApplicationFolder\12.
            string fullpathname = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + site_id; 
            try
            {
                if (Directory.Exists(fullpathname))
                {
                    Directory.Delete(fullpathname, true);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Message : : : :" + e.ToString());
                // A failed recursive delete is tried once more; a second failure is ignored so the
                // logout still ends with the shelf refresh.
                try
                {
                    if (Directory.Exists(fullpathname))
                    {
                        Directory.Delete(fullpathname, true);
                    }
                }
                catch (Exception ex)
                {

                }
            }

            BSShelvesBookPanelView.Instance.SortRefresh();
        }
    }

}
