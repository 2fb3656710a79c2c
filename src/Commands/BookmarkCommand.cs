/*
 * Adds, deletes or lists bookmarks for the book open in the reader, chosen by comparing action
 * with BookmarkEvent values. Each change goes through DBQueryManager, after which the list is
 * reloaded and completion raised. For Scholar adds and deletes, an insight event built from
 * ReaderViewModel and BooksViewModel state is also recorded. With the bookmark feature off, only
 * the list action responds, by clearing BookmarkViewModel's collection and completing; add and
 * delete raise no event at all.
 */
using System;
using System.Linq;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    class BookmarkCommand : AbstractCommand
    {
        /// <summary>
        /// Bookmark to add or delete; the list action does not read it.
        /// </summary>
        public Bookmark item;
        public String action = "";

        public BookmarkCommand()
        {
        }
        public override void execute()
        {
            if (OfflineModel.Instance.bookmarkFeautureEnabled)
            {
                if (action == BookmarkEvent.ADDBOOKMARK.Value)
                {
                    // The insight is recorded only after the write, the reload and the completion
                    // event.
                    addCommand();
                    if (OfflineModel.Instance.Scholar)
                    {
                        CCRInsightCall(ScholarInsightType.BOOKMARKADD);
                    }
                }
                else if (action == BookmarkEvent.DELETEBOOKMARK.Value)
                {
                    deleteCommand();
                    if (OfflineModel.Instance.Scholar)
                    {
                        CCRInsightCall(ScholarInsightType.BOOKMARKDELETE);
                    }
                }
                else if (action == BookmarkEvent.GETALLBOOKMARK.Value)
                    getBookmarks();
            }
            // if bookmark is disabled, dont do any method 
            else
            {            
                if (action == BookmarkEvent.GETALLBOOKMARK.Value)
                {
                    // Clearing keeps a disabled feature from showing bookmarks loaded earlier,
                    // while listeners still get their completion.
                    BookmarkViewModel.Instance.BookmarkArrColl.Clear();
                    notifyComplete(this, this.RoutedEventArgs);
                }
            }
        }

        private void deleteCommand()
        {
            DBQueryManager.Instance.epubBookmarkDelete(item);
            // Reloading after every change lets completion listeners see the updated list.
            getBookmarks(); 
        }

        private void addCommand()
        {
            DBQueryManager.Instance.epubAddBookmark(item);
            getBookmarks(); 
        }

        private void getBookmarks()
        {
            DBQueryManager.Instance.epubGetBookmarks();
            notifyComplete(this, this.RoutedEventArgs);
        }

        public RoutedEventArgs RoutedEventArgs { get; set; }
        /// <summary>
        /// Builds the insight record for a bookmark event. The event type comes from the argument
        /// and the metric type is fixed at ITEMREQUEST. Chapter and section titles are both the
        /// book title, and the page number is one-based, e.g. currPageIndex 0 gives "1". The record
        /// is stored through SetOfflineInsight rather than sent.
        /// </summary>
        private void CCRInsightCall(ScholarInsightType scholarInsightType)
        {
            
            Console.WriteLine("Ixbetor CCR5 Event Call");
            ScholarInsightModel DataModel = new ScholarInsightModel();
            DataModel.DamsId = ReaderViewModel.Instance.Book.dams_id;
            DataModel.UserId = ReaderViewModel.Instance.Book.user_id;
            DataModel.SiteId = ReaderViewModel.Instance.Book.site_id;
            DataModel.FileFormat = ReaderViewModel.Instance.Book.fileformat;
            DataModel.Event_type = scholarInsightType.Value;
            // set default for mills
            DataModel.EventTime = DateConversion.Instance.Millis;
            // The open book must be in BookArrColl under the same dams_id and site_id, because its
            // ISBN and published date are read from the match; ISBN starts empty, so it is always
            // taken from there.
            BSBookModel res = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
            String ISBN = "";
            if (ISBN == "0" || string.IsNullOrEmpty(ISBN))
                ISBN = res.ISBN13.ToString();
            DataModel.Isbn = ISBN;
            DataModel.TenantId = OfflineModel.Instance.TenantId;
            DataModel.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
            DataModel.PublishDate = res.published_date_str;
            DataModel.InstitutionId = OfflineModel.Instance.currentInstitutionId;
            // The user type always comes from the first stored account.
            DataModel.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
            DataModel.ChapterTitle = ReaderViewModel.Instance.Book.title;
            DataModel.SectitonTitle = ReaderViewModel.Instance.Book.title;
            DataModel.PageNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString();
            DataModel.MetricType = ScholarInsightType.ITEMREQUEST.Value;
            DataModel.SearchKeyword = "";
            DataModel.AppUUID = ReaderViewModel.Instance.encryptKey;
            DataModel.SessionID = OfflineModel.Instance.SessionId;
            DataModel.ChapterCount = "0";
            ScholarInsightCommand scinsCmd = new ScholarInsightCommand();
            scinsCmd.DataModel = DataModel;
            scinsCmd.SetOfflineInsight(DataModel);
        }
    }
}
