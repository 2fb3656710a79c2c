using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The elements InitializeComponent builds in code (the view has no XAML).
    /// </summary>
    public partial class EpubSPView
    {
        /// <summary>
        /// Holds the browser host and the highlight popup; PageInfo reads its size.
        /// </summary>
        internal Grid gridWeb;
        private Popup popUp1;
        /// <summary>
        /// The popup's content: the PromtAutoHighlight menu.
        /// </summary>
        private Grid highlightGrid;
        private bool _contentLoaded;

        /// <summary>
        /// Called when the reader closes: the view stops following the main window's size and
        /// the highlight deletions, its timers and page count stop, and its browser goes (which
        /// removes the chapter images written out).
        /// </summary>
        internal void Release()
        {
            Application.Current.MainWindow.SizeChanged -= sizeChanged;
            SaveHighlightViewModel.Instance.DeletedHighlightIdEvent -= Instance_DeletedHighlightIdEvent;
            dispatcherTimer.Stop();
            _resizeTimer.Stop();
            if (pageCal != null)
            {
                pageCal.StopCalculation();
            }
            browser.Dispose();
        }
    }
}
