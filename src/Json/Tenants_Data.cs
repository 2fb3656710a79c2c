namespace WinOfflineReader.Json
{
    /// <summary>
    /// One tenant (publisher site) of the user, as ScholarLoginCommand lists them.
    /// </summary>
    public class Tenants_Data
    {
        /// <summary>
        /// Numeric text: it is the site id.
        /// </summary>
        public string TenantId { get; set; }
        public string Tenantname { get; set; }
        public string Logo { get; set; }
        public string UserVerified { get; set; }
    }
}
