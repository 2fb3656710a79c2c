/*
 * The caller sets action and the book fields before ShowDialog. CreateShelf_Click checks the name,
 * stores the shelf, adds the books, reloads the shelf list, closes the dialog and selects the new
 * shelf in ShelvesView.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Creates a custom shelf named by the user and, for ADDSHELFWITHBOOK, puts the given books
    /// on it (SelectedBooks, or the one book of dams_id, site_id and user_id), then selects it.
    /// </summary>
    public partial class BSAddshelfView : Window
    {
        public ObservableCollection<BSBookModel> SelectedBooks;
        public string action;
        public string dams_id;
        public string site_id;
        public string user_id;

        public BSAddshelfView()
        {
            InitializeComponent();
            // A window cannot own itself, and with no main window there is nothing to own it.
            if (Application.Current.MainWindow != null && Application.Current.MainWindow != this)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        private void shelfName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The error stays shown only until the name is edited.
            errorText.Visibility = Visibility.Collapsed;
        }

        private void CreateShelf_Click(object sender, RoutedEventArgs e)
        {
            string name = shelfName.Text.Trim();
            if (name == "")
            {
                showError(Properties.Resources.Shelf_Name_Required);
                return;
            }
            AddshelfCommand command = new AddshelfCommand();
            // The trimmed name is the one that is checked for duplicates and then stored.
            if (command.duplicateShelfcount(name) > 0)
            {
                showError(Properties.Resources.Shelf_Already_Exists);
                return;
            }

            AddShlefModel shelf = new AddShlefModel();
            shelf.AddShelfTitle = name;
            // The id returned for the new shelf is kept on it, and both addBooks and the search
            // below rely on it.
            shelf.AddShelfId = command.addShelfWithID(shelf);
            if (action == AddshelfEvent.ADDSHELFWITHBOOK.Value)
            {
                if (SelectedBooks != null)
                {
                    for (int i = 0; i < SelectedBooks.Count; i++)
                    {
                        command.addBooks(shelf, SelectedBooks[i].dams_id, SelectedBooks[i].site_id.ToString(), SelectedBooks[i].user_id);
                    }
                }
                // Both sources may be set; the single book is added after the selected ones.
                if (!string.IsNullOrEmpty(dams_id))
                {
                    command.addBooks(shelf, dams_id, site_id, user_id);
                }
            }
            // The list is reloaded first, so the new shelf is in AddShelfColl when its position is
            // looked up.
            BookShelfViewModel.Instance.getShelf();
            Close();

            // j ends at the new shelf's position, or at the collection's count when no entry has
            // its id.
            int j = 0;
            for (; j < BookShelfViewModel.Instance.AddShelfColl.Count; j++)
            {
                if (BookShelfViewModel.Instance.AddShelfColl[j].AddShelfId == shelf.AddShelfId)
                {
                    break;
                }
            }
            ShelvesView.Instance.shelfSelection(j);
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void showError(string message)
        {
            errorText.Text = message;
            errorText.Visibility = Visibility.Visible;
        }
    }
}
