using SecurityAssessmentTool.Common.Utils;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SecurityAssessmentTool.Common.Converters
{
    /// <summary>
    /// Shows HTML text in a RichTextBox through the attached property Html: &lt;br/&gt; breaks the line, &lt;/p&gt;, &lt;/div&gt;,
    /// &lt;/li&gt; and headings end the paragraph, &lt;b&gt;, &lt;strong&gt; and headings are bold, &lt;a href&gt; is a link opened
    /// in the browser, entities are decoded and other tags are dropped.
    /// </summary>
    public static class HtmlToFlowDocumentConverter
    {
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached("Html", typeof(string), typeof(HtmlToFlowDocumentConverter),
            new PropertyMetadata(null, (d, e) => ((RichTextBox)d).Document = ToFlowDocument((string)e.NewValue)));

        public static string GetHtml(DependencyObject target) => (string)target.GetValue(HtmlProperty);

        public static void SetHtml(DependencyObject target, string value) => target.SetValue(HtmlProperty, value);

        /// <summary>
        /// The tags and texts in order: a tag as its lower-case name ("/b" when closing) with its href, a text with a null
        /// name, its whitespace runs made one space and its entities decoded (&amp;nbsp; stays a no-break space).
        /// </summary>
        public static IEnumerable<(string Tag, string Text)> Tokenize(string html)
        {
            foreach (Match match in Regex.Matches(html ?? string.Empty, @"<(/?\w*)[^>]*?(?:href=""([^""]*)""[^>]*)?>|[^<]+"))
            {
                yield return match.Value[0] == '<'
                    ? (match.Groups[1].Value.ToLowerInvariant(), match.Groups[2].Value)
                    : (null, WebUtility.HtmlDecode(Regex.Replace(match.Value, @"\s+", " ")));
            }
        }

        private static FlowDocument ToFlowDocument(string html)
        {
            var document = new FlowDocument(new Paragraph());
            Hyperlink link = null;
            bool bold = false;
            foreach ((string tag, string text) in Tokenize(html))
            {
                var paragraph = (Paragraph)document.Blocks.LastBlock;
                InlineCollection inlines = link?.Inlines ?? paragraph.Inlines;
                if (tag == null)
                {
                    // Spaces that only indent the HTML source do not start a paragraph.
                    inlines.Add(new Run(paragraph.Inlines.Count == 0 ? text.TrimStart(' ') : text) { FontWeight = bold ? FontWeights.Bold : FontWeights.Normal });
                }
                else if (tag == "br")
                {
                    inlines.Add(new LineBreak());
                }
                else if (tag == "a")
                {
                    link = new Hyperlink { NavigateUri = new Uri(text) };
                    link.RequestNavigate += (sender, e) => SATCommonMethods.HyperlinkNavigate(e.Uri);
                    paragraph.Inlines.Add(link);
                }
                else if (tag == "/a")
                {
                    link = null;
                }
                else if (Regex.IsMatch(tag, @"^/?(b|strong|h\d)$"))
                {
                    bold = tag[0] != '/';
                }

                if (tag != null && Regex.IsMatch(tag, @"^/(p|div|li|h\d)$"))
                {
                    document.Blocks.Add(new Paragraph());
                }
            }

            return document;
        }
    }
}
