/*
 * Updates the book shelf's visible rows when a book enters the download queue or its cover
 * thumbnail finishes downloading, in both the thumbnail grid and the list layout. Each update
 * finds the BSBookModel in BooksViewModel.instance.BookArrColl by dams_id, then scans the
 * displayed item views for the one whose DataContext has the same dams_id. That row's icons,
 * progress ring and bindings are reset. The thumbnail handler also stores the cover path on the
 * model, refreshes the account type from the saved token, and may show a one-time institution
 * login prompt.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using MahApps.Metro.Controls;
using System.IO;
using WinOfflineReader.Json;
using System.Windows.Media.Imaging;
using WinOfflineReader.Enum;
using PieControls;
using Microsoft.Win32;
using System.Windows.Threading;

using WinOfflineReader.Properties;
using System.Windows.Media;
using Newtonsoft.Json;
using WinOfflineReader.Model;
using System.Security.Cryptography;


namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>
    public partial class BSBookThumbView : UserControl
    {
        /// <summary>
        /// Puts a queued book's row into the "queued" state; value selects the layout
        /// ("ThumbnailView" or "ListView"), and any other value does nothing.
        /// </summary>
        public void DownloadQueueUpdates(string value, string dams_id)
        {
            // A null result, when no book has this dams_id, means no row matches below and no row
            // is changed.
            BSBookModel bk = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
            if (value == "ThumbnailView")
            {
                // The grid is scanned only when it holds at least as many items as the collection,
                // and then only its first BookArrColl.Count items; with 12 items and 10 books the
                // first 10 are checked, with 8 items and 10 books none are.
                int counter = BookThumbPanel.Items.Count;
                if (BookThumbPanel.Items.Count >= BooksViewModel.instance.BookArrColl.Count)
                {
                    counter = BooksViewModel.instance.BookArrColl.Count;

                    for (int i = 0; i < counter; i++)
                    {
                        BSBookThumbItemView multiCheckItemView = BookThumbPanel.Items[i] as BSBookThumbItemView;
                        if (multiCheckItemView == null) continue;

                        BSBookModel contentInfo = multiCheckItemView.DataContext as BSBookModel;
                        if (contentInfo == null) continue;

                        if (bk != null && bk.dams_id == contentInfo.dams_id)
                        {
                            // With a cover image on disk the logo view is shown; otherwise the
                            // placeholder back cover stays visible.
                            if (File.Exists(bk.bookimage))
                            {
                                multiCheckItemView.backcover.Visibility = Visibility.Collapsed;
                                multiCheckItemView.thumbLogo.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                multiCheckItemView.backcover.Visibility = Visibility.Visible;
                                multiCheckItemView.thumbLogo.Visibility = Visibility.Collapsed;
                            }

                            multiCheckItemView.downloadImg.Visibility = Visibility.Visible;
                            multiCheckItemView.pauseImg.Visibility = Visibility.Collapsed;
                            multiCheckItemView.ResumeImg.Visibility = Visibility.Collapsed;
                            multiCheckItemView.readImg.Visibility = Visibility.Collapsed;
                            multiCheckItemView.progressRing.Visibility = Visibility.Collapsed;
                            // The ring gets a new two-segment data set, green and transparent at
                            // 100 each, replacing any earlier download progress.
                            DataCollection<PieSegment> dataa = new DataCollection<PieSegment>();
                            dataa.Add(new PieSegment() { Color = Colors.Green, Value = 100 });
                            dataa.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 });
                            multiCheckItemView.progressRing.Data = dataa;
                            // Clearing the DataContext before assigning bk forces WPF to
                            // re-evaluate every binding, even when bk is the same object the row
                            // already held.
                            multiCheckItemView.DataContext = null;
                            multiCheckItemView.DataContext = bk;
                            multiCheckItemView.expiryDate.Text = Properties.Resources.Queued;
                            // Only the first matching row is updated per call.
                            break;
                        }
                    }
                }
            }
            else if (value == "ListView")
            {
                // The header text is refreshed from OfflineModel before the rows are touched.
                tag.Text = OfflineModel.Instance.bookHeader;
                if (BookThumbPanel.Items.Count > 0)
                {
                    // In list layout the panel's first item is a BSBookListView, and the book rows
                    // live in its InnerListView.
                    BSBookListView multiCheck = BookThumbPanel.Items[0] as BSBookListView;
                    int counter = multiCheck.InnerListView.Items.Count;
                    // The opposite bound to the grid case: rows are scanned only when there are no
                    // more of them than books in the collection.
                    if (counter <= BooksViewModel.instance.BookArrColl.Count)
                    {
                        for (int i = 0; i < counter; i++)
                        {
                            BSBookListItemView multiCheckItemView = multiCheck.InnerListView.Items[i] as BSBookListItemView;
                            if (multiCheckItemView == null) continue;

                            BSBookModel contentInfo = multiCheckItemView.DataContext as BSBookModel;
                            if (contentInfo == null) continue;

                            if (bk != null && bk.dams_id == contentInfo.dams_id)
                            {
                                if (File.Exists(bk.bookimage))
                                {
                                    multiCheckItemView.backcover.Visibility = Visibility.Collapsed;
                                    multiCheckItemView.thumbLogo.Visibility = Visibility.Visible;
                                }
                                else
                                {
                                    multiCheckItemView.backcover.Visibility = Visibility.Visible;
                                    multiCheckItemView.thumbLogo.Visibility = Visibility.Collapsed;
                                }

                                multiCheckItemView.downloadImg.Visibility = Visibility.Visible;
                                multiCheckItemView.pauseImg.Visibility = Visibility.Collapsed;
                                multiCheckItemView.ResumeImg.Visibility = Visibility.Collapsed;
                                // The list row shows the queued label on its download button,
                                // where the grid row uses the expiryDate text.
                                multiCheckItemView.download.Content = Properties.Resources.Queued;
                                multiCheckItemView.progressRing.Visibility = Visibility.Collapsed;
                                DataCollection<PieSegment> dataa = new DataCollection<PieSegment>();
                                dataa.Add(new PieSegment() { Color = Colors.Green, Value = 100 });
                                dataa.Add(new PieSegment() { Color = Colors.Transparent, Value = 100 });
                                multiCheckItemView.progressRing.Data = dataa;
                                multiCheckItemView.DataContext = null;
                                multiCheckItemView.DataContext = bk;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // With an empty panel no row exists to update, so the whole list layout is
                    // built again instead.
                    BooksView("ListView");
                }
            }
        }

        /// <summary>
        /// Sorts the refresh.
        /// </summary>
        public void SortRefresh()
        {
            // Puts allBooks on its second entry and subscribed on its first.
            allBooks.SelectedIndex = 1;
            subscribed.SelectedIndex = 0;
        }

        /// <summary>
        /// Called with a book's dams_id and the path of its downloaded thumbnail; stores that path
        /// on the model, rebinds the book's row, then runs the account and first-login check.
        /// </summary>
        public void thumbCompleted(string dams_id, string ThumbFile)
        {
            // Runs a full garbage collection on every call, before any lookup.
            GC.Collect();
            var b = BooksViewModel.instance.BookArrColl.FirstOrDefault(i => i.dams_id == dams_id);
            // An unknown dams_id returns at once, so the account check at the end is skipped too.
            if (b == null) return;
           

                // The layout comes from OfflineModel.Instance.BookView; if it matches neither view
                // value, only the account check at the end runs.
                if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
                {
                for (int i = 0; i < BookThumbPanel.Items.Count; i++)
                    {
                        BSBookThumbItemView multiCheckItemView = BookThumbPanel.Items[i] as BSBookThumbItemView;
                        if (multiCheckItemView == null) continue;

                    BSBookModel contentInfo = multiCheckItemView.DataContext as BSBookModel;
                    if (contentInfo == null) continue;
                    // An exception while updating a row is caught inside the loop, so the scan
                    // goes on to the next item.
                    try
                    {
                            if (contentInfo.dams_id == b.dams_id)
                            {
                                    Console.WriteLine("&&&&& " + ThumbFile);

                                    // A missing file falls back to the bundled no-cover image
                                    // under the application base directory, so bookimage always
                                    // names some path.
                                    if (!File.Exists(ThumbFile))
                                    {
                                        ThumbFile = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                                    }
                               
                                    // The path is stored on the model so its bindings, and the
                                    // File.Exists check in DownloadQueueUpdates, see the new
                                    // cover.
                                    b.bookimage = ThumbFile;

                                multiCheckItemView.DataContext = null;
                                multiCheckItemView.DataContext = b;

                                // The logo view is shown without checking the file again, since
                                // ThumbFile now names either the download or the fallback image.
                                multiCheckItemView.backcover.Visibility = Visibility.Collapsed;
                                multiCheckItemView.thumbLogo.Visibility = Visibility.Visible;
                                          
                                   
                                break;

                            }
                    }
                    catch (Exception ex)
                    {

                    }
                    }
                }
                else if (OfflineModel.Instance.BookView == bookView.Listview.Value)
                {
                    // An empty panel returns here, which also skips the account check and login
                    // prompt below.
                    if (BookThumbPanel.Items.Count == 0)
                    {
                        return;
                    }
                    BSBookListView multiCheck = BookThumbPanel.Items[0] as BSBookListView;

                    
                    
                    if (multiCheck != null)
                    {
                        {
                            int counter1 = multiCheck.InnerListView.Items.Count;
                            int counter = counter1;
                            for (int i = 0; i < counter; i++)
                            {
                                BSBookListItemView multiCheckItemView = multiCheck.InnerListView.Items[i] as BSBookListItemView;
                                if (multiCheckItemView == null) continue;

                                BSBookModel contentInfo = multiCheckItemView.DataContext as BSBookModel;

                                if (contentInfo.dams_id == b.dams_id)
                                {
                                    Console.WriteLine("@@@@@ " + ThumbFile);

                                    if (!File.Exists(ThumbFile))
                                    {
                                        ThumbFile = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                                    }
                                    
                                        b.bookimage = ThumbFile;

                                    // For books with cp set, the ClientImage control is also
                                    // loaded straight from the thumbnail path; a load failure
                                    // leaves its previous source in place.
                                    if (b.cp)
                                    {
                                        try
                                        {
                                            multiCheckItemView.ClientImage.Source = new BitmapImage(new Uri(ThumbFile));
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    }
                                    // Same null-then-assign rebinding as in the grid branch,
                                    // applied after bookimage has changed.
                                    multiCheckItemView.DataContext = null;
                                    multiCheckItemView.DataContext = b;

                                    multiCheckItemView.backcover.Visibility = Visibility.Collapsed;
                                    multiCheckItemView.thumbLogo.Visibility = Visibility.Visible;

                                    break;

                                }
                        }

                    }
                    }
                }

            // Decodes the stored token into user info JSON, deserializes it and passes it to
            // AccountType.ScholarAccounttype; this runs on every thumbnail completion that gets
            // this far.
            AccountType.ScholarAccounttype(JsonConvert.DeserializeObject<Scholar_Token_Parser>(UserTokenParser.Instance.ParseUserInfoFromToken(OfflineModel.Instance.Token)));
            // The prompt needs all three flags; clearing them first means the next thumbnail
            // completion skips it, so it appears at most once per first login.
            if (OfflineModel.Instance.IsInstCommonUser && PopUpAlert.IsNotification && OfflineModel.Instance.isFirstLogin)
            {
                OfflineModel.Instance.isFirstLogin = false;
                PopUpAlert.IsNotification = false;
                PopUpAlert.IsFirstLogin = false;
                // The message uses the institution name of the first entry in
                // BookShelfViewModel.Instance.Accounts.
                string instmssgalert = "You have successfully logged into \"" + BookShelfViewModel.Instance.Accounts[0].InstitutionName.ToString() + "\" , Please Login using your username/email Id to do personalization.";
                var result = MessageBox.Show(instmssgalert, Properties.Resources.Confirmation, MessageBoxButton.YesNo, MessageBoxImage.Asterisk);

                // Yes sets IsSubLogin and opens the sub-user login screen on the main window,
                // which must be an Offline; the other results leave IsSubLogin false.
                switch (result)
                {
                    case System.Windows.MessageBoxResult.Yes:
                        OfflineModel.Instance.IsSubLogin = true;
                        ((Offline)Application.Current.MainWindow).SubUserLoginScreen(null, null);
                        break;
                    case System.Windows.MessageBoxResult.No:
                        OfflineModel.Instance.IsSubLogin = false;
                        break;
                    case System.Windows.MessageBoxResult.Cancel:
                        OfflineModel.Instance.IsSubLogin = false;
                        break;
                }
            }
        }

    }
}
