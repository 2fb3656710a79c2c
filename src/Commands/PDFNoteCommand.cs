using System.Collections.ObjectModel;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Pdf;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Notes of the open PDF book. execute() loads them into PDFViewModel.PdfNoteArrColl; the
    /// other members store, change or delete the note noteid and send the change to the
    /// annotation service (PdfAnnotationSync).
    /// </summary>
    class PDFNoteCommand : AbstractCommand
    {
        public long noteid;

        public override void execute()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            ObservableCollection<PDFNoteModel> notes = DBQueryManager.Instance.pdfGetAnnotations("N", book.user_id, book.site_id, book.dams_id);
            PDFViewModel.Instance.PdfNoteArrColl.Clear();
            foreach (PDFNoteModel note in notes)
            {
                PDFViewModel.Instance.PdfNoteArrColl.Add(note);
            }
            notifyComplete(this, null);
        }

        /// <summary>
        /// Stores a new note (note_description its text, note_color its colour) and returns its id.
        /// </summary>
        public long addNote(PDFNoteModel item, double pageWidth)
        {
            noteid = DBQueryManager.Instance.pdfAddAnnotation("N", item, pageWidth);
            PdfAnnotationSync.Save(noteid, "note");
            return noteid;
        }

        public void updateNote(string text, string color)
        {
            DBQueryManager.Instance.pdfUpdateAnnotation(noteid, "N", text, color);
            PdfAnnotationSync.Save(noteid, "note");
        }

        /// <summary>
        /// Turns the note into a highlight of this colour; it keeps its id and loses its text.
        /// </summary>
        public void toHighlight(string color)
        {
            DBQueryManager.Instance.pdfUpdateAnnotation(noteid, "H", "", color);
            PdfAnnotationSync.Save(noteid, "highlight");
        }

        public void deleteNote()
        {
            PDFNoteModel row = getNote();
            DBQueryManager.Instance.pdfDeleteAnnotation(noteid);
            PdfAnnotationSync.Delete(noteid, row.servernoteid);
        }

        /// <summary>
        /// The stored row of the note: its page, quads, text and colour.
        /// </summary>
        public PDFNoteModel getNote()
        {
            return DBQueryManager.Instance.pdfGetAnnotation(noteid);
        }
    }
}
