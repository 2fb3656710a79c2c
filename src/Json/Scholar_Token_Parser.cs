namespace WinOfflineReader.Json
{
    /// <summary>
    /// The claims of the access token's payload, as UserTokenParser.ParseUserInfoFromToken
    /// returns them.
    /// </summary>
    public class Scholar_Token_Parser
    {
        public string USERID { get; set; }
        public string InstitutionId { get; set; }
        public string SUB { get; set; }
        public string UserName { get; set; }
        public string FirstName { get; set; }
        /// <summary>
        /// Null for a user who signed in with a user name and password.
        /// </summary>
        public string AuthType { get; set; }
        /// <summary>
        /// The tenant id the token was issued for; compared with Tenants_Data.TenantId.
        /// </summary>
        public string Tenant_ISS { get; set; }
        /// <summary>
        /// The institution's business model; read by AccountType.ScholarBussinessmodel and
        /// AccountType.IsClassroomModel.
        /// </summary>
        public string BusinessModel { get; set; }
    }
}
