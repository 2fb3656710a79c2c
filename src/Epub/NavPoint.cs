/*
 * Plain data holders for the reader's table of contents: NavPoint is one entry with level, source
 * and manifest id, AdvMediaPoint one advanced-TOC media item, and OPFItem one immutable spine
 * entry. The CoverArtPath and ThumbSrc setters put a directory from
 * RandomDirectory.createRandomDirectory in front of the value, joined with a backslash.
 */
using System;
using System.Collections.Generic;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;

namespace WinOfflineReader.Epub
{
    public class NavPoint 
    {
        /// <summary>
        /// Child list for nested entries; CreateTocList leaves it empty and flattens children into
        /// EPUBModel.tocList instead, where Level carries the depth.
        /// </summary>
        public List<NavPoint> TOC = new List<NavPoint>();
        private String id;
        private String title;
        private int order;
        private String source;
        private int level;
        private String opfid;
        private int index;

        public String CoverArtPath
        {
            get { return coverArtPath; }
            // The getter returns the prefixed path, so assigning a value read back from this
            // property adds the prefix a second time.
            set { coverArtPath = RandomDirectory.createRandomDirectory()+@"\"+value; }
        }

        public int Index
        {
            get { return index; }
            set { index = value; }
        }


        public String ID
        {
            get { return id; }
            set { id = value; }
        }
        public int Order
        {
            get { return order; }
            set { order = value; }
        }
        public String Title
        {
            get { return title; }
            set { title = value; }
        }
        public String Source
        {
            get { return source; }
            set { source = value; }
        }
        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// Filled by CreateTocList with the id of the manifest XHTML item the entry's source points
        /// to.
        /// </summary>
        public String OpfId
        {
            get { return opfid; }
            set { opfid = value; }
        }

        
        public int LevelUpIndex
        {
            get { return levelUpIndex; }
            set { levelUpIndex = value; }
        }
        public int ParentId
        {
            get { return parentId; }
            set { parentId = value; }
        }
        public bool MediaExist
        {
            get { return mediaExist; }
            set { mediaExist = value; }
        }
        private String coverArtPath;
        private int levelUpIndex;
        private int parentId;
        private bool mediaExist;
        private List<AdvMediaPoint> mElement;

        public List<AdvMediaPoint> MElement
        {
            get { return mElement; }
            set { mElement = value; }
        }

        /// <summary>
        /// Starts as a fresh object for each instance, so it is never null unless reassigned.
        /// </summary>
        public Object Tag = new Object();

    }

     public class AdvMediaPoint
        {
            private String id;
            private String title;
            private String thumbSrc;
            private String src;
            private String desc;
            private String order;
            private String href;
            private String mediaType;


            public String ID
            {
                get { return id; }
                set { id = value; }
            }
            public String Title
            {
                get { return title; }
                set { title = value; }
            }
            public String ThumbSrc
            {
                get { return thumbSrc; }
                // copyAvdImage decrypts thumbnails into the directory part of this prefixed path.
                set { thumbSrc = RandomDirectory.createRandomDirectory() + @"\" + value; }
            }
            public String Src
            {
                get { return src; }
                set { src = value; }
            }
            public String Desc
            {
                get { return desc; }
                set { desc = value; }
            }
            public String Order
            {
                get { return order; }
                set { order = value; }
            }


            public String Href 
            { 
                get { return href; }
                set { href = value; } 
            }
            public String MediaType 
            { 
                get { return mediaType; }
                set { mediaType = value; } 
            }

        }


        public struct OPFItem
        {
            public readonly String ID;
            public readonly String Source;
            public readonly String rawSource; //FL = rawSource 
            public OPFItem(String id, String src, String rawsource)
            {
                ID = id;
                Source = src;
                rawSource = rawsource; //FL = rawSource 
            }
        }
}
