using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The menu shown over a selection in the EPUB page. PopupClickedEvent comes from the
    /// TextBlock Note, Highlight or Copy; EditPopupClickedEvent from a colour swatch (its Tag is
    /// the colour); DeletePopupClickedEvent from the Image underLine, addNote or removeHighlight.
    /// </summary>
    public partial class PromtAutoHighlight : UserControl
    {
        public event EventHandler PopupClickedEvent;
        public event EventHandler EditPopupClickedEvent;
        public event EventHandler DeletePopupClickedEvent;

        private string currentView = "";

        public PromtAutoHighlight()
        {
            InitializeComponent();
            CurrentView = "";
        }

        /// <summary>
        /// "EditHighlightView" shows the edit view of a highlight; anything else the selection
        /// menu, with only the entries whose feature is enabled.
        /// </summary>
        public string CurrentView
        {
            get { return currentView; }
            set
            {
                currentView = value ?? "";
                bool edit = currentView == "EditHighlightView";
                colorPanel.Visibility = edit ? Visibility.Visible : Visibility.Collapsed;
                menuPanel.Visibility = edit ? Visibility.Collapsed : Visibility.Visible;
                Note.Visibility = OfflineModel.Instance.noteFeautureEnabled ? Visibility.Visible : Visibility.Collapsed;
                Highlight.Visibility = OfflineModel.Instance.highlightFeautureEnabled ? Visibility.Visible : Visibility.Collapsed;
                Copy.Visibility = OfflineModel.Instance.copyFeautureEnabled ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the edit view with the swatch of this colour marked.
        /// </summary>
        public void editHighlightWindow(string color)
        {
            CurrentView = "EditHighlightView";
            foreach (UIElement child in colorPanel.Children)
            {
                Image swatch = child as Image;
                swatch.Opacity = string.Equals(swatch.Tag as string, color, StringComparison.OrdinalIgnoreCase) ? 1.0 : 0.5;
            }
        }

        private void Menu_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (PopupClickedEvent != null)
            {
                PopupClickedEvent(sender, e);
            }
        }

        private void Color_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (EditPopupClickedEvent != null)
            {
                EditPopupClickedEvent(sender, e);
            }
        }

        private void Action_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (DeletePopupClickedEvent != null)
            {
                DeletePopupClickedEvent(sender, e);
            }
        }
    }
}
