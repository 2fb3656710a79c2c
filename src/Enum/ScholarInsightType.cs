/*
 * Forty-eight Scholar usage event names as shared single instances, declared in alphabetical
 * order; each Value is the field name, so the string stored for an event leads back to the field
 * by name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Scholar usage events (ScholarInsightModel.Event_type); ITEMREQUEST is the MetricType
    /// every event carries.
    /// </summary>
    public class ScholarInsightType
    {
        /// <summary>
        /// The citation values are spread alphabetically: APACITATION here, with CHICAGOCITATION,
        /// CITATIONCLOSED and MLACITATION further down.
        /// </summary>
        public static readonly ScholarInsightType APACITATION = new ScholarInsightType("APACITATION");
        /// <summary>
        /// Four APP events cover the application's lifecycle: open, close, background and
        /// foreground.
        /// </summary>
        public static readonly ScholarInsightType APPBACKGROUND = new ScholarInsightType("APPBACKGROUND");
        public static readonly ScholarInsightType APPCLOSE = new ScholarInsightType("APPCLOSE");
        public static readonly ScholarInsightType APPFOREGROUND = new ScholarInsightType("APPFOREGROUND");
        public static readonly ScholarInsightType APPOPEN = new ScholarInsightType("APPOPEN");
        public static readonly ScholarInsightType BACKTOBOOKSHELF = new ScholarInsightType("BACKTOBOOKSHELF");
        /// <summary>
        /// Bookmark events come only as a pair, add and delete; there is no edit, save or update
        /// variant as there is for highlights and notes.
        /// </summary>
        public static readonly ScholarInsightType BOOKMARKADD = new ScholarInsightType("BOOKMARKADD");
        public static readonly ScholarInsightType BOOKMARKDELETE = new ScholarInsightType("BOOKMARKDELETE");
        public static readonly ScholarInsightType BOOKOPEN = new ScholarInsightType("BOOKOPEN");
        public static readonly ScholarInsightType CHICAGOCITATION = new ScholarInsightType("CHICAGOCITATION");
        public static readonly ScholarInsightType CITATIONCLOSED = new ScholarInsightType("CITATIONCLOSED");
        public static readonly ScholarInsightType COLORTHEMECHANGED = new ScholarInsightType("COLORTHEMECHANGED");
        public static readonly ScholarInsightType DOUBLEPAGE = new ScholarInsightType("DOUBLEPAGE");
        /// <summary>
        /// Same string as ZallenorInsightsType.DOWNLOADCOMPLETE, but the two are different types,
        /// so only their Value strings compare equal.
        /// </summary>
        public static readonly ScholarInsightType DOWNLOADCOMPLETE = new ScholarInsightType("DOWNLOADCOMPLETE");
        /// <summary>
        /// EPUBVIEW and PDFVIEW are separate events, one per book format.
        /// </summary>
        public static readonly ScholarInsightType EPUBVIEW = new ScholarInsightType("EPUBVIEW");
        public static readonly ScholarInsightType EXTERNALLINK = new ScholarInsightType("EXTERNALLINK");
        public static readonly ScholarInsightType FIRSTPAGECLICK = new ScholarInsightType("FIRSTPAGECLICK");
        public static readonly ScholarInsightType FITTOSIZE = new ScholarInsightType("FITTOSIZE");
        /// <summary>
        /// FONTSIZECHANGE stands alongside FONTSIZEDECREASED and FONTSIZEINCREASED; all three are
        /// distinct strings.
        /// </summary>
        public static readonly ScholarInsightType FONTSIZECHANGE = new ScholarInsightType("FONTSIZECHANGE");
        public static readonly ScholarInsightType FONTSIZEDECREASED = new ScholarInsightType("FONTSIZEDECREASED");
        public static readonly ScholarInsightType FONTSIZEINCREASED = new ScholarInsightType("FONTSIZEINCREASED");
        public static readonly ScholarInsightType FONTTYPECHANGE = new ScholarInsightType("FONTTYPECHANGE");
        /// <summary>
        /// The HIGHLIGHT and NOTE groups share the same five suffixes, ADD, DELETE, EDIT, SAVE and
        /// UPDATE, so the two groups line up one to one.
        /// </summary>
        public static readonly ScholarInsightType HIGHLIGHTADD = new ScholarInsightType("HIGHLIGHTADD");
        public static readonly ScholarInsightType HIGHLIGHTDELETE = new ScholarInsightType("HIGHLIGHTDELETE");
        public static readonly ScholarInsightType HIGHLIGHTEDIT = new ScholarInsightType("HIGHLIGHTEDIT");
        public static readonly ScholarInsightType HIGHLIGHTSAVE = new ScholarInsightType("HIGHLIGHTSAVE");
        public static readonly ScholarInsightType HIGHLIGHTUPDATE = new ScholarInsightType("HIGHLIGHTUPDATE");
        public static readonly ScholarInsightType INTERNALLINK = new ScholarInsightType("INTERNALLINK");
        /// <summary>
        /// It sits in the same list as the event types, so nothing in this class keeps it from
        /// being passed where an event type is expected.
        /// </summary>
        public static readonly ScholarInsightType ITEMREQUEST = new ScholarInsightType("ITEMREQUEST");
        public static readonly ScholarInsightType LASTPAGECLICK = new ScholarInsightType("LASTPAGECLICK");
        public static readonly ScholarInsightType LASTREADLOCATION = new ScholarInsightType("LASTREADLOCATION");
        /// <summary>
        /// The stored string is exactly MARGINESETTING; anything that matches it by text must use
        /// that spelling.
        /// </summary>
        public static readonly ScholarInsightType MARGINESETTING = new ScholarInsightType("MARGINESETTING");
        public static readonly ScholarInsightType MLACITATION = new ScholarInsightType("MLACITATION");
        public static readonly ScholarInsightType NAVIGATION = new ScholarInsightType("NAVIGATION");
        public static readonly ScholarInsightType NOTEADD = new ScholarInsightType("NOTEADD");
        public static readonly ScholarInsightType NOTEDELETE = new ScholarInsightType("NOTEDELETE");
        public static readonly ScholarInsightType NOTEEDIT = new ScholarInsightType("NOTEEDIT");
        public static readonly ScholarInsightType NOTESAVE = new ScholarInsightType("NOTESAVE");
        public static readonly ScholarInsightType NOTEUPDATE = new ScholarInsightType("NOTEUPDATE");
        public static readonly ScholarInsightType PDFVIEW = new ScholarInsightType("PDFVIEW");
        /// <summary>
        /// Four SEARCH values cover the button click, the found and not-found outcomes, and
        /// SEARCHITEM.
        /// </summary>
        public static readonly ScholarInsightType SEARCHBUTTONCLICK = new ScholarInsightType("SEARCHBUTTONCLICK");
        public static readonly ScholarInsightType SEARCHFOUND = new ScholarInsightType("SEARCHFOUND");
        public static readonly ScholarInsightType SEARCHITEM = new ScholarInsightType("SEARCHITEM");
        public static readonly ScholarInsightType SEARCHNOTFOUND = new ScholarInsightType("SEARCHNOTFOUND");
        public static readonly ScholarInsightType SETTINGCLICK = new ScholarInsightType("SETTINGCLICK");
        /// <summary>
        /// SINGLEPAGE and DOUBLEPAGE are upper case, while PageType stores Single and Double, so
        /// the two sets of strings do not compare equal.
        /// </summary>
        public static readonly ScholarInsightType SINGLEPAGE = new ScholarInsightType("SINGLEPAGE");
        public static readonly ScholarInsightType TOCLISTCLICK = new ScholarInsightType("TOCLISTCLICK");
        public static readonly ScholarInsightType ZOOM = new ScholarInsightType("ZOOM");

        /// <summary>
        /// Private, so the forty-eight fields are the only instances and comparison by reference
        /// works.
        /// </summary>
        private ScholarInsightType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
