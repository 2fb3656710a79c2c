using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// The reading order of the package: builds EPUBModel.Spine (position to manifest item) and
    /// the chapter HTML in EPUBModel.DictChapters.
    /// </summary>
    class Spine
    {
        private static readonly Regex ImageReference = new Regex("(<(?:img|image)\\b[^>]*?\\s(?:src|xlink:href)\\s*=\\s*)([\"'])(.*?)\\2", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// contentPath is the OPF's folder (hrefs are relative to it). An itemref marked
        /// linear="no" is left out unless the table of contents (parsedTOC) points at its file.
        /// </summary>
        public Spine(XmlDocument opfDoc, XmlNamespaceManager nsmgr, string contentPath, Dictionary<int, string> parsedTOC)
        {
            Dictionary<string, XmlNode> manifest = new Dictionary<string, XmlNode>();
            foreach (XmlNode item in opfDoc.SelectNodes("//opfNS:manifest/opfNS:item", nsmgr))
            {
                manifest[item.Attributes["id"].Value] = item;
            }
            HashSet<string> tocFiles = new HashSet<string>(parsedTOC.Values.Select(x => ResolveTocSource(x, EPUBModel.Instance.tocPath)).Where(x => x != null), StringComparer.OrdinalIgnoreCase);

            EPUBModel.Instance.Spine = new Dictionary<int, OPFItem>();
            int position = 0;
            foreach (XmlNode itemref in opfDoc.SelectNodes("//opfNS:spine/opfNS:itemref", nsmgr))
            {
                string idref = itemref.Attributes["idref"].Value;
                XmlNode item;
                if (!manifest.TryGetValue(idref, out item))
                {
                    continue;
                }
                string href = item.Attributes["href"].Value;
                string path = Path.GetFullPath(Path.Combine(contentPath, Uri.UnescapeDataString(href)));
                if (itemref.Attributes["linear"] != null && itemref.Attributes["linear"].Value == "no" && !tocFiles.Contains(path))
                {
                    continue;
                }
                EPUBModel.Instance.Spine.Add(position, new OPFItem(idref, "file://" + path, href));
                position++;
            }
            EPUBModel.Instance.DictChapters = ChapterHtmlDictionary("", contentPath);
        }

        /// <summary>
        /// The HTML of every EPUBModel.Spine entry, keyed by its position. A protected book has its
        /// chapters decrypted: one under a chapter copy rule with the book's key
        /// (ReaderViewModel.cp_encryptKey), one with the advanced table of contents with the device
        /// key, as the parser decrypts its other files. Each chapter image, found next to the
        /// chapter or else by name under rootPath, gets an EPUBModel.HtmlImages entry in
        /// imageFolder ("" makes a new random folder) that the page then refers to. Images of an
        /// advanced book are decrypted into place by the parser; the others are decrypted here and
        /// kept as bytes, written out when their chapter is shown.
        /// </summary>
        public static Dictionary<int, string> ChapterHtmlDictionary(string imageFolder, string rootPath)
        {
            string folder = imageFolder == "" ? RandomDirectory.createRandomDirectory() : imageFolder;
            bool advanced = EPUBModel.Instance.tocType == "adv";
            bool protectedBook = !string.IsNullOrEmpty(ReaderViewModel.Instance.cp_encryptKey) || advanced;
            string key = advanced ? ReaderViewModel.Instance.encryptKey : ReaderViewModel.Instance.cp_encryptKey;
            EPUBModel.Instance.HtmlImages = new List<HtmlImage>();
            Dictionary<int, string> chapters = new Dictionary<int, string>();
            int chapter = 0;
            foreach (KeyValuePair<int, OPFItem> item in EPUBModel.Instance.Spine)
            {
                string path = LocalPath(item.Value.Source);
                string html;
                if (protectedBook)
                {
                    html = DecryptedText(path, key);
                    int number = chapter;
                    string chapterFolder = Path.GetDirectoryName(path);
                    html = ImageReference.Replace(html, m => m.Groups[1].Value + m.Groups[2].Value + ImageCopy(m.Groups[3].Value, chapterFolder, rootPath, folder, number, advanced) + m.Groups[2].Value);
                }
                else
                {
                    html = File.ReadAllText(path);
                }
                chapters.Add(chapter, html);
                chapter++;
            }
            return chapters;
        }

        /// <summary>
        /// The position in EPUBModel.Spine of the chapter a table of contents entry or a link points
        /// at (its part before '#': as the manifest writes it, an absolute path, or a path relative
        /// to the folder of the table of contents at tocPath), or -1.
        /// </summary>
        public static int IndexOf(string tocSource, string tocPath)
        {
            string file = tocSource.Split('#')[0];
            string full = ResolveTocSource(tocSource, tocPath);
            int position = 0;
            foreach (KeyValuePair<int, OPFItem> item in EPUBModel.Instance.Spine)
            {
                if (item.Value.rawSource == file || (full != null && string.Equals(Path.GetFullPath(LocalPath(item.Value.Source)), full, StringComparison.OrdinalIgnoreCase)))
                {
                    return position;
                }
                position++;
            }
            return -1;
        }

        /// <summary>
        /// The file system path of a spine source ("file://" + path).
        /// </summary>
        public static string LocalPath(string source)
        {
            return source.StartsWith("file://") ? source.Substring("file://".Length) : source;
        }

        private static string ResolveTocSource(string tocSource, string tocPath)
        {
            string file = Uri.UnescapeDataString(tocSource.Split('#')[0]);
            if (file != "" && Path.IsPathRooted(file))
            {
                return Path.GetFullPath(file);
            }
            if (string.IsNullOrEmpty(tocPath) || file == "")
            {
                return null;
            }
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(tocPath), file));
        }

        private static string DecryptedText(string path, string key)
        {
            string plain = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            SymetricDEncrypt.DecryptImgFile(path, plain, key);
            string text = File.ReadAllText(plain);
            File.Delete(plain);
            return text;
        }

        /// <summary>
        /// Returns the address the chapter is to use for the image src, or src unchanged when it
        /// is no file of the book.
        /// </summary>
        private static string ImageCopy(string src, string chapterFolder, string rootPath, string folder, int chapter, bool advanced)
        {
            if (src.StartsWith("data:", StringComparison.OrdinalIgnoreCase) || src.Contains("://"))
            {
                return src;
            }
            string source = Path.GetFullPath(Path.Combine(chapterFolder, Uri.UnescapeDataString(src.Split('#')[0])));
            if (!File.Exists(source))
            {
                source = Directory.GetFiles(rootPath, Path.GetFileName(source), SearchOption.AllDirectories).FirstOrDefault();
                if (source == null)
                {
                    return src;
                }
            }
            string target = Path.Combine(folder, Path.GetFileName(source));
            if (!EPUBModel.Instance.HtmlImages.Any(x => x.ChapterNo == chapter && x.ReferencePath == target))
            {
                HtmlImage image = new HtmlImage { ChapterNo = chapter, ReferencePath = target };
                if (!advanced)
                {
                    SymetricDEncrypt.DecryptImgFile(source, target, ReaderViewModel.Instance.cp_encryptKey);
                    image.ImageHtml = File.ReadAllBytes(target);
                }
                EPUBModel.Instance.HtmlImages.Add(image);
            }
            return new Uri(target).AbsoluteUri;
        }
    }
}
