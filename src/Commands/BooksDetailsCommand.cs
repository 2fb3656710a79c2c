/*
 * Loads bookshelf lists and reads or writes per-book reader settings through DBQueryManager.
 * execute builds a sort clause from OfflineModel's sortKey, runs the one query whose ShelvesEvent
 * value matches action and raises completion. An action that matches none does nothing and raises
 * no event. The public helpers for last read page, reader mode and brightness call the query
 * manager directly, need no execute and raise no event.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    class BooksDetailsCommand : AbstractCommand 
    {
        public AccountModel obj;
        public String action = "";
        /// <summary>
        /// Rebuilt on each execute and shared by every list query.
        /// </summary>
        private String sortQuery = "";
        public BooksDetailsCommand()
        {
        }
        public override void execute()
        {
            String shortCol = OfflineModel.Instance.sortKey.ToString();
            this.sortQuery = OfflineModel.Instance.BookshelfSortQuery(shortCol);

            // The publisher list needs obj to be set to the account first.
            if (action == ShelvesEvent.PUBLISHERBOOKS.Value)
                getPublisherBooks(obj);
            else if (action == ShelvesEvent.ALLBOOKS.Value)
                getAllBooks();
            else if (action == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                getDownloadedBooks();
            else if (action == ShelvesEvent.READING_NOW.Value)
                getReadNowBooks();
            else if (action == ShelvesEvent.VIDEOBOOKS.Value)
                getVideoBooks();
            else if (action == ShelvesEvent.GETSHELFBOOKS.Value)
                getShelfBooks();
            else if (action == ShelvesEvent.REFRESHSTATUS.Value)
            {
                // The status refresh completes like the list queries, without a sort clause.
                DBQueryManager.Instance.bsUpdateStatus();
                notifyComplete(this, this.RoutedEventArgs);
            }
           
        }
        /// <summary>
        /// Only page and chapter are passed; the query manager decides which book row they update.
        /// </summary>
        public void UpdateLastReadPage(int page_no,int chapter_no)
        {
            DBQueryManager.Instance.bsUpdateLastReadPage(page_no, chapter_no);
        }
        private void getReadNowBooks()
        {
            DBQueryManager.Instance.bsGetReadNowBooks(this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        private void getVideoBooks()
        {
            DBQueryManager.Instance.bsGetVideoBooks(this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        /// <summary>
        /// The site, dams and user ids select the row, and the query manager's list is returned
        /// unchanged.
        /// </summary>
        public List<int>getLastRead(string siteid, string damsid, string userid)
        {
            return DBQueryManager.Instance.bsGetLastRead(siteid, damsid, userid);
        }

        public string getEpubReaderMode(string siteid, string damsid, string userid)
        {
            return DBQueryManager.Instance.bsGetReaderMode(siteid, damsid, userid);
        }
        public string getEpubBrightness(string siteid, string damsid, string userid)
        {
            return DBQueryManager.Instance.bsGetEpubBrightnessLevel(siteid, damsid, userid);
        }
        public void updateEpubBrightness(string siteid, string damsid, string userid,string brightness)
        {
            DBQueryManager.Instance.bsUpdateEpubBrightness(siteid, damsid, userid, brightness);
        }
        public void UpdateEpubReaderMode(string siteid, string damsid, string userid, string mode)
        {
             DBQueryManager.Instance.bsUpdateEpubMode(siteid, damsid, userid, mode);
        }
        
        private void getAllBooks()
        {
            DBQueryManager.Instance.bsGetAllBooks(this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        private void getDownloadedBooks()
        {
            DBQueryManager.Instance.bsGetAllDownloadedBooks(this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        private void getShelfBooks()
        {
            DBQueryManager.Instance.bsGetShelfBooks(this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        private void getPublisherBooks(AccountModel obj)
        {
            DBQueryManager.Instance.bsGetPublisherBooks(obj, this.sortQuery);
            notifyComplete(this, this.RoutedEventArgs);
        }
        /// <summary>
        /// Passed unchanged to every notifyComplete call; the caller sets it.
        /// </summary>
        public RoutedEventArgs RoutedEventArgs { get; set; }
    }
}
