using System.Collections.ObjectModel;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Loads what the reader of a PDF book shows besides the pages: the notes (into
    /// PDFViewModel.PdfNoteArrColl) and the bookmarks (into PdfBookmarkArrColl).
    /// </summary>
    class ReadInitCommand : AbstractCommand
    {
        /// <summary>
        /// The bookmarks of the open PDF book, in page order.
        /// </summary>
        public static ObservableCollection<Bookmark> PdfBookmarkArrColl { get; } = new ObservableCollection<Bookmark>();

        public override void execute()
        {
            new PDFNoteCommand().execute();
            getPDFBookMarks();
            notifyComplete(this, null);
        }

        public void getPDFBookMarks()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            PdfBookmarkArrColl.Clear();
            foreach (Bookmark bookmark in DBQueryManager.Instance.pdfGetBookmarks(book.user_id, book.site_id, book.dams_id))
            {
                PdfBookmarkArrColl.Add(bookmark);
            }
        }
    }
}
