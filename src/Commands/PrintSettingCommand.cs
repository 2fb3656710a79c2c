using System.Drawing.Printing;
using System.Windows.Forms;
using pdftron.PDF;
using pdftron.PDF.OCG;
using PDFPrintClass;
using WinOfflineReader.View;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Prints the whole open PDF book on the printer the reader picks; used when the publisher
    /// sets no page allowance.
    /// </summary>
    class PrintSettingCommand : AbstractCommand
    {
        protected PDFViewControl view;
        private string filePath;

        /// <summary>
        /// Prints the book shown in view; filePath is the decrypted copy, if one was made.
        /// </summary>
        public void execute(PDFViewControl view, string filePath)
        {
            this.view = view;
            this.filePath = filePath;
            execute();
        }

        public override void execute()
        {
            if (print(view.GetPDFDoc()))
            {
                notifyComplete(this, null);
            }
        }

        /// <summary>
        /// Asks for a printer and prints doc on it; false when the reader cancels.
        /// </summary>
        protected bool print(PDFDoc doc)
        {
            PrintDialog dialog = new PrintDialog();
            dialog.UseEXDialog = true;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            PageSettings pageSettings = dialog.PrinterSettings.DefaultPageSettings;
            new PDFPrint().Execute(new PdfView.PrinterArguments(doc, dialog.PrinterSettings.PrinterName, filePath, pageSettings, new PrinterMode(), new Context()));
            return true;
        }
    }
}
