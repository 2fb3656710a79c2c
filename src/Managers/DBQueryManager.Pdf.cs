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
        /// Stores a new note ('N') or highlight ('H') and returns its id.
        /// </summary>
        public long pdfAddAnnotation(string type, PDFNoteModel item, double pageWidth)
        {
            using (SQLiteCommand cmd = newCommand("INSERT INTO ioffline_pdf_notes(userid,site_id,damsid,type,servernoteid,createddate,modifieddate,dataStatus,notepagenumber,notenextpagenumber,selectedtext,notedescription,notexcoordinate,notex2coordinate,noteycoordinate,notey2coordinate,xfdfcoordinates,notewindowcolor,notepagewidth,origin) " +
                "VALUES(@userid,@site_id,@damsid,@type,0,@date,@date,'',@page,@page,@selectedtext,@description,@x1,@x2,@y1,@y2,@xfdf,@color,@pagewidth,@origin)",
                "@userid", item.user_id, "@site_id", Convert.ToInt64(item.site_id), "@damsid", item.dams_id, "@type", type,
                "@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "@page", item.PageNo,
                "@selectedtext", StringEncryption.Encode(item.selectedtext), "@description", StringEncryption.Encode(item.note_description),
                "@x1", item.x1, "@x2", item.x2, "@y1", item.y1, "@y2", item.y2, "@xfdf", item.XFDFCoordinates,
                "@color", item.note_color, "@pagewidth", pageWidth, "@origin", item.Origin))
            using (SQLiteConnection conn = DBManager.Instance.Openconn())
            {
                cmd.Connection = conn;
                cmd.ExecuteNonQuery();
                return conn.LastInsertRowId;
            }
        }

        /// <summary>
        /// Changes the kind ('N' or 'H'), text and colour of a note or highlight and marks it for
        /// the next update on the server.
        /// </summary>
        public void pdfUpdateAnnotation(long noteid, string type, string description, string color)
        {
            runStatement("UPDATE ioffline_pdf_notes SET type=@type, notedescription=@description, notewindowcolor=@color, modifieddate=@date, dataStatus='update' WHERE noteid=@noteid",
                "@type", type, "@description", StringEncryption.Encode(description), "@color", color, "@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "@noteid", noteid);
        }

        /// <summary>
        /// Records the id the server gave a note, highlight or bookmark.
        /// </summary>
        public void pdfSetServerId(long noteid, long servernoteid)
        {
            runStatement("UPDATE ioffline_pdf_notes SET servernoteid=@servernoteid, dataStatus='' WHERE noteid=@noteid", "@servernoteid", servernoteid, "@noteid", noteid);
        }

        /// <summary>
        /// Deletes a note, highlight or bookmark; one already on the server is only marked
        /// 'delete' until the server has removed it.
        /// </summary>
        public void pdfDeleteAnnotation(long noteid)
        {
            runStatement("DELETE FROM ioffline_pdf_notes WHERE noteid=@noteid AND servernoteid=0", "@noteid", noteid);
            runStatement("UPDATE ioffline_pdf_notes SET dataStatus=@status WHERE noteid=@noteid", "@status", SyncdataStatus.DELETE.Value, "@noteid", noteid);
        }

        /// <summary>
        /// Removes the row of a note, highlight or bookmark the server has deleted.
        /// </summary>
        public void pdfRemoveAnnotation(long noteid)
        {
            runStatement("DELETE FROM ioffline_pdf_notes WHERE noteid=@noteid", "@noteid", noteid);
        }

        /// <summary>
        /// The notes ('N') and highlights ('H') of an account that the server does not have as
        /// they are: new (servernoteid 0), changed ('update') or deleted ('delete'), with the
        /// title of their book.
        /// </summary>
        public DataTable pdfGetPending(string userid, string siteid)
        {
            return selectTable("SELECT n.noteid, n.type, n.servernoteid, n.dataStatus, ifnull(b.title, '') title FROM ioffline_pdf_notes n LEFT JOIN ioffline_book b ON b.dams_id=n.damsid AND b.site_id=n.site_id WHERE n.userid=@userid AND n.site_id=@site_id AND n.type IN ('N', 'H') AND (n.servernoteid=0 OR n.dataStatus IN ('update', @status))",
                "@userid", userid, "@site_id", siteid, "@status", SyncdataStatus.DELETE.Value);
        }

        /// <summary>
        /// One note or highlight by id, or null when there is none.
        /// </summary>
        public PDFNoteModel pdfGetAnnotation(long noteid)
        {
            DataTable dt = selectTable("SELECT * FROM ioffline_pdf_notes WHERE noteid=@noteid", "@noteid", noteid);
            return dt.Rows.Count > 0 ? pdfNoteFromRow(dt.Rows[0]) : null;
        }

        /// <summary>
        /// The notes ('N') or highlights ('H') of a book that are not deleted, in page order.
        /// </summary>
        public ObservableCollection<PDFNoteModel> pdfGetAnnotations(string type, string userid, long siteid, string damsid)
        {
            DataTable dt = selectTable("SELECT * FROM ioffline_pdf_notes WHERE type=@type AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND ifnull(dataStatus,'')!=@status ORDER BY notepagenumber, noteid",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@type", type, "@status", SyncdataStatus.DELETE.Value);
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
            runStatement("INSERT INTO ioffline_pdf_notes(userid,site_id,damsid,type,servernoteid,createddate,modifieddate,dataStatus,notepagenumber,notenextpagenumber) VALUES(@userid,@site_id,@damsid,'B',0,@date,@date,'',@page,@page)",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@date", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "@page", page);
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
            return selectTable("SELECT noteid, servernoteid FROM ioffline_pdf_notes WHERE type='B' AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND notepagenumber=@page AND ifnull(dataStatus,'')!=@status",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@page", page, "@status", SyncdataStatus.DELETE.Value);
        }

        /// <summary>
        /// The bookmarks of a book that are not deleted, in page order.
        /// </summary>
        public ObservableCollection<Bookmark> pdfGetBookmarks(string userid, long siteid, string damsid)
        {
            DataTable dt = selectTable("SELECT * FROM ioffline_pdf_notes WHERE type='B' AND userid=@userid AND site_id=@site_id AND damsid=@damsid AND ifnull(dataStatus,'')!=@status ORDER BY notepagenumber",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@status", SyncdataStatus.DELETE.Value);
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
            DataTable dt = selectTable("SELECT brightness, pdfview, coverview, pageview FROM ioffline_pdf_settings WHERE userid=@userid AND site_id=@site_id AND damsid=@damsid",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid);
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
            runStatement("INSERT INTO ioffline_pdf_settings(userid,site_id,damsid,brightness,pdfview,coverview,pageview) VALUES(@userid,@site_id,@damsid,@brightness,@pdfview,@coverview,@pageview)",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@brightness", settings.brightness, "@pdfview", settings.pdfView, "@coverview", settings.coverView, "@pageview", settings.pageView);
        }

        /// <summary>
        /// Changes one setting of a book; column is brightness, pdfview, coverview or pageview.
        /// </summary>
        public void pdfUpdateSetting(string userid, long siteid, string damsid, string column, object value)
        {
            runStatement("UPDATE ioffline_pdf_settings SET " + column + "=@value WHERE userid=@userid AND site_id=@site_id AND damsid=@damsid",
                "@userid", userid, "@site_id", siteid, "@damsid", damsid, "@value", value);
        }
    }
}
