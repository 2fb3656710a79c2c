namespace WinOfflineReader.Model
{
    /// <summary>
    /// An EPUB highlight or note (table ioffline_epub_highlight); type is "H" or "N".
    /// </summary>
    public class EpubHighlightModel
    {
        public int highlightId { get; set; }
        public string userid { get; set; }
        public string damsid { get; set; }
        public int siteid { get; set; }
        public string type { get; set; }
        public string highlightText { get; set; }
        public string highlightvalue { get; set; }
        public string highlight_color { get; set; }
        public string noteDescription { get; set; }
        /// <summary>
        /// Stored in the opf_id column by epubAddHighlight.
        /// </summary>
        public string pageNum { get; set; }
        public string opfid { get; set; }
        public long chapter_number { get; set; }
        public string flag { get; set; }
        public string privacy { get; set; }
        public string acthighlight { get; set; }
        public string createddate { get; set; }
        public int serverSaveHighlightId { get; set; }
        public int highlightWordCount { get; set; }
        public string selectionTitle { get; set; }
        public string annotationId { get; set; }
    }
}
