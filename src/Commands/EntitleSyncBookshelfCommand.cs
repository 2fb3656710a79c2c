using System.Collections;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// After a token (link) login: stores the signed-in account from the entitlement the token and
    /// institution data gave (EntitlementModel, OfflineModel's token), so the bookshelf sync that
    /// follows has an account to sync, then completes.
    /// </summary>
    class EntitleSyncBookshelfCommand : AbstractCommand
    {
        public override void execute()
        {
            EntitlementModel entitlement = EntitlementModel.Instance;
            OfflineModel model = OfflineModel.Instance;
            Hashtable data = new Hashtable();
            data.Add("userId", entitlement.UserID);
            data.Add("site_id", entitlement.LmSiteID);
            data.Add("publisherID", "");
            data.Add("password", "");
            data.Add("userType", entitlement.itemType);
            data.Add("siteUrl", model.pub_SiteURL);
            data.Add("siteLogoUrl", model.pub_LogoURL);
            data.Add("publisherName", model.publisher_branding);
            data.Add("institutionId", entitlement.InstitutionID);
            data.Add("institutionname", entitlement.InstitutionName);
            data.Add("username", entitlement.userName);
            if (model.ParsedToken != null && model.ParsedToken.FirstName != null)
            {
                data.Add("firstname", model.ParsedToken.FirstName);
            }
            data.Add("last_sync_time", "0");
            data.Add("token", model.Token);
            data.Add("refreshtoken", model.RefreshToken);
            data.Add("sessionid", model.SessionId);
            data.Add("CoverType", "");
            DBQueryManager.Instance.accAddUserAccounts(data);
            notifyComplete(this, null);
        }
    }
}
