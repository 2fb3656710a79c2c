/*
 * Holds one EPUB bookmark as plain settable properties, with the local id and title beside the
 * server's own id and title, and no logic of its own.
 */
using System.Windows;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// An EPUB bookmark (table ioffline_epub_bookmark). The PDF reader's bookmarks are pdftron's.
    /// </summary>
    public class Bookmark
    {
        public int bookmarkid { get; set; }
        public string userid { get; set; }
        public string damsid { get; set; }
        public int site_id { get; set; }
        public int chapter_number { get; set; }
        public string bookmarktitle { get; set; }
        public string opf_id { get; set; }
        public string page_no { get; set; }
        public string flag { get; set; }
        public string deleteflag { get; set; }
        public string act_bkmark { get; set; }
        /// <summary>
        /// Epoch seconds.
        /// </summary>
        public long createddate { get; set; }
        /// <summary>
        /// Epoch seconds.
        /// </summary>
        public long modifieddate { get; set; }
        /// <summary>
        /// displayDate is text set on its own; nothing here computes it from createddate or
        /// modifieddate.
        /// </summary>
        public string displayDate { get; set; }
        public int serverbookmarkid { get; set; }
        public string serverbookmarktitle { get; set; }
        public string dataStatus { get; set; }
        /// <summary>
        /// privacy is a WPF Visibility, not text or a flag, so it can bind straight to an element's
        /// Visibility.
        /// </summary>
        public Visibility privacy { get; set; }
    }
}
