/*
 * Counts the books on the shelf being shown, and sizes the bookshelf's pagination control to
 * match. It also handles the buttons that open the sub-user login. Both counting methods pick the
 * count source from OfflineModel.ShelvesEvent. While a search is active they take the filtered
 * counts from BooksViewModel; otherwise they mostly query DBQueryManager. bookViewCount records
 * the count in OfflineModel, resets the visible range and queues the panel reload. LoadPagination
 * passes the count to the shared BSPaginationViewModel and reuses that view model on later calls.
 */
using Microsoft.Win32;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using WinOfflineReader.Analytics;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
namespace WinOfflineReader.View
{
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Works out the count for the current shelf event and decides whether pagination is shown
        /// and enabled. It publishes the count as OfflineModel.BooksCount and returns it as text
        /// such as "(12)". This is the same parenthesised form that shelf counts are parsed from
        /// elsewhere.
        /// </summary>
        private String bookViewCount()
        {
            int books = 0;
            // The IPCReader result is only provisional: when the event is also DOWNLOADEDBOOKS or
            // ALLBOOKS, the branch below assigns books again.
            if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent) && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                    books = BooksViewModel.instance.AllBooksCount;
                else
                    books = DBQueryManager.Instance.BSGetDowloadedBooksCount();
            }
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value || OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
            {
                // AllBooksCount is used both with and without search text.
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.instance.AllBooksCount;
                else
                    books = BooksViewModel.instance.AllBooksCount;
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
            {
                // With search text the filtered count comes from the view model; without it the
                // whole reading-now list is counted in the database.
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.Instance.ReadingNowCount;
                else
                    books = DBQueryManager.Instance.BSGetReadingNowCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.Instance.VideoBookCount;
                else
                    books = DBQueryManager.Instance.BSGetVideoBookCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {

                String bookcount = BookShelfViewModel.Instance.AddShelfColl.FirstOrDefault(x => x.AddShelfId == OfflineModel.Instance.currentShelfID)?.AddShelfBookCount;
                // The shelf count is stored as text such as "Fiction (12)". Splitting on the
                // parentheses gives ["Fiction ", "12", ""], so index 1 is 12. A shelf not in
                // AddShelfColl leaves the count at 0; otherwise its count must hold a parenthesised number.
                if (bookcount != null)
                    books = Convert.ToInt32(bookcount.Split(new char[] { '(', ')' })[1]);

            }


            // Pagination state follows AllBooksCount, not the per-shelf count computed above. For
            // example, 12 books gives a visible but disabled control, and 20 or more gives an
            // enabled one.
            if (BooksViewModel.instance.AllBooksCount > 0 && BooksViewModel.instance.AllBooksCount < 20)
            {
                paginationView.Visibility = Visibility.Visible;
                paginationView.IsEnabled = false;
            }
            else
            {
                paginationView.Visibility = Visibility.Visible;
                paginationView.IsEnabled = true;
            }


            // A zero count overrides the Visible set just above and hides the control.
            if (BooksViewModel.instance.AllBooksCount == 0)
            {
                paginationView.Visibility = Visibility.Hidden;
            }

            OfflineModel.Instance.BooksCount = books;

            Console.WriteLine("Count The Books " + books.ToString());
            // For e-library sessions, the token is parsed into a Scholar_Token_Parser to get the
            // account type. Only institutional accounts get the main window's progress ring and
            // preloader text hidden and the bookshelf view re-enabled here.
            if (OfflineModel.Instance.Elibrary == true && AccountType.INSTITUTIONAL.Value == AccountType.ScholarAccounttype(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token))))
            {
                ((Offline)System.Windows.Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                ((Offline)System.Windows.Application.Current.MainWindow).BookshelfPreoaderText.Visibility = Visibility.Hidden;
                ((Offline)System.Windows.Application.Current.MainWindow).bsView.IsEnabled= true;
            }

            GC.Collect();
            // The range is reset to the first 20 books before the reload is queued, so the panels
            // rebuild from the start of the list.
            OfflineModel.Instance.booksFrom = 0;
            OfflineModel.Instance.booksTo = 20;
            // BeginInvoke queues the panel rebuild on the UI dispatcher. It runs after this method
            // has returned and after BooksCount and the range are set.
            Dispatcher.BeginInvoke(
             new Action(delegate ()
             {
                 BSShelvesBookPanelView.Instance.getBookPanelViews();
                BSShelvesBookPanelView.Instance.loadPaginationView(false);

             }));
            return "(" + books.ToString() + ")";
        }
        /// <summary>
        /// Recomputes the count for the current event, including publisher books, which
        /// bookViewCount does not handle. It then pushes the count into the pagination view model;
        /// val is passed on to updatePageView.
        /// </summary>
        internal void LoadPagination(bool val)
        {
            int books = 0;
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value || OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.instance.AllBooksCount;
                else
                    books = BooksViewModel.instance.AllBooksCount;
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.READING_NOW.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.Instance.ReadingNowCount;
                else
                    books = DBQueryManager.Instance.BSGetReadingNowCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.VIDEOBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                    books = BooksViewModel.Instance.VideoBookCount;
                else
                    books = DBQueryManager.Instance.BSGetVideoBookCount();
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.GETSHELFBOOKS.Value)
            {
                // Shelf counts are read only when a shelf id of zero or more is selected. The
                // matching AddShelfColl entry's text, such as "Fiction (12)", yields 12.
                if (OfflineModel.Instance.currentShelfID >= 0)
                {
                    String bookcount = BookShelfViewModel.Instance.AddShelfColl.FirstOrDefault(x => x.AddShelfId == OfflineModel.Instance.currentShelfID).AddShelfBookCount;
                    books = Convert.ToInt32(bookcount.Split(new char[] { '(', ')' })[1]);

                }
            }
            else if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
            {
                if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
                {
                    books = BooksViewModel.Instance.SearchBookCount;
                }
                else
                {

                    // The first account's subscript is parsed the same way, so "All (40)" gives
                    // 40. It is read only when an account exists and has a subscript.
                    if (BookShelfViewModel.Instance.curAccount.Count > 0 && BookShelfViewModel.Instance.curAccount[0].subscript != null)
                        books = Convert.ToInt32(BookShelfViewModel.Instance.curAccount[0].subscript.Split(new char[] { '(', ')' })[1]);
                }

            }
            if (viewModel != null)
            {
                // A changed count sends the pager back to the first page. For example, page 3 of a
                // 60-book list becomes page 0 when a 5-book shelf is opened.
                if(viewModel.ItemCount != books)
                {
                   viewModel.CurrentPageIndex = 0;
                }
            }
            // The static itemcount is set before the instance is created or updated.
            BSPaginationViewModel.itemcount = books;
            {
                // The first call creates and binds the view model. Only later calls reach
                // updatePageView on the existing instance.
                if (viewModel == null)
                {
                    viewModel = new BSPaginationViewModel();
                    viewModel.ItemCount = books;
                    paginationView.DataContext = viewModel;
                    paginationView.Visibility = Visibility.Visible;
                }
                else
                {
                    viewModel.ItemCount = books;
                    paginationView.DataContext = viewModel;
                    paginationView.Visibility = Visibility.Visible;
                    viewModel.updatePageView(val);
              
                }
            }
        }

        /// <summary>
        /// Writes the main window's bookshelf view to the console and shows a waiting toast with
        /// the given text appended.
        /// </summary>
        internal void BookshelfWaiting(String books)
        {
            Console.WriteLine(((Offline)System.Windows.Application.Current.MainWindow).bsView);
            Toast.Show("Loading Bookshelf Please Wait" + books.ToString());

        }

        private void loginSubUser_MouseLeftButtonDownThumbView(object sender, MouseButtonEventArgs e)
        {
            // The sub-login flag is set before the main window opens its sub-user login screen,
            // which receives null sender and arguments.
            OfflineModel.Instance.IsSubLogin = true;

            ((Offline)System.Windows.Application.Current.MainWindow).SubUserLoginScreen(null, null);
        }

        private void subUserLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button click reuses the mouse handler, passing null for the mouse event
            // arguments.
            loginSubUser_MouseLeftButtonDownThumbView(sender, null);
        }

        private delegate void EmptyDelegate();
    }
}
