/*
 * The control only signals a choice: the event carries no data, so subscribers read the selection
 * themselves. A click on the header opens BSAddshelfView as a modal dialog.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WinOfflineReader.View
{
    /// <summary>
    /// The custom shelves in the shelves list. Choosing one raises AddshelfListViewClickedEvent
    /// (ShelvesView loads its books); the header creates a new shelf.
    /// </summary>
    public partial class BSAddshelf : UserControl
    {
        public delegate void AddshelfListViewClickedEventHandler();
        public event AddshelfListViewClickedEventHandler AddshelfListViewClickedEvent;

        public BSAddshelf()
        {
            InitializeComponent();
        }

        public void setHeader(string text)
        {
            header.Text = text;
        }

        private void edList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (AddshelfListViewClickedEvent != null)
            {
                // Raised on every selection change, including one that clears the selection.
                AddshelfListViewClickedEvent();
            }
        }

        private void headerPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // action is left unset here, so the dialog creates the shelf without adding books.
            BSAddshelfView shelf = new BSAddshelfView
            {
                ResizeMode = ResizeMode.NoResize,
                WindowState = WindowState.Normal,
                WindowStyle = WindowStyle.None,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            shelf.Action.Text = Properties.Resources.Create_Shelf;
            shelf.CreateShelf.Content = Properties.Resources.Create;
            shelf.shelfName.Focus();
            shelf.ShowDialog();
        }
    }
}
