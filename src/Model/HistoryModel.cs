/*
 * Holds a reading position as three plain integers, chapterNo, pageNo and pagePer.
 */
namespace WinOfflineReader.Model
{
    public class HistoryModel
    {
        public int chapterNo { get; set; }
        public int pageNo { get; set; }
        public int pagePer { get; set; }
    }
}
