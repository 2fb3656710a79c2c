/*
 * Holds one shared object of reader state and the publisher setup it starts from. When the class
 * is first used, a static table of setup values is built by getPublisherValues for one fixed build
 * name. That call also sets Constants.version and, for some names, other shared state. The first
 * read of Instance then creates the single object, and its field initializers copy values out of
 * that table into public fields in declaration order. After that, other code reads and writes
 * those fields directly, and only bookHeader raises PropertyChanged. BookshelfSortQuery is a
 * separate helper that turns a sort label into ORDER BY text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Reflection;
using Amazon;
using WinOfflineReader.Json;
using WinOfflineReader.Enum;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Epub;
using WinOfflineReader.View;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Net.NetworkInformation;
using System.Configuration;
using System.Security.Policy;
using System.Globalization;
namespace WinOfflineReader.Model
{
    /// <summary>
    /// Process-wide mutable state shared through Instance. It holds the publisher setup copied from
    /// HT, the current reader position, view flags and device data. Most members are plain public
    /// fields, so changes to them aren't announced.
    /// </summary>
    public  class OfflineModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Epub highlight colours as hex strings. Underline is a style marker rather than a colour,
        /// and NoColor is the empty string.
        /// </summary>
        public struct Epubcolors
        {
            /// <summary>
            /// Each colour is a '#' followed by six lower-case hex digits for red, green and blue,
            /// with no alpha part.
            /// </summary>
            public const string Red = "#ff0000";
            public const string Green = "#91ec88";
            public const string Blue = "#78b4f3";
            public const string Violet = "#dfbdf9";
            /// <summary>
            /// Same colour as the default epubhilightColor, which is written in upper case. Compare
            /// the two case-insensitively.
            /// </summary>
            public const string Yellow = "#ffff55";
            /// <summary>
            /// This is a plain string of the same type as the colours, so code that switches on a
            /// highlight value can only tell this marker from a colour by its text.
            /// </summary>
            public const string Underline = "underline";
            public const string NoColor = "";

        }
        #region MemberVariabls

        /// <summary>
        /// Backing field for Instance. Static initializers run in declaration order, so this is set
        /// to null before HT is built, and it stays null until the first read of Instance.
        /// </summary>
        private static OfflineModel _instance = null;
        /// <summary>
        /// Built once, during type initialization, from the fixed build name below. That happens
        /// before any instance exists, so every instance field initializer that reads HT sees the
        /// same table. To pick another publisher setup, change this string. A name that matches no
        /// case falls through to the default setup.
        /// </summary>
        private static Hashtable HT = getPublisherValues("IPC2Live");

        /// <summary>
        /// Created on first read and reused after that. Creating it runs every field initializer in
        /// this class, including all the HT lookups above.
        /// </summary>
        public static OfflineModel Instance
        {
            // Instance has no setter and the field is private, so only this getter can assign the
            // shared object.
            get
            {
                // Creation is lazy because of this check. The first read builds the object, and
                // every later read goes straight to the return.
                if (_instance == null)
                {
                    // The constructor runs every instance field initializer in textual order,
                    // including the Hashtable reads, new SocialLogin() and the new lists. If any
                    // of them throws, the assignment doesn't happen, _instance stays null, and the
                    // next read of Instance tries again.
                    _instance = new OfflineModel();
                }
                return _instance;
            }
        }

        /// <summary>
        /// A CancellationTokenSource stays cancelled once Cancel has been called. Downloads started
        /// after a cancel need a new source assigned to this field.
        /// </summary>
        public CancellationTokenSource tokenSourceForBookDownLoad = new CancellationTokenSource();
        /// <summary>
        /// Null until other code assigns it, because nothing in this class sets it. Check it for
        /// null before use.
        /// </summary>
        public WinOfflineReader.Json.Scholar_Token_Parser ParsedToken;
        /// <summary>
        /// Starts as the empty string, while curVidID below starts as null. Code that compares or
        /// concatenates these two fields before either is set sees different starting values.
        /// </summary>
        public string Current_Video_damsId = "";
        public string curVidID;
        /// <summary>
        /// Holds a reference to a view object, so that view can't be garbage collected while this
        /// field still points at it.
        /// </summary>
        public WinOfflineReader.View.BSBookListItemView curr_itemList;
        /// <summary>
        /// Starts false, and nothing in this class changes it.
        /// </summary>
        public bool downloadButtonsClicked;
        #endregion

        #region properties
        /// <summary>
        /// Keys are matched as exact, case-sensitive strings, and several differ from the field
        /// names. For example, "LoginURL" feeds socialLoginURL, "ZIPIV" feeds ZipIv and
        /// "KinesisRegionEngPoint" feeds KinesisRegionEndPoint. Renaming a key means changing it
        /// both here and in every case of getPublisherValues.
        /// </summary>
        public string publisher_branding = HT["publisher_branding"].ToString();
        /// <summary>
        /// Filled from the key "SiteCode". Several setups store an empty string there, so this
        /// field is "" for them rather than null.
        /// </summary>
        public string publisherSiteCode = HT["SiteCode"].ToString();
        /// <summary>
        /// Convert.ToBoolean(object) returns false for null, so a setup that never adds this key
        /// gets false here. The string fields below call ToString() on the lookup instead. Their
        /// keys must be present in the chosen setup, or construction throws NullReferenceException.
        /// </summary>
        public  bool customLogin = Convert.ToBoolean(HT["customLogin"]);
        /// <summary>
        /// True only for the AHAlive, AHAstaging and AHAEULive setups. Every other setup stores
        /// false.
        /// </summary>
        public  bool videoShelfVisibility = Convert.ToBoolean(HT["videoShelfVisibility"]);
        /// <summary>
        /// True only for AHAlive, AHAstaging, ELSBRstaging and ELSBRlive. For the IPC2Live build
        /// that HT is built from, it is false.
        /// </summary>
        public  bool socialLogin = Convert.ToBoolean(HT["socialLogin"]);

        /// <summary>
        /// pub_Name comes from a resource string. Its text depends on the resource culture in force
        /// when HT was built, not on the culture when this field is read.
        /// </summary>
        public  string pub_Name = (string)HT["pub_Name"].ToString();
        public  string pub_SiteId = (string)HT["pub_SiteId"].ToString();
        /// <summary>
        /// In every setup this address ends with '/', so a relative path can be appended directly
        /// without adding a separator.
        /// </summary>
        public  string pub_SiteURL = HT["pub_SiteURL"].ToString();
        public  string pub_UpdateURL = HT["pub_UpdateURL"].ToString();
        /// <summary>
        /// "" in the IPC and default setups, so code that builds a login request from this field
        /// gets an empty string for those builds.
        /// </summary>
        public  string pub_SiteCustomURL = (string)HT["pub_SiteCustomURL"].ToString();
        public  string pub_LogoURL = (string)HT["pub_LogoURL"].ToString();
        public  string pub_Logo = (string)HT["pub_Logo"].ToString();
        public  string pub_Icon = (string)HT["pub_Icon"].ToString();
        public  string ipc_Icon = (string)HT["ipc_Icon"].ToString();
        public  string pub_Login_Image = (string)HT["pub_Login_Image"].ToString();
        public  string openWithIcon = (string)HT["openWithIcon"].ToString();
        /// <summary>
        /// The key "LoginURL" is non-empty only for AHAlive, AHAstaging, ELSBRstaging, ELSBRlive,
        /// AHAEULive and AHAEU. AHAEULive and AHAEU have a login address but store "" for the
        /// logout address.
        /// </summary>
        public  string socialLoginURL = (string)HT["LoginURL"].ToString();
        public  string socialLogOutURL = (string)HT["LogoutURL"].ToString();
        /// <summary>
        /// For some setups this value comes from ConfigurationManager.AppSettings, which returns
        /// null when the key is missing from the app config. ToString() then throws here, so those
        /// appSettings keys must exist for those builds.
        /// </summary>
        public  string KinesisStreamName = (string)HT["KinesisStreamName"].ToString();
        /// <summary>
        /// Read from the key "accessKeyId", which starts with a lower-case letter, unlike this
        /// field's name.
        /// </summary>
        public  string AccessKeyId = (string)HT["accessKeyId"].ToString();
        /// <summary>
        /// Set together with AccessKeyId. In every setup where one of the two is empty, so is the
        /// other.
        /// </summary>
        public  string InsightSecretKey = (string)HT["InsightSecretKey"].ToString();
        /// <summary>
        /// The stored object is unboxed by an explicit cast. It must be a RegionEndpoint, or
        /// absent, which gives null. A value of any other type throws InvalidCastException while
        /// the instance is being built.
        /// </summary>
        public  RegionEndpoint KinesisRegionEndPoint = (RegionEndpoint)(HT["KinesisRegionEngPoint"]);
        /// <summary>
        /// Read through ToString() and parsed, so the key must be present. A boxed true becomes
        /// "True", which Convert.ToBoolean(string) parses back to true.
        /// </summary>
        public  bool Scholar = Convert.ToBoolean(HT["Scholar"].ToString());
        // Assign view Id state variables to switch easily for Scholar
        public string currentPage;
        public string currentSearch;
        /// <summary>
        /// An int defaults to 0, so an unset search index reads the same as the first result.
        /// </summary>
        public int currentSearchIndex;
        public string currentSiteID, currentUserID, currentInstitutionId, currentCategory;
        /// <summary>
        /// Both start at 0 like the other ints here. The class has no separate value that means no
        /// shelf is selected.
        /// </summary>
        public int currentShelfID;
        public int currentShelfIndex, curlistIndex;
        public  int defaultColorCode = 4;
        /// <summary>
        /// Every setup with Scholar false stores "" here. The default setup also stores "", even
        /// though its Scholar value is true.
        /// </summary>
        public  string TenantId = HT["TenantId"].ToString();
        /// <summary>
        /// Token and RefreshToken start as empty strings rather than null, so comparisons and
        /// concatenation work before anything assigns them.
        /// </summary>
        public  string Token = "";
        public  string RefreshToken = "";
        /// <summary>
        /// SecretKey, ZipKey and ZipIv are copied once, when the instance is built. Replacing HT or
        /// its entries afterwards doesn't change these fields.
        /// </summary>
        public  string SecretKey = HT["SecretKey"].ToString();
        public  string ZipKey = HT["ZipKey"].ToString();
        public  string ZipIv = HT["ZIPIV"].ToString();
        /// <summary>
        /// No initializer, so it is null until set, unlike Token and SessionId, which start empty.
        /// </summary>
        public string LoginTokenKey;
        public string SessionId = "";

        /// <summary>
        /// Elibrary, Enterprise and IsClassRoom all start false, and nothing in this class sets
        /// them. Other code must assign the account type before these flags mean anything.
        /// </summary>
        public  bool Elibrary = false;
        public bool Enterprise = false;
        public  bool IsClassRoom = false;
        /// <summary>
        /// Starts false, and BookView starts null. Nothing in this class ties the two together.
        /// </summary>
        public bool BookViewIconClicked = false;
        public string BookView;
        /// <summary>
        /// gotoPage and gotoChapter start at 0 because they have no initializer.
        /// </summary>
        public int gotoPage;
        public int gotoChapter;
        public int ContextMenuPageNo;
        public string ContextMenuEvent;
        /// <summary>
        /// A double, so a stored scroll offset can be fractional. It starts at 0, the top.
        /// </summary>
        public double scrollPosition = 0;

        // public var to maintain current epub Chapter
        public  long pagenumber = 1; 
        /// <summary>
        /// The chapter counter starts at 0 while pagenumber starts at 1, so the two counters begin
        /// from different values.
        /// </summary>
        public int curEPubChapter=0;
        public string ChapterName = "";
        /// <summary>
        /// EPubPageOffset, EPubPageWidth and EPubPageScrollWidth hold 0 until layout code assigns
        /// them. Integer division by EPubPageWidth before then would throw DivideByZeroException.
        /// </summary>
        public int EPubPageOffset;
        public int EPubPageWidth;
        public int EPubPageScrollWidth;
        /// <summary>
        /// startOffset and endOffset both start at 0.0 until a selection or position sets them.
        /// </summary>
        public double startOffset;
        public double endOffset;

        /// <summary>
        /// Null until a search stores its text here.
        /// </summary>
        public string SearchContent;
       
        /// <summary>
        /// brightnesslevel has no initializer, so it is 0.0 until set. Epubbrightnesslevel, by
        /// contrast, starts from the value held in BrightnessLevel.DefaultBrigthtness.
        /// </summary>
        public  double brightnesslevel; // APP brightness
        public  double Epubbrightnesslevel = WinOfflineReader.Enum.BrightnessLevel.DefaultBrigthtness.Value; // APP brightness
        /// <summary>
        /// Starts from the value held in ePubFont.DefaultBrigthtness.
        /// </summary>
        public string ePubfont = WinOfflineReader.Enum.ePubFont.DefaultBrigthtness.Value; // Epub font
        public  bool AccountSwitch = false;
        public  bool listItemClicked = false;
        //My Bookshelf
        public  bool backtoshelfClicked = false;
        /// <summary>
        /// A separate flag from backtoshelfClicked. Returning from the PDF view and from another
        /// view are tracked apart.
        /// </summary>
        public bool pdfBacktoshelfClicked = false;
        public bool searchCleared = false;

        /// <summary>
        /// IsSubLogin, IsInstCommonUser, IsInstSubUser and IsNormalUser are independent booleans,
        /// so nothing here stops more than one from being true. Code that sets one must clear the
        /// others itself.
        /// </summary>
        public  bool IsSubLogin = false;

        public  bool IsInstCommonUser = false;

        public  bool IsInstSubUser = false;
        public  bool IsNormalUser = false;
        /// <summary>
        /// Starts true, unlike the other login flags here, which start false.
        /// </summary>
        public  bool isFirstLogin = true;
        public  bool privacyEnabled = false;
        public  bool categorizedSearch = false;
        public  bool BSCategory = false;
        public  bool colorTheme = false;
        /// <summary>
        /// Starts null, and ShelvesEvent hands it back unchanged.
        /// </summary>
        private string _ShelvesEvent;
        public  bool sliderNavigation = false;
        public  bool isSliderLoded = false;
        public bool databaseLock = false;
        public bool syncClicked = false;
        public bool vdpCancelAllClicked = false;
        public bool isPopIn = false;
        public string ShelvesEvent
        {
            get { return _ShelvesEvent; }
            set
            {
                _ShelvesEvent = value;
            }
        }

        /// <summary>
        /// This default label matches a case in BookshelfSortQuery, so a fresh instance sorts by
        /// read count and then by download date.
        /// </summary>
        private string _sortKey = "Most Read";
        /// <summary>
        /// Setting this doesn't raise PropertyChanged, so a binding to sortKey won't refresh on
        /// set. The same holds for filterKey and ShelvesEvent. Only bookHeader notifies.
        /// </summary>
        public  string sortKey
        {
            get
            {
                return _sortKey;
            }
            set
            {
                // Any string is accepted. A label that BookshelfSortQuery doesn't recognise makes
                // the bookshelf sort by title.
                _sortKey = value;
            }
        }
        /// <summary>
        /// Starts as "All". This class stores the filter label but never interprets it.
        /// </summary>
        private string _filterKey = "All";
        public  string filterKey
        {
            get
            {
                return _filterKey;
            }
            set
            {
                _filterKey = value;
            }
        }

        /// <summary>
        /// Starts empty, so a binding shows no header until bookHeader is set.
        /// </summary>
        private string _bookHeader = "";
        public  string bookHeader
        {
            get
            {
                return _bookHeader;
            }
            set
            {
                // The value is stored before the event is raised, so handlers that read bookHeader
                // see the new value. The event fires even when the new value equals the old one.
                _bookHeader = value;
                NotifyPropertyChanged("bookHeader");
            }
        }

        /// <summary>
        /// An empty list of ints that other code pushes to and pops from. This class never reads
        /// it.
        /// </summary>
        public  List<int> History = new List<int>();

        /// <summary>
        /// Maps a bookshelf sort label to the ORDER BY text that gets spliced into a SQLite query.
        /// Labels must match exactly, including case and spacing. The query the caller builds must
        /// define the aliases b and sub. An unrecognised or null label falls back to title
        /// ascending.
        /// </summary>
        public string BookshelfSortQuery(string type)
        {
            // Every branch of the switch assigns this, so the empty starting value is never what
            // gets returned.
            string sortString = "";
            // For example, "Title (Z-A)" returns " b.title desc", and the caller's query then
            // lists titles from Z to A. A string switch compares ordinally, so "most read" falls
            // to default.
            switch (type)
            {
                // The leading space lets the text follow "ORDER BY" directly. Entries without one,
                // such as the Book Format and default results, rely on the caller's query already
                // having a space.
                case "Title (A-Z)": sortString = " b.title"; break;
                case "Title (Z-A)": sortString = " b.title desc"; break;
                // Ascending, so the subscription that ends soonest comes first.
                case "Expiry Date": sortString = "sub.subscription_end_date"; break;
                // Newest download first, with no second key.
                case "Time of Download": sortString = " sub.download_date DESC"; break;
                // Ascending by file format text with no tie-breaker, so books of the same format
                // come back in whatever order SQLite produces.
                case "Book Format": sortString = "sub.fileformat"; break;
                // Ties on read count fall back to newest download first. For example, of two books
                // each read 3 times, the one downloaded later is listed first.
                case "Most Read": sortString = " sub.read_count DESC ,sub.download_date DESC "; break;
                // SQLite treats NULL as lower than any value. With DESC, rows with no
                // lastread_date therefore come after rows that have one, and are then ordered by
                // download date.
                case "Last Read": sortString = "sub.lastread_date DESC, sub.download_date DESC"; break;
                // Same column and direction as "Title (A-Z)", but without the leading space.
                default: sortString = "b.title"; break;
            }
            return sortString;
        }
        /// <summary>
        /// Returns a new table of setup values for a build name. As side effects it writes
        /// Constants.version, and for some names other shared state. HT calls it during type
        /// initialization, so those side effects take place as soon as OfflineModel is first
        /// touched, and any later call overwrites them. Adding the same key twice in one case makes
        /// Hashtable.Add throw ArgumentException. During static initialization that surfaces as a
        /// TypeInitializationException on any use of the class.
        /// </summary>
        public static Hashtable getPublisherValues(string value)
        {
            // Every branch, default included, replaces this with its own new table. Each call
            // therefore returns a table that no earlier call shares.
            Hashtable ht = new Hashtable();
            // Matching is ordinal and case-sensitive. For example, "ipc2live" doesn't select
            // IPC2Live and gets the default setup.
            switch (value)
            {
                // The three IPC2 setups use the same branding and images. They differ in service
                // addresses, the appSettings key for the stream name, Constants.version and the
                // credential entries.
                case "IPC2Dev":
                    ht = new Hashtable();
                    // These three are stored as boxed bools, and the customLogin,
                    // videoShelfVisibility and socialLogin fields read them back through
                    // Convert.ToBoolean(object).
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    // Read from the resource class in whatever culture is current at this point in
                    // the call.
                    ht.Add("pub_Name", Properties.Resources.IPC_SCHOLAR);
                    // pub_SiteId and TenantId are both "25" here, but they are separate keys, so
                    // changing one leaves the other as it is.
                    ht.Add("pub_SiteId", "25");
                    ht.Add("pub_SiteURL", "https://scholar-api.example/");
                    ht.Add("pub_UpdateURL", "https://updates.example/reader/update.xml");
                    // pub_LogoURL and openWithIcon are file system paths, so those files must be
                    // present on disk in the application folder. The other images are pack URIs,
                    // which resolve to resources compiled into the assembly. BaseDirectory already
                    // ends with a separator, so this produces paths like "C:\App\/Images/...",
                    // which Windows accepts.
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    // The folder segment is the text of the resource string Scholar, so editing
                    // that resource changes every URI built from it.
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/Scholar_Red_Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    // pub_Login_Image and openWithIcon use the Ixbetor resource folder, while the
                    // other images in this setup use the Scholar folder.
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    // Built from the executing assembly's folder rather than
                    // AppDomain.BaseDirectory. For an ordinary desktop launch both point to the
                    // application folder.
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    ht.Add("SiteCode", "IPC Scholar");
                    ht.Add("pub_SiteCustomURL", "https://scholar-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    // All setups use PublisherReader here except IPC and default, which use
                    // IPCReader.
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // AppSettings returns null for a key missing from the config file. The null is
                    // stored as is and only fails later, when KinesisStreamName calls ToString()
                    // on it.
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-SchdevCdi"]);
                    // Constants.version is a shared static. Each case sets its own value, and
                    // every call to this method replaces it.
                    Constants.version = "2.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "25");
                    ht.Add("SecretKey", "<SCHOLAR_SECRET_KEY>");
                    ht.Add("ZipKey", "<ZIP_KEY_DEV>");
                    ht.Add("ZIPIV", "<ZIP_IV_DEV>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_DEV>");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_DEV>");
                    // RegionEndpoint.APSouth1 is already a RegionEndpoint, so the table holds that
                    // object, and the KinesisRegionEndPoint field's cast succeeds.
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.APSouth1);
                    break;
                // Matches IPC2Dev except for the two service addresses, the appSettings key and
                // the Kinesis access key entries.
                case "IPC2Beta":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.IPC_SCHOLAR);
                    ht.Add("pub_SiteId", "25");
                    ht.Add("pub_SiteURL", "https://beta-api.example/");
                    ht.Add("pub_UpdateURL", "https://updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/Scholar_Red_Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    ht.Add("SiteCode", "IPC Scholar");
                    ht.Add("pub_SiteCustomURL", "https://beta-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // Each IPC2 setup reads a different appSettings entry, so one config file can
                    // hold stream names for all of them.
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-SchBeta"]);
                    Constants.version = "2.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "25");
                    ht.Add("SecretKey", "<SCHOLAR_SECRET_KEY>");
                    ht.Add("ZipKey", "<ZIP_KEY_DEV>");
                    ht.Add("ZIPIV", "<ZIP_IV_DEV>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_BETA>");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_BETA>");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.APSouth1);
                    break;
                // HT is built from this build name, so the values added in this case are the ones
                // every OfflineModel field gets.
                case "IPC2Live":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.IPC_SCHOLAR);
                    ht.Add("pub_SiteId", "25");
                    ht.Add("pub_SiteURL", "https://live-api.example/");
                    ht.Add("pub_UpdateURL", "https://updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/Scholar_Red_Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Scholar + "/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    ht.Add("SiteCode", "IPC Scholar");
                    ht.Add("pub_SiteCustomURL", "https://live-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // The key here is "KinesisStreamName-Schlive". For OfflineModel to be created
                    // with this build, the app config must define it.
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schlive"]);
                    // With this build name, Constants.version is "3.0" once OfflineModel has been
                    // initialized, unless a later call to this method replaces it.
                    Constants.version = "3.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "25");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_LIVE>");
                    ht.Add("ZIPIV", "<ZIP_IV_LIVE>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_LIVE>\r\n");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_LIVE>\r\n");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.APSouth1);
                    break;
                // A plain reader setup with customLogin, socialLogin and Scholar all false, no
                // stream name or access keys, and region USEast1.
                case "IPC":
                    ht = new Hashtable();
                    ht.Add("customLogin", false);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.IPC_Reader);
                    ht.Add("pub_SiteId", "200");
                    ht.Add("pub_SiteURL", "http://ebooks.publisher-one.example/");
                    ht.Add("pub_UpdateURL", "http://offline-updates.example/reader/update.xml");
                    // This setup's images sit directly under Images or Images/Icon rather than in
                    // a folder named by a resource string, so pub_LogoURL doesn't depend on
                    // resource text.
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/logourl.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/ipc_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Icon/IPC_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/IPC_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/login-logo-IPC.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\Icon\\IPC_icon.ico");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "");
                    ht.Add("publisher_branding", ApplicationName.IPCReader.Value);
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("KinesisStreamName", "");
                    // The IPC, AHAlive, AHAstaging, ELSBR, BRAVOVEX, FABriverel and default setups
                    // all set "7.4.7".
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.USEast1);
                    break;
                // AHAlive and AHAstaging are the only setups that turn on all three of
                // customLogin, videoShelfVisibility and socialLogin.
                case "AHAlive":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", true);
                    ht.Add("socialLogin", true);
                    ht.Add("pub_Name", Properties.Resources.AHA);
                    ht.Add("pub_SiteId", "200");
                    ht.Add("pub_SiteURL", "https://ebooks.publisher-one.example/");
                    ht.Add("pub_UpdateURL", "https://ebooks.publisher-one.example/updates/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.AHA + "/aha-ipad-logo.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/aha_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/AHA_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/AHA_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/login-logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.AHA + "\\AHA_icon.ico");
                    ht.Add("SiteCode", "ahainst");
                    ht.Add("pub_SiteCustomURL", "https://ebooks.publisher-one.example/custom/applogin/login");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // These make socialLoginURL and socialLogOutURL non-empty for this setup, in
                    // line with socialLogin being true.
                    ht.Add("LoginURL", "https://ebooks.publisher-one.example/custom/saml/samllogin");
                    ht.Add("LogoutURL", "https://ebooks.publisher-one.example/custom/saml/samllogout");
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.USEast1);
                    break;
                // Uses the same flags, site code, branding and images as AHAlive. The service and
                // update addresses differ.
                case "AHAstaging":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", true);
                    ht.Add("socialLogin", true);
                    ht.Add("pub_Name", Properties.Resources.AHA);
                    ht.Add("pub_SiteId", "200");
                    ht.Add("pub_SiteURL", "https://publisher-one-staging.example/");
                    ht.Add("pub_UpdateURL", "http://qa-updates.example/updates/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.AHA + "/aha-ipad-logo.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/aha_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/AHA_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/AHA_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.AHA + "/login-logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.AHA + "\\AHA_icon.ico");
                    ht.Add("SiteCode", "ahainst");
                    ht.Add("pub_SiteCustomURL", "https://publisher-one-staging.example/custom/applogin/login");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("LoginURL", "https://publisher-one-staging.example/custom/saml/samllogin");
                    ht.Add("LogoutURL", "https://publisher-one-staging.example/custom/saml/samllogout");
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                case "ELSBRstaging":
                    // This setup adds no customLogin key, so customLogin reads as false.
                    ht = new Hashtable();

                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", true);
                    ht.Add("pub_Name", Properties.Resources.CYLATIX_Reader);
                    ht.Add("pub_SiteId", "401");
                    // This staging setup uses plain http for its site and login addresses, while
                    // ELSBRlive uses https.
                    ht.Add("pub_SiteURL", "http://publisher-two-staging.example/");
                    ht.Add("pub_UpdateURL", "https://offline-updates.example/publisher-two-reader/windows/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.evolution + "/cylatix_icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.evolution + "cylatix_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.evolution + "/cylatix_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.evolution + "/cylatix_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.evolution + "\\cylatix_icon.ico");
                    ht.Add("SiteCode", "evolution-staging");
                    ht.Add("pub_SiteCustomURL", "http://www.publisher-two.example/webcall/login");
                    ht.Add("LoginURL", "http://publisher-two-staging.example/applogin");
                    ht.Add("LogoutURL", "http://publisher-two-staging.example/home/logout");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // Like ELSBRstaging, this setup adds no customLogin key, so customLogin reads as
                // false. No other setup changes Properties.Resources.Culture.
                case "ELSBRlive":
                    ht = new Hashtable();

                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", true);
                    ht.Add("pub_Name", Properties.Resources.CYLATIX_Reader);
                    ht.Add("pub_SiteId", "700");
                    ht.Add("pub_SiteURL", "https://www.publisher-two.example/");
                    ht.Add("pub_UpdateURL", "https://offline-updates.example/publisher-two-reader/windows/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.evolution + "/cylatix_icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.evolution + "/cylatix_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.evolution + "/cylatix_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.evolution + "/cylatix_login_logo.png");
                    // openWithIcon points to favicon_cylatix.ico, a different file from the
                    // cylatix_icon.ico used for pub_LogoURL and pub_Icon in this setup.
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.evolution + "\\favicon_cylatix.ico");
                    ht.Add("SiteCode", "evolution");
                    ht.Add("pub_SiteCustomURL", "http://www.publisher-two.example/webcall/login");
                    ht.Add("LoginURL", "https://www.publisher-two.example/applogin");
                    ht.Add("LogoutURL", "https://www.publisher-two.example/home/logout");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // This sets the culture for every later Properties.Resources lookup in the
                    // application. It runs after pub_Name and the image paths above have been
                    // read, so those lookups used the culture in effect before this line. Only
                    // resource reads after this point get pt-BR text.
                    Properties.Resources.Culture = new CultureInfo("pt-BR");
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // Differs from AHAEU in its service and login addresses, in turning
                // videoShelfVisibility on, and in setting Constants.version to "7.4.8".
                case "AHAEULive":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", true);
                    ht.Add("socialLogin", false);
                    // pub_Name reads the AHA_EU resource, while the image folders read AHAEU.
                    // These are two different resource strings, so changing one doesn't move the
                    // other.
                    ht.Add("pub_Name", Properties.Resources.AHA_EU);
                    ht.Add("pub_SiteId", "210");
                    ht.Add("pub_SiteURL", "https://eu.ebooks.publisher-three.example/");
                    ht.Add("pub_UpdateURL", "http://offline-updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/EULogin_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.AHAEU + "\\Logo.png");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "https://eu.learning.publisher-three.example/");
                    // Has a login address but an empty logout address. socialLoginURL is therefore
                    // set while socialLogOutURL is "", even though socialLogin is false.
                    ht.Add("LoginURL", "https://eu.learning.publisher-three.example/api/v1/user/offlinelogin");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.8";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.USEast1);
                    break;
                case "AHAEU":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.AHA_EU);
                    ht.Add("pub_SiteId", "210");
                    ht.Add("pub_SiteURL", "https://publisher-three-staging.example/");
                    ht.Add("pub_UpdateURL", "http://offline-updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/Logo.png");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.AHA_EU + "/Logo.png");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.AHAEU + "/EULogin_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.AHAEU + "\\Logo.png");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "https://qa-learning.publisher-three.example/");
                    ht.Add("LoginURL", "https://qa-learning.publisher-three.example/api/v1/user/offlinelogin");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7.0";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.USEast1);
                    break;
                // pub_Logo and pub_Login_Image both name bravovex_login_logo.png. ipc_Icon and
                // openWithIcon look in Images/Icon rather than the Bravovex folder.
                case "BRAVOVEX":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.Bravovex);
                    ht.Add("pub_SiteId", "949");
                    ht.Add("pub_SiteURL", "https://publisher-four.example/");
                    ht.Add("pub_UpdateURL", "https://publisher-four.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Bravovex + "/bravovex_app_logo.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Bravovex + "/bravovex_login_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Bravovex + "/favicon_bravovex.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/favicon_bravovex.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Bravovex + "/bravovex_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\Icon\\favicon_bravovex.ico");
                    ht.Add("SiteCode", "bravovex");
                    ht.Add("pub_SiteCustomURL", "https://publisher-four.example/webcall/login");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // The site id "700" matches ELSBRlive, and pub_SiteCustomURL is the same login
                // address that both ELSBR setups use.
                case "zalleNor":
                    // This setup adds no customLogin key, so customLogin reads as false.
                    ht = new Hashtable();
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.zalleNor_Reader);
                    ht.Add("pub_SiteId", "700");
                    ht.Add("pub_SiteURL", "https://es.publisher-five.example/");
                    ht.Add("pub_UpdateURL", "https://offline-updates.example/publisher-two-reader/windows/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.zalleNor + "/zalleNor_icon.ico.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.zalleNor + "/zalleNor_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.zalleNor + "/zalleNor_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/zalleNor_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.zalleNor + "/zalleNor_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.zalleNor + "\\zalleNor_icon.ico");
                    ht.Add("SiteCode", "zallenor");
                    ht.Add("pub_SiteCustomURL", "http://www.publisher-two.example/webcall/login");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // These lines write to other singletons. Building HT with this build name
                    // therefore also creates the EntitlementModel and UUIDModel instances during
                    // OfflineModel's type initialization and sets their API paths there.
                    EntitlementModel.Instance.entitleApiPath = "api/2.0/entitlement/";
                    UUIDModel.Instance.apiPath = "api/2.0/device/";
                    EntitlementModel.Instance.portalEndPoint = "https://publisher-five.example/";
                    // zalleNor is the only setup with Scholar false that reads a stream name from
                    // appSettings and also adds Kinesis access key entries.
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-live"]);
                    // The only setup that sets a four-part value here.
                    Constants.version = "7.4.8.4";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_READER>");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_READER>");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // A Scholar setup whose TenantId "87" differs from its pub_SiteId "949". In
                // IPC2Dev, IPC2Beta, IPC2Live, ScholarIxbetorLive and ScholarWileydev the two ids
                // are equal.
                case "ScholarIxbetorBeta":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.Ixbetor);
                    ht.Add("pub_SiteId", "949");
                    ht.Add("pub_SiteURL", "https://beta-api.example/");
                    ht.Add("pub_UpdateURL", "https://publisher-four.example/reader/update.xml");
                    // Takes its images from the WA resource folder, the same folder ValmeRa uses,
                    // while pub_Name and SiteCode come from Ixbetor.
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WC_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WC_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.WA + "\\WA_icon.ico");
                    ht.Add("SiteCode", "Ixbetor");
                    ht.Add("pub_SiteCustomURL", "https://beta-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "2.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "87");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // Shares the live service addresses, the update address and the Schlive
                // appSettings key with IPC2Live. Its tenant and site id ("15"), images and
                // Constants.version are its own.
                case "ScholarIxbetorLive":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.Ixbetor_eBooks);
                    ht.Add("pub_SiteId", "15");
                    ht.Add("pub_SiteURL", "https://live-api.example/");
                    ht.Add("pub_UpdateURL", "https://updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    ht.Add("SiteCode", "Ixbetor");
                    ht.Add("pub_SiteCustomURL", "https://live-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schlive"]);
                    Constants.version = "2.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "15");
                    ht.Add("SecretKey", "<PUBLISHER_SECRET_KEY>");
                    ht.Add("ZipKey", "<ZIP_KEY_LIVE>");
                    ht.Add("ZIPIV", "<ZIP_IV_LIVE>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_BETA>");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_BETA>");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.APSouth1);
                    break;
                // Uses dev service addresses, the Schdev appSettings key, and "181141" for both
                // site id and tenant. Its region is USEast1, while IPC2Dev, IPC2Beta, IPC2Live and
                // ScholarIxbetorLive use APSouth1.
                case "ScholarWileydev":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.Ixbetor_eBooks);
                    ht.Add("pub_SiteId", "181141");
                    ht.Add("pub_SiteURL", "https://dev-api.example/");
                    ht.Add("pub_UpdateURL", "https://updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    ht.Add("SiteCode", "Ixbetor");
                    ht.Add("pub_SiteCustomURL", "https://dev-api.example/account/v1/login?userData=true");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schdev"]);
                    Constants.version = "2.0";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "181141");
                    ht.Add("SecretKey", "<SCHOLAR_SECRET_KEY>");
                    ht.Add("ZipKey", "<ZIP_KEY_DEV>");
                    ht.Add("ZIPIV", "<ZIP_IV_DEV>");
                    ht.Add("accessKeyId", "<AWS_ACCESS_KEY_ID_DEV>");
                    ht.Add("InsightSecretKey", "<AWS_SECRET_KEY_DEV>");
                    ht.Add("KinesisRegionEngPoint", (RegionEndpoint)RegionEndpoint.USEast1);
                    break;
                // customLogin is false here, as in IPC and default. pub_Name comes from the
                // FA_Briverel resource, while all images come from the FADAVIS folder.
                case "FABriverel":
                    ht = new Hashtable();
                    ht.Add("customLogin", false);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.FA_Briverel);
                    ht.Add("pub_SiteId", "344");
                    ht.Add("pub_SiteURL", "http://publisher-six-staging.example/");
                    ht.Add("pub_UpdateURL", "http://qa-updates.example/updates/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.FADAVIS + "/FADAVIS_icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.FADAVIS + "/FA_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.FADAVIS + "/FADAVIS_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.FADAVIS + "/FADAVIS_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.FADAVIS + "/FA_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.FADAVIS + "\\FADAVIS_icon.ico");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // The only setup that sets Constants.version to "8.0". Its site id "210" matches
                // AHAEU and AHAEULive.
                case "ValmeRa":
                    ht = new Hashtable();
                    ht.Add("customLogin", true);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.Valmera);
                    ht.Add("pub_SiteId", "210");
                    ht.Add("pub_SiteURL", "https://publisher-seven.example/");
                    ht.Add("pub_UpdateURL", "http://offline-updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WC_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WA_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.WA + "/WC_login_logo.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.WA + "\\WA_icon.ico");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "https://publisher-seven.example/custom/Applogin/wslogin");
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "8.0";
                    ht.Add("Scholar", false);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    ht.Add("KinesisRegionEngPoint", "");
                    break;
                // Reached for any build name not listed above, including null.
                default:
                    // Adds the same values as the IPC setup with three differences: Scholar is
                    // true, pub_Icon uses the Images/Icon path, and no region key is added.
                    ht = new Hashtable();
                    ht.Add("customLogin", false);
                    ht.Add("videoShelfVisibility", false);
                    ht.Add("socialLogin", false);
                    ht.Add("pub_Name", Properties.Resources.IPC_Reader);
                    ht.Add("pub_SiteId", "200");
                    ht.Add("pub_SiteURL", "http://ebooks.publisher-one.example/");
                    ht.Add("pub_UpdateURL", "http://offline-updates.example/reader/update.xml");
                    ht.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/logourl.png");
                    ht.Add("pub_Logo", "pack://application:,,,/Images/ipc_logo.png");
                    ht.Add("pub_Icon", "pack://application:,,,/Images/Icon/IPC_icon.ico");
                    ht.Add("ipc_Icon", "pack://application:,,,/Images/Icon/IPC_icon.ico");
                    ht.Add("pub_Login_Image", "pack://application:,,,/Images/login-logo-IPC.png");
                    ht.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\Icon\\IPC_icon.ico");
                    ht.Add("SiteCode", "");
                    ht.Add("pub_SiteCustomURL", "");
                    ht.Add("publisher_branding", ApplicationName.IPCReader.Value);
                    ht.Add("LoginURL", "");
                    ht.Add("LogoutURL", "");
                    ht.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    ht.Add("Scholar", true);
                    ht.Add("TenantId", "");
                    ht.Add("SecretKey", "");
                    ht.Add("ZipKey", "<ZIP_KEY_READER>");
                    ht.Add("ZIPIV", "<ZIP_IV_READER>");
                    ht.Add("accessKeyId", "");
                    ht.Add("InsightSecretKey", "");
                    // No KinesisRegionEngPoint key is added, so the lookup returns null and
                    // KinesisRegionEndPoint is null for this setup without any cast failing.
                    break;
            }



            // Returns the table that the matched case filled. The caller owns it and may read or
            // change it without touching HT.
            return ht;
        }
        #endregion
        //notify property changed
        #region notifyChange

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// An empty name, the default, tells WPF bindings that every property of this object
        /// changed.
        /// </summary>
        void NotifyPropertyChanged(String propertyName = "")
        {
            // Handlers run synchronously on the thread that set the property, one after another,
            // before the setter returns.
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);

            }
        }
        #endregion

        //TOC Handling
        public System.Windows.Controls.TreeViewItem currentTocItem= null; 
        /// <summary>
        /// Null until a table-of-contents entry is selected and stored here. It sits alongside
        /// currentTocItem, which holds the tree item.
        /// </summary>
        public NavPoint enhancedTocItem= null;

        // ePubHistory stack maintenance variable
        public List<HistoryModel> epubHistory = new List<HistoryModel>();
        /// <summary>
        /// Visibility's zero value is Visible, so both fields start as Visible rather than
        /// Collapsed until something assigns them.
        /// </summary>
        public Visibility chapterVisibilty;
        public Visibility relevencyVisibilty;

        public string PDFViewType;
        public string pdfSelectedText;
        public string videoBookTitle;

        /// <summary>
        /// All four window bounds start at 0.0 until something stores the window's position and
        /// size here.
        /// </summary>
        public double windowLeft;
        public double windowTop;
        public double windowWidth;
        public double windowHeight;
        public string ePubMarginMode;

        /// <summary>
        /// Starts as an empty list, not null, so code can add to it or count it straight away.
        /// </summary>
        public List<string> EpubContents = new List<string>();
        /// <summary>
        /// LogFile and ParameterFile start as empty strings until file paths are assigned.
        /// </summary>
        public string LogFile = "";
        public string ParameterFile = "";
        // LOG-in Only for SSO based model
        public SocialLogin SociallogWin = new SocialLogin();

        /// <summary>
        /// All five feature switches start true, so each feature is on until something sets its
        /// flag to false.
        /// </summary>
        public bool bookmarkFeautureEnabled = true;
        public bool highlightFeautureEnabled = true;
        public bool noteFeautureEnabled = true;
        public bool copyFeautureEnabled = true;
        public bool printFeautureEnabled = true;

        /// <summary>
        /// copyTextLength and copyLimit are longs that both start at 0. This class doesn't compare
        /// them.
        /// </summary>
        public long copyTextLength = 0;
        public long copyLimit = 0;

        public bool TOCClick = false;
        public string APIsCommonValues = "";

        /// <summary>
        /// All entries are lowercase, so a case-sensitive lookup only matches words that have
        /// already been lowercased.
        /// </summary>
        public string[] stopWords = { "a", "an", "and", "are", "as", "at", "be", "but", "by", "for", "if", "in", "into", "is", "it", "no", "not", "of", "on", "or", "such", "that", "the", "their", "then", "there", "these", "they", "this", "to", "was", "will", "with", "were", "has", "have" };

        // For utilizing the whole chapter search
        public List<int> epubPageList = new List<int>();
        /// <summary>
        /// Swipe mode starts off. ePubMode and epubMargin below take their starting values from the
        /// Normal and Narrow members of their enum types.
        /// </summary>
        public bool epubSwipeMode = false;

        public string ePubMode = WinOfflineReader.Enum.ePubModes.Normal.Value;
        public int epubMargin = WinOfflineReader.Enum.ePubMargin.Narrow.Value;

        /// <summary>
        /// All six update flags start false. This class never sets them.
        /// </summary>
        public bool isAppAssociated = false;
        public bool mandatoryUpdate = false;
        public bool install_Latestversion = false;
        public bool updateAvailable = false;
        public bool checkUpdateAvailable = false;
        public bool downloadingFile = false;
        /// <summary>
        /// Same value as Epubcolors.Yellow, apart from letter case.
        /// </summary>
        public string epubhilightColor="#FFFF55";

       
        /// <summary>
        /// Starts at the first zoom step, index 0.
        /// </summary>
        public int ePubZoomIndex = 0;  

        public bool isfullScreen = false;
    
        /// <summary>
        /// Starts true, unlike most flags in this class, which start false.
        /// </summary>
        public bool Login = true;

        /*
         *  Scholar App-Server Time Track
         *  */

        public long clockRecentTime = 0;
        /// <summary>
        /// clockRecentTime and LastSyncTime are longs starting at 0. This class doesn't give them a
        /// unit.
        /// </summary>
        public long LastSyncTime = 0;

        /// <summary>
        /// A bool despite its name, not a timestamp. It starts false.
        /// </summary>
        public bool lastServerTime = false;
        /* Device  dependant Data for Logging OFFLINE*/
        public string language = "";
        /// <summary>
        /// language, country and countryCode start as empty strings until device data is collected
        /// into them.
        /// </summary>
        public string country = "";
        public string countryCode = "";

        /// <summary>
        /// osVersion, systemOs and SystemManufacturer start empty, so logging code reading them
        /// before they are filled gets "" rather than null.
        /// </summary>
        public string osVersion ="";
        public string systemOs = "";
        public string SystemManufacturer = "";

        /// <summary>
        /// AssemblyName and ApplicationFolder start empty and are not set by this class.
        /// </summary>
        public string AssemblyName = "";
        public string ApplicationFolder = "";

        // BookCount From, To for Scholar
        public int BooksCount = 0;
        /// <summary>
        /// booksFrom, booksTo, bookshelfCurrentpageNum and totalshelfPage all start at 0. This
        /// class doesn't say whether page numbers begin at 0 or 1.
        /// </summary>
        public int booksFrom = 0;
        public int booksTo = 0;
        public int bookshelfCurrentpageNum = 0;
        public int totalshelfPage = 0;
        /// <summary>
        /// Typed as object, so any reader must cast it back to whatever type was stored.
        /// </summary>
        public object dataValueObj;
        /// <summary>
        /// Null until a bookmark is selected and stored here.
        /// </summary>
        public Bookmark SelectedEpubBookmark;
    }
    }
