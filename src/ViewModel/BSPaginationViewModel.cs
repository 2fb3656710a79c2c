using System;
using System.ComponentModel;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The pages of the shelf (20 books each) for the pagination control. Choosing a page sets
    /// the window of books the shelf queries load (OfflineModel.booksFrom, booksTo).
    /// </summary>
    public class BSPaginationViewModel : INotifyPropertyChanged
    {
        public const int PageSize = 20;

        /// <summary>
        /// The number of books of the shelf on show, set before a model is made.
        /// </summary>
        public static int itemcount;

        /// <summary>
        /// The page of the books last handed to the shelf, or last chosen; a new model starts on it.
        /// </summary>
        public static int loadedPage;

        public event PropertyChangedEventHandler PropertyChanged;

        public BSPaginationViewModel()
        {
            CurrentPageIndex = loadedPage;
        }

        private int _itemCount;
        private int _currentPageIndex;

        public int ItemCount
        {
            get { return _itemCount; }
            set
            {
                _itemCount = value;
                RaisePropertyChanged("ItemCount");
                RaisePropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// At least one page, also for an empty shelf.
        /// </summary>
        public int PageCount
        {
            get { return Math.Max(1, (ItemCount + PageSize - 1) / PageSize); }
        }

        /// <summary>
        /// The page on show, from 0.
        /// </summary>
        public int CurrentPageIndex
        {
            get { return _currentPageIndex; }
            set
            {
                _currentPageIndex = value;
                loadedPage = value;
                OfflineModel.Instance.booksFrom = value * PageSize;
                OfflineModel.Instance.booksTo = OfflineModel.Instance.booksFrom + PageSize;
                RaisePropertyChanged("CurrentPageIndex");
            }
        }

        /// <summary>
        /// Refreshes the pages after the count changed: back to the first page when toFirstPage,
        /// else onto the last page when the current one no longer exists.
        /// </summary>
        public void updatePageView(bool toFirstPage)
        {
            if (toFirstPage || CurrentPageIndex >= PageCount)
            {
                CurrentPageIndex = toFirstPage ? 0 : PageCount - 1;
            }
            RaisePropertyChanged("PageCount");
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
