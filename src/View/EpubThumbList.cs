/*
 * Binds the thumbnail list to the shared EPUB thumbnail collection when it is built and again when
 * it loads. Thumbnail images that have no source are hidden.
 */
using System.Windows;
using System.Windows.Controls;

namespace WinOfflineReader.View
{
    public partial class EpubThumbList
    {
        public EpubThumbList()
        {
            InitializeComponent();
            thumbListView.DataContext = Model.EPUBModel.Instance.EpubThumbListColl;
        }
        private void leftImge_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Image img = sender as Image;
            if (img.Source == null)
            {
                // Collapsed removes the image from the layout entirely, so it takes no space.
                img.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // A null collection leaves the binding set in the constructor. An empty collection
            // clears the binding.
            if (Model.EPUBModel.Instance.EpubThumbListColl != null)
            {
                if (Model.EPUBModel.Instance.EpubThumbListColl.Count > 0)
                    thumbListView.DataContext = Model.EPUBModel.Instance.EpubThumbListColl;
                else
                    thumbListView.DataContext = null;
            }
        }
    }
}
