using System;
using System.Collections;
using System.Windows;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;

namespace WinOfflineReader.Commands
{
    /// <summary>
    /// The sign-in the login screen starts: authenticates the user (AuthenticateUserCommand) or
    /// takes a user a social login already identified, stores the account, then syncs its
    /// bookshelf. Completes once the bookshelf sync has ended (also when the sync failed: the
    /// account is signed in and the shelf shows what was stored); an authentication failure is
    /// reported through ErrorEvent. UpdateLoginMessage gives the progress text, on the UI thread.
    /// </summary>
    class LogInActionCommand : AbstractCommand
    {
        public delegate void Loginmessage(string val);
        public event Loginmessage UpdateLoginMessage;

        public string username;
        public string password;
        public string siteUrl;
        public string site_id;
        public string publisherID;
        public string siteLogoUrl;
        public string userType;
        public string publisherName;

        private AuthenticateUserCommand authenticate;

        public override void execute()
        {
            authenticate = new AuthenticateUserCommand
            {
                username = username,
                password = password,
                siteUrl = siteUrl,
                site_id = site_id,
                publisherID = publisherID,
                siteLogoUrl = siteLogoUrl,
                userType = userType,
                publisherName = publisherName
            };
            authenticate.CompleteEvent += authenticate_CompleteEvent;
            authenticate.ErrorEvent += authenticate_ErrorEvent;
            authenticate.execute();
        }

        /// <summary>
        /// Social login: the provider gave userId and userName, so the account is stored without
        /// a password login.
        /// </summary>
        public void execute(string userId, string userName)
        {
            if (!siteUrl.EndsWith("/") && !siteUrl.EndsWith("\\"))
            {
                siteUrl = siteUrl + "/";
            }
            Hashtable data = new Hashtable();
            data.Add("userId", userId);
            data.Add("site_id", site_id);
            data.Add("publisherID", publisherID);
            data.Add("password", "");
            data.Add("userType", userType);
            data.Add("siteUrl", siteUrl);
            data.Add("siteLogoUrl", siteLogoUrl);
            data.Add("publisherName", publisherName);
            data.Add("institutionId", 0);
            data.Add("last_sync_time", "0");
            data.Add("username", userName);
            data.Add("CoverType", "");
            DBQueryManager.Instance.accAddUserAccounts(data);

            SiteConfigurationCommand siteConfig = new SiteConfigurationCommand { siteUrl = siteUrl, uid = userId, userID = userId, siteID = Convert.ToInt64(site_id), userType = userType };
            siteConfig.execute();
            syncBookshelf(userId, siteUrl);
        }

        private void authenticate_ErrorEvent(string msg)
        {
            notifyError(msg);
        }

        private void authenticate_CompleteEvent(object sender, EventArgs e)
        {
            authenticate.addData();
            if (OfflineModel.Instance.Scholar)
            {
                // A tenant login stores the account under the chosen tenant (pub_SiteId), which
                // can differ from the screen's site (a single tenant offered); sync to the same.
                site_id = OfflineModel.Instance.pub_SiteId;
            }
            syncBookshelf(authenticate.userId, authenticate.siteUrl);
        }

        private void syncBookshelf(string userId, string url)
        {
            updateLoginMessage(WinOfflineReader.Properties.Resources.Syncing);
            SyncBookshelfCommand sync = new SyncBookshelfCommand
            {
                firstlogin = true,
                uid = userId,
                userID = userId,
                siteID = Convert.ToInt64(site_id),
                siteUrl = url,
                // A tenant login stores the account type its token gives (AuthenticateUserCommand).
                userType = OfflineModel.Instance.Scholar ? EntitlementModel.Instance.itemType : userType
            };
            OfflineModel.Instance.currentSiteID = site_id;
            sync.CompleteEvent += (s, e) => notifyComplete(this, null);
            sync.ErrorEvent += msg => notifyComplete(this, null);
            sync.execute();
        }

        private void updateLoginMessage(string text)
        {
            if (UpdateLoginMessage != null)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => UpdateLoginMessage(text)));
            }
        }
    }
}
