/*
 * Holds data records for entries that carry a title, a level, a parent id, ordering indices,
 * thumbnail and source paths, and media type fields. EnhancedThumbModel is the full record for one
 * entry. EpubTocMediaModel and TocListwithCategory group such records in observable collections;
 * TocListwithCategory also labels its group with a category name and a category order. ThumbList
 * is a similar record that has a MediaExist flag but no Index, Href or MediaId. None of these
 * types check or link their values, so callers set and read every field freely.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace WinOfflineReader.Model
{
    class EpubTocMediaModel
    {
        /// <summary>
        /// Initialised empty, so the getter returns a usable collection before any assignment.
        /// Assigning a new collection through the setter raises no event, because the class has no
        /// property-change notification; only changes to items inside a collection notify.
        /// </summary>
        private ObservableCollection<EnhancedThumbModel> _tocThumbList = new ObservableCollection<EnhancedThumbModel>();
        public ObservableCollection<EnhancedThumbModel> TocThumbList { get => _tocThumbList; set => _tocThumbList = value; }
    }
    public class EnhancedThumbModel
    {
        private string id;
        private string title;
        private int order;
        private String source;
        private int level;
        private string opfid;
        /// <summary>
        /// The integer position fields default to 0 when unset, and a 0 read back cannot be told
        /// apart from an explicit 0.
        /// </summary>
        private int index;
        private int levelUpIndex;
        private int parentId;
        private string thumbSrc;
        private string src;
        private string desc;
        private string href;
        private string mediaType;
        private string mediaId;



        public int Index { get => index; set => index = value; }
        public string ID { get => id; set => id = value; }
        public int Order { get => order; set => order = value; }
        public string Title { get => title; set => title = value; }
        public string Source { get => source; set => source = value; }
        public int Level { get => level; set => level = value; }
        public string OpfId { get => opfid; set => opfid = value; }
        public int LevelUpIndex { get => levelUpIndex; set => levelUpIndex = value; }
        public int ParentId { get => parentId; set => parentId = value; }
        public string ThumbSrc { get => thumbSrc; set => thumbSrc = value; }
        public string Src { get => src; set => src = value; }
        public string Desc { get => desc; set => desc = value; }
        public string Href { get => href; set => href = value; }
        public string MediaType { get => mediaType; set => mediaType = value; }
        public string MediaId { get => mediaId; set => mediaId = value; }

    }
    class TocListwithCategory
    {
        public String category { get; set; }
        public int category_order { get; set; }
        /// <summary>
        /// Backing collection behind MediaArr, created empty for each instance and shared by
        /// reference with whatever reads MediaArr.
        /// </summary>
        private ObservableCollection<EnhancedThumbModel> List = new ObservableCollection<EnhancedThumbModel>();
        public ObservableCollection<EnhancedThumbModel> MediaArr { get => List; set => List = value; }
    }
    class ThumbList
    {
        private string id;
        private int order;
        private string title;
        private string source;
        private int level;
        private int levelUpIndex;
        private int parentId;
        private string opfid;
        private bool mediaExist;
        private string thumbSrc;
        private string src;
        private string desc;
        private string mediaType;

        public string ID { get => id; set => id = value; }
        public int Order { get => order; set => order = value; }
        public string Source { get => source; set => source = value; }
        public int Level { get => level; set => level = value; }
        public int LevelUpIndex { get => levelUpIndex; set => levelUpIndex = value; }
        public int ParentId { get => parentId; set => parentId = value; }
        public string OpfId { get => opfid; set => opfid = value; }
        public bool MediaExist { get => mediaExist; set => mediaExist = value; }
        public string Title { get => title; set => title = value; }
        public string ThumbSrc { get => thumbSrc; set => thumbSrc = value; }
        public string Src { get => src; set => src = value; }
        public string Desc { get => desc; set => desc = value; }
        public string MediaType { get => mediaType; set => mediaType = value; }
    }
}
