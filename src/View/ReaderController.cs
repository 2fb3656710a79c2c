using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using WinOfflineReader.Enum;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Opens the book of ReaderViewModel.Book in a Document and moves its chapter index
    /// (ReaderViewModel.currPageIndex from 0, OfflineModel.curEPubChapter from 1).
    /// </summary>
    public class ReaderController
    {
        private readonly Document document;

        public ReaderController(Document document)
        {
            this.document = document;
        }

        /// <summary>
        /// Parses the unpacked book in Documents\&lt;ApplicationFolder&gt;\&lt;site&gt;\&lt;user&gt;\&lt;dams id&gt;\
        /// and shows it: a fixed-layout book in the document's EpubView, a video book is left to
        /// the reader view, any other in an EpubSPView. A parse error shows its message and
        /// returns to the shelf.
        /// </summary>
        public void loadReaderView()
        {
            BSBookModel book = ReaderViewModel.Instance.Book;
            string rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), OfflineModel.Instance.ApplicationFolder, book.site_id.ToString(), book.user_id, book.dams_id) + Path.DirectorySeparatorChar;
            ClearBook();
            EPUB epub = new EPUB();
            epub.containerPath = Path.Combine(rootPath, "META-INF", "container.json");
            epub.rootPath = rootPath;
            epub.OnParseComplete += () => parseCompleted(epub);
            epub.OnParseError += parseError;
            epub.Document();
        }

        /// <summary>
        /// The files of the chapter on show.
        /// </summary>
        public string[] getPageContentByIndex()
        {
            return ReaderViewModel.Instance.getPageContentByIndex(ReaderViewModel.Instance.currPageIndex);
        }

        public void gotoFirstPage()
        {
            SetChapter(0);
        }

        public void gotoLastPage()
        {
            SetChapter(ReaderViewModel.Instance.totalChapter() - 1);
        }

        /// <summary>
        /// chapter counts from 1.
        /// </summary>
        public void gotoPage(int chapter)
        {
            SetChapter(chapter - 1);
        }

        /// <summary>
        /// Goes to the chapter a table of contents source points at; an unknown one leaves the
        /// chapter as it is.
        /// </summary>
        public void navigateToPage(string source)
        {
            int position = Spine.IndexOf(source, EPUBModel.Instance.tocPath);
            if (position >= 0)
            {
                SetChapter(position);
            }
        }

        public void updateIndexPlus()
        {
            SetChapter(ReaderViewModel.Instance.currPageIndex + 1);
        }

        public void updateIndexMinus()
        {
            SetChapter(ReaderViewModel.Instance.currPageIndex - 1);
        }

        /// <summary>
        /// Moves to the chapter at this position, kept within the book.
        /// </summary>
        private void SetChapter(int position)
        {
            int last = ReaderViewModel.Instance.totalChapter() - 1;
            position = Math.Max(0, Math.Min(last, position));
            ReaderViewModel.Instance.currPageIndex = position;
            OfflineModel.Instance.curEPubChapter = position + 1;
        }

        /// <summary>
        /// What an earlier book left in EPUBModel, its page counts and its chapter index, are
        /// dropped before the next is parsed (a book never read opens at chapter index 0).
        /// </summary>
        private static void ClearBook()
        {
            OfflineModel.Instance.epubPageList.Clear();
            ReaderViewModel.Instance.currPageIndex = 0;
            EPUBModel model = EPUBModel.Instance;
            model.Title = null;
            model.Version = null;
            model.isFixLayout = false;
            model.tocType = null;
            model.tocPath = null;
            model.IsToc = false;
            model.DictChapters = new Dictionary<int, string>();
            model.Spine = new Dictionary<int, OPFItem>();
            model.parsedTOC = new Dictionary<int, string>();
            model.tocList = new List<NavPoint>();
            model.HtmlImages = new List<HtmlImage>();
            model.enhAssestsList = null;
        }

        private void parseCompleted(EPUB epub)
        {
            if (EPUBModel.Instance.isFixLayout)
            {
                // The parser stops at the layout; the pages still come from the spine.
                Container container = new Container(epub.containerPath);
                XmlDocument opfDoc = new XmlDocument();
                opfDoc.Load(epub.rootPath + container.file);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(opfDoc.NameTable);
                nsmgr.AddNamespace("opfNS", opfDoc.DocumentElement.NamespaceURI);
                new Spine(opfDoc, nsmgr, epub.rootPath + container.parentContainer, EPUBModel.Instance.parsedTOC);
                document.AddEpubView();
            }
            else if (ReaderViewModel.Instance.Book.fileformat != BookType.VideoBook.Value)
            {
                if (EPUBModel.Instance.DictChapters.Count == 0)
                {
                    parseError("");
                    return;
                }
                document.AddEpubSP();
            }
        }

        /// <summary>
        /// The parser's "book format not support" (media overlays) has its own message; other
        /// errors, and a book without chapters, show Book_Error.
        /// </summary>
        private void parseError(string message)
        {
            Toast.Show(message == "book format not support" ? Properties.Resources.format_not_support : Properties.Resources.Book_Error);
            ((Offline)Application.Current.MainWindow).CloseReader();
        }
    }
}
