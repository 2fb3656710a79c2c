using System.Collections.ObjectModel;
using System.ComponentModel;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The accounts and the custom shelves. PropertyChanged carries AccountTypeEvent.NORMAL when
    /// the personal accounts change (the publisher list is rebuilt) and "AddShelfColl" when the
    /// custom shelves change.
    /// </summary>
    public class BookShelfViewModel : INotifyPropertyChanged
    {
        private static BookShelfViewModel _instance = null;

        public static BookShelfViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BookShelfViewModel();
                }
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every signed-in account, by publisher name.
        /// </summary>
        public ObservableCollection<AccountModel> Accounts = new ObservableCollection<AccountModel>();

        /// <summary>
        /// The institutional accounts.
        /// </summary>
        public ObservableCollection<AccountModel> AccountsIns = new ObservableCollection<AccountModel>();

        private ObservableCollection<AccountModel> _accountsNor = new ObservableCollection<AccountModel>();

        /// <summary>
        /// The personal accounts.
        /// </summary>
        public ObservableCollection<AccountModel> AccountsNor
        {
            get { return _accountsNor; }
            set
            {
                _accountsNor = value;
                RaisePropertyChanged(AccountTypeEvent.NORMAL.Value);
            }
        }

        /// <summary>
        /// The accounts (the same collection as Accounts).
        /// </summary>
        public ObservableCollection<AccountModel> accountsArrColl
        {
            get { return Accounts; }
        }

        private ObservableCollection<AccountModel> _curAccount = new ObservableCollection<AccountModel>();

        /// <summary>
        /// The account whose shelf is open (its first item). Setting it keeps a copy of the list,
        /// so clearing CurrentAccount never empties the list it was taken from (Scholar sets it to
        /// Accounts).
        /// </summary>
        public ObservableCollection<AccountModel> curAccount
        {
            get { return _curAccount; }
            set { _curAccount = new ObservableCollection<AccountModel>(value); }
        }

        /// <summary>
        /// The same collection as curAccount.
        /// </summary>
        public ObservableCollection<AccountModel> CurrentAccount
        {
            get { return _curAccount; }
        }

        private ObservableCollection<AddShlefModel> _addShelfColl = new ObservableCollection<AddShlefModel>();

        /// <summary>
        /// The custom shelves with their book counts.
        /// </summary>
        public ObservableCollection<AddShlefModel> AddShelfColl
        {
            get { return _addShelfColl; }
            set
            {
                _addShelfColl = value;
                RaisePropertyChanged("AddShelfColl");
            }
        }

        /// <summary>
        /// Reloads the custom shelves.
        /// </summary>
        public void getShelf()
        {
            DBQueryManager.Instance.bsGetShef();
        }

        /// <summary>
        /// Puts a book on a custom shelf (nothing happens when it is there already).
        /// </summary>
        public void addBooks(string dams_id, string user_id, string site_id, AddShlefModel shelf)
        {
            DBQueryManager.Instance.bsAddBook(shelf, dams_id, site_id, user_id);
        }

        /// <summary>
        /// Takes a book off a custom shelf, then reloads the shelves and the shelf on show.
        /// </summary>
        public void deleteShelfBokk(string dams_id, string user_id, string site_id, AddShlefModel shelf)
        {
            DBQueryManager.Instance.bsRemoveShelfBook(shelf.AddShelfId, dams_id, site_id, user_id);
            getShelf();
            BooksViewModel.Instance.GetShelfBooks(ShelvesEvent.GETSHELFBOOKS.Value);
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
