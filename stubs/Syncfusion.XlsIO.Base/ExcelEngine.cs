// Stand-in for Syncfusion XlsIO (NuGet serves it only with a paid licence key): the engine that opens Excel
// workbooks (file or stream), lists their worksheets, reads cells by address and exports a sheet's used range
// as a table, handing on to ClosedXML.
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;

namespace Syncfusion.XlsIO
{
    public class ExcelEngine : IDisposable
    {
        public ExcelEngine()
        {
            Excel = new ExcelApplication();
        }

        public IApplication Excel { get; }

        public void Dispose()
        {
            Excel.Workbooks.Close();
        }
    }

    public interface IApplication
    {
        IWorkbooks Workbooks { get; }
    }

    public interface IWorkbooks
    {
        IWorkbook Open(string fileName);

        IWorkbook Open(System.IO.Stream stream);

        /// <summary>Closes every workbook opened through this collection.</summary>
        void Close();
    }

    public interface IWorkbook
    {
        IWorksheets Worksheets { get; }
    }

    public interface IWorksheets
    {
        int Count { get; }

        IWorksheet this[int index] { get; }
    }

    public interface IWorksheet
    {
        /// <summary>Cells by address, e.g. Range["A1"].</summary>
        IRange Range { get; }

        /// <summary>The cells from the first to the last one used.</summary>
        IRange UsedRange { get; }

        /// <summary>The range as a table of strings; with ColumnNames the first row names the columns.</summary>
        System.Data.DataTable ExportDataTable(IRange range, ExcelExportDataTableOptions options);
    }

    public interface IRange
    {
        IRange this[string address] { get; }

        /// <summary>The first cell's value as text; an empty cell gives an empty string.</summary>
        string Value { get; }

        int Row { get; }
        int Column { get; }
        int LastRow { get; }
        int LastColumn { get; }
    }

    [Flags]
    public enum ExcelExportDataTableOptions { None = 0, ColumnNames = 1 }

    internal sealed class ExcelApplication : IApplication, IWorkbooks
    {
        private readonly List<XLWorkbook> open = new List<XLWorkbook>();

        public IWorkbooks Workbooks
        {
            get { return this; }
        }

        public IWorkbook Open(string fileName)
        {
            var book = new XLWorkbook(fileName);
            open.Add(book);
            return new Workbook(book);
        }

        public IWorkbook Open(System.IO.Stream stream)
        {
            var book = new XLWorkbook(stream);
            open.Add(book);
            return new Workbook(book);
        }

        public void Close()
        {
            open.ForEach(book => book.Dispose());
            open.Clear();
        }
    }

    internal sealed class Workbook : IWorkbook, IWorksheets
    {
        private readonly List<IWorksheet> sheets;

        public Workbook(XLWorkbook book)
        {
            sheets = book.Worksheets.Select(sheet => (IWorksheet)new Worksheet(sheet)).ToList();
        }

        public IWorksheets Worksheets
        {
            get { return this; }
        }

        public int Count
        {
            get { return sheets.Count; }
        }

        public IWorksheet this[int index]
        {
            get { return sheets[index]; }
        }
    }

    internal sealed class Worksheet : IWorksheet
    {
        internal readonly IXLWorksheet Sheet;

        public Worksheet(IXLWorksheet sheet)
        {
            Sheet = sheet;
        }

        public IRange Range
        {
            get { return new CellRange(Sheet, Sheet.Range("A1")); }
        }

        public IRange UsedRange
        {
            get
            {
                var used = Sheet.RangeUsed();
                return used == null ? new CellRange(Sheet, null) : new CellRange(Sheet, used);
            }
        }

        public System.Data.DataTable ExportDataTable(IRange range, ExcelExportDataTableOptions options)
        {
            var table = new System.Data.DataTable(Sheet.Name);
            bool names = options.HasFlag(ExcelExportDataTableOptions.ColumnNames);
            for (int c = range.Column; c <= range.LastColumn; c++)
            {
                string name = names ? Sheet.Cell(range.Row, c).GetFormattedString() : "";
                table.Columns.Add(string.IsNullOrEmpty(name) || table.Columns.Contains(name) ? "Column" + (c - range.Column + 1) : name, typeof(string));
            }
            for (int r = names ? range.Row + 1 : range.Row; r <= range.LastRow; r++)
            {
                var row = table.NewRow();
                for (int c = range.Column; c <= range.LastColumn; c++)
                    row[c - range.Column] = Sheet.Cell(r, c).GetFormattedString();
                table.Rows.Add(row);
            }
            return table;
        }
    }

    /// <summary>A range of a sheet; an empty sheet's used range has no cells (LastRow and LastColumn 0).</summary>
    internal sealed class CellRange : IRange
    {
        private readonly IXLWorksheet sheet;
        private readonly IXLRange range;

        public CellRange(IXLWorksheet sheet, IXLRange range)
        {
            this.sheet = sheet;
            this.range = range;
        }

        public IRange this[string address]
        {
            get { return new CellRange(sheet, sheet.Range(address)); }
        }

        public string Value
        {
            get { return range == null ? "" : range.FirstCell().Value.ToString(); }
        }

        public int Row => range?.FirstRow().RowNumber() ?? 1;
        public int Column => range?.FirstColumn().ColumnNumber() ?? 1;
        public int LastRow => range?.LastRow().RowNumber() ?? 0;
        public int LastColumn => range?.LastColumn().ColumnNumber() ?? 0;
    }
}
