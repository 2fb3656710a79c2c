using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Commands;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Shows one media file of the book in a web page.
    /// </summary>
    public partial class ePubMediaView : UserControl
    {
        public ePubMediaView()
        {
            InitializeComponent();
            mediaBrowser.ObjectForScripting = new ScriptManager(this);
        }

        /// <summary>
        /// Shows the file at path; canClose offers the close button (a video book has nothing
        /// else to show). A missing file shows nothing. A page or picture of an advanced-contents
        /// book is kept encrypted with the device key, so a decrypted copy is shown.
        /// </summary>
        public void ShowMedia(string path, bool canClose)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            btnClose.Visibility = canClose ? Visibility.Visible : Visibility.Collapsed;
            if (EPUBModel.Instance.tocType == "adv" && DownloadBookCommand.EncryptedKinds.Contains(Path.GetExtension(path), StringComparer.OrdinalIgnoreCase) && path.IndexOf("\\assets\\css\\logo.png") < 0)
            {
                string plain = Path.Combine(RandomDirectory.createRandomDirectory(), Path.GetFileName(path));
                SymetricDEncrypt.DecryptFile(path, plain);
                path = plain;
            }
            mediaBrowser.Navigate(new Uri(path));
            Visibility = Visibility.Visible;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            mediaBrowser.Navigate("about:blank");
            Visibility = Visibility.Collapsed;
        }
    }
}
