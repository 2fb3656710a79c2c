/*
 * Drives the bookshelf control's screens: it switches the book panel between thumbnail and list
 * modes, opens the settings or account screens, and swaps in the get-books panel. It also applies
 * the sort or filter picked in the allBooks box. Shared state lives in singletons: OfflineModel
 * holds the current view mode, shelf, search text and sort key, and BooksViewModel.BookArrColl
 * holds the books on show. Sorting, filtering and settings actions all end by calling BooksView or
 * ListAddItem, so the panel is rebuilt from BookArrColl after the model changes. addAccountModel
 * must run before any GetBooks call, because GetBooks receives the citem it fills.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WinOfflineReader.Enum;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
	/// <summary>
	/// Interaction logic for BSBookThumbView.xaml
	/// </summary>
	public partial class BSBookThumbView : UserControl
	{
		#region :: Methods ::

		/// <summary>
		/// Dispatches on value: the thumbnail or list mode value, "Settings", "OpenShelf" or
		/// "SettingsVisibility"; any other string opens the get-books screen. The accessible names
		/// of the sort and filter boxes are set first, even when BookThumbPanel is null and nothing
		/// else runs.
		/// </summary>
		public void BooksView(string value)
		{

			allBooks.SetValue(AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewSortBy);
			subscribed.SetValue(AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewFilterBy);
			if (BookThumbPanel != null)
			{
				if (value == bookView.Thumbnailview.Value)
				{
					// Focus moves to the count label only when a view icon click set the flag, and
					// the flag is cleared so later refreshes leave focus alone.
					if (OfflineModel.Instance.BookViewIconClicked)
					{
						OfflineModel.Instance.BookViewIconClicked = false;
						totalBookCount.Focus();
					}

					// While a search is active the spoken count is the search result count;
					// otherwise it is the full collection count.
					if (!string.IsNullOrEmpty(OfflineModel.Instance.SearchContent))
					{
						totalBookCount.SetValue(AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderThumb + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.Instance.SearchBookCount);
					}
					else
					{
						totalBookCount.SetValue(AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderThumb + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.instance.BookArrColl.Count);
					}

					tag.Text = OfflineModel.Instance.bookHeader;
					ScrollViewer.SetVerticalScrollBarVisibility(BookThumbPanel, ScrollBarVisibility.Auto);
					OfflineModel.Instance.BookView = bookView.Thumbnailview.Value;
					// Thumbnail mode always rebuilds the panel, unlike list mode below, which
					// rebuilds only when the mode actually changes.
					ListAddItem();
				}
				else if (value == bookView.Listview.Value)
				{
					if (OfflineModel.Instance.BookViewIconClicked)
					{
						OfflineModel.Instance.BookViewIconClicked = false;
						totalBookCount.Focus();
					}
					totalBookCount.SetValue(AutomationProperties.NameProperty, AccessibilityViewModel.Instance.BSA_BooksViewHeaderList + OfflineModel.Instance.bookHeader + AccessibilityViewModel.Instance.BSA_CommonAvailable + BooksViewModel.instance.BookArrColl.Count);
					tag.Text = OfflineModel.Instance.bookHeader;
                    // Switching into list mode from another mode needs a full rebuild; staying in
                    // list mode takes the in-place update in the else branch.
                    if (OfflineModel.Instance.BookView != bookView.Listview.Value)
					{
						OfflineModel.Instance.BookView = bookView.Listview.Value;
						ListAddItem();
					}
					else
					{
						try
						{
							BSBookListView listview = BookThumbPanel.Items[0] as BSBookListView;
							// On the publisher shelf with a current account, the label shows that
							// account's subscript value instead of the computed book count.
							if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value && BookShelfViewModel.Instance.curAccount.Count > 0)
							{
								totalBookCount.Content = BookShelfViewModel.Instance.curAccount[0].subscript;
							} else {
								totalBookCount.Content = bookViewCount();
								Console.WriteLine("subscript 1524: " + totalBookCount.Content);
							}
							if (listview != null)
							{
							((INotifyCollectionChanged)listview.InnerListView.Items).CollectionChanged -= BookThumbPanel_CollectionChanged;
							((INotifyCollectionChanged)listview.InnerListView.Items).CollectionChanged += BookThumbPanel_CollectionChanged;
							Console.WriteLine("List BookColl Count :: " + BooksViewModel.instance.BookArrColl.Count);
							// In-place update runs only when the list shows at least as many rows
							// as the model holds. Rows whose dams_id is no longer in BookArrColl
							// are removed, and if the model still has more books than rows, the
							// list is rebuilt. Example: 5 rows and 5 books with one book replaced,
							// so one row is removed, 5 > 4, and ListAddItem runs; 5 rows and 4
							// books, so one row is removed and 4 = 4 needs no rebuild.
							if (listview.InnerListView.Items.Count >= BooksViewModel.instance.BookArrColl.Count)
							{
								int i = listview.InnerListView.Items.Count;
								List<BSBookListItemView> itemstoremove = new List<BSBookListItemView>();
								for (int ik = 0; ik < i; ik++)
								{
									BSBookListItemView dsdt = listview.InnerListView.Items[ik] as BSBookListItemView;
									if (dsdt != null)
									{
										BSBookModel BookData = dsdt.DataContext as BSBookModel;
										if (BookData != null)
										{
											BSBookModel citem = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == BookData.dams_id);
											if (citem == null)
												itemstoremove.Add(dsdt);

										}
									}
								}
								// Rows are gathered first and removed afterwards, so the
								// collection is not changed while the loop is still indexing it.
								for (int i1 = 0; i1 < itemstoremove.Count; i1++)
								{
									listview.InnerListView.Items.Remove(itemstoremove[i1]);
								}
								if (BooksViewModel.instance.BookArrColl.Count > listview.InnerListView.Items.Count)
									ListAddItem();
							}
							else
							{
								tag.Text = OfflineModel.Instance.bookHeader;
								ListAddItem();
							}
							};

						}
						catch (Exception)
						{
							tag.Text = OfflineModel.Instance.bookHeader;
						}

					}

				}
				else if (value == "Settings")
				{
					if (OfflineModel.Instance.socialLogin)
					{
						// Under social login with this branding, the settings area toggles. Each
						// opening clears gridSettings and builds a fresh logout view from the
						// account list. It does nothing when there are no accounts.
						if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYLATIX_Reader)
						{

							if (BookShelfViewModel.Instance.accountsArrColl.Count > 0)
							{
								if (SettingsBorder.IsVisible)
									SettingsBorder.Visibility = Visibility.Collapsed;
								else
								{
									SettingsBorder.Visibility = Visibility.Visible;
									gridSettings.Children.Clear();
									ELSLogoutView els = new ELSLogoutView(BookShelfViewModel.Instance.AccountsNor.Count);
									els.userType = BookShelfViewModel.Instance.accountsArrColl[0].usertype;
									els.accountData = BookShelfViewModel.Instance.accountsArrColl;
									els.AddItems();
									// Institutional accounts get the taller view with the
									// institutional logout section; other accounts get the shorter
									// common one with the institution-only parts hidden.
									if (BookShelfViewModel.Instance.accountsArrColl[0].usertype == AccountType.INSTITUTIONAL.Value)
									{
										els.Height = 380;
										els.els_common_logout.Visibility = Visibility.Collapsed;
										els.els_Inst_logout.Visibility = Visibility.Visible;
									}
									else
									{
										els.Height = 275;
										els.els_common_logout.Visibility = Visibility.Visible;
										els.els_Inst_logout.Visibility = Visibility.Collapsed;
                                        els.els_institute_personalization.Visibility = Visibility.Collapsed;
                                        els.msg1.Visibility= Visibility.Collapsed; 
                                        els.msg2.Visibility= Visibility.Collapsed;
                                    }
                                    gridSettings.Children.Add(els);
								
								}
							}
						}
						else
						{
							// With no accounts, the social login window is shown modally. It is
							// recreated only when the old one is no longer active, and it is
							// pointed at the login URL first.
							if (BookShelfViewModel.Instance.AccountsNor.Count == 0 && OfflineModel.Instance.publisher_branding != Properties.Resources.CYLATIX_Reader)
							{

								OfflineModel.Instance.SociallogWin.IsGotUserId = false;

                                #region Social login

								if (!OfflineModel.Instance.SociallogWin.IsGotUserId)
								{
									if (!OfflineModel.Instance.SociallogWin.IsActive)
									{
										OfflineModel.Instance.SociallogWin = new SocialLogin();
									}
									OfflineModel.Instance.SociallogWin.IsLogOut = false;
									OfflineModel.Instance.SociallogWin.ReInit(OfflineModel.Instance.socialLoginURL);
									OfflineModel.Instance.SociallogWin.LoginScreenCloseEvent += new SocialLogin.ClickedEventHandler(((Offline)App.Current.MainWindow).LoginScreenClose);
									OfflineModel.Instance.SociallogWin.ShowDialog();
								}

                                #endregion
                            }
							else
							{
								GigyaAcountScreen msg = new GigyaAcountScreen();
								msg.ShowDialog();
							}
						}
					}
					else if (OfflineModel.Instance.publisher_branding == Properties.Resources.CYTEZA_EU)
					{
						AHAEU_LogoutScreen obj = new AHAEU_LogoutScreen();
						obj.ShowDialog();
					}
					else
					{
						// The default settings panel is also a toggle. Opening it rebuilds the
						// settings view and widens it when custom login is on.
						if (SettingsBorder.IsVisible)
						{
							SettingsBorder.Visibility = Visibility.Collapsed;
						}
						else
						{
							SettingsBorder.Visibility = Visibility.Visible;
							gridSettings.Children.Clear();
							BSSettingsView ofset = new BSSettingsView();
							ofset.LoginCloseEvent += new BSSettingsView.LoginCloseEventHandler(bs_LoginCloseEvent);
							ofset.AddItems();
							if (OfflineModel.Instance.customLogin == true)
							{
								ofset.Width = 310;
							}
							else
							{
								ofset.Width = 250;
							}
							ofset.HorizontalAlignment = HorizontalAlignment.Left;
							Console.WriteLine(ofset.itemGrid.Children.Count);
							gridSettings.Children.Add(ofset);
						}
					}
				}
				else if (value == "OpenShelf")
				{
					SettingsBorder.Visibility = Visibility.Collapsed;
					// Re-enters this method with the stored mode, so the thumbnail or list branch
					// runs again. A stored value matching neither mode falls through to the
					// get-books screen.
					BooksView(OfflineModel.Instance.BookView);

				}
				else if (value == "SettingsVisibility")
				{
					SettingsBorder.Visibility = Visibility.Collapsed;

				}
				else
				{
					getbooks();
				}
			}
		}


		/// <summary>
		/// Raised by the settings view built above; closing the login hides the settings area if it
		/// is still showing.
		/// </summary>
		private void bs_LoginCloseEvent(object sender, EventArgs e)
		{
			if (SettingsBorder.IsVisible)
				SettingsBorder.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Pairs with getBooksScreen, which starts the progress ring.
		/// </summary>
		public void loadingClosed()
		{
			progressRing.IsActive = false;
		}

		/// <summary>
		/// Shows the bookshelf panel and its view toggles. The empty-shelf message is shown when
		/// the collection has no books but is not hidden here; getBooksScreen hides it.
		/// </summary>
		public void getBookshelfScreen()
		{

			// itemDeleteCPRemoved is skipped for the zalleNor_Reader publisher.
			if (removeFNExec && OfflineModel.Instance.pub_Name != Properties.Resources.zalleNor_Reader)
			{
				itemDeleteCPRemoved();
			}
			SettingsBorder.Visibility = Visibility.Collapsed;
			BookPanel.Visibility = Visibility.Visible;
			GetBookPanel.Visibility = Visibility.Collapsed;
			var check = BooksViewModel.instance.BookArrColl.Count;
			BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Visible;
			BSToolBar.Instance.ListView.Visibility = Visibility.Visible;
			BSToolBar.Instance.GetBooks.Visibility = Visibility.Collapsed;
			if (check <= 0)
			{
				// The longer two-line empty message is used only on the downloaded shelf of this
				// branding when no accounts exist.
				if (OfflineModel.Instance.publisher_branding == ApplicationName.IPCReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value && !(BookShelfViewModel.Instance.AccountsNor.Count > 0))
				{
					EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty + "\n" + Properties.Resources.Your_bookshelf_is_empty_Message;
				}
				else
				{
					EmptyShelf.Text = Properties.Resources.Your_bookshelf_is_empty;
				}
				EmptyShelf.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Hides the shelf and view toggles, starts the progress ring and forces a layout pass at
		/// once, so the get-books panel is measured before content is added to it.
		/// </summary>
		public void getBooksScreen()
		{
			OfflineModel.Instance.currentPage = Screen.GETBOOKS.Value;
			SettingsBorder.Visibility = Visibility.Collapsed;
			BSToolBar.Instance.ThumbnailView.Visibility = Visibility.Collapsed;
			BSToolBar.Instance.ListView.Visibility = Visibility.Collapsed;
			BSToolBar.Instance.GetBooks.Visibility = Visibility.Visible;
			progressRing.IsActive = true;
			BookPanel.Visibility = Visibility.Collapsed;
			GetBookPanel.Visibility = Visibility.Visible;
			allBooks.IsEnabled = true;
			subscribed.IsEnabled = true;
			EmptyShelf.Visibility = Visibility.Collapsed;
			this.UpdateLayout();
		}

		/// <summary>
		/// Each call discards the previous get-books view and adds a new one, and it hides the
		/// shelves loading overlay.
		/// </summary>
		public void getbooks()
		{
			getBooksScreen();
			GetBookPanel.Children.Clear();
			getbooksView = new BSGetBooksView();
			GetBookPanel.Children.Add(getbooksView);
			// Added for get book loading screen
			ShelvesView.Instance.imgLoading.Visibility = Visibility.Collapsed;
			ShelvesView.Instance.LoadingBg.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// Invoking an empty delegate synchronously at Background priority makes the dispatcher
		/// first process queued work of higher priority, such as rendering and input, before
		/// returning.
		/// </summary>
		public static void DoEvents()
		{
			Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new EmptyDelegate(delegate { }));
		}

		/// <summary>
		/// Maps the box's localized text to a fixed English sort key; text matching no resource is
		/// kept as the key unchanged. The books are then reloaded with the freshly copied account
		/// and the current view is rebuilt.
		/// </summary>
		private void allBooks_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			addAccountModel();
			OfflineModel.Instance.sortKey = allBooks.Text;
			if (allBooks.Text.ToString() == Properties.Resources.All_Books.ToString())
				OfflineModel.Instance.sortKey = allBooks.Text.ToString();
			else if (allBooks.Text.ToString() == Properties.Resources.Title_AZ.ToString())
				OfflineModel.Instance.sortKey = "Title (A-Z)";
			else if (allBooks.Text.ToString() == Properties.Resources.Title_ZA.ToString())
				OfflineModel.Instance.sortKey = "Title (Z-A)";
			else if (allBooks.Text.ToString() == Properties.Resources.Time_of_Download.ToString())
				OfflineModel.Instance.sortKey = "Time of Download";
			else if (allBooks.Text.ToString() == Properties.Resources.Most_Read.ToString())
				OfflineModel.Instance.sortKey = "Most Read";
			else if (allBooks.Text.ToString() == Properties.Resources.Last_Read.ToString())
				OfflineModel.Instance.sortKey = "Last Read";
			else if (allBooks.Text.ToString() == Properties.Resources.Expiry_Date.ToString())
				OfflineModel.Instance.sortKey = "Expiry Date";
			else if (allBooks.Text.ToString() == Properties.Resources.Book_Format.ToString())
				OfflineModel.Instance.sortKey = "Book Format";

			BooksViewModel.instance.GetBooks(OfflineModel.Instance.ShelvesEvent, citem);
			BooksView(OfflineModel.Instance.BookView);
		}

		public void allBooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			#region Filters
			// A selection index of -1, as when the selection is cleared, changes nothing.
			if (allBooks.SelectedIndex == -1)
			{

			}
			else
			{
				if (allBooks.SelectedValue != null)
				{
					OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
				}
				// Search text is cleared only while the drop-down is open, that is, when the user
				// picked the entry rather than code setting it.
				if (allBooks.IsDropDownOpen)
				{
					BSToolBar.Instance.SearchTextBox.Text = "";
					OfflineModel.Instance.SearchContent = "";
				}

				// Indexes 0, 1, 2, 5 and 6 reorder the loaded books in memory. Every other index,
				// including 3 and 4, reloads the books through GetBooks with the mapped sort key.
				switch (allBooks.SelectedIndex)
				{
					case 0:
						var asc = from x in BooksViewModel.instance.BookArrColl
								  orderby x.title
								  select (x);
						// The deferred query is copied into a new collection before Clear;
						// clearing first would leave the query nothing to read. If the copy is
						// empty, the cleared original stays in place.
						ObservableCollection<BSBookModel> ac = new ObservableCollection<BSBookModel>(asc);
						BooksViewModel.instance.BookArrColl.Clear();
						if (ac.Count != 0)
						{
							BooksViewModel.instance.BookArrColl = ac;
						}
						break;
					case 1:
						var desc = from x in BooksViewModel.instance.BookArrColl
								   orderby x.title descending
								   select x;
						ObservableCollection<BSBookModel> asc1 = new ObservableCollection<BSBookModel>(desc);
						BooksViewModel.instance.BookArrColl.Clear();
						if (asc1.Count != 0)
							BooksViewModel.instance.BookArrColl = asc1;
						break;
					case 2:
						// Time of download sorts newest first, while title ascending, expiry date
						// and format sort in ascending order.
						var down = from x in BooksViewModel.instance.BookArrColl
								   orderby x.download_date descending
								   select x;
						ObservableCollection<BSBookModel> de = new ObservableCollection<BSBookModel>(down);
						BooksViewModel.instance.BookArrColl.Clear();
						if (de.Count != 0)
							BooksViewModel.instance.BookArrColl = de;
						break;
					case 5:
						var expirydate = from x in BooksViewModel.instance.BookArrColl
										 orderby x.expiry_date
										 select x;
						ObservableCollection<BSBookModel> expiry = new ObservableCollection<BSBookModel>(expirydate);
						BooksViewModel.instance.BookArrColl.Clear();
						if (expiry.Count != 0)
							BooksViewModel.instance.BookArrColl = expiry;
						break;
				   case 6:
						var a2 = from x in BooksViewModel.instance.BookArrColl
										 orderby x.fileformat
										 select x;
						ObservableCollection<BSBookModel> expiry1 = new ObservableCollection<BSBookModel>(a2);
						BooksViewModel.instance.BookArrColl.Clear();
						if (expiry1.Count != 0)
							BooksViewModel.instance.BookArrColl = expiry1;
						break;
					default:

						if (allBooks.IsDropDownOpen)
						{
							BSToolBar.Instance.SearchTextBox.Text = "";
							OfflineModel.Instance.SearchContent = "";
						}
						addAccountModel();
						if (allBooks.SelectedValue != null)
						{
							OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
							if (allBooks.SelectedValue.ToString() == Properties.Resources.All_Books.ToString())
								OfflineModel.Instance.sortKey = allBooks.SelectedValue.ToString();
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Title_AZ.ToString())
								OfflineModel.Instance.sortKey = "Title (A-Z)";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Title_ZA.ToString())
								OfflineModel.Instance.sortKey = "Title (Z-A)";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Time_of_Download.ToString())
								OfflineModel.Instance.sortKey = "Time of Download";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Most_Read.ToString())
								OfflineModel.Instance.sortKey = "Most Read";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Last_Read.ToString())
								OfflineModel.Instance.sortKey = "Last Read";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Expiry_Date.ToString())
								OfflineModel.Instance.sortKey = "Expiry Date";
							else if (allBooks.SelectedValue.ToString() == Properties.Resources.Book_Format.ToString())
								OfflineModel.Instance.sortKey = "Book Format";

						}

						// A publisher shelf survives only for Scholar users outside Ixbetor, and
						// then it is filtered by the current site ID. Otherwise it falls back to
						// all books, as does the PublisherReader downloaded shelf.
						if (OfflineModel.Instance.publisher_branding == ApplicationName.PublisherReader.Value && OfflineModel.Instance.ShelvesEvent == ShelvesEvent.DOWNLOADEDBOOKS.Value)
							OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
						if (OfflineModel.Instance.ShelvesEvent == ShelvesEvent.PUBLISHERBOOKS.Value)
						{
							if (OfflineModel.Instance.Scholar && OfflineModel.Instance.publisher_branding != Properties.Resources.Ixbetor)
							{
								OfflineModel.Instance.ShelvesEvent = ShelvesEvent.PUBLISHERBOOKS.Value;
								// The site ID is written to the citem copy, so the current account
								// in BookShelfViewModel keeps its own site_id.
								citem.site_id = Convert.ToInt64(OfflineModel.Instance.currentSiteID);
							}
							else
							{
								OfflineModel.Instance.ShelvesEvent = ShelvesEvent.ALLBOOKS.Value;
							}
						}
						BooksViewModel.instance.GetBooks(OfflineModel.Instance.ShelvesEvent, citem);
						break;

				}
				// The panel is redrawn only once the control is loaded, so a selection set during
				// initialisation does not build items early.
				if (this.IsLoaded)
				{
					tag.Text = OfflineModel.Instance.bookHeader;
					ListAddItem();
				}
			}
			#endregion
		}

		/// <summary>
		/// Builds citem as a new AccountModel that copies every listed field of the first current
		/// account. With no current account, citem stays a blank new instance. A separate object is
		/// used so that later edits, such as setting site_id, do not touch the account held by
		/// BookShelfViewModel.
		/// </summary>
		private void addAccountModel()
		{
			ObservableCollection<AccountModel> acct = new ObservableCollection<AccountModel>();
			citem = new AccountModel();
			acct = BookShelfViewModel.Instance.curAccount;
			if (acct.Count > 0)
			{
				citem.usertype = acct[0].usertype;
				citem.username = acct[0].username;
				citem.user_id = acct[0].user_id;
				citem.sync_status = acct[0].sync_status;
				citem.sync_message = acct[0].sync_message;
				citem.site_url = acct[0].site_url;
				citem.site_title = acct[0].site_title;
				citem.site_status = acct[0].site_status;
				citem.site_logo = acct[0].site_logo;
				citem.site_id = acct[0].site_id;
				citem.site_description = acct[0].site_description;
				citem.publishername = acct[0].publishername;
				citem.publisher_id = acct[0].publisher_id;
				citem.password = acct[0].password;
				citem.num_books = acct[0].num_books;
				citem.lastname = acct[0].lastname;
				citem.last_sync_date = acct[0].last_sync_date;
				citem.last_auth_date = acct[0].last_auth_date;
				citem.firstname = acct[0].firstname;
				citem.encryption_id = acct[0].encryption_id;
				citem.auth_status = acct[0].auth_status;
				citem.auth_message = acct[0].auth_message;
			}
		}
		#endregion
	}
}
