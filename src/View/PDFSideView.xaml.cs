/*
 * Runs the side panel of the PDF reader, beside a PDFViewWPF. createTabs must be called first: it
 * stores the viewer that every click handler uses. It then rebuilds the outline tree under the
 * document lock and binds the bookmark, highlight and note lists to collections held by commands
 * and view models. Clicking an entry moves the viewer to its page. The delete buttons run a
 * command, refresh the data and then raise bookmarkDeletedEvent or noteDeletedEvent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using pdftron.PDF;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Pdf;
using WinOfflineReader.ViewModel;
using Bookmark = WinOfflineReader.Model.Bookmark;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The side panel of the PDF reader: the book's outline (with a filter), its bookmarks,
    /// highlights and notes. An entry takes the viewer to its page; a bookmark or note can be
    /// deleted here, which is reported through bookmarkDeletedEvent and noteDeletedEvent.
    /// </summary>
    public partial class PDFSideView : UserControl
    {
        /// <summary>
        /// These events carry no arguments, so subscribers must read the new state themselves once
        /// a deletion has finished.
        /// </summary>
        public delegate void bookmarkDeleted();
        public event bookmarkDeleted bookmarkDeletedEvent;
        public delegate void noteDeleted();
        public event noteDeleted noteDeletedEvent;

        /// <summary>
        /// The width the outline entries are laid out for.
        /// </summary>
        public double width = 320;

        /// <summary>
        /// The palette code of the newest highlight, 0 when there is none.
        /// </summary>
        public int highlight_color;

        /// <summary>
        /// Stored by createTabs. The click handlers dereference it, so createTabs has to run before
        /// the user can click any entry.
        /// </summary>
        private PDFViewWPF view;
        /// <summary>
        /// Used only to remove a deleted note's annotation from its page.
        /// </summary>
        private readonly PdfHighlight annotations = new PdfHighlight();

        public PDFSideView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the tabs for the book open in view: the outline, bookmarks, highlights and notes.
        /// </summary>
        public void createTabs(PDFViewWPF view)
        {
            this.view = view;
            // The tree is cleared first so that calling createTabs again for another book does not
            // pile its outline onto the old one.
            TOC_Tree.Items.Clear();
            PDFDoc doc = view.GetDoc();
            if (doc != null)
            {
                // The document stays locked while the outline is read and the tree is built. It is
                // unlocked before the lists are filled.
                doc.Lock();
                pdftron.PDF.Bookmark topBookmark = doc.GetFirstBookmark();
                if (topBookmark.IsValid())
                {
                    PdfView.BuildTOC_Tree(topBookmark, TOC_Tree.Items, width);
                }
                doc.Unlock();
            }
            addBookmark();
            addHighlight();
            addNote();
        }

        public void addBookmark()
        {
            bookmarkList.ItemsSource = ReadInitCommand.PdfBookmarkArrColl;
        }

        public void addHighlight()
        {
            PDFHighlightCommand command = new PDFHighlightCommand();
            command.execute();
            highlightList.ItemsSource = command.HighlightArrColl;
            // The newest highlight is the one with the largest numeric note_id. For ids "7", "12"
            // and "30", the numeric order is 7, 12, 30, so the colour of 30 is used. As strings,
            // "7" would sort last.
            highlight_color = command.HighlightArrColl.Count > 0 ? PdfHighlight.CodeFromColor(command.HighlightArrColl.OrderBy(h => Convert.ToInt64(h.note_id)).Last().note_color) : 0;
        }

        public void addNote()
        {
            noteList.ItemsSource = PDFViewModel.Instance.PdfNoteArrColl;
        }

        private void TOC_Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem item = e.NewValue as TreeViewItem;
            if (item != null)
            {
                // Each tree item's Tag is cast to a pdftron bookmark, and its action is run by the
                // viewer to reach the destination.
                view.ExecuteAction(((pdftron.PDF.Bookmark)item.Tag).GetAction());
            }
        }

        /// <summary>
        /// Shows only the top outline entries whose title holds the typed text.
        /// </summary>
        private void SearchToc_TextChanged(object sender, TextChangedEventArgs e)
        {
            string text = SearchToc.Text.Trim();
            foreach (TreeViewItem item in TOC_Tree.Items)
            {
                // The filter compares against the item's ToolTip, ignoring case. Empty text shows
                // every item. Only top-level items are tested; a hidden item hides its children
                // with it.
                bool match = text == "" || item.ToolTip.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
                item.Visibility = match ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void bookmark_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Bookmark bookmark = (Bookmark)((FrameworkElement)sender).DataContext;
            // page_no is converted from its stored form to an int before the page is set.
            view.SetCurrentPage(Convert.ToInt32(bookmark.page_no));
        }

        private void annotation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // PageNo is cast to int for SetCurrentPage.
            PDFNoteModel annotation = (PDFNoteModel)((FrameworkElement)sender).DataContext;
            view.SetCurrentPage((int)annotation.PageNo);
        }

        private void bookmarkDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops this MouseLeftButtonDown from bubbling further. An
            // enclosing element's handler, such as the entry's page jump, therefore does not also
            // run.
            e.Handled = true;
            Bookmark bookmark = (Bookmark)((FrameworkElement)sender).DataContext;
            PDFBookmarkCommand command = new PDFBookmarkCommand();
            command.page_no = Convert.ToInt32(bookmark.page_no);
            // The action is EditBookmark when checkServerdetails returns true, otherwise
            // DeleteBookmark. The command receives only the page number.
            command.action = command.checkServerdetails() ? PDFBookmarkEvent.EditBookmark.Value : PDFBookmarkEvent.DeleteBookmark.Value;
            command.execute();
            // The bookmarks are reloaded before the event fires, so subscribers see the list after
            // the change.
            new ReadInitCommand().getPDFBookMarks();
            if (bookmarkDeletedEvent != null)
            {
                bookmarkDeletedEvent();
            }
        }

        private void noteDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            PDFNoteModel note = (PDFNoteModel)((FrameworkElement)sender).DataContext;
            PDFNoteCommand command = new PDFNoteCommand();
            command.noteid = Convert.ToInt64(note.note_id);
            command.deleteNote();
            // The note's annotation is found on its page by the name "note#" plus its id; for
            // note_id 42 that is "note#42". Update then redraws the viewer without it.
            annotations.RemoveAnnotations(view.GetDoc(), (int)note.PageNo, "note#" + note.note_id);
            view.Update();
            command.execute();
            if (noteDeletedEvent != null)
            {
                noteDeletedEvent();
            }
        }
    }
}
