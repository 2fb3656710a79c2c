using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Bookmarks of the open PDF book, by page (page_no). AddBookmark bookmarks the page;
    /// DeleteBookmark removes a bookmark that is only on this device, EditBookmark marks one that
    /// is on the server as deleted (see DBQueryManager.pdfDeleteBookmark).
    /// </summary>
    class PDFBookmarkCommand : AbstractCommand
    {
        public string action = "";
        public int page_no;

        public override void execute()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            if (action == PDFBookmarkEvent.AddBookmark.Value)
            {
                DBQueryManager.Instance.pdfAddBookmark(book.user_id, book.site_id, book.dams_id, page_no);
            }
            else if (action == PDFBookmarkEvent.EditBookmark.Value || action == PDFBookmarkEvent.DeleteBookmark.Value)
            {
                DBQueryManager.Instance.pdfDeleteBookmark(book.user_id, book.site_id, book.dams_id, page_no);
            }
            notifyComplete(this, null);
        }

        /// <summary>
        /// Whether page_no is bookmarked.
        /// </summary>
        public bool getBookmark()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            return DBQueryManager.Instance.pdfBookmarkExists(book.user_id, book.site_id, book.dams_id, page_no);
        }

        /// <summary>
        /// Whether the bookmark of page_no is on the server.
        /// </summary>
        public bool checkServerdetails()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            return DBQueryManager.Instance.pdfBookmarkOnServer(book.user_id, book.site_id, book.dams_id, page_no);
        }
    }
}
