/*
 * Shows one downloaded book as a PDF inside a reader control. The constructor starts the PDF
 * library and registers a custom handler for the "Standard" security filter. It then builds the
 * book's file path from the current book's site, user and asset ids and, under some conditions,
 * decrypts the file to a temporary copy before opening it. Most handlers reach the viewer by
 * casting PDFGrid.Children[0], so that child's position is assumed throughout; note icon overlays
 * sit after it. A PDFSideView reports bookmark and note deletions back here so the viewer's slider
 * markers are redrawn, and ViewLoaded sets print availability and records an open event through
 * the insight commands.
 */
using Ionic.Zip;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using pdftron;
using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.SDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Media;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Pdf;
using WinOfflineReader.ViewModel;
using static pdftron.PDF.PDFViewWPF;
using pdftron.PDF.Tools;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using System.Security.RightsManagement;
using System.Windows.Media.Animation;
using System.Data;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Threading;
using System.Data.SQLite;
using System.Windows.Documents;
using Newtonsoft.Json.Linq;
using System.Xml.Linq;
using System.Security.Policy;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {
        private TimeSpan clicktime;
        private Button bt;

        /// <summary>
        /// Handlers are stored on the element through AddHandler and RemoveHandler with
        /// FullScreenEvent, so they take part in WPF event routing instead of being held in a
        /// delegate field.
        /// </summary>
        public event RoutedEventHandler FullScreen
        {
            add
            {
                AddHandler(FullScreenEvent, value);
            }
            remove
            {
                RemoveHandler(FullScreenEvent, value);
            }
        }
        private pdftron.PDF.PDFViewWPF.Selection _currentSearchSelection;
        bool dragged = false;
        private double x, y;
        /// <summary>
        /// onMousemove sets this to true when the pointer is over a non-link annotation on a page
        /// that already has a text selection.
        /// </summary>
        bool overlapped = false;
        TabItem _currentTab;
        private PDFViewControl _currentViewer;
        public PDFSideView sideView;
        public event ReaderEventHandler ReaderEvent;

        //findTextDialog
        private FindTextDialog _findTextDialog; //current instance of the find text dialog box
        /// <summary>
        /// onMousemove declares a local of the same name, which hides this field inside that
        /// method.
        /// </summary>
        private Annot annot = null;

        public FindTextDialog FindTextDialog
        {
            get { return _findTextDialog; }
            set { _findTextDialog = value; }
        }

        public Markup CurrentMarkup { get; set; }

        /// <summary>
        /// The setter will not show the highlight popup while the note grid is visible. If gridNote
        /// is Visible, any assigned value collapses gridhighlight instead. The getter reads
        /// gridhighlight directly, so setting Visible can still read back as Collapsed.
        /// </summary>
        public Visibility HighlightpopupVisiblity
        {
            get
            {
                return gridhighlight.Visibility;
            }
            set
            {
                if (gridNote.Visibility == Visibility.Visible)
                {
                    gridhighlight.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gridhighlight.Visibility = value;
                }
            }
        }
        bool popoutClicked = false;
        bool ToNote = false;
        bool ToHighlight = false;
        public bool clickfromLink = false;
        System.Windows.Point ViewPoint;
        bool isSideBarVisible = false;
        //for application settings
        ObservableCollection<PdfSettings> settingsItems = new ObservableCollection<PdfSettings>();
        bool bookmarked = false;
        List<System.Windows.Shapes.Rectangle> _onScreenSelection = new List<System.Windows.Shapes.Rectangle>();

        bool note_clicked = false, copy_clicked = false;
        bool isSinglePage = false, coverEnable = false, swipeEnable = false;
        float remainPercentage = 0.0f;
        int percentageToPages = 0;
        int note_color = 6;
        bool annotEdit = false;
        string annotType = "";
        string annotid = "";

        /// <summary>
        /// Holds the decrypted copy's path once the constructor has made one. It stays empty when
        /// the book is opened from its stored file.
        /// </summary>
        String cpPdfPath = "";
        private bool _sliderShouldForwardValue = true;

        /// <summary>
        /// Field initializers run before the constructor body, so this reads OfflineModel's list at
        /// construction time.
        /// </summary>
        string[] stopWords = OfflineModel.Instance.stopWords;
        /// <summary>
        /// The order of steps matters here. PDFNet must be initialized and the security handler
        /// registered before OpenPDF runs, and InitializeComponent must run before any XAML-named
        /// element such as slider_zoom or gridhighlight is used.
        /// </summary>
        public PdfView()
        {
            try
            {
                PDFNet.Initialize("YOUR_PDFNET_LICENSE_KEY");
                // 1 * 100 * 1024 * 1024 = 104,857,600 bytes, which is 100 MiB of viewer cache.
                PDFNet.SetViewerCache(1 * 100 * 1024 * 1024, false);
            }
            catch (PDFNetException e)
            {
                // A failed initialization is only written to the console, and construction
                // continues.
                Console.WriteLine("MCG::-----" + e.ToString());
            }
            dragged = false;
            // The shared history is emptied each time a view is built.
            OfflineModel.Instance.History.Clear();

            //Register the custom security descriptor
            PDFViewWPFSecurityHandler.MainWindow = this;
            CreateDelegate securityHandler = new CreateDelegate(PDFViewWPFSecurityHandler.Create);
            SecurityManagerSingleton.Instance().RegisterSecurityHandler("Standard", new SecurityDescriptor("Standard Security", securityHandler));
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(ViewLoaded);
            slider_zoom.ValueChanged += new RoutedPropertyChangedEventHandler<Double>(slider_zoom_ValueChanged);

            //enter event
            txtbox_zoom.KeyDown += new KeyEventHandler(txtbox_zoom_KeyDown);
            txtbox_pagenum.KeyDown += new KeyEventHandler(txtbox_pagenum_KeyDown);

            // The viewer's events are wired before the document is opened.
            PDFViewControl obj = new PDFViewControl(this);
            obj.popOutEvent += new PDFViewControl.popOut(popOut);
            obj.LayoutChangedEvent += new PDFViewControl.LayoutChanged(LayoutChanged);
            obj.scrollViewChangedEvent += new PDFViewControl.scrollViewChanged(PDFScroll_changed);
            obj.pageChangedEvent += new PDFViewControl.pageChanged(pageChanged);
            obj.SizeChanged += new SizeChangedEventHandler(size_changed);
            obj.MouseLeftButtonUp += new MouseButtonEventHandler(ViewMouseLeftbuttonUp);
            obj.MouseLeftButtonDown += new MouseButtonEventHandler(ViewMouseLeftbuttonDown);
            obj.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(onMousemove);

            var pdfpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + System.IO.Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + "\\" + System.IO.Path.DirectorySeparatorChar + ReaderViewModel.Instance.Book.site_id +
                              '\\' + ReaderViewModel.Instance.Book.user_id + '\\' + ReaderViewModel.Instance.Book.dams_id + '\\' + "pdf-" + ReaderViewModel.Instance.Book.dams_id + ".pdf";
            // Decryption runs only when no copy exists yet, applyrule is not "0", and Scholar mode
            // is off. The viewer then opens the decrypted copy in place of the stored file.
            if (cpPdfPath == "" && ReaderViewModel.Instance.Book.applyrule != "0" && !OfflineModel.Instance.Scholar)
            {
                pdfpath = decryptCPPdfContent(pdfpath);
                cpPdfPath = pdfpath;
            }
            // LoadViewer is skipped when OpenPDF returns false. If PDFGrid then lacks a
            // PDFViewControl as its first child, ViewLoaded's catch shows Book_Error and goes back
            // to the shelf.
            if (obj.OpenPDF(pdfpath))
            {
                LoadViewer(obj, pdfpath);
            }
            // The highlight popup's background comes from a packed image resource. UniformToFill
            // fills the grid and crops whatever overflows.
            ImageBrush highlightBackgrd = new ImageBrush();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBg.png"));
            highlightBackgrd.ImageSource = img.Source;
            highlightBackgrd.Stretch = Stretch.UniformToFill;
            gridhighlight.Background = highlightBackgrd;



            // The side panel is built on the same view as the viewer (obj.Current_View). Its
            // deletion events are wired here so markers get refreshed.
            sideView = new PDFSideView();
            sideView.bookmarkDeletedEvent += new PDFSideView.bookmarkDeleted(bookmarkDeleted);
            sideView.noteDeletedEvent += new PDFSideView.noteDeleted(noteDeleted);
            sideView.createTabs(obj.Current_View);
            sidebarGrid.Children.Add(sideView);

            // Relevancy ordering starts out selected: its label is colored and the chapter option
            // is hidden.
            ByRelevancy.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0F5DD5"));
            OfflineModel.Instance.chapterVisibilty = Visibility.Collapsed;
            OfflineModel.Instance.relevencyVisibilty = Visibility.Visible;

            // Citation starts Hidden, which keeps its layout space. The publisher check below
            // switches it to Collapsed, which frees that space.
            btnCitation.Visibility = Visibility.Hidden;

            // Each popup action is shown or collapsed from its own feature flag on OfflineModel.
            if (OfflineModel.Instance.noteFeautureEnabled)
            {
                note.Visibility = Visibility.Visible;
            }
            else
            {
                note.Visibility = Visibility.Collapsed;
            }

            if (OfflineModel.Instance.highlightFeautureEnabled)
            {
                Txthighlight.Visibility = Visibility.Visible;
            }
            else
            {
                Txthighlight.Visibility = Visibility.Collapsed;
            }
            if (OfflineModel.Instance.copyFeautureEnabled)
            {
                TxtCopy.Visibility = Visibility.Visible;
            }
            else
            {
                TxtCopy.Visibility = Visibility.Collapsed;
            }

            // HLine shows only when note and highlight are both enabled, and CLine only when copy
            // and highlight both are. If either feature of a pair is off, that divider is
            // collapsed.
            if (OfflineModel.Instance.noteFeautureEnabled && OfflineModel.Instance.highlightFeautureEnabled)
            {
                HLine.Visibility = Visibility.Visible;
            }
            else
            {
                HLine.Visibility = Visibility.Collapsed;
            }

            if (OfflineModel.Instance.copyFeautureEnabled && OfflineModel.Instance.highlightFeautureEnabled)
            {
                CLine.Visibility = Visibility.Visible;
            }
            else
            {
                CLine.Visibility = Visibility.Collapsed;
            }

            if (OfflineModel.Instance.bookmarkFeautureEnabled)
            {
                bookmarkGrid.Visibility = Visibility.Visible;
            }
            else
            {
                bookmarkGrid.Visibility = Visibility.Collapsed;
            }

            if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
            {
                btnCitation.Visibility = Visibility.Collapsed;
            }
        }

        String decryptCPPdfContent(String pdfPath)
        {
            if (pdfPath.Contains("file://"))
            {
                pdfPath = pdfPath.Remove(0, 7);
            }
            String directory = System.IO.Path.GetDirectoryName(pdfPath);
            String destFilePath = directory + @"\tp" + System.IO.Path.GetExtension(pdfPath);
            SymetricDEncrypt.DecryptFile(pdfPath, destFilePath);
            return destFilePath;
        }

        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "ViewLoaded DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });

            try
            {
                // If the first child is missing or is not a PDFViewControl, the catch logs the
                // error, shows a toast and calls the shelf handler with null arguments. The print
                // section below still runs afterwards.
                PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];
                viewControl.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

                Focus();
            }
            catch (Exception ex)
            {
                System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "ViewLoaded Catch Error" + ex.ToString() + " DateTime ::" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") });
                Utils.Toast.Show(Properties.Resources.Book_Error);
                btnPdfShelf_Click(null, null);

            }

            #region Print button
            // Print is enabled when either column converts to true. A DBNull value counts as
            // false, and with no rows the button stays disabled at 0.2 opacity.
            bool printEnabled = false;
            DataTable dtPrintEnabled = DBQueryManager.Instance.pdfPrintEnabled(ReaderViewModel.Instance.Book.user_id, ReaderViewModel.Instance.Book.dams_id);
            Console.WriteLine(dtPrintEnabled.Rows.Count.ToString());
            if (dtPrintEnabled != null && dtPrintEnabled.Rows.Count > 0)
            {
                bool printEnabled1 = false; bool printEnabled2 = false;
                Console.WriteLine(dtPrintEnabled.Rows[0]["printEnabled"].ToString() + " // " + dtPrintEnabled.Rows[0]["print_enabled"].ToString());
                if (!(dtPrintEnabled.Rows[0]["print_enabled"] is DBNull))
                {
                    printEnabled1 = System.Convert.ToBoolean(dtPrintEnabled.Rows[0]["print_enabled"]);
                }
                if (!(dtPrintEnabled.Rows[0]["printEnabled"] is DBNull))
                {
                    printEnabled2 = System.Convert.ToBoolean(dtPrintEnabled.Rows[0]["printEnabled"]);
                }
                Console.WriteLine(printEnabled2 + " || " + printEnabled1);
                if (printEnabled1 || printEnabled2)
                {
                    printEnabled = true;
                }
            }
            if (printEnabled)
            {
                btnPrint.IsEnabled = true;
                btnPrint.Opacity = 1;
            }
            else
            {
                btnPrint.IsEnabled = false;
                btnPrint.Opacity = 0.2;
            }

            #endregion


            // For this publisher a BOOKREAD event is built. It uses the first account's username
            // as the user id and the current book's site, asset and format.
            if (OfflineModel.Instance.pub_Name == Properties.Resources.zalleNor_Reader)
            {

                string userId = "";
                userId = BookShelfViewModel.Instance.Accounts[0].username.ToString();
                ZallenorInsightModel getAllElIns = new ZallenorInsightModel();
                
                getAllElIns.damsId = ReaderViewModel.Instance.Book.dams_id;
                getAllElIns.userId = userId;
                getAllElIns.siteId = ReaderViewModel.Instance.Book.site_id;
                getAllElIns.fileFormat = ReaderViewModel.Instance.Book.fileformat;
                getAllElIns.event_type = ZallenorInsightsType.BOOKREAD.Value;
                getAllElIns.eventTime = DateConversion.Instance.Millis;

                // The shelf entry is matched on the asset id compared as a string and on the site
                // id. It supplies the ISBN, file size and insight tenant and site ids.
                BSBookModel _book = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);

                string isbn10 = _book.ISBN10.ToString();
                // ISBN13 replaces ISBN10 when ISBN10 is "0" or empty.
                if (isbn10 == "0" || string.IsNullOrEmpty(isbn10))
                    isbn10 = _book.ISBN13.ToString();

                getAllElIns.isbn = isbn10;
                getAllElIns.fileSize = _book.filesize;
                getAllElIns.tenantId = _book.insightTenantId;
                getAllElIns.insight_SiteId = _book.insightsSiteId;
                   
                ZallenorInsightCommand zallenorInsightcmd = new ZallenorInsightCommand();
                zallenorInsightcmd.DataModel = getAllElIns;
                zallenorInsightcmd.CompleteEvent += new AbstractCommand.Complete(zallenorInsightCmd_CompleteEvent);
                zallenorInsightcmd.ErrorEvent += new AbstractCommand.Error(zallenorInsightCmd_ErrorEvent);
                zallenorInsightcmd.setOfflineInsight(getAllElIns);
            }

            // Scholar mode records a BOOKOPEN event with metric ITEMREQUEST. Unlike the branch
            // above, UserId comes from Book.user_id, tenant and site come from OfflineModel, and
            // chapter and section titles both take the book title.
            if (OfflineModel.Instance.Scholar)
            {
                string userId = "";
                userId = BookShelfViewModel.Instance.Accounts[0].username.ToString();
                ScholarInsightModel getAllSchlrIns = new ScholarInsightModel();
                
                getAllSchlrIns.DamsId = ReaderViewModel.Instance.Book.dams_id;
                getAllSchlrIns.UserId = ReaderViewModel.Instance.Book.user_id;
                getAllSchlrIns.SiteId = ReaderViewModel.Instance.Book.site_id;
                getAllSchlrIns.FileFormat = ReaderViewModel.Instance.Book.fileformat;
                getAllSchlrIns.Event_type = ScholarInsightType.BOOKOPEN.Value;
                getAllSchlrIns.EventTime = DateConversion.Instance.Millis;

                BSBookModel _sbook = BooksViewModel.Instance.BookArrColl.FirstOrDefault(
                x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);

                string isbn10 = _sbook.ISBN10.ToString();
                if (isbn10 == "0" || string.IsNullOrEmpty(isbn10))
                    isbn10 = _sbook.ISBN13.ToString();
                getAllSchlrIns.Isbn = isbn10;
                getAllSchlrIns.TenantId = OfflineModel.Instance.TenantId;
                getAllSchlrIns.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
                getAllSchlrIns.PublishDate = _sbook.published_date_str;
                getAllSchlrIns.InstitutionId = _sbook.institution_id;
                getAllSchlrIns.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
                
                getAllSchlrIns.ChapterTitle = ReaderViewModel.Instance.Book.title;
                getAllSchlrIns.SectitonTitle = ReaderViewModel.Instance.Book.title;
                // The page recorded is the page the reader was asked to open, read from gotoPage.
                getAllSchlrIns.PageNumber = OfflineModel.Instance.gotoPage.ToString();
                getAllSchlrIns.MetricType = ScholarInsightType.ITEMREQUEST.Value;
                getAllSchlrIns.SearchKeyword = "";
                getAllSchlrIns.AppUUID = ReaderViewModel.Instance.encryptKey;
                getAllSchlrIns.SessionID = OfflineModel.Instance.SessionId;
                getAllSchlrIns.ChapterCount = "0";
                
                ScholarInsightCommand scholarInsightcmd = new ScholarInsightCommand();
                scholarInsightcmd.DataModel = getAllSchlrIns;
                // Scholar events reuse the Zallenor completion and error handlers.
                scholarInsightcmd.CompleteEvent += new AbstractCommand.Complete(zallenorInsightCmd_CompleteEvent);
                scholarInsightcmd.ErrorEvent += new AbstractCommand.Error(zallenorInsightCmd_ErrorEvent);
                scholarInsightcmd.SetOfflineInsight(getAllSchlrIns);

                // A FIRSTPAGECLICK event follows once the open event has been handed over.
                CCRInsightCall(ScholarInsightType.FIRSTPAGECLICK);
            }
        }
        /// <summary>
        /// Switches the tool on mouse move: pan over a valid link, text selection elsewhere. Before
        /// hit-testing, the point relative to the viewer is shifted left by the side panel's width
        /// whenever that panel is visible. For example, x 500 with a 300-wide panel is tested at x
        /// 200. Every exception is swallowed, so a failed hit test leaves the tool unchanged.
        /// </summary>
        void onMousemove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];
                if (viewControl.Current_View == null) return;
                if (viewControl.Current_View.CurrentDocument == null) return;
                System.Windows.Point pnt = e.GetPosition(viewControl);
                double width = 0;
                if (sideView.IsVisible)
                    width = sideView.ActualWidth;
                Obj obj = viewControl.Current_View.GetAnnotationAt(pnt.X - width, pnt.Y);
                int page = viewControl.Current_View.GetPageNumberFromScreenPt(pnt.X - width, pnt.Y);
                if (obj != null)
                {
                    Annot annot = new Annot(obj);
                    if (annot.GetType() == Annot.Type.e_Link)
                    {
                        Link link = new Link(annot);
                        pdftron.PDF.Action linkAction = link.GetAction();

                        if (linkAction.IsValid())
                        {
                            // Pan is chosen only when the page under the pointer has no text
                            // selection, so an existing selection is not disturbed.
                            if (!viewControl.Current_View.HasSelectionOnPage(page))
                                viewControl.ToolManager.CreateTool(ToolManager.ToolType.e_pan, null);
                        }
                    }
                    else
                    {
                        if (viewControl.Current_View.HasSelectionOnPage(page))
                            overlapped = true;
                    }
                }
                else
                {
                    // With nothing under the pointer, the pan tool is replaced by text selection;
                    // any other tool is left as it is.
                    if (viewControl.ToolManager.CurrentTool.ToolMode == ToolManager.ToolType.e_pan)
                    {
                        viewControl.ToolManager.CreateTool(ToolManager.ToolType.e_text_select, null);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Note icon overlays are rebuilt first, by removing them and adding them again. When the
        /// slider is loaded, its markers are cleared and redrawn. Both redraws go through
        /// BeginInvoke at the same priority, so bookmarks are drawn before notes, after the current
        /// work finishes.
        /// </summary>
        void noteDeleted()
        {
            RemoveNoteIcons();
            NoteIconSet();
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];
            if (viewControl.sliderLine.IsLoaded)
            {
                viewControl.clearNotesandBookmarks();
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    viewControl.bookmarkMarking();
                }));
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    viewControl.NoteMarking();
                }));

            }
            this.Focus();
        }
        void bookmarkDeleted()
        {
            // Shows the unmarked bookmark button, since the current page's bookmark may be the one
            // that was removed.
            btnBookmark.Visibility = Visibility.Visible;
            btnBookmarked.Visibility = Visibility.Collapsed;
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];
            if (viewControl.sliderLine.IsLoaded)
            {
                viewControl.clearNotesandBookmarks();
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    viewControl.bookmarkMarking();
                }));
                this.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    viewControl.NoteMarking();
                }));

            }
            this.Focus();
        }
        /// <summary>
        /// Moves the side panel out of the viewer's sidebar into this control's sidebarGrid and
        /// gives it fixed sizes. Both grids are cleared first because a WPF element can have only
        /// one parent, and adding it while still attached would throw. The sidebar button handler
        /// then runs and the border is shown.
        /// </summary>
        void popOut()
        {
            PDFViewControl viewControl = (PDFViewControl)PDFGrid.Children[0];
            if (viewControl != null)
            {
                popoutClicked = true;
                viewControl.CloseNavibar();
                isSideBarVisible = false;

                prevgrid.Margin = new Thickness(10, 0, 0, 0);
                sidebarGrid.Children.Clear();
                viewControl.sidebarGrid.Children.Clear();

                sideView.TOC_Tree.Height = 400;
                sideView.Width = 470;
                // The lowercase width is a separate member from the WPF Width set on the line
                // above.
                sideView.width = 390;
                sideView.noteScroll.Height = 360;
                sideView.searchBorder.Width = 450;
                sideView.SearchToc.Width = 410;
                sideView.BkGrid.Height = 445;
                sideView.HighlightGrid.Height = 445;
                sideView.NoteGrid.Height = 445;
                sidebarGrid.Children.Add(sideView);
                btnSidebar_Click(null, null);
                sidebarBorder.Visibility = Visibility.Visible;

            }
        }

        /// <summary>
        /// Keeps only child 0, the viewer, and removes every overlay after it. With four children,
        /// RemoveRange(1, 3) runs. With only the viewer it removes nothing, and on an empty grid
        /// the call is skipped. Errors are swallowed.
        /// </summary>
        public void RemoveNoteIcons()
        {
            try
            {
                PDFViewControl viewControl = PDFGrid.Children.Count > 0 ? (PDFViewControl)PDFGrid.Children[0] : null;
                if (viewControl != null)
                {
                    PDFGrid.Children.RemoveRange(1, PDFGrid.Children.Count - 1);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
