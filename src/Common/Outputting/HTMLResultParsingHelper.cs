/*
 * Flattens assessment results into five-cell text rows for HTML output. Each category gives one
 * row, followed by one row for each indicator whose CategoryID equals that category's ID.
 */
using SecurityAssessmentTool.ResultsStore;
using System.Collections.Generic;
using System.Management.Automation;

namespace SecurityAssessmentTool.Common.Outputting
{
    public class Row : List<string>
    {
        public string LineText { get; set; }
    }

    public class HTMLResultParsingHelper
    {
        #region AD

        public static IEnumerable<Row> ResultsToRowsParser(List<ResCategory> categoriesResult, List<ResIndicator> indicatorsResult)
        {

            var rows = new List<Row>();

            // With categories A (ID 1) and B (ID 2) and indicators x (1), y (2) and z (1), the
            // rows come out as A, x, z, B, y. An indicator that matches no category gives no row.
            foreach (var categoryRes in categoriesResult)
            {
                // The two empty cells keep category rows as wide as indicator rows, which use
                // those cells for result text and remediation.
                Row analysedCategoryRow = new Row
                {
                    categoryRes.Name,
                    categoryRes.Description,
                    categoryRes.Score.ToString(),
                    string.Empty,
                    string.Empty
                };
                rows.Add(analysedCategoryRow);
                var children = indicatorsResult.FindAll(i => i.CategoryID == categoryRes.ID);

                foreach (var node in children)
                {
                    Row analysedIndicatorRow = new Row
                    {
                        node.Name,
                        node.Description,
                        node.ExecutionResult.Score.ToString(),
                        ResultObjectToStringParser(node.ExecutionResult.ResultObjects),
                        node.ExecutionResult.Remediation
                    };
                    rows.Add(analysedIndicatorRow);
                }
            }

            return rows;
        }

        private static string ResultObjectToStringParser(PSObject[] resultObjects)
        {
            return "Parsed result object which was returned from script.";
        }
        #endregion
    }
}
