using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Sends one account's reading data made offline to its site: the EPUB bookmarks and
    /// highlights/notes, and the PDF bookmarks, notes and highlights, that the site does not have
    /// yet (server id 0), that were changed ('update') or deleted ('delete'). Each kind goes to
    /// its own endpoint (APIsConstants) as a JSON list of its rows, texts decoded. The site
    /// answers S "1" with the server id of each new row (Data: id, serverid); the ids are stored,
    /// changed rows marked as sent and deleted rows removed. Completes when every kind was taken
    /// or nothing was waiting; otherwise reports the first error and keeps the rest for the next
    /// sync. The bookshelf itself is synced by SyncBookshelfCommand, which every caller runs
    /// before or beside this command.
    /// </summary>
    class SyncCommand : AbstractCommand
    {
        /// <summary>
        /// The columns the database keeps encoded (StringEncryption).
        /// </summary>
        private static readonly string[] EncodedColumns = { "highlightText", "note_text", "selectedtext", "notedescription" };

        public string siteUrl;
        public string uid;
        public string site_id;
        /// <summary>
        /// The callers pass "" (all of the reading data).
        /// </summary>
        public string action = "";

        public override void execute()
        {
            string device = ReaderViewModel.Instance.physicalKey;
            string syncDate = DBQueryManager.Instance.bsGetSyncDate(site_id);
            string webcall = siteUrl + APIsConstants.APIsWebcall;
            // In each list of values the "" stands where the rows go, under the name given.
            string[] errors =
            {
                send("ioffline_epub_bookmark", "bookmarkid", "serverbookmarkid", null, siteUrl + APIsConstants.APIsOfflineEpubBookmarkSync,
                    APIsConstants.APIsEpubofflineBookmarkSyncParameters, "bookmarks", new string[] { site_id, device, device, syncDate, uid, "" }),
                send("ioffline_epub_highlight", "highlightId", "serverhighlightid", null, siteUrl + APIsConstants.APIsOfflineEpubNoteSync,
                    APIsConstants.APIsEpubofflineNoteSyncParameters, "highlights", new string[] { site_id, device, device, syncDate, uid, "" }),
                send("ioffline_pdf_notes", "noteid", "servernoteid", "B", webcall + APIsConstants.APIsOfflineBookmarkSync,
                    APIsConstants.APIsPDFofflineBookmarkSyncParameters, "bookmarks", new string[] { device, uid, "", "1", site_id, device, syncDate, "en_IN", Constants.version }),
                send("ioffline_pdf_notes", "noteid", "servernoteid", "N", webcall + APIsConstants.APIsOfflineNoteSync,
                    APIsConstants.APIsPDFofflinenoteSyncParameters, "notes", new string[] { device, uid, site_id, device, syncDate, "" }),
                send("ioffline_pdf_notes", "noteid", "servernoteid", "H", webcall + APIsConstants.APIsOfflineHighlightSync,
                    APIsConstants.APIsPDFofflineHighlightSyncParameters, "highlights", new string[] { device, uid, "", "1", site_id, device, syncDate, "en_IN", Constants.version })
            };
            string error = errors.FirstOrDefault(e => e != null);
            if (error == null)
            {
                notifyComplete(this, null);
            }
            else
            {
                notifyError(error);
            }
        }

        /// <summary>
        /// Sends the waiting rows of one kind (of the PDF type given, or all rows of the table) as
        /// the value named list; null when none was waiting or the site took them, otherwise the
        /// site's error code ("" when no answer came).
        /// </summary>
        private string send(string table, string key, string serverKey, string type, string url, string[] names, string list, string[] values)
        {
            DataTable rows = new DataTable();
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            using (SQLiteCommand select = new SQLiteCommand("SELECT * FROM " + table + " WHERE userid=@uid AND site_id=@site AND (" + serverKey + "=0 OR dataStatus IN ('update', @deleted))" + (type == null ? "" : " AND type=@type"), conn))
            using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(select))
            {
                select.Parameters.Add(new SQLiteParameter("@uid", uid));
                select.Parameters.Add(new SQLiteParameter("@site", site_id));
                select.Parameters.Add(new SQLiteParameter("@deleted", SyncdataStatus.DELETE.Value));
                if (type != null)
                {
                    select.Parameters.Add(new SQLiteParameter("@type", type));
                }
                adapter.Fill(rows);
            }
            if (rows.Rows.Count == 0)
            {
                return null;
            }

            List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();
            foreach (DataRow row in rows.Rows)
            {
                Dictionary<string, object> record = new Dictionary<string, object>();
                foreach (DataColumn column in rows.Columns)
                {
                    object value = row[column] == DBNull.Value ? null : row[column];
                    record.Add(column.ColumnName, value != null && EncodedColumns.Contains(column.ColumnName) ? StringEncryption.Decode(value.ToString()) : value);
                }
                records.Add(record);
            }
            values[Array.IndexOf(names, list)] = JsonConvert.SerializeObject(records);

            string body = RESTService.Instance.Post(url, names, values);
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
                return answer != null && answer.E != null ? answer.E : "";
            }

            foreach (DataRow row in rows.Rows)
            {
                bool deleted = row["dataStatus"].ToString() == SyncdataStatus.DELETE.Value;
                SQLiteCommand done = new SQLiteCommand(deleted ? "DELETE FROM " + table + " WHERE " + key + "=@id" : "UPDATE " + table + " SET dataStatus='' WHERE " + key + "=@id");
                done.Parameters.Add(new SQLiteParameter("@id", row[key]));
                DBManager.Instance.ExecuteQueryCommand(done);
                done.Dispose();
            }
            if (answer.Data != null)
            {
                foreach (SyncedRow synced in answer.Data)
                {
                    SQLiteCommand update = new SQLiteCommand("UPDATE " + table + " SET " + serverKey + "=@server WHERE " + key + "=@id AND " + serverKey + "=0");
                    update.Parameters.Add(new SQLiteParameter("@server", synced.serverid));
                    update.Parameters.Add(new SQLiteParameter("@id", synced.id));
                    DBManager.Instance.ExecuteQueryCommand(update);
                    update.Dispose();
                }
            }
            return null;
        }

        /// <summary>
        /// The site's answer: S "1" with the server ids of the new rows, or the error code in E.
        /// </summary>
        private class SyncAnswer
        {
            public string S { get; set; }
            public string E { get; set; }
            public List<SyncedRow> Data { get; set; }
        }

        private class SyncedRow
        {
            public long id { get; set; }
            public long serverid { get; set; }
        }
    }
}
