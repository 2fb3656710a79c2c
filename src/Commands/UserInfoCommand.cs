/*
 * Fetches the account info for UID by posting to the site's webcall endpoint, then reports the
 * parsed response through the base command's completion or error notification; execute attaches
 * the handler to the REST service's shared event and the handler detaches itself.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using WinOfflineReader.Utils;
using WinOfflineReader.View;
using WinOfflineReader.ViewModel;
namespace WinOfflineReader.Commands
{
    class UserInfoCommand : AbstractCommand
    {
        public string UID { get; set; }
        public override void execute()
        {
            var url = new StringBuilder();
            url.Append(OfflineModel.Instance.pub_SiteURL);
            url.Append("webcall/");
            url.Append("getuseraccountinfo");
            string[] paramValues;
            // These values pair by position with APIsUserInfoParaNames, so their order must match
            // that list.
            paramValues = new[] { UID, ReaderViewModel.Instance.physicalKey, "en_IN", "1" };
            // The handler is attached before posting so it is in place whenever the event fires.
            RESTService.Instance.UserInfoCompletedEvent += resultHandler;
            RESTService.Instance.HttpPostUserInfo(url.ToString(), APIsConstants.APIsUserInfoParaNames, paramValues);
        }
        private void resultHandler(UserInfoResponseJParser response)
        {
            // Detaching on the first callback stops later user-info responses from reaching this
            // command again.
            RESTService.Instance.UserInfoCompletedEvent -= resultHandler;
            // A null response is reported as an error.
            if (response != null)
            {
                notifyComplete(response, null);
            }
            else
            {
                notifyError(Properties.Resources.Error + ".....");
            }
        }
    }
}
