/*
 * Handles the reader's note and highlight actions on an EPUB page shown in a Gecko browser: popup
 * menu choices (note, highlight, copy), saving, updating and deleting records, and clicks inside
 * the document. The record being worked on lives in SaveHighlightViewModel.Instance.SelectedHLObj.
 * The code sets its fields, calls the view model to persist them, then calls one of the
 * ApplyEPUBHighlightsAndNotes methods to redraw. Marking and removal inside the page go through
 * the script object Hilite, evaluated in an AutoJSContext. When OfflineModel.Instance.Scholar is
 * true, most actions also report an insight through CCRInsightCall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Gecko;
using WinOfflineReader.ViewModel;
using MahApps.Metro.Controls;
using WinOfflineReader.Model;
using WinOfflineReader.Enum;


namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EpubSPView.xaml
    /// </summary>
    public partial class EpubSPView : UserControl
    {

        /// <summary>
        /// The Name of the clicked TextBlock picks the action, so sender must be a TextBlock or the
        /// cast gives null and reading Name throws. Any name other than "Note", "Highlight" or
        /// "Copy" does nothing.
        /// </summary>
        private void popUpMenuItem_PopupClickedEvent(object sender, EventArgs e)
        {
            string window = (sender as TextBlock).Name;

            if (window == "Note")
            {
                // These flags put the note popup into save mode for a new note, not update mode,
                // before it is shown.
                isShownUpdateNote = false;
                isShownSaveNote = true;
                
                ShowNotePopup(null);
            }
            else if (window == "Highlight")
            {
                // Copies the selected record's color into epubhilightColor. A null color or any
                // value outside the listed cases falls back to "#ffff55". The comparison ignores
                // case, so "#FF0000" is stored as "#ff0000".
                if (SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color == null) OfflineModel.Instance.epubhilightColor = "#ffff55";
                else
                {
                    switch (SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color.ToLower())
                    {
                        case "#dfbdf9":
                            OfflineModel.Instance.epubhilightColor = "#dfbdf9";
                            break;
                        case "#ff0000":
                            OfflineModel.Instance.epubhilightColor = "#ff0000";
                            break;
                        case "#91ec88":
                            OfflineModel.Instance.epubhilightColor = "#91ec88";
                            break;
                        case "#78b4f3":
                            OfflineModel.Instance.epubhilightColor = "#78b4f3";
                            break;
                        case "#ffff55":
                            OfflineModel.Instance.epubhilightColor = "#ffff55";
                            break;
                        case "underline":
                            OfflineModel.Instance.epubhilightColor = "underline";
                            break;
                        default:
                            OfflineModel.Instance.epubhilightColor = "#ffff55";
                            break;
                    }
                }

                // Any exception while the page script builds the highlight ends the handler before
                // anything is saved.
                try
                {
                    using (var jsc = new Gecko.AutoJSContext(browser.Window))
                    {

                        // Clears every range and restores the stored range, so the script works on
                        // the text the user selected.
                        browser.Window.Selection.RemoveAllRanges();
                        browser.Window.Selection.AddRange(range);
                        GeckoDocument document = browser.Document;

                        JsVal sps = jsc.EvaluateScript("Hilite.getNodesInDocument('" + document + "', 'gr');", (nsISupports)browser.Window.DomWindow);
                        // The exact result "invalid: no text" stops the handler before saving. Any
                        // other result is kept in hilightVal and passed to saveEpubHighlight as
                        // the highlight coordinates.
                        if (sps.ToString() != "invalid: no text")
                        {
                            hilightVal = sps.ToString();
                        }
                        else
                        {
                            return;
                        }
                    }

                }
                catch
                {
                    return;
                }

                // Persist epub highlight to DB
                SaveHighlightViewModel.Instance.saveEpubHighlight(selectedText, hilightVal, EpubHighlightEvent.SAVE_HILIGHT_COODS.Value);
                // Redraws the saved highlights after the database write, so the new one shows on
                // the page.
                ApplyEPUBHighlightsAndNotesforSaved();

                //Remove web browser selection after epub highlight is done.
                browser.Window.Selection.RemoveAllRanges();

                // After saving, the popup switches to the edit-highlight view with the to-note and
                // delete columns at width 35. It opens 50 left of popupX and highlightGrid's
                // height above popupY, and contextMenuDisplaying records that it is showing.
                popUp1.InvalidateVisual();
                popUpMenuItem.CurrentView = "EditHighlightView";
                popUpMenuItem.toNoteColumn.Width = new GridLength(35);
                popUpMenuItem.deleteColumn.Width = new GridLength(35);
                popUpMenuItem.editHighlightWindow(OfflineModel.Instance.epubhilightColor);
                popUp1.IsOpen = true;
                popUp1.HorizontalOffset = popupX - 50;
                popUp1.VerticalOffset = popupY - highlightGrid.ActualHeight;
                contextMenuDisplaying = true;

                if(OfflineModel.Instance.Scholar == true)
                {
                    // Two insights are sent, add first and then save.
                    this.CCRInsightCall(ScholarInsightType.HIGHLIGHTADD);
                    this.CCRInsightCall(ScholarInsightType.HIGHLIGHTSAVE);
                }
            }
            else if (window == "Copy")
            {
                // Puts the selected text on the clipboard, then clears the browser selection and
                // calls RemoveAutoContext.
                System.Windows.Clipboard.SetText(selectedText);
                browser.Window.Selection.RemoveAllRanges();
                RemoveAutoContext();
            }
        }

        /// <summary>
        /// Deletes the record in SelectedHLObj from the database first, then removes its note icon
        /// and its page highlight. Failures in the page steps are swallowed, so the database row is
        /// already gone even if the page still shows the mark.
        /// </summary>
        private void DeleteNoteandHighlights()
        {
            SaveHighlightViewModel.Instance.deleteEpubHighlightFromDB(SaveHighlightViewModel.Instance.SelectedHLObj.type, SaveHighlightViewModel.Instance.SelectedHLObj.highlightId, EpubHighlightEvent.EPUB_HIGHLIGHT_DELETESELECTED.Value);

            try
            {
                // The note icon's element id has the form "highlight nt_<id>_ico". Exceptions here
                // are ignored so that the highlight removal below still runs.
                browser.Document.Body.RemoveChild(((GeckoDomDocument)browser.Document).GetElementById("highlight nt_" + SaveHighlightViewModel.Instance.SelectedHLObj.highlightId.ToString() + "_ico"));
            }
            catch { }

            try
            {
                deleteEpubHighlight(SaveHighlightViewModel.Instance.SelectedHLObj.highlightId.ToString());
            }
            catch { }

            if(OfflineModel.Instance.Scholar == true)
            {
                //INSIGHTS delete note
                this.CCRInsightCall(ScholarInsightType.NOTEDELETE);
            }
        }

        /// <summary>
        /// A null dictionary saves nothing and does not redraw.
        /// </summary>
        private void SaveNote(Dictionary<string, string> val)
        {
            if (val != null)
            {
                SaveHighlightViewModel.Instance.saveEpubNote(val, EpubHighlightEvent.SAVE_EPUB_NOTES_COODS.Value);
                ApplyEPUBHighlightsAndNotesforSaved();
            }
        }

        /// <summary>
        /// Both keys, "NoteDecs" and "NoteHlColor", must be present or the indexer throws. An empty
        /// value leaves the matching field unchanged.
        /// </summary>
        private void UpdateNote(Dictionary<string, string> val)
        {
            if (val == null)
                return;

            if (val["NoteDecs"] != string.Empty)
                SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription = val["NoteDecs"];

            if (val["NoteHlColor"] != string.Empty)
                SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = val["NoteHlColor"];

            // A whitespace-only description turns the record into a plain highlight "H" saved
            // through editEpubHighlightColor. Otherwise it becomes a note "N" saved through
            // editEpubNote. For example, "  " is first copied in above, then trimmed to empty
            // here, so noteDescription ends as empty and the type is "H". A null "NoteDecs" would
            // throw at Trim.
            if (String.IsNullOrEmpty(val["NoteDecs"].Trim()))
            {
                SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription = string.Empty;
                SaveHighlightViewModel.Instance.SelectedHLObj.type = "H";
                SaveHighlightViewModel.Instance.editEpubHighlightColor(SaveHighlightViewModel.Instance.SelectedHLObj, EpubHighlightEvent.EPUB_NOTE_EDITADDHIGHLIGHT.Value);
                
            }
            else
            {
                SaveHighlightViewModel.Instance.SelectedHLObj.type = "N";
                SaveHighlightViewModel.Instance.editEpubNote(SaveHighlightViewModel.Instance.SelectedHLObj, EpubHighlightEvent.EPUB_HIGHLIGHT_EDITADDNOTE.Value);
            }            

            // Redraws with the selection variant, unlike SaveNote, which redraws all saved items.
            ApplyEPUBHighlightsAndNotesforSelection();
        }

        /// <summary>
        /// Removes the page highlight whose id is hid by calling Hilite.removeHilite. It does
        /// nothing while isDocumentLoaded is false, and script errors are ignored.
        /// </summary>
        private void deleteEpubHighlight(string hid)
        {
            try
            {
                if (isDocumentLoaded)
                {
                    using (var jsc = new AutoJSContext(browser.Window))
                    {
                        jsc.EvaluateScript("Hilite.removeHilite('', '" + hid + "');", (nsISupports)browser.Window.DomWindow);
                    }

                }
            }
            catch
            {

            }

        }

        /// <summary>
        /// Handles every click in the document and treats the browser's StatusText at that moment
        /// as the clicked link. It raises the visibility event and reports a navigation target
        /// through documentClickedEvent. A click on a highlight span whose record is of type "H"
        /// opens the edit-highlight popup.
        /// </summary>
        private void browser_DomClick(object sender, DomMouseEventArgs e)
        {
            ReaderView.isCitationShown = true;
            ReaderView.isSettingsShown = true;
            if (HandleVisibilityEvent != null)
            {
                HandleVisibilityEvent(this, EventArgs.Empty);
            }
            GeckoWebBrowser browser1;
            browser1 = sender as GeckoWebBrowser;
            string dd = browser1.StatusText;
            string targetURL = "";

            if (browser1.StatusText != null)
            {
                string eee = "http://";
                string eee1 = "www.";
                string eee2 = "file:";
                if ((dd.IndexOf(eee) > -1) || (dd.IndexOf("https://") > -1) || (dd.IndexOf(eee1) > -1))
                {
                    Console.WriteLine("Epub External Link Clicked");
                    e.PreventDefault();
                    Uri externalLink;
                    if (TryGetWebLink(dd, out externalLink))
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(externalLink.AbsoluteUri) { UseShellExecute = true });
                    }
                    if (OfflineModel.Instance.Scholar == true)
                    {
                        CCRInsightCall(ScholarInsightType.EXTERNALLINK);
                    }
                }
                else if (dd.IndexOf(eee2) > -1)
                {
                    Console.WriteLine("Epub Internal Link Clicked");

                    e.PreventDefault();
                    targetURL = dd;
                    if (OfflineModel.Instance.Scholar == true)
                    {
                        CCRInsightCall(ScholarInsightType.INTERNALLINK);
                    }
                }

                var str = string.Empty;

                try
                {
                    // Splits the class name on spaces and underscores. "highlight nt_12_ico" gives
                    // ["highlight","nt","12","ico"], so "nt" at index 1 and "ico" at index 3 mark
                    // a note icon. Clicking one cancels the default action and clears targetURL.
                    // Cast failures are ignored.
                    str = ((GeckoHtmlElement)e.Target.CastToGeckoElement()).ClassName;
                    string[] contextTextArr = str.Split(new char[] { ' ', '_' });

                    System.Console.WriteLine("IPCPGMAPPER" + contextTextArr.Length);

                    if (contextTextArr.Length > 3)
                    {
                        if (contextTextArr[3] == "ico" && contextTextArr[1] == "nt")
                        {
                            e.PreventDefault();
                            targetURL = "";
                        }
                    }
                }
                catch { }

                try
                {
                    // Clicks on elements with these ids cancel the default action and clear
                    // targetURL, so they are not reported as a link target.
                    var Img = ((GeckoHtmlElement)e.Target.CastToGeckoElement()).Id;
                    switch (Img)
                    {
                        case "img0":
                        case "img1":
                        case "img2":
                        case "img3":
                        case "img4":
                        case "img5":
                        case "img6":
                        case "img8":
                        case "img9":
                        case "imgNotePopup":
                        case "imgNotePopupEdit":
                        case "popupImg":
                        case "notepopupColorStack":
                        case "notepopupEditColorStack":
                        case "btnSave":
                        case "btnUpdate":
                        case "txtDescription":
                            {
                                e.PreventDefault();
                                targetURL = "";
                            }
                            break;
                    }
                }
                catch { }
            }

            // targetURL stays "" unless a "file:" link was clicked and no later check cleared it.
            if (documentClickedEvent != null)
            {
                documentClickedEvent(targetURL);
            }


            Console.WriteLine("domclicked");

            // When the target is not an HTML element, an empty target is reported again and
            // handling stops.
            var target = e.Target.CastToGeckoElement();
            var elementClickedTemp = target as GeckoHtmlElement;
            if (elementClickedTemp == null)
            {
                if (documentClickedEvent != null)
                    documentClickedEvent("");
                return;
            }

            if (elementClickedTemp.TagName.ToLowerInvariant().Contains("span"))
            {
                e.Handled = true;
                // Converts CSS "rgb(r, g, b)" to hex. Splitting on '(', ')' and ',' gives
                // ["rgb","r"," g"," b",""], so indexes 1–3 hold the parts, and Convert.ToInt16
                // accepts their leading spaces. For example, "rgb(255, 255, 85)" becomes "#" +
                // HexFromRGB(255, 255, 85).
                string background_color = elementClickedTemp.Style.GetPropertyValue("background-color");
                string strColor = "#";
                
                if (background_color != "")
                {
                    string[] highlightBGColor = elementClickedTemp.Style.GetPropertyValue("background-color").Split(new char[] { '(', ')', ',' });
                    strColor = strColor + HexFromRGB(Convert.ToInt16(highlightBGColor[1]), Convert.ToInt16(highlightBGColor[2]), Convert.ToInt16(highlightBGColor[3]));
                }

                // Only the exact class "highlight gr" is skipped here.
                if (elementClickedTemp.ClassName == "highlight gr")
                    return;

                // The id is the third token: "highlight nt_12" splits into ["highlight","nt","12"]
                // and gives 12. A missing or non-numeric token leaves 0, and nothing further
                // happens.
                string[] hid = elementClickedTemp.ClassName.Split(new char[] { ' ', '_' });
                int iHid = 0;
                if (hid != null && hid.Length > 2)
                {
                    int.TryParse(hid[2], out iHid);
                }
                
                if (iHid != 0)
                {
                    // Loads the clicked record into SelectedHLObj. Only type "H" opens the
                    // edit-highlight popup and sets currentHtmlElement.
                    SaveHighlightViewModel.Instance.getSelectedHighlight(iHid, EpubHighlightEvent.EPUB_HIGHLIGHT_CLICKED.Value);

                    if (SaveHighlightViewModel.Instance.SelectedHLObj.type == "H")
                    {
                        currentHtmlElement = elementClickedTemp;
                        popUpMenuItem.CurrentView = "EditHighlightView";
                        ShowAutoContext();
                        if (OfflineModel.Instance.Scholar == true)
                        {
                            CCRInsightCall(ScholarInsightType.HIGHLIGHTEDIT);
                        }
                    }
                }
            } 
        }

        private static bool TryGetWebLink(string text, out Uri link)
        {
            string candidate = text.Trim();
            if (candidate.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
                candidate = "http://" + candidate;
            return Uri.TryCreate(candidate, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Unlike UpdateNote, this copies the description as given, even when empty. Only an
        /// exactly empty description gives type "H", so whitespace-only text stays "N". Both types
        /// are saved through editEpubNote.
        /// </summary>
        private void NotePopupWindow_EpubEditNoteEventHandler(object sender, EventArgs e, Dictionary<string, string> val)
        {
            if (val == null)
                return;

            SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription = val["NoteDecs"];
            if (val["NoteHlColor"] != string.Empty)
                SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = val["NoteHlColor"];

            if (SaveHighlightViewModel.Instance.SelectedHLObj.noteDescription == string.Empty)
                SaveHighlightViewModel.Instance.SelectedHLObj.type = "H";
            else
                SaveHighlightViewModel.Instance.SelectedHLObj.type = "N";

            SaveHighlightViewModel.Instance.editEpubNote(SaveHighlightViewModel.Instance.SelectedHLObj, EpubHighlightEvent.EPUB_HIGHLIGHT_EDITADDNOTE.Value);
            ApplyEPUBHighlightsAndNotesforSelection();
        }
    }
}
