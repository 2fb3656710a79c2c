/*
 * Requests a user's account info by posting UID, the reader's physicalKey, "en_IN" and "1" to the
 * site's getuseraccountinfo webcall. The parsed response is handed to CompleteEvent as its sender,
 * or an error is raised when the response is null.
 */
using System;
using System.Linq;
using System.Text;
using WinOfflineReader.Services;
using WinOfflineReader.Model;
using WinOfflineReader.Json;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Commands
{
    class UserInfoCommand : AbstractCommand
    {
        public string UID { get; set; }

        public override void execute()
        {
            var baseUrl = new StringBuilder();
            baseUrl.Append(OfflineModel.Instance.pub_SiteURL);
            baseUrl.Append("webcall/");
            baseUrl.Append("getuseraccountinfo");
            var apiPara = new String[] { UID, ReaderViewModel.Instance.physicalKey, "en_IN", "1" };
            RESTService.Instance.UserInfoCompletedEvent += new RESTService.UserInfoCompletedEventHandler(resultHandler);
            RESTService.Instance.HttpPostUserInfo(baseUrl.ToString(), APIsConstants.APIsUserInfoParaNames, apiPara);
        }
        private void resultHandler(UserInfoResponseJParser response)
        {
            // Removing a new delegate instance works because delegates compare equal by target and
            // method, so this detaches the handler added in execute.
            RESTService.Instance.UserInfoCompletedEvent -= new RESTService.UserInfoCompletedEventHandler(resultHandler);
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
