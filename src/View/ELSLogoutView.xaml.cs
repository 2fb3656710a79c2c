/*
 * Shows the first signed-in account's publisher name, support text and last sync time, and handles
 * the sync, personalization and logout actions for that account. Syncing is a chain of commands: a
 * click queues SyncBookshelfCommand on the thread pool. Its completion runs BooksDetailsCommand
 * for all books. That completion starts a background SyncCommand for institutional or normal
 * accounts and a ThumbnailDetailsCommand, whose result is drawn on a separate thread. Logout asks
 * for confirmation, runs LogoutCommand, and its completion picks the next screen from the
 * remaining books and accounts. Every handler reads its account from index 0 of accountsArrColl.
 */
using System;
using System.IO;

namespace WinOfflineReader.View
{
    public partial class ELSLogoutView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Registered with bubble routing, so a handler on any ancestor element can receive the
        /// "LoginScreen" event.
        /// </summary>
        public static readonly global::System.Windows.RoutedEvent LoginScreenEvent = global::System.Windows.EventManager.RegisterRoutedEvent("LoginScreen", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(global::WinOfflineReader.View.ELSLogoutView));
        public Offline wnd;
        private string site_id;
        /// <summary>
        /// Copied into each SyncBookshelfCommand that a sync click creates; it starts out as an
        /// empty string.
        /// </summary>
        public string userType = "";
        private string site_URL;
        private DateTime syncTime;
        private string user_type;
        private int indx;


        /// <summary>
        /// Builds the header texts from accountsArrColl[0], so that collection must hold at least
        /// one account or the indexing throws.
        /// </summary>
        public ELSLogoutView(int indx)
        {
            this.InitializeComponent();

            // Both branches append the publisher name to the text set in XAML; only non-"CP"
            // accounts show the support message, with the username appended to it.
            if (ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].usertype.ToString() == "CP")
            {
                supportMsg.Visibility = System.Windows.Visibility.Collapsed;
                elsusername.Text = elsusername.Text + ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].publishername;
            }
            else
            {
                supportMsg.Visibility = System.Windows.Visibility.Visible;
                elsusername.Text = elsusername.Text + ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].publishername;
                supportMsg.Text = supportMsg.Text + ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].username;
            }

            Model.AccountModel accountdata = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0];
            // last_sync_date is read as a Unix timestamp and converted to a DateTime before being
            // formatted below.
            DateTime
                last_sync_time =
                    Utils.DateConversion.Instance.UnixTimeStampToDateTime(Convert.ToDouble(accountdata.last_sync_date));
            
            
                        DateTime d1 = last_sync_time.Date;
                        String d2 = d1.ToString("dd-MM-yyyy");
                        DateTime d3 = DateTime.Today.Date;
            
                        // Both dates are formatted as day-month-year strings, so the comparison
                        // ignores time of day. A sync today at 14:05 shows "02:05 PM"; a sync on
                        // any earlier day shows the day-month-year text instead.
                        if (d2 == d3.ToString("dd-MM-yyyy"))
                        {
                            this.synctime.Text = last_sync_time.ToString("hh:mm tt");
                        }
                        else {
                            this.synctime.Text = last_sync_time.ToString("dd-MM-yyyy");
                        }
                    }

        public System.Collections.ObjectModel.ObservableCollection<Model.AccountModel> accountData { get; set; }




        /// <summary>
        /// Switches the panel to the settings view first; only "CP" accounts then open the social
        /// login window.
        /// </summary>
        private void els_institute_personalization_Click(object sender, System.Windows.RoutedEventArgs e)
    {
            BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
            if (ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].usertype.ToString() == "CP")
        {
                // The stored SocialLogin window is replaced with a new instance unless it is the
                // active window.
                if (!Model.OfflineModel.Instance.SociallogWin.IsActive)
                Model.OfflineModel.Instance.SociallogWin = new SocialLogin();
            Model.OfflineModel.Instance.SociallogWin.ReInit(Model.OfflineModel.Instance.socialLoginURL);
            // Closing the login window calls the main window's LoginScreenClose; ShowDialog blocks
            // this handler until the window is closed.
            Model.OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(((Offline)System.Windows.Application.Current.MainWindow).LoginScreenClose);
            Model.OfflineModel.Instance.SociallogWin.ShowDialog();
        }
            
    }

    



    /// <summary>
    /// First step of the sync chain: the command is filled on the UI thread, then its execute call
    /// is queued on the thread pool so the click returns at once.
    /// </summary>
    private void sync_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        try
        {
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
            delegate ()
            {
                Commands.SyncBookshelfCommand syncBookDetails = new Commands.SyncBookshelfCommand();
                syncBookDetails.userType = userType;
                syncBookDetails.uid = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].user_id.ToString();
                syncBookDetails.siteID = Convert.ToInt64(Model.OfflineModel.Instance.pub_SiteId);
                Model.OfflineModel.Instance.currentSiteID = Model.OfflineModel.Instance.pub_SiteId;
                syncBookDetails.siteUrl = Model.OfflineModel.Instance.pub_SiteURL;
                    syncBookDetails.userID = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].user_id.ToString();
                // Removing the handler before adding it leaves exactly one CompleteEvent
                // subscription to this view on the command.
                syncBookDetails.CompleteEvent -= syncBookDetails_CompleteEvent;
                syncBookDetails.CompleteEvent += syncBookDetails_CompleteEvent;
                syncBookDetails.ErrorEvent += syncBookDetails_ErrorEvent;
                System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    syncBookDetails.execute();
                });
            }));
        }

        catch (Exception)
        {
            }
    }
    private void syncBookDetails_ErrorEvent(string msg)
    {
        System.Console.WriteLine("syncBookshelf_ErrorEvent" + msg);
    }
    /// <summary>
    /// Second step of the chain: it requests details for all books and records ALLBOOKS as the
    /// current shelves event in the shared model.
    /// </summary>
    private void syncBookDetails_CompleteEvent(object sender, EventArgs e)
    {
        try
        {

            Commands.BooksDetailsCommand getBookDetails = new Commands.BooksDetailsCommand();
            Model.OfflineModel.Instance.ShelvesEvent = Enum.ShelvesEvent.ALLBOOKS.Value;
            getBookDetails.action = Enum.ShelvesEvent.ALLBOOKS.Value;

            getBookDetails.CompleteEvent -= updatedbookDetails_CompleteEvent;
            getBookDetails.CompleteEvent += updatedbookDetails_CompleteEvent;

            getBookDetails.ErrorEvent -= bookshelf_ErrorEvent;
            getBookDetails.ErrorEvent += bookshelf_ErrorEvent;

                getBookDetails.execute();
                }
        catch (Exception)
        {
            }
    }
    private void bookshelf_ErrorEvent(string msg)
    {

    }
    /// <summary>
    /// Third step of the chain. Account values are copied into locals before queuing, so the worker
    /// thread uses the strings read at this moment.
    /// </summary>
    private void updatedbookDetails_CompleteEvent(object sender, EventArgs e)
        {


        if (ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].usertype.ToString() == Enum.AccountType.INSTITUTIONAL_USER.Value || ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].usertype.ToString() == Enum.AccountType.NORMAL.Value)
            {
            string siteUrl = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].site_url.ToString();
            string uid = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].user_id.ToString();
            string siteid = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].site_id.ToString();
            System.Threading.ThreadPool.QueueUserWorkItem(_ =>
                {
                    Commands.SyncCommand syncCmd = new Commands.SyncCommand();
                syncCmd.siteUrl = siteUrl;
                syncCmd.uid = uid;
                syncCmd.site_id = siteid;
                syncCmd.action = "";
                // Naming the pool thread with the user id and site id makes the sync work
                // identifiable while it runs.
                System.Threading.Thread.CurrentThread.Name = "SYNC " + syncCmd.uid + " " + syncCmd.site_id;
                syncCmd.execute();
                });
            }
            // The thumbnail command runs for every account type, whether or not the sync command
            // was queued above.
            Commands.ThumbnailDetailsCommand thumbnailCmd = new Commands.ThumbnailDetailsCommand();
            thumbnailCmd.CompleteEvent += thumbnailCmd_CompleteEvent;
            thumbnailCmd.ErrorEvent += thumbnailCmd_ErrorEvent;
            thumbnailCmd.execute();
        }
    private void thumbnailCmd_ErrorEvent(string msg)
    {
    }
    /// <summary>
    /// Reads dams_id and thumbFile from the completed command passed as sender, then updates the
    /// thumbnail on a new dedicated thread.
    /// </summary>
    private void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
    {
        System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
        delegate ()
        {
            try
            {
                Commands.ThumbnailDetailsCommand data = sender as Commands.ThumbnailDetailsCommand;

                    System.Threading.Thread thumbThread = new System.Threading.Thread(() => BSShelvesBookPanelView.Instance.updateThumb(data.dams_id, data.thumbFile));
                thumbThread.Start();
            }
            catch (Exception)
            {
                }
        }));
    }

        /// <summary>
        /// Fills itemGrid with one child view per matching account, and the kind of view depends on
        /// the branding. With PublisherReader branding, each "normal" account clears the grid
        /// before adding its view, so only the last one stays. For example, accounts [normal, CP,
        /// normal] leave only the view for index 2.
        /// </summary>
        public void AddItems()
        {
            if (Model.OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera || Model.OfflineModel.Instance.publisher_branding == Properties.Resources.ELSBR_Reader)
            {
                for (int i = 0; i < ViewModel.BookShelfViewModel.Instance.AccountsNor.Count; i++)
                {
                    if (ViewModel.BookShelfViewModel.Instance.AccountsNor[i].usertype != "CP")
                    {
                        // Each non-"CP" account gets its own ELSLogoutView, built with that
                        // account's index.
                        itemGrid.Children.Add(new ELSLogoutView(i));
                    }
                }
            }
            else if (Model.OfflineModel.Instance.publisher_branding== Enum.ApplicationName.PublisherReader.Value)
            {
                // With no accounts, a publisher login view is shown, and its login button is wired
                // to login_Click.
                if (ViewModel.BookShelfViewModel.Instance.AccountsNor.Count == 0)
                {
                    BSPublisherLoginView item = new BSPublisherLoginView();
                    item.login.Click += new System.Windows.RoutedEventHandler(login_Click);
                    itemGrid.Children.Add(item);
                }
                else
                {
                    for (int i = 0; i < ViewModel.BookShelfViewModel.Instance.AccountsNor.Count; i++)
                    {
                        if (ViewModel.BookShelfViewModel.Instance.AccountsNor[i].usertype == "normal")
                        {
                            itemGrid.Children.Clear();
                            itemGrid.Children.Add(new BSSettingsItemView(i));
                        }
                    }
                }
            }
        }
    private void login_Click(object sender, System.Windows.RoutedEventArgs e)
    {
    }
    /// <summary>
    /// With customLogin set, this strips the text's last character and every repeat of it at the
    /// end, so "Name::" becomes "Name". The text must be non-empty because it indexes Length-1.
    /// </summary>
    private void TextBlock_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        if (Model.OfflineModel.Instance.customLogin) {
            System.Windows.Controls.TextBlock myText = sender as System.Windows.Controls.TextBlock;
            String textValue =  myText.Text;
            myText.Text = textValue.TrimEnd(textValue[textValue.Length-1]);
                }

    }
    /// <summary>
    /// Logs the click to the log file and console, then clears the toolbar search box before asking
    /// for confirmation. The question ends with the Sign_out wording for custom login and the
    /// Logout wording otherwise.
    /// </summary>
    private void els_Inst_logout_Click(object sender, System.Windows.RoutedEventArgs e)
    {

            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new string[] { "-----------------ELS Logout Clicked----------------------" });
            Console.WriteLine("--------------------------ELS Logout Clicked -------------------------");
            BSToolBar.Instance.SearchTextBox.Text = "";
        string message = "";
            if (Model.OfflineModel.Instance.customLogin)
            {
                message = Properties.Resources.txtAlltheDataRemove + " " + Properties.Resources.Sign_out + " ?";
        }
        else
        {
               message = Properties.Resources.txtAlltheDataRemove+" "+Properties.Resources.Logout+" ?";
        }
        

        System.Windows.MessageBoxButton button = System.Windows.MessageBoxButton.YesNo;
        System.Windows.MessageBoxImage icon = System.Windows.MessageBoxImage.Exclamation;
        System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(message, "", button, icon);

        switch (result)
        {
            // On Yes, the panel switches to the settings view and a LogoutCommand is sent with the
            // first account's ids, type and URL. The rest of the logout happens in
            // logoutUserCommand_CompleteEvent.
            case System.Windows.MessageBoxResult.Yes:
                BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                Commands.LogoutCommand logoutUserCommand = new Commands.LogoutCommand();
                logoutUserCommand.user_id = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].user_id.ToString();
                logoutUserCommand.site_id = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].site_id.ToString();
                logoutUserCommand.user_type = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].usertype.ToString();
                logoutUserCommand.siteUrl = ViewModel.BookShelfViewModel.Instance.accountsArrColl[0].site_url.ToString();
                logoutUserCommand.CompleteEvent += logoutUserCommand_CompleteEvent;
                logoutUserCommand.execute();
                break;
            case System.Windows.MessageBoxResult.No:
                break;
            case System.Windows.MessageBoxResult.Cancel:
                break;
        }        
    }
    /// <summary>
    /// Runs after the logout request finishes and chooses what to show next. With social login, any
    /// busy overlay in the main grid is removed first. Then one of three branches follows: the
    /// social logout page when no books remain outside IPCReader branding, the get-books screen
    /// when no accounts and no books remain, or the downloaded-books shelf otherwise.
    /// </summary>
    private void logoutUserCommand_CompleteEvent(object sender, EventArgs e)
        {
            File.AppendAllLines(Model.OfflineModel.Instance.LogFile, new string[] { "-----------------ELS Logout Clicked Complete ----------------------" });
            Console.WriteLine("--------------------------ELS Logout Clicked Complete -------------------------");
            if (Model.OfflineModel.Instance.socialLogin)
            {
                // The overlay text block is hidden and the progress ring stopped only when txtBlk
                // is actually a child of mainGrid.
                if (((Offline)System.Windows.Application.Current.MainWindow).mainGrid.Children.Contains(((Offline)System.Windows.Application.Current.MainWindow).txtBlk))
                {
                    ((Offline)System.Windows.Application.Current.MainWindow).IsEnabled = true;
                    ((Offline)System.Windows.Application.Current.MainWindow).txtBlk.Visibility =System.Windows.Visibility.Collapsed;
                    ((Offline)System.Windows.Application.Current.MainWindow).UpdateLayout();
                    ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = false;
                }
                
            }
            if (Model.OfflineModel.Instance.publisher_branding != Enum.ApplicationName.IPCReader.Value && ViewModel.BooksViewModel.instance.AllBooksCount == 0)
            {
               
                    BSShelvesBookPanelView.Instance.SortRefresh();
                    // The main window is hidden while the social logout page shows modally;
                    // IsLogOut marks this as a logout rather than a login.
                    if (!Model.OfflineModel.Instance.SociallogWin.IsActive)
                        Model.OfflineModel.Instance.SociallogWin = new SocialLogin();
                    Model.OfflineModel.Instance.SociallogWin.IsLogOut = true;
                    Model.OfflineModel.Instance.SociallogWin.ReInit(Model.OfflineModel.Instance.socialLogOutURL);
                    Model.OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(((Offline)System.Windows.Application.Current.MainWindow).LoginScreenClose);
                    ((Offline)System.Windows.Application.Current.MainWindow).Hide();
                    Model.OfflineModel.Instance.SociallogWin.ShowDialog();
            }
            else
            if (ViewModel.BookShelfViewModel.Instance.Accounts.Count == 0 && ViewModel.BooksViewModel.instance.AllBooksCount == 0)
            {
                // Shelf and publisher selections are cleared to -1 before switching the current
                // page to GETBOOKS.
                if (ShelvesView.Instance.shelvesList != null)
                {
                    ShelvesView.Instance.shelvesList.SelectedIndex = -1;
                }
                if (ShelvesView.Instance.RetailLogin != null)
                {
                    ShelvesView.Instance.RetailLogin.publisherList.SelectedIndex = -1;
                }
                Model.OfflineModel.Instance.currentPage = Enum.Screen.GETBOOKS.Value;
                // Both refreshes are queued on the dispatcher and run in the order they were
                // queued, after this point.
                this.Dispatcher.BeginInvoke(new Action(() => { BSShelvesBookPanelView.Instance.getBooksViews(); }));
                this.Dispatcher.BeginInvoke(new Action(() => { ShelvesView.Instance.getPublisherList(); }));
                ShelvesView.DoEvents();

            }
            else
            {

                // Books are reloaded from the downloaded set, and the first shelf is selected and
                // counted. The view mode stored in BookView is then restored.
                Model.OfflineModel.Instance.ShelvesEvent = Enum.ShelvesEvent.ALLBOOKS.Value;
                ViewModel.BooksViewModel.instance.GetBooks(Enum.ShelvesEvent.DOWNLOADEDBOOKS.Value, null);
                ShelvesView.Instance.shelvesList.SelectedIndex = 0;
                ShelvesView.Instance.bookCountShow();
                BSShelvesBookPanelView.Instance.BooksViews(Model.OfflineModel.Instance.BookView);
            }


        }



}
}
