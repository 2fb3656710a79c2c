/*
 * Loads a video book from an XML file into an object tree. The VideoBook constructor reads the
 * menu title, builds Disc, Section, SubSection and MediaRef objects from the nested menu elements,
 * and collects each mediaMap/mediaPoint into MediaMap. It then links each MediaRef to the
 * MediaPoint whose id matches its idref, fills an empty label from the reference title, and reads
 * the theme last. Required attributes are read through .Value directly, so a missing one throws
 * during loading; MediaPoint treats its extra attributes and child elements as optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace WinOfflineReader.Model
{
    public class CurrentMediaState
    {
        public string SelectedVideo { get; set; }
        public List<SubSection> Playlist { get; set; }
    }

    public class VideoBook
    {
        public string Title { get; set; }
        public List<Disc> Discs { get; set; }
        /// <summary>
        /// Each key is a one-item list holding a media point id. Lists compare by reference, so
        /// lookups scan the entries with Contains, and two media points with the same id each get
        /// their own entry without Add throwing.
        /// </summary>
        public Dictionary<List<string>, MediaPoint> MediaMap { get; set; }
        public Theme Theme { get; private set; }
        public VideoBook(string xmlpath)
        {
            // The loaded root element is the context for the relative XPath paths below, such as
            // menu and mediaMap/mediaPoint.
            var xml = System.Xml.Linq.XElement.Load(xmlpath);

            // Throws NullReferenceException if the root has no menu element or that element lacks
            // a title attribute.
            this.Title = xml.XPathSelectElement("menu").Attribute("title").Value;
            this.Discs = xml.XPathSelectElements("menu/disc").Select(o=> new Disc(o)).ToList();

            this.MediaMap = new Dictionary<List<string>, MediaPoint>();
            foreach (var e in (xml.XPathSelectElements("mediaMap/mediaPoint")))
            {
                List<string> ListId = new List<string>();
                ListId.Add(e.Attribute("id").Value);
                MediaMap.Add(ListId, new MediaPoint(e)); }

            // Must run after MediaMap is filled, because each reference is resolved against it;
            // references are flattened across all discs, sections and subsections.
            foreach (MediaRef mediaRef in this.Discs.SelectMany(o => o.SubSections).SelectMany(o => o.MediaRefs))
            {
                List<string> medRed = new List<string>();
                medRed.Add(mediaRef.IdRef);
                // Scans every entry for a key list containing the idref; for example, idref v2
                // against keys [v1] and [v2] yields the v2 point. If several media points share
                // that id, the first one enumerated is taken.
                var kvps = this.MediaMap.Where(kvp => kvp.Key.Contains(medRed.FirstOrDefault().ToString())).Select(kvp => kvp.Value);
                var list = kvps.ToList();
                // With no matching media point the list is empty, and this indexing throws
                // ArgumentOutOfRangeException, which aborts the whole constructor.
                mediaRef.MediaPoint = list[0];
                // The MediaPoint object is shared, so if two references point at the same
                // unlabelled point, the first reference writes its title and later ones find the
                // label already set.
                if (string.IsNullOrEmpty(mediaRef.MediaPoint.Label)) { 
                    mediaRef.MediaPoint.Label = mediaRef.Title; //when the media point has no label, the title of the media reference is used
                }
            }

            // The setter of Theme is private, so it is assigned only here.
            this.Theme = new Theme(xml.XPathSelectElement("metadata/theme"));
        }
    }

    public class Disc
    {
        public Disc(System.Xml.Linq.XElement disc)
        {
            this.Target = disc.Attribute("target").Value;
            this.Title = disc.Attribute("title").Value;

            // Sections are read only from direct section children of the disc element, in document
            // order.
            this.Sections = disc.XPathSelectElements("section").Select(section => new Section(section)).ToList();
        }
        public override string ToString()
        {
            return this.Title;
        }

        public string Target { get; set; }
        public string Title { get; set; }
        public List<Section> Sections { get; set; }

        /// <summary>
        /// Recomputed on each access by flattening every section's subsections in section order; no
        /// copy is stored.
        /// </summary>
        public IEnumerable<SubSection> SubSections { get { return this.Sections.SelectMany(o => o.SubSections); } }
    }

    public class Section
    {
        public Section(System.Xml.Linq.XElement section)
        {
            this.Id = section.Attribute("id").Value;
            this.Target = section.Attribute("target").Value;
            this.Title = section.Attribute("title").Value;
            this.FlowType = section.Attribute("flowtype").Value;
            this.SubSections = section.XPathSelectElements("subsection").Select(subsection => new SubSection(subsection)).ToList();
        }

        public string Id { get; set; }
        public string Target { get; set; }
        public string Title { get; set; }
        public string FlowType { get; set;}
        public List<SubSection> SubSections { get; set; }
    }

    public class SubSection
    {
        public SubSection(System.Xml.Linq.XElement subsection)
        {
            this.Title = subsection.Attribute("title").Value;
            this.MediaRefs = subsection.XPathSelectElements("mediaref").Select(mediaref =>new MediaRef(mediaref)).ToList();
        }

        /// <summary>
        /// The constructor does not set this, so it stays null unless a caller assigns it.
        /// </summary>
        public string SectionID { get; set; }
        public string Title { get; set; }
        public List<MediaRef> MediaRefs { get; set; }
    }

    public class MediaRef
    {
        public MediaRef(System.Xml.Linq.XElement mediaref)
        {
            this.Title = mediaref.Attribute("title").Value;
            this.IdRef = mediaref.Attribute("idref").Value;
        }
        public string IdRef { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Null until the VideoBook constructor links it by IdRef.
        /// </summary>
        public MediaPoint MediaPoint { get; set; }
    }

    public class MediaPoint
    {
        
        public string Id { get; set;}
        public string Interaction { get; set;}
        public string IPanelState { get; set; }
        public string Order { get; set; }
        public string NextVideoPlay { get; set; }
        public string Replay { get; set; }
        public string Sequence { get; set; }
        public string Label { get; set;}
        public string Desc { get; set;}
        public string ThumbSrc { get; set; } //video thumbnail 
        public MediaPoint(System.Xml.Linq.XElement mediaPoint)
        {
            this.Id = mediaPoint.Attribute("id").Value;
            // Optional attributes: each property stays null when its attribute is absent, instead
            // of throwing as the Id read does.
            if (mediaPoint.Attribute("interaction") != null)
            {
                this.Interaction = mediaPoint.Attribute("interaction").Value;
            }
            if (mediaPoint.Attribute("ipanel_State") != null)
            {
                this.IPanelState = mediaPoint.Attribute("ipanel_State").Value;
            }
            if (mediaPoint.Attribute("order") != null)
            {
                this.Order = mediaPoint.Attribute("order").Value;
            }
            if (mediaPoint.Attribute("nextvideoPlay") != null)
            {
                this.NextVideoPlay = mediaPoint.Attribute("nextvideoPlay").Value;
            }
            if (mediaPoint.Attribute("replay") != null)
            {
                this.Replay = mediaPoint.Attribute("replay").Value;
            }
            if (mediaPoint.Attribute("sequence") != null)
            {
                this.Sequence = mediaPoint.Attribute("sequence").Value;
            }
            
            // XPathSelectElement returns the first matching child, so only the first label, desc
            // and mediaPath are read, and Value joins all text nested inside the element.
            if (mediaPoint.XPathSelectElement("label") != null)
            {
                this.Label = mediaPoint.XPathSelectElement("label").Value;
            }
            if (mediaPoint.XPathSelectElement("desc") != null)
            {
                this.Desc = mediaPoint.XPathSelectElement("desc").Value;
            }
            if (mediaPoint.XPathSelectElement("mediaPath") != null)
            {
                if (mediaPoint.XPathSelectElement("mediaPath").Attribute("thumbSrc") != null)
                {
                    this.ThumbSrc = mediaPoint.XPathSelectElement("mediaPath").Attribute("thumbSrc").Value;
                }
            }
        }

        /// <summary>
        /// Copies Id, IPanelState and Label into the player item's id, ipanel_State and title and
        /// carries no other field; a Label filled in from a MediaRef title therefore appears here
        /// as the title.
        /// </summary>
        public WinOfflineReader.ViewModel.VDPPlayItem GetVDPPlayItem()
        {
            return new WinOfflineReader.ViewModel.VDPPlayItem()
            {
                id = this.Id,
                ipanel_State = this.IPanelState,
                title = this.Label
            };
        }
    }
}
