/*
 * Hosts the e-book reading surface and routes navigation, display settings and reading-position
 * bookkeeping between the page views and the shared OfflineModel and ReaderViewModel singletons.
 * Fixed-layout books get the shared Offline.epubView; other books get a new EpubSPView whose
 * events are relayed outward through this control's own events. Navigation methods usually raise
 * loadingCompletedEvent(false), move the chapter index through ReaderController, and then call
 * loadPage, which is gated by pageLoaded until epubsp_PageLoaded reopens it. In swipe mode, paging
 * stays inside a chapter and updates EPubPageOffset before crossing into the next one. The control
 * also draws chapter, bookmark and note marks beside the vertical chapter slider, and records
 * insight events when the book view first loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Gecko.Events;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Utils;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for Document.xaml
    /// </summary>
    public partial class Document : UserControl
    {

        /// <summary>
        /// Raised from epubsp_Loaded, which unsubscribes itself, so listeners hear about an
        /// EpubSPView load only once per view.
        /// </summary>
        public event EPUBLoaded EPUBLoadedEvent;
        /// <summary>
        /// Created by AddEpubSP and cleared by reset; the page, font, zoom and mode methods
        /// dereference it, so they must only be called after AddEpubSP.
        /// </summary>
        public EpubSPView epubsp;
        /// <summary>
        /// Created in the constructor with this control, so the controller exists before any
        /// navigation method runs.
        /// </summary>
        private ReaderController _c;
        public event EventHandler OnLoadFinishedEvent;
        public event EventHandler HandleVisibilityEvent;
        public event horizontalSliderHandler horizontalSliderMarking;
        public delegate void loadingStatusHandler(bool isCompleted);
        public event loadingStatusHandler loadingCompletedEvent;
        public event DocumentClickedHandler DocumentClickedEvent;

        public event readerToGalleryHandle readerToGalleryEvent;
        public event LastPageHandler LastPageEvent;
        public event bookmarkStatusHandler bookmarkStatusEvent;
        public event SliderMouseLeave verticalSliderMouseLeave;
        public event SliderChangeEventHandler SliderChangeEvent;
        public event currentPagePosition currentPagePositionEvent;
        /// <summary>
        /// Gate for loadPage: it starts true, loadPage sets it false when a load begins, and
        /// epubsp_PageLoaded sets it true again, so a load requested while another is in flight is
        /// dropped.
        /// </summary>
        bool pageLoaded = true;
        /// <summary>
        /// Stays true until the first page finishes loading; while true, vertical slider value
        /// changes are not forwarded through SliderChangeEvent.
        /// </summary>
        bool startup = true;
        /// <summary>
        /// Built by vertical_sliderMarking; its top end (Value == Maximum) stands for chapter 1.
        /// </summary>
        public Slider ver_slider;      
        List<int> pageList = new List<int>();
        /// <summary>
        /// Chapter number captured when the mouse enters the vertical slider, so MouseLeave can
        /// tell whether the hovered value moved to another chapter.
        /// </summary>
        int chapterNo = 0;
        public Document()
        {
            Console.WriteLine("Document Const...");
            InitializeComponent();
            _c = new ReaderController(this);
        }

        /// <summary>
        /// Only fixed-layout books add anything here; the shared Offline.epubView instance is
        /// placed in Viewer, and reflowable books go through AddEpubSP instead.
        /// </summary>
        internal void AddEpubView()
        {
            Console.WriteLine("AddEpubSP...");
            if (EPUBModel.Instance.isFixLayout)
            {
                int length = Viewer.Children.Count;
                EpubView epubView = Offline.epubView;               
                Viewer.Children.Add(epubView);
            }
        }

        /// <summary>
        /// Reports the view as still loading by passing false.
        /// </summary>
        void epubView_Loaded(object sender, RoutedEventArgs e)
        {
            loadingCompletedEvent(false);
        }

        /// <summary>
        /// Resolves the starting chapter from OfflineModel.gotoPage before building the view: -1
        /// opens the spine item whose id is "toc" (trimmed, case-insensitive), -2 opens the item
        /// after it, and any other value keeps the existing gotoChapter. For example, with "toc" at
        /// spine position 2 counting from 0, -1 gives gotoChapter 3 and -2 gives 4. gotoChapter is
        /// 1-based.
        /// </summary>
        internal void AddEpubSP()
        {
            Console.WriteLine("AddEpubSP...");
            if (OfflineModel.Instance.gotoPage == -1)
            {
                Dictionary<int, OPFItem> spn = EPUBModel.Instance.Spine;
                int count = 0;
                foreach (var v in EPUBModel.Instance.Spine)
                {
                    if (v.Value.ID.Trim().ToLower() == "toc")
                    {
                        OfflineModel.Instance.gotoPage = 0;
                        OfflineModel.Instance.gotoChapter = count + 1;
                        break;
                    }
                    count++;
                }
                // No "toc" item was found, so the book opens at chapter 1, page 0.
                if (OfflineModel.Instance.gotoPage == -1) {
                    OfflineModel.Instance.gotoPage = 0;
                    OfflineModel.Instance.gotoChapter = 1;
                }
            }
            else if (OfflineModel.Instance.gotoPage == -2)
            {
                int count1 = 0;
                foreach (var v1 in EPUBModel.Instance.Spine)
                {
                    if (v1.Value.ID.Trim().ToLower() == "toc")
                    {
                        try
                        {
                            OfflineModel.Instance.gotoPage = 0;
                            OfflineModel.Instance.gotoChapter = count1 + 2;
                        }
                        catch (Exception e)
                        {
                            OfflineModel.Instance.gotoPage = 0;
                            OfflineModel.Instance.gotoChapter = 1;
                        }
                        break;
                    }
                    count1++;
                }
                // Still -2 means the spine had no "toc" item; fall back to chapter 1, page 0.
                if (OfflineModel.Instance.gotoPage == -2)
                {
                    OfflineModel.Instance.gotoPage = 0;
                    OfflineModel.Instance.gotoChapter = 1;
                }
            }
            Console.WriteLine(OfflineModel.Instance.gotoChapter);
            // A new view is built on each call and every handler is attached before it enters the
            // visual tree, so its Loaded event reaches epubsp_Loaded.
            epubsp = new EpubSPView();
            epubsp.LastPageEvent += LastPageNotification;
            epubsp.documentClickedEvent += epubspDocumentClicked;
            epubsp.enhancedMediaClickedEvent += epubsp_readerToGalleryEvent;
            epubsp.PageLoaded += new EpubSPView.PageLoadedHandler(epubsp_PageLoaded);
            epubsp.prevChapterEvent += prevChapterLoad;
            epubsp.nextChapterEvent += nextChapterLoad;
            epubsp.Loaded += new RoutedEventHandler(epubsp_Loaded);
            epubsp.documentLoadedEvent += pageCalculation;

            epubsp.HandleVisibilityEvent += OnHandleVisibility;
            epubsp.loadingCompletedEvent += OnLoadingCompletedEvent;

            // With a pending chapter, the current chapter and 0-based page index are set from it,
            // and the view's root folder and file extension come from that chapter's first content
            // path. Otherwise chapter 1 is assumed and the controller's current content is used.
            if (OfflineModel.Instance.gotoChapter > 0)
            {
                OfflineModel.Instance.curEPubChapter = OfflineModel.Instance.gotoChapter;                
                ReaderViewModel.Instance.currPageIndex = OfflineModel.Instance.gotoChapter - 1;
                string[] strPageList = ReaderViewModel.Instance.getPageContentByIndex(OfflineModel.Instance.gotoChapter - 1);
                // For example, a path ending in "OEBPS\ch3.xhtml" gives a rootDirPath ending in
                // "OEBPS" and the Extension ".xhtml".
                epubsp.rootDirPath = System.IO.Path.GetDirectoryName(strPageList[0]);
                epubsp.Extension = System.IO.Path.GetExtension(strPageList[0]);
            }
            else
            {
                OfflineModel.Instance.curEPubChapter = 1;
                epubsp.rootDirPath = System.IO.Path.GetDirectoryName(_c.getPageContentByIndex()[0]);
                epubsp.Extension = System.IO.Path.GetExtension(_c.getPageContentByIndex()[0]);
            }
            // Adding the view to Viewer is what later raises its WPF Loaded event and so starts
            // epubsp_Loaded.
            Viewer.Children.Add(epubsp);
        }
       
        /// <summary>
        /// Relays the view's visibility request, keeping the original sender.
        /// </summary>
        private void OnHandleVisibility(object sender, EventArgs e)
        {
            if (HandleVisibilityEvent != null)
            {
                HandleVisibilityEvent.Invoke(sender, e);
            }
        }

        void epubsp_readerToGalleryEvent(string val)
        {
            if (readerToGalleryEvent != null)
            {
                readerToGalleryEvent(val);
            }
        }

        private void LastPageNotification()
        {
            if (LastPageEvent != null) LastPageEvent();
        }

        void epubspDocumentClicked(string s)
        {

            if (DocumentClickedEvent != null) DocumentClickedEvent(s);
        }

        /// <summary>
        /// The view's documentLoadedEvent is re-raised as horizontalSliderMarking so that owners
        /// can redraw slider marks after layout.
        /// </summary>
        void pageCalculation()
        {
            if (horizontalSliderMarking != null) horizontalSliderMarking();
        }

        void tmpBrowser_DocumentCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
            
        }

        /// <summary>
        /// Puts a red 5x5 square beside the slider for each bookmark. chapterCount is totalChapter
        /// minus 2, and eachLine is the slider line height divided by it using integer division.
        /// Slots start at 2*eachLine+12 and step by eachLine-2 for chapters 2 through
        /// chapterCount+2. For example, height 400 with 10 chapters gives eachLine 50: chapter 2
        /// sits at 112, chapter 4 at 208, and chapter 1 at 112/2+6 = 62. Each of these y values
        /// gets 2 added as the top margin.
        /// </summary>
        public void bookmarkMarking()
        {
            int chapterCount = ReaderViewModel.Instance.totalChapter() - 2;

            // Returns early so that eachLine is never computed by dividing by zero when the book
            // has exactly two chapters.
            if (chapterCount == 0) return;
            // ActualHeight is read at call time, so this must run after layout; before layout it
            // is 0, which makes eachLine 0 and stacks every mark near the top.
            long eachLine = Convert.ToInt64(ver_sliderLine.ActualHeight) / chapterCount;
            for (int i = 0; i < BookmarkViewModel.Instance.BookmarkArrColl.Count; i++)
            {
                Double height = eachLine * 2;
                height += 12;

                for (int j = 2; j < chapterCount + 3; j++)
                {
                    // Chapter 1 matches on the first pass (j == 2), so its mark takes the halved
                    // position below rather than a slot of its own.
                    if (BookmarkViewModel.Instance.BookmarkArrColl[i].chapter_number == 1 || BookmarkViewModel.Instance.BookmarkArrColl[i].chapter_number == j)
                    {
                        Rectangle rec = new Rectangle();
                        rec.Width = 5;
                        rec.Height = 5;
                        rec.VerticalAlignment = VerticalAlignment.Top;
                        rec.Fill = Brushes.Red;
                        Double y = height;
                        if (BookmarkViewModel.Instance.BookmarkArrColl[i].chapter_number == 1)
                            y = height / 2 + 6;
                        rec.Margin = new Thickness(0, y + 2, 0, 0);
                        ver_chapter_grid.Children.Add(rec);
                        break;
                    }
                    height += (eachLine - 2);
                }
            }
        }

        /// <summary>
        /// Same slot geometry as bookmarkMarking, but only saved highlights of type "N" are drawn,
        /// in yellow, with a left margin of 20 so they sit beside the bookmark squares. Chapter 1
        /// notes are not halved, so they share chapter 2's slot; for example, with eachLine 50 both
        /// get a top margin of 114.
        /// </summary>
        public void noteMarking()
        {
            int chapterCount = ReaderViewModel.Instance.totalChapter() - 2;

            if (chapterCount == 0) return;
            long eachLine = Convert.ToInt64(ver_sliderLine.ActualHeight) / chapterCount;
            for (int i = 0; i < SaveHighlightViewModel.Instance.SavehighlightArrColl.Count; i++)
            {
                Double height = eachLine * 2;
                height += 12;

                for (int j = 2; j < chapterCount + 3; j++)
                {
                    if (SaveHighlightViewModel.Instance.SavehighlightArrColl[i].type == "N" && (SaveHighlightViewModel.Instance.SavehighlightArrColl[i].chapter_number == 1 || SaveHighlightViewModel.Instance.SavehighlightArrColl[i].chapter_number == j))
                    {
                        Rectangle rec = new Rectangle();
                        rec.Width = 5;
                        rec.Height = 5;
                        rec.VerticalAlignment = VerticalAlignment.Top;
                        rec.Fill = Brushes.Yellow;                      
                        Double y = height;                        
                        rec.Margin = new Thickness(20, y + 2, 0, 0);
                        ver_chapter_grid.Children.Add(rec);
                        break;
                    }
                    height += (eachLine - 2);
                }
            }
        }

        /// <summary>
        /// The view asks to leave the chapter forward; NextPage decides whether that is a page step
        /// or a chapter step.
        /// </summary>
        private void nextChapterLoad()
        {
            NextPage();
        }

        private void prevChapterLoad()
        {
            PreviousPage();
        }

        /// <summary>
        /// Runs when the view finishes a page: it reopens the loadPage gate, reapplies the current
        /// font, ends the startup phase, shows the chapter grid only outside swipe mode, and
        /// notifies OnLoadFinishedEvent listeners.
        /// </summary>
        void epubsp_PageLoaded()
        {
            pageLoaded = true;
            // The font passed equals the stored font, so only the view's fontChange runs here and
            // no page recalculation is triggered.
            fontChange(ReaderViewModel.Instance.font);
            startup = false;

            if (OfflineModel.Instance.epubSwipeMode)
            {                
                ver_chapter_grid.Visibility = Visibility.Hidden;
            }
            else ver_chapter_grid.Visibility = Visibility.Visible;
            if (OnLoadFinishedEvent != null)
            {
                OnLoadFinishedEvent(this, EventArgs.Empty);
            }

            

        }
        /// <summary>
        /// The handler detaches itself first because WPF can raise Loaded again each time the view
        /// re-enters the visual tree. It then notifies listeners, loads the page when the
        /// controller's current content has exactly one entry (two entries do nothing here), and
        /// records insight events.
        /// </summary>
        void epubsp_Loaded(object sender, RoutedEventArgs e)
        {
            epubsp.Loaded -= new RoutedEventHandler(epubsp_Loaded);
            Console.WriteLine("epubsp_Loaded");
            if (EPUBLoadedEvent != null)
            {
                EPUBLoadedEvent(sender, e);
            }
           
            if (_c.getPageContentByIndex().Length == 1)
            {

                if(loadingCompletedEvent!=null) loadingCompletedEvent(false);

                loadPage();                

            }
            else if(_c.getPageContentByIndex().Length==2)
            {
            }
            // Only when the publisher name equals the resource string is a BOOKREAD insight built
            // and handed to the command for offline recording.
            if (OfflineModel.Instance.pub_Name == WinOfflineReader.Properties.Resources.zalleNor_Reader)
            {
                // The book is found by dams_id (compared as a string) and site_id; the first match
                // is used.
                BSBookModel bkModel = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
                // ISBN10 is used unless it is "0" or empty, in which case ISBN13 is used.
                String isbn = bkModel.ISBN10.ToString();
                if (isbn == "0" || String.IsNullOrEmpty(isbn))
                    isbn = bkModel.ISBN13.ToString();

      
                // The account is matched by user_id parsed to an int and by site_id, and its
                // username becomes the insight's userId.
                string sUsername = BookShelfViewModel.Instance.Accounts.FirstOrDefault(x => x.user_id == Convert.ToInt32(ReaderViewModel.Instance.Book.user_id) && x.site_id == ReaderViewModel.Instance.Book.site_id).username;
                ZallenorInsightModel oModel = new ZallenorInsightModel
                {
                    damsId = ReaderViewModel.Instance.Book.dams_id,
                    userId = sUsername,
                    siteId = ReaderViewModel.Instance.Book.site_id,
                    fileFormat = ReaderViewModel.Instance.Book.fileformat,
                    event_type = ZallenorInsightsType.BOOKREAD.Value,
                    eventTime = DateConversion.Instance.Millis,
                    fileSize = bkModel.filesize,              
                    tenantId = bkModel.insightTenantId,
                    insight_SiteId = bkModel.insightsSiteId,
                    isbn = isbn
                };

                ZallenorInsightCommand zallenorInsightCmd = new ZallenorInsightCommand();
                zallenorInsightCmd.DataModel = oModel;
                zallenorInsightCmd.CompleteEvent += this.zallenorInsightCmd_CompleteEvent;
                zallenorInsightCmd.ErrorEvent += this.zallenorInsightCmd_ErrorEvent;

                zallenorInsightCmd.setOfflineInsight(oModel);

            }

            // Failures in building either Scholar insight are caught and written to the console,
            // so the page load above is not undone.
            try
            {
                // BOOKOPEN event; PageNumber and PageDiplayNumber are 1-based, so currPageIndex 0
                // is sent as "1". UserType is taken from the first account in the list.
                if (OfflineModel.Instance.Scholar)
                {
                    //Insights OPEN
                    BSBookModel bkModel = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
                    string isbn = bkModel.ISBN10.ToString();
                    if (isbn == "0" || String.IsNullOrEmpty(isbn))
                        isbn = bkModel.ISBN13.ToString();

                    string sUsername = BookShelfViewModel.Instance.Accounts.FirstOrDefault(x => x.user_id == Convert.ToInt32(ReaderViewModel.Instance.Book.user_id) && x.site_id == ReaderViewModel.Instance.Book.site_id).username;
                    ScholarInsightModel oModel = new ScholarInsightModel
                    {                        
                        DamsId = ReaderViewModel.Instance.Book.dams_id,
                        UserId = ReaderViewModel.Instance.Book.user_id,
                        SiteId = ReaderViewModel.Instance.Book.site_id,
                        FileFormat = ReaderViewModel.Instance.Book.fileformat,
                        Event_type = ScholarInsightType.BOOKOPEN.Value,
                        EventTime = DateConversion.Instance.Millis,
                        Isbn = isbn,
                        TenantId = OfflineModel.Instance.TenantId,
                        Insight_SiteId = OfflineModel.Instance.pub_SiteId,
                        PublishDate = bkModel.published_date_str,
                        InstitutionId = OfflineModel.Instance.currentInstitutionId,
                        UserType = BookShelfViewModel.Instance.Accounts[0].usertype,
                        ChapterTitle = ReaderViewModel.Instance.Book.title,
                        SectitonTitle = ReaderViewModel.Instance.Book.title,
                        PageNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString(),
                        PageDiplayNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString(),
                        MetricType = ScholarInsightType.ITEMREQUEST.Value,
                        SearchKeyword = "",
                        AppUUID = ReaderViewModel.Instance.encryptKey,
                        SessionID = OfflineModel.Instance.SessionId,
                        ChapterCount = "0",
                    };

                    var zallenorInsightCmd = new ScholarInsightCommand();
                    zallenorInsightCmd.DataModel = oModel;
                    zallenorInsightCmd.CompleteEvent += this.zallenorInsightCmd_CompleteEvent;
                    zallenorInsightCmd.ErrorEvent += this.zallenorInsightCmd_ErrorEvent;

                    zallenorInsightCmd.SetOfflineInsight(oModel);
                }

                // A FIRSTPAGECLICK event with the same fields follows the BOOKOPEN event, so both
                // are recorded in that order on each load.
                if (OfflineModel.Instance.Scholar)
                {
                    //Insights FIRSTPAGECLICK

                    BSBookModel bkModel = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
                    string isbn = Convert.ToString(bkModel.ISBN10);
                    if (isbn == "0" || String.IsNullOrEmpty(isbn))
                        isbn = bkModel.ISBN13.ToString();

                    string sUsername = "";
                    sUsername = BookShelfViewModel.Instance.Accounts.FirstOrDefault(x => x.user_id == Convert.ToInt32(ReaderViewModel.Instance.Book.user_id) && x.site_id == ReaderViewModel.Instance.Book.site_id).username;
                    ScholarInsightModel oModel = new ScholarInsightModel
                    {
                        DamsId = ReaderViewModel.Instance.Book.dams_id,
                        UserId = ReaderViewModel.Instance.Book.user_id,
                        SiteId = ReaderViewModel.Instance.Book.site_id,
                        FileFormat = ReaderViewModel.Instance.Book.fileformat,
                        Event_type = ScholarInsightType.FIRSTPAGECLICK.Value,
                        EventTime = DateConversion.Instance.Millis,
                        Isbn = isbn,
                        TenantId = OfflineModel.Instance.TenantId,
                        Insight_SiteId = OfflineModel.Instance.pub_SiteId,
                        PublishDate = bkModel.published_date_str,
                        InstitutionId = OfflineModel.Instance.currentInstitutionId,
                        UserType = BookShelfViewModel.Instance.Accounts[0].usertype,
                        ChapterTitle = ReaderViewModel.Instance.Book.title,
                        SectitonTitle = ReaderViewModel.Instance.Book.title,
                        PageNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString(),
                        PageDiplayNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString(),
                        MetricType = ScholarInsightType.ITEMREQUEST.Value,
                        SearchKeyword = "",
                        AppUUID = ReaderViewModel.Instance.encryptKey,
                        SessionID = OfflineModel.Instance.SessionId,
                        ChapterCount= "0",
                    };

                    var zallenorInsightCmd = new ScholarInsightCommand();
                    zallenorInsightCmd.DataModel = oModel;
                    zallenorInsightCmd.CompleteEvent += this.zallenorInsightCmd_CompleteEvent;
                    zallenorInsightCmd.ErrorEvent += this.zallenorInsightCmd_ErrorEvent;

                    zallenorInsightCmd.SetOfflineInsight(oModel);

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message  ::--310--::  " + ex);
            }

        }

        /// <summary>
        /// Insight command outcomes are not acted on; both callbacks are intentionally empty.
        /// </summary>
        void zallenorInsightCmd_ErrorEvent(string msg)
        {

        }

        void zallenorInsightCmd_CompleteEvent(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Detaches the PageLoaded and Loaded handlers and drops the view; methods that use epubsp
        /// must wait for the next AddEpubSP.
        /// </summary>
        internal void reset()
        {
            if (epubsp != null)
            {
                epubsp.PageLoaded -= new EpubSPView.PageLoadedHandler(epubsp_PageLoaded);
                epubsp.Loaded -= new RoutedEventHandler(epubsp_Loaded);
                epubsp = null;
            }
        }

        #region Document Controls

        internal void loadReaderView()
        {
            _c.loadReaderView();
        }

        /// <summary>
        /// Does nothing while a previous load is still pending. A pending gotoChapter is consumed
        /// first: it sets the current chapter and 0-based page index, then is reset to 0 so later
        /// loads follow the controller's index. The view then loads currPageIndex, listeners are
        /// told where to position, and the bookmark state is refreshed.
        /// </summary>
        internal void loadPage()
        {
            if (pageLoaded)
            {
                pageLoaded = false;

                
                EpubPageInitCommand comn = new EpubPageInitCommand();

                if (OfflineModel.Instance.gotoChapter > 0)
                {
                    string[] strList = ReaderViewModel.Instance.getPageContentByIndex(OfflineModel.Instance.gotoChapter - 1);
                  
                    comn.page = strList[0];
                    OfflineModel.Instance.curEPubChapter = OfflineModel.Instance.gotoChapter;
                    ReaderViewModel.Instance.currPageIndex = OfflineModel.Instance.gotoChapter - 1;
                    // Clearing the pending chapter here keeps the next Next/Previous call from
                    // jumping back to it.
                    OfflineModel.Instance.gotoChapter = 0;
                }
                else
                {
                    comn.page = _c.getPageContentByIndex()[0];
                }

                epubsp.loadPage(ReaderViewModel.Instance.currPageIndex);
                try
                {
                    // epubsp.prevClicked is passed as toLastPage so that listeners can open at the
                    // chapter's end when the reader arrived backwards; listener exceptions are
                    // swallowed so bookmarkCheck still runs.
                    if (currentPagePositionEvent != null)
                    {
                        currentPagePositionEvent(epubsp.prevClicked);
                    }
                }
                catch (Exception ex)
                {

                }

                epubsp.bookmarkCheck();

            }
        }

        void epubPageInitComn_ErrorEvent(string msg)
        {

        }

        /// <summary>
        /// Same three steps as the other jumps: announce loading, move the controller's index, then
        /// load through the gated loadPage.
        /// </summary>
        internal void loadFirstPage()
        {
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            _c.gotoFirstPage();
            loadPage();
        }

        internal void loadLastPage()
        {
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            _c.gotoLastPage();
            loadPage();
        }

        /// <summary>
        /// The font is always pushed to the view. The stored font in both models is updated, and
        /// pages are recalculated, only when it differs; reapplying "Georgia" over "Georgia" skips
        /// recalculation.
        /// </summary>
        internal void fontChange(string font)
        {
            epubsp.fontChange(font);

            if (ReaderViewModel.Instance.font != font)
            {
                ReaderViewModel.Instance.font = font;
                OfflineModel.Instance.ePubfont = ReaderViewModel.Instance.font;
                epubsp.PageRecalculation();
            }
            
        }

        internal void marginChange(ePubMargin margin)
        {
            epubsp.marginChange(margin);
        }

        /// <summary>
        /// The chapter grid is hidden here; scrollMode does not show it again, and that happens on
        /// the next epubsp_PageLoaded outside swipe mode.
        /// </summary>
        internal void swipeMode()
        {
            epubsp.swipeMode();
            ver_chapter_grid.Visibility = Visibility.Hidden;
        }

        internal void scrollMode()
        {
            epubsp.scrollMode();
        }

        internal void SetZoom()
        {
            epubsp.SetZoom();
        }

        /// <summary>
        /// Reapplies the stored font and zoom once the view reports it has loaded; the flag is
        /// ignored.
        /// </summary>
        void OnLoadingCompletedEvent(bool iscompleted)
        {
            fontChange(ReaderViewModel.Instance.font);
            SetZoom();
        }

        /// <summary>
        /// The value goes straight to the controller; SliderPage passes the current chapter number
        /// here.
        /// </summary>
        internal void gotoPage(int val)
        {
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            _c.gotoPage(val);
            loadPage();
        }

        /// <summary>
        /// TOC targets may carry a fragment. For example, "ch05.xhtml#sec2" navigates to
        /// "ch05.xhtml" and stores "sec2" as the view's chapter position. Only the parts before and
        /// after the first '#' are used. fromToc is set before navigating so the view can tell this
        /// load came from the contents.
        /// </summary>
        internal void navigateToEpubPage(string val)
        {
            Console.WriteLine("Val :: " + val);
            epubsp.fromToc = true;
            if (val.Contains("#"))
            {
                Console.WriteLine("True");
                string[] removeId = val.Split('#');
            
                val = removeId[0];
                Console.WriteLine(removeId[0] + " // " + removeId[1]);
                epubsp.currChapterPosition = removeId[1];
                
                
            }
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            _c.navigateToPage(val);
            loadPage();
        }

        internal void print()
        {
            epubsp.print();
        }

        #endregion



        /// <summary>
        /// Value changes are only forwarded once the first page has loaded, which filters out the
        /// change raised while the slider is built.
        /// </summary>
        private void pageSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!startup)
            {
                
                if(SliderChangeEvent!=null) SliderChangeEvent(sender, e);
            }
        }

        private void Line_Loaded(object sender, RoutedEventArgs e)
        {
          
        }

        private void vertical_sliderCear()
        {
            for (int i = 0; i < ver_chapter_grid.Children.Count; i++)
            {              
                UIElement element = ver_chapter_grid.Children[i];
                if (element.GetType() == typeof(Slider))
                {
                    ver_chapter_grid.Children.Remove(element);
                }
            }
        }

        /// <summary>
        /// Replaces every merged dictionary with the given one, then passes the same dictionary to
        /// the view so both use one theme.
        /// </summary>
        public void ModeChange(ResourceDictionary res)
        {
            this.Resources.MergedDictionaries.Clear();
            this.Resources.MergedDictionaries.Add(res);
            epubsp.ModeChange(res);
        }
        /// <summary>
        /// Replaces any existing slider with a new vertical one whose range is 0 to totalChapter-1,
        /// and starts it at the top. Chapter number is Maximum - Value + 1; with Maximum 9, Value 9
        /// is chapter 1 and Value 0 is chapter 10. Handlers are attached before Value is set, so
        /// that assignment raises ValueChanged, which only reaches SliderChangeEvent after startup.
        /// </summary>
        private void vertical_sliderMarking()
        {
            vertical_sliderCear();
            ResourceDictionary rd = (ResourceDictionary)Application.LoadComponent(new Uri(OfflineModel.Instance.AssemblyName + ";component/Style/EPubToolbarStyle.xaml", System.UriKind.RelativeOrAbsolute));

            ver_slider = new Slider()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = 6,
                Style = (Style)rd["Vertical_Slider"],
                Orientation = Orientation.Vertical,
                Minimum = 0,
                Margin = new Thickness(10, 0, 0, 0),
                Maximum = ReaderViewModel.Instance.totalChapter() - 1,
                Height = ver_sliderLine.ActualHeight,
            };

            ver_slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(pageSlider_ValueChanged);
            ver_slider.MouseEnter += new MouseEventHandler(verSlider_MouseEnter);
            ver_slider.MouseLeave += new MouseEventHandler(verSlider_MouseLeave);
            ver_slider.Value = ver_slider.Maximum;
            ver_chapter_grid.Children.Add(ver_slider);
        }

        /// <summary>
        /// Raises verticalSliderMouseLeave only if the slider now points at a different chapter
        /// than on entry, and passes the chapter number captured on entry.
        /// </summary>
        private void verSlider_MouseLeave(object sender, MouseEventArgs e)
        {
            
            var s = sender as Slider;
            
            if (chapterNo != (int)s.Maximum - (int)s.Value + 1)
            {
                if(verticalSliderMouseLeave!=null) verticalSliderMouseLeave(chapterNo);
            }
        }

        /// <summary>
        /// Records the chapter under the slider's current value, using the same Maximum - Value + 1
        /// mapping.
        /// </summary>
        private void verSlider_MouseEnter(object sender, MouseEventArgs e)
        {
           
            var s = sender as Slider;
            chapterNo = (int)s.Maximum - (int)s.Value + 1;
        }

        void docCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Clears earlier marks and draws one 6x10 splitter image per chapter slot, using the same
        /// spacing as the bookmark marks. For example, eachLine 50 places splitters at 112, 160,
        /// 208 and so on, each with a left margin of 10.
        /// </summary>
        private void chapterMarking()
        {
            clearNotifications();
            int chapterCount = ReaderViewModel.Instance.totalChapter() - 2;

            if (chapterCount == 0) return;
            long eachLine = Convert.ToInt64(ver_sliderLine.ActualHeight) /  chapterCount;
            Double height = eachLine*2;
            height += 12;

            for (int i = 0; i < chapterCount; i++)
            {
                Border mybd = new Border();
                mybd.Width = 6;
                mybd.Height = 10;
                mybd.Background = Brushes.Transparent;
                mybd.VerticalAlignment = VerticalAlignment.Top;
                mybd.BorderThickness = new Thickness(0);
                mybd.BorderBrush = Brushes.Transparent;

                Image img = new Image();
                img.Source = new BitmapImage(new Uri(@"pack://application:,,,/Images/imgPageSplitterUp.jpg", UriKind.RelativeOrAbsolute));
                img.Width = 6;
                img.Height = 10;
                img.HorizontalAlignment = HorizontalAlignment.Center;
                img.VerticalAlignment = VerticalAlignment.Center;
                img.Stretch = Stretch.UniformToFill;                
                mybd.Child = img;
                
                double y = height;
                mybd.Margin = new Thickness(10, y , 0, 0);
                ver_chapter_grid.Children.Add(mybd);

                height += (eachLine -2);
            }

        }

        /// <summary>
        /// Removes every grid child that is not a Button, Line or DockPanel, such as marks,
        /// splitters and sliders, and skips the work when exactly three children remain. Removing
        /// by forward index shifts the next child into the current slot, where the inner loop does
        /// not look again, so the sweep is repeated three times to catch those.
        /// </summary>
        public void clearNotifications()
        {
            if (ver_chapter_grid.Children.Count != 3)
            {
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < ver_chapter_grid.Children.Count; j++)
                    {
                        UIElement _getElement = ver_chapter_grid.Children[j];
                        if (_getElement.GetType() != typeof(Button) && _getElement.GetType() != typeof(Line) && _getElement.GetType() != typeof(DockPanel))
                        {
                            ver_chapter_grid.Children.Remove(_getElement);
                        }
                    }
                }
            }
        }

        #region Slider Control

        /// <summary>
        /// Moves to the next chapter and resets the in-chapter page offset to 1, its first page.
        /// </summary>
        public void NextChapter()
        {
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            OfflineModel.Instance.EPubPageOffset = 1;
            _c.updateIndexPlus();
            loadPage();
        }

        /// <summary>
        /// EPubPageOffset holds the 1-based target page in the current chapter and is copied into
        /// gotoPage. When a chapter reload is needed, the whole chapter is reloaded. Otherwise the
        /// last-read page is saved, the view jumps to 0-based page gotoPage-1 (offset 5 gives index
        /// 4), gotoPage is cleared to 0, and listeners are told not to go to the last page.
        /// </summary>
        public void SliderPage(Boolean chapterLoadReq)
        {
            OfflineModel.Instance.sliderNavigation = true;
            OfflineModel.Instance.gotoPage = OfflineModel.Instance.EPubPageOffset;
            OfflineModel.Instance.EPubPageOffset = OfflineModel.Instance.gotoPage;
            if (chapterLoadReq) gotoPage(OfflineModel.Instance.curEPubChapter);
            else
            {
                BooksDetailsCommand comn = new BooksDetailsCommand();
                comn.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);
                epubsp.gotoPage(OfflineModel.Instance.gotoPage - 1);
                OfflineModel.Instance.gotoPage = 0;

                if (currentPagePositionEvent != null)
                {
                    currentPagePositionEvent(false);
                }
                
                
                
            }
        }

        #endregion

        #region Page Navigation Contorl

        /// <summary>
        /// Stops at the book's end: the last chapter outside swipe mode, or the last chapter
        /// scrolled to its final page in swipe mode. In swipe mode, a true result from the view's
        /// nextPage is treated as leaving the chapter, so the next chapter loads at offset 1.
        /// Otherwise the page offset advances within the chapter and is saved. Outside swipe mode
        /// every step is a whole chapter.
        /// </summary>
        public void NextPage()
        {
            if (ReaderViewModel.Instance.currPageIndex >= ReaderViewModel.Instance.totalChapter() - 1 && (!OfflineModel.Instance.epubSwipeMode || epubsp.scrollValue >= epubsp.pages)) return;
            if (OfflineModel.Instance.epubSwipeMode)
            {
                if (epubsp.nextPage())
                {                   
                    if (loadingCompletedEvent != null) loadingCompletedEvent(false);
                    _c.updateIndexPlus();
                    OfflineModel.Instance.EPubPageOffset = 1;
                    loadPage();
                }
                else
                {
                    try
                    {
                        // The offset is bounded by the current chapter's page count (epubPageList
                        // is indexed by chapter-1). With 12 pages, 11 becomes 12, 12 stays 12, and
                        // 15 is clamped to 12. If the lookup throws, the offset is simply
                        // incremented.
                        if (OfflineModel.Instance.EPubPageOffset < OfflineModel.Instance.epubPageList[OfflineModel.Instance.curEPubChapter - 1])
                        {
                            OfflineModel.Instance.EPubPageOffset += 1;
                        }
                        else
                        {
                            if (OfflineModel.Instance.EPubPageOffset > OfflineModel.Instance.epubPageList[OfflineModel.Instance.curEPubChapter - 1])
                                OfflineModel.Instance.EPubPageOffset = OfflineModel.Instance.epubPageList[OfflineModel.Instance.curEPubChapter - 1];
                        }
                    }
                    catch (Exception e)
                    {
                        OfflineModel.Instance.EPubPageOffset += 1;
                    }
                    
                    BooksDetailsCommand comn = new BooksDetailsCommand();
                    comn.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);
                    // Listeners are only notified when the view does not still need to recalculate
                    // pages.
                    if (!epubsp.isNeedPageCalculation)
                    {
                        if (currentPagePositionEvent != null)
                        {
                            currentPagePositionEvent(false);
                        }
                    }
                }
            }               
            else
            {
                if (loadingCompletedEvent != null) loadingCompletedEvent(false);
                OfflineModel.Instance.EPubPageOffset = 1;
                _c.updateIndexPlus();
                loadPage();
            }
        }

        /// <summary>
        /// Moves to the previous chapter and resets the in-chapter offset to 1, its first page.
        /// </summary>
        public void PreviousChapter()
        {
            if (loadingCompletedEvent != null) loadingCompletedEvent(false);
            OfflineModel.Instance.EPubPageOffset = 1;
            _c.updateIndexMinus();
            loadPage();
        }

        /// <summary>
        /// Mirrors NextPage: it stops at the first chapter when scrolling is off or the view is on
        /// its first page. In swipe mode the offset decreases but never goes below 1, the new
        /// position is saved, and a true result from prevPage loads the previous chapter instead.
        /// </summary>
        public void PreviousPage()
        {
            if (ReaderViewModel.Instance.currPageIndex <= 0 && (!OfflineModel.Instance.epubSwipeMode || epubsp.scrollValue <= 1)) return;
            if (OfflineModel.Instance.epubSwipeMode)
            {
                if (epubsp.prevPage())
                {
                    if (loadingCompletedEvent != null) loadingCompletedEvent(false);
                    _c.updateIndexMinus();
                    OfflineModel.Instance.EPubPageOffset = 1;
                    loadPage();
                }
                else
                {
                    if (OfflineModel.Instance.EPubPageOffset > 1)
                        OfflineModel.Instance.EPubPageOffset--;
                    else OfflineModel.Instance.EPubPageOffset = 1;
                    BooksDetailsCommand comn = new BooksDetailsCommand();
                    comn.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);
                    if (!epubsp.isNeedPageCalculation)
                    {
                        if (currentPagePositionEvent != null)
                        {
                            currentPagePositionEvent(false);
                        }
                    }
                }
            }
            else
            {
                if (loadingCompletedEvent != null) loadingCompletedEvent(false);
                OfflineModel.Instance.EPubPageOffset = 1;
                _c.updateIndexMinus();
                loadPage();
            }
        }

        #endregion

        internal void clearSearchHighlight()
        {
            epubsp.clearSearchHighlight();
        }
        /// <summary>
        /// Fixed-layout audio controls forward a command name and an argument to the shared
        /// Offline.epubView.
        /// </summary>
        internal void playAudio()
        {
            Offline.epubView.Control("playAudio", "");
        }

        internal void pauseAudio()
        {
            Offline.epubView.Control("pauseAudio", "");
        }
        internal void stopAudio()
        {
            Offline.epubView.Control("stopAudio", "");
        }

        /// <summary>
        /// Zoom commands for fixed-layout books use zoomControl rather than Control, with an empty
        /// argument for zoomIn and zoomOut.
        /// </summary>
        internal void ZoomValue(string val)
        {
            Offline.epubView.zoomControl("ZoomValue", val);
        }

        internal void zoomOut()
        {
            Offline.epubView.zoomControl("zoomOut", "");
        }
        internal void zoomIn()
        {
            Offline.epubView.zoomControl("zoomIn", "");
        }

        /// <summary>
        /// Page, volume and TOC commands for fixed-layout books pass their string argument through
        /// unchanged.
        /// </summary>
        internal void epubViewGotopage(string idref)
        {
            Offline.epubView.Control("gotoPage", idref);
        }

        internal void volumeChange(string volume)
        {
            Offline.epubView.Control("volumeChange", volume);
        }

        internal void fixLauoutNextPage()
        {
            Offline.epubView.Control("nextPage", "");
        }

        internal void fixLauoutPreviousPage()
        {
            Offline.epubView.Control("previousPage", "");
        }

        internal void epubViewTOCNavigation(string str)
        {
            Offline.epubView.Control("tocNavigation", str);
        }

        public delegate void DocumentClickedHandler(string s);

        public delegate void readerToGalleryHandle(string val);
        public delegate void LastPageHandler();

        public delegate void bookmarkStatusHandler(Boolean Enabled);
        public delegate void horizontalSliderHandler();

        public delegate void SliderMouseLeave(int ChapterNo);

        public delegate void SliderChangeEventHandler(object sender, EventArgs e);

        public delegate void EPUBLoaded(object sender, RoutedEventArgs e);

        /// <summary>
        /// Listeners receive false after in-chapter page moves, and the view's prevClicked flag
        /// after loadPage.
        /// </summary>
        public delegate void currentPagePosition(bool toLastPage);
    }
}
