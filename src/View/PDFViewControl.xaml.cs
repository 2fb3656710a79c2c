/*
 * Hosts the PDF engine's viewer for PdfView and keeps the book's stored highlights and notes drawn
 * on its pages. OpenPDF has to run first: it opens the file, draws each stored highlight and note
 * as an annotation whose contents tag its kind and id, and moves to the requested page. Later
 * edits go through the highlight and note commands, and Redraw then replaces the tagged
 * annotations with those of the stored row. Page, zoom, layout and scroll changes in the viewer
 * are passed on to PdfView and to this control's events. The page slider, built in Line_Loaded,
 * and the viewer keep each other on the same page, with sliderFollowsPage breaking the loop
 * between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using pdftron.Common;
using pdftron.PDF;
using pdftron.PDF.Tools;
using WinOfflineReader.Commands;
using WinOfflineReader.Model;
using WinOfflineReader.Pdf;
using WinOfflineReader.ViewModel;
using Bookmark = WinOfflineReader.Model.Bookmark;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The viewer of PdfView: the engine's PDFViewWPF (Current_View), the side panel when docked
    /// (NaviBarGrid) and a page slider with marks for bookmarks and notes. It opens the book,
    /// draws its stored highlights and notes as page annotations, and makes, changes and removes
    /// them for PdfView's popups; annotations carry "highlight#id" or "note#id" as contents.
    /// </summary>
    public partial class PDFViewControl : UserControl
    {
        /// <summary>
        /// Events that pass viewer changes on: popOut when the pop-out control is pressed, and
        /// LayoutChanged when the side panel docks or undocks or the viewer's own layout changes.
        /// </summary>
        public delegate void popOut();
        public event popOut popOutEvent;
        public delegate void LayoutChanged();
        public event LayoutChanged LayoutChangedEvent;
        /// <summary>
        /// Raised on every scroll inside the viewer, including scrolls that stay on the same page.
        /// </summary>
        public delegate void scrollViewChanged();
        public event scrollViewChanged scrollViewChangedEvent;
        /// <summary>
        /// Carries the viewer and its new page number, after the page box and the slider have been
        /// updated.
        /// </summary>
        public delegate void pageChanged(PDFViewWPF viewer, int curPage);
        public event pageChanged pageChangedEvent;

        /// <summary>
        /// Tag that marks the bookmark and note rectangles, so clearNotesandBookmarks can remove
        /// them without touching the slider or the slider line.
        /// </summary>
        private const string SliderMark = "mark";
        private readonly PdfView _parent;
        /// <summary>
        /// Adds and removes page annotations by their contents string, which is "highlight#id" or
        /// "note#id", so one stored row can be matched to the annotations drawn for it.
        /// </summary>
        private readonly PdfHighlight annotations = new PdfHighlight();
        /// <summary>
        /// Null until Line_Loaded builds the slider, so the page-change handler checks it before
        /// moving it.
        /// </summary>
        private Slider pageSlider;
        /// <summary>
        /// True only while the page-change handler moves the slider. Otherwise the slider's
        /// ValueChanged would call SetCurrentPage again for the page the viewer is already showing.
        /// </summary>
        private bool sliderFollowsPage;

        public PDFViewWPF Current_View { get; private set; }

        public ToolManager ToolManager { get; private set; }

        /// <summary>
        /// Whether the side panel is docked beside the pages.
        /// </summary>
        public bool IsNaviOpen { get; private set; }

        /// <summary>
        /// PdfView is passed in because the handlers write straight into its page box, zoom state
        /// and settings ticks.
        /// </summary>
        public PDFViewControl(PdfView parent)
        {
            InitializeComponent();
            _parent = parent;
            Current_View = new PDFViewWPF();
            CurrentPresenter.Children.Add(Current_View);
            // The tool manager works on this viewer, and SelectionAsNote clears its text-selection
            // highlighting after reading a selection.
            ToolManager = new ToolManager(Current_View);
            Current_View.CurrentPageNumberChanged += Current_View_CurrentPageNumberChanged;
            Current_View.CurrentZoomChanged += Current_View_CurrentZoomChanged;
            Current_View.LayoutChanged += Current_View_LayoutChanged;
            // When a search finishes, the viewer reports to PdfView directly, not through an event
            // of this control.
            Current_View.FindTextFinished += _parent.FindTextFinishedHandler;
            // ScrollChanged is a routed event that bubbles up from the viewer's inner scroll
            // viewer, so it is attached as a handler and not through a CLR event.
            Current_View.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(Current_View_ScrollChanged));
        }

        /// <summary>
        /// Opens the book's file through the registered security handler, shows its highlights and
        /// notes and goes to the page the shelf asked for; false when the file cannot be opened.
        /// </summary>
        public bool OpenPDF(string path)
        {
            try
            {
                PDFDoc doc = new PDFDoc(path);
                // A file the security handler cannot open is closed straight away, so no open
                // document is left behind that nothing refers to.
                if (!doc.InitSecurityHandler())
                {
                    doc.Close();
                    return false;
                }
                Current_View.SetDoc(doc);
            }
            catch (PDFNetException)
            {
                // An engine error while opening or attaching the file counts as a failed open,
                // like a refused security handler; nothing below it runs.
                return false;
            }
            new ReadInitCommand().execute();
            PDFHighlightCommand highlights = new PDFHighlightCommand();
            highlights.execute();
            // Highlights come from the highlight command's result set, while notes come from the
            // view model's list; the two are tagged with different prefixes.
            foreach (PDFNoteModel highlight in highlights.HighlightArrColl)
            {
                annotations.AddAnnotations(GetPDFDoc(), (int)highlight.PageNo, highlight.XFDFCoordinates, highlight.note_color, "highlight#" + highlight.note_id);
            }
            foreach (PDFNoteModel note in PDFViewModel.Instance.PdfNoteArrColl)
            {
                annotations.AddAnnotations(GetPDFDoc(), (int)note.PageNo, note.XFDFCoordinates, note.note_color, "note#" + note.note_id);
            }
            // The shelf hands on the page to open at (OfflineModel.gotoPage: the last one read or
            // the one picked in its menu); the cover, contents and beginning choices (1, -1, -2)
            // and no choice leave the book at its first page.
            if (OfflineModel.Instance.gotoPage > 0)
            {
                Current_View.SetCurrentPage(OfflineModel.Instance.gotoPage);
            }
            return true;
        }

        /// <summary>
        /// Every annotation change below reaches the document through this call, so it expects
        /// OpenPDF to have attached a document.
        /// </summary>
        public PDFDoc GetPDFDoc()
        {
            return Current_View.GetDoc();
        }

        /// <summary>
        /// The document is taken from the viewer before it is detached, so it can still be closed
        /// itself; the null check covers a viewer with no document.
        /// </summary>
        public void Dispose()
        {
            PDFDoc doc = Current_View.GetDoc();
            Current_View.CloseDoc();
            if (doc != null)
            {
                doc.Close();
            }
        }

        #region Pages and zoom

        public int GetCurrentPageNumber()
        {
            return Current_View.GetCurrentPage();
        }

        public int GetPageCount()
        {
            return Current_View.GetPageCount();
        }

        public void SetCurrentPage(int pageNumber)
        {
            Current_View.SetCurrentPage(pageNumber);
        }

        public void NextPage()
        {
            Current_View.GotoNextPage();
        }

        public void PrevPage()
        {
            Current_View.GotoPreviousPage();
        }

        public void FirstPage()
        {
            Current_View.GotoFirstPage();
        }

        public void LastPage()
        {
            Current_View.GotoLastPage();
        }

        /// <summary>
        /// Shows the button that goes back to the pages left through links (OfflineModel.History).
        /// </summary>
        public void BackToPage()
        {
            btnBackToPage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// History is used as a stack: with pages [5, 12] the click goes to 12 and leaves [5], and
        /// the button stays until a click empties the list.
        /// </summary>
        private void btnBackToPage_Click(object sender, RoutedEventArgs e)
        {
            List<int> history = OfflineModel.Instance.History;
            if (history.Count > 0)
            {
                int page = history[history.Count - 1];
                history.RemoveAt(history.Count - 1);
                SetCurrentPage(page);
            }
            if (history.Count == 0)
            {
                btnBackToPage.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The zoom factor (1 is 100 percent).
        /// </summary>
        public double ZoomLevel
        {
            get { return GetZoom(); }
            set { SetZoom(value); }
        }

        public double GetZoom()
        {
            return Current_View.GetZoom();
        }

        public void SetZoom(double zoom)
        {
            Current_View.SetZoom(zoom);
        }

        /// <summary>
        /// Each step multiplies the zoom by 1.25, so 1.0 becomes 1.25 and then 1.5625; ZoomOut
        /// divides by the same factor, which exactly undoes a ZoomIn.
        /// </summary>
        public void ZoomIn()
        {
            SetZoom(GetZoom() * 1.25);
        }

        public void ZoomOut()
        {
            SetZoom(GetZoom() / 1.25);
        }

        public void FitWidth()
        {
            Current_View.SetPageViewMode(PDFViewWPF.PageViewMode.e_fit_width);
        }

        public void FitPage()
        {
            Current_View.SetPageViewMode(PDFViewWPF.PageViewMode.e_fit_page);
        }

        public void RotateClockwise()
        {
            Current_View.RotateClockwise();
        }

        public void RotateCounterClockwise()
        {
            Current_View.RotateCounterClockwise();
        }

        #endregion

        #region Layout

        public void PageSingle()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_single_page);
        }

        public void PageSingleContinuous()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_single_continuous);
        }

        public void PageFacing()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_facing);
        }

        public void PageFacingContinuous()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_facing_continuous);
        }

        public void PageFacingCover()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_facing_cover);
        }

        public void PageFacingCoverContinous()
        {
            Current_View.SetPagePresentationMode(PDFViewWPF.PagePresentationMode.e_facing_continuous_cover);
        }

        public PDFViewWPF.PagePresentationMode getPresentationMode()
        {
            return Current_View.GetPagePresentationMode();
        }

        /// <summary>
        /// Ticks single or double page in PdfView's settings after the presentation mode.
        /// </summary>
        public void UpdatePresentationModeButtonStates()
        {
            PDFViewWPF.PagePresentationMode mode = getPresentationMode();
            // Only the two single-page modes count as single. Every facing mode, with or without a
            // cover or continuous scrolling, ticks double.
            bool single = mode == PDFViewWPF.PagePresentationMode.e_single_page || mode == PDFViewWPF.PagePresentationMode.e_single_continuous;
            // Hidden, not Collapsed, so the tick keeps its space and the settings rows do not
            // shift.
            _parent.singleTick.Visibility = single ? Visibility.Visible : Visibility.Hidden;
            _parent.doubleTick.Visibility = single ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Docks the side panel beside the pages.
        /// </summary>
        public void OpenNavibar(PDFSideView sideView)
        {
            // The panel is cleared first so only one side view is docked at a time;
            // LayoutChangedEvent then lets listeners adjust to the width the pages have now.
            sidebarGrid.Children.Clear();
            sidebarGrid.Children.Add(sideView);
            NaviBarGrid.Visibility = Visibility.Visible;
            IsNaviOpen = true;
            if (LayoutChangedEvent != null)
            {
                LayoutChangedEvent();
            }
        }

        public void CloseNavibar()
        {
            sidebarGrid.Children.Clear();
            NaviBarGrid.Visibility = Visibility.Collapsed;
            IsNaviOpen = false;
            if (LayoutChangedEvent != null)
            {
                LayoutChangedEvent();
            }
        }

        private void popOut_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (popOutEvent != null)
            {
                popOutEvent();
            }
        }

        #endregion

        #region Viewer events

        private void Current_View_CurrentPageNumberChanged(PDFViewWPF viewer, int currentPage, int totalPages)
        {
            // The page box is set before the slider and the event, so listeners of
            // pageChangedEvent see it already up to date.
            _parent.txtbox_pagenum.Text = currentPage.ToString();
            if (pageSlider != null)
            {
                // The guard stays set only for the one assignment, so moving the slider by hand
                // afterwards still turns the page.
                sliderFollowsPage = true;
                pageSlider.Value = currentPage;
                sliderFollowsPage = false;
            }
            if (pageChangedEvent != null)
            {
                pageChangedEvent(viewer, currentPage);
            }
        }

        private void Current_View_CurrentZoomChanged(PDFViewWPF viewer)
        {
            _parent.UpdateZoomState();
        }

        private void Current_View_LayoutChanged(PDFViewWPF viewer)
        {
            if (LayoutChangedEvent != null)
            {
                LayoutChangedEvent();
            }
        }

        private void Current_View_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (scrollViewChangedEvent != null)
            {
                scrollViewChangedEvent();
            }
        }

        #endregion

        #region Selection, highlights and notes

        public void SelectAll()
        {
            Current_View.SelectAll();
        }

        public void DeselectAll()
        {
            Current_View.ClearSelection();
        }

        public void FindText(string text, bool matchCase, bool matchWholeWord, bool searchUp, bool regExp)
        {
            Current_View.FindText(text, matchCase, matchWholeWord, searchUp, regExp);
        }

        /// <summary>
        /// The text selected on the page.
        /// </summary>
        public string getCopyText(int page)
        {
            return Current_View.GetSelection(page).GetAsUnicode();
        }

        /// <summary>
        /// Highlights the selection in the colour of the palette code, or, given annot, recolours
        /// that highlight. Returns the highlighted text, its page and the annotation contents.
        /// </summary>
        public List<string> textHighlight(int colorCode, Annot annot = null)
        {
            // The palette code is turned into the colour string that is stored with the row and
            // used to draw the annotation.
            string color = PdfHighlight.ColorFromCode(colorCode);
            PDFHighlightCommand command = new PDFHighlightCommand();
            if (annot == null)
            {
                // A new highlight takes its text, page and coordinates from the current selection.
                // The page width goes to the command together with it.
                PDFNoteModel item = SelectionAsNote(color, "");
                command.addHighlight(item, GetPDFDoc().GetPage((int)item.PageNo).GetPageWidth());
            }
            else
            {
                // An existing highlight is found by the id in its annotation's contents, and only
                // its colour changes.
                command.highlightid = AnnotationId(annot);
                command.updateHighlightColor(color);
            }
            // The row is read back from the store, so the redraw uses the stored coordinates and
            // colour and not the ones in memory.
            PDFNoteModel row = command.getHighlightRecord();
            string contents = "highlight#" + command.highlightid;
            // Old and new contents are the same here because the kind does not change; Redraw
            // still removes first so the highlight is not drawn twice.
            Redraw(row, contents, contents);
            return new List<string> { row.selectedtext, row.PageNo.ToString(), contents };
        }

        /// <summary>
        /// Adds a note with this text on the selection, or, given annot, changes the note annotid.
        /// </summary>
        public void textNote(string text, int colorCode, Annot annot, string annotid)
        {
            string color = PdfHighlight.ColorFromCode(colorCode);
            PDFNoteCommand command = new PDFNoteCommand();
            if (annot == null)
            {
                PDFNoteModel item = SelectionAsNote(color, text);
                command.addNote(item, GetPDFDoc().GetPage((int)item.PageNo).GetPageWidth());
            }
            else
            {
                // When editing, the id is the annotid the caller passes, not one read from the
                // annotation.
                command.noteid = Convert.ToInt64(annotid);
                command.updateNote(text, color);
            }
            string contents = "note#" + command.noteid;
            // The annotations are redrawn from the command's note before execute runs.
            Redraw(command.getNote(), contents, contents);
            command.execute();
        }

        /// <summary>
        /// Turns the note of annot into a highlight of the palette colour.
        /// </summary>
        public void ToHighlight(int colorCode, Annot annot)
        {
            PDFNoteCommand command = new PDFNoteCommand();
            command.noteid = AnnotationId(annot);
            command.toHighlight(PdfHighlight.ColorFromCode(colorCode));
            // The stored row keeps its id, so the annotation changes from "note#id" to
            // "highlight#id" with the same number.
            Redraw(command.getNote(), "note#" + command.noteid, "highlight#" + command.noteid);
            command.execute();
        }

        /// <summary>
        /// Turns the highlight of annot into a note with this text, and takes it off the side
        /// panel's highlights.
        /// </summary>
        public void ToNote(string text, int colorCode, Annot annot)
        {
            PDFHighlightCommand command = new PDFHighlightCommand();
            command.highlightid = AnnotationId(annot);
            command.toNote(text, PdfHighlight.ColorFromCode(colorCode));
            // Opposite conversion: "highlight#id" becomes "note#id", and the note command then
            // runs and the side panel is refreshed.
            Redraw(command.getHighlightRecord(), "highlight#" + command.highlightid, "note#" + command.highlightid);
            new PDFNoteCommand().execute();
            _parent.sideView.addHighlight();
        }

        public void RemoveHighlight(Annot annot)
        {
            PDFHighlightCommand command = new PDFHighlightCommand();
            command.highlightid = AnnotationId(annot);
            // The row is read before it is deleted because its page number is still needed to find
            // the annotations to remove.
            PDFNoteModel row = command.getHighlightRecord();
            command.deleteHighlight();
            annotations.RemoveAnnotations(GetPDFDoc(), (int)row.PageNo, "highlight#" + command.highlightid);
            Current_View.Update();
        }

        /// <summary>
        /// Deletes the note annotid and its annotations.
        /// </summary>
        public void RemoveNote(Annot annot, string annotid)
        {
            PDFNoteCommand command = new PDFNoteCommand();
            command.noteid = Convert.ToInt64(annotid);
            // As with highlights, the row is read first to get the page its annotations are on.
            PDFNoteModel row = command.getNote();
            command.deleteNote();
            annotations.RemoveAnnotations(GetPDFDoc(), (int)row.PageNo, "note#" + annotid);
            Current_View.Update();
            command.execute();
        }

        private static long AnnotationId(Annot annot)
        {
            // The id is the part after the last '#': "highlight#42" gives 42. Contents with no
            // digits after the '#' make Convert.ToInt64 throw.
            return Convert.ToInt64(annot.GetContents().Split('#').Last());
        }

        /// <summary>
        /// Replaces the annotations with contents oldContents by those of the stored row.
        /// </summary>
        private void Redraw(PDFNoteModel row, string oldContents, string newContents)
        {
            // Annotations are matched by contents, so passing a different newContents changes the
            // kind the annotation is tagged with when it is drawn again.
            annotations.RemoveAnnotations(GetPDFDoc(), (int)row.PageNo, oldContents);
            annotations.AddAnnotations(GetPDFDoc(), (int)row.PageNo, row.XFDFCoordinates, row.note_color, newContents);
            // Update makes the viewer render the changed annotations.
            Current_View.Update();
        }

        /// <summary>
        /// The selected text as a note or highlight of the open book, with its quads and their
        /// bounding box in page points (y1 the top); the selection is then cleared.
        /// </summary>
        private PDFNoteModel SelectionAsNote(string color, string description)
        {
            int page = GetCurrentPageNumber();
            // The first page from 1 upward that holds any selection is used. If no page holds one,
            // the current page is used.
            for (int p = 1; p <= GetPageCount(); p++)
            {
                if (Current_View.HasSelectionOnPage(p))
                {
                    page = p;
                    break;
                }
            }
            PDFViewWPF.Selection selection = Current_View.GetSelection(page);
            double[] quads = selection.GetQuads();
            // The quads are flat x,y pairs, so even positions are x and odd positions are y.
            IEnumerable<double> xs = quads.Where((value, index) => index % 2 == 0);
            IEnumerable<double> ys = quads.Where((value, index) => index % 2 == 1);
            BSBookModel book = ReaderViewModel.Instance.Book;
            // PDF y grows upward, so y1 is the largest y and y2 the smallest. Quads [10,700,
            // 90,700, 90,712, 10,712] give x1=10, y1=712, x2=90, y2=700. The invariant culture
            // keeps '.' as the decimal point whatever the system locale.
            PDFNoteModel item = new PDFNoteModel
            {
                user_id = book.user_id,
                site_id = book.site_id.ToString(),
                dams_id = book.dams_id,
                PageNo = page,
                NextPageNo = page,
                selectedtext = selection.GetAsUnicode(),
                note_description = description,
                note_color = color,
                x1 = xs.Min().ToString(System.Globalization.CultureInfo.InvariantCulture),
                y1 = ys.Max().ToString(System.Globalization.CultureInfo.InvariantCulture),
                x2 = xs.Max().ToString(System.Globalization.CultureInfo.InvariantCulture),
                y2 = ys.Min().ToString(System.Globalization.CultureInfo.InvariantCulture),
                XFDFCoordinates = PdfHighlight.FormatQuads(quads),
                Origin = "OFFLINE"
            };
            // The selection is cleared once it has been captured, so the next highlight or note
            // does not pick it up again.
            Current_View.ClearSelection();
            ToolManager.ClearSelectedTextHighlighting();
            return item;
        }

        #endregion

        #region Page slider

        /// <summary>
        /// Puts the page slider on the slider line (first page at the top) and marks the
        /// bookmarked pages and the pages with notes beside it.
        /// </summary>
        public void Line_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears any earlier slider and marks first, so loading again does not stack a second
            // slider.
            clearNotifications();
            // Reversed direction puts page 1 at the top of the vertical slider. Snapping with a
            // tick frequency of 1 gives whole page numbers, and the Max(1, …) keeps a valid range
            // for a document with no pages.
            pageSlider = new Slider
            {
                Orientation = Orientation.Vertical,
                IsDirectionReversed = true,
                Minimum = 1,
                Maximum = Math.Max(1, GetPageCount()),
                Value = Math.Max(1, GetCurrentPageNumber()),
                IsSnapToTickEnabled = true,
                TickFrequency = 1,
                Height = sliderLine.ActualHeight,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            pageSlider.ValueChanged += pageSlider_ValueChanged;
            sliderGrid.Children.Add(pageSlider);
            bookmarkMarking();
            NoteMarking();
        }

        private void pageSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!sliderFollowsPage)
            {
                // Slider values are whole pages because of the snapping, so the cast loses
                // nothing.
                SetCurrentPage((int)e.NewValue);
            }
        }

        /// <summary>
        /// Red marks at the bookmarked pages.
        /// </summary>
        public void bookmarkMarking()
        {
            foreach (Bookmark bookmark in ReadInitCommand.PdfBookmarkArrColl)
            {
                // Bookmark page numbers are stored as values that need converting; marks sit at
                // the left edge, with note marks 20 units to their right.
                AddMark(Convert.ToInt32(bookmark.page_no), Brushes.Red, 0);
            }
        }

        /// <summary>
        /// Orange marks, right of the bookmark marks, at the pages with notes.
        /// </summary>
        public void NoteMarking()
        {
            foreach (PDFNoteModel note in PDFViewModel.Instance.PdfNoteArrColl)
            {
                AddMark((int)note.PageNo, Brushes.Orange, 20);
            }
        }

        private void AddMark(int page, Brush brush, double left)
        {
            // The 3-unit height of the mark is taken off the line so the last page's mark ends at
            // the bottom. With height 303 and 11 pages, page 6 sits at 300*5/10 = 150. With one
            // page the divisor is 1 and page 1 sits at 0.
            double y = (sliderLine.ActualHeight - 3) * (page - 1) / Math.Max(1, GetPageCount() - 1);
            Rectangle mark = new Rectangle
            {
                Width = 8,
                Height = 3,
                Fill = brush,
                Tag = SliderMark,
                IsHitTestVisible = false,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(left, y, 0, 0)
            };
            sliderGrid.Children.Add(mark);
        }

        /// <summary>
        /// Removes the bookmark and note marks.
        /// </summary>
        public void clearNotesandBookmarks()
        {
            // ToList takes a snapshot because Children cannot be changed while it is being
            // enumerated.
            foreach (UIElement mark in sliderGrid.Children.OfType<Rectangle>().Where(r => SliderMark.Equals(r.Tag)).ToList())
            {
                sliderGrid.Children.Remove(mark);
            }
        }

        /// <summary>
        /// Removes the slider and the marks, leaving the slider line.
        /// </summary>
        public void clearNotifications()
        {
            // Everything except the slider line goes, including the slider itself; Line_Loaded
            // builds a new one.
            foreach (UIElement element in sliderGrid.Children.OfType<UIElement>().Where(c => c != sliderLine).ToList())
            {
                sliderGrid.Children.Remove(element);
            }
        }

        #endregion
    }
}
