namespace WinOfflineReader.Json
{
    /// <summary>
    /// The answer of account/v1/institutions/{id}. Status is "200" on success.
    /// </summary>
    public class Scholar_Institution_Data
    {
        public string Status { get; set; }
        public InstitutionData data { get; set; }

        public class InstitutionData
        {
            public Institution institution { get; set; }
        }

        public class Institution
        {
            public string ID { get; set; }
            /// <summary>
            /// Numeric text: it becomes the current site id.
            /// </summary>
            public string TenantId { get; set; }
            public string Name { get; set; }
        }
    }
}
