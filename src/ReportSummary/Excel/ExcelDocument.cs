/*
 * Holds worksheets as rows of Cell values keyed by sheet name and writes them to an .xlsx file
 * with the DevExpress export API. AddWorksheet fills the dictionary. Save then creates one sheet
 * per entry, styles each sheet's first row as a heading, and turns cells that name a target sheet
 * into internal links.
 */
using System.Collections.Generic;
using System.IO;
using DevExpress.Export.Xl;

namespace SecurityAssessmentTool.ReportSummary.Excel
{
    public class ExcelDocument : IExcelDocument
    {
        #region C'tor

        public ExcelDocument()
        {
            Worksheets = new Dictionary<string, List<List<Cell>>>();
        }

        #endregion

        #region API

        public Dictionary<string, List<List<Cell>>> Worksheets { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException when a sheet with the same name was already
        /// added.
        /// </summary>
        public void AddWorksheet(string sheetName, List<List<Cell>> sheetData)
        {
            Worksheets.Add(sheetName, sheetData);
        }

        /// <summary>
        /// FileMode.Create overwrites any existing file at that path.
        /// </summary>
        public void Save(string filename)
        {
            var xlExporter = XlExport.CreateExporter(XlDocumentFormat.Xlsx);
            bool isFirstRow = false;

            using (var fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
            {
                using (var xlDocument = xlExporter.CreateDocument(fs))
                {
                    foreach (var sheetRows in Worksheets)
                    {
                        using (var sheet = xlDocument.CreateSheet())
                        {
                            sheet.Name = sheetRows.Key;
                            // Reset for every sheet, so that each sheet's first row gets the
                            // heading style and not just the first row of the workbook.
                            isFirstRow = true;

                            foreach (var row in sheetRows.Value)
                            {
                                using (var xlRow = sheet.CreateRow())
                                {
                                    foreach (var cell in row)
                                    {
                                        using (var xlCell = xlRow.CreateCell())
                                        {
                                            xlCell.Value = cell.Value;

                                            if (isFirstRow)
                                            {
                                                xlCell.Formatting = XlCellFormatting.Heading4;
                                            }

                                            // Applied after the heading style, so a linked cell in
                                            // the first row shows as a hyperlink rather than a
                                            // heading.
                                            if (!string.IsNullOrEmpty(cell.HyperlinkToSheet))
                                            {
                                                xlCell.Formatting = XlCellFormatting.Hyperlink;
                                                var hyperlink = new XlHyperlink();
                                                hyperlink.Reference = new XlCellRange(new XlCellPosition(xlCell.ColumnIndex, xlCell.RowIndex));
                                                // For a target named Results the URI is
                                                // #'Results'!A1, a link inside the workbook to that
                                                // sheet's top-left cell. The quotes allow spaces in
                                                // the sheet name.
                                                hyperlink.TargetUri = "#'" + cell.HyperlinkToSheet + "'!A1";
                                                sheet.Hyperlinks.Add(hyperlink);
                                            }
                                        }

                                    }
                                }

                                isFirstRow = false;
                            }
                        }
                    }
                }
            }
        } 
        #endregion

    }
}
