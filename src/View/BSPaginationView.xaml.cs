using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Pages through the shelf 20 books at a time (DataContext: the shelf's BSPaginationViewModel).
    /// </summary>
    public partial class BSPaginationView : UserControl
    {
        private BSPaginationViewModel model;
        private int page = 0;

        public BSPaginationView()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (model != null)
            {
                model.PropertyChanged -= model_PropertyChanged;
            }
            model = DataContext as BSPaginationViewModel;
            if (model == null)
            {
                return;
            }
            model.PropertyChanged += model_PropertyChanged;
            showPage();
        }

        private void model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            showPage();
        }

        private void showPage()
        {
            page = model.CurrentPageIndex;
            pageText.Text = Properties.Resources.Shelf_Page + " " + (page + 1).ToString() + " " + Properties.Resources.Shelf_Of_Pages + " " + model.PageCount.ToString();
            firstPage.IsEnabled = page > 0;
            previousPage.IsEnabled = page > 0;
            nextPage.IsEnabled = page < model.PageCount - 1;
            lastPage.IsEnabled = page < model.PageCount - 1;
        }

        private void firstPage_Click(object sender, RoutedEventArgs e)
        {
            goToPage(0);
        }

        private void previousPage_Click(object sender, RoutedEventArgs e)
        {
            goToPage(page - 1);
        }

        private void nextPage_Click(object sender, RoutedEventArgs e)
        {
            goToPage(page + 1);
        }

        private void lastPage_Click(object sender, RoutedEventArgs e)
        {
            goToPage(model.PageCount - 1);
        }

        /// <summary>
        /// Loads the books of one page: from the search result while a search is active, otherwise
        /// from the shelf that is shown.
        /// </summary>
        private void goToPage(int index)
        {
            // The model sets OfflineModel.booksFrom and booksTo, the window the queries load.
            model.CurrentPageIndex = index;

            if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
            {
                BSToolBar.Instance.loadSearchPage();
                return;
            }
            // A publisher chosen in the shelves list is curAccount; the All Books shelf of a tenant
            // build is the current site's publisher shelf.
            AccountModel publisher = null;
            if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
            {
                if (BookShelfViewModel.Instance.curAccount.Count > 0)
                {
                    publisher = BookShelfViewModel.Instance.curAccount[0];
                }
                else
                {
                    publisher = new AccountModel();
                    publisher.site_id = Convert.ToInt64(OfflineModel.Instance.currentSiteID);
                }
            }
            BooksViewModel.instance.GetBooks(OfflineModel.Instance.ShelvesEvent, publisher);
        }
    }
}
