using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Amazon.Runtime;
using Newtonsoft.Json;
using WinOfflineReader.Json;
using WinOfflineReader.Model;

namespace WinOfflineReader.Services
{
    /// <summary>
    /// The server calls. Form posts send the given names and values in order; catalogue calls
    /// are GETs that carry the sign-in token. An asynchronous call raises its event when the
    /// answer arrives, on the synchronization context of the thread that made the call (the UI
    /// thread when called from it, otherwise a pool thread); the answer is parsed into the
    /// event's parser, or null when no answer came or it is not JSON.
    /// </summary>
    public class RESTService
    {
        private static RESTService _instance = null;
        private static readonly HttpClient client = new HttpClient();

        public static RESTService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new RESTService();
                }
                return _instance;
            }
        }

        public delegate void AuthCompletedEventHandler(AuthResponseJParser response);
        public delegate void AuthCompletedEvent_Scholar(AuthResponse_ScholarJParser response);
        public delegate void AHAEU_AuthCompletedEvent(AuthResponse_AHAEUJParser response);
        public delegate void GetTokenCompletedEvent_Scholar(AuthResponse_ScholarJParser response);
        public delegate void GetInstdataCompletedEvent_Scholar(Scholar_Institution_Data response);
        public delegate void UserInfoCompletedEventHandler(UserInfoResponseJParser response);
        public delegate void SyncCompletedEventHandler(SyncBookShelfParser response);
        public delegate void SyncCompletedEventHandlerScholar(SyncBookShelfParser_Scholar response);
        public delegate void RemovedProductsCompleteCompletedEventHandler(BookshelfRemovedBooks response);
        public delegate void AddedProductsCompleteCompletedEventHandler(SyncBookShelfParser_Scholar response);
        public delegate void ResetPasswordCompletedEventHandler_AHAEU(ResetpasswordResponse_AHAEU response);

        public event AuthCompletedEventHandler AuthCompletedEvent;
        public event AuthCompletedEvent_Scholar AuthCompletedEventScholar;
        public event AHAEU_AuthCompletedEvent AuthCompletedEvent_AHAEU;
        public event GetTokenCompletedEvent_Scholar GetTokenCompletedEventScholar;
        public event GetInstdataCompletedEvent_Scholar GetInstdataCompletedEventScholar;
        public event UserInfoCompletedEventHandler UserInfoCompletedEvent;
        public event SyncCompletedEventHandler SyncCompletedEvent;
        public event SyncCompletedEventHandlerScholar SyncCompletedEventScholar;
        public event RemovedProductsCompleteCompletedEventHandler RemovedProductsComplete;
        public event AddedProductsCompleteCompletedEventHandler AddedProductsComplete;
        public event ResetPasswordCompletedEventHandler_AHAEU ResetPasswordCompletedEvent_AHAEU;

        /// <summary>
        /// True when the host answers a short HEAD request with any HTTP status. "" probes the
        /// site in use (OfflineModel.pub_SiteURL).
        /// </summary>
        public bool IsInternetAvailable(string url)
        {
            string probe = string.IsNullOrEmpty(url) ? SiteUrl() : url;
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, probe))
                using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5)))
                using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The login post. The answer goes to the event of the flow the caller subscribed to
        /// before the call: AuthCompletedEventScholar (tenant login), else AuthCompletedEvent_AHAEU
        /// (EU login), else AuthCompletedEvent.
        /// </summary>
        public void HttpPost(string url, string[] names, string[] values)
        {
            HttpRequestMessage request = Form(url, names, values);
            if (AuthCompletedEventScholar != null)
            {
                Deliver(request, body => AuthCompletedEventScholar?.Invoke(Parse<AuthResponse_ScholarJParser>(body)));
            }
            else if (AuthCompletedEvent_AHAEU != null)
            {
                Deliver(request, body => AuthCompletedEvent_AHAEU?.Invoke(Parse<AuthResponse_AHAEUJParser>(body)));
            }
            else
            {
                Deliver(request, body => AuthCompletedEvent?.Invoke(Parse<AuthResponseJParser>(body)));
            }
        }

        public void HttpPostUserInfo(string url, string[] names, string[] values)
        {
            Deliver(Form(url, names, values), body => UserInfoCompletedEvent?.Invoke(Parse<UserInfoResponseJParser>(body)));
        }

        /// <summary>
        /// Synchronous: raises GetTokenCompletedEventScholar on the calling thread and returns the
        /// answer's text (null when none came).
        /// </summary>
        public string HttpGetToken(string url)
        {
            string body = Send(new HttpRequestMessage(HttpMethod.Get, url));
            GetTokenCompletedEventScholar?.Invoke(Parse<AuthResponse_ScholarJParser>(body));
            return body;
        }

        /// <summary>
        /// Synchronous, so the institution is known when the login goes on to store the account:
        /// raises GetInstdataCompletedEventScholar on the calling thread.
        /// </summary>
        public void GetInstituiondata(string url)
        {
            GetInstdataCompletedEventScholar?.Invoke(Parse<Scholar_Institution_Data>(Send(CatalogueGet(url))));
        }

        /// <summary>
        /// A catalogue URL (…/catalog/…) is a GET with the token answered through
        /// SyncCompletedEventScholar; any other is the bookshelf post answered through
        /// SyncCompletedEvent.
        /// </summary>
        public void HttpPostSyncBookshelf(string url, string[] names, string[] values)
        {
            if (url.Contains("/catalog/"))
            {
                Deliver(CatalogueGet(url), body => SyncCompletedEventScholar?.Invoke(Parse<SyncBookShelfParser_Scholar>(body)));
            }
            else
            {
                Deliver(Form(url, names, values), body => SyncCompletedEvent?.Invoke(Parse<SyncBookShelfParser>(body)));
            }
        }

        public void HttpPostSyncBookshelfgetRemovedProducts(string url)
        {
            Deliver(CatalogueGet(url), body => RemovedProductsComplete?.Invoke(Parse<BookshelfRemovedBooks>(body)));
        }

        public void HttpPostSyncBookshelfgetAddedProducts(string url)
        {
            Deliver(CatalogueGet(url), body => AddedProductsComplete?.Invoke(Parse<SyncBookShelfParser_Scholar>(body)));
        }

        public void Resetpassword(string url, string[] names, string[] values)
        {
            Deliver(Form(url, names, values), body => ResetPasswordCompletedEvent_AHAEU?.Invoke(Parse<ResetpasswordResponse_AHAEU>(body)));
        }

        /// <summary>
        /// Synchronous post; null when no readable answer came.
        /// </summary>
        public DecryptionResponse Usernamedecrytion(string url, string[] names, string[] values)
        {
            return Parse<DecryptionResponse>(Send(Form(url, names, values)));
        }

        /// <summary>
        /// Synchronous form post; the answer's text, or null when none came.
        /// </summary>
        public string Post(string url, string[] names, string[] values)
        {
            return Send(Form(url, names, values));
        }

        /// <summary>
        /// Synchronous GET; the answer's text, or null when none came.
        /// </summary>
        public string Get(string url)
        {
            return Send(new HttpRequestMessage(HttpMethod.Get, url));
        }

        /// <summary>
        /// Saves the resource at url to path; false (and no file) when it could not be fetched.
        /// </summary>
        public bool Download(string url, string path)
        {
            string part = path + ".part";
            try
            {
                using (HttpResponseMessage response = client.Send(new HttpRequestMessage(HttpMethod.Get, url), HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        return false;
                    }
                    using (Stream input = response.Content.ReadAsStream())
                    using (FileStream output = new FileStream(part, FileMode.Create, FileAccess.Write))
                    {
                        input.CopyTo(output);
                    }
                }
                File.Move(part, path, true);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("Download " + url + " :: " + e.Message);
                if (File.Exists(part))
                {
                    File.Delete(part);
                }
                return false;
            }
        }

        /// <summary>
        /// The server's clock from the Date header of its answer to a HEAD request, in Unix
        /// seconds; 0 when no dated answer came.
        /// </summary>
        public long GetServerTime(string url)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Head, url))
                using (CancellationTokenSource timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10)))
                using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token))
                {
                    if (response.Headers.Date.HasValue)
                    {
                        return response.Headers.Date.Value.ToUnixTimeSeconds();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("GetServerTime :: " + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Puts the records (JSON texts) on the insight Kinesis stream of the publisher setup
        /// (OfflineModel's stream name, keys and region). Returns, per record, whether the stream
        /// took it; all false when the call failed.
        /// </summary>
        public bool[] SendInsights(IList<string> records, IList<string> partitionKeys)
        {
            bool[] sent = new bool[records.Count];
            try
            {
                OfflineModel model = OfflineModel.Instance;
                using (AmazonKinesisClient kinesis = new AmazonKinesisClient(new BasicAWSCredentials(model.AccessKeyId, model.InsightSecretKey), model.KinesisRegionEndPoint))
                {
                    PutRecordsRequest request = new PutRecordsRequest { StreamName = model.KinesisStreamName, Records = new List<PutRecordsRequestEntry>() };
                    for (int i = 0; i < records.Count; i++)
                    {
                        request.Records.Add(new PutRecordsRequestEntry { Data = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(records[i])), PartitionKey = partitionKeys[i] });
                    }
                    PutRecordsResponse response = kinesis.PutRecordsAsync(request).GetAwaiter().GetResult();
                    for (int i = 0; i < response.Records.Count && i < sent.Length; i++)
                    {
                        sent[i] = string.IsNullOrEmpty(response.Records[i].ErrorCode);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SendInsights :: " + e.Message);
            }
            return sent;
        }

        private static HttpRequestMessage Form(string url, string[] names, string[] values)
        {
            List<KeyValuePair<string, string>> pairs = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < names.Length && i < values.Length; i++)
            {
                pairs.Add(new KeyValuePair<string, string>(names[i], values[i]));
            }
            return new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(pairs) };
        }

        private static HttpRequestMessage CatalogueGet(string url)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
            string token = Token();
            if (!string.IsNullOrEmpty(token))
            {
                request.Headers.TryAddWithoutValidation(APIsConstantsScholar.TokenHeaderKey, token);
            }
            return request;
        }

        /// <summary>
        /// Sends the request, then hands the answer's text (null when none came) to deliver on
        /// the caller's synchronization context, or on the pool thread when there is none.
        /// </summary>
        private static void Deliver(HttpRequestMessage request, Action<string> deliver)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                string body = Send(request);
                if (context != null)
                {
                    context.Post(_ => deliver(body), null);
                }
                else
                {
                    deliver(body);
                }
            });
        }

        private static string Send(HttpRequestMessage request)
        {
            using (request)
            {
                try
                {
                    using (HttpResponseMessage response = client.Send(request))
                    using (StreamReader reader = new StreamReader(response.Content.ReadAsStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("RESTService " + request.RequestUri + " :: " + e.Message);
                    return null;
                }
            }
        }

        private static T Parse<T>(string body) where T : class
        {
            if (string.IsNullOrEmpty(body))
            {
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        // Kept out of line so that the calls which need no account state never load OfflineModel.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SiteUrl()
        {
            return OfflineModel.Instance.pub_SiteURL;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string Token()
        {
            return OfflineModel.Instance.Token;
        }
    }
}
