using System.Linq;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Chapter titles from the table of contents.
    /// </summary>
    public class ePubChapterTitle
    {
        private static ePubChapterTitle _instance = null;

        public static ePubChapterTitle Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ePubChapterTitle();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The title of the chapter at this spine position: that of the first table of contents
        /// entry linked to it, or else to the nearest chapter before it (a chapter split over
        /// several files is listed once); "" when there is none.
        /// </summary>
        public string getChapterTitle(int index)
        {
            if (index >= EPUBModel.Instance.Spine.Count)
            {
                return "";
            }
            for (int i = index; i >= 0; i--)
            {
                string id = EPUBModel.Instance.Spine.ElementAt(i).Value.ID;
                NavPoint entry = EPUBModel.Instance.tocList.FirstOrDefault(x => x.OpfId == id);
                if (entry != null)
                {
                    return entry.Title;
                }
            }
            return "";
        }

        /// <summary>
        /// The chapter number (from 1) of the spine item with this OPF id; 0 when the book has
        /// none.
        /// </summary>
        public int getChapterNumber(string opfId)
        {
            return EPUBModel.Instance.Spine.Values.ToList().FindIndex(x => x.ID == opfId) + 1;
        }
    }
}
