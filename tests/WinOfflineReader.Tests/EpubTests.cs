/*
 * Builds small unpacked books in per-test temp folders and runs them through the program's EPUB
 * steps, then checks what those steps leave on the shared EPUBModel, ReaderViewModel and
 * ePubChapterTitle singletons. The constructor points TMP and TMPDIR at one fresh folder, so every
 * Path.GetTempPath call after it, including NewBook's, lands there; Dispose restores both and
 * deletes it. NewBook lays out META-INF and OEBPS and resets the singleton fields that one test
 * could leave for the next. Opf and Chapter supply the package and chapter markup, and Parse runs
 * the steps in the order the model needs them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using WinOfflineReader.Commands;
using WinOfflineReader.Epub;
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using WinOfflineReader.ViewModel;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// The EPUB jobs that run without WPF. EPUB.Document itself cannot run here (its JSON branch
    /// names OfflineModel), so the parse is driven through the steps its XML branch takes:
    /// container, table of contents parser, metadata, spine, TOC. The internal classes need
    /// InternalsVisibleTo for this assembly.
    /// </summary>
    public class EpubTests : IDisposable
    {
        /// <summary>
        /// The books, their decrypted pictures and the parser's folders all go under this temp
        /// folder, deleted after each test.
        /// </summary>
        private readonly string temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        /// <summary>
        /// Kept so Dispose can restore them; either may be null, and setting a variable to null
        /// removes it.
        /// </summary>
        private readonly string tmp = Environment.GetEnvironmentVariable("TMP"), tmpdir = Environment.GetEnvironmentVariable("TMPDIR");

        public EpubTests()
        {
            // Path.GetTempPath reads TMP on Windows and TMPDIR on Unix, so both are set to keep
            // the redirect on either platform.
            Environment.SetEnvironmentVariable("TMP", temp);
            Environment.SetEnvironmentVariable("TMPDIR", temp);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TMP", tmp);
            Environment.SetEnvironmentVariable("TMPDIR", tmpdir);
            // The variables are restored first, then the folder is removed with everything under
            // it, each book included.
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Points at OEBPS/content.opf; the tests put the package, nav file and chapters under
        /// OEBPS and give hrefs relative to it, so they rely on container.parentContainer naming
        /// that folder.
        /// </summary>
        private const string Container =
            "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
            "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>";

        /// <summary>
        /// Every test starts here because the singletons outlive a test: a leftover tocType, image
        /// list or copy-rule key would change the next parse, and the copy-rule test asserts
        /// exactly one image.
        /// </summary>
        private static string NewBook()
        {
            // The trailing separator is required because Parse joins root to container paths with
            // plain string concatenation.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Path.Combine(root, "META-INF"));
            Directory.CreateDirectory(Path.Combine(root, "OEBPS", "Text"));
            File.WriteAllText(Path.Combine(root, "META-INF", "container.xml"), Container);
            ReaderViewModel.Instance.cp_encryptKey = "";
            EPUBModel.Instance.tocType = null;
            EPUBModel.Instance.HtmlImages = new List<HtmlImage>();
            return root;
        }

        /// <summary>
        /// The version lets the nav test declare 3.0 and the others 2.0; the title is fixed, and
        /// the nav test checks it.
        /// </summary>
        private static string Opf(string version, string manifest, string spine)
        {
            return "<?xml version=\"1.0\"?><package xmlns=\"http://www.idpf.org/2007/opf\" version=\"" + version + "\">" +
                "<metadata xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:title>Anatomy</dc:title></metadata>" +
                "<manifest>" + manifest + "</manifest><spine>" + spine + "</spine></package>";
        }

        /// <summary>
        /// Chapters are XHTML in the XHTML namespace, so a body string is all each test has to
        /// supply.
        /// </summary>
        private static string Chapter(string body)
        {
            return "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title>t</title></head><body>" + body + "</body></html>";
        }

        /// <summary>
        /// The XML branch of EPUB.Document after the table of contents file is known.
        /// </summary>
        private static void Parse(string root, string tocHref, Action parseToc)
        {
            // Steps run in a fixed order: tocPath is set before parseToc because the parsers take
            // no arguments and read it from the model, and Spine is given parsedTOC, so the
            // contents must be parsed before it.
            Container container = new Container(Path.Combine(root, "META-INF", "container.xml"));
            XmlDocument opfDoc = new XmlDocument();
            opfDoc.Load(root + container.file);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(opfDoc.NameTable);
            // XPath cannot match default-namespace elements without a prefix, so the OPF namespace
            // is bound to opfNS for Metadata and Spine.
            nsmgr.AddNamespace("opfNS", opfDoc.DocumentElement.NamespaceURI);
            EPUBModel.Instance.tocPath = root + container.parentContainer + tocHref;
            parseToc();
            new Metadata(opfDoc, nsmgr);
            new Spine(opfDoc, nsmgr, root + container.parentContainer, EPUBModel.Instance.parsedTOC);
            new TOC().Execute(EPUBModel.Instance.tocPath);
        }

        [Fact]
        public void NavBookGivesChaptersInSpineOrderWithTheirContentsEntries()
        {
            string root = NewBook();
            // Five spine entries, the last two marked linear="no"; only the contents nav, not the
            // landmarks nav, points at answers.
            File.WriteAllText(Path.Combine(root, "OEBPS", "content.opf"), Opf("3.0",
                "<item id=\"nav\" href=\"nav.xhtml\" media-type=\"application/xhtml+xml\" properties=\"nav\"/>" +
                "<item id=\"c1\" href=\"Text/ch1.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"c1b\" href=\"Text/ch1b.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"c2\" href=\"Text/ch2.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"ans\" href=\"Text/answers.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"ext\" href=\"Text/extra.xhtml\" media-type=\"application/xhtml+xml\"/>",
                "<itemref idref=\"c1\"/><itemref idref=\"c1b\"/><itemref idref=\"c2\"/>" +
                "<itemref idref=\"ans\" linear=\"no\"/><itemref idref=\"ext\" linear=\"no\"/>"));
            File.WriteAllText(Path.Combine(root, "OEBPS", "nav.xhtml"),
                "<html xmlns=\"http://www.w3.org/1999/xhtml\" xmlns:epub=\"http://www.idpf.org/2007/ops\"><body>" +
                "<nav epub:type=\"toc\"><ol>" +
                "<li><a href=\"Text/ch1.xhtml\">One</a><ol><li><a href=\"Text/ch1.xhtml#s2\">One, part two</a></li></ol></li>" +
                "<li><a href=\"Text/ch2.xhtml\">Two</a></li>" +
                "<li><a href=\"Text/answers.xhtml\">Answers</a></li></ol></nav>" +
                "<nav epub:type=\"landmarks\"><ol><li><a href=\"Text/extra.xhtml\">Extra</a></li></ol></nav></body></html>");
            // Every manifest chapter gets a file, extra included, so its absence from the spine
            // comes from the parse and not from a missing file.
            foreach (string name in new[] { "ch1", "ch1b", "ch2", "answers", "extra" })
            {
                File.WriteAllText(Path.Combine(root, "OEBPS", "Text", name + ".xhtml"), Chapter("<p>" + name + "</p>"));
            }

            // The contents file sits next to the OPF, so tocPath becomes root + OEBPS folder +
            // nav.xhtml.
            Parse(root, "nav.xhtml", () => new NavParser().parser());

            // The non-linear answers stay because the contents point at them; extra goes.
            Assert.Equal(new[] { "c1", "c1b", "c2", "ans" }, EPUBModel.Instance.Spine.Values.Select(x => x.ID).ToArray());
            // Index 1 is c1b, a chapter the contents never list, which still gets its HTML.
            Assert.Contains("<p>ch1b</p>", EPUBModel.Instance.DictChapters.ElementAt(1).Value);
            Assert.Equal("Anatomy", EPUBModel.Instance.Title);
            // The nested list item counts as level 2 and the others as level 1, in document order.
            Assert.Equal(new[] { 1, 2, 1, 1 }, EPUBModel.Instance.tocList.Select(x => x.Level).ToArray());
            // Entry 1 is "One, part two"; its href carries #s2, yet it maps to c1, so the fragment
            // is set aside when looking up the manifest id.
            Assert.Equal("c1", EPUBModel.Instance.tocList[1].OpfId);
            // A chapter the contents do not list belongs to the one before it.
            Assert.Equal("One", ePubChapterTitle.Instance.getChapterTitle(1));
            // getChapterTitle takes spine index 1 (c1b); getChapterNumber gives c2, at spine index
            // 2, as 3, counting from one.
            Assert.Equal(3, ePubChapterTitle.Instance.getChapterNumber("c2"));
        }

        [Fact]
        public void NcxBookNestsItsEntriesAndKeysThemByPlayOrder()
        {
            string root = NewBook();
            // The NCX manifest href climbs out of OEBPS, so the table of contents sits at the book
            // root.
            File.WriteAllText(Path.Combine(root, "OEBPS", "content.opf"), Opf("2.0",
                "<item id=\"toc\" href=\"../toc.ncx\" media-type=\"application/x-dtbncx+xml\"/>" +
                "<item id=\"c1\" href=\"Text/ch1.xhtml\" media-type=\"application/xhtml+xml\"/>" +
                "<item id=\"c2\" href=\"Text/ch2.xhtml\" media-type=\"application/xhtml+xml\"/>",
                "<itemref idref=\"c1\"/><itemref idref=\"c2\"/>"));
            // n2 is nested inside n1; content src values are relative to the NCX's own folder, the
            // root, hence the OEBPS/ prefix.
            File.WriteAllText(Path.Combine(root, "toc.ncx"),
                "<ncx xmlns=\"http://www.daisy.org/z3986/2005/ncx/\" version=\"2005-1\"><navMap>" +
                "<navPoint id=\"n1\" playOrder=\"1\"><navLabel><text>One</text></navLabel><content src=\"OEBPS/Text/ch1.xhtml\"/>" +
                "<navPoint id=\"n2\" playOrder=\"2\"><navLabel><text>One, part two</text></navLabel><content src=\"OEBPS/Text/ch1.xhtml#s2\"/></navPoint></navPoint>" +
                "<navPoint id=\"n3\" playOrder=\"3\"><navLabel><text>Two</text></navLabel><content src=\"OEBPS/Text/ch2.xhtml\"/></navPoint>" +
                "</navMap></ncx>");
            File.WriteAllText(Path.Combine(root, "OEBPS", "Text", "ch1.xhtml"), Chapter("<p>one</p>"));
            File.WriteAllText(Path.Combine(root, "OEBPS", "Text", "ch2.xhtml"), Chapter("<p>two</p>"));

            // tocPath becomes root + OEBPS folder + ../toc.ncx, a path that climbs back out of
            // OEBPS.
            Parse(root, "../toc.ncx", () => new NcxParser().parser());

            Assert.Equal(new[] { "One", "One, part two", "Two" }, EPUBModel.Instance.tocList.Select(x => x.Title).ToArray());
            Assert.Equal(new[] { 1, 2, 1 }, EPUBModel.Instance.tocList.Select(x => x.Level).ToArray());
            // parsedTOC is keyed by playOrder: n3 has playOrder 3 and keeps its src as written.
            Assert.Equal("OEBPS/Text/ch2.xhtml", EPUBModel.Instance.parsedTOC[3]);
            // The table of contents sits above the OPF folder; its entries still find their chapters.
            Assert.Equal(new[] { "c1", "c1", "c2" }, EPUBModel.Instance.tocList.Select(x => x.OpfId).ToArray());
            // The #top fragment does not matter; resolved against tocPath, the src finds c2, the
            // second spine entry, index 1.
            Assert.Equal(1, Spine.IndexOf("OEBPS/Text/ch2.xhtml#top", EPUBModel.Instance.tocPath));
        }

        [Fact]
        public void CopyRuleBookHasItsChaptersAndImagesDecryptedWithItsOwnKey()
        {
            string root = NewBook();
            // The two keys differ, so chapter and image decryption must use the copy-rule key to
            // produce readable content.
            ReaderViewModel.Instance.cp_encryptKey = "copy rule";
            ReaderViewModel.Instance.encryptKey = "device key";
            File.WriteAllText(Path.Combine(root, "OEBPS", "content.opf"), Opf("2.0",
                "<item id=\"c1\" href=\"Text/ch1.xhtml\" media-type=\"application/xhtml+xml\"/>",
                "<itemref idref=\"c1\"/>"));
            string plain = Path.Combine(root, "plain.tmp");
            // The image src is percent-encoded and relative to Text, so it names OEBPS/fig 1.png
            // with a real space, written below.
            File.WriteAllText(plain, Chapter("<p>secret</p><img src=\"../fig%201.png\" alt=\"\"/>"));
            SymetricDEncrypt.EncryptFile(plain, Path.Combine(root, "OEBPS", "Text", "ch1.xhtml"), "copy rule");
            // These bytes only need to come back unchanged after decryption.
            byte[] picture = { 137, 80, 78, 71, 1, 2, 3 };
            File.WriteAllBytes(plain, picture);
            SymetricDEncrypt.EncryptFile(plain, Path.Combine(root, "OEBPS", "fig 1.png"), "copy rule");
            // Only the encrypted files stay in the book.
            File.Delete(plain);
            try
            {
                Parse(root, "toc.ncx", () => { EPUBModel.Instance.parsedTOC = new Dictionary<int, string>(); EPUBModel.Instance.tocList = new List<NavPoint>(); });

                string html = EPUBModel.Instance.DictChapters[0];
                HtmlImage image = Assert.Single(EPUBModel.Instance.HtmlImages);
                Assert.Contains("<p>secret</p>", html);
                // The src is rewritten to the file URI of the decrypted picture; AbsoluteUri
                // percent-encodes the space in the path.
                Assert.Contains("src=\"" + new Uri(image.ReferencePath).AbsoluteUri + "\"", html);
                Assert.Equal(0, image.ChapterNo);
                Assert.Equal(picture, image.ImageHtml);
            }
            finally
            {
                // The key lives on a shared singleton, so it is cleared even when an assertion
                // fails.
                ReaderViewModel.Instance.cp_encryptKey = "";
            }
        }
    }
}
