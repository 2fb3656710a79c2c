/*
 * Code-behind for the bookshelf's book area. Books appear either as thumbnail items placed
 * straight in BookThumbPanel or, in list mode, as rows inside a single BSBookListView that is the
 * panel's first item. It listens to the shared BooksViewModel and BookShelfViewModel singletons
 * and redraws through BooksView whenever either raises PropertyChanged, and it toggles the
 * empty-shelf message as the panel's items change. Download progress, completion and failure come
 * in through DownloadingUpdates, DownloadedUpdates and DownloadFailed. Each finds the book in
 * BooksViewModel.instance.BookArrColl by dams_id, locates the matching item view, rebinds it and
 * sets its icons and texts by hand. Their value argument ("ThumbnailView" or "ListView") picks
 * which panel shape is searched, and any other value changes no item.
 */
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Service;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;



namespace WinOfflineReader.View
{
    public partial class BSBookThumbView : UserControl
    {
        private BSBookModel bookModel;
        private AccountModel citem;
        private BSGetBooksView getbooksView;
        private AddShlefModel item;
        private BSBookModel mdl;
        private BSBookThumbItemView selectedThumbItem;
        private BSBookListItemView selectedListItem;
        private gotoLocationView Loc;
        private int tempSelectionIndex;
        private BSPaginationViewModel viewModel;
        private bool clickFromContextMenu = false;
        private bool removeFNExec = false;
        private int IndexofSelectedItem = 0;

        public BSBookThumbView()
        {
            // InitializeComponent must run first so the named elements used below (categories,
            // BookThumbPanel, totalBookCount) exist before they are touched.
            InitializeComponent();
            // Binds the whole control to the OfflineModel singleton and resets the shared view
            // mode to thumbnails, so each newly built view starts in thumbnail layout whatever
            // mode was used before.
            DataContext = OfflineModel.Instance;
            OfflineModel.Instance.BookView = bookView.Thumbnailview.Value;
            // Both view models feed the same handler, so a property change on either one triggers
            // a full redraw; the subscriptions are on singletons and nothing here removes them.
            BooksViewModel.Instance.PropertyChanged += Instance_PropertyChanged;
            BookShelfViewModel.Instance.PropertyChanged += Instance_PropertyChanged;
            removeFNExec = true;
            bookModel = new BSBookModel();
            // A left click anywhere in the control hides the settings panel (SettingsBorder).
            this.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(userControlLeftbuttonDown);
            // The category selector is shown only when the session has BSCategory set.
            if (OfflineModel.Instance.BSCategory)
                categories.Visibility = Visibility.Visible;
            else
                categories.Visibility = Visibility.Collapsed;

            // Watching the panel's Items collection lets the empty-shelf message and the allBooks
            // selector follow every add, remove or clear.
            BookThumbPanel.Items.CollectionChanged += BookThumbPanel_CollectionChanged;

            // In list mode the inner list is resized by hand whenever the control's size changes.
            this.SizeChanged += BSBookThumbView_SizeChanged;

            // For one publisher branding the total-count text gets a larger font and a top margin;
            // other brandings keep the XAML values.
            if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.West_academic)
            {
                totalBookCount.FontSize = 20;
                totalBookCount.Margin = new Thickness(0, 10, 0, 0);
            }

            // For two brandings this only writes the Enterprise flag to the console; it has no
            // effect on layout.
            if (OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_eBooks || OfflineModel.Instance.publisher_branding == WinOfflineReader.Properties.Resources.Ixbetor_India_ebooks)
            {
                Console.WriteLine("Ixbetor Business Model" + OfflineModel.Instance.Enterprise);
            }
           
        }

        #region event handlers
        /// <summary>
        /// Fits the list-mode layout to the current panel width and does nothing in thumbnail mode.
        /// It assumes the panel's first item is the BSBookListView host. Any failure, such as an
        /// empty panel or a different item type, is swallowed so a resize never throws out of the
        /// handler.
        /// </summary>
        private void BSBookThumbView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (OfflineModel.Instance.BookView == bookView.Listview.Value)
            {
                try
                {
                    BSBookListView myview = (BSBookListView)BookThumbPanel.Items[0];
                    myview.Width = BookPanel.ActualWidth;
                    // The 12-unit gutter is subtracted only when the panel is wider than 12,
                    // because WPF rejects a negative Width. An 812-wide panel gives an 800-wide
                    // inner list, while a 10-wide panel leaves the inner width unchanged.
                    if (BookPanel.ActualWidth > 12)
                    {
                        myview.InnerListView.Width = BookPanel.ActualWidth - 12;
                    }
                    myview.InnerListView.HorizontalAlignment = HorizontalAlignment.Left;
                    // The height follows the grid row that hosts the books, so the list scrolls
                    // inside that row rather than growing past it.
                    myview.InnerListView.Height = bookRow.ActualHeight;
                    // Each row's grid is stretched to the inner list's width. A row that is not a
                    // BSBookListItemView is skipped by its own catch, so the remaining rows still
                    // resize.
                    for (var lCtr = 0; lCtr < myview.InnerListView.Items.Count; lCtr++)
                    {
                        try
                        {
                            ((BSBookListItemView)myview.InnerListView.Items[lCtr]).itemGrid.Width = myview.InnerListView.Width;
                            ((BSBookListItemView)myview.InnerListView.Items[lCtr]).UpdateLayout();
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    // Layout is forced on the inner list and then the outer panel so the new
                    // widths take effect at once.
                    myview.InnerListView.UpdateLayout();
                    BookThumbPanel.UpdateLayout();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Keeps the empty-shelf message and the allBooks selector in step with the panel's
        /// contents. On the get-books page both are always put in their non-empty state. In
        /// thumbnail mode emptiness is the panel's own item count. In list mode it is the row count
        /// of the inner list in the panel's first item, and nothing changes if the panel is empty
        /// or that item is not a list view.
        /// </summary>
        private void BookThumbPanel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (OfflineModel.Instance.currentPage == Screen.GETBOOKS.Value)
            {
                allBooks.IsEnabled = true;
                EmptyShelf.Visibility = Visibility.Collapsed;
            }
            else if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                if (BookThumbPanel.Items.Count > 0)
                {
                    EmptyShelf.Visibility = Visibility.Collapsed;
                    allBooks.IsEnabled = true;
                }
                else
                {
                    EmptyShelf.Visibility = Visibility.Visible;
                    allBooks.IsEnabled = false;
                    EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty;
                    // For one reader branding, on the downloaded-books shelf with no entries in
                    // AccountsNor, a second line of guidance is appended to the empty message.
                    if (OfflineModel.Instance.publisher_branding ==  ApplicationName.JALLAZOReader.Value 
                        && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value
                       
                        && BookShelfViewModel.Instance.AccountsNor.Count <= 0
                        )
                    {
                        EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty + "\n" + WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty_Message;
                    }
                    // E-library common users get Hidden rather than Collapsed, so the message
                    // keeps its layout space but is not drawn.
                    if (OfflineModel.Instance.Elibrary && OfflineModel.Instance.IsInstCommonUser)
                    {
                        EmptyShelf.Visibility = Visibility.Hidden;
                    }
                }
            }
            else
            {
                if (BookThumbPanel.Items.Count > 0)
                {
                    var view = BookThumbPanel.Items[0] as BSBookListView;
                    if (view != null)
                    {
                        if (view.InnerListView.Items.Count > 0)
                        {
                            allBooks.IsEnabled = true;
                            EmptyShelf.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            allBooks.IsEnabled = false;
                            EmptyShelf.Visibility = Visibility.Visible;
                            EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty;
                            // This is the same extra guidance as the thumbnail branch, but here
                            // the Accounts collection is checked instead of AccountsNor.
                            if (OfflineModel.Instance.publisher_branding == ApplicationName.JALLAZOReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && BookShelfViewModel.Instance.Accounts.Count <= 0)
                            {
                                EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty + "\n" + WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty_Message;
                            }
                            if (OfflineModel.Instance.Elibrary && OfflineModel.Instance.IsInstCommonUser)
                            {
                                EmptyShelf.Visibility = Visibility.Hidden;
                            }
                        }
                    }
                }
            }
        }

        private void userControlLeftbuttonDown(object sender, MouseButtonEventArgs e)
        {
            SettingsBorder.Visibility = Visibility.Collapsed;
        }
        #endregion event handlers

        #region context menu


        /// <summary>
        /// Rebuilds the add-to-shelf submenu from BookShelfViewModel.Instance.AddShelfColl each
        /// time it runs, listing every shelf except the one currently open
        /// (OfflineModel.Instance.currentShelfID).
        /// </summary>
        private void ContextMenu()
        {


            // Clearing first keeps repeated calls from stacking duplicate entries.
            addCollection.Items.Clear();
            // With no shelves at all, neither adding to a shelf nor deleting one is offered.
            if (BookShelfViewModel.Instance.AddShelfColl.Count == 0)
            {
                addCollection.Visibility = Visibility.Collapsed;
                deleteshelf.Visibility = Visibility.Collapsed;
            }
            else
            {
                // If the only shelf is the one already open there is nowhere to add the book, so
                // the submenu is hidden while delete stays visible. For example, AddShelfColl
                // holding just shelf 7 while shelf 7 is open hides addCollection.
                if (BookShelfViewModel.Instance.AddShelfColl.Count == 1 && OfflineModel.Instance.currentShelfID == BookShelfViewModel.Instance.AddShelfColl[0].AddShelfId)
                    addCollection.Visibility = Visibility.Collapsed;
                else
                    addCollection.Visibility = Visibility.Visible;

                deleteshelf.Visibility = Visibility.Visible;
            }

            // The accessibility focus style is looked up once and set on every generated item;
            // FindResource throws if the key cannot be found.
            Style st = this.FindResource("AccessibilityFocusVisual") as Style;
            for (var i = 0; BookShelfViewModel.Instance.AddShelfColl.Count > i; i++)
            {
                if (!(OfflineModel.Instance.currentShelfID == BookShelfViewModel.Instance.AddShelfColl[i].AddShelfId))
                {
                    System.Windows.Controls.MenuItem myMenuItem = new System.Windows.Controls.MenuItem();

                    myMenuItem.Background = Brushes.White;
                    myMenuItem.Padding = new Thickness(0, 0, 0, 0);

                    myMenuItem.Background = Brushes.White;
                    // The shelf id travels in Tag so the shared click handler menuItemclick can
                    // tell which shelf was picked.
                    myMenuItem.Tag = BookShelfViewModel.Instance.AddShelfColl[i].AddShelfId;

                    myMenuItem.Header = BookShelfViewModel.Instance.AddShelfColl[i].AddShelfTitle;
                    myMenuItem.SetValue(FocusVisualStyleProperty, st);
                    myMenuItem.Click += new RoutedEventHandler(menuItemclick);

                    addCollection.Items.Add(myMenuItem);
                }
            }
        }


        #endregion


        #region book shelf events


        /// <summary>
        /// Runs for any property change on either view model, whatever the property name, and
        /// redraws the books in the current view mode. Dispatcher.Invoke runs the redraw
        /// synchronously on the UI thread, so changes raised from other threads still reach the
        /// controls safely, and the raising thread waits until the redraw is done.
        /// </summary>
        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            System.Console.WriteLine("::::Instance property::::" + e.PropertyName.ToString());
            Application.Current.Dispatcher.Invoke(
                DispatcherPriority.Normal,
                new Action(() =>
                {
                    var indxc = BooksViewModel.instance.BookArrColl.Count;
                    BooksView(OfflineModel.Instance.BookView);
                }));
        }


        /// <summary>
        /// Shows the in-progress download state for the book with the given dams_id. If no book in
        /// BookArrColl has that id, msoBooks is null and no item is touched. Only the first
        /// matching item view is updated, and then the loop stops.
        /// </summary>
        public void DownloadingUpdates(string value, int per, string dams_id)
        {
            BSBookModel msoBooks = BooksViewModel.instance.BookArrColl.FirstOrDefault(i => i.dams_id == dams_id);
            if (value == "ThumbnailView")
            {
                int count = BookThumbPanel.Items.Count;
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < count; i++)
                {
                    BSBookThumbItemView myItem = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    if (myItem != null)
                    {
                        var tmp = myItem.DataContext as BSBookModel;
                        if (msoBooks != null)
                        {
                            if (msoBooks.dams_id == tmp.dams_id)
                            {
                                // Setting DataContext to null before the model forces the bindings
                                // to re-read it. Assigning the same instance again would raise no
                                // change, since WPF ignores a set to an equal value.
                                myItem.DataContext = null;
                                myItem.DataContext = msoBooks;
                                // The cover is shown only when its image file exists at bookimage;
                                // otherwise the back-cover placeholder stands in.
                                if (System.IO.File.Exists(msoBooks.bookimage))
                                {
                                    myItem.backcover.Visibility = Visibility.Collapsed;
                                    myItem.thumbLogo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    myItem.backcover.Visibility = Visibility.Visible;
                                    myItem.thumbLogo.Visibility = Visibility.Collapsed;
                                }
                                myItem.downloadImg.Visibility = Visibility.Collapsed;
                                myItem.pauseImg.Visibility = Visibility.Visible;
                                myItem.ResumeImg.Visibility = Visibility.Collapsed;
                                myItem.readImg.Visibility = Visibility.Collapsed;
                                // The progress ring is a two-slice pie: green for download_percent
                                // and transparent for the rest, so 35 percent gives slices of 35
                                // and 65 that always sum to 100. The ring reads the model's
                                // percentage, not the per argument.
                                DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                                Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = msoBooks.download_percent });
                                Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 - msoBooks.download_percent });
                                myItem.progressRing.Visibility = Visibility.Visible;
                                myItem.progressRing.Data = Data;
                                myItem.thumbLogo.Opacity = 1;
                                myItem.expiryDate.Text = WinOfflineReader.Properties.Resources.Downloading + " " + per.ToString() + "%";
                                // The text under the cover ends up empty for enterprise sessions
                                // and shows the model's status otherwise.
                                if (OfflineModel.Instance.Enterprise)
                                {
                                    myItem.expiryDate.Text = "";
                                }
                                else
                                {
                                    myItem.expiryDate.Text = msoBooks.status;
                                }
                                break;
                            }
                        }
                    }
                }
            }
            else if (value == "ListView")
            {
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    // In list mode every row lives inside the BSBookListView at the panel's first
                    // position, and each row is matched to its book through the row's DataContext.
                    var view = BookThumbPanel.Items[0] as BSBookListView;
                    if (view != null)
                    {
                        var count = view.InnerListView.Items.Count;
                        for (int i = 0; i < count; i++)
                        {
                            BSBookListItemView myItem = view.InnerListView.Items[i] as BSBookListItemView;
                            var tmp = myItem.DataContext as BSBookModel;
                            if (msoBooks != null)
                            {
                                if (msoBooks.dams_id == tmp.dams_id)
                                {
                                    myItem.DataContext = null;
                                    myItem.DataContext = msoBooks;
                                    if (System.IO.File.Exists(msoBooks.bookimage))
                                    {
                                        myItem.backcover.Visibility = Visibility.Collapsed;
                                        myItem.thumbLogo.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        myItem.backcover.Visibility = Visibility.Visible;
                                        myItem.thumbLogo.Visibility = Visibility.Collapsed;
                                    }
                                    if (OfflineModel.Instance.Enterprise)
                                    {
                                        myItem.ExpiryDate.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        myItem.ExpiryDate.Visibility = Visibility.Visible;
                                    }
                                    // Rows show a download in progress with a yellow status dot
                                    // and a Pause button; the percentage text here uses the per
                                    // argument.
                                    myItem.status.Text = WinOfflineReader.Properties.Resources.Downloading;
                                    myItem.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                    myItem.download.Content = WinOfflineReader.Properties.Resources.Pause;
                                    myItem.downloadImg.Visibility = Visibility.Collapsed;
                                    myItem.pauseImg.Visibility = Visibility.Visible;
                                    myItem.ResumeImg.Visibility = Visibility.Collapsed;
                                    DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                                    Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = msoBooks.download_percent });
                                    Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 - msoBooks.download_percent });
                                    myItem.progressRing.Visibility = Visibility.Visible;
                                    myItem.progressRing.Data = Data;
                                    myItem.thumbLogo.Opacity = 1;
                                    myItem.downloadstatus.Text = WinOfflineReader.Properties.Resources.Downloading + " " + per.ToString() + "%";
                                    // Layout is forced so the row redraws right away on each
                                    // progress tick.
                                    myItem.UpdateLayout();
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When the panel holds no list host yet, the whole list is built through
                    // BooksView instead of updating a single row.
                    BooksView("ListView");
                }
            }
        }
        /// <summary>
        /// Switches the item for a finished download to its readable state. Under the Most Read
        /// sort it first re-runs the allBooks selection handler with null event args, but only when
        /// at least one book has a read count above zero.
        /// </summary>
        public void DownloadedUpdates(string value, string dams_id)
        {
            if (OfflineModel.Instance.sortKey == "Most Read")
            {
                if (BooksViewModel.instance.BookArrColl.Where(x => x.read_count > 0).Count() > 0)
                {
                    allBooks_SelectionChanged(allBooks, null);
                }
            }
            // Looked up once before the loop; if no book carries dams_id this is null.
            BSBookModel msoBooks = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
            if (value == "ThumbnailView")
            {
                int count = BookThumbPanel.Items.Count;
                // The loop visits at most as many panel items as BookArrColl holds, so 12 panel
                // items against 10 books checks only the first 10.
                if (BookThumbPanel.Items.Count > BooksViewModel.instance.BookArrColl.Count)
                    count = BooksViewModel.instance.BookArrColl.Count;
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < count; i++)
                {
                    BSBookThumbItemView myItem = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    BSBookModel tmp = myItem.DataContext as BSBookModel;

                    if (tmp.dams_id == dams_id)
                    {
                        myItem.DataContext = null;
                        myItem.DataContext = msoBooks;
                        if (System.IO.File.Exists(msoBooks.bookimage))
                        {
                            myItem.backcover.Visibility = Visibility.Collapsed;
                            myItem.thumbLogo.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            myItem.backcover.Visibility = Visibility.Visible;
                            myItem.thumbLogo.Visibility = Visibility.Collapsed;
                        }
                        myItem.downloadImg.Visibility = Visibility.Collapsed;
                        myItem.pauseImg.Visibility = Visibility.Collapsed;
                        myItem.ResumeImg.Visibility = Visibility.Collapsed;
                        myItem.readImg.Visibility = Visibility.Visible;
                        myItem.progressRing.Visibility = Visibility.Collapsed;
                        DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                        Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = 100 });
                        Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 });
                        myItem.progressRing.Data = Data;
                        // expiry_date is read as seconds counted from local midnight on 1 January
                        // 1970, not from UTC. A value of 86400 gives 2 January 1970, shown as
                        // "1970 Jan 02" under an English culture, or as "02-01-1970" for Scholar
                        // sessions.
                        DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                        myDate = myDate.AddSeconds(msoBooks.expiry_date);
                        string date = myDate.ToShortDateString();
                        string bookstatus = WinOfflineReader.Properties.Resources.Expires_on + " " + myDate.ToString("yyyy MMM dd");
                        if (OfflineModel.Instance.Scholar)
                        {
                            bookstatus = WinOfflineReader.Properties.Resources.Expires_on + " " + myDate.ToString("dd-MM-yyyy");
                            if (OfflineModel.Instance.IsClassRoom)
                            {
                                // Classroom scholar sessions show no expiry line at all.
                                bookstatus = string.Empty;
                            }
                        }
                        // An expired or removed status is kept. Any other status is replaced by
                        // the expiry text, or emptied for enterprise sessions, and this write goes
                        // into the model object held in BookArrColl.
                        if (msoBooks.status != "expired" && msoBooks.status != "removed")
                        {
                            if (OfflineModel.Instance.Enterprise)
                            {
                                msoBooks.status = "";
                            }
                            else
                            {
                                msoBooks.status = bookstatus;
                            }
                        }
                        myItem.thumbLogo.Opacity = 1;
                        // Under the Time of Download sort the finished book moves to the front.
                        // The loop breaks right after, which matters because the move shifts the
                        // index of every item before position i.
                        if (OfflineModel.Instance.sortKey == "Time of Download" && BookThumbPanel != null && BookThumbPanel.Items.Count > 0)
                        {
                            BookThumbPanel.Items.RemoveAt(i);
                            BookThumbPanel.Items.Insert(0, myItem);
                        }
                        if (OfflineModel.Instance.Enterprise)
                        {
                            myItem.expiryDate.Text = "";
                        }
                        else
                        {
                            myItem.expiryDate.Text = msoBooks.status;
                        }
                        break;
                    }
                }
            }
            else if (value == "ListView")
            {
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    var view = BookThumbPanel.Items[0] as BSBookListView;
                    int counts = view.InnerListView.Items.Count;
                    for (int i = 0; i < counts; i++)
                    {
                        BSBookListItemView myItem = view.InnerListView.Items[i] as BSBookListItemView;
                        if (myItem != null)
                        {
                            var tmp = myItem.DataContext as BSBookModel;
                            if (tmp != null)
                            {
                                if (tmp.dams_id == dams_id)
                                {
                                    myItem.DataContext = null;
                                    myItem.DataContext = msoBooks;
                                    myItem.downloadImg.Visibility = Visibility.Collapsed;
                                    myItem.pauseImg.Visibility = Visibility.Collapsed;
                                    myItem.ResumeImg.Visibility = Visibility.Collapsed;
                                    DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                                    Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = msoBooks.download_percent });
                                    Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 - msoBooks.download_percent });
                                    myItem.progressRing.Data = Data;
                                    DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                    // List rows take their expiry from the expiry string parsed by
                                    // Convert.ToDateTime, not from expiry_date, so the epoch value
                                    // above is overwritten. A book expiring today or later
                                    // compares >= 0 and gets an enabled Read button with a blue
                                    // New status.
                                    myDate = Convert.ToDateTime(msoBooks.expiry);
                                    if (DateTime.Compare(myDate, DateTime.Today) >= 0)
                                    {

                                        myItem.download.Content = WinOfflineReader.Properties.Resources.Read;
                                        myItem.download.IsEnabled = true;
                                        myItem.status.Text = WinOfflineReader.Properties.Resources.New;
                                        myItem.statusicon.Fill = new SolidColorBrush(Colors.Blue);
                                    }
                                    else
                                    {
                                        // Past the expiry date the row shows Expired when the
                                        // book's download_status or status equals EXPIRED, and
                                        // Removed otherwise, with the button disabled and a red
                                        // dot. The book checked here is the one in BookArrColl at
                                        // the row's index i.
                                        if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                        {
                                            myItem.status.Text = WinOfflineReader.Properties.Resources.Expired;
                                            myItem.download.Content = WinOfflineReader.Properties.Resources.Expired;
                                        }
                                        else
                                        {
                                            myItem.status.Text = WinOfflineReader.Properties.Resources.Removed;
                                            myItem.download.Content = WinOfflineReader.Properties.Resources.Removed;
                                        }
                                        myItem.download.IsEnabled = false;
                                        myItem.statusicon.Fill = new SolidColorBrush(Colors.Red);

                                    }
                                    if (OfflineModel.Instance.Enterprise)
                                    {
                                        myItem.ExpiryDate.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        myItem.ExpiryDate.Visibility = Visibility.Visible;
                                    }

                                    myItem.downloadstatus.Text = "";
                                    myItem.thumbLogo.Opacity = 1;
                                    myItem.progressRing.Visibility = Visibility.Collapsed;
                                    // This is the same move-to-front as thumbnail mode, applied to
                                    // the inner list's rows.
                                    if (OfflineModel.Instance.sortKey == "Time of Download")
                                    {
                                        view.InnerListView.Items.RemoveAt(i);
                                        view.InnerListView.Items.Insert(0, myItem);
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    BooksView("ListView");
                }
            }
        }
        #endregion

        #region Downloading events :: download failed


        /// <summary>
        /// Resets the item for a failed download so it can be started again, after showing a
        /// Download failed toast. A failure while showing the toast is caught so the item is still
        /// reset.
        /// </summary>
        public void DownloadFailed(string value, string dams_id)
        {
            try
            {
                Toast.Show(WinOfflineReader.Properties.Resources.Download_failed);
            }
            catch (Exception) { }
           
            BSBookModel msoBooks = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
            if (value == "ThumbnailView")
            {
                int count = BookThumbPanel.Items.Count;
                if (BookThumbPanel.Items.Count > BooksViewModel.instance.BookArrColl.Count)
                    count = BooksViewModel.instance.BookArrColl.Count;
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < count; i++)
                {
                    BSBookThumbItemView myItem = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    if (myItem != null)
                    {
                        BSBookModel tmp = myItem.DataContext as BSBookModel;
                        if (tmp != null)
                        {
                            if (tmp.dams_id == dams_id)
                            {
                                myItem.DataContext = null;
                                myItem.DataContext = msoBooks;
                                if (System.IO.File.Exists(msoBooks.bookimage))
                                {
                                    myItem.backcover.Visibility = Visibility.Collapsed;
                                    myItem.thumbLogo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    myItem.backcover.Visibility = Visibility.Visible;
                                    myItem.thumbLogo.Visibility = Visibility.Collapsed;
                                }
                                // Only the download icon stays visible and the ring is hidden, so
                                // the item looks like a book that has not been downloaded.
                                myItem.downloadImg.Visibility = Visibility.Visible;
                                myItem.pauseImg.Visibility = Visibility.Collapsed;
                                myItem.ResumeImg.Visibility = Visibility.Collapsed;
                                myItem.readImg.Visibility = Visibility.Collapsed;
                                myItem.progressRing.Visibility = Visibility.Collapsed;
                                DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                                Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = 100 });
                                Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 });
                                myItem.progressRing.Data = Data;
                                DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                myDate = myDate.AddSeconds(msoBooks.expiry_date);
                                // The model's status becomes the literal "Retry", while the
                                // visible text uses the localized Retry resource.
                                msoBooks.status = "Retry";
                                myItem.expiryDate.Text = WinOfflineReader.Properties.Resources.Retry;
                                myItem.thumbLogo.Opacity = 1;
                                break;
                            }
                        }
                    }
                }
            }
            else if (value == "ListView")
            {
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    var view = BookThumbPanel.Items[0] as BSBookListView;
                    if (view != null)
                    {
                        int counts = view.InnerListView.Items.Count;
                        for (int i = 0; i < counts; i++)
                        {
                            BSBookListItemView myItem = view.InnerListView.Items[i] as BSBookListItemView;
                            if (myItem != null)
                            {
                                BSBookModel tmp = myItem.DataContext as BSBookModel;
                                if (tmp != null)
                                {
                                    if (tmp.dams_id == dams_id)
                                    {
                                        myItem.DataContext = null;
                                        myItem.DataContext = msoBooks;
                                        // List rows keep the ring data at the last
                                        // download_percent but hide the ring, and the action
                                        // button becomes an enabled Retry.
                                        myItem.downloadImg.Visibility = Visibility.Visible;
                                        myItem.pauseImg.Visibility = Visibility.Collapsed;
                                        myItem.ResumeImg.Visibility = Visibility.Collapsed;
                                        DataCollection<PieControls.PieSegment> Data = new DataCollection<PieControls.PieSegment>();
                                        Data.Add(new PieControls.PieSegment() { Color = Colors.Green, Value = msoBooks.download_percent });
                                        Data.Add(new PieControls.PieSegment() { Color = Colors.Transparent, Value = 100 - msoBooks.download_percent });
                                        myItem.progressRing.Data = Data;
                                        DateTime myDate = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                        
                                        myItem.download.Content = WinOfflineReader.Properties.Resources.Retry;
                                        myItem.download.IsEnabled = true;
                                        myItem.status.Text = "";
                                        myItem.downloadstatus.Text = WinOfflineReader.Properties.Resources.Retry;
                                        myItem.thumbLogo.Opacity = 1;
                                        myItem.progressRing.Visibility = Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    BooksView("ListView");
                }
            }
        }
        #endregion
    }
}
