/*
 * Keeps the PDF reader's controls in step with the viewer and records reading activity.
 * setSelectedNoteImage marks the chosen colour swatch in the note or highlight palette.
 * LayoutChanged and pageChanged show or hide the previous and next arrows for swipe mode, and
 * pageChanged also refreshes the bookmark buttons, note icons and scroll bar for the new page.
 * When the Scholar flag is set, a page change first goes through CallInsight. CallInsight builds
 * the side view's table of contents once, maps the page to the nearest chapter or section title
 * and records an insight. The chapter count in that insight comes from GetChapterCount, which
 * remembers the titles each book has already reported, so its answer depends on earlier calls.
 */
using MahApps.Metro.Controls;
using pdftron.PDF;
using pdftron.PDF.Annots;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using Bookmark = pdftron.PDF.Bookmark;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for PdfView.xaml
    /// </summary>
    public partial class PdfView : UserControl
    {
        /// <summary>
        /// Marks one swatch as selected by giving it its "Sel" image and every other swatch in the
        /// same palette its "Nor" image. The note_color parameter hides the field of the same name,
        /// which is why the field is written through this. Colours are tried in a fixed order, and
        /// underline is tested only when no colour matched, against the underline argument rather
        /// than note_color. If nothing matches, every image and the field stay as they were.
        /// </summary>
        private void setSelectedNoteImage(string note_color, string underline, string type)
        {
            // The note palette has seven swatches, N1 to N7, while the highlight palette below has
            // six and no white entry. Any type other than "note" or "highlight" does nothing at
            // all.
            if (type == "note")
            {
                if (ColorCode.purple.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    // The field gets the position of the selected swatch: purple 1, lightBlue 2,
                    // lightGreen 3, yellow 4, red 5, underline 6 and white 7.
                    this.note_color = 1;
                }
                else if (ColorCode.lightBlue.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    this.note_color = 2;
                }
                else if (ColorCode.lightGreen.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    this.note_color = 3;
                }
                else if (ColorCode.yellow.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    this.note_color = 4;
                }
                else if (ColorCode.red.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    this.note_color = 5;
                }
                else if (ColorCode.white.Value == note_color)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel106.png", UriKind.RelativeOrAbsolute));
                    // White is the seventh swatch, so it sets 7 even though its branch is tested
                    // before underline's.
                    this.note_color = 7;
                }
                else if (ColorCode.underline.Value == underline)
                {
                    N1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    N2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    N3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    N4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    N5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    N6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel105.png", UriKind.RelativeOrAbsolute));
                    N7.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor106.png", UriKind.RelativeOrAbsolute));
                    this.note_color = 6;
                }
                // The edit insight is sent on every "note" call, whether or not a swatch matched.
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.NOTEEDIT);
                }
            }
            else if (type == "highlight")
            {
                // Highlight selection updates only the h images; unlike the note branch it leaves
                // the note_color field untouched.
                if (ColorCode.purple.Value == note_color)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                }
                else if (ColorCode.lightBlue.Value == note_color)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                }
                else if (ColorCode.lightGreen.Value == note_color)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                }
                else if (ColorCode.yellow.Value == note_color)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                }
                else if (ColorCode.red.Value == note_color)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor105.png", UriKind.RelativeOrAbsolute));
                }
                else if (ColorCode.underline.Value == underline)
                {
                    h1.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor100.png", UriKind.RelativeOrAbsolute));
                    h2.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor101.png", UriKind.RelativeOrAbsolute));
                    h3.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor102.png", UriKind.RelativeOrAbsolute));
                    h4.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor103.png", UriKind.RelativeOrAbsolute));
                    h5.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightNor104.png", UriKind.RelativeOrAbsolute));
                    h6.Source = new BitmapImage(new Uri("pack://application:,,,/Images/imgHighlightSel105.png", UriKind.RelativeOrAbsolute));
                }
                // As with notes, the highlight edit insight goes out whether or not a swatch
                // matched.
                if (OfflineModel.Instance.Scholar)
                {
                    CCRInsightCall(ScholarInsightType.HIGHLIGHTEDIT);
                }
            }
        }

        /// <summary>
        /// Recomputes the arrow grids after a layout change, using the control's own page number
        /// and presentation mode rather than an event argument. Any exception while reading the
        /// control is swallowed, so a layout pass never fails from here.
        /// </summary>
        private void LayoutChanged()
        {

            try
            {
                // The PDF control, when present, is the first child of PDFGrid; with no children
                // the whole block is skipped.
                PDFViewControl control = PDFGrid.Children.Count > 0 ? (PDFViewControl)PDFGrid.Children[0] : null;


                if (control != null)
                {
                    // Moves the previous-page arrow to the right of the open navigation bar with
                    // 10 units of gap. For a 250-wide bar the left margin becomes 260. The margin
                    // is not changed when the bar is closed.
                    if (control.IsNaviOpen)
                    {
                        prevgrid.Margin = new Thickness()
                        {
                            Left = 10 + control.NaviBarGrid.ActualWidth,
                            Top = 0,
                            Right = 0,
                            Bottom = 0
                        };
                    }

                    // Arrows appear only in swipe mode; every other view type hides both.
                    if (OfflineModel.Instance.PDFViewType == ReaderViewType.SWIPE.Value)
                    {
                        // There is no previous arrow on the first page.
                        if (control.GetCurrentPageNumber() == 1)
                            prevgrid.Visibility = Visibility.Hidden;
                        else
                            prevgrid.Visibility = Visibility.Visible;

                        // Next starts visible and is hidden by either of the two checks below.
                        nextPage.Visibility = Visibility.Visible;
                        if (control.GetCurrentPageNumber() == control.GetPageCount())
                            nextPage.Visibility = Visibility.Hidden;

                        // In the two facing modes the arrow also hides one page before the end.
                        // With 10 pages and page 9 current, 9 + 1 == 10 hides it.
                        if (control.GetCurrentPageNumber() + 1 == control.GetPageCount() && (control.getPresentationMode() == PDFViewWPF.PagePresentationMode.e_facing_cover
                           || control.getPresentationMode() == PDFViewWPF.PagePresentationMode.e_facing))
                            nextPage.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        prevgrid.Visibility = Visibility.Hidden;
                        nextPage.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception)
            {
            }
            // Runs after the try even when it threw, so focus returns to this view after every
            // layout change.
            this.Focus();
        }

        /// <summary>
        /// Handles a move to curPage. It records the Scholar insight first, then updates the
        /// arrows, bookmark buttons, note icons and scroll bar for that page. The arrow logic
        /// matches LayoutChanged but takes the page count and presentation mode from the viewer
        /// argument.
        /// </summary>
        private void pageChanged(PDFViewWPF viewer, int curPage)
        {
            if (OfflineModel.Instance.Scholar)
            {
                // Runs before the UI updates. CallInsight catches its own errors, so a failed
                // insight does not stop them.
                CallInsight(viewer, curPage);
            }

            if (OfflineModel.Instance.PDFViewType == ReaderViewType.SWIPE.Value)
            {
                if (curPage == 1)
                    prevgrid.Visibility = Visibility.Hidden;
                else
                    prevgrid.Visibility = Visibility.Visible;

                nextPage.Visibility = Visibility.Visible;
                if (curPage == viewer.GetPageCount())
                    nextPage.Visibility = Visibility.Hidden;

                // This is the same facing-mode rule as LayoutChanged. In e_facing or
                // e_facing_cover the arrow also hides when curPage is one before the last page.
                if (curPage + 1 == viewer.GetPageCount() && (viewer.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_facing_cover
                   || viewer.GetPagePresentationMode() == PDFViewWPF.PagePresentationMode.e_facing))
                    nextPage.Visibility = Visibility.Hidden;
            }
            else
            {
                prevgrid.Visibility = Visibility.Hidden;
                nextPage.Visibility = Visibility.Hidden;
            }

            // The command carries the page number and is asked whether that page is bookmarked;
            // the answer is kept in the bookmarked field.
            PDFBookmarkCommand obj1 = new PDFBookmarkCommand();
            obj1.action = PDFBookmarkEvent.AddBookmark.Value;
            obj1.page_no = curPage;

            bookmarked = obj1.getBookmark();


            // With the feature on, exactly one of the two bookmark buttons is visible. With it
            // off, only the add button is collapsed here.
            if (OfflineModel.Instance.bookmarkFeautureEnabled)
            {
                if (bookmarked)
                {
                    btnBookmarked.Visibility = Visibility.Visible;
                    btnBookmark.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnBookmarked.Visibility = Visibility.Collapsed;
                    btnBookmark.Visibility = Visibility.Visible;
                }
            }
            else
            {
                btnBookmark.Visibility = Visibility.Collapsed;
            }
            // Note icons are cleared and redrawn only when the collection holds at least one note
            // for any page.
            if (PDFViewModel.Instance.PdfNoteArrColl.Count > 0)
            {
                try
                {
                    
                    // Icons from the previous page are removed before checking whether the new
                    // page needs any, so a page without notes ends up with none.
                    RemoveNoteIcons();
                    PDFViewControl view = PDFGrid.Children.Count > 0 ? (PDFViewControl)PDFGrid.Children[0] : null;
                    // The page is read from the control, not from curPage, and NoteIconSet runs
                    // only if at least one note has that PageNo. Any exception here is swallowed,
                    // which leaves the icons removed.
                    if (PDFViewModel.Instance.PdfNoteArrColl.Where(x => x.PageNo == view.GetCurrentPageNumber()).Count() > 0)
                    {
                        NoteIconSet();
                    }

                }
                catch
                {
                }
            }
            // The scroll bar setting is skipped until the control is loaded. It then follows
            // swipeEnable: Auto when set, Hidden otherwise.
            if (this.IsLoaded)
            {
                PDFViewControl current_page = (PDFViewControl)PDFGrid.Children[0];
                if (current_page != null)
                {
                    if (swipeEnable)
                        current_page.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    else
                        current_page.Current_View.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Works out which chapter or section the reader is in and records a Scholar insight for
        /// curPage. The table of contents is built into sideView only on the first call and reused
        /// afterwards, and the lookup reads only its top two levels. Every error is caught and
        /// written to the console, and in that case no insight is recorded for the page.
        /// </summary>
        private void CallInsight(PDFViewWPF viewer, int curPage)
        {
            try
            {
                Console.WriteLine("Scholar Insight Call :: PDFVIEW");

                if (sideView == null)
                {
                    // Later calls skip this block and reuse the tree built here.
                    sideView = new PDFSideView();

                    // The document is locked while its bookmarks are walked and unlocked once the
                    // tree is filled.
                    viewer.GetDoc().Lock();
                    Bookmark topBookmark = viewer.GetDoc().GetFirstBookmark();
                    // When the first bookmark is not valid, the tree stays empty and the
                    // nearest-page lookup below falls back to its default entry.
                    if (topBookmark.IsValid())
                    {
                        double height = 150;
                        if (sideView != null)
                        {
                            // BuildTOC_Tree fills the tree's Items between BeginInit and EndInit.
                            // The height of 150 is passed through unchanged.
                            sideView.TOC_Tree.BeginInit();
                            BuildTOC_Tree(topBookmark, sideView.TOC_Tree.Items, height);
                            sideView.TOC_Tree.EndInit();
                        }
                    }

                    viewer.GetDoc().Unlock();
                }

                // Keys are page indexes taken from each bookmark's destination. A chapter is keyed
                // at its page and a section at its page plus 0.1, so a chapter and a section on
                // the same page get distinct keys. Each value carries a "CH::" or "SC::" prefix
                // that is stripped below. For example, a chapter on page 12 with sections on pages
                // 12 and 14 gives keys 12, 12.1 and 14.1.
                Dictionary<float, string> PageList = new Dictionary<float, string>();

                for (int i = 0; i < sideView.TOC_Tree.Items.Count; i++)
                {
                    TreeViewItem item = (TreeViewItem)sideView.TOC_Tree.Items[i];
                    Bookmark item_bookmark = (Bookmark)item.Tag;
                    // When two chapters start on the same page, only the first one in tree order
                    // is kept.
                    if (PageList.ContainsKey(item_bookmark.GetAction().GetDest().GetPage().GetIndex()) == false)
                    {
                        PageList.Add(item_bookmark.GetAction().GetDest().GetPage().GetIndex(), "CH::" + item.ToolTip.ToString());
                    }

                    if (item.Items.Count > 0)
                    {
                        for (int j = 0; j < item.Items.Count; j++)
                        {
                            TreeViewItem subItem = (TreeViewItem)item.Items[j];
                            Bookmark subItem_bookmark = (Bookmark)subItem.Tag;
                            // TryAdd likewise keeps only the first section on a page. Levels below
                            // the sections are not read.
                            PageList.TryAdd(subItem_bookmark.GetAction().GetDest().GetPage().GetIndex() +.1f, "SC::" + subItem.ToolTip.ToString());
                        }
                    }
                }

                
                // Picks the entry whose page is nearest to curPage in either direction, so it can
                // be a later chapter. With chapters at pages 12 and 25 and curPage 20, page 25
                // wins (distance 5 against 8). The cast to long drops the .1, so a subsection ties
                // with a chapter on the same page. OrderBy is stable, so the chapter wins that tie
                // because it was added first. A PDF without bookmarks has no entries and reports an
                // empty chapter title, as the EPUB reader does for a chapter without one.
                KeyValuePair<float, string> item1 = PageList.OrderBy(x => Math.Abs((long)x.Key - curPage)).DefaultIfEmpty(new KeyValuePair<float, string>(0, "CH::")).First();
                var InsightData = new ScholarInsightModel();

                var submenu = "";
                // Both prefixes are four characters long and every value, including the fallback,
                // starts with one, so Substring(0, 4) always has enough characters. Both branches
                // set the same metric type and strip the prefix the same way.
                if (item1.Value.Substring(0, 4) == "SC::")
                {
                    submenu = item1.Value.Remove(0, 4).ToString();
                    InsightData.MetricType = ScholarInsightType.ITEMREQUEST.Value;
                }
                else if (item1.Value.Substring(0, 4) == "CH::")
                {
                    submenu = item1.Value.Remove(0, 4).ToString();
                    InsightData.MetricType = ScholarInsightType.ITEMREQUEST.Value;
                }

                // The book's identity and format come from the book open in the reader.
                InsightData.DamsId = ReaderViewModel.Instance.Book.dams_id;
                InsightData.UserId = ReaderViewModel.Instance.Book.user_id;
                InsightData.SiteId = ReaderViewModel.Instance.Book.site_id;
                InsightData.FileFormat = ReaderViewModel.Instance.Book.fileformat;
                InsightData.Event_type = ScholarInsightType.PDFVIEW.Value;

                InsightData.EventTime = DateConversion.Instance.Millis;
                // The shelf entry is matched on both dams_id and site_id. If none matches, book is
                // null, the next line throws into the catch below, and no insight is recorded.
                var book = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
                String isbn = book.ISBN10.ToString();
                // ISBN13 is used when ISBN10 is "0" or empty.
                if (isbn == "0" || String.IsNullOrEmpty(isbn)) { isbn = book.ISBN13.ToString(); }

                InsightData.Isbn = isbn;
                InsightData.TenantId = OfflineModel.Instance.TenantId;
                InsightData.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
                // GetChapterCount records submenu as seen for this book. It reports 1 only on the
                // first page change that lands in this title and 0 on every later one.
                InsightData.ChapterCount = GetChapterCount(ReaderViewModel.Instance.Book.dams_id, submenu);
                InsightData.PublishDate = book.published_date_str;
                InsightData.InstitutionId = book.institution_id;
                // The user type is taken from the first account only.
                InsightData.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
                // The same title fills both the chapter field and the section field.
                InsightData.ChapterTitle = submenu;
                InsightData.SectitonTitle = submenu;
                // PageNumber is the viewer's page, while the display number adds 1 to the reader's
                // currPageIndex.
                InsightData.PageNumber = "" + curPage;
                InsightData.PageDiplayNumber = "" + (ReaderViewModel.Instance.currPageIndex + 1);
                InsightData.SearchKeyword = "";
                InsightData.AppUUID = ReaderViewModel.Instance.encryptKey;
                InsightData.SessionID = OfflineModel.Instance.SessionId;
                // The model is both assigned to the command and passed to SetOfflineInsight.
                ScholarInsightCommand obj = new ScholarInsightCommand();
                obj.DataModel = InsightData;
                obj.SetOfflineInsight(InsightData);
                // The resolved title is also kept on OfflineModel as the current chapter name once
                // the insight has been handed off.
                OfflineModel.Instance.ChapterName = submenu;
            }
            catch (Exception e) {
                Console.WriteLine("Error--::" + e.ToString());
            }
        }

        /// <summary>
        /// Returns "1" the first time chapterTitle is seen for dams_id and "0" on every later call
        /// with the same pair, recording each new title in ReaderViewModel.Instance.Chpaters. For
        /// example, "Intro", then "Intro", then "Ch 2" for the same book give "1", "0", "1". Titles
        /// are compared exactly, and an empty title counts as a title too.
        /// </summary>
        private String GetChapterCount(String dams_id, String chapterTitle)
        {
            int count = 0;
            if (ReaderViewModel.Instance.Chpaters != null)
            {

                // A book seen for the first time gets a new list holding this title.
                if (ReaderViewModel.Instance.Chpaters.ContainsKey(dams_id))
                {
                    List<String> chpaterList = ReaderViewModel.Instance.Chpaters[dams_id];
                    if (chpaterList.Contains(chapterTitle))
                    {
                        count = 0;
                    }
                    else
                    {
                        count = 1;
                        // The list is the one held in the dictionary, so adding to it already
                        // updates the entry.
                        chpaterList.Add(chapterTitle);
                        ReaderViewModel.Instance.Chpaters[dams_id] = chpaterList;
                    }
                }
                else
                {
                    List<String> chpaterList = new List<string>();
                    chpaterList.Add(chapterTitle);
                    ReaderViewModel.Instance.Chpaters.Add(dams_id, chpaterList);
                    count = 1;
                }
            }
            else {
                List<String> chpaterList = new List<string>();
                chpaterList.Add(chapterTitle);
                ReaderViewModel.Instance.Chpaters.Add(dams_id, chpaterList);
                count = 1;
            }
            
            // The count goes back as a string because the insight model stores it as text.
            return "" + count;
        }
    }
}
