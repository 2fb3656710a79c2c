using System.Collections.Generic;
using System.Xml;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Reads an NCX table of contents (EPUBModel.tocPath) into EPUBModel.parsedTOC (play order to
    /// source) and the flat EPUBModel.tocList, entries in reading order with Level 1, 2, ...
    /// </summary>
    class NcxParser
    {
        private int index;

        public void parser()
        {
            EPUBModel.Instance.parsedTOC = new Dictionary<int, string>();
            EPUBModel.Instance.tocList = new List<NavPoint>();
            index = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(EPUBModel.Instance.tocPath);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("ncx", doc.DocumentElement.NamespaceURI);
            XmlNode navMap = doc.SelectSingleNode("//ncx:navMap", nsmgr);
            if (navMap != null)
            {
                readNavPoints(navMap, 1, nsmgr);
            }
            EPUBModel.Instance.IsToc = EPUBModel.Instance.tocList.Count > 0;
        }

        private void readNavPoints(XmlNode parent, int level, XmlNamespaceManager nsmgr)
        {
            foreach (XmlNode node in parent.SelectNodes("ncx:navPoint", nsmgr))
            {
                NavPoint point = NewNavPoint(node, level, nsmgr);
                EPUBModel.Instance.tocList.Add(point);
                // A play order missing or given twice keeps the first source under it.
                if (!EPUBModel.Instance.parsedTOC.ContainsKey(point.Order))
                {
                    EPUBModel.Instance.parsedTOC.Add(point.Order, point.Source);
                }
                readNavPoints(node, level + 1, nsmgr);
            }
        }

        /// <summary>
        /// One navPoint: label text, content src and play order (the running position when the
        /// play order is missing).
        /// </summary>
        private NavPoint NewNavPoint(XmlNode node, int level, XmlNamespaceManager nsmgr)
        {
            index++;
            NavPoint point = new NavPoint();
            point.Level = level;
            XmlNode label = node.SelectSingleNode("ncx:navLabel/ncx:text", nsmgr);
            point.Title = label == null ? "" : label.InnerText.Trim();
            XmlNode content = node.SelectSingleNode("ncx:content", nsmgr);
            point.Source = content == null ? "" : content.Attributes["src"].Value;
            int order;
            point.Order = (node.Attributes["playOrder"] != null && int.TryParse(node.Attributes["playOrder"].Value, out order)) ? order : index;
            return point;
        }
    }
}
