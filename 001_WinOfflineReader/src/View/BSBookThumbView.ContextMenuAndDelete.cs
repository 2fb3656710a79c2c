/*
 * Context-menu and delete handlers for the book shelf panel, working in either thumbnail or list
 * mode as chosen by OfflineModel.Instance.BookView. In thumbnail mode the selected items are read
 * straight from BookThumbPanel. In list mode the panel's first item is a BSBookListView whose
 * InnerListView holds the selection. Opening actions set OfflineModel.Instance.ContextMenuEvent
 * and then call the item's own download/open handler with clickFromContextMenu raised for the
 * duration of the call. Delete paths remove files under the personal documents folder and rows
 * through DBQueryManager, then call ListRefresh to reload the books for the current shelf and sort
 * order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Commands;
using WinOfflineReader.Enum;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Properties;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Window = System.Windows.Window;

namespace WinOfflineReader.View
{
	/// <summary>
	/// Interaction logic for BSBookThumbView.xaml
	/// </summary>
	public partial class BSBookThumbView : UserControl
	{
		/// <summary>
		/// Opens the selected book from its start by routing through the item's download/open
		/// handler; books whose status is "expired" or "removed" are ignored. The status is read by
		/// reflection on the DataContext, so any bound type with a "status" property works here.
		/// </summary>
		private void beginning_Click(object sender, RoutedEventArgs e)
		{
			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{
				BSBookThumbItemView item = BookThumbPanel.SelectedItem as BSBookThumbItemView;
				if (item.DataContext.GetType().GetProperty("status").GetValue(item.DataContext, null).ToString() != "expired" && item.DataContext.GetType().GetProperty("status").GetValue(item.DataContext, null).ToString() != "removed") //Removed && if case added for removed book downloading from context menu after played from shlf for spanish
				{
					// The event value must be set before the handler runs, because the handler is
					// reached with null arguments and has no other way to tell which menu entry
					// triggered it.
					OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.Begenning.Value;
					// The flag is raised only for this one call and lowered right after, so a
					// later ordinary click on the same item is not taken as a menu action.
					item.clickFromContextMenu = true;
					item.downloadImg_MouseLeftButtonDown(null, null);
					item.clickFromContextMenu = false;
				}
			}
			else
			{
				// In list mode the panel holds a single BSBookListView at index 0, and the real
				// selection lives in its InnerListView.
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
				BSBookListItemView litem = item.InnerListView.SelectedItem as BSBookListItemView;
				if (litem.DataContext.GetType().GetProperty("status").GetValue(litem.DataContext, null).ToString() != "expired" && litem.DataContext.GetType().GetProperty("status").GetValue(litem.DataContext, null).ToString() != "removed") 
				{
					OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.Begenning.Value;
					litem.clickFromContextMenu = true;
					litem.downloadImg_MouseLeftButtonDown(null, null);
					litem.clickFromContextMenu = false;
				}
			}
		}

		/// <summary>
		/// Shows the modal go-to-location dialog for the selected book. When the dialog raises
		/// goToLocationEvent, GotoLocationChange opens the book at the chosen page.
		/// </summary>
		private void pageoflocation_Click(object sender, RoutedEventArgs e)
		{
			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{
				BSBookThumbItemView item = BookThumbPanel.SelectedItem as BSBookThumbItemView;
				if (item.DataContext.GetType().GetProperty("status").GetValue(item.DataContext, null).ToString() != "expired" && item.DataContext.GetType().GetProperty("status").GetValue(item.DataContext, null).ToString() != "removed")
				{
					OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.GoToPage.Value;					
					// A new dialog is stored in the Loc member each time, so GotoLocationChange
					// can fall back to the item kept on it if the panel selection is gone.
					Loc = new gotoLocationView();
					BSBookModel book = item.DataContext as BSBookModel;
					// The page count is passed on only when it is positive; with zero or less the
					// dialog keeps its own default.
					if(book.no_of_pages>0) Loc.PageCount = book.no_of_pages;
					Loc.selectedThumbItem = item;
					Loc.goToLocationEvent += new gotoLocationView.goToLocation(GotoLocationChange);
					// ShowDialog blocks until the dialog closes, so the event handler wired above
					// runs while this method is still on the stack.
					Loc.ShowDialog();					
				}
			}
			else
			{
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
				BSBookListItemView litem = item.InnerListView.SelectedItem as BSBookListItemView;
				if (litem.DataContext.GetType().GetProperty("status").GetValue(litem.DataContext, null).ToString() != "expired" && litem.DataContext.GetType().GetProperty("status").GetValue(litem.DataContext, null).ToString() != "removed")
				{
					OfflineModel.Instance.ContextMenuEvent = ContextMenuEvents.GoToPage.Value;					
					Loc = new gotoLocationView();
					Loc.selectedListItem = litem;
					Loc.goToLocationEvent += new gotoLocationView.goToLocation(GotoLocationChange);
					Loc.ShowDialog();					
				}
			}
		}

		/// <summary>
		/// Opens the chosen page once the dialog reports a location. If the panel no longer has a
		/// selected item, the item recorded on Loc is used instead.
		/// </summary>
		private void GotoLocationChange()
		{
			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{							
				BSBookThumbItemView item = BookThumbPanel.SelectedItem as BSBookThumbItemView;
				if (item == null)
				{
					item = Loc.selectedThumbItem;
				}
				item.clickFromContextMenu = true;
				// A gotoPage of 0 is treated as "no page chosen", so nothing is opened, although
				// the context-menu flag is still set and cleared around the check.
				if (OfflineModel.Instance.gotoPage != 0) item.downloadImg_MouseLeftButtonDown(null, null);
				item.clickFromContextMenu = false;
			}
			else
			{
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
				BSBookListItemView litem = item.InnerListView.SelectedItem as BSBookListItemView;

				if (litem == null)
				{
					litem = Loc.selectedListItem;
				}
				litem.clickFromContextMenu = true;

				if (OfflineModel.Instance.gotoPage != 0) litem.downloadImg_MouseLeftButtonDown(null, null);
				litem.clickFromContextMenu = false;
			}
		}

		/// <summary>
		/// Creates a new shelf and puts the selected books on it, then selects that shelf in
		/// ShelvesView. Only dams_id, site_id and user_id are copied from each selected item into
		/// lightweight BSBookModel entries, because addBooks needs nothing else.
		/// </summary>
		private void newSelfforMultiSelect_Click(object sender, RoutedEventArgs e)
		{
			string damsid, site_id, user_id;
			List<BSBookModel> list = new List<BSBookModel>();
			AddshelfCommand cmd;
			int shelfCount;
			bool stop;
			int index;

			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{
				if (BookThumbPanel.SelectedItems.Count > 1)
				{

					foreach (BSBookThumbItemView bItem in BookThumbPanel.SelectedItems)
					{
						damsid = bItem.DataContext.GetType().GetProperty("dams_id").GetValue(bItem.DataContext, null).ToString();
						site_id = bItem.DataContext.GetType().GetProperty("site_id").GetValue(bItem.DataContext, null).ToString();
						user_id = bItem.DataContext.GetType().GetProperty("user_id").GetValue(bItem.DataContext, null).ToString();
						// site_id is read as text and parsed with Convert.ToInt64, then turned
						// back into a string for addBooks below.
						list.Add(new BSBookModel { dams_id = damsid, site_id = Convert.ToInt64(site_id), user_id = user_id });
					}						
					// The shelf list is reloaded here for multi-select and reloaded again after
					// the shelf is created.
					BookShelfViewModel.Instance.getShelf();
				}
				else
				{
					BSBookThumbItemView bItem = BookThumbPanel.SelectedItem as BSBookThumbItemView;
					damsid = bItem.DataContext.GetType().GetProperty("dams_id").GetValue(bItem.DataContext, null).ToString();
					site_id = bItem.DataContext.GetType().GetProperty("site_id").GetValue(bItem.DataContext, null).ToString();
					user_id = bItem.DataContext.GetType().GetProperty("user_id").GetValue(bItem.DataContext, null).ToString();
					list.Add(new BSBookModel { dams_id = damsid, site_id = Convert.ToInt64(site_id), user_id = user_id });
				}
			}
			else
			{
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;

				if (item.InnerListView.SelectedItems.Count>1)
				{					
					foreach(BSBookListItemView lItem in item.InnerListView.SelectedItems)
					{
						damsid = lItem.DataContext.GetType().GetProperty("dams_id").GetValue(lItem.DataContext, null).ToString();
						site_id = lItem.DataContext.GetType().GetProperty("site_id").GetValue(lItem.DataContext, null).ToString();
						user_id = lItem.DataContext.GetType().GetProperty("user_id").GetValue(lItem.DataContext, null).ToString();
						list.Add(new BSBookModel { dams_id = damsid, site_id = Convert.ToInt64(site_id), user_id = user_id });
					}
					BookShelfViewModel.Instance.getShelf();
				}
				else
				{
					BSBookListItemView litem = item.InnerListView.SelectedItem as BSBookListItemView;
					damsid = litem.DataContext.GetType().GetProperty("dams_id").GetValue(litem.DataContext, null).ToString();
					site_id = litem.DataContext.GetType().GetProperty("site_id").GetValue(litem.DataContext, null).ToString();
					user_id = litem.DataContext.GetType().GetProperty("user_id").GetValue(litem.DataContext, null).ToString();
					list.Add(new BSBookModel { dams_id = damsid, site_id = Convert.ToInt64(site_id), user_id = user_id });
				}
			}				
			// item here is a class member, not the local used in the list branch; it carries the
			// new shelf's title and, after addShelfWithID, its id.
			item = new AddShlefModel();
			cmd = new AddshelfCommand();
			// Picks the first free title. "New" is used if no shelf has that name; otherwise
			// suffixes are tried from 1 upward. For example, if "New" and "New-1" exist but
			// "New-2" does not, the loop sets the title to New-2 and stops.
			shelfCount = cmd.duplicateShelfcount("New");
			stop = false;
			if (shelfCount > 0)
			{
				for (int i = 1; !stop; i++)
				{
					item.AddShelfTitle="New" + "-" + i;
					shelfCount = cmd.duplicateShelfcount("New" + "-" + i);
					if (shelfCount == 0)
						stop = true;
				}
			}
			else item.AddShelfTitle = "New";
			// The id returned by addShelfWithID is stored back on the model before any books are
			// added, because addBooks links each book to that shelf.
			item.AddShelfId = cmd.addShelfWithID(item);
			for (int i = 0;i<list.Count;i++)
			{
				cmd.addBooks(item, list[i].dams_id, list[i].site_id.ToString(), list[i].user_id);
			}
			BookShelfViewModel.Instance.getShelf();
			// Finds the new shelf's position in the reloaded collection by id. If no entry
			// matches, index ends equal to the collection count and that value is still passed to
			// shelfSelection.
			for (index = 0; index < BookShelfViewModel.Instance.AddShelfColl.Count; index++)
			{
				if (BookShelfViewModel.Instance.AddShelfColl[index].AddShelfId == item.AddShelfId)
				{
					break;
				}
			}
			ShelvesView.Instance.shelfSelection(index);
		}

		/// <summary>
		/// Any mouse press on the panel asks the shelf panel view to update its settings visibility
		/// through BooksViews.
		/// </summary>
		private void BookThumbPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			BSShelvesBookPanelView.Instance.BooksViews("SettingsVisibility");
		}

		/// <summary>
		/// Starts a download for the selected book through the item's own handler, unless its
		/// download_status already equals DOWNLOAD_COMPLETE.
		/// </summary>
		private void itemDownload(object sender, RoutedEventArgs e)
		{
			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{
				BSBookThumbItemView item = BookThumbPanel.SelectedItem as BSBookThumbItemView;
				BSBookModel data = item.DataContext as BSBookModel;
				if (item.DataContext.GetType().GetProperty("download_status").GetValue(item.DataContext, null).ToString() != BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
				{
					item.downloadImg_MouseLeftButtonDown(null, null);
				}
			}
			else
			{
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
				BSBookListItemView Litem = item.InnerListView.SelectedItem as BSBookListItemView;
				BSBookModel data = Litem.DataContext as BSBookModel;
				if (Litem.DataContext.GetType().GetProperty("download_status").GetValue(Litem.DataContext, null).ToString() != BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
				{
					Litem.downloadImg_MouseLeftButtonDown(null, null);
				}
			}
		}

		/// <summary>
		/// Method to delete the cp removed books through restore button
		/// </summary>
		private void itemDeleteCPRemoved()
		{
			// Deletes books the server reports as removed: their files, their tablet rows and
			// their media rows. It works on the model collection BookArrColl rather than on the
			// visible items, so rows that are not selected are handled too.
			string filename = "";
			// The count from bsGetRemovedBooks only gates the work; the loop below still picks
			// books by their status being "removed".
			int bookCount = DBQueryManager.Instance.bsGetRemovedBooks();
			if (bookCount > 0)
			{
				ObservableCollection<BSBookModel> item_Coll = BooksViewModel.Instance.BookArrColl;
				int item_count = item_Coll.Count;
				if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
				{
					for (int i = 0; i < item_count; i++)
					{
						BSBookModel data = item_Coll[i];
						if (data.status == "removed") //Added for removed book download option avail after CP delete
						{
							// Resetting download_date to 0 keeps the book offered for download
							// again once its files are gone.
							data.download_date = 0;
							filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "My WinOffline Books" + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar + data.user_id + Path.DirectorySeparatorChar + data.dams_id;
							try
							{
								DeleteFile.Instance.deleteFile(filename);
								DeleteFile.Instance.deleteFile(filename);
							}
							catch
							{

							}
							DBQueryManager.Instance.removeBookFromTablet(data.dams_id, data.site_id.ToString(), data.user_id);
							DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
						}
					}
					BookThumbPanel.SelectedItems.Clear();
				}
				else
				{
					BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
					if (item != null)
					{
						for (int i = 0; i < item_count; i++)
						{
							BSBookModel data = item_Coll[i];
							if (data.status == "removed") //Added for removed book download option avail after CP delete
							{
								data.download_date = 0;
								filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "My WinOffline Books" + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar + data.user_id + Path.DirectorySeparatorChar + data.dams_id;
								// In list mode the deletion has no try/catch, so an exception here
								// ends the method before the database rows are removed.
								DeleteFile.Instance.deleteFile(filename);
								DBQueryManager.Instance.removeBookFromTablet(data.dams_id, data.site_id.ToString(), data.user_id);
								DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
							}
						}
						item.InnerListView.SelectedItems.Clear();
					}
				}
				// The flag is cleared before the refresh so the list reloads without it set.
				removeFNExec = false;
				ListRefresh();
			}
		}

		/// <summary>
		/// Deletes every selected book in one of two ways. When applyrule is "0", or the publisher
		/// name or Scholar setting matches, a fully downloaded book only loses its local files and
		/// goes back to READY_TO_DOWNLOAD while staying on the shelf. Otherwise its files and
		/// tablet row are removed and the item is taken off the panel.
		/// </summary>
		private void itemDelete(object sender, RoutedEventArgs e)
		{
			string filename = "";
			if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
			{
			// On Delete delete all the selected items
			ThumbItemDelete:

				foreach (BSBookThumbItemView item in BookThumbPanel.SelectedItems)
				{
					BSBookModel data = item.DataContext as BSBookModel;
					// download_date is cleared for every selected book, including ones that keep
					// their entry.
					data.download_date = 0;
					if (data.applyrule == "0" || OfflineModel.Instance.pub_Name == Properties.Resources.ELSBR_Reader || OfflineModel.Instance.Scholar)
					{
						// Only completed downloads are reset; books in any other download state
						// keep their status and only get their media rows deleted at the end of
						// the loop body.
						if (item.DataContext.GetType().GetProperty("download_status").GetValue(item.DataContext, null).ToString() == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
						{
							filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar
									  + data.user_id + Path.DirectorySeparatorChar + data.dams_id;
							try
							{
								DeleteFile.Instance.deleteFile(filename);
								DeleteFile.Instance.deleteFile(filename);
							}
							catch
							{ 
							
							}
							// The model is reset to the ready state first, then the DataContext is
							// set to null and back. This forces every binding on the item to read
							// the new values.
							data.download_percent = 0;
							data.download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
							data.image_opacity = 1;

							item.DataContext = null;
							item.DataContext = data;
							// The database status is written to match the reset model so the ready
							// state is still there after a reload.
							DBQueryManager.Instance.updateBookDownloadStatus(data.dams_id, data.site_id.ToString(), data.user_id, BookDownloadStatus.READY_TO_DOWNLOAD.Value, "0", 0);
							item.thumbLogo.Opacity = 1.0;
							item.downloadImg.Visibility = Visibility.Visible;
							item.pauseImg.Visibility = Visibility.Hidden;
							item.ResumeImg.Visibility = Visibility.Hidden;
							item.expiryDate.Text = "";
						}
					}
					else
					{
						filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar
								   + data.user_id + Path.DirectorySeparatorChar + data.dams_id;
						try
						{
							DeleteFile.Instance.deleteFile(filename);
							DeleteFile.Instance.deleteFile(filename);
						}
						catch
						{
						 
						}		
						
						DBQueryManager.Instance.removeBookFromTablet(data.dams_id, data.site_id.ToString(), data.user_id);
						// The shelf table is queried again after the tablet row is removed, before
						// the item leaves the panel.
						DBQueryManager.Instance.bsGetShef();
						// Removing the item changes the collection being enumerated, which would
						// make the foreach throw. The goto therefore restarts the loop over the
						// remaining selection instead of continuing.
						BookThumbPanel.Items.Remove(item);
						DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
						goto ThumbItemDelete;

                    }
					//Added for Media Delete
					DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
				}
				// The selection is cleared and the thumbnail view rebuilt once every selected item
				// has been handled.
				BookThumbPanel.SelectedItems.Clear();
				BooksView("ThumbnailView");
			}
			else
			{
				BSBookListView item = BookThumbPanel.Items[0] as BSBookListView;
				if (item != null)
				{
				// On Delete delete all the selected items
				ListItemDelete:
					foreach (BSBookListItemView Litem in item.InnerListView.SelectedItems)
					{
						BSBookModel data = Litem.DataContext as BSBookModel;
						data.download_date = 0;
						// Unlike the thumbnail branch, this condition has no Scholar check, so in
						// list mode Scholar alone does not keep a book on the shelf.
						if (data.applyrule == "0" || OfflineModel.Instance.pub_Name == Properties.Resources.ELSBR_Reader)
						{
							if (Litem.DataContext.GetType().GetProperty("download_status").GetValue(Litem.DataContext, null).ToString() == BookDownloadStatus.DOWNLOAD_COMPLETE.Value)
							{
								Litem.downloadImg.Visibility = Visibility.Visible;
								Litem.pauseImg.Visibility = Visibility.Hidden;
								Litem.ResumeImg.Visibility = Visibility.Hidden;
								Litem.download.IsEnabled = true;
								Litem.download.Content = Properties.Resources.Download;
								Litem.thumbLogo.Opacity = 1.0;
								filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar
								+ data.user_id + Path.DirectorySeparatorChar + data.dams_id;
								DeleteFile.Instance.deleteFile(filename);
								data.download_percent = 0;
								data.download_status = BookDownloadStatus.READY_TO_DOWNLOAD.Value;
								data.image_opacity = 1;

								Litem.DataContext = null;
								Litem.DataContext = data;

								DBQueryManager.Instance.updateBookDownloadStatus(data.dams_id, data.site_id.ToString(), data.user_id, BookDownloadStatus.READY_TO_DOWNLOAD.Value, "0", 0);							
								Litem.thumbLogo.Opacity = 1.0;
							}
						}
						else
						{
							filename = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + OfflineModel.Instance.ApplicationFolder + Path.DirectorySeparatorChar + data.site_id.ToString() + Path.DirectorySeparatorChar
								   + data.user_id + Path.DirectorySeparatorChar + data.dams_id;
							DeleteFile.Instance.deleteFile(filename);						
							DBQueryManager.Instance.removeBookFromTablet(data.dams_id, data.site_id.ToString(), data.user_id);
							DBQueryManager.Instance.bsGetShef();
							// As in thumbnail mode, removing the item from InnerListView
							// invalidates the enumerator, so the loop restarts from the label.
							item.InnerListView.Items.Remove(Litem);
							DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
							goto ListItemDelete;

                        }
						//Added for Media Delete
						DBQueryManager.Instance.mediaDeleteAll(data.dams_id);
					}
					item.InnerListView.SelectedItems.Clear();
					BooksView("ListView");
				}
			}
			ListRefresh();
		}

		/// <summary>
		/// Reloads books for the current shelf using the sort chosen in allBooks. An empty filter
		/// is used when nothing is selected, and BookshelfSortQuery turns it into the order clause,
		/// replacing the "b.title" default.
		/// </summary>
		public void ListRefresh()
		{
			string order="b.title";
			string filter = allBooks.SelectedValue == null ? "" : allBooks.SelectedValue.ToString();
			OfflineModel.Instance.sortKey = filter;
			order = OfflineModel.Instance.BookshelfSortQuery(filter);
			// For the all-books and downloaded-books shelves, PublisherReader branding loads every
			// book and any other branding loads only downloaded ones. The header checks below can
			// then run a second query.
			if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.ALLBOOKS.Value || OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
			{
				if(OfflineModel.Instance.publisher_branding==ApplicationName.PublisherReader.Value)
					DBQueryManager.Instance.bsGetAllBooks(order);
				else
					DBQueryManager.Instance.bsGetAllDownloadedBooks(order);
			}

			// The header text selects the query: reading-now, video and downloaded books each have
			// their own loader. A header other than Books is treated as a publisher shelf when it
			// matches the current account's publisher name, and as a user shelf otherwise.
			if (OfflineModel.Instance.bookHeader == Properties.Resources.ReadingNow)
			{
				DBQueryManager.Instance.bsGetReadNowBooks(order);
			}
			else if (OfflineModel.Instance.bookHeader == Properties.Resources.VideoBook)
			{
				DBQueryManager.Instance.bsGetVideoBooks(order);
			}
			else if (OfflineModel.Instance.bookHeader == Properties.Resources.DownloadedBooks)
			{
				DBQueryManager.Instance.bsGetAllDownloadedBooks(order);
			}
			else if (OfflineModel.Instance.bookHeader != Properties.Resources.Books)
			{
				if (BookShelfViewModel.Instance.curAccount.Count > 0)
				{
					if (OfflineModel.Instance.bookHeader == BookShelfViewModel.Instance.curAccount[0].publishername)
						DBQueryManager.Instance.bsGetPublisherBooks(BookShelfViewModel.Instance.curAccount[0], order);
					else
						DBQueryManager.Instance.bsGetShelfBooks(order);

				}
				else
					DBQueryManager.Instance.bsGetShelfBooks(order);
				// The view is rebuilt only in the publisher/user shelf branch; the other branches
				// only run their queries.
				BooksView(OfflineModel.Instance.BookView);
			}
		}

		/// <summary>
		/// Starts the thumbnail details command when the panel loads. Unsubscribing before
		/// subscribing leaves at most one copy of the handler on the command.
		/// </summary>
		private void BookThumbPanel_Loaded(object sender, RoutedEventArgs e)
		{
			ThumbnailDetailsCommand thumbnailCmd = new ThumbnailDetailsCommand();
			thumbnailCmd.CompleteEvent -= new AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
			thumbnailCmd.CompleteEvent += new AbstractCommand.Complete(thumbnailCmd_CompleteEvent);
			thumbnailCmd.execute();
		}

		private void thumbnailCmd_CompleteEvent(object sender, EventArgs e)
		{
			// Invoke runs thumbCompleted on the UI dispatcher and waits for it, so the thumbnail
			// update touches controls on their own thread whichever thread raised the event.
			System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				ThumbnailDetailsCommand cmd = sender as ThumbnailDetailsCommand;
				thumbCompleted(cmd.dams_id, cmd.thumbFile);
			}));
			GC.Collect();
		}
		/// <summary>
		/// Set once the West-branded sort entries are removed, so repeated Loaded events don't
		/// remove two more entries each time.
		/// </summary>
		private bool westSortItemsRemoved;

		private void allBooks_Loaded(object sender, RoutedEventArgs e)
		{
			// For Enterprise users whose first account is not institutional, Last_Access is
			// appended as the eighth sort entry and made the default. The count check stops it
			// being added again when the control reloads.
			if (OfflineModel.Instance.Enterprise && BookShelfViewModel.Instance.Accounts[0].usertype != AccountType.INSTITUTIONAL.Value)
			{
				if (allBooks.Items.Count < 8)
				{
					allBooks.Items.Add(Properties.Resources.Last_Access);
					allBooks.SelectedIndex = 7; //set default sorting as used and last date
				}
				else
				{ }
			}
			if (OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic && !westSortItemsRemoved)
			{
				westSortItemsRemoved = true;
				// Index 6 is removed before index 5 so that the first removal does not shift the
				// second entry out of position.
				allBooks.Items.RemoveAt(6);
				allBooks.Items.RemoveAt(5);
			}
			// With no books, the sort box is disabled and the empty-shelf text is shown.
			// IPC-branded downloaded shelves with no AccountsNor entries get an extra explanatory
			// line.
			if (BookThumbPanel.Items.Count > 0)
			{
				EmptyShelf.Visibility = Visibility.Hidden;
				allBooks.IsEnabled = true;
			}
			else
			{
				allBooks.IsEnabled = false;
				EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
				if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && !(BookShelfViewModel.Instance.AccountsNor.Count > 0))
				{
					EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
				}
			}
		}

		/// <summary>
		/// Keyboard handling for the sort combo box. Down on a closed list opens it and records the
		/// current index. While open, Up and Down move a pending index within 0 to 7, and Return or
		/// Space commits it and closes the list.
		/// </summary>
		private void allBooks_KeyDown(object sender, KeyEventArgs e)
		{
			if ((!allBooks.IsDropDownOpen) && (e.Key) == Key.Down)
			{
				tempSelectionIndex = allBooks.SelectedIndex;
				allBooks.IsDropDownOpen = true;
			}

			else if (allBooks.IsDropDownOpen)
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
					// The upper bound of 7 matches the eight entries present when Last_Access is
					// added. With fewer entries the pending index can go past the last one.
					if (tempSelectionIndex < 7)
					{
						tempSelectionIndex++;
					}
				}
				if (e.Key == Key.Return || e.Key == Key.Space)
				{
					allBooks.SelectedIndex = tempSelectionIndex;
					allBooks.IsDropDownOpen = false;
				}
				else 
				{	
				}
			}
		}
		// For Multi Select
		private void contextMain_Loaded(object sender, RoutedEventArgs e)
		{
			// West-branded readers hide the "new shelf from selection" menu entry, so
			// newSelfforMultiSelect_Click can't be reached from this menu.
			if (OfflineModel.Instance.publisher_branding == Properties.Resources.West_academic)
			{
				newSelfforMultiSelect.Visibility = Visibility.Hidden;
			}
		}
	}
}
