using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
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
        /// else to show). A missing file shows nothing.
        /// </summary>
        public void ShowMedia(string path, bool canClose)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return;
            }
            btnClose.Visibility = canClose ? Visibility.Visible : Visibility.Collapsed;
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
