using System.Collections.Generic;
using System.Linq;

namespace SecurityAssessmentTool.ReportSummary
{
    /// <summary>
    /// Rows of a CSV file: the first row holds the column names.
    /// </summary>
    public class CsvFile
    {
        public CsvFile(List<List<string>> content)
        {
            Content = content;
        }

        public List<List<string>> Content { get; }

        /// <summary>
        /// The rows as CSV text (RFC 4180 quoting).
        /// </summary>
        public override string ToString()
        {
            return string.Concat(Content.Select(row => string.Join(",", row.Select(Quote)) + "\r\n"));
        }

        private static string Quote(string value)
        {
            value = value ?? string.Empty;
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
