/*
 * Turns an array of PowerShell result objects into worksheet rows, and defines Cell, the unit of
 * every worksheet row. The column titles come from the first object's property names. Each object
 * then becomes one row of its property values in the order of its own properties. Oversized
 * results are only traced to the log and kept unchanged.
 */
using System.Collections.Generic;
using System.Management.Automation;
using SecurityAssessmentTool.Common;

namespace SecurityAssessmentTool.ReportSummary
{
    /// <summary>
    /// Value is the text shown; HyperlinkToSheet is a separate field that this constructor never
    /// sets.
    /// </summary>
    public class Cell
    {
        public string Value { get; set; }
        public string HyperlinkToSheet { get; set; }
    }

    public class IndicatorOutput : IReportWorksheet
    {
        public IndicatorOutput(string name, PSObject[] resultObjects)
        {
            Name = name;

            List<Cell> header = new List<Cell>();
            List<List<Cell>> rows = new List<List<Cell>>();
            
            // Only the first object gives the column titles, so the array must hold at least one
            // object, and rows line up with the header only when every object lists its properties
            // in that same order.
            foreach (PSPropertyInfo property in resultObjects[0].Properties)
            {
                header.Add(new Cell{Value = property.Name});
            }
            // Exceeding the Excel row limit is only logged; every row is still added below.
            if (resultObjects.Length > SATConsts.MaxExcelRowsLength)
            {
                Solbetec.Logger.TraceInfo($"Number of results: {resultObjects.Length}");
            }
            foreach (PSObject resultObject in resultObjects)
            {
                List<Cell> row = new List<Cell>();
                foreach (PSPropertyInfo property in resultObject.Properties)
                {
                    if (property.Value != null)
                    {
                        string valueToAdd = property.Value.ToString();
                        row.Add(new Cell { Value = valueToAdd });
                        // An over-long value is logged but added in full, without truncation.
                        if (valueToAdd.Length > SATConsts.MaxExcelCellStringLength)
                        {
                            Solbetec.Logger.TraceInfo($"Attribute: {property.Name}, value length of {valueToAdd.Length}");
                        }
                    }
                    else
                    {
                        // A null property still gets an empty cell so the later columns keep their
                        // positions.
                        row.Add(new Cell { Value = string.Empty });
                    }
                }

                rows.Add(row);
            }

            Data = new List<List<Cell>> { header };
            Data.AddRange(rows);
        }

        public List<List<Cell>> Data { get; set; }
        public string Name { get; set; }
    }
}
