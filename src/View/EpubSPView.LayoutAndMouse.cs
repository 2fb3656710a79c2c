/*
 * Handles pagination, layout changes and DOM input for the Gecko browser that shows EPUB chapters.
 * PageCalculation either starts a PageInfo run or stops the running one and reuses a cached result
 * that matches the current window size, browser size, font, margin and zoom. The completion
 * handler caches each successful result, and both paths end in
 * EventsGeneratesforSuccessfulCalculation, which refreshes the page list, rewrites chapter images,
 * shows the slider and rechecks the bookmark state. Font and zoom changes inject CSS through a
 * page script function and recompute the page count, while margin and mode changes reload the
 * chapter. Mouse and key handlers drive wheel scrolling, the selection popup, the note form
 * buttons and arrow navigation. Fields such as chapter, pages, range, isNeedPageCalculation and
 * the popup flags are shared across these methods.
 */
using Gecko;
using Gecko.DOM;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Linq;
using WinOfflineReader.Epub;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using System.Drawing;
using Color = System.Drawing.Color;
using Key = System.Windows.Input.Key;
using System.Windows.Media.Effects;
using UserControl = System.Windows.Controls.UserControl;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EpubSPView.xaml
    /// </summary>
    public partial class EpubSPView : UserControl
    {
        #region Pagination

        /// <summary>
        /// The first call creates the cache and the PageInfo object, subscribes to its completion
        /// event and starts a calculation. Any later call stops the running calculation and spins
        /// until PageInfo reports Disposed. It then either recalculates or reuses a cached result.
        /// </summary>
        public void PageCalculation()
        {
            //create Object
            if (pageCal == null)
            {
                // ReadyPages is only created here, so cached results last as long as this control
                // keeps pageCal.
                ReadyPages = new ObservableCollection<PageCalculateEventArgs>();
                pageCal = new PageInfo(this);
                // CalcualteCompletedEvent is static on PageInfo, and this subscription is what
                // routes each finished calculation back to PageCal_CalcualteCompletedEvent.
                PageInfo.CalcualteCompletedEvent += PageCal_CalcualteCompletedEvent;
                pageCal.Calculate();
            }
            //stop running process
            else
            {
                // The empty while loop blocks the calling thread until PageInfo sets Disposed, so
                // the check below is true whenever the loop exits.
                pageCal.StopCalculation();
                while (!pageCal.Disposed)
                {
                }
                // A cached entry matches only on exact equality of main window size, gridWeb size,
                // margin and zoom index, with the font compared case-insensitively. LastOrDefault
                // picks the most recently added match. For example, resizing the window away and
                // back to an earlier size reuses that earlier result without recalculating.
                if (pageCal.Disposed)
                {
                    // A null or empty font is replaced with a fixed default name, so the Font
                    // comparison in the lookup has a real value to match.
                    if (ReaderViewModel.Instance.font == null || ReaderViewModel.Instance.font == "") ReaderViewModel.Instance.font = "Gandhi Serif";

                    //search cached page calculation for selected font/margin/zoom/Browser size
                    PageCalculateEventArgs foundPage = ReadyPages.Where(x => x.AppWidth == System.Windows.Application.Current.MainWindow.ActualWidth && x.AppHeight == System.Windows.Application.Current.MainWindow.ActualHeight && x.BrowserWidth == gridWeb.ActualWidth && x.BrowserHeight == gridWeb.ActualHeight
                                                                              && x.Font != null && x.Font.Equals(ReaderViewModel.Instance.font, StringComparison.OrdinalIgnoreCase) && x.Margin == OfflineModel.Instance.epubMargin && x.ZoomIndex == OfflineModel.Instance.ePubZoomIndex).LastOrDefault();
                    //start to calculate the pages
                    if (foundPage == null)
                    {
                        // On a cache miss, PageInfo is re-initialized with this view and
                        // subscribed again before Calculate starts a fresh run.
                        pageCal.Initialize(this);
                        PageInfo.CalcualteCompletedEvent += PageCal_CalcualteCompletedEvent;
                        pageCal.Calculate();
                    }
                    //if cache avilable, update the values used to calculate page number after document loading complete
                    else
                    {
                        // On a cache hit, the stored chapter page list is applied directly and no
                        // calculation runs.
                        EventsGeneratesforSuccessfulCalculation(foundPage);
                    }
                }
            }
        }

        /// <summary>
        /// Successful results are appended to the ReadyPages cache and then applied. Errored
        /// results call PageRecalculation, which reruns the calculation only in swipe mode.
        /// </summary>
        private void PageCal_CalcualteCompletedEvent(PageCalculateEventArgs e)
        {
            if (!e.IsErrorOccured)
            {
                //cache the page calculation for further
                ReadyPages.Add(e);

                EventsGeneratesforSuccessfulCalculation(e);
            }
            else
            {
                //if page calculatin is not proper, regenrating the calculation to resolve layout issue
                PageRecalculation();
            }
            //refresh the current page
            if (isSizeChanged && OfflineModel.Instance.epubSwipeMode)
            {
                // The flag is cleared before BrowserReload, so a single size change causes one
                // reload, and only when swipe mode is on.
                isSizeChanged = false;
                BrowserReload();
            }
            
        }

        /// <summary>
        /// Applies a finished or cached calculation. It replaces the model's page list, clears
        /// isNeedPageCalculation and rewrites images for the current chapter. It then shows the
        /// slider, raises documentLoadedEvent, rechecks the bookmark icon and asks the bookmark
        /// view model to repaint.
        /// </summary>
        private void EventsGeneratesforSuccessfulCalculation(PageCalculateEventArgs e)
        {
            //update the pages sizes in model
            OfflineModel.Instance.epubPageList.Clear();

            // Clearing first makes epubPageList hold exactly the chapters of this result, not a
            // mix with an older one.
            OfflineModel.Instance.epubPageList.AddRange(e.ListOfChapter);
            
            //reset the variable 
            isNeedPageCalculation = false;

            //refresh the images
            DeleteImageDirectory();
            // DeleteImageDirectory returns early while PageInfo.IsBusy, and in that case
            // CopyImages writes over the existing folder.
            CopyImages(chapter);

            ////find the current page in document
            int currentPage = GetCurrentSwipePage();

            ////show the slider
            if (SliderShowing != null)
                SliderShowing(true);

            if (documentLoadedEvent != null)
                documentLoadedEvent();

            // bookmarkCheck runs after the page list has been replaced, so the bookmark state is
            // computed against the new layout.
            bookmarkCheck();

            //repaint the bookmarks
            BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
        }
        /// <summary>
        /// For any TOC type other than "adv", writes every HtmlImages entry of chapter ch to its
        /// ReferencePath. Only the folder of the first matching image is created, so images stored
        /// in other folders need those folders to exist already.
        /// </summary>
        private void CopyImages(int ch)
        {
            // The "adv" TOC type skips image writing entirely, matching the same guard in
            // DeleteImageDirectory.
            if (EPUBModel.Instance.tocType != "adv")
            {
                // Any IO exception is caught and dropped, so a failed write can leave some of the
                // chapter's images written and others not, with no report.
                try
                {
                    //get Images based on chapter number
                    IEnumerable<HtmlImage> foundHtmlImage = EPUBModel.Instance.HtmlImages.Where(x => x.ChapterNo == ch);

                    // A chapter with no images creates no folder and writes nothing.
                    if (foundHtmlImage.Count() == 0)
                        return;

                    //generate directory path
                    imageDirectory = Path.GetDirectoryName(foundHtmlImage.ElementAt(0).ReferencePath);

                    //create directory
                    if (!Directory.Exists(imageDirectory))
                        Directory.CreateDirectory(imageDirectory);

                    //write images in created directory
                    foreach (HtmlImage file in foundHtmlImage)
                    {
                        // Each image's bytes from ImageHtml are written one byte at a time into
                        // the file opened at ReferencePath.
                        using (FileStream outstream = File.OpenWrite(file.ReferencePath))
                        {
                            foreach (var item in file.ImageHtml.ToArray())
                            {
                                outstream.WriteByte(item);
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Recursively deletes the folder that holds the first entry of EPUBModel.HtmlImages. This
        /// is skipped for the "adv" TOC type and while a page calculation is running.
        /// </summary>
        public static void DeleteImageDirectory()
        {
            if (EPUBModel.Instance.tocType != "adv")
            {
                //skip delete when page calculation is running
                if (PageInfo.IsBusy)
                    return;
                // Any exception from locating or deleting the folder is written to the console and
                // swallowed, so callers continue either way.
                try
                {
                    //delete the image folder
                    if (Directory.Exists(Path.GetDirectoryName(EPUBModel.Instance.HtmlImages.FirstOrDefault().ReferencePath)))
                    {
                        // Passing true removes the folder together with all the image files inside
                        // it.
                        Directory.Delete(Path.GetDirectoryName(EPUBModel.Instance.HtmlImages.FirstOrDefault().ReferencePath), true);
                    }
                }

                catch(Exception e)
                {
                    Console.WriteLine("DeleteImageDirectory :: " + e.Message);
                }
            }
        }
        #endregion
        /// <summary>
        /// Applies a font family to every element through the page script, then redraws highlights.
        /// If the script call throws, it appends font-family to the body's inline style instead.
        /// Finally it recomputes pages from the document's scroll width.
        /// </summary>
        internal void fontChange(string font)
        {
            // The body is read before the argument check so that the fallback in the catch block
            // can use it.
            GeckoBodyElement body = browser.Document.Body as GeckoBodyElement;

            if (string.IsNullOrEmpty(font))
                return;

            // "Default" is turned into the text null, so the rule becomes font-family:null. Null
            // and empty input has already returned above.
            if (font == "Default" || font=="")
                font = "null";
            try
            {
                using (AutoJSContext jsWindow = new AutoJSContext(browser.Window))
                {
                    Console.WriteLine((commonStyle.GetAttributeNode("body"))?.ToString() ?? "");
                    // Calls an addCSSRule function in the page's script context. For example, font
                    // "Georgia" produces addCSSRule('*', 'font-family:Georgia !important;'), which
                    // targets all elements.
                    string JSScript = "addCSSRule('*', 'font-family:" + font + " !important;');";
                    JsVal result = jsWindow.EvaluateScript(JSScript, this.browser.Window.DomWindow);
                    ShowHighlightsAndNotesForCurrentPageHLArray();
                }
            }
            catch (Exception ex)
            {
                // The fallback only affects the body's inline style, not a rule for every element.
                string css = body.Style.CssText;
                css = css  + "font-family:" + font;
                body.Style.CssText = css;
            }
            try
            {
                GeckoElement currentPageBody = browser.Document.DocumentElement;
                // pages is the scroll width divided by the browser width of the ReaderView in the
                // main window's first ViewGrid child, rounded up. For example, 3050 / 1000 gives
                // 4. A zero width gives infinity, Convert.ToInt32 throws OverflowException, and
                // the empty catch leaves pages unchanged.
                pages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(currentPageBody.ScrollWidth) / ((ReaderView)((System.Windows.Controls.UserControl)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0])).doc.epubsp.browser.Width));
                // Bookmarks are repainted here only in scroll mode. Swipe mode requests no repaint
                // at this point.
                if (!OfflineModel.Instance.epubSwipeMode)
                {
                    BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
                }
            }
            catch { }
        }

        /// <summary>
        /// Records the reading position as a percentage, stores the new margin, then reloads the
        /// current chapter with isNeedPageCalculation set. In scroll mode it also repaints
        /// bookmarks.
        /// </summary>
        internal void marginChange(ePubMargin _margin)
        {
            MarginChanged = true;
            this.Margin = _margin;
            try
            {
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    // for swipe mode
                    double left = Math.Abs(browser.Document.Body.ClientRects[0].X);
                    double width = browser.Document.Body.OffsetWidth;
                    EpubPagePercentage = (left / width) * 100;
                }
                else
                {
                    //For Scroll Mode
                    double top = Math.Abs(browser.Document.Body.ClientRects[0].Y);
                    double height = browser.Document.Body.OffsetHeight;
                    EpubPagePercentage = (top / height) * 100;
                }
            }
            catch { }           
            // The flag is set before loadPage, so the reload runs with a page calculation still
            // marked as needed.
            isNeedPageCalculation = true;
            loadPage(chapter);
            if (!OfflineModel.Instance.epubSwipeMode)
                BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
        }

        /// <summary>
        /// Switches to swipe mode and reloads the chapter. The slider stays hidden while
        /// isNeedPageCalculation is still true after the reload, and is shown otherwise.
        /// </summary>
        internal void swipeMode()
        {

            OfflineModel.Instance.epubSwipeMode = true;

            loadPage(chapter);

            if (isNeedPageCalculation)
            {
                if (SliderShowing != null)
                    SliderShowing(false);
            }
            else
            {
                if (SliderShowing != null)
                    SliderShowing(true);
            }

            BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);

        }

        /// <summary>
        /// Switches to scroll mode and reloads the chapter. The slider is shown unconditionally,
        /// since PageRecalculation does nothing outside swipe mode.
        /// </summary>
        internal void scrollMode()
        {
            OfflineModel.Instance.epubSwipeMode = false;
            
            loadPage(chapter);
            
            if (SliderShowing != null)
                SliderShowing(true);
            BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
        }

        /// <summary>
        /// Maps the zoom index to a font-size percentage of 100 + 10 × index, so index 3 gives 130%
        /// and index -2 gives 80%. It applies that size and a line-height of 100% to every element
        /// through addCSSRule, then recomputes pages.
        /// </summary>
        internal void SetZoom()
        {
            int zoomValue = 100 + OfflineModel.Instance.ePubZoomIndex * 10;
            Console.WriteLine("ZoomIndex::" + OfflineModel.Instance.ePubZoomIndex.ToString()+ ":Zoom Value:" + zoomValue.ToString());
            GeckoBodyElement body = browser.Document.Body as GeckoBodyElement;
            
            using (AutoJSContext jsWindow = new AutoJSContext(browser.Window))
            {

                try
                {
                    string JSScript = "addCSSRule('*', 'font-size: " + zoomValue.ToString() + "% !important;');";
                    JsVal result = jsWindow.EvaluateScript(JSScript, this.browser.Window.DomWindow);

                    JSScript = "addCSSRule('*', 'line-height: 100% !important;');";
                    result = jsWindow.EvaluateScript(JSScript, this.browser.Window.DomWindow);

                    // Highlights and notes are redrawn here only in scroll mode.
                    if(!OfflineModel.Instance.epubSwipeMode)
                        ShowHighlightsAndNotesForCurrentPageHLArray();
                }
                catch (Exception ex)
                {
                }
            }
            // The page count uses the same rounded-up scroll width over browser width as
            // fontChange. Here it sits outside any try block, so an exception from it reaches the
            // caller.
            GeckoElement currentPageBody = browser.Document.DocumentElement;
            Convert.ToInt32(Math.Ceiling(Convert.ToDouble(currentPageBody.ScrollWidth) / ((ReaderView)((UserControl)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0])).doc.epubsp.browser.Width));
            pages = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(currentPageBody.ScrollWidth) / ((ReaderView)((UserControl)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0])).doc.epubsp.browser.Width));
            if (!OfflineModel.Instance.epubSwipeMode)
            {
                BookmarkViewModel.Instance.RaisePropertyChangedEvent(BookmarkEvent.GETALLBOOKMARK.Value);
            }
        }
        
        public string ReplaceBetween(string strSource, string strStart, string strEnd, string strReplace)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                string tempstr = strSource.Substring(Start, End - Start);
                int j = End - Start;
                string ss = "";
                return ss;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Returns the text between the first strStart and the next strEnd after it, or "" if
        /// either marker is absent. For example, ("a[bc]d", "[", "]") gives "bc". If strEnd occurs
        /// only before strStart, as in ("]x[", "[", "]"), then End is -1 and Substring throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string getBetween(string strSource, string strStart, string strEnd)
        {
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                End = strSource.IndexOf(strEnd, Start);
                return strSource.Substring(Start, End - Start);
            }
            else
                return "";
        }
        /// <summary>
        /// Only in swipe mode: hides the slider and restarts pagination through PageCalculation. In
        /// scroll mode nothing happens.
        /// </summary>
        public void PageRecalculation()
        {

            if (OfflineModel.Instance.epubSwipeMode)
            {
                if (SliderShowing != null)
                    SliderShowing(false);

                PageCalculation();
            }
        }

        /// <summary>
        /// Subscribes the DOM handlers below to the browser. Each call adds another subscription
        /// for every event.
        /// </summary>
        private void addListener()
        {
            browser.DomClick += new EventHandler<DomMouseEventArgs>(browser_DomClick);
            browser.DomMouseUp += new EventHandler<DomMouseEventArgs>(browser_DomMouseUp);
            browser.DomMouseDown += new EventHandler<DomMouseEventArgs>(browser_DomMouseDown);
            browser.DomMouseOut += new EventHandler<DomMouseEventArgs>(browser_DomMouseOut);
            browser.DomMouseOver += new EventHandler<DomMouseEventArgs>(browser_DomMouseOver);
            browser.DomMouseScroll += new EventHandler<DomMouseEventArgs>(browser_DomMouseScroll);
            browser.DomKeyDown += new EventHandler<DomKeyEventArgs>(browser_DomKeyDown);
            browser.DomKeyUp += new EventHandler<DomKeyEventArgs>(browser_DomKeyUp);
        }

        /// <summary>
        /// Reacts only to key releases in the element with id txtDescription. It enables btnSave
        /// and btnUpdate when the text is non-blank and disables them when it is blank or
        /// whitespace, skipping any button that is absent.
        /// </summary>
        private void browser_DomKeyUp(object sender, DomKeyEventArgs e)
        {
            GeckoElement element = e.Target.CastToGeckoElement();
            GeckoHtmlElement htmlElement = element as GeckoHtmlElement;
            if ("txtDescription" != htmlElement.Id)
                return;
            // The textarea value is read before the try blocks, so both button updates use the
            // same text.
            string text = ((GeckoTextAreaElement)browser.Document.GetElementById("txtDescription")).Value;
            try
            {
                if (text.Trim() != string.Empty)
                {
                    if ((GeckoButtonElement)browser.Document.GetElementById("btnSave") != null)
                    {
                        ((GeckoButtonElement)browser.Document.GetElementById("btnSave")).Disabled = false;
                    }
                }
                else
                {
                    if ((GeckoButtonElement)browser.Document.GetElementById("btnSave") != null)
                    {
                        ((GeckoButtonElement)browser.Document.GetElementById("btnSave")).Disabled = true;
                    }
                }
            }
            catch { }
            // A separate try block means that a failure while updating btnSave does not stop
            // btnUpdate from being updated.
            try
            {
                if (text.Trim() != string.Empty)
                {
                    if ((GeckoButtonElement)browser.Document.GetElementById("btnUpdate") != null)
                    {
                        ((GeckoButtonElement)browser.Document.GetElementById("btnUpdate")).Disabled = false;
                    }
                }
                else
                {
                    if ((GeckoButtonElement)browser.Document.GetElementById("btnUpdate") != null)
                    {
                        ((GeckoButtonElement)browser.Document.GetElementById("btnUpdate")).Disabled = true;
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// DOM key codes are compared with Windows virtual key codes from KeyInterop. Ctrl+C is
        /// blocked, Escape leaves full screen when the toolbar screen button is checked, and Left
        /// or Right invoke the navigation callbacks.
        /// </summary>
        private void browser_DomKeyDown(object sender, DomKeyEventArgs e)
        {
            if (e.CtrlKey && (long)e.KeyCode == KeyInterop.VirtualKeyFromKey(Key.C))
            {
                // PreventDefault stops the browser's own copy action for Ctrl+C.
                e.PreventDefault();
            }
            else if (e.KeyCode == (uint)KeyInterop.VirtualKeyFromKey(Key.Escape))
            {
                ReaderView readerView = ((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0] as ReaderView;
                if (readerView != null && readerView.rtoolbar.btnScreen.IsChecked.Value)
                {
                    // Raising FullScreenEvent from here is limited to the case where the toolbar's
                    // full-screen toggle is checked.
                    RaiseEvent(new System.Windows.RoutedEventArgs(RToolBar.FullScreenEvent, false));
                }
            }
            else if (e.KeyCode == (uint)KeyInterop.VirtualKeyFromKey(Key.Left))
            {
                if (leftKeyClicked != null)
                {
                    // leftArrowClicked is set only when a handler exists, and it is set before
                    // that handler is invoked.
                    leftArrowClicked = true;
                    leftKeyClicked();
                }
            }
            else if (e.KeyCode == (uint)KeyInterop.VirtualKeyFromKey(Key.Right))
            {
                if (rightKeyClicked != null)
                    rightKeyClicked();
            }
        }

        /// <summary>
        /// Records ScrollY, then checks whether a note popup is open. If one is, the wheel event is
        /// cancelled. Otherwise ranges are cleared, and in scroll mode the page moves manually
        /// before the bookmark icon is rechecked and the popup closed.
        /// </summary>
        private void browser_DomMouseScroll(object sender, DomMouseEventArgs e)
        {
            ReaderModel.Instance.Scrollpoint = browser.Window.ScrollY;
            Console.WriteLine("Scroll value Is :::" + browser.Window.ScrollY.ToString());
            noteEnable = false;
            // Each while loop breaks on its first pass, so together they act as a single check:
            // noteEnable is true if either note element exists.
            while (browser.DomDocument.GetElementById("notepopup_editDiv") != null)
            {
                noteEnable = true;
                break;
            }
            while (browser.DomDocument.GetElementById("notePopupDiv") != null)
            {
                noteEnable = true;
                break;
            }
            if (!noteEnable)
            {
                RemoveAllRageInPage();
                if (!OfflineModel.Instance.epubSwipeMode)
                {
                    if (e.Detail > 0)   // Greater than 0 go to down scroll .
                    {
                        // Each wheel event moves exactly 57 pixels in the direction given by the
                        // sign of Detail, whatever its size.
                        browser.Window.ScrollTo(0, browser.Window.ScrollY + 57);
                    }
                    else             // Less than 0 go to up scroll .
                    {
                        browser.Window.ScrollTo(0, browser.Window.ScrollY - 57);
                    }

                    bookmarkCheck();

                    RemoveAutoContext();
                }

            }
            else
            {
                e.PreventDefault();
            }
        }

        /// <summary>
        /// Estimates the current page as pages × (|X − 58| / body width), rounded to the nearest
        /// integer with ties to even. For example, pages 10, X = -2942 and width 10000 give 3000 /
        /// 10000 = 30%, so page 3. It returns 1 when the body has no client rects or when reading
        /// them throws.
        /// </summary>
        public int GetCurrentSwipePage()
        {
            int count = 0;
            try
            {
                count = browser.Document.Body.ClientRects.Count();

                if (count > 0)
                {
                    //only for swipe mode
                    double left = Math.Abs(browser.Document.Body.ClientRects[0].X - 58);
                    double width = browser.Document.Body.OffsetWidth;
                    double epubcurrentpercentage = (left / width) * 100;
                    int currentpage = Convert.ToInt32(pages * (epubcurrentpercentage / 100));
                    return currentpage;
                }

                return 1;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Computes the visible start and end of the chapter as percentages and clamps them to
        /// 0–100. It then tests each bookmark of the current spine item against that range and
        /// raises bookmarkEvent with the result.
        /// </summary>
        public void bookmarkCheck()
        {
            int count = 0;
            try
            {
                // If reading client rects throws, bookmarkEvent(false) is raised and count stays
                // 0. When there are no rects and no exception, no event is raised at all.
                count = browser.Document.Body.ClientRects.Count();
            }
            catch
            {
                bookmarkEvent(false);
            }
            if (count > 0)
            {
                // The top offset, reduced by 8, is also stored as the model's scrollPosition.
                double top = Math.Abs(browser.Document.Body.ClientRects[0].Top) - 8;
                OfflineModel.Instance.scrollPosition = top;
                double height = browser.Document.Body.OffsetHeight;
                double viewerHeight = browser.Height;

                double left = Math.Abs(browser.Document.Body.ClientRects[0].X - 58);
                double width = browser.Document.Body.OffsetWidth;
                double viewerWidth = (((ReaderView)((UserControl)((Offline)System.Windows.Application.Current.MainWindow).ViewGrid.Children[0])).doc.epubsp.browser).Width;

                double epubcurrentpercentage = 0;
                double epubCurrentPercentageEnd = 0;

                // In swipe mode the range is the horizontal offset over the body width. For
                // example, left 3000, width 10000 and viewer 1000 give 30% to 40%. In scroll mode
                // the vertical values are rounded to two decimals by formatting and parsing with
                // the current culture.
                if (OfflineModel.Instance.epubSwipeMode)
                {
                    epubcurrentpercentage = (left / width) * 100;
                    epubCurrentPercentageEnd = ((left + viewerWidth) / width) * 100;
                }
                else
                {
                    epubcurrentpercentage = (top / height) * 100;
                    epubcurrentpercentage = Convert.ToDouble(String.Format("{0:0.00}", epubcurrentpercentage));
                    epubCurrentPercentageEnd = ((top + viewerHeight) / height) * 100;
                    epubCurrentPercentageEnd = Convert.ToDouble(String.Format("{0:0.00}", epubCurrentPercentageEnd));
                }

                if (epubcurrentpercentage < 0)
                    epubcurrentpercentage = 0;
                if (epubCurrentPercentageEnd > 100)
                    epubCurrentPercentageEnd = 100;

                // Only bookmarks whose opf_id equals the ID of the spine item at currPageIndex are
                // considered.
                IEnumerable<Bookmark> result = BookmarkViewModel.Instance.BookmarkArrColl.Where(X => X.opf_id == EPUBModel.Instance.Spine.ElementAt(ReaderViewModel.Instance.currPageIndex).Value.ID);
                ObservableCollection<Bookmark> foundedBookmarks = new ObservableCollection<Bookmark>(result);
                bool isBooked = false;
                if (foundedBookmarks.Count > 0)
                {
                    for (int i = 0; i < foundedBookmarks.Count; i++)
                    {
                        Bookmark bookmr = foundedBookmarks[i];
                        // A non-empty act_bkmark without '|' is treated as a paragraph class name.
                        // One containing '|' uses its first part as a percentage position in the
                        // chapter.
                        if (bookmr.act_bkmark != "")
                        {
                            string[] actionBkmrk = bookmr.act_bkmark.Split('|');
                            if (actionBkmrk.Length == 1)
                            {
                                var elements = browser.Document.GetElementsByTagName("p");
                                int i1 = 0;
                                string actionBookmark = actionBkmrk[0].ToString();
                                foreach (GeckoHtmlElement e in elements)
                                {
                                    i1++;
                                    // A paragraph matches when its class equals the name or
                                    // contains the name followed by a space. For example, "p12
                                    // intro" matches "p12", but "intro p12" does not.
                                    if (e.ClassName == actionBookmark || e.ClassName.IndexOf(actionBookmark + " ") != -1)
                                    {
                                        if (OfflineModel.Instance.epubSwipeMode)
                                        {
                                            // In swipe mode the paragraph counts as visible when
                                            // its own X lies strictly between 0 and viewerWidth.
                                            // In scroll mode it counts when OffsetTop is strictly
                                            // between top and top plus the paragraph height plus
                                            // 40.
                                            if (e.ClientRects[0].X + left > left && e.ClientRects[0].X + left < left + viewerWidth)
                                            {
                                                isBooked = true;
                                                // break leaves only the paragraph loop. Later
                                                // bookmarks are still examined, but nothing resets
                                                // isBooked once it is set.
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            if (e.OffsetTop > top && e.OffsetTop < top + e.OffsetHeight + 40)
                                            {
                                                isBooked = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The stored percentage gets 0.1 added, and an end point one
                                // viewer size later, minus 0.2 and capped at 100, is derived from
                                // it. In swipe mode, "30|…" with width 10000 and viewer 1000 gives
                                // start 30.1 and end 40.1 − 0.2 = 39.9, so a visible range of
                                // 30–40 contains the start and counts as bookmarked.
                                double actionPercentStart = Convert.ToDouble(actionBkmrk[0]) + 0.1;
                                double pageDistanceStart = 0;
                                double pageDistanceEnd = 0;
                                double pageEndRatio = 0;

                                if (OfflineModel.Instance.epubSwipeMode)
                                {
                                    pageDistanceStart = width * (actionPercentStart / 100);
                                    pageDistanceEnd = pageDistanceStart + viewerWidth;
                                    pageEndRatio = (pageDistanceEnd / width) * 100;
                                    pageEndRatio = pageEndRatio - 0.2;
                                }
                                else
                                {
                                    pageDistanceStart = height * (actionPercentStart / 100);
                                    pageDistanceEnd = pageDistanceStart + viewerHeight;
                                    pageEndRatio = (pageDistanceEnd / height) * 100;
                                    pageEndRatio = pageEndRatio - 0.2;
                                }
                                if (pageEndRatio > 100)
                                    pageEndRatio = 100;
                                if ((epubcurrentpercentage <= actionPercentStart && epubCurrentPercentageEnd >= actionPercentStart) || (epubcurrentpercentage <= pageEndRatio && epubCurrentPercentageEnd >= pageEndRatio))
                                {
                                    isBooked = true;
                                }
                            }
                        }
                    }
                }
                if (isBooked)
                    bookmarkEvent(true);
                else
                    bookmarkEvent(false);
            }
        }

        private void browser_DomMouseOver(object sender, DomMouseEventArgs e)
        {
        }

        /// <summary>
        /// Closes the selection popup, then passes the pressed element to ClarifyHtmlIds. The
        /// explicit cast throws for targets that are not HTML elements, and that exception is
        /// swallowed.
        /// </summary>
        private void browser_DomMouseDown(object sender, Gecko.DomMouseEventArgs e)
        {
            RemoveAutoContext();
            try
            {
                GeckoHtmlElement htmlElement = (GeckoHtmlElement)e.Target.CastToGeckoElement();
                ClarifyHtmlIds(htmlElement, e);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Acts only when a selection range exists. A range with zero width closes the popup. A
        /// wider range stores the element and, unless the element is an existing highlight or note,
        /// clears CurrentView and opens the popup.
        /// </summary>
        private void browser_DomMouseUp(object sender, DomMouseEventArgs e)
        {
            Console.WriteLine("MouseUp");
            GeckoElement element = e.Target.CastToGeckoElement();
            GeckoHtmlElement htmlElement = element as GeckoHtmlElement;
            GeckoSelection selection = browser.Window.Selection;
            if (!(browser.Window.Selection.RangeCount < 1))
            {
                if (browser.Window.Selection.GetRangeAt(0).BoundingClientRect.Width != 0)
                {
                    currentHtmlElement = htmlElement;
                    string[] splits = null;
                    try
                    {
                        // A null class name or a null element throws here, and the handler returns
                        // without showing anything.
                        splits = htmlElement.ClassName.Split(' ', '_');
                    }
                    catch (Exception) { return; }

                    string selectedText = browser.Window.Selection.GetRangeAt(0).CloneContents().TextContent.Trim();

                    // Class names are split on spaces and underscores. "highlight hl_12" gives
                    // highlight, hl, 12, which fits this branch, so no popup opens.
                    if ((splits.Length == 3) && (splits[1] == "nt" || splits[1] == "hl"))
                    {
                        EpubHighlightModel searchHL = ViewModel.SaveHighlightViewModel.Instance.CurrentPageHLArray.FirstOrDefault(x => (x.type == "N" || x.type == "H") && x.highlightText == browser.Window.Selection.GetRangeAt(0).CloneContents().TextContent.Trim() && x.highlightId == Convert.ToInt32(splits[2].ToString()));
                        if (searchHL != null)
                        {
                        }
                    }
                    else
                    {
                        popUpMenuItem.CurrentView = "";
                        ShowAutoContext();
                    }
                }
                else
                    RemoveAutoContext();
            }
            Console.WriteLine("MouseUp");
        }

        /// <summary>
        /// Returns true when the second part of the element's class, split on spaces and
        /// underscores, is hl or nt. If that part is gr, it clears the element's class and returns
        /// false. A class with fewer than two parts throws inside the try block and yields false.
        /// </summary>
        private bool IsExistingHLNT(GeckoHtmlElement item, GeckoSelection select)
        {
            string[] splits = item.ClassName.Split(' ', '_');
            bool matches = false;
            if (splits != null)
            {
                try
                {
                    if (("gr") == splits[1].ToLower())
                    {
                        item.ClassName = "";
                        return false;
                    }

                    if (("hl" == splits[1].ToLower()) || ("nt" == splits[1].ToLower()))
                    {
                        return true;
                    }
                }
                catch { }
            }
            if (matches)
            {
                if (select.ContainsNode(item, true) || select.ContainsNode(item, false))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Recursively walks gknd and appends every node that IsHLNTClass accepts to the shared
        /// ListOfGeckoNode field. A childless root is tested by itself. The list is not cleared
        /// here, so repeated calls append to the same list.
        /// </summary>
        private List<GeckoNode> NodeListOf(GeckoNode gknd)
        {
            if (!gknd.HasChildNodes)
            {
                if (IsHLNTClass(gknd))
                {
                    ListOfGeckoNode.Add(gknd);
                }
            }
            foreach (GeckoNode item in gknd.ChildNodes)
            {
                if (IsHLNTClass(item))
                {
                    ListOfGeckoNode.Add(item);
                }
                if (item.HasChildNodes)
                {
                    NodeListOf(item);
                }
            }
            return ListOfGeckoNode;
        }

        /// <summary>
        /// Accepts an HTML element whose class has hl or nt as its second part after splitting on
        /// spaces and underscores. A gr second part calls RemoveSelection and returns false.
        /// Non-elements, empty classes and single-part classes also return false.
        /// </summary>
        private bool IsHLNTClass(GeckoNode item)
        {
            if (item is GeckoHtmlElement)
            {
                if (!string.IsNullOrEmpty(((GeckoHtmlElement)item).ClassName))
                {
                    string itemClass = ((GeckoHtmlElement)item).ClassName;
                    string[] splits = itemClass.Split(' ', '_');
                    if (splits != null)
                    {
                        try
                        {
                            if (("gr") == splits[1].ToLower())
                            {
                                RemoveSelection();
                                return false;
                            }

                            if (("hl" == splits[1].ToLower()) || ("nt" == splits[1].ToLower()))
                            {
                                return true;
                            }
                        }
                        catch
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Makes the saved range the only selection. Unless the update-note view is shown, it then
        /// replaces the style attribute of every element that has both the highlight and gr
        /// classes, giving it a blue background, white text and no bottom border.
        /// </summary>
        private void OnSelectionChangeHtml()
        {
            browser.Window.Selection.RemoveAllRanges();
            browser.Window.Selection.AddRange(range);
            if (isShownUpdateNote)
            {
                return;
            }
            try
            {
                GeckoNodeCollection elements = browser.Document.GetElementsByClassName("highlight gr");
                for (int i = 0; i < elements.Length; i++)
                {
                    GeckoHtmlElement temp = elements[i] as GeckoHtmlElement;
                    GeckoAttribute at = browser.Document.CreateAttribute("style");
                    string txt = "border-Bottom : 0px solid #0000FF !important; ";
                    txt += "background-color : #2EA0FF !important;";
                    txt += "color : #FFFFFF !important;";
                    at.Value = txt;
                    temp.SetAttributeNode(at);
                }
            }
            catch (Exception) { }
        }
        private void browser_DomMouseOut(object sender, DomMouseEventArgs e)
        {
        }

        /// <summary>
        /// Opens the selection popup unless a save or update note is shown, or unless the note,
        /// highlight and copy features are all disabled. It saves the range and selected text
        /// before closing any old popup. The popup's left edge is the selection's horizontal centre
        /// minus 100, so a selection from 400 to 600 on screen gives 400.
        /// </summary>
        private void ShowAutoContext()
        {
            if (isShownSaveNote || isShownUpdateNote || (!OfflineModel.Instance.noteFeautureEnabled && !OfflineModel.Instance.highlightFeautureEnabled && !OfflineModel.Instance.copyFeautureEnabled))
                return;
            range = browser.Window.Selection.GetRangeAt(0);
            selectedText = browser.Window.Selection.GetRangeAt(0).CloneContents().TextContent.Trim();
            RemoveAutoContext();
            popupX = browser.RectangleToScreen(browser.Window.Selection.GetRangeAt(0).BoundingClientRect).Right - browser.RectangleToScreen(browser.Window.Selection.GetRangeAt(0).BoundingClientRect).Width / 2 - 100;
            popupY = browser.RectangleToScreen(browser.Window.Selection.GetRangeAt(0).BoundingClientRect).Top;
            // The edit-highlight view shifts the popup by 150 instead, shows 35-pixel note and
            // delete columns, and loads the selected highlight's colour. Any other view collapses
            // those columns to zero and clears toHighlight.
            if (popUpMenuItem.CurrentView == "EditHighlightView")
            {
                popupX = browser.RectangleToScreen(browser.Window.Selection.GetRangeAt(0).BoundingClientRect).Right - browser.RectangleToScreen(browser.Window.Selection.GetRangeAt(0).BoundingClientRect).Width / 2 - 150;
                popUpMenuItem.toNoteColumn.Width = new GridLength(35);
                popUpMenuItem.deleteColumn.Width = new GridLength(35);
                popUpMenuItem.editHighlightWindow(SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color);
            }
            else
            {
                toHighlight = false;
                popUpMenuItem.toNoteColumn.Width = new GridLength(0);
                popUpMenuItem.deleteColumn.Width = new GridLength(0);
            }
            popUp1.IsOpen = true;
            popUp1.HorizontalOffset = popupX;
            // Subtracting the highlightGrid height from the selection top places the popup above
            // the selected text.
            popUp1.VerticalOffset = popupY - highlightGrid.ActualHeight;
            contextMenuDisplaying = true;
        }

        /// <summary>
        /// Closes the popup and clears contextMenuDisplaying, which tracks whether the popup is
        /// open.
        /// </summary>
        public void RemoveAutoContext()
        {
            popUp1.IsOpen = false;
            contextMenuDisplaying = false;
        }
    }
}
