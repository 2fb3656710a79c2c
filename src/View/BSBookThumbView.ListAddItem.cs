/*
 * Rebuilds the book shelf area from the books in BooksViewModel.instance.BookArrColl, either as
 * one tile per book or as a single list control holding one row per book, depending on
 * OfflineModel.Instance.BookView. ListAddItem starts a task whose whole body is marshalled back
 * onto the control's dispatcher, so every control is built and changed on the UI thread. Each tile
 * or row has its icons, progress pie, status text and colours set from the book's download_status,
 * expiry seconds and author, page and size fields. The method also writes the spoken accessibility
 * text and zero-based position back into each book object. After the items are built it refreshes
 * the context menu, closes the main window's progress display and sets the total book count label.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using PieControls;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Enum;
using WinOfflineReader.ViewModel;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using System.Windows.Media.Animation;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Clears BookThumbPanel and refills it from BookArrColl, either as tiles or as one list.
        /// The method returns without waiting for the task to run, so callers cannot rely on the
        /// panel being filled when it returns.
        /// </summary>
        public void ListAddItem()
        {
            // The task t1 is never awaited or stored elsewhere. Its only work is the
            // Dispatcher.Invoke below, so the real work runs on the UI thread, queued behind
            // whatever the dispatcher is already doing.
            Task t1 = new TaskFactory().StartNew(() =>
            {
                // Invoke blocks the task's thread until this delegate has finished on the UI
                // thread. Every nested Dispatcher.Invoke inside it is a call from the UI thread to
                // its own dispatcher, so each returns only after its delegate has run.
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {

                    // Thumbnail view builds one BSBookThumbItemView tile per book. Any other
                    // BookView value takes the else branch, which builds a single BSBookListView
                    // with one row per book.
                    if (OfflineModel.Instance.BookView == Enum.bookView.Thumbnailview.Value)
                    {
                        // Detaching ItemsSource before Items.Clear matters: an ItemsControl whose
                        // ItemsSource is set rejects direct changes to Items. The tiles below are
                        // added to Items directly.
                        BookThumbPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            BookThumbPanel.ItemsSource = null;
                            // The layout pass runs between detaching the source and clearing the
                            // items, so the panel has dropped the old generated containers before
                            // Items is emptied.
                            BookThumbPanel.UpdateLayout();
                            // After this line BookThumbPanel holds no items. The duplicate check
                            // further down relies on that, because it casts every item in the
                            // panel to BSBookThumbItemView.
                            BookThumbPanel.Items.Clear();

                        }));
                        // The settings area is hidden and the book panel shown, so the shelf
                        // replaces any settings page that was open.
                        SettingsBorder.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            SettingsBorder.Visibility = Visibility.Hidden;
                        }));

                        // BookPanel is made visible here so the tiles added below are on screen.
                        BookPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            BookPanel.Visibility = Visibility.Visible;
                        }));
                        // GetBookPanel is hidden while there are books to show in the thumbnail
                        // view.
                        GetBookPanel.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            GetBookPanel.Visibility = Visibility.Hidden;
                        }));

                        // The count is read once and reused for the loop bound and for the "of N"
                        // part of every accessibility text. A change to the collection during the
                        // loop does not change this number.
                        int bookarrcount = BooksViewModel.instance.BookArrColl.Count;
                        // Each pass builds one tile for index res. Because every Invoke inside
                        // completes before the loop moves on, the lambdas see the current value of
                        // res.
                        for (int res = 0; res < bookarrcount; ++res)
                        {
                            if (res > bookarrcount)
                            {
                                break;
                            }
                            // The whole tile for this index is built and, if it is not a
                            // duplicate, added before the next index starts.
                            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                   
                                // Writes the index being built to the console.
                                System.Console.WriteLine("BOOK VIew::" + res);
                           

                                // A new tile is made for every book on each rebuild. No tile from
                                // an earlier call is reused.
                                BSBookThumbItemView bookItem = new BSBookThumbItemView();
                                // The tile itself is not a tab stop, so keyboard Tab skips it.
                                bookItem.IsTabStop = false;

                                // The return statements inside this delegate leave only this
                                // delegate. The tile still goes on to the duplicate check and may
                                // still be added to the panel.
                                bookItem.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                                {
                                    // Returns without filling the tile when the collection has
                                    // been emptied since bookarrcount was read.
                                    if (BooksViewModel.instance.BookArrColl.Count == 0)
                                        return;
                                    // DataContext is set before the dams_id check, so even a book
                                    // without an id gets its bindings on the tile.
                                    bookItem.DataContext = BooksViewModel.instance.BookArrColl[res];
                                    // A book with a null or empty dams_id keeps its DataContext
                                    // but gets no id, icons or accessibility text. Its tile still
                                    // reaches the duplicate check with dams_id left as it was.
                                    if (string.IsNullOrEmpty(BooksViewModel.instance.BookArrColl[res].dams_id))
                                    {
                                        return;
                                    }

                                    // dams_id is a string turned into a long. Convert.ToInt64
                                    // throws FormatException for text that is not a number and
                                    // OverflowException for values outside the long range. This
                                    // value is what the duplicate check compares.
                                    bookItem.dams_id = Convert.ToInt64(BooksViewModel.instance.BookArrColl[res].dams_id);
                                    // When the cover file exists on disk, the cover image is shown
                                    // and the backcover placeholder hidden. Otherwise the
                                    // placeholder is shown instead.
                                    if (File.Exists(BooksViewModel.instance.BookArrColl[res].bookimage))
                                    {
                                        bookItem.backcover.Visibility = Visibility.Hidden;
                                        bookItem.thumbLogo.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        bookItem.backcover.Visibility = Visibility.Visible;
                                        bookItem.thumbLogo.Visibility = Visibility.Hidden;
                                    }

                                    // Books ready to download and books waiting to retry share one
                                    // look: only the download icon is shown and the progress pie
                                    // is hidden.
                                    if (BooksViewModel.instance.BookArrColl[res].download_status == Enum.BookDownloadStatus.READY_TO_DOWNLOAD.Value || BooksViewModel.instance.BookArrColl[res].download_status == BookDownloadStatus.RETRY.Value)
                                    {
                                        bookItem.downloadImg.Visibility = Visibility.Visible;
                                        bookItem.pauseImg.Visibility = Visibility.Hidden;
                                        bookItem.ResumeImg.Visibility = Visibility.Hidden;
                                        bookItem.readImg.Visibility = Visibility.Hidden;
                                        bookItem.progressRing.Visibility = Visibility.Hidden;

                                        // The accessibility text is built as prefix + title + ". "
                                        // + author type and name + ". " + arrow-key hint + ". " +
                                        // selected + position + "of" + count. The author part is
                                        // dropped when author_name is "".
                                        string accessText = null;
                                        // Only an empty string removes the author part. A null
                                        // author_name is not equal to "" and takes this branch,
                                        // concatenating as nothing. For the third of 10 books, res
                                        // is 2, so the text ends with 3 and 10.
                                        if (BooksViewModel.instance.BookArrColl[res].author_name != "")
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[res].title + ". " + BooksViewModel.instance.BookArrColl[res].author_disp_type + BooksViewModel.instance.BookArrColl[res].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                 AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                        else
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[res].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                        // The text is stored on the book object itself, so
                                        // whatever reads accessiabilityText from the book sees the
                                        // sentence built here.
                                        BooksViewModel.instance.BookArrColl[res].accessiabilityText = accessText;
                                        // accessSelectedIndex is zero-based, while the spoken
                                        // position above is res + 1.
                                        BooksViewModel.instance.BookArrColl[res].accessSelectedIndex = res;

                                    }
                                    else if (BooksViewModel.instance.BookArrColl[res].download_status == Enum.BookDownloadStatus.DOWNLOADING.Value || BooksViewModel.instance.BookArrColl[res].download_status == Enum.BookDownloadStatus.QUEUED.Value || BooksViewModel.instance.BookArrColl[res].download_status == Enum.BookDownloadStatus.CONNECTING.Value)
                                    {
                                        // Downloading, queued and connecting books share one look:
                                        // the pause icon plus a progress pie.
                                        bookItem.downloadImg.Visibility = Visibility.Hidden;
                                        bookItem.pauseImg.Visibility = Visibility.Visible;
                                        bookItem.ResumeImg.Visibility = Visibility.Hidden;
                                        bookItem.readImg.Visibility = Visibility.Hidden;

                                        // The pie has two segments that always add up to 100. For
                                        // download_percent 35 they are a green 35 and a
                                        // transparent 65, so only the downloaded share is drawn.
                                        DataCollection<PieSegment> progressValue = new DataCollection<PieSegment>();
                                        progressValue.Add(new PieSegment()
                                        {
                                            Color = Colors.Green,
                                            Value = BooksViewModel.instance.BookArrColl[res].download_percent,
                                        });

                                        // A transparent remainder keeps the green segment sized as
                                        // a share of a full circle rather than filling the whole
                                        // pie.
                                        progressValue.Add(new PieSegment()
                                        {
                                            Color = Colors.Transparent,
                                            Value = 100 - BooksViewModel.instance.BookArrColl[res].download_percent,
                                        });
                                        // The ring is made visible and given its data together, so
                                        // it never shows an empty pie.
                                        bookItem.progressRing.Visibility = Visibility.Visible;
                                        bookItem.progressRing.Data = progressValue;
                                        // The same sentence layout as the ready case, but with the
                                        // pause prefix, because the action offered on the tile is
                                        // pausing.
                                        string accessText = null;
                                        if (BooksViewModel.instance.BookArrColl[res].author_name != "")
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[res].title + ". " + BooksViewModel.instance.BookArrColl[res].author_disp_type + BooksViewModel.instance.BookArrColl[res].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                 AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                        else
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[res].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                        BooksViewModel.instance.BookArrColl[res].accessiabilityText = accessText;
                                        BooksViewModel.instance.BookArrColl[res].accessSelectedIndex = res;

                                        // The expiry text area shows the Downloading resource
                                        // string instead of a date while the book is in progress.
                                        bookItem.expiryDate.Text = Properties.Resources.Downloading;
                                    }
                                    else if (BooksViewModel.instance.BookArrColl[res].download_status == BookDownloadStatus.PAUSE.Value)
                                    {
                                        // For a paused book only the resume icon is shown. The pie
                                        // still shows how far the download got.
                                        bookItem.downloadImg.Visibility = Visibility.Hidden;
                                        bookItem.pauseImg.Visibility = Visibility.Hidden;
                                        bookItem.ResumeImg.Visibility = Visibility.Visible;
                                        bookItem.readImg.Visibility = Visibility.Hidden;

                                        // Same two-segment pie as the downloading case. For 80
                                        // percent done it is 80 green and 20 transparent.
                                        DataCollection<PieSegment> progressValue = new DataCollection<PieSegment>();
                                        progressValue.Add(new PieSegment()
                                        {
                                            Color = Colors.Green,
                                            Value = BooksViewModel.instance.BookArrColl[res].download_percent,
                                        });

                                        progressValue.Add(new PieSegment()
                                        {
                                            Color = Colors.Transparent,
                                            Value = 100 - BooksViewModel.instance.BookArrColl[res].download_percent,
                                        });
                                        bookItem.progressRing.Visibility = Visibility.Visible;
                                        bookItem.progressRing.Data = progressValue;
                                        bookItem.progressRing.Visibility = Visibility.Visible;
                                        // The cover is set to full opacity for a paused book.
                                        bookItem.thumbLogo.Opacity = 1.0;
                                        // The resume prefix is used because resuming is the action
                                        // offered on a paused tile.
                                        string accessText = null;
                                        if (BooksViewModel.instance.BookArrColl[res].author_name != "")
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[res].title + ". " + BooksViewModel.instance.BookArrColl[res].author_disp_type + BooksViewModel.instance.BookArrColl[res].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                 AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                        else
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[res].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                             AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                        BooksViewModel.instance.BookArrColl[res].accessiabilityText = accessText;
                                        BooksViewModel.instance.BookArrColl[res].accessSelectedIndex = res;

                                        // The expiry text area shows the Pause resource string
                                        // while the download is halted.
                                        bookItem.expiryDate.Text = Properties.Resources.Pause;
                                    }
                                    else if (BooksViewModel.instance.BookArrColl[res].download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                                    {

                                        // A downloaded book shows only the read icon, with no
                                        // progress pie.
                                        bookItem.downloadImg.Visibility = Visibility.Hidden;
                                        bookItem.pauseImg.Visibility = Visibility.Hidden;
                                        bookItem.ResumeImg.Visibility = Visibility.Hidden;
                                        bookItem.readImg.Visibility = Visibility.Visible;
                                        bookItem.progressRing.Visibility = Visibility.Hidden;

                                        // expiry_date counts seconds from the 1970 epoch, but the
                                        // epoch is taken in local time. The seconds are added to
                                        // local midnight, not converted from UTC.
                                        System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                                        // For example, expiry_date 86400 gives a moment exactly
                                        // one day after the epoch, and 0 gives the epoch itself.
                                        dateTime = dateTime.AddSeconds(BooksViewModel.instance.BookArrColl[res].expiry_date);
                                        string date = dateTime.ToShortDateString();
                                        // The default format gives year, short month name and day,
                                        // in that order, after the Expires_on text.
                                        string status = Properties.Resources.Expires_on + dateTime.ToString("yyyy MMM dd");
                                        // Scholar mode switches to a day-month-year date. In
                                        // classroom mode under Scholar, no expiry text is shown at
                                        // all.
                                        if (OfflineModel.Instance.Scholar)
                                        {
                                            status = Properties.Resources.Expires_on + dateTime.ToString("dd-MM-yyyy");
                                            if (OfflineModel.Instance.IsClassRoom)
                                            {
                                                status = string.Empty;
                                            }
                                        }

                                        // A book already marked "expired" or "removed" keeps that
                                        // status. Any other status is replaced by the expiry text
                                        // built above, so the stored status is changed on every
                                        // rebuild.
                                        if (BooksViewModel.instance.BookArrColl[res].status != "expired" && BooksViewModel.instance.BookArrColl[res].status != "removed")
                                        {
                                            BooksViewModel.instance.BookArrColl[res].status = status;
                                        }
                                        // The tile shows the book's status after the update above,
                                        // so expired or removed books show that word instead of a
                                        // date.
                                        bookItem.expiryDate.Text = BooksViewModel.instance.BookArrColl[res].status;

                                        // The read sentence also includes the expiry text, so a
                                        // screen reader hears when the book expires. In classroom
                                        // mode the text is empty and only ". " is left there.
                                        string accessText = null;
                                        if (BooksViewModel.instance.BookArrColl[res].author_name != "")
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[res].title + ". " + BooksViewModel.instance.BookArrColl[res].author_disp_type + BooksViewModel.instance.BookArrColl[res].author_name + ". " + status + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                 AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                        else
                                            accessText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[res].title + ". " + status + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                                AccessibilityViewModel.Instance.BSA_CommonSelected + (res + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                        // As in the other cases, the spoken text and index are
                                        // written back to the book object.
                                        BooksViewModel.instance.BookArrColl[res].accessiabilityText = accessText;
                                        BooksViewModel.instance.BookArrColl[res].accessSelectedIndex = res;
                                    }
                                }));

                                // This runs after the tile has been filled, because the Invoke
                                // above has already returned.
                                BookThumbPanel.Dispatcher.Invoke(new Action(() =>
                                {
                                    // Every item in the panel is cast to BSBookThumbItemView. This
                                    // holds only because the panel was cleared at the start of
                                    // this branch and only tiles are added to it.
                                    var existing = from x in BookThumbPanel.Items.Cast<Object>()
                                                   where ((BSBookThumbItemView)x).dams_id == bookItem.dams_id
                                                   select x;

                                    // A tile is added only when no tile with the same dams_id is
                                    // already there. If two books share id 42, only the first one
                                    // gets a tile, and the "of N" count in the texts still counts
                                    // both.
                                    if (existing.Count()==0)
                                    {
                                        
                                        // Items are added one at a time in collection order, so
                                        // tile order matches BookArrColl.
                                        BookThumbPanel.Items.Add(bookItem);
                                        
                                    }
                                }));
                            }));

                        }

                        // The context menu is rebuilt after all tiles exist.
                        ContextMenu();
                        // The progress display is closed only when the main window is an Offline
                        // window.
                        if(Application.Current.MainWindow is Offline)
                            ((Offline)Application.Current.MainWindow).progressclose();
                        // The main window is shown when AccountsNor has at least one entry.
                        if (BookShelfViewModel.Instance.AccountsNor.Count > 0)
                            ((Offline)Application.Current.MainWindow).Show();
                        // A full garbage collection is forced here, after the old tiles were
                        // dropped by the clear above.
                        GC.Collect();
                        // Layout is updated for the panel and then for this control, so their
                        // sizes reflect the new tiles before the header and count are set.
                        BookThumbPanel.UpdateLayout();
                        this.UpdateLayout();
                        // The header label shows OfflineModel.Instance.bookHeader.
                        tag.Text = OfflineModel.Instance.bookHeader;
                        // For publisher books with a current account, the count comes from the
                        // search result or the account's subscript. In every other case
                        // bookViewCount() supplies it.
                        if (OfflineModel.Instance.ShelvesEvent == Enum.ShelvesEvent.PUBLISHERBOOKS.Value && BookShelfViewModel.Instance.curAccount.Count > 0)
                        {
                            // A non-empty search string means the shown books are search results,
                            // so the search count is displayed.
                            if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                            {
                                // SearchBookCount is shown as text and then written to the
                                // console.
                                totalBookCount.Content = BooksViewModel.Instance.SearchBookCount.ToString();
                                Console.WriteLine("subscript 1020: " + totalBookCount.Content.ToString());
                            }
                            else
                            {
                                // The account's subscript value is shown first. When it is null,
                                // the number of loaded books is shown instead.
                                totalBookCount.Content = BookShelfViewModel.Instance.curAccount[0].subscript;
                                // Only a null subscript triggers the fallback. An empty string is
                                // shown as it is.
                                if(BookShelfViewModel.Instance.curAccount[0].subscript==null)
                                    totalBookCount.Content = BooksViewModel.instance.BookArrColl.Count.ToString();
                                Console.WriteLine("subscript 1029: " + totalBookCount.Content.ToString());
                            }
                           
                        }
                        else
                        {
                            // Outside the publisher-books case the count label takes whatever
                            // bookViewCount() returns.
                            totalBookCount.Content = bookViewCount();
                        }
                    }
                    else
                    {
                        // The list branch is already on the UI thread, so it changes the controls
                        // directly without the nested Invoke calls used above.
                        BookThumbPanel.Items.Clear();
                        BookThumbPanel.UpdateLayout();


                        // The same visibility switch as the thumbnail branch: settings hidden,
                        // books shown, get-books panel hidden.
                        SettingsBorder.Visibility = Visibility.Hidden;

                        BookPanel.Visibility = Visibility.Visible;
                        GetBookPanel.Visibility = Visibility.Hidden;


                        // The rows are the books of the shelf, sort, filter or search in BookArrColl,
                        // as for the tiles.

                        int bookarrcount = BooksViewModel.instance.BookArrColl.Count;

                        // Both view switch buttons are shown and the get-books button is hidden
                        // while books are listed.
                        BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Visible;
                        BSToolBar.Instance.ListView.Visibility = Visibility.Visible;
                        BSToolBar.Instance.GetBooks.Visibility = Visibility.Hidden;

                        // A fresh list control is made on each rebuild. Removing the handler
                        // before adding it keeps exactly one BookThumbPanel_CollectionChanged
                        // subscription on its item collection.
                        BSBookListView bookListView = new BSBookListView();
                        ((System.Collections.Specialized.INotifyCollectionChanged)bookListView.InnerListView.Items).CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BookThumbPanel_CollectionChanged);
                        ((System.Collections.Specialized.INotifyCollectionChanged)bookListView.InnerListView.Items).CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(BookThumbPanel_CollectionChanged);
                        // The negative margin pulls the list 10 units outward on every side, and
                        // the panel's own margin is reset to zero.
                        bookListView.Margin = new Thickness(-10);
                        BookThumbPanel.Margin = new Thickness(0);
                        // One row is built per book, in BookArrColl order, for all bookarrcount
                        // books. No duplicate check by id is made here, unlike the tiles.
                        for (int i = 0; i < bookarrcount; ++i)
                        {
                            // Writes the row index to the console.
                            Console.WriteLine("BSBookListItemView" + i);
                            BSBookListItemView bookListItemView = new BSBookListItemView();
                            // DataContext is set early so the bindings used while the row is
                            // configured are already in place. It is reset again further down.
                            bookListItemView.DataContext = BooksViewModel.instance.BookArrColl[i];
                            // When the cover file exists, the cover image is shown. Otherwise the
                            // backcover placeholder is shown.
                            if (File.Exists(BooksViewModel.instance.BookArrColl[i].bookimage))
                            {
                                bookListItemView.backcover.Visibility = Visibility.Hidden;
                                bookListItemView.thumbLogo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                bookListItemView.backcover.Visibility = Visibility.Visible;
                                bookListItemView.thumbLogo.Visibility = Visibility.Hidden;
                            }

                            // The author label text is author_disp_type. The author name itself
                            // comes through the bindings.
                            bookListItemView.AutherText.Text = BooksViewModel.instance.BookArrColl[i].author_disp_type;
                            // An empty author_name collapses the author row to zero height.
                            if (BooksViewModel.instance.BookArrColl[i].author_name == "")
                                bookListItemView.AuthorRow.Height = new GridLength(0);
                            else
                                bookListItemView.PagesRow.Height = new GridLength(20);

                            // Zero pages collapses the pages row. Otherwise it is 20 high.
                            if (BooksViewModel.instance.BookArrColl[i].no_of_pages == 0)
                                bookListItemView.PagesRow.Height = new GridLength(0);
                            else
                                bookListItemView.PagesRow.Height = new GridLength(20);

                            // A file size of "" or "0" collapses the size row. Any other text
                            // shows a 20-high row.
                            if (BooksViewModel.instance.BookArrColl[i].filesize == "" || BooksViewModel.instance.BookArrColl[i].filesize == "0")
                                bookListItemView.SizeRow.Height = new GridLength(0);
                            else
                                bookListItemView.SizeRow.Height = new GridLength(20);


                            // Before BookPanel has been measured its ActualWidth is 0. In that
                            // case the row grid gets a fixed width instead of one derived from the
                            // panel.
                            if (BookPanel.ActualWidth <= 0)
                            {
                                // GridLength(1, Star).Value is just the number 1.0, so an
                                // unmeasured panel gives the row grid a width of 1.
                                bookListItemView.itemGrid.Width = new GridLength(1.0, GridUnitType.Star).Value;

                            }
                            else
                            {
                                // Once measured, the row is 20 narrower than the panel. For an
                                // 800-wide panel the row is 780.
                                bookListItemView.itemGrid.Width = BookPanel.ActualWidth - 20;
                            }

                            // The first account with the same site_id as the book sets the client
                            // image. Later matches are skipped by the break.
                            for (int j = 0; j < BookShelfViewModel.Instance.Accounts.Count; j++)
                            {
                                if (BookShelfViewModel.Instance.Accounts[j].site_id == BooksViewModel.instance.BookArrColl[i].site_id)
                                {
                                    // Any exception while choosing or loading the image is caught
                                    // and ignored. The row is then kept with whatever image it
                                    // had.
                                    try
                                    {
                                        // When cp is set, the site logo is not used. The image
                                        // depends only on whether the cover file exists.
                                        if (BooksViewModel.instance.BookArrColl[i].cp)
                                        {
                                            // bookimage.ToString() is called on the path, so a
                                            // null bookimage throws here and the catch below
                                            // absorbs it.
                                            if (!File.Exists(BooksViewModel.instance.BookArrColl[i].bookimage.ToString()))
                                            {
                                                // The fallback cover art is loaded from an Images
                                                // folder next to the running assembly's file, not
                                                // from an application resource.
                                                Uri uriSource = new Uri(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/Images/coverArt.png");
                                                bookListItemView.ClientImage.Source = new BitmapImage(uriSource);
                                            }
                                            else
                                            {
                                                // An existing cover file leaves the client image as
                                                // an empty BitmapImage.
                                                bookListItemView.ClientImage.Source = new BitmapImage();
                                            }
                                        }
                                        else
                                        {

                                            // Without a site logo the client image is left empty.
                                            // With one, the logo string is loaded as a URI.
                                            if (string.IsNullOrEmpty(BookShelfViewModel.Instance.Accounts[j].site_logo.ToString()))
                                            {
                                                bookListItemView.ClientImage.Source = new BitmapImage();
                                            }
                                            else
                                            {
                                                // new Uri throws UriFormatException for text that is
                                                // not an absolute URI, which the catch below
                                                // swallows.
                                                bookListItemView.ClientImage.Source = new BitmapImage(new Uri(BookShelfViewModel.Instance.Accounts[j].site_logo.ToString()));
                                            }
                                        }
                                    }
                                    catch (Exception ex) { }
                                    // The loop stops at the first matching account whether or not
                                    // the image loaded.
                                    break;
                                }
                            }
                            
                            // The file-type icon comes from the application's embedded resources
                            // through pack URIs. Formats other than PDF and EPUB get no type icon.
                            if (BooksViewModel.instance.BookArrColl[i].fileformat == BookType.PDF.Value)
                                bookListItemView.typImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/pdf_icon.png", UriKind.RelativeOrAbsolute));
                            if (BooksViewModel.instance.BookArrColl[i].fileformat == BookType.EPUB.Value)
                                bookListItemView.typImage.Source = new BitmapImage(new Uri("pack://application:,,,/Images/e-pub_icon.png", UriKind.RelativeOrAbsolute));
                            // Setting DataContext to null and back forces every binding on the row
                            // to re-read the book, after the image and row changes above.
                            bookListItemView.DataContext= null;
                            bookListItemView.DataContext = BooksViewModel.instance.BookArrColl[i];

                            // The branches below pick the row's icons, status text, status colour,
                            // button label and progress from download_status. For
                            // READY_TO_DOWNLOAD, whether the expiry has passed decides between the
                            // download look and the expired or removed look.
                            if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.READY_TO_DOWNLOAD.Value)
                            {
                                bookListItemView.downloadImg.Visibility = Visibility.Visible;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;
                                #region
                                // Expiry seconds are added to local midnight of the 1970 epoch, as
                                // in the tile branch.
                                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                                dateTime = dateTime.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date::" + dateTime.ToString());
                                // DateTime.Today is midnight today, so a book expiring at any time
                                // today still counts as valid. An expiry_date of 0 is the epoch
                                // itself, which is before today, so it takes the else branch.
                                if (System.DateTime.Compare(dateTime, System.DateTime.Today) >= 0)
                                {
                                    // A valid book shows the Download text with a yellow status
                                    // dot and gets the download accessibility sentence.
                                    bookListItemView.status.Text = Properties.Resources.Download;

                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                    string accessText = null;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " + BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                             AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                    else
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemDownload + BooksViewModel.instance.BookArrColl[i].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                            AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accessText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // An expired status or download_status shows Expired in red.
                                    // Otherwise the book is shown as removed, apart from the
                                    // free-book case below.
                                    if (BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value
                                        || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        // The button content is set here, so the null check after
                                        // the branch disables the button instead of labelling it.
                                        bookListItemView.status.Text = Properties.Resources.Expired;
                                        bookListItemView.download.Content = Properties.Resources.Expired;
                                        bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                    }
                                    else
                                    {
                                        //Free Book
                                        if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader
                                            && BooksViewModel.instance.BookArrColl[i].expiry_date == 0)
                                        {
                                            // A book with expiry_date 0 under the branding named
                                            // by CYLATIX_Reader stays downloadable instead of
                                            // being shown as removed.
                                            bookListItemView.status.Text = Properties.Resources.Download;
                                            bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                        }
                                        else
                                        {
                                            // Removed books get Removed as both status text and
                                            // button label, with a red dot.
                                            bookListItemView.status.Text = Properties.Resources.Removed;
                                            bookListItemView.download.Content = Properties.Resources.Removed;

                                            bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                        }
                                    }
                                }
                                // A button still without content was not marked expired or
                                // removed, so it gets the Download label. Any button that was
                                // given a label above is disabled instead.
                                if (bookListItemView.download.Content == null) bookListItemView.download.Content = Properties.Resources.Download; else bookListItemView.download.IsEnabled = false;
                                // The download status text is cleared and the pie hidden, because
                                // nothing is downloading.
                                bookListItemView.downloadstatus.Text = "";
                                bookListItemView.progressRing.Visibility = Visibility.Hidden;
                                #endregion
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.RETRY.Value)
                            {
                                // A retry book shows the download icon, like a book that is ready
                                // to download.
                                bookListItemView.downloadImg.Visibility = Visibility.Visible;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;
                                #region
                                // The retry case uses the same expiry test: it is valid when the
                                // expiry moment is not earlier than today's midnight.
                                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                                dateTime = dateTime.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                if (System.DateTime.Compare(dateTime, System.DateTime.Today) >= 0)
                                {
                                    // A valid retry book shows Retry in yellow and gets the retry
                                    // accessibility sentence.
                                    bookListItemView.status.Text = Properties.Resources.Retry;

                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                    string accessText = null;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemRetry + BooksViewModel.instance.BookArrColl[i].title + ". " + BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                             AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                    else
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemRetry + BooksViewModel.instance.BookArrColl[i].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                            AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accessText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // In the expired case, EXPIRED in either download_status or
                                    // status gives the Expired wording. Otherwise Removed is used.
                                    if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value
                                         || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Expired;
                                        bookListItemView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Removed;

                                        bookListItemView.download.Content = Properties.Resources.Removed;
                                    }

                                    // Both expired and removed retry books get a red dot.
                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // The button label is set to Retry after the branch, so it
                                // replaces the Expired or Removed label set above. Those words
                                // remain only in the status text.
                                bookListItemView.download.Content = Properties.Resources.Retry;
                                bookListItemView.downloadstatus.Text = Properties.Resources.Retry;
                                bookListItemView.progressRing.Visibility = Visibility.Hidden;

                                #endregion
                            }

                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.QUEUED.Value)
                            {
                                // A queued book shows the download icon, no pause or resume icon,
                                // and no pie.
                                bookListItemView.downloadImg.Visibility = Visibility.Visible;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;
                                #region
                                // The expiry moment is built the same way. The console line writes
                                // the value before the seconds are added.
                                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date::" + dateTime.ToString());
                                dateTime = dateTime.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                // A valid queued book shows Queued in yellow. It is given the
                                // pause accessibility sentence, as in the tile branch.
                                if (System.DateTime.Compare(dateTime, System.DateTime.Today) >= 0)
                                {
                                    bookListItemView.status.Text = Properties.Resources.Queued;
                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                    string accessText = null;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " + BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                             AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                    else
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemPause + BooksViewModel.instance.BookArrColl[i].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                            AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accessText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // An expired queued book is labelled Expired. Any other
                                    // expired-date case is labelled Removed, and both get a red
                                    // dot.
                                    if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value
                                         || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Expired;
                                        bookListItemView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Removed;
                                        bookListItemView.download.Content = Properties.Resources.Removed;
                                    }
                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // As in the retry case, this label replaces any Expired or Removed
                                // label, so a queued row's button always reads Queued.
                                bookListItemView.download.Content = Properties.Resources.Queued;
                                bookListItemView.downloadstatus.Text = "";
                                bookListItemView.progressRing.Visibility = Visibility.Hidden;
                                #endregion
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOADING.Value)
                            {
                                // A downloading row shows Downloading in both status and button
                                // with a yellow dot. This branch leaves the book's accessibility
                                // text and index as they were.
                                bookListItemView.status.Text = Properties.Resources.Downloading;
                                bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                bookListItemView.download.Content = Properties.Resources.Downloading;
                                bookListItemView.downloadImg.Visibility = Visibility.Hidden;
                                bookListItemView.pauseImg.Visibility = Visibility.Visible;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;

                                // The same two-segment pie as the tiles. For download_percent 60
                                // it is 60 green and 40 transparent.
                                DataCollection<PieSegment> progressValue = new DataCollection<PieSegment>();
                                progressValue.Add(new PieSegment()
                                {
                                    Color = Colors.Green,
                                    Value = BooksViewModel.instance.BookArrColl[i].download_percent,
                                });

                                progressValue.Add(new PieSegment()
                                {
                                    Color = Colors.Transparent,
                                    Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent,
                                });
                                bookListItemView.progressRing.Visibility = Visibility.Visible;
                                bookListItemView.progressRing.Data = progressValue;
                            }

                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.PAUSE.Value)
                            {
                                // A paused row shows Pause as its status, Resume on its button,
                                // the resume icon and a progress pie of the part already
                                // downloaded.
                                bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                                bookListItemView.download.Content = Properties.Resources.Resume;
                                bookListItemView.status.Text = Properties.Resources.Pause;
                                bookListItemView.downloadImg.Visibility = Visibility.Hidden;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Visible;

                                // For 25 percent downloaded the pie holds 25 green and 75
                                // transparent.
                                DataCollection<PieSegment> progressValue = new DataCollection<PieSegment>();
                                progressValue.Add(new PieSegment()
                                {
                                    Color = Colors.Green,
                                    Value = BooksViewModel.instance.BookArrColl[i].download_percent,
                                });

                                progressValue.Add(new PieSegment()
                                {
                                    Color = Colors.Transparent,
                                    Value = 100 - BooksViewModel.instance.BookArrColl[i].download_percent,
                                });
                                bookListItemView.progressRing.Visibility = Visibility.Visible;
                                bookListItemView.progressRing.Data = progressValue;
                                bookListItemView.progressRing.Visibility = Visibility.Visible;
                                // The cover is kept at full opacity for a paused row.
                                bookListItemView.thumbLogo.Opacity = 1.0;
                                // The resume sentence is stored on the book, with its one-based
                                // position and the total count.
                                string accessText = null;
                                if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                    accessText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " + BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                         AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                else
                                    accessText = AccessibilityViewModel.Instance.BSA_BooksItemResume + BooksViewModel.instance.BookArrColl[i].title + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                        AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                BooksViewModel.instance.BookArrColl[i].accessiabilityText = accessText;
                                BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                            }
                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                            {
                                // A downloaded row shows none of the download, pause or resume
                                // icons. Its expiry decides between Read and the expired look.
                                bookListItemView.downloadImg.Visibility = Visibility.Hidden;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;
                                #region
                                // Expiry seconds from the local 1970 epoch, compared against
                                // today's midnight as in the other branches.
                                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                                dateTime = dateTime.AddSeconds(BooksViewModel.instance.BookArrColl[i].expiry_date);
                                Console.WriteLine(BooksViewModel.instance.BookArrColl[i].download_status + " listview Expiry date:: " + dateTime.ToString());
                                if (System.DateTime.Compare(dateTime, System.DateTime.Today) >= 0)
                                {
                                    // A valid downloaded book gets an enabled Read button, the New
                                    // status and a blue dot.
                                    bookListItemView.download.Content = Properties.Resources.Read;
                                    bookListItemView.download.IsEnabled = true;
                                    bookListItemView.status.Text =Properties.Resources.New;
                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Blue);
                                    // This expiry text is only used in the spoken sentence below
                                    // and is not written to the row. Scholar mode uses
                                    // day-month-year, and classroom mode under Scholar leaves it
                                    // empty.
                                    string status = Properties.Resources.Expires_on + dateTime.ToString("yyyy MMM dd");
                                    if (OfflineModel.Instance.Scholar)
                                    {
                                        status = Properties.Resources.Expires_on + dateTime.ToString("dd-MM-yyyy");
                                        if (OfflineModel.Instance.IsClassRoom)
                                        {
                                            status = string.Empty;
                                        }
                                    }

                                    // The read sentence includes the expiry text, like the tile
                                    // version.
                                    string accessText = null;
                                    if (BooksViewModel.instance.BookArrColl[i].author_name != "")
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " + BooksViewModel.instance.BookArrColl[i].author_disp_type + BooksViewModel.instance.BookArrColl[i].author_name + ". " + status + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                             AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;
                                    else
                                        accessText = AccessibilityViewModel.Instance.BSA_BooksItemRead + BooksViewModel.instance.BookArrColl[i].title + ". " + status + ". " + AccessibilityViewModel.Instance.BSA_CommonUseArrowKey + ". " +
                                            AccessibilityViewModel.Instance.BSA_CommonSelected + (i + 1) + AccessibilityViewModel.Instance.BSA_CommonOf + bookarrcount;

                                    BooksViewModel.instance.BookArrColl[i].accessiabilityText = accessText;
                                    BooksViewModel.instance.BookArrColl[i].accessSelectedIndex = i;
                                }
                                else
                                {
                                    // A downloaded book past its expiry is shown as Expired, or as
                                    // Removed when neither field says EXPIRED, with a red dot.
                                    if (BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value
                                         || BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value)
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Expired;
                                        bookListItemView.download.Content = Properties.Resources.Expired;
                                    }
                                    else
                                    {
                                        bookListItemView.status.Text = Properties.Resources.Removed;
                                        bookListItemView.download.Content = Properties.Resources.Removed;
                                    }
                                    bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                }
                                // Download status text is cleared, the pie is hidden and the cover
                                // is set to full opacity, whichever way the expiry test went.
                                bookListItemView.downloadstatus.Text = "";
                                bookListItemView.progressRing.Visibility = Visibility.Hidden;
                                bookListItemView.thumbLogo.Opacity = 1.0;

                                #endregion
                            }


                            else if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value ||
                                BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.REMOVED.Value
                                || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value
                                || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.REMOVED.Value)

                            {
                                // This branch is reached only when download_status matched none of
                                // the branches above, and either field says EXPIRED or REMOVED. A
                                // CONNECTING book matches no branch at all in the list and keeps
                                // the row's default look.
                                bookListItemView.downloadImg.Visibility = Visibility.Hidden;
                                bookListItemView.pauseImg.Visibility = Visibility.Hidden;
                                bookListItemView.ResumeImg.Visibility = Visibility.Hidden;
                                #region
                                // Expired is set first and then replaced by Removed below when
                                // neither field says EXPIRED.
                                bookListItemView.status.Text = Properties.Resources.Expired;
                                // The button is disabled, so nothing can be started from an
                                // expired or removed row.
                                bookListItemView.download.IsEnabled = false;

                                // Either field being EXPIRED gives Expired. Otherwise the book was
                                // matched through REMOVED and gets Removed.
                                if (BooksViewModel.instance.BookArrColl[i].download_status == BookDownloadStatus.EXPIRED.Value
                                       || BooksViewModel.instance.BookArrColl[i].status == BookDownloadStatus.EXPIRED.Value)
                                {
                                    bookListItemView.status.Text = Properties.Resources.Expired;
                                    bookListItemView.download.Content = Properties.Resources.Expired;
                                }
                                else
                                {
                                    bookListItemView.status.Text = Properties.Resources.Removed;
                                    bookListItemView.download.Content = Properties.Resources.Removed;
                                }

                                // Status dot red, download text cleared, pie hidden and cover at
                                // full opacity for every expired or removed row.
                                bookListItemView.statusicon.Fill = new SolidColorBrush(Colors.Red);
                                bookListItemView.downloadstatus.Text = "";
                                bookListItemView.progressRing.Visibility = Visibility.Hidden;
                                bookListItemView.thumbLogo.Opacity = 1.0;
                                #endregion
                            }
                            // Rows are added to the inner list, not to BookThumbPanel, so each one
                            // raises the collection-changed event wired above.
                            bookListView.InnerListView.Items.Add(bookListItemView);
                        }
                        // The context menu is rebuilt once all rows exist.
                        ContextMenu();
                        // Vertical scrolling is turned off on BookThumbPanel while it holds the
                        // single list control.
                        ScrollViewer.SetVerticalScrollBarVisibility(BookThumbPanel, ScrollBarVisibility.Disabled);

                        // The widths follow BookPanel once it has been measured; before that they
                        // stay automatic. The inner list is 12 narrower than the panel, so 800
                        // gives 788, and it is as tall as bookRow.
                        if (BookPanel.ActualWidth > 12)
                        {
                            // Widths are copied from BookPanel's ActualWidth at this moment and
                            // are not updated later by this code.
                            bookListView.Width = BookPanel.ActualWidth;
                            bookListView.InnerListView.Width = BookPanel.ActualWidth - 12;
                        }
                        // The inner list is aligned to the left inside the list control.
                        bookListView.InnerListView.HorizontalAlignment = HorizontalAlignment.Left;
                        // The inner list's height is taken from bookRow's current ActualHeight.
                        bookListView.InnerListView.Height = bookRow.ActualHeight;
                        // The whole list control is added as the one item of BookThumbPanel.
                        BookThumbPanel.Items.Add(bookListView);
                    }

                }));
            });
            // This collection runs on the calling thread right after the task is started, not
            // after the UI work it queued, since the task is not awaited.
            GC.Collect();
        }
    }
}
