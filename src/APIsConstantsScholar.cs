/*
 * Supplies path fragments for the catalog, account and reader services, builds paged highlight and
 * bookmark queries, and converts text to and from Base64 over UTF-8. Several constants are halves
 * of one URL: APIs_Scholar_BookShelf ends at "page-number=" and its _p2 partner starts with "&",
 * so the page number goes between them. Likewise a product id goes between the two Bookdownload
 * parts, and an institution id follows GetInstitutionData before GetDataInstParam.
 */
using Ionic.Zlib;
using System;
using System.Text;

public class APIsConstantsScholar
    {
    //Sync
    public const String APIs_Scholar_BookShelf = "/catalog/v1/advancedSearch?page-number=";
    /// <summary>
    /// Fixes 100 items per page, returns subscribed or library titles that are active, and sorts by
    /// creation time ascending.
    /// </summary>
    public const String APIs_Scholar_BookShelf_p2 = "&page-size=100&q=(isSubscribed==true or isUserLibrary==true)&(isActive==true)&entireCatalog=true&order-by=createdTime,asc";
    public const String APIs_Scholar_Bookdownload_part1 =  "/catalog/v1/products/";
    public const string APIs_Scholar_Bookdownload_part2 = "/subscriptionContentUrl?type=offline";
    public const String APIs_Scholar_Token = "/account/v1/token";
    public const String APIs_Scholar_GetLaunch_Token = "/account/v1/launchToken/";
    public const String APIs_Scholar_RefreashToken = "/account/v1/tokenRefresh?userData=false";
    public const String APIs_Scholar_RemovedBook = "/catalog/v1/subscriptions:removed";
    public const String APIs_Scholar_AddedBook = "/catalog/v1/subscriptions:added";
    public const String APIs_Scholar_GetInstitutionData = "/account/v1/institutions/";
    public const String APIs_Scholar_GetDataInstParam = "?settingsData=true&contactData=true&userData=true";
    public const String APIs_Scholar_DomainTockenAPI = "/account/v1/domainToken?domainName=https://tenant.example&clearCache=true";
    /// <summary>
    /// Fetches page 1 with 12 items and ends at "timeStamp=", so the caller appends the timestamp
    /// value.
    /// </summary>
    public const String APIs_Scholar_Subscription_Fetch_BookShelf = "/catalog/v1/subscriptions:fetch?page-number=1&page-size=12&timeStamp=";


    /// <summary>
    /// Get Highlights 
    /// Remaining page-size as discussed with backend
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="pageNumber"></param>
    /// <returns></returns>
    public string GetHighlightsBaseURL(string userId, int pageNumber)
    {
        // pageNumber 2 and userId "u1" give
        // "reader/v2/highlights?page-number=2&page-size=500&userId=u1"; userId is appended without
        // escaping, so it must already be URL-safe.
        string getHighlightsApi = "reader/v2/highlights?page-number=" + pageNumber + "&page-size=500&userId=" + userId;
        return getHighlightsApi;
    }
    //Get Highlights End Here

    /// <summary>
    /// Get Bookmarks Start Here
    /// </summary>
    /// <param name="uid"></param>
    /// <param name="pageNumber"></param>
    /// <returns></returns>
    public string BookmarkFetchBaseURL(string uid, int pageNumber)
    {
        // Same paging scheme as the highlights URL, but on the v1 bookmarks path.
        string bookmarkFetchApi = "reader/v1/bookmarks?page-number=" + pageNumber + "&page-size=500&userId=" + uid;
        return bookmarkFetchApi;
    }
    //Get Bookmarks End Here

    public const String TenantIdKey = "tenantId";
    public const String TokenHeaderKey = "X-Jwt-Token";

    /// <summary>
    /// Two names, for the expired token and the refresh token sent together.
    /// </summary>
    public static readonly String[] APIsRefreshTokenParaName = { "expiredToken", "refreshToken" };
     
    /// <summary>
    /// Posting highlights uses the v2 path while deleting uses v1, so the two constants are not
    /// interchangeable.
    /// </summary>
    public const String PostAnnotationData = "reader/v2/highlights";
    public const String DeleteAnnotationData = "reader/v1/highlights";
    public const String PostBookmarkApi = "reader/v1/bookmarks";
  

    public string Base64ToUtf8(string data)
    {
        // Throws FormatException when the input is not valid Base64, and ArgumentNullException
        // when it is null.
        byte[] arrBytes = System.Convert.FromBase64String(data);
        System.Text.Encoding CharSet = Encoding.UTF8;
        string html = CharSet.GetString(arrBytes);
        return html;
    }

    public string Utf8ToBase64(string decodedData)
    {
        // "hi" encodes to "aGk="; Base64ToUtf8 reverses it.
        byte[] arrBytes = Encoding.UTF8.GetBytes(decodedData);
        return Convert.ToBase64String(arrBytes);
    }
}
