using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WinOfflineReader.Json;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// First step of the tenant login: asks the account service for the tenants (publisher
    /// sites) the user EmailId belongs to. Synchronous, so its events come on the calling thread:
    /// CompleteEvent with the List&lt;Tenants_Data&gt; as sender, or ErrorEvent.
    /// </summary>
    class ScholarLoginCommand : AbstractCommand
    {
        /// <summary>
        /// The account service's tenant lookup, appended to SiteUrl.
        /// </summary>
        private const string TenantsPath = "/account/v1/tenants?userName=";

        public string EmailId;
        public string SiteUrl;

        public override void execute()
        {
            string body = RESTService.Instance.Get(SiteUrl + TenantsPath + Uri.EscapeDataString(EmailId));
            TenantsAnswer answer = null;
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    answer = JsonConvert.DeserializeObject<TenantsAnswer>(body);
                }
                catch (JsonException)
                {
                }
            }
            if (answer == null)
            {
                notifyError("");
            }
            else if (answer.Status == "200" && answer.Data != null && answer.Data.Count > 0)
            {
                notifyComplete(answer.Data, null);
            }
            else
            {
                notifyError(answer.Error != null ? answer.Error.ToString() : "");
            }
        }

        /// <summary>
        /// The answer: Status "200" and the tenants in Data, or Error.
        /// </summary>
        private class TenantsAnswer
        {
            public string Status { get; set; }
            public List<Tenants_Data> Data { get; set; }
            public ScholarError Error { get; set; }
        }
    }
}
