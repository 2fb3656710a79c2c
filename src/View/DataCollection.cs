/*
 * Holds pie segments in an observable collection that raises change notifications as items change,
 * and carries a settable collection name.
 */
using PieControls;
using System.Collections.ObjectModel;

namespace WinOfflineReader.View
{
    public class DataCollection<T> : ObservableCollection<T> where T : PieSegment
    {
        public string CollectionName { get; set; }

        public DataCollection() : base()
        {
        }
    }
}
