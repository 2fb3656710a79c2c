/*
 * A WPF user control shows one account from BookShelfViewModel.Instance.AccountsNor with its name,
 * its last sync time, a sync button and a logout button. A sync click starts a chain of commands,
 * each one started from the completion handler of the one before: site configuration, then
 * SyncBookshelfCommand on the thread pool, then an account queue command and a book status
 * refresh, then an all-books load. After that the control resets its labels, reselects a shelf,
 * queues a SyncCommand and loads thumbnails. The handlers share the indx and syncTime fields,
 * which the sync click sets before the chain starts. Logout asks for confirmation, checks
 * connectivity and runs LogoutCommand. Its completion handler then picks one of three next
 * screens, depending on branding and on how many accounts and books remain.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Properties;
using System.Diagnostics;

namespace WinOfflineReader.View
{
    public partial class BSCustomLogoutItem : UserControl
    {
        /// <summary>
        /// These four identifiers are copied as strings in the constructor and are not refreshed
        /// later. Logout and the all-books request use these copies, not a fresh read of
        /// AccountsNor.
        /// </summary>
        String site_id;
        String user_type;
        String site_URL;
        String user_id;
        /// <summary>
        /// Set to a provisional value when sync is clicked and replaced by the server's time if one
        /// comes back. bookshelf_CompleteEvent then shows it.
        /// </summary>
        DateTime syncTime;
        /// <summary>
        /// Assigned only in the sync click handler. Later completion handlers read it, so they use
        /// whichever index was clicked last.
        /// </summary>
        int indx;

        /// <summary>
        /// Registered with bubble routing, so handlers on ancestor elements can listen for it.
        /// </summary>
        public static readonly RoutedEvent LoginScreenEvent = EventManager.RegisterRoutedEvent("LoginScreen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BSCustomLogoutItem));

        public BSCustomLogoutItem(int indx)
        {
            InitializeComponent();
            // indx must be a valid position in AccountsNor; every later lookup in this control
            // reuses it.
            AccountModel account = BookShelfViewModel.Instance.AccountsNor[indx];
            this.site_id = account.site_id.ToString();
            this.user_id = account.user_id.ToString();
            this.site_URL = account.site_url.ToString();
            this.user_type = account.usertype.ToString();
            // Both buttons carry the account index in Tag so the click handlers can find the
            // account again.
            this.logout.Tag = indx;
            this.sync.Tag = indx;
            this.user.Text = account.username.ToString();
            this.user.ToolTip = account.username.ToString();
            if(account.last_sync_date=="")
                account.last_sync_date = "0";
            DateTime time = DateConversion.Instance.UnixTimeStampToDateTime(Convert.ToDouble(account.last_sync_date));
            // Dates are compared as formatted "dd-MM-yyyy" strings. A sync earlier today shows a
            // time such as "03:45 PM"; any other day shows a day-month-year date.
            if (time.Date.ToString("dd-MM-yyyy") == DateTime.Today.Date.ToString("dd-MM-yyyy"))
            {
                this.syncDtae.Text = time.ToString("hh:mm tt");
            }
            else
            {
                this.syncDtae.Text = time.ToString("dd-MM-yyyy");
            }

            ResourceDictionary dict = new ResourceDictionary();
            // The URI is relative to the assembly named in OfflineModel, so the style dictionary
            // is loaded from that assembly's resources.
            dict.Source = new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/BookShelfStyle.xaml", System.UriKind.RelativeOrAbsolute);
            // For this branding, the explanatory text is hidden and the logout button switches to
            // the style from that dictionary.
            if((OfflineModel.Instance.publisher_branding == Properties.Resources.ELSBR_Reader))
            {
                this.customeLogoutText.Visibility = Visibility.Collapsed;
                this.logout.Style = dict["ELSBRCustomLoginButton"] as Style;
            }
        }

        public void sync_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Reads the index back from the button's Tag; the shared field is overwritten here
                // before any command runs.
                indx = Convert.ToInt32(sync.Tag);
                String siteUrl = BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString();
                String uid = BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                String site_id = BookShelfViewModel.Instance.AccountsNor[indx].site_id.ToString();
                // Sets a global flag that other parts of the program can read while the sync is in
                // progress.
                OfflineModel.Instance.syncClicked = true;
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
                {
                    this.sync.Content = Properties.Resources.Syncing;
                    // Provisional sync time: seconds from convertDate(now) added to the epoch. It
                    // is shown only if the server does not return a positive lastSyncTime.
                    syncTime = new DateTime(1970, 1, 1);
                    syncTime = syncTime.AddSeconds(DateConversion.Instance.convertDate(System.DateTime.Now.ToString()));
                    this.UpdateLayout();
                    SiteConfigurationCommand siteConfigCommand = new SiteConfigurationCommand()
                    {
                        siteUrl = BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString(),
                        uid = BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString(),
                        userID = BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString(),
                        siteID = BookShelfViewModel.Instance.AccountsNor[indx].site_id,
                        userType = BookShelfViewModel.Instance.AccountsNor[indx].usertype.ToString()
                    };
                    siteConfigCommand.CompleteEvent += new AbstractCommand.Complete(siteConfigCommand_CompleteEvent);
                    siteConfigCommand.ErrorEvent += new AbstractCommand.Error(siteConfigCommand_ErrorEvent);
                    // Scholar builds take the site configuration from offline data in AccountsNor;
                    // the others call execute to fetch it. Both completion handlers are empty, so
                    // the sync below does not wait for either one.
                    if (OfflineModel.Instance.Scholar)
                    {
                        siteConfigCommand.setOfflineCongif(BookShelfViewModel.Instance.AccountsNor[indx].site_id, BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString(), BookShelfViewModel.Instance.AccountsNor[indx].usertype);
                    }
                    else
                        siteConfigCommand.execute();

                    // siteID is parsed with Convert.ToInt32, so a site id outside the int range
                    // throws. The empty catch below then swallows that.
                    SyncBookshelfCommand syncBookDetails = new SyncBookshelfCommand()
                    {
                        uid = BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString(),
                        siteID = Convert.ToInt32(BookShelfViewModel.Instance.AccountsNor[indx].site_id),
                        siteUrl = siteUrl,
                        userID = uid
                    };
                    // Published globally before the sync runs, so other code can tell which site
                    // is syncing.
                    OfflineModel.Instance.currentSiteID = syncBookDetails.siteID.ToString();
                    syncBookDetails.CompleteEvent += new AbstractCommand.Complete(syncBookDetails_CompleteEvent);
                    syncBookDetails.ErrorEvent += new AbstractCommand.Error(syncBookDetails_ErrorEvent);
                    // execute runs on a pool thread, so the UI thread stays free during the
                    // bookshelf sync; the dispatcher call returns at once.
                    System.Threading.ThreadPool.QueueUserWorkItem((_) =>
                    {
                        syncBookDetails.execute();
                    });
                }));
            }
            catch (Exception ex)
            {
            }
        }
        private void syncBookDetails_ErrorEvent(string msg)
        {
        }
        /// <summary>
        /// The next link in the sync chain after the bookshelf sync finishes. It records the server
        /// time and starts the status refresh.
        /// </summary>
        void syncBookDetails_CompleteEvent(object sender, EventArgs e)
        {
            try
            {
                SyncBookshelfCommand data = sender as SyncBookshelfCommand;
                // Only a positive server time replaces the provisional value. For example,
                // lastSyncTime 90 gives 90 seconds after the epoch before local conversion.
                if (data.lastSyncTime > 0)
                {
                    syncTime = new DateTime(1970, 1, 1);
                    syncTime = syncTime.AddSeconds(data.lastSyncTime);
                    // TimeZone.ToLocalTime treats the unspecified-kind epoch value as UTC and
                    // shifts it to local time. The provisional value set on click is not shifted
                    // this way.
                    System.TimeZone tz = System.TimeZone.CurrentTimeZone;
                    syncTime = tz.ToLocalTime(syncTime);
                }
                BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                // The account queue command runs before the status refresh is requested.
                AccountQueueCommand acCmd = new AccountQueueCommand();
                acCmd.execute();
                // A REFRESHSTATUS request; when it completes, updatedbookDetails_CompleteEvent
                // loads all books.
                BooksDetailsCommand booksCommand = new BooksDetailsCommand()
                {
                    action = Enum.ShelvesEvent.REFRESHSTATUS.Value
                };

                booksCommand.CompleteEvent += new AbstractCommand.Complete(updatedbookDetails_CompleteEvent);
                booksCommand.execute();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads all books for this control's site. The site comes from the constructor copy of
        /// site_id, not from indx.
        /// </summary>
        void updatedbookDetails_CompleteEvent(object sender, EventArgs e)
        {
            try
            {
                BooksDetailsCommand allBooksCmd = new BooksDetailsCommand();
                // The global shelves event is set to PUBLISHERBOOKS even though this request's own
                // action is ALLBOOKS.
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                allBooksCmd.action = ShelvesEvent.ALLBOOKS.Value;
                // A blank AccountModel serves only to carry the site id; its other fields keep
                // their defaults.
                AccountModel acm = new AccountModel();
                acm.site_id = Convert.ToInt64(this.site_id);
                allBooksCmd.obj = acm;
                allBooksCmd.CompleteEvent += new AbstractCommand.Complete(bookshelf_CompleteEvent);
                allBooksCmd.ErrorEvent += new AbstractCommand.Error(bookshelf_ErrorEvent);
                allBooksCmd.execute();
            }
            catch (Exception ex)
            {
            }
        }

        private void bookshelf_ErrorEvent(string msg)
        {
        }
        /// <summary>
        /// The last link in the sync chain. UI work goes through Dispatcher.Invoke, so this handler
        /// can run on any thread.
        /// </summary>
        void bookshelf_CompleteEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,new Action(delegate
            {
                this.sync.Content = Properties.Resources.SyncNow;
                // Always shown as a time of day, even when syncTime is not today.
                this.syncDtae.Text = syncTime.ToString("hh:mm tt");
                try
                {
                    // Clearing the search text and the stored search content lets the refreshed
                    // list show every book. The empty catch hides failures, such as a main window
                    // that is not an Offline.
                    BSToolBar.Instance.SearchTextBox.Text = "";
                    OfflineModel.Instance.SearchContent = "";
                    ((Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.ListRefresh();
                }
                catch { }
            }));
                    
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
            if (OfflineModel.Instance.publisher_branding != ApplicationName.PublisherReader.Value)
            {
                // If another publisher is selected, selecting this index reloads that shelf; if it
                // is already selected, the current book view is drawn again instead.
                if (ShelvesView.Instance.RetailLogin.publisherList.SelectedIndex != indx)
                    ShelvesView.Instance.PublishershelfSelection(indx);
               else
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);                    
            }
            else
            {
                // Publisher-reader branding always returns to the first shelf, or redraws the view
                // if that shelf is already selected.
                if (ShelvesView.Instance.shelvesList.SelectedIndex != 0)
                    ShelvesView.Instance.shelvesList.SelectedIndex = 0;
                else
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);                
            }
            }));
            // Values are read now, before queuing, so the worker uses this account even if the
            // collection changes later.
            String siteUrl = BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString();
            String uid = BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
            String siteid = BookShelfViewModel.Instance.AccountsNor[indx].site_id.ToString();     
            System.Threading.ThreadPool.QueueUserWorkItem((_) =>
            {
                SyncCommand syncCmd = new SyncCommand()
                {
                    siteUrl = siteUrl,
                    uid = uid,
                    site_id = siteid,
                    action = ""
                };
                // Names the worker thread with the user and site ids, for example "SYNC 12 3".
                System.Threading.Thread.CurrentThread.Name = "SYNC " + syncCmd.uid + " " + syncCmd.site_id;
                syncCmd.execute();
            });
            // Starts after the full sync is only queued, so thumbnails load while SyncCommand may
            // still be running.
            ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
            thumbnailCmd.CompleteEvent += new AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
            thumbnailCmd.ErrorEvent += new AbstractCommand.Error(thumbnailCmd_ErrorEvent);
            thumbnailCmd.execute();
        }

        private void thumbnailCmd_ErrorEvent(string msg)
        {
        }

        /// <summary>
        /// Each completed thumbnail is handed to updateThumb on a new dedicated thread. The
        /// dispatcher call only wraps creating and starting that thread.
        /// </summary>
        void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                try
                {
                    ThumbnailDetailsCommand data = sender as ThumbnailDetailsCommand;
                    Thread t = new Thread(() => BSShelvesBookPanelView.Instance.updateThumb(data.dams_id, data.thumbFile));
                    t.Start();
                }
                catch (Exception ex)
                {
                }
            }));
        }

        private void siteConfigCommand_ErrorEvent(string msg)
        {
        }

        private void siteConfigCommand_CompleteEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Logout flow: clear the search, confirm with the user, require connectivity, then run
        /// LogoutCommand.
        /// </summary>
        private void logout_Click(object sender, RoutedEventArgs e)
        {
            BSToolBar.Instance.SearchTextBox.Text = "";
            OfflineModel.Instance.SearchContent = "";
            String message = "";
            // The customLogin flag picks the "Sign out" wording; otherwise "Logout" is used.
            if (OfflineModel.Instance.customLogin)
            {
                message = Properties.Resources.txtAlltheDataRemove + " " + Properties.Resources.Sign_out + " ?";
            }
            else
            {
                message = Properties.Resources.txtAlltheDataRemove + " " + Properties.Resources.Logout + " ?";
            }
            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            // The dialog is shown before the connectivity check, so the user answers first.
            MessageBoxResult result = MessageBox.Show(message, "", button, icon);
            // If the check fails, the user only sees a toast and nothing is logged out, whatever
            // they answered.
            if (!RESTService.Instance.IsInternetAvailable("http://www.google.com/"))
            {
                Toast.Show(Properties.Resources.Please_Check_InternetConnection);
            }
            else
            {
                switch (result)
                {
                    case MessageBoxResult.Yes:
                        // Switches the panel to the settings view before logging out.
                        BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                        LogoutCommand logoutUserCommand = new LogoutCommand()
                        {
                            site_id = this.site_id,
                            user_id = this.user_id,
                            user_type = user_type,
                            siteUrl = this.site_URL
                        };
                        logoutUserCommand.CompleteEvent += new AbstractCommand.Complete(logoutUserCommand_CompleteEvent);
                        logoutUserCommand.execute();
                        break;
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Cancel:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after LogoutCommand finishes and decides where the user lands.
        /// </summary>
        void logoutUserCommand_CompleteEvent(object sender, EventArgs e)
        {
            if (OfflineModel.Instance.socialLogin)
            {
                // For social login, the overlay is hidden, the window is re-enabled and the
                // progress ring is stopped. This happens only when that overlay is still in the
                // main grid.
                if (((Offline)Application.Current.MainWindow).mainGrid.Children.Contains(((Offline)Application.Current.MainWindow).txtBlk))
                {
                    (System.Windows.Application.Current.MainWindow as Offline).IsEnabled = true;
                    (System.Windows.Application.Current.MainWindow as Offline).txtBlk.Visibility = Visibility.Collapsed;
                    (System.Windows.Application.Current.MainWindow as Offline).UpdateLayout();
                    (System.Windows.Application.Current.MainWindow as Offline).progressRing.IsActive = false;
                }
            }

            // Under any branding other than IPCReader, logging out the last books sends the user
            // to the login screen; the routed event bubbles up to ancestor handlers.
            if (OfflineModel.Instance.publisher_branding != WinOfflineReader.Enum.ApplicationName.IPCReader.Value && WinOfflineReader.ViewModel.BooksViewModel.instance.AllBooksCount == 0)
            {
                BSShelvesBookPanelView.Instance.SortRefresh();
                this.RaiseEvent(new RoutedEventArgs(BSSettingsItemView.LoginScreenEvent));
            }
            else if (BookShelfViewModel.Instance.Accounts.Count == 0 && BooksViewModel.instance.AllBooksCount == 0)
            {
                if (ShelvesView.Instance.shelvesList != null)
                {
                    // An index of -1 clears both shelf selections so no stale account stays
                    // highlighted.
                    ShelvesView.Instance.shelvesList.SelectedIndex = -1;

                }
                if (ShelvesView.Instance.RetailLogin != null)
                {
                    ShelvesView.Instance.RetailLogin.publisherList.SelectedIndex = -1;
                    
                }               
                OfflineModel.Instance.currentPage = Screen.GETBOOKS.Value;
                // Both reloads are queued with BeginInvoke rather than run inline; they run in the
                // order they were queued.
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    BSShelvesBookPanelView.Instance.getBooksViews();
                }));
                this.Dispatcher.BeginInvoke(new Action(delegate
                {
                    ShelvesView.Instance.getPublisherList();
                }));
                ShelvesView.DoEvents();
            }
            else
            {
                // Accounts or books remain, so the control falls back to the downloaded books on
                // the first shelf, updates the count and redraws.
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
                BooksViewModel.instance.GetBooks(ShelvesEvent.DOWNLOADEDBOOKS.Value, null);
                ShelvesView.Instance.shelvesList.SelectedIndex = 0;
                ShelvesView.Instance.bookCountShow();
                BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
            }
        }

        private void supportConact_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the operating system open the link's URI in its default
            // handler.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            // Marking the event handled stops WPF from trying to navigate to the link itself.
            e.Handled = true;
        }
    }
}
