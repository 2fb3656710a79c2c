/*
 * Picks one settings operation by comparing action with the PDFSettingsEvent values in turn, and
 * acts on the book that ReaderViewModel has open. Each UPDATE branch reads only its own field
 * (brightness, pdfView, coverView or pageview), so the caller sets that field and action before
 * calling execute. Completion is then raised at once, on the calling thread.
 */
using System.Collections.ObjectModel;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Reads and saves the PDF reader settings of the open book (action: a PDFSettingsEvent):
    /// GETSETTINGS fills settingsItems, ADDSETTINGS stores the first settings (the current view
    /// type, default brightness, no cover, single page), the UPDATE actions change one setting.
    /// </summary>
    class PDFSettingsCommand : AbstractCommand
    {
        public string action = "";
        public short brightness;
        public string pdfView;
        public string coverView;
        public string pageview;
        /// <summary>
        /// GETSETTINGS replaces this collection with a new one rather than filling it, so anything
        /// holding the earlier instance does not see the loaded settings.
        /// </summary>
        public ObservableCollection<PdfSettings> settingsItems = new ObservableCollection<PdfSettings>();

        public override void execute()
        {
            // The book's user_id, site_id and dams_id key every read and write below, so settings
            // are kept per user, site and book.
            BSBookModel book = ReaderViewModel.Instance.Book;
            if (action == PDFSettingsEvent.GETSETTINGS.Value)
            {
                settingsItems = DBQueryManager.Instance.pdfGetSettings(book.user_id, book.site_id, book.dams_id);
            }
            else if (action == PDFSettingsEvent.ADDSETTINGS.Value)
            {
                PdfSettings settings = new PdfSettings
                {
                    brightness = BrightnessLevel.DefaultBrigthtness.Value,
                    pdfView = OfflineModel.Instance.PDFViewType,
                    coverView = "Off",
                    pageView = PageType.SINGLE.Value
                };
                DBQueryManager.Instance.pdfAddSettings(book.user_id, book.site_id, book.dams_id, settings);
            }
            else if (action == PDFSettingsEvent.UPDATEBRIGHTNESS.Value)
            {
                DBQueryManager.Instance.pdfUpdateSetting(book.user_id, book.site_id, book.dams_id, "brightness", brightness);
            }
            else if (action == PDFSettingsEvent.UPDATEVIEW.Value)
            {
                DBQueryManager.Instance.pdfUpdateSetting(book.user_id, book.site_id, book.dams_id, "pdfview", pdfView);
            }
            else if (action == PDFSettingsEvent.UPDATECOVER.Value)
            {
                DBQueryManager.Instance.pdfUpdateSetting(book.user_id, book.site_id, book.dams_id, "coverview", coverView);
            }
            else if (action == PDFSettingsEvent.UPDATEPAGEVIEW.Value)
            {
                DBQueryManager.Instance.pdfUpdateSetting(book.user_id, book.site_id, book.dams_id, "pageview", pageview);
            }
            // Raised after every branch, and also when action matched none of them and nothing was
            // read or stored.
            notifyComplete(this, null);
        }
    }
}
