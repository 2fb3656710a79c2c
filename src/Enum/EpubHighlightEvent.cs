/*
 * Eight EPUB highlight and note actions, each a single shared instance whose Value repeats its
 * field name, including the COODS spelling.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Actions passed to SaveHighlightViewModel for EPUB highlights and notes.
    /// </summary>
    public class EpubHighlightEvent
    {
        /// <summary>
        /// Values are the exact field names, so a handler that matches on the string must use
        /// SAVE_HILIGHT_COODS as written, not a corrected spelling.
        /// </summary>
        public static readonly EpubHighlightEvent SAVE_HILIGHT_COODS = new EpubHighlightEvent("SAVE_HILIGHT_COODS");
        public static readonly EpubHighlightEvent SAVE_EPUB_NOTES_COODS = new EpubHighlightEvent("SAVE_EPUB_NOTES_COODS");
        public static readonly EpubHighlightEvent EPUB_HIGHLIGHT_CLICKED = new EpubHighlightEvent("EPUB_HIGHLIGHT_CLICKED");
        public static readonly EpubHighlightEvent EPUB_HIGHLIGHT_COLOR = new EpubHighlightEvent("EPUB_HIGHLIGHT_COLOR");
        public static readonly EpubHighlightEvent EPUB_EDIT_HIGHLIGHT_COLOR = new EpubHighlightEvent("EPUB_EDIT_HIGHLIGHT_COLOR");
        public static readonly EpubHighlightEvent EPUB_HIGHLIGHT_EDITADDNOTE = new EpubHighlightEvent("EPUB_HIGHLIGHT_EDITADDNOTE");
        public static readonly EpubHighlightEvent EPUB_NOTE_EDITADDHIGHLIGHT = new EpubHighlightEvent("EPUB_NOTE_EDITADDHIGHLIGHT");
        public static readonly EpubHighlightEvent EPUB_HIGHLIGHT_DELETESELECTED = new EpubHighlightEvent("EPUB_HIGHLIGHT_DELETESELECTED");

        /// <summary>
        /// Private constructor: only the eight fields above exist, so comparing instances by
        /// reference is reliable.
        /// </summary>
        private EpubHighlightEvent(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
