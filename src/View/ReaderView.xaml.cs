/*
 * Hosts the EPUB reader over the shelf and connects a toolbar, a bottom bar, a book panel and the
 * page host doc. The constructor wires their events. Loaded runs once: it parses the book through
 * doc.loadReaderView, then sets the bars up for a video, fixed-layout or reflowable book. The
 * position shown is either a chapter number or a page count derived from
 * OfflineModel.epubPageList. Every jump first pushes the current place onto epubHistory, resets
 * OfflineModel.gotoPage, then asks doc to move. Much of the state is shared through the
 * OfflineModel, ReaderViewModel and EPUBModel singletons and this class's static flags.
 * CloseReaderView resets that state before handing back to the main window.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Gecko;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Epub;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The EPUB reader over the shelf (in Offline.ViewGrid): toolbar, book panel (contents,
    /// bookmarks, highlights and notes, search, media), the page host Document, and the bottom
    /// bar. It wires the page view's events to these, and hands back to the shelf through
    /// Offline.CloseReader.
    /// </summary>
    public partial class ReaderView : UserControl
    {
        /// <summary>
        /// True while the book panel is open; the page view places its note popup by it.
        /// </summary>
        public static bool IsTocVisible;
        /// <summary>
        /// Set while the citation or the settings is open; a click in the page closes them.
        /// </summary>
        public static bool isCitationShown;
        /// <summary>
        /// Set when the settings window is shown. It is cleared when that window closes or when a
        /// click in the page closes it.
        /// </summary>
        public static bool isSettingsShown;

        /// <summary>
        /// Raised when the book panel opens or closes.
        /// </summary>
        public event EventHandler BookPanelVisibleChanged;

        /// <summary>
        /// Only one settings window exists at a time. This is null while none is open, and the
        /// window's Closed handler sets it back to null.
        /// </summary>
        private ePubSettingsView settings;
        /// <summary>
        /// Loaded can fire again whenever the control re-enters the visual tree. This flag keeps
        /// the book from being parsed twice.
        /// </summary>
        private bool started;
        /// <summary>
        /// True only while UpdatePosition writes the slider, so the slider's mouse-up handler
        /// ignores those moves.
        /// </summary>
        private bool updatingSlider;
        /// <summary>
        /// The last term searched. It reaches the page view through OfflineModel.currentSearch only
        /// when a hit is chosen.
        /// </summary>
        private string searchTerm = "";

        public ReaderView()
        {
            InitializeComponent();
            // The initial theme resources are merged here. settings_ModeChangedEvent later
            // replaces them.
            Resources.MergedDictionaries.Add(ePubResourceChecking.Instance.getResource());
            // Listens for FullScreenEvent bubbling up from the toolbar and also for the one
            // CloseReaderView raises itself, so the toggle can follow both.
            AddHandler(RToolBar.FullScreenEvent, new RoutedEventHandler(FullScreen_Changed));

            rtoolbar.btnShelf.Click += (s, e) => CloseReaderView();
            rtoolbar.btnToc.Click += (s, e) => ShowBookPanel(rtoolbar.btnToc.IsChecked == true);
            rtoolbar.btnBookmark.Click += btnBookmark_Click;
            rtoolbar.btnPrint.Click += (s, e) => doc.print();
            rtoolbar.btnCitation.Click += btnCitation_Click;
            rtoolbar.btnSettings.Click += btnSettings_Click;
            rtoolbar.btnPlay.Click += (s, e) => doc.playAudio();
            rtoolbar.btnPause.Click += (s, e) => doc.pauseAudio();
            rtoolbar.btnStop.Click += (s, e) => doc.stopAudio();
            // The volume is passed as the slider value truncated to an int, in text form.
            rtoolbar.volumeSlider.ValueChanged += (s, e) => doc.volumeChange(((int)e.NewValue).ToString());
            rtoolbar.btnZoomIn.Click += (s, e) => doc.zoomIn();
            rtoolbar.btnZoomOut.Click += (s, e) => doc.zoomOut();
            rbottombar.btnPrevious.Click += (s, e) => PreviousChapter();
            rbottombar.btnNext.Click += (s, e) => NextChapter();
            rbottombar.pageSlider.PreviewMouseLeftButtonUp += pageSlider_PreviewMouseLeftButtonUp;
            rbottombar.backtochapterLabel.MouseLeftButtonUp += backtochapterLabel_MouseLeftButtonUp;

            doc.EPUBLoadedEvent += doc_EPUBLoadedEvent;
            // A completed load stops the progress ring; an unfinished one keeps it spinning.
            doc.loadingCompletedEvent += completed => progressRing.IsActive = !completed;
            doc.OnLoadFinishedEvent += (s, e) =>
            {
                progressRing.IsActive = false;
                UpdatePosition();
            };
            doc.HandleVisibilityEvent += doc_HandleVisibilityEvent;
            // Several page-view events end in UpdatePosition, so the slider and the position text
            // follow every page turn and load.
            doc.horizontalSliderMarking += UpdatePosition;
            doc.currentPagePositionEvent += toLastPage => UpdatePosition();
            doc.LastPageEvent += UpdatePosition;
            doc.DocumentClickedEvent += doc_DocumentClickedEvent;
            doc.readerToGalleryEvent += doc_readerToGalleryEvent;
            // A null item is passed on as a null source.
            mediaList.EnhAncillaryEvent += item => mediaView.ShowMedia(item == null ? null : item.Src, true);
            // BookmarkViewModel is a singleton that outlives this view. The handler is removed on
            // Unloaded so the singleton stops calling into a closed reader.
            BookmarkViewModel.Instance.PropertyChanged += Bookmarks_PropertyChanged;
            Unloaded += (s, e) => BookmarkViewModel.Instance.PropertyChanged -= Bookmarks_PropertyChanged;
        }

        private bool FixedLayout
        {
            get { return EPUBModel.Instance.isFixLayout; }
        }

        /// <summary>
        /// Opens the book once: parses it and shows it, or the index page of a video book.
        /// </summary>
        private void ReaderView_Loaded(object sender, RoutedEventArgs e)
        {
            if (started)
            {
                return;
            }
            started = true;
            // The shelf keeps the kind of its own search in currentSearch, which the pages read as
            // the reader's search term: the reader starts with none.
            OfflineModel.Instance.currentSearch = null;
            BSBookModel book = ReaderViewModel.Instance.Book;
            rtoolbar.txtTitle.Text = book.title;
            rtoolbar.btnBookmark.Visibility = OfflineModel.Instance.bookmarkFeautureEnabled ? Visibility.Visible : Visibility.Collapsed;
            rtoolbar.btnPrint.Visibility = OfflineModel.Instance.printFeautureEnabled ? Visibility.Visible : Visibility.Collapsed;
            // The ring is shown around the synchronous load. The loading events from doc can also
            // switch it later.
            progressRing.IsActive = true;
            doc.loadReaderView();
            progressRing.IsActive = false;
            if (Parent == null)
            {
                // The book could not be opened and the shelf is back.
                return;
            }

            // A video book gets only the shelf button and its cover in the media view. It returns
            // before the contents, media and highlights are loaded.
            if (book.fileformat == BookType.VideoBook.Value)
            {
                if (EPUBMedia.VideoBook != null)
                {
                    rtoolbar.txtTitle.Text = EPUBMedia.VideoBook.Title;
                }
                ShowOnlyShelfButton();
                mediaView.ShowMedia(book.mediaCoverPage, false);
                return;
            }
            if (FixedLayout)
            {
                ShowOnlyShelfButton();
                rtoolbar.fixedLayoutPanel.Visibility = Visibility.Visible;
                rbottombar.pageSlider.Visibility = Visibility.Hidden;
                rbottombar.btnPrevious.Content = Properties.Resources.Epub_PreviousPage;
                rbottombar.btnNext.Content = Properties.Resources.Epub_NextPage;
                // The outer columns of pageGrid are collapsed to zero width for a fixed-layout
                // book.
                pageGrid.ColumnDefinitions[0].Width = new GridLength(0);
                pageGrid.ColumnDefinitions[2].Width = new GridLength(0);
                // In fixed layout the position follows the pages shown by Offline.epubView rather
                // than the reflowable page view's events.
                Offline.epubView.PageShown += UpdatePosition;
                return;
            }

            foreach (NavPoint point in EPUBModel.Instance.tocList)
            {
                // Entries are indented by level: level 1 gets a left padding of 2, and level 3
                // gets (3 - 1) * 15 + 2 = 32. Tag keeps the NavPoint that
                // tocList_MouseLeftButtonUp navigates to.
                tocList.Items.Add(new ListBoxItem { Content = point.Title, Tag = point, Padding = new Thickness((point.Level - 1) * 15 + 2, 2, 2, 2) });
            }
            // The media tab appears only when the book has enhanced assets.
            if (EPUBModel.Instance.enhAssestsList != null && EPUBModel.Instance.enhAssestsList.Count > 0)
            {
                mediaList.TocThumbList = new ObservableCollection<EnhancedThumbModel>(EPUBModel.Instance.enhAssestsList);
                mediaList.selectedTab("all");
                mediaTab.Visibility = Visibility.Visible;
            }
            DBQueryManager.Instance.epubGetHighlights();
        }

        /// <summary>
        /// A fixed-layout or video book has no contents, bookmarks, settings or printing here.
        /// </summary>
        private void ShowOnlyShelfButton()
        {
            rtoolbar.btnToc.Visibility = Visibility.Collapsed;
            rtoolbar.btnBookmark.Visibility = Visibility.Collapsed;
            rtoolbar.btnPrint.Visibility = Visibility.Collapsed;
            rtoolbar.btnSettings.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The page view exists now: its keys, bookmark state and slider reach the bars.
        /// </summary>
        private void doc_EPUBLoadedEvent(object sender, RoutedEventArgs e)
        {
            EpubSPView view = doc.epubsp;
            // The bookmark toggle follows the page view's report of whether the visible part is
            // bookmarked.
            view.bookmarkEvent += bookmarked => rtoolbar.btnBookmark.IsChecked = bookmarked;
            view.leftKeyClicked += doc.PreviousPage;
            view.rightKeyClicked += doc.NextPage;
            view.SliderShowing += show => rbottombar.pageSlider.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            view.sliderUpdationEvent += UpdatePosition;
            // Bookmarks are loaded once the page view exists, because the check of the visible
            // page needs it.
            RunBookmarkCommand(BookmarkEvent.GETALLBOOKMARK.Value, null);
        }

        private void Bookmarks_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names act as signals here. GETALLBOOKMARK reloads and rechecks the toggle,
            // and "BookmarkArrColl" only rebinds the list.
            if (e.PropertyName == BookmarkEvent.GETALLBOOKMARK.Value)
            {
                RunBookmarkCommand(BookmarkEvent.GETALLBOOKMARK.Value, null);
                if (doc.epubsp != null)
                {
                    doc.epubsp.bookmarkCheck();
                }
            }
            else if (e.PropertyName == "BookmarkArrColl")
            {
                bookmarkList.ItemsSource = BookmarkViewModel.Instance.BookmarkArrColl;
            }
        }

        private void RunBookmarkCommand(string action, Bookmark item)
        {
            BookmarkCommand command = new BookmarkCommand();
            command.action = action;
            command.item = item;
            command.execute();
            // The list is rebound after every command, so it shows whatever collection
            // BookmarkArrColl holds once the command has run.
            bookmarkList.ItemsSource = BookmarkViewModel.Instance.BookmarkArrColl;
        }

        #region Position

        /// <summary>
        /// In swipe mode, once pages are counted, the page from the start of the book; otherwise
        /// the chapter number.
        /// </summary>
        private bool PagesKnown
        {
            // For example, with epubPageList [5, 8, 3] in swipe mode, the sum 16 is above 0, so
            // positions are pages. With all zeros, or in scroll mode, they are chapters.
            get { return OfflineModel.Instance.epubSwipeMode && OfflineModel.Instance.epubPageList.Sum() > 0; }
        }

        private int PagesBefore(int chapter)
        {
            // chapter counts from 1. With [5, 8, 3], PagesBefore(3) sums the first two counts, 5 +
            // 8 = 13, and PagesBefore(1) is 0.
            return OfflineModel.Instance.epubPageList.Take(chapter - 1).Sum();
        }

        private int CurrentPosition()
        {
            if (PagesKnown)
            {
                // An offset of 0 counts as the chapter's first page. Chapter 3 at offset 2 gives
                // 13 + 2 = 15.
                return PagesBefore(OfflineModel.Instance.curEPubChapter) + Math.Max(1, OfflineModel.Instance.EPubPageOffset);
            }
            return OfflineModel.Instance.curEPubChapter;
        }

        private void UpdatePosition()
        {
            // The total is all pages counted (16 in the example) or the number of chapters.
            int total = PagesKnown ? OfflineModel.Instance.epubPageList.Sum() : ReaderViewModel.Instance.totalChapter();
            int current = CurrentPosition();
            updatingSlider = true;
            // The maximum is kept at least 1 so an empty count still gives the slider a valid
            // range.
            rbottombar.pageSlider.Maximum = Math.Max(1, total);
            rbottombar.pageSlider.Value = current;
            updatingSlider = false;
            rbottombar.TxtChapterOf = current.ToString();
            rbottombar.txtTotal.Text = total.ToString();
        }

        /// <summary>
        /// Goes to the slider's page (swipe mode, pages counted) or chapter.
        /// </summary>
        private void pageSlider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Nothing happens without the reflowable page view, as in a fixed-layout or video
            // book.
            if (updatingSlider || doc.epubsp == null)
            {
                return;
            }
            int target = (int)rbottombar.pageSlider.Value;
            // Releasing the slider where it already stands makes no jump and adds no history
            // entry.
            if (target == CurrentPosition())
            {
                return;
            }
            PushHistory();
            if (PagesKnown)
            {
                int chapter = 1;
                // This finds the chapter holding the target page. For target 15 with [5, 8, 3], it
                // moves past chapter 1 (5 < 15) and chapter 2 (13 < 15) and stops at 3, giving
                // offset 15 - 13 = 2. For target 13, it stops at chapter 2 because 13 < 13 fails,
                // giving offset 13 - 5 = 8, the last page of chapter 2.
                while (chapter < OfflineModel.Instance.epubPageList.Count && PagesBefore(chapter + 1) < target)
                {
                    chapter++;
                }
                OfflineModel.Instance.EPubPageOffset = target - PagesBefore(chapter);
                // doc.SliderPage is told whether the target lies in another chapter than the one
                // shown.
                bool otherChapter = chapter != OfflineModel.Instance.curEPubChapter;
                OfflineModel.Instance.curEPubChapter = chapter;
                doc.SliderPage(otherChapter);
            }
            else
            {
                // Without counted pages, the slider value is a chapter number from 1.
                OfflineModel.Instance.gotoPage = 0;
                doc.gotoPage(target);
            }
        }

        #endregion

        #region History

        /// <summary>
        /// Remembers where the reader is before a jump; the page view then offers "back to" it.
        /// </summary>
        private void PushHistory()
        {
            // The entry stores both the chapter and the position as shown, so going back can
            // restore either.
            OfflineModel.Instance.epubHistory.Add(new HistoryModel
            {
                chapterNo = OfflineModel.Instance.curEPubChapter,
                pageNo = CurrentPosition()
            });
        }

        private void backtochapterLabel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a HistoryModel in the label's Tag is acted on; any other Tag is ignored.
            HistoryModel entry = rbottombar.backtochapterLabel.Tag as HistoryModel;
            if (entry == null || doc.epubsp == null)
            {
                return;
            }
            doc.epubsp.fromToc = true;
            // With counted pages, the page within the chapter is restored: an entry at position 15
            // in chapter 3 gives 15 - 13 = 2. Otherwise the jump goes to the chapter start.
            OfflineModel.Instance.gotoPage = PagesKnown ? entry.pageNo - PagesBefore(entry.chapterNo) : 0;
            doc.gotoPage(entry.chapterNo);
        }

        #endregion

        #region Navigation

        private void btnPrevPage_Click(object sender, RoutedEventArgs e)
        {
            doc.PreviousPage();
            // The position shown is refreshed after the turn.
            UpdatePosition();
        }

        private void btnNextPage_Click(object sender, RoutedEventArgs e)
        {
            doc.NextPage();
            UpdatePosition();
        }

        /// <summary>
        /// The chapter before the one shown; none before the first.
        /// </summary>
        private void PreviousChapter()
        {
            // A fixed-layout book moves by page. A reflowable one moves back only when the chapter
            // index is above 0.
            if (FixedLayout)
            {
                doc.fixLauoutPreviousPage();
            }
            else if (doc.epubsp != null && ReaderViewModel.Instance.currPageIndex > 0)
            {
                doc.PreviousChapter();
            }
        }

        /// <summary>
        /// The chapter after the one shown; none after the last.
        /// </summary>
        private void NextChapter()
        {
            if (FixedLayout)
            {
                doc.fixLauoutNextPage();
            }
            else if (doc.epubsp != null && ReaderViewModel.Instance.currPageIndex < ReaderViewModel.Instance.totalChapter() - 1)
            {
                doc.NextChapter();
            }
        }

        private void tocList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = tocList.SelectedItem as ListBoxItem;
            if (item == null || doc.epubsp == null)
            {
                return;
            }
            NavPoint point = (NavPoint)item.Tag;
            PushHistory();
            OfflineModel.Instance.gotoPage = 0;
            // The NavPoint's Source is the table-of-contents target that doc resolves to a
            // chapter.
            doc.navigateToEpubPage(point.Source);
        }

        /// <summary>
        /// A link inside the book ("file:" address) opens its chapter at its anchor.
        /// </summary>
        private void doc_DocumentClickedEvent(string target)
        {
            // Only "file:" addresses are followed; empty and other links are ignored here.
            if (string.IsNullOrEmpty(target) || !target.StartsWith("file:"))
            {
                return;
            }
            Uri link = new Uri(target);
            PushHistory();
            OfflineModel.Instance.gotoPage = 0;
            // The target is the link's local path followed by its fragment, including the '#'.
            doc.navigateToEpubPage(link.LocalPath + link.Fragment);
        }

        private void bookmarkList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Bookmark bookmark = bookmarkList.SelectedItem as Bookmark;
            if (bookmark == null)
            {
                return;
            }
            PushHistory();
            // The chosen bookmark is stored in OfflineModel before the jump to its chapter.
            OfflineModel.Instance.SelectedEpubBookmark = bookmark;
            OfflineModel.Instance.gotoPage = 0;
            doc.gotoPage(bookmark.chapter_number);
        }

        private void noteList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EpubHighlightModel highlight = noteList.SelectedItem as EpubHighlightModel;
            if (highlight == null || doc.epubsp == null)
            {
                return;
            }
            PushHistory();
            // The location names the mark by kind and id; a note with id 17 gives "nt_17", and a
            // highlight gives "hl_17".
            doc.epubsp.gotoLoacation = (highlight.type == "N" ? "nt_" : "hl_") + highlight.highlightId;
            OfflineModel.Instance.gotoPage = 0;
            doc.gotoPage((int)highlight.chapter_number);
        }

        #endregion

        #region Book panel, search, media

        private void ShowBookPanel(bool show)
        {
            // The panel column is 300 wide when open and 0 when closed.
            panelColumn.Width = new GridLength(show ? 300 : 0);
            rtoolbar.btnToc.IsChecked = show;
            IsTocVisible = show;
            // The lists are rebound every time the panel opens or closes, so they show the current
            // collections.
            bookmarkList.ItemsSource = BookmarkViewModel.Instance.BookmarkArrColl;
            noteList.ItemsSource = SaveHighlightViewModel.Instance.SavehighlightArrColl;
            if (BookPanelVisibleChanged != null)
            {
                BookPanelVisibleChanged(this, EventArgs.Empty);
            }
        }

        private void searchText_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                btnSearch_Click(sender, e);
            }
        }

        /// <summary>
        /// Searches the chapters one after the other, gathering the hits of each into the list on
        /// show; a new search shows a new list.
        /// </summary>
        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            string term = searchText.Text.Trim();
            // Nothing is searched without a term or without chapters.
            if (term == "" || EPUBModel.Instance.DictChapters.Count == 0)
            {
                return;
            }
            searchTerm = term;
            // The pages stop marking an earlier term until a hit of this search is chosen.
            OfflineModel.Instance.currentSearch = null;
            if (doc.epubsp != null)
            {
                doc.clearSearchHighlight();
            }
            ObservableCollection<ePubSearchModel> results = new ObservableCollection<ePubSearchModel>();
            searchList.ItemsSource = results;
            searchEmpty.Visibility = Visibility.Collapsed;
            int chapter = 0;
            ePubSearch search = new ePubSearch();
            // The search runs as a chain. Each completion adds that chapter's hits, moves to the
            // next chapter and starts it, until every chapter is done. Only then is an empty
            // result reported.
            search.searchCompletelyEvent += found =>
            {
                foreach (ePubSearchModel hit in found.ToList())
                {
                    results.Add(hit);
                }
                chapter++;
                if (chapter < EPUBModel.Instance.DictChapters.Count)
                {
                    // Chapters are taken in the dictionary's enumeration order. The third argument
                    // is the chapter number counted from 1.
                    search.execute(term, EPUBModel.Instance.DictChapters.ElementAt(chapter).Value, chapter + 1);
                }
                else if (results.Count == 0)
                {
                    searchEmpty.Visibility = Visibility.Visible;
                }
            };
            search.execute(term, EPUBModel.Instance.DictChapters.ElementAt(0).Value, 1);
        }

        private void searchList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ePubSearchModel hit = searchList.SelectedItem as ePubSearchModel;
            if (hit == null || doc.epubsp == null)
            {
                return;
            }
            PushHistory();
            // The term and the hit's index tell the page view which occurrence to show.
            OfflineModel.Instance.currentSearch = searchTerm;
            OfflineModel.Instance.currentSearchIndex = hit.SearchIndex;
            OfflineModel.Instance.gotoPage = 0;
            doc.gotoPage((int)hit.ChapterNo);
        }

        /// <summary>
        /// A media link in the page opens the panel on that media's category.
        /// </summary>
        private void doc_readerToGalleryEvent(string value)
        {
            ShowBookPanel(true);
            mediaTab.IsSelected = true;
            mediaList.selectedTab(value);
        }

        #endregion

        #region Bookmarks

        /// <summary>
        /// The visible part of the chapter in percent, measured as the page view's bookmark check
        /// measures it.
        /// </summary>
        private void VisibleRange(out double start, out double end)
        {
            start = 0;
            end = 100;
            // An example in scroll mode: a body 2000 high whose first rect has Top -508 gives
            // offset 508 - 8 = 500. A viewer 800 high then gives 25 to 65 percent. In swipe mode,
            // a body 3000 wide with X -542 gives offset |-542 - 58| = 600, and a width of 600
            // gives 20 to 40.
            GeckoHtmlElement body = doc.epubsp.browser.Document.Body;
            System.Drawing.Rectangle[] rects = body.ClientRects;
            double length = OfflineModel.Instance.epubSwipeMode ? body.OffsetWidth : body.OffsetHeight;
            // Without rects or a positive length, the whole chapter, 0 to 100, counts as visible.
            if (rects.Length == 0 || length <= 0)
            {
                return;
            }
            double offset;
            double viewer;
            if (OfflineModel.Instance.epubSwipeMode)
            {
                offset = Math.Abs(rects[0].X - 58);
                viewer = doc.epubsp.browser.Width;
            }
            else
            {
                offset = Math.Abs(rects[0].Top) - 8;
                viewer = doc.epubsp.browser.Height;
            }
            // The range is clamped to 0..100.
            start = Math.Max(0, offset / length * 100);
            end = Math.Min(100, (offset + viewer) / length * 100);
        }

        /// <summary>
        /// Checked adds a bookmark at the visible position ("percent|page"); unchecked removes
        /// the bookmarks of this chapter whose position is visible.
        /// </summary>
        private void btnBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (doc.epubsp == null)
            {
                return;
            }
            double start, end;
            VisibleRange(out start, out end);
            BSBookModel book = ReaderViewModel.Instance.Book;
            // Bookmarks are tied to the spine item's ID at the current chapter index.
            string opfId = EPUBModel.Instance.Spine.ElementAt(ReaderViewModel.Instance.currPageIndex).Value.ID;
            if (rtoolbar.btnBookmark.IsChecked == true)
            {
                // act_bkmark holds the start percent with two decimals and the position, for
                // example "25.00|15".
                RunBookmarkCommand(BookmarkEvent.ADDBOOKMARK.Value, new Bookmark
                {
                    userid = book.user_id,
                    damsid = book.dams_id,
                    site_id = Convert.ToInt32(book.site_id),
                    chapter_number = OfflineModel.Instance.curEPubChapter,
                    bookmarktitle = ePubChapterTitle.Instance.getChapterTitle(ReaderViewModel.Instance.currPageIndex),
                    opf_id = opfId,
                    page_no = CurrentPosition().ToString(),
                    act_bkmark = start.ToString("0.00") + "|" + CurrentPosition(),
                    createddate = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    dataStatus = ""
                });
            }
            else
            {
                // A snapshot is iterated, so the delete command can change the collection without
                // breaking the loop.
                foreach (Bookmark bookmark in BookmarkViewModel.Instance.BookmarkArrColl.ToList())
                {
                    string[] parts = (bookmark.act_bkmark ?? "").Split('|');
                    double percent;
                    // A bookmark is removed when it belongs to this spine item and its percent
                    // plus 0.1 lies in the visible range. "25.00|15" in a 25..65 view gives 25.1
                    // and is removed. Entries without a '|' or a number are kept.
                    if (bookmark.opf_id == opfId && parts.Length > 1 && double.TryParse(parts[0], out percent) && percent + 0.1 >= start && percent + 0.1 <= end)
                    {
                        bookmark.dataStatus = SyncdataStatus.DELETE.Value;
                        RunBookmarkCommand(BookmarkEvent.DELETEBOOKMARK.Value, bookmark);
                    }
                }
            }
            // The toggle is rechecked against the bookmarks as they now stand.
            doc.epubsp.bookmarkCheck();
        }

        #endregion

        #region Settings, citation, full screen, close

        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {
            // A second click brings the open window forward instead of creating another.
            if (settings != null)
            {
                settings.Activate();
                return;
            }
            settings = new ePubSettingsView();
            settings.Owner = Application.Current.MainWindow;
            settings.fontChangedEvent += (s, args, font) => doc.fontChange(font);
            settings.zoomClickedEvent += (s, args, action, value) =>
            {
                // The zoom is applied before the pages are recalculated for it.
                doc.SetZoom();
                doc.epubsp.PageRecalculation();
            };
            settings.marginClickedEvent += margin => doc.marginChange(margin);
            settings.ModeChangedEvent += settings_ModeChangedEvent;
            settings.swipeClickedEvent += () => ChangeReadingMode(true);
            settings.scrollClickedEvent += () => ChangeReadingMode(false);
            settings.KeyDownEvent += () => settings.Close();
            // The reference and flag are cleared however the window closes.
            settings.Closed += (s, args) =>
            {
                settings = null;
                isSettingsShown = false;
            };
            settings.Show();
            isSettingsShown = true;
        }

        /// <summary>
        /// The bars take the theme before the page, so the page view sees the theme in use.
        /// </summary>
        private void settings_ModeChangedEvent(ResourceDictionary res)
        {
            // Clearing first leaves exactly one theme dictionary merged.
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(res);
            doc.ModeChange(res);
        }

        /// <summary>
        /// Swipe or scroll, kept for the book for the next opening.
        /// </summary>
        private void ChangeReadingMode(bool swipe)
        {
            if (swipe)
            {
                doc.swipeMode();
            }
            else
            {
                doc.scrollMode();
            }
            BSBookModel book = ReaderViewModel.Instance.Book;
            // The chosen mode is saved for this book's site, id and user, then the position is
            // recalculated for it.
            new BooksDetailsCommand().UpdateEpubReaderMode(book.site_id.ToString(), book.dams_id, book.user_id, swipe ? ReaderViewType.SWIPE.Value : ReaderViewType.SCROLL.Value);
            UpdatePosition();
        }

        private void btnCitation_Click(object sender, RoutedEventArgs e)
        {
            if (citationPanel.Visibility == Visibility.Visible)
            {
                citationPanel.Visibility = Visibility.Collapsed;
                isCitationShown = false;
                return;
            }
            if (citationPanel.Child == null)
            {
                // The citation view is created on first show and reused afterwards.
                citationPanel.Child = new citationView();
            }
            citationPanel.Visibility = Visibility.Visible;
            isCitationShown = true;
        }

        private void doc_HandleVisibilityEvent(object sender, EventArgs e)
        {
            // A click in the page closes the citation and the settings window.
            if (isCitationShown)
            {
                citationPanel.Visibility = Visibility.Collapsed;
                isCitationShown = false;
            }
            if (isSettingsShown)
            {
                if (settings != null)
                {
                    settings.Close();
                }
                isSettingsShown = false;
            }
        }

        /// <summary>
        /// The toggle follows full screen, also when the page leaves it (Escape).
        /// </summary>
        private void FullScreen_Changed(object sender, RoutedEventArgs e)
        {
            // Only a bool OriginalSource, as FullScreenEvent carries, updates the toggle.
            if (e.OriginalSource is bool)
            {
                rtoolbar.btnScreen.IsChecked = (bool)e.OriginalSource;
            }
        }

        private void CloseReaderView()
        {
            if (settings != null)
            {
                settings.Close();
            }
            if (rtoolbar.btnScreen.IsChecked == true)
            {
                // Raising the event with false lets the main window leave full screen.
                // FullScreen_Changed also receives it and unchecks the toggle.
                RaiseEvent(new RoutedEventArgs(RToolBar.FullScreenEvent, false));
            }
            if (doc.epubsp != null)
            {
                // The page view is released before the shared state is reset and the shelf is
                // shown.
                doc.epubsp.Release();
            }
            OfflineModel.Instance.currentSearch = null;
            OfflineModel.Instance.SelectedEpubBookmark = null;
            OfflineModel.Instance.epubHistory.Clear();
            // The static flag outlives this view, so it is reset for the next book.
            IsTocVisible = false;
            ((Offline)Application.Current.MainWindow).CloseReader();
        }

        #endregion
    }
}
