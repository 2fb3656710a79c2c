/*
 * Runs the reader's start-up sequence. It stamps a session id, loads the encryption key,
 * initialises the database and account queue, then branches on network availability. Offline, it
 * refreshes stored local time and goes straight to book details. Online, it sets server time,
 * syncs the bookshelf and may start insight jobs. Bookshelf sync completion or failure leads to
 * updateBookDetails and then getBooksDetails, which raises this command's completion and queues
 * per-account sync work. The account-queue handler separately hides the loader, fetches thumbnails
 * and starts PDF encryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WinOfflineReader.Enum;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using WinOfflineReader.Services;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Management;

namespace WinOfflineReader.Commands
{
    class ApplicationInitCommand : AbstractCommand
    {
        /// <summary>
        /// Created anew on each online execute; the single-account path and the thread-pool path
        /// both run this instance.
        /// </summary>
        private SyncBookshelfCommand syncBookshelfCommand;
        /// <summary>
        /// Overwritten on each addSiteConfiguration call, so only the most recent account's command
        /// stays referenced here.
        /// </summary>
        private SiteConfigurationCommand siteConfigCommand;
        int leng = 0;
        int i = 0;
        public override void execute()
        {
            // Session id
            OfflineModel.Instance.SessionId = Convert.ToString((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);

             // AppSecurityCommand.execute raises completion synchronously, so the handler is
             // attached first; that handler fills physicalKey, locale, OS and common API parameter
             // fields.
             AppSecurityCommand appSecCmd = new AppSecurityCommand();
            appSecCmd.CompleteEvent += asCmd_CompleteEvent;
            appSecCmd.execute();

            // Database initialization Command
            DatabaseInitCommand dbaseInitCommand = new DatabaseInitCommand();
            // As with the other commands, handlers are attached before execute so a completion
            // raised during execute is not missed.
            dbaseInitCommand.CompleteEvent += dbaseInitCommand_CompleteEvent;
            dbaseInitCommand.ErrorEvent += dbaseInitCommand_ErrorEvent;
            dbaseInitCommand.execute();

            // Account Queue Command
            AccountQueueCommand accAuthCmd = new AccountQueueCommand();
            // Completion of the account queue drives loader hiding, thumbnail loading and PDF
            // encryption in accAuthCmd_CompleteEvent.
            accAuthCmd.CompleteEvent += accAuthCmd_CompleteEvent;
            accAuthCmd.ErrorEvent += accAuthCmd_ErrorEvent;
            accAuthCmd.execute();

            AddshelfCommand addshelf;

            // Offline, no server time or sync is attempted: the recent app time is read and the
            // value convertDateGMT returns for null is stored as local time. Control then goes
            // straight to getBooksDetails.
            if(!NetworkMonitor.Instance.netAvailable())
            {
                DateCheckOffline.Instance.getAppRecentTime();
                long new_date = DateConversion.Instance.convertDateGMT(null);
                DateCheckOffline.Instance.updateLocalTime(new_date);
                getBooksDetails();
            }
            else
            {
                // The completion handler asks DateCheckOnline for the server time.
                SetServerTimeCommand setSeverTimeCommand = new SetServerTimeCommand();
                setSeverTimeCommand.CompleteEvent += serverTimeCom_CompleteEvent;
                setSeverTimeCommand.execute();

                syncBookshelfCommand = new SyncBookshelfCommand();
                syncBookshelfCommand.CompleteEvent += syncBookshelfCommand_CompleteEvent;
                syncBookshelfCommand.ErrorEvent += syncBookshelfCommand_ErrorEvent;
                // With exactly one account, its ids fill the sync command and the shared site and
                // tenant ids on OfflineModel, and sync runs on this thread. With zero or several
                // accounts, these ids stay unset and sync runs on the thread pool.
                if (BookShelfViewModel.Instance.Accounts.Count == 1)
                {
                    syncBookshelfCommand.uid = BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
                    syncBookshelfCommand.siteID = Convert.ToInt32(BookShelfViewModel.Instance.Accounts[0].site_id);
                    OfflineModel.Instance.currentSiteID = syncBookshelfCommand.siteID.ToString();
                    syncBookshelfCommand.siteUrl = BookShelfViewModel.Instance.Accounts[0].site_url;
                    syncBookshelfCommand.userID = BookShelfViewModel.Instance.Accounts[0].user_id.ToString();
                    OfflineModel.Instance.pub_SiteId = syncBookshelfCommand.siteID.ToString();
                    OfflineModel.Instance.TenantId = syncBookshelfCommand.siteID.ToString();
                    syncBookshelfCommand.execute();//Calling BookShelf synchronisation synchronously
                }
                else
                {
                    // The catch keeps an exception on the pool thread from ending the process; it
                    // is only written to the console.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            syncBookshelfCommand.execute(); //Calling BookShelf synchronisation asynchronously
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Bookshelf Sync Exception " + e.Message);
                        }
                    });
                }
                
                // The two insight checks are independent, so both jobs can run when the publisher
                // name matches and Scholar is set.
                if (OfflineModel.Instance.pub_Name == Resources.zalleNor_Reader)
                {
                    ZallenorInsightCommand zalleNorINsightCmd = new ZallenorInsightCommand();
                    zalleNorINsightCmd.CompleteEvent += zallenorInsightCommand_CompleteEvent;
                    zalleNorINsightCmd.ErrorEvent += zallenorInsightCommand_ErrorEvent;
                    // Runs on the thread pool so start-up does not wait for it; exceptions are
                    // caught and logged to the console.
                    ThreadPool.QueueUserWorkItem(_ =>
                     {
                         try
                         {
                             zalleNorINsightCmd.executeAll();
                         }
                         catch (Exception e)
                         {
                             Console.WriteLine("zallenor Insight Exception " + e.Message);
                         }

                     });
                }

                if (OfflineModel.Instance.Scholar)
                {
                    ScholarInsightCommand ScholarInsightCommand = new ScholarInsightCommand();
                    // Reuses the Zallenor handlers, which are empty.
                    ScholarInsightCommand.CompleteEvent += zallenorInsightCommand_CompleteEvent;
                    ScholarInsightCommand.ErrorEvent += zallenorInsightCommand_ErrorEvent;
                    // Runs on the thread pool like the Zallenor job, with its exceptions caught
                    // and logged.
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try
                        {
                            ScholarInsightCommand.ExecuteAll();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("zallenor Insight Exception " + e.Message);
                        }

                    });
                }
            }
            
            // Runs on both network paths; on the online path, pool work started above may still be
            // running.
            addshelf = new AddshelfCommand();
            addshelf.action = AddshelfEvent.GETALLSHELF.Value;
            addshelf.CompleteEvent += addshelf_CompleteEvent;
            addshelf.execute();
        }

        private void zallenorInsightCommand_ErrorEvent(string msg)
        {

        }

        private void zallenorInsightCommand_CompleteEvent(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Picks the first up, non-loopback network interface. Its MAC string becomes physicalKey,
        /// but when that string is empty the first segment of the interface id is used instead. If
        /// no interface qualifies, FirstOrDefault yields null, null is not equal to "", and the
        /// else branch stores null.
        /// </summary>
        private void asCmd_CompleteEvent(object sender, EventArgs e)
        {
            if (NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault() == "")
            {
                string id = NetworkInterface.GetAllNetworkInterfaces().Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback).FirstOrDefault().Id;
                // Braces are removed and the id is split on '-'. For example,
                // "{A1B2C3D4-E5F6-...}" gives "A1B2C3D4".
                string[] uid = id.Replace("{", "").Replace("}", "").ToString().Split('-');
                ReaderViewModel.Instance.physicalKey = uid[0].ToString();
            }
            else
            {
                ReaderViewModel.Instance.physicalKey =
               NetworkInterface.GetAllNetworkInterfaces()
               .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
               .Select(nic => nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            }

            // The two-letter language code is upper-cased, so "en" becomes "EN".
            OfflineModel.Instance.language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper();
            OfflineModel.Instance.country = RegionInfo.CurrentRegion.EnglishName.ToString();
            OfflineModel.Instance.countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToString();
            File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "country ::" + OfflineModel.Instance.country.ToString() + "::countryCode::" + OfflineModel.Instance.countryCode.ToString() });
            string hostName = Environment.MachineName;
            // WMI values: the Manufacturer of Win32_ComputerSystem and the Caption of
            // Win32_OperatingSystem.
            OfflineModel.Instance.SystemManufacturer = GetOSFriendlyName("ComputerSystem");
            OfflineModel.Instance.systemOs = GetOSFriendlyName("OperatingSystem");
            // Each pair of characters whose first is '.', '+' or a non-digit and whose second is a
            // non-digit is removed, scanning left to right. For example, a caption "Microsoft
            // Windows 10 Pro" reduces to "10": the 18 leading characters go as nine pairs, the
            // digits stay, and " P" and "ro" go.
            OfflineModel.Instance.osVersion = Regex.Replace(OfflineModel.Instance.systemOs, @"[.\D+][^0-9]", "");
            string deviceName = "Desktop";
            string version = Constants.version;
            string environment = "1";
            char fieldSepurator = '"';
            //local variables              
            int countAPICommonPara = APIsConstants.APIsCommonParaName.Length;
            // Values must be in the same order as APIsCommonParaName. The loop counts by the names
            // array, so more than six names would index past this array.
            string[] CommonParavalue = { hostName, OfflineModel.Instance.osVersion, OfflineModel.Instance.systemOs, deviceName, version, environment };
            System.Text.StringBuilder strbuilerforCommonPara = new System.Text.StringBuilder();
            //Build APIs common parameter Name and  Value -loop
            for (int j = 0; j < countAPICommonPara; j++)
            {
                // Each pass appends "name":"value", with a trailing comma, e.g. "a":"b","c":"d",
                // for two entries.
                strbuilerforCommonPara.Append(fieldSepurator.ToString() + APIsConstants.APIsCommonParaName[j] + fieldSepurator.ToString());
                strbuilerforCommonPara.Append(":");
                strbuilerforCommonPara.Append(fieldSepurator.ToString() + CommonParavalue[j] + fieldSepurator.ToString());
                strbuilerforCommonPara.Append(",");
            }
            // APIsCommonValues is set only when pub_Name equals Resources.CYTEZA; for other
            // publishers it keeps its previous value.
            if (OfflineModel.Instance.pub_Name == Resources.CYTEZA)
            {
                OfflineModel.Instance.APIsCommonValues = strbuilerforCommonPara.ToString();
            }
        }
        /// <summary>
        /// Queries WMI class Win32_ plus val and takes only the first instance. It returns Caption
        /// for OperatingSystem and Manufacturer for any other class, or an empty string when the
        /// query returns no instance.
        /// </summary>
        private string GetOSFriendlyName(string val)
        {
            string result = string.Empty;
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_" + val);
            foreach (ManagementObject os in searcher.Get())
            {
                if (val == "OperatingSystem")
                    result = os["Caption"].ToString();
                else
                {
                    // Re-reads the instance from WMI before Manufacturer is read.
                    os.Get();
                    result = os["Manufacturer"].ToString();
                }
                break;
            }
            return result;
        }

        #region date time Services

        private void serverTimeCom_CompleteEvent(object sender, EventArgs e)
        {

            DateCheckOnline.Instance.getSeverTime();
        }


        #endregion

        

        #region Eventhandlers

        /// <summary>
        /// Failure continues the same way as success, so start-up still reaches book details when
        /// bookshelf sync fails.
        /// </summary>
        private  void syncBookshelfCommand_ErrorEvent(string msg)
        {
            
            updateBookDetails();
        }

        private  void syncBookshelfCommand_CompleteEvent(object sender, EventArgs e)
        {
           
            updateBookDetails();
        }
        /// <summary>
        /// For the ZalmeLio branding, the downloaded-book details are updated. For any other
        /// branding, only the status is refreshed.
        /// </summary>
        void updateBookDetails()
        {
            // Runs after bookshelf sync has either completed or failed; its own completion or
            // error continues into getBooksDetails.
            BooksDetailsCommand updatedBookDetails = new BooksDetailsCommand();
            if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value)
            {
                updatedBookDetails.action = ShelvesEvent.DOWNLOADEDBOOKS.Value;//DOWNLOADEDBOOKS To UPDATE DOWNLOADED DETAILS
            }
            else
            {
                updatedBookDetails.action = ShelvesEvent.REFRESHSTATUS.Value;
            }
            updatedBookDetails.CompleteEvent += updatedbooksDetails_CompleteEvent;
            updatedBookDetails.ErrorEvent += updatedbooksDetails_ErrorEvent;
            updatedBookDetails.execute();
        }

        /// <summary>
        /// Errors also continue into getBooksDetails, so this command's completion is still raised.
        /// </summary>
        private void updatedbooksDetails_ErrorEvent(string msg)
        {
            getBooksDetails();
        }

        private void updatedbooksDetails_CompleteEvent(object sender, EventArgs e)
        {
            getBooksDetails();
        }

        /// <summary>
        /// This is where both network paths join.
        /// </summary>
        private void getBooksDetails()
        {
            // Raises this command's completion directly, before any per-account sync is queued, so
            // listeners may run while sync is still in progress.
            booksDetailsCommand_CompleteEvent(null, null);
            //Once all downloaded shelf data will sync with offline-Applicaiton- Application start-up
            for (int i = 0; i < BookShelfViewModel.Instance.Accounts.Count; i++)
            {
                // Institutional accounts are skipped. Network is checked for each account, so if
                // it drops mid-loop the remaining accounts are not synced.
                if (BookShelfViewModel.Instance.Accounts[i].usertype != AccountType.INSTITUTIONAL.Value && NetworkMonitor.Instance.netAvailable())
                {
                    // Site configuration is requested before the account's sync is queued.
                    addSiteConfiguration(i);
                    // sync is declared inside the loop, so each work item captures its own
                    // instance.
                    SyncCommand sync = new SyncCommand
                    {
                        siteUrl = BookShelfViewModel.Instance.Accounts[i].site_url,
                        uid = BookShelfViewModel.Instance.Accounts[i].user_id.ToString(),
                        site_id = BookShelfViewModel.Instance.Accounts[i].site_id.ToString()
                    };
                    sync.CompleteEvent += PDFBookmarkSyncCompleted;
                    Console.WriteLine(i.ToString() + " uid :: " + sync.uid + " site_id :: " + sync.site_id);
                    ThreadPool.QueueUserWorkItem(_ =>
                        {
                            try
                            {
                                Thread.CurrentThread.Name = "SYNC " + sync.uid + " " + sync.site_id;
                                sync.execute();
                                // Pending PDF annotations are sent on the same pool thread, only
                                // after sync.execute returns without throwing.
                                WinOfflineReader.Pdf.PdfAnnotationSync.SendPending(sync.uid, sync.site_id);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Message :-135-: " + e.ToString());
                            }
                        });
                }

            }
        }
        private void PDFBookmarkSyncCompleted(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Builds the site-configuration command from the account at index val. Scholar builds call
        /// setOfflineCongif with the account's values instead of executing the command.
        /// </summary>
        void addSiteConfiguration(Int32 val)
        {
            siteConfigCommand = new SiteConfigurationCommand
            {
                siteUrl = BookShelfViewModel.Instance.Accounts[val].site_url,
                uid = BookShelfViewModel.Instance.Accounts[val].user_id.ToString(),
                userID = BookShelfViewModel.Instance.Accounts[val].user_id.ToString(),
                siteID = BookShelfViewModel.Instance.Accounts[val].site_id,
                userType = BookShelfViewModel.Instance.Accounts[val].usertype
            };
            siteConfigCommand.CompleteEvent += siteConfigCommand_CompleteEvent;
            siteConfigCommand.ErrorEvent += siteConfigCommand_ErrorEvent;
            if (OfflineModel.Instance.Scholar)
            {
                siteConfigCommand.setOfflineCongif(BookShelfViewModel.Instance.Accounts[val].site_id, BookShelfViewModel.Instance.Accounts[val].user_id.ToString(), BookShelfViewModel.Instance.Accounts[val].usertype);
            }
            else
            {
                siteConfigCommand.execute();
            }
        }

        /// <summary>
        /// Writes the message to the log file; any failure while writing the log is swallowed.
        /// </summary>
        private void siteConfigCommand_ErrorEvent(string msg)
        {
            try
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "log function=getOfflineConfiguration API ,message=" + msg });
            }
            catch (Exception e)
            {

            }
        }

        private void siteConfigCommand_CompleteEvent(object sender, EventArgs e)
        {

        }


        /// <summary>
        /// Dispatcher.Invoke marshals the window changes onto the UI thread and blocks until they
        /// finish, because this handler can be reached off that thread.
        /// </summary>
        private  void accAuthCmd_CompleteEvent(object sender, EventArgs e)
        {
            System.Console.WriteLine("Auth Complete");


            // Without internet the loader is always hidden, whatever the branding.
            if (!RESTService.Instance.IsInternetAvailable(""))
            {


                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {

                    ((View.Offline)Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                    ((View.Offline)Application.Current.MainWindow).BookshelfPreoaderText.Visibility = Visibility.Collapsed;
                    ((View.Offline)Application.Current.MainWindow).bsView.IsEnabled = true;
                }));

            }
            // For every branding except Ixbetor eBooks the loader is hidden right away. Ixbetor
            // eBooks keeps it until some later step.
            if (OfflineModel.Instance.publisher_branding != Resources.Ixbetor_eBooks)
            {
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    ((View.Offline)Application.Current.MainWindow).BookshelfProgressRing.IsActive = false;
                    ((View.Offline)Application.Current.MainWindow).BookshelfPreoaderText.Visibility = Visibility.Collapsed;
                    ((View.Offline)Application.Current.MainWindow).bsView.IsEnabled = true;
                }));
            }


            // Thumbnails are fetched only when at least one account exists; their completion
            // chains into ThumbnailDetailsCommand.
            if (BookShelfViewModel.Instance.Accounts.Count > 0)
            {
                LargeThumbImageCommand largeThumbImageCommand = new LargeThumbImageCommand();
                largeThumbImageCommand.CompleteEvent += largeThumbImageCommand_CompleteEvent;
                largeThumbImageCommand.ErrorEvent += largeThumbImageCommand_ErrorEvent;
                largeThumbImageCommand.execute();
            }


            // PDF encryption is started on every account-queue completion, whether or not any
            // accounts exist.
            PDFNativeEncryptionCommand pdfNativeEncrptCmd = new PDFNativeEncryptionCommand();
            pdfNativeEncrptCmd.CompleteEvent += pdfNativeEncrptCmd_CompleteEvent;
            pdfNativeEncrptCmd.ErrorEvent += pdfNativeEncrptCmd_ErrorEvent;
            pdfNativeEncrptCmd.execute();
        }

        private  void accAuthCmd_ErrorEvent(string msg)
        {

        }

        private void pdfNativeEncrptCmd_CompleteEvent(object sender, EventArgs e)
        {

        }

        private void pdfNativeEncrptCmd_ErrorEvent(string msg)
        {

        }

        private void booksDetailsCommand_ErrorEvent(string msg)
        {
            Console.WriteLine("Book Details Error" + msg);
        }

        /// <summary>
        /// Passes the RoutedEventArgs property, which is null unless a caller sets it.
        /// </summary>
        private void booksDetailsCommand_CompleteEvent(object sender, EventArgs e)
        {
            Console.WriteLine("Book Details Completed");
            notifyComplete(this, RoutedEventArgs);
        }

        private void addshelf_CompleteEvent(object sender, EventArgs e)
        {

        }

        private  void dbaseInitCommand_ErrorEvent(string msg)
        {

        }

        
        private  void dbaseInitCommand_CompleteEvent(object sender, EventArgs e)
        {

        }
        #endregion

        #region thumb image
        private void largeThumbImageCommand_ErrorEvent(string msg)
        {
            Console.WriteLine(":::largeThumbImageCommand_ErrorEvent:::");
        }

        /// <summary>
        /// Thumbnail details are requested only after large thumbnails complete.
        /// </summary>
        private void largeThumbImageCommand_CompleteEvent(object sender, EventArgs e)
        {
            ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
            thumbnailCmd.CompleteEvent += thumbnailCmd_CompleteEvent;
            thumbnailCmd.ErrorEvent += thumbnailCmd_ErrorEvent;
            thumbnailCmd.execute();
        }

        private void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
        {
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // The sender carries dams_id and thumbFile for the thumbnail just processed.
                ThumbnailDetailsCommand data = sender as ThumbnailDetailsCommand;
                // The panel update runs on a new thread started from the dispatcher, so the UI
                // thread is not held while it runs.
                Thread thProcess = new Thread(() => View.BSShelvesBookPanelView.Instance.updateThumb(data.dams_id, data.thumbFile));
                thProcess.Start();
            }));
        }


        private void thumbnailCmd_ErrorEvent(string msg)
        {

        }
        #endregion

        public RoutedEventArgs RoutedEventArgs { get; set; }
    }
}
