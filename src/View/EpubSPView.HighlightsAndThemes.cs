/*
 * Applies saved highlights and note pins to the EPUB chapter shown in the Gecko browser, moves the
 * view to an element by id, and pushes the current reading theme's colours into the page. When a
 * chapter finishes loading, browser_DocumentCompleted registers message listeners, may record a
 * reading insight, injects the highlight and reader scripts, requests the page's highlights,
 * widens oversized tables and images in swipe mode, and ends by calling ModeChange. DoHighlight
 * and DoNotes both run the page function Hilite.applyHighlight and then restyle the elements
 * carrying the "highlight <formid>" class; DoNotes also places a 30px note icon. Swipe mode and
 * scroll mode take separate paths in DoNotes, GotoIdLocation and ModeChange. In swipe mode,
 * horizontal offsets are measured from the "firstElem" element and snapped to columns half the
 * browser width wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Utils;
using System.Windows.Threading;
using Gecko;
using Gecko.Events;
using System.Drawing;
using Gecko.DOM;
using WinOfflineReader.Model;
using WinOfflineReader.Epub;
using MahApps.Metro.Controls;
using WinOfflineReader.Commands;
using System.Windows.Media;
using System.Windows.Interop;
using WinOfflineReader.Enum;
using Microsoft.Win32;
using WinOfflineReader.ViewModel;


namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EpubSPView.xaml
    /// </summary>
    public partial class EpubSPView : UserControl
    {
        /// <summary>
        /// Set when ModeChange reloads the chapter HTML for the normal theme, and cleared by the
        /// next ModeChange call that does not reload. The reload fires DocumentCompleted, which
        /// calls ModeChange again, so this flag limits it to one reload instead of a repeating
        /// cycle.
        /// </summary>
        private bool normalThemeReloadPending;

        /// <summary>
        /// Marks a note's text and pins a note icon beside it. nt_color is "underline", blank
        /// (transparent background) or any CSS colour. An exception at any step silently abandons
        /// the rest of the method.
        /// </summary>
        private void DoNotes(string highlightvalue, string formid, string nt_color)
        {
            try
            {
                try
                {
                    // The script call has its own try block so that a script failure still lets
                    // the C# styling below run.
                    using (var context = new AutoJSContext(browser.Window))
                    {
                        context.EvaluateScript("Hilite.applyHighlight('" + browser.Document + "', '" + highlightvalue + "','" + formid + "');", browser.Window.DomWindow);
                    }
                }
                catch (Exception ex)
                { }
                var notePin = (GeckoHtmlElement)browser.Document.CreateElement("div");
                // The icon image is loaded from the Images folder under the application's base
                // directory.
                var origUri = new Uri("file:///" + System.AppDomain.CurrentDomain.BaseDirectory + "/Images/imgAddNote.png");
                var Returnvalue = browser.Document.GetElementsByClassName("highlight " + formid);

                // When nothing carries the note's class, the part of formid after the first
                // underscore is reused with an "hl_" prefix. For example, "nt_42" falls back to
                // "highlight hl_42". A formid with no underscore throws here and ends the method
                // through the outer catch.
                if (Returnvalue.Length == 0)
                {
                    string[] seperateId = formid.Split('_');
                    Returnvalue = browser.Document.GetElementsByClassName("highlight hl_" + seperateId[1]);
                }

                for (int i = 0; i < Returnvalue.Length; i++)
                {
                    GeckoHtmlElement el = Returnvalue[i] as GeckoHtmlElement;
                    // Each match gets a new style attribute, which replaces its whole inline
                    // style.
                    GeckoAttribute att = browser.Document.CreateAttribute("style");
                    att.Value = "pointer-events: initial !important;";

                    if (nt_color == "underline")
                    {
                        Console.WriteLine("**** underline ****");
                        att.Value = "text-decoration: underline !important; line-height: 100% !important;";
                        el.SetAttributeNode(att);
                    }
                    else
                    {

                        string custom_style = "border-Bottom : 0px solid #0000FF !important; ";
                        // A blank or whitespace-only colour becomes a transparent background
                        // rather than an empty CSS value.
                        if (string.IsNullOrEmpty(nt_color.Trim()))
                        {
                            custom_style += "background-color : transparent !important;";
                        }
                        else
                        {
                            custom_style += "background-color: " + nt_color + " !important;";
                        }

                        att.Value = custom_style;
                        el.SetAttributeNode(att);
                    }
                }
                // This string serves as both the class and the id of the pin, so the lookup by id
                // below can find an earlier pin.
                var className = "highlight " + formid + "_ico";
                // If no highlight element was found, indexing [0] throws and the outer catch ends
                // the method without placing a pin.
                System.Drawing.Rectangle highlightPos = ((GeckoHtmlElement)Returnvalue[0]).GetBoundingClientRect();

                // Any existing pin for this note is removed first, so calling this repeatedly
                // leaves a single icon.
                if (browser.Document.GetHtmlElementById(className) != null)
                {
                    browser.Document.GetHtmlElementById(className).Parent.RemoveChild(browser.Document.GetHtmlElementById(className));
                }
                if (browser.Document.GetHtmlElementById(className) == null)
                {
                    var check = true;
                    if (check)
                    {
                        var top = 0;
                        Console.WriteLine("formid :: " + formid);
                        System.Drawing.Rectangle startPos;
                        // The reference point is the "firstElem" element in swipe mode and the
                        // element whose id is formid in scroll mode.
                        if (OfflineModel.Instance.epubSwipeMode)
                        {
                            startPos = (browser.Document.GetHtmlElementById("firstElem")).GetBoundingClientRect();
                        }
                        else
                        {
                            startPos = (browser.Document.GetHtmlElementById(formid)).GetBoundingClientRect(); ;
                        }
                        var startLeft = startPos.Left + startPos.Width / 2;
                        var endLeft = highlightPos.Left + highlightPos.Width / 2;
                        var neg = false;
                        // Records whether the highlight's centre lay left of the viewport before
                        // snapping, because snapping can turn a small negative value into zero.
                        if (endLeft < 0)
                        {
                            neg = true;
                        }

                        // Snaps endLeft to a multiple of half the browser width. With width 1000,
                        // 1230 becomes 1000, and -230 becomes 0 because C# remainder keeps the
                        // sign.
                        endLeft = endLeft - (endLeft % (((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2));
                        // A value that snapped from negative to zero is nudged left by width/64
                        // (15 for width 1000), so the negative branch below still applies.
                        if (endLeft == 0 && neg)
                        {
                            endLeft = endLeft - ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 64;
                        }
                        // Negative columns are pushed a further half width less Margin.Value to
                        // the left; non-negative ones are shifted right by Margin.Value. For
                        // example, -15 with width 1000 becomes -15 - (500 - Margin.Value).
                        if (endLeft < 0)
                        {
                            endLeft = endLeft - (((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2 - Margin.Value);
                        }
                        else
                        {
                            endLeft = endLeft + Margin.Value;
                        }
                        // The square root of a square minus zero is just the absolute distance
                        // between the two centres, and this becomes the pin's left offset in swipe
                        // mode.
                        double X = Math.Sqrt(Math.Pow(startLeft - endLeft, 2) - Math.Pow(0, 2));
                        top = highlightPos.Top;
                        // Highlights within 50px of the browser's bottom edge get the icon raised
                        // 30px so it stays visible.
                        if (highlightPos.Top > (browser.Height - 50))
                        {
                            top = top - 30;
                        }
                        // Adding ScrollY turns the viewport-relative top into a document
                        // coordinate for absolute positioning. Scroll mode always uses a fixed
                        // left of 30px.
                        if (OfflineModel.Instance.epubSwipeMode)
                            notePin.SetAttribute("Style", "background-color:transparent !important; pointer-events: initial !important;background-image:url('" + origUri + "')"
               + "  !important; background-repeat: no-repeat  !important;"
               + "width:30px"+"  !important; height:30px  !important; position:absolute  !important; cursor:pointer  !important; "
               + "  z-index: 99999999  !important;  left:" + X + "px  !important;"
               + "top:" + (browser.Window.ScrollY + top) + "px" + "  !important;");
                        else
                            notePin.SetAttribute("Style", "background-color:transparent !important; pointer-events: initial !important;background-image:url('" + origUri + "')"
                      + "  !important; background-repeat: no-repeat  !important;"
                     + "width:30px"+"  !important; height:30px  !important; position:absolute  !important;cursor:pointer  !important;"
                       + " z-index: 9999999  !important; left:30px"
                     + "  !important;top:" + (browser.Window.ScrollY + top) + "px" + "  !important;");
                    }
                    notePin.ClassName = className;
                    notePin.Id = notePin.ClassName;
                    // The pin is appended inside the first element whose class matches the first
                    // highlight's class.
                    browser.Document.GetElementsByClassName(((GeckoHtmlElement)Returnvalue[0]).ClassName)[0].AppendChild(notePin);
                    var highlightElement = (GeckoHtmlElement)Returnvalue[0];
                    try
                    {
                        // The cast throws unless the offset parent of the highlight's parent is a
                        // list element. The catch then skips this block, so the pin is re-placed
                        // on the body only for highlights inside a list.
                        if (((Gecko.DOM.GeckoUListElement)highlightElement.Parent.OffsetParent).GetType().Equals(typeof(Gecko.DOM.GeckoUListElement)))
                        {
                            var epstTop = 0;
                            var epstleft = 0;
                            // The absolute value of ScrollY plus the highlight's viewport top
                            // gives the pin's document-level top.
                            epstTop = (int)Math.Sqrt(Math.Pow(browser.Window.ScrollY, 2) - Math.Pow(0, 2));
                            epstTop = epstTop + highlightPos.Top;

                            if (OfflineModel.Instance.epubSwipeMode)
                            {
                                // In swipe mode, the left offset is the absolute horizontal
                                // distance from "firstElem" to the highlight, snapped down to a
                                // multiple of half the browser width.
                                epstleft = (int)Math.Sqrt(Math.Pow((browser.Document.GetHtmlElementById("firstElem")).GetBoundingClientRect().X - highlightPos.X, 2) - Math.Pow(0, 2));
                                epstleft = epstleft - ((epstleft) % (((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2));
                            }
                            else
                            {
                                epstleft = 30;
                            }

                            notePin.SetAttribute("Style", "background-color:transparent !important; pointer-events: initial !important;background-image:url('" + origUri + "')"
                               + "  !important; background-repeat: no-repeat  !important;"
                              + "width:30px"+"  !important; height:30px  !important; position:absolute  !important;cursor:pointer  !important;"
                                + " z-index: 9999999  !important; left:" + epstleft + "px"
                              + "  !important;top:" + epstTop + "px" + "  !important;");
                            notePin.ClassName = className;
                            notePin.Id = notePin.ClassName;
                            // Appending an element that is already in the DOM moves it, so the pin
                            // leaves the highlight and becomes a child of the body.
                            browser.Document.Body.AppendChild(notePin);
                        }
                    }
                    catch
                    { }
                    try
                    {
                        // A highlight on a link loses its href, so clicking the highlight no
                        // longer follows the link.
                        if (highlightElement.GetType().Equals(typeof(Gecko.DOM.GeckoAnchorElement)))
                        {
                            Gecko.DOM.GeckoAnchorElement ga = (Gecko.DOM.GeckoAnchorElement)highlightElement;
                            ga.RemoveAttribute("href");
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception)
            { }
        }
        /// <summary>
        /// Applies a plain highlight with the same script and styling as DoNotes, but no pin. It
        /// first removes any note icon that shares the numeric suffix. For example, formid "hl_7"
        /// removes the element with id "highlight nt_7_ico" and, if needed, falls back to the class
        /// "highlight nt_7".
        /// </summary>
        private void DoHighlight(string highlightvalue, string formid, string highlight_color)
        {
            browser.Focus();
            try
            {
                try
                {
                    using (var context = new AutoJSContext(browser.Window))
                    {
                        context.EvaluateScript("Hilite.applyHighlight('" + browser.Document + "', '" + highlightvalue + "','" + formid + "');", browser.Window.DomWindow);
                    }
                }
                catch (Exception ex)
                { }
                var Returnvalue = browser.Document.GetElementsByClassName("highlight " + formid);
                // A formid without an underscore makes temp[1] throw, and the outer catch then
                // leaves the page unchanged.
                string[] temp = formid.Split('_');
                string ClassName = "highlight nt_" + temp[1] + "_ico";
                if (browser.Document.GetElementById(ClassName) != null)
                {
                    ((GeckoNode)browser.Document.GetElementById(ClassName).ParentElement).RemoveChild(browser.Document.GetElementById(ClassName));
                }
                if (Returnvalue.Length == 0)
                {
                    Returnvalue = browser.Document.GetElementsByClassName("highlight nt_" + temp[1]);
                }
                for (int i = 0; i < Returnvalue.Length; i++)
                {

                    GeckoHtmlElement el = Returnvalue[i] as GeckoHtmlElement;
                    GeckoAttribute att = browser.Document.CreateAttribute("style");
                    att.Value = "pointer-events: initial !important;pointer-events: initial !important;";

                    if (highlight_color == "underline")
                    {
                        Console.WriteLine("**** underline ****");
                        att.Value = "text-decoration: underline  !important; line-height: 100% !important;";
                        el.SetAttributeNode(att);
                    }
                    else
                    {

                        string custom_style = "border-Bottom : 0px solid #0000FF  !important; ";
                        if (string.IsNullOrEmpty(highlight_color.Trim()))
                        {
                            custom_style += "background-color : transparent  !important;";
                        }
                        else
                        {
                            custom_style += "background-color: " + highlight_color + "  !important;";
                        }

                        att.Value = custom_style;
                        el.SetAttributeNode(att);
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Brings the element with the given id into view. Swipe mode turns its column offset into
        /// a page number, saves it as the last-read page and turns to that page. Scroll mode
        /// scrolls vertically to the element's top. Both modes then raise sliderUpdationEvent so
        /// the slider can follow.
        /// </summary>
        private void GotoIdLocation(string locationId)
        {
            var YLocation = 0;
            if (OfflineModel.Instance.epubSwipeMode)
            {
                System.Drawing.Rectangle pos;
                pos = new System.Drawing.Rectangle();
                double endLeftPg = 0;
                try
                {
                    // If the id is missing, pos stays an empty rectangle at 0,0 so the arithmetic
                    // can continue; the null check further down then returns.
                    if (browser.Document.GetElementById(locationId) != null)
                    {
                        pos = (browser.Document.GetElementById(locationId)).GetBoundingClientRect();

                    }
                    System.Drawing.Rectangle startPos = (browser.Document.GetHtmlElementById("firstElem")).GetBoundingClientRect();
                    var startLeft = startPos.Left + startPos.Width / 2;
                    var endLeft = pos.Left + pos.Width / 2;
                    var neg = false;
                    if (endLeft < 0)
                    {
                        neg = true;
                    }

                    // This uses the same column snapping as in DoNotes: snap to half the browser
                    // width, nudge a zero that came from a negative value, then apply the
                    // Margin.Value offset.
                    endLeft = endLeft - (endLeft % (((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2));
                    if (endLeft == 0 && neg)
                    {
                        endLeft = endLeft - ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 64;
                    }
                    if (endLeft < 0)
                    {
                        endLeft = endLeft - (((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2 - Margin.Value);
                    }
                    else
                    {
                        endLeft = endLeft + Margin.Value;
                    }
                    endLeftPg = Math.Sqrt(Math.Pow(startLeft - endLeft, 2) - Math.Pow(0, 2));

                }
                catch (Exception ex)
                {
                    // Any failure while measuring returns at once, without moving the view or
                    // raising the slider event.
                    return;
                }

                using (var context = new AutoJSContext(browser.Window))
                {
                    string JsResult;
                    var geckoElement = (GeckoHtmlElement)browser.Document.GetElementById(locationId);
                    if (geckoElement == null)
                        return;
                    nsISupports snsis = geckoElement.DomObject as nsISupports;

                    // The swipe branch only needs the script evaluation to succeed; the page is
                    // derived from endLeftPg, not from JsResult.
                    if (context.EvaluateScript("this.getBoundingClientRect().left", snsis, out JsResult))

                    {
                        int scrollLeft = browser.Document.DocumentElement.ScrollWidth;
                        // Snaps the distance down to a multiple of half the cached browserWidth.
                        // With browserWidth 1000, 1515 becomes 1500.
                        double pageOffset = Convert.ToDouble(endLeftPg) - (Convert.ToDouble(endLeftPg) % (browserWidth / 2.0));
                        if (pageOffset % (browserWidth / 2.0) == 0)
                        {
                            YLocation = Convert.ToInt32(pageOffset);
                            // Whole browser widths give the one-based page number: with width
                            // 1000, (1500 + 1000) / 1000 = 2.
                            var pageNum = (YLocation + ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width) / ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width;
                            OfflineModel.Instance.gotoPage = pageNum;
                            BooksDetailsCommand bdc = new BooksDetailsCommand();
                            OfflineModel.Instance.EPubPageOffset = OfflineModel.Instance.gotoPage;
                            bdc.UpdateLastReadPage(OfflineModel.Instance.EPubPageOffset, OfflineModel.Instance.curEPubChapter);
                            // gotoPage takes a zero-based index, so page 2 becomes index 1.
                            // gotoPage is reset to 0 once the page has been turned.
                            scrollValue = OfflineModel.Instance.gotoPage - 1;
                            gotoPage(OfflineModel.Instance.gotoPage - 1);
                            OfflineModel.Instance.gotoPage = 0;
                        }
                        else
                        {
                            Console.WriteLine("Error");
                        }
                    }
                }
            }
            else
            {
                try
                {
                    using (var context = new AutoJSContext(browser.Window))
                    {
                        string JsResult;
                        var geckoElement = (GeckoHtmlElement)browser.Document.GetElementById(locationId);
                        nsISupports snsis = geckoElement.DomObject as nsISupports;

                        // The element's viewport-relative top plus the current ScrollY is its
                        // document position. A missing element makes DomObject throw, which is
                        // swallowed, so the view does not move.
                        if (context.EvaluateScript("this.getBoundingClientRect().top", snsis, out JsResult))

                        {
                            double YLocation1 = Convert.ToDouble(JsResult);
                            YLocation = Convert.ToInt32(YLocation1);
                        }
                    }
                    browser.Window.ScrollTo(0, (YLocation + browser.Window.ScrollY));
                }
                catch (Exception ex) { }
            }
            // This runs after either mode, except when the swipe path returned early.
            if (sliderUpdationEvent != null)
                sliderUpdationEvent();
        }
        /// <summary>
        /// Formats the components as "#RRGGBB" and parses it back. Name on a colour built from a
        /// hex string is its ARGB hex, so dropping two characters removes the alpha byte. For
        /// example, 18, 52, 86 gives "123456".
        /// </summary>
        private string HexFromRGB(int r, int g, int b)
        {
            return ColorTranslator.FromHtml(string.Format("#{0:X2}{1:X2}{2:X2}", r, g, b)).Name.Remove(0, 2);
        }
        /// <summary>
        /// The resource dictionary must provide "backColor" and "foreColor" brushes and a
        /// "normalTheme" Style; a missing key or wrong type throws to the caller.
        /// </summary>
        public void ModeChange(ResourceDictionary res)
        {
            SolidColorBrush bgbrush = (SolidColorBrush)res["backColor"];
            SolidColorBrush fgbrush = (SolidColorBrush)res["foreColor"];
            // A brush colour of 250, 240, 230 becomes "rgb(250,240,230)", the form used in the
            // inline styles and CSS rules below.
            String bgcolor = "rgb(" + bgbrush.Color.R.ToString() + "," + bgbrush.Color.G.ToString() + "," + bgbrush.Color.B.ToString() + ")";
            String fgcolor = "rgb(" + fgbrush.Color.R.ToString() + "," + fgbrush.Color.G.ToString() + "," + fgbrush.Color.B.ToString() + ")";

            if (browser.Document != null)
            {
                // This body style is replaced further down by the mode-specific one, so only its
                // effect on the stylesheet steps in between matters.
                browser.Document.Body.Style.CssText = "overflow: hidden; background-color: " + bgcolor + "; color: " + fgcolor + ";font-family:" + ReaderViewModel.Instance.font + " !important";
                GeckoElement head = ((GeckoDomDocument)browser.Document).DocumentElement;

                GeckoDocument.StyleSheetCollection _StyleSheetCollection = browser.Document.StyleSheets;

                // Rules are added only when the page has at least one stylesheet, and always to
                // the first one. Every call appends new rules rather than replacing earlier ones.
                if (browser.Document.StyleSheets.Count > 0)
                {
                    Style normal = new Style();
                    normal = (Style)res["normalTheme"];
                    // In normal mode with a sealed normalTheme style, the chapter HTML is reloaded
                    // from DictChapters at index chapter, which discards the forced-colour rules
                    // added earlier. The pending flag stops the ModeChange call that follows the
                    // reload from reloading again.
                    if (OfflineModel.Instance.ePubMode == "normal" && normal.IsSealed && !normalThemeReloadPending)
                    {
                        normalThemeReloadPending = true;
                        browser.LoadHtml(EPUBModel.Instance.DictChapters.ElementAt(chapter).Value, EPUBModel.Instance.rootDirectory);
                    }
                    else
                    {
                        normalThemeReloadPending = false;
                    }
                    // When the style is not sealed, the saved scroll position from ReaderModel is
                    // restored instead.
                    if (!normal.IsSealed)
                    {
                        browser.Window.ScrollTo(0, Convert.ToInt32(ReaderModel.Instance.Scrollpoint));
                    }
                    // Night and sepia force the foreground colour on every element, while normal
                    // mode keeps the book's own text colours.
                    if (OfflineModel.Instance.ePubMode == "night" || OfflineModel.Instance.ePubMode == "sepia")
                    {
                        browser.Document.StyleSheets[0].CssRules.Add("* {color:" + fgcolor + "!important ;}");
                    }
                    browser.Document.StyleSheets[0].CssRules.Add("body {background-color:" + bgcolor + "!important;}");
                }
                // Scroll mode gets a vertical scrollbar; swipe mode hides it because pages are
                // turned horizontally.
                if (!OfflineModel.Instance.epubSwipeMode)
                {
                    browser.Document.Body.Style.CssText = "overflow-y: scroll; background-color: " + bgcolor + "; color: " + fgcolor + "; font-family:" + ReaderViewModel.Instance.font + " !important";
                }
                else
                {
                    browser.Document.Body.Style.CssText = "overflow-y: hidden; background-color: " + bgcolor + "; color: " + fgcolor + "; font-family:" + ReaderViewModel.Instance.font + " !important";
                }
            }
        }

        /// <summary>
        /// Runs once per loaded chapter. The order is listeners, insight, script injection,
        /// highlight request, PageLoaded, width caching, media resizing, last-read update, timer
        /// start, TOC click handlers and finally the theme. ModeChange comes last and may reload
        /// the chapter, which runs this handler again.
        /// </summary>
        private void browser_DocumentCompleted(object sender, GeckoDocumentCompletedEventArgs e)
        {
            if (OfflineModel.Instance.epubSwipeMode)
            {
                // In swipe mode gridWeb is hidden once the document is complete.
                gridWeb.Visibility = Visibility.Hidden;
            }
            try
            {
                OfflineModel.Instance.TOCClick = true;
                // These handlers receive the "CallBack" and "CallBackPopUPView" message events
                // dispatched by the page; a registration failure is ignored.
                browser.AddMessageEventListener("CallBack", scrollY => CallBack(scrollY));
                browser.AddMessageEventListener("CallBackPopUPView", value => CallBackPopUPView(value));
            }
            catch { }
            GeckoHtmlElement head = browser.Document.GetElementsByTagName("head")[0];
            var chapterTitle = ePubChapterTitle.Instance.getChapterTitle(OfflineModel.Instance.curEPubChapter - 1);
            try
            {
                // For Scholar books, a view insight is built from the open book, its account and
                // its shelf record. A missing account or book makes FirstOrDefault return null,
                // and the resulting exception is only logged, so no insight is recorded.
                if (OfflineModel.Instance.Scholar)
                {
                    var accountxml = "";
                    accountxml = BookShelfViewModel.Instance.Accounts.Where(x => x.user_id == Convert.ToInt32(ReaderViewModel.Instance.Book.user_id) && x.site_id == ReaderViewModel.Instance.Book.site_id).FirstOrDefault().username;
                    ScholarInsightModel scholar = new ScholarInsightModel();
                    scholar.DamsId = ReaderViewModel.Instance.Book.dams_id;
                    scholar.UserId = ReaderViewModel.Instance.Book.user_id;
                    scholar.SiteId = ReaderViewModel.Instance.Book.site_id;
                    scholar.FileFormat = ReaderViewModel.Instance.Book.fileformat;
                    scholar.Event_type = ScholarInsightType.EPUBVIEW.Value;
                    scholar.EventTime = DateConversion.Instance.Millis;
                    BSBookModel bsbook = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
                    string isbn = bsbook.ISBN10.ToString();
                    // ISBN13 is used when ISBN10 is "0" or empty.
                    if (isbn == "0" || string.IsNullOrEmpty(isbn))
                        isbn = bsbook.ISBN13.ToString();
                    scholar.Isbn = isbn;
                    scholar.TenantId = OfflineModel.Instance.TenantId;
                    scholar.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
                    scholar.PublishDate = bsbook.published_date_str;
                    scholar.InstitutionId = bsbook.institution_id;
                    scholar.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
                    scholar.ChapterTitle = chapterTitle;
                    scholar.SectitonTitle = chapterTitle;
                    // currPageIndex is zero-based, so the reported page numbers add one.
                    scholar.PageNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString();
                    scholar.PageDiplayNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString();
                    scholar.MetricType = ScholarInsightType.ITEMREQUEST.Value;
                    scholar.SearchKeyword = "";
                    scholar.AppUUID = ReaderViewModel.Instance.encryptKey;
                    scholar.SessionID = OfflineModel.Instance.SessionId;
                    string chapterCount = "0";
                    // curEPubChapter is one-based, so the spine entry is read at index
                    // curEPubChapter - 1.
                    var opfId = EPUBModel.Instance.Spine.ElementAt(OfflineModel.Instance.curEPubChapter - 1).Value.ID;
                    if (opfId != null)
                    {
                        // GetChapterCount reports "1" only the first time this chapter is seen for
                        // this book.
                        chapterCount = GetChapterCount(ReaderViewModel.Instance.Book.dams_id, opfId);
                    }
                    else
                    {
                        chapterCount = "0";
                    }
                    scholar.ChapterCount = chapterCount;
                    ScholarInsightCommand sc = new ScholarInsightCommand();
                    sc.DataModel = scholar;
                    sc.SetOfflineInsight(scholar);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Message  ::--312--::  " + ex.ToString());
            }
            // Three scripts from the js folder under the application's base directory are appended
            // to the head.
            GeckoElement scriptElem = browser.Document.CreateElement("script");
            scriptElem.SetAttribute("type", "text/javascript");
            scriptElem.SetAttribute("src", "file://" + System.AppDomain.CurrentDomain.BaseDirectory + "/js/epub_hilite.js");

            head.AppendChild(scriptElem);

            GeckoElement scriptElem1 = browser.Document.CreateElement("script");
            scriptElem1.SetAttribute("type", "text/javascript");
            scriptElem1.SetAttribute("src", "file://" + System.AppDomain.CurrentDomain.BaseDirectory + "/js/hilitor.js");

            head.AppendChild(scriptElem1);

            GeckoElement scriptElem2 = browser.Document.CreateElement("script");
            scriptElem2.SetAttribute("type", "text/javascript");
            scriptElem2.SetAttribute("src", "file://" + System.AppDomain.CurrentDomain.BaseDirectory + "/js/Reader.js");

            head.AppendChild(scriptElem2);
            processMathML(head);

            applyClassOnParagraph();

            SaveHighlightViewModel.Instance.getPageHighlight();
            PageLoaded();
            isDocumentLoaded = true;
            // Caches the width of the reader view's browser; GotoIdLocation uses it for page
            // snapping.
            browserWidth = ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width;
            ResourceDictionary res = ePubResourceChecking.Instance.getResource();
            if (OfflineModel.Instance.epubSwipeMode)
            {
                // In swipe mode, tables and images at least as wide as half the browser width
                // minus epubMargin are set to 100% width. With width 1000 and margin 40 the
                // threshold is 460, so a 600px image is resized.
                var tables = browser.Document.GetElementsByTagName("table");
                foreach (GeckoHtmlElement table in tables)
                {
                    if (!(Math.Abs(table.ScrollWidth) < Math.Abs(((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2 - OfflineModel.Instance.epubMargin)))
                    {
                        table.SetAttribute("Style", "Width:100% !important");
                    }
                }
                tables = browser.Document.GetElementsByTagName("img");
                foreach (GeckoHtmlElement table in tables)
                {
                    if (!(Math.Abs(table.ScrollWidth) < Math.Abs(((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).doc.epubsp.browser.Width / 2 - OfflineModel.Instance.epubMargin)))
                    {
                        table.SetAttribute("Style", "Width:100% !important");
                    }
                }
            }
            Console.WriteLine(OfflineModel.Instance.gotoPage);
            var bdc = new BooksDetailsCommand();
            // The last-read page for this chapter is reset to 0 on every load.
            bdc.UpdateLastReadPage(0, OfflineModel.Instance.curEPubChapter);
            dispatcherTimer.Start();
            // For "adv" TOCs, each div whose class contains "ipc" or "IPC" gets a pointer cursor
            // and a click handler. The handler dispatches CallBackPopUPView carrying the div's id,
            // which the listener registered above receives.
            if (EPUBModel.Instance.tocType == "adv")
            {
                using (var context = new AutoJSContext(browser.Window))
                {
                    try
                    {
                        var returnValue = context.EvaluateScript("var value = document.body.getElementsByTagName('div');" +
                            "for(var i = 0; i < value.length; i++){ var divClass  = value[i].className; " +
                           "if(divClass.indexOf('ipc') > -1 || divClass.indexOf('IPC') > -1) { value[i].style.cursor = 'pointer'; value[i].addEventListener('click', " +
                           "function (event) { var event = new MessageEvent('CallBackPopUPView', { 'view': window, 'bubbles': false, 'cancelable': false, 'data': event.currentTarget.id});document.dispatchEvent(event); }) }}", browser.Window.DomWindow);
                    }
                    catch (Exception ex) { }
                }

            }
            ((ReaderView)((Offline)Application.Current.MainWindow).ViewGrid.Children[0]).BookPanelVisibleChanged += OnBookPanelVisibleChanged;
            // The theme is applied after all page setup.
            ModeChange(res);
        }
        /// <summary>
        /// Records, per book id, which spine ids have been counted in ReaderViewModel.Chpaters. The
        /// result is "1" on a chapter's first visit, when the id is added, and "0" on repeat
        /// visits. For example, opening "ch1" twice returns "1" and then "0".
        /// </summary>
        public string GetChapterCount(string dams_id, string opfId)
        {
            string chapterCount = "0";
            if (ReaderViewModel.Instance.Chpaters != null)
            {
                // A book seen for the first time gets a new list holding just this id.
                if (ReaderViewModel.Instance.Chpaters.ContainsKey(dams_id))
                {
                    List<string> dams_opf_id = ReaderViewModel.Instance.Chpaters[dams_id];
                    if (dams_opf_id.Contains(opfId))
                    {
                        chapterCount = "0";
                    }
                    else
                    {
                        chapterCount = "1";
                        dams_opf_id.Add(opfId);
                        ReaderViewModel.Instance.Chpaters[dams_id] = dams_opf_id;
                    }
                }
                else
                {
                    List<string> dams_opf_id = new List<string>();
                    dams_opf_id.Add(opfId);
                    ReaderViewModel.Instance.Chpaters.Add(dams_id, dams_opf_id);
                    chapterCount = "1";
                }
            }
            else
            {
                List<string> dams_opf_id = new List<string>();
                dams_opf_id.Add(opfId);
                ReaderViewModel.Instance.Chpaters.Add(dams_id, dams_opf_id);
                chapterCount = "1";
            }
            return chapterCount;
        }
    }
}
