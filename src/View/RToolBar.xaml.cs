using System.Windows;
using System.Windows.Controls;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The EPUB reader's toolbar.
    /// </summary>
    public partial class RToolBar : UserControl
    {
        /// <summary>
        /// Bubbles to the main window; the event's OriginalSource is true to enter full screen and
        /// false to leave it.
        /// </summary>
        public static readonly RoutedEvent FullScreenEvent = EventManager.RegisterRoutedEvent("FullScreen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RToolBar));

        public RToolBar()
        {
            InitializeComponent();
        }

        private void btnScreen_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(FullScreenEvent, btnScreen.IsChecked == true));
        }
    }
}
