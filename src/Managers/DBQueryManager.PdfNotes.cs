/*
 * Loads a user's PDF notes for the current site from the ioffline_pdf_notes table and turns each
 * row into a PDFNoteModel. GetPdfOfflineNotes builds one of two SELECT statements depending on
 * isUpdate and runs it through DBManager.Instance.returnDataTable. It then walks the rows,
 * decoding the selected text and description with StringEncryption.Decode and working out colour,
 * underline, date and privacy for each note. A row whose values fail to convert is left out while
 * the rest are still returned, so the collection can be shorter than the table.
 */
using System;
using System.Data;
using System.Drawing.Imaging;
using WinOfflineReader.Utils;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using System.Windows;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Data.SQLite;
using DataTable = System.Data.DataTable;

namespace WinOfflineReader.Managers
{
    public partial class DBQueryManager
    {

        private Version version = Assembly.GetEntryAssembly().GetName().Version;
        public DBQueryManager()
        {

        }
        #region PDF Offline notes

        /// <summary>
        /// With isUpdate false it returns notes not yet on the server (servernoteid '0') whose
        /// dataStatus is not the delete value. With isUpdate true it returns notes that already
        /// have a server id and whose dataStatus is 'update'. Both queries are limited to type 'N',
        /// the given user and OfflineModel.Instance.pub_SiteId. When no row matches, the collection
        /// comes back empty.
        /// </summary>
        public ObservableCollection<PDFNoteModel> GetPdfOfflineNotes(String uid, bool isUpdate)
        {
            string qry = null;
            // A null uid is treated as empty, and each single quote is doubled so that a name like
            // O'Neil stays inside the quoted SQL literal.
            string safeUid = (uid ?? "").Replace("'", "''");
            if (!isUpdate)
            {
                qry = "SELECT * from ioffline_pdf_notes where type='N' and userid='" + safeUid + "' and site_id='" + OfflineModel.Instance.pub_SiteId + "' and dataStatus!='" + SyncdataStatus.DELETE.Value + "' and servernoteid= '0';";

            }
            else
            {
                qry = "SELECT * from ioffline_pdf_notes where type='N' and userid='" + safeUid + "' and site_id='" + OfflineModel.Instance.pub_SiteId + "' and dataStatus = 'update' and servernoteid!= '0';";

            }

            DataTable dataTable = new DataTable();
            dataTable = DBManager.Instance.returnDataTable(qry);
            ObservableCollection<PDFNoteModel> items = new ObservableCollection<PDFNoteModel>();

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                // Any conversion error in this outer block drops just this row, for example a
                // non-numeric servernoteid or createddate.
                try
                {
                    // createddate holds seconds counted from 1970-01-01 in local time; for
                    // example, 86400 becomes 02-01-1970 in the dd-MM-yyyy Date string.
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Local);
                    string noteid = dataTable.Rows[i]["noteid"].ToString();
                    String damssid = dataTable.Rows[i]["damsid"].ToString();
                    String pageno = dataTable.Rows[i]["notepagenumber"].ToString();
                    String nextpageno = dataTable.Rows[i]["notenextpagenumber"].ToString();
                    // A note with no second page takes its start page as NextPageNo, so a
                    // single-page note spans PageNo to PageNo.
                    if (nextpageno == "")
                        nextpageno = pageno;
                    String selectedtext = StringEncryption.Decode(dataTable.Rows[i]["selectedtext"].ToString());
                    String servernotetitle = dataTable.Rows[i]["servernotetitle"].ToString();
                    String servernoteDescription = dataTable.Rows[i]["servernotedescription"].ToString();
                    string notetitle = dataTable.Rows[i]["notetitle"].ToString();

                    string notedescription = StringEncryption.Decode(dataTable.Rows[i]["notedescription"].ToString());

                    String x1 = dataTable.Rows[i]["notexcoordinate"].ToString();
                    String x2 = dataTable.Rows[i]["notex2coordinate"].ToString();
                    String y1 = dataTable.Rows[i]["noteycoordinate"].ToString();
                    String y2 = dataTable.Rows[i]["notey2coordinate"].ToString();
                    String Page2_X1 = dataTable.Rows[i]["notepage2xcoordinate"].ToString();
                    String Page2_x2 = dataTable.Rows[i]["notepage2x2coordinate"].ToString();
                    String Page2_y1 = dataTable.Rows[i]["notepage2ycoordinate"].ToString();
                    String Page2_y2 = dataTable.Rows[i]["notepage2y2coordinate"].ToString();

                    String deleteflag = dataTable.Rows[i]["deleteflag"].ToString();
                    String flag = dataTable.Rows[i]["flag"].ToString();
                    String createddate = dataTable.Rows[i]["createddate"].ToString();
                    String modifieddate = dataTable.Rows[i]["modifieddate"].ToString();
                    String notecolor = "";
                    String underline = "";
                    string notepagewidth = dataTable.Rows[i]["notepagewidth"].ToString();
                    string origin = dataTable.Rows[i]["origin"].ToString();

                    // The underline colour code marks an underline note, which is shown white with
                    // underline set; every other row has underline cleared.
                    if (dataTable.Rows[i]["notewindowcolor"].ToString() == ColorCode.underline.Value)
                    {
                        notecolor = ColorCode.white.Value;
                        underline = ColorCode.underline.Value;
                    }
                    else
                    {

                        if (dataTable.Rows[i]["notewindowcolor"].ToString() == "")
                        {
                           
                                // An empty colour on a note with origin OFFLINE and page width "0"
                                // stays colourless, and its y1 is flipped against the primary
                                // screen height (e.g. 1080 − 300 = 780). Any other empty colour
                                // falls back to yellow.
                                if (origin== "OFFLINE" & notepagewidth == "0")
                                {
                                    y1 = Convert.ToString(SystemParameters.PrimaryScreenHeight - Convert.ToDouble(y1));
                                    notecolor = "";
                                }
                                else
                                {
                                    notecolor = ColorCode.yellow.Value;
                                }
                        }
                        else
                            notecolor = dataTable.Rows[i]["notewindowcolor"].ToString();
                        underline = "";
                    }
            
                    int servernoteid = Convert.ToInt32(dataTable.Rows[i]["servernoteid"].ToString());
                    epoch = epoch.AddSeconds(Convert.ToDouble((createddate.ToString())));
                    // Privacy visibility comes from the global setting, so every note in one call
                    // gets the same value.
                    Visibility privacy = Visibility.Collapsed;
                    if (OfflineModel.Instance.privacyEnabled)
                        privacy = Visibility.Visible;
                    else
                        privacy = Visibility.Collapsed;

                    
                    // Failures while building the model, such as a non-numeric page number, are
                    // written to the console and the row is skipped.
                    try
                    {
                        items.Add(new PDFNoteModel
                        {
                            note_id = noteid,
                            note_color = notecolor,
                            selectedtext = selectedtext,
                            PageNo = Convert.ToInt64(pageno),
                            NextPageNo = Convert.ToInt64(nextpageno),
                            Date = epoch.ToString("dd-MM-yyyy"),
                            deleteflag = deleteflag,
                            flag = flag,
                            servernoteid = servernoteid,
                            servernotetitle = servernotetitle,
                            servernoteDescription = servernoteDescription,
                            privacy = privacy,
                            underline = underline,
                            note_description = notedescription,
                            x1 = x1,
                            x2 = x2,
                            y1 = y1,
                            y2 = y2,
                            Page2_X1 = Page2_X1,
                            Page2_x2 = Page2_x2,
                            Page2_y1 = Page2_y1,
                            Page2_y2 = Page2_y2,
                            user_id = uid,
                            dams_id = damssid,
                            site_id = OfflineModel.Instance.pub_SiteId

                        });
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Message :-95-: " + ex.ToString());
                    }
                }
                catch (Exception e)
                {

                }
            }
            // The models hold values copied out of the table, so it can be disposed before the
            // collection is returned.
            dataTable.Dispose();
            return items;
        }
        #endregion

        


    }
}
