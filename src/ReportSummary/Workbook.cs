/*
 * Assembles the report's worksheets for a ReportModel: the assessment summary, the indicators
 * results sheet, and then one output sheet per indicator that returned result objects, in category
 * order.
 */
using System.Collections.Generic;
using SecurityAssessmentTool.Common.Utils;
using Solbetec;

namespace SecurityAssessmentTool.ReportSummary
{
    public class Workbook
    {
        public Workbook()
        {
            ReportSummaryWorksheets = new List<IReportWorksheet>();
        }

        public List<IReportWorksheet> ReportSummaryWorksheets { get; set; }

        public void CreateWorksheets(ReportModel reportModel)
        {
            ReportSummaryWorksheets.Add(new AssessmentSummary(reportModel));
            ReportSummaryWorksheets.Add(new IndicatorsResults(reportModel));

            foreach (var category in reportModel.TotalReportCategories)
            {
                foreach (var indicator in category.Value)
                {
                    // Uses the same condition as the Result hyperlink in IndicatorsResults, so
                    // every link there has a sheet of the same name to point to.
                    if (indicator.ExecutionResult?.ResultObjects?.Length > 0)
                    {
                        Logger.TraceInfo("Creating a worksheet for the indicator - " + indicator.Name);
                        var sheetName = ReportWriterHelper.GetIndicatorResultsWorksheetName(indicator);
                        ReportSummaryWorksheets.Add(new IndicatorOutput(sheetName, indicator.ExecutionResult.ResultObjects));
                    }
                }
            }
        }
    }

}
