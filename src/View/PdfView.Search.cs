using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using pdftron.PDF;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using TextSearch = pdftron.PDF.TextSearch;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The search panel of the PDF reader: the hits of the search text are listed in baseList as
    /// PDFSearchModel items (page, outline chapter, highlight, text around the hit).
    /// </summary>
    public partial class PdfView : UserControl
    {
        /// <summary>
        /// Opens the search panel, or closes it when it is open.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (searchGridBorder.IsVisible)
            {
                hideScreeens();
            }
            else
            {
                hideScreeens();
                searchGridBorder.Visibility = Visibility.Visible;
                SearchText.Focus();
            }
        }

        /// <summary>
        /// Searches the book for the search text. Empty text and stop words ("the", "and" ...) are
        /// refused; the hits of the previous search are taken off the pages first.
        /// </summary>
        public void Search()
        {
            string term = SearchText.Text.Trim();
            if (term == "" || stopWords.Contains(term.ToLower()))
            {
                Toast.Show(Properties.Resources.Please_enter_a_valid_search_term);
                return;
            }
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(ScholarInsightType.SEARCHBUTTONCLICK);
            }
            removeSearchHighlight();
            PDFSearch();
            if (OfflineModel.Instance.Scholar)
            {
                CCRInsightCall(baseList.HasItems ? ScholarInsightType.SEARCHFOUND : ScholarInsightType.SEARCHNOTFOUND);
            }
        }

        /// <summary>
        /// Lists the hits of the search text in baseList. With no text the list is put away but
        /// keeps its items, from which removeSearchHighlight finds the pages to clear.
        /// </summary>
        public void PDFSearch()
        {
            string term = SearchText.Text.Trim();
            if (term == "")
            {
                baseList.Visibility = Visibility.Collapsed;
                NoResult.Visibility = Visibility.Hidden;
                return;
            }
            PDFViewControl pdfViewControl = (PDFViewControl)PDFGrid.Children[0];
            ObservableCollection<PDFSearchModel> results = new ObservableCollection<PDFSearchModel>();
            using (TextSearch textSearch = new TextSearch())
            {
                int mode = (int)(TextSearch.SearchMode.e_highlight | TextSearch.SearchMode.e_ambient_string);
                if (textSearch.Begin(pdfViewControl.GetPDFDoc(), term, mode))
                {
                    TextSearch.ResultCode code;
                    do
                    {
                        int page = 0;
                        string resultText = "";
                        string ambientText = "";
                        Highlights highlights = new Highlights();
                        code = textSearch.Run(ref page, ref resultText, ref ambientText, highlights);
                        if (code == TextSearch.ResultCode.e_found)
                        {
                            results.Add(new PDFSearchModel { PageNo = page, ChapterNo = SearchChapterNo(page), highlights = highlights, resultText = ambientText });
                        }
                    }
                    while (code != TextSearch.ResultCode.e_done);
                }
            }
            baseList.ItemsSource = results;
            baseList.Visibility = Visibility.Visible;
            NoResult.Visibility = results.Count == 0 ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// The number of the top outline entry that starts at or before the page, 0 before the
        /// first one.
        /// </summary>
        private long SearchChapterNo(int page)
        {
            long chapter = 0;
            foreach (TreeViewItem item in sideView.TOC_Tree.Items)
            {
                pdftron.PDF.Bookmark bookmark = (pdftron.PDF.Bookmark)item.Tag;
                if (bookmark.GetAction().GetDest().GetPage().GetIndex() > page)
                {
                    break;
                }
                chapter++;
            }
            return chapter;
        }
    }
}
