/*
 * Deletes books from the shelf, reloads the shelf's book list and sizes the pagination view for
 * the bookshelf control. A book is deleted either because the database reports it removed or
 * because the user selected it. Both paths pass the book's folder path to DeleteFile, update the
 * database through DBQueryManager and then call ListRefresh, which reloads books for the current
 * shelf and sort key. Thumbnail view and list view keep their selections in different controls, so
 * most methods branch on OfflineModel.Instance.BookView. Shared state lives in the OfflineModel,
 * BooksViewModel and BookShelfViewModel singletons, which bookViewCount and LoadPagination read to
 * count books and build the page model.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Managers;
using WinOfflineReader.Properties;
using MessageBox = System.Windows.MessageBox;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        #region Private Methods 

        /// <summary>
        /// Delete book when book got removed from server without user action
        /// </summary>
        private void itemDeleteCPRemoved()
        {
            String rootpath = "";
            
            // Nothing is touched, not even the list refresh, unless the database query reports at
            // least one removed book.
            if (DBQueryManager.Instance.bsGetRemovedBooks() > 0)
            {
                // Walks the view model's whole book collection by index, not the selection, so
                // removed books are found whether or not they are shown or selected.
                ObservableCollection<BSBookModel> DetailsListOutter = BooksViewModel.Instance.BookArrColl;
                int listCount = DetailsListOutter.Count;
                int i;
                // The view mode only decides which control's selection is cleared afterwards; the
                // per-book work is the same in both branches.
                if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                {
                    for (i = 0; i < listCount; i++)
                    {
                        BSBookModel book = DetailsListOutter[i];
                        // Only the removed books lose their download date, files and media.
                        if (book.status == "removed")
                        {
                            book.download_date = 0;
                            rootpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "My WinOffline Books" + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                            try
                            {
                                DeleteFile.Instance.deleteFile(rootpath);
                                DeleteFile.Instance.deleteFile(rootpath);
                               
                            }
                            catch { }
                            // The tablet record and the book's media rows are dropped after the
                            // files, so the database entry goes even when the file delete throws
                            // and is swallowed above.
                            DBQueryManager.Instance.removeBookFromTablet(book.dams_id, book.site_id.ToString(), book.user_id);
                            DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                        }
                    }
                    // Clears the thumbnail selection so no removed book stays selected after the
                    // refresh below.
                    BookThumbPanel.SelectedItems.Clear();
                }
                else
                {
                    // In list mode the panel's first item is the BSBookListView that holds the
                    // real list; the as-cast gives null for anything else and the check below then
                    // skips the whole branch.
                    BSBookListView lvBookView = BookThumbPanel.Items[0] as BSBookListView;
                    if (lvBookView is BSBookListView)
                    {
                        for (i = 0; i < listCount; i++)
                        {
                            BSBookModel book = DetailsListOutter[i];
                            if (book.status == "removed")
                            {
                                book.download_date = 0;
                                rootpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "My WinOffline Books" + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                                // Unlike the thumbnail branch, this call is not wrapped in
                                // try/catch, so a failure here stops the loop and the refresh.
                                DeleteFile.Instance.deleteFile(rootpath);
                                DBQueryManager.Instance.removeBookFromTablet(book.dams_id, book.site_id.ToString(), book.user_id);
                                DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                            }
                        }
                        lvBookView.InnerListView.SelectedItems.Clear();
                    }
                }
                // removeFNExec is reset before ListRefresh reloads the books from the database.
                removeFNExec = false;
                ListRefresh();
            }
        }

        /// <summary>
        /// Delete book via user action
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void itemDelete(object sender, RoutedEventArgs e)
        {
            // Holds the folder of the book being handled; it is rebuilt for every book.
            string bookPath = "";
            // The selected items are BSBookThumbItemView in thumbnail mode and BSBookListItemView
            // in list mode, so each mode has its own loop.
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
            // The label sits before the foreach so that goto Del starts a new enumeration of the
            // selection after an item is removed from the panel, instead of continuing one whose
            // source has changed.
            Del:
                foreach (BSBookThumbItemView tv in BookThumbPanel.SelectedItems)
                {
                    BSBookModel book = tv.DataContext as BSBookModel;
                    book.download_date = 0;
                    // When applyrule is "0", the publisher name is the CYLATIX reader or Scholar
                    // mode is on, only the downloaded copy is deleted and the book stays on the
                    // shelf; otherwise the book is taken off the tablet.
                    if (book.applyrule == "0" ||
                        OfflineModel.Instance.pub_Name == Properties.Resources.CYLATIX_Reader || 
                            OfflineModel.Instance.Scholar)
                    {
                        // Reads download_status by name through reflection on the item's
                        // DataContext; only books whose download finished are reset, others only
                        // lose their download date and media.
                        if (tv.DataContext.GetType().GetProperty("download_status").GetValue(tv.DataContext, null).ToString() == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                        {
                            // Same layout as the removed-book path but with
                            // OfflineModel.Instance.ApplicationFolder as the second folder level.
                            bookPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                            try
                            {
                                DeleteFile.Instance.deleteFile(bookPath);
                                DeleteFile.Instance.deleteFile(bookPath);
                                
                            }
                            catch { }
                            // Resets the model to its not-downloaded state: zero percent, ready to
                            // download and full opacity.
                            book.download_percent = 0.0;
                            book.download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                            book.image_opacity = 1.0;
                            // Setting DataContext to null and back to the same book makes WPF
                            // rebind the item; assigning the same object again would not raise a
                            // change.
                            tv.DataContext = null;
                            tv.DataContext = book;
                            // Stores the ready-to-download status and "0" in the database so the
                            // reset survives a reload.
                            DBQueryManager.Instance.updateBookDownloadStatus(book.dams_id, book.site_id.ToString(), book.user_id, BookDownloadStatus.READY_TO_DOWNLOAD.Value, "0", 0);
                            // Shows the download icon and hides pause and resume so the item looks
                            // like a book that can be downloaded again, and clears its expiry
                            // text.
                            tv.thumbLogo.Opacity = 1;
                            tv.downloadImg.Visibility = Visibility.Visible;
                            tv.pauseImg.Visibility = Visibility.Hidden;
                            tv.ResumeImg.Visibility = Visibility.Hidden;
                            tv.expiryDate.Text = "";
                        }
                    }
                    else
                    {
                        // Full removal: files, tablet record and media rows go, and the item
                        // leaves the panel.
                        bookPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                        try
                        {
                            DeleteFile.Instance.deleteFile(bookPath);
                            DeleteFile.Instance.deleteFile(bookPath);
                        }
                        catch { }
                        DBQueryManager.Instance.removeBookFromTablet(book.dams_id, book.site_id.ToString(), book.user_id);
                        // bsGetShef is called right after the tablet record is dropped, before the
                        // item leaves the panel.
                        DBQueryManager.Instance.bsGetShef();
                        // Removing the item changes the panel while it is being enumerated, which
                        // is why control jumps back to Del next.
                        BookThumbPanel.Items.Remove(tv);
                        DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                        // Restarts the loop over the remaining selection; a book already removed
                        // is no longer in the panel, so it is not handled twice.
                        goto Del;
                    }
                    // Reached only by the rule branch above, so kept books lose their media rows
                    // whether or not their download was complete.
                    DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                }
               
                // Clears the selection and rebuilds the thumbnail view after every selected book
                // was handled.
                BookThumbPanel.SelectedItems.Clear();
                BooksView("ThumbnailView");
            }
            else
            {
                // As in itemDeleteCPRemoved, list mode keeps its selection in the InnerListView of
                // the panel's first item.
                BSBookListView lvBookView = BookThumbPanel.Items[0] as BSBookListView;
                if (lvBookView is BSBookListView)
                {
                // Same restart label as the thumbnail loop, for removals from InnerListView.
                Del:
                    foreach (BSBookListItemView tv in lvBookView.InnerListView.SelectedItems)
                    {
                        BSBookModel book = tv.DataContext as BSBookModel;
                        book.download_date = 0;
                        // As in the thumbnail branch, applyrule, the publisher name or Scholar
                        // mode decide whether just the copy is deleted.
                        if (book.applyrule == "0" ||
                        OfflineModel.Instance.pub_Name == Properties.Resources.CYLATIX_Reader || OfflineModel.Instance.Scholar)
                        {
                            // Only a finished download is reset; the list row also gets its
                            // download button enabled with the Download label.
                            if (tv.DataContext.GetType().GetProperty("download_status").GetValue(tv.DataContext, null).ToString() == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                            {
                                tv.downloadImg.Visibility = Visibility.Visible;
                                tv.pauseImg.Visibility = Visibility.Hidden;
                                tv.ResumeImg.Visibility = Visibility.Hidden;
                                tv.download.IsEnabled = true;
                                tv.download.Content = Properties.Resources.Download;
                                tv.thumbLogo.Opacity = 1;
                                // Here, unlike the thumbnail branch, the file delete is not inside
                                // try/catch, so an exception leaves the loop.
                                bookPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                                DeleteFile.Instance.deleteFile(bookPath);
                                book.download_percent = 0.0;
                                book.download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
                                book.image_opacity = 1.0;
                                // Rebinds the row to the same book so its bindings pick up the
                                // reset fields.
                                tv.DataContext = null;
                                tv.DataContext = book;
                                DBQueryManager.Instance.updateBookDownloadStatus(book.dams_id, book.site_id.ToString(), book.user_id, BookDownloadStatus.READY_TO_DOWNLOAD.Value, "0", 0);
                                tv.thumbLogo.Opacity = 1;
                            }
                        }
                        else
                        {
                            // Full removal from disk, tablet table and media, then the row leaves
                            // InnerListView.
                            bookPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + book.site_id.ToString() + Path.DirectorySeparatorChar + book.user_id + Path.DirectorySeparatorChar + book.dams_id;
                            DeleteFile.Instance.deleteFile(bookPath);
                            DBQueryManager.Instance.removeBookFromTablet(book.dams_id, book.site_id.ToString(), book.user_id);
                            DBQueryManager.Instance.bsGetShef();
                            lvBookView.InnerListView.Items.Remove(tv);
                            DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                            // Restarts the enumeration of the list view's selection after the row
                            // was removed.
                            goto Del;
                        }
                        DBQueryManager.Instance.mediaDeleteAll(book.dams_id);
                    }
                    // Clears the list selection and rebuilds the list view.
                    lvBookView.InnerListView.SelectedItems.Clear();
                    BooksView("ListView");
                }
            }
            // Runs in both modes, even when the list view branch was skipped, so the shelf is
            // reloaded from the database.
            ListRefresh();
        }

        /// <summary>
        /// Reloads the books for the current shelf with the sort chosen in allBooks; the queries
        /// fill the view models and this method only picks which one runs.
        /// </summary>
        public void ListRefresh()
        {
            string sortByField = "b.title";
            // A null selection gives an empty sort key, which is passed as is to
            // BookshelfSortQuery.
            string sortKey = allBooks.SelectedValue == null ? "" : allBooks.SelectedValue.ToString();
            OfflineModel.Instance.sortKey = sortKey;
            // BookshelfSortQuery turns the sort key into the ORDER BY field handed to every query
            // below.
            sortByField = OfflineModel.Instance.BookshelfSortQuery(sortKey);
            // For the all-books and downloaded-books shelves, the publisher reader build loads
            // every book and other builds load only downloaded ones.
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value || (
               OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value))
            {
                if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value)
                {
                    DBQueryManager.Instance.bsGetAllBooks(sortByField);
                }
                else {
                    DBQueryManager.Instance.bsGetAllDownloadedBooks(sortByField);
                }
            }
            // This chain runs after the block above and picks a query by the header text; a Books
            // header matches none of its branches.
            if (OfflineModel.Instance.bookHeader == Properties.Resources.ReadingNow)
            {
                DBQueryManager.Instance.bsGetReadNowBooks(sortByField);
            }
            else if (OfflineModel.Instance.bookHeader == Properties.Resources.VideoBook)
            {
                DBQueryManager.Instance.bsGetVideoBooks(sortByField);
            }
            else if (OfflineModel.Instance.bookHeader == Properties.Resources.DownloadedBooks)
            {
                DBQueryManager.Instance.bsGetAllDownloadedBooks(sortByField);
            }
            else if (OfflineModel.Instance.bookHeader != Properties.Resources.Books)
            {
                // A header equal to the current account's publisher name loads that publisher's
                // books; any other header, or no account at all, loads the current shelf.
                if (BookShelfViewModel.Instance.curAccount.Count > 0)
                {
                    if (OfflineModel.Instance.bookHeader == BookShelfViewModel.Instance.curAccount[0].publishername)
                        DBQueryManager.Instance.bsGetPublisherBooks(BookShelfViewModel.Instance.curAccount[0], sortByField);
                    else
                        DBQueryManager.Instance.bsGetShelfBooks(sortByField);
                }
                else { DBQueryManager.Instance.bsGetShelfBooks(sortByField);
                }
                // The view is rebuilt only in this branch, with or without a current account.
                BooksView(OfflineModel.Instance.BookView);
            }
        }

        /// <summary>
        /// Each load creates a new ThumbnailDetailsCommand, subscribes thumbnailCmd_CompleteEvent
        /// and starts it.
        /// </summary>
        private void BookThumbPanel_Loaded(object sender, RoutedEventArgs e)
        {
            ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
            thumbnailCmd.CompleteEvent -= new Commands.AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
            thumbnailCmd.CompleteEvent += new Commands.AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
            thumbnailCmd.execute();

        }

        /// <summary>
        /// Handles completion of a thumbnail command by passing its dams_id and thumbFile to
        /// thumbCompleted.
        /// </summary>
        void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
        {
            // Invoke runs the call synchronously on the application's UI dispatcher, so
            // thumbCompleted works with controls on the thread that owns them and this handler
            // returns only after it ends.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                ThumbnailDetailsCommand thumbnailCmd = sender as ThumbnailDetailsCommand;
                thumbCompleted(thumbnailCmd.dams_id, thumbnailCmd.thumbFile);
            }));
            // Forces a garbage collection after each thumbnail is handled.
            GC.Collect();
        }

        /// <summary>
        /// Set once the two sort items are removed, so a later Loaded event does not remove two
        /// more.
        /// </summary>
        private bool valmeraSortItemsRemoved;

        /// <summary>
        /// Runs when the sort combo box loads: trims its items for the Valmera build and enables it
        /// only when the shelf has books.
        /// </summary>
        private void allBooks_Loaded(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera && !valmeraSortItemsRemoved)
            {
                valmeraSortItemsRemoved = true;
                // Index 6 goes before index 5 so both indexes still point at the original items;
                // removing 5 first would shift item 6 down to 5.
                allBooks.Items.RemoveAt(6);
                allBooks.Items.RemoveAt(5);
            }
            // An empty panel disables sorting and shows the empty-shelf text instead.
            if (BookThumbPanel.Items.Count > 0)
            {
                EmptyShelf.Visibility = Visibility.Hidden;
                allBooks.IsEnabled = true;
            }
            else
            {
                allBooks.IsEnabled = false;
                EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
                // The IPC reader adds an extra message on the downloaded-books shelf when there
                // are no accounts in AccountsNor.
                if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value 
                    && BookShelfViewModel.Instance.AccountsNor.Count <= 0)
                {
                    EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
                }
            }
        }

        /// <summary>
        /// Keeps the keyboard highlight in tempSelectionIndex while the drop-down is open and
        /// commits it only on Return or Space.
        /// </summary>
        private void allBooks_KeyDown(object sender, KeyEventArgs e)
        {
            if (allBooks.IsDropDownOpen == false && e.Key == Key.Down)
            {
                // Down on a closed drop-down opens it and starts from the current selection.
                tempSelectionIndex = allBooks.SelectedIndex;
                allBooks.IsDropDownOpen = true;
            }

            else if (allBooks.IsDropDownOpen == true)
            {
                if (e.Key == Key.Up)
                {
                    // Up stops at index 0.
                    if (tempSelectionIndex > 0)
                    {
                        tempSelectionIndex--;
                    }
                }
                if (e.Key == Key.Down)
                {
                    // Down stops at index 7, so the tracked index stays within 0 to 7.
                    if (tempSelectionIndex < 7)
                    {
                        tempSelectionIndex++;
                    }
                }
                // Return or Space copies the tracked index into SelectedIndex, which changes the
                // sort, and closes the drop-down.
                if (e.Key == Key.Return || e.Key == Key.Space)
                {
                    allBooks.SelectedIndex = tempSelectionIndex;
                    allBooks.IsDropDownOpen = false;
                }
                else { }
            }
        }

        /// <summary>
        /// On the Valmera build the option for a new shelf from a multi-selection is hidden when
        /// the context menu loads.
        /// </summary>
        private void contextMain_Loaded(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.Valmera)
            {
                newSelfforMultiSelect.Visibility = Visibility.Hidden;
            }

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Works out the book count for the current shelf, sets the pagination control's state,
        /// resets the page window to the first 20 books and queues a rebuild of the book panel; it
        /// returns the count as text.
        /// </summary>
        private string bookViewCount()
        {
            
            int countbook = 0;
            // For the IPC reader a count is taken first, but the all-books and downloaded-books
            // branch below overwrites it for those two shelves.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent) && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                    countbook = BooksViewModel.instance.AllBooksCount;
                else
                    countbook = DBQueryManager.Instance.BSGetDowloadedBooksCount();
            }
            // While a search is active, counts come from the view model's search results;
            // otherwise most shelves ask the database.
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value || (
                OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value))
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    countbook = BooksViewModel.instance.AllBooksCount;
                else
                    countbook = BooksViewModel.instance.AllBooksCount;
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
            {
                // Reading-now and video shelves use the search result counts only when
                // SearchContent is not empty.
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    countbook = BooksViewModel.Instance.ReadingNowCount;
                else
                    countbook = DBQueryManager.Instance.BSGetReadingNowCount();
            }

            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    countbook = BooksViewModel.Instance.VideoBookCount;
                else
                    countbook = DBQueryManager.Instance.BSGetVideoBookCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {
                string count = BookShelfViewModel.Instance.AddShelfColl.FirstOrDefault(x => x.AddShelfId == OfflineModel.Instance.currentShelfID)?.AddShelfBookCount;
                // The count is the text between parentheses in the shelf label. For example,
                // "Fiction (12)" splits into "Fiction ", "12" and "", and element 1 gives 12. A
                // shelf not in AddShelfColl leaves the count at 0.
                if (count != null)
                    countbook = Convert.ToInt32(count.Split('(', ')')[1]);
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
            {
               
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    countbook = BooksViewModel.instance.AllBooksCount;
                else
                    countbook = BooksViewModel.instance.AllBooksCount;
            }

            // The control state is based on AllBooksCount, not on countbook: 1 to 19 books fit one
            // page of 20, so the control shows but is disabled; 20 or more enables it.
            if (BooksViewModel.instance.AllBooksCount > 0 && (BooksViewModel.instance.AllBooksCount < 20))
            {
                paginationView.Visibility = Visibility.Visible;
                paginationView.IsEnabled = false;
            }
            else
            {
                paginationView.Visibility = Visibility.Visible;
                paginationView.IsEnabled = true;
            }
            // With no books at all the pagination control is collapsed, which overrides the
            // visible state set above.
            if (BooksViewModel.instance.AllBooksCount == 0)
            {
                paginationView.Visibility = Visibility.Collapsed;
            }
            // The count stored in OfflineModel is the shelf-specific countbook worked out above.
            OfflineModel.Instance.BooksCount = countbook;
            Console.WriteLine("Count The Books "+countbook.ToString());
            // For an eLibrary session with an institutional scholar account, the main window's
            // progress ring and loading text are turned off and the bookshelf view enabled.
            if(OfflineModel.Instance.Elibrary && (AccountType.INSTITUTIONAL.Value == AccountType.ScholarAccounttype(OfflineModel.Instance.ParsedToken))){
            ((Offline)Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
            ((Offline)Application.Current.MainWindow).BookshelfPreoaderText.Visibility = Visibility.Collapsed;
            ((Offline)Application.Current.MainWindow).bsView.IsEnabled = true;
            }


            GC.Collect();
            // Resets the visible window to books 0 to 20, the first page.
            OfflineModel.Instance.booksFrom = 0;
            OfflineModel.Instance.booksTo = 20;
            // BeginInvoke queues the panel rebuild and pagination load on the dispatcher, so they
            // run after this method has returned its count.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                BSShelvesBookPanelView.Instance.getBookPanelViews();
                BSShelvesBookPanelView.Instance.loadPaginationView(false);
            });

            
            return countbook.ToString();
        }
        /// <summary>
        /// Works out the item count for the current shelf and gives paginationView a fresh
        /// BSPaginationViewModel with that count; val is passed to updatePageView on every call
        /// after the first.
        /// </summary>
        internal void LoadPagination(bool val)
        {
            
            int count = 0;
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value || (
                    OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value))
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    count = BooksViewModel.instance.AllBooksCount;
                else
                    count = BooksViewModel.instance.AllBooksCount;
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    count = BooksViewModel.Instance.ReadingNowCount;
                else
                    count = DBQueryManager.Instance.BSGetReadingNowCount();
            }

            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    count = BooksViewModel.Instance.VideoBookCount;
                else
                    count = DBQueryManager.Instance.BSGetVideoBookCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {
                // A negative currentShelfID leaves the count at 0; otherwise the count is the
                // number between parentheses in the shelf's AddShelfBookCount label.
                if (OfflineModel.Instance.currentShelfID >= 0)
                {
                    string asc = BookShelfViewModel.Instance.AddShelfColl.FirstOrDefault(x => x.AddShelfId == OfflineModel.Instance.currentShelfID).AddShelfBookCount;
                    count = Convert.ToInt32(asc.Split('(', ')')[1]);
                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
            {
                // The publisher shelf uses the search count while searching, else the number
                // between parentheses in the current account's subscript, or 0 when there is no
                // account or subscript.
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                {
                    count = BooksViewModel.Instance.SearchBookCount;
                }
                else
                {
                    if (BookShelfViewModel.Instance.curAccount.Count > 0 && BookShelfViewModel.Instance.curAccount[0].subscript != null)
                        count = Convert.ToInt32(BookShelfViewModel.Instance.curAccount[0].subscript.Split('(', ')')[1]);
                }
            }
            // When the count differs from the current model's ItemCount, that model is sent back
            // to page 0.
            if (viewModel != null)
            {
                if (viewModel.ItemCount != count)
                {
                    viewModel.CurrentPageIndex = 0;
                }
            }
            // The static itemcount is set before the new model is built.
            BSPaginationViewModel.itemcount = count;
            // On the first call the model is only created and bound; on later calls it is replaced
            // as well and updatePageView(val) is called on it.
            if (viewModel == null)
            {
                viewModel = new BSPaginationViewModel();
                viewModel.ItemCount = count;
                paginationView.DataContext = viewModel;
                paginationView.Visibility = Visibility.Visible;
            }
            else
            {
                viewModel = new BSPaginationViewModel();
                viewModel.ItemCount = count;
                paginationView.DataContext = viewModel;
                paginationView.Visibility = Visibility.Visible;
                viewModel.updatePageView(val);
            }
        }
        /// <summary>
        /// Writes the main window's bsView to the console and shows a toast with the loading
        /// message followed by the books text.
        /// </summary>
        internal void BookshelfWaiting(string books)
        {
            Console.WriteLine(((Offline)Application.Current.MainWindow).bsView);
            Utils.Toast.Show("Loading Bookshelf Please Wait" +books.ToString());
        }
        #endregion
    }
}
