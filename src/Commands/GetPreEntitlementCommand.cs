using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json.Linq;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Asks the book's entitlement service for the pre-entitlement file of a book before it is
    /// downloaded, stores it, and points EntitlementModel and UUIDModel at it and its service.
    /// </summary>
    class GetPreEntitlementCommand : AbstractCommand
    {
        /// <summary>
        /// The pre-entitlement call of the entitlement service (the same service that decrypts
        /// user names at /api/2.0/entitlement/entitlementencryption).
        /// </summary>
        private const string PreEntitlementCall = "/api/2.0/entitlement/preentitlement";
        private static readonly HttpClient client = new HttpClient();

        public long damsId;
        public string endPointUrl;
        public string institutionId;
        public string bookFormat;
        public string siteCode;
        public string apiKey;
        public string userId;
        /// <summary>
        /// Becomes true once the file is stored.
        /// </summary>
        public bool loadCompelete;

        /// <summary>
        /// Posts userDetails (APIsPreEntitlementUserDetailsParaName as JSON) with the key and
        /// device (APIsPreEntitlementParaName); the answer is the pre-entitlement XML. Complete or
        /// Error is raised on the UI thread.
        /// </summary>
        public override void execute()
        {
            string[] detailNames = APIsConstants.APIsPreEntitlementUserDetailsParaName;
            JObject userDetails = new JObject();
            userDetails[detailNames[0]] = damsId.ToString();
            userDetails[detailNames[1]] = siteCode;
            userDetails[detailNames[2]] = institutionId;
            userDetails[detailNames[3]] = userId;
            userDetails[detailNames[4]] = bookFormat;
            userDetails[detailNames[5]] = "";

            string[] names = APIsConstants.APIsPreEntitlementParaName;
            Dictionary<string, string> form = new Dictionary<string, string>();
            form[names[0]] = userDetails.ToString(Newtonsoft.Json.Formatting.None);
            form[names[1]] = apiKey;
            form[names[2]] = ReaderViewModel.Instance.physicalKey;
            form[names[3]] = "1";
            form[names[4]] = "en_IN";
            form[names[5]] = Constants.version;

            string url = endPointUrl.TrimEnd('/') + PreEntitlementCall;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + "PreEntitlement";
            string file = folder + Path.DirectorySeparatorChar + damsId.ToString() + ".ipef";
            Task.Run(async () =>
            {
                string error = null;
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form));
                    string body = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        Directory.CreateDirectory(folder);
                        File.WriteAllText(file, body);
                    }
                    else
                    {
                        error = body;
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (error == null)
                    {
                        EntitlementModel.Instance.preEntitlePath = file;
                        UUIDModel.Instance.serverPath = endPointUrl.TrimEnd('/') + "/";
                        loadCompelete = true;
                        notifyComplete(this, null);
                    }
                    else
                    {
                        notifyError(error);
                    }
                }));
            });
        }
    }
}
