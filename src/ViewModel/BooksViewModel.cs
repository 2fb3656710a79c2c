using System.Collections.ObjectModel;
using System.ComponentModel;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The books of the shelf on show. Setting BookArrColl raises PropertyChanged, which redraws
    /// the shelf; the counts do not.
    /// </summary>
    public class BooksViewModel : INotifyPropertyChanged
    {
        private static BooksViewModel _instance = null;

        public static BooksViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BooksViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The same object as Instance (callers use both names).
        /// </summary>
        public static BooksViewModel instance
        {
            get { return Instance; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<BSBookModel> _bookArrColl = new ObservableCollection<BSBookModel>();

        /// <summary>
        /// The page of books the shelf shows.
        /// </summary>
        public ObservableCollection<BSBookModel> BookArrColl
        {
            get { return _bookArrColl; }
            set
            {
                _bookArrColl = value;
                BSPaginationViewModel.loadedPage = OfflineModel.Instance.booksFrom / BSPaginationViewModel.PageSize;
                RaisePropertyChanged("BookArrColl");
            }
        }

        /// <summary>
        /// All books of the last full load (the per-account counts are taken from it).
        /// </summary>
        public ObservableCollection<BSBookModel> AllBookList = new ObservableCollection<BSBookModel>();

        /// <summary>
        /// Every book of the last load before the access filter (OfflineModel.filterKey).
        /// </summary>
        public ObservableCollection<BSBookModel> FilterBookArrColl = new ObservableCollection<BSBookModel>();

        /// <summary>
        /// Every book of every account, searched by the tool bar; never replaced, only refilled.
        /// </summary>
        public ObservableCollection<BSBookModel> SearchBooksColl = new ObservableCollection<BSBookModel>();

        public int AllBooksCount;
        public int SearchBookCount;
        public int ReadingNowCount;
        public int VideoBookCount;

        /// <summary>
        /// Loads the shelf named by action (a ShelvesEvent value) into BookArrColl, sorted by the
        /// chosen sort key; account picks the publisher for PUBLISHERBOOKS. Runs before it returns.
        /// </summary>
        public void GetBooks(string action, AccountModel account)
        {
            BooksDetailsCommand command = new BooksDetailsCommand();
            command.action = action;
            command.obj = account;
            command.execute();
        }

        public void GetAllBooks()
        {
            GetBooks(ShelvesEvent.ALLBOOKS.Value, null);
        }

        public void GetDownloadedBooks(string action, AccountModel account)
        {
            GetBooks(action, account);
        }

        /// <summary>
        /// The books of the custom shelf OfflineModel.currentShelfID.
        /// </summary>
        public void GetShelfBooks(string action)
        {
            GetBooks(action, null);
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
