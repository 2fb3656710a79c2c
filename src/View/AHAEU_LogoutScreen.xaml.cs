using System;
using System.Windows;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The settings of the EU publisher in a dialog of its own: the signed-in account with sync
    /// now and log out (or the login row while none is signed in), and check for updates.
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
            AddHandler(BSSettingsView.PublisherLoginEvent, new RoutedEventHandler(LoginScreen));
        }

        /// <summary>
        /// A request for the login screen (after a log-out that left no books, to switch
        /// accounts, or from the login row) closes this dialog and goes on in the main window,
        /// which handles these events from its own settings panel.
        /// </summary>
        private void LoginScreen(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Close();
            RoutedEvent request = e.RoutedEvent;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Application.Current.MainWindow.RaiseEvent(new RoutedEventArgs(request));
            }));
        }
    }
}
