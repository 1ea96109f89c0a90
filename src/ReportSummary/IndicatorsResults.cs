/*
 * Builds the rows of the Indicators results worksheet from a ReportModel: a header row, then one
 * row per indicator across all categories in TotalReportCategories. The column set varies with the
 * edition's ShowAttackWindow flag and with the security-framework tags found on the indicators.
 * The header row and every data row therefore apply the same conditions in the same order to keep
 * the columns aligned. Result cells of indicators that have result objects link to the
 * per-indicator worksheets that Workbook creates under the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SecurityAssessmentTool.Common.Utils;
using SecurityAssessmentTool.ResultsStore;
using SecurityAssessmentTool.ResultsStore.Common;

namespace SecurityAssessmentTool.ReportSummary
{
    public class IndicatorsResults : IReportWorksheet
    {
        #region C'tor
        public IndicatorsResults(ReportModel model)
        {
            Name = "Indicators results";
            Data = new List<List<Cell>>();

            var headersRowCells = new List<Cell> { new Cell { Value = "ShortName" }, new Cell { Value = "Name" }, new Cell { Value = "Target" } };
            // Each data row repeats this ShowAttackWindow check, and the one for the Results in
            // Window column further down.
            if (model.Edition.ShowAttackWindow)
            {
                headersRowCells.Add(new Cell { Value = "Built-In" });
            }
            headersRowCells.Add(new Cell { Value = "Status" });
            headersRowCells.Add(new Cell { Value = "Runtime" });
            headersRowCells.Add(new Cell { Value = "Score" });
            headersRowCells.Add(new Cell { Value = "Severity" });
            headersRowCells.Add(new Cell { Value = "Weight" });
            headersRowCells.Add(new Cell { Value = "Category" });

            // A framework whose largest tag list has one tag gets one column named after it, and
            // one with n tags gets Name_1 to Name_n. A framework with zero tags gets no column.
            // For example, a framework F seen with at most 3 tags adds F_1, F_2 and F_3.
            GetMaxTagsPerFramework(model, out Dictionary<string, int> maxTagsPerFramework);
            foreach (KeyValuePair<string, int> framework in maxTagsPerFramework)
            {
                if (framework.Value == 1)
                {
                    headersRowCells.Add(new Cell { Value = framework.Key });
                }
                else
                {
                    for (int i = 1; i <= framework.Value; i++)
                    {
                        string cellHeaderName = string.Format("{0}_{1}", framework.Key, i);
                        headersRowCells.Add(new Cell { Value = cellHeaderName });
                    }
                }
            }

            headersRowCells.Add(new Cell { Value = "Description" });
            headersRowCells.Add(new Cell { Value = "Likelihood of compromise" });
            headersRowCells.Add(new Cell { Value = "Result message" });
            headersRowCells.Add(new Cell { Value = "Number of results" });
            headersRowCells.Add(new Cell { Value = "Result" });
            if (model.Edition.ShowAttackWindow)
            {
                headersRowCells.Add(new Cell { Value = "Results in Window" });
            }
            headersRowCells.Add(new Cell { Value = "Remediation" });
            Data.Add(headersRowCells);

            foreach (KeyValuePair<ResCategory, List<ResIndicator>> category in model.TotalReportCategories)
            {
                ResCategory resCategory = category.Key;

                foreach (ResIndicator indicator in category.Value)
                {
                    // The Target cell shows the single target, or Hybrid when there are two or
                    // more.
                    var row = new List<Cell>
                    {
                        new Cell { Value = indicator.ShortName.ToString() },
                        new Cell { Value = indicator.Name },
                        new Cell { Value = indicator.Targets.Count < 2 ? indicator.Targets.FirstOrDefault().ToString() : "Hybrid" }
                    };

                    if (model.Edition.ShowAttackWindow)
                    {
                        row.Add(new Cell { Value = indicator.CustomIndicator ? "No" : "Yes" });
                    }
                    
                    row.Add(new Cell { Value = ReportWriterHelper.GetIndicatorStatusText(indicator) });
                    // The elapsed TimeSpan is printed as hours, minutes, seconds and hundredths,
                    // so a run of 1 minute 5.25 seconds gives 00:01:05:25.
                    row.Add(new Cell { Value = string.Format(@"{0:hh\:mm\:ss\:ff}", indicator.CompletionTime - indicator.StartTime) });
                    row.Add(new Cell { Value = ReportWriterHelper.GetIndicatorScore(indicator).ToString() });
                    row.Add(new Cell { Value = indicator.Severity.ToString() });
                    row.Add(new Cell { Value = indicator.Weight.ToString() });
                    row.Add(new Cell { Value = resCategory.Name });
                    
                    // Walks the same dictionary as the header loop, so the tag cells fall in the
                    // same order. Each framework takes exactly its maximum number of cells: the
                    // indicator's tags, then empty padding. With a maximum of 3 for F, an
                    // indicator with one F tag gets that tag and two empty cells, and an indicator
                    // without F gets three empty cells.
                    foreach (var framework in maxTagsPerFramework)
                    {
                        // Find returns the first framework with that name. A null
                        // SecurityFrameworks list leaves indicatorFramework null, so the row gets
                        // padding only.
                        var indicatorFramework = indicator.SecurityFrameworks?.Find(x => x.Name == framework.Key);
                        int emptyTagSlots = framework.Value;

                        if (indicatorFramework?.Tags != null)
                        {
                            foreach (string tag in indicatorFramework.Tags)
                            {
                                row.Add(new Cell { Value = tag });
                                emptyTagSlots--;
                            }
                        }
                        
                        for (int i = 0; i < emptyTagSlots; i++)
                        {
                            row.Add(new Cell { Value = string.Empty});    
                        }
                    }
                    
                    row.Add(new Cell { Value = Common.Converters.HtmlToPlainTextConverter.HtmlToPlainText(indicator.Description) });
                    row.Add(new Cell { Value = Common.Converters.HtmlToPlainTextConverter.HtmlToPlainText(indicator.LikelihoodOfCompromise) });
                    string resultMessage = indicator.ExecutionResult != null ? indicator.ExecutionResult.ResultMessage : string.Empty;
                    row.Add(new Cell { Value = resultMessage });
                    // Zero when there is no execution result or no result objects. This count
                    // decides whether the Result cell links to a worksheet.
                    int resultsCount = indicator.ExecutionResult != null && indicator.ExecutionResult.ResultObjects != null ? indicator.ExecutionResult.ResultObjects.Length : 0;
                    row.Add(new Cell { Value = resultsCount.ToString() });
                    string resultsWorksheetName = ReportWriterHelper.GetIndicatorResultsWorksheetName(indicator);
                    
                    // Workbook names the indicator's output sheet with the same
                    // GetIndicatorResultsWorksheetName call, under the same condition of more than
                    // zero result objects, so the link target exists.
                    row.Add(resultsCount > 0 ?
                        new Cell { Value = resultsWorksheetName, HyperlinkToSheet = resultsWorksheetName } : new Cell { Value = string.Empty });

                    if (model.Edition.ShowAttackWindow)
                    {
                        if (resultsCount > 0)
                        {
                            bool isAttackWindowFeatureSupported = indicator.ExecutionResult.ResultObjects.Any(obj =>
                                obj.Properties.Any(prop => prop.Name == "EventTimestamp" && prop.Value != null));

                            // Make the analysis only for indicators with the EventTimestamp option
                            if (isAttackWindowFeatureSupported)
                            {
                                // Counts InAttackWindow properties whose text is exactly True
                                // across all result objects. Yes requires that count to equal the
                                // number of results, so 4 results with 3 inside the window give
                                // No. Indicators without a timestamp get N/A, and those without
                                // results get an empty cell.
                                var inAttackWindowCount = indicator.ExecutionResult.ResultObjects.Sum(
                                    obj => obj.Properties.Count(p =>
                                        p.Name == "InAttackWindow" && p.Value != null && p.Value.ToString() ==
                                        "True"));

                                row.Add(new Cell { Value = inAttackWindowCount == resultsCount ? "Yes" : "No" });
                            }
                            else
                            {
                                row.Add(new Cell { Value = "N/A" });
                            }
                        }
                        else
                        {
                            row.Add(new Cell { Value = string.Empty });
                        }
                    }

                    // Remediation is the last column, and it is empty when there is no execution
                    // result or no remediation text.
                    row.Add(new Cell { Value = indicator.ExecutionResult != null && indicator.ExecutionResult.Remediation != null ? indicator.ExecutionResult.Remediation : string.Empty });
                    Data.Add(row);
                }
            }
        }
        #endregion
        public List<List<Cell>> Data { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Records, for each framework name on any indicator, the largest tag count seen. The first
        /// sighting stores its count, or 0 when Tags is null, and later sightings can only raise
        /// it. Frameworks with a null name are skipped. The header loop and the row loop in the
        /// constructor both read this dictionary.
        /// </summary>
        private void GetMaxTagsPerFramework(ReportModel model, out Dictionary<string, int> maxTagsPerFramework)
        {
            maxTagsPerFramework = new Dictionary<string, int>();
            foreach (KeyValuePair<ResCategory, List<ResIndicator>> category in model.TotalReportCategories)
            {
                foreach (ResIndicator indicator in category.Value)
                {
                    if (indicator.SecurityFrameworks != null)
                    {
                        foreach (var framework in indicator.SecurityFrameworks)
                        {
                            if (framework.Name != null)
                            {
                                if (maxTagsPerFramework.TryGetValue(framework.Name, out int frameworkMaxTags))
                                {
                                    // When Tags is null the lifted comparison is false, so a null
                                    // tag list never changes the stored maximum.
                                    if (frameworkMaxTags < framework.Tags?.Count)
                                    {
                                        maxTagsPerFramework[framework.Name] = framework.Tags.Count;
                                    }
                                }
                                else
                                {
                                    int frameworkTagsCount = framework.Tags == null ? 0 : framework.Tags.Count;
                                    maxTagsPerFramework.Add(framework.Name, frameworkTagsCount);    
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
