using System;
using System.Collections.ObjectModel;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Pdf;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Highlights of the open PDF book. execute() loads them into HighlightArrColl; the other
    /// members store, change or delete the highlight highlightid and send the change to the
    /// annotation service (PdfAnnotationSync).
    /// </summary>
    class PDFHighlightCommand : AbstractCommand
    {
        public long highlightid;
        public ObservableCollection<PDFNoteModel> HighlightArrColl = new ObservableCollection<PDFNoteModel>();

        public override void execute()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            HighlightArrColl = DBQueryManager.Instance.pdfGetAnnotations("H", book.user_id, book.site_id, book.dams_id);
            notifyComplete(this, null);
        }

        /// <summary>
        /// Stores a new highlight (note_color holds its colour) and returns its id.
        /// </summary>
        public long addHighlight(PDFNoteModel item, double pageWidth)
        {
            highlightid = DBQueryManager.Instance.pdfAddAnnotation("H", item, pageWidth);
            PdfAnnotationSync.Save(highlightid, "highlight");
            return highlightid;
        }

        public void updateHighlightColor(string color)
        {
            PDFNoteModel row = getHighlightRecord();
            DBQueryManager.Instance.pdfUpdateAnnotation(highlightid, "H", row.note_description, color);
            PdfAnnotationSync.Save(highlightid, "highlight");
        }

        /// <summary>
        /// Turns the highlight into a note with this text and colour; it keeps its id.
        /// </summary>
        public void toNote(string text, string color)
        {
            DBQueryManager.Instance.pdfUpdateAnnotation(highlightid, "N", text, color);
            PdfAnnotationSync.Save(highlightid, "note");
        }

        public void deleteHighlight()
        {
            PDFNoteModel row = getHighlightRecord();
            DBQueryManager.Instance.pdfDeleteAnnotation(highlightid);
            PdfAnnotationSync.Delete(highlightid, row.servernoteid);
        }

        /// <summary>
        /// The stored row of the highlight: its page, quads and colour.
        /// </summary>
        public PDFNoteModel getHighlightRecord()
        {
            return DBQueryManager.Instance.pdfGetAnnotation(highlightid);
        }

        public string getHighlightColor()
        {
            return getHighlightRecord().note_color;
        }

        /// <summary>
        /// The highlight with the id annotid, with its coordinates as stored.
        /// </summary>
        public PDFHighlight getHighlight(string annotid)
        {
            return PdfAnnotationSync.ToHighlight(DBQueryManager.Instance.pdfGetAnnotation(Convert.ToInt64(annotid)));
        }
    }
}
