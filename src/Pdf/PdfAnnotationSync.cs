using System;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WinOfflineReader.Enum;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Pdf
{
    /// <summary>
    /// Keeps the PDF notes and highlights of a Scholar account on the annotation service: a saved
    /// one is sent as XFDF (APIsConstantsScholar.PostAnnotationData) and the id of the server's
    /// record (JSONAnnotationResponse) is kept as its servernoteid; a deleted one is removed there
    /// (DeleteAnnotationData) and then from the database. When the service cannot be reached the
    /// rows stay as they are: new ones with servernoteid 0, changed ones 'update', deleted ones
    /// 'delete', which SendPending sends at the next sync.
    /// </summary>
    public static class PdfAnnotationSync
    {
        private static readonly HttpClient client = new HttpClient();

        private static string ServiceUrl(string path)
        {
            return OfflineModel.Instance.pub_SiteURL.TrimEnd('/') + "/" + path;
        }

        /// <summary>
        /// Sends a new or changed annotation as it is stored, as the XFDF of its type ("highlight"
        /// or "note"), under its own user and book; productName is its book's title (by default
        /// the open book's).
        /// </summary>
        public static void Save(long noteid, string type, string productName = null)
        {
            if (!OfflineModel.Instance.Scholar)
            {
                return;
            }
            PDFNoteModel row = DBQueryManager.Instance.pdfGetAnnotation(noteid);
            if (row == null)
            {
                return;
            }
            int pageNumber = (int)row.PageNo;
            XfdfParser parser = new XfdfParser();
            string xfdf = type == "highlight"
                ? parser.GetHighlightXfdfString(ToHighlight(row), parser.GeneratePdfAnnotationId(), pageNumber)
                : parser.GetNoteXfdfString(row, parser.GeneratePdfAnnotationId(), pageNumber);
            JObject body = new JObject
            {
                { "userId", row.user_id },
                { "productId", row.dams_id },
                { "productName", productName ?? ReaderViewModel.Instance.Book.title },
                { "pageNumber", pageNumber },
                { "pageName", pageNumber.ToString() },
                { "type", type },
                { "data", new JObject { { "xfdf", xfdf } } }
            };
            string token = OfflineModel.Instance.Token;
            Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage request = row.servernoteid == 0
                        ? new HttpRequestMessage(HttpMethod.Post, ServiceUrl(APIsConstantsScholar.PostAnnotationData))
                        : new HttpRequestMessage(HttpMethod.Put, ServiceUrl(APIsConstantsScholar.PostAnnotationData) + "/" + row.servernoteid);
                    request.Headers.Add(APIsConstantsScholar.TokenHeaderKey, token);
                    request.Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.SendAsync(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        return;
                    }
                    JSONAnnotationResponse saved = JsonConvert.DeserializeObject<JSONAnnotationResponse>(await response.Content.ReadAsStringAsync());
                    DBQueryManager.Instance.pdfSetServerId(noteid, saved.Id);
                }
                catch (HttpRequestException)
                {
                }
            });
        }

        /// <summary>
        /// Sends the account's notes and highlights that an edit could not send (pdfGetPending).
        /// </summary>
        public static void SendPending(string uid, string site_id)
        {
            if (!OfflineModel.Instance.Scholar)
            {
                return;
            }
            foreach (DataRow row in DBQueryManager.Instance.pdfGetPending(uid, site_id).Rows)
            {
                if (row["dataStatus"].ToString() == SyncdataStatus.DELETE.Value)
                {
                    Delete(Convert.ToInt64(row["noteid"]), Convert.ToInt64(row["servernoteid"]));
                }
                else
                {
                    Save(Convert.ToInt64(row["noteid"]), row["type"].ToString() == "H" ? "highlight" : "note", row["title"].ToString());
                }
            }
        }

        /// <summary>
        /// A stored highlight row as the highlight its XFDF describes.
        /// </summary>
        public static PDFHighlight ToHighlight(PDFNoteModel row)
        {
            return new PDFHighlight
            {
                X1 = row.x1,
                Y1 = row.y1,
                X2 = row.x2,
                Y2 = row.y2,
                XFDFCoordinates = row.XFDFCoordinates,
                color_code = row.note_color,
                selectedtext = row.selectedtext
            };
        }

        /// <summary>
        /// Removes a deleted annotation from the service, then its row (kept as 'delete' until
        /// then). An annotation never sent has no row left to remove.
        /// </summary>
        public static void Delete(long noteid, long servernoteid)
        {
            if (!OfflineModel.Instance.Scholar || servernoteid == 0)
            {
                return;
            }
            string token = OfflineModel.Instance.Token;
            Task.Run(async () =>
            {
                try
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Delete, ServiceUrl(APIsConstantsScholar.DeleteAnnotationData) + "/" + servernoteid);
                    request.Headers.Add(APIsConstantsScholar.TokenHeaderKey, token);
                    HttpResponseMessage response = await client.SendAsync(request);
                    if (response.IsSuccessStatusCode)
                    {
                        DBQueryManager.Instance.pdfRemoveAnnotation(noteid);
                    }
                }
                catch (HttpRequestException)
                {
                }
            });
        }
    }
}
