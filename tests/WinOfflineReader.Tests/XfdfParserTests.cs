/*
 * Builds XFDF strings from PDFHighlight values and reads the colour, coordinates and note text
 * back with the same XfdfParser, so writing and reading must agree. Other tests cover the
 * underline element and the splitting of a hex colour into channels.
 */
using WinOfflineReader.Model;
using WinOfflineReader.Utils;
using Xunit;

namespace WinOfflineReader.Tests
{
    public class XfdfParserTests
    {
        private readonly XfdfParser parser = new XfdfParser();

        [Fact]
        public void HighlightXfdfReadsBackColourCoordinatesAndEscapedText()
        {
            // The selected text holds &, < and >, which XML must escape; reading it back unchanged
            // shows the writer escapes it and the reader unescapes it.
            PDFHighlight highlight = new PDFHighlight
            {
                X1 = "10", Y1 = "20", X2 = "30", Y2 = "40",
                XFDFCoordinates = "10,20,30,20,10,40,30,40",
                color_code = "#ffff55",
                selectedtext = "Salt & <pepper>"
            };

            string xfdf = parser.GetHighlightXfdfString(highlight, "id-1", 3);

            Assert.Equal("#ffff55", parser.GetColorFromXfdf(xfdf));
            // The expected coordinates are the X1, Y1, X2 and Y2 fields, not the eight-value
            // XFDFCoordinates string.
            Assert.Equal(new[] { "10", "20", "30", "40" }, parser.GetCoordinates(xfdf));
            Assert.Contains("Salt & <pepper>", parser.GetOldNoteContent(xfdf));
        }

        [Fact]
        public void TextOfSeveralLinesReadsBackWhole()
        {
            // The newline must survive the write and the read rather than being flattened or
            // split.
            PDFHighlight highlight = new PDFHighlight { X1 = "1", Y1 = "2", X2 = "3", Y2 = "4", color_code = "#ffff55", selectedtext = "first line\nsecond line" };

            string xfdf = parser.GetHighlightXfdfString(highlight, "id-3", 1);

            Assert.Contains("first line\nsecond line", parser.GetOldNoteContent(xfdf));
        }

        [Fact]
        public void UnderlineIsWrittenAsItsOwnElement()
        {
            // The colour code "underline" selects an underline element in place of a coloured
            // highlight, and reading the colour back gives that word again.
            PDFHighlight highlight = new PDFHighlight { X1 = "1", Y1 = "2", X2 = "3", Y2 = "4", color_code = "underline", selectedtext = "x" };

            string xfdf = parser.GetHighlightXfdfString(highlight, "id-2", 1);

            Assert.Contains("<underline ", xfdf);
            Assert.Equal("underline", parser.GetColorFromXfdf(xfdf));
        }

        [Fact]
        public void HexColourIsSplitIntoChannels()
        {
            // Each pair of hex digits becomes one channel: FF → 255, 80 → 128, 00 → 0.
            Assert.Equal(new[] { 255, 128, 0 }, parser.HexToColor("#FF8000"));
        }
    }
}
