/*
 * Two zalleNor event types as shared single instances, each Value equal to its field name.
 */
namespace WinOfflineReader.Enum
{
    /// <summary>
    /// Event types of the zalleNor usage events (ZallenorInsightModel.event_type).
    /// </summary>
    public class ZallenorInsightsType
    {
        public static readonly ZallenorInsightsType BOOKREAD = new ZallenorInsightsType("BOOKREAD");
        /// <summary>
        /// Same string as ScholarInsightType.DOWNLOADCOMPLETE, though the objects are of different
        /// types.
        /// </summary>
        public static readonly ZallenorInsightsType DOWNLOADCOMPLETE = new ZallenorInsightsType("DOWNLOADCOMPLETE");

        private ZallenorInsightsType(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
