/*
 * Handles clicks in the Gecko-rendered chapter and in the highlight popup, and records Scholar
 * insights. ClarifyHtmlIds first checks whether the clicked element is a note icon by parsing its
 * class name. Otherwise it routes by element id to the note buttons, the colour swatches, the note
 * edit and delete icons, and the note text area. The popup menu handlers recolour or delete the
 * selected highlight, or open the note editor, and then redraw. These paths share
 * currentHtmlElement, the isShownUpdateNote and isShownSaveNote flags, isTxtEdited, selectedText,
 * hilightVal and the SelectedHLObj held by SaveHighlightViewModel.
 */
using Gecko;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WinOfflineReader.View
{
    public partial class EpubSPView
    {
        /// <summary>
        /// Delegate types for the public events declared in EpubSPView.cs. Subscribers must match
        /// these parameter lists, such as the bool passed to loadingStatusHandler and
        /// bookmarkHandle.
        /// </summary>
        public delegate void LastPageHandle();
        public delegate void PageLoadedHandler();
        public delegate void SliderViewLoading(bool isShow);
        public delegate void bookmarkHandle(bool bookmark);
        public delegate void documentClickedHandle(string s);
        public delegate void documentLoadedHandler();
        public delegate void enhancedMediaClickedHandle(string val);
        public delegate void leftKeyClickedHandler();
        public delegate void loadingStatusHandler(bool isCompleted);
        public delegate void nextChapterHandle();
        public delegate void prevChapterHandle();
        public delegate void rightKeyClickedHandler();
        public delegate void sliderUpdationHandle();

        /// <summary>
        /// Builds the visual tree in code rather than from markup. The _contentLoaded flag makes
        /// repeated calls do nothing. customPopUpview is a field initializer, so it already exists
        /// here. It must be the first child of highlightGrid, because the constructor reads
        /// popUpMenu.Children[0] as a PromtAutoHighlight and wires the menu events to it.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            gridWeb = new Grid();
            popUp1 = new System.Windows.Controls.Primitives.Popup();
            highlightGrid = new Grid();
            highlightGrid.Children.Add(customPopUpview);
            popUp1.Child = highlightGrid;
            gridWeb.Children.Add(popUp1);
            Content = gridWeb;
        }

        /// <summary>
        /// The note-icon check runs before the id switch, so a note icon is handled even if it also
        /// has an id. A click that is not a note icon falls through to the switch.
        /// </summary>
        private void ClarifyHtmlIds(GeckoHtmlElement elem, DomEventArgs e)
        {
            string GeckoElemIds = elem.Id;
            string[] noteHys;

            try
            {
              
                // The class name is split on spaces and underscores. For example, "highlight
                // nt_12_ico" gives highlight, nt, 12, ico, so index 1 is "nt", index 2 is the note
                // id 12, and index 3 is "ico".
                noteHys = elem.ClassName.Split(' ', '_', '_');
                int count = noteHys.Length;
                System.Console.WriteLine(count.ToString());
                if (noteHys.Length > 3)
                {
                  if (noteHys[3].Equals("ico") && noteHys[1].Equals("nt")) {
                    // Selects note 12 in the view model, so the edit popup and later updates act
                    // on that record.
                    ViewModel.SaveHighlightViewModel.Instance.getSelectedHighlight(Convert.ToInt32(noteHys[2]), Enum.EpubHighlightEvent.EPUB_HIGHLIGHT_CLICKED.Value);
                    // A second click on the icon of the note already open in update mode, with no
                    // save popup showing, does nothing.
                    if (currentHtmlElement == elem.Parent && isShownUpdateNote && !isShownSaveNote) return;
                    // When the icon sits directly in the body, the highlighted span is found by
                    // its class "highlight nt_<id>" and the first match is taken. Otherwise the
                    // icon's parent is used as the span.
                    if (elem.Parent.GetType().Equals(typeof(Gecko.DOM.GeckoBodyElement)))
                    {
                        currentHtmlElement = (GeckoHtmlElement)(browser.Document as GeckoDomDocument).GetElementsByClassName("highlight nt_" + noteHys[2])[0];
                        ViewModel.SaveHighlightViewModel.Instance.getSelectedHighlight(Convert.ToInt32(noteHys[2]), Enum.EpubHighlightEvent.EPUB_HIGHLIGHT_CLICKED.Value);
                    }
                    else
                        currentHtmlElement = elem.Parent;
                        // Only the assignment above belongs to the else. These lines run for both
                        // branches and switch the popup into update mode for currentHtmlElement.
                        isShownUpdateNote = true;
                        isShownSaveNote = false;
                        ShowNotePopupEdit(currentHtmlElement);
                        if (Model.OfflineModel.Instance.Scholar)
                        {
                            CCRInsightCall(Enum.ScholarInsightType.NOTEEDIT);
                        }
                    return;
                  }
                }
            }
            catch { }


            // Each case returns or breaks, so a single click triggers only one action.
            switch (GeckoElemIds)
            {
                // Cancel removes the pending ranges in the page and clears the browser selection.
                case "btnCancel":
                    {
                        RemoveAllRageInPage();
                        browser.Window.Selection.RemoveAllRanges();
                        return;
                    }
                case "btnUpdate":
                    {
                        // The disabled state of the page's own button is checked first, so a click
                        // on a disabled Update does nothing.
                        if (((browser.Document as GeckoDomDocument).GetElementById("btnUpdate") as Gecko.DOM.GeckoButtonElement).Disabled)
                        {
                            return;
                        }

                        // The description is read from the page's text area. UpdateNote receives
                        // only the text and the current highlight colour.
                        string txtVal1 = ((browser.Document as GeckoDomDocument).GetElementById("txtDescription") as Gecko.DOM.GeckoTextAreaElement).Value;
                        var noteDetails1 = new Dictionary<string, string>()
                        {
                            { "NoteDecs", txtVal1 },
                            { "NoteHlColor", Model.OfflineModel.Instance.epubhilightColor }
                        };
                        // The popup is removed only after UpdateNote has been called with the
                        // values read from it.
                        UpdateNote(noteDetails1);
                        RemoveNotePopup();
                        if (Model.OfflineModel.Instance.Scholar)
                        {
                            CCRInsightCall(Enum.ScholarInsightType.NOTEUPDATE);
                        }
                        return;
                    }
                case "btnSave":
                    {
                        // Save follows the same disabled-button guard as Update.
                        if (((browser.Document as GeckoDomDocument).GetElementById("btnSave") as Gecko.DOM.GeckoButtonElement).Disabled)
                        {
                            return;
                        }
                        string txtVal2 = ((browser.Document as GeckoDomDocument).GetElementById("txtDescription") as Gecko.DOM.GeckoTextAreaElement).Value;
                        // A new note is saved as private. selectedText and hilightVal must already
                        // hold the selection, which the txtDescription case sets.
                        var noteDetails = new Dictionary<string, string>()
                        {
                            { "NoteDecs", txtVal2 },
                            { "NoteHlColor", Model.OfflineModel.Instance.epubhilightColor },
                            { "Privacy", "private" },
                            { "SelectedText", selectedText },
                            { "highlgihtValue", hilightVal }
                        };
                        SaveNote(noteDetails);
                        RemoveNotePopup();
                        return;
                    }
                // The cases img0 to img6 each set one colour value and then apply it in two
                // places. OfflineModel.epubhilightColor is used for the next save, and
                // SelectedHLObj.highlight_color is used for edits.
                case "img0":
                    Model.OfflineModel.Instance.epubhilightColor = "#dfbdf9";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    // All swatches are first reset to their normal images, then the clicked one is
                    // given its selected image.
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelViolet.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img1":
                    Model.OfflineModel.Instance.epubhilightColor = "#78b4f3";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelBlue.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img2":
                    Model.OfflineModel.Instance.epubhilightColor = "#91ec88";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelGreen.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img3":
                    Model.OfflineModel.Instance.epubhilightColor = "#ffff55";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelYellow.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img4":
                    Model.OfflineModel.Instance.epubhilightColor = "#ff0000";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelRed.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img5":
                    // img5 stores the word "underline" instead of a colour, so the highlight is
                    // drawn as an underline.
                    Model.OfflineModel.Instance.epubhilightColor = "underline";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelUnderline.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                case "img6":
                    Model.OfflineModel.Instance.epubhilightColor = "";
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = Model.OfflineModel.Instance.epubhilightColor;
                    FillColorStackInNormalmode(elem as Gecko.DOM.GeckoImageElement);
                    (elem as Gecko.DOM.GeckoImageElement).Src = urlSelNocolor.AbsoluteUri;
                    switch (elem.Parent.Id)
                    {
                        case "notepopupColorStack":
                            break;
                        case "notepopupEditColorStack":
                            break;
                        default:
                            break;
                    }
                    return;
                // img8 reopens the edit popup for the note span stored when its icon was clicked.
                case "img8":
                    isShownUpdateNote = true;
                    isShownSaveNote = false;
                    ShowNotePopupEdit(currentHtmlElement);
                    return;
                case "img9":
                    // img9 deletes the selected note and its highlight, then closes the popup.
                    switch (elem.Parent.Id)
                    {
                        case "notepopupEditColorStack":
                            DeleteNoteandHighlights();
                            break;
                        default:
                            DeleteNoteandHighlights();
                            break;
                    }
                    RemoveNotePopup();
                    return;
                // Clicks on the popup's own containers and images return early, so they do not
                // reach the default case and clear the selection.
                case "imgNotePopup":
                case "imgNotePopupEdit":
                case "notepopupColorStack":
                case "notepopupEditColorStack":
                case "popupImg":
                    return;
                case "txtDescription":
                    // Only the first click into the text area is handled. Later clicks return
                    // until isTxtEdited is reset elsewhere.
                    if (isTxtEdited)
                    {
                        return;
                    }
                    isTxtEdited = true;
                    // In update mode the flag is still set, but no new selection is captured,
                    // because the note already exists.
                    if (isShownUpdateNote) return;
                    try
                    {
                        // Evaluates the page script to serialise the current selection with the
                        // "gr" class. A result of "invalid: no text" means nothing was selected,
                        // and hilightVal keeps its old value.
                        using (var json = new AutoJSContext(browser.Window))
                        {
                            RemoveSelection();
                            var value = json.EvaluateScript("Hilite.getNodesInDocument('" + browser.Document?.ToString() + "', 'gr');",
                                    browser.Window.DomWindow);
                            if (value.ToString() != "invalid: no text")
                            {
                                hilightVal = value.ToString();
                                OnSelectionChangeHtml();
                            }
                        }
                    }
                    catch (Exception ex) { }
                    // Script errors are swallowed, and the click ends without changing hilightVal.
                    break;
                default:
                    // Any other click clears both the pending ranges and the browser selection.
                    RemoveAllRageInPage();
                    browser.Window.Selection.RemoveAllRanges();
                    break;
            }
        }


        #region Database


        /// <summary>
        /// The sender's Tag holds the chosen colour. When toHighlight is true, a highlight is added
        /// to a note. Otherwise the existing colour is changed, and only this path reports
        /// HIGHLIGHTUPDATE in Scholar mode. Both paths then remove the popup context and redraw the
        /// selection.
        /// </summary>
        void popUpMenuItem_EditPopupClickedEvent(object sender, EventArgs e)
        {
            ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = (sender as Image).Tag.ToString();
            if(toHighlight)
            {
                ViewModel.SaveHighlightViewModel.Instance.editEpubHighlightColor(ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj, Enum.EpubHighlightEvent.EPUB_NOTE_EDITADDHIGHLIGHT.Value);
            }
            else
            {
                ViewModel.SaveHighlightViewModel.Instance.editEpubHighlightColor(ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj, Enum.EpubHighlightEvent.EPUB_EDIT_HIGHLIGHT_COLOR.Value);
                if (Model.OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(Enum.ScholarInsightType.HIGHLIGHTUPDATE);
                }
            }
            RemoveAutoContext();
            ApplyEPUBHighlightsAndNotesforSelection();
        }
        /// <summary>
        /// Dispatches on the clicked image's name. A name not listed here changes nothing, but the
        /// popup context is still removed.
        /// </summary>
        void popUpMenuItem_DeletePopupClickedEvent(object sender, EventArgs e)
        {
            string image = (sender as Image).Name;
            switch (image)
            {
                case "underLine":
                    // Underlining is stored as a colour edit and redrawn at once.
                    ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlight_color = "underline";
                    ViewModel.SaveHighlightViewModel.Instance.editEpubHighlightColor(ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj, Enum.EpubHighlightEvent.EPUB_EDIT_HIGHLIGHT_COLOR.Value);
                    ApplyEPUBHighlightsAndNotesforSelection();
                    break;
                case "removeHighlight":
                    // The row to delete is identified by the selected object's type and highlight
                    // id.
                    ViewModel.SaveHighlightViewModel.Instance.deleteEpubHighlightFromDB(ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.type, ViewModel.SaveHighlightViewModel.Instance.SelectedHLObj.highlightId, Enum.EpubHighlightEvent.EPUB_HIGHLIGHT_DELETESELECTED.Value);
                    if (Model.OfflineModel.Instance.Scholar)
                    {
                        CCRInsightCall(Enum.ScholarInsightType.HIGHLIGHTDELETE);
                    }
                    break;
                case "addNote":
                    isShownUpdateNote = true;
                    isShownSaveNote = false;
                    // null is passed because a note added from the menu has no existing note span.
                    ShowNotePopupEdit(null);
                    break;
            }
            RemoveAutoContext();
        }

        #endregion

        /// <summary>
        /// Opens the print flow of the embedded browser for the current document.
        /// </summary>
        internal void print()
        {
            browser.Window.Print();
        }

        public string rootFilePath { get; set; }

        /// <summary>
        /// Runs page scripts in order: clear the selection, call setSearchKey(1), mark every
        /// occurrence, then add a CSS rule that paints the highlight class yellow. Any script error
        /// is swallowed.
        /// </summary>
        private void searchHighlight(string searchTerm)
        {
            try
            {
                using (var json = new AutoJSContext(browser.Window))
                {
                    json.EvaluateScript(@"window.getSelection().removeAllRanges();",
                            browser.Window.DomWindow);
                    json.EvaluateScript("setSearchKey(1)", browser.Window.DomWindow);
                    // Backslashes are escaped first, so the backslashes added for quotes and line
                    // breaks are not doubled. For example, "it's" becomes it\'s inside the
                    // single-quoted literal, and a null term becomes an empty string.
                    json.EvaluateScript("MyApp_HighlightVEAllOccurencesOfString('"
                            + (searchTerm ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n")
                            + "')", browser.Window.DomWindow);
                    json.EvaluateScript("addCSSRule('highlight', 'background-color: yellow;')",
                            browser.Window.DomWindow);
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Removes the search marks through the page's myHilitor object. Errors are swallowed, so
        /// calling this before a page has loaded does nothing.
        /// </summary>
        internal void clearSearchHighlight()
        {
            try
            {
                using (var json = new AutoJSContext(browser.Window))
                {
                    json.EvaluateScript("myHilitor.remove();",
                            browser.Window.DomWindow);
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Builds one ScholarInsightModel from the open book and the session, then stores it for
        /// offline sending.
        /// </summary>
        void CCRInsightCall(Enum.ScholarInsightType scholarInsightType)
        {
            System.Console.WriteLine("::CCRInsightCall::" + scholarInsightType.Value.ToString());
            Model.ScholarInsightModel iScholarInsightData = new Model.ScholarInsightModel();
            iScholarInsightData.DamsId = ViewModel.ReaderViewModel.Instance.Book.dams_id;
            iScholarInsightData.UserId = ViewModel.ReaderViewModel.Instance.Book.user_id;
            iScholarInsightData.SiteId = ViewModel.ReaderViewModel.Instance.Book.site_id;
            iScholarInsightData.FileFormat = ViewModel.ReaderViewModel.Instance.Book.fileformat;
            iScholarInsightData.Event_type = scholarInsightType.Value;
            iScholarInsightData.EventTime = Utils.DateConversion.Instance.Millis;
            // The shelf copy of the book is matched by dams_id compared as a string, together with
            // site_id. It supplies the ISBN, the publish date and the institution.
            Model.BSBookModel book1 = ViewModel.BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ViewModel.ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ViewModel.ReaderViewModel.Instance.Book.site_id);
            // isbn1 starts empty, so the ISBN13 of the matched book is always used.
            string isbn1 = "";
            if (isbn1 == "0" || String.IsNullOrEmpty(isbn1))
                isbn1 = book1.ISBN13.ToString();
            iScholarInsightData.Isbn = isbn1;

            iScholarInsightData.TenantId = Model.OfflineModel.Instance.TenantId;
            iScholarInsightData.Insight_SiteId = Model.OfflineModel.Instance.pub_SiteId;
            iScholarInsightData.PublishDate = book1.published_date_str;
            iScholarInsightData.InstitutionId = book1.institution_id;
            // The user type is taken from the first account in the shelf.
            iScholarInsightData.UserType = ViewModel.BookShelfViewModel.Instance.Accounts[0].usertype;
            iScholarInsightData.ChapterTitle = ViewModel.ReaderViewModel.Instance.Book.title;
            iScholarInsightData.SectitonTitle = ViewModel.ReaderViewModel.Instance.Book.title;
            // currPageIndex starts at 0, so index 4 is reported as page "5".
            iScholarInsightData.PageNumber = (ViewModel.ReaderViewModel.Instance.currPageIndex + 1).ToString();
            iScholarInsightData.MetricType = Enum.ScholarInsightType.ITEMREQUEST.Value;
            iScholarInsightData.SearchKeyword = "";
            iScholarInsightData.AppUUID = ViewModel.ReaderViewModel.Instance.encryptKey;
            iScholarInsightData.SessionID = Model.OfflineModel.Instance.SessionId;
            iScholarInsightData.ChapterCount = "0";

            Commands.ScholarInsightCommand iScholarInsightCommand = new Commands.ScholarInsightCommand();
            iScholarInsightCommand.DataModel = iScholarInsightData;
            iScholarInsightCommand.SetOfflineInsight(iScholarInsightData);
        }
    }
}
