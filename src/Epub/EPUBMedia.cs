using System.IO;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// Reads a video book's sequence file into a VideoBook.
    /// </summary>
    class EPUBMedia
    {
        public delegate void EPUBParserCompletedHandler();
        public event EPUBParserCompletedHandler OnParseComplete;

        /// <summary>
        /// The video book read last.
        /// </summary>
        public static VideoBook VideoBook { get; private set; }

        /// <summary>
        /// Thumbnails in the sequence file are relative to contentPath; they are made absolute.
        /// </summary>
        public void videoParsing(string xmlPath, string contentPath)
        {
            VideoBook book = new VideoBook(xmlPath);
            foreach (MediaPoint point in book.MediaMap.Values)
            {
                if (!string.IsNullOrEmpty(point.ThumbSrc))
                {
                    point.ThumbSrc = Path.GetFullPath(Path.Combine(contentPath, point.ThumbSrc));
                }
            }
            VideoBook = book;
            if (OnParseComplete != null)
            {
                OnParseComplete();
            }
        }
    }
}
