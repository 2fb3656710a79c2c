namespace WinOfflineReader.Model
{
    /// <summary>
    /// A shelf the user made (table addShelf).
    /// </summary>
    public class AddShlefModel
    {
        public int AddShelfId { get; set; }
        public string AddShelfTitle { get; set; }
        public string AddShelfSiteID { get; set; }
        public string AddShelfBookCount { get; set; }
        public int DuplicateCount { get; set; }
        public string AccessibilityText { get; set; }
    }
}
