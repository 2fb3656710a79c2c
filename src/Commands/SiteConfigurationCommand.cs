using System;
using System.Data;
using System.Threading;
using Newtonsoft.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The reading features a site allows its user (bookmarks, highlights, notes, copy, print),
    /// applied to OfflineModel's feature switches. execute asks the site and stores its answer for
    /// the account; without an answer, and in setOfflineCongif (the Scholar accounts' local
    /// settings), the stored answer is applied, or the defaults when the account has none.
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
        /// a pool thread; an answer with S "1" is stored, sets the switches and completes, any
        /// other answer sets the stored switches and reports E.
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
                DBQueryManager.Instance.siteUpdateConfiguration(siteID, userID, answer.Data.bookmark, answer.Data.highlight, answer.Data.note, answer.Data.copy, answer.Data.print);
                OfflineModel.Instance.bookmarkFeautureEnabled = answer.Data.bookmark;
                OfflineModel.Instance.highlightFeautureEnabled = answer.Data.highlight;
                OfflineModel.Instance.noteFeautureEnabled = answer.Data.note;
                OfflineModel.Instance.copyFeautureEnabled = answer.Data.copy;
                OfflineModel.Instance.printFeautureEnabled = answer.Data.print;
                notifyComplete(this, null);
            }
            else
            {
                setStoredConfiguration(siteID, userID, userType);
                notifyError(answer != null && answer.E != null ? answer.E : "");
            }
        }

        /// <summary>
        /// Sets the switches the site last gave the account (kept locally).
        /// </summary>
        public void setOfflineCongif(long site_id, string user_id, string user_type)
        {
            setStoredConfiguration(site_id, user_id, user_type);
            notifyComplete(this, null);
        }

        /// <summary>
        /// The switches as stored for the account. With nothing stored, copy and print are on,
        /// and the shared account of an institution (userType INSTITUTIONAL) has no personal
        /// bookmarks, highlights or notes while every other account has them.
        /// </summary>
        private void setStoredConfiguration(long site_id, string user_id, string user_type)
        {
            DataTable stored = DBQueryManager.Instance.siteGetConfiguration(site_id, user_id);
            bool personal = user_type != AccountType.INSTITUTIONAL.Value;
            OfflineModel.Instance.bookmarkFeautureEnabled = stored.Rows.Count > 0 ? Convert.ToBoolean(stored.Rows[0]["bookmarkEnabled"]) : personal;
            OfflineModel.Instance.highlightFeautureEnabled = stored.Rows.Count > 0 ? Convert.ToBoolean(stored.Rows[0]["highlightEnabled"]) : personal;
            OfflineModel.Instance.noteFeautureEnabled = stored.Rows.Count > 0 ? Convert.ToBoolean(stored.Rows[0]["noteEnabled"]) : personal;
            OfflineModel.Instance.copyFeautureEnabled = stored.Rows.Count == 0 || Convert.ToBoolean(stored.Rows[0]["copyEnabled"]);
            OfflineModel.Instance.printFeautureEnabled = stored.Rows.Count == 0 || Convert.ToBoolean(stored.Rows[0]["printEnabled"]);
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
