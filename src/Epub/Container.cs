using System.IO;
using System.Xml;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// The book's META-INF/container.xml: where the package (OPF) file is.
    /// </summary>
    class Container
    {
        /// <summary>
        /// The OPF path relative to the book's root folder, as written ("OEBPS/content.opf").
        /// </summary>
        public string file;
        public string mediaType;
        /// <summary>
        /// The OPF's folder relative to the root folder, ending in "/" ("OEBPS/"); "" when the
        /// OPF sits in the root. Manifest hrefs are relative to it.
        /// </summary>
        public string parentContainer;

        public Container(string containerPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(containerPath);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("c", doc.DocumentElement.NamespaceURI);
            XmlNode rootfile = doc.SelectSingleNode("//c:rootfile", nsmgr);
            file = rootfile.Attributes["full-path"].Value;
            mediaType = rootfile.Attributes["media-type"] == null ? "" : rootfile.Attributes["media-type"].Value;
            int slash = file.LastIndexOf('/');
            parentContainer = slash < 0 ? "" : file.Substring(0, slash + 1);
        }
    }
}
