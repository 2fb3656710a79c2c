/*
 * Code-behind for a WPF user control that shows a shelf's books in one of two ways: as a panel of
 * thumbnail items, or as a single list view placed as the panel's only item. The control also
 * keeps that panel in step with download events. The constructor binds to the OfflineModel
 * singleton and subscribes one handler to property changes on the books and bookshelf view models;
 * that handler passes the current view mode to BooksView on the UI thread. Download progress,
 * completion and failure arrive through three public methods. Each takes the view mode as the
 * string "ThumbnailView" or "ListView" plus a dams_id, looks the book up in
 * BooksViewModel.instance.BookArrColl, and restyles only the matching item in place. A
 * collection-changed handler toggles the empty-shelf message and filter controls, and a size
 * handler stretches the list view to the panel.
 */
using Newtonsoft.Json;
using PieControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using Action = System.Action;
using Application = System.Windows.Application;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        #region Decleration
        /// <summary>
        /// Created empty in the constructor; the download methods read book state from
        /// BooksViewModel.instance.BookArrColl rather than from this field.
        /// </summary>
        private BSBookModel bookModel;
        private AccountModel citem;
        private ObservableCollection<BSBookModel> filterCollection;
        /// <summary>
        /// Public AccountModel field; the download methods declare a local BSBookModel also named
        /// obj, which hides this field inside their loops.
        /// </summary>
        public AccountModel obj;
        private BSGetBooksView getbooksView;

        private List<BSBookModel> lstBooks = new List<BSBookModel>();

        private bool removeFNExec = false;

        /// <summary>
        /// The download methods declare local variables named item, which hide this field inside
        /// their loops.
        /// </summary>
        private AddShlefModel item;
        private BSBookModel mdl;

        private gotoLocationView Loc;

        private int tempSelectionIndex;
        private BSPaginationViewModel viewModel;
        #endregion

        /// <summary>
        /// InitializeComponent must run before the named elements are touched. The
        /// CollectionChanged handler is removed before it is added, so the panel calls
        /// BookThumbPanel_CollectionChanged at most once per change.
        /// </summary>
        public BSBookThumbView()
        {
            InitializeComponent();
            // XAML bindings resolve against the OfflineModel singleton, and every new control
            // starts in thumbnail mode; the size and collection handlers read that mode to pick
            // their branch.
            DataContext = OfflineModel.Instance;
            OfflineModel.Instance.BookView = bookView.Thumbnailview.Value;
            // Both singletons share one handler, so a change to any property on either view model
            // triggers a redraw, and each constructed control adds its own subscription.
            BooksViewModel.Instance.PropertyChanged += Instance_PropertyChanged;
            BookShelfViewModel.Instance.PropertyChanged += Instance_PropertyChanged;
            removeFNExec = true;
            bookModel = new BSBookModel();

            // Any left click on the control collapses the settings border.
            MouseLeftButtonDown += userControlLeftbuttonDown;
            if (OfflineModel.Instance.BSCategory)
                this.categories.Visibility = Visibility.Visible;
            else
                this.categories.Visibility = Visibility.Collapsed;
            ((System.Collections.Specialized.INotifyCollectionChanged)this.BookThumbPanel.Items).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.BookThumbPanel_CollectionChanged);
            ((System.Collections.Specialized.INotifyCollectionChanged)this.BookThumbPanel.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.BookThumbPanel_CollectionChanged);
            // The size handler does work only while the view mode is list view.
            this.SizeChanged += new SizeChangedEventHandler(this.BSBookThumbView_SizeChanged);
            // The total count label starts hidden; the Valmera branding changes only its font size
            // and top margin.
            totalBookCount.Visibility = Visibility.Hidden;
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera)
            {
                totalBookCount.FontSize = 20;
                totalBookCount.Margin = new Thickness(0, 10, 0, 0);

            }
        }

        /// <summary>
        /// Resizes the BSBookListView that list mode keeps at index 0 of BookThumbPanel so it fills
        /// BookPanel's width and bookRow's height, then sets each row's grid to the inner list
        /// width.
        /// </summary>
        private void BSBookThumbView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
            if (OfflineModel.Instance.BookView == bookView.Listview.Value)
            {
                // The outer empty catch covers an empty panel or a non-list item at index 0, where
                // the indexer or the cast throws; the resize is then skipped silently.
                try
                {
                    BSBookListView bookListView = (BSBookListView)BookThumbPanel.Items[0];
                    bookListView.Width = BookPanel.ActualWidth;
                    // WPF rejects a negative Width, so a panel 12 pixels wide or less leaves the
                    // inner width unchanged. Example: a 500-pixel panel gives a 488-pixel inner
                    // list, leaving a 12-pixel margin.
                    if (BookPanel.ActualWidth > 12)
                    {
                        bookListView.InnerListView.Width = BookPanel.ActualWidth - 12;
                    }
                    bookListView.InnerListView.HorizontalAlignment = HorizontalAlignment.Left;
                    bookListView.InnerListView.Height = bookRow.ActualHeight;
                    for (int i = 0; i < bookListView.InnerListView.Items.Count; i++)
                    {
                        // The per-row catch lets a row that is not a BSBookListItemView fail
                        // without stopping the remaining rows.
                        try
                        {
                            BSBookListItemView item = (BSBookListItemView)bookListView.InnerListView.Items[i];
                            item.itemGrid.Width = bookListView.InnerListView.Width;
                            item.UpdateLayout();

                        }
                        catch
                        {

                        }
                    }
                    // Forcing layout on the inner list and then on the panel applies the new sizes
                    // at once instead of on the next layout pass.
                    bookListView.InnerListView.UpdateLayout();
                    BookThumbPanel.UpdateLayout();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Gets invoked when Thumbnail panel collection will be changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BookThumbPanel_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add, remove or reset of the panel items. On the get-books screen the
            // filters are enabled and the empty-shelf text is hidden whatever the count.
            if (OfflineModel.Instance.currentPage == Screen.GETBOOKS.Value)
            {
                this.subscribed.IsEnabled = true;
                this.allBooks.IsEnabled = true;
                this.EmptyShelf.Visibility = Visibility.Collapsed;
            }
            else if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                // In thumbnail mode each book is its own panel item, so the panel count is the
                // book count.
                if (this.BookThumbPanel.Items.Count > 0)
                {
                    this.EmptyShelf.Visibility = Visibility.Collapsed;
                    this.allBooks.IsEnabled = true;
                    this.subscribed.IsEnabled = true;
                }
                else
                {
                    this.EmptyShelf.Visibility = Visibility.Visible;
                    this.allBooks.IsEnabled = false;
                    this.EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
                    // The longer two-line message appears only when all of these hold: ZalmeLio
                    // branding, the downloaded-books shelf event, and no entries in AccountsNor.
                    if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && !(BookShelfViewModel.Instance.AccountsNor.Count > 0))
                    {
                        this.EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
                    }
                }
            }
            else
            {
                // In list mode the panel holds one BSBookListView, so emptiness is judged by its
                // inner list. An empty panel or a different item at index 0 leaves the controls as
                // they were.
                if (this.BookThumbPanel.Items.Count > 0)
                {
                    BSBookListView listView = this.BookThumbPanel.Items[0] as BSBookListView;
                    if (listView != null)
                    {
                        if (listView.InnerListView.Items.Count > 0)
                        {
                            this.allBooks.IsEnabled = true;
                            this.subscribed.IsEnabled = true;
                            this.EmptyShelf.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            this.allBooks.IsEnabled = false;
                            this.EmptyShelf.Visibility = Visibility.Visible;
                            this.EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
                            // Same two-line message as the thumbnail branch, but this branch tests
                            // BookShelfViewModel.Instance.Accounts.
                            if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && !(BookShelfViewModel.Instance.Accounts.Count > 0))
                            {
                                this.EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicking outside the settings area closes it, because any left button press on the
        /// control lands here.
        /// </summary>
        private void userControlLeftbuttonDown(object sender, MouseButtonEventArgs e)
        {
            SettingsBorder.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Rebuilds the addCollection submenu from BookShelfViewModel.Instance.AddShelfColl,
        /// listing every shelf except the current one as a target.
        /// </summary>
        private void ContextMenu()
        {
            // Clearing first keeps repeated calls from stacking duplicate entries.
            addCollection.Items.Clear();
            if (BookShelfViewModel.Instance.AddShelfColl.Count == 0)
            {
                this.addCollection.Visibility = Visibility.Collapsed;
                this.deleteshelf.Visibility = Visibility.Collapsed;
            }
            else
            {
                // With a single shelf that is also the current shelf there is no other target, so
                // the add submenu hides while delete stays visible.
                if (BookShelfViewModel.Instance.AddShelfColl.Count == 1 && OfflineModel.Instance.currentShelfID == BookShelfViewModel.Instance.AddShelfColl[0].AddShelfId)
                    this.addCollection.Visibility = Visibility.Collapsed;
                else
                    this.addCollection.Visibility = Visibility.Visible;
                this.deleteshelf.Visibility = Visibility.Visible;
            }
            // FindResource throws if the key is missing; the as-cast yields null only when the
            // found resource is not a Style.
            Style resource = this.FindResource("AccessibilityFocusVisual") as Style;

            // Example: shelves A, B and C with B current produce entries for A and C, in
            // collection order.
            for (int i = 0; BookShelfViewModel.Instance.AddShelfColl.Count > i; i++)
            {
                if (!(OfflineModel.Instance.currentShelfID == BookShelfViewModel.Instance.AddShelfColl[i].AddShelfId))
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Padding = new Thickness(0, 0, 0, 0);
                    menuItem.Background = Brushes.White;
                    // Tag carries the shelf id for menuItemclick, while Header shows the shelf
                    // title.
                    menuItem.Tag = BookShelfViewModel.Instance.AddShelfColl[i].AddShelfId;
                    menuItem.Header = BookShelfViewModel.Instance.AddShelfColl[i].AddShelfTitle;
                    menuItem.SetValue(FrameworkElement.FocusVisualStyleProperty, resource);
                    menuItem.Click += new RoutedEventHandler(this.menuItemclick);
                    this.addCollection.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// Fires for any property on either singleton view model. The console line logs the
        /// property name before the redraw.
        /// </summary>
        private void Instance_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            System.Console.WriteLine("::::Instance property::::" + e.PropertyName.ToString());
            // Dispatcher.Invoke is synchronous, so the thread that raised the change waits until
            // BooksView has run on the UI thread with the current view mode.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                  new System.Action(delegate ()
                  {
                      int totalcnt = BooksViewModel.instance.BookArrColl.Count;

                      BooksView(OfflineModel.Instance.BookView);

                  }));
        }


        #region DownloadUpdates
        /// <summary>
        /// Shows in-progress state for the book with the given dams_id: a pause icon, a green pie
        /// ring filled to the model's download_percent, and a label with the per argument. Nothing
        /// changes when the id is not in BookArrColl, because bookCollection is then null and every
        /// match test is skipped.
        /// </summary>
        public void DownloadingUpdates(string value, int per, string dams_id)
        {
            BSBookModel bookCollection = BooksViewModel.instance.BookArrColl.FirstOrDefault(i => i.dams_id == dams_id);
            // value is compared as a plain string; any value other than these two exact strings
            // leaves the view untouched.
            if (value == "ThumbnailView")     // thumb nail view  
            {
                int totalcnt = BookThumbPanel.Items.Count;
                // The header text is refreshed on every progress update.
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < totalcnt; i++)
                {
                    var item = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    if (item != null)
                    {
                        BSBookModel obj = item.DataContext as BSBookModel;
                        if (bookCollection != null)
                        {
                            if (bookCollection.dams_id == obj.dams_id)
                            {
                                // Clearing DataContext before assigning the model forces every
                                // binding to re-evaluate, even when the item already holds the
                                // same instance.
                                item.DataContext = null;
                                item.DataContext = bookCollection;
                                // A cover image file on disk selects thumbLogo; otherwise the
                                // placeholder backcover is shown.
                                if (File.Exists(bookCollection.bookimage))
                                {
                                    item.backcover.Visibility = Visibility.Collapsed;
                                    item.thumbLogo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    item.backcover.Visibility = Visibility.Visible;
                                    item.thumbLogo.Visibility = Visibility.Collapsed;
                                }
                                item.downloadImg.Visibility = Visibility.Collapsed;
                                item.pauseImg.Visibility = Visibility.Visible;
                                item.ResumeImg.Visibility = Visibility.Collapsed;
                                item.readImg.Visibility = Visibility.Collapsed;
                                var dc = new DataCollection<PieControls.PieSegment>();
                                // The two segments always sum to 100. For example,
                                // download_percent 35 gives 35 green and 65 transparent, so the
                                // ring fills 35 percent of the circle.
                                dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = bookCollection.download_percent });
                                dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 - (bookCollection.download_percent) });
                                item.progressRing.Visibility = Visibility.Visible;
                                item.progressRing.Data = dc;

                                item.thumbLogo.Opacity = 1;
                                // The label uses the per argument while the ring uses
                                // download_percent from the model, so the two can show different
                                // numbers.
                                item.expiryDate.Text = Properties.Resources.Downloading + " " + per.ToString() + "%";
                                // Only the first matching item is updated.
                                break;
                            }
                        }
                    }
                }
            }
            else if (value == "ListView")   // list view
            {

                tag.Text = OfflineModel.Instance.bookHeader;
                // With no list in the panel there is no row to patch, so BooksView is asked to
                // build the list view instead.
                if (BookThumbPanel.Items.Count > 0)
                {
                    BSBookListView listView = BookThumbPanel.Items[0] as BSBookListView;
                    if (listView != null)
                    {
                        int totalcnt = listView.InnerListView.Items.Count;
                        for (int j = 0; j < totalcnt; j++)
                        {
                            var item = listView.InnerListView.Items[j] as BSBookListItemView;
                            BSBookModel obj = item.DataContext as BSBookModel;
                            if (bookCollection != null)
                            {
                                if (bookCollection.dams_id == obj.dams_id)
                                {
                                    item.DataContext = null;
                                    item.DataContext = bookCollection;
                                    if (File.Exists(bookCollection.bookimage))
                                    {
                                        item.backcover.Visibility = Visibility.Collapsed;
                                        item.thumbLogo.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.backcover.Visibility = Visibility.Visible;
                                        item.thumbLogo.Visibility = Visibility.Collapsed;
                                    }
                                    // List rows also carry a status line: a yellow icon,
                                    // Downloading text and a button labelled Pause.
                                    item.status.Text = Properties.Resources.Downloading;
                                    item.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                    item.download.Content = Properties.Resources.Pause;
                                    item.downloadImg.Visibility = Visibility.Collapsed;
                                    item.pauseImg.Visibility = Visibility.Visible;
                                    item.ResumeImg.Visibility = Visibility.Collapsed;
                                    var dc = new DataCollection<PieControls.PieSegment>();
                                    dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = bookCollection.download_percent });
                                    dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 - (bookCollection.download_percent) });
                                    item.progressRing.Visibility = Visibility.Visible;
                                    item.progressRing.Data = dc;
                                    item.thumbLogo.Opacity = 1;
                                    item.downloadstatus.Text = Properties.Resources.Downloading + " " + per.ToString() + "%";
                                    // UpdateLayout applies the new row content immediately.
                                    item.UpdateLayout();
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

        /// <summary>
        /// Switches the matching item to the finished state: read icon, ring hidden and expiry
        /// text. Under Time of Download ordering it also moves the item to the top.
        /// </summary>
        public void DownloadedUpdates(string value, string dams_id)
        {
            // Under Most Read ordering, once any book has a read count above zero, the allBooks
            // selection handler is re-run with null event args before the item is updated.
            if (OfflineModel.Instance.sortKey == "Most Read")
            {
                if (BooksViewModel.instance.BookArrColl.Count(x => x.read_count > 0) > 0)
                {
                    this.allBooks_SelectionChanged(this.allBooks, null);
                }
            }
            BSBookModel bookCollection = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
            if (value == "ThumbnailView")     // thumb nail view  
            {


                // The loop bound is capped at BookArrColl's count when the panel holds more items
                // than the model, so panel items beyond that count are never checked.
                int totalcnt = BookThumbPanel.Items.Count;
                if (BookThumbPanel.Items.Count > BooksViewModel.instance.BookArrColl.Count)
                    totalcnt = BooksViewModel.instance.BookArrColl.Count;
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < totalcnt; i++)
                {
                    var item = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    BSBookModel obj = item.DataContext as BSBookModel;
                    if (obj.dams_id == dams_id)
                    {
                        item.DataContext = null;
                        item.DataContext = bookCollection;
                        if (File.Exists(bookCollection.bookimage))
                        {
                            item.backcover.Visibility = Visibility.Collapsed;
                            item.thumbLogo.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            item.backcover.Visibility = Visibility.Visible;
                            item.thumbLogo.Visibility = Visibility.Collapsed;
                        }
                        item.downloadImg.Visibility = Visibility.Collapsed;
                        item.pauseImg.Visibility = Visibility.Collapsed;
                        item.ResumeImg.Visibility = Visibility.Collapsed;
                        item.readImg.Visibility = Visibility.Visible;
                        item.progressRing.Visibility = Visibility.Collapsed;
                        DataCollection<PieControls.PieSegment> dc = new DataCollection<PieControls.PieSegment>();
                        dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = 100 });
                        // The pie data is reset to full even though the ring is collapsed just
                        // above.
                        dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 });
                        item.progressRing.Data = dc;
                        // expiry_date counts seconds from midnight on 1 January 1970, local time.
                        // For example, 86400 lands exactly one day later.
                        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                        date = date.AddSeconds(bookCollection.expiry_date);
                        string dateString = date.ToShortDateString();
                        // The default label puts year, abbreviated month and day in that order.
                        // Scholar switches to day-month-year, and Scholar together with
                        // IsClassRoom leaves the label empty.
                        string expirystr = Properties.Resources.Expires_on + " " + date.ToString("yyyy MMM dd");
                        if (OfflineModel.Instance.Scholar)
                        {
                            expirystr = Properties.Resources.Expires_on + " " + date.ToString("dd-MM-yyyy");
                            if (OfflineModel.Instance.IsClassRoom)
                            {
                                expirystr = string.Empty;
                            }
                        }
                        // The statuses expired and removed are kept and shown as they are. Any
                        // other status, including Retry, is replaced by the expiry text, which
                        // also changes the shared model object.
                        if(bookCollection.status != "expired" && bookCollection.status != "removed")
                        {
                            bookCollection.status = expirystr;
                        }
                        item.expiryDate.Text = bookCollection.status;
                       
                        item.thumbLogo.Opacity = 1;
                        // Under Time of Download ordering the finished book moves to index 0, so
                        // the newest download leads the panel. The break right after matters
                        // because the move shifts every earlier index.
                        if (OfflineModel.Instance.sortKey == "Time of Download")
                        {
                            if (BookThumbPanel != null && BookThumbPanel.Items.Count > 0)
                            {
                                BookThumbPanel.Items.RemoveAt(i);
                                BookThumbPanel.Items.Insert(0, item);
                            }
                        }
                        break;
                    }
                }
            }
            else if (value == "ListView")   // list view
            {
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    BSBookListView listView = BookThumbPanel.Items[0] as BSBookListView;
                    int totalcnt = listView.InnerListView.Items.Count;
                    for (int j = 0; j < totalcnt; j++)
                    {
                        var item = listView.InnerListView.Items[j] as BSBookListItemView;
                        if (item != null)
                        {
                            BSBookModel obj = item.DataContext as BSBookModel;
                            if (obj != null)
                            {
                                if (obj.dams_id == dams_id)
                                {
                                    item.DataContext = null;
                                    item.DataContext = bookCollection;
                                    item.downloadImg.Visibility = Visibility.Collapsed;
                                    item.pauseImg.Visibility = Visibility.Collapsed;
                                    item.ResumeImg.Visibility = Visibility.Collapsed;
                                    var dc = new DataCollection<PieControls.PieSegment>();
                                    dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = bookCollection.download_percent });
                                    dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 - (bookCollection.download_percent) });
                                    item.progressRing.Data = dc;
                                    DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                    // Expiry here comes from the expiry field through
                                    // Convert.ToDateTime, replacing the 1970 value set on the line
                                    // before.
                                    date = Convert.ToDateTime(bookCollection.expiry);
                                    // An expiry of today or later counts as readable. Compare
                                    // returns 0 when the date equals today's midnight, so a book
                                    // expiring today still gets an enabled Read button and a blue
                                    // New status.
                                    if (System.DateTime.Compare(date, DateTime.Today) >= 0)
                                    {
                                        item.download.Content = Properties.Resources.Read;
                                        item.download.IsEnabled = true;
                                        item.status.Text = Properties.Resources.New;
                                        item.statusicon.Fill = new SolidColorBrush(Colors.Blue);
                                    }
                                    else
                                    {
                                        // Past expiry, a download_status or status equal to
                                        // EXPIRED shows Expired, and anything else is labelled
                                        // Removed. Both cases disable the button and turn the icon
                                        // red.
                                        if (bookCollection.download_status == BookDownloadStatus.EXPIRED.Value || bookCollection.status == BookDownloadStatus.EXPIRED.Value)
                                        {
                                            item.status.Text = Properties.Resources.Expired;

                                            item.download.Content = Properties.Resources.Expired;
                                        }
                                        else
                                        {
                                            item.status.Text = Properties.Resources.Removed;

                                            item.download.Content = Properties.Resources.Removed;
                                        }
                                        item.download.IsEnabled = false;
                                        item.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                    }
                                    item.downloadstatus.Text = "";
                                    item.thumbLogo.Opacity = 1;
                                    item.progressRing.Visibility = Visibility.Collapsed;
                                    // As in the thumbnail branch, the finished row moves to the
                                    // top of the inner list under Time of Download ordering, and
                                    // the break that follows stops the loop after the shift.
                                    if (OfflineModel.Instance.sortKey == "Time of Download")
                                    {
                                        listView.InnerListView.Items.RemoveAt(j);
                                        listView.InnerListView.Items.Insert(0, item);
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

        /// <summary>
        /// Marks the matching item as failed so it can be downloaded again: the download icon
        /// returns, the ring is hidden and the label reads Retry.
        /// </summary>
        public void DownloadFailed(string value, string dams_id)
        {
            // The toast is wrapped in its own try, so a failure to show it does not stop the item
            // update.
            try
            {
                Toast.Show(Properties.Resources.Download_failed);
            }
            catch { }
            BSBookModel bookCollection = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
            if (value == "ThumbnailView")     // thumb nail view   
            {
                int totalcnt = BookThumbPanel.Items.Count;
                // Same cap as in DownloadedUpdates: panel items beyond BookArrColl's count are not
                // examined.
                if (BookThumbPanel.Items.Count > BooksViewModel.instance.BookArrColl.Count)
                    totalcnt = BooksViewModel.instance.BookArrColl.Count;
                tag.Text = OfflineModel.Instance.bookHeader;
                for (int i = 0; i < totalcnt; i++)
                {
                    BSBookThumbItemView item = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    if (item != null)
                    {
                        BSBookModel obj = item.DataContext as BSBookModel;
                        if (obj != null)
                        {
                            if (obj.dams_id == dams_id)
                            {
                                item.DataContext = null;
                                item.DataContext = bookCollection;
                                if (File.Exists(bookCollection.bookimage))
                                {
                                    item.backcover.Visibility = Visibility.Collapsed;
                                    item.thumbLogo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    item.backcover.Visibility = Visibility.Visible;
                                    item.thumbLogo.Visibility = Visibility.Collapsed;
                                }
                                item.downloadImg.Visibility = Visibility.Visible;
                                item.pauseImg.Visibility = Visibility.Collapsed;
                                item.ResumeImg.Visibility = Visibility.Collapsed;
                                item.readImg.Visibility = Visibility.Collapsed;
                                item.progressRing.Visibility = Visibility.Collapsed;
                                var dc = new DataCollection<PieControls.PieSegment>();
                                dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = 100 });
                                dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 });
                                item.progressRing.Data = dc;
                                DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                date = date.AddSeconds(bookCollection.expiry_date);
                                // Setting the shared model's status to Retry is temporary. A later
                                // DownloadedUpdates for this book overwrites it with the expiry
                                // text, since only expired and removed survive there.
                                bookCollection.status = "Retry";
                                item.expiryDate.Text = Properties.Resources.Retry;
                                item.thumbLogo.Opacity = 1;
                                break;
                            }
                        }
                    }
                }
            }
            else if (value == "ListView")
            // list view
            {
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    BSBookListView listView = BookThumbPanel.Items[0] as BSBookListView;
                    if (listView != null)
                    {
                        int totalcnt = listView.InnerListView.Items.Count;
                        for (int j = 0; j < totalcnt; j++)
                        {
                            var item = listView.InnerListView.Items[j] as BSBookListItemView;
                            if (item != null)
                            {
                                BSBookModel obj = item.DataContext as BSBookModel;
                                if (obj != null)
                                {
                                    if (obj.dams_id == dams_id)
                                    {
                                        item.DataContext = null;
                                        item.DataContext = bookCollection;
                                        // List rows show the download icon, an enabled Retry
                                        // button and an empty status line. The ring keeps the last
                                        // percent in its data but is collapsed.
                                        item.downloadImg.Visibility = Visibility.Visible;
                                        item.pauseImg.Visibility = Visibility.Collapsed;
                                        item.ResumeImg.Visibility = Visibility.Collapsed;
                                        var dc = new DataCollection<PieControls.PieSegment>();
                                        dc.Add(new PieControls.PieSegment { Color = Colors.Green, Value = bookCollection.download_percent });
                                        dc.Add(new PieControls.PieSegment { Color = Colors.Transparent, Value = 100 - (bookCollection.download_percent) });
                                        item.progressRing.Data = dc;
                                        DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                        item.download.Content = Properties.Resources.Retry;
                                        item.download.IsEnabled = true;
                                        item.status.Text = "";
                                        item.downloadstatus.Text = Properties.Resources.Retry;
                                        item.thumbLogo.Opacity = 1;
                                        item.progressRing.Visibility = Visibility.Collapsed;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // With no list in the panel there is no row to mark, so BooksView is asked to
                    // build the list view instead.
                    BooksView("ListView");
                }
            }
        }



        #endregion




    }
}
