namespace WinOfflineReader.Model
{
    /// <summary>
    /// A decrypted chapter image, written to ReferencePath when its chapter is shown.
    /// </summary>
    public class HtmlImage
    {
        public int ChapterNo { get; set; }
        public string ReferencePath { get; set; }
        public byte[] ImageHtml { get; set; }
    }
}
