using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Services;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Sends one account's reading data made offline to its site: the EPUB bookmarks not yet on
    /// the server (server id 0) and those deleted offline (dataStatus "delete"), to
    /// api/v2.0/epub/syncOfflineBookmarks. The site answers S "1" with the server id of each new
    /// bookmark (Data: bookmarkid, serverbookmarkid); the ids are stored and the deletions it
    /// received are removed. Completes when nothing is left to send.
    /// </summary>
    class SyncCommand : AbstractCommand
    {
        public string siteUrl;
        public string uid;
        public string site_id;
        /// <summary>
        /// The part to sync; callers pass "" for all of it.
        /// </summary>
        public string action = "";

        public override void execute()
        {
            DataTable pending = new DataTable();
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteCommand select = new SQLiteCommand("SELECT bookmarkid, damsid, chapter_number, bookmarktitle, opf_id, page_no, createddate, serverbookmarkid, dataStatus FROM ioffline_epub_bookmark WHERE userid=@p1 AND site_id=@p2 AND (serverbookmarkid=0 OR dataStatus=@p3)", conn))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(select))
            {
                select.Parameters.Add(new SQLiteParameter("@p1", uid));
                select.Parameters.Add(new SQLiteParameter("@p2", site_id));
                select.Parameters.Add(new SQLiteParameter("@p3", SyncdataStatus.DELETE.Value));
                adapter.Fill(pending);
            }
            if (pending.Rows.Count == 0)
            {
                notifyComplete(this, null);
                return;
            }

            List<Dictionary<string, object>> bookmarks = new List<Dictionary<string, object>>();
            foreach (DataRow row in pending.Rows)
            {
                Dictionary<string, object> bookmark = new Dictionary<string, object>();
                foreach (DataColumn column in pending.Columns)
                {
                    bookmark.Add(column.ColumnName, row[column] == DBNull.Value ? null : row[column]);
                }
                bookmarks.Add(bookmark);
            }
            string[] values = { site_id, ReaderViewModel.Instance.physicalKey, ReaderViewModel.Instance.physicalKey, DBQueryManager.Instance.bsGetSyncDate(site_id), uid, JsonConvert.SerializeObject(bookmarks) };
            string body = RESTService.Instance.Post(siteUrl + APIsConstants.APIsOfflineEpubBookmarkSync, APIsConstants.APIsEpubofflineBookmarkSyncParameters, values);
            SyncAnswer answer = null;
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    answer = JsonConvert.DeserializeObject<SyncAnswer>(body);
                }
                catch (JsonException)
                {
                }
            }
            if (answer == null || answer.S != "1")
            {
                notifyError(answer != null && answer.E != null ? answer.E : "");
                return;
            }

            if (answer.Data != null)
            {
                foreach (SyncedBookmark synced in answer.Data)
                {
                    SQLiteCommand update = new SQLiteCommand("UPDATE ioffline_epub_bookmark SET serverbookmarkid=@p1 WHERE bookmarkid=@p2 AND serverbookmarkid=0");
                    update.Parameters.Add(new SQLiteParameter("@p1", synced.serverbookmarkid));
                    update.Parameters.Add(new SQLiteParameter("@p2", synced.bookmarkid));
                    DBManager.Instance.ExecuteQueryCommand(update);
                    update.Dispose();
                }
            }
            foreach (DataRow row in pending.Rows)
            {
                if (row["dataStatus"].ToString() == SyncdataStatus.DELETE.Value)
                {
                    SQLiteCommand delete = new SQLiteCommand("DELETE FROM ioffline_epub_bookmark WHERE bookmarkid=@p1");
                    delete.Parameters.Add(new SQLiteParameter("@p1", row["bookmarkid"]));
                    DBManager.Instance.ExecuteQueryCommand(delete);
                    delete.Dispose();
                }
            }
            notifyComplete(this, null);
        }

        /// <summary>
        /// The site's answer: S "1" with the new server ids, or the error code in E.
        /// </summary>
        private class SyncAnswer
        {
            public string S { get; set; }
            public string E { get; set; }
            public List<SyncedBookmark> Data { get; set; }
        }

        private class SyncedBookmark
        {
            public long bookmarkid { get; set; }
            public long serverbookmarkid { get; set; }
        }
    }
}
