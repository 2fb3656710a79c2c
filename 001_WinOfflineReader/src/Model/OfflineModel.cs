/*
 * Holds the reader application's process-wide state in one lazily created OfflineModel reached
 * through Instance. When the type is first used, a static table of publisher settings is built by
 * getPublisherValues for one hard-wired build name. The field initializers then copy URLs, image
 * paths, branding, tenant and credential strings and an Amazon region endpoint out of that table.
 * The other public fields are mutable session, login, shelf, ePub and PDF viewing state that
 * callers read and write directly, and only bookHeader raises PropertyChanged. BookshelfSortQuery
 * turns a shelf sort label into an ORDER BY fragment, and HistoryModel records a reading position.
 */
using Amazon;
using Newtonsoft.Json;
using PieShared.Service.KinesisService;
using PieShared.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using WinOfflineReader.Enum;
using WinOfflineReader.Epub;
using WinOfflineReader.Json;
using WinOfflineReader.ViewModel;

namespace WinOfflineReader.Model
{
    /// <summary>
    /// Fields are public and mostly unguarded, so any caller holding Instance can change shared
    /// state without notification; bind in WPF only to bookHeader if a change must refresh the UI.
    /// </summary>
    public class OfflineModel : INotifyPropertyChanged
    {
        /// <summary>
        /// It is created once with the model and shared by every caller. After Cancel it stays
        /// cancelled, so any token taken from it later is already cancelled unless the field is
        /// replaced with a new source.
        /// </summary>
        public CancellationTokenSource tokenSourceForBookDownLoad = new CancellationTokenSource();
        public string Current_Video_damsId = "";
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read.
        /// </summary>
        private static OfflineModel _instance = null;
        /// <summary>
        /// Static initializers run before the first instance is built, so HT is filled before the
        /// field initializers below read it. The build name passed here selects the entire
        /// configuration set. If getPublisherValues throws, type initialization fails and every
        /// later use of OfflineModel throws TypeInitializationException.
        /// </summary>
        private static Hashtable HT = getPublisherValues("ScholarIxbetorLive");
        /// <summary>
        /// Creates the model on the first read and returns that same object on every later read, so
        /// state written through one reference is seen by all callers.
        /// </summary>
        public static OfflineModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new OfflineModel();
                return _instance;
            }
        }
        /// <summary>
        /// Instance field initializers run in textual order when the constructor runs, and each one
        /// reads HT. A key missing from the table makes the indexer return null, and the ToString
        /// call then throws NullReferenceException and aborts construction of the singleton.
        /// </summary>
        public string publisher_branding = HT["publisher_branding"].ToString();
        public string publisherSiteCode = HT["SiteCode"].ToString();
        /// <summary>
        /// Convert.ToBoolean on a boxed bool returns that bool, and on a missing (null) entry it
        /// returns false rather than throwing.
        /// </summary>
        public bool customLogin = Convert.ToBoolean(HT["customLogin"]);
        public bool videoShelfVisibility = Convert.ToBoolean(HT["videoShelfVisibility"]);
        public bool socialLogin = Convert.ToBoolean(HT["socialLogin"]);
        public string pub_Name = HT["pub_Name"].ToString();
        public string pub_SiteId = HT["pub_SiteId"].ToString();
        public string pub_SiteURL = HT["pub_SiteURL"].ToString();
        public string pub_UpdateURL = HT["pub_UpdateURL"].ToString();
        public string pub_SiteCustomURL = HT["pub_SiteCustomURL"].ToString();
        public string pub_LogoURL = HT["pub_LogoURL"].ToString();
        public string pub_Logo = HT["pub_Logo"].ToString();
        public string pub_Icon = HT["pub_Icon"].ToString();
        public string ipc_Icon = HT["ipc_Icon"].ToString();
        public string pub_Login_Image = HT["pub_Login_Image"].ToString();
        public string openWithIcon = HT["openWithIcon"].ToString();
        /// <summary>
        /// LoginURL and LogoutURL are stored under shorter keys than these field names, and every
        /// case sets both to an empty string.
        /// </summary>
        public string socialLoginURL = HT["LoginURL"].ToString();
        public string socialLogOutURL = HT["LogoutURL"].ToString();
        /// <summary>
        /// In the named cases the stream name comes from app settings. If that key is absent from
        /// the configuration file, AppSettings returns null and this ToString throws while the
        /// singleton is being built.
        /// </summary>
        public string KinesisStreamName = HT["KinesisStreamName"].ToString();
        public string AccessKeyId = HT["accessKeyId"].ToString();
        public string InsightSecretKey = HT["InsightSecretKey"].ToString();
        /// <summary>
        /// The stored value is the Amazon RegionEndpoint object itself, so the value is cast rather
        /// than converted. The default case adds no KinesisRegionEngPoint entry, and casting the
        /// resulting null gives a null field instead of an exception.
        /// </summary>
        public RegionEndpoint KinesisRegionEndPoint = (RegionEndpoint)HT["KinesisRegionEngPoint"];
        /// <summary>
        /// This converts through the string form, so a stored true becomes "True" and parses back
        /// to true; a missing key would throw here, unlike the Convert.ToBoolean(object) calls
        /// above.
        /// </summary>
        public bool Scholar = Convert.ToBoolean(HT["Scholar"].ToString());
        public string TenantId = HT["TenantId"].ToString();
        /// <summary>
        /// Token and RefreshToken are not drawn from the publisher table; they start empty for each
        /// new model.
        /// </summary>
        public string Token = "";
        public string RefreshToken = "";
        public string SecretKey = HT["SecretKey"].ToString();
        public string ZipKey = HT["ZipKey"].ToString();
        public string ZipIv = HT["ZIPIV"].ToString();
        /// <summary>
        /// Builds a new Hashtable of settings for an exact, case-sensitive build name; any other
        /// string, including null, falls to default. Every case adds each string-read key once, and
        /// Add would throw ArgumentException on a second add of the same key. Besides returning the
        /// table, the method sets the static Constants.version, so calling it again with another
        /// name changes that version for the whole process.
        /// </summary>
        public static Hashtable getPublisherValues(string value)
        {
            Hashtable publisherValues = new Hashtable();
            switch (value)
            {
                // The named cases differ in site and tenant id, API and update hosts, image folder
                // resource, stream-name setting key, version string and region. Their other values
                // are the same.
                case "ScholarIxbetorBeta":
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", true);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.Ixbetor_eBooks);
                    publisherValues.Add("pub_SiteId", "87");
                    publisherValues.Add("pub_SiteURL", "https://apibeta.readerapi.example/");
                    publisherValues.Add("pub_UpdateURL", "https://updates-beta.example/scholar/sng/2.0/Updater.xml");
                    // pub_LogoURL is a file-system path under the application base directory.
                    // pub_Logo, pub_Icon, ipc_Icon and pub_Login_Image are WPF pack URIs resolved
                    // against the application's own files.
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    // openWithIcon is joined with backslashes onto the directory of the executing
                    // assembly, so it is an absolute Windows path rather than a URI.
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    publisherValues.Add("SiteCode", "Ixbetor");
                    publisherValues.Add("pub_SiteCustomURL", "https://apibeta.readerapi.example/account/v1/login?userData=true");
                    publisherValues.Add("LoginURL", ""); ;
                    publisherValues.Add("LogoutURL", ""); ;
                    publisherValues.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    publisherValues.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schbeta"]);
                    // This is a side effect on shared static state, made while the table is being
                    // built, so whichever case runs last sets the version everyone sees.
                    Constants.version = "2.0";
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "87");
                    publisherValues.Add("SecretKey", "YOUR_SECRET_KEY");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
                    publisherValues.Add("InsightSecretKey", "YOUR_AWS_SECRET_ACCESS_KEY");
                    publisherValues.Add("KinesisRegionEngPoint", RegionEndpoint.APSouth1);
                    break;
                // This dev case uses site and tenant 181141, the dev API host and USEast1. Every
                // other named case uses APSouth1.
                case "ScholarWileydev":
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", true);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.Ixbetor_eBooks);
                    publisherValues.Add("pub_SiteId", "181141");
                    publisherValues.Add("pub_SiteURL", "https://apidev.readerapi.example/");
                    publisherValues.Add("pub_UpdateURL", "https://readerportal.example/ipcreader/update.xml");
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    publisherValues.Add("SiteCode", "Ixbetor");
                    publisherValues.Add("pub_SiteCustomURL", "https://apidev.readerapi.example/account/v1/login?userData=true");
                    publisherValues.Add("LoginURL", "");
                    publisherValues.Add("LogoutURL", "");
                    publisherValues.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    publisherValues.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schdev"]);
                    Constants.version = "2.0";
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "181141");
                    publisherValues.Add("SecretKey", "YOUR_SECRET_KEY");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
                    publisherValues.Add("InsightSecretKey", "YOUR_AWS_SECRET_ACCESS_KEY");
                    publisherValues.Add("KinesisRegionEngPoint", RegionEndpoint.USEast1);
                    break;
                // This is the case the static HT initializer selects, so its values are what every
                // OfflineModel field starts with.
                case "ScholarIxbetorLive":
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", true);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.Ixbetor_eBooks);
                    publisherValues.Add("pub_SiteId", "15");
                    publisherValues.Add("pub_SiteURL", "https://api-apsouth.readerapi.example/");
                    publisherValues.Add("pub_UpdateURL", "http://updates-live.example/app/sng/2.0/Updater.xml");
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor + "/Login_Logo.png");
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor + "\\icon.ico");
                    publisherValues.Add("SiteCode", "Ixbetor");
                    publisherValues.Add("pub_SiteCustomURL", "https://api-apsouth.readerapi.example/account/v1/login?userData=true");
                    publisherValues.Add("LoginURL", "");
                    publisherValues.Add("LogoutURL", "");
                    publisherValues.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    publisherValues.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schlive"]);
                    Constants.version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "15");
                    publisherValues.Add("SecretKey", "YOUR_SECRET_KEY");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
                    publisherValues.Add("InsightSecretKey", "YOUR_AWS_SECRET_ACCESS_KEY");
                    publisherValues.Add("KinesisRegionEngPoint", RegionEndpoint.APSouth1);
                    break;
                // The India cases switch to the Ixbetor_India image folder and name resources, and
                // their login image is LoginLogo.jpg instead of Login_Logo.png.
                case "IxbetorIndiaBeta":
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", true);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.Ixbetor_India_ebooks);
                    publisherValues.Add("pub_SiteId", "107");
                    publisherValues.Add("pub_SiteURL", "https://apibeta.readerapi.example/");
                    publisherValues.Add("pub_UpdateURL", "https://staging.readerportal.example/ipcreader/update.xml");
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/Logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/LoginLogo.jpg");
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor_India + "\\icon.ico");
                    publisherValues.Add("SiteCode", "Ixbetor");
                    publisherValues.Add("pub_SiteCustomURL", "https://apibeta.readerapi.example/account/v1/login?userData=true");
                    publisherValues.Add("LoginURL", "");
                    publisherValues.Add("LogoutURL", "");
                    publisherValues.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    // Both India builds read the same stream setting as the Ixbetor beta build, so
                    // all three send analytics to one configured stream.
                    publisherValues.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schbeta"]);
                    Constants.version = "2.0";
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "107");
                    publisherValues.Add("SecretKey", "YOUR_SECRET_KEY");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
                    publisherValues.Add("InsightSecretKey", "YOUR_AWS_SECRET_ACCESS_KEY");
                    publisherValues.Add("KinesisRegionEngPoint", RegionEndpoint.APSouth1);
                    break;
                case "IxbetorIndiaLive":
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", true);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.Ixbetor_India_ebooks);
                    publisherValues.Add("pub_SiteId", "35");
                    publisherValues.Add("pub_SiteURL", "https://api-apsouth.readerapi.example/");
                    publisherValues.Add("pub_UpdateURL", "https://api-apsouth.readerapi.example");
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/Logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/" + Properties.Resources.Ixbetor_India + "/LoginLogo.jpg");
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\" + Properties.Resources.Ixbetor_India + "\\icon.ico");
                    publisherValues.Add("SiteCode", "Ixbetor");
                    publisherValues.Add("pub_SiteCustomURL", "https://api-apsouth.readerapi.example/account/v1/login?userData=true");
                    publisherValues.Add("LoginURL", "");
                    publisherValues.Add("LogoutURL", "");
                    publisherValues.Add("publisher_branding", ApplicationName.PublisherReader.Value);
                    publisherValues.Add("KinesisStreamName", ConfigurationManager.AppSettings["KinesisStreamName-Schbeta"]);
                    Constants.version = "2.0";
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "35");
                    publisherValues.Add("SecretKey", "YOUR_SECRET_KEY");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "YOUR_AWS_ACCESS_KEY_ID");
                    publisherValues.Add("InsightSecretKey", "YOUR_AWS_SECRET_ACCESS_KEY");
                    publisherValues.Add("KinesisRegionEngPoint", RegionEndpoint.APSouth1);
                    break;
                // Unlisted names get the generic reader settings: customLogin false, empty
                // SiteCode, TenantId, SecretKey and stream name, version 7.4.7, and no region
                // entry.
                default:
                    publisherValues = new Hashtable();
                    publisherValues.Add("customLogin", false);
                    publisherValues.Add("videoShelfVisibility", false);
                    publisherValues.Add("socialLogin", false);
                    publisherValues.Add("pub_Name", Properties.Resources.IPC_Reader);
                    publisherValues.Add("pub_SiteId", "200");
                    publisherValues.Add("pub_SiteURL", "http://ebooks.publisher.example/");
                    publisherValues.Add("pub_UpdateURL", "http://ioffline.readerportal.example/ipcreader/update.xml");
                    publisherValues.Add("pub_LogoURL", AppDomain.CurrentDomain.BaseDirectory + "/Images/logourl.png");
                    publisherValues.Add("pub_Logo", "pack://application:,,,/Images/ipc_logo.png");
                    publisherValues.Add("pub_Icon", "pack://application:,,,/Images/Icon/IPC_icon.ico");
                    publisherValues.Add("ipc_Icon", "pack://application:,,,/Images/Icon/IPC_icon.ico");
                    publisherValues.Add("pub_Login_Image", "pack://application:,,,/Images/login-logo-IPC.png");
                    publisherValues.Add("openWithIcon", Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Images\\Icon\\IPC_icon.ico");
                    publisherValues.Add("SiteCode", "");
                    publisherValues.Add("pub_SiteCustomURL", "");
                    publisherValues.Add("publisher_branding", ApplicationName.IPCReader.Value);
                    publisherValues.Add("LoginURL", "");
                    publisherValues.Add("LogoutURL", "");
                    publisherValues.Add("KinesisStreamName", "");
                    Constants.version = "7.4.7";
                    // Scholar is true here as in every named case, so no input to this method
                    // yields false for it.
                    publisherValues.Add("Scholar", true);
                    publisherValues.Add("TenantId", "");
                    publisherValues.Add("SecretKey", "");
                    publisherValues.Add("ZipKey", "YOUR_ZIP_KEY");
                    publisherValues.Add("ZIPIV", "YOUR_ZIP_IV");
                    publisherValues.Add("accessKeyId", "");
                    publisherValues.Add("InsightSecretKey", "");
                    break;
            }      
            return publisherValues;
        }
        /// <summary>
        /// The login-mode flags start with only Login set; nothing in this class keeps the
        /// user-type flags mutually exclusive.
        /// </summary>
        public bool Login = true;
        public bool Elibrary = false;
        public bool Enterprise = false;
        public bool IsClassRoom = false;
        public bool IsInstCommonUser = false;
        public bool IsInstSubUser = false;
        public bool IsNormalUser = false;
       
        public long pagenumber = 1;
        public string ChapterName = "";
        public string SessionId = "";
        /// <summary>
        /// The default label has to match a case in BookshelfSortQuery. "Most Read" orders by read
        /// count, then by download date.
        /// </summary>
        private string _sortKey = "Most Read";
        public bool IsSubLogin = false;
        public int defaultColorCode = 4;
        /// <summary>
        /// This is a plain pass-through property and raises no PropertyChanged, unlike bookHeader.
        /// </summary>
        public string sortKey
        {
            get { return this._sortKey; }
            set { this._sortKey = value; }
        }
        public bool BookViewIconClicked = false;
        public Scholar_Token_Parser ParsedToken;
        public View.BSBookListItemView curr_itemList;
        public bool downloadButtonsClicked = false;
        public bool listItemClicked = false;

        public List<int> History = new List<int>();
        /// <summary>
        /// Starts empty for each model; entries are HistoryModel positions.
        /// </summary>
        public List<HistoryModel> epubHistory = new List<HistoryModel>();

        /// <summary>
        /// Highlight choices as CSS-style hex colour strings. Underline is a style keyword rather
        /// than a colour, and NoColor is the empty string.
        /// </summary>
        public struct Epubcolors
        {
            public const string Red = "#ff0000";
            public const string Green = "#91ec88";
            public const string Blue = "#78b4f3";
            public const string Violet = "#dfbdf9";
            public const string Yellow = "#ffff55";
            public const string Underline = "underline";
            public const string NoColor ="";
        }

        public int curlistIndex=0;
        public string curVidID = "";
        public string user_id = string.Empty;
        public bool searchCleared;
        public bool pdfBacktoshelfClicked = false;
        public bool backtoshelfClicked = false;
        public bool sliderNavigation = false;

        public double Epubbrightnesslevel = BrightnessLevel.DefaultBrigthtness.Value;
        public string ePubfont = ePubFont.DefaultBrigthtness.Value;

        public string BookView;
        public string currentPage;
        public string currentSearch;
        public int currentSearchIndex;
        public string ContextMenuEvent;

        public int gotoPage;
        public int gotoChapter;
        public int ContextMenuPageNo;
        public int curEPubChapter;
        public int EPubPageOffset;
        public int EPubPageWidth;
        public int EPubPageScrollWidth;
        public double startOffset;
        public double endOffset;
        public string SearchContent;
        private string _bookHeader = "";
        public bool privacyEnabled = false;
        public bool categorizedSearch = false;
        public bool BSCategory = false;
        public double brightnesslevel;
        public bool colorTheme = false;
        public bool isSliderLoded = false;
        public bool databaseLock = false;
        public bool syncClicked = false;
        public bool vdpCancelAllClicked = false;
        public bool isPopIn = false;

        public string currentSiteID;
        public string currentUserID;
        public string currentInstitutionId;
        public string currentCategory;
        public int currentShelfID;
        public int currentShelfIndex;

        public List<string> EpubContents = new List<string>();

        /// <summary>
        /// The only property here that raises PropertyChanged. It does so on every assignment, even
        /// when the new value equals the old one, so bindings to bookHeader always refresh.
        /// </summary>
        public string bookHeader
        { get { return this._bookHeader; }
            set { this._bookHeader = value;
                NotifyPropertyChanged("bookHeader");
            }
        }
        
        public string LogFile="";
        public string ParameterFile = "";
        /// <summary>
        /// Created as part of building the singleton, so one SocialLogin object exists from the
        /// start and is shared by every user of Instance.
        /// </summary>
        public View.SocialLogin SociallogWin = new View.SocialLogin();

        private string _ShelvesEvent;

        public string ShelvesEvent
        {
            get { return _ShelvesEvent; }
            set { _ShelvesEvent = value; }
        }

        #region BookCount           


        public bool isAppAssociated = false;
        /// <summary>
        /// Defaults to the same colour as Epubcolors.Yellow but in upper case, so an ordinal
        /// comparison with that constant does not match.
        /// </summary>
        public string epubhilightColor = "#FFFF55";
        public double scrollPosition = 0;
        public string ePubMode = ePubModes.Normal.Value;
        public bool epubSwipeMode = false;
        public int epubMargin = ePubMargin.Narrow.Value;
        public bool mandatoryUpdate = false;
        public bool install_Latestversion = false;
        public bool updateAvailable = false;
        public bool checkUpdateAvailable = false;
        public bool downloadingFile = false;
        public string language = "";
        public string country = "";
        public string countryCode = "";
        public string osVersion = "";
        public string systemOs = "";
        public string SystemManufacturer = "";
        public string AssemblyName = "";
        public string ApplicationFolder = "";

        #endregion


        /// <summary>
        /// All feature switches start enabled, and copyTextLength and copyLimit below start at
        /// zero.
        /// </summary>
        public bool bookmarkFeautureEnabled = true, highlightFeautureEnabled = true, noteFeautureEnabled = true;
        public bool copyFeautureEnabled = true, printFeautureEnabled= true;
        public long copyTextLength = 0, copyLimit = 0;
        public bool TOCClick = false;
        public int ePubZoomIndex = 0;
        public bool isfullScreen = false;
        public bool lastServerTime = false;

        public int BooksCount = 0;
        public int booksFrom = 0;
        public int booksTo = 0;

        /// <summary>
        /// default(Visibility) is Visible, so both fields are Visible until something assigns them.
        /// </summary>
        public Visibility chapterVisibilty, relevencyVisibilty;
        public string PDFViewType;
        public string pdfSelectedText;
        public string videoBookTitle;
        /// <summary>
        /// No initializer is given, so window position and size all start at 0.
        /// </summary>
        public double windowLeft, windowTop, windowWidth, windowHeight;
        public string ePubMarginMode = "";
        public System.Windows.Controls.TreeViewItem currentTocItem;
        public NavPoint enhancedTocItem;
        
        public object dataValueObj;
        public Bookmark SelectedEpubBookmark;

        public string APIsCommonValues = "";

        /// <summary>
        /// A public array of common English words; since it is an array, any holder of the model
        /// can change its entries in place.
        /// </summary>
        public string[] stopWords = { "a", "an", "and", "are", "as", "at", "be", "but", "by", "for", "if",
    "in", "into", "is", "it", "no", "not", "of", "on", "or", "such",
    "that", "the", "their", "then", "there", "these", "they", "this",
    "to", "was", "will", "with", "were", "has", "have" };

        public List<int> epubPageList = new List<int>();

        public int bookshelfCurrentpageNum =0;
        public int totalshelfPage = 0;
        public long clockRecentTime;
        public long LastSyncTime;
        public string LoginTokenKey;
        /// <summary>
        /// Raised only through NotifyPropertyChanged, which only the bookHeader setter calls.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when no argument is given. Inside a
        /// property setter that is the property name, so the explicit "bookHeader" argument gives
        /// the same result.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The event field is null while no handler is attached, so this check avoids a
            // NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Maps a sort label to an ORDER BY fragment over the table aliases b and sub, so the
        /// result only works in a query that defines both. Labels must match exactly, and anything
        /// else, including null, gives "b.title". Some fragments start with a space and some do
        /// not, so the surrounding SQL text has to provide its own spacing.
        /// </summary>
        public string BookshelfSortQuery(string type)
        {
            string query = "";
            switch (type)
            {
                case "Title (A-Z)":
                    query = " b.title";
                    break;
                // "Title (Z-A)" gives " b.title desc", and "Title (A-Z)" relies on the default
                // ascending order.
                case "Title (Z-A)":
                    query = " b.title desc";
                    break;
                case "Expiry Date":
                    query = "sub.subscription_end_date";
                    break;
                case "Book Format":
                    query = "sub.fileformat";
                    break;
                // Ties on read_count fall to the newest download: two books each read 3 times are
                // ordered by download_date descending.
                case "Most Read":
                    query = " sub.read_count DESC ,sub.download_date DESC ";
                    break;
                case "Last Read":
                    query = "sub.lastread_date DESC, sub.download_date DESC";
                    break;
                case "Time of Download":
                    query = " sub.download_date DESC";
                    break;
                // Same ordering as "Title (A-Z)" but without the leading space.
                default:
                    query = "b.title";
                    break;
            }
            return query;
        }
    }

    /// <summary>
    /// One reading position: chapter, page and pagePer as plain integers, with no range checks
    /// here.
    /// </summary>
    public class HistoryModel
    {
        public int chapterNo { get; set; }
        public int pageNo { get; set; }
        public int pagePer { get; set; }
    }

}
