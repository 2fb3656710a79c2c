/*
 * Context-menu and selection handlers for the book panel act on whichever book or books are
 * selected, either in the thumbnail panel or in the inner list view, chosen by
 * OfflineModel.Instance.BookView. Each handler reads dams_id, site_id and user_id from the
 * selected item's DataContext by reflection. It then adds the books to a shelf, removes one from
 * the current shelf, creates a new shelf, or opens a book at a chosen place. Opening a book stores
 * a ContextMenuEvents value and page data on the shared OfflineModel singleton, raises the item's
 * clickFromContextMenu flag and calls the item's downloadImg_MouseLeftButtonDown handler directly.
 * The class-level item and Loc fields carry the target shelf and the go-to-location dialog between
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls;
using WinOfflineReader.Model;
using WinOfflineReader.Commands;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Enum;
using WinOfflineReader.Utils;
using WinOfflineReader.Managers;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Handles a click on a shelf entry of the add-to-shelf menu. The MenuItem's Tag holds the
        /// shelf id and its Header the shelf title. A Tag of "0" opens BSAddshelfView to create a
        /// shelf, while any other id adds the selected books straight into that shelf and then
        /// selects it in ShelvesView.
        /// </summary>
        private void menuItemclick(object sender, RoutedEventArgs e)
        {

            // Senders that are not a MenuItem fall through and nothing happens.
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                
              
                Console.WriteLine(mi.Tag);

                // The shared item field is replaced on every click, so it always describes the
                // shelf of the latest click.
                item = new AddShlefModel();
                // Convert.ToInt16 parses the Tag text, so the id must fit in a short (-32768 to
                // 32767) or an OverflowException is raised.
                item.AddShelfId = Convert.ToInt16(mi.Tag);
                // The chosen id is recorded as the current shelf on the shared model;
                // deleteshelf_Click later reads it back from there.
                OfflineModel.Instance.currentShelfID= item.AddShelfId;
                item.AddShelfTitle = mi.Header.ToString();

                   string dams_id=""; string site_id="" ; string user_id="";

                // Example: Tag "0" takes this branch and opens the create dialog, while Tag "7"
                // skips it and adds the selection to shelf 7.
                if (mi.Tag.ToString() == "0")
                {
                    // Stays empty unless the clicked item is named newSelfforMultiSelect, in which
                    // case the dialog receives the current selection and creates the shelf
                    // together with those books.
                    ObservableCollection<BSBookModel> book = new ObservableCollection<BSBookModel>();

                    if (mi.Name == "newSelfforMultiSelect")
                    {
                        // Thumbnail mode reads the selection from BookThumbPanel itself; list mode
                        // reads it from the BSBookListView hosted as the panel's first item.
                        if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                        {
                            // With one selected item SelectedItems.Count is 1, so the single
                            // SelectedItem is used instead of the loop; both routes give a
                            // collection holding that one book.
                            if (BookThumbPanel.SelectedItems.Count > 1)
                            {
                                foreach (BSBookThumbItemView ir in BookThumbPanel.SelectedItems)
                                {

                                    // Reflection by property name means the DataContext type must
                                    // expose public dams_id, site_id and user_id properties; a
                                    // missing one makes GetProperty return null and the chained
                                    // call throw.
                                    dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                                    site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                                    user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                                    // site_id is read as text and converted back to a long here,
                                    // so its text must be numeric.
                                    book.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                                }
                            }
                            else
                            {
                                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;

                                 dams_id = Tv.DataContext.GetType().GetProperty("dams_id").GetValue(Tv.DataContext, null).ToString();
                                 site_id = Tv.DataContext.GetType().GetProperty("site_id").GetValue(Tv.DataContext, null).ToString();
                                 user_id = Tv.DataContext.GetType().GetProperty("user_id").GetValue(Tv.DataContext, null).ToString();
                                book.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                            }
                        }
                        else
                        {
                            // In list mode the panel holds one BSBookListView at index 0, and its
                            // InnerListView carries the actual selection.
                            BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                            if (Lv.InnerListView.SelectedItems.Count > 1)
                            {
                                foreach (BSBookListItemView ir in Lv.InnerListView.SelectedItems)
                                {

                                    dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                                    site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                                    user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                                    book.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                                }
                            }
                            else
                            {
                                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                                dams_id = Lt.DataContext.GetType().GetProperty("dams_id").GetValue(Lt.DataContext, null).ToString();
                                site_id = Lt.DataContext.GetType().GetProperty("site_id").GetValue(Lt.DataContext, null).ToString();
                                user_id = Lt.DataContext.GetType().GetProperty("user_id").GetValue(Lt.DataContext, null).ToString();
                                book.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                            }
                        }
                    }

                    // The dialog is borderless, non-resizable and centred; SelectedBooks and the
                    // ADDSHELFWITHBOOK action hand it the collected books for the shelf it
                    // creates.
                    BSAddshelfView bsAddshelf = new BSAddshelfView() { ResizeMode = System.Windows.ResizeMode.NoResize, WindowState = System.Windows.WindowState.Normal, WindowStyle = System.Windows.WindowStyle.None, WindowStartupLocation = WindowStartupLocation.CenterScreen, SelectedBooks = book, action = AddshelfEvent.ADDSHELFWITHBOOK.Value };
                    bsAddshelf.Action.Text = Properties.Resources.Create_Shelf;
                    bsAddshelf.CreateShelf.Content = Properties.Resources.Create;
                    // Focus is requested before ShowDialog so the name box is ready when the modal
                    // window appears; ShowDialog blocks until the dialog closes.
                    bsAddshelf.shelfName.Focus();
                    bsAddshelf.ShowDialog();
                   
                }
                else
                {
                    // Adding to an existing shelf: each book is checked with checkBookExist
                    // against the target shelf before addBooks, so a book already on that shelf is
                    // not added again.
                    if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                    {
                        // In multi-select, books already on the shelf are skipped without a
                        // message, the rest are added, and the shelf list is reloaded and the
                        // panel redrawn once after the loop.
                        if (BookThumbPanel.SelectedItems.Count > 1)
                        {
                            foreach (BSBookThumbItemView ir in BookThumbPanel.SelectedItems)
                            {

                                 dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                                 site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                                 user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                                if (!DBQueryManager.Instance.checkBookExist(item, dams_id, user_id, site_id))
                                    BookShelfViewModel.Instance.addBooks(dams_id, user_id, site_id, item);
                            }
                            // getShelf reloads the shelf collection so AddShelfColl is current
                            // before the position search below.
                            BookShelfViewModel.Instance.getShelf();
                            BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                        }
                        else
                        {
                            BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;

                             dams_id = Tv.DataContext.GetType().GetProperty("dams_id").GetValue(Tv.DataContext, null).ToString();
                             site_id = Tv.DataContext.GetType().GetProperty("site_id").GetValue(Tv.DataContext, null).ToString();
                             user_id = Tv.DataContext.GetType().GetProperty("user_id").GetValue(Tv.DataContext, null).ToString();
                            // A single book already on the shelf shows a toast and returns early,
                            // so the refresh and the shelf selection below are skipped.
                            if (!DBQueryManager.Instance.checkBookExist(item, dams_id, user_id, site_id))
                            {
                                BookShelfViewModel.Instance.addBooks(dams_id, user_id, site_id, item);
                                BookShelfViewModel.Instance.getShelf();
                                BSShelvesBookPanelView.Instance.BooksViews(OfflineModel.Instance.BookView);
                                
                            }
                            else
                            {
                                Toast.Show(Properties.Resources.Book_already_exist_in_shelf);
                                return;
                            }
                        }
                    }
                    else
                    {
                        // List-mode counterpart of the thumbnail branch, reading from the inner
                        // list view; after adding, only getShelf is called, with no BooksViews
                        // redraw.
                        BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                        if (Lv.InnerListView.SelectedItems.Count > 1)
                        {
                            foreach (BSBookListItemView ir in Lv.InnerListView.SelectedItems)
                            {

                                dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                                site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                                user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                                if (!DBQueryManager.Instance.checkBookExist(item, dams_id, user_id, site_id))
                                    BookShelfViewModel.Instance.addBooks(dams_id, user_id, site_id, item);
                            }
                            BookShelfViewModel.Instance.getShelf();
                        }
                        else
                        {
                            BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                            dams_id = Lt.DataContext.GetType().GetProperty("dams_id").GetValue(Lt.DataContext, null).ToString();
                            site_id = Lt.DataContext.GetType().GetProperty("site_id").GetValue(Lt.DataContext, null).ToString();
                            user_id = Lt.DataContext.GetType().GetProperty("user_id").GetValue(Lt.DataContext, null).ToString();
                            // Same rule as thumbnail single-select: a book already on the shelf
                            // ends the handler with a toast.
                            if (!DBQueryManager.Instance.checkBookExist(item, dams_id, user_id, site_id))
                            {
                                BookShelfViewModel.Instance.addBooks(dams_id, user_id, site_id, item);
                                BookShelfViewModel.Instance.getShelf();
                            }
                            else
                            {
                                Toast.Show(Properties.Resources.Book_already_exist_in_shelf);
                                return;
                            }
                        }

                    }
                    // Linear search for the target shelf's position in AddShelfColl. Example: ids
                    // [3, 7, 9] with target 7 stop at i = 1. If no id matches, i ends equal to
                    // Count (3 here) and that value is passed on unchanged.
                    int i = 0; 
                    for (; i < BookShelfViewModel.Instance.AddShelfColl.Count; i++)
                    {

                        if (BookShelfViewModel.Instance.AddShelfColl[i].AddShelfId == item.AddShelfId)
                        {
                            break;
                        }
                    }
                    // The shelf is selected by its position in the collection, not by its id.
                    ShelvesView.Instance.shelfSelection(i);
                }
                
                    
            }
        }

        /// <summary>
        /// Any selection change in the panel calls BooksViews with the "SettingsVisibility" key
        /// instead of a view-mode value.
        /// </summary>
        private void BookThumbPanel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
        }

        /// <summary>
        /// Removes the selected book from the shelf whose id was last stored in
        /// OfflineModel.Instance.currentShelfID. Only SelectedItem is read, so with several books
        /// selected just one is passed on.
        /// </summary>
        private void deleteshelf_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi != null)
            {
                item = new AddShlefModel();
                // Only the id is set on the new model; deleteShelfBokk receives no title.
                item.AddShelfId = OfflineModel.Instance.currentShelfID;

                if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                {
                    BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                    string dams_id = Tv.DataContext.GetType().GetProperty("dams_id").GetValue(Tv.DataContext, null).ToString();
                    string site_id = Tv.DataContext.GetType().GetProperty("site_id").GetValue(Tv.DataContext, null).ToString();
                    string user_id = Tv.DataContext.GetType().GetProperty("user_id").GetValue(Tv.DataContext, null).ToString();
                    BookShelfViewModel.Instance.deleteShelfBokk(dams_id, user_id, site_id, item);
                }
                else
                {
                    // List-mode delete reads the selection from the inner list view hosted at
                    // Items[0].
                    BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                    BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                    string dams_id = Lt.DataContext.GetType().GetProperty("dams_id").GetValue(Lt.DataContext, null).ToString();
                    string site_id = Lt.DataContext.GetType().GetProperty("site_id").GetValue(Lt.DataContext, null).ToString();
                    string user_id = Lt.DataContext.GetType().GetProperty("user_id").GetValue(Lt.DataContext, null).ToString();
                    BookShelfViewModel.Instance.deleteShelfBokk(dams_id, user_id, site_id, item);
                }
            }
        }

        /// <summary>
        /// Opens the selected book at its last read position; books whose status text is "expired"
        /// or "removed" are ignored.
        /// </summary>
        private void lastPageRead_Click(object sender, RoutedEventArgs e)
        {
            //For Last Page Read
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                // The status is compared as exact text, so only these two strings, in this casing,
                // block the action.
                if (Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "expired" && Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "removed")
                {
                    // The event code is written to the shared model before the item handler runs
                    // and stays set after the call.
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.LastPage.Value;

                    String dams_id = Tv.DataContext.GetType().GetProperty("dams_id").GetValue(Tv.DataContext, null).ToString();
                    string site_id = Tv.DataContext.GetType().GetProperty("site_id").GetValue(Tv.DataContext, null).ToString();
                    string user_id = Tv.DataContext.GetType().GetProperty("user_id").GetValue(Tv.DataContext, null).ToString();

                    BooksDetailsCommand objBookCmd = new BooksDetailsCommand();
                    // getLastRead returns a list read as page at index 0 and chapter at index 1;
                    // it must hold at least two entries or the indexing throws.
                    List<int> lastRead = objBookCmd.getLastRead(site_id, dams_id, user_id);
                    OfflineModel.Instance.gotoPage = lastRead[0];
                    OfflineModel.Instance.gotoChapter = lastRead[1];
                    // The flag is true only for the length of the direct handler call and is
                    // cleared right after, so later mouse clicks on the item see it false. The
                    // handler is called with null sender and null event args.
                    Tv.clickFromContextMenu = true;
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                    Tv.clickFromContextMenu = false;
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                //List CheckLastRead
                OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.LastPage.Value;
                if (Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "expired" && Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "removed")
                {

                    String dams_id = Lt.DataContext.GetType().GetProperty("dams_id").GetValue(Lt.DataContext, null).ToString();
                    string site_id = Lt.DataContext.GetType().GetProperty("site_id").GetValue(Lt.DataContext, null).ToString();
                    string user_id = Lt.DataContext.GetType().GetProperty("user_id").GetValue(Lt.DataContext, null).ToString();

                    BooksDetailsCommand objBookCmd = new BooksDetailsCommand();
                    List<int> lastRead = objBookCmd.getLastRead(site_id, dams_id, user_id);
                    OfflineModel.Instance.gotoPage = lastRead[0];
                    OfflineModel.Instance.gotoChapter = lastRead[1];

                    Lt.clickFromContextMenu = true;
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                    Lt.clickFromContextMenu = false;
                }
            }
        }

        /// <summary>
        /// Opens the selected book at its cover by storing ContextMenuEvents.CoverPage and calling
        /// the item's click handler; expired or removed books are ignored. cover_Click, toc_Click
        /// and beginning_Click differ only in the event value they store.
        /// </summary>
        private void cover_Click(object sender, RoutedEventArgs e)
        {
            //For Cover page
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                if (Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "expired" && Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.CoverPage.Value;
                    Tv.clickFromContextMenu = true;
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                    Tv.clickFromContextMenu = false;
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                if (Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "expired" && Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.CoverPage.Value;
                    Lt.clickFromContextMenu = true;
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                    Lt.clickFromContextMenu = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as cover_Click, with ContentPage as the stored event.
        /// </summary>
        private void toc_Click(object sender, RoutedEventArgs e)
        {
            //For Table of content
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                if (Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "expired" && Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.ContentPage.Value;
                    Tv.clickFromContextMenu = true;
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                    Tv.clickFromContextMenu = false;
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                if (Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "expired" && Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.ContentPage.Value;
                    Lt.clickFromContextMenu = true;
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                    Lt.clickFromContextMenu = false;
                }
            }
        }
      

        /// <summary>
        /// Same pattern as cover_Click, with the Begenning event.
        /// </summary>
        private void beginning_Click(object sender, RoutedEventArgs e)
        {
            //For Beginning Page
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                if (Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "expired" && Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.Begenning.Value;
                    Tv.clickFromContextMenu = true;
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                    Tv.clickFromContextMenu = false;
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                if (Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "expired" && Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.Begenning.Value;
                    Lt.clickFromContextMenu = true;
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                    Lt.clickFromContextMenu = false;
                }
            }
        }

        /// <summary>
        /// Opens the go-to-location dialog for the selected book. The dialog is kept in the Loc
        /// field so that GotoLocationChange, attached to its goToLocationEvent, can reach the item
        /// stored on it.
        /// </summary>
        private void pageoflocation_Click(object sender, RoutedEventArgs e)
        {

            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                if (Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "expired" && Tv.DataContext.GetType().GetProperty("status").GetValue(Tv.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.GoToPage.Value;
                    // A new dialog is created on each call and the handler is attached to that new
                    // instance only.
                    Loc = new gotoLocationView();
                    BSBookModel testModel = Tv.DataContext as BSBookModel;
                    // PageCount is passed only for a positive page count; with 0 the dialog keeps
                    // its own value. The list branch below never sets PageCount.
                    if (testModel.no_of_pages > 0)
                        Loc.PageCount = testModel.no_of_pages;
                    Loc.selectedThumbItem = Tv;
                    // The handler is attached before ShowDialog, so an event raised while the
                    // modal dialog is open reaches it.
                    Loc.goToLocationEvent += GotoLocationChange;
                    Loc.ShowDialog();
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;
                if (Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "expired" && Lt.DataContext.GetType().GetProperty("status").GetValue(Lt.DataContext, null).ToString() != "removed")
                {
                    OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.GoToPage.Value;
                    Loc = new gotoLocationView();
                    // The list branch stores the list item on the dialog and leaves
                    // selectedThumbItem unset.
                    Loc.selectedListItem = Lt; 
                    Loc.goToLocationEvent += GotoLocationChange;
                    Loc.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Runs when the dialog raises goToLocationEvent. It uses the current selection and falls
        /// back to the item stored on Loc when the panel has none.
        /// </summary>
        private void GotoLocationChange()
        {
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;
                // Tv is null when nothing is selected in the panel; Loc.selectedThumbItem, set in
                // pageoflocation_Click, then stands in.
                if (Tv == null)
                {
                    Tv = Loc.selectedThumbItem;
                }
                Tv.clickFromContextMenu = true;
                // A gotoPage of 0 skips opening the book; only a non-zero page calls the item
                // handler, though the flag is still set and cleared.
                if (OfflineModel.Instance.gotoPage != 0)
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                Tv.clickFromContextMenu = false;
            }
            else
            {
                // List-mode counterpart, falling back to Loc.selectedListItem when the inner list
                // has no selection.
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;
                if (Lt == null)
                {
                    Lt = Loc.selectedListItem;
                }
                Lt.clickFromContextMenu = true;
                if (OfflineModel.Instance.gotoPage != 0)
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                Lt.clickFromContextMenu = false;
            }
        }

        /// <summary>
        /// Creates a new shelf with a free "New" name, puts every selected book into it and selects
        /// that shelf. No checkBookExist call is made before adding.
        /// </summary>
        private void newSelfforMultiSelect_Click(object sender, RoutedEventArgs e)
        {
            String dams_id, site_id, user_id;
            // The selection is captured before the shelf is created; each model keeps only the
            // three ids.
            List<BSBookModel> Bookcollections = new List<BSBookModel>();
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                if (BookThumbPanel.SelectedItems.Count > 1)
                {
                    foreach (BSBookThumbItemView ir in BookThumbPanel.SelectedItems)
                    {

                        dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                        site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                        user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                        Bookcollections.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                    }
                    // In multi-select getShelf runs here as well as after the shelf is created
                    // below.
                    BookShelfViewModel.Instance.getShelf();
                }
                else
                {
                    BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;

                    dams_id = Tv.DataContext.GetType().GetProperty("dams_id").GetValue(Tv.DataContext, null).ToString();
                    site_id = Tv.DataContext.GetType().GetProperty("site_id").GetValue(Tv.DataContext, null).ToString();
                    user_id = Tv.DataContext.GetType().GetProperty("user_id").GetValue(Tv.DataContext, null).ToString();
                    Bookcollections.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                if (Lv.InnerListView.SelectedItems.Count > 1)
                {
                    foreach (BSBookListItemView ir in Lv.InnerListView.SelectedItems)
                    {

                        dams_id = ir.DataContext.GetType().GetProperty("dams_id").GetValue(ir.DataContext, null).ToString();
                        site_id = ir.DataContext.GetType().GetProperty("site_id").GetValue(ir.DataContext, null).ToString();
                        user_id = ir.DataContext.GetType().GetProperty("user_id").GetValue(ir.DataContext, null).ToString();
                       
                        Bookcollections.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                    }
                    BookShelfViewModel.Instance.getShelf();
                }
                else
                {
                    BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                    dams_id = Lt.DataContext.GetType().GetProperty("dams_id").GetValue(Lt.DataContext, null).ToString();
                    site_id = Lt.DataContext.GetType().GetProperty("site_id").GetValue(Lt.DataContext, null).ToString();
                    user_id = Lt.DataContext.GetType().GetProperty("user_id").GetValue(Lt.DataContext, null).ToString();
                    Bookcollections.Add(new BSBookModel() { dams_id = dams_id, site_id = Convert.ToInt64(site_id), user_id = user_id });
                }
            }

            item = new AddShlefModel();
            AddshelfCommand objAddShelfCommand = new AddshelfCommand();
            // duplicateShelfcount returns how many shelves already use a name; a positive result
            // for "New" starts the numbered search.
            int b= objAddShelfCommand.duplicateShelfcount("New");
            if (b > 0)
            {

                bool isnewNameGenerate = false;
               int count = 1;
                // Tries New-1, New-2 and so on until a free name is found. Example: with "New" and
                // "New-1" taken, New-1 returns 1, count becomes 2, New-2 returns 0 and the title
                // stays New-2. The title is assigned before each check, so it holds the free name
                // when the loop ends.
                while (!isnewNameGenerate)
                {
                    item.AddShelfTitle = "New-" + count.ToString();
                    b = objAddShelfCommand.duplicateShelfcount("New-"+count.ToString());
                    if (b == 0) { isnewNameGenerate = true; }
                    count++;
                }

               
            }
            else { item.AddShelfTitle = "New"; }
            // addShelfWithID stores the shelf and returns its id, which addBooks then uses to link
            // each book to it.
            item.AddShelfId = objAddShelfCommand.addShelfWithID(item);
            for (int i = 0; i < Bookcollections.Count; i++)
            {

                // site_id goes back to text here because addBooks takes it as a string.
                objAddShelfCommand.addBooks(item, Bookcollections[i].dams_id, Bookcollections[i].site_id.ToString(), Bookcollections[i].user_id);
            }
            // The shelf list is reloaded so the new shelf is present in AddShelfColl before its
            // position is searched.
            BookShelfViewModel.Instance.getShelf();
            // Same linear search as in menuItemclick: j ends at Count when the id is absent.
            int j = 0;
            for (; j < BookShelfViewModel.Instance.AddShelfColl.Count; j++)
            {

                if (BookShelfViewModel.Instance.AddShelfColl[j].AddShelfId == item.AddShelfId)
                {
                    break;
                }
            }
            ShelvesView.Instance.shelfSelection(j);

        }

        /// <summary>
        /// Pressing any mouse button over the panel, in the tunnelling preview phase, triggers the
        /// same BooksViews call as a selection change.
        /// </summary>
        private void BookThumbPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
        }

        /// <summary>
        /// Calls the selected item's click handler to start a download unless its download_status
        /// already equals DOWNLOAD_COMPLETE. Neither clickFromContextMenu nor ContextMenuEvent is
        /// set on this path.
        /// </summary>
        private void itemDownload(object sender, RoutedEventArgs e)
        {
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                BSBookThumbItemView Tv = BookThumbPanel.SelectedItem as BSBookThumbItemView;

                BSBookModel testModel = Tv.DataContext as BSBookModel;
               
                // download_status is compared as text against the Value of DOWNLOAD_COMPLETE;
                // every other status leads to the handler call.
                if (Tv.DataContext.GetType().GetProperty("download_status").GetValue(Tv.DataContext, null).ToString() != BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                 
                    Tv.downloadImg_MouseLeftButtonDown(null, null);
                  
                 
                }
            }
            else
            {
                BSBookListView Lv = BookThumbPanel.Items[0] as BSBookListView;
                BSBookListItemView Lt = Lv.InnerListView.SelectedItem as BSBookListItemView;

                BSBookModel testModel = Lt.DataContext as BSBookModel;
                // Same comparison for the item selected in the inner list view.
                if (Lt.DataContext.GetType().GetProperty("download_status").GetValue(Lt.DataContext, null).ToString() != BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
                {
                   
                    Lt.downloadImg_MouseLeftButtonDown(null, null);
                   

                }
            }
        }
    }
}
