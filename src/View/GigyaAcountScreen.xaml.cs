using System;
using System.Windows;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The account screen of the publishers that sign in on their web site: the settings list
    /// (the signed-in account with sync now, log out, open shelf, switch account, check for
    /// updates) in a dialog of its own.
    /// </summary>
    public partial class GigyaAcountScreen : Window
    {
        public GigyaAcountScreen()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Title = OfflineModel.Instance.pub_Name;
            BSSettingsView settings = new BSSettingsView();
            settings.AddItems();
            accountGrid.Children.Add(settings);
            AddHandler(BSSettingsItemView.LoginScreenEvent, new RoutedEventHandler(LoginScreen));
        }

        /// <summary>
        /// A row asks for the login screen after a log-out that left no books, or to switch or
        /// add an account. Either way the publisher's web session ends first on its sign-out page,
        /// as ELSLogoutView does, so that its sign-in page, which the main window shows next,
        /// does not sign the same user in again.
        /// </summary>
        private void LoginScreen(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (!OfflineModel.Instance.SociallogWin.IsActive)
                    OfflineModel.Instance.SociallogWin = new SocialLogin();
                OfflineModel.Instance.SociallogWin.IsLogOut = true;
                OfflineModel.Instance.SociallogWin.ReInit(OfflineModel.Instance.socialLogOutURL);
                OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(((Offline)Application.Current.MainWindow).LoginScreenClose);
                ((Offline)Application.Current.MainWindow).Hide();
                OfflineModel.Instance.SociallogWin.ShowDialog();
            }));
        }
    }
}
