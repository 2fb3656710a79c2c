using WinOfflineReader.Model;
using WinOfflineReader.Services;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// Reads the site's clock (the Date of its answer) for DateCheckOnline. Completes when it was
    /// read, reports an error when the site gave no dated answer.
    /// </summary>
    class SetServerTimeCommand : AbstractCommand
    {
        public override void execute()
        {
            long time = RESTService.Instance.GetServerTime(OfflineModel.Instance.pub_SiteURL);
            if (time > 0)
            {
                DateCheckOnline.Instance.serverTime = time;
                notifyComplete(this, null);
            }
            else
            {
                notifyError("");
            }
        }
    }
}
