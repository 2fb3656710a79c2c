/*
 * Rebuilds the bookshelf display from BooksViewModel.instance.BookArrColl in one of two layouts,
 * chosen by OfflineModel.Instance.BookView. In the thumbnail layout each book becomes its own
 * BSBookThumbItemView placed directly in BookThumbPanel. In the list layout every book becomes a
 * BSBookListItemView row, and all rows sit inside one BSBookListView that is the panel's only
 * item. Work starts on a thread-pool task, but the whole body is marshalled onto the control's
 * dispatcher, so all UI changes happen on the UI thread. For each book, download_status picks the
 * visible action icon, whether a pie progress ring is drawn, and the status text; accessibility
 * text and list position are written back onto the book model.
 */
namespace WinOfflineReader.View
{
    using System;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Logger;
    using MahApps.Metro.Controls;
    using PieControls;
    using Model;
    using ViewModel;
    using WinOfflineReader;
    using Enum;
    using WinOfflineReader.Classes;
    using System.Windows.Media.Imaging;
    using WinOfflineReader.Properties;

    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Returns as soon as the task is scheduled and does not wait for it, so a caller cannot
        /// assume BookThumbPanel is filled when this method returns. The rebuild runs later, when
        /// the UI dispatcher executes the queued body.
        /// </summary>
        public void ListAddItem()
        {
            // The returned Task is stored but never awaited or observed. An exception thrown
            // inside the body therefore surfaces only through the task object, not to the caller
            // of ListAddItem.
            Task task = new TaskFactory().StartNew(() => 
            {
                // Blocks the worker thread until the whole rebuild has run on the UI thread. Every
                // nested Invoke below is issued from that UI thread. Each returns only after its
                // callback has finished, so the steps take effect in the order they are written.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() => 
                {
                    // Compares the stored view mode with the thumbnail value. Any other value,
                    // including the list mode, takes the list branch further down.
                    if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                    {
                        BookThumbPanel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {
                            // ItemsSource is detached before Items.Clear. WPF refuses to modify
                            // Items directly while an ItemsSource is attached, so this order is
                            // required for the clear and for the Items.Add calls that follow.
                            BookThumbPanel.ItemsSource = null;
                            BookThumbPanel.UpdateLayout();
                            BookThumbPanel.Items.Clear();
                        }));
                        // Before tiles are built, the settings area is hidden, the book panel is
                        // shown and the get-books panel is hidden. This lets the new tiles appear
                        // in the visible panel.
                        SettingsBorder.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {                            
                            SettingsBorder.Visibility = Visibility.Collapsed;
                        }));
                        BookPanel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {                            
                            BookPanel.Visibility = Visibility.Visible;
                        }));
                        GetBookPanel.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                        {                           
                            GetBookPanel.Visibility = Visibility.Collapsed;
                        }));
                        // The count is read once. It serves both as the loop bound and as the "of
                        // N" total spoken in each accessibility string. With five books, the third
                        // tile announces position 3 of 5.
                        int bookarrcount = BooksViewModel.instance.BookArrColl.Count;
                        for (int i = 0; i < bookarrcount; i++)
                        {
                            if (i > bookarrcount)
                            {
                                break;
                            }
                            // Each pass builds one tile on the UI thread and then tries to add it
                            // to the panel. Because the dispatcher call is synchronous, the lambda
                            // reads the current value of i for that pass.
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                            {
                                Console.WriteLine("BOOK VIew::" + i.ToString());
                                // A fresh tile is created for every book, because the panel was
                                // emptied above. Setting IsTabStop to false keeps the tile control
                                // itself out of the Tab order.
                                BSBookThumbItemView BookItem = new BSBookThumbItemView();
                                BookItem.IsTabStop = false;
                                BookItem.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                                {
                                    // If the collection is empty by the time this callback runs,
                                    // the tile is left unbound, with no DataContext and no dams_id
                                    // assigned. The add step below still runs for it.
                                    if (BooksViewModel.instance.BookArrColl.Count == 0)
                                    {

                                    }
                                    else
                                    {
                                        // Binding the book as DataContext lets the tile's XAML
                                        // bindings show its fields, such as title and status. The
                                        // code below then adjusts only the parts that depend on
                                        // download state.
                                        BookItem.DataContext = BooksViewModel.instance.BookArrColl[i];
                                        // The return leaves only this inner callback. Icons and
                                        // accessibility text are not set for a book without a
                                        // dams_id, but the panel-add step further down still runs
                                        // for this tile.
                                        if (string.IsNullOrEmpty(BooksViewModel.instance.BookArrColl[i].dams_id))
                                        {
                                            return;
                                        }
                                        // The string id is parsed to a long and becomes the
                                        // de-duplication key used when the tile is added. For
                                        // example, "1024" becomes 1024. A non-numeric or oversized
                                        // string makes Convert.ToInt64 throw.
                                        BookItem.dams_id = Convert.ToInt64(BooksViewModel.instance.BookArrColl[i].dams_id);
                                        // A cover file found on disk at the book's bookimage path
                                        // switches the tile to thumbLogo. Otherwise the backcover
                                        // placeholder is shown instead.
                                        if (File.Exists(BooksViewModel.instance.BookArrColl[i].bookimage))
                                        {
                                            BookItem.backcover.Visibility = Visibility.Collapsed;
                                            BookItem.thumbLogo.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            BookItem.backcover.Visibility = Visibility.Visible;
                                            BookItem.thumbLogo.Visibility = Visibility.Collapsed;
                                        }

                                        // Ready to download: only the download icon is visible,
                                        // and the progress ring is hidden because there is no
                                        // partial download to show.
                                        if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.READY_TO_DOWNLOAD.Value)
                                        {

                                            BookItem.downloadImg.Visibility = Visibility.Visible;
                                            BookItem.pauseImg.Visibility = Visibility.Collapsed;
                                            BookItem.ResumeImg.Visibility = Visibility.Collapsed;
                                            BookItem.readImg.Visibility = Visibility.Collapsed;
                                            BookItem.progressRing.Visibility = Visibility.Collapsed;
                                            string accText;
                                            // The spoken text is built as: download prompt, title,
                                            // ". ", author_disp_type and author_name, ". ",
                                            // arrow-key hint, ". ", selected label, position, "of"
                                            // label, count. Book index 2 in a list of 5 ends with
                                            // 3 and 5. An empty author drops the author segment. A
                                            // null author_name is not equal to "", so it takes the
                                            // author branch, where null concatenates as empty
                                            // text.
                                            if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            else
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                          AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            // The text and the zero-based index are stored on the
                                            // book model rather than on the tile. Whatever reads
                                            // accessiabilityText or accessSelectedIndex sees the
                                            // values from the latest rebuild.
                                            BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                            BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                            // expiry_date is read as seconds since the Unix epoch.
                                            // The base is created with DateTimeKind.Local, so no
                                            // UTC-to-local conversion happens. For example, 86400
                                            // lands exactly one day after the epoch start.
                                            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                            dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                            // Only non-enterprise accounts get an expiry status
                                            // here. It is "Expires on" plus a space and the date
                                            // in "yyyy MMM dd" form. Classroom mode then blanks it
                                            // to an empty string. Enterprise accounts keep
                                            // whatever status the model already held.
                                            if (!OfflineModel.Instance.Enterprise)
                                            {
                                                string status = Properties.Resources.Expires_on + " " + dt.ToString("yyyy MMM dd");

                                                if (OfflineModel.Instance.IsClassRoom)
                                                {
                                                    status = string.Empty;
                                                }


                                                // The status is written to the book model, not the
                                                // tile. The tile's bound text picks up the change
                                                // through its DataContext, provided the model raises
                                                // change notifications.
                                                BooksViewModel.instance.BookArrColl[i].status = status;


                                            }
                                        }
                                        else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.RETRY.Value)
                                        {

                                            BookItem.downloadImg.Visibility = Visibility.Visible;
                                            BookItem.pauseImg.Visibility = Visibility.Collapsed;
                                            BookItem.ResumeImg.Visibility = Visibility.Collapsed;
                                            BookItem.readImg.Visibility = Visibility.Collapsed;
                                            BookItem.progressRing.Visibility = Visibility.Collapsed;

                                            string accText;
                                            if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            else
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                          AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                            BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                        }
                                        else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOADING.Value || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.QUEUED.Value || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.CONNECTING.Value)
                                        {

                                            BookItem.downloadImg.Visibility = Visibility.Collapsed;
                                            BookItem.pauseImg.Visibility = Visibility.Visible;
                                            BookItem.ResumeImg.Visibility = Visibility.Collapsed;
                                            BookItem.readImg.Visibility = Visibility.Collapsed;
                                            // The pie has two segments whose values add to 100.
                                            // Green holds download_percent and a transparent
                                            // segment holds the rest. At 35 percent the segments
                                            // are 35 and 65, so green fills about a third of the
                                            // ring.
                                            DataCollection<PieSegment> data = new DataCollection<PieSegment>();
                                            data.Add(new PieSegment() { Color = Colors.Green, Value = BooksViewModel.instance.BookArrColl[i].download_percent });
                                            data.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent });
                                            BookItem.progressRing.Visibility = Visibility.Visible;
                                            BookItem.progressRing.Data = data;
                                            // The pause prompt starts the spoken text here,
                                            // because in this state the tile's action pauses the
                                            // transfer. The rest of the sentence is assembled the
                                            // same way as in the ready-to-download branch.
                                            string accText;
                                            if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            else
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                          AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                            BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                            // While a download is active, the expiry text area
                                            // shows the Downloading label instead of a date.
                                            BookItem.expiryDate.Text = Properties.Resources.Downloading;

                                        }
                                        else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.PAUSE.Value)
                                        {

                                            BookItem.downloadImg.Visibility = Visibility.Collapsed;
                                            BookItem.pauseImg.Visibility = Visibility.Collapsed;
                                            BookItem.ResumeImg.Visibility = Visibility.Visible;
                                            BookItem.readImg.Visibility = Visibility.Collapsed;
                                            DataCollection<PieSegment> data = new DataCollection<PieSegment>();
                                            data.Add(new PieSegment() { Color = Colors.Green, Value = BooksViewModel.instance.BookArrColl[i].download_percent });
                                            data.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent });
                                            BookItem.progressRing.Visibility = Visibility.Visible;
                                            BookItem.progressRing.Data = data;

                                            BookItem.progressRing.Visibility = Visibility.Visible;
                                            // thumbLogo opacity is set back to fully opaque for a
                                            // paused book.
                                            BookItem.thumbLogo.Opacity = 1;
                                            string accText;
                                            if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            else
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                          AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                            BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                            // The expiry text area shows the Pause label while the
                                            // download is paused.
                                            BookItem.expiryDate.Text = Properties.Resources.Pause;
                                        }
                                        else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                                        {

                                            BookItem.downloadImg.Visibility = Visibility.Collapsed;
                                            BookItem.pauseImg.Visibility = Visibility.Collapsed;
                                            BookItem.ResumeImg.Visibility = Visibility.Collapsed;
                                            BookItem.readImg.Visibility = Visibility.Visible;
                                            BookItem.progressRing.Visibility = Visibility.Collapsed;
                                            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                            dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                            // Unlike the ready-to-download branch, no space is
                                            // placed between the "Expires on" resource and the
                                            // date, so any separator must come from the resource
                                            // text itself.
                                            string status = Properties.Resources.Expires_on + dt.ToString("yyyy MMM dd");

                                            // In classroom mode the status is blanked. The same
                                            // empty value also flows into the accessibility text
                                            // below.
                                            if (OfflineModel.Instance.IsClassRoom)
                                            {
                                                status = string.Empty;
                                            }

                                            // Enterprise accounts always get an empty status for
                                            // completed books. Other accounts get the expiry text
                                            // computed above.
                                            if (OfflineModel.Instance.Enterprise)
                                            {

                                                BooksViewModel.instance.BookArrColl[i].status = "";
                                            }
                                            else
                                            {
                                                // A status of exactly "expired" or "removed" is kept
                                                // as it is. A rebuild therefore does not replace
                                                // that marker with a fresh expiry date. The
                                                // comparison is case-sensitive.
                                                if (BooksViewModel.instance.BookArrColl[i].status != "expired" && BooksViewModel.instance.BookArrColl[i].status != "removed")
                                                {

                                                    BooksViewModel.instance.BookArrColl[i].status = status;
                                                }
                                            }
                                            string accText;
                                            // The read prompt is followed by the title, the author
                                            // if present, and the status text, then the arrow-key
                                            // hint and the position. With an empty status
                                            // (classroom mode), the spoken text has two separators
                                            // in a row.
                                            if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + status + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            else
                                                accText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " + status + ". " +
                                                          AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                            BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                            BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                        }

                                    }
                                }));

                                // The tile is added only if no existing panel item has the same
                                // dams_id. When several books share an id, only the first in
                                // collection order produces a tile. The cast is safe because this
                                // path puts nothing but BSBookThumbItemView tiles into the panel
                                // after clearing it.
                                BookThumbPanel.Dispatcher.Invoke(new Action(() =>
                                    {
                                        var sameItem = BookThumbPanel.Items.Cast<object>().Where(x => ((BSBookThumbItemView)x).dams_id == BookItem.dams_id);
                                        if (sameItem.Count() == 0)
                                        {
                                            BookThumbPanel.Items.Add(BookItem);
                                        }
                                    }));
                            }));
                        }

                        // The main window's progressclose is called only when it is an Offline
                        // window. Any exception from that call is written to the console and does
                        // not stop the rest of the refresh.
                        try
                        {
                            if (Application.Current.MainWindow is Offline) ((Offline)Application.Current.MainWindow).progressclose();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Expire" + ex.ToString());
                        }

                        // The main window is shown only when AccountsNor has entries. Here the
                        // cast to Offline is not guarded by a type check.
                        if (BookShelfViewModel.Instance.AccountsNor.Count > 0) ((Offline)Application.Current.MainWindow).Show();

                        // A full garbage collection is forced right after the old tiles have been
                        // discarded and replaced.
                        GC.Collect();

                        // UpdateLayout forces an immediate measure and arrange on the panel and
                        // the control. Sizes such as ActualWidth then reflect the new tiles before
                        // the labels are updated.
                        BookThumbPanel.UpdateLayout();
                        this.UpdateLayout();


                        // The header tag shows OfflineModel.Instance.bookHeader.
                        tag.Text = OfflineModel.Instance.bookHeader;

                        // For the publisher-books shelf with a current account, the count label
                        // shows the search result count in parentheses while a search is active.
                        // Otherwise it shows the first current account's subscript value. Every
                        // other shelf uses bookViewCount().
                        if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value && BookShelfViewModel.Instance.curAccount.Count > 0)
                        {
                            if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                                totalBookCount.Content = "(" + BooksViewModel.Instance.SearchBookCount + ")";
                            else
                                totalBookCount.Content = BookShelfViewModel.Instance.curAccount[0].subscript;
                        }
                        else 
                        {
                            totalBookCount.Content = bookViewCount();
                        }
                    }
                    else
                    {
                        // The list layout runs its steps directly on the UI thread, without the
                        // nested dispatcher calls used in the thumbnail path.
                        BookThumbPanel.Items.Clear();
                        BookThumbPanel.UpdateLayout();
                        SettingsBorder.Visibility = Visibility.Collapsed;
                        BookPanel.Visibility = Visibility.Visible;
                        GetBookPanel.Visibility = Visibility.Collapsed;
                        // As in the thumbnail path, this count is both the loop bound and the
                        // spoken "of N" total.
                        int bookarrcount = BooksViewModel.instance.BookArrColl.Count;

                        // In list layout both view-switch buttons on the shared toolbar stay
                        // visible, and the Get Books button is hidden.
                        BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Visible;
                        BSToolBar.Instance.ListView.Visibility = Visibility.Visible;
                        BSToolBar.Instance.GetBooks.Visibility = Visibility.Collapsed;

                        // All rows go into this single container, which is added to BookThumbPanel
                        // as one item at the end. Removing the handler before adding it keeps
                        // exactly one subscription of BookThumbPanel_CollectionChanged on the
                        // inner list's items. That handler then sees every row added below.
                        BSBookListView BookItem = new BSBookListView();
                        ((INotifyCollectionChanged)BookItem.InnerListView.Items).CollectionChanged -= BookThumbPanel_CollectionChanged;
                        ((INotifyCollectionChanged)BookItem.InnerListView.Items).CollectionChanged += BookThumbPanel_CollectionChanged;

                        // The container's margin is -10 on every side and the outer panel's margin
                        // is 0.
                        BookItem.Margin = new Thickness(-10);
                        BookThumbPanel.Margin = new Thickness(0);
                        for (int i = 0; i < bookarrcount; i++)
                        {
                            Console.WriteLine("BSBookListItemView" + i.ToString());
                            BSBookListItemView BookListView = new BSBookListItemView();

                            // The row is bound to its book first, so its bindings exist while the
                            // row heights and images below are configured.
                            BookListView.DataContext = BooksViewModel.instance.BookArrColl[i];
                            if(File.Exists(BooksViewModel.instance.BookArrColl[i].bookimage))
                            {
                                BookListView.backcover.Visibility = Visibility.Collapsed;
                                BookListView.thumbLogo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                BookListView.backcover.Visibility = Visibility.Visible;
                                BookListView.thumbLogo.Visibility = Visibility.Collapsed;
                            }
                            // AutherText shows author_disp_type, and the author's name comes from
                            // the row's bindings. An empty author_name collapses AuthorRow to zero
                            // height.
                            BookListView.AutherText.Text = BooksViewModel.instance.BookArrColl[i].author_disp_type;
                            if (BooksViewModel.instance.BookArrColl[i].author_name == "")
                                BookListView.AuthorRow.Height = new GridLength(0);
                            else
                                BookListView.PagesRow.Height = new GridLength(20);

                            // A page count of 0 collapses PagesRow; any other count gives it 20
                            // pixels.
                            if (BooksViewModel.instance.BookArrColl[i].no_of_pages == 0)
                                BookListView.PagesRow.Height = new GridLength(0);
                            else
                                BookListView.PagesRow.Height = new GridLength(20);

                            // The size row collapses only for the exact strings "" and "0". A null
                            // filesize, or text such as "0.0", leaves it at 20 pixels.
                            if (BooksViewModel.instance.BookArrColl[i].filesize == "" || BooksViewModel.instance.BookArrColl[i].filesize == "0")
                                BookListView.SizeRow.Height = new GridLength(0);
                            else
                                BookListView.SizeRow.Height = new GridLength(20);

                            // Before the first layout pass, ActualWidth is 0. GridLength(1,
                            // Star).Value is just the number 1, so the row grid's Width becomes 1.
                            // After layout the row is 20 pixels narrower than the panel; a panel
                            // 800 wide gives rows 780 wide.
                            if (this.BookPanel.ActualWidth <= 0)
                            {

                                BookListView.itemGrid.Width = new System.Windows.GridLength(1, GridUnitType.Star).Value;

                            }
                            else
                            {
                                BookListView.itemGrid.Width = this.BookPanel.ActualWidth - 20;

                            }
                            // Only the first account whose site_id matches the book's site_id is
                            // used; the break stops the search there. When no account matches,
                            // ClientImage is left as the row template created it.
                            for (int j = 0; j < BookShelfViewModel.Instance.Accounts.Count; j++)
                            {
                                if (BookShelfViewModel.Instance.Accounts[j].site_id == BooksViewModel.instance.BookArrColl[i].site_id)
                                {
                                    try
                                    {
                                        // For books with the cp flag, the client image is the
                                        // coverArt.png file from the Images folder beside the
                                        // running executable, used only when the book's own cover
                                        // file is missing. When the cover exists, an empty
                                        // BitmapImage is set.
                                        if (BooksViewModel.instance.BookArrColl[i].cp)
                                        {

                                            if (!File.Exists(BooksViewModel.instance.BookArrColl[i].bookimage.ToString()))
                                            {
                                                // The Uri is built from an absolute file path.
                                                // Path.GetDirectoryName of the assembly location
                                                // gives the executable's folder, and
                                                // "/Images/coverArt.png" is appended to it.
                                                Uri uri = new Uri(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "/Images/coverArt.png");
                                                BookListView.ClientImage.Source = new BitmapImage(uri);
                                            }

                                            else
                                            {
                                                BookListView.ClientImage.Source = new BitmapImage();

                                            }
                                        }
                                        else
                                        {
                                            // Other books show the matching account's site_logo
                                            // URL, or an empty BitmapImage when the logo is blank.
                                            // A null site_logo makes ToString throw, and that
                                            // exception is swallowed by the catch below.
                                            if (string.IsNullOrEmpty((BookShelfViewModel.Instance.Accounts[j].site_logo.ToString())))
                                                BookListView.ClientImage.Source = new BitmapImage();
                                            else
                                                BookListView.ClientImage.Source = new BitmapImage(new Uri(BookShelfViewModel.Instance.Accounts[j].site_logo.ToString()));
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // Any failure while loading the image is caught and ignored,
                                    // so the row is still built and added. The break runs either
                                    // way once a matching account is found.
                                    break;
                                }
                            }

                            // The file-type icon comes from application resources through pack
                            // URIs. Only the PDF and EPUB formats get an icon; any other
                            // fileformat leaves typImage as the template set it.
                            if (BooksViewModel.instance.BookArrColl[i].fileformat == BookType.PDF.Value)
                                BookListView.typImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/pdf_icon.png"));
                            if (BooksViewModel.instance.BookArrColl[i].fileformat == BookType.EPUB.Value)
                                BookListView.typImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/e-pub_icon.png"));

                            // Setting DataContext to null and back to the same book forces every
                            // binding on the row to re-evaluate. Assigning the same object again
                            // would not raise a change notification.
                            BookListView.DataContext = null;
                            BookListView.DataContext = BooksViewModel.instance.BookArrColl[i];
                            // The list layout repeats the state handling for rows, and also checks
                            // the expiry date against DateTime.Today.
                            if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.READY_TO_DOWNLOAD.Value)
                            {

                                BookListView.downloadImg.Visibility = Visibility.Visible;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date::" + dt.ToString());

                                // DateTime.Today is midnight at the start of the current day. A
                                // book that expires at any time today still counts as valid; one
                                // that expired at any time yesterday does not.
                                if (DateTime.Compare(dt, DateTime.Today) >= 0)
                                {
                                    BookListView.status.Text = Properties.Resources.Download;
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);

                                    string accText;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                            BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                            AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    else
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                              AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                            + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // An expired book is recognised from either field, status or
                                    // download_status, matching the EXPIRED value. It shows a red
                                    // Expired label.
                                    if (BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        BookListView.status.Text = Properties.Resources.Expired;
                                        BookListView.download.Content = Properties.Resources.Expired;

                                        BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                    }
                                    else
                                    {
                                        // A book with no expiry (expiry_date of 0) under the
                                        // branding named by the resource value still shows the
                                        // yellow Download state. Other out-of-date books are
                                        // labelled Removed in red.
                                        if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader && BooksViewModel.instance.BookArrColl[i].expiry_date == 0)
                                        {
                                            BookListView.status.Text = Properties.Resources.Download;
                                            BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                        }
                                        else
                                        {

                                            BookListView.status.Text = Properties.Resources.Removed;
                                            BookListView.download.Content = Properties.Resources.Removed;
                                            BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                        }
                                    }

                                }

                                BookListView.download.Content = Properties.Resources.Download;
                                BookListView.downloadstatus.Text = "";
                                BookListView.progressRing.Visibility = Visibility.Collapsed;

                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.RETRY.Value)
                            {

                                BookListView.downloadImg.Visibility = Visibility.Visible;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                if (DateTime.Compare(dt, DateTime.Today) >= 0)
                                {
                                    BookListView.status.Text = Properties.Resources.Retry;
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);

                                    string accText;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemRetry + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    else
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemRetry + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                  AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // When the date has passed, the label is Expired if either
                                    // field says expired, and Removed otherwise. Both cases get a
                                    // red status icon.
                                    if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        BookListView.status.Text = Properties.Resources.Expired;
                                        BookListView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        BookListView.status.Text = Properties.Resources.Removed;
                                        BookListView.download.Content = Properties.Resources.Removed;
                                    }
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // After the expiry branch, the download button and the
                                // downloadstatus text both show Retry, and the ring is hidden.
                                BookListView.download.Content = Properties.Resources.Retry;
                                BookListView.downloadstatus.Text = Properties.Resources.Retry;
                                BookListView.progressRing.Visibility = Visibility.Collapsed;

                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.QUEUED.Value)
                            {

                                BookListView.downloadImg.Visibility = Visibility.Visible;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date::" + dt.ToString());
                                dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                // As with the other states, a queued book whose expiry has not
                                // passed gets the Queued label in yellow plus its accessibility
                                // text. A past expiry gives a red Expired or Removed label
                                // instead.
                                if (DateTime.Compare(dt, DateTime.Today) >= 0)
                                {
                                    BookListView.status.Text = Properties.Resources.Queued;
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);

                                    string accText;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    else
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                   AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                        AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString(); ;
                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        BookListView.status.Text = Properties.Resources.Expired;
                                        BookListView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        BookListView.status.Text = Properties.Resources.Removed;
                                        BookListView.download.Content = Properties.Resources.Removed;
                                    }
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // After the expiry check, the download button shows Queued, the
                                // downloadstatus text is emptied and the ring is hidden.
                                BookListView.download.Content = Properties.Resources.Queued;
                                BookListView.downloadstatus.Text = "";
                                BookListView.progressRing.Visibility = Visibility.Collapsed;
                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOADING.Value)
                            {

                                BookListView.status.Text = Properties.Resources.Downloading;
                                BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                BookListView.download.Content = Properties.Resources.Downloading;
                                BookListView.downloadImg.Visibility = Visibility.Collapsed;
                                BookListView.pauseImg.Visibility = Visibility.Visible;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                DataCollection<PieSegment> data = new DataCollection<PieSegment>();
                                data.Add(new PieSegment() { Color = Colors.Green, Value = BooksViewModel.instance.BookArrColl[i].download_percent });
                                data.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent });
                                BookListView.progressRing.Visibility = Visibility.Visible;
                                BookListView.progressRing.Data = data;

                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.PAUSE.Value)
                            {

                                BookListView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                BookListView.download.Content = Properties.Resources.Resume;
                                BookListView.status.Text = Properties.Resources.Pause;
                                BookListView.downloadImg.Visibility = Visibility.Collapsed;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Visible;
                                DataCollection<PieSegment> data = new DataCollection<PieSegment>();
                                data.Add(new PieSegment() { Color = Colors.Green, Value = BooksViewModel.instance.BookArrColl[i].download_percent });
                                data.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent });
                                BookListView.progressRing.Visibility = Visibility.Visible;
                                BookListView.progressRing.Data = data;
                                BookListView.progressRing.Visibility = Visibility.Visible;
                                BookListView.thumbLogo.Opacity = 1;
                                // The resume prompt starts the spoken text, because the row's
                                // action in this state resumes the transfer.
                                string accText;
                                if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                    accText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                else
                                    accText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                                  AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                            {

                                BookListView.downloadImg.Visibility = Visibility.Collapsed;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Local);
                                dt = dt.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date:: " + dt.ToString());
                                // When the expiry has not passed, the button becomes an enabled
                                // Read action and the status shows New in blue. The spoken text
                                // includes the formatted expiry, for example "Expires on: "
                                // followed by a "yyyy MMM dd" date.
                                if (DateTime.Compare(dt, DateTime.Today) >= 0)
                                {
                                    BookListView.download.Content = Properties.Resources.Read;
                                    BookListView.download.IsEnabled = true;
                                    BookListView.status.Text = Properties.Resources.New;
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Blue);

                                    string expMsj = "Expires on: " + dt.ToString("yyyy MMM dd");
                                    string accText;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " +
                                        BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + expMsj + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected
                                        + (i + 1).ToString() + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    else
                                        accText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " + expMsj + ". " +
                                                  AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " + AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1).ToString()
                                        + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount.ToString();
                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;

                                    if (OfflineModel.Instance.Enterprise)
                                    {
                                        BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                    }
                                    else
                                    {
                                        BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                    }
                                }
                                else
                                {
                                    // A completed book whose date has passed is labelled Expired
                                    // when either field says expired, and Removed otherwise, in
                                    // red.
                                    if (BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        BookListView.status.Text = Properties.Resources.Expired;
                                        BookListView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        BookListView.status.Text = Properties.Resources.Removed;
                                        BookListView.download.Content = Properties.Resources.Removed;
                                    }
                                    BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // After either outcome, the downloadstatus text is emptied, the
                                // thumbnail is fully opaque and the ring is hidden.
                                BookListView.downloadstatus.Text = "";
                                BookListView.thumbLogo.Opacity = 1;
                                BookListView.progressRing.Visibility = Visibility.Collapsed;
                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.REMOVED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.REMOVED.Value)
                            {

                                BookListView.downloadImg.Visibility = Visibility.Collapsed;
                                BookListView.pauseImg.Visibility = Visibility.Collapsed;
                                BookListView.ResumeImg.Visibility = Visibility.Collapsed;
                                BookListView.status.Text = Properties.Resources.Expired;
                                // Expired and removed books get a disabled download button, so the
                                // row offers no action.
                                BookListView.download.IsEnabled = false;

                                // Expired wins over removed when either field is EXPIRED. The
                                // final label is Expired, or Removed when only the removed values
                                // matched.
                                if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                {
                                    BookListView.status.Text = Properties.Resources.Expired;
                                    BookListView.download.Content = Properties.Resources.Expired;
                                }
                                else
                                {
                                    BookListView.status.Text = Properties.Resources.Removed;
                                    BookListView.download.Content = Properties.Resources.Removed;
                                }
                                BookListView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                BookListView.downloadstatus.Text = "";
                                BookListView.thumbLogo.Opacity = 1;
                                BookListView.progressRing.Visibility = Visibility.Collapsed;
                                if (OfflineModel.Instance.Enterprise)
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                                else
                                {
                                    BookListView.ExpiryDate.Visibility = Visibility.Collapsed;
                                }
                            }
                            // Each row is added to the container's inner list. This fires the
                            // CollectionChanged subscription made above once per book.
                            BookItem.InnerListView.Items.Add(BookListView);
                        }
                        ContextMenu();
                        // In list layout the outer panel shows no vertical scrollbar. The
                        // container's height is set from bookRow below.
                        ScrollViewer.SetVerticalScrollBarVisibility(BookThumbPanel, ScrollBarVisibility.Disabled);

                        // The widths are taken from the panel's current ActualWidth. If layout has
                        // not run yet, they are left at their automatic size.
                        if (BookPanel.ActualWidth > 12)
                        {
                            // The container takes the panel's full width and the inner list is 12
                            // pixels narrower. A panel 900 wide gives 900 and 888.
                            BookItem.Width = BookPanel.ActualWidth;
                            BookItem.InnerListView.Width = BookPanel.ActualWidth - 12;
                        }
                        BookItem.InnerListView.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        // The inner list's height is taken from bookRow's current ActualHeight.
                        // That value is 0 if the row has not been laid out yet.
                        BookItem.InnerListView.Height = bookRow.ActualHeight;
                        // The filled container becomes the panel's single item. BookThumbPanel was
                        // cleared at the start of this branch.
                        BookThumbPanel.Items.Add(BookItem);
                    }
                }));
            }
            );
            // This collection runs on the calling thread as soon as the task has been scheduled.
            // It is not tied to the completion of the rebuild, which happens later on the UI
            // thread.
            GC.Collect();
        }      
    }
}
