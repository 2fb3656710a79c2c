/*
 * Runs the top toolbar of the bookshelf screen: a search box with a watermark placeholder, the
 * thumbnail/list view toggle, the side panel toggle, the settings entry points, and the tenant
 * logo and name. Button clicks go through one handler that switches on the sender's Name, updates
 * the toolbar's own visuals, then forwards the click to whoever subscribed to ToolBarClickedEvent.
 * Search filters a snapshot of BooksViewModel.SearchBooksColl held in lstBooks and pushes the
 * first 20 results into BooksViewModel.BookArrColl before asking BSShelvesBookPanelView to redraw.
 * State is shared through the OfflineModel, BooksViewModel and BookShelfViewModel singletons, and
 * the control registers itself in a static instance so other views can reach it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSToolBar.xaml
    /// </summary>
    public partial class BSToolBar : UserControl
    {
        #region "Events"

        /// <summary>
        /// Listeners get the original sender, so they can tell toolbar buttons apart by their Name.
        /// </summary>
        public delegate void ClickedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised by Btn_Click after the toolbar has updated its own visuals. When there are no
        /// subscribers, Btn_Click returns before doing anything, including the view toggle.
        /// </summary>
        public event ClickedEventHandler ToolBarClickedEvent;

        BitmapImage btm;
        /// <summary>
        /// One Image that Btn_Click reuses as the content of whichever view button is not selected,
        /// so it moves between ListView and ThumbnailView as the toggle flips.
        /// </summary>
        Image img;
        /// <summary>
        /// Snapshot of SearchBooksColl taken on the first search and reused by later keystrokes. It
        /// is cleared when the search text becomes empty, so the next search takes a fresh
        /// snapshot.
        /// </summary>
        List<BSBookModel> lstBooks = new List<BSBookModel>();

        /// <summary>
        /// Built on focus when the shelf event is GETSHELFBOOKS. getFilterBooks searches this list
        /// instead of lstBooks for that event.
        /// </summary>
        private List<BSBookModel> addShelfBookItems;

        /// <summary>
        /// One-shot timer that delays the book query after the watermark is clicked while
        /// SearchBooksColl is still empty.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// The "txtSearch" TextBlock inside the watermark's template. It stays null until the
        /// loading path looks it up, and it shows either " Loading..." or the Search resource text.
        /// </summary>
        TextBlock myControl;

        #endregion

        #region "Constructor"
        /// <summary>
        /// Latest search result. loadSearchPage slices pages out of it using booksFrom and booksTo.
        /// </summary>
        private ObservableCollection<BSBookModel> filterCollection;
        /// <summary>
        /// Same items as filterCollection, kept as a list. Its Count picks the branch in the search
        /// handlers and in loadSearchPage.
        /// </summary>
        List<BSBookModel> filterBooks;
        /// <summary>
        /// Tracks which SidePanel template is shown. It starts true and flips on every click that
        /// reaches the default case of Btn_Click.
        /// </summary>
        private bool sidePanelVisible = true;
        private string _TenantLogoUrl;

        /// <summary>
        /// Setting this loads the logo image at once from a relative or absolute URI. The Loaded
        /// handler assigns it only when a logo URL was found, because new Uri rejects null.
        /// </summary>
        public string TenantLogoUrl
        {
            get { return _TenantLogoUrl; }
            set
            {
                _TenantLogoUrl = value;
                TenantLogo.Source = new BitmapImage(
                new Uri(_TenantLogoUrl, UriKind.RelativeOrAbsolute));
            }
        }
        private string _TenantName;

        /// <summary>
        /// Setting this copies the value straight into the UsersName text block.
        /// </summary>
        public string TenantName
        {
            get { return _TenantName; }
            set
            {
                _TenantName = value;
                UsersName.Text = _TenantName;
            }
        }
        /// <summary>
        /// Selects thumbnail mode, registers this control as the shared instance and wires the
        /// toolbar handlers. GetBooks has no case of its own in Btn_Click, so its clicks take the
        /// default branch together with SidePanel.
        /// </summary>
        public BSToolBar()
        {
            InitializeComponent();
            // Thumbnail mode is the start state, matching the Loaded handler, which disables the
            // ThumbnailView button to mark it as current.
            OfflineModel.Instance.BookView = bookView.Thumbnailview.Value;
            // Assigned here so Instance returns this control rather than building a second
            // toolbar. Every later construction overwrites it.
            _instance = this;
            SidePanel.Click += Btn_Click;
            // Settings is an Image, so it takes MouseLeftButtonDown instead of Click. The handler
            // wraps it so Btn_Click can process it.
            Settings.MouseLeftButtonDown += Settings_MouseLeftButtonDown;
            ThumbnailView.Click += Btn_Click;
            ListView.Click += Btn_Click;
            GetBooks.Click += Btn_Click;
            // Enter in the search box runs the same search as the search button.
            this.SearchTextBox.KeyUp += SearchTextBox_KeyUp;
            img = new Image();
            this.Loaded += BSToolBar_Loaded;
            this.SearchTextBox.GotFocus += SearchTextBox_GotFocus;
            this.SearchTextBox.LostFocus += SearchTextBox_LostFocus;
            // The watermark covers the real text box. Typing into it, clicking it or tabbing into
            // it swaps in the text box.
            txtWatermark.PreviewTextInput += txtWatermark_PreviewTextInput;
            txtWatermark.PreviewMouseLeftButtonUp += txtWatermark_MouseLeftButtonUp;
            txtWatermark.GotKeyboardFocus += txtWatermark_GotKeyboardFocus;

            // Hides the settings icon when the publisher name equals the zalleNor_Reader resource.
            if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
            {
                Settings.Visibility = Visibility.Collapsed;
            }

            // Whenever the search source collection changes, the watermark is replaced by the
            // focused text box. This finishes the loading flow that the watermark click starts
            // with the timer.
            BooksViewModel.Instance.SearchBooksColl.CollectionChanged += SearchBooksColl_CollectionChanged;
        }
        #endregion

        /// <summary>
        /// Calls SearchButton_Click with null arguments. That method reads only SearchTextBox, so
        /// the nulls are never used.
        /// </summary>
        private void SearchTextBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SearchButton_Click(this, null);
            }
        }

        /// <summary>
        /// Also called directly with null arguments from the watermark click when books are already
        /// loaded.
        /// </summary>
        private void SearchBooksColl_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            txtWatermark.Visibility = Visibility.Collapsed;
            SearchTextBox.Visibility = Visibility.Visible;
            SearchTextBox.Focus();
        }

        /// <summary>
        /// Shows the search button. For the GETSHELFBOOKS event it rebuilds addShelfBookItems,
        /// which getFilterBooks reads for that event, so focus must come before the first search on
        /// a shelf.
        /// </summary>
        private void SearchTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            SearchButton.Visibility = Visibility.Visible;
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {
                // Reads the ids of the books on the current shelf from the database.
                var addShelfItems = new ObservableCollection<AddShelfBookModel>(DBQueryManager.Instance.getAddshelfBookIds(OfflineModel.Instance.currentShelfID).ToList());
                // Keeps the loaded books whose dams_id matches a shelf damsId. For example, shelf
                // ids A and C against loaded books A, B and C give A and C.
                addShelfBookItems = new List<BSBookModel>(BooksViewModel.instance.SearchBooksColl.Where(a => addShelfItems.Any(b => b.damsId == a.dams_id)).ToList()); ;
            }

        }

        /// <summary>
        /// Queued on the dispatcher so the visibility swap runs after the current focus event has
        /// finished.
        /// </summary>
        private void SearchTextBox_LostFocus(object sender, RoutedEventArgs e)
        {

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Empty text restores the watermark and hides both the text box and the search
                // button. The watermark text is reset only if the loading path has already looked
                // up myControl.
                if (string.IsNullOrEmpty(SearchTextBox.Text))
                {
                    if (myControl != null)
                    {
                        myControl.Foreground = new SolidColorBrush(Colors.LightSteelBlue);
                        myControl.Text = Properties.Resources.Search;
                    }
                    txtWatermark.Visibility = Visibility.Visible;
                    SearchTextBox.Visibility = Visibility.Collapsed;
                    SearchButton.Visibility = Visibility.Collapsed;

                }
                else
                {
                    // With text present, the real box and the search button stay visible so the
                    // query remains readable.
                    txtWatermark.Visibility = Visibility.Collapsed;
                    SearchTextBox.Visibility = Visibility.Visible;
                    SearchButton.Visibility = Visibility.Visible;
                }
            }));


        }

        /// <summary>
        /// On the GETBOOKS screen the watermark swaps to the text box at once. On other screens, an
        /// empty SearchBooksColl shows " Loading..." and starts the timer that runs the query, and
        /// a filled collection goes straight to the swap.
        /// </summary>
        private void txtWatermark_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            if (OfflineModel.Instance.currentPage == Screen.GETBOOKS.Value)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtWatermark.Visibility = Visibility.Collapsed;
                    SearchTextBox.Visibility = Visibility.Visible;
                    SearchButton.Visibility = Visibility.Visible;
                    this.SearchTextBox.Focus();
                }));
            }
            else
            {
                if (BooksViewModel.Instance.SearchBooksColl.Count == 0)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The template lookup runs inside the queued action, and the watermark's
                        // template is searched for the TextBlock by name.
                        ControlTemplate template = txtWatermark.Template;
                        myControl = (TextBlock)template.FindName("txtSearch", txtWatermark);
                        myControl.Text = " Loading...";
                        myControl.Foreground = new SolidColorBrush(Colors.Black);
                    }));

                    // A new timer is created on every click in this state, and each one stops
                    // itself on its first tick.
                    dispatcherTimer = new DispatcherTimer();
                    dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                    // Sets a 100 ms interval. The tick runs on the UI thread after the queued "
                    // Loading..." text change has been applied.
                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100); ;

                    dispatcherTimer.Start();

                }
                else
                {
                    SearchBooksColl_CollectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Stops the timer first so the query runs once per click. Once SearchBooksColl changes,
        /// SearchBooksColl_CollectionChanged swaps in the text box.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            ((DispatcherTimer)sender).Stop();
            DBQueryManager.Instance.bsGetSearchAllBooks();
        }

        /// <summary>
        /// Any text typed into the watermark moves focus to the real search box.
        /// </summary>
        private void txtWatermark_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                txtWatermark.Visibility = Visibility.Collapsed;
                SearchTextBox.Visibility = Visibility.Visible;
                SearchButton.Visibility = Visibility.Visible;
                this.SearchTextBox.Focus();
            }));
        }

        /// <summary>
        /// Wraps the image's name in a temporary Button because Btn_Click reads the Name from a
        /// Button. The name "Settings" hits the first case and is forwarded to listeners.
        /// </summary>
        private void Settings_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button b = new Button();

            b.Name = (sender as Image).Name;
            Btn_Click(b, e);

        }

        /// <summary>
        /// The publisher list, tenant logo and tenant name are filled only while PublisherList is
        /// empty. After that the handler syncs the watermark with the text, resets the view toggle
        /// and swaps the settings icon for social login.
        /// </summary>
        private void BSToolBar_Loaded(object sender, RoutedEventArgs e)
        {
            if (GetBooksViewModel.Instance.PublisherList.Count == 0)
            {
                // Each row is read by column name into a PublisherModel, with every value turned
                // into a string.
                DataTable dtGetAccountresult = DBQueryManager.Instance.BSGetGetPublisher();

                for (int i = 0; i < dtGetAccountresult.Rows.Count; i++)
                {
                    GetBooksViewModel.Instance.PublisherList.Add(new PublisherModel()
                    {
                        accountId = dtGetAccountresult.Rows[i]["accountId"].ToString(),
                        accountName = dtGetAccountresult.Rows[i]["accountName"].ToString(),
                        categoryId = dtGetAccountresult.Rows[i]["categoryId"].ToString(),
                        description = dtGetAccountresult.Rows[i]["description"].ToString(),
                        portalUrl = dtGetAccountresult.Rows[i]["portalUrl"].ToString(),
                        logoUrl = dtGetAccountresult.Rows[i]["logoUrl"].ToString(),
                        enable = dtGetAccountresult.Rows[i]["enable"].ToString()

                    });

                }
                // Takes the logo of the first publisher whose accountId equals the current site
                // id. With no match the result is null and the logo is left unchanged.
                var logoUrl = GetBooksViewModel.Instance.PublisherList.
           Where(x => x.accountId == OfflineModel.Instance.currentSiteID)
           .Select(x => x.logoUrl).FirstOrDefault();
                if (logoUrl != null)
                {
                    TenantLogoUrl = logoUrl;
                }

                // Only the first account is used. Institutional accounts show the institution
                // name, and all others show the first name.
                if (BookShelfViewModel.Instance.Accounts.Count > 0)
                {
                    if (BookShelfViewModel.Instance.Accounts[0].usertype == AccountType.INSTITUTIONAL.Value)
                    {
                        TenantName = BookShelfViewModel.Instance.Accounts[0].InstitutionName.ToString();
                    }
                    else
                    {
                        TenantName = BookShelfViewModel.Instance.Accounts[0].firstname.ToString();
                    }
                }
            }


            // Loaded can fire again when the control is reattached, so the watermark and text box
            // are resynced with whatever text remains.
            if (string.IsNullOrEmpty(SearchTextBox.Text))
            {
                txtWatermark.Visibility = Visibility.Visible;
                SearchTextBox.Visibility = Visibility.Collapsed;
            }
            else
            {
                txtWatermark.Visibility = Visibility.Collapsed;
                SearchTextBox.Visibility = Visibility.Visible;

                // Focus is deferred until the text box has become visible.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.SearchTextBox.Focus();
                }));
            }

            // The disabled button marks the current mode, so thumbnail is shown as selected again.
            ThumbnailView.IsEnabled = false;
            ListView.IsEnabled = true;

            // Social login uses a different settings image, stretched to a fixed 35 by 22 size.
            if (OfflineModel.Instance.socialLogin)
            {
                BitmapImage settingImage = new BitmapImage(new Uri("/Images/imgGigyaSettings.png", UriKind.RelativeOrAbsolute));
                Settings.Width = 35;
                Settings.Height = 22;
                Settings.Source = settingImage;
                Settings.Stretch = Stretch.Fill;
            }
        }



        private static BSToolBar _instance;
        /// <summary>
        /// Lazily creates a toolbar when none exists. Because the constructor also sets _instance,
        /// the most recently constructed toolbar is the one returned.
        /// </summary>
        public static BSToolBar Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BSToolBar();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Dispatches on the sender's Name, so the sender must be a Button. Image and label clicks
        /// are wrapped in temporary Buttons before they get here.
        /// </summary>
        void Btn_Click(object sender, RoutedEventArgs e)
        {
            if (ToolBarClickedEvent != null)
            {
                string name = (sender as Button).Name;

                switch (name)
                {
                    case "Settings":
                        ToolBarClickedEvent(sender, e);
                        break;
                    // Both settings names are forwarded unchanged, and the toolbar itself does
                    // nothing else for them.
                    case "Settings_Button":
                        ToolBarClickedEvent(sender, e);
                        break;
                    // Toggles the enabled state so the clicked button shows as current. Images are
                    // swapped and listeners notified only when BookView is not already thumbnail;
                    // this handler does not change BookView itself.
                    case "ThumbnailView":

                        ThumbnailView.IsEnabled = false;
                        ListView.IsEnabled = true;
                        if (OfflineModel.Instance.BookView != bookView.Thumbnailview.Value)
                        {

                            BitmapImage thumbnailViewimgs = new BitmapImage(new Uri("/Images/icon_thubnail_selected.png", UriKind.RelativeOrAbsolute));
                            Image thumbnailView = new Image();
                            thumbnailView.Source = thumbnailViewimgs;
                            ThumbnailView.Background = null;
                            // The selected button gets its new image before img is given to the
                            // other button, so img is detached from its old button first.
                            ThumbnailView.Content = thumbnailView;

                            btm = new BitmapImage(new Uri("/Images/icon_list-view.png", UriKind.RelativeOrAbsolute));
                            img.Source = btm;
                            ListView.Background = null;
                            ListView.Content = img;
                            // Resets the page window to 20 items from booksFrom. For example,
                            // booksFrom 40 gives booksTo 60.
                            OfflineModel.Instance.booksTo = OfflineModel.Instance.booksFrom + 20;
                            ToolBarClickedEvent(sender, e);
                        }
                        break;
                    // Mirror of the thumbnail case: ListView becomes current and ThumbnailView
                    // gets the shared unselected image.
                    case "ListView":

                        ThumbnailView.IsEnabled = true;
                        ListView.IsEnabled = false;
                        if (OfflineModel.Instance.BookView != bookView.Listview.Value)
                        {

                            BitmapImage listView = new BitmapImage(new Uri("/Images/icon_list-view_selected.png", UriKind.RelativeOrAbsolute));
                            Image listViewimg = new Image();
                            listViewimg.Source = listView;
                            ListView.Background = null;
                            ListView.Content = listViewimg;

                            btm = new BitmapImage(new Uri("/Images/icon_thubnail.png", UriKind.RelativeOrAbsolute));
                            img.Source = btm;
                            ThumbnailView.Background = null;
                            ThumbnailView.Content = img;
                            OfflineModel.Instance.booksTo = OfflineModel.Instance.booksFrom + 20;
                            ToolBarClickedEvent(sender, e);
                        }

                        break;
                    // Covers SidePanel, GetBooks and any other name. It tells the panel view to
                    // hide settings, then flips the SidePanel template and notifies listeners.
                    default:
                        BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
                        // Loads BookShelfStyle.xaml from the assembly named in
                        // OfflineModel.AssemblyName using its component path.
                        ResourceDictionary r = (ResourceDictionary)System.Windows.Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/BookShelfStyle.xaml", UriKind.RelativeOrAbsolute));
                        // Starting from true, the first click applies the "SidePanel" template and
                        // sets the flag to false, and the next click applies "SidePanelSelected".
                        if (!sidePanelVisible)
                        {
                            SidePanel.Template = (ControlTemplate)r["SidePanelSelected"];
                            sidePanelVisible = true;
                        }
                        else
                        {
                            SidePanel.Template = (ControlTemplate)r["SidePanel"];
                            sidePanelVisible = false;
                        }
                        ToolBarClickedEvent(sender, e);
                        break;
                }

            }
        }

        /// <summary>
        /// Live filtering on each keystroke, following the same steps as SearchButton_Click without
        /// the insight events. Off the bookshelf screen it only records the search type and redraws
        /// the current page.
        /// </summary>
        private void SearchTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Stores the text so other views can read the current query.
            OfflineModel.Instance.SearchContent = SearchTextBox.Text;
            Console.WriteLine("SearchTextBox Book Search");
            Console.WriteLine(" *** *** *** " + OfflineModel.Instance.ShelvesEvent);
            if (OfflineModel.Instance.currentPage == Screen.BOOKSHELF.Value)
            {
                OfflineModel.Instance.currentSearch = Search.EBOOKSEARCH.Value;
                // Takes the snapshot only when none is held, so later keystrokes filter the same
                // list.
                if (lstBooks.Count == 0)
                {
                    lstBooks = BooksViewModel.Instance.SearchBooksColl.ToList();
                }
                filterBooks = getFilterBooks(SearchTextBox.Text);
                filterCollection = new ObservableCollection<BSBookModel>(filterBooks);

                // Any non-empty text takes this branch even with zero matches. Empty text matches
                // every candidate, because IndexOf with an empty string returns 0, so the else
                // branch runs only when empty text finds nothing.
                if (filterBooks.Count > 0 || !String.IsNullOrEmpty(SearchTextBox.Text))
                {
                    // Only the counter for the active shelf is updated. DOWNLOADEDBOOKS and
                    // ALLBOOKS both write AllBooksCount.
                    if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                        BooksViewModel.instance.AllBooksCount = filterBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
                        BooksViewModel.Instance.VideoBookCount = filterBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
                        BooksViewModel.Instance.ReadingNowCount = filterBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
                        BooksViewModel.instance.AllBooksCount = filterBooks.Count;

                    // The count holds every match, while BookArrColl gets only the first page.
                    BooksViewModel.Instance.SearchBookCount = filterCollection.Count;

                    // First page of 20. For example, 45 matches show items 0 to 19, and later
                    // pages come from loadSearchPage.
                    var result = filterCollection.Skip(0).Take(20);
                    ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);

                    BooksViewModel.instance.BookArrColl = col;

                    BSShelvesBookPanelView.Instance.loadPaginationView(false);
                }
                else
                {
                    if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                        BooksViewModel.instance.AllBooksCount = lstBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
                        BooksViewModel.Instance.VideoBookCount = lstBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
                        BooksViewModel.Instance.ReadingNowCount = lstBooks.Count;
                    else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
                        BooksViewModel.instance.AllBooksCount = filterBooks.Count;

                    var result = filterCollection.Skip(0).Take(20);
                    ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);

                    BooksViewModel.instance.BookArrColl = col;
                    BSShelvesBookPanelView.Instance.loadPaginationView(false);
                }
                // Dropping the snapshot on empty text makes the next search read SearchBooksColl
                // again.
                if (SearchTextBox.Text == "")
                    lstBooks.Clear();
                BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
            }
            else
            {
                // On other screens the toolbar does no filtering of its own. It records
                // GETBOOKSEARCH and asks the panel to redraw the current page.
                OfflineModel.Instance.currentSearch = Search.GETBOOKSEARCH.Value;
                BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.currentPage);
            }

        }

        private void ThumbnailView_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ThumbnailView_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        private void ListView_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ListView_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void ListViewimg_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ListViewimg_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Clicking into the search box shows the search button and tells the panel view to hide
        /// settings.
        /// </summary>
        private void SearchTextBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SearchButton.Visibility = Visibility.Visible;
            BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
        }

        /// <summary>
        /// Copy, cut and paste commands are stopped in the preview phase by marking them handled.
        /// </summary>
        private void TextBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy
                || e.Command == ApplicationCommands.Cut
                || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// ApplicationNames and ApplicationID both return the same fixed string.
        /// </summary>
        public string ApplicationNames
        {
            get
            {
                return "appIPC";
            }
        }

        public string ApplicationID
        {
            get
            {
                return "appIPC";
            }
        }

        /// <summary>
        /// Returns the assembly this toolbar is compiled into.
        /// </summary>
        public Assembly ApplicationAssembly
        {
            get
            {
                return Assembly.GetExecutingAssembly();
            }
        }

        /// <summary>
        /// Both ApplicationIcon and Context return null.
        /// </summary>
        public System.Drawing.Icon ApplicationIcon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Builds a new Uri from pub_UpdateURL on every read. That constructor throws for a null
        /// value or a value that is not an absolute URI.
        /// </summary>
        public Uri UpdateXmlLocation
        {
            get
            {
                return new Uri(OfflineModel.Instance.pub_UpdateURL);
            }
        }

        public System.Windows.Forms.Form Context
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Swaps in the real box only when focus arrived with Tab held down, so keyboard users land
        /// in the editable text box.
        /// </summary>
        private void txtWatermark_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(Key.Tab) == true)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    txtWatermark.Visibility = Visibility.Collapsed;
                    SearchTextBox.Visibility = Visibility.Visible;
                    SearchButton.Visibility = Visibility.Visible;
                    this.SearchTextBox.Focus();
                }));
            }
        }

        /// <summary>
        /// Pages through the last search result using booksFrom and booksTo. For example, 20 and 40
        /// give items 20 to 39. It needs a prior search to have set filterBooks and
        /// filterCollection.
        /// </summary>
        internal void loadSearchPage()
        {
            if (filterBooks.Count > 0 || !String.IsNullOrEmpty(SearchTextBox.Text))
            {
                var result = filterCollection.Skip(OfflineModel.Instance.booksFrom).Take(OfflineModel.Instance.booksTo - OfflineModel.Instance.booksFrom);
                ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);
                BooksViewModel.instance.BookArrColl = col;
            }
            else
            {
                var result = filterCollection.Skip(OfflineModel.Instance.booksFrom).Take(OfflineModel.Instance.booksTo - OfflineModel.Instance.booksFrom);
                ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);
                BooksViewModel.instance.BookArrColl = col;
            }
            // Same snapshot reset as in the search handlers.
            if (SearchTextBox.Text == "")
                lstBooks.Clear();
            BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
        }

        /// <summary>
        /// Restricts the books to the active shelf, then tries title, then author, then
        /// description, moving to the next field only when the previous one found nothing. For
        /// example, "smith" with no title match but two author matches returns those two, and
        /// descriptions are never checked. Matches from different fields are not merged.
        /// </summary>
        private List<BSBookModel> getFilterBooks(string typedString)
        {
            List<BSBookModel> filterBooks = new List<BSBookModel>();
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
            {
                // ALLBOOKS adds no restriction beyond the text match.
                filterBooks = lstBooks.Where(b => (b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
            {
                // Downloaded shelf: only books whose download is complete or paused.
                filterBooks = lstBooks.Where(b => (((b.download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value) || (b.download_status == BookDownloadStatus.PAUSED.Value)) && !(b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (((b.download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value) || (b.download_status == BookDownloadStatus.PAUSED.Value)) && !(b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (((b.download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value) || (b.download_status == BookDownloadStatus.PAUSED.Value)) && !(b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
            {
                // Reading-now shelf: only books with a positive read_count.
                filterBooks = lstBooks.Where(b => ((b.read_count > 0) && !(b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => ((b.read_count > 0) && !(b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => ((b.read_count > 0) && !(b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
            {
                // Video shelf: isVideoBook must equal "YES" exactly, with case mattering.
                filterBooks = lstBooks.Where(b => ((b.isVideoBook == "YES") && !(b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => ((b.isVideoBook == "YES") && !(b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => ((b.isVideoBook == "YES") && !(b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {
                // Searches addShelfBookItems, which the GotFocus handler fills, rather than
                // lstBooks.
                filterBooks = addShelfBookItems.Where(b => (b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = addShelfBookItems.Where(b => (b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = addShelfBookItems.Where(b => (b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
            {
                // Publisher books are matched by user id, taken from the first of Accounts for
                // Scholar and from the first of curAccount otherwise.
                string publisherUserId = "";
                if (OfflineModel.Instance.Scholar)
                {
                    publisherUserId = BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
                }
                else
                {
                    publisherUserId = BookShelfViewModel.Instance.curAccount[0].user_id.ToString();
                }

                filterBooks = lstBooks.Where(b => (b.user_id == publisherUserId && !(b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.user_id == publisherUserId && !(b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.user_id == publisherUserId && !(b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) < 0))).ToList();
                }
            }
            else
            {
                // Any other event searches the whole snapshot, as ALLBOOKS does.
                filterBooks = lstBooks.Where(b => (b.title.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.author_name.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
                if (filterBooks.Count == 0)
                {
                    filterBooks.Clear();
                    filterBooks = lstBooks.Where(b => (b.main_desc.IndexOf(typedString, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
                }
            }
            return filterBooks;
        }

        /// <summary>
        /// Non-empty text filters like the TextChanged handler and records Scholar insight events.
        /// Empty text restores the whole snapshot unpaged, updates the counters from it and clears
        /// SearchContent.
        /// </summary>
        private void SearchButton_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrEmpty(SearchTextBox.Text.ToString()))
            {
                if (OfflineModel.Instance.Scholar)
                {
                    // The click event is recorded before filtering. The found or not-found event
                    // follows once the result is known.
                    CCRInsightCall(ScholarInsightType.SEARCHBUTTONCLICK);
                }
                OfflineModel.Instance.SearchContent = SearchTextBox.Text;
                Console.WriteLine("SearchTextBox Book Search");
                Console.WriteLine(" *** *** *** " + OfflineModel.Instance.ShelvesEvent);
                if (OfflineModel.Instance.currentPage == Screen.BOOKSHELF.Value)
                {
                    OfflineModel.Instance.currentSearch = Search.EBOOKSEARCH.Value;
                    if (lstBooks.Count == 0)
                    {
                        lstBooks = BooksViewModel.Instance.SearchBooksColl.ToList();
                    }
                    filterBooks = getFilterBooks(SearchTextBox.Text);
                    filterCollection = new ObservableCollection<BSBookModel>(filterBooks);

                    if (filterBooks.Count > 0 || !String.IsNullOrEmpty(SearchTextBox.Text))
                    {
                        if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                            BooksViewModel.instance.AllBooksCount = filterBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
                            BooksViewModel.Instance.VideoBookCount = filterBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
                            BooksViewModel.Instance.ReadingNowCount = filterBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
                            BooksViewModel.instance.AllBooksCount = filterBooks.Count;

                        BooksViewModel.Instance.SearchBookCount = filterCollection.Count;

                        var result = filterCollection.Skip(0).Take(20);
                        ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);

                        BooksViewModel.instance.BookArrColl = col;

                        BSShelvesBookPanelView.Instance.loadPaginationView(false);
                        // The outcome event depends on whether any book matched.
                        if (OfflineModel.Instance.Scholar)
                        {
                            if (filterBooks.Count > 0)
                            {
                                CCRInsightCall(ScholarInsightType.SEARCHFOUND);
                            }
                            else
                            {
                                CCRInsightCall(ScholarInsightType.SEARCHNOTFOUND);
                            }
                        }
                    }
                    else
                    {
                        if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                            BooksViewModel.instance.AllBooksCount = lstBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
                            BooksViewModel.Instance.VideoBookCount = lstBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
                            BooksViewModel.Instance.ReadingNowCount = lstBooks.Count;
                        else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
                            BooksViewModel.instance.AllBooksCount = filterBooks.Count;

                        var result = filterCollection.Skip(0).Take(20);
                        ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(result);

                        BooksViewModel.instance.BookArrColl = col;
                        BSShelvesBookPanelView.Instance.loadPaginationView(false);
                    }
                    if (SearchTextBox.Text == "")
                        lstBooks.Clear();
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                }
                else
                {
                    OfflineModel.Instance.currentSearch = Search.GETBOOKSEARCH.Value;
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.currentPage);
                }
            }
            else
            {

                Console.WriteLine("Now here To Blank Search");
                // The blank-search path still needs a snapshot to restore from.
                if (lstBooks.Count == 0)
                {
                    lstBooks = BooksViewModel.Instance.SearchBooksColl.ToList();
                }
                if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                    BooksViewModel.instance.AllBooksCount = lstBooks.Count;
                else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
                    BooksViewModel.Instance.VideoBookCount = lstBooks.Count;
                else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
                    BooksViewModel.Instance.ReadingNowCount = lstBooks.Count;
                else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
                    BooksViewModel.instance.AllBooksCount = lstBooks.Count;

                // Restores every snapshot book at once, unlike the 20-item first page of a real
                // search.
                var b = lstBooks;
                ObservableCollection<BSBookModel> col = new ObservableCollection<BSBookModel>(b);
                BooksViewModel.instance.BookArrColl = col;
                BSShelvesBookPanelView.Instance.loadPaginationView(false);
                // Clears the stored query so other views stop treating the list as filtered.
                OfflineModel.Instance.SearchContent = "";
            }
        }

        /// <summary>
        /// Clears AccountsNor and flags an account switch. Only when more than one publisher is
        /// known does it raise LoginScreenEvent and attach the main window's LoginScreenClose
        /// handler to the login screen's close event.
        /// </summary>
        private void SwitchAccount_Click(object sender, RoutedEventArgs e)
        {

            Console.WriteLine("");
            BookShelfViewModel.Instance.AccountsNor.Clear();
            OfflineModel.Instance.AccountSwitch = true;
            if (GetBooksViewModel.Instance.PublisherList.Count > 1)
            {
                this.RaiseEvent(new RoutedEventArgs(BSSettingsItemView.LoginScreenEvent));
                // The main window must be an Offline instance for this cast to succeed.
                BSGetBooksLoginScreen.Instance.LoginScreenCloseEvent += ((Offline)System.Windows.Application.Current.MainWindow).LoginScreenClose;


            }
        }

        /// <summary>
        /// Function to publish CCR type metric to Insights
        /// </summary>
        /// <param name="scholarInsightType"></param>
        private void CCRInsightCall(ScholarInsightType scholarInsightType)
        {
            // Logs the insight event name to the console.
            Console.WriteLine("Ixbetor CCR Insight:: " + scholarInsightType.Value.ToString());

            // User id and user type come from the first account, SiteId is pub_SiteId converted to
            // a 64-bit number, and the search keyword is the current box text. MetricType is
            // always ITEMREQUEST, fields with no value stay empty, and ChapterCount is "0".
            ScholarInsightModel dataModel = new ScholarInsightModel
            {
                DamsId = "",
                UserId = BookShelfViewModel.Instance.Accounts[0].user_id.ToString(),
                SiteId = Convert.ToInt64(OfflineModel.Instance.pub_SiteId),
                FileFormat = "",
                Event_type = scholarInsightType.Value,
                EventTime = DateConversion.Instance.Millis,
                Isbn = "",
                TenantId = OfflineModel.Instance.TenantId,
                Insight_SiteId = OfflineModel.Instance.pub_SiteId,
                PublishDate = "",
                InstitutionId = OfflineModel.Instance.currentInstitutionId,
                UserType = BookShelfViewModel.Instance.Accounts[0].usertype,
                ChapterTitle = "",
                SectitonTitle = "",
                PageNumber = "",
                MetricType = ScholarInsightType.ITEMREQUEST.Value,
                SearchKeyword = SearchTextBox.Text.ToString(),
                AppUUID = ReaderViewModel.Instance.encryptKey,
                SessionID = OfflineModel.Instance.SessionId,
                ChapterCount = "0"
            };

            // The command is given the model and then asked to store it as an offline insight.
            var scholarInsightCommand = new ScholarInsightCommand();
            scholarInsightCommand.DataModel = dataModel;
            scholarInsightCommand.SetOfflineInsight(dataModel);
        }

        /// <summary>
        /// Clicks on the welcome text, the user name and the dropdown arrow all go to Btn_Click as
        /// the Settings button, with null event args passed on to listeners.
        /// </summary>
        private void Welcome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button b = new Button();
            b.Name = Settings.Name;
            Btn_Click(b, null);
        }

        private void UsersName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button b = new Button();
            b.Name = Settings.Name;
            Btn_Click(b, null);
        }

        private void Drop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button b = new Button();
            b.Name = Settings.Name;
            Btn_Click(b, null);
        }
    }
}
