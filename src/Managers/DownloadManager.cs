/*
 * Runs one book download at a time and then finishes it. addToQueue replaces the queue with the
 * given book and goes straight to setToDownloading, which updates the database, sets the status to
 * CONNECTING and runs a DownloadBookCommand on a thread-pool thread. The command reports back
 * through handlers wired here: progress and failures are passed on through this class's events,
 * and errors are shown as toasts. On completion the files are copied from the temp folder into the
 * user's book folder under the Documents path and listeners are told. Insights are then sent where
 * the publisher settings call for them, and print settings are fetched for PDF books.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Model;
using WinOfflineReader.Enum;
using System.Linq;
using WinOfflineReader.Commands;
using System.IO;
using Microsoft.VisualBasic.FileIO;
using System.Threading;
using System.Threading.Tasks;
using WinOfflineReader.Utils;
using System.Data.SQLite;
using WinOfflineReader.Properties;

namespace WinOfflineReader.Managers
{
    class DownloadManager
    {

        /// <summary>
        /// Raised with the book's dams_id, site_id and download date once its files are in place.
        /// </summary>
        public event downloadCompletely downloadCompletelyEvent;
        public event downloadProgressing downloadProgressingEvent;
        /// <summary>
        /// Raised only after the book's local folder has been deleted.
        /// </summary>
        public event downloadFailed downloadFailedEvent;

        private SQLiteConnection dbconn;
		private SQLiteCommand command;
        /// <summary>
        /// Only addToQueue fills this list, and it clears the list first, so the list holds one
        /// book and downloadNext reads index 0.
        /// </summary>
        private List<BSBookModel> downloadQueue = new List<BSBookModel>();
		public bool downloadRunning = false;
		private int curIndex = 0;
        public DownloadManager()
        {
		}

        DownloadBookCommand dnldbCmd;
        /// <summary>
        /// The book last passed to addToQueue; time_Tick uses it to find the matching shelf entry.
        /// </summary>
        BSBookModel item;

        private DispatcherTimer time;


        /// <summary>
        /// Looks up the shelf book with the same dams_id and site_id as item and stops the timer
        /// once that book's status is RESUME. Any other status is only written to the console, and
        /// the timer keeps ticking.
        /// </summary>
        private void time_Tick(Object sender, EventArgs e)
        {
            BSBookModel book = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == item.dams_id.ToString() && x.site_id == item.site_id);
            if (book != null)
            {
                if (book.download_status == BookDownloadStatus.RESUME.Value)
                {
                    time.Stop();
                }
                else
                {
                    Console.WriteLine("Status is not Resume, current status is=" + book.download_status);
                }

            }

        }

        /// <summary>
        /// A new call replaces whatever was queued and starts the new book at once.
        /// </summary>
        public void addToQueue(BSBookModel data)
        {

            item = data;
            downloadQueue.Clear();
            downloadQueue.Add(data);
           
            startQueue();
        }

        private void startQueue()
        {
            
            downloadNext();
        }

        private void downloadNext()
        {
            downloadRunning = true;
            setToDownloading(downloadQueue[0]);
        }

		private void setToDownloading(BSBookModel data)
		{
            // The database is updated before the command is built, so the stored status already
            // shows downloading while the command connects.
            DBQueryManager.Instance.downloadSetToDownloading(data.dams_id, data.site_id, data.user_id,data.applyrule, data.institution_id);
        
            data.download_status = BookDownloadStatus.CONNECTING.Value;

            dnldbCmd = new DownloadBookCommand(data.dams_id, data.site_id, data.user_id, data.institution_id, data.site_url, data.fileformat,data.applyrule,data.filepath, data.bk, data.decryption_key);

            // Handlers are attached before execute is queued so that no event from the command is
            // missed; the complete handler removes them after a successful copy.
            dnldbCmd.CompleteEvent += dnldbCmd_CompleteEvent;
            dnldbCmd.ErrorEvent += dnldbCmd_ErrorEvent;
            dnldbCmd.ProgressEvent += dnldbCmd_ProgressEvent;
            dnldbCmd.StateEvent += dnldbCmd_StateEvent;
            dnldbCmd.bookdownloadFailedEvent += bookdownloadFailed;

            // execute runs on a thread-pool thread, so this method returns at once and the cursor
            // reset below runs before the download ends.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                dnldbCmd.execute();
            });
            
            Mouse.SetCursor(Cursors.Arrow);
                  
            
        }
       

        /// <summary>
        /// Deletes Documents/ApplicationFolder/site_id/user_id/dams_id, the same folder the
        /// complete handler copies into, and then raises downloadFailedEvent. Nothing happens when
        /// no one listens or Data is null.
        /// </summary>
        private void bookdownloadFailed(BSBookModel Data)
        {
            if (downloadFailedEvent != null && Data != null)
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + Data.site_id.ToString() + Path.DirectorySeparatorChar + Data.user_id + Path.DirectorySeparatorChar + Data.dams_id;
                DeleteFile.Instance.deleteFile(path);
                downloadFailedEvent(Data);
            }

        }



        /// <summary>
        /// Runs a command's execute on a task; ConcurrentTasksCompleted counts the given tasks
        /// whose Exception is set.
        /// </summary>
        private Task Download(DownloadBookCommand cmd)
		{
			return Task.Factory.StartNew(() => cmd.execute());
		}

		private static void ConcurrentTasksCompleted(Task[] tasks)
		{
			int failed = tasks.Where(t => t.Exception != null).Count();
		}

        /// <summary>
        /// Progress is forwarded only when the command supplies a book model.
        /// </summary>
        private void dnldbCmd_ProgressEvent(int prg, BSBookModel modal)
        {
            if (modal != null)
                downloadProgressingEvent(prg, modal);
        }

        private void dnldbCmd_StateEvent(string state)
        {
            
        }

        private void dnldbCmd_ErrorEvent(String msg)
        {
            // BeginInvoke queues the toast on the UI dispatcher without waiting, so it can be
            // shown whichever thread raised the error.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                Toast.Show(msg);

            }));

        }

        private void dnldbCmd_CompleteEvent(Object sender, EventArgs e)
		{
            // The sender is the command that finished; its ids name both the destination folder
            // and the temp folder that holds the downloaded files.
            DownloadBookCommand dnldbCmd = sender as DownloadBookCommand;
            
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), OfflineModel.Instance.ApplicationFolder, dnldbCmd.site_id.ToString(), dnldbCmd.user_id, dnldbCmd.dams_id);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Files are read from the system temp path in the same site_id/user_id/dams_id layout.
            // CopyDirectory with overwrite true replaces any files already in the destination.
            string tempPath = Path.Combine(Path.GetTempPath(), dnldbCmd.site_id.ToString(), dnldbCmd.user_id, dnldbCmd.dams_id);

            bool copied = false;
            try
            {
                // A failed copy is reported as a failed download, with the book back at
                // ready-to-download; a temp folder that cannot be deleted is left as it is.
                FileSystem.CopyDirectory(tempPath, path, true);
                copied = true;
                Directory.Delete(tempPath, true);
            }
            catch (Exception e1)
            {
                if (!copied)
                {
                    // The book is reset to ready-to-download, and bookdownloadFailed deletes the
                    // destination folder before listeners hear of the failure.
                    DBQueryManager.Instance.bsReadytoDownloadstatus(dnldbCmd.dams_id, dnldbCmd.site_id.ToString(), dnldbCmd.user_id);
                    bookdownloadFailed(new BSBookModel() { dams_id = dnldbCmd.dams_id, site_id = dnldbCmd.site_id, user_id = dnldbCmd.user_id });
                    return;
                }
            }

            // Once the copy has succeeded, the handlers are removed so this manager gets no
            // further callbacks from the command.
            dnldbCmd.CompleteEvent -= dnldbCmd_CompleteEvent;
            dnldbCmd.ErrorEvent -= dnldbCmd_ErrorEvent;
            dnldbCmd.ProgressEvent -= dnldbCmd_ProgressEvent;
            dnldbCmd.StateEvent -= dnldbCmd_StateEvent;
            dnldbCmd.bookdownloadFailedEvent -= bookdownloadFailed;


            // Listeners receive a new model that holds only dams_id, site_id and download_date,
            // not the shelf entry.
            downloadCompletelyEvent(new BSBookModel() {dams_id = dnldbCmd.dams_id, site_id = dnldbCmd.site_id,download_date=dnldbCmd.download_Date});

            // The insights read the book's details from the shelf, so a book no longer on it
            // sends none.
            BSBookModel book = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == dnldbCmd.dams_id.ToString() && x.site_id == dnldbCmd.site_id);
            if (OfflineModel.Instance.pub_Name == Resources.zalleNor_Reader && book != null)
            {
                string uid = ""; 
                // Both insights take user details from the first account in
                // BookShelfViewModel.Instance.Accounts.
                uid = BookShelfViewModel.Instance.Accounts[0].username;
                ZallenorInsightModel zallenorInsightModel = new ZallenorInsightModel();
                zallenorInsightModel.damsId = dnldbCmd.dams_id.ToString();
                zallenorInsightModel.userId = uid; 
                zallenorInsightModel.siteId = dnldbCmd.site_id;
                zallenorInsightModel.fileFormat = dnldbCmd.fileformat;
                zallenorInsightModel.event_type = ZallenorInsightsType.DOWNLOADCOMPLETE.Value;
                zallenorInsightModel.eventTime = DateConversion.Instance.Millis;           
                // ISBN10 is used unless it is "0" or empty; for example, a book whose ISBN10 is 0
                // is reported with its ISBN13.
                string isbn = book.ISBN10.ToString();
                if (isbn == "0" || string.IsNullOrEmpty(isbn))
                    isbn = book.ISBN13.ToString();
                zallenorInsightModel.isbn = isbn;

                // fileSize is set only when the shelf book has a size; otherwise the model keeps
                // its default.
                if (book.filesize != null)
                {
                    zallenorInsightModel.fileSize = book.filesize;
                }
                // This event takes tenant and site from the book, while the Scholar event below
                // takes them from OfflineModel.
                zallenorInsightModel.tenantId = book.insightTenantId;
                zallenorInsightModel.insight_SiteId = book.insightsSiteId;

                ZallenorInsightCommand zallenorInsightCmd = new ZallenorInsightCommand();
                zallenorInsightCmd.DataModel = zallenorInsightModel;
                zallenorInsightCmd.CompleteEvent += zallenorInsightCmd_CompleteEvent;
                zallenorInsightCmd.ErrorEvent += zallenorInsightCmd_ErrorEvent;
                zallenorInsightCmd.setOfflineInsight(zallenorInsightModel);

            }

            //Insight for scholarstudent portal.
            if (OfflineModel.Instance.Scholar && book != null)
            {
                string uid = "";
                uid = BookShelfViewModel.Instance.Accounts[0].username;
                ScholarInsightModel scholarInsightModel = new ScholarInsightModel();
                scholarInsightModel.DamsId = dnldbCmd.dams_id.ToString();
                // The Scholar event uses the command's user_id, while the zalleNor event above uses
                // the account username.
                scholarInsightModel.UserId = dnldbCmd.user_id;
                scholarInsightModel.SiteId = dnldbCmd.site_id;
                scholarInsightModel.FileFormat = dnldbCmd.fileformat;
                scholarInsightModel.Event_type = ScholarInsightType.DOWNLOADCOMPLETE.Value;
                scholarInsightModel.EventTime = DateConversion.Instance.Millis;
                string isbn = book.ISBN10.ToString();
                if (isbn == "0" || string.IsNullOrEmpty(isbn))
                    isbn = book.ISBN13.ToString();
                scholarInsightModel.Isbn = isbn;
                scholarInsightModel.TenantId = OfflineModel.Instance.TenantId;
                scholarInsightModel.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
                scholarInsightModel.PublishDate = book.published_date_str;
                scholarInsightModel.InstitutionId = book.institution_id;
                scholarInsightModel.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;

                // Fields with no meaning for a download event are sent empty, ChapterCount is "0",
                // and the metric type is ITEMREQUEST.
                scholarInsightModel.ChapterTitle= "";
                scholarInsightModel.SectitonTitle = "";
                scholarInsightModel.PageNumber = "";
                scholarInsightModel.MetricType = ScholarInsightType.ITEMREQUEST.Value;
                scholarInsightModel.SearchKeyword = "";
                scholarInsightModel.AppUUID = ReaderViewModel.Instance.encryptKey;
                scholarInsightModel.SessionID = OfflineModel.Instance.SessionId;
                scholarInsightModel.ChapterCount = "0";
                ScholarInsightCommand scholarInsightCmd = new ScholarInsightCommand();
                scholarInsightCmd.DataModel = scholarInsightModel;
                // The Scholar command uses the same handlers as the zalleNor command, and both
                // handlers are empty, so its result is not acted on.
                scholarInsightCmd.CompleteEvent += zallenorInsightCmd_CompleteEvent;
                scholarInsightCmd.ErrorEvent += zallenorInsightCmd_ErrorEvent;
                scholarInsightCmd.SetOfflineInsight(scholarInsightModel);

            }

            // Print settings are fetched only for PDF books: zalleNor reads them offline, the two
            // Ixbetor brandings skip them, and every other publisher calls the server.
            if (dnldbCmd.fileformat == BookType.PDF.Value)
            {
                PrintBooksCommand cmd = new PrintBooksCommand();
                cmd.bookId = dnldbCmd.dams_id.ToString();
                cmd.site_url = dnldbCmd.siteURL;
                cmd.userId = dnldbCmd.user_id.ToString();
                // Both print command handlers are empty, so neither the fetched settings nor any
                // error is handled by this class.
                cmd.CompleteEvent += cmd_CompleteEvent;
                cmd.ErrorEvent += cmd_ErrorEvent;
                if (OfflineModel.Instance.pub_Name == Resources.zalleNor_Reader)
                    cmd.getOfflinePrintmodel(dnldbCmd.dams_id.ToString());
                else if (OfflineModel.Instance.pub_Name != Resources.Ixbetor_eBooks && OfflineModel.Instance.pub_Name != Resources.zalleNor_Reader && OfflineModel.Instance.publisher_branding != Resources.Ixbetor_India_ebooks)
                    cmd.execute();
            }

		}

        private void zallenorInsightCmd_ErrorEvent(string msg)
        {
        }

        private void zallenorInsightCmd_CompleteEvent(object sender, EventArgs e)
        {
        }

        private void cmd_ErrorEvent(string msg)
        {
        }

        private void cmd_CompleteEvent(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Signatures for the three public events; each passes the affected book model, and
        /// progress also passes an int.
        /// </summary>
        public delegate void downloadCompletely(BSBookModel sender);
        public delegate void downloadProgressing(int prg, BSBookModel modal);
        public delegate void downloadFailed(BSBookModel Data);
    }
}
