using System.Net;
using System.Text.RegularExpressions;

namespace WinOfflineReader.Utils
{
    /// <summary>
    /// Turns the HTML descriptions the server sends into plain text for the shelf.
    /// </summary>
    public static class ConvertToPlainText
    {
        /// <summary>
        /// Drops script and style blocks and every tag, decodes entities and collapses white
        /// space, so "&lt;p&gt;Salt &amp;amp; pepper&lt;/p&gt;&lt;p&gt;B&lt;/p&gt;" becomes "Salt &amp; pepper B". A null
        /// description gives "".
        /// </summary>
        public static string StripHTML(string html)
        {
            if (html == null)
            {
                return "";
            }
            string text = Regex.Replace(html, @"<(script|style)\b[^>]*>.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", " ");
            text = WebUtility.HtmlDecode(text);
            text = Regex.Replace(text, @"\s+", " ");
            return text.Trim();
        }
    }
}
