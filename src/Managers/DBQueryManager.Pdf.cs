using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Managers
{
    /// <summary>
    /// The PDF reader's storage. Notes (type 'N'), highlights ('H') and bookmarks ('B') of a book
    /// are rows of ioffline_pdf_notes; a row already on the server (servernoteid set) is marked
    /// 'delete' instead of being removed, and reads leave such rows out. The reader settings of a
    /// book are a row of ioffline_pdf_settings.
    /// </summary>
    public partial class DBQueryManager
    {
        /// <summary>
        /// Runs a parameterised query on a connection of its own.
        /// </summary>
        private DataTable pdfQuery(SQLiteCommand cmd)
        {
            DataTable dt = new DataTable();
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            {
                cmd.Connection = conn;
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(cmd))
                {
                    adapter.Fill(dt);
                }
            }
            cmd.Dispose();
            return dt;
        }

        private static void pdfBookParameters(SQLiteCommand cmd, string userid, long siteid, string damsid)
        {
            cmd.Parameters.Add(new SQLiteParameter("@userid", userid));
            cmd.Parameters.Add(new SQLiteParameter("@site_id", siteid));
            cmd.Parameters.Add(new SQLiteParameter("@damsid", damsid));
        }

        /// <summary>
        /// Stores a new note ('N') or highlight ('H') and returns its id.
        /// </summary>
        public long pdfAddAnnotation(string type, PDFNoteModel item, double pageWidth)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "INSERT INTO ioffline_pdf_notes(userid,site_id,damsid,type,servernoteid,createddate,modifieddate,dataStatus,notepagenumber,notenextpagenumber,selectedtext,notedescription,notexcoordinate,notex2coordinate,noteycoordinate,notey2coordinate,xfdfcoordinates,notewindowcolor,notepagewidth,origin) " +
                "VALUES(@userid,@site_id,@damsid,@type,0,@date,@date,'',@page,@page,@selectedtext,@description,@x1,@x2,@y1,@y2,@xfdf,@color,@pagewidth,@origin)";
            pdfBookParameters(cmd, item.user_id, Convert.ToInt64(item.site_id), item.dams_id);
            cmd.Parameters.Add(new SQLiteParameter("@type", type));
            cmd.Parameters.Add(new SQLiteParameter("@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            cmd.Parameters.Add(new SQLiteParameter("@page", item.PageNo));
            cmd.Parameters.Add(new SQLiteParameter("@selectedtext", StringEncryption.Encode(item.selectedtext)));
            cmd.Parameters.Add(new SQLiteParameter("@description", StringEncryption.Encode(item.note_description)));
            cmd.Parameters.Add(new SQLiteParameter("@x1", item.x1));
            cmd.Parameters.Add(new SQLiteParameter("@x2", item.x2));
            cmd.Parameters.Add(new SQLiteParameter("@y1", item.y1));
            cmd.Parameters.Add(new SQLiteParameter("@y2", item.y2));
            cmd.Parameters.Add(new SQLiteParameter("@xfdf", item.XFDFCoordinates));
            cmd.Parameters.Add(new SQLiteParameter("@color", item.note_color));
            cmd.Parameters.Add(new SQLiteParameter("@pagewidth", pageWidth));
            cmd.Parameters.Add(new SQLiteParameter("@origin", item.Origin));
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            {
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return conn.LastInsertRowId;
            }
        }

        /// <summary>
        /// Changes the kind ('N' or 'H'), text and colour of a note or highlight and marks it for
        /// the next update on the server.
        /// </summary>
        public void pdfUpdateAnnotation(long noteid, string type, string description, string color)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "UPDATE ioffline_pdf_notes SET type=@type, notedescription=@description, notewindowcolor=@color, modifieddate=@date, dataStatus='update' WHERE noteid=@noteid";
            cmd.Parameters.Add(new SQLiteParameter("@type", type));
            cmd.Parameters.Add(new SQLiteParameter("@description", StringEncryption.Encode(description)));
            cmd.Parameters.Add(new SQLiteParameter("@color", color));
            cmd.Parameters.Add(new SQLiteParameter("@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Records the id the server gave a note, highlight or bookmark.
        /// </summary>
        public void pdfSetServerId(long noteid, long servernoteid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "UPDATE ioffline_pdf_notes SET servernoteid=@servernoteid, dataStatus='' WHERE noteid=@noteid";
            cmd.Parameters.Add(new SQLiteParameter("@servernoteid", servernoteid));
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Deletes a note, highlight or bookmark; one already on the server is only marked
        /// 'delete' until the server has removed it.
        /// </summary>
        public void pdfDeleteAnnotation(long noteid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "DELETE FROM ioffline_pdf_notes WHERE noteid=@noteid AND servernoteid=0";
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
            cmd = new SQLiteCommand();
            cmd.CommandText = "UPDATE ioffline_pdf_notes SET dataStatus=@status WHERE noteid=@noteid";
            cmd.Parameters.Add(new SQLiteParameter("@status", SyncdataStatus.DELETE.Value));
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Removes the row of a note, highlight or bookmark the server has deleted.
        /// </summary>
        public void pdfRemoveAnnotation(long noteid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "DELETE FROM ioffline_pdf_notes WHERE noteid=@noteid";
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// One note or highlight by id, or null when there is none.
        /// </summary>
        public PDFNoteModel pdfGetAnnotation(long noteid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "SELECT * FROM ioffline_pdf_notes WHERE noteid=@noteid";
            cmd.Parameters.Add(new SQLiteParameter("@noteid", noteid));
            DataTable dt = pdfQuery(cmd);
            return dt.Rows.Count > 0 ? pdfNoteFromRow(dt.Rows[0]) : null;
        }

        /// <summary>
        /// The notes ('N') or highlights ('H') of a book that are not deleted, in page order.
        /// </summary>
        public ObservableCollection<PDFNoteModel> pdfGetAnnotations(string type, string userid, long siteid, string damsid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "SELECT * FROM ioffline_pdf_notes WHERE type=@type AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND ifnull(dataStatus,'')!=@status ORDER BY notepagenumber, noteid";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@type", type));
            cmd.Parameters.Add(new SQLiteParameter("@status", SyncdataStatus.DELETE.Value));
            DataTable dt = pdfQuery(cmd);
            ObservableCollection<PDFNoteModel> items = new ObservableCollection<PDFNoteModel>();
            foreach (DataRow row in dt.Rows)
            {
                items.Add(pdfNoteFromRow(row));
            }
            dt.Dispose();
            return items;
        }

        /// <summary>
        /// A row of ioffline_pdf_notes as a note. The underline marker is stored as the colour and
        /// is also given as underline.
        /// </summary>
        private PDFNoteModel pdfNoteFromRow(DataRow row)
        {
            string color = row["notewindowcolor"].ToString();
            return new PDFNoteModel
            {
                note_id = row["noteid"].ToString(),
                user_id = row["userid"].ToString(),
                site_id = row["site_id"].ToString(),
                dams_id = row["damsid"].ToString(),
                PageNo = Convert.ToInt64(row["notepagenumber"]),
                NextPageNo = Convert.ToInt64(row["notenextpagenumber"]),
                Date = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(row["createddate"])).LocalDateTime.ToString("dd-MM-yyyy"),
                selectedtext = StringEncryption.Decode(row["selectedtext"].ToString()),
                note_description = StringEncryption.Decode(row["notedescription"].ToString()),
                note_color = color,
                underline = color == ColorCode.underline.Value ? ColorCode.underline.Value : "",
                x1 = row["notexcoordinate"].ToString(),
                x2 = row["notex2coordinate"].ToString(),
                y1 = row["noteycoordinate"].ToString(),
                y2 = row["notey2coordinate"].ToString(),
                XFDFCoordinates = row["xfdfcoordinates"].ToString(),
                Origin = row["origin"].ToString(),
                servernoteid = Convert.ToInt32(row["servernoteid"]),
                deleteflag = row["deleteflag"].ToString(),
                flag = row["flag"].ToString()
            };
        }

        /// <summary>
        /// Bookmarks the page of a book, unless it is bookmarked already.
        /// </summary>
        public void pdfAddBookmark(string userid, long siteid, string damsid, int page)
        {
            if (pdfBookmarkExists(userid, siteid, damsid, page))
            {
                return;
            }
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "INSERT INTO ioffline_pdf_notes(userid,site_id,damsid,type,servernoteid,createddate,modifieddate,dataStatus,notepagenumber,notenextpagenumber) VALUES(@userid,@site_id,@damsid,'B',0,@date,@date,'',@page,@page)";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
            cmd.Parameters.Add(new SQLiteParameter("@page", page));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Whether the page of a book is bookmarked (a bookmark marked 'delete' is not).
        /// </summary>
        public bool pdfBookmarkExists(string userid, long siteid, string damsid, int page)
        {
            return pdfBookmarkRows(userid, siteid, damsid, page).Rows.Count > 0;
        }

        /// <summary>
        /// Whether the bookmark of the page is on the server.
        /// </summary>
        public bool pdfBookmarkOnServer(string userid, long siteid, string damsid, int page)
        {
            DataTable dt = pdfBookmarkRows(userid, siteid, damsid, page);
            return dt.Rows.Count > 0 && Convert.ToInt64(dt.Rows[0]["servernoteid"]) != 0;
        }

        /// <summary>
        /// Deletes the bookmark of the page (see pdfDeleteAnnotation).
        /// </summary>
        public void pdfDeleteBookmark(string userid, long siteid, string damsid, int page)
        {
            foreach (DataRow row in pdfBookmarkRows(userid, siteid, damsid, page).Rows)
            {
                pdfDeleteAnnotation(Convert.ToInt64(row["noteid"]));
            }
        }

        private DataTable pdfBookmarkRows(string userid, long siteid, string damsid, int page)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "SELECT noteid, servernoteid FROM ioffline_pdf_notes WHERE type='B' AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND notepagenumber=@page AND ifnull(dataStatus,'')!=@status";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@page", page));
            cmd.Parameters.Add(new SQLiteParameter("@status", SyncdataStatus.DELETE.Value));
            return pdfQuery(cmd);
        }

        /// <summary>
        /// The bookmarks of a book that are not deleted, in page order.
        /// </summary>
        public ObservableCollection<Bookmark> pdfGetBookmarks(string userid, long siteid, string damsid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "SELECT * FROM ioffline_pdf_notes WHERE type='B' AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND ifnull(dataStatus,'')!=@status ORDER BY notepagenumber";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@status", SyncdataStatus.DELETE.Value));
            DataTable dt = pdfQuery(cmd);
            ObservableCollection<Bookmark> items = new ObservableCollection<Bookmark>();
            foreach (DataRow row in dt.Rows)
            {
                long created = Convert.ToInt64(row["createddate"]);
                items.Add(new Bookmark
                {
                    bookmarkid = Convert.ToInt32(row["noteid"]),
                    userid = userid,
                    damsid = damsid,
                    site_id = Convert.ToInt32(siteid),
                    page_no = row["notepagenumber"].ToString(),
                    createddate = created,
                    displayDate = DateTimeOffset.FromUnixTimeSeconds(created).LocalDateTime.ToString("dd-MM-yyyy"),
                    serverbookmarkid = Convert.ToInt32(row["servernoteid"]),
                    dataStatus = row["dataStatus"].ToString()
                });
            }
            dt.Dispose();
            return items;
        }

        /// <summary>
        /// The saved reader settings of a book (none or one).
        /// </summary>
        public ObservableCollection<PdfSettings> pdfGetSettings(string userid, long siteid, string damsid)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "SELECT brightness, pdfview, coverview, pageview FROM ioffline_pdf_settings WHERE userid=@userid AND site_id=@site_id AND damsid=@damsid";
            pdfBookParameters(cmd, userid, siteid, damsid);
            DataTable dt = pdfQuery(cmd);
            ObservableCollection<PdfSettings> items = new ObservableCollection<PdfSettings>();
            foreach (DataRow row in dt.Rows)
            {
                items.Add(new PdfSettings
                {
                    brightness = Convert.ToDouble(row["brightness"]),
                    pdfView = row["pdfview"].ToString(),
                    coverView = row["coverview"].ToString(),
                    pageView = row["pageview"].ToString()
                });
            }
            dt.Dispose();
            return items;
        }

        public void pdfAddSettings(string userid, long siteid, string damsid, PdfSettings settings)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "INSERT INTO ioffline_pdf_settings(userid,site_id,damsid,brightness,pdfview,coverview,pageview) VALUES(@userid,@site_id,@damsid,@brightness,@pdfview,@coverview,@pageview)";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@brightness", settings.brightness));
            cmd.Parameters.Add(new SQLiteParameter("@pdfview", settings.pdfView));
            cmd.Parameters.Add(new SQLiteParameter("@coverview", settings.coverView));
            cmd.Parameters.Add(new SQLiteParameter("@pageview", settings.pageView));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }

        /// <summary>
        /// Changes one setting of a book; column is brightness, pdfview, coverview or pageview.
        /// </summary>
        public void pdfUpdateSetting(string userid, long siteid, string damsid, string column, object value)
        {
            SQLiteCommand cmd = new SQLiteCommand();
            cmd.CommandText = "UPDATE ioffline_pdf_settings SET " + column + "=@value WHERE userid=@userid AND site_id=@site_id AND damsid=@damsid";
            pdfBookParameters(cmd, userid, siteid, damsid);
            cmd.Parameters.Add(new SQLiteParameter("@value", value));
            DBManager.Instance.ExecuteQueryCommand(cmd);
            cmd.Dispose();
        }
    }
}
