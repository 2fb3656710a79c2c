/*
 * Keeps one shared bookmark list for the open EPUB, made on the first read of Instance, and raises
 * PropertyChanged when the list is replaced through BookmarkArrColl. Adding or removing single
 * bookmarks is reported by the ObservableCollection itself, not by this class. Callers can also
 * raise the event by hand through RaisePropertyChangedEvent.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The open EPUB's bookmarks, by chapter.
    /// </summary>
    public class BookmarkViewModel : INotifyPropertyChanged
    {
        private static BookmarkViewModel _instance = null;

        public static BookmarkViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BookmarkViewModel();
                }
                return _instance;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Bookmark> _bookmarkArrColl = new ObservableCollection<Bookmark>();

        public ObservableCollection<Bookmark> BookmarkArrColl
        {
            get { return _bookmarkArrColl; }
            set
            {
                _bookmarkArrColl = value;
                RaisePropertyChangedEvent("BookmarkArrColl");
            }
        }

        /// <summary>
        /// Tells the listeners that the bookmarks changed (name: a BookmarkEvent value).
        /// </summary>
        public void RaisePropertyChangedEvent(string name)
        {
            // Copying the handler first means a listener removed between the null check and the
            // call cannot leave the call with null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
