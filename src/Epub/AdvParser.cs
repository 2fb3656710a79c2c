/*
 * Parses the advanced table of contents at EPUBModel.tocPath into EPUBModel's lists. parser resets
 * the collections and the running index, loads the XML and hands the navMap to readNavPoints,
 * which walks navPoints depth-first and recurses with the level raised by one. Each navPoint's
 * mediaPoint children go through readMedia into enhAssestsList in document order. Lookups use
 * local-name(), so namespace prefixes don't matter.
 */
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
    /// &lt;mediaPoint mediaType&gt;&lt;label/&gt;&lt;mediaPath thumbSrc src/&gt;&lt;/mediaPoint&gt;.
    /// Fills EPUBModel.parsedTOC, the flat EPUBModel.tocList and, one entry per media item,
    /// EPUBModel.enhAssestsList.
    /// </summary>
    class AdvParser
    {
        private int index;
        private string tocFolder;

        public void parser()
        {
            // All three collections are replaced, so a second call does not append to the previous
            // book's entries.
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
                readNavPoints(navMap, 1);
            }
            // IsToc is false when the file has no navMap or no navPoint.
            EPUBModel.Instance.IsToc = EPUBModel.Instance.tocList.Count > 0;
        }

        private void readNavPoints(XmlNode parent, int level)
        {
            foreach (XmlNode node in parent.SelectNodes("*[local-name()='navPoint']"))
            {
                // index counts navPoints over the whole tree in visit order and is the fallback
                // Order: a root with two children and no playOrder gets 1, 2, 3.
                index++;
                NavPoint point = new NavPoint();
                point.Level = level;
                XmlNode label = node.SelectSingleNode("*[local-name()='navLabel']/*[local-name()='text']");
                point.Title = label == null ? "" : label.InnerText.Trim();
                XmlNode content = node.SelectSingleNode("*[local-name()='content']");
                point.Source = content == null ? "" : Attribute(content, "src");
                int order;
                point.Order = int.TryParse(Attribute(node, "playOrder"), out order) ? order : index;
                foreach (XmlNode media in node.SelectNodes("*[local-name()='mediaPoint']"))
                {
                    EPUBModel.Instance.enhAssestsList.Add(readMedia(media));
                }
                EPUBModel.Instance.tocList.Add(point);
                // Without this check Dictionary.Add would throw on a repeated order; the first
                // navPoint's source wins in parsedTOC, while tocList still gets every point.
                if (!EPUBModel.Instance.parsedTOC.ContainsKey(point.Order))
                {
                    EPUBModel.Instance.parsedTOC.Add(point.Order, point.Source);
                }
                // Recursing after adding the parent keeps tocList in pre-order: each parent is
                // followed by all its descendants.
                readNavPoints(node, level + 1);
            }
        }

        /// <summary>
        /// The media file (src) is made absolute against the table of contents' folder; the
        /// thumbnail gets the folder its decrypted copy is written to (see AdvMediaPoint.ThumbSrc).
        /// </summary>
        private EnhancedThumbModel readMedia(XmlNode media)
        {
            EnhancedThumbModel item = new EnhancedThumbModel();
            item.MediaType = Attribute(media, "mediaType");
            XmlNode label = media.SelectSingleNode("*[local-name()='label']");
            item.Title = label == null ? "" : label.InnerText.Trim();
            XmlNode path = media.SelectSingleNode("*[local-name()='mediaPath']");
            if (path != null)
            {
                string src = Attribute(path, "src");
                // src is URL-decoded before combining, so my%20clip.mp4 resolves to a file whose
                // name has a space.
                item.Src = src == "" ? "" : Path.GetFullPath(Path.Combine(tocFolder, Uri.UnescapeDataString(src)));
                string thumb = Attribute(path, "thumbSrc");
                if (thumb != "")
                {
                    // The conversion happens in AdvMediaPoint's ThumbSrc property; the object is
                    // created only to run it.
                    item.ThumbSrc = new AdvMediaPoint { ThumbSrc = thumb }.ThumbSrc;
                }
            }
            return item;
        }

        private static string Attribute(XmlNode node, string name)
        {
            // A missing attribute reads as an empty string, which the callers treat as absent.
            return node.Attributes[name] == null ? "" : node.Attributes[name].Value;
        }
    }
}
