using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The settings row shown while no publisher account is signed in: its login button is
    /// wired by the settings view that adds it.
    /// </summary>
    public partial class BSPublisherLoginView : UserControl
    {
        public BSPublisherLoginView()
        {
            InitializeComponent();
        }
    }
}
