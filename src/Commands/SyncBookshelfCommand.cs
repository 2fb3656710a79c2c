/*
 * Pulls each stored account's bookshelf from its server and mirrors it into the local SQLite
 * tables ioffline_book and ioffline_site_user_book, then starts cover-thumbnail loading. execute
 * either walks BookShelfViewModel accounts through the shared index i by way of
 * syncBoolshelfPreExecute, or, with firstlogin set, builds one request from fields the caller
 * filled in. RESTService completion events call the overloaded resultHandler methods. These keep
 * the parsed reply in response or Scholar_response, store the server sync time and start a
 * BackgroundWorker running worker_DoWork. worker_RunWorkerCompleted advances i and ends in
 * syncCompleted, which for Scholar pages re-runs execute with OfflineModel.Instance.pagenumber
 * until the server reports the last page.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Threading;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;
using System.Threading;
using static WinOfflineReader.Json.BookshelfRemovedBooks;

namespace WinOfflineReader.Commands {
    /// <summary>
    /// One instance carries its state across several asynchronous round trips. The account index,
    /// the latest parsed reply, the record count and the subscription-fetch flag are all fields, so
    /// the handlers, the worker and the paging re-runs of execute each read what the earlier steps
    /// left behind.
    /// </summary>
    class SyncBookshelfCommand : AbstractCommand 
    {
        /// <summary>
        /// Base server address. The account paths overwrite it from the account record before each
        /// request. The first-login path reads whatever the caller set, and the Scholar URLs put an
        /// API path such as "/catalog/v1/advancedSearch" straight after it.
        /// </summary>
        public string siteUrl = "";
        /// <summary>
        /// Sync marker read from the database for siteID just before a request and sent as the last
        /// request parameter. The "0" default is replaced before any request is built.
        /// </summary>
        public string lastUpdate = "0";
        /// <summary>
        /// Site of the account being synced. It keys bsGetSyncDate and updateSyncDate, and the
        /// Scholar handler uses it to pick which in-memory accounts get the new last_sync_date, so
        /// it must still name the requesting account when the reply arrives.
        /// </summary>
        public long siteID = 0;
        /// <summary>
        /// Holds the same user id as uid in the account paths. The worker uses it in the cover file
        /// name and in the user-book rows, while the delete statements use uid.
        /// </summary>
        public string userID = "0";
        /// <summary>
        /// Mapped through Enum.AccountType.intAccountType to the applyrule column and to the
        /// institution-id choice in worker_DoWork. This command never assigns it, so it keeps
        /// whatever the caller set, or the empty default.
        /// </summary>
        public string userType = "";
        /// <summary>
        /// First request parameter, and the user_id used when deleting user-book links.
        /// </summary>
        public string uid;
        /// <summary>
        /// Reset to 0 before each request and set from the TimeStamp of the non-Scholar reply.
        /// </summary>
        public long lastSyncTime = 0;

        /// <summary>
        /// Non-Scholar reply kept for worker_DoWork, which reads Data, booksToBeDeleted and the
        /// per-book fields from it.
        /// </summary>
        private Json.SyncBookShelfParser response;
        /// <summary>
        /// resReceived is cleared before each request and set by the first handler run that sees a
        /// reply. largeImg is cleared before each request and set once any book reaches the
        /// user-book step.
        /// </summary>
        private bool resReceived = false, largeImg = false;
        /// <summary>
        /// Records which cover URL the last processed book used: "M" for the medium image, or "L"
        /// for the large image and for any Scholar preview.
        /// </summary>
        public string type = "";
        /// <summary>
        /// Number of items worker_DoWork iterates over. It is taken from TotalRecords or from the
        /// Scholar product count, and cut to 12 during a non-institutional enterprise
        /// subscription-fetch pass.
        /// </summary>
        private int records;
        public event Loginmessage UpdateLoginMessage;
        public AddShlefModel item;
        public string token;
        public string refreshtoken;
        /// <summary>
        /// Account count captured by execute. The worker completion and the skip logic compare it
        /// with i to decide whether another account remains.
        /// </summary>
        private int leng = 0;
        /// <summary>
        /// Position in BookShelfViewModel.Instance.Accounts. It only moves forward, in the skip
        /// branch and after each worker completes, and only the Scholar restart in execute resets
        /// it. It therefore survives between runs of execute on the same instance.
        /// </summary>
        private int i = 0;
        /// <summary>
        /// Selects the direct single-account path in execute. In the user-book step an existing
        /// link row is updated either way, and the Scholar fallback in syncBoolshelfPreExecute
        /// tests that this flag is unset.
        /// </summary>
        public bool firstlogin = false;
        /// <summary>
        /// True while the Scholar enterprise subscription-fetch pass is pending. It picks the
        /// subscriptions:fetch URL over the catalogue search, caps records at 12, fills Bookindex
        /// on inserts and adds the Lastaccess flag. The non-enterprise Scholar branches and
        /// syncCompleted clear it.
        /// </summary>
        public bool CallSubscriptionFetchAPI = true;
        /// <summary>
        /// Signature for UpdateLoginMessage subscribers, which receive a single message string.
        /// </summary>
        public delegate void Loginmessage(string val);
        /// <summary>
        /// Scholar reply kept for worker_DoWork and for the pagination checks in syncCompleted,
        /// which read Data._Pagination.IsLast and PageNumber from it.
        /// </summary>
        private Json.SyncBookShelfParser_Scholar Scholar_response;

        /// <summary>
        /// Passed to notifyComplete when the sync ends. The non-Scholar empty-list path and
        /// syncCompleted pass it, while the enterprise fall-through in execute passes null instead.
        /// </summary>
        public RoutedEventArgs RoutedEventArgs { get; set; }

        /// <summary>
        /// Nothing is initialised here. For the first-login path the caller fills siteUrl, uid,
        /// siteID and the other public fields before calling execute.
        /// </summary>
        public SyncBookshelfCommand()
        {
        }

        /// <summary>
        /// Without firstlogin, this walks the stored accounts from index i. With firstlogin, it
        /// syncs the current account directly, choosing the endpoint by branding and account model.
        /// </summary>
        public override void execute()
        {
            // The UI is unlocked before the per-account sync begins, so the shelf stays usable
            // while it runs.
            if (!firstlogin)
            {
                // The count is taken again on every call, so accounts added since the last run are
                // included. i is not reset, so a run that already walked the list goes straight to
                // the branches below.
                leng = BookShelfViewModel.Instance.Accounts.Count();
                if (leng > i)
                {
                    // Dispatcher.Invoke blocks until the UI update has finished, so the controls
                    // are re-enabled before the first request is built. The main window is cast to
                    // Offline here.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ((Offline)System.Windows.Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                        ((Offline)System.Windows.Application.Current.MainWindow).BookshelfPreoaderText.Visibility = System.Windows.Visibility.Collapsed;
                        ((Offline)System.Windows.Application.Current.MainWindow).bsView.IsEnabled = true;
                    }));
                    // Starts with the account at i. The rest of the list is walked by
                    // worker_RunWorkerCompleted and by the skip recursion inside
                    // syncBoolshelfPreExecute.
                    syncBoolshelfPreExecute(i);
                }
                else if (OfflineModel.Instance.Scholar && !firstlogin)
                {
                    // When no account is left to process, a Scholar user starts again from account
                    // 0.
                    syncBoolshelfPreExecute(i = 0);
                }
               
                else
                {
                    // A non-Scholar run with no accounts left ends here, without thumbnails and
                    // without touching the progress rings.
                    notifyComplete(this, this.RoutedEventArgs);
                }
            }
            else
            {
                // Any exception while building or sending the request is only logged, so neither a
                // completion nor an error notification follows it.
                try
                {
                    Console.WriteLine("SyncBookshelf...");
                    resReceived = false;
                    largeImg = false;
                    // The marker for siteID is read fresh each time, so a previous sync of the
                    // same site narrows this request.
                    lastUpdate = DBQueryManager.Instance.bsGetSyncDate(siteID.ToString());
                    lastSyncTime = 0;

                    // Positional values sent with APIsConstants.APIsSyncBookShelfParaName: the
                    // user id, the device key from ReaderViewModel, the fixed locale "en_IN", the
                    // fixed "1", and the sync marker.
                    string[] _params = { uid, ReaderViewModel.Instance.physicalKey, "en_IN", "1", lastUpdate };

                    StringBuilder syncURL = new StringBuilder();
                    syncURL.Append(siteUrl);
                  // This is checked before the Scholar flag, so a build with this branding takes
                  // the wsbookshelf endpoint even when Scholar is set.
                  if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.West_academic)
                    {
                        syncURL.Append("/custom/Applogin/" + "wsbookshelf");
                    }
                  else if (OfflineModel.Instance.Scholar)
                    {
						// Scholar URLs are rebuilt from scratch, dropping the siteUrl appended
						// above. Each Scholar branch either supplies a full address of its own or
						// leaves the builder empty.
						syncURL = new StringBuilder();
                        
                        if (OfflineModel.Instance.Enterprise)
                        {
                            // Non-institutional enterprise users first fetch their latest
                            // subscriptions, 12 per page. Institutional users page through the
                            // full catalogue search, 100 per page.
                            if (CallSubscriptionFetchAPI && Enum.AccountType.ScholarAccounttype(OfflineModel.Instance.ParsedToken) != Enum.AccountType.INSTITUTIONAL.Value)
                            {
                                // The request is always for page 1 with 12 items. The timeStamp
                                // parameter is the current local time written in the fixed pattern
                                // shown.
                                syncURL.Append(siteUrl).Append("/catalog/v1/subscriptions:fetch?" + "page-number=1&page-size=12" + "&timeStamp=" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
                            }
                           else  if (BookShelfViewModel.Instance.Accounts[i].usertype == Enum.AccountType.INSTITUTIONAL.Value)
                            {
                                // This branch tests the account at the shared index i, while the
                                // condition above tests the parsed token. Institutional accounts
                                // page through the catalogue from the current page number.
                                syncURL = new StringBuilder();
                                syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=" + OfflineModel.Instance.pagenumber + "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc");
                            }

                           else
                            {
                                // When neither case matches, completion is reported with null
                                // arguments and the builder stays empty, so the emptiness check
                                // below sends nothing.
                                notifyComplete(this, null);
                            }
                            
                        }
                        else
                        {
                            // Non-enterprise Scholar accounts never run the subscription-fetch
                            // pass, so the flag is cleared before the catalogue search is
                            // requested.
                            CallSubscriptionFetchAPI = false;
                            syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=" + OfflineModel.Instance.pagenumber + "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc");
                        }
                     

                        // The Scholar reply handler removes itself when it runs, so it is added
                        // again for every request.
                        RESTService.Instance.SyncCompletedEventScholar += new RESTService.SyncCompletedEventHandlerScholar(resultHandler);
                    }
                    else
                    {
                        // The endpoint is appended to a builder that already holds siteUrl, so the
                        // address only joins correctly when siteUrl ends with a separator.
                        syncURL.Append("webcall/").Append("mybookshelf");
                        RESTService.Instance.SyncCompletedEvent += new RESTService.SyncCompletedEventHandler(resultHandler);
                    }
                    // An empty builder means a branch above has already reported completion.
                    if (!string.IsNullOrEmpty(syncURL.ToString()))
                    {
                        // A shared e-library institution user skips the request and completes
                        // right away.
                        if (OfflineModel.Instance.Elibrary&& OfflineModel.Instance.IsInstCommonUser)
                        {
                            // Passing true tells syncCompleted to skip paging and thumbnails,
                            // since no reply was fetched.
                            syncCompleted(true);
                        }

                        else
                        RESTService.Instance.HttpPostSyncBookshelf(syncURL.ToString(), APIsConstants.APIsSyncBookShelfParaName, _params);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Message  ::--302--::  " + e.ToString());
                }
            }
        }

        /// <summary>
        /// Normal accounts are synced one at a time through the chained worker completion. Other
        /// account types are skipped until the list runs out, and then Scholar falls back to the
        /// special path.
        /// </summary>
        private void syncBoolshelfPreExecute(int val)
        {
            // Only normal accounts are synced here. Institutional and other types fall to the skip
            // branch below.
            if (BookShelfViewModel.Instance.Accounts[val].usertype == Enum.AccountType.NORMAL.Value)
            {
                // These five assignments choose the account the reply will be stored against.
                // currentSiteID is the global that the worker and the removal handler use for
                // site_id.
                siteUrl = BookShelfViewModel.Instance.Accounts[val].site_url;
                uid = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
                userID = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
                siteID = BookShelfViewModel.Instance.Accounts[val].site_id;
                OfflineModel.Instance.currentSiteID = BookShelfViewModel.Instance.Accounts[val].site_id.ToString();

                try
                {
                    Console.WriteLine("SyncBookshelf...");
                    resReceived = false;
                    largeImg = false;

                    // Read after siteID is set, so the marker belongs to this account's site.
                    lastUpdate = DBQueryManager.Instance.bsGetSyncDate(siteID.ToString());
                    string[] _params = { uid, ReaderViewModel.Instance.physicalKey, "en_IN", "1", lastUpdate };
                    lastSyncTime = 0;

                    StringBuilder syncURL = new StringBuilder();
                    if (OfflineModel.Instance.Scholar)
                    {
                        // The token is loaded from the database only when it is empty, so a token
                        // already present, even from another account, is reused as it is.
                        if (OfflineModel.Instance.Token == "") OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken(userID, siteID);
						syncURL = new StringBuilder();
                        // A normal Scholar account goes straight to the catalogue search at the
                        // current page, without the subscription-fetch pass and without the
                        // removed and added calls.
                        syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=" + OfflineModel.Instance.pagenumber + "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc");
						RESTService.Instance.SyncCompletedEventScholar += new RESTService.SyncCompletedEventHandlerScholar(resultHandler);
                    }

                    else
                    {
						syncURL = new StringBuilder();
                        syncURL.Append(siteUrl).Append("webcall/").Append("mybookshelf");
                        RESTService.Instance.SyncCompletedEvent += new RESTService.SyncCompletedEventHandler(resultHandler);
                    }

                    // The call does not wait for an answer. The result arrives through the handler
                    // subscribed just above, which starts the worker and so continues the account
                    // walk.
                    RESTService.Instance.HttpPostSyncBookshelf(syncURL.ToString(), APIsConstants.APIsSyncBookShelfParaName, _params);
                }
                catch
                {
                }
            }
            
            else
            {
                // Non-normal accounts are skipped. The index is shared with
                // worker_RunWorkerCompleted, so it keeps advancing across calls.
                i++;
                // Example with three accounts of which none is normal: the calls for 0, 1 and 2
                // each raise i, and at i = 3 the list is exhausted, so the block below runs with
                // val = 2.
                if (leng > i)
                {
                    // The recursion goes one level deeper for each consecutive non-normal account.
                    syncBoolshelfPreExecute(i);
                }
                else
                {
                    // Here val is the last index tried, so the Scholar fallback uses the final
                    // account's site and user.
                    if (OfflineModel.Instance.Scholar && !firstlogin)
                    {
                        siteUrl = BookShelfViewModel.Instance.Accounts[val].site_url;
                        uid = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
                        userID = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
                        siteID = BookShelfViewModel.Instance.Accounts[val].site_id;
                        OfflineModel.Instance.currentSiteID = BookShelfViewModel.Instance.Accounts[val].site_id.ToString();
                        // An empty token is loaded from the database and parsed once. The parsed
                        // claims decide the business model and whether the account is a classroom
                        // account.
                        if (OfflineModel.Instance.Token == "")
                        {
                            // The claims are parsed once into ParsedToken and a second time for
                            // ScholarBussinessmodel. ParsedToken then feeds IsClassroomModel.
                            OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken(userID, siteID);
                            OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Json.Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                            Enum.AccountType.ScholarBussinessmodel(Newtonsoft.Json.JsonConvert.DeserializeObject<Json.Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));
                            OfflineModel.Instance.IsClassRoom = Enum.AccountType.IsClassroomModel(OfflineModel.Instance.ParsedToken);
                        }

                        try
                        {
                            Console.WriteLine("SyncBookshelf.....");
                            resReceived = false;
                            largeImg = false;
                            // This first URL is always replaced by one of the branches below
                            // before it is used.
                            StringBuilder syncURL = new StringBuilder();
                            syncURL = new StringBuilder();
                            syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=");
                            RESTService.Instance.SyncCompletedEventScholar += new RESTService.SyncCompletedEventHandlerScholar(resultHandler);

                            if (OfflineModel.Instance.Enterprise)
                            {
                                // This test reads the type of account 0, not of the account at
                                // val.
                                if (CallSubscriptionFetchAPI && BookShelfViewModel.Instance.Accounts[0].usertype != Enum.AccountType.INSTITUTIONAL.Value)
                                {
                                    syncURL = new StringBuilder();
                                    syncURL.Append(siteUrl).Append("/catalog/v1/subscriptions:fetch?" + "page-number=1&page-size=12" + "&timeStamp=" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"));
                                }
                                else
                                {
                                    syncURL = new StringBuilder();
                                    syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=" + OfflineModel.Instance.pagenumber + "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc");
                                }
                            }
                            else
                            {
                                CallSubscriptionFetchAPI = false;
                                syncURL = new StringBuilder();
                                syncURL.Append(siteUrl).Append("/catalog/v1/advancedSearch?page-number=" + OfflineModel.Instance.pagenumber + "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc");
                            }

                            // Read again here, after siteID was set from the account above.
                            lastUpdate = DBQueryManager.Instance.bsGetSyncDate(siteID.ToString());
                            // The stored sync date is a compact timestamp with its separators
                            // stripped; these inserts put the dashes and colons back before it is
                            // sent. Each index counts the characters already inserted, so
                            // "20240115T103000" becomes "2024-01-15T10:30:00". The string must be
                            // at least 14 characters long, or Insert throws and the catch below
                            // logs the error.
                            lastUpdate = lastUpdate.Insert(4, "-");
                            lastUpdate = lastUpdate.Insert(7, "-");
                            lastUpdate = lastUpdate.Insert(13, ":");
                            lastUpdate = lastUpdate.Insert(16, ":");

                            // The removed and added calls below build their own URLs and do not
                            // use this array. It is sent only with the catalogue request.
                            string[] _params = { uid, ReaderViewModel.Instance.physicalKey, "en_IN", "1", lastUpdate };

                            // Together with the subscription above and the one in
                            // ScholarSubscribtion, the Scholar handler is attached more than once
                            // for this account. Every attached copy runs when the event fires,
                            // each copy detaches one, and resReceived limits processing to the
                            // first delivery.
                            RESTService.Instance.SyncCompletedEvent += new RESTService.SyncCompletedEventHandler(resultHandler);
                            RESTService.Instance.SyncCompletedEventScholar += new RESTService.SyncCompletedEventHandlerScholar(resultHandler);

                            lastSyncTime = 0;
                            resReceived = false;

                            // The removed-products and added-products calls run first. The
                            // bookshelf request follows only when the previous full sync has not
                            // completed.
                            ScholarSubscribtion(val);
                            // ScholarSubscribtion runs just before this test, so the
                            // removed-products call goes out before the completed flag is
                            // consulted. The flag is read from Properties.Settings.Default. When
                            // it is set, no catalogue request is sent here and ScholarSubscribtion
                            // runs a second time.
                            if ((Properties.Settings.Default.BookshelfSyncComplted))
                            {
                                if (OfflineModel.Instance.Scholar)
                                {
                                    ScholarSubscribtion(val);
                                }
                            }

                            else
                            {
                                // Only a sync that has not yet completed downloads the catalogue
                                // page here.
                                RESTService.Instance.HttpPostSyncBookshelf(syncURL.ToString(), APIsConstants.APIsSyncBookShelfParaName, _params);
                            }
                        }
                        catch(Exception e)
                        {
                            Console.WriteLine("MMessage  ::--303--::  " + e.ToString());
                        }
                    }

                    else
                    {
                        // A non-Scholar walk that ends on a skipped account finishes here: paging
                        // is skipped and thumbnails are loaded.
                        syncCompleted(false);
                    }
                }
            }
}

        /// <summary>
        /// Completion is signalled on the UI thread first. Paging, page-number resets and the
        /// thumbnail load follow, unless this is a shared e-library user.
        /// </summary>
        private void syncCompleted(bool isElibCommonUser=false)
        {
            // Completion is raised at the start of every call, so a Scholar sync spread over
            // several pages raises it once per page.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    notifyComplete(this, this.RoutedEventArgs);
                }
                catch (Exception e)
                {
                    Console.WriteLine("syncCompleted :: " + e.Message);
                }
            }));
            // The shared e-library user has no Scholar response, so all pagination and thumbnail
            // work is skipped.
            if (!isElibCommonUser)
            {
                if (OfflineModel.Instance.Scholar)
                {
                    // Captured before the block below can clear the field, so the IsLast test
                    // further down still knows whether this page belonged to the fetch pass.
                    bool subscriptionFetchPass = CallSubscriptionFetchAPI;
                    // This is the last page of the subscription-fetch pass. The page number is
                    // reset to 1 and execute runs again on a background worker, with the flag
                    // cleared, so the full catalogue search starts from its first page.
                    if (Convert.ToBoolean(Scholar_response.Data?._Pagination.IsLast) && CallSubscriptionFetchAPI)
                    {
                        // A missing Data or pagination object converts to false and counts as not
                        // last. Example: a fetch pass whose only page reports IsLast true resets
                        // the page to 1 here and queues execute for the catalogue search.
                        OfflineModel.Instance.pagenumber = 1;
                        // The worker is created inside Dispatcher.Invoke and runs execute on a
                        // pool thread. execute hands its own UI updates back to the dispatcher.
                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                        BackgroundWorker UIthreadbackground = new BackgroundWorker();
                        UIthreadbackground.WorkerReportsProgress = true;
                        UIthreadbackground.DoWork += new System.ComponentModel.DoWorkEventHandler(Excutebackground_DoWork);
                        UIthreadbackground.RunWorkerAsync();
                        }));
                        // Cleared once the worker has been queued.
                        CallSubscriptionFetchAPI = false;
                    }

                    // More pages remain, so the next page number is stored and execute runs again.
                    // The method only moves on to the final step once the server reports IsLast.
                    if (!Convert.ToBoolean(Scholar_response.Data?._Pagination.IsLast))
                    {
                        // A missing page number converts to 0, so the next request asks for page
                        // 1. Example: a reply for page 3 with IsLast false sets the page number to
                        // 4.
                        OfflineModel.Instance.pagenumber = Convert.ToInt64(Scholar_response.Data?._Pagination.PageNumber) + 1;

                        System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            BackgroundWorker UIthreadbackground = new BackgroundWorker();
                            UIthreadbackground.WorkerReportsProgress = true;
                            UIthreadbackground.DoWork += new System.ComponentModel.DoWorkEventHandler(Excutebackground_DoWork);
                            UIthreadbackground.RunWorkerAsync();
                        }));
                    }
                    // Runs only for the final page of a pass. The two blocks above never both run,
                    // because one needs IsLast true and the other needs it false.
                    if (Convert.ToBoolean(Scholar_response.Data?._Pagination.IsLast))
                    {

                        // If the last page belonged to the subscription-fetch pass, only the flag
                        // is cleared here, because the catalogue pass it starts is still running.
                        // The progress UI is closed and thumbnails load only after the catalogue
                        // pass ends. A first login starts no catalogue pass (execute only
                        // completes), so there the progress UI is closed now.
                        if (subscriptionFetchPass && !firstlogin)
                        {
                            // The fetch pass ends here without touching the UI. The catalogue pass
                            // queued above brings control back to this method for its own pages.
                            CallSubscriptionFetchAPI = false;
                        }

                        else
                        {
                            // The completed flag makes later syncs take the incremental removed
                            // and added path instead of a full catalogue download.
                            Properties.Settings.Default.BookshelfSyncComplted = true;
                            ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = false;
                            ((Offline)System.Windows.Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                            ((Offline)System.Windows.Application.Current.MainWindow).BookshelfPreoaderText.Visibility = System.Windows.Visibility.Collapsed;
                            ((Offline)System.Windows.Application.Current.MainWindow).bsView.IsEnabled = true;
                            // The completed flag set above is read by the Scholar fallback in
                            // syncBoolshelfPreExecute. The page number is reset so the next sync
                            // starts paging from page 1.
                            OfflineModel.Instance.pagenumber = 1;
                            // The thumbnail command reports back through
                            // thumbnailCmd_CompleteEvent, which applies the result on its own
                            // thread.
                            ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
                            thumbnailCmd.CompleteEvent += new Complete(thumbnailCmd_CompleteEvent);
                            thumbnailCmd.execute();
                        }                      
                    }
                }

                else
                {
                    ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = false;
                    ((Offline)System.Windows.Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                    ((Offline)System.Windows.Application.Current.MainWindow).BookshelfPreoaderText.Visibility = System.Windows.Visibility.Collapsed;
                    ((Offline)System.Windows.Application.Current.MainWindow).bsView.IsEnabled = true;
                    // Non-Scholar syncs have no paging, so the progress UI closes and thumbnails
                    // start as soon as the account walk ends.
                    ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
                    thumbnailCmd.CompleteEvent += new Complete(thumbnailCmd_CompleteEvent);
                    thumbnailCmd.execute();
                }
            }
        }

       

        /// <summary>
        /// The sender must be the ThumbnailDetailsCommand that raised the event. Its dams_id and
        /// thumbFile are read on the new thread.
        /// </summary>
        public void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
        {
            // The thumbnail is applied on its own thread, so image decoding does not block the
            // dispatcher.
            GC.Collect();
            // The thread is created from inside the dispatcher call, but updateThumb itself runs
            // on that new thread.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ThumbnailDetailsCommand data = sender as ThumbnailDetailsCommand;
                Thread UpdateThumbnailTask = new Thread(() =>WinOfflineReader.View.BSShelvesBookPanelView.Instance.updateThumb(data.dams_id, data.thumbFile));
                UpdateThumbnailTask.Start();
            }));           
        }

        /// <summary>
        /// Handles the non-Scholar bookshelf reply. Success is "1" in S. Any other status goes to
        /// notifyError with the reply's E text, and a null reply reports an empty error.
        /// </summary>
        private void resultHandler(Json.SyncBookShelfParser res)
        {
            try
            {
                // resReceived makes sure only the first response per request is processed.
                // Handlers subscribed more than once would otherwise run the worker several times.
                if (!resReceived)
                {
                    if (res != null)
                    {
                        if (res.S == "1")
                        {
                            // The server timestamp becomes the next sync's lastUpdate, so only
                            // later changes are requested.
                            lastSyncTime = Convert.ToInt64(res.TimeStamp);
                            // The timestamp has just passed through Convert.ToInt64. A non-numeric
                            // value throws there, so no sync date is saved, no worker starts and
                            // the outer catch only logs.
                            updateSyncDate(res.TimeStamp);
                            response = res;
                            // TotalRecords is taken as the item count. The worker indexes
                            // response.Data up to it, and a missing index throws inside the
                            // per-book try, where it is only logged.
                            records = Convert.ToInt32(response.TotalRecords);

                            Console.WriteLine("AccountsNor::" + BookShelfViewModel.Instance.AccountsNor.Count.ToString() + "::AllBookList::" + BooksViewModel.instance.AllBookList.Count.ToString());

                            // The worker is created on whichever thread raised the REST event. Its
                            // completion handler goes back to the dispatcher by itself.
                            BackgroundWorker UIthreadbackground = new BackgroundWorker();
                            UIthreadbackground.WorkerReportsProgress = true;
                            UIthreadbackground.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                            UIthreadbackground.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                            UIthreadbackground.RunWorkerAsync();
                        }
                        else
                        {
                            notifyError(res.E);
                        }
                        // Set on both the success and the error branch, so a repeated delivery is
                        // ignored until the next request clears the flag.
                        resReceived = true;
                    }
                    else { resReceived = true; notifyError(""); }
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("Message :-81-: " + E.ToString());
            }
        }

        /// <summary>
        /// This converts local time to seconds since the Unix epoch. For example, 1970-01-02 00:00
        /// UTC gives 86400.
        /// </summary>
        public static double DateTimeToUnixTimestamp(DateTime dateTime)
        {
            // A DateTime marked Utc passes through ConvertTimeToUtc unchanged. Local and
            // Unspecified values are shifted by the machine's time-zone offset before the epoch is
            // subtracted.
            return (System.TimeZoneInfo.ConvertTimeToUtc(dateTime) -
                   new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc)).TotalSeconds;
        }

        /// <summary>
        /// Handles the Scholar catalogue and subscription-fetch replies. On success it starts the
        /// same worker as the non-Scholar reply, which then reads from Scholar_response instead of
        /// response.
        /// </summary>
        private void resultHandler(Json.SyncBookShelfParser_Scholar result)
        {
            // Unsubscribing first keeps later requests from invoking this handler again. Execute
            // and pre-execute add it again before each request.
            RESTService.Instance.SyncCompletedEventScholar -= new RESTService.SyncCompletedEventHandlerScholar(resultHandler);
            try
            {
                if (!resReceived)
                {
                    if (result != null)
                    {
                        // Only status "200" counts as success. Anything else reports the error,
                        // but still marks the response as received.
                        if (result.Status == "200")
                        {
                            // Dashes and colons are stripped from the server time before it is
                            // stored. That keeps the stored form compact, and the Insert calls
                            // elsewhere rebuild it before the next request.
                            updateSyncDate(result.Data?.ServerTime.ToString().Replace("-", "").Replace(":", ""));
                            // The loop variable i hides the account-index field, so this scan does
                            // not move the account walk. When Data is missing, the ?. chains yield
                            // null, and null is passed on as the sync date and stored on the
                            // accounts.
                            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
                            {
                                // Every account that shares siteID gets the new marker, not only
                                // the one being synced.
                                if (BookShelfViewModel.Instance.Accounts[i].site_id == siteID)
                                {
                                    BookShelfViewModel.Instance.Accounts[i].last_sync_date = result.Data?.ServerTime.ToString().Replace("-", "").Replace(":", "");
                                }
                            }

                            // Stored before the worker starts, because worker_DoWork and
                            // syncCompleted read the products and pagination from this field, not
                            // from the argument.
                            Scholar_response = result;
                            // A missing Data gives a count of 0. The worker then writes no books
                            // but still completes and advances the walk.
                            records = Convert.ToInt32(result.Data?.Products.Count);
                            Console.WriteLine(":-:" + BookShelfViewModel.Instance.AccountsNor.Count.ToString() + ":-:" + BooksViewModel.instance.AllBookList.Count.ToString());

                            // Unlike the non-Scholar handler, this one starts the worker through
                            // the dispatcher.
                            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                BackgroundWorker UIthreadbackground = new BackgroundWorker();
                                UIthreadbackground.WorkerReportsProgress = true;
                                UIthreadbackground.DoWork += new System.ComponentModel.DoWorkEventHandler(worker_DoWork);
                                UIthreadbackground.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
                                UIthreadbackground.RunWorkerAsync();
                            }));
                        }
                        else
                        {
                            notifyError(result.Error.ToString());
                        }

                        resReceived = true;
                    }
                    else { resReceived = true; notifyError(""); }
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("Message :-73-: " + E.ToString());
            }
}

       

        /// <summary>
        /// Re-enters execute for the next page or pass. With firstlogin unset and i already at or
        /// past leng, execute takes its Scholar branch, resets i to 0 and walks the accounts again
        /// with the updated page number.
        /// </summary>
        private void Excutebackground_DoWork(object sender, DoWorkEventArgs e)
        {
            execute();
        }

        /// <summary>
        /// Handles the subscriptions:removed reply from ScholarSubscribtion. A null result or Data
        /// throws inside the try. The outer catch logs it, and the finally still closes the
        /// connection.
        /// </summary>
        private void resultHandler(Json.BookshelfRemovedBooks result)
        {
            // This handler is removed before it runs, so each removed-products request is handled
            // once.
            RESTService.Instance.RemovedProductsComplete -= new RESTService.RemovedProductsCompleteCompletedEventHandler(resultHandler);
            // Opens a connection of its own, separate from the one worker_DoWork opens.
            DBManager objDBmanager = new DBManager();
            var conn = objDBmanager.Openconn();
            DBQueryManager objDBQuery = new DBQueryManager();
            var cmd = new System.Data.SQLite.SQLiteCommand();

            cmd.Connection = conn;
            try
            {
            // Disposing the transaction without a commit rolls it back, so if any delete throws,
            // none of this reply's deletes remain.
            using (var trans = conn.BeginTransaction())
            {
                // Removed products are deleted from the shelf, the catalogue and the user's book
                // link in one transaction. The shelf list is reloaded only after the commit
                // succeeds.
                if (result.Data.Products != null)
                {
                    for (int i = 0; i < result.Data.Products.Count; i++)
                    {
                        // The three parameters are rebuilt for each product and shared by the
                        // three deletes. Each statement uses only the names it mentions.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@dams_id", Convert.ToString(result.Data.Products[i].ID)));
                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@site_id", OfflineModel.Instance.currentSiteID));
                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@user_id", uid));

                        // The shelf entry is deleted by book id alone, across all sites and users.
                        cmd.CommandText = "DELETE FROM addshelf_books where dams_id=@dams_id;";
                        cmd.ExecuteNonQuery();

                        // The catalogue row is limited to currentSiteID, and the user link also to
                        // uid, so these fields must still name the account whose removals were
                        // requested.
                        cmd.CommandText = "DELETE FROM ioffline_book where dams_id=@dams_id and site_id=@site_id";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = "DELETE FROM ioffline_site_user_book where dams_id=@dams_id and site_id=@site_id and user_id=@user_id";
                        cmd.ExecuteNonQuery();

                    }
                    try
                    {
                        trans.Commit();
                        // Runs only when Commit did not throw, and refreshes the in-memory shelf
                        // after the deletions.
                        DBQueryManager.Instance.bsGetShef();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Message :-74-: " + e.ToString());
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message :-75-: " + ex.ToString());
            }
            finally
            {
                // These run in the finally, so the connection closes after success, after a logged
                // failure and after a null reply alike.
                conn.Close();
                conn.Dispose();
                cmd.Dispose();
            }
            // The ?. keeps this log line from throwing when the reply is null.
            Console.WriteLine("result ::" + result?.ToString());
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Whatever thread raised the completion, the index change and the setup of the next
            // request run on the UI thread through Dispatcher.Invoke.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    Console.WriteLine(siteID.ToString() + " // worker_RunWorkerCompleted // " + userID);
                    // Advance to the next account. After the last account, completion runs the
                    // paging and thumbnail steps.
                    i++;

                    if (leng > i)
                    {
                        // The next account: pre-execute loads its fields and sends the request,
                        // and that reply's worker brings control back here. In the Scholar
                        // fallback i already equals leng, so the increment takes it past leng and
                        // completion runs instead.
                        syncBoolshelfPreExecute(i);
                    }
                    else
                    {
                        // After the last account, syncCompleted decides between another page, the
                        // next Scholar pass and the thumbnail step.
                        syncCompleted();                       
                    }
                }
                catch (Exception E)
                {
                    Console.WriteLine("Message :-78-: " + E.ToString());
                }
            }));
        }

        /// <summary>
        /// Writes one reply page into SQLite inside a single transaction. Any listed deletions run
        /// first. Then each item gets an upsert of its catalogue row in ioffline_book and of its
        /// user link in ioffline_site_user_book.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime beforDT = System.DateTime.Now;

            // Each run opens its own connection and command. The same command object is reused for
            // every statement in the loop.
            DBManager objDBmanager = new DBManager();
            var conn = objDBmanager.Openconn();
            DBQueryManager objDBQuery = new DBQueryManager();
            var cmd = new System.Data.SQLite.SQLiteCommand();
            Hashtable htbl = new Hashtable();
            cmd.Connection = conn;
            try
            {
                using (var trans = conn.BeginTransaction())
                {
                    // Deletions listed in the response apply only to the non-Scholar feed. Scholar
                    // removals come through the subscriptions:removed handler instead.
                    if(!OfflineModel.Instance.Scholar)
                        if (response.booksToBeDeleted != null)
                    {
                        // Each deleted id removes the catalogue row for the current site and the
                        // link for uid. Shelf entries in addshelf_books are left as they are on
                        // this path.
                        for (int i = 0; i < response.booksToBeDeleted.Count; i++)
                        {
                            cmd.Parameters.Clear();
                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@dams_id", Convert.ToString(response.booksToBeDeleted[i])));
                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@site_id", OfflineModel.Instance.currentSiteID));
                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@user_id", uid));

                            cmd.CommandText = "DELETE FROM ioffline_book where dams_id=@dams_id and site_id=@site_id";
                            cmd.ExecuteNonQuery();

                            cmd.CommandText = "DELETE FROM ioffline_site_user_book where dams_id=@dams_id and site_id=@site_id and user_id=@user_id";
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // For an enterprise account that is not institutional, the subscription-fetch
                    // request asks for a page size of 12. This caps the rows written to the same
                    // 12, so the stored Bookindex and Lastaccess only mark the most recent items.
                    if (CallSubscriptionFetchAPI && OfflineModel.Instance.Enterprise && BookShelfViewModel.Instance.Accounts[0].usertype != Enum.AccountType.INSTITUTIONAL.Value)
                    {
                        // Example: a fetch reply with 40 products stores only the first 12.
                        if (records > 12)
                        {
                            Console.WriteLine("Set The Last Access Items :: " + records.ToString());
                            records = 12;
                        }
                    }

					
                    // The loop variable i hides the account-index field. The Bookindex values
                    // below come from this local i.
                    for (int i = 0; i < records; i++)
                    {
                        try
                        {
                            // author, By and filesize stay empty and pages stays "0" unless the
                            // non-Scholar metadata supplies them. Scholar items keep these
                            // defaults.
                            string author = "", By = "", filesize = "", pages = "0", bk="";

                            string bookFormat = "";
                            string bookId = "";
                            if (OfflineModel.Instance.Scholar)
                            {
                                // bk is fixed at "NO", so Scholar books are stored as non-video
                                // books.
                                bookFormat = "7";
                                bk = "NO";
                                // Scholar items are read by position from Products, so records
                                // must not exceed the product count.
                                bookId = Scholar_response.Data.Products[i].ID;
                            }
                            else
                            {
                                // Non-Scholar items take their format from the reply. A format
                                // other than "7" or "8" skips both tables for that item.
                                bookFormat = response.Data[i].BookFormat;
                                bookId = response.Data[i].BID;
                            }

							// Only formats "7" and "8" are stored. Scholar products are always
							// treated as "7", and other formats are skipped without writing a row.
							if (bookFormat == "7" || bookFormat == "8")
                            {
                                // Both branches fill the same htbl keys, so the catalogue
                                // statements below work for either source.
                                if (OfflineModel.Instance.Scholar)
                                {
                                    // A fresh table for each book, so values from the previous
                                    // book cannot leak in.
                                    htbl = new Hashtable();

                                    htbl.Add("BID", bookId);
                                    htbl.Add("siteID", OfflineModel.Instance.currentSiteID);
                                    htbl.Add("author", author);
                                    htbl.Add("By", By);
                                    htbl.Add("filesize", filesize);
                                    htbl.Add("pages", pages);

                                    // Starts at 0. Every branch below either replaces it or
                                    // throws.
                                    long unlimitedBookDate = 0;
                                    // For an e-library loan the access end is the check-in time.
                                    // Without a loan, or without a subscription end date, the
                                    // access is treated as unlimited and set 100 years ahead.
                                    if (OfflineModel.Instance.Elibrary)
                                    {
                                        if (Scholar_response.Data.Products[i].ELibrary != null)
                                        {
                                            // CheckInAt must match the exact pattern. Any other
                                            // text throws, and the per-book catch skips the rest
                                            // of this book.
                                            unlimitedBookDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.ParseExact(Scholar_response.Data.Products[i].ELibrary.CheckInAt.ToString(), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            // The far-future date is today's midnight plus 100
                                            // years, converted to Unix time.
                                            unlimitedBookDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.Parse((DateTime.Now.AddYears(100).Date).ToString()));
                                            Console.WriteLine("Unlimited Book ");
                                        }
                                    }
                                    else
                                    {
                                        {
                                            if (Scholar_response.Data.Products[i].SubscriptionEnd == null)
                                            {
                                                unlimitedBookDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.Parse((DateTime.Now.AddYears(100).Date).ToString()));
                                            }
                                            else
                                            {
                                                unlimitedBookDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.ParseExact(Scholar_response.Data.Products[i].SubscriptionEnd.ToString(), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
                                            }

                                        }
                                    }
                                    htbl.Add("subscription_end_date", unlimitedBookDate);



                                    // Scholar products have no separate sort title, so the product
                                    // name fills both BookName and SortTitleName, which become
                                    // title and subtitle.
                                    htbl.Add("BookName", Scholar_response.Data.Products[i].Name);
                                    htbl.Add("SortTitleName", Scholar_response.Data.Products[i].Name);
                                    // Descriptions are stored as plain text after StripHTML.
                                    htbl.Add("Desc", ConvertToPlainText.StripHTML(Scholar_response.Data.Products[i].Description));

                                    // AvailableAt serves as the published date here and, further
                                    // down, as the link's start date.
                                    htbl.Add("published_date", WinOfflineReader.Utils.DateConversion.Instance.convertDate(Scholar_response.Data.Products[i].AvailableAt));
                                    htbl.Add("ProductCode", Scholar_response.Data.Products[i].ProductId);

                                    // The cover path is built from the site, the user and the book
                                    // id, which is the same key the thumbnail step uses. An
                                    // existing file is marked with "@" so it is not downloaded
                                    // again.
                                    string filePath1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + "/images/" + htbl["siteID"] + "-" + userID + "-" + htbl["BID"] + ".jpg";
                                    // Example: site 5, user 42 and book 100 give a file named
                                    // "5-42-100.jpg" in the images folder under the user's
                                    // Personal folder.
                                    if (File.Exists(filePath1))
                                        htbl.Add("ThumbImageURL", "@");
                                    else
                                        htbl.Add("ThumbImageURL", "");
                                }
                                else
                                {
                                    // Without additionalInfo the book keeps the empty author, By
                                    // and filesize and the "0" page count.
                                    if (response.Data[i].additionalInfo != null)
                                    {

                                        // The first non-empty author wins. If there is no author,
                                        // the first non-empty "By" value is used. An entry with an
                                        // empty list throws, and the catch then tries By for that
                                        // entry.
                                        for (int j = 0; j < response.Data[i].additionalInfo.Count; j++)
                                        {

                                            try
                                            {
                                                if (response.Data[i].additionalInfo[j].author != null)
                                                {
                                                    author = response.Data[i].additionalInfo[j].author[0].ToString();
                                                    if (author != "")
                                                    {
                                                        break;
                                                    }
                                                }

                                                if (response.Data[i].additionalInfo[j].By != null)
                                                {
                                                    By = response.Data[i].additionalInfo[j].By[0].ToString();
                                                    if (By != "")
                                                    {
                                                        break;
                                                    }
                                                }

                                            }
                                            catch (Exception)
                                            {
                                                try
                                                {
                                                    By = response.Data[i].additionalInfo[j].By[0].ToString();
                                                    if (By != "")
                                                    {
                                                        break;
                                                    }
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }

                                        // The first non-empty file size wins. A null list is
                                        // skipped and an empty one throws and is skipped, so the
                                        // search moves on to the next entry.
                                        for (int j = 0; j < response.Data[i].additionalInfo.Count; j++)
                                        {
                                            try
                                            {
                                                if (response.Data[i].additionalInfo[j].filesize != null)
                                                {
                                                    filesize = response.Data[i].additionalInfo[j].filesize[0].ToString();
                                                    if (filesize != "")
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                        // The same search for the page count. An empty value met
                                        // on the way still replaces the "0" default, so pages can
                                        // end up empty.
                                        for (int j = 0; j < response.Data[i].additionalInfo.Count; j++)
                                        {
                                            try
                                            {
                                                if (response.Data[i].additionalInfo[j].pages != null)
                                                {
                                                    pages = response.Data[i].additionalInfo[j].pages[0].ToString();
                                                    if (pages != "")
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }

									// extraMeta is indexed by the "video-enabled" key. A missing
									// key or value throws, is logged, and bk stays "NO".
									var bSceneBreaks = response.Data[i].extraMeta;
                                   
                                    bk = "NO";

									if (bSceneBreaks != null)
                                    {
										try
										{
											// The video flag is stored upper-cased, so comparisons
											// with "NO" and "YES" are case-consistent.
											bk = bSceneBreaks["video-enabled"].Value.ToString().ToUpper();
										}
										catch (Exception es)
										{
											Console.WriteLine("Message :-115-: " + es.ToString());

										}
									}

									// The non-Scholar table is built with the same keys as the
									// Scholar one, so the statements below bind either.
									htbl = new Hashtable();
									htbl.Add("BID", bookId);
									htbl.Add("siteID", OfflineModel.Instance.currentSiteID);
									htbl.Add("author", author);
									htbl.Add("By", By);
									htbl.Add("filesize", filesize);
									htbl.Add("pages", pages);

									// The raw ExpiryDate text goes through convertExpiryDate, and
									// the same conversion is repeated later for the user link.
									long unlimitedBookDate = WinOfflineReader.Utils.DateConversion.Instance.convertExpiryDate(response.Data[i].ExpiryDate.ToString());
									Console.WriteLine("ExpiryDate form server :: " + response.Data[i].ExpiryDate.ToString() + " // " + unlimitedBookDate.ToString());
									htbl.Add("subscription_end_date", unlimitedBookDate);

									htbl.Add("BookName", response.Data[i].BookName);
									htbl.Add("SortTitleName", response.Data[i].SortTitleName);
									htbl.Add("Desc", ConvertToPlainText.StripHTML(response.Data[i].Desc));

									htbl.Add("published_date", WinOfflineReader.Utils.DateConversion.Instance.convertDate(response.Data[i].published_date));
									htbl.Add("ProductCode", response.Data[i].ProductCode);

									string filePath1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + "/images/" + htbl["siteID"] + "-" + userID + "-" + htbl["BID"] + ".jpg";
									if (File.Exists(filePath1))
										htbl.Add("ThumbImageURL", "@");
									else
										htbl.Add("ThumbImageURL", "");
								}

								// Both branches check whether the book already exists, then insert
								// it or update its metadata. The firstlogin split only changes
								// what is logged.
								if (firstlogin)
                                {

                                    // The catalogue row is keyed by book id and site id. A row
                                    // found there turns the insert into an update.
                                    DataTable catalogData = objDBQuery.bschkBookExists(bookId, OfflineModel.Instance.currentSiteID);
                                    if (catalogData.Rows.Count == 0)
                                    {
                                        // product_id repeats the book id, ISBN10 and ISBN13 both
                                        // take ProductCode, updated_date and site_rating_summary
                                        // start at "0", and the encryption, TOC, checksum and
                                        // edition columns start empty.
                                        cmd.CommandText = "INSERT INTO ioffline_book(dams_id,site_id,product_id,title,subtitle,small_desc,main_desc,published_date,ISBN10,ISBN13,bookimage,updated_date,site_rating_summary,encryption_version,tocpath,md5_value,author_name,By,edition) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19);";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["siteID"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", htbl["BookName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", htbl["SortTitleName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", "")); //SmallDesc
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", htbl["Desc"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", htbl["published_date"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", htbl["ProductCode"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["ProductCode"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p11", htbl["ThumbImageURL"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p12", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p13", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p14", ""));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p15", ""));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p16", ""));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p17", htbl["author"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p18", htbl["By"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p19", ""));
                                    }
                                    else
                                    {
                                        Console.WriteLine("Book Alreday Exist Duplicate Book ID ::::::::::::: " + bookId);
                                        // The update only touches display metadata. ISBN10 and
                                        // ISBN13 share the @p5 ProductCode value, and no download
                                        // or reading column is changed.
                                        cmd.CommandText = "UPDATE ioffline_book set title=@p1,subtitle=@p2,main_desc=@p3,published_date=@p4,ISBN10=@p5,ISBN13=@p5,bookimage=@p6,author_name=@p7,By=@p8 WHERE dams_id=@p9 and site_id=@p10;";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["BookName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["SortTitleName"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["Desc"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", htbl["published_date"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", htbl["ProductCode"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", htbl["ThumbImageURL"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", htbl["author"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", htbl["By"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["siteID"]));
                                    }
                                   
                                }

                                else
                                {
                                    // Same lookup as in the first-login branch.
                                    DataTable catalogData = objDBQuery.bschkBookExists(bookId, OfflineModel.Instance.currentSiteID);
                                    if (catalogData.Rows.Count == 0)
                                    {
                                        cmd.CommandText = "INSERT INTO ioffline_book(dams_id,site_id,product_id,title,subtitle,small_desc,main_desc,published_date,ISBN10,ISBN13,bookimage,updated_date,site_rating_summary,encryption_version,tocpath,md5_value,author_name,By,edition) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19);";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["siteID"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", htbl["BookName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", htbl["SortTitleName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", "")); //SmallDesc
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", htbl["Desc"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", htbl["published_date"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", htbl["ProductCode"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["ProductCode"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p11", htbl["ThumbImageURL"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p12", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p13", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p14", ""));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p15", ""));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p16", ""));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p17", htbl["author"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p18", htbl["By"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p19", ""));
                                    }
                                    else
                                    {
                                        Console.WriteLine("My Book Alredy Is There ::" + bookId);
                                        cmd.CommandText = "UPDATE ioffline_book set title=@p1,subtitle=@p2,main_desc=@p3,published_date=@p4,ISBN10=@p5,ISBN13=@p5,bookimage=@p6,author_name=@p7,By=@p8 WHERE dams_id=@p9 and site_id=@p10;";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["BookName"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["SortTitleName"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["Desc"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", htbl["published_date"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", htbl["ProductCode"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", htbl["ThumbImageURL"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", htbl["author"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", htbl["By"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["siteID"]));
                                        Console.WriteLine("Duplicate Book Updated::" + bookId);
                                    }
                                }

                                // A constraint violation, for example a duplicate key, is
                                // swallowed, so one bad book does not stop the rest of the page.
                                try
                                {
                                    // The catch takes every SQLiteException, not only constraint
                                    // errors, since the constraint check has no body. Other
                                    // exception types go to the per-book catch.
                                    cmd.ExecuteNonQuery();
                                }
                                catch (System.Data.SQLite.SQLiteException bookEx)
                                {
                                    if (bookEx.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint)
                                    {
                                    }
                                }

                                // applyRule and institutionId are passed to bscheckBook and stored
                                // in the user link.
                                int applyRule = Enum.AccountType.intAccountType(userType);
                                string bookFmt = (bookFormat).ToString();   
                                int institutionId = 0;

                                // Institution id stays 0 for account type 0. Only Scholar accounts
                                // of other types take it from the entitlement model.
                                if (Enum.AccountType.intAccountType(userType) == 0)
                                {
                                    // Non-Scholar accounts of any other type also keep 0, because
                                    // the branch below requires Scholar.
                                    institutionId = 0;
                                }
                                else if (OfflineModel.Instance.Scholar && Enum.AccountType.intAccountType(userType) != 0)
                                {
                                    // InstitutionID must convert to an int. Otherwise Convert
                                    // throws and the per-book catch skips this book's link.
                                    institutionId = Convert.ToInt32(EntitlementModel.Instance.InstitutionID);
                                }

                                // Both values are longs from DateConversion and fill the link's
                                // subscription_start_date and subscription_end_date.
                                long tempStartDate = 0;
                                long tempExpiryDate = 0;
                                if (OfflineModel.Instance.Scholar)
                                {
                                    // Same expiry rules as in the catalogue block above. Here the
                                    // results go into the user link's start and end dates.
                                    tempStartDate = WinOfflineReader.Utils.DateConversion.Instance.convertDate(Scholar_response.Data.Products[i].AvailableAt);
                                    if (OfflineModel.Instance.Elibrary)
                                    {
                                        if (Scholar_response.Data.Products[i].ELibrary != null)
                                        {
                                            tempExpiryDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.ParseExact(Scholar_response.Data.Products[i].ELibrary.CheckInAt.ToString(), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
                                        }
                                        else
                                        {
                                            tempExpiryDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.Parse((DateTime.Now.AddYears(100).Date).ToString()));
                                            Console.WriteLine("Unlimited");
                                        }
                                    }
                                    else
                                    {
                                        if (Scholar_response.Data.Products[i].SubscriptionEnd == null)
                                        {
                                            tempExpiryDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.Parse((DateTime.Now.AddYears(100).Date).ToString()));
                                        }
                                        else
                                        {
                                            tempExpiryDate = WinOfflineReader.Utils.DateConversion.Instance.ConvertToUnixTime(DateTime.ParseExact(Scholar_response.Data.Products[i].SubscriptionEnd.ToString(), "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture));
                                        }
                                    }
                                }
                                else
                                {

                                    // Non-Scholar start and end dates come straight from the
                                    // reply's StartDate and ExpiryDate.
                                    tempStartDate = WinOfflineReader.Utils.DateConversion.Instance.convertDate(response.Data[i].StartDate);
                                    tempExpiryDate = WinOfflineReader.Utils.DateConversion.Instance.convertExpiryDate(response.Data[i].ExpiryDate.ToString());

                                }

                                // Clear drops every key added earlier, ThumbImageURL and author
                                // included. The user-link statements below see only the keys added
                                // from here on.
                                htbl.Clear();
                                htbl.Add("BID", bookId);
                                htbl.Add("siteID", OfflineModel.Instance.currentSiteID);
                                htbl.Add("userID", userID);
                                // New links start as ready to download, with zero download
                                // progress and zero read counts.
                                htbl.Add("status", Enum.BookDownloadStatus.READY_TO_DOWNLOAD.Value);
                                htbl.Add("tempStartDate", tempStartDate);
                                htbl.Add("tempExpiryDate", tempExpiryDate);
                                htbl.Add("filesize", filesize);

                                if (OfflineModel.Instance.Scholar)
                                {
                                    // Scholar links store an empty file format.
                                    htbl.Add("BookFormat", "");
                                    // Scholar covers are recorded as "L" whether or not a preview
                                    // path exists. Without one, an empty image URL is stored.
                                    if (Scholar_response.Data.Products[i].PreviewPath != null)
                                    {
                                        Console.WriteLine("************* IF ****************");
                                        htbl.Add("imageUrl", Scholar_response.Data.Products[i].PreviewPath);
                                        type = "L";
                                    }
                                    else
                                    {
                                        Console.WriteLine("************* ELSE ****************");
                                        htbl.Add("imageUrl", "");
                                        type = "L";
                                    }
                                }
                                else
                                {
                                    htbl.Add("BookFormat", bookFmt);
                                    // The large image is preferred. An empty large URL falls back
                                    // to the medium image.
                                    if (String.IsNullOrEmpty(response.Data[i].LargeImageURL))
                                    {
                                        Console.WriteLine("************* IF ****************");
                                        htbl.Add("imageUrl", response.Data[i].MediumImageURL);
                                        type = "M";
                                    }
                                    else
                                    {
                                        Console.WriteLine("************* ELSE ****************");
                                        htbl.Add("imageUrl", response.Data[i].LargeImageURL);
                                        type = "L";
                                    }
                                }
                               
                                htbl.Add("applyrule", applyRule);
                                htbl.Add("no_of_pages", pages);
								htbl.Add("isVideoBook", bk);
								htbl.Add("institution_id", institutionId);

                                // One lookup serves both branches: a book the user already holds
                                // is updated, also on a first login.
                                DataTable result = objDBQuery.bscheckBook(bookId, OfflineModel.Instance.currentSiteID, userID, applyRule, institutionId);
                                // A first login that finds an existing link falls to the else
                                // branch, so the link is updated just as on later syncs.
                                if (firstlogin && result.Rows.Count == 0)
                                {
                                    if (result.Rows.Count == 0)
                                    {
                                        Console.WriteLine("First Login ::" + bookId);
                                        // The column list binds Bookindex to @p24, and there is no
                                        // @p23. download_site_status starts as "Active",
                                        // expiry_date empty, and the read position values at "0".
                                        cmd.CommandText = "INSERT INTO ioffline_site_user_book(site_id,user_id,dams_id,download_date,download_percent,download_status,lastread_date,lastread_page,read_count,bookthumbnailimage,download_site_status,subscription_start_date,subscription_end_date,expiry_date,fileformat,institution_id,applyrule,filesize,no_of_pages,lastread_chapter,BrightnessLevel,isVideoBook,Bookindex) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p24);";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["siteID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["userID"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", htbl["status"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["imageUrl"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p11", "Active"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p12", htbl["tempStartDate"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p13", htbl["tempExpiryDate"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p14", ""));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p15", htbl["BookFormat"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p16", htbl["institution_id"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p17", htbl["applyrule"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p18", htbl["filesize"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p19", htbl["no_of_pages"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p20", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p21", Enum.BrightnessLevel.DefaultBrigthtness.Value));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p22", htbl["isVideoBook"]));
                                        // Bookindex records the book's position in the fetch page,
                                        // counting from 1 (the first product stores "1"). Outside
                                        // the subscription-fetch pass it is left empty.
                                        if (CallSubscriptionFetchAPI)
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p24", (i+1).ToString()));
                                        else
                                        {
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p24", ""));

                                        }
									}
								}
                                else
                                {
                                    // Later syncs insert a missing link with the same values a
                                    // first login would use.
                                    if (result.Rows.Count == 0)
                                    {
                                        Console.WriteLine("Second Login ::" + bookId);
                                        cmd.CommandText = "INSERT INTO ioffline_site_user_book(site_id,user_id,dams_id,download_date,download_percent,download_status,lastread_date,lastread_page,read_count,bookthumbnailimage,download_site_status,subscription_start_date,subscription_end_date,expiry_date,fileformat,institution_id,applyrule,filesize,no_of_pages,lastread_chapter,BrightnessLevel,isVideoBook,Bookindex) VALUES(@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,@p18,@p19,@p20,@p21,@p22,@p24);";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["siteID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["userID"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["BID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", htbl["status"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", "0"));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["imageUrl"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p11", "Active"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p12", htbl["tempStartDate"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p13", htbl["tempExpiryDate"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p14", ""));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p15", htbl["BookFormat"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p16", htbl["institution_id"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p17", htbl["applyrule"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p18", htbl["filesize"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p19", htbl["no_of_pages"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p20", "0"));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p21", Enum.BrightnessLevel.DefaultBrigthtness.Value));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p22", htbl["isVideoBook"]));
                                        if (CallSubscriptionFetchAPI)
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p24", (i+1).ToString()));
                                        else
                                        {
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p24", ""));

                                        }
                                    }
                                    else
                                    {
                                        // The Scholar update also rewrites Bookindex with the
                                        // local loop position plus one, and leaves fileformat
                                        // alone. The non-Scholar update sets fileformat and leaves
                                        // Bookindex as it is.
                                        if (OfflineModel.Instance.Scholar)
                                        {
                                            cmd.CommandText = "UPDATE ioffline_site_user_book set bookthumbnailimage=@p1,subscription_start_date=@p2,subscription_end_date=@p3,institution_id=@p5,applyrule=@p6,filesize=@p7,no_of_pages=@p8,Bookindex=@p24 WHERE site_id=@p9 and user_id=@p10 and dams_id = @p11;";
                                        }
                                        else
                                        {
                                            cmd.CommandText = "UPDATE ioffline_site_user_book set bookthumbnailimage=@p1,subscription_start_date=@p2,subscription_end_date=@p3,fileformat=@p4,institution_id=@p5,applyrule=@p6,filesize=@p7,no_of_pages=@p8 WHERE site_id=@p9 and user_id=@p10 and dams_id = @p11;";
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p4", htbl["BookFormat"]));
                                        }

                                        // "@" only marks that a local cover file already exists.
                                        // When there is none, the server's image URL is stored
                                        // instead, so the thumbnail can still be downloaded.
                                        if (!htbl.ContainsKey("ThumbImageURL") || string.IsNullOrEmpty(htbl["ThumbImageURL"].ToString()))
                                        {
                                            // htbl was cleared before the user-link keys were
                                            // added, so this branch is the one taken and the
                                            // server image URL is stored.
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["imageUrl"]));
                                        }
                                        else
                                        {
                                            cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p1", htbl["ThumbImageURL"]));
                                        }

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p2", htbl["tempStartDate"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p3", htbl["tempExpiryDate"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p5", htbl["institution_id"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p6", htbl["applyrule"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p7", htbl["filesize"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p8", htbl["no_of_pages"]));

                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p9", htbl["siteID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p10", htbl["userID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p11", htbl["BID"]));
                                        // Added for both update forms, but only the Scholar
                                        // statement names @p24.
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@p24", (i+1).ToString()));
                                    }
                                }

                                Console.WriteLine(siteID.ToString() + " // worker_DoWork // " + userID);

                                // largeImg only records that at least one book reached this point
                                // in the current request.
                                if (!largeImg)
                                {
                                    largeImg = true;
                                }
                                try
                                {
								    // Runs the user-link insert or update. The returned row count
								    // is not checked.
								    int count = cmd.ExecuteNonQuery();
									// While the subscription-fetch pass is running, every saved
									// row is also flagged as last accessed. The row is matched by
									// its own site, user and book id parameters, so inserted and
									// updated rows are both flagged.
									if (CallSubscriptionFetchAPI)
									{
                                        // The row is matched through separate @la parameters, so
                                        // this statement does not depend on the names the insert
                                        // or update used.
                                        cmd.CommandText = "UPDATE ioffline_site_user_book set Lastaccess='True'  WHERE site_id=@la1 and user_id=@la2 and dams_id = @la3;";
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@la1", htbl["siteID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@la2", htbl["userID"]));
                                        cmd.Parameters.Add(new System.Data.SQLite.SQLiteParameter("@la3", htbl["BID"]));
										int count1 = cmd.ExecuteNonQuery();
                                    }
								}
                                catch (System.Data.SQLite.SQLiteException sqlEx)
                                {
                                    if (sqlEx.ResultCode == System.Data.SQLite.SQLiteErrorCode.Constraint)
                                    {
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Message  ::--304--::  " + ex.ToString());
                        }
                        // Explicit collection after each book limits memory use while large pages
                        // are processed.
                        GC.Collect();
                    }

                    // All deletes and upserts for a page are committed in one transaction. A
                    // commit failure is only logged, and the page's changes are lost.
                    try
                    {
                        trans.Commit();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Message :-88-: " + ex.ToString());
                    }
                }
                // The connection and command are released after the using block has committed or
                // rolled back the transaction.
                conn.Close();
                conn.Dispose();
                cmd.Dispose();
                GC.Collect();
                // Elapsed time of the page write, in milliseconds.
                TimeSpan ts = DateTime.Now - beforDT;
                int millisecs = (int)ts.TotalMilliseconds;
            }
            catch (Exception E)
            {
                Console.WriteLine("Message :-90-: " + E.ToString());
            }
        }

        /// <summary>
        /// Stores the marker under the current siteID, so the field must still name the site whose
        /// reply is being handled.
        /// </summary>
        private void updateSyncDate(string timeStamp)
        {
            DBQueryManager.Instance.bsupdateSyncDate(siteID.ToString(), timeStamp);
        }

        /// <summary>
        /// The account fields are refreshed from the given index before building requests. Removed
        /// products are always requested, and added products only for non-enterprise accounts.
        /// </summary>
        private void ScholarSubscribtion(int val)
        {
            // The same account fields syncBoolshelfPreExecute sets, loaded again so the removal
            // handler deletes for this account's site and user.
            siteUrl = BookShelfViewModel.Instance.Accounts[val].site_url;
            uid = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
            userID = BookShelfViewModel.Instance.Accounts[val].user_id.ToString();
            siteID = BookShelfViewModel.Instance.Accounts[val].site_id;
            OfflineModel.Instance.currentSiteID = BookShelfViewModel.Instance.Accounts[val].site_id.ToString();

            try
            {
                Console.WriteLine(" ScholarSubscribtion  ::  SyncBookshelf.....");
                resReceived = false;
                largeImg = false;
                // The removed and added requests carry their parameters in the URL, so this array
                // stays empty.
                string[] _params = { };

                // Adds another copy of the Scholar reply handler. The removed and added requests
                // report through their own events.
                RESTService.Instance.SyncCompletedEventScholar += new RESTService.SyncCompletedEventHandlerScholar(resultHandler);
                if (OfflineModel.Instance.Token == "")
                {
                    // Token loading matches the fallback path, except that IsClassRoom is not
                    // recalculated here.
                    OfflineModel.Instance.Token = DBQueryManager.Instance.getScholarToken(userID, siteID);
                    OfflineModel.Instance.ParsedToken = Newtonsoft.Json.JsonConvert.DeserializeObject<Json.Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token));
                    Enum.AccountType.ScholarBussinessmodel(Newtonsoft.Json.JsonConvert.DeserializeObject<Json.Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));
                }

                StringBuilder removeURL = new StringBuilder();
                StringBuilder addURL = new StringBuilder();
                // This marker comes from GetSyncdate_Scholar, a separate query from the
                // bsGetSyncDate marker used for the catalogue request.
                string syncdate = DBQueryManager.Instance.GetSyncdate_Scholar(siteID.ToString());
                // This rebuilds the separators the same way as the sync-date code above. For
                // example, "20240115T103000" becomes "2024-01-15T10:30:00". A shorter stored value
                // makes Insert throw, and the outer catch logs it.
                syncdate = syncdate.Insert(4, "-");
                syncdate = syncdate.Insert(7, "-");
                syncdate = syncdate.Insert(13, ":");
                syncdate = syncdate.Insert(16, ":");

                // Sends the current page number, 100 items per page and the rebuilt marker as
                // timeStamp, so only removals since the stored sync are requested.
                removeURL.Append(siteUrl).Append("/catalog/v1/subscriptions:removed").Append("?")
                    .Append("page-number=" + OfflineModel.Instance.pagenumber.ToString())
                    .Append("&page-size=100")
                    .Append("&timeStamp=" + syncdate);

                // The removal handler detaches itself when it runs, so it is attached again before
                // each request.
                RESTService.Instance.RemovedProductsComplete += new RESTService.RemovedProductsCompleteCompletedEventHandler(resultHandler);
                RESTService.Instance.HttpPostSyncBookshelfgetRemovedProducts(removeURL.ToString());

                addURL.Append(siteUrl).Append("/catalog/v1/subscriptions:added").Append("?")
                    .Append("page-number=" + OfflineModel.Instance.pagenumber.ToString())
                    .Append("&page-size=100")
                    .Append("&timeStamp=" + syncdate);

                // Enterprise accounts get their additions through the subscriptions:fetch and
                // catalogue passes instead.
                if (!OfflineModel.Instance.Enterprise)
                {
                    // The added-products reply goes to the resultHandler overload that matches
                    // this delegate.
                    RESTService.Instance.AddedProductsComplete += new RESTService.AddedProductsCompleteCompletedEventHandler(resultHandler);
                    RESTService.Instance.HttpPostSyncBookshelfgetAddedProducts(addURL.ToString());
                }
            }
            catch (Exception E)
            {
                Console.WriteLine("Message :-3-: " + E.ToString());
            }
        }
    }
}
