using WinOfflineReader.Utils;
using Xunit;

namespace WinOfflineReader.Tests
{
    /// <summary>
    /// The page rules of the PDF print allowance (PdfView.printValidation and the print range
    /// boxes).
    /// </summary>
    public class PdfTests
    {
        [Theory]
        [InlineData(95, "10", 9)]
        [InlineData(200, "12.5", 25)]
        // A percentage that is not a number allows no pages.
        [InlineData(300, "", 0)]
        [InlineData(300, "ten", 0)]
        public void PercentageAllowanceBecomesWholePagesRoundedDown(int pages, string percentage, int allowed)
        {
            Assert.Equal(allowed, PrintPagesUtils.getPercentageToPages(pages, percentage));
        }

        [Theory]
        [InlineData("12", 12)]
        [InlineData("-3", 0)]
        [InlineData("4a", 0)]
        [InlineData("99999999999", 0)]
        public void RangeBoxTakesOnlyAWholePageNumber(string text, int page)
        {
            Assert.Equal(page, PrintPagesUtils.numberValidation(text));
        }
    }
}
