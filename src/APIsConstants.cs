/*
 * Holds the fixed endpoint paths and parameter-name lists for the reading service's requests.
 * Every member is static: strings are compile-time constants and the name lists are static
 * readonly arrays, so no instance is needed.
 */
using System;

public class APIsConstants
{
    //Sync
    public const String APIsKeyword = "YOUR_API_KEYWORD";
    /// <summary>
    /// The trailing slash means a name such as APIsLoginURL can be appended straight after it with
    /// no separator.
    /// </summary>
    public const String APIsWebcall = "webcall/";
    public const String APIsLoginURL = "login";
    /// <summary>
    /// These two custom paths start with a slash, unlike the plain endpoint names above, so joining
    /// code must not add another one.
    /// </summary>
    public const String APIs_WA_CustomLoginURL = "/custom/Applogin/wslogin";
    public const String APIs_WA_CustomBookShelf = "/custom/Applogin/wsbookshelf";
    public const String APIsBookShelf = "mybookshelf";
    public const String APIsDownloadBookURL = "bookdownloadurl";
    public const String APIsLogoutURL = "deregisterdevice";
    public const String APIsUserInfoURL = "getuseraccountinfo";
    public const String APIsOnlineBookmarkSync = "synconlineuserbookmarks";
    public const String APIsOfflineBookmarkSync = "syncofflineuserbookmarks";
    public const String APIsOnlineNoteSync = "synconlineusernotes";
    public const String APIsOfflineNoteSync = "syncofflineusernotes";
    public const String APIsOnlineHighlightSync = "synconlineuserhighlights";
    public const String APIsOfflineHighlightSync = "syncofflineuserhighlights";
    /// <summary>
    /// The EPUB sync and configuration paths are versioned and have no leading slash, unlike
    /// APIsUsernameEncrytedData below.
    /// </summary>
    public const String APIsOnlineEpubBookmarkSync = "api/v2.0/epub/syncOnlineBookmarks";
    public const String APIsOfflineEpubBookmarkSync = "api/v2.0/epub/syncOfflineBookmarks";
    public const String APIsOnlineEpubNoteSync = "api/v2.0/epub/syncOnlineHighlights";
    public const String APIsOfflineEpubNoteSync = "api/v2.0/epub/syncOfflineHighlights";
    public const String APIsOfflineSiteConfiguration = "api/v2.0/epub/getOfflineConfiguration";

    /// <summary>
    /// Uses a leading slash and "2.0" without a "v", so it differs in form from the "api/v2.0/epub"
    /// paths and must be copied as written.
    /// </summary>
    public const String APIsUsernameEncrytedData = "/api/2.0/entitlement/entitlementencryption";

    //Forgot Password
    public const String APIsForgetpasswordpath = "api/v1/user/offlineforgetpassword";

    /// <summary>
    /// Readonly fixes only the array reference: any code can still overwrite an element, and that
    /// change would be seen by every later reader of the list.
    /// </summary>
    public static readonly String[] APIsCommonParaName = { "deviceName", "deviceOS", "deviceOSName", "deviceModel", "applicationVersion", "buildVersion" };
    public static readonly String[] APIsLoginParaName = { "local", "deviceId", "appVer", "version", "uname", "pass" };
    public static readonly String[] APIsLogoutParaName = { "local", "deviceId", "appVer", "version", "uid" };
    public static readonly String[] APIsUserInfoParaNames = { "uid", "deviceId", "local", "appVer" };
    public static readonly String[] APIsSyncBookShelfParaName = { "uid", "deviceId", "local", "appVer", "lastUpdated" };
    public static readonly String[] APIsDownloadBookParaName = { "bid", "uid", "appVer", "local", "deviceId", "version" };
    public static readonly String[] APIsPrintParaName = { "userId", "bookId" };
    public static readonly String[] APIsPDFSyncParaName = { "deviceId", "local", "appVer", "IPCAccountId", "devId", "uid", "lastsynctime" };
    /// <summary>
    /// Nine names, carrying the bookmark payload under "bookmarks" alongside the device, account
    /// and sync-time fields.
    /// </summary>
    public static readonly String[] APIsPDFofflineBookmarkSyncParameters = { "deviceId", "uid", "bookmarks", "appVer", "IPCAccountId", "devId", "lastsynctime", "local", "version" };
    /// <summary>
    /// Only six names here, with no "appVer", "local" or "version", unlike the bookmark and
    /// highlight lists on either side.
    /// </summary>
    public static readonly String[] APIsPDFofflinenoteSyncParameters = { "deviceId", "uid", "IPCAccountId", "devId", "lastsynctime", "notes" };
    public static readonly String[] APIsPDFofflineHighlightSyncParameters = { "deviceId", "uid", "highlights", "appVer", "IPCAccountId", "devId", "lastsynctime", "local", "version" };
    public static readonly String[] APIsEpubofflineBookmarkSyncParameters = { "IPCAccountId", "devId", "deviceId", "lastsynctime", "userId", "bookmarks" };
    public static readonly String[] APIsEpubofflineNoteSyncParameters = { "IPCAccountId", "devId", "deviceId", "lastsynctime", "userId", "highlights" };
    /// <summary>
    /// The only sync list that begins with "apiKey"; it also spells "lastSyncTime" in camel case
    /// where the PDF lists use "lastsynctime".
    /// </summary>
    public static readonly String[] APIsEPUBSyncParaName = { "apiKey", "deviceId", "userId", "appVer", "IPCAccountId", "devId", "local", "lastSyncTime", "version" };
    public static readonly String[] APIsSiteConfigParaName = { "request", "userId" };

    //Instructor Call's
    public static readonly String[] APIsSyncInstBookShelfParaName = { "uid", "deviceId", "local", "appVer", "lastUpdated", "userType" };
    /// <summary>
    /// "userDetails" is one parameter whose fields are named by
    /// APIsPreEntitlementUserDetailsParaName on the next line.
    /// </summary>
    public static readonly String[] APIsPreEntitlementParaName = { "userDetails", "apiKey", "deviceId", "appVer", "local", "version" };
    public static readonly String[] APIsPreEntitlementUserDetailsParaName = { "bookId", "siteCode", "institutionId", "userId", "bookFormat", "coverartURL" };
    /// <summary>
    /// A single-name list, for the one value sent to the entitlement decryption call.
    /// </summary>
    public static readonly String[] APIsUsernameDecryption = { "encryptedData" };

    //AWS call
    public static readonly String[] APIsLoginParaNameBRIVILIO = { "username", "password" };

    //AWS Reset Password
    public static readonly String[] APIsResetpasswordParaNameBRIVILIO = { "email" };

    //Scholar Login Call
    public static readonly String[] APIsLoginParaNameScholar = { "username", "password", "tenantId", "isRemoteLogin" };

}
