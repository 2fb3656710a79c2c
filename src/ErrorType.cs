/*
 * Holds the server's error codes as named strings whose values spell out their own names, so a
 * reply matches a field only when the whole text is equal. The fields are static readonly, not
 * const, so a switch cannot use them as case labels.
 */
namespace WinOfflineReader
{
    /// <summary>
    /// Error codes the server returns, as AbstractCommand.notifyError compares them with the
    /// message it is given. The members are plain strings. AbstractCommand names this class
    /// without a using for WinOfflineReader.Enum, so it lives in the root namespace.
    /// </summary>
    public static class ErrorType
    {
        public static readonly string WEBCALL_FILE_NOTFOUND = "WEBCALL_FILE_NOTFOUND";
        public static readonly string PRODUCT_NOT_SUBSCRIBED = "PRODUCT_NOT_SUBSCRIBED";
        public static readonly string INVALID_USER_CREDENTIALS = "INVALID_USER_CREDENTIALS";
        /// <summary>
        /// The numbered suffixes make distinct values: a message of INVALID_USER_CREDENTIALS1 does
        /// not equal INVALID_USER_CREDENTIALS, so each variant needs its own field.
        /// </summary>
        public static readonly string INVALID_USER_CREDENTIALS1 = "INVALID_USER_CREDENTIALS1";
        public static readonly string INVALID_USER_CREDENTIALS2 = "INVALID_USER_CREDENTIALS2";
        public static readonly string DEVICE_LIMIT_EXCEEDED = "DEVICE_LIMIT_EXCEEDED";
        public static readonly string DEVICE_LIMIT_EXCEEDED1 = "DEVICE_LIMIT_EXCEEDED1";
        public static readonly string EXPIRED = "EXPIRED";
        public static readonly string USER_ACCOUNT_HAS_EXPIRED = "USER_ACCOUNT_HAS_EXPIRED";
        public static readonly string UNABLE_TO_LOGIN = "UNABLE_TO_LOGIN";
        public static readonly string SYNC_BOOK_INFO_USER_SEL = "SYNC_BOOK_INFO_USER_SEL";
        public static readonly string RETURN_LIB_SERVICE_ERROR = "RETURN_LIB_SERVICE_ERROR";
        public static readonly string DOWNLOAD_CHECKOUT_SERVICE_ERROR = "DOWNLOAD_CHECKOUT_SERVICE_ERROR";
        public static readonly string DIFFERENT_USER_ACCESSING_BOOK = "DIFFERENT_USER_ACCESSING_BOOK";
        public static readonly string BOOK_CONCURRENCY_EXCEEDED = "BOOK_CONCURRENCY_EXCEEDED";
        public static readonly string BOOK_ALREADY_DOWNLOADED = "BOOK_ALREADY_DOWNLOADED";
        /// <summary>
        /// Codes of this family are stored exactly as the server sends them, underscore included;
        /// ES_1001 equals only ES_1001, not ES-1001 or 1001.
        /// </summary>
        public static readonly string ES_1001 = "ES_1001";
        public static readonly string ES_1002 = "ES_1002";
        public static readonly string ES_1003 = "ES_1003";
        public static readonly string ES_1004 = "ES_1004";
        public static readonly string ES_1005 = "ES_1005";
        public static readonly string ES_1006 = "ES_1006";
        public static readonly string ES_1008 = "ES_1008";
        public static readonly string ES_2002 = "ES_2002";
        public static readonly string ES_2003 = "ES_2003";
        public static readonly string ES_2004 = "ES_2004";
        public static readonly string ES_2008 = "ES_2008";
        /// <summary>
        /// One combined value, so it matches only a message that is literally ES_2009_AND_ES_2010,
        /// never ES_2009 or ES_2010 alone.
        /// </summary>
        public static readonly string ES_2009_AND_ES_2010 = "ES_2009_AND_ES_2010";
        public static readonly string ES_2011 = "ES_2011";
        public static readonly string ES_2012 = "ES_2012";
        /// <summary>
        /// Likewise a single combined value; IPP_1001 on its own matches no field here.
        /// </summary>
        public static readonly string ES_2013_AND_IPP_1001 = "ES_2013_AND_IPP_1001";
        public static readonly string IPP_1006 = "IPP_1006";
        public static readonly string IPP_9999 = "IPP_9999";
        /// <summary>
        /// ERR_4001 has four digits after the underscore and ERR_40301 five, so comparing whole
        /// strings never confuses them.
        /// </summary>
        public static readonly string ERR_40301 = "ERR_40301";
        public static readonly string ERR_40302 = "ERR_40302";
        public static readonly string ERR_40303 = "ERR_40303";
        public static readonly string ERR_4001 = "ERR_4001";
        public static readonly string ERR_4002 = "ERR_4002";
        public static readonly string ERR_4003 = "ERR_4003";
        public static readonly string ERR_4004 = "ERR_4004";
        public static readonly string ERR_4005 = "ERR_4005";
        public static readonly string ERR_4006 = "ERR_4006";
        public static readonly string ERR_4007 = "ERR_4007";
    }
}
