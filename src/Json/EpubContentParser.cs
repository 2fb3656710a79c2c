using System.Collections.Generic;

namespace WinOfflineReader.Json
{
    /// <summary>
    /// A book's content JSON (the JSON form of the OPF package): version, spine, manifest and
    /// table of contents.
    /// </summary>
    public class EpubContentParser
    {
        public OpfDocument OPFDocument { get; set; }

        public class OpfDocument
        {
            public string Version { get; set; }
            public OpfSpine Spine { get; set; }
            public OpfToc TOC { get; set; }
            public OpfManifest Manifest { get; set; }
        }

        public class OpfSpine
        {
            /// <summary>
            /// The table of contents type ("ncx", ...).
            /// </summary>
            public string TOC { get; set; }
            public List<ItemRef> itemrefs { get; set; }
        }

        public class ItemRef
        {
            public string IdRef { get; set; }
            /// <summary>
            /// The reading position, numeric text.
            /// </summary>
            public string Index { get; set; }
        }

        public class OpfToc
        {
            /// <summary>
            /// "True" or "False".
            /// </summary>
            public string AdvanceToc { get; set; }
            public TocNavMap NavMap { get; set; }
        }

        public class TocNavMap
        {
            public List<TOC> NavToc { get; set; }
        }

        public class OpfManifest
        {
            public List<ManifestItem> Manifestitems { get; set; }
        }

        public class ManifestItem
        {
            public string Id { get; set; }
            public string Href { get; set; }
            public string MediaType { get; set; }
        }
    }

    /// <summary>
    /// A top-level entry of the content JSON's table of contents.
    /// </summary>
    public class TOC
    {
        public string ID { get; set; }
        public int PlayOrder { get; set; }
        /// <summary>
        /// The chapter file, with an optional "#fragment".
        /// </summary>
        public string SRC { get; set; }
        public string NavLabel { get; set; }
        public List<L1NavPoint> L1navPoint { get; set; }
    }

    /// <summary>
    /// A second-level table of contents entry.
    /// </summary>
    public class L1NavPoint
    {
        public string ID { get; set; }
        public string SRC { get; set; }
        public string NavLabel { get; set; }
        public List<L2NavPoint> L2navPoint { get; set; }
    }

    /// <summary>
    /// A third-level table of contents entry.
    /// </summary>
    public class L2NavPoint
    {
        public string ID { get; set; }
        public string SRC { get; set; }
        public string NavLabel { get; set; }
    }
}
