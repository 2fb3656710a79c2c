/*
 * Updates single book tiles on the shelf when a download is queued or a cover thumbnail finishes,
 * in either the thumbnail or the list layout. Both update methods look up the book in
 * BooksViewModel.instance.BookArrColl by dams_id. They then scan for the control whose bound
 * BSBookModel has the same dams_id: in thumbnail layout that means BookThumbPanel's own items, and
 * in list layout the inner list of the BSBookListView at index 0. Each matching control is
 * restyled and rebound by setting its DataContext to null and then to the model. SortRefresh picks
 * a sort entry based on publisher branding.
 */
using Microsoft.Win32;
using PieControls;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WinOfflineReader.Enum;
using Gecko;
using WinOfflineReader.StoreManagement;
using MahApps.Metro.Controls;
using WinOfflineReader.Common;
using WinOfflineReader.Database;
using WinOfflineReader.Model;
using WinOfflineReader.ViewModel;


namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for BSBookThumbView.xaml
    /// </summary>

    public partial class BSBookThumbView : UserControl
    {

        #region UI FUNCTIONS

        /// <summary>
        /// Marks the tile for dams_id as queued; value selects the layout ("ThumbnailView" or
        /// "ListView"), and any other string does nothing.
        /// </summary>
        public void DownloadQueueUpdates(string value, string dams_id)
        {
            // When no book has this id, bookCollObj is null and no tile can match, because every
            // comparison below requires it to be non-null.
            BSBookModel bookCollObj = BooksViewModel.instance.BookArrColl.FirstOrDefault(x => x.dams_id == dams_id);
          
            if (value == "ThumbnailView")
            {
                int count = BookThumbPanel.Items.Count;
                // Scans only when the panel holds at least as many items as the collection, and
                // caps the loop at the collection size. For example, 12 panel items and 10 books
                // scans indices 0–9, while 8 items and 10 books scans nothing.
                if (BookThumbPanel.Items.Count >= BooksViewModel.instance.BookArrColl.Count)
                {
                    count = BooksViewModel.instance.BookArrColl.Count;
                    
                    for (int i = 0; i < count; i++)
                    {

                        var item = BookThumbPanel.Items[i] as BSBookThumbItemView;
                        if (item!=null)
                        {

                            if (item.DataContext is BSBookModel itembook)
                            {
                                if (bookCollObj != null && bookCollObj.dams_id == itembook.dams_id)
                                {
                                    // Shows the cover logo when the image file exists on disk,
                                    // otherwise the placeholder back cover.
                                    if (File.Exists(bookCollObj.bookimage))
                                    {
                                        item.backcover.Visibility = Visibility.Hidden;
                                        item.thumbLogo.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        item.backcover.Visibility = Visibility.Visible;
                                        item.thumbLogo.Visibility = Visibility.Hidden;
                                    }

                                    // The queued state leaves only the download icon visible; the
                                    // pause, resume, read and progress-ring elements are hidden.
                                    item.downloadImg.Visibility = Visibility.Visible;
                                    item.pauseImg.Visibility = Visibility.Hidden;
                                    item.ResumeImg.Visibility = Visibility.Hidden;
                                    item.readImg.Visibility = Visibility.Hidden;
                                    item.progressRing.Visibility = Visibility.Hidden;
                                    // Replaces the ring's data with a green and a transparent
                                    // segment of equal value, so earlier progress data is
                                    // discarded while the ring stays hidden.
                                    var pc1 = new DataCollection<PieSegment>();
                                    pc1.Add(new PieSegment
                                    {
                                        Color = Colors.Green,
                                        Value = 100,
                                    });
                                    pc1.Add(new PieSegment
                                    {
                                        Color = Colors.Transparent,
                                        Value = 100
                                    });
                                    item.progressRing.Data = pc1;
                                    // Clearing and then reassigning the DataContext makes the
                                    // bindings re-evaluate even when the same model instance is
                                    // assigned again.
                                    item.DataContext = null;
                                    item.DataContext = bookCollObj;
                                    // In the thumbnail tile, the expiry text element carries the
                                    // Queued label.
                                    item.expiryDate.Text = Properties.Resources.Queued;
                           
                                    // Stops at the first matching tile, so later tiles with the
                                    // same dams_id are left unchanged.
                                    break;
                                }
                            }
                        }

                    }

                }
            }
            else if (value == "ListView")
            {
              
                // The list layout also refreshes its header text from OfflineModel on every queue
                // update.
                tag.Text = OfflineModel.Instance.bookHeader;
               
                if (BookThumbPanel.Items.Count > 0)
                {
                    // The list layout keeps one BSBookListView at index 0, and its InnerListView
                    // holds the book rows.
                    var listItem = BookThumbPanel.Items[0] as BSBookListView;
                    int count = listItem.InnerListView.Items.Count;
                    // Rows are scanned only when they do not outnumber the books: 5 rows with 5
                    // books scans all of them, while 6 rows with 5 books scans none.
                    if (!(count > BooksViewModel.instance.BookArrColl.Count))
                    {
                        for (int j = 0; j < count; j++)
                        {
                            var item = listItem.InnerListView.Items[j] as BSBookListItemView;
                            if (item != null)
                            {

                                if (item.DataContext is BSBookModel bk)
                                {
                                    if (bookCollObj != null && bookCollObj.dams_id == bk.dams_id)
                                    {
                                        if (File.Exists(bookCollObj.bookimage))
                                        {
                                            item.backcover.Visibility = Visibility.Hidden;
                                            item.thumbLogo.Visibility = Visibility.Visible;
                                        }
                                        else
                                        {
                                            item.backcover.Visibility = Visibility.Visible;
                                            item.thumbLogo.Visibility = Visibility.Hidden;
                                        }

                                        item.downloadImg.Visibility = Visibility.Visible;
                                        item.pauseImg.Visibility = Visibility.Hidden;
                                        item.ResumeImg.Visibility = Visibility.Hidden;
                                        // In a list row, the Queued label goes on the download
                                        // button's content instead of an expiry text.
                                        item.download.Content = Properties.Resources.Queued;
                                        item.progressRing.Visibility = Visibility.Hidden;
                                        var pc1 = new DataCollection<PieSegment>();
                                        pc1.Add(new PieSegment
                                        {
                                            Color = Colors.Green,
                                            Value = 100,
                                        });
                                        pc1.Add(new PieSegment
                                        {
                                            Color = Colors.Transparent,
                                            Value = 100
                                        });
                                        item.progressRing.Data = pc1;
                                        item.DataContext = null; //to refresh
                                        item.DataContext = bookCollObj;
                                     
                                        break;
                                    }

                                }
                            }
                        }

                    }
                }
                else
                {
                    // An empty panel is rebuilt through BooksView("ListView") instead of having a
                    // row updated.
                    BooksView("ListView");//no books in store
                }

            }
        }


        /// <summary>
        /// Selects sort entry 7 for either of the two branding resource values and entry 1 for any
        /// other branding.
        /// </summary>
        public void SortRefresh()
        {
            if (OfflineModel.Instance.publisher_branding==Properties.Resources.Ixbetor_eBooks || OfflineModel.Instance.publisher_branding == Properties.Resources.Ixbetor_India_ebooks)
            {
                allBooks.SelectedIndex = 7;
            }
            else
            {
                allBooks.SelectedIndex = 1;
            }
        }
        /// <summary>
        /// Receives a book id and the path of its generated thumbnail, stores the path on the
        /// shared model and refreshes the matching tile in the current layout.
        /// </summary>
        public void thumbCompleted(string dams_id, string ThumbFile)
        {
            // Forces a garbage collection on every call, before the lookup.
            GC.Collect();
            var item = BooksViewModel.instance.BookArrColl.FirstOrDefault(i => i.dams_id == dams_id);

            // Ids not present in the collection return without touching the UI.
            if (item == null)
                return;

            // The layout is chosen from OfflineModel.Instance.BookView; a value matching neither
            // bookView entry does nothing.
            if (OfflineModel.Instance.BookView == bookView.Thumbnailview.Value)
            {
                for (int i = 0; i < BookThumbPanel.Items.Count; i++)
                {
                    var tempItem = BookThumbPanel.Items[i] as BSBookThumbItemView;
                    if (tempItem != null)
                    {
                        var model = tempItem.DataContext as BSBookModel;

                        if (model != null)
                        {
                            // Exceptions while updating a tile are swallowed, so the tile may stay
                            // partly updated and the loop moves on to the next item.
                            try
                            {
                                if (model.dams_id == item.dams_id)
                                {
                                    Console.WriteLine("&&&&& " + ThumbFile);
                                    // When the thumbnail file does not exist, the path of
                                    // large_nocover.jpg under the application base directory is
                                    // used instead, and that path is what gets stored on the
                                    // model.
                                    if (!File.Exists(ThumbFile))
                                    {
                                        ThumbFile = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                                    }
                                    // Writing bookimage on the collection's model means any view
                                    // bound to that model shows the new path once it rebinds.
                                    item.bookimage = ThumbFile;
                                   
                                    tempItem.DataContext = null;
                                    tempItem.DataContext = item;

                                    // Because a missing file was replaced by the placeholder image
                                    // path, the logo element is shown in both cases.
                                    tempItem.backcover.Visibility = Visibility.Hidden;
                                    tempItem.thumbLogo.Visibility = Visibility.Visible;

                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                }

            }
            else if (OfflineModel.Instance.BookView == bookView.Listview.Value)
            {
                // An empty panel has no list view to update.
                if (BookThumbPanel.Items.Count == 0)
                {
                    return;
                }
                var listItem = BookThumbPanel.Items[0] as BSBookListView;

                if (listItem != null)
                {
                    var tempInnerListViewCount = listItem.InnerListView.Items.Count;
                    for (int i = 0; i < tempInnerListViewCount; i++)
                    {
                        var innerlistItem = listItem.InnerListView.Items[i] as BSBookListItemView;
                        if (innerlistItem != null)
                        {
                            var model = innerlistItem.DataContext as BSBookModel;

                            // The row is matched by dams_id in the same way as in the thumbnail
                            // branch.
                            if (model.dams_id == item.dams_id)
                            {
                                Console.WriteLine("@@@@@ " + ThumbFile);
                                if (!File.Exists(ThumbFile))
                                {
                                    ThumbFile = AppDomain.CurrentDomain.BaseDirectory + "/Images/large_nocover.jpg";
                                }
                                item.bookimage = ThumbFile;

                                // For books with cp set, ClientImage is also loaded directly from
                                // the path. new Uri(string) throws on a relative path, and any
                                // load error here is ignored, so the row is still rebound.
                                if (item.cp)
                                {
                                    try
                                    {
                                        innerlistItem.ClientImage.Source = new BitmapImage(new Uri(ThumbFile));
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                
                                // The row is rebound after bookimage is set so that its bindings
                                // read the new path.
                                innerlistItem.DataContext = null;
                                innerlistItem.DataContext = item;

                                innerlistItem.backcover.Visibility = Visibility.Hidden;
                                innerlistItem.thumbLogo.Visibility = Visibility.Visible;

                                break;
                            }
                        }
                    }
                }


            }
        }

        #endregion



    }

}
