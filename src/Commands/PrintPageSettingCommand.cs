using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using pdftron.PDF;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Prints the page range PrintModel.startPage to endPage of the open PDF book on the printer
    /// the reader picks, then adds the pages to those this user printed of the book (setting
    /// printUserInfo, key "userId $ bookid"), from which the print allowance is counted.
    /// </summary>
    class PrintPageSettingCommand : PrintSettingCommand
    {
        public override void execute()
        {
            PrintModel print = PrintModel.Instance;
            PDFDoc book = view.GetPDFDoc();
            PDFDoc range = new PDFDoc();
            for (int page = print.startPage; page <= print.endPage; page++)
            {
                range.PagePushBack(book.GetPage(page));
            }
            if (!this.print(range))
            {
                return;
            }

            Dictionary<string, string> printed = JsonConvert.DeserializeObject<Dictionary<string, string>>(Settings.Default.printUserInfo) ?? new Dictionary<string, string>();
            List<int> pages = (print.userPrintedPageArray ?? new List<int>()).Union(print.userUpdatedPageArray).ToList();
            printed[print.userId + " $ " + print.bookid] = string.Join(",", pages);
            Settings.Default.printUserInfo = JsonConvert.SerializeObject(printed);
            Settings.Default.Save();
            notifyComplete(this, null);
        }
    }
}
