using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Managers
{
    /// <summary>
    /// The bookshelf's download queue. One book downloads at a time through DownloadManager; the
    /// others wait in the order they were added. Queued, progress, completed and failed states go
    /// back to the shelf (BSBookThumbView) on the UI thread.
    /// </summary>
    class DownloadQueueManager
    {
        private static DownloadQueueManager _instance = null;

        public static DownloadQueueManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DownloadQueueManager();
                }
                return _instance;
            }
        }

        private readonly DownloadManager downloadManager = new DownloadManager();
        private readonly List<BSBookModel> queue = new List<BSBookModel>();
        private BSBookModel current = null;

        private DownloadQueueManager()
        {
            downloadManager.downloadProgressingEvent += downloadProgressing;
            downloadManager.downloadCompletelyEvent += downloadCompletely;
            downloadManager.downloadFailedEvent += downloadFailed;
        }

        /// <summary>
        /// Starts the book's download, or queues it behind the one running.
        /// </summary>
        public void add(BSBookModel book)
        {
            if (SameBook(current, book) || queue.Any(x => SameBook(x, book)))
            {
                return;
            }
            if (current == null)
            {
                Start(book);
            }
            else
            {
                queue.Add(book);
                book.download_status = BookDownloadStatus.QUEUED.Value;
                BSShelvesBookPanelView.Instance.BsBooksView.DownloadQueueUpdates(OfflineModel.Instance.BookView, book.dams_id);
            }
        }

        /// <summary>
        /// Stops the book's download, keeping what has arrived, and starts the next queued book.
        /// </summary>
        public void PauseDownload(BSBookModel book)
        {
            queue.RemoveAll(x => SameBook(x, book));
            if (SameBook(current, book))
            {
                StopCurrent();
                StartNext();
            }
        }

        /// <summary>
        /// Downloads a paused book again from where it stopped.
        /// </summary>
        public void ResumeDownload(BSBookModel book)
        {
            add(book);
        }

        /// <summary>
        /// At exit: stops the running download (the next start shows it paused) and drops the queue.
        /// </summary>
        public void Close()
        {
            queue.Clear();
            if (current != null)
            {
                StopCurrent();
            }
        }

        private void Start(BSBookModel book)
        {
            current = book;
            downloadManager.addToQueue(book);
        }

        private void StartNext()
        {
            if (current == null && queue.Count > 0)
            {
                BSBookModel next = queue[0];
                queue.RemoveAt(0);
                Start(next);
            }
        }

        private void StopCurrent()
        {
            DownloadBookCommand.Pause(current.dams_id, current.site_id, current.user_id);
            DBQueryManager.Instance.updateBookDownloadStatus(current.dams_id, current.site_id.ToString(), current.user_id, BookDownloadStatus.PAUSE.Value, "0", 0);
            current = null;
        }

        private static bool SameBook(BSBookModel a, BSBookModel b)
        {
            return a != null && b != null && a.dams_id == b.dams_id && a.site_id == b.site_id;
        }

        /// <summary>
        /// The shelf's own entry for the book, which its views redraw from.
        /// </summary>
        private static BSBookModel ShelfBook(BSBookModel data)
        {
            return BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == data.dams_id && x.site_id == data.site_id);
        }

        // DownloadManager reports from the download's worker thread: the handlers move to the UI
        // thread, where the queue and the shelf are changed.

        private void downloadProgressing(int prg, BSBookModel modal)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // A paused download's last report comes after the pause: it is left out.
                if (!SameBook(current, modal))
                {
                    return;
                }
                BSBookModel book = ShelfBook(modal);
                if (book != null)
                {
                    book.download_status = BookDownloadStatus.DOWNLOADING.Value;
                    book.download_percent = prg;
                    book.decryption_key = modal.decryption_key;
                    BSShelvesBookPanelView.Instance.BsBooksView.DownloadingUpdates(OfflineModel.Instance.BookView, prg, book.dams_id);
                }
            }));
        }

        private void downloadCompletely(BSBookModel sender)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BSBookModel book = ShelfBook(sender);
                if (book != null)
                {
                    book.download_status = BookDownloadStatus.DOWNLOAD_COMPLETE.Value;
                    book.download_percent = 100;
                    book.download_date = sender.download_date;
                    book.image_opacity = 1;
                    BSShelvesBookPanelView.Instance.BsBooksView.DownloadedUpdates(OfflineModel.Instance.BookView, book.dams_id);
                }
                if (SameBook(current, sender))
                {
                    current = null;
                }
                StartNext();
            }));
        }

        private void downloadFailed(BSBookModel Data)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                BSBookModel book = ShelfBook(Data);
                if (book != null)
                {
                    book.download_status = BookDownloadStatus.RETRY.Value;
                    book.download_percent = 0;
                    BSShelvesBookPanelView.Instance.BsBooksView.DownloadFailed(OfflineModel.Instance.BookView, book.dams_id);
                }
                if (SameBook(current, Data))
                {
                    current = null;
                }
                StartNext();
            }));
        }
    }
}
