using System;
using System.Collections.Generic;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// The page count of every chapter for one layout: window and browser size, font, margin and
    /// zoom. The EPUB view caches these, so a layout seen before is not counted again.
    /// </summary>
    public class PageCalculateEventArgs : EventArgs
    {
        public double AppWidth { get; set; }
        public double AppHeight { get; set; }
        public double BrowserWidth { get; set; }
        public double BrowserHeight { get; set; }
        public string Font { get; set; }
        public int Margin { get; set; }
        public int ZoomIndex { get; set; }
        /// <summary>
        /// Pages per chapter, in spine order.
        /// </summary>
        public List<int> ListOfChapter { get; set; }
        public int MaxPage { get; set; }
        public int MaxChapter { get; set; }
        public bool IsBusy { get; set; }
        public bool IsErrorOccured { get; set; }
    }
}
