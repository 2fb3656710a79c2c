/*
 * Shows the publishers on the get-books screen, filtered by the search text when the search is
 * aimed at this screen. It opens the chosen publisher's login over the main window on double-click
 * or Return. The list is built in the constructor and rebuilt each time ShelvesView raises
 * GetBooksClickedEvent, which this control follows only while it is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The get-books screen: the publishers of GetBooksViewModel.PublisherList, narrowed by the
    /// toolbar's search while it searches this screen. Choosing one lays that publisher's login
    /// screen over the window.
    /// </summary>
    public partial class BSGetBooksView : UserControl
    {
        public BSGetBooksView()
        {
            InitializeComponent();
            showPublishers();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing before adding keeps one subscription when Loaded fires more than once, so
            // each event rebuilds the list only once.
            ShelvesView.Instance.GetBooksClickedEvent -= showPublishers;
            ShelvesView.Instance.GetBooksClickedEvent += showPublishers;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Without this the ShelvesView singleton's event would keep this control alive and
            // keep updating it after it leaves the screen.
            ShelvesView.Instance.GetBooksClickedEvent -= showPublishers;
        }

        /// <summary>
        /// Runs at creation and again when the publisher list has been fetched.
        /// </summary>
        private void showPublishers()
        {
            IEnumerable<PublisherModel> publishers = GetBooksViewModel.Instance.PublisherList;
            string search = OfflineModel.Instance.SearchContent;
            if (OfflineModel.Instance.currentSearch == Search.GETBOOKSEARCH.Value && !string.IsNullOrEmpty(search))
            {
                // A case-insensitive substring match on name or description, where a null field
                // never matches: the search "press" matches the accountName "Acme Press".
                publishers = publishers.Where(x => (x.accountName != null && x.accountName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                    || (x.description != null && x.description.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0));
            }
            // The query runs once here, so ItemsSource and the empty check see the same items.
            List<PublisherModel> list = publishers.ToList();
            publisherList.ItemsSource = list;
            emptyText.Visibility = list.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void publisherList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            openPublisherLogin();
        }

        private void publisherList_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                openPublisherLogin();
            }
        }

        private void openPublisherLogin()
        {
            PublisherModel publisher = publisherList.SelectedItem as PublisherModel;
            // Return with nothing selected, or with an empty list, does nothing.
            if (publisher == null)
            {
                return;
            }
            Dictionary<string, string> details = new Dictionary<string, string>();
            details["logoURL"] = publisher.logoUrl;
            // Tenants are stored without an address: they sign in at the program's site.
            details["portalURL"] = string.IsNullOrEmpty(publisher.portalUrl) ? OfflineModel.Instance.pub_SiteURL : publisher.portalUrl;
            // These four keys are what the login screen receives from this screen.
            details["accountID"] = publisher.accountId;
            details["accountName"] = publisher.accountName;
            ((Offline)Application.Current.MainWindow).ShowLoginScreen(new BSGetBooksLoginScreen(details));
        }
    }
}
