/*
 * Writes a small vdp XML to a temporary file and loads it with VideoBook. It then checks that the
 * menu title, the disc, section and subsection nesting, and each mediaref are read, and that each
 * mediaref is joined to the mediaPoint whose id equals its idref.
 */
using System.IO;
using WinOfflineReader.Model;
using Xunit;

namespace WinOfflineReader.Tests
{
    public class VideoBookTests
    {
        private const string Xml =
            "<vdp><menu title=\"Anatomy\">" +
            "<disc target=\"d1\" title=\"Disc 1\">" +
            "<section id=\"s1\" target=\"t1\" title=\"Heart\" flowtype=\"linear\">" +
            "<subsection title=\"Valves\"><mediaref title=\"Valve video\" idref=\"m1\"/><mediaref title=\"Other\" idref=\"m2\"/></subsection>" +
            "</section></disc></menu>" +
            "<mediaMap><mediaPoint id=\"m1\" ipanel_State=\"open\"><mediaPath thumbSrc=\"m1.png\"/></mediaPoint>" +
            "<mediaPoint id=\"m2\"><label>Named</label></mediaPoint></mediaMap></vdp>";

        [Fact]
        public void ReadsMenuAndLinksEachReferenceToItsMediaPoint()
        {
            string path = Path.GetTempFileName();
            // VideoBook is built from a file path, so the XML goes through a temporary file.
            File.WriteAllText(path, Xml);

            VideoBook book = new VideoBook(path);
            // The file is deleted before the asserts, so they see only what the constructor had
            // already read.
            File.Delete(path);

            Assert.Equal("Anatomy", book.Title);
            // Each Assert.Single checks that its level has exactly one entry and returns it, so
            // this walks disc 1 → section s1 → subsection Valves.
            SubSection sub = Assert.Single(Assert.Single(Assert.Single(book.Discs).Sections).SubSections);
            // The reference m1 resolves to mediaPoint m1, whose mediaPath supplies the thumbnail.
            Assert.Equal("m1.png", sub.MediaRefs[0].MediaPoint.ThumbSrc);
            // An unlabelled media point takes its reference's title; a labelled one keeps its own.
            Assert.Equal("Valve video", sub.MediaRefs[0].MediaPoint.GetVDPPlayItem().title);
            Assert.Equal("open", sub.MediaRefs[0].MediaPoint.GetVDPPlayItem().ipanel_State);
            Assert.Equal("Named", sub.MediaRefs[1].MediaPoint.Label);
        }
    }
}
