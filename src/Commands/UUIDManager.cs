using System;
using System.Collections.Generic;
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
    /// Registers this device with the entitlement service named by UUIDModel.serverPath and
    /// keeps the id the service gives it in UUIDModel.uuid.
    /// </summary>
    class UUIDManager : AbstractCommand
    {
        /// <summary>
        /// The device path of the service when no build setting names one.
        /// </summary>
        private const string DeviceApiPath = "api/2.0/device/";
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Posts deviceId, appVer, local and version; the answer's "uuid" is kept. Complete or
        /// Error is raised on the UI thread.
        /// </summary>
        public override void execute()
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            form["deviceId"] = ReaderViewModel.Instance.physicalKey;
            form["appVer"] = "1";
            form["local"] = "en_IN";
            form["version"] = Constants.version;
            string url = UUIDModel.Instance.serverPath + (string.IsNullOrEmpty(UUIDModel.Instance.apiPath) ? DeviceApiPath : UUIDModel.Instance.apiPath);
            Task.Run(async () =>
            {
                string error = null;
                string uuid = null;
                try
                {
                    HttpResponseMessage response = await client.PostAsync(url, new FormUrlEncodedContent(form));
                    string body = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        uuid = (string)JObject.Parse(body)["uuid"];
                    }
                    if (string.IsNullOrEmpty(uuid))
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
                        UUIDModel.Instance.uuid = uuid;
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
