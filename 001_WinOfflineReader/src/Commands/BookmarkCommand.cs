/*
 * Adds, deletes or lists bookmarks for the open book through DBQueryManager, choosing the
 * operation from action. Add and delete write first and then reload the list, so every enabled
 * path ends with the reload followed by completion. In Scholar mode, add and delete also record an
 * insight event built from the open book and its shelf entry. When the feature is disabled,
 * listing clears the bookmark collection and completes, while add and delete do nothing and signal
 * nothing.
 */
using System;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
	class BookmarkCommand : AbstractCommand
	{
		private SQLiteConnection dbconn;
		private SQLiteCommand command;
		/// <summary>
		/// Must be set before an add or delete action; listing does not use it.
		/// </summary>
		public Bookmark item;
		public string action = "";

		private string userid;
		private string damsid;
		private long site_id;


		public BookmarkCommand()
		{

		}

		public override void execute()
		{
			if (OfflineModel.Instance.bookmarkFeautureEnabled)
			{
				if (action == BookmarkEvent.ADDBOOKMARK.Value)
				{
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
				{
					getBookmarks();
				}
			}
			else
			{
				if (action == BookmarkEvent.GETALLBOOKMARK.Value)
				{
					ViewModel.BookmarkViewModel.Instance.BookmarkArrColl.Clear();
					notifyComplete(this, RoutedEventArgs);
				}
			}
		}

		private void deleteCommand()
		{
			DBQueryManager.Instance.epubBookmarkDelete(item);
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
			notifyComplete(this, RoutedEventArgs);
		}

		public RoutedEventArgs RoutedEventArgs { get; set; }

		/// <summary>
		/// Builds an insight event from the open book and records it offline through
		/// SetOfflineInsight. The shelf entry is matched on dams_id as a string plus site_id, and a
		/// missing match throws on the ISBN13 access. ISBN starts empty, so it always comes from
		/// that entry. The page number is one-based, so index 0 becomes "1". Chapter and section
		/// titles both take the book title, and the user type comes from the first account.
		/// </summary>
		private void CCRInsightCall(ScholarInsightType scholarInsightType)
        {
			Console.WriteLine("Ixbetor CCR5 Event Call");

			ScholarInsightModel insightModel = new ScholarInsightModel();
			insightModel.DamsId = ReaderViewModel.Instance.Book.dams_id;
			insightModel.UserId = ReaderViewModel.Instance.Book.user_id;
			insightModel.SiteId = ReaderViewModel.Instance.Book.site_id;
			insightModel.FileFormat = ReaderViewModel.Instance.Book.fileformat;
			insightModel.Event_type = scholarInsightType.Value;
			insightModel.EventTime = DateConversion.Instance.Millis;
			BSBookModel BookArrColl = BooksViewModel.Instance.BookArrColl.FirstOrDefault(x => x.dams_id == ReaderViewModel.Instance.Book.dams_id.ToString() && x.site_id == ReaderViewModel.Instance.Book.site_id);
			var ISBN = "";
			if (ISBN == "0" || string.IsNullOrEmpty(ISBN)) ISBN = BookArrColl.ISBN13.ToString();
			insightModel.Isbn = ISBN;
			insightModel.TenantId = OfflineModel.Instance.TenantId;
			insightModel.Insight_SiteId = OfflineModel.Instance.pub_SiteId;
			insightModel.PublishDate = BookArrColl.published_date_str;
			insightModel.InstitutionId = BookArrColl.institution_id;
			insightModel.UserType = BookShelfViewModel.Instance.Accounts[0].usertype;
			insightModel.ChapterTitle = ReaderViewModel.Instance.Book.title;
			insightModel.SectitonTitle = ReaderViewModel.Instance.Book.title;
			insightModel.PageNumber = (ReaderViewModel.Instance.currPageIndex + 1).ToString();
			insightModel.MetricType = ScholarInsightType.ITEMREQUEST.Value;
			insightModel.SearchKeyword = "";
			insightModel.AppUUID = ReaderViewModel.Instance.encryptKey;
			insightModel.SessionID = OfflineModel.Instance.SessionId;
			insightModel.ChapterCount = "0";
			ScholarInsightCommand cmd = new ScholarInsightCommand();
			cmd.DataModel = insightModel;
			cmd.SetOfflineInsight(insightModel);
		}
	}
}
