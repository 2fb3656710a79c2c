/*
 * Holds one site account as plain settable properties; nothing here checks, derives or links
 * values, so each one holds exactly what was assigned.
 */
namespace WinOfflineReader.Model
{
    /// <summary>
    /// One signed-in site account, as DBQueryManager.accQueryUserTable reads it from
    /// ioffline_sites_master and ioffline_user.
    /// </summary>
    public class AccountModel
    {
        /// <summary>
        /// site_id is a long here while user_id is an int; Bookmark keeps site_id as an int and
        /// AddShlefModel keeps its site id as text, so code moving ids between them must convert.
        /// </summary>
        public long site_id { get; set; }
        public int user_id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string usertype { get; set; }
        public int encryption_id { get; set; }
        public string publishername { get; set; }
        public string publisher_id { get; set; }
        public string site_title { get; set; }
        public string site_description { get; set; }
        public string site_url { get; set; }
        public string site_logo { get; set; }
        public string site_status { get; set; }
        public string last_auth_date { get; set; }
        public string last_sync_date { get; set; }
        public string auth_status { get; set; }
        public string auth_message { get; set; }
        public string sync_status { get; set; }
        public string sync_message { get; set; }
        public string InstitutionName { get; set; }
        /// <summary>
        /// num_books and subscript are set separately, so nothing here keeps the shown count in
        /// step with this one.
        /// </summary>
        public int num_books { get; set; }
        /// <summary>
        /// The book count shown after the publisher name, e.g. "(12)".
        /// </summary>
        public string subscript { get; set; }
    }
}
