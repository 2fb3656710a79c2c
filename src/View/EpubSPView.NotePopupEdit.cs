/*
 * Builds, shows and removes the note-edit popup that is injected into the Gecko-hosted page, and
 * clears highlight and selection state. ShowNotePopupEdit first removes any earlier popup and
 * restores the stored range as the selection. It then assembles a 490×490 absolutely positioned
 * element holding a close image, a title, a textarea with the decoded note text and a row of
 * colour images, with the current highlight colour shown as selected. RemoveNotePopup finds the
 * popup again by the id notePopupDiv. RemoveAllRageInPage chains the selection clearing, flag
 * resets and removals, and FillColorStackInNormalmode puts the colour images back to their
 * unselected pictures.
 */
using Gecko;
using Gecko.DOM;
using PieControls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EpubSPView.xaml
    /// </summary>
    public partial class EpubSPView : UserControl
    {

        /*
         * Remove Selection(UnSelect UnHighlight)
         */
        public void RemoveSelection()
        {
            try
            {
                // The space-separated class string matches only elements that carry both classes,
                // "highlight" and "gr".
                GeckoNodeCollection nodes = browser.Document.GetElementsByClassName("highlight gr");
                // Counting down means clearing an element's class can only shift entries at or
                // after the current index, which are already visited, so no remaining element is
                // skipped.
                for (int i = nodes.Length - 1; i >= 0; i--)
                {
                    // Removing the inline style and clearing every class strips the highlight
                    // appearance, and the element no longer matches this class query.
                    var node = nodes[i] as GeckoHtmlElement;
                    node.RemoveAttribute("Style"); node.ClassName = "";
                }
            }
            catch (Exception ex) { }
        }


        /*
         * Remove All Popuip is Shown in Page
         */
        public void RemoveAllRageInPage()
        {
            // Clears the browser selection before the flags and injected elements are reset, so no
            // selected text is left behind.
            browser.Window.Selection.RemoveAllRanges();
            // Both popup-state flags go back to false, so later code sees no save or update note
            // popup as open.
            isShownSaveNote = false;
            isShownUpdateNote = false;
            RemoveAutoContext();
            RemoveNotePopup();
            RemoveSelection();
        }

        /*
         * Show Note Popup
         */

        private void ShowNotePopupEdit(GeckoHtmlElement elem = null)
        {
            // Any earlier popup is removed first, so the page never holds two popups with the id
            // notePopupDiv.
            RemoveNotePopup();

            // The live selection is replaced by the stored range, so GetRangeAt(0) below measures
            // the text this note belongs to.
            browser.Window.Selection.RemoveAllRanges();
            if (range != null)
                browser.Window.Selection.AddRange(range);
            // With no element passed, the position comes from the first selection range; with an
            // element, from that element's own bounding box.
            System.Drawing.Rectangle rectC = (elem == null) ? browser.Window.Selection.GetRangeAt(0).BoundingClientRect : elem.GetBoundingClientRect();
            int yNotePopup = 0;
            double xNotePopup = 0;
            Uri imgOpacurl;
            Uri imgClosedurl = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + @"/Images//windowsCloseBtn.png");

            Uri imgClosedurlTo = new Uri("file:///" + AppDomain.CurrentDomain.BaseDirectory + "/Images/windowsCloseBtn.png");

            GeckoElement noteElement = browser.Document.CreateElement("NotePopupView");
            int noteWidth = 490;
            int noteHeight = 490;

            // Squaring and then taking the square root gives the absolute value of ScrollY, e.g. a
            // scroll of 300 gives 300.
            yNotePopup = (int)Math.Sqrt(Math.Pow(browser.Window.ScrollY, 2) - 0);

            // In swipe mode the popup sits on the side of the current view that holds the
            // selection; otherwise it is centred horizontally.
            if (OfflineModel.Instance.epubSwipeMode)
            {// reflowble mode
                // The selection's horizontal centre is compared with half the browser width. For
                // example, with width 1000, a rect at Left 100 and Width 200 has its centre at
                // 200, which is under 500, so the popup goes to the left edge.
                if (rectC.Left + rectC.Width / 2 < browserWidth / 2)
                {
                    xNotePopup = (int)Math.Sqrt(Math.Pow(browser.Window.ScrollX, 2) - 0);
                }
                else
                {
                    // The popup is aligned to the right edge of the visible area. With ScrollX
                    // 2000 and browserWidth 1000 its left edge lands at 2000 + 1000 - 490 = 2510.
                    xNotePopup = browser.Window.ScrollX + browserWidth - (noteWidth);
                }
            }
            else
            {// fix layout mode
                // Centres the 490-pixel popup, e.g. browserWidth 1000 gives a left edge at 500 -
                // 245 = 255.
                xNotePopup = (browserWidth / 2 - noteWidth / 2);
            }


            imgOpacurl = imgClosedurlTo;
            // yNotePopup comes from an absolute value, so it is 10 pixels below the top of the
            // scrolled view: 10 at the top of the page, 310 at ScrollY 300.
            if (yNotePopup == 0 || yNotePopup < 0)
                yNotePopup = 10;
            else
                yNotePopup += 10;

            // The popup element is kept in a field so other members of the class can reach it
            // after this method returns.
            myNotElement = noteElement;
            // With the table of contents visible, the popup is pinned to the left edge, and the
            // computed x position is not used.
            if (ReaderView.IsTocVisible == true)
            {
                double posxTOC = 0;
                // The top z-index and !important rules keep the popup above the book's content and
                // stop the book's own stylesheet from overriding it; user-select none stops clicks
                // on the frame from starting a text selection.
                noteElement.SetAttribute("Style", "-moz-user-select: none !important; user-select: none !important;pointer-events: initial !important;" +
                   "font-size:initial !important;text-align:initial !important;" +
                   "background:lightgray !important;" +
                   "z-index: 2147483647 !important;border:1px solid transparent !important;width:490px !important;Height:490px !important;" +
                   "position:absolute !important;" +
                   "z-index: 2147483647 !important;" +
                   "left:" + posxTOC + "px !important;" +
                   "top:" + yNotePopup + "px !important; " +
                   "border-radius: 4px !important" +
                   "");
            }
            else
            {
                noteElement.SetAttribute("Style", "-moz-user-select: none !important; user-select: none !important;pointer-events: initial !important;" +
                    "font-size:initial !important;text-align:initial !important;" +
                    "background:lightgray !important;" +
                    "z-index: 2147483647 !important;border:1px solid transparent !important;width:490px !important;Height:490px !important;position:absolute !important;" +
                    "z-index: 2147483647 !important;" +
                    "left:" + xNotePopup + "px !important;" +
                    "top:" + yNotePopup + "px !important; " +
                    "border-radius: 4px !important" +
                    "");
            }
            GeckoButtonElement btnSave = (GeckoButtonElement)browser.Document.CreateElement("button");
            // The save button is placed inside the colour row at a 395-pixel left margin, to the
            // right of the colour images.
            btnSave.SetAttribute("Style", "z-index: 2147483647 !important; width:55px !important;height:25px !important;"
                + " position:absolute !important;margin-left:395px !important;" +
                " color:black !important;" +
                " font-size:12px !important;font-family:helvetica !important;" +
                " border-radius: 3px !important; " +
                "text-align:center !important;" +
                " background-color: #f1eeee; border:1px solid #4ca8bb;" +
                " vertical-align:middle !important; line-height:0px !important;" +
                "");
            GeckoHtmlElement divWritecontain = (GeckoHtmlElement)browser.Document.CreateElement("div");
            divWritecontain.SetAttribute("Style", "text-align:initial !important;" +
                "margin-top:20px !important;" +
                "margin-bottom:initial !important;" +
                "margin-right:5px !important;" +
                "z-index: 2147483647 !important;" +
                "font-family:helvetica !important;" +
                "background-color:transparent !important;" +
                "position:relative !important;" +
                "height:50px !important; margin-left:0px !important; " +
                "");
            // The button's id is btnUpdate, so code that handles clicks by id must use that value.
            btnSave.Id = "btnUpdate";
            // The button text comes from localized resources.
            btnSave.InnerHtml = WinOfflineReader.Properties.Resources.Save;
            // The textarea fills most of the popup's height below the close image and title, at
            // 480×402 pixels.
            GeckoTextAreaElement txtDecription = (GeckoTextAreaElement)browser.Document.CreateElement("textarea");
            txtDecription.SetAttribute("Style", "pointer-events: initial !important; z-index: 2147483647 !important;" +
                "font-family:helvetica !important; font-size:18px !important;" +
                " margin-top:37px !important;" +
                "margin-right:5px !important;" +
                "background: #FFF !important;" +
                "position:relative !important;" +
                " margin-left:5px !important;" +
                "outline: none !important;" +
                "Width:480px !important; Height:402px !important;" +
                "overflow:hidden !important;" +
                "Border-width:0px !important;" +
                "Border-color:darkgray !important;" +
                "border-style:solid !important;" +
                "overflow:hidden !important;" +
                "resize:none !important;" +
                "-moz-border-radius: 1px !important; border-radius: 1px !important;" +
                "     -webkit-box-shadow: none !important;" +
                "-moz-box-shadow: none !important;" +
                "box-shadow: none !important" +
                "" +
                ";" +
                "" +
                "color:black !important;" +
                "");
            txtDecription.Id = "txtDescription";
            // The stored note text is held encoded and is decoded before it is shown.
            txtDecription.InnerHtml = StringEncryption.Decode(SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription);
            // A blank or whitespace-only stored note starts with Save disabled.
            if (string.IsNullOrWhiteSpace(StringEncryption.Decode(SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription)))
                btnSave.Disabled = true;

            // The close image, id btnCancel, is placed at the top-right corner, 460 pixels from
            // the popup's left edge.
            GeckoImageElement imgClosed = (GeckoImageElement)browser.Document.CreateElement("img");
            imgClosed.SetAttribute("Style", "background:transparent !important;z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:460px !important;margin-top:5px !important;");
            imgClosed.Src = imgClosedurlTo.AbsoluteUri;
            imgClosed.Id = "btnCancel";
            // Each colour image calls the page-side changeImage() script on click. Their ids img0
            // to img6 and img9 are the keys FillColorStackInNormalmode switches on.
            GeckoImageElement violetimg = (GeckoImageElement)browser.Document.CreateElement("img");
            violetimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;position:absolute !important;margin-left:0px !important;height:25px !important; ");
            violetimg.SetAttribute("onclick", "changeImage()");
            violetimg.SetAttribute("id", "img0");
            // Every colour image starts with its unselected picture; the switch below swaps in the
            // selected one.
            violetimg.Src = urlNorViolet.AbsoluteUri;

            GeckoImageElement blueimg = (GeckoImageElement)browser.Document.CreateElement("img");
            blueimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:40px !important;");
            blueimg.SetAttribute("onclick", "changeImage()");
            blueimg.SetAttribute("id", "img1");
            blueimg.Src = urlNorBlue.AbsoluteUri;

            GeckoImageElement greenimg = (GeckoImageElement)browser.Document.CreateElement("img");
            greenimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:82px !important;");
            greenimg.SetAttribute("onclick", "changeImage()");
            greenimg.SetAttribute("id", "img2");
            greenimg.Src = urlNorGreen.AbsoluteUri;

            GeckoImageElement yellowimg = (GeckoImageElement)browser.Document.CreateElement("img");
            yellowimg.SetAttribute("onclick", "changeImage()");
            yellowimg.SetAttribute("id", "img3");
            yellowimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;position:absolute !important;margin-left:122px !important;height:25px !important; ");
            yellowimg.Src = urlNorYellow.AbsoluteUri;

            GeckoImageElement redimg = (GeckoImageElement)browser.Document.CreateElement("img");
            redimg.SetAttribute("onclick", "changeImage()");
            redimg.SetAttribute("id", "img4");
            redimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:162px !important;");
            redimg.Src = urlNorRed.AbsoluteUri;
            GeckoImageElement underlineimg = (GeckoImageElement)browser.Document.CreateElement("img");
            underlineimg.SetAttribute("onclick", "changeImage()");
            underlineimg.SetAttribute("id", "img5");
            underlineimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:202px !important;");
            underlineimg.Src = urlNorUnderline.AbsoluteUri;

            GeckoImageElement transimg = (GeckoImageElement)browser.Document.CreateElement("img");
            transimg.SetAttribute("onclick", "changeImage()");
            transimg.SetAttribute("id", "img6");
            transimg.SetAttribute("Style", "z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:242px !important;");
            transimg.Src = urlNorNoColor.AbsoluteUri;

            GeckoImageElement cancel = (GeckoImageElement)browser.Document.CreateElement("img");
            cancel.SetAttribute("onclick", "changeImage()");
            cancel.SetAttribute("id", "img9");
            cancel.SetAttribute("Style", "background-color:transparent !important; z-index: 2147483647 !important;width:25px !important;height:25px !important;position:absolute !important;margin-left:282px; !important;");
            cancel.Src = urlSelDelete.AbsoluteUri;

            // Lower-casing lets stored colours in any letter case match these lowercase keys;
            // highlight_color must not be null, since ToLower is called on it.
            switch (SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color.ToLower())
            {
                case "#dfbdf9":
                    violetimg.Src = urlSelViolet.AbsoluteUri;
                    break;
                case "#ff0000":
                    redimg.Src = urlSelRed.AbsoluteUri;
                    break;
                case "#91ec88":
                    greenimg.Src = urlSelGreen.AbsoluteUri;
                    break;
                case "#78b4f3":
                    blueimg.Src = urlSelBlue.AbsoluteUri;
                    break;
                case "#ffff55":
                    yellowimg.Src = urlSelYellow.AbsoluteUri;
                    break;
                case "underline":
                    underlineimg.Src = urlSelUnderline.AbsoluteUri;
                    break;
                // An empty colour string means the highlight has no colour, so the no-colour image
                // is marked.
                case "":
                    transimg.Src = urlSelNocolor.AbsoluteUri;
                    break;
                // Any unrecognised colour is shown as yellow, and the model's current highlight
                // colour is set to yellow to match.
                default:
                    OfflineModel.Instance.epubhilightColor = "#ffff55";
                    yellowimg.Src = urlSelYellow.AbsoluteUri;
                    break;
            }

            /// yellow is default highlight color
            GeckoElement colorStackDiv = browser.Document.CreateElement("colorStackDiv");
            colorStackDiv.SetAttribute("id", "notepopupColorStack");
            colorStackDiv.SetAttribute("Style", "text-align:initial !important;z-index: 2147483647 !important;background-color:transparent !important;" +
                " position:absolute !important;  width:490px !important;height:60px !important;margin:0px !important; left:0px; top:0px; display:block;");
            // The append order sets the DOM order of the row: the colour images, then the delete
            // image, with the save button last.
            colorStackDiv.AppendChild(violetimg);
            colorStackDiv.AppendChild(blueimg);
            colorStackDiv.AppendChild(greenimg);
            colorStackDiv.AppendChild(yellowimg);
            colorStackDiv.AppendChild(redimg);
            colorStackDiv.AppendChild(underlineimg);
            colorStackDiv.AppendChild(transimg);
            colorStackDiv.AppendChild(cancel);
            colorStackDiv.AppendChild(btnSave);

            // bottomDiv is pinned 35 pixels high to the popup's bottom edge, so the colour row
            // sits under the textarea.
            GeckoElement bottomDiv = (GeckoElement)browser.Document.CreateElement("bottomDiv");
            bottomDiv.SetAttribute("Style", "background-color:transparent !important; z-index: 2147483647 !important; " +
                "position:absolute !important; " +
                "margin:0px; bottom:0px; left:10px; height:35px; width:450px; display:block; " +
                "background-color:transparent  !important;");
            bottomDiv.AppendChild(colorStackDiv);

            // The close image is appended before the title, textarea and colour row, so it is the
            // popup's first child.
            noteElement.AppendChild(imgClosed);
            GeckoHtmlElement title = (GeckoHtmlElement)browser.Document.CreateElement("h5");
            title.SetAttribute("Style", "background-color:transparent !important; z-index:99999999999 !important;color:gray " +
                "!important;position:absolute !important;margin-top:10px " +
                "!important;left:200px !important;" +
                "font-size:14 !important;font-family:helvetica!important;  ");
            title.InnerHtml = WinOfflineReader.Properties.Resources.CreateNote;
            noteElement.AppendChild(title);

            noteElement.AppendChild(txtDecription);
            noteElement.AppendChild(bottomDiv);
            // This id is what RemoveNotePopup searches for.
            noteElement.SetAttribute("id", "notePopupDiv");
            int positionColor = 0;
            int yPositionRefer = 0;
            // Without an element, the stored range's client rects are used; range must be non-null
            // on this path.
            if (elem == null)
            {
                foreach (var item in range.ClientRects)
                {
                    // Finds the rects of the current element that overlap this selection rect.
                    IEnumerable<Rectangle> a = from v in currentHtmlElement.ClientRects where v.IntersectsWith(item) select v;
                    if (a.Count() > 0)
                    {
                        // The first overlapping rect's Y is taken, and the document is searched
                        // for the first element whose bounding box starts at exactly that Y.
                        yPositionRefer = a.FirstOrDefault().Y;
                        GeckoHtmlElement tmpCHE = null;
                        tmpCHE = GeckoElementExtensions.FindFirstChildInTree<GeckoHtmlElement>(browser.Document, (GeckoHtmlElement q) => q.GetBoundingClientRect().Y == yPositionRefer);
                        // currentHtmlElement is replaced only when such an element is found, and
                        // the loop stops at the first overlap.
                        currentHtmlElement = (tmpCHE == null) ? currentHtmlElement : tmpCHE;
                        break;
                    }
                }
            }
            else
            {
                // Same matching as above, but driven by the passed element's rects instead of the
                // range's.
                foreach (var item in elem.ClientRects)
                {
                    IEnumerable<Rectangle> a = from v in currentHtmlElement.ClientRects where v.IntersectsWith(item) select v;
                    if (a.Count() > 0)
                    {
                        yPositionRefer = a.FirstOrDefault().Y;
                        GeckoHtmlElement tmpCHE = null;
                        tmpCHE = GeckoElementExtensions.FindFirstChildInTree<GeckoHtmlElement>(browser.Document, (GeckoHtmlElement q) => q.GetBoundingClientRect().Y == yPositionRefer);
                        currentHtmlElement = (tmpCHE == null) ? currentHtmlElement : tmpCHE;
                        break;
                    }
                }
            }
            // The popup is attached to the body only after it is fully built.
            browser.Document.Body.AppendChild(noteElement);

        }
        /// <summary>
        /// Removes the auto context first, then every element with either of two popup ids.
        /// </summary>
        private void RemoveNotePopup()
        {
            RemoveAutoContext();
            // GetElementById returns only one match per call, so the loop repeats until no element
            // with the id remains, which also clears duplicates.
            while (browser.DomDocument.GetElementById("notepopup_editDiv") != null)
            {
                try
                {
                    var elemTaskPane = browser.Document.GetElementById("notepopup_editDiv");
                    elemTaskPane.ParentNode.RemoveChild(elemTaskPane);
                }
                catch { }
            }
            // notePopupDiv is the id ShowNotePopupEdit gives its popup.
            while (browser.DomDocument.GetElementById("notePopupDiv") != null)
            {
                try
                {
                    var elemTaskPane = browser.Document.GetElementById("notePopupDiv");
                    elemTaskPane.ParentNode.RemoveChild(elemTaskPane);
                }
                catch { }
            }
        }

        /*
         * Fill Color Stack 
         */
        private void FillColorStackInNormalmode(GeckoImageElement elem)
        {

            // Walks every sibling of the given image, meaning all children of its parent, which in
            // the popup built above is the colour row.
            for (int i = 0; i < elem.Parent.ChildNodes.Length; i++)
            {
                string f;
                // A child that cannot be cast to an image element ends the whole method through
                // this catch. In the row built above the save button is the last child, so every
                // colour image before it has already been reset.
                try { f = ((GeckoImageElement)elem.Parent.ChildNodes[i]).Id; }
                catch
                {
                    return;
                }
                // Each known colour id gets its unselected picture back, so a newly chosen colour
                // can then be marked alone.
                switch (f)
                {
                    case "img0":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorViolet.AbsoluteUri;
                        break;
                    case "img1":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorBlue.AbsoluteUri;
                        break;
                    case "img2":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorGreen.AbsoluteUri;
                        break;
                    case "img3":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorYellow.AbsoluteUri;
                        break;
                    case "img4":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorRed.AbsoluteUri;
                        break;
                    case "img5":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorUnderline.AbsoluteUri;
                        break;
                    case "img6":
                        ((GeckoImageElement)elem.Parent.ChildNodes[i]).Src = urlNorNoColor.AbsoluteUri;
                        break;
                    // img8 and img9 (the delete image) keep their current picture.
                    case "img8":
                        break;
                    case "img9":
                        break;
                    default:
                        break;
                }

            }
        }
    }
}
