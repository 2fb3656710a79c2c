using System.Xml.Linq;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// The theme element of a video book's metadata (null in books without one). Nothing reads
    /// its settings yet, so only the element is kept.
    /// </summary>
    public class Theme
    {
        private readonly XElement element;

        public Theme(XElement theme)
        {
            element = theme;
        }
    }
}
