using System;
using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// A list of publisher accounts in the shelves list. A change of selection raises
    /// PublisherListViewClickedEvent with the list as sender and this control's Name as type.
    /// </summary>
    public partial class ShelvesPublisherListView : UserControl
    {
        public delegate void ClickedEventHandler(object sender, EventArgs e, string type);
        public event ClickedEventHandler PublisherListViewClickedEvent;

        public ShelvesPublisherListView()
        {
            InitializeComponent();
        }

        private void publisherList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PublisherListViewClickedEvent != null)
            {
                PublisherListViewClickedEvent(publisherList, e, this.Name);
            }
        }
    }
}
