/*
 * Builds one account panel in the bookshelf settings list and handles its open, sync, sign-out and
 * sub-user buttons. The constructor picks a data source: Scholar sessions with loaded accounts
 * read BookShelfViewModel.Accounts through SetupUserInterface, and every other case reads
 * AccountsNor[indx]. Both paths store the site, user, type and URL in fields that the logout and
 * open handlers reuse, and put indx in the Tag of the sync and logout buttons. A sync click starts
 * site configuration and queues a bookshelf sync, and each completion event then starts the next
 * step: a status refresh, a site book load, a background SyncCommand with pending PDF annotations,
 * and a thumbnail fetch. Signing out runs LogoutCommand, or clears the local database and files
 * for Scholar, and then chooses between the login screen, the get-books screen and the all-books
 * view.
 */
namespace WinOfflineReader.View
{
    using MahApps.Metro.Controls;
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using WinOfflineReader.Commands;
    using WinOfflineReader.Enum;
    using WinOfflineReader.Json;
    using WinOfflineReader.Managers;
    using WinOfflineReader.Model;
    using WinOfflineReader.Services;
    using WinOfflineReader.Utils;
    using WinOfflineReader.ViewModel;


    /// <summary>
    /// This class is responsible to Bookshelves items details
    /// </summary>

    public partial class BSSettingsItemView : UserControl
    {
        /// <summary>
        /// Intial Bookshelves items details
        /// </summary>
        /// <param name="indx"></param>
        /// 
        string site_id;
        /// <summary>
        /// Account type for this panel: fixed to "normal" when there are no non-Scholar accounts,
        /// otherwise copied from the account.
        /// </summary>
        string user_type;
        string site_URL;
        /// <summary>
        /// Stays null when there are no non-Scholar accounts, and logout then passes it on as null.
        /// </summary>
        string user_id;
        /// <summary>
        /// Time shown after a sync: set at the click, replaced by the server's time when one
        /// arrives, and printed by bookshelf_CompleteEvent.
        /// </summary>
        DateTime syncTime;
        /// <summary>
        /// Position of this panel's account: the constructor sets it and sync_MouseLeftButtonDown
        /// refreshes it from sync.Tag. It indexes Accounts in Scholar sessions and AccountsNor
        /// otherwise.
        /// </summary>
        private int indx;

        /// <summary>
        /// indx must be a valid index into Accounts on the Scholar path, through
        /// SetupUserInterface, and into AccountsNor on the other path, because both index with it
        /// directly.
        /// </summary>
        public BSSettingsItemView(int indx)
        {
            InitializeComponent();
            this.indx = indx;
            // Scholar panels are built only when at least one Scholar account is loaded.
            // Otherwise, even in a Scholar session, the non-Scholar path below runs.
            if (OfflineModel.Instance.Scholar && BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                // The three user-kind flags are cleared so none from an earlier panel survives.
                // The branches below read them after AccountType.ScholarAccounttype has run on the
                // parsed token, and if no flag is set the panel keeps its XAML defaults.
                OfflineModel.Instance.IsInstCommonUser = false;
                OfflineModel.Instance.IsInstSubUser = false;
                OfflineModel.Instance.IsNormalUser = false;

                AccountType.ScholarAccounttype(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));

                // Institution-wide login: after SetupUserInterface, the title becomes the
                // institution name of Accounts[0] and sub-user details and the message row are
                // hidden. The logo is set back to the institution image, which SetupUserInterface
                // may have swapped for the profile image.
                if (OfflineModel.Instance.IsInstCommonUser)
                {
                    SetupUserInterface();
                    Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0]?.InstitutionName;
                    SubUserDetails.Visibility = Visibility.Hidden;
                    message.Visibility = Visibility.Collapsed;
                    messageRow.Height = GridLength.Auto;
                    imgLogo.Source = new BitmapImage(new Uri(
                                      AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/Institution.png", UriKind.RelativeOrAbsolute));
                }

                else if (OfflineModel.Instance.IsInstSubUser)
                {
                    SetupUserInterface();
                    subUserLogin.Visibility = Visibility.Hidden;
                    subuserLoginMessage.Visibility = Visibility.Collapsed;
                    imgLogo.Source = new BitmapImage(new Uri(
                               AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/Institution.png", UriKind.RelativeOrAbsolute));

                    Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0]?.InstitutionName;
                    Title.Visibility = Visibility.Visible;
                    // The shown name comes from the last account: Accounts[2] with three accounts,
                    // Accounts[1] with two. With one account neither branch runs, and the name set
                    // by SetupUserInterface stays.
                    if (BookShelfViewModel.Instance.Accounts.Count == 3)
                    {
                        user.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[2]?.firstname;
                        user.Visibility = Visibility.Visible;
                        ProfileLogo.Visibility = Visibility.Visible;
                    }
                    else if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.Count == 2)
                    {
                        user.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[1]?.firstname;
                        user.Visibility = Visibility.Visible;
                        ProfileLogo.Visibility = Visibility.Visible;
                    }
                }

                else if (OfflineModel.Instance.IsNormalUser)
                {
                    // Individual login: the title is the username of Accounts[0], and all sub-user
                    // controls and the message row are collapsed.
                    SetupUserInterface();
                    Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0]?.username;
                    SubUserDetails.Visibility = Visibility.Collapsed;
                    message.Visibility = Visibility.Collapsed;
                    messageRow.Height = GridLength.Auto;
                    subuserLoginMessage.Visibility = Visibility.Collapsed;
                    subUserLogin.Visibility= Visibility.Collapsed;
                }
            }
            else
            {
                // With no non-Scholar accounts, only the site and URL are copied from
                // OfflineModel. The button tags stay unset, so handlers that convert sync.Tag get
                // index 0.
                if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor.Count == 0)
                {
                    site_id = OfflineModel.Instance.currentSiteID;
                    user_type = "normal";
                    site_URL = OfflineModel.Instance.pub_SiteURL;
                }
                else
                {
                    AccountModel AcctArrayList = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx];
                    // A logo URI that fails here is ignored, so the rest of the panel is still
                    // filled.
                    try
                    {
                        // Brandings other than JALLAZOReader show the publisher logo from
                        // OfflineModel. JALLAZOReader shows the site logo stored on the account.
                        if (OfflineModel.Instance.publisher_branding != WinOfflineReader.Enum.ApplicationName.JALLAZOReader.Value)
                        {
                            imgLogo.Source = new BitmapImage(new Uri(OfflineModel.Instance.pub_LogoURL, UriKind.RelativeOrAbsolute));
                        }
                        else
                        {
                            imgLogo.Source = new BitmapImage(new Uri(AcctArrayList.site_logo));
                        }
                    }
                    catch (Exception ) { }
                    site_id = AcctArrayList.site_id.ToString();
                    user_id = AcctArrayList.user_id.ToString();

                    site_URL = AcctArrayList.site_url.ToString();
                    user_type = AcctArrayList.usertype.ToString();
                    // The index is kept on both buttons, so sync_MouseLeftButtonDown and
                    // openShelf_Click can recover it from sync.Tag.
                    logout.Tag = indx;

                    sync.Tag = indx;
                    Title.Text = AcctArrayList.publishername.ToString();
                    // This raw value is replaced below by a formatted time or date.
                    syncDtae.Text = AcctArrayList.last_sync_date.ToString();
                    // Under the Properties.Resources.Valmera branding, the logout button reads
                    // Sign_out and the username is shown alone. Other brandings prefix it with the
                    // User_Name label.
                    if (OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera)
                    {
                        logout.Content = Properties.Resources.Sign_out;
                        user.Text = AcctArrayList.username.ToString();
                    }
                    else
                    {
                        user.Text = Properties.Resources.User_Name + " : " + AcctArrayList.username.ToString();
                    }
                    user.ToolTip = AcctArrayList.username.ToString();
                    if (AcctArrayList.last_sync_date == "")
                        AcctArrayList.last_sync_date = "0";

                    DateTime dtActualTime = WinOfflineReader.Utils.DateConversion.Instance.UnixTimeStampToDateTime(Convert.ToDouble(AcctArrayList.last_sync_date));

                    // Comparing both dates as dd-MM-yyyy strings matches the calendar day only. A
                    // sync from today hides the message row and shows just the time, such as 03:15
                    // PM. An older sync opens the 42-unit message row and shows the date.
                    if (dtActualTime.Date.ToString("dd-MM-yyyy") == DateTime.Today.Date.ToString("dd-MM-yyyy"))
                    {

                        messageRow.Height = new GridLength(0);
                        syncDtae.Text = dtActualTime.ToString("hh:mm tt");
                    }

                    else
                    {
                        messageRow.Height = new GridLength(42);
                        syncDtae.Text = dtActualTime.ToString("dd-MM-yyyy");

                    }
                    // Opening a shelf is disabled when there is exactly one non-Scholar account.
                    if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor.Count == 1)
                        openShelf.IsEnabled = false;
                    else
                        openShelf.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Fills the panel from Accounts[indx] for Scholar users. This reads the indx field, which
        /// the constructor stores. Callers then override the title and visibility for their own
        /// user kind.
        /// </summary>
        private void SetupUserInterface()
        {
            // Default images: the institution logo in front and the profile image beside the name,
            // both from the Images folder, under the Scholar resource name, in the application
            // base directory.
            imgLogo.Source = new BitmapImage(new Uri(
           AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/Institution.png", UriKind.RelativeOrAbsolute));
            ProfileLogo.Visibility = Visibility.Visible;
            ProfileLogo.Source = new BitmapImage(new Uri(
          AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/Profile.png", UriKind.RelativeOrAbsolute));

            // These fields are what logout_Click and openShelf_Click use later.
            user_type = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].usertype.ToString();
            site_id=WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].site_id.ToString();
            user_id = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].user_id.ToString();

            site_URL = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].site_url.ToString();
            logout.Tag = indx;
            sync.Tag = indx;
            sync.Visibility = Visibility.Visible;  
            ExpiryDate.Visibility = Visibility.Visible;
            user.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].firstname.ToString();
            InstitutionName.Text=WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].InstitutionName.ToString();
           // A first name of "Imp", or an empty one, hides the profile image and the name.
           if(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].firstname.ToString() == "Imp" || WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].firstname.ToString() == "")
            {
                ProfileLogo.Visibility = Visibility.Hidden;
                user.Visibility = Visibility.Hidden;
            }
            // When the parsed token has no AuthType, the first name becomes the title and the
            // profile image replaces the institution logo. The separate name and profile image are
            // then hidden.
            if (JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)).AuthType == null)
            {
                Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].firstname.ToString();
                imgLogo.Source = new BitmapImage(new Uri(
          AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/Profile.png", UriKind.RelativeOrAbsolute));
                ProfileLogo.Visibility = Visibility.Hidden;
                user.Visibility = Visibility.Hidden;
            }
                // This raw value is shown first, and the formatting below overwrites it.
                syncDtae.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date?.ToString();
            user.ToolTip = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].username.ToString();

            // An empty date is set to "0" on the account in Accounts, so the Unix conversion in
            // the else branch can parse it.
            if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date == "")
            {
                WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date = "0";
            }
            string syncedDate;
            // Stays at the default DateTime when the sync button is hidden below, so the panel
            // then takes the not-today branch and shows that default date.
            DateTime dtActualTime=new DateTime();
            // Scholar accounts with a real sync date first try a compact date-time text. A "0"
            // date, or a non-Scholar session, is read as a Unix timestamp.
            if (OfflineModel.Instance.Scholar && WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date != "0")
            {
                // For an institutional account in an Elibrary session, the sync button is hidden
                // and no date is parsed.
                if (OfflineModel.Instance.Elibrary && AccountType.INSTITUTIONAL.Value== AccountType.ScholarAccounttype(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token))))
                {
                    sync.Visibility=Visibility.Collapsed;  
                }
                else
                {
                    try
                    {
                        syncedDate = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date.ToString();
                        // The four inserts turn eight date digits, one separator and six time
                        // digits into yyyy-MM-dd, separator, HH:mm:ss. Dashes go after the 4th and
                        // 6th characters. Because each insert shifts later positions by one,
                        // positions 13 and 16 then fall after the 2nd and 4th time digits.
                        syncedDate = syncedDate.Insert(4, "-");
                        syncedDate = syncedDate.Insert(7, "-");
                        syncedDate = syncedDate.Insert(13, ":");
                        syncedDate = syncedDate.Insert(16, ":");
                        dtActualTime = DateTime.Parse(syncedDate);
                    }
                    catch (Exception ex0)
                    {
                        // Text too short for the inserts, or text that doesn't parse as a date,
                        // falls back to reading the value as a Unix timestamp.
                        Console.WriteLine("Timestamp Error :: " + ex0.ToString());
                        Console.WriteLine("Current Time Fomat is " + WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date.ToString());
                        dtActualTime = DateConversion.Instance.UnixTimeStampToDateTime(Convert.ToDouble(
                                                      WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date.ToString()));
                    }
                }
            }
            else
            {
                dtActualTime = WinOfflineReader.Utils.DateConversion.Instance.UnixTimeStampToDateTime(Convert.ToDouble(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].last_sync_date));
            }
            // Same calendar-day test as in the constructor, except that Scholar panels show the
            // full date with seconds even for today.
            if (dtActualTime.Date.ToString("dd-MM-yyyy") == DateTime.Today.Date.ToString("dd-MM-yyyy"))
            {

                messageRow.Height = new GridLength(0);
                syncDtae.Text = dtActualTime.ToString("hh:mm tt");
                if (OfflineModel.Instance.Scholar)
                {
                    syncDtae.Text = dtActualTime.ToString("MMM dd, yyyy, hh:mm:ss tt");
                }
            }

            else
            {
                messageRow.Height = new GridLength(42);
                syncDtae.Text = dtActualTime.ToString("dd-MM-yyyy");

            }
        }
        /// <summary>
        /// This Event is responsible to open the Bookshelf item and show all the books
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openShelf_Click(object sender, RoutedEventArgs e)
        {
            // Only site_id and usertype are set on the account passed to GetBooks. Convert.ToInt32
            // gives 0 for a null site_id.
            AccountModel currentAccountModel= new AccountModel();
            currentAccountModel.site_id=Convert.ToInt32(site_id);
            currentAccountModel.usertype=user_type;
            if (currentAccountModel != null)
            {
                // The shelf index comes from sync.Tag, which holds indx when the constructor set
                // it. An unset Tag converts to 0.
                OfflineModel.Instance.currentShelfIndex = Convert.ToInt32(sync.Tag);
                // CurrentAccount is cleared first, so it holds only this account.
                WinOfflineReader.ViewModel.BookShelfViewModel.Instance.CurrentAccount.Clear();
                WinOfflineReader.ViewModel.BookShelfViewModel.Instance.CurrentAccount.Add(currentAccountModel);
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                BooksViewModel.instance.GetBooks(ShelvesEvent.PUBLISHERBOOKS.Value, currentAccountModel);
            }
            // Runs whether or not the account branch ran, and switches the panel to the opened
            // shelf.
            BSShelvesBookPanelView.Instance.BooksViews("OpenShelf");
        }
        /// <summary>
        /// This Event is responsible to open the Login Screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SwitchAccount_Click(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Switch Account");
            // The non-Scholar account list is emptied and AccountSwitch is set before the bubbling
            // LoginScreenEvent is raised.
            WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor.Clear();
            OfflineModel.Instance.AccountSwitch = true;
            this.RaiseEvent(new RoutedEventArgs(LoginScreenEvent));
            // The main window's LoginScreenClose is attached to the login screen's close event, so
            // the main window handles that screen closing.
            BSGetBooksLoginScreen.Instance.LoginScreenCloseEvent += new WinOfflineReader.View.BSGetBooksLoginScreen.ClickedEventHandler(((Offline)System.Windows.Application.Current.MainWindow).LoginScreenClose);
        }
        /// <summary>
        /// This Event is responsible to syncup the item selected and books and in that item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void sync_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens when IsInternetAvailable reports no connection.
            if (!RESTService.Instance.IsInternetAvailable(""))
            {
            }
            else
            {
                try
                {
                    // The index field is refreshed from the button tag before any list is read.
                    indx = Convert.ToInt32(sync.Tag);
                    string siteUrl="";
                    string uid = "";
                    string siteID = "";
                    // These locals feed the bookshelf sync below: Scholar sessions take
                    // Accounts[0], and others take AccountsNor[indx].
                    if(OfflineModel.Instance.Scholar)
                    {
                       siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_url.ToString();
                       uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
                        siteID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_id.ToString();
                    }
                    else
                    {
                        siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString();
                        uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                        siteID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_id.ToString();
                    }
                    Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.FirstOrDefault()?.InstitutionName;
                    OfflineModel.Instance.syncClicked = true;

                    // Invoke runs the block on the UI thread and waits for it. The long bookshelf
                    // sync inside the block is handed to the thread pool.
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                   {
                       sync.Content = Properties.Resources.Syncing;
                       // syncTime starts as 1970 plus the seconds DateConversion.convertDate
                       // returns for now. syncBookDetails_CompleteEvent replaces it when the
                       // server returns a positive lastSyncTime.
                       syncTime = new DateTime(1970, 1, 1);
                       syncTime = syncTime.AddSeconds(DateConversion.Instance.convertDate(DateTime.Now.ToString()));
                    this.UpdateLayout();
                       // Site configuration is started next to the bookshelf sync, and its
                       // completion handler only logs.
                       SiteConfigurationCommand siteConfigCommand = new SiteConfigurationCommand();
                       if(OfflineModel.Instance.Scholar)
                       {
                           siteConfigCommand.siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_url.ToString(); ;
                           siteConfigCommand.uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].user_id.ToString();
                           siteConfigCommand.userID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].user_id.ToString();
                           siteConfigCommand.siteID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].site_id;
                           siteConfigCommand.userType = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].usertype.ToString(); ;
                       }
                       else
                       {
                           siteConfigCommand.siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString(); ;
                           siteConfigCommand.uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                           siteConfigCommand.userID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                           siteConfigCommand.siteID = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_id;
                           siteConfigCommand.userType = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].usertype.ToString(); ;
                       }
                       
                       siteConfigCommand.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(siteConfigCommand_CompleteEvent);
                       siteConfigCommand.ErrorEvent += new WinOfflineReader.Commands.AbstractCommand.Error(siteConfigCommand_ErrorEvent);
                       // Scholar accounts get their configuration through setOfflineCongif with
                       // the account at indx, and other accounts run the command's execute.
                       if (OfflineModel.Instance.Scholar)
                       {
                           siteConfigCommand.setOfflineCongif(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].site_id, WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].user_id.ToString(), WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[indx].usertype);
                       }
                       else
                       {
                           siteConfigCommand.execute();
                       }

                       SyncBookshelfCommand syncBookDetails = new SyncBookshelfCommand();
                       // The title follows the user kind here, and non-Scholar sessions set it
                       // again below to the publisher name.
                       if (OfflineModel.Instance.IsNormalUser)
                       {
                           Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.FirstOrDefault()?.username;
                       }
                       else
                       {
                           Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.FirstOrDefault()?.InstitutionName;
                       }
                       if (OfflineModel.Instance.Scholar)
                       {
                           syncBookDetails.uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
                           syncBookDetails.siteID = Convert.ToInt32(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_id);
                           OfflineModel.Instance.currentSiteID = syncBookDetails.siteID.ToString();
                           syncBookDetails.siteUrl = siteUrl;
                           syncBookDetails.userID = uid;
                       }
                       else
                       {
                           Title.Text = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].publishername.ToString();
                           syncBookDetails.uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                           syncBookDetails.siteID = Convert.ToInt32(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_id);
                           OfflineModel.Instance.currentSiteID = syncBookDetails.siteID.ToString();
                           syncBookDetails.siteUrl = siteUrl;
                           syncBookDetails.userID = uid;
                       }
                       // Completion continues the refresh chain in syncBookDetails_CompleteEvent.
                       syncBookDetails.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(syncBookDetails_CompleteEvent);
                       syncBookDetails.ErrorEvent += new WinOfflineReader.Commands.AbstractCommand.Error(syncBookDetails_ErrorEvent);
                       // execute runs on a thread-pool thread, so the click handler returns before
                       // the sync ends.
                       ThreadPool.QueueUserWorkItem(new WaitCallback(x =>
                       {
                           syncBookDetails.execute();
                       }));
                   }));
                }
                catch (Exception)
                {
                }
            }
        }

        private void siteConfigCommand_ErrorEvent(string msg)
        {

        }

        private void siteConfigCommand_CompleteEvent(object sender, EventArgs e)
        {
            Console.WriteLine("siteConfigCommand_CompleteEvent");
        }

        /// <summary>
        /// Runs when the bookshelf sync finishes. It turns the server's lastSyncTime, in seconds
        /// after 1970, into local time for the label, runs the account queue, and starts a
        /// REFRESHSTATUS book load that continues in updatedbookDetails_CompleteEvent.
        /// </summary>
        private void syncBookDetails_CompleteEvent(object sender, EventArgs e)
        {
            try
            {
                // A sender that isn't a SyncBookshelfCommand leaves cmd null, and the exception
                // that follows is logged by the catch below.
                SyncBookshelfCommand cmd = sender as SyncBookshelfCommand;
                // A zero or negative lastSyncTime keeps the click-time value in syncTime.
                if (cmd.lastSyncTime > 0)
                {
                    syncTime = new DateTime(1970, 1, 1);
                    syncTime = syncTime.AddSeconds(cmd.lastSyncTime);

                    //Convert GMT time into localtime
                    TimeZone tz = TimeZone.CurrentTimeZone;
                    syncTime = tz.ToLocalTime(syncTime);
                }
                BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                AccountQueueCommand queueCmd = new AccountQueueCommand();
                queueCmd.execute();

                BooksDetailsCommand bookDetails = new BooksDetailsCommand();
                bookDetails.action = ShelvesEvent.REFRESHSTATUS.Value;
                bookDetails.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(updatedbookDetails_CompleteEvent);
                bookDetails.execute();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message :-87-: " + ex.ToString());
            }
        }

        /// <summary>
        /// Reloads this site's books. Scholar readers get the publisher shelf unless the branding
        /// is Ixbetor eBooks, and that branding and all others get every book.
        /// </summary>
        private void updatedbookDetails_CompleteEvent(object sender, EventArgs e)
        {
            try
            {
                BooksDetailsCommand bookDetails = new BooksDetailsCommand();
                // The book load is limited to this panel's site through the site_id on obj.
                AccountModel data = new AccountModel();
                data.site_id = Convert.ToInt64(site_id);
                bookDetails.obj = data;
                // For the JALLAZOReader branding, the shelf mode is also switched to publisher
                // books.
                if (OfflineModel.Instance.publisher_branding == ApplicationName.JALLAZOReader.Value)
                {
                    OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                }
                if (OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding!= Properties.Resources.Ixbetor_eBooks)
                {
                    bookDetails.action = ShelvesEvent.PUBLISHERBOOKS.Value;
                }
                else
                {
                    bookDetails.action = ShelvesEvent.ALLBOOKS.Value;
                }
                bookDetails.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(bookshelf_CompleteEvent);
                bookDetails.ErrorEvent += new WinOfflineReader.Commands.AbstractCommand.Error(bookshelf_ErrorEvent);
                bookDetails.execute();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Last step of the sync chain. Label and list changes go through Dispatcher.Invoke onto
        /// the UI thread, and the code after that block runs on the thread that raised the event.
        /// </summary>
        private void bookshelf_CompleteEvent(object sender, EventArgs e)
        {

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                this.sync.Content = Properties.Resources.SyncNow;
                // Only the time is shown, such as 03:15 PM, without the date.
                syncDtae.Text = syncTime.ToString("hh:mm tt");
                try
                {
                    // The search is cleared and the book list is refreshed, and any failure here
                    // is ignored.
                    BSToolBar.Instance.SearchTextBox.Text = "";
                    OfflineModel.Instance.SearchContent = "";
                    ((Offline)System.Windows.Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.ListRefresh();
                }
                catch { }
            }));

            // The shelf list is brought back to this panel's entry: if it is already selected, the
            // current book view is redrawn, otherwise that entry is selected. PublisherReader uses
            // the first entry of shelvesList instead of the publisher at indx.
            if (OfflineModel.Instance.publisher_branding != ApplicationName.PublisherReader.Value)
            {
                if (ShelvesView.Instance.RetailLogin.publisherList.SelectedIndex == indx)
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                else
                    ShelvesView.Instance.PublishershelfSelection(indx);
            }
            else
            {
                if (ShelvesView.Instance.shelvesList.SelectedIndex == 0)
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                else
                    ShelvesView.Instance.shelvesList.SelectedIndex = 0;
            }
            string siteUrl = "";
            string uid = "";
            string siteid = "";
            string syncingDamsID;
            string SyncingUID = "";
            // SyncingUID ends as the user_id of the last account that isn't INSTITUTIONAL, counted
            // only while netAvailable reports a network. For example, accounts [institutional u1,
            // individual u2] give u2. With no such account, the first account's user_id is used.
            for (int i=0;i<WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.Count;i++)
            {
                if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[i].usertype != WinOfflineReader.Enum.AccountType.INSTITUTIONAL.Value && NetworkMonitor.Instance.netAvailable())
                {
                    SyncCommand cmdSync = new SyncCommand();
                    cmdSync.uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[i].user_id.ToString();
                    SyncingUID = cmdSync.uid;
                }
            }
            syncingDamsID = (SyncingUID != "") ? SyncingUID : WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
            // Scholar sessions sync Accounts[0]'s site with the chosen uid, and other sessions use
            // AccountsNor[indx].
            if (OfflineModel.Instance.Scholar)
            {
                siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_url.ToString();
                uid = syncingDamsID;
                siteid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[0].site_id.ToString();
            }
            else
            {
                siteUrl = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_url.ToString();
                uid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].user_id.ToString();
                siteid = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor[indx].site_id.ToString();
            }
            // The annotation upload for the same user and site is called after SyncCommand.execute
            // returns, on the same pool thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(x =>
            {
                SyncCommand infoCommand = new SyncCommand();
                infoCommand.siteUrl = siteUrl;
                infoCommand.uid = uid;
                infoCommand.site_id = siteid;
                infoCommand.action = "";
                Thread.CurrentThread.Name = "SYNC " + infoCommand.uid + " " + infoCommand.site_id;
                infoCommand.execute();
                WinOfflineReader.Pdf.PdfAnnotationSync.SendPending(infoCommand.uid, infoCommand.site_id);
            }));

            // Thumbnails are fetched last, and their completion passes the image on in
            // thumbnailCmd_CompleteEvent.
            ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
            thumbnailCmd.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
            thumbnailCmd.ErrorEvent += new WinOfflineReader.Commands.AbstractCommand.Error(thumbnailCmd_ErrorEvent);
            thumbnailCmd.execute();
        }

        private void publisherlogoCmd_ErrorEvent(string msg)
        {

        }

        private void publisherlogoCmd_CompleteEvent(object sender, EventArgs e)
        {

        }

        private void thumbnailCmd_ErrorEvent(string msg)
        {

        }

        /// <summary>
        /// Reads dams_id and thumbFile from the completed command on the UI thread, then calls
        /// BSShelvesBookPanelView.updateThumb with them on a new thread.
        /// </summary>
        private void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
        {

            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    ThumbnailDetailsCommand data = sender as ThumbnailDetailsCommand;
                    Thread th = new Thread(() => BSShelvesBookPanelView.Instance.updateThumb(data.dams_id, data.thumbFile));
                    th.Start();
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Message :-1-: " + ex.ToString());
                }
            }));
        }


        private void authUserCommand_ErrorEvent(string msg)
        {
            Console.WriteLine("Error:::" + msg);
        }

        private void bookshelf_ErrorEvent(string msg)
        {
        }

        private void syncBookDetails_ErrorEvent(string msg)
        {
        }
        /// <summary>
        /// Bubbling routed event that this panel raises to ask an ancestor for the login screen.
        /// SwitchAccount_Click and logoutUserCommand_CompleteEvent raise it.
        /// </summary>
        public static readonly RoutedEvent LoginScreenEvent = EventManager.RegisterRoutedEvent("LoginScreen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BSSettingsItemView));
        public RoutedEventArgs RoutedEventArgs { get; set; }
        /// <summary>
        /// This Event is responsible to DELETE all the Data in that Bookshelve item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void logout_Click(object sender, RoutedEventArgs e)
        {
            // The search text is cleared even if the user then answers No.
            BSToolBar.Instance.SearchTextBox.Text = "";
            OfflineModel.Instance.SearchContent = "";
            string messageBoxText = Properties.Resources.txtAlltheDataRemove;
            MessageBoxButton button = MessageBoxButton.YesNo;
            MessageBoxImage icon = MessageBoxImage.Exclamation;
            // Only a Yes answer changes anything.
            MessageBoxResult result = MessageBox.Show(messageBoxText, "", button, icon);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                    LogoutCommand logoutUserCommand = new LogoutCommand();
                    // The command takes the site, user, type and URL stored by the constructor or
                    // SetupUserInterface.
                    logoutUserCommand.site_id = site_id;
                    logoutUserCommand.user_id = user_id;
                    logoutUserCommand.user_type = user_type;
                    logoutUserCommand.siteUrl = site_URL;
                    OfflineModel.Instance.IsSubLogin = false;

                    logoutUserCommand.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(logoutUserCommand_CompleteEvent);
                    // Scholar sign-out clears local data in Scholarlogout and calls the completion
                    // handler directly with null arguments, without running the command. Other
                    // sessions run the command and continue when its CompleteEvent fires.
                    if (OfflineModel.Instance.Scholar)
                    {
                        Scholarlogout();

                        logoutUserCommand_CompleteEvent(null, null);
                    }
                    else
                    {
                        logoutUserCommand.execute();
                    }
                    break;
                case MessageBoxResult.No:
                    break;
                case MessageBoxResult.Cancel:
                    break;

            }
        }

        /// <summary>
        /// Handles a login screen closing. With no non-Scholar accounts left, the main window gets
        /// "IsLogOut"; otherwise this panel's account is logged out as on the non-Scholar path of
        /// logout_Click.
        /// </summary>
        private void SociallogWin_LoginScreenCloseEvent(string status)
        {
            if (WinOfflineReader.ViewModel.BookShelfViewModel.Instance.AccountsNor.Count == 0)
            {
                ((Offline)System.Windows.Application.Current.MainWindow).LoginScreenClose("IsLogOut");
            }
            else
            {
                LogoutCommand logoutUserCommand = new LogoutCommand();
                logoutUserCommand.site_id = site_id;
                logoutUserCommand.user_id = user_id;
                logoutUserCommand.user_type = user_type;
                logoutUserCommand.siteUrl = site_URL;
                logoutUserCommand.CompleteEvent += new WinOfflineReader.Commands.AbstractCommand.Complete(logoutUserCommand_CompleteEvent);
                logoutUserCommand.execute();
            }
        }
        /// <summary>
        /// Logout Command
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void logoutUserCommand_CompleteEvent(object sender, EventArgs e)
        {
            // After a social login, if the main grid still holds the status text, the window is
            // re-enabled, the text is hidden and the progress ring is stopped.
            if (OfflineModel.Instance.socialLogin)
            {
                if (((Offline)System.Windows.Application.Current.MainWindow).mainGrid.Children.Contains(((Offline)System.Windows.Application.Current.MainWindow).txtBlk))
                {
                    ((Offline)System.Windows.Application.Current.MainWindow).IsEnabled = true;
                    ((Offline)System.Windows.Application.Current.MainWindow).txtBlk.Visibility = Visibility.Collapsed;
                    ((Offline)System.Windows.Application.Current.MainWindow).UpdateLayout();
                    ((Offline)System.Windows.Application.Current.MainWindow).progressRing.IsActive = false;
                }
            }
            // Apart from the JALLAZO branding, a logout that leaves no books returns straight to
            // the login screen.
            if (OfflineModel.Instance.publisher_branding != ApplicationName.JALLAZOReader.Value && BooksViewModel.instance.AllBooksCount == 0)
            {
                // The publisher list is emptied and SortRefresh runs before the panel bubbles
                // LoginScreenEvent.
                WinOfflineReader.ViewModel.GetBooksViewModel.Instance.PublisherList.Clear();
                BSShelvesBookPanelView.Instance.SortRefresh();
                this.RaiseEvent(new RoutedEventArgs(LoginScreenEvent));
            }
            else
            {

                // With no accounts and no books, both list selections are cleared to -1 and the
                // get-books screen and publisher list are rebuilt through queued dispatcher calls.
                // Otherwise the downloaded books are loaded and the first shelf is selected.
                if (BookShelfViewModel.Instance.Accounts.Count == 0 && BooksViewModel.instance.AllBooksCount == 0)
                {
                    if (ShelvesView.Instance.shelvesList != null)
                    {
                        ShelvesView.Instance.shelvesList.SelectedIndex = -1;
                    }
                    if (ShelvesView.Instance.RetailLogin != null)
                    {
                        ShelvesView.Instance.RetailLogin.publisherList.SelectedIndex = -1;
                    }
                    OfflineModel.Instance.currentPage = WinOfflineReader.Enum.Screen.GETBOOKS.Value;
                    // Both BeginInvoke calls are queued on the dispatcher in this order, and
                    // ShelvesView.DoEvents is called right after them.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        BSShelvesBookPanelView.Instance.getBooksViews();
                    }));
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShelvesView.Instance.getPublisherList();
                    }));
                    ShelvesView.DoEvents();
                }
                else
                {
                    // ShelvesEvent is set to ALLBOOKS, while the books are fetched with
                    // DOWNLOADEDBOOKS and a null account.
                    OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
                    BooksViewModel.instance.GetBooks(ShelvesEvent.DOWNLOADEDBOOKS.Value, null);
                    ShelvesView.Instance.shelvesList.SelectedIndex = 0;
                    ShelvesView.Instance.bookCountShow();
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                }
            }
        }
        
        /// <summary>
        /// THEN Scholar DB logout
        /// </summary>
        public void Scholarlogout()
        {
            // Database steps run first: remove this site and user, run the Scholar logout, re-read
            // the users, then reload books sorted by b.title. PublisherReader reloads all books,
            // and other brandings reload downloaded ones.
            DBQueryManager.Instance.bsLogout(site_id, user_id);
            DBQueryManager.Instance.bsScholarLogout();
            DBQueryManager.Instance.accQueryUserTable();
            if(OfflineModel.Instance.publisher_branding== ApplicationName.PublisherReader.Value)
            DBQueryManager.Instance.bsGetAllBooks("b.title");
            else
                DBQueryManager.Instance.bsGetAllDownloadedBooks("b.title");

            WinOfflineReader.ViewModel.BooksViewModel.instance.AllBookList = WinOfflineReader.ViewModel.BooksViewModel.Instance.BookArrColl;
            WinOfflineReader.ViewModel.BooksViewModel.Instance.AllBooksCount = WinOfflineReader.ViewModel.BooksViewModel.Instance.BookArrColl.Count;
            WinOfflineReader.ViewModel.GetBooksViewModel.Instance.PublisherList.Clear();
            // Each remaining account's subscript shows its book count in brackets. For example,
            // three books carrying the account's site_id give "(3)".
            for (int i = 0; i < WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                var books = WinOfflineReader.ViewModel.BooksViewModel.instance.AllBookList.Where(x => x.site_id.Equals(WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[i].site_id));
                System.Collections.ObjectModel.ObservableCollection<BSBookModel> bookCollcetion = new System.Collections.ObjectModel.ObservableCollection<BSBookModel>(books);
                WinOfflineReader.ViewModel.BookShelfViewModel.Instance.Accounts[i].subscript = "(" + bookCollcetion.Count.ToString() + ")";
            }
            DBQueryManager.Instance.bsShelfUpdate();
            // The site's files sit in the Personal (Documents) folder, under ApplicationFolder, in
            // a folder named by site_id, and are removed with everything inside.
            string imageFolder = String.Concat(Environment.GetFolderPath(Environment.SpecialFolder.Personal), System.IO.Path.DirectorySeparatorChar,
                WinOfflineReader.Model.OfflineModel.Instance.ApplicationFolder, "\\", site_id);
            try
            {
                if (System.IO.Directory.Exists(imageFolder))
                {
                    System.IO.Directory.Delete(imageFolder, true);
                }
            }
            catch (Exception ex)
            {
                // A failed delete is retried once, and a second failure is ignored.
                Console.WriteLine("Message :-85-: " + ex.ToString());
                try
                {
                    if (System.IO.Directory.Exists(imageFolder))
                    {
                        System.IO.Directory.Delete(imageFolder, true);
                    }
                }
                catch (Exception ex1)
                {

                }
            }
        }
        /// <summary>
        /// Marks the next login as a sub-user login and opens the main window's sub-user login
        /// screen.
        /// </summary>
        private void loginSubUser_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            OfflineModel.Instance.IsSubLogin = true;
            ((Offline)System.Windows.Application.Current.MainWindow).SubUserLoginScreen(null,null);
        }

        private void subUserLogin_Click(object sender, RoutedEventArgs e)
        {
            loginSubUser_MouseLeftButtonDown(sender, null);
        }

    }
}
