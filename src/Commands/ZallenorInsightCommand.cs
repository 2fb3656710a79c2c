using System.Threading;
using Newtonsoft.Json;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Usage events of the zalleNor reader (book read, download complete): kept offline, sent to
    /// the insight stream when a connection is there.
    /// </summary>
    class ZallenorInsightCommand : InsightCommand
    {
        private const string Kind = "ZALLENOR";

        public ZallenorInsightModel DataModel;

        public override void execute()
        {
            setOfflineInsight(DataModel);
        }

        /// <summary>
        /// Keeps the event and, when the network is up, sends the kept events on a pool thread.
        /// </summary>
        public void setOfflineInsight(ZallenorInsightModel model)
        {
            StoreInsight(Kind, JsonConvert.SerializeObject(model));
            if (NetworkMonitor.Instance.netAvailable())
            {
                ThreadPool.QueueUserWorkItem(_ => executeAll());
            }
        }

        /// <summary>
        /// Sends every kept event.
        /// </summary>
        public void executeAll()
        {
            SendInsights(Kind);
        }
    }
}
