// Stand-in for OpenHtmlToPdf (HTML to PDF renderer): written from this project's callers, writes the text of the HTML as a plain PDF.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace OpenHtmlToPdf
{
    public static class Pdf
    {
        public static PdfDocument From(string html)
        {
            return new PdfDocument(html);
        }
    }

    /// <summary>
    /// Renders only the text of the HTML, without layout, styles or images: PDF 1.4, A4 pages, 9 pt Helvetica.
    /// </summary>
    public class PdfDocument
    {
        private const int LineChars = 90;
        private const int PageLines = 66;
        private readonly string html;

        internal PdfDocument(string html)
        {
            this.html = html;
        }

        public byte[] Content()
        {
            var pages = GetLines().Chunk(PageLines).ToList();
            if (pages.Count == 0)
            {
                pages.Add(new string[0]);
            }

            var kids = string.Join(" ", pages.Select((page, i) => $"{4 + 2 * i} 0 R"));
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                $"<< /Type /Pages /Kids [{kids}] /Count {pages.Count} >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>"
            };
            foreach (var page in pages)
            {
                var content = new StringBuilder("BT /F1 9 Tf 11 TL 50 811 Td\n");
                foreach (var line in page)
                {
                    content.Append('(').Append(Escape(line)).Append(") '\n");
                }
                content.Append("ET");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {objects.Count + 2} 0 R >>");
                objects.Add($"<< /Length {content.Length} >>\nstream\n{content}\nendstream");
            }

            // Every character is Latin-1, one byte each, so string positions are the byte offsets of the xref table.
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            foreach (var body in objects)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{offsets.Count} 0 obj\n{body}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append($"{offset:D10} 00000 n \n");
            }
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// The text of the HTML, one block element a line, each wrapped at word breaks to LineChars.
        /// </summary>
        private IEnumerable<string> GetLines()
        {
            var text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"<(script|style|head)\b.*?</\1\s*>|<!--.*?-->", string.Empty, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<(br|/?p|/div|/h\d|/li|/tr|/table)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</t[dh]\s*>", " ", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Replace('\u00A0', ' ');

            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                var rest = line;
                while (rest.Length > LineChars)
                {
                    int cut = rest.LastIndexOf(' ', LineChars);
                    cut = cut > 0 ? cut : LineChars;
                    yield return rest.Substring(0, cut);
                    rest = rest.Substring(cut).TrimStart();
                }
                yield return rest;
            }
        }

        /// <summary>
        /// Characters outside Latin-1 become '?'; backslashes and parentheses are escaped.
        /// </summary>
        private static string Escape(string line)
        {
            var text = new string(line.Select(c => c > '\u00FF' ? '?' : c).ToArray());
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
