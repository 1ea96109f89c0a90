// Stand-in for the DevExpress Excel export API (DevExpress.Export.Xl): written from this project's callers, writes the .xlsx with ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;

namespace DevExpress.Export.Xl
{
    public enum XlDocumentFormat
    {
        Xlsx
    }

    public interface IXlExporter
    {
        IXlDocument CreateDocument(Stream stream);
    }

    public interface IXlDocument : IDisposable
    {
        IXlSheet CreateSheet();
    }

    public interface IXlSheet : IDisposable
    {
        string Name { get; set; }
        IList<XlHyperlink> Hyperlinks { get; }
        IXlRow CreateRow();
    }

    public interface IXlRow : IDisposable
    {
        IXlCell CreateCell();
    }

    public interface IXlCell : IDisposable
    {
        int ColumnIndex { get; }
        int RowIndex { get; }
        string Value { get; set; }
        XlCellFormatting Formatting { get; set; }
    }

    /// <summary>
    /// Zero-based column and row of a cell.
    /// </summary>
    public struct XlCellPosition
    {
        public XlCellPosition(int column, int row)
        {
            Column = column;
            Row = row;
        }

        public int Column { get; }
        public int Row { get; }
    }

    public class XlCellRange
    {
        public XlCellRange(XlCellPosition topLeft)
        {
            TopLeft = topLeft;
        }

        public XlCellPosition TopLeft { get; }
    }

    /// <summary>
    /// TargetUri "#'Sheet'!A1" links inside the workbook.
    /// </summary>
    public class XlHyperlink
    {
        public XlCellRange Reference { get; set; }
        public string TargetUri { get; set; }
    }

    public class XlCellFormatting
    {
        private readonly Action<IXLFont> apply;

        private XlCellFormatting(Action<IXLFont> apply)
        {
            this.apply = apply;
        }

        /// <summary>
        /// These presets set only the font (bold or underline with a fixed colour), while the
        /// DevExpress presets apply Excel's built-in Heading 4 and Hyperlink cell styles.
        /// </summary>
        public static XlCellFormatting Heading4 { get; } = new XlCellFormatting(f => f.SetBold().Font.SetFontColor(XLColor.FromHtml("#44546A")));
        public static XlCellFormatting Hyperlink { get; } = new XlCellFormatting(f => f.SetUnderline().Font.SetFontColor(XLColor.FromHtml("#0563C1")));

        internal void ApplyTo(IXLCell cell)
        {
            apply(cell.Style.Font);
        }
    }

    public static class XlExport
    {
        public static IXlExporter CreateExporter(XlDocumentFormat format)
        {
            // The format is ignored and the workbook is always written as .xlsx, whereas
            // DevExpress also exports other formats such as Xls and Csv.
            return new Exporter();
        }

        private class Exporter : IXlExporter
        {
            public IXlDocument CreateDocument(Stream stream)
            {
                return new Document(stream);
            }
        }

        /// <summary>
        /// The workbook is written to the stream when the document is disposed.
        /// </summary>
        private class Document : IXlDocument
        {
            private readonly Stream stream;
            private readonly XLWorkbook workbook = new XLWorkbook();

            public Document(Stream stream)
            {
                this.stream = stream;
            }

            public IXlSheet CreateSheet()
            {
                return new Sheet(workbook.AddWorksheet());
            }

            public void Dispose()
            {
                workbook.SaveAs(stream);
                workbook.Dispose();
            }
        }

        private class Sheet : IXlSheet
        {
            private readonly IXLWorksheet worksheet;

            public Sheet(IXLWorksheet worksheet)
            {
                this.worksheet = worksheet;
            }

            public string Name
            {
                get => worksheet.Name;
                set => worksheet.Name = value;
            }

            public IList<XlHyperlink> Hyperlinks { get; } = new List<XlHyperlink>();

            public int RowCount { get; set; }

            public IXlRow CreateRow()
            {
                return new Row(this, worksheet.Row(RowCount + 1));
            }

            /// <summary>
            /// Hyperlinks are set once all cells are written; "#" marks a link inside the workbook.
            /// </summary>
            public void Dispose()
            {
                foreach (var hyperlink in Hyperlinks)
                {
                    var position = hyperlink.Reference.TopLeft;
                    // ClosedXML takes a string here as an address inside the workbook, so every
                    // target becomes an internal link, even one without a leading '#', which
                    // DevExpress treats as an external address.
                    worksheet.Cell(position.Row + 1, position.Column + 1).SetHyperlink(new XLHyperlink(hyperlink.TargetUri.TrimStart('#')));
                }
            }
        }

        private class Row : IXlRow
        {
            private readonly Sheet sheet;
            private readonly IXLRow row;
            private int cellCount;

            public Row(Sheet sheet, IXLRow row)
            {
                this.sheet = sheet;
                this.row = row;
            }

            public IXlCell CreateCell()
            {
                return new Cell(row.Cell(++cellCount));
            }

            public void Dispose()
            {
                sheet.RowCount++;
            }
        }

        /// <summary>
        /// Value and formatting are written to the cell when it is disposed.
        /// </summary>
        private class Cell : IXlCell
        {
            private readonly IXLCell cell;

            public Cell(IXLCell cell)
            {
                this.cell = cell;
            }

            public int ColumnIndex => cell.Address.ColumnNumber - 1;
            public int RowIndex => cell.Address.RowNumber - 1;
            public string Value { get; set; }
            public XlCellFormatting Formatting { get; set; }

            public void Dispose()
            {
                cell.Value = Value;
                Formatting?.ApplyTo(cell);
            }
        }
    }
}
