using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using pdftron.PDF;
using pdftron.PDF.OCG;
using PDFPrintClass;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.View;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Prints the page range PrintModel.startPage to endPage of the open PDF book on the printer
    /// the reader picks, then adds the pages to those this user printed of the book (setting
    /// printUserInfo, key "userId $ bookid"), from which the print allowance is counted.
    /// </summary>
    class PrintPageSettingCommand : AbstractCommand
    {
        private PDFViewControl view;
        private string filePath;

        /// <summary>
        /// Prints from the book shown in view; filePath is the decrypted copy, if one was made.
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
            PrintModel print = PrintModel.Instance;
            PDFDoc book = view.GetPDFDoc();
            PDFDoc range = new PDFDoc();
            for (int page = print.startPage; page <= print.endPage; page++)
            {
                range.PagePushBack(book.GetPage(page));
            }
            PageSettings pageSettings = dialog.PrinterSettings.DefaultPageSettings;
            new PDFPrint().Execute(new PdfView.PrinterArguments(range, dialog.PrinterSettings.PrinterName, filePath, pageSettings, new PrinterMode(), new Context()));

            Dictionary<string, string> printed = JsonConvert.DeserializeObject<Dictionary<string, string>>(Settings.Default.printUserInfo) ?? new Dictionary<string, string>();
            List<int> pages = (print.userPrintedPageArray ?? new List<int>()).Union(print.userUpdatedPageArray).ToList();
            printed[print.userId + " $ " + print.bookid] = string.Join(",", pages);
            Settings.Default.printUserInfo = JsonConvert.SerializeObject(printed);
            Settings.Default.Save();
            notifyComplete(this, null);
        }
    }
}
