/*
 * Carries one bookshelf book between the database layer and the views. Six properties keep a
 * private backing field and raise PropertyChanged with their own name on each set, so a bound
 * thumbnail follows its title, download state, progress, opacity and date in place. The other
 * properties are auto properties that raise nothing, so changing them after binding does not
 * refresh the view.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// One book of the bookshelf, as DBQueryManager.bsUpdateData builds it from the book tables.
    /// Views read it through bindings and through reflection on the DataContext
    /// (GetProperty("dams_id") and the like), so every member is a property. The members that
    /// change while a book is on screen raise PropertyChanged.
    /// </summary>
    public class BSBookModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields of the notifying properties; assigning one directly skips the event, so
        /// code should set the property instead.
        /// </summary>
        private string _title;
        private string _download_status;
        private string _status;
        private double _download_percent;
        private double _image_opacity;
        private long _download_date;

        public string title
        {
            get { return _title; }
            // The event fires on every set, even when the new value equals the old one, since
            // there is no comparison.
            set { _title = value; NotifyPropertyChanged("title"); }
        }

        public string download_status
        {
            get { return _download_status; }
            set { _download_status = value; NotifyPropertyChanged("download_status"); }
        }

        /// <summary>
        /// The status line under the thumbnail ("Expires on ...", Downloading, Expired...).
        /// </summary>
        public string status
        {
            get { return _status; }
            set { _status = value; NotifyPropertyChanged("status"); }
        }

        public double download_percent
        {
            get { return _download_percent; }
            set { _download_percent = value; NotifyPropertyChanged("download_percent"); }
        }

        public double image_opacity
        {
            get { return _image_opacity; }
            set { _image_opacity = value; NotifyPropertyChanged("image_opacity"); }
        }

        /// <summary>
        /// Epoch seconds.
        /// </summary>
        public long download_date
        {
            get { return _download_date; }
            set { _download_date = value; NotifyPropertyChanged("download_date"); }
        }

        /// <summary>
        /// The plain properties are looked up by name through reflection, so renaming one breaks
        /// those lookups without a compile error.
        /// </summary>
        public string dams_id { get; set; }
        public long site_id { get; set; }
        public string user_id { get; set; }
        public bool cp { get; set; }
        public int read_count { get; set; }
        public string author_name { get; set; }
        public string author_disp_type { get; set; }
        public string publishername { get; set; }
        /// <summary>
        /// Subscription end, epoch seconds.
        /// </summary>
        public long expiry_date { get; set; }
        /// <summary>
        /// expiry and published_date_str are text set on their own; nothing here derives them from
        /// expiry_date or published_date, so they can disagree if only one side is updated.
        /// </summary>
        public string expiry { get; set; }
        /// <summary>
        /// Epoch seconds.
        /// </summary>
        public long published_date { get; set; }
        public string published_date_str { get; set; }
        public string subscription_start_date { get; set; }
        public string edition { get; set; }
        public long ISBN10 { get; set; }
        public long ISBN13 { get; set; }
        public string bookimage { get; set; }
        public string imageUrl { get; set; }
        public string fileformat { get; set; }
        public string site_url { get; set; }
        public string main_desc { get; set; }
        public int no_of_pages { get; set; }
        public string filesize { get; set; }
        public string applyrule { get; set; }
        public string institution_id { get; set; }
        public Brush foreground { get; set; }
        public string readerStatus { get; set; }
        public string decryption_key { get; set; }
        public string filepath { get; set; }
        public string bk { get; set; }
        public string isVideoBook { get; set; }
        public string xmlPath { get; set; }
        public string mediaCoverPage { get; set; }
        public string apikey { get; set; }
        public string deleteContent { get; set; }
        public string deleteUserPersonalization { get; set; }
        public string entitlementEndPoint { get; set; }
        public string institutionName { get; set; }
        public string preentitlementfileURL { get; set; }
        public string portalSecEndPoint { get; set; }
        public string siteCode { get; set; }
        public string insightsSiteId { get; set; }
        public string insightTenantId { get; set; }
        public long Book_index { get; set; }
        public string access_type { get; set; }
        public string accessiabilityText { get; set; }
        public int accessSelectedIndex { get; set; }

        /// <summary>
        /// Handlers run synchronously on whichever thread sets a property, so an update made from a
        /// background thread runs them on that thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot turn the call into a null dereference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The name passed must match the property name exactly, since bindings listen for
                // that string; a misspelled name leaves the view stale.
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
