/*
 * Describes one annotation record as exchanged in JSON, mapping wire key names to properties, plus
 * a computed creation date for display.
 */
using System;
using System.Runtime.Serialization;

namespace WinOfflineReader.Json
{
    [DataContract]
    public class JSONAnnotationResponse
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "userId")]
        public int UserId { get; set; }

        [DataMember(Name = "productId")]
        public int ProductId { get; set; }

        [DataMember(Name = "format")]
        public string Format { get; set; }

        [DataMember(Name = "version")]
        public string Version { get; set; }

        [DataMember(Name = "productName")]
        public string productName { get; set; }

        [DataMember(Name = "pageNumber")]
        public int PageNumber { get; set; }

        [DataMember(Name = "pageName")]
        public string PageName { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "data")]
        public HighlightData HighlightData { get; set; }
        [DataMember(Name = "createdTime")]
        public string CreatedTime { get; set; }
        /// <summary>
        /// The JSON key updatedTime maps to ModifiedTime, so the wire name and property name
        /// differ.
        /// </summary>
        [DataMember(Name = "updatedTime")]
        public string ModifiedTime { get; set; }
        /// <summary>
        /// Not a DataMember, so the data-contract serializer skips it. It returns null only for a
        /// null or empty CreatedTime. If the text fails to parse, dateValue is left at
        /// DateTime.MinValue and that value is returned instead of null. Parsing follows the
        /// current culture.
        /// </summary>
        public DateTime? DisplayCreatedDate
        {
            get
            {
                if (!string.IsNullOrEmpty(CreatedTime)) {
                     DateTime.TryParse(CreatedTime, out DateTime dateValue);
                    return dateValue;
                }
                return null;
            }
        }
    }
}
