/*
 * Parses a JSON array of table-of-contents entries into NavPoint objects and stores them on the
 * shared EPUBModel singleton as tocList. When the model's IsTocFormatted flag is set, the flat
 * list is turned into a tree. Level-1 entries become roots, and each entry's children are the
 * entries that follow it one level deeper, up to the next entry at the same or a shallower level.
 * The flat list lives in the TOCsubList field so that the recursive child search can walk it by
 * index. tocResultObj must be set before execute is called.
 */
using System;
using System.Collections.Generic;
using WinOfflineReader.Model;
using WinOfflineReader.Epub;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Services;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WinOfflineReader.Model.Annotation;


namespace WinOfflineReader.Commands
{
    class TocParserCommand : AbstractCommand
    {
        /// <summary>
        /// JSON array text holding the table-of-contents entries.
        /// </summary>
        public string tocResultObj { get; set; }
        /// <summary>
        /// Flat entry list built by makeToc and read by index in populateChilds; makeToc replaces
        /// it on each run.
        /// </summary>
        private List<NavPoint> TOCsubList = new List<NavPoint>();

        public override void execute()
        {
            // JSON keys are matched through the DataMember names on DataTocObj, for example
            // "label" to Label.
            var values = JsonConvert.DeserializeObject<DataTocObj[]>(this.tocResultObj);
            makeToc(values);            
        }
        
        private void makeToc(DataTocObj[] result)
        {
            // Both lists are reset here, so a second execute replaces the contents instead of
            // appending to them.
            EPUBModel.Instance.tocList = new List<NavPoint>();
            TOCsubList = new List<NavPoint>();
            int count = result.Length;
            for (int i = 0; i < count; i++)
            {
                var label = result[i].Label;
                var href = result[i].Href;
                var level = result[i].Level;
                var parentId = result[i].ParentId;

                NavPoint NavPoint;
                if (parentId != "" || parentId != "null")  
                {
                    NavPoint = new NavPoint();
                    NavPoint.ID = parentId;
                    // Level arrives as a string; Convert.ToInt32 gives 0 for null and throws for
                    // non-numeric text, which stops the whole build.
                    NavPoint.Level = Convert.ToInt32(level);
                    NavPoint.Title = label;
                    NavPoint.Source = href;
                    NavPoint.OpfId = href;
                    TOCsubList.Add(NavPoint);
                }
            }
               // With IsTocFormatted set, the model holds only the level-1 nodes, with children
               // nested; otherwise it holds the flat list in JSON order.
               if (EPUBModel.Instance.IsTocFormatted)
               EPUBModel.Instance.tocList = formateToc(TOCsubList);
               else
               EPUBModel.Instance.tocList = TOCsubList;        
        }
        private List<NavPoint> formateToc(List<NavPoint> TOCsubList)
        {
            List<NavPoint> modfiedlist = new List<NavPoint>();

            for (int i = 0; i < TOCsubList.Count; i++)
            {
                // Index records the entry's place in the flat list, which is where populateChilds
                // starts scanning.
                TOCsubList[i].Index = i;
                if (TOCsubList[i].Level == 1)
                {
                    modfiedlist.Add(TOCsubList[i]);
                    // Tag points the node at its own flat-list entry, and populateChilds reads
                    // Index and Level through it.
                    modfiedlist[modfiedlist.Count - 1].Tag = TOCsubList[i];
                }
            }
            for (int i = 0; i < modfiedlist.Count; i++)
            {
                populateChilds(modfiedlist[i]);
            }
            return modfiedlist;
        }


        /// <summary>
        /// Scans forward from the node's flat index, adds each entry exactly one level deeper as a
        /// child and recurses into it, and stops at the first entry at this node's level or
        /// shallower. Example with levels 1,2,3,2,1: root 0 gets child 1, which gets child 2, and
        /// root 0 also gets child 3; entry 4 ends the scan. An entry more than one level deeper
        /// than the node is passed over and is not attached at this level.
        /// </summary>
        private void populateChilds(NavPoint navPoint)
        {
            NavPoint cur = (NavPoint)navPoint.Tag;
            for (int i = cur.Index + 1; i < TOCsubList.Count; i++)
            {
                if (TOCsubList[i].Level == cur.Level + 1)
                {
                    navPoint.TOC.Add(TOCsubList[i]);
                    navPoint.TOC[navPoint.TOC.Count - 1].Tag = TOCsubList[i];
                    populateChilds(navPoint.TOC[navPoint.TOC.Count - 1]); ;
                }

                if (TOCsubList[i].Level <= cur.Level)
                {
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Json.NET honours these DataContract names when deserializing; every value, level included,
    /// is read as a string.
    /// </summary>
    [DataContract]
    class DataTocObj
    {
        [DataMember(Name = "label")]
        public string Label { get; set; }
        [DataMember(Name = "href")]
        public string Href { get; set; }
        [DataMember(Name = "level")]
        public string Level { get; set; }
        [DataMember(Name = "levelUpIndex")]
        public string LevelUpIndex { get; set; }
        [DataMember(Name = "parentId")]
        public string ParentId { get; set; }
    }
}
