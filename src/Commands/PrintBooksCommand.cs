using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Stores the print allowance of a PDF when it opens or finishes downloading: from the
    /// publisher's site (execute), or from the book's pre-entitlement (getOfflinePrintmodel).
    /// Whether printing is allowed is stored for the book with its rule
    /// (DBQueryManager.pdfUpdatePrintEnabled), where the PDF reader looks before it enables its
    /// print button; the reader puts its open book's stored rule into PrintModel when it prints
    /// (loadPrintmodel), so a rule fetched for another book never applies to it.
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
        /// Posts userId and bookId (APIsPrintParaName) and stores the answer's Data
        /// (pageRangeType, pageRange, watermarkImagePosition). Complete or Error is raised on the UI
        /// thread.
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
                    if ((string)answer["S"] == "1")
                    {
                        JToken data = answer["Data"];
                        DBQueryManager.Instance.pdfUpdatePrintEnabled(userId, bookId, true, false, ((string)data["pageRangeType"] ?? "").ToUpper(), (string)data["pageRange"], (string)data["watermarkImagePosition"]);
                    }
                    else
                    {
                        DBQueryManager.Instance.pdfUpdatePrintEnabled(userId, bookId, false, false, null, null, null);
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
        /// Stores the print allowance and the copy limit of the pre-entitlement read in this run
        /// when it is this book's; otherwise the book keeps what is stored (with nothing stored, no
        /// page-range rule and no print right).
        /// </summary>
        public void getOfflinePrintmodel(string dams_id)
        {
            if (EntitlementModel.Instance.BookID.ToString() == dams_id)
            {
                DBQueryManager.Instance.pdfUpdatePrintEnabled(userId, dams_id, EntitlementModel.Instance.printStatus, true, EntitlementModel.Instance.printType, EntitlementModel.Instance.printValue, null);
                DBQueryManager.Instance.UpdateCopyLimit(userId, dams_id, EntitlementModel.Instance.copyLength);
            }
            notifyComplete(this, null);
        }

        /// <summary>
        /// Puts the print rule stored for the user's book into PrintModel ("" when none is
        /// stored); the PDF reader takes its open book's rule so when it prints.
        /// </summary>
        public static void loadPrintmodel(string userId, string dams_id)
        {
            DataTable stored = DBQueryManager.Instance.pdfPrintEnabled(userId, dams_id);
            PrintModel.Instance.userId = userId;
            PrintModel.Instance.bookid = dams_id;
            PrintModel.Instance.pageRangeType = stored.Rows.Count > 0 ? stored.Rows[0]["printRangeType"].ToString() : "";
            PrintModel.Instance.pageRange = stored.Rows.Count > 0 ? stored.Rows[0]["printRange"].ToString() : "";
            PrintModel.Instance.watermarkImagePosition = stored.Rows.Count > 0 ? stored.Rows[0]["printWatermark"].ToString() : "";
        }
    }
}
