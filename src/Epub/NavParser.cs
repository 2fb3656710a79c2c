/*
 * Fills the shared EPUBModel table of contents from an XHTML navigation file: parser clears both
 * collections and the counter, loads the file, takes the first nav typed toc and passes its first
 * ol to readList. readList walks each li depth first, so tocList keeps document order with Level 1
 * at the top, and parsedTOC keys run 1, 2, 3 in that same order. FirstChild checks direct children
 * only, by local name.
 */
using System.Collections.Generic;
using System.Xml;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Reads an EPUB 3 navigation document (EPUBModel.tocPath): the links of its toc nav, nested
    /// lists giving the levels, into EPUBModel.parsedTOC (position to href) and the flat
    /// EPUBModel.tocList.
    /// </summary>
    class NavParser
    {
        private const string OpsNamespace = "http://www.idpf.org/2007/ops";
        private int index;

        public void parser()
        {
            EPUBModel.Instance.parsedTOC = new Dictionary<int, string>();
            EPUBModel.Instance.tocList = new List<NavPoint>();
            index = 0;
            XmlDocument doc = new XmlDocument();
            // Navigation documents are XHTML and may name the XHTML DTD; it is not fetched.
            doc.XmlResolver = null;
            doc.Load(EPUBModel.Instance.tocPath);
            XmlNode tocNav = null;
            foreach (XmlNode nav in doc.GetElementsByTagName("nav"))
            {
                // Read in the OPS namespace, so epub:type counts but a bare type attribute does
                // not.
                XmlAttribute type = nav.Attributes["type", OpsNamespace];
                if (type != null && type.Value == "toc")
                {
                    tocNav = nav;
                    break;
                }
            }
            if (tocNav != null)
            {
                // A toc nav without a direct ol leaves both collections empty and IsToc false.
                XmlNode list = FirstChild(tocNav, "ol");
                if (list != null)
                {
                    readList(list, 1);
                }
            }
            EPUBModel.Instance.IsToc = EPUBModel.Instance.tocList.Count > 0;
        }

        private void readList(XmlNode list, int level)
        {
            foreach (XmlNode item in list.ChildNodes)
            {
                if (item.LocalName != "li")
                {
                    continue;
                }
                // An li with neither a nor span adds no entry, yet its nested ol is still read.
                XmlNode link = FirstChild(item, "a") ?? FirstChild(item, "span");
                if (link != null)
                {
                    // Raised before use, so the first entry is key 1 and keys never repeat.
                    index++;
                    NavPoint point = new NavPoint();
                    point.Level = level;
                    point.Title = link.InnerText.Trim();
                    // A missing href becomes an empty source, not null.
                    point.Source = link.Attributes["href"] == null ? "" : link.Attributes["href"].Value;
                    EPUBModel.Instance.tocList.Add(point);
                    EPUBModel.Instance.parsedTOC.Add(index, point.Source);
                }
                XmlNode subList = FirstChild(item, "ol");
                if (subList != null)
                {
                    readList(subList, level + 1);
                }
            }
        }

        private static XmlNode FirstChild(XmlNode node, string localName)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.LocalName == localName)
                {
                    return child;
                }
            }
            return null;
        }
    }
}
