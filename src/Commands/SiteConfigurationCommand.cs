using System.Threading;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The reading features a site allows its user (bookmarks, highlights, notes, copy, print),
    /// applied to OfflineModel's feature switches. execute asks the site; setOfflineCongif sets
    /// them from the account type where the site has no configuration service.
    /// </summary>
    class SiteConfigurationCommand : AbstractCommand
    {
        public string siteUrl;
        public string uid;
        public string userID;
        public long siteID;
        public string userType;

        /// <summary>
        /// Posts the configuration request (APIsSiteConfigParaName: request, userId) to the site on
        /// a pool thread; an answer with S "1" sets the switches and completes, any other answer
        /// reports E.
        /// </summary>
        public override void execute()
        {
            ThreadPool.QueueUserWorkItem(_ => requestConfiguration());
        }

        private void requestConfiguration()
        {
            string body = RESTService.Instance.Post(siteUrl + APIsConstants.APIsOfflineSiteConfiguration, APIsConstants.APIsSiteConfigParaName, new string[] { "getOfflineConfiguration", userID });
            ConfigurationAnswer answer = null;
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    answer = JsonConvert.DeserializeObject<ConfigurationAnswer>(body);
                }
                catch (JsonException)
                {
                }
            }
            if (answer != null && answer.S == "1" && answer.Data != null)
            {
                OfflineModel.Instance.bookmarkFeautureEnabled = answer.Data.bookmark;
                OfflineModel.Instance.highlightFeautureEnabled = answer.Data.highlight;
                OfflineModel.Instance.noteFeautureEnabled = answer.Data.note;
                OfflineModel.Instance.copyFeautureEnabled = answer.Data.copy;
                OfflineModel.Instance.printFeautureEnabled = answer.Data.print;
                notifyComplete(this, null);
            }
            else
            {
                notifyError(answer != null && answer.E != null ? answer.E : "");
            }
        }

        /// <summary>
        /// Sites without the service: the shared account of an institution (userType
        /// INSTITUTIONAL) has no personal bookmarks, highlights or notes; every other account has
        /// all features.
        /// </summary>
        public void setOfflineCongif(long site_id, string user_id, string user_type)
        {
            bool personal = user_type != AccountType.INSTITUTIONAL.Value;
            OfflineModel.Instance.bookmarkFeautureEnabled = personal;
            OfflineModel.Instance.highlightFeautureEnabled = personal;
            OfflineModel.Instance.noteFeautureEnabled = personal;
            OfflineModel.Instance.copyFeautureEnabled = true;
            OfflineModel.Instance.printFeautureEnabled = true;
            notifyComplete(this, null);
        }

        /// <summary>
        /// The answer: S "1" with the switches in Data, or the error code in E.
        /// </summary>
        private class ConfigurationAnswer
        {
            public string S { get; set; }
            public string E { get; set; }
            public SiteFeatures Data { get; set; }
        }

        private class SiteFeatures
        {
            public bool bookmark { get; set; }
            public bool highlight { get; set; }
            public bool note { get; set; }
            public bool copy { get; set; }
            public bool print { get; set; }
        }
    }
}
