/*
 * Exposes the bookshelf's screen-reader texts from the app's string resources as instance
 * properties, so bindings can reach them through one shared Instance. Apart from that instance
 * nothing is cached, and each getter reads its resource again on every access.
 */
using WinOfflineReader.Properties;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The texts screen readers announce on the bookshelf (joined with titles and counts).
    /// </summary>
    public class AccessibilityViewModel
    {
        /// <summary>
        /// Null until Instance is first read; after that it holds the one object every caller
        /// shares.
        /// </summary>
        private static AccessibilityViewModel _instance = null;

        public static AccessibilityViewModel Instance
        {
            get
            {
                // The first read builds the object, and every later read returns that same one.
                if (_instance == null)
                {
                    _instance = new AccessibilityViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Each property passes straight through to the generated resource class, so its value is
        /// whatever that class resolves when it is read.
        /// </summary>
        public string BSA_BooksItemDownload { get { return Resources.BSA_BooksItemDownload; } }
        public string BSA_BooksItemPause { get { return Resources.BSA_BooksItemPause; } }
        public string BSA_BooksItemResume { get { return Resources.BSA_BooksItemResume; } }
        public string BSA_BooksItemRead { get { return Resources.BSA_BooksItemRead; } }
        public string BSA_BooksItemRetry { get { return Resources.BSA_BooksItemRetry; } }
        public string BSA_CommonUseArrowKey { get { return Resources.BSA_CommonUseArrowKey; } }
        public string BSA_CommonSelected { get { return Resources.BSA_CommonSelected; } }
        public string BSA_CommonOf { get { return Resources.BSA_CommonOf; } }
        public string BSA_CommonAvailable { get { return Resources.BSA_CommonAvailable; } }
        public string BSA_BooksViewHeaderThumb { get { return Resources.BSA_BooksViewHeaderThumb; } }
        public string BSA_BooksViewHeaderList { get { return Resources.BSA_BooksViewHeaderList; } }
        public string BSA_BooksViewSortBy { get { return Resources.BSA_BooksViewSortBy; } }
        public string BSA_BooksViewFilterBy { get { return Resources.BSA_BooksViewFilterBy; } }
        public string BSA_ShelvesCustomShelf { get { return Resources.BSA_ShelvesCustomShelf; } }
    }
}
