using System.Collections.Generic;
using System.Collections.ObjectModel;
using WinOfflineReader.Epub;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// The parsed EPUB that is open: its chapters, table of contents and images, filled by the
    /// parser (EPUB) and read by the reader views.
    /// </summary>
    public class EPUBModel
    {
        private static EPUBModel _instance = null;

        public static EPUBModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EPUBModel();
                }
                return _instance;
            }
        }

        public string Title;
        public string Version;
        public bool isFixLayout;
        /// <summary>
        /// The folder the chapter pages are loaded from (their base URL).
        /// </summary>
        public string rootDirectory;
        /// <summary>
        /// Chapter HTML in reading order; callers take the n-th entry.
        /// </summary>
        public Dictionary<int, string> DictChapters = new Dictionary<int, string>();
        /// <summary>
        /// The spine in reading order: position to manifest item.
        /// </summary>
        public Dictionary<int, OPFItem> Spine = new Dictionary<int, OPFItem>();
        /// <summary>
        /// "adv", "nav" or "ncx".
        /// </summary>
        public string tocType;
        public string tocPath;
        public bool IsToc;
        public bool IsTocFormatted;
        /// <summary>
        /// Play order to chapter source, from the TOC.
        /// </summary>
        public Dictionary<int, string> parsedTOC = new Dictionary<int, string>();
        public List<NavPoint> tocList = new List<NavPoint>();
        public List<HtmlImage> HtmlImages = new List<HtmlImage>();
        /// <summary>
        /// The media of an enhanced (adv) TOC; null when the book has none.
        /// </summary>
        public List<EnhancedThumbModel> enhAssestsList;
        /// <summary>
        /// The items of the thumbnail list; nothing fills it yet and its item template binds no
        /// member, so the item type is left open.
        /// </summary>
        public ObservableCollection<object> EpubThumbListColl;
    }
}
