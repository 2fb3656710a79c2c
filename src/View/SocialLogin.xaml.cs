using System;
using System.Collections.Specialized;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Shows the publisher's own sign-in (or sign-out) page for the publishers that sign in on
    /// their web site. When the publisher's page has signed the user in, it lands on a page whose
    /// address carries the user as the query parameters userid and username; that user is then
    /// signed in to the app through the login screen's SocialLogin, which runs LogInActionCommand.
    /// </summary>
    public partial class SocialLogin : Window
    {
        public delegate void ClickedEventHandler(string status);
        /// <summary>
        /// Raised when the window closes: "Success" once the page handed back a user, "IsLogOut"
        /// after the sign-out page, "Cancel" when the user closed the window before signing in.
        /// </summary>
        public event ClickedEventHandler LoginScreenCloseEvent;

        /// <summary>
        /// True once the publisher's page has handed back the signed-in user.
        /// </summary>
        public bool IsGotUserId = false;
        /// <summary>
        /// True when the window shows the publisher's sign-out page rather than its sign-in page.
        /// </summary>
        public bool IsLogOut = false;

        private WebBrowser browser;
        private string url;

        /// <summary>
        /// Builds only the empty window: OfflineModel creates one while it is itself being built,
        /// so nothing here may read OfflineModel or start the browser.
        /// </summary>
        public SocialLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the page the window shows: the sign-in page, or the sign-out page when IsLogOut
        /// is set.
        /// </summary>
        public void ReInit(string url)
        {
            this.url = url;
            this.Title = OfflineModel.Instance.pub_Name;
            if (browser == null)
            {
                browser = new WebBrowser();
                browser.LoadCompleted += Browser_LoadCompleted;
                browserGrid.Children.Add(browser);
            }
            if (IsLoaded)
            {
                browser.Navigate(url);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (browser != null && !string.IsNullOrEmpty(url))
            {
                browser.Navigate(url);
            }
        }

        /// <summary>
        /// The sign-out page has done its work once it is loaded. A page of the sign-in flow
        /// whose address names the user ends the sign-in: the user is signed in to the app.
        /// </summary>
        private void Browser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // Closed later, not inside the browser's own event, because closing disposes it.
            if (IsLogOut)
            {
                Dispatcher.BeginInvoke(new Action(Close));
                return;
            }
            if (e.Uri == null)
            {
                return;
            }
            NameValueCollection query = HttpUtility.ParseQueryString(e.Uri.Query);
            string userId = query["userid"];
            if (!string.IsNullOrEmpty(userId))
            {
                IsGotUserId = true;
                string userName = query["username"] ?? "";
                BSGetBooksLoginScreen.Instance.SocialLogin(userId, userName);
                Dispatcher.BeginInvoke(new Action(Close));
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (browser != null)
            {
                browser.Dispose();
            }
            if (LoginScreenCloseEvent != null)
            {
                if (IsLogOut)
                    LoginScreenCloseEvent("IsLogOut");
                else if (IsGotUserId)
                    LoginScreenCloseEvent("Success");
                else
                    LoginScreenCloseEvent("Cancel");
            }
        }
    }
}
