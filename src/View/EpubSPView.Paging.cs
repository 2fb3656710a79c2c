/*
 * Lays out one EPUB chapter inside an embedded Gecko browser and moves through it page by page. It
 * works either as side-by-side columns (swipe mode) or as vertical screens, depending on
 * OfflineModel.Instance.epubSwipeMode. loadPage copies the chapter's images and loads its HTML.
 * The timer tick then injects a style element, counts pages and resolves any pending target: a TOC
 * anchor, a bookmark, a margin change, a jump to the previous chapter's end, or an explicit page.
 * After that it wires scroll callbacks and records page counts. nextPage, prevPage, lastPage and
 * gotoPage share the 1-based scrollValue cursor and the pages count; a true return means the
 * chapter edge was passed. Much of the position state lives on the OfflineModel singleton, which
 * the tick handler reads and then resets.
 */
using System;
using Gecko;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using WinOfflineReader.Model;
using System.Linq;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;


namespace WinOfflineReader.View
{
    public partial class EpubSPView : UserControl
    {
        /// <summary>
        /// Repositions the popup element in myNotElement when the TOC panel is shown or hidden. It
        /// keeps the same 490px box and top yB and changes only the left edge: 0 with the TOC
        /// visible, distAB otherwise.
        /// </summary>
        private void OnBookPanelVisibleChanged(object sender, EventArgs e)
        {

            if (myNotElement == null)
                return;
            if (ReaderView.IsTocVisible)
            {
                int leftMargin = 0;
                // SetAttribute replaces the whole style string, so both branches repeat every
                // property. The z-index is the largest 32-bit int, which keeps the popup above the
                // page content.
                myNotElement.SetAttribute("Style", "-moz-user-select: none !important; user-select: none !important;"
                               + "pointer-events: initial !important;font-size:initial !important;"
                               + "text-align:initial !important;background:lightgray !important;"
                               + "z-index: 2147483647 !important;border:1px solid transparent !important;"
                               + "width:490px !important;Height:490px !important;position:absolute !important;"
                               + "z-index: 2147483647 !important;left:"
                               + leftMargin.ToString() + "px !important;top:" + yB.ToString()
                               + "px !important; border-radius: 4px !important");

            }
            else
            {
                myNotElement.SetAttribute("Style", "-moz-user-select: none !important; user-select: none !important;"
                                + "pointer-events: initial !important;font-size:initial !important;"
                                + "text-align:initial !important;background:lightgray !important;"
                                + "z-index: 2147483647 !important;border:1px solid transparent !important;"
                                + "width:490px !important;Height:490px !important;position:absolute !important;"
                                + "z-index: 2147483647 !important;left:"
                                + distAB.ToString() + "px !important;top:" + yB.ToString()
                                + "px !important; border-radius: 4px !important");

            }

        }
        /// <summary>
        /// Calls back for pop up view.
        /// </summary>
        /// <param name="value">The value.</param>
        private void CallBackPopUPView(string value)
        {


            // Null or empty values are dropped, so subscribers only ever receive a nonempty value.
            // An exception thrown by a handler is written to the console and swallowed.
            if (value != "" && value != null)
            {
                try
                {
                    if (this.enhancedMediaClickedEvent != null)
                    {
                        enhancedMediaClickedEvent(value);
                    }

                }
                catch (Exception e)
                {
                    Console.WriteLine("Back to Gallery :: " + e.Message);

                }
            }
        }
        /// <summary>
        /// Calls back.()
        /// </summary>
        /// <param name="scrollY">The scroll Y.</param>
        private void CallBack(string scrollY)
        {                
            Console.WriteLine("Call Back Value TOC " + OfflineModel.Instance.TOCClick);
            // In scroll mode, the first scroll after a TOC jump only clears the TOCClick flag. Any
            // later scroll recomputes the offset and calls bookmarkCheck only when it differs from
            // the stored scrollPosition.
            if (!OfflineModel.Instance.epubSwipeMode)
            {      
                if (browser.Document.Body != null)
                {
                    if (OfflineModel.Instance.TOCClick == true)
                    {
                        Console.WriteLine("Its a TOC Call ");
                        OfflineModel.Instance.TOCClick = false;
                    }
                    else
                    {
                        // The body's top client rect goes negative as the page scrolls, so its
                        // absolute value less 8 is compared with scrollPosition. For example, a
                        // top of -508 gives 500.
                        var dval = System.Math.Abs(browser.Document.Body.ClientRects[0].Top) - 8;
                        if (dval != OfflineModel.Instance.scrollPosition)
                            bookmarkCheck();
                    }
                }
            }
            else
            {
                // In swipe mode only a scroll flagged by leftArrowClicked is handled. The flag is
                // cleared before the 57px nudge, so the scroll event raised by the nudge itself
                // does not repeat it.
                if (leftArrowClicked)
                {
                    leftArrowClicked = false;
                    browser.Window.ScrollTo(browser.Window.ScrollX + 57, 0);
                }
            }
        }
        /// <summary>
        /// Disptacher Timer 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped first so the layout work below runs once for each time the
            // timer is started.
            dispatcherTimer.Stop();
            // Each zoom step is 10 percent, so index 2 gives 120 and index -3 gives 70.
            int zoomPercent = (100 + OfflineModel.Instance.ePubZoomIndex * 10);
            // Table text grows by a third of the body zoom above 80, using integer division. For
            // 120 that is 80 + 40 / 3 = 93; for 70 it is 80 + (-10) / 3 = 77.
            int zoomPercent1 = (80 + (zoomPercent - 80) / 3);


            GeckoElement docElem = ((GeckoDomDocument)browser.Document).DocumentElement;
            if (((GeckoDomDocument)browser.Document).DocumentElement == null)
                return;

            // head and commonStyle are fields. The style text is built according to the mode and
            // only appended to head after the column block, so it carries every rule at once.
            head = ((GeckoDomDocument)browser.Document).GetElementsByTagName("head")[0];
            commonStyle = ((GeckoDomDocument)browser.Document).CreateElement("style");
            browser.Focus();

            #region Page Calculation Column wise
            // Swipe mode makes the html element a run of columns as tall as the browser, with
            // epubMargin as the gap and a third of the browser width as the column width, so
            // content flows sideways. Any exception here is swallowed and the tick carries on with
            // whatever style text was built.
            if (OfflineModel.Instance.epubSwipeMode)
            {
                try
                {
                    commonStyle.TextContent
                   = "html {margin: 0px 0px 0px "
                       + OfflineModel.Instance.epubMargin.ToString()
                       + "px; height:" + browser.Height.ToString() + "px;"
                       + "-moz-column-height:" + browser.Height.ToString() + "px;"
                       + "-moz-column-fill: balance; "
                       + "-moz-column-gap:" + OfflineModel.Instance.epubMargin.ToString() + "px; "
                       + "-moz-column-width:" + (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 3).ToString() + "px; }";

                    commonStyle.TextContent = commonStyle.TextContent + " body {font-size: " + zoomPercent.ToString() + "%; overflow: hidden;}";
                    commonStyle.TextContent = commonStyle.TextContent + " 'table,tr,td' {font-size: " + zoomPercent1.ToString() + "%; overflow: hidden;}";
                    // Adds a 1px-wide transparent div with id firstElem at the top-left, as tall
                    // as the browser.
                    GeckoHtmlElement div = (GeckoHtmlElement)((GeckoDomDocument)browser.Document).CreateElement("div");
                    div.SetAttribute("Style", "background-color:transparent;"
                                        + "background-repeat: repeat-y;width:1px; height:" + browser.Height.ToString() + "px; "
                                        + "position:absolute;left:0px;top:0px");
                    div.Id = "firstElem";
                    ((GeckoDomDocument)browser.Document).ActiveElement.AppendChild(div);
                }
                catch (Exception) { }
            }
            #endregion


            head.AppendChild(commonStyle);
            // Reveals the grid that loadPage hid before loading the HTML.
            gridWeb.Visibility = Visibility.Visible;
            if (OfflineModel.Instance.epubSwipeMode)
            {
                // The page count is the document's scroll width divided by the browser width,
                // rounded up: 4700 / 900 = 5.2 gives 6. With a zero width, the count cached for
                // this chapter in epubPageList is used instead, or 0 if that index throws.
                if (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width > 0)
                    pages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(docElem.ScrollWidth) / (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width)));
                else
                {
                    try
                    {


                        pages = OfflineModel.Instance.epubPageList[chapter];
                    }
                    catch
                    {
                        pages = 0;

                    }


                }   // As width is refreshed, get the precalculated value

            }
            else
            {
                // In scroll mode the count is the scroll height over the browser height, rounded
                // up: 2500 / 800 gives 4.
                pages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(docElem.ScrollHeight) / Convert.ToDouble(browser.Height)));
            }
            int chapPos = 0;
            // scrollValue is the 1-based page cursor shared with nextPage and prevPage. It starts
            // at 1 before any target below moves it.
            scrollValue = 1;


            // A TOC jump measures the element whose id is currChapterPosition, or the first IMG
            // when that element is a DIV holding one. Script is evaluated with the element as
            // this; it reads the left edge in swipe mode and the top edge otherwise.
            if (fromToc)
            {
                if (currChapterPosition != "" || currChapterPosition.Length < 0)
                {
                    if (((GeckoDomDocument)browser.Document).GetHtmlElementById(currChapterPosition) != null)
                    {
                        GeckoHtmlElement heading = ((GeckoDomDocument)browser.Document).GetHtmlElementById(currChapterPosition);
                        using (AutoJSContext ctx = new AutoJSContext(browser.Window))
                        {
                            string result;
                            string xy = "";
                            nsISupports js;
                            if (heading.TagName == "DIV" && heading.GetElementsByTagName("IMG").Length > 0)
                            {
                                js = (nsISupports)((GeckoDomDocument)browser.Document).GetHtmlElementById(currChapterPosition).GetElementsByTagName("IMG")[0].DomObject;
                            }
                            else
                            {
                                js = (nsISupports)((GeckoDomDocument)browser.Document).GetHtmlElementById(currChapterPosition).DOMHtmlElement;
                            }

                            if (OfflineModel.Instance.epubSwipeMode)
                                xy = "this.getBoundingClientRect().left";
                            else
                                xy = "this.getBoundingClientRect().top";

                            // chapPos changes only when the script succeeds; otherwise it stays 0
                            // and the view goes to the chapter start.
                            if (ctx.EvaluateScript(xy, js, out result))
                            {
                                double d1 = Convert.ToDouble(result);
                                chapPos = Convert.ToInt32(d1);
                            }
                        }
                    }
                    // Clearing gotoPage keeps the generic page jump further down from overriding
                    // this TOC position.
                    OfflineModel.Instance.gotoPage = 0;

                    if (OfflineModel.Instance.epubSwipeMode)
                    {
                        // Converts the pixel offset to a 1-based page with integer division:
                        // chapPos 2000 and width 900 give 2900 / 900 = 3.
                        int pageNo = (chapPos + ((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width) / (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width);
                        OfflineModel.Instance.EPubPageOffset = pageNo;
                        scrollValue = pageNo;
                        // Scrolls to chapPos rounded down to a whole browser width, so 2000
                        // becomes 2000 - 2000 % 900 = 1800, the left edge of that page.
                        browser.Window.ScrollTo(chapPos - (chapPos % browser.Width), 0);
                    }
                    else
                        browser.Window.ScrollTo(0, chapPos);

                    // Clearing the anchor id stops a later tick from repeating the jump.
                    currChapterPosition = "";

                }
                // The slider event fires on every TOC tick, even when no anchor id was set.
                if (sliderUpdationEvent != null)
                    sliderUpdationEvent();
            }

            // A bookmark with no '|' holds a paragraph class token. Otherwise its first field is a
            // percentage through the chapter. Either way the result is a 1-based page stored in
            // gotoPage.
            if (OfflineModel.Instance.SelectedEpubBookmark != null)
            {
                string[] Pos = OfflineModel.Instance.SelectedEpubBookmark.act_bkmark.Split('|');
                if (Pos.Length == 1)
                {
                    GeckoElementCollection Elements = ((GeckoDomDocument)browser.Document).GetElementsByTagName("p");
                    int i = 0;
                    string id = Pos[0].ToString();
                    double height = 0;
                    double hv = browser.Height;
                    double ww = browser.Width;
                    foreach (GeckoHtmlElement line in Elements)
                    {
                        i++;
                        // A match is either the whole class string or the id followed by a space.
                        // With applyClassOnParagraph's numbered tokens, this keeps IPCPGMAPPER_1
                        // from matching a paragraph whose class starts with IPCPGMAPPER_12. The
                        // loop does not break, so the last match wins.
                        if (line.ClassName == id | line.ClassName.IndexOf(id + " ") != -1)
                        {
                            if (OfflineModel.Instance.epubSwipeMode)
                            {
                                // In swipe mode, height becomes the paragraph's x divided by the
                                // page width. In scroll mode it is the offset divided by the page
                                // height, and scrollFloatValue keeps the fraction so nextPage can
                                // land mid-page: 1840 / 800 = 2.3 keeps 0.3.
                                height = Convert.ToDouble(line.ClientRects[0].X / ww);
                                scrollFloatValue = 0;
                            }
                            else
                            {
                                height = Convert.ToDouble(line.OffsetTop) / hv;
                                scrollFloatValue = height - (Math.Floor(height));
                            }
                        }

                    }

                    // A height of 0 means nothing matched, so the bookmark opens page 1. Otherwise
                    // the page is rounded up, so 2.3 opens page 3.
                    if (height == 0)
                    {
                        OfflineModel.Instance.gotoPage = 1;

                    }
                    else
                    {
                        OfflineModel.Instance.gotoPage = ((int)Math.Ceiling(height));
                    }
                }
                else
                {
                    // The percentage form maps onto the current page count: 50 with 6 pages gives
                    // page 3, and 0 gives page 1.
                    double col = ((pages) * (Convert.ToDouble(Pos[0])) / 100);
                    scrollFloatValue = 0;
                    if (col == 0)
                        OfflineModel.Instance.gotoPage = 1; else
                        OfflineModel.Instance.gotoPage = (int)Math.Ceiling(col);
                }
                // The bookmark is cleared so it is only applied once.
                OfflineModel.Instance.SelectedEpubBookmark = null;
            }
            // After a margin change, the position is restored from EpubPagePercentage. In swipe
            // mode, the scaled body width is snapped down to a half browser width. For example,
            // 5000 px at 30 is 1500, which snaps to 1350 with browserWidth 900, and (1350 + 900) /
            // 900 gives page 2.
            if (MarginChanged)
            {
                MarginChanged = false;
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    var scrollPosX = browser.Document.Body.OffsetWidth;
                    var pagepos = scrollPosX * Convert.ToDouble(EpubPagePercentage) / 100;

                    var marginedPagePos = Convert.ToDouble(pagepos) - (Convert.ToDouble(pagepos) % (browserWidth / 2));

                    if (marginedPagePos % (browserWidth / 2) == 0)
                    {
                        chapPos = Convert.ToInt32(marginedPagePos);
                        try
                        {
                            int pageNo = (chapPos + ((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width) / (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width);
                            OfflineModel.Instance.gotoPage = pageNo;
                        }
                        catch { }

                    }
                    else
                        OfflineModel.Instance.gotoPage = 1;

                }
                else
                {

                    // Scroll mode scrolls straight to the unsnapped percentage of the body height.
                    var scrollPos = browser.Document.Body.OffsetHeight;
                    var pagepos = scrollPos * Convert.ToDouble(EpubPagePercentage) / 100;

                    var marginedPagePos = Convert.ToDouble(pagepos) - (Convert.ToDouble(pagepos) % (browser.Height / 2));

                    browser.Window.ScrollTo(0, (int)pagepos);
                }

            }
            // prevClicked is set by prevPage at a chapter's first page, so this load is the
            // previous chapter. It is opened at its last page, and that page is saved as the last
            // read page. gotoPage is zeroed first so the jump below does not run.
            if (prevClicked)
            {
                prevClicked = false;
                OfflineModel.Instance.gotoPage = 0;
                OfflineModel.Instance.EPubPageOffset = pages;

                BooksDetailsCommand bdc = new BooksDetailsCommand();
                bdc.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);

                lastPage();
                if (LastPageEvent != null)
                    LastPageEvent();
            }

            // gotoPage holds a 1-based page, but gotoPage() scrolls to its argument and then
            // advances. So page 3 is passed as 2, the view scrolls to 2 * width, and the cursor
            // ends at 3.
            if (OfflineModel.Instance.gotoPage > 0)
            {
                BooksDetailsCommand bdc = new BooksDetailsCommand();
                OfflineModel.Instance.EPubPageOffset = OfflineModel.Instance.gotoPage;
                bdc.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);

                scrollValue = (OfflineModel.Instance.gotoPage - 1);
                gotoPage(OfflineModel.Instance.gotoPage - 1);
                OfflineModel.Instance.gotoPage = 0;

            }



            // Publishes the page width and the chapter's scroll width for code that reads them
            // from OfflineModel.
            OfflineModel.Instance.EPubPageWidth = ((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width;

            OfflineModel.Instance.EPubPageScrollWidth = ((GeckoDomDocument)browser.Document).DocumentElement.ScrollWidth;

            using (AutoJSContext ctx = new AutoJSContext(browser.Window))
            {
                try
                {
                    // Installs a window scroll listener that dispatches a document MessageEvent
                    // named CallBack carrying scrollY. A failure is appended to LogFile, and a
                    // failure to log is ignored.
                    JsVal result = ctx.EvaluateScript("window.addEventListener('scroll', function(e) {var event = new MessageEvent('CallBack', { 'view': window, 'bubbles': false, 'cancelable': false, 'data': window.scrollY });document.dispatchEvent(event); })", browser.Window.DomWindow);
                }
                catch (Exception ex)
                {
                    try
                    {
                        System.IO.File.AppendAllLines(OfflineModel.Instance.LogFile, new[] { "log function=Function webBrowser1_DocumentCompleted ,message=" + ex.Message });
                    }
                    catch (Exception)
                    { }
                }
            }

            using (AutoJSContext ctx = new AutoJSContext(browser.Window))
            {
                try
                {
                    ((GeckoDomDocument)browser.Document).GetElementsByClassName(""); JsVal result = ctx.EvaluateScript("", browser.Window.DomWindow);
                }
                catch { }
            }
            // bookmarkCheck runs only after every jump above, so it sees the final page.
            bookmarkCheck();

            if (loadingCompletedEvent != null)
                loadingCompletedEvent(true);

            if (!prevClicked)
                ShowHighlightsAndNotesForCurrentPageHLArray();

            // A pending search is highlighted and cleared, then the view jumps to the element
            // whose id is the saved index followed by SEARCH.
            if (!string.IsNullOrWhiteSpace(OfflineModel.Instance.currentSearch))
            {
                searchHighlight(OfflineModel.Instance.currentSearch);
                OfflineModel.Instance.currentSearch = null;
                GotoIdLocation(OfflineModel.Instance.currentSearchIndex.ToString() + "SEARCH");
            }


            // The one-time page calculation runs in swipe mode only. The slider is hidden before
            // PageCalculation starts.
            if (isNeedPageCalculation && OfflineModel.Instance.epubSwipeMode)
            {
                isNeedPageCalculation = false;
                if (SliderShowing != null)
                    SliderShowing(false);

                PageCalculation();

            }
            if (isFirstinScrollMode)
            {
                if (documentLoadedEvent != null)
                    documentLoadedEvent();
            }
            // fromToc is cleared only here, after the TOC block above has used it, and the
            // back-to-chapter history is then refreshed.
            if (fromToc)
            {
                fromToc = false;
                HistoryChecking();
            }
            // Swipe mode stores this chapter's page count in epubPageList and appends a snapshot
            // of the layout inputs and totals to ReadyPages. It does this only when the list is
            // nonempty, and an out-of-range chapter index is swallowed.
            if (OfflineModel.Instance.epubSwipeMode)
            {
                try
                {
                    if (OfflineModel.Instance.epubPageList.Count > 0)
                    {
                        OfflineModel.Instance.epubPageList[chapter] = pages;

                        // An unset font is recorded as Gandhi Serif before the snapshot is taken.
                        if (ReaderViewModel.Instance.font == null || ReaderViewModel.Instance.font == "")
                            ReaderViewModel.Instance.font = "Gandhi Serif";

                        ReadyPages.Add(new PageCalculateEventArgs
                        {
                            AppWidth = System.Windows.Application.Current.MainWindow.ActualWidth,
                            AppHeight = System.Windows.Application.Current.MainWindow.ActualHeight,
                            BrowserWidth = gridWeb.ActualWidth,
                            BrowserHeight = gridWeb.ActualHeight,
                            Font = ReaderViewModel.Instance.font,
                            Margin = OfflineModel.Instance.epubMargin,
                            ZoomIndex = OfflineModel.Instance.ePubZoomIndex,
                            ListOfChapter = OfflineModel.Instance.epubPageList,
                            MaxPage = OfflineModel.Instance.epubPageList.Sum(),
                            MaxChapter = OfflineModel.Instance.epubPageList.Count,
                            IsBusy = false,
                            IsErrorOccured = false,

                        });

                        if (documentLoadedEvent != null)
                            documentLoadedEvent();
                        if (SliderShowing != null)
                            SliderShowing(true);




                    }
                }
                catch (Exception) { }

            }
            // Calls addEventToTriggerControls in the page's script; any error, including a missing
            // function, is ignored.
            try
            {
                using (AutoJSContext ctx = new AutoJSContext(browser.Window))
                {

                    JsVal result = ctx.EvaluateScript("addEventToTriggerControls();", browser.Window.DomWindow);
                }
            }
            catch (Exception) { }
        }
        /**
      * @brief     This function is used for history set for chapter to chapter
      * @date      Feb 14,2017
      * @return    void 
      * @remark    29-09-2017 ,Changes fro showing the different histories in Single page view on Back to chapter
      **/
        private void HistoryChecking()
        {
            // Reaches the ReaderView by walking a fixed chain of parent containers. If the nesting
            // changes, an as cast yields null and the next Parent access throws.
            ReaderView rv = ((((((((this.Parent as Grid).Parent as Grid).Parent as Document).Parent as Grid).Parent as Grid).Parent as Grid).Parent as Grid).Parent as Grid).Parent as ReaderView;

            // Both modes drop trailing history entries that equal the current number taken from
            // TxtChapterOf. Swipe mode compares pageNo and scroll mode compares chapterNo.
            if (OfflineModel.Instance.epubSwipeMode)
            {
                if (OfflineModel.Instance.epubPageList.Count > 0)
                {


                    #region Normal mode

                    int currentPage = 0;

                    currentPage = Convert.ToInt32(rv.rbottombar.TxtChapterOf);

                    // Pops entries so the back label never points where the reader already is. For
                    // example, history 3, 7, 7 read while at 7 becomes just 3.
                    while (OfflineModel.Instance.epubHistory.Count > 0
                       && OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1].pageNo == currentPage)
                    {
                        OfflineModel.Instance.epubHistory.RemoveAt(OfflineModel.Instance.epubHistory.Count - 1);
                    }

                    // With no history left the label is hidden. Otherwise it shows the newest
                    // entry's number and keeps that entry in its Tag.
                    if (OfflineModel.Instance.epubHistory.Count == 0)
                    {
                        rv.rbottombar.backtochapterLabel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        rv.rbottombar.backtochapterLabel.Visibility = Visibility.Visible;
                        rv.rbottombar.backtochapter.Text = OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1].pageNo.ToString();
                        rv.rbottombar.backtochapterLabel.Tag = OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1];
                    }
                    #endregion

                }
            }
            else
            {
                if (!OfflineModel.Instance.epubSwipeMode)
                {
                    #region Landscape mode

                    int currentPage = 0;

                    currentPage = Convert.ToInt32(rv.rbottombar.TxtChapterOf);

                    while (OfflineModel.Instance.epubHistory.Count > 0
                       && OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1].chapterNo == currentPage)
                    {
                        OfflineModel.Instance.epubHistory.RemoveAt(OfflineModel.Instance.epubHistory.Count - 1);
                    }

                    if (OfflineModel.Instance.epubHistory.Count == 0)
                    {
                        rv.rbottombar.backtochapterLabel.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        rv.rbottombar.backtochapterLabel.Visibility = Visibility.Visible;
                        rv.rbottombar.backtochapter.Text = OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1].chapterNo.ToString();
                        rv.rbottombar.backtochapterLabel.Tag = OfflineModel.Instance.epubHistory[OfflineModel.Instance.epubHistory.Count - 1];
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Advances one page and returns false. At or past the last page it does not scroll;
        /// instead it resets the cursor to 1 and the offsets to the whole chapter, then returns
        /// true so the caller can open the next chapter.
        /// </summary>
        public bool nextPage()
        {
            // Removes the selection ranges in the page before moving.
            RemoveAllRageInPage();

            // Going forward cancels any previous-chapter request left by prevPage.
            prevClicked = false;
            GeckoElement docElem = ((GeckoDomDocument)browser.Document).DocumentElement;

            // scrollValue counts the pages already reached. The view scrolls to page index
            // scrollValue and then increments, so with scrollValue 2 and width 900 it scrolls to
            // 1800 and the cursor becomes 3.
            if (scrollValue < pages)
            {
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    if (((GeckoDomDocument)browser.Document).DocumentElement != null)
                    {
                        double d1 = ((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width * scrollValue;
                        browser.Window.ScrollTo(Convert.ToInt32(d1), 0);
                        scrollValue++;
                        // startOffset and endOffset are fractions of the chapter's scroll width
                        // that bound the page now shown, clamped to 1, as in prevPage. With width
                        // 900, margin 40, scrollValue 3 and scroll width 4700: start = 940 * 2 /
                        // 4700 = 0.4 and end = 940 * 3 / 4700 = 0.6.
                        double startOffset1 = (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width + OfflineModel.Instance.epubMargin) * (scrollValue - 1);
                        OfflineModel.Instance.startOffset = startOffset1 / ((GeckoDomDocument)browser.Document).DocumentElement.ScrollWidth;
                        if (OfflineModel.Instance.startOffset >= 1)
                        {
                            OfflineModel.Instance.endOffset = 1;
                            OfflineModel.Instance.startOffset = 1;
                        }
                        else
                        {
                            double endOffset = (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width + OfflineModel.Instance.epubMargin) * scrollValue;
                            OfflineModel.Instance.endOffset = endOffset / ((GeckoDomDocument)browser.Document).DocumentElement.ScrollWidth;
                        }
                    }
                }
                else
                {
                    // Scroll mode adds scrollFloatValue so a mid-page bookmark offset carries
                    // across pages: height 800, scrollValue 2 and 0.3 scroll to 1840.
                    browser.Window.ScrollTo(0, Convert.ToInt32(browser.Height * (scrollValue + scrollFloatValue)));
                    scrollValue++;
                }
                return false;
            }
            else
            {
                OfflineModel.Instance.startOffset = 0;
                OfflineModel.Instance.endOffset = 1;
                scrollValue = 1;
                return true;
            }

        }


        /// <summary>
        /// Goes back one page and returns false. At the first page it sets prevClicked so the next
        /// tick opens the previous chapter at its end, resets the offsets, and returns true.
        /// </summary>
        public bool prevPage()
        {

            RemoveAllRageInPage();

            // The cursor is one past the shown page's index, so it is lowered by 2, scrolled to,
            // and raised by 1. From 3 it scrolls to 1 * width and ends at 2.
            if (scrollValue > 1)
            {
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    scrollValue -= 2;
                    browser.Window.ScrollTo(((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width * scrollValue, 0);
                    scrollValue++;
                    double startOffset1 = (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width + OfflineModel.Instance.epubMargin) * (scrollValue - 1);
                    OfflineModel.Instance.startOffset = startOffset1 / ((GeckoDomDocument)browser.Document).DocumentElement.ScrollWidth;
                    if (OfflineModel.Instance.startOffset >= 1)
                    {
                        OfflineModel.Instance.endOffset = 1;
                        OfflineModel.Instance.startOffset = 1;
                    }
                    else
                    {
                        double endOffset = (((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width + OfflineModel.Instance.epubMargin) * scrollValue;
                        OfflineModel.Instance.endOffset = endOffset / ((GeckoDomDocument)browser.Document).DocumentElement.ScrollWidth;
                    }
                }
                else
                {
                    scrollValue -= 2;
                    // Scroll mode steps back by the document's client height and does not add
                    // scrollFloatValue.
                    browser.Window.ScrollTo(0, ((GeckoDomDocument)browser.Document).DocumentElement.ClientHeight * scrollValue);
                    scrollValue++;
                }
                return false;
            }
            else
            {

                OfflineModel.Instance.endOffset = 1;
                OfflineModel.Instance.startOffset = 0;
                prevClicked = true;

                scrollValue = 1;
                return true;
            }

        }

        /// <summary>
        /// Scrolls to pages times the page size, one page-step beyond the last page's start, and
        /// sets the cursor to pages so nextPage then reports the chapter end. Errors are swallowed.
        /// </summary>
        public void lastPage()
        {
            try
            {
                if (OfflineModel.Instance.epubSwipeMode)
                    browser.Window.ScrollTo(((ReaderView)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width * pages, 0);
                else
                    browser.Window.ScrollTo(0, ((GeckoDomDocument)browser.Document).DocumentElement.ClientHeight * pages);
                scrollValue = pages;
            }
            catch { }
        }

        /// <summary>
        /// Sets the cursor and runs one nextPage, so the argument is the zero-based index of the
        /// page to show. If it is at or beyond pages, nextPage resets to page 1 without scrolling.
        /// </summary>
        public void gotoPage(int pagenumber)
        {
            scrollValue = pagenumber;
            nextPage();
        }

        private void browser_Load(object sender, DomEventArgs e)
        {
            Console.WriteLine("browser_Load");
        }

        /// <summary>
        /// Loads a chapter's HTML into the browser; the paging work happens later in the timer tick
        /// handler.
        /// </summary>
        public void loadPage(int chapterno)
        {
            RemoveAutoContext();
            // With no chapters in EPUBModel there is nothing to load, so the method returns before
            // any state changes.
            if (EPUBModel.Instance.DictChapters.Count == 0)
                return;

            // An out-of-range chapter number falls back to the first chapter.
            chapter = (chapterno >= 0 && chapterno < EPUBModel.Instance.DictChapters.Count) ? chapterno : 0;
            Console.WriteLine(OfflineModel.Instance.curEPubChapter);


            // The grid stays hidden and isDocumentLoaded is false until the tick handler finishes
            // laying out the new page.
            gridWeb.Visibility = Visibility.Hidden;
            isDocumentLoaded = false;
            // The browser host is added to the grid only once.
            if (!gridWeb.Children.Contains(host))
            {
                gridWeb.Children.Add(host);
            }

            // The image folder is emptied and refilled with this chapter's images before the HTML
            // is loaded, since the HTML is loaded with rootDirPath as its base.
            DeleteImageDirectory();
            CopyImages(chapter);

            string result = "";

            EPUBModel.Instance.rootDirectory = rootDirPath;
            // Chapters are taken by position in the dictionary's enumeration order, not by key.
            result = EPUBModel.Instance.DictChapters.ElementAt(chapter).Value;
            browser.LoadHtml(result, rootDirPath);

            if (isFirstinScrollMode)
            {
                if (documentLoadedEvent != null)
                    documentLoadedEvent();
            }

        }

        private void processMathML(GeckoHtmlElement head)
        {
            GeckoElementCollection MathList = ((GeckoDomDocument)browser.Document).GetElementsByTagName("math");
            // The MathJax script is added to the given head only when the document contains math
            // elements. It loads from the js folder under the application's base directory.
            if (MathList.Length > 0)
            {
                GeckoElement metaP1 = ((GeckoDomDocument)browser.Document).CreateElement("script");
                metaP1.SetAttribute("type", "text/javascript");
                metaP1.SetAttribute("src", "file://" + System.AppDomain.CurrentDomain.BaseDirectory + "/js/MathJax.js");

                head.AppendChild(metaP1);
            }
        }

        /// <summary>
        /// Gives every paragraph a numbered class token in document order, placed before any
        /// existing classes. For example, the third paragraph with class x gets IPCPGMAPPER_3 x.
        /// </summary>
        private void applyClassOnParagraph()
        {
            GeckoElementCollection paras = ((GeckoDomDocument)browser.Document).GetElementsByTagName("p");
            for (int i = 0; i < paras.Length; i++)
            {
                var par = paras[i];
                GeckoAttribute att = ((GeckoDomDocument)browser.Document).CreateAttribute("class");
                string classval = "IPCPGMAPPER_" + (i + 1);
                if (par.HasAttribute("class"))
                {

                    classval = classval + " " + par.GetAttribute("class");
                }
                att.Value = classval;
                par.SetAttributeNode(att);
            }
        }
    }
}
