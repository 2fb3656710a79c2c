namespace WinOfflineReader.Model
{
    /// <summary>
    /// The saved PDF reader settings of a book: brightness, scroll or swipe (ReaderViewType),
    /// cover "On"/"Off" and single or double page (PageType).
    /// </summary>
    public class PdfSettings
    {
        public double brightness { get; set; }
        public string pdfView { get; set; }
        public string coverView { get; set; }
        public string pageView { get; set; }
    }
}
