using System.Threading;
using Newtonsoft.Json;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Usage events of the catalogue (Scholar) builds: kept offline, sent to the insight stream
    /// when a connection is there.
    /// </summary>
    class ScholarInsightCommand : InsightCommand
    {
        private const string Kind = "SCHOLAR";

        public ScholarInsightModel DataModel;

        public override void execute()
        {
            SetOfflineInsight(DataModel);
        }

        /// <summary>
        /// Keeps the event and, when the network is up, sends the kept events on a pool thread.
        /// </summary>
        public void SetOfflineInsight(ScholarInsightModel model)
        {
            StoreInsight(Kind, JsonConvert.SerializeObject(model));
            if (NetworkMonitor.Instance.netAvailable())
            {
                ThreadPool.QueueUserWorkItem(_ => ExecuteAll());
            }
        }

        /// <summary>
        /// Sends every kept event.
        /// </summary>
        public void ExecuteAll()
        {
            SendInsights(Kind);
        }
    }
}
