using System;
using pdftron.SDF;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Pdf
{
    /// <summary>
    /// The handler of PDF "Standard" security, registered by PdfView before a book is opened. When
    /// the engine opens an encrypted book it asks this handler for the password, which is the
    /// book's own key (BSBookModel.decryption_key); a book without a key is refused.
    /// </summary>
    public class PDFViewWPFSecurityHandler : SecurityHandler
    {
        /// <summary>
        /// The reader view that opens the book; a refusal is reported on its thread.
        /// </summary>
        public static PdfView MainWindow;

        public static SecurityHandler Create()
        {
            return new PDFViewWPFSecurityHandler();
        }

        public override bool GetAuthorizationData(Permission p)
        {
            string key = ReaderViewModel.Instance.Book.decryption_key;
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            InitPassword(key);
            return true;
        }

        public override void AuthorizeFailed()
        {
            MainWindow.Dispatcher.BeginInvoke(new Action(() => Toast.Show(Properties.Resources.Book_Error)));
        }
    }
}
