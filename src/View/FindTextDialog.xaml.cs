using System.Windows;
using pdftron.PDF;
using WinOfflineReader.Utils;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Finds the next occurrence of a text in the book of a PdfView; the viewer selects it, or
    /// the dialog says it was not found.
    /// </summary>
    public partial class FindTextDialog : Window
    {
        private readonly PdfView pdfView;

        public FindTextDialog(PdfView pdfView)
        {
            InitializeComponent();
            this.pdfView = pdfView;
        }

        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            pdfView.FindText(txtFind.Text, chkMatchCase.IsChecked == true, chkWholeWord.IsChecked == true, chkSearchUp.IsChecked == true, false);
        }

        /// <summary>
        /// The viewer's answer to a search started here.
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
