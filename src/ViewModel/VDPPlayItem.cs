namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// One video of a video book's play list.
    /// </summary>
    public class VDPPlayItem
    {
        public string id { get; set; }
        public string ipanel_State { get; set; }
        public string title { get; set; }
    }
}
