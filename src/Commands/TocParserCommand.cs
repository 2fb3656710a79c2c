/*
 * Deserializes a JSON array of table-of-contents entries from tocResultObj, turns each entry into
 * a NavPoint and stores the list on the shared EPUBModel instance. When the model reports the
 * table of contents as formatted, the flat list is rebuilt as a tree: level-1 entries become
 * roots, and populateChilds recursively attaches each following entry that sits exactly one level
 * deeper, stopping at the next entry of the same or a shallower level. Set tocResultObj before
 * calling execute; TOCsubList is the flat working list that the tree-building methods scan by
 * position.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using WinOfflineReader.Epub;
using WinOfflineReader.Json;
using WinOfflineReader.Managers;
using WinOfflineReader.Model;
using WinOfflineReader.Services;
using System.Windows;
using WinOfflineReader.ViewModel;
using WinOfflineReader.Utils;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WinOfflineReader.Commands
{
    class TocParserCommand : AbstractCommand
    {
        /// <summary>
        /// Raw JSON array text; it must be set before execute, which deserializes it.
        /// </summary>
        public string tocResultObj { get; set; }
        /// <summary>
        /// Flat entries in source order; populateChilds walks it by each entry's Index, so it must
        /// not change while the tree is built.
        /// </summary>
        private List<NavPoint> TOCsubList;

        public override void execute()
        {
            // Json.NET honours the DataMember names on DataTocObj, so the lowercase JSON keys map
            // onto its properties.
            DataTocObj[] tocResult = JsonConvert.DeserializeObject<DataTocObj[]>(tocResultObj);
            makeToc(tocResult);
        }

        private void makeToc(DataTocObj[] result)
        {
            // The shared list is reset first, so if a later step throws, the previous book's
            // entries are gone and the list is left empty.
            EPUBModel.Instance.tocList = new List<NavPoint>();
            TOCsubList = new List<NavPoint>();
            int len = result.Length;
            for (int i = 0; i < len; i++)
            {
                string label1 = result[i].Label;
                string href1 = result[i].Href;
                string level1 = result[i].Level;
                string parentId1 = result[i].ParentId;
                {
                    if (parentId1 != "" || parentId1 != "null")
                    {
                        NavPoint sub = new NavPoint();
                        // ID takes the parent id, while Source and OpfId both take the href.
                        sub.ID = parentId1;
                        // Convert.ToInt32 returns 0 for a null level and throws FormatException
                        // for non-numeric text.
                        sub.Level = Convert.ToInt32(level1);
                        sub.Title = label1;
                        sub.Source = href1;
                        sub.OpfId = href1;
                        TOCsubList.Add(sub);

                    }
                }

            }
            if (EPUBModel.Instance.IsTocFormatted)
                EPUBModel.Instance.tocList = formateToc(TOCsubList);
            else
                EPUBModel.Instance.tocList = TOCsubList;
        }

        /// <summary>
        /// Example with levels [1,2,3,2,1]: roots are the entries at positions 0 and 4; position 0
        /// gets children 1 and 3, and position 1 gets child 2.
        /// </summary>
        private List<NavPoint> formateToc(List<NavPoint> TOCsubList)
        {
            List<NavPoint> finalList = new List<NavPoint>();
            for (int i = 0; i < TOCsubList.Count; i++)
            {
                // Index records the entry's position so populateChilds knows where to start
                // scanning after it.
                TOCsubList[i].Index = i;
                if (TOCsubList[i].Level == 1)
                {
                    finalList.Add(TOCsubList[i]);
                    // Tag points at the entry itself; populateChilds reads Index and Level through
                    // Tag.
                    finalList[finalList.Count - 1].Tag = TOCsubList[i];
                }
            }
            for (int j = 0; j < finalList.Count; j++)
            {
                populateChilds(finalList[j]);
        
            }
            return finalList;
        }
        private void populateChilds(NavPoint navPoint)
        {
            NavPoint seedNavPoint = (NavPoint)navPoint.Tag;
            // Scans forward from just after the seed, adding direct children and recursing into
            // each one.
            for (int i = seedNavPoint.Index + 1; i < TOCsubList.Count; i++)
            {
                if (TOCsubList[i].Level == seedNavPoint.Level + 1)
                {
                    navPoint.TOC.Add(TOCsubList[i]);
                    navPoint.TOC[navPoint.TOC.Count - 1].Tag = TOCsubList[i];
                    populateChilds(navPoint.TOC[navPoint.TOC.Count - 1]);
                   
                }
                // The scan ends at the first entry that is not deeper than the seed; an entry more
                // than one level below its nearest shallower entry is attached nowhere.
                if (TOCsubList[i].Level <= seedNavPoint.Level)
                    break;
            }
        }
    }
    /// <summary>
    /// Field names used by the JSON payload; LevelUpIndex is deserialized but makeToc does not read
    /// it.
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
