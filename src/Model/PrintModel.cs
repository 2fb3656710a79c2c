using System.Collections.Generic;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// The print allowance of the open PDF: the publisher's rule (pageRangeType "PERCENTAGE" or
    /// "PAGES" with pageRange), what this user already printed, and the range asked for now.
    /// </summary>
    public class PrintModel
    {
        private static PrintModel _instance = null;

        public static PrintModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PrintModel();
                }
                return _instance;
            }
        }

        public string userId;
        public string bookid;
        public string pageRangeType;
        public string pageRange;
        public int totalBookPages;
        public int startPage;
        public int endPage;
        public int userPrintedPage;
        public int userPrintablePages;
        public List<int> userPrintedPageArray;
        public List<int> userUpdatedPageArray;
        /// <summary>
        /// MID, TL, TR, BL or BR.
        /// </summary>
        public string watermarkImagePosition;
    }
}
