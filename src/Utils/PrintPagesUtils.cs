using System;
using System.Globalization;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// The page arithmetic of the PDF print allowance.
    /// </summary>
    public static class PrintPagesUtils
    {
        /// <summary>
        /// The page number typed in a print range box, or 0 when the text is not a whole number.
        /// </summary>
        public static int numberValidation(string text)
        {
            int number;
            if (int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            return 0;
        }

        /// <summary>
        /// The pages a percentage of the book allows, rounded down so the allowance is never
        /// passed: 10 percent of 95 pages is 9. A percentage that is not a number allows none.
        /// </summary>
        public static int getPercentageToPages(int totalPages, string percentage)
        {
            double value;
            if (!double.TryParse(percentage, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return 0;
            }
            return (int)Math.Floor(totalPages * value / 100.0);
        }

        /// <summary>
        /// The share of the book, in percent, that a number of pages is: 25 of 200 pages is 12.5.
        /// </summary>
        public static float getPagesToPercentage(int totalPages, int pages)
        {
            if (totalPages == 0)
            {
                return 0;
            }
            return pages * 100f / totalPages;
        }
    }
}
