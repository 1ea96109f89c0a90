/*
 * Writes every report summary worksheet of a workbook to its own UTF-8 CSV file in one output
 * folder, named from a prefix and the sheet name. The constructor only stores the prefix and the
 * folder. Generate does all the work and reports the outcome as a ReturnCode rather than throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Solbetec;

namespace SecurityAssessmentTool.ReportSummary
{
    /// <summary>
    /// Writes each worksheet of a workbook as &lt;prefix&gt;_&lt;sheet name&gt;.csv in the output folder.
    /// </summary>
    public class CsvFilesReport
    {
        private readonly string prefixName;
        private readonly string outputFolder;

        public CsvFilesReport(string prefixName, string outputFolder)
        {
            this.prefixName = prefixName;
            this.outputFolder = outputFolder;
        }

        /// <summary>
        /// Failures are logged and returned as Error, as in ExcelReport.
        /// </summary>
        public ReturnCode Generate(Workbook workbook)
        {
            try
            {
                Logger.TraceInfo("Generating CSV files report");
                foreach (var worksheet in workbook.ReportSummaryWorksheets)
                {
                    // Each row becomes the list of its cells' Value texts, in sheet order, and
                    // CsvFile does the quoting.
                    var rows = worksheet.Data.Select(row => row.Select(cell => cell.Value).ToList()).ToList();
                    // Sheet names go into the file name as they are, so prefix Report_A and sheet
                    // Summary give Report_A_Summary.csv.
                    var fileName = Path.Combine(outputFolder, $"{prefixName}_{worksheet.Name}.csv");
                    // An existing file of the same name is overwritten.
                    File.WriteAllText(fileName, new CsvFile(rows).ToString(), Encoding.UTF8);
                }
                Logger.TraceInfo("CSV files saved to " + outputFolder);
                return ReturnCode.Success;
            }
            catch (Exception e)
            {
                // A failure stops at the sheet that raised it, and files already written stay in
                // the folder.
                Logger.TraceError("Failed to create CSV files: ", e);
                return ReturnCode.Error;
            }
        }
    }
}
