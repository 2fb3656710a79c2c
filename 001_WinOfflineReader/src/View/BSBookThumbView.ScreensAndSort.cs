/*
 * Drives the bookshelf screen through shared singleton state. BooksView takes a string command and
 * uses it to switch between the thumbnail and list layouts, toggle the settings or logout panel,
 * reopen the shelf, or fall back to the get-books screen. The sort handlers store a sort key in
 * OfflineModel.Instance and then either reorder BooksViewModel.instance.BookArrColl in memory or
 * reload it through GetBooks. They then call ListAddItem so the displayed items follow the
 * collection. addAccountModel refreshes the citem field before each GetBooks call, so the reload
 * receives a copy of the current account.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Model;
using WinOfflineReader.Enum;
using WinOfflineReader.Properties;
using WinOfflineReader.ViewModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Compares value with the thumbnail and list mode values and with the literal commands
        /// "Settings", "OpenShelf" and "SettingsVisibility". Any other string opens the get-books
        /// screen. The combo's automation name is set before the null check, so it is updated even
        /// when the panel is absent.
        /// </summary>
        public void BooksView(string value)
        {
            allBooks.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewSortBy);
            // Every branch below may reach BookThumbPanel, either directly or through ListAddItem.
            // When the panel is null, only the combo's accessibility name changes.
            if (BookThumbPanel == null) return;
            if (value == bookView.Thumbnailview.Value)
            {
                // BookViewIconClicked acts as a one-shot flag. It is cleared here and focus moves
                // to the count label, so later calls that did not come from the icon leave focus
                // where it is.
                if (OfflineModel.Instance.BookViewIconClicked)
                {
                    OfflineModel.Instance.BookViewIconClicked = false;
                    totalBookCount.Focus();

                }
                // With search text present, the spoken count uses SearchBookCount. Otherwise it
                // uses the size of the full book collection.
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                {
                    totalBookCount.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderThumb + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.Instance.SearchBookCount);
                }
                else
                {
                    totalBookCount.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderThumb + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.instance.BookArrColl.Count);
                }
                tag.Text = OfflineModel.Instance.bookHeader;
                ScrollViewer.SetVerticalScrollBarVisibility(BookThumbPanel, ScrollBarVisibility.Auto);
                // The thumbnail mode is recorded in the shared BookView before ListAddItem builds
                // the items.
                OfflineModel.Instance.BookView = bookView.Thumbnailview.Value;
                ListAddItem();
            }
            else if (value == bookView.Listview.Value)
            {
                if (OfflineModel.Instance.BookViewIconClicked)
                {
                    OfflineModel.Instance.BookViewIconClicked = false;
                    totalBookCount.Focus();

                }
                // The list header announces the full collection count. Unlike the thumbnail
                // branch, it does not check for search text.
                totalBookCount.SetValue(System.Windows.Automation.AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderList + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.instance.BookArrColl.Count);
                tag.Text = OfflineModel.Instance.bookHeader;
                // A full rebuild happens only when switching in from another mode. If the list is
                // already showing, its existing rows are reconciled in place below.
                if (OfflineModel.Instance.BookView != bookView.Listview.Value)
                {
                    OfflineModel.Instance.BookView = bookView.Listview.Value;
                    ListAddItem();
                }
                else
                {
                    try
                    {
                        // Assumes the first panel item is the list view. If it is another type,
                        // the cast yields null. If Items is empty, the indexer throws and control
                        // goes to the catch block.
                        BSBookListView listView = BookThumbPanel.Items[0] as BSBookListView;
                        // A publisher-books shelf with a current account shows that account's
                        // subscript as the count label. Every other case uses bookViewCount().
                        if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value && BookShelfViewModel.Instance.curAccount.Count > 0)
                        {
                            totalBookCount.Content = BookShelfViewModel.Instance.curAccount[0].subscript;
                        }
                        else
                        {
                            totalBookCount.Content = bookViewCount();
                        }
                        if (listView != null)
                        {
                            (listView.InnerListView.Items as INotifyCollectionChanged).CollectionChanged -= new NotifyCollectionChangedEventHandler(BookThumbPanel_CollectionChanged);
                            (listView.InnerListView.Items as INotifyCollectionChanged).CollectionChanged += new NotifyCollectionChangedEventHandler(BookThumbPanel_CollectionChanged);
                            Console.WriteLine("List BookColl Count :: " + BooksViewModel.instance.BookArrColl.Count);
                            // When the list has at least as many rows as there are books, stale
                            // rows are pruned. For example, with 5 rows and 4 books where one
                            // dams_id has gone, that row is removed. That leaves 4 rows for 4
                            // books, so no rebuild is needed.
                            if (listView.InnerListView.Items.Count >= BooksViewModel.instance.BookArrColl.Count)
                            {
                                int count = listView.InnerListView.Items.Count;
                                // Rows to remove are collected first and removed after the scan,
                                // because removing inside the index loop would shift later rows
                                // and skip them.
                                List<BSBookListItemView> removelist = new List<BSBookListItemView>();
                                for (int i = 0; i < count; i++)
                                {
                                    BSBookListItemView current = listView.InnerListView.Items[i] as BSBookListItemView;
                                    if (current != null)
                                    {
                                        BSBookModel bookData = current.DataContext as BSBookModel;
                                        if (bookData != null)
                                        {
                                            // A row is kept only if some book in the collection
                                            // has the same dams_id. Each row triggers a linear
                                            // search of the collection.
                                            BSBookModel bkModel = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == bookData.dams_id);
                                            if (bkModel == null)
                                                removelist.Add(current);
                                        }
                                    }
                                }
                                for (int i = 0; i < removelist.Count; i++)
                                {
                                    listView.InnerListView.Items.Remove(removelist[i]);
                                }
                                // If books still outnumber rows after pruning, the list is
                                // rebuilt. This can happen, for example, when some rows had no
                                // BSBookModel context.
                                if (BooksViewModel.instance.BookArrColl.Count > listView.InnerListView.Items.Count) ListAddItem();
                            }
                            else
                            {
                                // Fewer rows than books means books are missing from the list, so
                                // the list is rebuilt rather than patched.
                                tag.Text = OfflineModel.Instance.bookHeader;
                                ListAddItem();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // On any failure, such as an empty panel, only the header text is
                        // refreshed.
                        tag.Text = OfflineModel.Instance.bookHeader;
                    }
                }


            }
            else if (value == "Settings")
            {
                // Settings takes one of three routes: the social-login flows, a dedicated AHA_EU
                // logout dialog, or the default settings panel.
                if (OfflineModel.Instance.socialLogin)
                {
                    // For the ELSBR reader with accounts, the command toggles the panel. Opening
                    // clears gridSettings and adds a new logout view, so the grid only ever holds
                    // the one view added here.
                    if (OfflineModel.Instance.publisher_branding == Properties.Resources.ELSBR_Reader)
                    {
                        if (BookShelfViewModel.Instance.accountsArrColl.Count > 0)
                        {
                            if (SettingsBorder.IsVisible)
                                SettingsBorder.Visibility = Visibility.Collapsed;
                            else
                            {
                                SettingsBorder.Visibility = Visibility.Visible;
                                gridSettings.Children.Clear();

                                // The logout view receives the normal account count and the full
                                // account list. AddItems must run after those two values are
                                // assigned.
                                ELSLogoutView logoutView = new ELSLogoutView(BookShelfViewModel.Instance.AccountsNor.Count);
                                logoutView.userType = BookShelfViewModel.Instance.accountsArrColl[0].usertype;
                                logoutView.accountData = BookShelfViewModel.Instance.accountsArrColl;
                                logoutView.AddItems();
                                // Institutional users get a 380-high view with the institutional
                                // logout section. Other users get a 275-high view with the
                                // institutional parts and both messages collapsed.
                                if (BookShelfViewModel.Instance.accountsArrColl[0].usertype == AccountType.INSTITUTIONAL.Value)
                                {
                                    logoutView.Height = 380;
                                    logoutView.els_common_logout.Visibility = Visibility.Collapsed;
                                    logoutView.els_Inst_logout.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    logoutView.Height = 275;
                                    logoutView.els_common_logout.Visibility = Visibility.Visible;
                                    logoutView.els_Inst_logout.Visibility = Visibility.Collapsed;
                                    logoutView.els_institute_personalization.Visibility = Visibility.Collapsed;
                                    logoutView.msg1.Visibility = Visibility.Collapsed;
                                    logoutView.msg2.Visibility = Visibility.Collapsed;
                                }
                                gridSettings.Children.Add(logoutView);
                            }
                        }
                    }
                    else
                    {
                        // With no accounts outside the ELSBR reader, the social login dialog
                        // opens. Otherwise the account screen dialog is shown.
                        if (BookShelfViewModel.Instance.AccountsNor.Count == 0 && OfflineModel.Instance.publisher_branding != Properties.Resources.ELSBR_Reader)
                        {
                            OfflineModel.Instance.SociallogWin.IsGotUserId = false;
                            if (!OfflineModel.Instance.SociallogWin.IsGotUserId)
                            {
                                // The existing login window is reused while it is active.
                                // Otherwise a new window is created before it is reinitialised
                                // with the login URL.
                                if (!OfflineModel.Instance.SociallogWin.IsActive)
                                {
                                    OfflineModel.Instance.SociallogWin = new SocialLogin();

                                }
                                OfflineModel.Instance.SociallogWin.IsLogOut = false;
                                OfflineModel.Instance.SociallogWin.ReInit(OfflineModel.Instance.socialLoginURL);
                                // Closing the login window is routed to the main window's
                                // LoginScreenClose. The cast requires
                                // Application.Current.MainWindow to be an Offline instance.
                                OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(((Offline)Application.Current.MainWindow).LoginScreenClose);

                                // ShowDialog blocks here until the login window closes.
                                OfflineModel.Instance.SociallogWin.ShowDialog();
                            }

                        }
                        else
                        {

                            GigyaAcountScreen setView = new GigyaAcountScreen();
                            setView.ShowDialog();
                        }
                    }
                }
                else if (OfflineModel.Instance.publisher_branding == Properties.Resources.AHA_EU)
                {
                    // AHA_EU branding uses its own modal logout screen instead of the inline
                    // settings panel.
                    AHAEU_LogoutScreen setView = new AHAEU_LogoutScreen();
                    setView.ShowDialog();
                }
                else
                {
                    // The same open/close toggle as the ELSBR branch, but it hosts the general
                    // settings view.
                    if (SettingsBorder.IsVisible)
                        SettingsBorder.Visibility = Visibility.Collapsed;
                    else
                    {
                        SettingsBorder.Visibility = Visibility.Visible;
                        gridSettings.Children.Clear();

                        BSSettingsView setView = new BSSettingsView();
                        // The settings view's login-close event is wired to bs_LoginCloseEvent,
                        // which hides this panel.
                        setView.LoginCloseEvent += new BSSettingsView.LoginCloseEventHandler(bs_LoginCloseEvent);
                        setView.AddItems();
                        // Custom-login builds get a wider panel, 310 instead of 250.
                        if (OfflineModel.Instance.customLogin)
                        {
                            setView.Width = 310;
                        }
                        else
                        {
                            setView.Width = 250;
                        }
                        setView.HorizontalAlignment = HorizontalAlignment.Left;
                        Console.WriteLine(setView.itemGrid.Children.Count);
                        gridSettings.Children.Add(setView);
                    }
                }

            }
            else if (value == "OpenShelf")
            {
                // Hides settings and re-runs BooksView with the stored layout mode, which redraws
                // the shelf in thumbnail or list form.
                SettingsBorder.Visibility = Visibility.Collapsed;
                BooksView(OfflineModel.Instance.BookView);
            }
            else if (value == "SettingsVisibility")
            {
                SettingsBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Unrecognised commands replace the shelf with a fresh get-books view.
                getbooks();
            }
        }



        /// <summary>
        /// Called when the settings view signals a login close. It hides the panel and does nothing
        /// if the panel is already hidden.
        /// </summary>
        private void bs_LoginCloseEvent(object sender, EventArgs e)
        {
            if (SettingsBorder.IsVisible)
                SettingsBorder.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Stops the progress ring that getBooksScreen starts.
        /// </summary>
        public void loadingClosed()
        {
            progressRing.IsActive = false;

        }

        public void getBookshelfScreen()
        {
            // The pending delete cleanup runs only when removeFNExec is set, and is skipped for
            // the zalleNor reader.
            if (removeFNExec && OfflineModel.Instance.pub_Name != Properties.Resources.zalleNor_Reader)
                itemDeleteCPRemoved();
            // Restores the shelf: hides the settings and get-books panels and brings back the
            // layout toggle buttons. The empty-shelf message is shown only when the collection has
            // no books.
            SettingsBorder.Visibility = Visibility.Collapsed;
            BookPanel.Visibility = Visibility.Visible;
            GetBookPanel.Visibility = Visibility.Collapsed;
            int count = BooksViewModel.instance.BookArrColl.Count;
            BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Visible;
            BSToolBar.Instance.ListView.Visibility = Visibility.Visible;
            BSToolBar.Instance.GetBooks.Visibility = Visibility.Collapsed;
            if (!(count > 0))
            {
                // The IPC reader on the downloaded-books shelf with no normal accounts gets a
                // second explanatory line under the empty-shelf text.
                if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && !(BookShelfViewModel.Instance.AccountsNor.Count > 0))
                {
                    EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
                }
                else
                {
                    EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
                }
                EmptyShelf.Visibility = Visibility.Visible;
                // E-library institutional common users do not see the empty-shelf message even
                // when the shelf is empty.
                if (OfflineModel.Instance.Elibrary && OfflineModel.Instance.IsInstCommonUser)
                {
                    EmptyShelf.Visibility = Visibility.Collapsed;
                }
            }
        }
        /// <summary>
        /// Marks the current page as get-books and swaps the toolbar to its get-books button. It
        /// starts the progress ring, which loadingClosed later stops. UpdateLayout forces a
        /// synchronous layout pass so the panel changes are measured at once.
        /// </summary>
        public void getBooksScreen()
        {
            OfflineModel.Instance.currentPage = Screen.GETBOOKS.Value;
            SettingsBorder.Visibility = Visibility.Collapsed;
            BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Collapsed;
            BSToolBar.Instance.ListView.Visibility = Visibility.Collapsed;
            BSToolBar.Instance.GetBooks.Visibility = Visibility.Visible;
            progressRing.IsActive = true;
            BookPanel.Visibility = Visibility.Collapsed;
            GetBookPanel.Visibility = Visibility.Visible;
            allBooks.IsEnabled = true;
            EmptyShelf.Visibility = Visibility.Collapsed;
            UpdateLayout();

        }

        /// <summary>
        /// Each call discards the previous get-books view and hosts a new BSGetBooksView. It also
        /// hides the shelves view's loading image and background.
        /// </summary>
        public void getbooks()
        {
            getBooksScreen();
            GetBookPanel.Children.Clear();
            getbooksView = new BSGetBooksView();
            GetBookPanel.Children.Add(getbooksView);
            ShelvesView.Instance.imgLoading.Visibility = Visibility.Collapsed;
            ShelvesView.Instance.LoadingBg.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Invoking an empty delegate synchronously at Background priority makes the current
        /// dispatcher process queued work of higher priority before returning, such as pending
        /// layout and rendering.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new EmptyDelegate(delegate { }));
        }

        /// <summary>
        /// A click on the sort combo refreshes the account copy, converts the shown text to a sort
        /// key, reloads the current shelf and redraws it in the stored layout mode.
        /// </summary>
        private void allBooks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            addAccountModel();
            // The sort key is the displayed text, then mapped to a fixed English key when it
            // matches a localized resource.
            OfflineModel.Instance.sortKey = allBooks.Text;
            if (allBooks.Text.ToString() == Properties.Resources.All_Books.ToString()) OfflineModel.Instance.sortKey = allBooks.Text.ToString();
            else if (allBooks.Text.ToString() == Properties.Resources.Title_AZ.ToString()) OfflineModel.Instance.sortKey = "Title (A-Z)";
            else if (allBooks.Text.ToString() == Properties.Resources.Title_ZA.ToString()) OfflineModel.Instance.sortKey = "Title (Z-A)";
            else if (allBooks.Text.ToString() == Properties.Resources.Time_of_Download.ToString()) OfflineModel.Instance.sortKey = "Time of Download";
            else if (allBooks.Text.ToString() == Properties.Resources.Most_Read.ToString()) OfflineModel.Instance.sortKey = "Most Read";
            else if (allBooks.Text.ToString() == Properties.Resources.Last_Read.ToString()) OfflineModel.Instance.sortKey = "Last Read";
            else if (allBooks.Text.ToString() == Properties.Resources.Expiry_Date.ToString()) OfflineModel.Instance.sortKey = "Expiry Date";
            else if (allBooks.Text.ToString() == Properties.Resources.Book_Format.ToString()) OfflineModel.Instance.sortKey = "Book Format";
            // GetBooks receives the current shelf and the citem copy that addAccountModel just
            // built.
            BooksViewModel.instance.GetBooks(OfflineModel.Instance.ShelvesEvent, citem);
            BooksView(OfflineModel.Instance.BookView);

        }

        /// <summary>
        /// Handles a sort selection. It either reorders the existing collection in memory or
        /// reloads from the model, then redraws the items if the control is loaded.
        /// </summary>
        public void allBooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                if (OfflineModel.Instance.Enterprise && BookShelfViewModel.Instance.Accounts[0].usertype != AccountType.INSTITUTIONAL.Value)
                {
                    // Enterprise non-institutional users get Last_Access appended as the eighth
                    // entry, which is then selected. Setting SelectedIndex raises this handler
                    // again, and the count check prevents a second add.
                    if (allBooks.Items.Count < 8)
                    {
                        allBooks.Items.Add(Properties.Resources.Last_Access);
                        allBooks.SelectedIndex = 7;
                    }
                }
            }
            // Index -1 means nothing is selected, so nothing is sorted or redrawn.
            if (allBooks.SelectedIndex == -1)
            {
            }
            else
            {
                if (allBooks.SelectedValue != null)
                {
                    OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
                }
                // Search text is cleared only while the drop-down is open, that is, when the user
                // is actively choosing a sort.
                if (allBooks.IsDropDownOpen)
                {
                    BSToolBar.Instance.SearchTextBox.Text = "";
                }
                // updating by index value.
                switch (allBooks.SelectedIndex)
                {
                    case 0:
                        // OrderBy is deferred, so the result is materialised into a new collection
                        // before Clear. Clearing first would leave the query nothing to read.
                        var tempBooksByTitle = BooksViewModel.instance.BookArrColl.OrderBy(x => x.title);
                        ObservableCollection<BSBookModel> OCTempBooksByTitle = new ObservableCollection<BSBookModel>(tempBooksByTitle);
                        BooksViewModel.instance.BookArrColl.Clear();

                        // If the sorted copy is empty, the cleared original collection is kept,
                        // which is empty anyway.
                        if (OCTempBooksByTitle.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByTitle;
                        break;
                    case 1:
                        var tempBooksByBookTitleDes = BooksViewModel.instance.BookArrColl.OrderByDescending(x => x.title);
                        ObservableCollection<BSBookModel> OCTempBooksByBookTitleDes = new ObservableCollection<BSBookModel>(tempBooksByBookTitleDes);
                        BooksViewModel.instance.BookArrColl.Clear();
                        if (OCTempBooksByBookTitleDes.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByBookTitleDes;
                        break;
                    case 2:
                        // Download order is descending on download_date, the reverse of the expiry
                        // and format sorts.
                        var tempBooksByDownloadDate = BooksViewModel.instance.BookArrColl.OrderByDescending(x => x.download_date);
                        ObservableCollection<BSBookModel> OCTempBooksByDownloadDate = new ObservableCollection<BSBookModel>(tempBooksByDownloadDate);
                        BooksViewModel.instance.BookArrColl.Clear();
                        if (OCTempBooksByDownloadDate.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByDownloadDate;
                        break;
                    case 5:
                        var tempBooksByExpiryDate = BooksViewModel.instance.BookArrColl.OrderBy(x => x.expiry_date);
                        ObservableCollection<BSBookModel> OCTempBooksByExpiryDate = new ObservableCollection<BSBookModel>(tempBooksByExpiryDate);
                        BooksViewModel.instance.BookArrColl.Clear();
                        if (OCTempBooksByExpiryDate.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByExpiryDate;
                        break;
                    case 6:
                        var tempBooksByFormat = BooksViewModel.instance.BookArrColl.OrderBy(x => x.fileformat);
                        ObservableCollection<BSBookModel> OCTempBooksByFormat = new ObservableCollection<BSBookModel>(tempBooksByFormat);
                        BooksViewModel.instance.BookArrColl.Clear();
                        if (OCTempBooksByFormat.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByFormat;
                        break;
                    case 7:
                        Console.WriteLine("Last Accessd Books.");
                        // Last-access order sorts ascending by Book_index.
                        var tempBooksByAccess = BooksViewModel.instance.BookArrColl.OrderBy(x => x.Book_index);
                        Console.WriteLine("Justa break");
                        ObservableCollection<BSBookModel> OCTempBooksByAccess = new ObservableCollection<BSBookModel>(tempBooksByAccess);
                        BooksViewModel.instance.BookArrColl.Clear();
                        if (OCTempBooksByAccess.Count != 0)
                            BooksViewModel.instance.BookArrColl = OCTempBooksByAccess;
                        break;
                    // Selections without an in-memory sort rebuild the sort key from the selected
                    // value, using the same localized-to-fixed mapping as the click handler, and
                    // then reload the books.
                    default:
                        if (allBooks.IsDropDownOpen)
                        {
                            BSToolBar.Instance.SearchTextBox.Text = "";
                        }
                        // The account copy is refreshed before GetBooks below, which takes citem.
                        addAccountModel();
                        if (allBooks.SelectedValue != null)
                        {
                            OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
                            if (allBooks.SelectedValue.ToString() == Properties.Resources.All_Books.ToString()) OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Title_AZ.ToString()) OfflineModel.Instance.sortKey = "Title (A-Z)";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Title_ZA.ToString()) OfflineModel.Instance.sortKey = "Title (Z-A)";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Time_of_Download.ToString()) OfflineModel.Instance.sortKey = "Time of Download";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Most_Read.ToString()) OfflineModel.Instance.sortKey = "Most Read";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Last_Read.ToString()) OfflineModel.Instance.sortKey = "Last Read";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Expiry_Date.ToString()) OfflineModel.Instance.sortKey = "Expiry Date";
                            else if (allBooks.SelectedValue.ToString() == Properties.Resources.Book_Format.ToString()) OfflineModel.Instance.sortKey = "Book Format";
                        }

                        // The PublisherReader downloaded shelf and the publisher-books shelf are
                        // both switched to the all-books shelf. This change stays in OfflineModel
                        // after the handler returns.
                        if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                            OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;

                        if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
                        {
                            OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
                        }
                        BooksViewModel.instance.GetBooks(OfflineModel.Instance.ShelvesEvent, citem);
                        break;
                }
                // Items are rebuilt only once the control is loaded, so selection changes made
                // during initialisation do not build items early.
                if (this.IsLoaded)
                {
                    tag.Text = OfflineModel.Instance.bookHeader;
                    ListAddItem();
                }
            }
        }
        /// <summary>
        /// Replaces citem with a new AccountModel and copies the listed fields from the first
        /// current account. With no current account, citem keeps default values and is still passed
        /// to GetBooks.
        /// </summary>
        private void addAccountModel()
        {
            ObservableCollection<AccountModel> acit = new ObservableCollection<AccountModel>();
            citem = new WinOfflineReader.Model.AccountModel();
            acit = WinOfflineReader.ViewModel.BookShelfViewModel.Instance.curAccount;
            if (acit.Count > 0)
            {
                citem.usertype = acit[0].usertype;
                citem.username = acit[0].username;
                citem.user_id = acit[0].user_id;
                citem.sync_status = acit[0].sync_status;
                citem.sync_message = acit[0].sync_status;
                citem.site_url = acit[0].site_url;
                citem.site_title = acit[0].site_title;
                citem.site_status = acit[0].site_status;
                citem.site_logo = acit[0].site_logo;
                citem.site_id = acit[0].site_id;
                citem.site_description = acit[0].site_description;
                citem.publishername = acit[0].publishername;
                citem.publisher_id = acit[0].publisher_id;
                citem.password = acit[0].password;
                citem.num_books = acit[0].num_books;
                citem.lastname = acit[0].lastname;
                citem.last_sync_date = acit[0].last_sync_date;
                citem.last_auth_date = acit[0].last_auth_date;
                citem.firstname = acit[0].firstname;
                citem.encryption_id = acit[0].encryption_id;
                citem.auth_status = acit[0].auth_status;
                citem.auth_message = acit[0].auth_message;
            }
        }
    }
}
