using System.Net;
using System.Text.RegularExpressions;

namespace SecurityAssessmentTool.Common.Converters
{
    public static class HtmlToPlainTextConverter
    {
        /// <summary>
        /// Line breaks for &lt;br/&gt; and block ends, tags dropped, entities decoded (&amp;nbsp; as a space). Null gives an
        /// empty string.
        /// </summary>
        public static string HtmlToPlainText(this string html)
        {
            if (html == null)
            {
                return string.Empty;
            }
            var text = Regex.Replace(html, @"<br\s*/?>|</(p|div|li|tr|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(text).Replace('\u00A0', ' ').Trim();
        }
    }
}
