// Stand-in for PDFTron: the WPF viewer control (PDFViewWPF, with its Selection) and Highlights.
// It draws nothing and has no text layer, so nothing is ever selected: the document, current page,
// zoom, presentation and view modes are plain state, and the events are raised when that state
// changes (a rotation only raises LayoutChanged).
using System.Windows.Controls;
using pdftron.SDF;

namespace pdftron.PDF
{
    public class PDFViewWPF : ContentControl
    {
        public enum PagePresentationMode
        {
            e_single_page,
            e_single_continuous,
            e_facing,
            e_facing_continuous,
            e_facing_cover,
            e_facing_continuous_cover
        }

        public enum PageViewMode
        {
            e_fit_page,
            e_fit_width,
            e_zoom
        }

        public delegate void CurrentPageNumberChangedHandler(PDFViewWPF viewer, int currentPage, int totalPages);

        public delegate void CurrentZoomChangedHandler(PDFViewWPF viewer);

        public delegate void LayoutChangedHandler(PDFViewWPF viewer);

        public delegate void TextFindDoneHandler(PDFViewWPF viewer, bool found, Selection selection);

        /// <summary>
        /// Text selected on one page: its text and its quads (8 numbers, four x,y corners, per
        /// quad). With no text layer a selection is always empty.
        /// </summary>
        public class Selection
        {
            internal Selection()
            {
            }

            public string GetAsUnicode()
            {
                return "";
            }

            public double[] GetQuads()
            {
                return new double[0];
            }
        }

        private PDFDoc doc;
        private int currentPage;
        private double zoom = 1.0;
        private PagePresentationMode presentationMode = PagePresentationMode.e_single_continuous;
        private PageViewMode viewMode = PageViewMode.e_fit_width;

        public event CurrentPageNumberChangedHandler CurrentPageNumberChanged;

        public event CurrentZoomChangedHandler CurrentZoomChanged;

        public event LayoutChangedHandler LayoutChanged;

        public event TextFindDoneHandler FindTextFinished;

        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; } = ScrollBarVisibility.Auto;

        public PDFDoc CurrentDocument
        {
            get { return doc; }
        }

        public void SetDoc(PDFDoc document)
        {
            doc = document;
            currentPage = doc != null && doc.GetPageCount() > 0 ? 1 : 0;
            RaisePageChanged();
        }

        public PDFDoc GetDoc()
        {
            return doc;
        }

        public void CloseDoc()
        {
            SetDoc(null);
        }

        public int GetPageCount()
        {
            return doc == null ? 0 : doc.GetPageCount();
        }

        public int GetCurrentPage()
        {
            return currentPage;
        }

        /// <summary>Moves to the 1-based page number; false when the document has no such page.</summary>
        public bool SetCurrentPage(int pageNumber)
        {
            if (pageNumber < 1 || pageNumber > GetPageCount())
            {
                return false;
            }
            if (pageNumber != currentPage)
            {
                currentPage = pageNumber;
                RaisePageChanged();
            }
            return true;
        }

        public bool GotoFirstPage()
        {
            return SetCurrentPage(1);
        }

        public bool GotoLastPage()
        {
            return SetCurrentPage(GetPageCount());
        }

        public bool GotoNextPage()
        {
            return SetCurrentPage(currentPage + 1);
        }

        public bool GotoPreviousPage()
        {
            return SetCurrentPage(currentPage - 1);
        }

        public double GetZoom()
        {
            return zoom;
        }

        /// <summary>Sets the zoom factor (1 is 100 %); the view mode becomes e_zoom.</summary>
        public void SetZoom(double value)
        {
            zoom = value;
            viewMode = PageViewMode.e_zoom;
            if (CurrentZoomChanged != null)
            {
                CurrentZoomChanged(this);
            }
        }

        public PagePresentationMode GetPagePresentationMode()
        {
            return presentationMode;
        }

        public void SetPagePresentationMode(PagePresentationMode mode)
        {
            presentationMode = mode;
            RaiseLayoutChanged();
        }

        public PageViewMode GetPageViewMode()
        {
            return viewMode;
        }

        public void SetPageViewMode(PageViewMode mode)
        {
            viewMode = mode;
            RaiseLayoutChanged();
        }

        public void RotateClockwise()
        {
            RaiseLayoutChanged();
        }

        public void RotateCounterClockwise()
        {
            RaiseLayoutChanged();
        }

        /// <summary>Page points to screen points: scaled by the zoom, as no page is laid out on screen.</summary>
        public void ConvPagePtToScreenPt(ref double x, ref double y, int pageNumber)
        {
            x = x * zoom;
            y = y * zoom;
        }

        /// <summary>The page under a screen point: the current page, as pages are not laid out.</summary>
        public int GetPageNumberFromScreenPt(double x, double y)
        {
            return currentPage;
        }

        /// <summary>The SDF object of the topmost annotation of the current page under the point, or null.</summary>
        public Obj GetAnnotationAt(double x, double y)
        {
            if (doc == null)
            {
                return null;
            }
            double pageX = x / zoom;
            double pageY = y / zoom;
            Page page = doc.GetPage(currentPage);
            for (int i = page.GetNumAnnots() - 1; i >= 0; i--)
            {
                Annot annot = page.GetAnnot(i);
                if (annot.GetRect().Contains(pageX, pageY))
                {
                    return annot.GetSDFObj();
                }
            }
            return null;
        }

        /// <summary>Follows a GoTo action to its page; other actions are left to the caller.</summary>
        public void ExecuteAction(Action action)
        {
            if (action.IsValid() && action.GetType() == Action.Type.e_GoTo)
            {
                SetCurrentPage(action.GetDest().GetPage().GetIndex());
            }
        }

        /// <summary>The selection on a page: the stand-in has no text layer, so it is always empty.</summary>
        public Selection GetSelection(int pageNumber)
        {
            return new Selection();
        }

        public bool HasSelectionOnPage(int pageNumber)
        {
            return false;
        }

        /// <summary>Selects the hits of highlights; the stand-in's search finds none.</summary>
        public void Select(Highlights highlights)
        {
        }

        public void SelectAll()
        {
        }

        public void ClearSelection()
        {
        }

        /// <summary>Searches the text; with no text layer nothing is found, and FindTextFinished reports so.</summary>
        public void FindText(string searchText, bool matchCase, bool matchWholeWord, bool searchUp, bool regExp)
        {
            if (FindTextFinished != null)
            {
                FindTextFinished(this, false, null);
            }
        }

        public void Update()
        {
            InvalidateVisual();
        }

        public void UpdatePageLayout()
        {
            InvalidateMeasure();
        }

        private void RaisePageChanged()
        {
            if (CurrentPageNumberChanged != null)
            {
                CurrentPageNumberChanged(this, currentPage, GetPageCount());
            }
        }

        private void RaiseLayoutChanged()
        {
            if (LayoutChanged != null)
            {
                LayoutChanged(this);
            }
        }
    }

    /// <summary>
    /// The hits of a search, read one at a time after Begin. The stand-in's search finds nothing,
    /// so it holds none.
    /// </summary>
    public class Highlights
    {
        /// <summary>Goes back to the first hit. The document is the one the hits belong to.</summary>
        public void Begin(PDFDoc doc)
        {
        }

        /// <summary>The page of the current hit, or 0 past the end.</summary>
        public int GetCurrentPageNumber()
        {
            return 0;
        }
    }
}
