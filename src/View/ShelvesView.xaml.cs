/*
 * Drives the WPF sidebar that picks which books the shelf panel shows, and keeps that choice in
 * the shared OfflineModel and view models. There are three selectable lists: the fixed shelvesList
 * (index 0 books, 1 video books, 2 reading now), the user-made shelves in a BSAddshelf, and the
 * publisher list in RetailLogin. Each selection handler clears the search text, resets pagination
 * to the first page, and clears the other lists so only one item is selected. It then sets
 * OfflineModel fields such as ShelvesEvent, bookHeader, currentShelfID and currentPage, and asks
 * BooksViewModel to load books and BSShelvesBookPanelView to redraw. BookShelfViewModel property
 * notifications rebuild the publisher and add-shelf lists on the UI thread. The Get Books click
 * switches to the GETBOOKS page and runs GetBooksCommand, raising GetBooksClickedEvent when its
 * list completes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Model;
using WinOfflineReader.Enum;
using WinOfflineReader.Commands;
using System.Windows.Threading;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for ShelvesView.xaml
    /// </summary>
    public partial class ShelvesView : UserControl
    {
        /// <summary>
        /// Fallback source for bookHeader and currentShelfID in the add-shelf click handler, read
        /// only when edList.SelectedItem is not an AddShlefModel and this field is non-null.
        /// </summary>
        private AddShlefModel shelfItem;
        /// <summary>
        /// Bubbling routed event raised from shelvesList_SelectionChanged during startup when a
        /// publisher login is required, the app is not associated, and the branding is neither
        /// ZalmeLio nor zalleNor_Reader.
        /// </summary>
        public static readonly RoutedEvent LoginScreenEvent = EventManager.RegisterRoutedEvent("LoginScreen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShelvesView));
        /// <summary>
        /// Replaced by a new BSAddshelf on every BookShelfViewModel notification whose name is not
        /// NORMAL, so most handlers null-check it before first use.
        /// </summary>
        public BSAddshelf addShelfView;
        /// <summary>
        /// Created only for ZalmeLio branding when AccountsNor has items; its list index is copied
        /// to OfflineModel.currentShelfIndex on a retail click.
        /// </summary>
        public ShelvesPublisherListView RetailLogin;
        private ShelvesPublisherListView InstitutionalLogin;
        /// <summary>
        /// Backing field for Instance; the constructor overwrites it, so it always holds the most
        /// recently constructed control.
        /// </summary>
        private static ShelvesView _instance = null;
        /// <summary>
        /// Stays true until the ZalmeLio startup path or a Get Books click sets it false; while
        /// true, every shelvesList selection re-checks whether a publisher login is needed.
        /// </summary>
        private bool startup = true;
        /// <summary>
        /// Single-item collection holding a copy of the last clicked publisher; the same instance
        /// is handed to BookShelfViewModel.curAccount by both publisher and add-shelf clicks.
        /// </summary>
        ObservableCollection<AccountModel> acc = new ObservableCollection<AccountModel>();
        /// <summary>
        /// Remembered add-shelf selection, -1 for none, restored after the add-shelf list is
        /// rebuilt or reloaded.
        /// </summary>
        private int shelfIndex = -1;
        /// <summary>
        /// Set true when shelvesList initializes and cleared the first time index 0 goes through
        /// the books branch.
        /// </summary>
        private bool shelvesListInt = true;

        public ShelvesView()
        {
            InitializeComponent();
            // The video shelf item is collapsed for ZalmeLio branding or when videoShelfVisibility
            // is false, so index 1 cannot be picked in those cases.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value || OfflineModel.Instance.videoShelfVisibility == false)
                videoItem.Visibility = Visibility.Collapsed;

            // Registers this control as the shared instance, so a control built from XAML is what
            // Instance returns instead of a second one being made.
            _instance = this;

            // Both subscriptions go to singleton view models, so list rebuilds and count refreshes
            // follow their PropertyChanged notifications for the life of this control.
            BookShelfViewModel.Instance.PropertyChanged += new PropertyChangedEventHandler(Instance_PropertyChanged);
            BooksViewModel.Instance.PropertyChanged += new PropertyChangedEventHandler(BooksViewModel_Instance_PropertyChanged);
            // RelativeOrAbsolute lets pub_Logo be either a pack or a relative path.
            if (OfflineModel.Instance.publisher_branding != ApplicationName.ZalmeLio.Value)
                logo.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(OfflineModel.Instance.pub_Logo, UriKind.RelativeOrAbsolute));
            if (OfflineModel.Instance.publisher_branding != ApplicationName.ZalmeLio.Value)
                bookLabel.Content = WinOfflineReader.Properties.Resources.Books;
            // This branding value is compared with a resource string rather than an
            // ApplicationName value; it hides the logo and tightens the count labels.
            if(OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic)
            {
                logo.Visibility = Visibility.Hidden;
                bookCount.FontSize = 12;
                bookCount.Margin = new Thickness(-5, 0, 0, -1);
                ReadingNow.FontSize = 12;
                ReadingNow.Margin = new Thickness(-5, 0, 0, -2);
                logo.Margin = new Thickness(0, 0, 0, 5);
            }
            Version.Visibility = Visibility.Visible;
            Version.Text = Properties.Resources.Reader_Version +" "+ Constants.version;
        }

        /// <summary>
        /// Lazily creates a control only if none has been constructed yet; otherwise it returns the
        /// last one the constructor stored.
        /// </summary>
        public static ShelvesView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ShelvesView();
                }
                return _instance;
            }
        }

     
        public void bookCountShow()
        {
               // Invoke is synchronous, so a caller on a worker thread waits until the UI
               // dispatcher has run this Normal-priority item.
               Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
               {
               }));
        }

        void BooksViewModel_Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            bookCountShow();
          
        }

        /// <summary>
        /// Runs its body synchronously on the UI dispatcher, so the view model may raise the
        /// notification from any thread. A property name equal to AccountTypeEvent.NORMAL.Value
        /// rebuilds the publisher panel; any other name rebuilds the add-shelf panel.
        /// </summary>
        public void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                if (e.PropertyName == AccountTypeEvent.NORMAL.Value)
                {


                    // The panel is cleared before the count check, so it ends up empty when
                    // AccountsNor has no items.
                    PublisherView.Children.Clear();

                    if (BookShelfViewModel.Instance.AccountsNor.Count > 0)
                    {

                        if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value)
                        {
                            RetailLogin = new ShelvesPublisherListView();
                            RetailLogin.Name = "Retail";
                            RetailLogin.Cursor = Cursors.Hand;
                            RetailLogin.DataContext = BookShelfViewModel.Instance.AccountsNor;
                            RetailLogin.PublisherListViewClickedEvent += new ShelvesPublisherListView.ClickedEventHandler(PublisherListViewClickedEventHandler);
                            PublisherView.Children.Add(RetailLogin);
                        }
                    }
                }
                else
                {
                    // The old BSAddshelf is removed and a fresh one subscribed, so the add-shelf
                    // click handler is attached once per rebuilt control.
                    ShelveView.Children.Clear();

                    addShelfView = new BSAddshelf();
                    addShelfView.AddshelfListViewClickedEvent += addShelfView_AddshelfListViewClickedEvent;
                    addShelfView.setHeader(Properties.Resources.Add_Shelf);
                    addShelfView.Cursor = Cursors.Hand;
                    ShelveView.Children.Add(addShelfView);

                    if(BookShelfViewModel.Instance.AddShelfColl.Count > 0)
                    {
                        Console.WriteLine("::Place AddShelfColl::");
                        ObservableCollection<AddShlefModel> temp = BookShelfViewModel.Instance.AddShelfColl;
                        ObservableCollection<AddShlefModel> collNewList = new ObservableCollection<AddShlefModel>();
                        for (int i = 0; i < temp.Count; i++)
                        {
                            AddShlefModel tp = temp[i];
                            // Screen-reader text is built by plain concatenation: for prefix P,
                            // title T, count C and hint H it becomes "PTC. H".
                            string str = ""+AccessibilityViewModel.Instance.BSA_ShelvesCustomShelf + tp.AddShelfTitle + tp.AddShelfBookCount + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey+"" ; 
                            // Items are copied rather than reused, so AccessibilityText is set on
                            // the copies and the view model's own items are left unchanged.
                            collNewList.Add(new AddShlefModel()
                            {
                                AddShelfTitle = tp.AddShelfTitle,
                                AddShelfBookCount = tp.AddShelfBookCount,
                                AddShelfId = tp.AddShelfId,
                                DuplicateCount = tp.DuplicateCount,
                                AccessibilityText = str,
                                AddShelfSiteID = tp.AddShelfSiteID
                            });
                        }
                        // The filtered query is what stays bound. It is a deferred LINQ query over
                        // collNewList, so only shelves whose AddShelfSiteID equals currentSiteID
                        // at enumeration time are shown.
                        var vb = collNewList.Where(x => x.AddShelfSiteID == OfflineModel.Instance.currentSiteID );
                        addShelfView.DataContext = collNewList;
                        addShelfView.DataContext = vb;
                    }

                    // Restores the earlier add-shelf selection only when nothing in the fixed list
                    // is selected, so a rebuild never takes selection away from Books or Reading
                    // Now.
                    if (addShelfView.edList.SelectedIndex != shelfIndex && shelvesList.SelectedIndex == -1)
                        addShelfView.edList.SelectedIndex = shelfIndex;
                }
            }));
        }

        /// <summary>
        /// Handles clicks from either publisher list; type is "Retail" or "Inst" and selects which
        /// list's index is recorded. The sender is expected to be the ListBox whose selected item
        /// is an AccountModel.
        /// </summary>
        private void PublisherListViewClickedEventHandler(object sender, EventArgs e, string type)
        {
            // To clear the search results
            BSToolBar.Instance.SearchTextBox.Text = "";
            OfflineModel.Instance.SearchContent = "";
            AccountModel publisher = (sender as ListBox).SelectedItem as AccountModel;

            // Returns when the retail list has no selection, for example after another handler
            // cleared it; the search has already been cleared at this point.
            if (RetailLogin.publisherList.SelectedIndex == -1) { return; }

            acc.Clear();
            if (publisher != null)
            { 
                OfflineModel.Instance.bookHeader = publisher.publishername;

                // Copies the publisher field by field, so curAccount holds its own AccountModel
                // instead of the list's item.
                acc.Add(new AccountModel
                {
                    publishername = publisher.publishername,
                    site_logo = publisher.site_logo,
                    site_id = publisher.site_id,
                    auth_message = publisher.auth_message,
                    user_id = publisher.user_id,
                    auth_status = publisher.auth_status,
                    encryption_id = publisher.encryption_id,
                    firstname = publisher.firstname,
                    last_auth_date = publisher.last_auth_date,
                    lastname = publisher.lastname,
                    last_sync_date = publisher.last_sync_date,
                    password = publisher.password,
                    site_status = publisher.site_status,
                    site_url = publisher.site_url,
                    sync_message = publisher.sync_message,
                    sync_status = publisher.sync_status,
                    username = publisher.username,
                    usertype = publisher.usertype,
                    subscript=publisher.subscript                  

                });
            }
            // Starts the new selection on the first page (books 0 to 20).
            resertBookShelfPagination();

            BookShelfViewModel.Instance.curAccount = acc;
            if (OfflineModel.Instance.sortKey != null)
                Console.WriteLine(OfflineModel.Instance.sortKey.ToString());
            OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;


            // Records the clicked index as currentShelfIndex and clears selection in every other
            // list, keeping one selection across the sidebar.
            if (type == "Retail")
            {
                if (RetailLogin != null)
                {
                    if (RetailLogin.publisherList.SelectedIndex > -1)
                    {
                        OfflineModel.Instance.currentShelfIndex = RetailLogin.publisherList.SelectedIndex;
                        if (InstitutionalLogin != null)
                        {
                            InstitutionalLogin.publisherList.SelectedIndex = -1;
                        }
                        if (addShelfView != null)
                        {
                            addShelfView.edList.SelectedIndex = -1;
                        }
                        if (shelvesList != null)
                        {
                            shelvesList.SelectedIndex = -1;
                        }
                    }
                }

            }
            else if (type == "Inst")
            {

                if (InstitutionalLogin.publisherList.SelectedIndex > -1)
                {
                    OfflineModel.Instance.currentShelfIndex = InstitutionalLogin.publisherList.SelectedIndex;
                    if (RetailLogin != null)
                    {
                        RetailLogin.publisherList.SelectedIndex = -1;
                    }

                    if (addShelfView != null)
                    {
                        addShelfView.edList.SelectedIndex = -1;
                    }
                    if (shelvesList != null)
                    {
                        shelvesList.SelectedIndex = -1;
                    }
                }
            }

            // Books are loaded only for a real publisher; with a null selection the search and
            // pagination are reset but the panel is not reloaded.
            if (publisher != null)
            {
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;

                BooksViewModel.instance.GetBooks(ShelvesEvent.PUBLISHERBOOKS.Value, publisher);
            BSShelvesBookPanelView.Instance.loadPaginationView(false);
            }
        }

        /// <summary>
        /// Selects a publisher row from code; the list's own click handling then decides whether
        /// books are loaded.
        /// </summary>
        public void PublishershelfSelection(int index)
        {
            if (RetailLogin != null)
            {
                RetailLogin.publisherList.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Selects an add-shelf row and clears the retail and fixed lists; addShelfView must
        /// already exist when this is called.
        /// </summary>
        public void shelfSelection(int index)
        {
            if (RetailLogin != null)
                RetailLogin.publisherList.SelectedIndex = -1;
            shelvesList.SelectedIndex = -1;
            addShelfView.edList.SelectedIndex = index;
        }

        /// <summary>
        /// Loads the books of the clicked user shelf. The index is saved in shelfIndex first and
        /// set back after GetShelfBooks, so clearing the other lists and reloading does not leave
        /// the shelf unselected.
        /// </summary>
        private void addShelfView_AddshelfListViewClickedEvent()
        {
            // To clear the search results
            BSToolBar.Instance.SearchTextBox.Text = "";
            OfflineModel.Instance.SearchContent = "";
            OfflineModel.Instance.ShelvesEvent = ShelvesEvent.GETSHELFBOOKS.Value;
            BookShelfViewModel.Instance.curAccount = acc;
            shelfIndex = addShelfView.edList.SelectedIndex;

            resertBookShelfPagination();

            // Nothing is loaded when the click leaves edList with no selection.
            if(addShelfView.edList.SelectedIndex > -1)
            {
                if (InstitutionalLogin != null)
                {
                    InstitutionalLogin.publisherList.SelectedIndex = -1;
                }
                if (RetailLogin != null)
                {
                    RetailLogin.publisherList.SelectedIndex = -1;
                }


                if (shelvesList != null)
                {
                    shelvesList.SelectedIndex = -1;

                    OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
                    // To clear the search results
                    BSToolBar.Instance.SearchTextBox.Text = "";
                    OfflineModel.Instance.SearchContent = "";
                    // Header and shelf ID come from the selected AddShlefModel, or from shelfItem
                    // when the selected item is not one.
                    AddShlefModel get = (addShelfView.edList.SelectedItem as AddShlefModel);
                    if (get != null)
                    {
                        OfflineModel.Instance.bookHeader = get.AddShelfTitle;
                        OfflineModel.Instance.currentShelfID = get.AddShelfId;
                    }
                    else
                    {
                        if (shelfItem != null)
                        {
                            OfflineModel.Instance.bookHeader = shelfItem.AddShelfTitle;
                            OfflineModel.Instance.currentShelfID = shelfItem.AddShelfId;
                        }
                    }
                    BooksViewModel.instance.GetShelfBooks(ShelvesEvent.GETSHELFBOOKS.Value);
                    addShelfView.edList.SelectedIndex = shelfIndex;
                }
            // Pagination is redrawn whenever a shelf is selected, even when the fixed list is null
            // and no books were requested here.
            BSShelvesBookPanelView.Instance.loadPaginationView(false);
            }
        }

        void updateShelvesLayout(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every branch selects index 0 and sets the BOOKSHELF page; selecting index 0 fires
        /// shelvesList_SelectionChanged, which loads the first book list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.publisher_branding != ApplicationName.ZalmeLio.Value)
            {
                shelvesList.SelectedIndex = 0;
                OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
            }
            else
            {
                Console.WriteLine("UserControl_Loaded :: "+BookShelfViewModel.Instance.Accounts.Count.ToString()+" // "+BooksViewModel.instance.AllBooksCount.ToString() +" // "+BooksViewModel.instance.BookArrColl.Count.ToString());
                if (BookShelfViewModel.Instance.Accounts.Count == 0 && BooksViewModel.instance.AllBooksCount == 0)
                {
                    shelvesList.SelectedIndex = 0;
                    OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
                }
                else
                {
                    shelvesList.SelectedIndex = 0;
                    OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
                   
                }
            }
        }

        /// <summary>
        /// Handles the fixed list. Shared state is reset before the -1 check, so clearing this list
        /// from another handler still resets the page, pagination, shelf ID and search. The
        /// selected index then picks books (0), video books (1) or reading now (2).
        /// </summary>
        public void shelvesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ReadnowimageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/Booksback.png", UriKind.RelativeOrAbsolute));

            // The watermark TextBlock is looked up in the toolbar template by name, so the
            // template must contain an element named txtSearch.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value)
            {
                ((TextBlock)BSToolBar.Instance.txtWatermark.Template.FindName("txtSearch", BSToolBar.Instance.txtWatermark)).Text = WinOfflineReader.Properties.Resources.Search;
                ((TextBlock)BSToolBar.Instance.txtWatermark.Template.FindName("txtSearch", BSToolBar.Instance.txtWatermark)).Width = 150;
            }
            OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
            resertBookShelfPagination();

            // BeginInvoke queues the panel rebuild to run after this handler returns, so the loads
            // below are requested first.
            this.Dispatcher.BeginInvoke(new Action(delegate
            {
                BSShelvesBookPanelView.Instance.getBookPanelViews();
            }));

                // -1 marks that no user-made shelf is the current one.
                OfflineModel.Instance.currentShelfID = -1;
                BSToolBar.Instance.SearchTextBox.Text = "";
                OfflineModel.Instance.SearchContent = "";

            if (shelvesList.SelectedIndex == -1)
            {
                return;
            }

            if (addShelfView != null)
                shelfIndex = addShelfView.edList.SelectedIndex;

            OfflineModel.Instance.ShelvesEvent = ShelvesEvent.GETSHELFBOOKS.Value;

            if (addShelfView != null)
            {
                addShelfView.edList.SelectedIndex = -1;                
            }
            if (shelvesList.SelectedIndex > -1)
            {
                OfflineModel.Instance.currentPage = Screen.BOOKSHELF.Value;
                if (InstitutionalLogin != null)
                {
                    InstitutionalLogin.publisherList.SelectedIndex = -1;
                }
                if (RetailLogin != null)
                {
                    RetailLogin.publisherList.SelectedIndex = -1;
                }
                if (addShelfView != null)
                {
                    addShelfView.edList.SelectedIndex = -1;
                }
            }
            
           

            // Index 0 has three paths: ZalmeLio shows downloaded books, Scholar branding other
            // than Ixbetor_eBooks shows the current site's publisher books, and any other branding
            // shows all books.
            if (shelvesList.SelectedIndex == 0)
            {
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.DOWNLOADEDBOOKS.Value;
                if (OfflineModel.Instance.publisher_branding != ApplicationName.ZalmeLio.Value)
                {
                    if (OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding != Properties.Resources.Ixbetor_eBooks)
                    {
                        // When no site is chosen yet, the first account's site is used.
                        if (OfflineModel.Instance.currentSiteID == null)
                        {
                            if (BookShelfViewModel.Instance.Accounts.Count > 0)
                            {
                                OfflineModel.Instance.currentSiteID = BookShelfViewModel.Instance.Accounts[0].site_id.ToString();
                            }
                        }
                        AccountModel publisher = new AccountModel();

                     
                        // Convert.ToInt32 of a null string gives 0, so with no site and no
                        // accounts the publisher request uses site_id 0.
                        publisher.site_id = Convert.ToInt32(OfflineModel.Instance.currentSiteID);

                        OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
                        if (shelvesListInt && shelvesList.SelectedIndex == 0)
                        {
                            shelvesListInt = false;
                        }

                        OfflineModel.Instance.bookHeader = WinOfflineReader.Properties.Resources.Books;
                        BooksViewModel.instance.GetBooks(ShelvesEvent.PUBLISHERBOOKS.Value, publisher);

                        Instance.bookCountShow();
                        Console.WriteLine("Book Count Is :: "+ BooksViewModel.Instance.AllBooksCount.ToString());
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            ((Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.totalBookCount.Content = BooksViewModel.Instance.AllBooksCount.ToString(); }));
                    }
                    else
                    {
                        OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
                        OfflineModel.Instance.bookHeader = WinOfflineReader.Properties.Resources.Books;
                        if (shelvesListInt && shelvesList.SelectedIndex == 0)
                        {
                            shelvesListInt = false;
                        }
                        BooksViewModel.instance.GetAllBooks();
                        Instance.bookCountShow();
                    }
                }
                else
                {
                    OfflineModel.Instance.ShelvesEvent = ShelvesEvent.DOWNLOADEDBOOKS.Value;
                    OfflineModel.Instance.bookHeader = WinOfflineReader.Properties.Resources.DownloadedBooks;
                    BooksViewModel.instance.GetDownloadedBooks(ShelvesEvent.DOWNLOADEDBOOKS.Value, null);
                }

                // For Scholar, the Books icon turns white and Reading Now black; index 2 swaps
                // these images back.
                if (OfflineModel.Instance.Scholar)
                {

                    ReadNowIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/ReadingNowBlack.png", UriKind.RelativeOrAbsolute));
                    BookIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/BooksWhite.png", UriKind.RelativeOrAbsolute));
                    BooksimageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/Booksback.png", UriKind.RelativeOrAbsolute));
                    ReadnowimageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/BooksBackWhite.png", UriKind.RelativeOrAbsolute));
                }
            }
            else if (shelvesList.SelectedIndex == 1)// VideoBook
            {

                OfflineModel.Instance.bookHeader = WinOfflineReader.Properties.Resources.VideoBook;
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.VIDEOBOOKS.Value;
                BooksViewModel.instance.GetBooks(ShelvesEvent.VIDEOBOOKS.Value, null);
            }
            else if (shelvesList.SelectedIndex == 2)// ReadingNow
            {

                OfflineModel.Instance.bookHeader = WinOfflineReader.Properties.Resources.ReadingNow;
                OfflineModel.Instance.ShelvesEvent = ShelvesEvent.READING_NOW.Value;
                BooksViewModel.instance.GetBooks(ShelvesEvent.READING_NOW.Value, null);
                if (OfflineModel.Instance.Scholar)
                {
                    ReadNowIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/ReadingNowWhite.png", UriKind.RelativeOrAbsolute));
                    BookIcon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/BooksBlack.png", UriKind.RelativeOrAbsolute));
                    BooksimageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/BooksBackWhite.png", UriKind.RelativeOrAbsolute));
                    ReadnowimageBrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Images/Scholar/Booksback.png", UriKind.RelativeOrAbsolute));
                }
                
            }
            // While startup is true and checkPublisherLogin returns true, non-ZalmeLio branding
            // either raises LoginScreenEvent (when not associated) or redraws pagination. ZalmeLio
            // ends startup and queues a reselection of index 0.
            GetBooksCommand command = new GetBooksCommand();
            if (startup && command.checkPublisherLogin())
            {
                if (OfflineModel.Instance.publisher_branding != ApplicationName.ZalmeLio.Value)
                {
                    if (!OfflineModel.Instance.isAppAssociated)
                    {
                        if (OfflineModel.Instance.publisher_branding != Properties.Resources.zalleNor_Reader)
                        {
                            RaiseEvent(new RoutedEventArgs(LoginScreenEvent));
                        }
                    }
                    else
                    {
                        if (shelvesList.SelectedIndex > -1)
                        {
                            BSShelvesBookPanelView.Instance.loadPaginationView(false);
                        }
                    }
                }
                else
                {
                    // Only the ZalmeLio path ends startup here; for other brandings it stays true
                    // until a Get Books click.
                    startup = false;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        Instance.shelvesList.SelectedIndex = 0;
                    }));
                }
            }
            else
            {
                if (shelvesList.SelectedIndex > -1)
                {
                    BSShelvesBookPanelView.Instance.loadPaginationView(false);
                }
            }

            // The all-books control is enabled only when BookArrColl has items after the requests
            // above.
            if (BooksViewModel.Instance.BookArrColl.Count == 0)
            {
                ((Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.allBooks.IsEnabled = false;
            }
            else
            {
                ((Offline)Application.Current.MainWindow).bsView.bsshelbookview.BsBooksView.allBooks.IsEnabled = true;
            }

        }

        /// <summary>
        /// Does nothing when already on GETBOOKS. Setting shelvesList to -1 fires its selection
        /// handler, which resets state and returns early before this method switches the page.
        /// </summary>
        public void GetBooks_Click(object sender, MouseButtonEventArgs e)
        {

            if (OfflineModel.Instance.currentPage != Screen.GETBOOKS.Value)
            {

                // To clear the search results
                BSToolBar.Instance.SearchTextBox.Text = "";
                OfflineModel.Instance.SearchContent = "";
                shelvesList.SelectedIndex = -1;
                if (RetailLogin != null && RetailLogin.publisherList.SelectedIndex >= 0)
                {
                    RetailLogin.publisherList.SelectedIndex = -1;
                }

                if (addShelfView != null && addShelfView.edList.SelectedIndex >= 0)
                {
                    addShelfView.edList.SelectedIndex = -1;
                }
                OfflineModel.Instance.currentPage = Screen.GETBOOKS.Value;
                startup = false;
                // Two Normal-priority items are queued in order: the panel switch runs before the
                // publisher list is fetched.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    BSShelvesBookPanelView.Instance.getBooksViews();
                }));
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    getPublisherList();
                }));
                // DoEvents waits on a Background-priority item, and Normal outranks Background, so
                // both queued actions run before this method returns.
                DoEvents();
            }
        }

        /// <summary>
        /// Each call makes a new GetBooksCommand and subscribes ListCompleted to it. This overload
        /// lets the command decide whether to reload; the one below forces the given value.
        /// </summary>
        public void getPublisherList()
        {
            GetBooksCommand command = new GetBooksCommand();
            command.ListCompletedEvent += new GetBooksCommand.ListCompletedEventHandler(ListCompleted);
            command.execute(command.checkReloadRequired());
        }
        public void getPublisherList(bool required)
        {
            GetBooksCommand command = new GetBooksCommand();
            command.ListCompletedEvent += new GetBooksCommand.ListCompletedEventHandler(ListCompleted);
            command.execute(required);
        }

       
       
       
        /// <summary>
        /// Pumps pending dispatcher work, then raises GetBooksClickedEvent if anyone subscribed,
        /// and closes the loading indicator last.
        /// </summary>
        private void ListCompleted()
        {
            DoEvents();
            if (GetBooksClickedEvent != null)
            {
                GetBooksClickedEvent();
            }
            BSShelvesBookPanelView.Instance.getBooksLoadingClose();
        }
         private delegate void EmptyDelegate();
        
        
        /// <summary>
        /// Runs an empty delegate at Background priority on the calling thread's dispatcher; Invoke
        /// blocks until all higher-priority queued work has run.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new EmptyDelegate(delegate { }));
        }

        public delegate void GetBooksClickedEventHandler();
        public event GetBooksClickedEventHandler GetBooksClickedEvent;

        /// <summary>
        /// Initialized fires before the first selection, so the flag is true when index 0 is first
        /// chosen.
        /// </summary>
        private void shelvesList_Initialized(object sender, EventArgs e)
        {
            shelvesListInt = true;
        }

        /// <summary>
        /// Sets the visible range to books 0 through 20, the first page.
        /// </summary>
        private void resertBookShelfPagination()
        {
            OfflineModel.Instance.booksFrom = 0;
            OfflineModel.Instance.booksTo = 20;
        }

    }
}
