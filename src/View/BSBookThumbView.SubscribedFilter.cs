/*
 * Handles the bookshelf filter combo box named subscribed in the book thumbnail view. Choosing an
 * entry rebuilds BooksViewModel.instance.BookArrColl from FilterBookArrColl, keeping all books,
 * only those whose access_type is not OPEN_ACCESS, or only OPEN_ACCESS ones. It records the choice
 * in OfflineModel.Instance.filterKey and, once the control is loaded, refreshes the header text
 * and calls ListAddItem. Keyboard handling tracks a pending index while the drop-down is open and
 * commits it on Return or Space, which raises the selection handler again. The Loaded handler sets
 * the empty-shelf message and the combo's enabled state from the thumbnail panel's item count.
 */
using MahApps.Metro.Controls;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Runs on every change of the filter selection and replaces the shared BookArrColl, so
        /// anything bound to it sees the filtered books.
        /// </summary>
        private void subscribed_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<BSBookModel> lstBook = new List<BSBookModel>();
            string query = "";
            string key = OfflineModel.Instance.sortKey.ToString();
            query = OfflineModel.Instance.BookshelfSortQuery(key);

            // SelectedIndex is -1 when nothing is selected, so there is no filter to apply and the
            // book list is left as it is.
            if (subscribed.SelectedIndex == -1)
            {
                return;
            }

            // A change made through the open drop-down clears both the search box and the stored
            // search content before filtering.
            if (subscribed.IsDropDownOpen)
            {
                BSToolBar.Instance.SearchTextBox.Text = "";
                OfflineModel.Instance.SearchContent = "";
            }

            switch (subscribed.SelectedIndex)
            {
                case 0:
                    // If FilterBookArrColl is empty, this branch changes nothing, leaving
                    // BookArrColl and filterKey as they were.
                    if (BooksViewModel.instance.FilterBookArrColl.Count > 0)
                    {
                        BooksViewModel.instance.BookArrColl = BooksViewModel.instance.FilterBookArrColl;

                        // The condition is true for every access_type, so lstBook holds every book
                        // from FilterBookArrColl.
                        lstBook = BooksViewModel.instance.BookArrColl.Where(b => b.access_type != "OPEN_ACCESS" || b.access_type == "OPEN_ACCESS").ToList();
                        filterCollection = new ObservableCollection<BSBookModel>(lstBook);
                        var tempBookList = new ObservableCollection<BSBookModel>(lstBooks);
                        OfflineModel.Instance.filterKey = "All";
                        if (lstBook.Count > 0)
                        {
                            // Skip(0).Take(Count) yields every item, so BookArrColl becomes a new
                            // collection with the same books in the same order.
                            var listItems = filterCollection.Skip(0).Take(lstBook.Count);
                            var data = new ObservableCollection<BSBookModel>(listItems);
                            BooksViewModel.instance.BookArrColl = data;
                        }
                    }

                    break;
                case 1:

                    // Each branch starts from FilterBookArrColl rather than the current
                    // BookArrColl, so moving from one filter to another does not narrow an already
                    // filtered list.
                    BooksViewModel.instance.BookArrColl = BooksViewModel.instance.FilterBookArrColl;
                    var temp = BooksViewModel.instance.BookArrColl;
                    OfflineModel.Instance.filterKey = "RESTRICTED_ACCESS";
                    // For example, with five books of which two are OPEN_ACCESS, this keeps three;
                    // index 2 below would keep the other two.
                    lstBook = BooksViewModel.instance.BookArrColl.Where(b => b.access_type != "OPEN_ACCESS").ToList();
                    filterCollection = new ObservableCollection<BSBookModel>(lstBook);
                    var tempBtList = new ObservableCollection<BSBookModel>(lstBooks);
                    var Resourcebt = new ObservableCollection<BSBookModel>(lstBook);

                    if (lstBook.Count > 0)
                    {
                        var listItems = filterCollection.Skip(0).Take(lstBook.Count);
                        var data = new ObservableCollection<BSBookModel>(listItems);
                        BooksViewModel.instance.BookArrColl = data;
                    }
                    else
                    {
                        // With no matching books the view gets an empty collection, the combo
                        // stays enabled so another filter can be chosen, and the empty-shelf text
                        // is shown.
                        BooksViewModel.instance.BookArrColl = Resourcebt;
                        subscribed.IsEnabled = true;
                        EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty;

                    }
                    break;
                case 2:

                    BooksViewModel.instance.BookArrColl = BooksViewModel.instance.FilterBookArrColl;
                    var temp1 = BooksViewModel.instance.BookArrColl;
                    OfflineModel.Instance.filterKey = "OPEN_ACCESS";
                    lstBook = BooksViewModel.instance.BookArrColl.Where(b => b.access_type == "OPEN_ACCESS").ToList();
                    filterCollection = new ObservableCollection<BSBookModel>(lstBook);

                    var tempOpenBtList = new ObservableCollection<BSBookModel>(lstBook);
                    var tempClosedBtList = new ObservableCollection<BSBookModel>(lstBooks);

                    if (lstBook.Count > 0)
                    {
                        var listItems = filterCollection.Skip(0).Take(lstBook.Count);
                        var data = new ObservableCollection<BSBookModel>(listItems);
                        BooksViewModel.instance.BookArrColl = data;
                    }
                    else
                    {
                        BooksViewModel.instance.BookArrColl = tempOpenBtList;
                        subscribed.IsEnabled = true;
                        EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty;
                    }
                    break; 
                default:
                    if (subscribed.IsDropDownOpen)
                    {
                        BSToolBar.Instance.SearchTextBox.Text = "";
                        OfflineModel.Instance.SearchContent = "";
                    }
                    break;
            }
            // Selection can change before the control is loaded, so the header and list are
            // refreshed only after loading.
            if (this.IsLoaded)
            {
                tag.Text = OfflineModel.Instance.bookHeader;                
                ListAddItem();
            }
        }

        /// <summary>
        /// The drop-down is driven by tempSelectionIndex: Down on a closed combo copies the current
        /// index and opens it. For example, at index 2, Down, Down, Return selects index 3.
        /// </summary>
        private void subscribed_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (!subscribed.IsDropDownOpen)
            {                
                if (e.Key == Key.Down)
                {
                    tempSelectionIndex = subscribed.SelectedIndex;
                    subscribed.IsDropDownOpen = true;
                }
            }
            else
            {
                if (subscribed.IsDropDownOpen)
                {
                    if (e.Key == Key.Up)
                    {
                        if (tempSelectionIndex > 0)
                        {
                            tempSelectionIndex--;
                        }
                    }

                    if (e.Key == Key.Down)
                    {
                        // The pending index stays within 0 to 7.
                        if (tempSelectionIndex < 7)
                        {
                            tempSelectionIndex++;
                        }
                    }

                    // Only Return or Space commits the pending index and closes the drop-down;
                    // setting SelectedIndex raises subscribed_SelectionChanged.
                    if (e.Key == Key.Return || e.Key == Key.Space)
                    {
                        subscribed.SelectedIndex = tempSelectionIndex;
                        subscribed.IsDropDownOpen = false;
                    }
                    else
                    {
                        // e.Handled is never set here, so keys also continue to the ComboBox's own
                        // handling.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// @Loaded subscribed
        /// </summary>
        private void subscribed_Loaded(object sender, RoutedEventArgs e)
        {
            // Any thumbnail in the panel hides the empty-shelf text and enables the filter combo.
            if (BookThumbPanel.Items.Count > 0)
            {
                EmptyShelf.Visibility = Visibility.Collapsed;
                subscribed.IsEnabled = true;
            }
            else
            {
                EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty;
                // For ZalmeLio branding on the downloaded-books shelf with no entries in
                // AccountsNor, a second message line is added below the empty-shelf text.
                if (OfflineModel.Instance.publisher_branding == ApplicationName.ZalmeLio.Value)
                {
                    if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
                    {
                        if (BookShelfViewModel.Instance.AccountsNor.Count == 0)
                        {
                            EmptyShelf.Text = WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty + "\n" + WinOfflineReader.Properties.Resources.Your_bookshelf_is_empty_Message;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A parameterless delegate type with no return value, declared inside this control.
        /// </summary>
        private delegate void EmptyDelegate();
    }
}
