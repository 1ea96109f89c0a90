using System;
using System.IO;
using System.Linq;
using Solbetec;
using SecurityAssessmentTool.Common.Utils;

namespace SecurityAssessmentTool.ReportSummary.Excel
{
    /// <summary>
    /// Excel report class
    /// generate Excel report using workbook object
    /// </summary>
    public class ExcelReport
    {
        private IExcelDocument _doc;
        /// <summary>
        /// non testable constructor for Excel report 
        /// </summary>
        /// <param name="fullName">should include path</param>
        public ExcelReport(string fullName) : this(fullName, new ExcelDocument())
        {
        }
        /// <summary>
        /// All in one constructor (use factory method to create specific object)
        /// </summary>
        /// <param name="fullName">path to the new Excel report</param>
        public ExcelReport(string fullName, IExcelDocument doc)
        {
            Name = fullName;
            _doc = doc;
        }
        public string Name { get; }

        /// <summary>
        /// Generate an Excel report
        /// </summary>
        /// <param name="workbook">Workbook object</param>
        /// <returns>return code indicates success or failure</returns>
        public ReturnCode Generate(Workbook workbook)
        {
            var returnCode = ReturnCode.Success;
            try
            {
                Logger.TraceInfo("Generating excel report");
                // These checks sit inside the try, so a missing name or document is logged and
                // returned as Error rather than thrown to the caller. A null workbook ends the
                // same way.
                if (string.IsNullOrEmpty(Name))
                {
                    throw new Exception("Report name is not set");
                }
                if (_doc == null)
                {
                    throw new Exception("Document interface is null");
                }
                foreach (var currentWorksheet in workbook.ReportSummaryWorksheets)
                {
                    // Hyperlink targets go through the same shortening as worksheet names, so each
                    // link still matches the name its target sheet is saved under.
                    var lines = currentWorksheet.Data.Select(
                        dataline => dataline.Select(
                            cell => new Cell()
                            {
                                Value = cell.Value,
                                HyperlinkToSheet = ReportWriterHelper.GetMaxLengthExcelSheetName(cell.HyperlinkToSheet)
                            }).ToList()).ToList();
                    _doc.AddWorksheet(ReportWriterHelper.GetMaxLengthExcelSheetName(currentWorksheet.Name), lines);
                }
                // Save runs only after every worksheet has been added, so a failure on any sheet
                // skips saving.
                _doc.Save(Name);
                Logger.TraceInfo("Excel report saved to " + Name);
            }
            catch (Exception e)
            {
                Logger.TraceError("Failed to create Excel document: ", e);
                returnCode = ReturnCode.Error;
            }
            return returnCode;
        }

        /// <summary>
        /// delete the file created under this path 
        /// </summary>
        public void Delete()
        {
            // A missing file, or a null or empty Name, makes this a no-op.
            if (File.Exists(Name))
            {
                File.Delete(Name);
            }
        }
    }
}
