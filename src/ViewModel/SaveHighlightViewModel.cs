using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using WinOfflineReader.Epub;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The highlights and notes of the open EPUB (stored through DBQueryManager). The lists
    /// (CurrentPageHLArray, SavehighlightArrColl) hold highlightText and noteDescription as
    /// written; SelectedHLObj and SaveHighlightObj hold them as stored (StringEncryption.Encode),
    /// as epubAddHighlight reads them back, and are decoded where shown.
    /// </summary>
    public class SaveHighlightViewModel
    {
        private static SaveHighlightViewModel _instance = null;

        public static SaveHighlightViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SaveHighlightViewModel();
                }
                return _instance;
            }
        }

        public delegate void DeletedHighlightIdEventHandler(string formid);

        /// <summary>
        /// Raised with the id of a deleted highlight or note, so the page removes its marks.
        /// </summary>
        public event DeletedHighlightIdEventHandler DeletedHighlightIdEvent;

        /// <summary>
        /// The highlight or note the user acts on.
        /// </summary>
        public EpubHighlightModel SelectedHLObj = new EpubHighlightModel();

        /// <summary>
        /// The highlight or note saved last, as read back from the database.
        /// </summary>
        public EpubHighlightModel SaveHighlightObj = new EpubHighlightModel();

        /// <summary>
        /// Those of the chapter on show.
        /// </summary>
        public ObservableCollection<EpubHighlightModel> CurrentPageHLArray = new ObservableCollection<EpubHighlightModel>();

        /// <summary>
        /// Those of the whole book, by chapter.
        /// </summary>
        public ObservableCollection<EpubHighlightModel> SavehighlightArrColl = new ObservableCollection<EpubHighlightModel>();

        /// <summary>
        /// Saves the selection as a highlight ("H") in the chosen colour (OfflineModel.epubhilightColor);
        /// hilightVal is the page script's description of the selected range.
        /// </summary>
        public void saveEpubHighlight(string selectedText, string hilightVal, string action)
        {
            EpubHighlightModel item = newOnCurrentPage(selectedText, hilightVal);
            item.type = "H";
            item.highlight_color = OfflineModel.Instance.epubhilightColor;
            item.noteDescription = "";
            item.privacy = "private";
            DBQueryManager.Instance.epubAddHighlight(item);
            getPageHighlight();
        }

        /// <summary>
        /// Saves a note ("N") from the note window's values: NoteDecs, NoteHlColor, Privacy,
        /// SelectedText and highlgihtValue.
        /// </summary>
        public void saveEpubNote(Dictionary<string, string> val, string action)
        {
            EpubHighlightModel item = newOnCurrentPage(val["SelectedText"], val["highlgihtValue"]);
            item.type = "N";
            item.highlight_color = val["NoteHlColor"];
            item.noteDescription = val["NoteDecs"];
            item.privacy = val["Privacy"];
            DBQueryManager.Instance.epubAddHighlight(item);
            getPageHighlight();
        }

        /// <summary>
        /// Makes the highlight or note with this id the selected one.
        /// </summary>
        public void getSelectedHighlight(int highlightId, string action)
        {
            EpubHighlightModel item = DBQueryManager.Instance.epubGetHighlight(highlightId);
            if (item != null)
            {
                SelectedHLObj = item;
            }
        }

        /// <summary>
        /// Stores a changed colour or type (a note emptied becomes a highlight); the note text is
        /// kept as the item holds it.
        /// </summary>
        public void editEpubHighlightColor(EpubHighlightModel item, string action)
        {
            DBQueryManager.Instance.epubUpdateHighlight(item, DateConversion.Instance.convertDateGMT(null));
            reload();
        }

        /// <summary>
        /// Stores a note written in the note window: item.noteDescription holds the text as typed
        /// and is encoded here.
        /// </summary>
        public void editEpubNote(EpubHighlightModel item, string action)
        {
            item.noteDescription = StringEncryption.Encode(item.noteDescription);
            DBQueryManager.Instance.epubUpdateHighlight(item, DateConversion.Instance.convertDateGMT(null));
            reload();
        }

        /// <summary>
        /// Deletes a highlight or note and tells the page (DeletedHighlightIdEvent).
        /// </summary>
        public void deleteEpubHighlightFromDB(string type, int highlightId, string action)
        {
            DBQueryManager.Instance.epubDeleteHighlight(type, highlightId);
            reload();
            DeletedHighlightIdEventHandler handler = DeletedHighlightIdEvent;
            if (handler != null)
            {
                handler(highlightId.ToString());
            }
        }

        /// <summary>
        /// Loads those of the chapter on show into CurrentPageHLArray.
        /// </summary>
        public void getPageHighlight()
        {
            CurrentPageHLArray = DBQueryManager.Instance.epubGetPageHighlights(currentOpfId());
        }

        /// <summary>
        /// Takes the colour of the latest highlight as the colour of the next one.
        /// </summary>
        public void getHighlightColorFromDB(string action)
        {
            string color = DBQueryManager.Instance.epubGetLastHighlightColor();
            if (color != "")
            {
                OfflineModel.Instance.epubhilightColor = color;
            }
        }

        private void reload()
        {
            DBQueryManager.Instance.epubGetHighlights();
            getPageHighlight();
        }

        /// <summary>
        /// A new highlight of the open book on the chapter on show, dated now.
        /// </summary>
        private EpubHighlightModel newOnCurrentPage(string selectedText, string hilightVal)
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            int chapter = ReaderViewModel.Instance.currPageIndex;
            string text = selectedText ?? "";
            return new EpubHighlightModel
            {
                userid = book.user_id,
                damsid = book.dams_id,
                siteid = Convert.ToInt32(book.site_id),
                highlightText = text,
                highlightvalue = hilightVal,
                pageNum = currentOpfId(),
                opfid = currentOpfId(),
                chapter_number = chapter + 1,
                createddate = DateConversion.Instance.convertDateGMT(null).ToString(),
                highlightWordCount = text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Length,
                selectionTitle = ePubChapterTitle.Instance.getChapterTitle(chapter)
            };
        }

        /// <summary>
        /// The OPF id of the chapter on show; "" before a book is open.
        /// </summary>
        private static string currentOpfId()
        {
            int chapter = ReaderViewModel.Instance.currPageIndex;
            if (chapter < 0 || chapter >= EPUBModel.Instance.Spine.Count)
            {
                return "";
            }
            return EPUBModel.Instance.Spine.ElementAt(chapter).Value.ID;
        }
    }
}
