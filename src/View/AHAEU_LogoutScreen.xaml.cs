using System;
using System.Windows;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The settings of the EU publisher in a dialog of its own: the signed-in account with sync
    /// now, log out and switch account, and check for updates.
    /// </summary>
    public partial class AHAEU_LogoutScreen : Window
    {
        public AHAEU_LogoutScreen()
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
        /// A row asks for the login screen (after a log-out that left no books, or to switch
        /// accounts): the dialog closes and the main window shows it.
        /// </summary>
        private void LoginScreen(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                ((Offline)Application.Current.MainWindow).LoginScreen(null, null);
            }));
        }
    }
}
