using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Ionic.Zip;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Epub;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Downloads one book for DownloadManager: asks the site for the book's download address,
    /// fetches the package with progress, unpacks it into Temp\site_id\user_id\dams_id (the
    /// layout of Documents\ApplicationFolder\site_id\user_id\dams_id, where DownloadManager moves
    /// it and the readers open it) and stores the book key and the completed state. A paused
    /// download keeps its partial package and goes on from there when the book is downloaded again.
    /// </summary>
    class DownloadBookCommand : AbstractCommand
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// The commands not yet finished, by site_id\user_id\dams_id, so Pause can reach them.
        /// </summary>
        private static readonly Dictionary<string, DownloadBookCommand> running = new Dictionary<string, DownloadBookCommand>();

        /// <summary>
        /// The kinds of file of an advanced-contents EPUB kept encrypted with the device key.
        /// </summary>
        internal static readonly string[] EncryptedKinds = { ".html", ".xhtml", ".htm", ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

        public delegate void BookDownloadFailed(BSBookModel data);
        public event BookDownloadFailed bookdownloadFailedEvent;

        public string dams_id;
        public long site_id;
        public string user_id;
        public string siteURL;
        public string fileformat;
        /// <summary>
        /// When the download completed, as bsDownload_complete stored it.
        /// </summary>
        public long download_Date;

        private string applyrule;
        private string decryption_key;
        private CancellationTokenSource pauseSource = new CancellationTokenSource();

        public DownloadBookCommand(string dams_id, long site_id, string user_id, string institution_id, string site_url, string fileformat, string applyrule, string filepath, string bk, string decryption_key)
        {
            this.dams_id = dams_id;
            this.site_id = site_id;
            this.user_id = user_id;
            this.siteURL = site_url;
            this.fileformat = fileformat;
            this.applyrule = applyrule;
            this.decryption_key = decryption_key;
            lock (running)
            {
                running[BookKey(dams_id, site_id, user_id)] = this;
            }
        }

        /// <summary>
        /// Stops the book's download if it is running; its partial package stays for the next one.
        /// </summary>
        public static void Pause(string dams_id, long site_id, string user_id)
        {
            lock (running)
            {
                DownloadBookCommand cmd;
                if (running.TryGetValue(BookKey(dams_id, site_id, user_id), out cmd))
                {
                    cmd.pauseSource.Cancel();
                }
            }
        }

        private static string BookKey(string dams_id, long site_id, string user_id)
        {
            return site_id.ToString() + "\\" + user_id + "\\" + dams_id;
        }

        public override void execute()
        {
            string bookFolder = Path.Combine(Path.GetTempPath(), site_id.ToString(), user_id, dams_id);
            string package = bookFolder + ".zip";
            bool completed = false;
            try
            {
                string key = decryption_key;
                string url = null;
                if (OfflineModel.Instance.Scholar)
                {
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, siteURL + APIsConstantsScholar.APIs_Scholar_Bookdownload_part1 + dams_id + APIsConstantsScholar.APIs_Scholar_Bookdownload_part2);
                    request.Headers.Add(APIsConstantsScholar.TokenHeaderKey, OfflineModel.Instance.Token);
                    BookDownloadResponse_Scholar answer = JsonConvert.DeserializeObject<BookDownloadResponse_Scholar>(ReadAnswer(request));
                    if (answer != null && answer.Data != null && !string.IsNullOrEmpty(answer.Data.URL))
                    {
                        url = answer.Data.URL;
                    }
                    else
                    {
                        notifyError(answer != null && answer.Error != null ? answer.Error.ToString() : "");
                    }
                }
                else
                {
                    string[] values = { dams_id, user_id, "1", "en_IN", ReaderViewModel.Instance.physicalKey, Constants.version };
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, siteURL + APIsConstants.APIsWebcall + APIsConstants.APIsDownloadBookURL);
                    request.Content = new FormUrlEncodedContent(APIsConstants.APIsDownloadBookParaName.Select((name, i) => new KeyValuePair<string, string>(name, values[i])));
                    BookDownloadResponse answer = JsonConvert.DeserializeObject<BookDownloadResponse>(ReadAnswer(request));
                    if (answer != null && answer.S == "1" && answer.Data != null && !string.IsNullOrEmpty(answer.Data.URL))
                    {
                        url = answer.Data.URL;
                        if (!string.IsNullOrEmpty(answer.Data.Key))
                        {
                            key = answer.Data.Key;
                        }
                    }
                    else
                    {
                        notifyError(answer != null && answer.E != null ? answer.E : "");
                    }
                }

                if (url != null)
                {
                    DownloadPackage(url, package, key);
                    Unpack(package, bookFolder, key);
                    File.Delete(package);
                    download_Date = DBQueryManager.Instance.bsDownload_complete(fileformat, key, dams_id, site_id.ToString(), user_id);
                    completed = true;
                }
            }
            catch (Exception)
            {
                // Includes the cancellation of a paused download, told apart below.
            }
            finally
            {
                lock (running)
                {
                    DownloadBookCommand cmd;
                    if (running.TryGetValue(BookKey(dams_id, site_id, user_id), out cmd) && cmd == this)
                    {
                        running.Remove(BookKey(dams_id, site_id, user_id));
                    }
                }
            }

            // Raised outside the try: a fault in a completion handler must not undo the download.
            // The handlers run on this pool thread, where an exception would end the program: it
            // is logged, as the program's own crash handlers do.
            try
            {
                if (completed)
                {
                    notifyComplete(this, null);
                }
                else if (!pauseSource.IsCancellationRequested)
                {
                    Failed(bookFolder, package);
                }
            }
            catch (Exception ex)
            {
                File.AppendAllLines(OfflineModel.Instance.LogFile, new string[] { "DownloadBookCommand :: " + ex });
            }
            // Paused: the partial package stays where the next download of the book looks.
        }

        private string ReadAnswer(HttpRequestMessage request)
        {
            using (HttpResponseMessage response = client.Send(request, pauseSource.Token))
            using (StreamReader reader = new StreamReader(response.Content.ReadAsStream(pauseSource.Token)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Fetches the package to the given file, going on from a partial one when the server
        /// allows, and reports each new whole percent.
        /// </summary>
        private void DownloadPackage(string url, string package, string key)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(package));
            long have = File.Exists(package) ? new FileInfo(package).Length : 0;
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            if (have > 0)
            {
                request.Headers.Range = new RangeHeaderValue(have, null);
            }
            using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, pauseSource.Token))
            {
                response.EnsureSuccessStatusCode();
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    have = 0;
                }
                long total = response.Content.Headers.ContentLength.HasValue ? have + response.Content.Headers.ContentLength.Value : 0;
                using (Stream input = response.Content.ReadAsStream(pauseSource.Token))
                using (FileStream output = new FileStream(package, have > 0 ? FileMode.Append : FileMode.Create))
                {
                    byte[] buffer = new byte[81920];
                    int lastPercent = -1;
                    int read;
                    while ((read = input.ReadAsync(buffer, 0, buffer.Length, pauseSource.Token).GetAwaiter().GetResult()) > 0)
                    {
                        output.Write(buffer, 0, read);
                        have += read;
                        int percent = total > 0 ? (int)(have * 100 / total) : 0;
                        if (percent != lastPercent)
                        {
                            lastPercent = percent;
                            notifyProgress(percent, new BSBookModel { dams_id = dams_id, site_id = site_id, user_id = user_id, download_percent = percent, decryption_key = key });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks the package into the book's folder. A PDF book's file is then named
        /// pdf-&lt;dams_id&gt;.pdf, the name the PDF reader opens; under a copy rule (applyrule not
        /// "0", not a catalogue build) the reader decrypts it with the device key, so it is
        /// encrypted with that key here. An EPUB with the advanced table of contents has its pages
        /// and pictures read with the device key too (Spine, the parser's copyAvdImage), so they
        /// are encrypted with it here, after leaving the book key (key) under a copy rule.
        /// </summary>
        private void Unpack(string package, string bookFolder, string key)
        {
            if (Directory.Exists(bookFolder))
            {
                Directory.Delete(bookFolder, true);
            }
            using (ZipFile zip = ZipFile.Read(package))
            {
                zip.ExtractAll(bookFolder, ExtractExistingFileAction.OverwriteSilently);
            }
            if (fileformat == BookType.PDF.Value)
            {
                string pdf = Path.Combine(bookFolder, "pdf-" + dams_id + ".pdf");
                if (!File.Exists(pdf))
                {
                    File.Move(Directory.GetFiles(bookFolder, "*.pdf", SearchOption.AllDirectories).First(), pdf);
                }
                if (applyrule != "0" && !OfflineModel.Instance.Scholar)
                {
                    SymetricDEncrypt.EncryptFile(pdf, pdf + ".enc", ReaderViewModel.Instance.encryptKey);
                    File.Move(pdf + ".enc", pdf, true);
                }
            }
            else if (fileformat == BookType.EPUB.Value && IsAdvanced(bookFolder))
            {
                bool copyRule = applyrule != "0" && !OfflineModel.Instance.Scholar && !string.IsNullOrEmpty(key);
                foreach (string file in Directory.GetFiles(bookFolder, "*", SearchOption.AllDirectories).Where(x => EncryptedKinds.Contains(Path.GetExtension(x), StringComparer.OrdinalIgnoreCase) && x.IndexOf("\\assets\\css\\logo.png") < 0))
                {
                    string plain = file + ".plain";
                    if (copyRule)
                    {
                        SymetricDEncrypt.DecryptImgFile(file, plain, key);
                    }
                    else
                    {
                        File.Move(file, plain);
                    }
                    SymetricDEncrypt.EncryptFile(plain, file, ReaderViewModel.Instance.encryptKey);
                    File.Delete(plain);
                }
            }
        }

        /// <summary>
        /// Whether the unpacked EPUB's package (OPF) lists the advanced table of contents, by the
        /// media type the parser looks for; the parser stops before it for a fixed-layout book.
        /// </summary>
        private static bool IsAdvanced(string bookFolder)
        {
            string container = Path.Combine(bookFolder, "META-INF", "container.xml");
            if (!File.Exists(container))
            {
                return false;
            }
            string opf = File.ReadAllText(Path.Combine(bookFolder, new Container(container).file));
            return opf.Contains("application/x-ipcncx+xml") && !opf.Contains("pre-paginated");
        }

        /// <summary>
        /// Removes what the failed download left, puts the book back to ready-to-download and
        /// tells DownloadManager.
        /// </summary>
        private void Failed(string bookFolder, string package)
        {
            try
            {
                if (File.Exists(package))
                {
                    File.Delete(package);
                }
                if (Directory.Exists(bookFolder))
                {
                    Directory.Delete(bookFolder, true);
                }
            }
            catch (Exception)
            {
            }
            DBQueryManager.Instance.bsReadytoDownloadstatus(dams_id, site_id.ToString(), user_id);
            if (bookdownloadFailedEvent != null)
            {
                bookdownloadFailedEvent(new BSBookModel { dams_id = dams_id, site_id = site_id, user_id = user_id });
            }
        }
    }
}
