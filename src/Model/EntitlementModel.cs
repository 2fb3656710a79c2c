namespace WinOfflineReader.Model
{
    /// <summary>
    /// The entitlement of the book being opened or signed in for, as the pre-entitlement file and
    /// the sign-in replies give it, plus the entitlement service paths. OfflineModel sets some of
    /// them while it initialises, so this class must not use OfflineModel when it is created.
    /// </summary>
    public class EntitlementModel
    {
        private static EntitlementModel _instance = null;

        public static EntitlementModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EntitlementModel();
                }
                return _instance;
            }
        }

        public string entitleApiPath;
        public string entitlementEndPoint;
        public string portalEndPoint;
        public string preEntitlePath;
        public string nonce;
        public string itemType;
        public bool ancillary;
        public long BookID;
        public string BookName;
        public string BookDescription;
        public string BookIdentifier;
        public string BookFormat;
        public string coverArtURL;
        public string SiteID;
        public long LmSiteID;
        public string UserID;
        public string userName;
        public string InstitutionID;
        public string InstitutionName;
        public string InstitutionInfo;
        /// <summary>
        /// Epoch seconds.
        /// </summary>
        public long subscriptionEndDate;
        public bool copyStatus;
        public long copyLength;
        public bool printStatus;
        public string printType;
        public string printValue;
        public string insightsSiteId;
        public string insightsTenantId;
    }
}
