namespace WinOfflineReader.Model
{
    /// <summary>
    /// A PDF highlight as its XFDF record needs it; coordinates are kept as stored text.
    /// </summary>
    public class PDFHighlight
    {
        public string X1 { get; set; }
        public string Y1 { get; set; }
        public string X2 { get; set; }
        public string Y2 { get; set; }
        public string XFDFCoordinates { get; set; }
        public string color_code { get; set; }
        public string selectedtext { get; set; }
    }
}
