using System.Linq;
using WinOfflineReader.Model;

namespace WinOfflineReader.Epub
{
    /// <summary>
    /// The last step of parsing: links every table of contents entry to its spine item (OpfId),
    /// then reports completion.
    /// </summary>
    class TOC
    {
        public delegate void TocCompleted();
        public event TocCompleted TocCompletedEvent;

        public void Execute(string tocPath)
        {
            foreach (NavPoint point in EPUBModel.Instance.tocList)
            {
                int position = Spine.IndexOf(point.Source ?? "", tocPath);
                if (position >= 0)
                {
                    point.OpfId = EPUBModel.Instance.Spine.ElementAt(position).Value.ID;
                }
            }
            if (TocCompletedEvent != null)
            {
                TocCompletedEvent();
            }
        }
    }
}
