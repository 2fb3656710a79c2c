/*
 * Holds one in-book search hit: its index, text, chapter and source, plus three WPF Visibility
 * properties a result list can bind to show or hide parts of the item.
 */
using System.Windows;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// One hit of the in-book search (ePubSearch).
    /// </summary>
    public class ePubSearchModel
    {
        public int SearchIndex { get; set; }
        public string resultText { get; set; }
        public string Chapter { get; set; }
        public long ChapterNo { get; set; }
        public string source { get; set; }
        public Visibility ChapterVisibilty { get; set; }
        public Visibility RelevencyVisibilty { get; set; }
        public Visibility visible { get; set; }
    }
}
