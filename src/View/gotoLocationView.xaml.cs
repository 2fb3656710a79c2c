using System.Windows;
using System.Windows.Input;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Asks for the page a book opens at. A valid page goes to OfflineModel.gotoPage and raises
    /// goToLocationEvent; Cancel leaves gotoPage at 0, which opens nothing.
    /// </summary>
    public partial class gotoLocationView : Window
    {
        public delegate void goToLocation();
        public event goToLocation goToLocationEvent;

        /// <summary>
        /// The book's page count, the highest page accepted; 0 when not known.
        /// </summary>
        public int PageCount = 0;

        /// <summary>
        /// The shelf item the dialog was opened for, in case the shelf's selection is gone when
        /// the page is chosen.
        /// </summary>
        public BSBookThumbItemView selectedThumbItem;
        public BSBookListItemView selectedListItem;

        public gotoLocationView()
        {
            InitializeComponent();
            if (Application.Current.MainWindow != null && Application.Current.MainWindow != this)
            {
                Owner = Application.Current.MainWindow;
            }
            OfflineModel.Instance.gotoPage = 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (PageCount > 0)
            {
                pageCountText.Text = Properties.Resources.Shelf_Of_Pages + " " + PageCount.ToString();
            }
            pageNumber.Focus();
        }

        private void pageNumber_KeyDown(object sender, KeyEventArgs e)
        {
            errorText.Visibility = Visibility.Collapsed;
        }

        private void go_Click(object sender, RoutedEventArgs e)
        {
            int page;
            if (int.TryParse(pageNumber.Text.Trim(), out page) && page > 0 && (PageCount <= 0 || page <= PageCount))
            {
                OfflineModel.Instance.gotoPage = page;
                Close();
                if (goToLocationEvent != null)
                {
                    goToLocationEvent();
                }
            }
            else
            {
                errorText.Visibility = Visibility.Visible;
            }
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            OfflineModel.Instance.gotoPage = 0;
            Close();
        }
    }
}
