/*
 * Contract for adding worksheets, each given as rows of cells, and saving to a file name.
 */
using System.Collections.Generic;

namespace SecurityAssessmentTool.ReportSummary.Excel
{
    public interface IExcelDocument
    {
        void AddWorksheet(string sheetName, List<List<Cell>> sheetData);

        void Save(string filename);
    }
}
