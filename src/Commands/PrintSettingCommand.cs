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
        private PDFViewControl view;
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
            PrintDialog dialog = new PrintDialog();
            dialog.UseEXDialog = true;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            PageSettings pageSettings = dialog.PrinterSettings.DefaultPageSettings;
            PdfView.PrinterArguments arguments = new PdfView.PrinterArguments(view.GetPDFDoc(), dialog.PrinterSettings.PrinterName, filePath, pageSettings, new PrinterMode(), new Context());
            new PDFPrint().Execute(arguments);
            notifyComplete(this, null);
        }
    }
}
