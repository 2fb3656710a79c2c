using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The list layout of the shelf; BSBookThumbView fills InnerListView with the rows and reads
    /// the selection from it.
    /// </summary>
    public partial class BSBookListView : UserControl
    {
        public BSBookListView()
        {
            InitializeComponent();
        }
    }
}
