using System;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Model;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The bookshelf screen of the main window: the toolbar on top, the shelves list at the left
    /// and the book panel (bsshelbookview) beside it.
    /// </summary>
    public partial class BSBookshelfView : UserControl
    {
        public BSBookshelfView()
        {
            InitializeComponent();
            toolBar.ToolBarClickedEvent += toolBar_ToolBarClickedEvent;
        }

        /// <summary>
        /// The toolbar names the clicked control: the two view icons switch the shelf layout,
        /// the settings icon opens or closes the settings panel, and the side panel button (and
        /// GetBooks, which the toolbar treats alike) shows or hides the shelves list.
        /// </summary>
        private void toolBar_ToolBarClickedEvent(object sender, EventArgs e)
        {
            string name = (sender as Button).Name;
            switch (name)
            {
                case "ThumbnailView":
                case "ListView":
                    OfflineModel.Instance.BookViewIconClicked = true;
                    bsshelbookview.BooksViews(name);
                    break;
                case "Settings":
                case "Settings_Button":
                    bsshelbookview.BooksViews("Settings");
                    break;
                default:
                    if (shelvesView.Visibility == Visibility.Visible)
                    {
                        shelvesView.Visibility = Visibility.Collapsed;
                        shelvesColumn.Width = new GridLength(0);
                    }
                    else
                    {
                        shelvesView.Visibility = Visibility.Visible;
                        shelvesColumn.Width = new GridLength(220);
                    }
                    break;
            }
        }
    }
}
