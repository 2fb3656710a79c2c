/*
 * Keeps one shared list of publishers, made on the first read of Instance. The list is a public
 * field that callers fill and clear directly, and changes are announced only through the
 * ObservableCollection's own events.
 */
using System.Collections.ObjectModel;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The publishers (tenants) the user can sign in to.
    /// </summary>
    public class GetBooksViewModel
    {
        private static GetBooksViewModel _instance = null;

        public static GetBooksViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GetBooksViewModel();
                }
                return _instance;
            }
        }

        public ObservableCollection<PublisherModel> PublisherList = new ObservableCollection<PublisherModel>();
    }
}
