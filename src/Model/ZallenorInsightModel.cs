/*
 * Holds one analytics event as lower-camel-case auto-properties: eventTime and siteId as long,
 * with string identifiers, file format, sync state, ISBN and file size.
 */
using System;

namespace WinOfflineReader.Model
{
    public class ZallenorInsightModel
    {
        public string event_type { get; set; }
        public long eventTime { get; set; }
        public string tenantId { get; set; }
        public string insight_SiteId { get; set; }
        public long siteId { get; set; }
        public string damsId { get; set; }
        public String userId { get; set; }
       
        public string fileFormat { get; set; }
        public string severSynced { get; set; }
        public string isbn { get; set; }
        public string fileSize { get; set; }
    }
}
