using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// One book (DataContext: BSBookModel) of the list layout of the shelf.
    /// </summary>
    public partial class BSBookListItemView : UserControl
    {
        /// <summary>
        /// Set by the shelf's context menu around its call of downloadImg_MouseLeftButtonDown, so
        /// the book opens where the menu chose rather than at the last page read.
        /// </summary>
        public bool clickFromContextMenu = false;

        public BSBookListItemView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Downloads the book, retries it, or opens it when it is downloaded, with the same checks
        /// and steps as a tile of the thumbnail layout.
        /// </summary>
        public void downloadImg_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            opener.clickFromContextMenu = clickFromContextMenu;
            opener.downloadImg_MouseLeftButtonDown(sender, e);
            opener.clickFromContextMenu = false;
        }

        private void UserControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            downloadImg_MouseLeftButtonDown(sender, e);
        }

        /// <summary>
        /// The row's button reads Pause while the book downloads and Resume while it is paused;
        /// otherwise it downloads or opens the book.
        /// </summary>
        private void download_Click(object sender, RoutedEventArgs e)
        {
            BSBookModel md = this.DataContext as BSBookModel;
            if (md.download_status == BookDownloadStatus.DOWNLOADING.Value)
            {
                pauseImg_Click(sender, e);
            }
            else if (md.download_status == BookDownloadStatus.PAUSE.Value)
            {
                ResumeImg_Click(sender, e);
            }
            else
            {
                downloadImg_MouseLeftButtonDown(sender, e);
            }
        }

        private void pauseImg_Click(object sender, RoutedEventArgs e)
        {
            BSBookModel md = this.DataContext as BSBookModel;
            if (md.download_status == BookDownloadStatus.DOWNLOADING.Value)
            {
                BSBookModel obj = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == md.dams_id && x.site_id == md.site_id);
                if (obj != null)
                {
                    obj.download_status = BookDownloadStatus.PAUSE.Value;
                    obj.status = BookDownloadStatus.PAUSE.Value;
                    this.DataContext = null;
                    this.DataContext = obj;
                    status.Text = Properties.Resources.Pause;
                    statusicon.Fill = new SolidColorBrush(Colors.Yellow);
                    download.Content = Properties.Resources.Resume;
                    downloadImg.Visibility = Visibility.Hidden;
                    pauseImg.Visibility = Visibility.Hidden;
                    ResumeImg.Visibility = Visibility.Visible;
                    DownloadQueueManager.Instance.PauseDownload(obj);
                }
            }
        }

        private void ResumeImg_Click(object sender, RoutedEventArgs e)
        {
            BSBookModel md = this.DataContext as BSBookModel;
            BSBookModel obj = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == md.dams_id && x.site_id == md.site_id);
            if (obj != null)
            {
                status.Text = Properties.Resources.Downloading;
                download.Content = Properties.Resources.Pause;
                downloadImg.Visibility = Visibility.Hidden;
                pauseImg.Visibility = Visibility.Visible;
                ResumeImg.Visibility = Visibility.Hidden;
                obj.download_status = BookDownloadStatus.RESUME.Value;
                DownloadQueueManager.Instance.ResumeDownload(obj);
            }
        }
    }
}
