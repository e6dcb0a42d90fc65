// Stand-in for Telerik.Windows.Documents.Spreadsheet (commercial, served by no registry here): a workbook of
// worksheets whose cells take values, written as .xlsx by handing on to ClosedXML.
using System;
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Documents.Spreadsheet.Model
{
    public class Workbook
    {
        public Workbook()
        {
            Worksheets = new WorksheetCollection(this);
        }

        public WorksheetCollection Worksheets { get; }

        /// <summary>The first sheet added.</summary>
        public Worksheet ActiveWorksheet { get; internal set; }
    }

    public class WorksheetCollection : List<Worksheet>
    {
        private readonly Workbook workbook;

        internal WorksheetCollection(Workbook workbook)
        {
            this.workbook = workbook;
        }

        public new Worksheet Add()
        {
            var sheet = new Worksheet("Sheet" + (Count + 1));
            base.Add(sheet);
            if (workbook.ActiveWorksheet == null)
                workbook.ActiveWorksheet = sheet;
            return sheet;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<Tuple<int, int>, object> Values = new Dictionary<Tuple<int, int>, object>();
        internal readonly Dictionary<int, ColumnWidth> Widths = new Dictionary<int, ColumnWidth>();

        internal Worksheet(string name)
        {
            Name = name;
            Cells = new Cells(this);
            Columns = new Columns(this);
        }

        public string Name { get; set; }

        public Cells Cells { get; }

        public Columns Columns { get; }
    }

    public class Cells
    {
        private readonly Worksheet sheet;

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The cell at zero-based <paramref name="rowIndex"/> and <paramref name="columnIndex"/>.</summary>
        public CellSelection this[int rowIndex, int columnIndex]
        {
            get { return new CellSelection(sheet, rowIndex, columnIndex); }
        }
    }

    public class CellSelection
    {
        private readonly Worksheet sheet;
        private readonly Tuple<int, int> index;

        internal CellSelection(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            index = Tuple.Create(row, column);
        }

        public void SetValue(string value)
        {
            // The string is stored as given and later written as text, whereas Telerik's
            // SetValue(string) parses it as Excel input, so a number becomes a numeric cell and a
            // leading = makes a formula.
            sheet.Values[index] = value;
        }
    }

    public class Columns
    {
        private readonly Worksheet sheet;

        internal Columns(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public ColumnSelection this[int columnIndex]
        {
            get { return new ColumnSelection(sheet, columnIndex); }
        }
    }

    public class ColumnSelection
    {
        private readonly Worksheet sheet;
        private readonly int column;

        internal ColumnSelection(Worksheet sheet, int column)
        {
            this.sheet = sheet;
            this.column = column;
        }

        public void SetWidth(ColumnWidth width)
        {
            sheet.Widths[column] = width;
        }
    }

    /// <summary>A column width in pixels.</summary>
    public class ColumnWidth
    {
        public ColumnWidth(double value, bool isCustom)
        {
            Value = value;
            IsCustom = isCustom;
        }

        public double Value { get; }

        public bool IsCustom { get; }
    }
}

namespace Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx
{
    public class XlsxFormatProvider
    {
        /// <summary>Pixels of one character of the default font, to turn a pixel width into Excel's character width.</summary>
        private const double PixelsPerCharacter = 7;

        public void Export(Workbook workbook, Stream output)
        {
            using (var book = new XLWorkbook())
            {
                foreach (Worksheet sheet in workbook.Worksheets)
                {
                    IXLWorksheet target = book.Worksheets.Add(sheet.Name);
                    foreach (var cell in sheet.Values)
                        target.Cell(cell.Key.Item1 + 1, cell.Key.Item2 + 1).Value = XLCellValue.FromObject(cell.Value);
                    foreach (var width in sheet.Widths)
                        target.Column(width.Key + 1).Width = width.Value.Value / PixelsPerCharacter;
                }
                book.SaveAs(output);
            }
        }
    }
}
