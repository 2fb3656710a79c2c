// Stand-in for PDFTron: pdftron.PDF.TextSearch, the search of a document's text. The stand-in reads
// no text layer, so a search ends at once with nothing found.
using System;

namespace pdftron.PDF
{
    public class TextSearch : IDisposable
    {
        public enum ResultCode
        {
            e_done,
            e_found
        }

        [Flags]
        public enum SearchMode
        {
            e_highlight = 0x0020,
            e_ambient_string = 0x0040
        }

        /// <summary>Starts a search of pattern in doc (mode: SearchMode flags); false without a document.</summary>
        public bool Begin(PDFDoc doc, string pattern, int mode)
        {
            return doc != null;
        }

        /// <summary>
        /// Finds the next match: its page, text, surrounding text and, with e_highlight, its quads
        /// added to hlts. With no text layer the search is done at once.
        /// </summary>
        public ResultCode Run(ref int pageNumber, ref string resultString, ref string ambientString, Highlights hlts)
        {
            return ResultCode.e_done;
        }

        public void Dispose()
        {
        }
    }
}
