using pdftron.PDF;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// One hit of the search in a PDF book: its page, the outline chapter it falls in, its
    /// highlight for the viewer and the text around it.
    /// </summary>
    public class PDFSearchModel
    {
        public long PageNo { get; set; }
        public long ChapterNo { get; set; }
        public Highlights highlights { get; set; }
        public string resultText { get; set; }
    }
}
