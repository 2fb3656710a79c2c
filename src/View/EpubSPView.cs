using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Gecko;
using Gecko.DOM;
using Gecko.Events;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Collections.Generic;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Model;
using MahApps.Metro.Controls;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using WinOfflineReader.Enum;
using WinOfflineReader.Utils;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using Path = System.IO.Path;
using System.Windows.Controls.Primitives;
using System.Windows.Forms.Integration;
using System.Runtime.InteropServices.ComTypes;
using System.Resources;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data.SqlTypes;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EpubSPView.xaml
    /// </summary>
    public partial class EpubSPView : System.Windows.Controls.UserControl
    {
		#region Public Events

        public event enhancedMediaClickedHandle enhancedMediaClickedEvent;
        public event EventHandler HandleVisibilityEvent;
        public event nextChapterHandle nextChapterEvent;
        public event rightKeyClickedHandler rightKeyClicked;
        public event leftKeyClickedHandler leftKeyClicked;
		public event loadingStatusHandler loadingCompletedEvent;
		public event SliderViewLoading SliderShowing;
		public event sliderUpdationHandle sliderUpdationEvent;
		public event documentClickedHandle documentClickedEvent;
		public event LastPageHandle LastPageEvent;
        public event documentLoadedHandler documentLoadedEvent;
        public event bookmarkHandle bookmarkEvent;
        public event prevChapterHandle prevChapterEvent;
        public event PageLoadedHandler PageLoaded;

        #endregion
        public string rootDirPath { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// A position from 0 to 100 within the current chapter, filled by BrowserReload.
        /// </summary>
        public double EpubPagePercentage
        {
            get { return epubPagePercentage; }
            set { epubPagePercentage = value; }
        }
        public ePubMargin Margin
        {
            get { return margin; }
            set { margin = value; }
        }
        public ObservableCollection<PageCalculateEventArgs> ReadyPages
        {
            get { return readyPages; }
            set { readyPages = value; }
        }
        public bool MarginChanged { get; set; }
        private bool startup;
        private bool toHighlight;
        public Gecko.GeckoWebBrowser browser;
        private GeckoHtmlElement currentHtmlElement;
        private int zooValue;
        private Grid popUpMenu;
        private PromtAutoHighlight popUpMenuItem;
        private GeckoRange range;
        private string randomFilePath;
        private string tmpPath;
        private ObservableCollection<EpubHighlightModel> highlightArrCol;
        private static bool isFirstinScrollMode;
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private WindowsFormsHost host;
        public int chapter;
        private bool isSizeChanged = false;
        private double browserWidth = 0;
        private string imgPath = "";
        public int scrollValue = 1;
        public double scrollFloatValue = 0;
        public bool prevClicked = false;
        public int pages = 1;
        public bool isNeedPageCalculation = true;
        public PageInfo pageCal;
        private bool contextMenuDisplaying = false;
        private bool editHighlight = false;
        private PromtAutoHighlight customPopUpview = new PromtAutoHighlight();

        public bool isDocumentLoaded = false;
		public string currChapterPosition = "";
        public bool fromToc = false;
        private int startIndex;
        private double popupX;
        private double popupY;
        private ePubMargin margin;
        private Gecko.GeckoElement myNotElement;
		private double distAB;
		private double yB;
		private bool noteEnable;
        private Gecko.GeckoElement commonStyle;
        private string selectedText = "";
        private string hilightVal = "";
        public string gotoLoacation = "";
        private double scrollTop = 0;
        private bool leftArrowClicked = false;
        private Uri urlNorViolet = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor100.png");
        private Uri urlNorBlue = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor101.png");
        private Uri urlNorGreen = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor102.png");
        private Uri urlNorYellow = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor103.png");
        private Uri urlNorRed = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor104.png");
        private Uri urlNorUnderline = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor105.png");
        private Uri urlNorNoColor = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor106.png");
        private Uri urlSelViolet = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel100.png");
        private Uri urlSelBlue = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel101.png");
        private Uri urlSelGreen = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel102.png");
        private Uri urlSelYellow = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel103.png");
        private Uri urlSelRed = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel104.png");
        private Uri urlSelUnderline = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel105.png");
        private Uri urlSelNocolor = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightSel106.png");
        private Uri urlSelNoteIco = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor108.png");
        private Uri urlSelDelete = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/imgHighlightNor109.png");
        /// <summary>
        /// Debounces resizing. It starts disabled and only runs once 1.5 seconds pass with no
        /// further SizeChanged, so dragging a window edge causes one reload instead of one per size
        /// step.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _resizeTimer = new System.Windows.Threading.DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 1500), IsEnabled = false };
        private double epubPagePercentage = 0;
        private string imageDirectory = string.Empty;
        private int endIndex = 0;
        private ObservableCollection<PageCalculateEventArgs> readyPages;
        private List<GeckoNode> ListOfGeckoNode = new List<GeckoNode>();
        private GeckoHtmlElement CopyOfColorStack;
        private GeckoHtmlElement head;
        private bool isShownUpdateNote = false;
        private bool isShownSaveNote = false;
		private bool isTxtEdited = false;

		[DllImport("user32.dll", SetLastError = true)]
        static extern Boolean PrintWindow(IntPtr hwnd, IntPtr hDC, UInt32 nFlags);

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        public EpubSPView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                // We can ignore this error.
            }

			isDocumentLoaded = false;
			host = new System.Windows.Forms.Integration.WindowsFormsHost();

			// Requires Application.Current.MainWindow to exist when this control is built. The
			// handler is attached to the main window, not to this control.
			System.Windows.Application.Current.MainWindow.SizeChanged += new SizeChangedEventHandler(sizeChanged);

			Margin = ePubMargin.Narrow;
			browser = new Gecko.GeckoWebBrowser();
            browser.TabStop = false;

			browser.DocumentCompleted += new EventHandler<GeckoDocumentCompletedEventArgs>(browser_DocumentCompleted);
			browser.ShowContextMenu += context;
            browser.Disposed += browser_Disposed;
            addListener();
			host.Child = browser;
            gridWeb.Margin = new Thickness(0, 0, 0, 0);

            popUpMenu = popUp1.Child as Grid;
            // The popup's grid must hold a PromtAutoHighlight as its first child; the highlight
            // menu events are wired to it.
            popUpMenuItem = popUpMenu.Children[0] as PromtAutoHighlight;
            popUpMenuItem.PopupClickedEvent += popUpMenuItem_PopupClickedEvent;
            popUpMenuItem.EditPopupClickedEvent += popUpMenuItem_EditPopupClickedEvent;
            popUpMenuItem.DeletePopupClickedEvent += popUpMenuItem_DeletePopupClickedEvent;
            SaveHighlightViewModel.Instance.DeletedHighlightIdEvent += Instance_DeletedHighlightIdEvent;

            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();

			dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
            System.Windows.Media.ImageBrush ib = new System.Windows.Media.ImageBrush();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();

            img.Source = new BitmapImage(new Uri("pack://application:,,,/" + OfflineModel.Instance.AssemblyName + ";component/Images/imgHighlightBg.png"));

            ib.ImageSource = img.Source;
            ib.Stretch = Stretch.Fill;

            highlightGrid.Background = ib;

            // Static, so every instance shares this value. It is true when the reader starts in
            // scroll mode.
            isFirstinScrollMode = !OfflineModel.Instance.epubSwipeMode;
            Margin = ePubMargin.Narrow;

            // Gecko reads this preference in seconds. It is the time a page script may run before
            // it is treated as unresponsive.
            GeckoPreferences.User["dom.max_script_run_time"] = 50;
            _resizeTimer.Tick += _resizeTimer_Tick;
        }

        /// <summary>
        /// Records the reading position as a percentage before reloading the chapter. Swipe mode
        /// lays pages out side by side, so the horizontal offset of the body's first client rect is
        /// used. Scroll mode uses the vertical offset. For example, a body 6000 px wide shifted to
        /// X = -1200 gives 20. If the body has no client rects, the exception is swallowed and the
        /// previous percentage is kept.
        /// </summary>
        public void BrowserReload()
        {
            try
            {
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    var left = Math.Abs(browser.Document.Body.ClientRects[0].X);
                    var totalwidth = (double)browser.Document.Body.OffsetWidth;
                    EpubPagePercentage = (left / totalwidth) * 100;
                }
                else
                {
                    var top = Math.Abs(browser.Document.Body.ClientRects[0].Y);
                    var totalheight = (double)browser.Document.Body.OffsetHeight;
                    EpubPagePercentage = (top / totalheight) * 100;
                }
            }
            catch (Exception ex)
            {
            }
            // Set before loadPage so the reload sees the change.
            MarginChanged = true;

            loadPage(chapter);
            // Only scroll mode asks for all bookmarks again after the reload.
            if(!OfflineModel.Instance.epubSwipeMode)
                BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
            // Cleared by other code once pages are counted; set here so the reloaded chapter is
            // counted again.
            isNeedPageCalculation = true;
        }

        /// <summary>
        /// The extracted image directory is removed together with the browser.
        /// </summary>
        private void browser_Disposed(object sender, EventArgs e)
        {
            DeleteImageDirectory();
        }

        /// <summary>
        /// Disposes the menu that Gecko supplies with the right-click event. Any exception from
        /// that is swallowed so a right-click never throws.
        /// </summary>
        private void context(object sender, GeckoContextMenuEventArgs e)
        {
            try
            {
                e.ContextMenu.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Only swipe mode reacts to resizing. The page grid is hidden right away and the timer is
        /// restarted on every real size change, so a burst of resizes ends in a single reload.
        /// </summary>
        private void sizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (OfflineModel.Instance.epubSwipeMode)
            {
                gridWeb.Visibility = Visibility.Hidden;
                _resizeTimer.Stop();
                if (e.PreviousSize != e.NewSize)
                {
                    _resizeTimer.IsEnabled = true;
                    _resizeTimer.Start();
                }
            }
        }

        /// <summary>
        /// Disabling the timer stops it, so each tick runs at most once. If PageInfo is busy
        /// calculating pages, no reload happens here and isSizeChanged stays true. In scroll mode
        /// the resize only raises documentLoadedEvent.
        /// </summary>
        private void _resizeTimer_Tick(object sender, EventArgs e)
        {
            _resizeTimer.IsEnabled = false;
            isSizeChanged = true;
            if (!PageInfo.IsBusy && OfflineModel.Instance.epubSwipeMode)
            {
                _resizeTimer.Stop();
                isSizeChanged = false;
                BrowserReload();
            }
            else if(!OfflineModel.Instance.epubSwipeMode)
            {
                documentLoadedEvent?.Invoke();
            }
        }

        public BitmapSource GetScreen()
        {
            //Convert window size to bitmap
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(browser.ClientRectangle.Width, browser.ClientRectangle.Height);
            System.Drawing.Rectangle rect = (System.Drawing.Rectangle)browser.Bounds;
            browser.DrawToBitmap(bmp, browser.Bounds);

            //Convert bitmap to imagesource
            IntPtr hBitmap = bmp.GetHbitmap();
            BitmapSource returnSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(hBitmap);

            // Freezing lets the bitmap be used from threads other than the one that created it.
            returnSource.Freeze();

            bmp.Dispose();
            bmp = null;

            return returnSource;
        }


        /// <summary>
        /// Runs a function that the loaded page must define. Any failure, such as no document yet
        /// or the function missing, is swallowed, so calling this early does nothing.
        /// </summary>
        public void ClearSearch()
        {
            try
            {
                using (AutoJSContext jsContext = new AutoJSContext(browser.Window))
                {


                    jsContext.EvaluateScript("MyApp_RemoveAllHighlights();", browser.Window.DomWindow);
                }

            }
            catch (Exception ex)
            {

            }
        }


        //Image capturing
        //We need window x,y (relative to screen origin) width and height so we can crop
        public BitmapSource CaptureScreen(double x, double y, double width, double height)
        {
            int X = Convert.ToInt32(x);
            int Y = Convert.ToInt32(y);
            int W = Convert.ToInt32(width);
            int H = Convert.ToInt32(height);

            //Converting our screen area to bitmap
            System.Drawing.Bitmap printscreen = new System.Drawing.Bitmap(W, H, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(printscreen as System.Drawing.Image);

            //Copy image based on the given x, y, width and height
            graphics.CopyFromScreen(X, Y, X, Y, new System.Drawing.Size(W, H));
            graphics.Dispose();

#if DEBUG
            printscreen.Save(Path.Combine(Path.GetTempPath(), "Test.png"), System.Drawing.Imaging.ImageFormat.Png);
#endif

            IntPtr hBitmap = printscreen.GetHbitmap();
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
                printscreen.Dispose();
            }
        }

        /// <summary>
        /// Captures from the screen origin to the browser's bottom-right corner, so the left and
        /// top offsets are added to the size. For example, a browser 800 px wide whose grid starts
        /// at screen X = 100 gives a width of 900. The main window must be Offline, with a
        /// ReaderView as the first child of its ViewGrid.
        /// </summary>
        public BitmapSource GetScreenInt()
        {
            //Get this windows's upper left corner for source 
            Point windowUpperLeft = gridWeb.PointToScreen(new Point(0, 0));


            return CaptureScreen(0, 0, ((System.Windows.Application.Current.MainWindow as Offline).ViewGrid.Children[0] as ReaderView).doc.epubsp.browser.Width + windowUpperLeft.X, browser.Height + windowUpperLeft.Y);
        }

        private void Instance_DeletedHighlightIdEvent(string formid)
        {
            deleteEpubHighlight(formid);
        }

        /// <summary>
        /// Turns the just-selected text into a stored highlight ("H") or note ("N"). Highlight 42
        /// gets the id "hl_42" and note 42 gets "nt_42". Nothing is drawn while a highlight is
        /// being edited or before the document has loaded.
        /// </summary>
        void ApplyEPUBHighlightsAndNotesforSelection()
        {
            int val = SaveHighlightViewModel.Instance.SelectedHLObj.highlightId;
            string val1 = SaveHighlightViewModel.Instance.SelectedHLObj.highlightvalue;
            string id = "";
            switch (SaveHighlightViewModel.Instance.SelectedHLObj.type)
            {
                case "H":
                    id = "hl_" + SaveHighlightViewModel.Instance.SelectedHLObj.highlightId.ToString();

                    if (!editHighlight && isDocumentLoaded)
                    {
						// GetElementsByClassName returns a live collection. Renaming the class
						// drops the element from "highlight gr", so index 0 always holds the next
						// unrenamed span and the loop ends once all are renamed.
						GeckoNodeCollection elements = browser.Document.GetElementsByClassName("highlight gr");
						while (elements.Length > 0)
						{
							GeckoHtmlElement e = (GeckoHtmlElement)elements[0];
							e.Id = id;
							e.ClassName = "highlight " + id;
						}
						Console.WriteLine("{0} {1} {2}", SaveHighlightViewModel.Instance.SelectedHLObj.highlightvalue, "highlight " + id,
                            SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color);
                        DoHighlight(SaveHighlightViewModel.Instance.SelectedHLObj.highlightvalue, id, SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color);
                    }
                    break;
                case "N":
                    id = "nt_" + SaveHighlightViewModel.Instance.SelectedHLObj.highlightId.ToString();
                    if (!editHighlight && isDocumentLoaded)
                    {
						GeckoNodeCollection elements = browser.Document.GetElementsByClassName("highlight gr");
						while (elements.Length > 0)
						{
							GeckoHtmlElement e = (GeckoHtmlElement)elements[0];
							e.Id = id;
							e.ClassName = "highlight " + id;
						}
						Console.WriteLine("{0} {1} {2}", SaveHighlightViewModel.Instance.SelectedHLObj.highlightvalue, "highlight " + id,
                                          SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color);
                        DoNotes(SaveHighlightViewModel.Instance.SelectedHLObj.highlightvalue, id, SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color);

                    }
                    break;
                default:
                    break;
            }
			// The selection is cleared for every type, including when nothing was drawn.
			browser.Window.Selection.RemoveAllRanges();
		}

        /// <summary>
        /// Same as the selection path, but driven by SaveHighlightObj. It also makes the saved
        /// object the selected one, so later edits and deletes act on it.
        /// </summary>
        void ApplyEPUBHighlightsAndNotesforSaved()
        {
            int val = SaveHighlightViewModel.Instance.SaveHighlightObj.highlightId;
            string val1 = SaveHighlightViewModel.Instance.SaveHighlightObj.highlightvalue;
            string id = "";
            switch (SaveHighlightViewModel.Instance.SaveHighlightObj.type)
            {
                case "H":
                    id = "hl_" + SaveHighlightViewModel.Instance.SaveHighlightObj.highlightId.ToString();

                    if (!editHighlight && isDocumentLoaded)
                    {
						GeckoNodeCollection elements = browser.Document.GetElementsByClassName("highlight gr");
						while (elements.Length > 0)
						{
							GeckoHtmlElement e = (GeckoHtmlElement)elements[0];
							e.Id = id;
							e.ClassName = "highlight " + id;
						}

						SaveHighlightViewModel.Instance.SelectedHLObj = SaveHighlightViewModel.Instance.SaveHighlightObj;
						Console.WriteLine("{0} {1} {2}", SaveHighlightViewModel.Instance.SaveHighlightObj.highlightvalue, "highlight " + id,
                            SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color);
                        DoHighlight(SaveHighlightViewModel.Instance.SaveHighlightObj.highlightvalue, id, SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color);
                    }
                    break;
                case "N":
                    id = "nt_" + SaveHighlightViewModel.Instance.SaveHighlightObj.highlightId.ToString();
                    if (!editHighlight && isDocumentLoaded)
                    {
						GeckoNodeCollection elements = browser.Document.GetElementsByClassName("highlight gr");
						while (elements.Length > 0)
						{
							GeckoHtmlElement e = (GeckoHtmlElement)elements[0];
							e.Id = id;
							e.ClassName = "highlight " + id;
						}
						SaveHighlightViewModel.Instance.SelectedHLObj = SaveHighlightViewModel.Instance.SaveHighlightObj;
						Console.WriteLine("{0} {1} {2}", SaveHighlightViewModel.Instance.SaveHighlightObj.highlightvalue, "highlight " + id,
                                          SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color);
                        // An empty note color is replaced with "transparent" in the model itself,
                        // so the saved object keeps that value.
                        if (string.IsNullOrEmpty(SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color))
                        {
                            SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color = "transparent";
                        }
                        DoNotes(SaveHighlightViewModel.Instance.SaveHighlightObj.highlightvalue, id, SaveHighlightViewModel.Instance.SaveHighlightObj.highlight_color);
                        // Scholar mode reports two insights for each note, always NOTEADD before
                        // NOTESAVE.
                        if (OfflineModel.Instance.Scholar)
                        {
                            CCRInsightCall(ScholarInsightType.NOTEADD);
                            CCRInsightCall(ScholarInsightType.NOTESAVE);
                        }
                    }
                    break;
                default:
                    break;
            }
			browser.Window.Selection.RemoveAllRanges();
		}

        /// <summary>
        /// Draws every stored highlight and note of the current page. Types other than "H" and "N"
        /// are skipped but still checked against gotoLoacation.
        /// </summary>
        void ShowHighlightsAndNotesForCurrentPageHLArray()
        {
            highlightArrCol = SaveHighlightViewModel.Instance.CurrentPageHLArray;
            for (int i = 0; i < highlightArrCol.Count; i++)
            {
                string id = string.Empty;
                
                    if (highlightArrCol[i].type == "H")
                    {
                        id = "hl_" + highlightArrCol[i].highlightId.ToString();
                        // An empty color is written back into the shared collection as
                        // "transparent", not only passed to DoHighlight.
                        if (string.IsNullOrEmpty(highlightArrCol[i].highlight_color))
                        {
                            highlightArrCol[i].highlight_color = "transparent";
                        }
                        DoHighlight(highlightArrCol[i].highlightvalue, id, highlightArrCol[i].highlight_color);
                    }
                    else if (highlightArrCol[i].type == "N")
                    {
                        id = "nt_" + highlightArrCol[i].highlightId.ToString();
                        if (string.IsNullOrEmpty(highlightArrCol[i].highlight_color))
                        {
                            highlightArrCol[i].highlight_color = "transparent";
                        }
                        DoNotes(highlightArrCol[i].highlightvalue, id, highlightArrCol[i].highlight_color);
                    }
                // A pending jump target is handled right after its own item is drawn, so the
                // element exists when it is looked up.
                if (gotoLoacation != "" && (gotoLoacation == id))
                {
                    GeckoElement element = (GeckoElement)browser.Document.GetElementById(id);
                    // If the target element is missing, the jump is dropped and the method returns
                    // at once, so items later in the list are not drawn in this pass.
                    if (element == null)
                    {
                        gotoLoacation = "";
                        return;
                    }

                    GotoIdLocation(id);
                    gotoLoacation = "";
                }
            }
        }
    }
}
