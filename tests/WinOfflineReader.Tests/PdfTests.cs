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
        [Fact]
        public void PercentageAllowanceBecomesWholePagesRoundedDown()
        {
            Assert.Equal(9, PrintPagesUtils.getPercentageToPages(95, "10"));
            Assert.Equal(25, PrintPagesUtils.getPercentageToPages(200, "12.5"));
        }

        [Theory]
        [InlineData("")]
        [InlineData("ten")]
        public void PercentageThatIsNotANumberAllowsNoPages(string percentage)
        {
            Assert.Equal(0, PrintPagesUtils.getPercentageToPages(300, percentage));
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
