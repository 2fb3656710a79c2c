using System.Collections.Generic;
using System.Linq;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;

namespace WinOfflineReader.ViewModel
{
    /// <summary>
    /// The book open in a reader and what the readers share about it.
    /// </summary>
    public class ReaderViewModel
    {
        private static ReaderViewModel _instance = null;

        public static ReaderViewModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ReaderViewModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// The book being opened or read.
        /// </summary>
        public BSBookModel Book = new BSBookModel();

        /// <summary>
        /// The key the open book's files are decrypted with.
        /// </summary>
        public string encryptKey;

        /// <summary>
        /// The key of a book under a chapter copy rule; empty for other books.
        /// </summary>
        public string cp_encryptKey;

        /// <summary>
        /// This computer's device id, sent with the server calls.
        /// </summary>
        public string physicalKey;

        /// <summary>
        /// The chapter on show, from 0.
        /// </summary>
        public int currPageIndex;

        /// <summary>
        /// The EPUB font chosen.
        /// </summary>
        public string font;

        /// <summary>
        /// Per book (dams id), the chapters already counted as read.
        /// </summary>
        public Dictionary<string, List<string>> Chpaters = new Dictionary<string, List<string>>();

        /// <summary>
        /// The number of chapters of the open EPUB.
        /// </summary>
        public int totalChapter()
        {
            return EPUBModel.Instance.DictChapters.Count;
        }

        /// <summary>
        /// The file of chapter index (from 0) of the open EPUB, as a local path.
        /// </summary>
        public string[] getPageContentByIndex(int index)
        {
            return new string[] { Spine.LocalPath(EPUBModel.Instance.Spine.ElementAt(index).Value.Source) };
        }
    }
}
