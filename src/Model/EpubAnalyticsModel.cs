/*
 * Describes the wire shape of a saved reading bookmark for the data contract serializers.
 * EpubBookmarkRoot wraps a ScholarEpubBookmark under "bookmark". That object carries page,
 * product, tenant and user fields, two timestamps, and an EpubBookmarkData under "data", which in
 * turn holds the spine position, titles and an EpubChapterDetails under "chapterDetails". Each
 * DataMember Name sets the key used on the wire, so renaming a C# property keeps the format, while
 * changing a Name changes it.
 */
using System;
using System.Runtime.Serialization;

namespace WinOfflineReader.Model
{
    [DataContract]
    public class ScholarEpubBookmark
    {
        /// <summary>
        /// No member is marked IsRequired, so a key missing from the payload leaves its property at
        /// the default: 0 for the integers and null for the strings and objects.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        [DataMember(Name = "pageNumber")]
        public Int32 PageNumber { get; set; }

        [DataMember(Name = "pageName")]
        public String PageName { get; set; }

        [DataMember(Name = "type")]
        public String Type { get; set; }

        [DataMember(Name = "format")]
        public String Format { get; set; }

        [DataMember(Name = "tenantId")]
        public Int32 TenantId { get; set; }

        /// <summary>
        /// Typed Object, so this contract fixes no particular shape for the title value.
        /// </summary>
        [DataMember(Name = "title")]
        public Object Title { get; set; }

        [DataMember(Name = "productId")]
        public Int32 ProductId { get; set; }

        [DataMember(Name = "productName")]
        public String productName { get; set; }

        [DataMember(Name = "userId")]
        public Int32 UserId { get; set; }

        [DataMember(Name = "version")]
        public String Version { get; set; }

        [DataMember(Name = "data")]
        public EpubBookmarkData Data { get; set; }

        [DataMember(Name = "createdTime")]
        public DateTimeOffset CreatedTime { get; set; }

        [DataMember(Name = "updatedTime")]
        public DateTimeOffset UpdatedTime { get; set; }
    }
    [DataContract]
    public class EpubChapterDetails
    {
        [DataMember(Name = "id")]
        public String Id { get; set; }

        /// <summary>
        /// The chapter id and play order are kept as strings here, unlike the integer spine indices
        /// in EpubBookmarkData.
        /// </summary>
        [DataMember(Name = "playOrder")]
        public String PlayOrder { get; set; }

        [DataMember(Name = "navLabel")]
        public String NavLabel { get; set; }

        [DataMember(Name = "src")]
        public String Src { get; set; }
    }
    [DataContract]
    public class EpubBookmarkData
    {
        [DataMember(Name = "spineItemPageIndex")]
        public Int32 SpineItemPageIndex { get; set; }

        [DataMember(Name = "spineItemPageCount")]
        public Int32 SpineItemPageCount { get; set; }

        [DataMember(Name = "idref")]
        public String Idref { get; set; }

        [DataMember(Name = "spineItemIndex")]
        public Int32 SpineItemIndex { get; set; }

        [DataMember(Name = "currentSelectedElementDetails")]
        public Object CurrentSelectedElementDetails { get; set; }

        [DataMember(Name = "chapterDetails")]
        public EpubChapterDetails ChapterDetails { get; set; }

        [DataMember(Name = "chapTitle")]
        public String ChapTitle { get; set; }

        [DataMember(Name = "actBkmark")]
        public String ActBkmark { get; set; }

        [DataMember(Name = "type")]
        public String Type { get; set; }

        [DataMember(Name = "productName")]
        public String productName { get; set; }
    }

    /// <summary>
    /// The top level of the payload holds only the bookmark key, with the whole bookmark object
    /// nested inside it.
    /// </summary>
    [DataContract]
    public class EpubBookmarkRoot
    {
        [DataMember(Name = "bookmark")]
        public ScholarEpubBookmark Bookmark { get; set; }
    }
}
