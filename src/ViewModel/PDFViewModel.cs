/*
 * Keeps one shared collection of PDF notes behind Instance, made on the first read. Callers work
 * on the collection itself, and its own change events are the only notice given.
 */
using System.Collections.ObjectModel;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The open PDF's notes.
    /// </summary>
    public class PDFViewModel
    {
        private static PDFViewModel _instance = null;

        public static PDFViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PDFViewModel();
                }
                return _instance;
            }
        }

        public ObservableCollection<PDFNoteModel> PdfNoteArrColl = new ObservableCollection<PDFNoteModel>();
    }
}
