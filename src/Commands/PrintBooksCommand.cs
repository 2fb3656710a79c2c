using System;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Fills PrintModel with the print allowance of a PDF before it opens: from the publisher's
    /// site (execute), or from the book's pre-entitlement (getOfflinePrintmodel). Whether printing
    /// is allowed is also stored for the book (DBQueryManager.pdfUpdatePrintEnabled), where the PDF
    /// reader looks before it enables its print button.
    /// </summary>
    class PrintBooksCommand : AbstractCommand
    {
        /// <summary>
        /// The print settings call under the site's webcall/ path.
        /// </summary>
        private const string PrintSettingsCall = "getprintsettings";

        public string bookId;
        public string site_url;
        public string userId;

        /// <summary>
        /// Posts userId and bookId (APIsPrintParaName) and keeps the answer's Data
        /// (pageRangeType, pageRange, watermarkImagePosition) in PrintModel. Complete or Error is
        /// raised on the UI thread.
        /// </summary>
        public override void execute()
        {
            string url = site_url + APIsConstants.APIsWebcall + PrintSettingsCall;
            Task.Run(() =>
            {
                string error = null;
                try
                {
                    JObject answer = JObject.Parse(RESTService.Instance.Post(url, APIsConstants.APIsPrintParaName, new string[] { userId, bookId }) ?? "");
                    DBQueryManager.Instance.pdfUpdatePrintEnabled(userId, bookId, (string)answer["S"] == "1", false);
                    if ((string)answer["S"] == "1")
                    {
                        JToken data = answer["Data"];
                        PrintModel.Instance.userId = userId;
                        PrintModel.Instance.bookid = bookId;
                        PrintModel.Instance.pageRangeType = ((string)data["pageRangeType"] ?? "").ToUpper();
                        PrintModel.Instance.pageRange = (string)data["pageRange"];
                        PrintModel.Instance.watermarkImagePosition = (string)data["watermarkImagePosition"];
                    }
                    else
                    {
                        error = (string)answer["E"] ?? "";
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (error == null)
                        notifyComplete(this, null);
                    else
                        notifyError(error);
                }));
            });
        }

        /// <summary>
        /// Takes the allowance from the pre-entitlement read for this book; without one the
        /// book gets no page-range rule.
        /// </summary>
        public void getOfflinePrintmodel(string dams_id)
        {
            PrintModel.Instance.userId = userId;
            PrintModel.Instance.bookid = dams_id;
            bool allowed = EntitlementModel.Instance.printStatus && EntitlementModel.Instance.BookID.ToString() == dams_id;
            DBQueryManager.Instance.pdfUpdatePrintEnabled(userId, dams_id, allowed, true);
            if (allowed)
            {
                PrintModel.Instance.pageRangeType = EntitlementModel.Instance.printType;
                PrintModel.Instance.pageRange = EntitlementModel.Instance.printValue;
            }
            else
            {
                PrintModel.Instance.pageRangeType = "";
                PrintModel.Instance.pageRange = "";
            }
            notifyComplete(this, null);
        }
    }
}
