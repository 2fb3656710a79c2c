/*
 * Handles the reader's search results, zoom box, page layout, note and highlight popups,
 * fullscreen toggling and print page range inside the PDF view, and turns off warnings about
 * obsolete members for the whole file. Every handler takes the viewer as the first child of
 * PDFGrid and casts it to PDFViewControl. Search hits are drawn by HighlightSelection as highlight
 * annotations whose contents are "search". gotoChapter_MouseLeftButtonDown, removeAnnot and
 * removeSearchHighlight find and delete these by that marker, so the marker must stay the same in
 * all of them. Several handlers end by calling CCRInsightCall with an event type when
 * OfflineModel.Instance.Scholar is set.
 */
#pragma warning disable CS0618

namespace WinOfflineReader.View
{
    using System;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;

    using pdftron.Common;
    using pdftron.PDF;
    using pdftron.PDF.Annots;
    using pdftron.PDF.Tools;
    using pdftron.SDF;
    using WinOfflineReader.Utils;
    using WinOfflineReader.Pdf;
    using System.Windows.Controls.Primitives;
    using System.Windows.Interop;
    using WinOfflineReader.Commands;
    using WinOfflineReader.Model;
    using WinOfflineReader.Enum;
    using WinOfflineReader.Properties;


    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {
        /// <summary>
        /// To open pdf for chapter/page
        /// </summary>
        private void gotoChapter_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This cast sits outside the try block, so a missing or different first child of
            // PDFGrid throws to the caller instead of being swallowed.
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            try
            {
                // If the results list is not bound to an ObservableCollection of PDFSearchModel,
                // this is null and the first use below throws into the empty catch.
                ObservableCollection<PDFSearchModel> chapterSearchItemSource = this.baseList.ItemsSource as ObservableCollection<PDFSearchModel>;
                var bt = sender as TextBlock;
                // Records the page being left, but only if it differs from the last history entry.
                // For example, history [3, 7] with current page 7 stays the same, while current
                // page 9 gives [3, 7, 9].
                if (OfflineModel.Instance.History.Count > 0)
                {
                    if (!(OfflineModel.Instance.History[OfflineModel.Instance.History.Count - 1] == pdfViewControl.GetCurrentPageNumber()))
                        OfflineModel.Instance.History.Add(pdfViewControl.GetCurrentPageNumber());
                }
                else
                    OfflineModel.Instance.History.Add(pdfViewControl.GetCurrentPageNumber());
                // The clicked TextBlock's Tag carries the Highlights of that one result. It is
                // only used in page mode below.
                Highlights chapterhl = (Highlights)bt.Tag;
                Int64 chapterNo = 0;
                Int64 pageNo = 0;
                ObservableCollection<PDFSearchModel> lnFiltered = null;
                // The chapter visibility flag decides how the TextBlock's Uid is read: as a
                // chapter number when chapters are shown, otherwise as a page number.
                if (OfflineModel.Instance.chapterVisibilty == Visibility.Visible)
                {
                    chapterNo = Convert.ToInt64(bt.Uid);
                    var res = chapterSearchItemSource.Where(x => x.ChapterNo == chapterNo);
                    lnFiltered = new ObservableCollection<PDFSearchModel>(res);

                }
                else
                {
                    // In page mode First throws when no result is on that page, which ends in the
                    // empty catch. The chapter of the first result on the page is then used to
                    // gather every result of that chapter, so old highlights are cleared across
                    // the whole chapter.
                    pageNo = Convert.ToInt64(bt.Uid);
                    var res = chapterSearchItemSource.Where(x => x.PageNo == pageNo).First();
                    chapterNo = res.ChapterNo;
                    var res1 = chapterSearchItemSource.Where(x => x.ChapterNo == chapterNo);
                    lnFiltered = new ObservableCollection<PDFSearchModel>(res1);

                }
                // Deletes earlier search annotations on each page that holds a gathered result.
                // After AnnotRemove(j) the later annotations move down one index, so j is stepped
                // back to test the one that moved into slot j. GetNumAnnots is re-read on each
                // pass.
                for (int i = 0; i < lnFiltered.Count; i++)
                {
                    var page = pdfViewControl.Current_View.GetDoc().GetPage((int)lnFiltered[i].PageNo);
                    for(int j=0;j<page.GetNumAnnots();j++)
                    {
                        if (page.GetAnnot(j).GetContents() == "search")
                        {
                            page.AnnotRemove(j);
                            j--;
                        }
                    }
                }
                Console.WriteLine("Annots Removed");
                // The viewer selection is cleared before new highlights are drawn, so leftover
                // selected text does not add quads to the next Select.
                pdfViewControl.Current_View.ClearSelection();
                pdfViewControl.Current_View.GetDoc().RefreshFieldAppearances();
                Console.WriteLine("Annots Removed Fields cleared");
                if (OfflineModel.Instance.chapterVisibilty == Visibility.Visible)
                {
                    // Chapter mode highlights every result in the chapter. For each result, the
                    // code selects it in the viewer and rewinds it with Begin to read its page
                    // number. It then turns that page's selection quads into annotations and
                    // clears the selection, so the next result's quads are not mixed with this
                    // one's.
                    Highlights Chap1 = lnFiltered[0].highlights;
                    Chap1.Begin(pdfViewControl.Current_View.GetDoc());
                    for (int i = 0; i < lnFiltered.Count; i++)
                    {
                        Highlights chapHL = lnFiltered[i].highlights;
                        pdfViewControl.Current_View.Select(chapHL);
                        chapHL.Begin(pdfViewControl.Current_View.GetDoc());
                        HighlightSelection(pdfViewControl.Current_View.GetSelection(chapHL.GetCurrentPageNumber()).GetQuads(), chapHL.GetCurrentPageNumber());
                        pdfViewControl.Current_View.ClearSelection();
                    }
                    // After all highlights are drawn, the view jumps to the page of the chapter's
                    // first result.
                    pdfViewControl.Current_View.SetCurrentPage((int)lnFiltered[0].PageNo);

                }
                else
                {
                    // Page mode moves to the clicked page and draws only the clicked result, and
                    // only when the page is valid.
                    pdfViewControl.Current_View.SetCurrentPage((int)pageNo);
                    Console.WriteLine("set page number");
                    var page1 = pdfViewControl.Current_View.GetDoc().GetPage((int)pageNo);
                    if (page1.IsValid())
                    {
                        pdfViewControl.Current_View.Select(chapterhl);
                        Console.WriteLine("Annots select");
                        HighlightSelection(pdfViewControl.Current_View.GetSelection((int)pageNo).GetQuads(), (int)pageNo);
                        Console.WriteLine("highlight completed");
                    }
                    else
                    {
                        Console.WriteLine("Page Not valid");
                    }
                }
                // Field appearances and layout are refreshed after the annotation changes. The
                // ZoomIn and ZoomOut pair runs last, the same pair that follows highlight removal
                // in searchclose_MouseLeftButtonDown.
                pdfViewControl.Current_View.GetDoc().RefreshFieldAppearances();
                pdfViewControl.Current_View.UpdatePageLayout();
                pdfViewControl.Current_View.UpdateLayout();
                pdfViewControl.Current_View.ClearSelection();
                pdfViewControl.UpdateLayout();
                pdfViewControl.ZoomIn();
                pdfViewControl.ZoomOut();

            }
            catch (Exception ex)
            {
            }

            // This runs after the catch, so the insight is reported even when navigation or
            // highlighting failed.
            if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.SEARCHITEM);
            }
        }

        /// <summary>
        /// Keeps the found selection in _currentSearchSelection. It then clears both the viewer
        /// selection and the tool manager's text highlighting, so the find result is not left drawn
        /// as selected text.
        /// </summary>
        private void Current_View_FindTextFinished(PDFViewWPF viewer, bool found, PDFViewWPF.Selection selection)
        {
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            _currentSearchSelection = selection;
            viewer.ClearSelection();
            pdfViewControl.ToolManager.ClearSelectedTextHighlighting();
        }
        /// <summary>
        /// Quads come in groups of 8 doubles, four x,y corner points per quad. Each group becomes
        /// one rectangle from the first point to the x of the second point and the y of the third
        /// point (index 5). For example, [10,20, 110,20, 110,35, 10,35] gives Rect(10,20,110,35).
        /// An empty array draws nothing, and values beyond the last full group of 8 are ignored by
        /// the integer division.
        /// </summary>
        void HighlightSelection(double[] quads, int pageNumber)
        {
            try
            {
                if (quads.Length != 0)
                {

                    #region get Quads
                    var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
                    PdfHighlight pdfHighlight = new PdfHighlight();
                    // The yellow code is parsed by WPF into a Color. Its 0–255 channels are then
                    // scaled to the 0–1 range ColorPt uses, so 255 becomes 1.0.
                    SolidColorBrush bd = new SolidColorBrush((Color)ColorConverter.ConvertFromString(ColorCode.yellow.Value));
                    pdftron.PDF.ColorPt cp = new pdftron.PDF.ColorPt(bd.Color.R / 255.0, bd.Color.G / 255.0, bd.Color.B / 255.0);
                    // This "search" contents string is the marker the removal code matches
                    // exactly. Changing it here alone would leave new highlights that are never
                    // deleted.
                    String contentsSearch = "search";
                    int noofsets = quads.Length / 8;
                    int j = 0;
                    double x1 = quads[0],
                          x2 = quads[quads.Length - 6],
                          y1 = quads[5],
                          y2 = quads[quads.Length - 7];
                    pdftron.PDF.Page newpage = null;
                    for (int i = 0; i < noofsets; i++)
                    {
                        j = i * 8;
                        double sx1 = quads[j];
                        double sy1 = quads[j + 1];
                        double sx2 = quads[j + 2];
                        double sy2 = quads[j + 5];
                        pdftron.PDF.Rect r = new pdftron.PDF.Rect(sx1, sy1, sx2, sy2);
                        // All quads of one call go onto the same page, the pageNumber passed in.
                        newpage = pdfViewControl.Current_View.GetDoc().GetPage(pageNumber);
                        newpage.AnnotPushBack(pdfHighlight.CreateHighlightAnnot(pdfViewControl.Current_View.GetDoc(), r, cp, contentsSearch));
                    }
                    Console.WriteLine("highlight applied");

                    // Exceptions anywhere in drawing are swallowed, so a failure part-way leaves
                    // the quads added so far on the page.
                    pdfViewControl.Current_View.Update();
                    Console.WriteLine("document saved");
                    pdfViewControl.Current_View.GetDoc().RefreshFieldAppearances();
                    #endregion
                }
                else
                {
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Removes any previously drawn selection
        /// </summary>
        public void ClearSearchSelection(bool deleteSelection = false)
        {
            // Each drawn selection element is taken off the Canvas that holds it. Elements whose
            // parent is not a Canvas are skipped.
            foreach (var selection in _onScreenSelection)
            {
                var canvas = selection.Parent as Canvas;
                if (canvas != null)
                {
                    canvas.Children.Remove(selection);
                }
            }

            // By default the last find result is kept. Only a true argument drops it.
            if (deleteSelection)
            {
                this._currentSearchSelection = null;
            }
        }





        /// <summary>
        /// screenFit_KeyDown passes the boolean true as sender to get past the dropdown-open check.
        /// For any other sender the zoom is applied only while the dropdown is open, so setting
        /// SelectedIndex in code does not trigger it on its own. The event args may be null.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender == null)
                return;
            if (!sender.GetType().Equals(typeof(Boolean)))
            {
                if (!screenFit.IsDropDownOpen)
                {
                    return;
                }
            }
            if (screenFit.IsLoaded)
            {
                var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
                btnZoomIn.IsEnabled = true;
                btnZoomOut.IsEnabled = true;
                // Index 0 fits width and 1 fits page. Index 2 sets 300% but only raises the zoom
                // (3.5 stays 3.5) and disables zoom-in. Indexes 3 to 8 set fixed factors. Index 9
                // only lowers the zoom to 50% and disables zoom-out. Both zoom buttons are
                // re-enabled first, so only 2 and 9 leave one disabled.
                switch (screenFit.SelectedIndex)
                {
                    case 0:

                        FitWidth_Clicked(null, null);
                        break;
                    case 1:
                        FitPageClicked(null, null);
                        break;
                    case 2:
                        if (pdfViewControl.GetZoom() < 3) pdfViewControl.SetZoom(3);
                        btnZoomIn.IsEnabled = false;
                        btnZoomOut.IsEnabled = true;
                        break;
                    case 3:
                        pdfViewControl.SetZoom(2.5);
                        break;
                    case 4:
                        pdfViewControl.SetZoom(2.25);
                        break;
                    case 5:
                        pdfViewControl.SetZoom(2);
                        break;
                    case 6:
                        pdfViewControl.SetZoom(1.5);
                        break;
                    case 7:
                        pdfViewControl.SetZoom(1.25);
                        break;
                    case 8:
                        pdfViewControl.SetZoom(1);
                        break;
                    case 9:
                        if (pdfViewControl.GetZoom() > 0.5) pdfViewControl.SetZoom(0.5);
                        btnZoomIn.IsEnabled = true;
                        btnZoomOut.IsEnabled = false;
                        break;
                }

                if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.FITTOSIZE);
                }
            }
            // Focus goes back to the view whenever the early returns above were not taken, even if
            // the combo box is not loaded.
            this.Focus();
        }

        #region Search Event
        /// <summary>
        /// Clears the search text and removes search highlights from pdf
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void searchclose_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clears only when there is search text and the list has results. It clears tool
            // highlighting, empties the text, reruns PDFSearch with the empty text, then deletes
            // the search annotations. The text is emptied again below, so the other branch also
            // ends with an empty box.
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            if (SearchText.Text.Trim() != "" && baseList.HasItems)
            {
                pdfViewControl.ToolManager.ClearSelectedTextHighlighting();
                SearchText.Text = "";
                PDFSearch();
                removeSearchHighlight();
                pdfViewControl.ZoomIn();
                pdfViewControl.ZoomOut();
            }
            SearchText.Text = "";
            NoResult.Visibility = Visibility.Hidden;
            SearchText.Focus();

        }

        #region removeSearchHighlight

        /// <summary>
        /// remove highlight annotations of search result text 
        /// </summary>
        private void removeAnnot(int pageNo)
        {
            // Removes by annotation object rather than index. Both j and numAnnots are stepped
            // back after a removal, so the next annotation is not skipped and the loop stops at
            // the new count. Invalid annotations are skipped, and an exception on one annotation
            // is ignored so the rest of the page is still checked.
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            var page = pdfViewControl.Current_View.GetDoc().GetPage(pageNo);
            int numAnnots = page.GetNumAnnots();
            for (int j = 0; j < numAnnots; ++j)
            {
                var annot = page.GetAnnot(j);
                if ((!annot.IsValid()))
                {

                    continue;
                }
                else
                {
                    try
                    {
                        if (annot.GetContents() == "search")
                        {
                            page.AnnotRemove(annot);
                            j--;
                            numAnnots--;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Each result's Highlights is rewound with Begin to read its page. The first result's page
        /// is cleared, then every other result's page is cleared unless it equals that first page.
        /// For example, results on pages 4, 4, 9, 9 clear page 4, skip, clear 9, clear 9 again; the
        /// second pass on 9 finds nothing left.
        /// </summary>
        public void removeSearchHighlight()
        {

            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];

            try
            {
                ObservableCollection<PDFSearchModel> chapterSearchItemSource = this.baseList.ItemsSource as ObservableCollection<PDFSearchModel>;
                if (chapterSearchItemSource != null)
                {
                    if (chapterSearchItemSource.Count > 0)
                    {
                        chapterSearchItemSource[0].highlights.Begin(pdfViewControl.Current_View.GetDoc());
                        int firstPage = chapterSearchItemSource[0].highlights.GetCurrentPageNumber();
                        removeAnnot(firstPage);
                        for (int i = 1; i < chapterSearchItemSource.Count; i++)
                        {
                            Highlights chapHL = chapterSearchItemSource[i].highlights;
                            chapHL.Begin(pdfViewControl.Current_View.GetDoc());
                            if (!(firstPage == chapHL.GetCurrentPageNumber()))
                                removeAnnot(chapHL.GetCurrentPageNumber());
                        }
                    }
                    // The view refresh runs whenever the list source is a result collection, even
                    // an empty one. A null source skips all work.
                    pdfViewControl.Current_View.Update();
                    pdfViewControl.Current_View.GetDoc().RefreshFieldAppearances();
                    pdfViewControl.Current_View.UpdatePageLayout();
                    pdfViewControl.Current_View.UpdateLayout();
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #endregion

        #region  SinglePageUpMouseLeftButtonDown

        /// <summary>
        /// To display single page
        /// </summary>
        private void single_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Because isSinglePage has just been set to true, the single-page branch is the one
            // taken. swipeEnable chooses paged single view, otherwise continuous scrolling.
            isSinglePage = true;
            singleTick.Visibility = Visibility.Visible; doubleTick.Visibility = Visibility.Hidden;
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            if (pdfViewControl != null)
            {
                if (isSinglePage)
                {
                    if (swipeEnable)
                        pdfViewControl.PageSingle();
                    else
                        pdfViewControl.PageSingleContinuous();
                }
                else
                {
                    if (coverEnable)
                    {
                        if (swipeEnable)
                            pdfViewControl.PageFacingCover();
                        else
                            pdfViewControl.PageFacingCoverContinous();
                    }
                    else
                    {
                        if (swipeEnable)
                            pdfViewControl.PageFacing();
                        else
                            pdfViewControl.PageFacingContinuous();
                    }

                }
            }
            // The choice is stored through PDFSettingsCommand with the UPDATEPAGEVIEW action and
            // the SINGLE page type.
            Commands.PDFSettingsCommand cmd = new Commands.PDFSettingsCommand();
            cmd.action = PDFSettingsEvent.UPDATEPAGEVIEW.Value;
            cmd.pageview = PageType.SINGLE.Value;
            cmd.execute();

            if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.SINGLEPAGE);
            }

        }
        #endregion

        #region DoublePageUpMouseLeftButtonDown

        /// <summary>
        /// To display double page
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void double_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With isSinglePage false the facing branch runs. coverEnable chooses a layout with
            // the cover page shown alone, and swipeEnable chooses paged over continuous.
            isSinglePage = false;
            singleTick.Visibility = Visibility.Hidden; doubleTick.Visibility = Visibility.Visible;
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            if (pdfViewControl != null)
            {
                if (isSinglePage)
                {
                    if (swipeEnable)
                        pdfViewControl.PageSingle();
                    else
                        pdfViewControl.PageSingleContinuous();
                }
                else
                {
                    if (coverEnable)
                    {
                        if (swipeEnable)
                            pdfViewControl.PageFacingCover();
                        else
                            pdfViewControl.PageFacingCoverContinous();
                    }
                    else
                    {
                        if (swipeEnable)
                            pdfViewControl.PageFacing();
                        else
                            pdfViewControl.PageFacingContinuous();
                    }

                }
            }
            // Same settings command as single view, with the DOUBLE page type.
            Commands.PDFSettingsCommand cmd = new Commands.PDFSettingsCommand();
            cmd.action = PDFSettingsEvent.UPDATEPAGEVIEW.Value;
            cmd.pageview = PageType.DOUBLE.Value;
            cmd.execute();

            if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.DOUBLEPAGE);
            }
        }
        #endregion

        #region citation btn
        /// <summary>
        /// Toggles the citation panel. hideScreeens runs in both cases, so opening it also closes
        /// any other panel.
        /// </summary>
        private void btnCitation_Click(object sender, RoutedEventArgs e)
        {
            if (CitationBorder.IsVisible)
            {
                hideScreeens();
            }
            else
            {
                hideScreeens();
                CitationBorder.Visibility = Visibility.Visible;
            }
        }



        #endregion

        #region deleteHighlight

        /// <summary>
        /// To delete a highlight
        /// </summary>
        private void h7_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Console.WriteLine("Highlight Delete Button");
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            if (pdfViewControl != null)
            {
                // The highlight is removed only while annotEdit is set. The side view's highlight
                // list is refreshed and the popup collapsed regardless.
                if (annotEdit) pdfViewControl.RemoveHighlight(annot);
                sideView.addHighlight();

            }
            HighlightpopupVisiblity = Visibility.Collapsed;
            if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.HIGHLIGHTDELETE);
            }
        }
        #endregion

        #region gridNote
        /// <summary>
        /// To show the note grid
        /// </summary>
        private void h8_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no annotid the popups are hidden and nothing else happens. Otherwise the stored
            // highlight's corner strings are read with the invariant culture, so "12.5" parses the
            // same on any locale, and the note popup is placed next to it.
            note_clicked = true;
            gridPopup.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Collapsed;

            N9.Visibility = Visibility.Hidden;
            if (String.IsNullOrEmpty(annotid))
            {
            }
            else
            {
                PDFHighlightCommand cmds = new PDFHighlightCommand();
                cmds.highlightid = Convert.ToInt64(annotid);
                WinOfflineReader.Model.PDFHighlight res = cmds.getHighlight(annotid);

                ImageBrush img = new ImageBrush();
                System.Windows.Controls.Image imgsource = new System.Windows.Controls.Image();
                double x1 = Convert.ToDouble(res.X1, System.Globalization.CultureInfo.InvariantCulture);
                double y1 = Convert.ToDouble(res.Y1, System.Globalization.CultureInfo.InvariantCulture);
                double x2 = Convert.ToDouble(res.X2, System.Globalization.CultureInfo.InvariantCulture);
                double y2 = Convert.ToDouble(res.Y2, System.Globalization.CultureInfo.InvariantCulture);
                var annotRect = new pdftron.PDF.Rect(x1, y1, x2, y2);
                var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
                // The start is the highlight's horizontal centre plus half the note width. In
                // facing modes, if the highlight popup's centre is on the right half of the view,
                // it shifts by half the presenter width less the note width.
                double horiz = annotRect.x1 + annotRect.Width() / 2 + gridNote.Width / 2;
                PDFViewWPF.PagePresentationMode mode = pdfViewControl.Current_View.GetPagePresentationMode();
                if (mode != PDFViewWPF.PagePresentationMode.e_single_continuous && mode != PDFViewWPF.PagePresentationMode.e_single_page)
                {
                    if (gridhighlight.Margin.Left + gridhighlight.Width / 2 > pdfViewControl.Current_View.ActualWidth / 2)
                        horiz = horiz + (pdfViewControl.CurrentPresenter.ActualWidth / 2 - gridNote.Width);
                    else
                    {
                        horiz = Math.Abs(horiz);
                    }
                }

                // When the note would overflow on the right, this expression reduces to the view
                // width minus half of gridNote.Height. For example, a width of 800 and a height of
                // 200 give 700. Overflow on the left puts the note at 0.
                if (horiz + gridNote.Width / 2 >= pdfViewControl.Current_View.ActualWidth)
                {
                    horiz = horiz - (horiz + gridNote.Height / 2 - pdfViewControl.Current_View.ActualWidth);
                }
                else if (horiz - gridNote.Width / 2 <= 0)
                {
                    horiz = 0;
                }

                // vert is the absolute distance between the highlight popup's origin and the
                // screen origin plus half the popup's height. It picks one of three bands of the
                // view's height.
                var vert = Math.Abs(gridhighlight.PointFromScreen(new System.Windows.Point(0, 0)).Y) + gridhighlight.Height / 2;
                // In the top third the top-pointing background is used and the note stays below.
                // In the lower two thirds the note is raised by its own height; if that goes
                // negative, the expression reduces to 0. For example, vert 500 with height 200
                // gives 300, and vert 150 gives 0.
                if (vert >= 0 && vert < pdfViewControl.Current_View.ActualHeight / 3)
                {
                    imgsource.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBgTop.png"));

                }
                else if (vert >= pdfViewControl.Current_View.ActualHeight / 3 && vert < 2 * (pdfViewControl.Current_View.ActualHeight / 3))
                {
                    imgsource.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBg.png"));
                    if (vert - gridNote.Height < 0)
                        vert = vert - gridNote.Height - (vert - gridNote.Height);
                    else vert = vert - gridNote.Height;
                }
                else
                {
                    imgsource.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgAddNoteBg.png"));
                    if (vert - gridNote.Height < 0)
                        vert = vert - gridNote.Height - (vert - gridNote.Height);
                    else vert = vert - gridNote.Height;
                }
                gridNote.Margin = new Thickness(horiz, vert, 0, 0);
                img.ImageSource = imgsource.Source;
                gridNote.Background = img;
                gridNote.Visibility = Visibility.Visible;
                HighlightpopupVisiblity = Visibility.Collapsed;
                txtNote.Text = "";
                // These flags mark the open popup as note editing of an existing annotation. N8
                // sets them the other way for highlight editing.
                ToNote = true;
                ToHighlight = false;
                annotEdit = true;
            }
        }

        #endregion

        #region highlightdvisibilty
        private void N8_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the highlight popup beside the element bt, with fixed widths of 250 for the
            // popup and 220 for its stack.
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            annotEdit = true;
            ToNote = false;
            ToHighlight = true;
            ImageBrush img = new ImageBrush();
            gridhighlight.Width = 250;
            highlightstack.Width = 220;
            System.Windows.Controls.Image imgsource = new System.Windows.Controls.Image();
            double hor = 0;
            double ver = 0;
            // Past the middle of the primary screen the popup goes to bt's left, offset by
            // gridNote's width. Otherwise it goes just right of bt.
            if (bt.Margin.Left > System.Windows.SystemParameters.PrimaryScreenWidth / 2)
                hor = bt.Margin.Left - gridNote.Width;
            else
                hor = bt.Margin.Left + bt.Width;
            imgsource.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightBg.png"));

            // Below 125 units from the top, the popup is raised by half its height to centre on
            // bt's top edge. Otherwise it aligns with bt's top.
            if (bt.Margin.Top > 125) { ver = bt.Margin.Top - gridhighlight.Height / 2; }
            else { ver = bt.Margin.Top; }
            gridhighlight.Margin = new Thickness(hor, ver, 0, 0);
            img.ImageSource = imgsource.Source;
            gridhighlight.Background = img;
            // Delete and note buttons are hidden in this mode, and the note and general popups are
            // closed.
            h8.Visibility = Visibility.Hidden;
            h7.Visibility = Visibility.Hidden;
            note_clicked = true;
            gridPopup.Visibility = Visibility.Hidden;
            gridNote.Visibility = Visibility.Hidden;
            HighlightpopupVisiblity = Visibility.Visible;
        }
        #endregion
        #region noteDelete

        /// <summary>
        /// To delete a note
        /// </summary>
        private void N9_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            if (pdfViewControl != null)
            {
                // The note is removed only while annotEdit is set. The side list is refreshed
                // either way, and the note icons are cleared and set again so the removed note's
                // icon goes away.
                if (annotEdit)
                {
                    pdfViewControl.RemoveNote(annot, annotid);
                }
                sideView.addNote();
                RemoveNoteIcons();
                NoteIconSet();
            }
            gridNote.Visibility = Visibility.Hidden;
            if (WinOfflineReader.Model.OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.NOTEDELETE);
            }
        }
        #endregion

        #region FullscreenMaked
        /// <summary>
        /// To Fullscreen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {

            // Raises FullScreenEvent with true for the host to enlarge the view, and swaps which
            // screen button is shown.
            hideScreeens();
            btnFullscreen.Visibility = Visibility.Hidden;
            btnNormalcreen.Visibility = Visibility.Visible;
            this.RaiseEvent(new System.Windows.RoutedEventArgs(FullScreenEvent, true));
            this.Focus();
        }
        #endregion
        #region Add to Fullscreenmode
        public void btnNormalScreen_Click(object sender, RoutedEventArgs e)
        {
            hideScreeens();
            btnFullscreen.Visibility = Visibility.Visible;
            btnNormalcreen.Visibility = Visibility.Hidden;
            // Raises FullScreenEvent with false. Hiding btnNormalcreen is what makes the Escape
            // handlers stop acting.
            this.RaiseEvent(new System.Windows.RoutedEventArgs(FullScreenEvent, false));

        }
        #endregion

        #region search
        /// <summary>
        /// To Search
        /// </summary>
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Search();
            this.Focus();
        }

        #endregion

        #region Esc keypress to exit fullscreen mode

        /// <summary>
        /// Escape leaves fullscreen only while the normal-screen button is visible, that is, while
        /// fullscreen is on. Grid_PreviewKeyDown and btnNormalcreen_PreviewKeyDown do the same.
        /// </summary>
        private void d_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (btnNormalcreen.IsVisible) btnNormalScreen_Click(null, null);
            }
        }
        #endregion

        /// <summary>
        /// Save is enabled only when the note has something other than whitespace.
        /// </summary>
        private void txtNote_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtNote.Text.Trim() != "")
                saveNote.IsEnabled = true;
            else
                saveNote.IsEnabled = false;
        }

        /// <summary>
        /// Fit labels are ignored. Otherwise the percent sign is stripped and the text parsed as an
        /// integer; text that is not an integer is ignored.
        /// </summary>
        private void screenFit_KeyDown(object sender, KeyEventArgs e)
        {

            if (e.Key == Key.Return)
            {
                if (screenFit.Text == Properties.Resources.Fit_to_Width || screenFit.Text == Properties.Resources.Fit_to_Height)
                {
                    return;
                }
                var pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
                string no = screenFit.Text.Replace("%", "");
                int num = 0;
                bool res = Int32.TryParse(no, out num);
                if (!res)
                {
                    return;
                }
                // At 300 or more, and at 50 or less, the matching list index is selected. The
                // handler is then called with true, because the SelectionChanged raised by the
                // index change returns early while the dropdown is closed. The text is reset to
                // the limit.
                if (Convert.ToInt64(no) >= 300)
                {
                    screenFit.SelectedIndex = 2;
                    ComboBox_SelectionChanged(true, null);
                    screenFit.Text = "300%";
                }
                else if (Convert.ToInt64(no) <= 50)
                {
                    screenFit.SelectedIndex = 9;
                    ComboBox_SelectionChanged(true, null);
                    screenFit.Text = "50%";
                }
                else
                {
                    // Between the limits the percentage is divided by 100, so "125%" becomes 125
                    // and then a zoom of 1.25. A "%" is appended when the typed text had none.
                    double newzoom = Convert.ToInt64(no);
                    double prezomm = pdfViewControl.GetZoom();
                    if (prezomm != newzoom)
                    {
                        pdfViewControl.SetZoom(newzoom / 100);
                        btnZoomIn.IsEnabled = true;
                        btnZoomOut.IsEnabled = true;
                    }
                    if (!screenFit.Text.Contains("%"))
                    {
                        screenFit.Text = screenFit.Text + "%";
                    }
                }


            }
        }

        private void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (btnNormalcreen.IsVisible) btnNormalScreen_Click(null, null);
            }
        }

        private void btnNormalcreen_GotFocus(object sender, RoutedEventArgs e)
        {
            // Keeping focus on the normal-screen button lets its PreviewKeyDown receive Escape.
            btnNormalcreen.Focus();
        }

        private void btnFullscreen_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus moves from the fullscreen button to the view, so keys reach the view's
            // handlers.
            this.Focus();
        }

        private void btnFullscreen_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

        }

        private void BrightnessLayer_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        private void btnNormalcreen_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                if (btnNormalcreen.IsVisible) btnNormalScreen_Click(null, null);
            }
        }

        private void btnNormalcreen_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Fires when fullscreen is entered and the button appears, giving it focus for Escape.
            if (btnNormalcreen.IsVisible) btnNormalcreen.Focus();
        }

        private void SearchText_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box removes highlights and runs the close handler. Inside that nested
            // call the text is already empty, so its search branch is skipped and the text-change
            // chain stops.
            if (SearchText.Text.Trim().Length == 0)
            {
                removeSearchHighlight();
                searchclose_MouseLeftButtonDown(null, null);
            }

        }

        private void NumberValidationTextBox(object sender,
                                             TextCompositionEventArgs e)
        {
            // Matches any run of non-digits. Marking such input handled blocks it, so "5" is
            // accepted and "a" is not.
            var regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void closePrintPanel_Click(object sender, RoutedEventArgs e)
        {
            hideScreeens();
        }

        /// <summary>
        /// Blank text leaves the stored start page as it was. A value over the book's page count,
        /// or 0, shows the range error and is not stored. For example, with 200 pages, "250" is
        /// rejected. A valid value clears the error and is saved.
        /// </summary>
        private void startRange_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(startRange.Text))
            {
                return;
            }
            int startPage = Utils.PrintPagesUtils.numberValidation(startRange.Text);
            if (WinOfflineReader.Model.PrintModel.Instance.totalBookPages < startPage || startPage == 0)
            {
                printViewError.Content = Properties.Resources.Invalid_page_range;
            }
            else
            {
                if (printViewError.Content != null)
                {
                    printViewError.Content = null;
                }
                WinOfflineReader.Model.PrintModel.Instance.startPage = startPage;
            }
        }

        /// <summary>
        /// Works like the start field, for the end page. Each field is checked only against the
        /// page count and 0, not against the other field.
        /// </summary>
        private void endRange_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(endRange.Text))
            {
                return;
            }
            int endPage = Utils.PrintPagesUtils.numberValidation(endRange.Text);
            if (WinOfflineReader.Model.PrintModel.Instance.totalBookPages < endPage || endPage == 0)
            {
                printViewError.Content = Properties.Resources.Invalid_page_range;
            }
            else
            {
                if (printViewError.Content != null)
                {
                    printViewError.Content = null;
                }
                WinOfflineReader.Model.PrintModel.Instance.endPage = endPage;
            }
        }

    }
}
#pragma warning restore CS0618
