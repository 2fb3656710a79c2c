using System.Windows;
using pdftron.PDF;
using WinOfflineReader.Utils;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The find dialog of a PdfView (PdfView.FindTextDialog), to which the viewer's answers to a
    /// text search are handed. Nothing opens one, so it holds only that answer.
    /// </summary>
    public class FindTextDialog : Window
    {
        /// <summary>
        /// Says when the text searched for was not found.
        /// </summary>
        public void TextSearchFinished(PDFViewWPF viewer, bool found, PDFViewWPF.Selection selection)
        {
            if (!found)
            {
                Toast.Show(Properties.Resources.Pdf_TextNotFound);
            }
        }
    }
}
