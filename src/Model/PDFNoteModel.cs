/*
 * Holds one PDF note as plain properties: coordinates as text, a second Page2_ set beside the
 * first, and annot, a live pdftron annotation object.
 */
using System.Windows;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// A PDF note (table ioffline_pdf_notes). Coordinates are kept as the text they are stored as.
    /// </summary>
    public class PDFNoteModel
    {
        public string note_id { get; set; }
        public string user_id { get; set; }
        public string site_id { get; set; }
        public string dams_id { get; set; }
        /// <summary>
        /// PageNo is a long, yet PdfAnnotationSync.Save casts it to int for the page number it
        /// sends.
        /// </summary>
        public long PageNo { get; set; }
        public long NextPageNo { get; set; }
        public string Date { get; set; }
        public string selectedtext { get; set; }
        public string note_description { get; set; }
        public string note_color { get; set; }
        public string underline { get; set; }
        public string x1 { get; set; }
        public string x2 { get; set; }
        public string y1 { get; set; }
        public string y2 { get; set; }
        public string Page2_X1 { get; set; }
        public string Page2_x2 { get; set; }
        public string Page2_y1 { get; set; }
        public string Page2_y2 { get; set; }
        /// <summary>
        /// ToHighlight copies this string unchanged into the highlight its XFDF is built from.
        /// </summary>
        public string XFDFCoordinates { get; set; }
        public string Origin { get; set; }
        public string flag { get; set; }
        public string deleteflag { get; set; }
        /// <summary>
        /// Zero means the note was never sent: Save then posts rather than puts, and Delete skips
        /// the service.
        /// </summary>
        public int servernoteid { get; set; }
        public string servernotetitle { get; set; }
        public string servernoteDescription { get; set; }
        public Visibility privacy { get; set; }
        public pdftron.PDF.Annot annot { get; set; }
    }
}
