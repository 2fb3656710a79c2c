using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The panel right of the shelves list. It holds the one BSBookThumbView of the program and
    /// hands the calls of the toolbar, the shelves list and the commands on to it.
    /// </summary>
    public partial class BSShelvesBookPanelView : UserControl
    {
        private static BSShelvesBookPanelView _instance;

        /// <summary>
        /// The panel the main window created; a new one only if none exists yet.
        /// </summary>
        public static BSShelvesBookPanelView Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BSShelvesBookPanelView();
                }
                return _instance;
            }
        }

        public BSShelvesBookPanelView()
        {
            InitializeComponent();
            _instance = this;
        }

        /// <summary>
        /// "ThumbnailView", "ListView", "Settings", "OpenShelf", "SettingsVisibility", or any other
        /// value for the get-books screen.
        /// </summary>
        public void BooksViews(string value)
        {
            BsBooksView.BooksView(value);
        }

        public void loadPaginationView(bool val)
        {
            BsBooksView.LoadPagination(val);
        }

        public void getBookPanelViews()
        {
            BsBooksView.getBookshelfScreen();
        }

        public void getBooksViews()
        {
            BsBooksView.getbooks();
        }

        public void getBooksLoadingClose()
        {
            BsBooksView.loadingClosed();
        }

        public void SortRefresh()
        {
            BsBooksView.SortRefresh();
        }

        /// <summary>
        /// Called from the threads that fetch covers, so the shelf is updated on its own thread.
        /// </summary>
        public void updateThumb(string dams_id, string thumbFile)
        {
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                BsBooksView.thumbCompleted(dams_id, thumbFile);
            }));
        }
    }
}
