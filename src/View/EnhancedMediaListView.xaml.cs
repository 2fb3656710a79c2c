/*
 * Groups EnhancedThumbModel items by media type into labelled categories such as "Images(4)" and
 * binds them to PublisherList. selectedTab rebuilds the groups for one tab or for all tabs, and it
 * does nothing until TocThumbList has been assigned. Clicking an item raises EnhAncillaryEvent
 * with that item's model. The mouse wheel scrolls the list one line per notch.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.View
{
    /// <summary>
    /// Interaction logic for EnhancedMediaListView.xaml
    /// </summary>
    public partial class EnhancedMediaListView : global::System.Windows.Controls.UserControl, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector
    {
        
        public delegate void enhAncillaryEventHandler(Model.EnhancedThumbModel val);
        public event enhAncillaryEventHandler EnhAncillaryEvent;
        public ObservableCollection<EnhancedThumbModel> TocThumbList { get; set; }
        private ObservableCollection<TocListwithCategory> tocMediaColl;
        private ObservableCollection<ThumbList> Ncatlist = null;
        /// <summary>
        /// The position of each entry in CategoryList becomes its category_order, so this order is
        /// the display order of the groups.
        /// </summary>
        public  String[] CategoryList = {"Images",WinOfflineReader.Properties.Resources.video,WinOfflineReader.Properties.Resources.table,WinOfflineReader.Properties.Resources.algorithm,WinOfflineReader.Properties.Resources.quiz };


        public EnhancedMediaListView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Only the part of the tab value before the first underscore is used, so "video_2" selects
        /// "video".
        /// </summary>
        public void selectedTab(string val)
        {
            if (TocThumbList == null)
                return;

            if (val != "")
            {
                val = val.Split('_')[0];
            }

        tocMediaColl = new ObservableCollection<TocListwithCategory>();
        // For an empty value or "all", one group is built for each CategoryList entry that has at
        // least one matching item.
        if (val == "" || val == "all")
        {
            for (int k = 0; k < CategoryList.Count(); k++)
            {
                Ncatlist = new ObservableCollection<ThumbList>();
                String categoryVal = CategoryList[k].ToString();
                string subString = "Algorithm";
                var FilterCatList = TocThumbList.Where(x => x.MediaType == categoryVal);
                    // With PublisherReader branding, the "Images" group is titled with the Figures
                    // resource and also takes items whose MediaType is "Algorithm". An entry equal
                    // to "Algorithms" takes only "Algorithm" items.
                    if (Model.OfflineModel.Instance.publisher_branding == Enum.ApplicationName.PublisherReader.Value)
                {
                    if (CategoryList[k].ToString() == "Images")
                    {
                        categoryVal =Properties.Resources.Figures;
                        // The test passes when the algorithm resource text contains any
                        // CategoryList entry, and that list includes the algorithm resource
                        // itself.
                        if (CategoryList.Any(Properties.Resources.algorithm.Contains))
                        {
                            FilterCatList = null;
                            FilterCatList = TocThumbList.Where(x => x.MediaType == CategoryList[k] || x.MediaType == subString);
                        }
                    }
                    else if (CategoryList[k].ToString() == "Algorithms")
                    {
                        categoryVal = Properties.Resources.algorithm;
                        FilterCatList = null;
                        FilterCatList = TocThumbList.Where(x => x.MediaType == subString);
                    }
                    else
                        categoryVal = CategoryList[k].ToString();
                }
                ObservableCollection<EnhancedThumbModel> arr = new ObservableCollection<EnhancedThumbModel>(FilterCatList);
                if (arr.Count > 0)
                {
                    // The label shows the count; three matching video items give the video
                    // resource text followed by "(3)". Empty categories get no group.
                    tocMediaColl.Add(new TocListwithCategory { category = categoryVal + "(" + arr.Count() + ")", category_order = k, MediaArr = arr });
                }
            }

        }
        else
        {
            Ncatlist = new ObservableCollection<ThumbList>();
            String subString = "";

                String valstr = val;
                // A single tab is normalised here: both spellings of algorithm match MediaType
                // "Algorithm", and "Images" also pulls in "Algorithm" items under the Figures
                // title.
                if (val == WinOfflineReader.Properties.Resources.algorithm || val == "Algorithm")
                {
                    val = "Algorithm";
                    valstr = WinOfflineReader.Properties.Resources.algorithm;
                }
                else if (val == "Images")
                {
                    subString = "Algorithm";
                    valstr = Properties.Resources.Figures;
                }
                // For other tabs subString stays empty, so items with an empty MediaType match as
                // well.
                var FilterCatList = TocThumbList.Where(x => x.MediaType == val || x.MediaType == subString);
            ObservableCollection<EnhancedThumbModel> arr = new ObservableCollection<EnhancedThumbModel>(FilterCatList);
            if (arr.Count > 0)
            {
                tocMediaColl.Add(new TocListwithCategory { category = valstr + "(" + arr.Count().ToString() + ")", category_order = 0, MediaArr = arr });
            }
        }

            // Clearing ItemsSource before assigning the new ordered sequence makes the list rebind
            // to the rebuilt groups.
            PublisherList.ItemsSource = null;
        PublisherList.ItemsSource = tocMediaColl.OrderBy(a => a.category_order);
    }

    private void Border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The clicked element inherits its item's DataContext; if that is not an
        // EnhancedThumbModel, null is passed to subscribers.
        Model.EnhancedThumbModel val = ((System.Windows.FrameworkElement)e.OriginalSource).DataContext as Model.EnhancedThumbModel;

        if (EnhAncillaryEvent != null)
                this.EnhAncillaryEvent(val);
       
    }




    private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Shows the vertical scrollbar and scrolls one line per wheel notch, upward for a positive
    /// Delta. Marking the event handled stops enclosing scroll viewers from scrolling too.
    /// </summary>
    private void ScrollViewer_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        listScroller.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
        ScrollViewer scrollViewer = sender as ScrollViewer;
        if (e.Delta > 0)
        {
            scrollViewer.LineUp();
        }
        else
        {
            scrollViewer.LineDown();
        }
        e.Handled = true;
    }
    }
}
