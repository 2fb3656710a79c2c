/*
 * Shows one book on a shelf as a thumbnail and turns clicks on it into downloading, pausing,
 * resuming, shelving or opening the book. Most paths lead into downloadImg_MouseLeftButtonDown.
 * Double-clicks, the context-menu reading options, the go-to-location dialog and the
 * download-complete callback all call it. It checks the clock and expiry, then either queues a
 * download or prepares the reader and raises OpenReader. Book fields are read from DataContext by
 * property name through reflection. State passes through the OfflineModel, ReaderViewModel and
 * DownloadQueueManager singletons, so the order of assignments before OpenReader is raised
 * matters.
 */
using PieControls;
using pdftron;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System.Windows.Input;
using System.Collections.Generic;
using WinOfflineReader.Properties;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbItemView.xaml
    /// </summary>

    public partial class BSBookThumbItemView : UserControl
    {
        /// <summary>
        /// Shelf target built by the shelf menu handlers. It is replaced on every add-to-shelf or
        /// delete-from-shelf click.
        /// </summary>
        AddShlefModel item;
        /// <summary>
        /// Set when the logo or its button has already started the open, so that
        /// bookThumb_MouseLeftButtonDown skips one double-click and clears the flag instead of
        /// running the same action twice.
        /// </summary>
        private bool itemClicked = false;
        /// <summary>
        /// Tells downloadImg_MouseLeftButtonDown to take its target page from
        /// OfflineModel.ContextMenuEvent rather than from the last-read position. Callers set it to
        /// true just before the call and back to false right after.
        /// </summary>
        public bool clickFromContextMenu = false;

        /// <summary>
        /// Ids cached when a download starts. The reading path falls back to these if converting
        /// the DataContext values fails.
        /// </summary>
        public long dams_id;
        public long site_id;

        public BSBookThumbItemView()
        {
            // Runs collection, handler wiring and InitializeComponent through the control's
            // dispatcher. InitializeComponent must finish before expiryDate is touched below,
            // because that named element only exists after the XAML is loaded.
            this.Dispatcher.Invoke(() =>
            {
                GC.Collect();
                this.MouseLeftButtonDown += new MouseButtonEventHandler(mouseLeftButtonDown);
                InitializeComponent();
            });

            // When the branding equals the West_academic resource, the expiry text stays hidden
            // for every thumbnail.
            if (OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic)
            {
                expiryDate.Visibility = Visibility.Hidden;
            }
        }

        private void mouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Bubbling routed event, so any ancestor element can react to a book being opened without
        /// holding a reference to this thumbnail.
        /// </summary>
        public static readonly RoutedEvent OpenReaderEvent =
            EventManager.RegisterRoutedEvent("OpenReader", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(BSBookThumbItemView));

        public event RoutedEventHandler OpenReader
        {
            add { AddHandler(OpenReaderEvent, value); }
            remove { RemoveHandler(OpenReaderEvent, value); }
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void bookThumb_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Download-complete callback: clears every download control, shows the Read label, then
        /// re-enters the main click handler with null arguments. If the model's status is
        /// DOWNLOAD_COMPLETE by then, that call opens the reader.
        /// </summary>
        void Instance_downloadCompleteEvent()
        {
            downloadImg.Visibility = Visibility.Hidden;
            pauseImg.Visibility = Visibility.Hidden;
            ResumeImg.Visibility = Visibility.Hidden;
            progressRing.Visibility = Visibility.Hidden;
            expiryDate.Text = Properties.Resources.Read;
            downloadImg_MouseLeftButtonDown(null, null);
        }

        /// <summary>
        /// Values under 100 show the percentage, so 42 gives the Downloading text followed by "
        /// 42%". Any value of 100 or more is shown as exactly 100%, and the ring and download icon
        /// are hidden.
        /// </summary>
        void Instance_downloadProgress(int prg)
        {
            if (prg < 100)
            {
                expiryDate.Text = Properties.Resources.Downloading + " " + prg.ToString() + "%";
                thumbLogo.Opacity = 1;
            }
            else
            {
                expiryDate.Text = Properties.Resources.Downloading + " " + "100%";
                progressRing.Visibility = Visibility.Hidden;
                downloadImg.Visibility = Visibility.Hidden;
            }
        }

        private void bookThumb_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Switches the shelf panel's view with a fixed argument. The status comparison below
            // is only written to the console.
            BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");

            Console.WriteLine(this.DataContext.GetType().GetProperty("download_status").GetValue(this.DataContext, null).ToString() + " == " + BookDownloadStatus.READY_TO_DOWNLOAD.Value);
        }

        /// <summary>
        /// Main action, reached from clicks, context-menu items, the location dialog and the
        /// download callback. The sender and event args are never read, so null is accepted.
        /// DataContext must be a BSBookModel and must expose every property name read through
        /// reflection. GetProperty returns null for an unknown name and the chained GetValue then
        /// throws.
        /// </summary>
        public void downloadImg_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Thumb Item Download Clicked");
            // Shuts down PDFNet before any branch runs, including those that end in a toast.
            PDFNet.Terminate();
            // DateTime(1,1,1) is the base for turning a time span into whole years below.
            var maxDate = new DateTime(1, 1, 1);
            BSBookModel md = this.DataContext as BSBookModel;
            md.title = bookTitle.Text;
            // The first call refreshes DateCheckOffline's stored local time. The later calls take
            // fresh readings in the same units.
            long systemFirstTime = DateConversion.Instance.convertDateGMT(null);
            DateCheckOffline.Instance.updateLocalTime(systemFirstTime);
            long subscriptionstartdate = Convert.ToInt64(md.subscription_start_date);
            long expiryTime = Convert.ToInt64(this.DataContext.GetType().GetProperty("expiry_date").GetValue(this.DataContext, null));
            // localTime sits 100 units ahead of the current GMT reading and is used for the expiry
            // test. The plus and minus values make a window 10000 units either side of it, used
            // for the clock test.
            long localTime = DateConversion.Instance.convertDateGMT(null) + 100;
            long localTimePlus = DateConversion.Instance.convertDateGMT(null) + 10000;
            long localTimeMinus = DateConversion.Instance.convertDateGMT(null) - 10000;
            long serverTime = OfflineModel.Instance.clockRecentTime;
            // Converts expiry minus start into whole years. The span is added to year 1 and one is
            // subtracted, so a span of 3 years and 5 months lands in year 4 and gives 3.
            long totalSubscriptionPeriod = (maxDate + (DateConversion.Instance.UnixTimeStampToDateTime(expiryTime) - DateConversion.Instance.UnixTimeStampToDateTime(subscriptionstartdate))).Year - 1;
            string preentitlementfileURL = this.DataContext.GetType().GetProperty("preentitlementfileURL").GetValue(this.DataContext, null).ToString();
            // Log writes are wrapped so that an unwritable log file cannot stop the click.
            try
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Thumb Image Item Clicked"});
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"-----------------------------------------------" });
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Server Time:" + serverTime});
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Local Time:" + localTime });
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Local Plus Time:" + localTimePlus });
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Local Minus Time:" + localTimeMinus });
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"Book Expiry Time:" + expiryTime });
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"-----------------------------------------------" });
            }
            catch (Exception)
            {
            }

            // Books already marked EXPIRED or REMOVED never reach the download or reading code;
            // they only get the expiry toast.
            if (md.download_status != BookDownloadStatus.EXPIRED.Value && md.download_status != BookDownloadStatus.REMOVED.Value)
            {
                // Goes ahead only if serverTime lies strictly inside the local window, or the
                // subscription spans more than 70 years. For example, with a local reading of
                // 5,000,000 and server time 5,012,000, localTimePlus is 5,010,000, which is at or
                // below the server time, so the Clock_Modified toast is shown unless the span is
                // over 70 years.
                if (!(localTimePlus <= serverTime || localTimeMinus >= serverTime) || totalSubscriptionPeriod > 70)
                {
                    // An expiry of 0 counts as no expiry. Otherwise the book is expired once
                    // either clock has passed it, and the database row is marked EXPIRED before
                    // the toast is shown.
                    if ((expiryTime < serverTime || expiryTime < localTime) && expiryTime != 0)
                    {
                        DBQueryManager.Instance.bsUpdateExpiryRemoveStatus(BookDownloadStatus.EXPIRED.Value, md.site_id.ToString(), md.dams_id.ToString(), md.user_id.ToString());
                        Toast.Show(Properties.Resources.Book_Expired);
                    }
                    else
                    {
                        // READY_TO_DOWNLOAD and RETRY both start a fresh download.
                        if (this.DataContext.GetType().GetProperty("download_status").GetValue(this.DataContext, null).ToString() == BookDownloadStatus.READY_TO_DOWNLOAD.Value ||
                            this.DataContext.GetType().GetProperty("download_status").GetValue(this.DataContext, null).ToString() == BookDownloadStatus.RETRY.Value)
                        {
                            // Without a reachable connection it returns before any icon changes,
                            // so the thumbnail keeps its download state.
                            if (!RESTService.Instance.IsInternetAvailable("http://www.google.com/"))
                            {
                                Toast.Show(Properties.Resources.Please_Check_InternetConnection);
                                return;
                            }

                            dams_id = Convert.ToInt64(this.DataContext.GetType().GetProperty("dams_id").GetValue(this.DataContext, null).ToString());
                            site_id = Convert.ToInt64(this.DataContext.GetType().GetProperty("site_id").GetValue(this.DataContext, null).ToString());

                            // Shows the pause icon straight away, before the queue or entitlement
                            // request has done anything.
                            downloadImg.Visibility = Visibility.Hidden;
                            pauseImg.Visibility = Visibility.Visible;
                            ResumeImg.Visibility = Visibility.Hidden;

                            // For the publisher matching the ELSBR_Reader resource, when cp is not
                            // "False" and applyrule is not "0", the download waits for two steps.
                            // The pre-entitlement request runs first and then the UUID step, and
                            // only after that is the book queued. Every other book is queued
                            // directly.
                            if (OfflineModel.Instance.pub_Name == Properties.Resources.ELSBR_Reader && this.DataContext.GetType().GetProperty("cp").GetValue(this.DataContext, null).ToString() != "False" && this.DataContext.GetType().GetProperty("applyrule").GetValue(this.DataContext, null).ToString() != "0")
                            {
                                GetPreEntitlementCommand cmd = new GetPreEntitlementCommand
                                {
                                    damsId = dams_id,
                                    endPointUrl = this.DataContext.GetType().GetProperty("entitlementEndPoint").GetValue(this.DataContext, null).ToString(),
                                    institutionId = this.DataContext.GetType().GetProperty("institution_id").GetValue(this.DataContext, null).ToString(),
                                    bookFormat = this.DataContext.GetType().GetProperty("fileformat").GetValue(this.DataContext, null).ToString(),
                                    siteCode = this.DataContext.GetType().GetProperty("siteCode").GetValue(this.DataContext, null).ToString(),
                                    apiKey = this.DataContext.GetType().GetProperty("apikey").GetValue(this.DataContext, null).ToString(),
                                    userId = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString(),
                                    loadCompelete = false
                                };
                                cmd.CompleteEvent += new AbstractCommand.Complete(preEntitlementCommand_CompleteEvent);
                                cmd.ErrorEvent += new AbstractCommand.Error(preEntitlementCommand_ErrorEvent);
                                cmd.execute();
                            }
                            else
                            {
                                DownloadQueueManager.Instance.add((BSBookModel)this.DataContext);
                            }
                        }
                        else if (this.DataContext.GetType().GetProperty("download_status").GetValue(this.DataContext, null).ToString() == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                        {
                            // Opening a downloaded book: record it as reading now, refresh the
                            // shelf count, record a read, restore format-specific settings, set
                            // the decryption key and target page, then raise OpenReader.
                            ReadingNowCommand cmd = new ReadingNowCommand();
                            // If the DataContext ids fail to convert, the ids cached by an earlier
                            // download click are used.
                            try
                            {
                                cmd.dams_id = Convert.ToInt64(this.DataContext.GetType().GetProperty("dams_id").GetValue(this.DataContext, null).ToString());
                                cmd.site_ID = Convert.ToInt64(this.DataContext.GetType().GetProperty("site_id").GetValue(this.DataContext, null).ToString());
                                cmd.user_id = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();
                            }
                            catch (Exception)
                            {
                                cmd.dams_id = dams_id;
                                cmd.site_ID = site_id;
                                cmd.user_id = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();
                            }

                            cmd.execute();
                            ShelvesView.Instance.bookCountShow();

                            ReadCountCommand read = new ReadCountCommand();
                            read.dams_id = cmd.dams_id.ToString();
                            read.site_ID = cmd.site_ID; read.user_id = cmd.user_id;
                            read.execute();

                            BooksDetailsCommand detailsCommand = new BooksDetailsCommand();
                            string userId = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();
                            // getLastRead is indexed at 0 (page) and 1 (chapter) further down, so
                            // it has to return at least two entries. The count is logged next.
                            List<int> lastRead = detailsCommand.getLastRead(cmd.site_ID.ToString(), cmd.dams_id.ToString(), userId);

                            File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "lst"+lastRead.Count.ToString() });

                            string fileType = this.DataContext.GetType().GetProperty("fileformat").GetValue(this.DataContext, null).ToString();
                            // EPUB restores brightness and page mode from the database and loads
                            // the highlight colour. An empty brightness string means the default
                            // level.
                            if (fileType == BookType.EPUB.Value)
                            {
                                string pageMode = detailsCommand.getEpubReaderMode(cmd.site_ID.ToString(), cmd.dams_id.ToString(), userId);
                                string brightness = detailsCommand.getEpubBrightness(cmd.site_ID.ToString(), cmd.dams_id.ToString(), userId);
                                if (brightness != "")
                                    OfflineModel.Instance.Epubbrightnesslevel = Convert.ToDouble(detailsCommand.getEpubBrightness(cmd.site_ID.ToString(), cmd.dams_id.ToString(), userId));
                                else
                                    OfflineModel.Instance.Epubbrightnesslevel = BrightnessLevel.DefaultBrigthtness.Value;

                                // Any page mode other than SCROLL or SWIPE falls back to scroll
                                // and writes SCROLL back, so the next open reads a known value.
                                if (pageMode == ReaderViewType.SCROLL.Value)
                                    OfflineModel.Instance.epubSwipeMode = false;
                                else if (pageMode == ReaderViewType.SWIPE.Value)
                                    OfflineModel.Instance.epubSwipeMode = true;
                                else
                                {
                                    OfflineModel.Instance.epubSwipeMode = false;
                                    detailsCommand.UpdateEpubReaderMode(cmd.site_ID.ToString(), cmd.dams_id.ToString(), userId, ReaderViewType.SCROLL.Value);
                                }

                                SaveHighlightViewModel.Instance.getHighlightColorFromDB(EpubHighlightEvent.EPUB_HIGHLIGHT_COLOR.Value);
                            }
                            else if (fileType == BookType.PDF.Value)
                            {
                                // PDF sets up a print command whose handlers only log errors.
                                // Which of its methods runs depends on the publisher.
                                string site_url = this.DataContext.GetType().GetProperty("site_url").GetValue(this.DataContext, null).ToString();
                                PrintBooksCommand printCmd = new PrintBooksCommand();
                                printCmd.bookId = cmd.dams_id.ToString();
                                printCmd.site_url = site_url;
                                printCmd.userId = userId;
                                printCmd.CompleteEvent += new AbstractCommand.Complete(printCmd_CompleteEvent);
                                printCmd.ErrorEvent += new AbstractCommand.Error(printCmd_ErrorEvent);

                                // zalleNor loads its print model offline, Wiley gets no print model,
                                // and every other publisher fetches one through the command.
                                if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
                                {
                                    printCmd.getOfflinePrintmodel(cmd.dams_id.ToString());
                                }
                                else if (OfflineModel.Instance.pub_Name != Properties.Resources.Wiley_eBooks && OfflineModel.Instance.pub_Name != Properties.Resources.zalleNor_Reader)
                                {
                                    printCmd.execute();
                                }
                            }
                            File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "Start" });

                            // The decryption key goes to the reader only when applyrule is not "0"
                            // and OfflineModel is not in Scholar mode. In every other case the key
                            // is an empty string. A failure is logged and opening continues.
                            string ChapterrCpRule = this.DataContext.GetType().GetProperty("applyrule").GetValue(this.DataContext, null).ToString();
                            string isDRM = this.DataContext.GetType().GetProperty("decryption_key").GetValue(this.DataContext, null).ToString();
                            try
                            {
                                if (ChapterrCpRule != "0" && !OfflineModel.Instance.Scholar)
                                {
                                    ReaderViewModel.Instance.cp_encryptKey = isDRM;
                                }
                                else
                                {
                                    ReaderViewModel.Instance.cp_encryptKey = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "Message ::" + ex.ToString() });
                            }

                            // A direct open starts at the last-read page and chapter. It also sets
                            // the context-menu choice to LastPage if none has been chosen yet.
                            if (!clickFromContextMenu)
                            {
                                OfflineModel.Instance.gotoPage = lastRead[0];
                                OfflineModel.Instance.gotoChapter = lastRead[1];
                                //Makes right-click context menu to check 'LastPageRead' by default
                                if (OfflineModel.Instance.ContextMenuEvent == null)
                                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.LastPage.Value;
                                if (fileType == BookType.PDF.Value)
                                    OfflineModel.Instance.gotoPage = lastRead[0];
                            }
                            else
                            {
                                // Context-menu opens map the chosen menu event to a target.
                                // LastPage gives the stored position, CoverPage gives page 1,
                                // ContentPage gives -1 and Begenning gives -2. Any event value not
                                // listed leaves gotoPage as it was.
                                if (fileType == BookType.PDF.Value)
                                {
                                    switch (OfflineModel.Instance.ContextMenuEvent)
                                    {
                                        case "LastPage":
                                            OfflineModel.Instance.gotoPage = lastRead[0];
                                            break;
                                        case "CoverPage":
                                            OfflineModel.Instance.gotoPage = 1;
                                            break;
                                        case "ContentPage":
                                            OfflineModel.Instance.gotoPage = -1;
                                            break;
                                        case "Begenning":
                                            OfflineModel.Instance.gotoPage = -2;
                                            break;
                                        // GoToPage keeps the page entered in the location dialog.
                                        // A value below 1 falls back to the last-read page.
                                        case "GoToPage":
                                            if (OfflineModel.Instance.gotoPage < 1)
                                                OfflineModel.Instance.gotoPage = lastRead[0];
                                            break;
                                    };
                                }
                                else if (fileType == BookType.EPUB.Value)
                                {
                                    // EPUB has no GoToPage case, so gotoPage keeps whatever the
                                    // dialog stored. ContentPage and Begenning leave gotoChapter
                                    // unchanged.
                                    switch (OfflineModel.Instance.ContextMenuEvent)
                                    {
                                        case "LastPage":
                                            OfflineModel.Instance.gotoPage = lastRead[0];
                                            OfflineModel.Instance.gotoChapter = lastRead[1];
                                            break;
                                        case "CoverPage":
                                            OfflineModel.Instance.gotoPage = 1;
                                            OfflineModel.Instance.gotoChapter = 1;
                                            break;
                                        case "ContentPage":
                                            OfflineModel.Instance.gotoPage = -1;
                                            break;
                                        case "Begenning":
                                            OfflineModel.Instance.gotoPage = -2;
                                            break;
                                    };
                                }
                            }

                            // The book is placed on ReaderViewModel before the event is raised, so
                            // handlers of OpenReader can read it from there. The event is created
                            // with md as its source.
                            ReaderViewModel.Instance.Book = md;
                            RaiseEvent(new RoutedEventArgs(OpenReaderEvent, md));
                        }
                    }
                }
                else
                {
                    // Shown when the local and server clocks differ by 10000 or more units and the
                    // subscription span is 70 years or less.
                    Toast.Show(Properties.Resources.Clock_Modified);
                }
            }
            else
            {
                Toast.Show(Properties.Resources.Book_Expired);
            }
        }

        /// <summary>
        /// Print failures only reach the log file; the book still opens.
        /// </summary>
        private void printCmd_ErrorEvent(string msg)
        {
            File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] {"printCmd_ErrorEvent"+msg});
            
        }

        private void printCmd_CompleteEvent(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Pause acts only on a book that is DOWNLOADING. The change is made to the matching entry
        /// in BookArrColl, found by dams_id and site_id, rather than to the DataContext object
        /// itself.
        /// </summary>
        private void pauseImg_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Pause clicked");
            BSBookModel md = this.DataContext as BSBookModel;
            md.title = bookTitle.Text;
            if (md.download_status == BookDownloadStatus.DOWNLOADING.Value)
            {
                long site_id = Convert.ToInt64(md.site_id);
                string dams_id = md.dams_id;
                BSBookModel obj = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id && x.site_id == site_id);
                if (obj != null)
                {
                    obj.download_status = BookDownloadStatus.PAUSE.Value;
                    obj.status = BookDownloadStatus.PAUSE.Value;
                    // Setting DataContext to null and then to the shared entry forces WPF to
                    // rebind, even when it is the same instance as before.
                    this.DataContext = null;
                    this.DataContext = obj;
                    expiryDate.Text = Properties.Resources.Pause;
                    downloadImg.Visibility = Visibility.Hidden;
                    pauseImg.Visibility = Visibility.Hidden;
                    ResumeImg.Visibility = Visibility.Visible;
                    DownloadQueueManager.Instance.PauseDownload(obj);
                }
            }
        }

        /// <summary>
        /// Resume has no status check: it marks the matching BookArrColl entry as RESUME and hands
        /// it back to the queue. If no entry matches, nothing changes, not even the icons.
        /// </summary>
        private void ResumeImg_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            BSBookModel md = this.DataContext as BSBookModel;
            md.title = bookTitle.Text;
            long site_id = Convert.ToInt64(md.site_id);
            string dams_id = md.dams_id;
            BSBookModel obj = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id && x.site_id == site_id);
            if (obj != null)
            {
                downloadImg.Visibility = Visibility.Hidden;
                pauseImg.Visibility = Visibility.Visible;
                ResumeImg.Visibility = Visibility.Hidden;
                obj.download_status = BookDownloadStatus.RESUME.Value;
                DownloadQueueManager.Instance.ResumeDownload(obj);
            }
        }

        /// <summary>
        /// The menu item's Tag carries the shelf id. Tag "0" opens the create-shelf dialog with
        /// this book attached. Any other id adds the book to that shelf and refreshes the panel in
        /// the current view. The id is also stored as currentShelfID, which deleteshelf_Click reads
        /// later.
        /// </summary>
        private void menuItemclick(object sender, RoutedEventArgs e)
        {
            MenuItem obj = sender as MenuItem;
            if (obj != null)
            {
                Console.WriteLine(obj.Tag);
                item = new AddShlefModel();
                // Convert.ToInt16 throws if the Tag is not a number that fits in a short.
                item.AddShelfId = Convert.ToInt16(obj.Tag);
                OfflineModel.Instance.currentShelfID = item.AddShelfId;
                item.AddShelfTitle = obj.Header.ToString();
                string dams_id = this.DataContext.GetType().GetProperty("dams_id").GetValue(this.DataContext, null).ToString();
                string site_id = this.DataContext.GetType().GetProperty("site_id").GetValue(this.DataContext, null).ToString();
                string user_id = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();
                if (obj.Tag.ToString() == "0")
                {
                    BSAddshelfView shelf = new BSAddshelfView
                    {
                        ResizeMode = ResizeMode.NoResize,
                        WindowState = WindowState.Normal,
                        WindowStyle = WindowStyle.None,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        dams_id = dams_id,
                        site_id = site_id,
                        user_id = user_id
                    };
                    shelf.Action.Text = Properties.Resources.Create_Shelf;
                    shelf.action = AddshelfEvent.ADDSHELFWITHBOOK.Value;
                    shelf.CreateShelf.Content = Properties.Resources.Create;
                    shelf.shelfName.Focus();
                    shelf.ShowDialog();
                }
                else
                {
                    BookShelfViewModel.Instance.addBooks(dams_id, user_id, site_id, item);
                    BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                }
            }
        }

        /// <summary>
        /// Only a double-click opens the book from the logo. itemClicked is set first so that
        /// bookThumb_MouseLeftButtonDown skips its next double-click instead of opening a second
        /// time.
        /// </summary>
        private void thumbLogo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                itemClicked = true;
                downloadImg_MouseLeftButtonDown(sender, e);
            }
        }

        private void bookThumb_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            
        }

        /// <summary>
        /// Removes this book from the shelf last stored in currentShelfID, not from a shelf chosen
        /// by this menu item.
        /// </summary>
        private void deleteshelf_Click(object sender, RoutedEventArgs e)
        {
            MenuItem obj = sender as MenuItem;
            if (obj != null)
            {
                item = new AddShlefModel();
                item.AddShelfId = OfflineModel.Instance.currentShelfID;
                
                string dams_id = this.DataContext.GetType().GetProperty("dams_id").GetValue(this.DataContext, null).ToString();
                string site_id = this.DataContext.GetType().GetProperty("site_id").GetValue(this.DataContext, null).ToString();
                string user_id = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();

                BookShelfViewModel.Instance.deleteShelfBokk(dams_id, user_id, site_id, item);
               
            }
        }

        /// <summary>
        /// Loads the last-read position into OfflineModel before opening. The LastPage case in the
        /// main handler loads the same values again from getLastRead.
        /// </summary>
        private void lastPageRead_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.LastPage.Value;
            string dams_id = this.DataContext.GetType().GetProperty("dams_id").GetValue(this.DataContext, null).ToString();
            string site_id = this.DataContext.GetType().GetProperty("site_id").GetValue(this.DataContext, null).ToString();
            string user_id = this.DataContext.GetType().GetProperty("user_id").GetValue(this.DataContext, null).ToString();

            BooksDetailsCommand detailsCommand = new BooksDetailsCommand();
            List<int> lastRead = detailsCommand.getLastRead(site_id, dams_id, user_id);
            OfflineModel.Instance.gotoPage = lastRead[0];
            OfflineModel.Instance.gotoChapter = lastRead[1];

            clickFromContextMenu = true;
            downloadImg_MouseLeftButtonDown(null, null);
            clickFromContextMenu = false;
        }

        /// <summary>
        /// Each of these menu handlers stores a context-menu choice, then runs the main handler
        /// with clickFromContextMenu raised for the length of that call.
        /// </summary>
        private void cover_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.CoverPage.Value;
            clickFromContextMenu = true;
            downloadImg_MouseLeftButtonDown(null, null);
            clickFromContextMenu = false;
        }

        private void toc_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.ContentPage.Value;
            clickFromContextMenu = true;
            downloadImg_MouseLeftButtonDown(null, null);
            clickFromContextMenu = false;
        }

        private void beginning_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.Begenning.Value;
            clickFromContextMenu = true;
            downloadImg_MouseLeftButtonDown(null, null);
            clickFromContextMenu = false;
        }

        /// <summary>
        /// The target comes from the dialog. GotoLocationChange, registered as the dialog's
        /// callback, opens the book once a location is chosen.
        /// </summary>
        private void pageoflocation_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.GoToPage.Value;
            gotoLocationView obj = new gotoLocationView();
            object tag = this.DataContext;
            obj.PageCount = 0;
            obj.goToLocationEvent += new gotoLocationView.goToLocation(GotoLocationChange);
            obj.ShowDialog();
        }

        /// <summary>
        /// A gotoPage of 0 means no location was set, so nothing opens. Any other value, including
        /// a negative one, goes on to the GoToPage handling.
        /// </summary>
        private void GotoLocationChange()
        {
            clickFromContextMenu = true;
            if (OfflineModel.Instance.gotoPage != 0)
                downloadImg_MouseLeftButtonDown(null, null);
            clickFromContextMenu = false;
        }

        /// <summary>
        /// Double-clicks on the thumbnail open the book unless itemClicked shows the logo already
        /// handled this one. In that case the flag is cleared and the book is not opened twice.
        /// </summary>
        private void bookThumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                if (!itemClicked)
                    downloadImg_MouseLeftButtonDown(sender, e);
                else
                    itemClicked = false;
            }
        }

        /// <summary>
        /// Sets itemClicked before opening, so that a following thumbnail double-click is skipped
        /// once.
        /// </summary>
        private void thumbLogo_button_Click(object sender, RoutedEventArgs e)
        {
            itemClicked = true;
            downloadImg_MouseLeftButtonDown(sender, e);
        }

        void preEntitlementCommand_ErrorEvent(string msg)
        {
            Toast.Show(msg);
        }

        /// <summary>
        /// Unsubscribes its own completion handler, which removes it because delegates to the same
        /// method and target compare equal. It then starts the UUID step, whose completion finally
        /// queues the download.
        /// </summary>
        void preEntitlementCommand_CompleteEvent(object sender, EventArgs e)
        {
            GetPreEntitlementCommand command = sender as GetPreEntitlementCommand;
            command.CompleteEvent -= new AbstractCommand.Complete(preEntitlementCommand_CompleteEvent);
            Console.WriteLine("preEntitlementCommand_CompleteEvent ---------- ");

            UUIDManager uuid = new UUIDManager();
            uuid.CompleteEvent += new AbstractCommand.Complete(UUIdManger_CompleteEvent);
            uuid.ErrorEvent += new AbstractCommand.Error(UUIdManger_ErrorEvent);
            uuid.execute();
        }

        void UUIdManger_ErrorEvent(string msg)
        {
            Toast.Show(msg);
        }

        /// <summary>
        /// Last step of the entitlement chain: queues the book currently in DataContext, which may
        /// differ from the one the chain started with if DataContext changed in the meantime.
        /// </summary>
        void UUIdManger_CompleteEvent(object sender, EventArgs e)
        {
            DownloadQueueManager.Instance.add((BSBookModel)this.DataContext);
        }
    }
}
