using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Reads the advanced table of contents (media type application/x-ipcncx+xml): an NCX whose
    /// navPoints may each hold mediaPoint elements, as the video map does:
    /// &lt;mediaPoint id mediaType order&gt;&lt;label/&gt;&lt;desc/&gt;&lt;mediaPath thumbSrc src href/&gt;&lt;/mediaPoint&gt;.
    /// Fills EPUBModel.parsedTOC, the flat EPUBModel.tocList and, one entry per media item,
    /// EPUBModel.enhAssestsList.
    /// </summary>
    class AdvParser
    {
        private int index;
        private string tocFolder;

        public void parser()
        {
            EPUBModel.Instance.parsedTOC = new Dictionary<int, string>();
            EPUBModel.Instance.tocList = new List<NavPoint>();
            EPUBModel.Instance.enhAssestsList = new List<EnhancedThumbModel>();
            index = 0;
            tocFolder = Path.GetDirectoryName(EPUBModel.Instance.tocPath);
            XmlDocument doc = new XmlDocument();
            doc.Load(EPUBModel.Instance.tocPath);
            XmlNode navMap = doc.SelectSingleNode("//*[local-name()='navMap']");
            if (navMap != null)
            {
                readNavPoints(navMap, 1, 0);
            }
            EPUBModel.Instance.IsToc = EPUBModel.Instance.tocList.Count > 0;
        }

        private void readNavPoints(XmlNode parent, int level, int parentIndex)
        {
            foreach (XmlNode node in parent.SelectNodes("*[local-name()='navPoint']"))
            {
                index++;
                NavPoint point = new NavPoint();
                point.Index = index;
                point.Level = level;
                point.ParentId = parentIndex;
                point.LevelUpIndex = parentIndex;
                point.ID = Attribute(node, "id");
                XmlNode label = node.SelectSingleNode("*[local-name()='navLabel']/*[local-name()='text']");
                point.Title = label == null ? "" : label.InnerText.Trim();
                XmlNode content = node.SelectSingleNode("*[local-name()='content']");
                point.Source = content == null ? "" : Attribute(content, "src");
                int order;
                point.Order = int.TryParse(Attribute(node, "playOrder"), out order) ? order : index;
                point.MElement = new List<AdvMediaPoint>();
                foreach (XmlNode media in node.SelectNodes("*[local-name()='mediaPoint']"))
                {
                    AdvMediaPoint item = readMedia(media);
                    point.MElement.Add(item);
                    int mediaOrder;
                    EPUBModel.Instance.enhAssestsList.Add(new EnhancedThumbModel
                    {
                        ID = point.ID,
                        Title = item.Title,
                        Order = int.TryParse(item.Order, out mediaOrder) ? mediaOrder : 0,
                        Source = point.Source,
                        Level = level,
                        Index = point.Index,
                        LevelUpIndex = point.LevelUpIndex,
                        ParentId = point.ParentId,
                        ThumbSrc = item.ThumbSrc,
                        Src = item.Src,
                        Desc = item.Desc,
                        Href = item.Href,
                        MediaType = item.MediaType,
                        MediaId = item.ID
                    });
                }
                point.MediaExist = point.MElement.Count > 0;
                EPUBModel.Instance.tocList.Add(point);
                if (!EPUBModel.Instance.parsedTOC.ContainsKey(point.Order))
                {
                    EPUBModel.Instance.parsedTOC.Add(point.Order, point.Source);
                }
                readNavPoints(node, level + 1, point.Index);
            }
        }

        /// <summary>
        /// The media file (src) is made absolute against the table of contents' folder; the
        /// thumbnail gets the folder its decrypted copy is written to (see AdvMediaPoint.ThumbSrc).
        /// </summary>
        private AdvMediaPoint readMedia(XmlNode media)
        {
            AdvMediaPoint item = new AdvMediaPoint();
            item.ID = Attribute(media, "id");
            item.MediaType = Attribute(media, "mediaType");
            item.Order = Attribute(media, "order");
            XmlNode label = media.SelectSingleNode("*[local-name()='label']");
            item.Title = label == null ? "" : label.InnerText.Trim();
            XmlNode desc = media.SelectSingleNode("*[local-name()='desc']");
            item.Desc = desc == null ? "" : desc.InnerText.Trim();
            XmlNode path = media.SelectSingleNode("*[local-name()='mediaPath']");
            if (path != null)
            {
                item.Href = Attribute(path, "href");
                string src = Attribute(path, "src");
                item.Src = src == "" ? "" : Path.GetFullPath(Path.Combine(tocFolder, Uri.UnescapeDataString(src)));
                string thumb = Attribute(path, "thumbSrc");
                if (thumb != "")
                {
                    item.ThumbSrc = thumb;
                }
            }
            return item;
        }

        private static string Attribute(XmlNode node, string name)
        {
            return node.Attributes[name] == null ? "" : node.Attributes[name].Value;
        }
    }
}
