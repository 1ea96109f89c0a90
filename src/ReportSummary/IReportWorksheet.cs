using System.Collections.Generic;

namespace SecurityAssessmentTool.ReportSummary
{
    /// <summary>
    /// A named sheet whose data is a list of rows, each row a list of cells.
    /// </summary>
    public interface IReportWorksheet
    {
        string Name { get; set; }

        List<List<Cell>> Data { get; set; }
    }
}
