/*
 * Loads an EPUB's table of contents, chapters and related data into the shared EPUBModel,
 * OfflineModel and ReaderViewModel singletons, reports the outcome through events, and searches
 * chapter HTML in the background. Document first probes a JSON container. When that container
 * deserializes and ParseJsonToc succeeds, chapters come from JSON and completion fires. Otherwise
 * containerPath is switched to its .xml name and the OPF package is read: fixed-layout and video
 * books leave early, the manifest picks an advanced, nav or NCX table of contents, metadata and
 * spine are read, and a TOC object raises completion. ePubSearch matches a term in one chapter on
 * a BackgroundWorker and restarts when a new term arrives mid-search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using WinOfflineReader.Json;
using Newtonsoft.Json;
using System.Linq;
using System.Xml;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Enum;
using System.Windows;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Set containerPath and rootPath and subscribe to OnParseComplete and OnParseError before
    /// calling Document, because both events are invoked directly from its paths.
    /// </summary>
    class EPUB
    {
        /// <summary>
        /// Parser Delegates
        /// </summary>
        public delegate void EPUBParserCompletedHandler();
        /// <summary>
        /// Receives a short message such as "File not found" or "book format not support".
        /// </summary>
        public delegate void EPUBParserErrorHandler(String val);
        /// <summary>
        /// Raised only through TocCompleted, which is also handed to EPUBMedia and TOC as their
        /// completion callback.
        /// </summary>
        public event EPUBParserCompletedHandler OnParseComplete;
        public event EPUBParserErrorHandler OnParseError;


        public EPUB()
        {
        }
        /// <summary>
        /// contanner_xml path property
        /// </summary>
        public string containerPath
        {
            // Document may rewrite this path, replacing ".json" with ".xml" when the JSON
            // container is missing or fails, so after a call its extension shows which parser ran.
            get;
            set;
        }
        /// <summary>
        /// ContentFolder path Folder
        /// </summary>
        public string rootPath
        {
            // Joined to relative paths by plain string concatenation, as in rootPath +
            // container.file, so no separator is inserted between them.
            get;
            set;
        }
        /// <summary>
        /// Adv Epub Document
        /// </summary>
        public void Document()
        {
            String Version = "";
            // Only probes the JSON container: the deserialized result is discarded, and what
            // matters is whether deserializing throws. An exception or a missing file switches
            // containerPath to the .xml name, which skips the JSON loop below and reaches the XML
            // parser.
            if (File.Exists(containerPath))
            {
                //Read Json File Content
                String jsonFileContent = File.ReadAllText(containerPath);
                try
                {
                    //Desielize Json File Content
                    var result = JsonConvert.DeserializeObject<EpubContainerParser>(jsonFileContent);
                }
                catch (Exception) {
                    containerPath = containerPath.Replace(".json", ".xml");
                }
            }
            else
            {
                containerPath = containerPath.Replace(".json", ".xml");

            }
            // The file was checked above, so the body runs once: it breaks after ParseJsonToc
            // returns, or on an exception switches to .xml and continues, which makes the loop
            // condition false.
            while (Path.GetExtension(containerPath) == ".json")
            {
                //*Section A
                String JSONVal = "";
                if (File.Exists(containerPath))
                {
                    //Read Json File Content
                    JSONVal = File.ReadAllText(containerPath);
                    //Desielize Json File Content
                    EpubContainerParser Epubcontainer = JsonConvert.DeserializeObject<EpubContainerParser>(JSONVal);
                    try
                    {
                        //Parse Json TOC
                        ParseJsonToc(Epubcontainer);
                    }
                    catch (Exception ex)
                    {
                        containerPath = containerPath.Replace(".json", ".xml");
                        Console.WriteLine("Content.json File error" + ex.ToString());
                        continue;
                    }
                    break;
                }
                else
                {
                    //OnException
                    OnParseError("File not found");
                    return;
                }
            }
            // A .json path here means the JSON table of contents was read; the chapter dictionary
            // is then built from rootPath and completion is raised without touching the OPF XML.
            if (Path.GetExtension(containerPath) == ".json")
            {
                OfflineModel.Instance.EpubContents.Clear();
                //*Section B
                EPUBModel.Instance.DictChapters = Spine.ChapterHtmlDictionary("", (rootPath)); // dictionary
                //OnComplete
                TocCompleted();
                return;
            }


            #region XML Parser

            //*Section C
            //Fallback to Xml Should
            Container container = new Container(containerPath);


            //Check OPF File Exists
            if (!File.Exists(rootPath + container.file))
            {
                // container.file is the OPF path relative to rootPath; without that file nothing
                // below can run.
                OnParseError("File not found");
                return;
            }

            //*Section D


            XmlDocument opfDoc = new XmlDocument();
            XmlNamespaceManager nsmgr;


            //*OPF Xml Loading
            try
            {
                opfDoc.Load(rootPath + container.file);
            }
            catch (Exception ex)
            {
                // A malformed OPF falls back to a JSON file beside it, named by replacing ".opf"
                // with ".json", so "OEBPS/content.opf" becomes "OEBPS/content.json". The method
                // then finishes the same way as the JSON path above.
                Console.WriteLine("OPF Xml hace Some Error :: " + ex.ToString());
                //OVVERIDE THE PROPERITES
                EpubContainerParser tempEpubContainer = new EpubContainerParser();
                //Creating Root File
                tempEpubContainer.rootFiles = new RootFiles();
                //Creating New Root File Path for OPF
                tempEpubContainer.rootFiles.FullPath = container.file.Replace(".opf", ".json");
                tempEpubContainer.rootFiles.MediaType = container.mediaType;
                //Parse TOC File
                ParseJsonToc(tempEpubContainer);
                OfflineModel.Instance.EpubContents.Clear();
                EPUBModel.Instance.DictChapters = Spine.ChapterHtmlDictionary("", (rootPath));
                TocCompleted();
                return;
            }


            XmlNodeList xmlnodePackage;
            // The OPF default namespace is bound to the prefix opfNS because an unprefixed XPath
            // name only matches elements with no namespace.
            nsmgr = new XmlNamespaceManager(opfDoc.NameTable);
            nsmgr.AddNamespace("opfNS", opfDoc.DocumentElement.NamespaceURI);


            XmlNode package;

            package = opfDoc.SelectSingleNode("//opfNS:package", nsmgr);
            
            // The package element and its version attribute are read without checks, so a document
            // lacking either throws here.
            EPUBModel.Instance.Version = package.Attributes["version"].Value; //EPUB version Attribute

            //fixed-layout Loading

            for (int i = 0; i < package.ChildNodes.Count; i++)
            {
                // Scans the metadata children of package for a meta element with property
                // "rendition:layout". Text "pre-paginated" marks the book fixed-layout and raises
                // completion at once, skipping the table of contents, metadata and spine; any
                // other value, such as "reflowable", lets the scan go on.
                XmlNode cn = package.ChildNodes.Item(i);
                if (cn.Name == "metadata")
                {
                    for (int j = 0; j < cn.ChildNodes.Count; j++)
                    {
                        XmlNode cn1 = cn.ChildNodes.Item(j);

                        if (cn1.Name == "meta" && cn1.Attributes.Count != 0)
                        {
                            if (cn1.Attributes["property"] != null)
                            {
                                if (cn1.Attributes["property"].Value == "rendition:layout")
                                {
                                    Console.WriteLine("Layout :: " + cn1.InnerText);
                                    if (cn1.InnerText == "pre-paginated")
                                    {
                                        EPUBModel.Instance.isFixLayout = true;
                                        TocCompleted();
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }


            //Media Parsing
            if (package.InnerXml.IndexOf("<dc:type>Video</dc:type>") > 0 && package.InnerXml.IndexOf("<dc:format>application/x-ipcvideoncx+xml</dc:format>") > 0)
            {

                // A video book needs both strings to appear literally in the package's inner XML,
                // so other prefixes or spacing are not recognised. xmlPath is reset first so a
                // path left from an earlier book cannot pass the File.Exists check below.
                ReaderViewModel.Instance.Book.xmlPath = "";

                for (int i = 0; i < package.ChildNodes.Count; i++)
                {
                    XmlNode cn = package.ChildNodes.Item(i);
                    if (cn.Name == "manifest")
                    {
                        for (int j = 0; j < cn.ChildNodes.Count; j++)
                        {
                            Console.WriteLine(cn.ChildNodes.Item(j).Name);
                            // Each item child of the first manifest is expected to carry an id.
                            // index_page and cover_page both write mediaCoverPage, so whichever
                            // comes later in the manifest wins.
                            if (cn.ChildNodes.Item(j).Name == "item" && cn.ChildNodes.Item(j).Attributes["id"].Value == "videoSequence")
                                ReaderViewModel.Instance.Book.xmlPath = rootPath + container.parentContainer + cn.ChildNodes.Item(j).Attributes["href"].Value;
                            if (cn.ChildNodes.Item(j).Name == "item" && cn.ChildNodes.Item(j).Attributes["id"].Value == "index_page")
                                ReaderViewModel.Instance.Book.mediaCoverPage = rootPath + container.parentContainer + cn.ChildNodes.Item(j).Attributes["href"].Value;
                            if (cn.ChildNodes.Item(j).Name == "item" && cn.ChildNodes.Item(j).Attributes["id"].Value == "cover_page")
                                ReaderViewModel.Instance.Book.mediaCoverPage = rootPath + container.parentContainer + cn.ChildNodes.Item(j).Attributes["href"].Value;
                        }
                        break;
                    }
                }
                EPUBMedia em = new EPUBMedia();
                ReaderViewModel.Instance.Book.fileformat = BookType.VideoBook.Value;
                // The handler is attached before videoParsing runs; a book without the sequence
                // file completes at once without any video parsing.
                em.OnParseComplete += new EPUBMedia.EPUBParserCompletedHandler(TocCompleted);




                if (File.Exists(ReaderViewModel.Instance.Book.xmlPath))
                    em.videoParsing(ReaderViewModel.Instance.Book.xmlPath, (rootPath + container.parentContainer));
                else
                    TocCompleted();
                return;
            }

            //*Navigation Missing Tag Navlist
            xmlnodePackage = opfDoc.SelectNodes("//opfNS:item", nsmgr);

            //*Section E

            string href = string.Empty;
            string id = string.Empty;
            // Media type that marks the advanced table of contents in the manifest.
            string spShare = "application/x-ipcncx+xml"; // application/x-ipcncx+xml
            bool isAdv = false;
            string advTocPath = string.Empty;
            bool isNCX = false;
            string ncxTocpath = string.Empty;
            bool isNAV = false;
            string navTocpath = string.Empty;
            // Picks the table of contents from every manifest item in document order. An advanced
            // item ends the scan at once. An NCX item (id "ncx" or .ncx extension) or a nav item
            // (properties exactly "nav", so a list such as "nav scripted" does not match) is noted
            // and scanning goes on. A nav item clears isNCX, but a later NCX sets it again; the
            // choice below prefers nav anyway.
            foreach (XmlNode node in xmlnodePackage)
            {
                // Any item with a media-overlay attribute stops parsing with an error before a
                // parser is chosen.
                if(node.Attributes["media-overlay"] != null)
                {
                    OnParseError("book format not support");
                    return;
                }
                // id, href and media-type are read without checks, so every item must carry them.
                id = node.Attributes["id"].Value;
                string extn = "";
                // The extension is the part after the last dot of the file name, so "../toc.ncx"
                // yields "ncx".
                if (node.Attributes["href"].Value.Split('.').Count() > 1)
                    extn = Path.GetExtension(node.Attributes["href"].Value).TrimStart('.');
                string media_type = node.Attributes["media-type"].Value;
                string properties = string.Empty;

                // FL - Get properties for individual tags
                if ((node.Attributes["properties"] != null) && !(node.Attributes["properties"].ToString() == string.Empty))
                {
                    properties = node.Attributes["properties"].Value;
                }

                //To get advanced toc file path by its media type 
                if (spShare == media_type)
                {
                    href = node.Attributes["href"].Value;
                    isAdv = true;
                    advTocPath = rootPath + container.parentContainer + href;
                    break;
                }

                else if (id == "ncx" || extn == "ncx")
                {
                    href = node.Attributes["href"].Value;
                    isNCX = true;
                    ncxTocpath = rootPath + container.parentContainer + href;
                    continue;
                }
                else if (properties == "nav")
                {
                    href = node.Attributes["href"].Value;
                    isNAV = true;
                    isNCX = false;
                    navTocpath = rootPath + container.parentContainer + href;
                    continue;
                }
                else
                {
                    continue;
                }
            }
            // Order of preference is advanced, then nav, then NCX. The path is stored on EPUBModel
            // before each parser is made, since parser() takes no arguments. With none found,
            // IsToc, tocType and tocPath keep whatever values EPUBModel already held.
            if (isAdv)
            {
                EPUBModel.Instance.IsToc = true;
                EPUBModel.Instance.tocType = "adv";
                EPUBModel.Instance.tocPath = advTocPath;
                // for AdvanceToc
                AdvParser ap = new AdvParser();
                ap.parser();
            }
            else if (isNAV)
            {
                EPUBModel.Instance.IsToc = true;
                EPUBModel.Instance.tocType = "nav";
                EPUBModel.Instance.tocPath = navTocpath;
                NavParser np = new NavParser();
                np.parser();
            }
            else if (isNCX)
            {
                EPUBModel.Instance.IsToc = true;
                EPUBModel.Instance.tocType = "ncx";
                // href can only come from an NCX item here, because any nav match would have taken
                // the branch above, so this equals ncxTocpath.
                EPUBModel.Instance.tocPath = rootPath + container.parentContainer + href;
                NcxParser ncx = new NcxParser();
                ncx.parser();
            }
            // Metadata adds the dc prefix to nsmgr; Spine receives parsedTOC as it stands after
            // the chosen parser.
            Metadata metadata = new Metadata(opfDoc, nsmgr);
            Spine spine = new Spine(opfDoc, nsmgr, rootPath + container.parentContainer, EPUBModel.Instance.parsedTOC);
            GC.Collect();
            // Advanced books get their images decrypted before the TOC runs; the TOC is the last
            // step and raises completion through its event.
            if (EPUBModel.Instance.tocType == "adv")
            {
                // advance toc
                copyAvdImage(rootPath);
            }
            TOC toc = new TOC();
            toc.TocCompletedEvent += new TOC.TocCompleted(TocCompleted);
            toc.Execute(EPUBModel.Instance.tocPath);

            #endregion
        }

        /// <summary>
        /// json parsing
        /// </summary>
        private void ParseJsonToc(EpubContainerParser EpubToc)
        {
            // Reads the content JSON at rootPath + FullPath. If that file is missing and the text
            // before the first dot contains "json", one renamed path is tried; otherwise
            // OnParseError is raised and the method returns normally. On success it records
            // version and TOC type and replaces Spine and parsedTOC. For an NCX TOC without the
            // advanced flag it also fills both and builds tocList.
            String spurl = "";


            //Check the Json File Exits
            while (true)
            {
                if (File.Exists(rootPath + EpubToc.rootFiles.FullPath))
                {



                    //*Section F
                    //Read the Content.json File
                    string jsonval = File.ReadAllText(rootPath + EpubToc.rootFiles.FullPath);

                    //Deselizer the Content.json File
                    EpubContentParser Content = JsonConvert.DeserializeObject<EpubContentParser>(jsonval);

                    EPUBModel.Instance.Version = Content.OPFDocument.Version; //EPUB version Attribute
                    EPUBModel.Instance.tocType = Content.OPFDocument.Spine.TOC;
                    // AdvanceToc is converted from its string form; text other than "True" or
                    // "False", in any case, makes Convert.ToBoolean throw, which the loop in
                    // Document turns into the XML fallback.
                    bool enadv = Convert.ToBoolean(Content.OPFDocument.TOC.AdvanceToc.ToString());

                    // Fresh dictionaries drop entries from a previous book, even when the TOC type
                    // is not ncx and nothing is added below.
                    EPUBModel.Instance.Spine = new Dictionary<int, OPFItem>();
                    EPUBModel.Instance.parsedTOC = new Dictionary<int, string>();

                    //*Section F

                    //*Section G

                    spurl = EpubToc.rootFiles.FullPath.Substring(0, EpubToc.rootFiles.FullPath.LastIndexOf("/", EpubToc.rootFiles.FullPath.Length - 1) + 1);
                    Console.WriteLine("Stop here ");
                    // An NCX book with the advanced flag, or any other TOC type, leaves Spine and
                    // parsedTOC empty here.
                    if (EPUBModel.Instance.tocType == "ncx" & enadv)
                    {
                    }
                    else if (EPUBModel.Instance.tocType == "ncx")
                    {
                        // json parse for ncx
                        EPUBModel.Instance.IsToc = true;
                        if (Content.OPFDocument.TOC.NavMap.NavToc.Count > 0)
                        {
                            for (int i = 0; i < Content.OPFDocument.TOC.NavMap.NavToc.Count; i++)
                            {
                                // Keys are play orders, so a duplicate play order makes Add throw;
                                // in Document's loop that becomes the XML fallback.
                                EPUBModel.Instance.parsedTOC.Add(Content.OPFDocument.TOC.NavMap.NavToc[i].PlayOrder, Content.OPFDocument.TOC.NavMap.NavToc[i].SRC);
                            }
                            for (int i = 0; i < Content.OPFDocument.Spine.itemrefs.Count; i++)
                            {
                                // Takes the first manifest item with the itemref's id and media
                                // type application/xhtml+xml; an itemref pointing to any other
                                // type yields null, and the next line throws.
                                var itemrefsid = Content.OPFDocument.Manifest.Manifestitems.Where(x => x.Id == Content.OPFDocument.Spine.itemrefs[i].IdRef && x.MediaType == "application/xhtml+xml").FirstOrDefault();
                                var t = new OPFItem(itemrefsid.Id.ToString(), "file://" + rootPath + spurl + itemrefsid.Href, itemrefsid.Href.ToString());
                                // Spine is keyed by each itemref's Index, not its position in the
                                // list; duplicate indexes throw.
                                EPUBModel.Instance.Spine.Add(Convert.ToInt32(Content.OPFDocument.Spine.itemrefs[i].Index), t);
                            }
                            CreateTocList(Content);
                        }
                        else
                        {
                            //FL = No TOC
                            EPUBModel.Instance.IsToc = false;
                        }
                    }

                    break;
                }
                // Reached only when the content JSON does not exist.
                if (EpubToc.rootFiles.FullPath.Split('.')[0].Contains("json"))
                {
                    // Keeps the text before the first dot and replaces "json" with "opf" in it,
                    // for example "json/content.json" becomes "opf/content.json". The new name
                    // has no "json" before its first dot, so it is tried once and then reported.
                    EpubToc.rootFiles.FullPath = EpubToc.rootFiles.FullPath.Split('.')[0].Replace("json", "opf").ToString() + ".json";
                    continue;
                }
                else
                {
                    //FL = Full Path is not Exit
                    OnParseError("File not found");
                    return;
                }
            }
        }
        /// <summary>
        /// Flattens the JSON table of contents, up to three levels deep, into EPUBModel.tocList in
        /// depth-first order: each entry is followed by its children, tagged Level 1, 2 or 3. OpfId
        /// comes from the manifest XHTML item whose Href equals the source without its fragment, so
        /// "ch1.xhtml#s2" matches "ch1.xhtml". A source with no such item leaves null and throws on
        /// the Id read.
        /// </summary>
        private void CreateTocList(EpubContentParser Content)
        {
            if (Content.OPFDocument.TOC.NavMap.NavToc.Count > 0)
            {
                EPUBModel.Instance.tocList = new List<NavPoint>();
                List<NavPoint> tocList = new List<NavPoint>();
                for (int i = 0; i < Content.OPFDocument.TOC.NavMap.NavToc.Count; i++)
                {
                    NavPoint node = new NavPoint();
                    Json.TOC T1 = Content.OPFDocument.TOC.NavMap.NavToc[i];
                    var itemrefsid = Content.OPFDocument.Manifest.Manifestitems.Where(x => x.Href == T1.SRC.Split('#')[0] && x.MediaType == "application/xhtml+xml").FirstOrDefault();
                    node.ID = T1.ID;
                    node.Source = T1.SRC;
                    node.OpfId = itemrefsid.Id;
                    node.Title = T1.NavLabel;
                    node.Level = 1;
                    EPUBModel.Instance.tocList.Add(node);
                    if (T1.L1navPoint != null)
                    {
                        for (int j = 0; j < T1.L1navPoint.Count; j++)
                        {
                            NavPoint node1 = new NavPoint();
                            L1NavPoint T2 = T1.L1navPoint[j];
                            var itemrefsid1 = Content.OPFDocument.Manifest.Manifestitems.Where(x => x.Href == T2.SRC.Split('#')[0] && x.MediaType == "application/xhtml+xml").FirstOrDefault();
                            node1.ID = T2.ID;
                            node1.Source = T2.SRC;
                            node1.OpfId = itemrefsid1.Id;
                            node1.Title = T2.NavLabel;
                            node1.Level = 2;
                            EPUBModel.Instance.tocList.Add(node1);
                            if (T2.L2navPoint != null)
                            {
                                for (int k = 0; k < T2.L2navPoint.Count; k++)
                                {
                                    NavPoint node2 = new NavPoint();
                                    L2NavPoint T3 = T2.L2navPoint[k];
                                    var itemrefsid2 = Content.OPFDocument.Manifest.Manifestitems.Where(x => x.Href == T3.SRC.Split('#')[0] && x.MediaType == "application/xhtml+xml").FirstOrDefault();
                                    node2.ID = T3.ID;
                                    node2.Source = T3.SRC;
                                    node2.OpfId = itemrefsid2.Id;
                                    node2.Title = T3.NavLabel;
                                    node2.Level = 3;
                                    EPUBModel.Instance.tocList.Add(node2);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                EPUBModel.Instance.IsToc = false;
            }
        }

        /// <summary>
        /// image decrypt for adv toc
        /// </summary>
        private void copyAvdImage(String rootPath)
        {
            // For each HtmlImages entry, creates the directory of its ReferencePath and searches
            // rootPath and all its subfolders for files with the same name. Each image found is
            // decrypted into that directory with the reader's key, except paths containing
            // \assets\css\logo.png. Thumbnails in enhAssestsList are handled the same way, and
            // HTML files found for them are decrypted with DecryptFile; this second list is only
            // visited when HtmlImages is not empty. Any exception ends all copying and is only
            // logged.
            try
            {
                string refPath = "";
                if (EPUBModel.Instance.HtmlImages.Count > 0)
                {
                    for (int i = 0; i < EPUBModel.Instance.HtmlImages.Count; i++)
                    {
                        refPath = Path.GetDirectoryName(EPUBModel.Instance.HtmlImages.ElementAt(i).ReferencePath);
                        if (!Directory.Exists(refPath))
                            Directory.CreateDirectory(refPath);

                        DirectoryInfo di = new DirectoryInfo(rootPath);
                        FileInfo fi = new FileInfo(EPUBModel.Instance.HtmlImages.ElementAt(i).ReferencePath);
                        // Every file of that name anywhere under rootPath is written to the same
                        // target, so the last one found wins.
                        FileInfo[] fileList = di.GetFiles(fi.Name, SearchOption.AllDirectories);
                        foreach (FileInfo htmlFile in fileList)
                        {
                            String[] imgType = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                            // Extension comparison is exact and case-sensitive, so ".JPG" is not
                            // treated as an image.
                            if (imgType.Contains(htmlFile.Extension))
                            {
                                string targetPath = refPath + "\\" + Path.GetFileName(htmlFile.FullName);
                                if (htmlFile.FullName.IndexOf("\\assets\\css\\logo.png") < 0)
                                {
                                    Console.WriteLine("Image :" + targetPath.ToString());
                                    SymetricDEncrypt.DecryptImgFile(htmlFile.FullName, targetPath, ReaderViewModel.Instance.encryptKey);
                                }
                            }
                            else
                            {
                                Console.WriteLine("None of those ");
                            }
                        }
                    }
                    if (EPUBModel.Instance.enhAssestsList != null)
                    {
                        if (EPUBModel.Instance.enhAssestsList.Count > 0)
                        {
                            for (int i = 0; i < EPUBModel.Instance.enhAssestsList.Count; i++)
                            {
                                refPath = Path.GetDirectoryName(EPUBModel.Instance.enhAssestsList.ElementAt(i).ThumbSrc);
                                if (!Directory.Exists(refPath))
                                    Directory.CreateDirectory(refPath);

                                DirectoryInfo di = new DirectoryInfo(rootPath);
                                FileInfo fi = new FileInfo(EPUBModel.Instance.enhAssestsList.ElementAt(i).ThumbSrc);
                                FileInfo[] fileList = di.GetFiles(fi.Name, SearchOption.AllDirectories);
                                foreach (FileInfo htmlFile in fileList)
                                {
                                    String[] htmlType = { ".html", ".xhtml", ".htm" };
                                    String[] imgType = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
                                    if (imgType.Contains(htmlFile.Extension))
                                    {
                                        string targetPath = refPath + "\\" + Path.GetFileName(htmlFile.FullName);
                                        if (htmlFile.FullName.IndexOf("\\assets\\css\\logo.png") < 0)
                                        {
                                            Console.WriteLine("Image :" + targetPath.ToString());
                                            SymetricDEncrypt.DecryptImgFile(htmlFile.FullName, targetPath, ReaderViewModel.Instance.encryptKey);
                                        }
                                    }
                                    if (htmlType.Contains(htmlFile.Extension))
                                    {
                                        string targetPath = refPath + "\\" + Path.GetFileName(htmlFile.FullName);
                                        SymetricDEncrypt.DecryptFile(htmlFile.FullName, targetPath);
                                    }
                                    else
                                    {
                                        Console.WriteLine("None of those ");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine("ex " + ex.Message); }
        }

        /// <summary>
        /// Used as the completion callback for EPUBMedia and TOC as well as for the direct calls in
        /// Document.
        /// </summary>
        private void TocCompleted()
        {
            OnParseComplete();
        }

    }


}


namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Searches one chapter's HTML for a term on a BackgroundWorker. execute stores the term,
    /// content and chapter number in fields. Search then starts the worker, or, when it is busy,
    /// cancels it and lets SearchComplete restart it so the run reads the newest fields.
    /// searchCompletelyEvent receives the same searchList instance every time, and the next run
    /// clears it.
    /// </summary>
    public class ePubSearch
    {
        ArrayList lstHeader;
        private String SearchTerm = "";
        public int CurrentPage
        {
            get;
            private set;
        }
        /// <summary>
        /// DoWork runs StartSearch off the calling thread; RunWorkerCompleted runs SearchComplete,
        /// which may start the worker again.
        /// </summary>
        private BackgroundWorker bw;
        /// <summary>
        /// Set by Search when a term arrives mid-run and consumed once by SearchComplete.
        /// </summary>
        private bool searchAgain;
        private DoWorkEventArgs returnArgs;
        ObservableCollection<ePubSearchModel> searchList;
        private String htmlContent;
        /// <summary>
        /// One-based: StartSearch reads chapter chapterNo - 1 from the spine and from the title
        /// list.
        /// </summary>
        long chapterNo;
        public delegate void searchCompletely(ObservableCollection<ePubSearchModel> searchList);
        public event searchCompletely searchCompletelyEvent;
        public ePubSearch()
        {
            bw = new BackgroundWorker();
            bw.WorkerSupportsCancellation = true;
            bw.WorkerReportsProgress = true;
            bw.DoWork += new System.ComponentModel.DoWorkEventHandler(this.StartSearch);
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SearchComplete);
            searchList = new ObservableCollection<ePubSearchModel>();
            lstHeader = new ArrayList();
        }
        private void SearchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A search cancelled for a term given while busy starts again here, with the values
            // execute stored last; only the search of the last term reports its results.
            if (searchAgain)
            {
                searchAgain = false;
                bw.RunWorkerAsync();
                return;
            }
            // Raised without a subscriber check, so a handler must be attached before the first
            // search finishes.
            searchCompletelyEvent(searchList);
        }
        public void execute(string SearchTerm, string htmlContent, long chapterNo)
        {
            this.SearchTerm = SearchTerm;
            this.htmlContent = htmlContent;
            this.chapterNo = chapterNo;
            // While a search runs, its worker is adding to the results; it clears them itself when
            // it starts again.
            if (!bw.IsBusy) searchList.Clear();

            this.Search();

        }
        public void Search()
        {
            //First we will check to see if we are already searching.
            if (bw.IsBusy)
            {
                //We are we cancel the current query, the RunWorkerCompleted will fire when we cancel so the async call
                //will be made there. Because we are setting the “searchTerm” class level the search will use the new
                //values of the search term.
                searchAgain = true;
                bw.CancelAsync();
            }
            else
            {
                //If we are not already running a query we can start the search now.
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread and stops at the check inside the loop when cancellation is
        /// requested.
        /// </summary>
        private void StartSearch(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            searchList.Clear();

            //* Escape special character: the term is matched as plain text
            string SearchTerm = Regex.Escape(this.SearchTerm);
            //* End
            htmlContent = Regex.Replace(htmlContent, @"(\s)\s+", "$1");
            SearchTerm.ToLower().ToString();
            // htmlContent was collapsed just above, each run of two or more whitespace characters
            // becoming its first one, so "a \n\t b" becomes "a b". Match indexes refer to this
            // collapsed text, which is also kept in the field.
            MatchCollection mc = Regex.Matches(htmlContent.ToLower(), SearchTerm.ToLower().ToString(), RegexOptions.IgnoreCase);
            // SearchIndex counts down from the total match count, so with three matches the stored
            // results get 3, 2 and 1; matches skipped for a blank title or an exception do not
            // decrement it.
            int i = mc.Count;
            foreach (Match m in mc)
            {
                if (bw.CancellationPending) { e.Cancel = true; return; }
                List<int> indxArr = new List<int>();
                // The whitespace positions are rebuilt for every match and count spaces, newlines
                // and tabs only.
                for (int x = 0; x < htmlContent.Length; x++)
                {

                    if (htmlContent[x] == ' ' || htmlContent[x] == '\n' || htmlContent[x] == '\t')
                    {
                        indxArr.Add(x);
                    }
                }

                // start is the last whitespace index below m.Index - 1, or 0 when there is none.
                // In "the cat sat", a match of "sat" at 8 has whitespace at 3 and 7, so start is
                // 3. The snippet, up to 100 characters from there and trimmed, is "cat sat".
                int start = indxArr.Where(x => x < m.Index - 1).LastOrDefault();
                int end = indxArr.Where(x => x > m.Index + 1).FirstOrDefault();
                string _result = "";
                var length = htmlContent.Length - start;
                _result = htmlContent.Substring(start, length < 100 ? length : 100).Trim();
                Console.WriteLine("Result Text :" + _result.ToString());
                try
                {
                    // ElementAt takes the entry at position chapterNo - 1 in the dictionary's
                    // enumeration, not the key chapterNo - 1; an out-of-range chapter throws and
                    // is caught below, which drops that result.
                    string Source = EPUBModel.Instance.Spine.ElementAt(Convert.ToInt32(chapterNo - 1)).Value.rawSource;
                    string chapterTitle = ePubChapterTitle.Instance.getChapterTitle(Convert.ToInt32(chapterNo) - 1);
                    // Chapters with a blank title yield no results at all.
                    if (string.IsNullOrWhiteSpace(chapterTitle))
                    {
                        continue;
                    }
                    searchList.Add(new ePubSearchModel
                    {
                        SearchIndex = i,
                        resultText = _result.ToString(),
                        Chapter = chapterTitle,
                        ChapterVisibilty = OfflineModel.Instance.chapterVisibilty,
                        RelevencyVisibilty = OfflineModel.Instance.relevencyVisibilty,
                        visible = Visibility.Visible,
                        ChapterNo = chapterNo,
                        source = Source
                    });
                    i--;
                }
                catch (Exception ex) { Console.WriteLine("search exception " + ex.Message); }

            }

        }
    }
}
