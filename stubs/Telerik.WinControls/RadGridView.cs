// Stand-in for Telerik UI for WinForms (commercial): RadGridView and the members the settings tool of the
// application server (008_ASSeanceManager) calls, drawn by a plain WinForms DataGridView over a DataView of
// the bound DataTable; sort descriptors become the view's sort.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.Data;

namespace Telerik.WinControls
{
    public enum ElementVisibility { Visible, Hidden, Collapsed }
}

namespace Telerik.WinControls.Data
{
    public class SortDescriptor
    {
        public string PropertyName { get; set; }
        public ListSortDirection Direction { get; set; }
    }

    public class SortDescriptorCollection : Collection<SortDescriptor>
    {
        internal event EventHandler Changed;

        protected override void InsertItem(int index, SortDescriptor item) { base.InsertItem(index, item); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(this, EventArgs.Empty); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(this, EventArgs.Empty); }

        /// <summary>The sort of a DataView: "Name DESC, Other ASC".</summary>
        internal string ToSort() => string.Join(", ", this.Select(s => "[" + s.PropertyName + "]" + (s.Direction == ListSortDirection.Descending ? " DESC" : " ASC")));
    }
}

namespace Telerik.WinControls.UI
{
    public class GridViewDataColumn
    {
        public string Name { get; set; }
        public string FieldName { get; set; }
        public string HeaderText { get; set; }
        public int Width { get; set; } = 100;
        public bool AllowResize { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowFiltering { get; set; } = true;

        internal virtual DataGridViewColumn CreateColumn() => new DataGridViewTextBoxColumn();
    }

    public class GridViewImageColumn : GridViewDataColumn
    {
        public ImageLayout ImageLayout { get; set; }

        internal override DataGridViewColumn CreateColumn() => new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Normal };
    }

    public class GridViewColumnCollection : Collection<GridViewDataColumn>
    {
        public GridViewDataColumn this[string name] => this.FirstOrDefault(c => c.Name == name);
    }

    public class GridViewTemplate
    {
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();
        public SortDescriptorCollection SortDescriptors { get; } = new SortDescriptorCollection();
        public bool ShowHeaderCellButtons { get; set; }
        public bool ShowFilteringRow { get; set; }
    }

    public class GridViewCellInfo
    {
        private readonly GridViewRowInfo _row;
        private readonly string _field;

        internal GridViewCellInfo(GridViewRowInfo row, string field) { _row = row; _field = field; }

        public object Value
        {
            get { return _row.DataRow == null ? null : _row.DataRow[_field]; }
            set { _row.DataRow[_field] = value; }
        }
    }

    public class GridViewCellInfoCollection
    {
        private readonly GridViewRowInfo _row;

        internal GridViewCellInfoCollection(GridViewRowInfo row) { _row = row; }

        public GridViewCellInfo this[string name] => new GridViewCellInfo(_row, name);
    }

    public class GridViewRowInfo
    {
        internal GridViewRowInfo(DataRowView row, int index) { DataRow = row; Index = index; Cells = new GridViewCellInfoCollection(this); }

        internal DataRowView DataRow { get; }
        public int Index { get; }
        public GridViewCellInfoCollection Cells { get; }
    }

    public class GridViewSelectedRowsCollection : ReadOnlyCollection<GridViewRowInfo>
    {
        internal GridViewSelectedRowsCollection(IList<GridViewRowInfo> rows) : base(rows) { }
    }

    public class GridTableElement
    {
        internal DataGridView Grid;

        public int RowHeight { get { return Grid.RowTemplate.Height; } set { Grid.RowTemplate.Height = value; } }
        public int TableHeaderHeight { get { return Grid.ColumnHeadersHeight; } set { Grid.ColumnHeadersHeight = value; } }
    }

    public class GridViewInfo
    {
        public GridViewRowInfo TableHeaderRow { get; } = new GridViewRowInfo(null, -1);
    }

    public class GridRowElement
    {
        public bool IsCurrent { get; internal set; }
        public Color ForeColor { get; set; }
    }

    public class GridCellElement
    {
        public GridViewDataColumn ColumnInfo { get; internal set; }
        public GridRowElement RowElement { get; internal set; }
        public Font Font { get; set; }
        public Color ForeColor { get; set; }
    }

    public class GridHeaderCellElement : GridCellElement
    {
        public ArrowPrimitive Arrow { get; } = new ArrowPrimitive();
    }

    public class ArrowPrimitive
    {
        public ElementVisibility Visibility { get; set; } = ElementVisibility.Hidden;
        public ArrowDirection Direction { get; set; } = ArrowDirection.Up;
    }

    public class CellFormattingEventArgs : EventArgs
    {
        public int RowIndex { get; internal set; }
        public GridCellElement CellElement { get; internal set; }
    }

    public class RowFormattingEventArgs : EventArgs
    {
        public GridRowElement RowElement { get; internal set; }
    }

    public class GridViewCellEventArgs : EventArgs
    {
        public GridViewRowInfo Row { get; internal set; }
        public int ColumnIndex { get; internal set; }
    }

    public delegate void CellFormattingEventHandler(object sender, CellFormattingEventArgs e);
    public delegate void RowFormattingEventHandler(object sender, RowFormattingEventArgs e);
    public delegate void GridViewCellEventHandler(object sender, GridViewCellEventArgs e);

    /// <summary>The grid: a DataGridView showing <see cref="MasterTemplate"/>'s columns over a sorted view of the DataTable.</summary>
    public class RadGridView : UserControl
    {
        private readonly DataGridView _grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            AutoGenerateColumns = false,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AllowUserToDeleteRows = false,
            MultiSelect = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect,
        };
        private DataView _view;
        private GridViewRowInfo _currentRow;

        public RadGridView()
        {
            Controls.Add(_grid);
            TableElement = new GridTableElement { Grid = _grid };
            MasterTemplate.SortDescriptors.Changed += (s, e) => _ApplySort();
            _grid.SelectionChanged += (s, e) =>
            {
                _currentRow = _grid.CurrentRow == null ? null : Rows.ElementAtOrDefault(_grid.CurrentRow.Index);
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            };
            _grid.CellClick += (s, e) => CellClick?.Invoke(this, new GridViewCellEventArgs { Row = e.RowIndex < 0 ? MasterView.TableHeaderRow : Rows[e.RowIndex], ColumnIndex = e.ColumnIndex });
            _grid.CellFormatting += _Grid_CellFormatting;
            _grid.MouseUp += (s, e) => OnMouseUp(e);
        }

        public GridTableElement TableElement { get; }
        public GridViewTemplate MasterTemplate { get; } = new GridViewTemplate();
        public GridViewInfo MasterView { get; } = new GridViewInfo();
        public GridViewColumnCollection Columns => MasterTemplate.Columns;
        public bool EnableFiltering { get; set; }

        public event CellFormattingEventHandler CellFormatting;
        public event CellFormattingEventHandler ViewCellFormatting;
        public event RowFormattingEventHandler RowFormatting;
        public event GridViewCellEventHandler CellClick;
        public event EventHandler SelectionChanged;

        /// <summary>The focus is on the grid drawn inside.</summary>
        public new bool Focused => _grid.Focused;

        public new bool Focus() => _grid.Focus();

        /// <summary>The DataTable shown; columns the template lacks are added for its columns.</summary>
        public object DataSource
        {
            get { return _view?.Table; }
            set
            {
                _view = value is DataTable table ? new DataView(table) : null;
                if (_view != null)
                {
                    foreach (DataColumn column in _view.Table.Columns)
                    {
                        if (!Columns.Any(c => c.FieldName == column.ColumnName))
                        {
                            Columns.Add(column.DataType == typeof(Image)
                                ? new GridViewImageColumn { Name = column.ColumnName, FieldName = column.ColumnName, HeaderText = column.ColumnName }
                                : new GridViewDataColumn { Name = column.ColumnName, FieldName = column.ColumnName, HeaderText = column.ColumnName });
                        }
                    }
                }
                _grid.Columns.Clear();
                foreach (GridViewDataColumn column in Columns)
                {
                    DataGridViewColumn shown = column.CreateColumn();
                    shown.Name = column.Name;
                    shown.DataPropertyName = column.FieldName;
                    shown.HeaderText = column.HeaderText;
                    shown.Width = column.Width;
                    shown.Resizable = column.AllowResize ? DataGridViewTriState.True : DataGridViewTriState.False;
                    shown.SortMode = DataGridViewColumnSortMode.Programmatic;
                    _grid.Columns.Add(shown);
                }
                _ApplySort();
                _grid.DataSource = _view;
            }
        }

        /// <summary>The rows in the order shown.</summary>
        public IList<GridViewRowInfo> Rows => _view == null ? new List<GridViewRowInfo>() : _view.Cast<DataRowView>().Select((r, i) => new GridViewRowInfo(r, i)).ToList();

        public GridViewSelectedRowsCollection SelectedRows => new GridViewSelectedRowsCollection(CurrentRow == null ? new List<GridViewRowInfo>() : new List<GridViewRowInfo> { CurrentRow });

        public GridViewRowInfo CurrentRow
        {
            get { return _currentRow; }
            set
            {
                _currentRow = value;
                if (value != null && value.Index >= 0 && value.Index < _grid.Rows.Count && _grid.Columns.Count > 0)
                {
                    _grid.CurrentCell = _grid.Rows[value.Index].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                }
            }
        }

        private void _ApplySort()
        {
            if (_view == null)
            {
                return;
            }
            _view.Sort = MasterTemplate.SortDescriptors.ToSort();
            foreach (DataGridViewColumn column in _grid.Columns)
            {
                var header = new GridHeaderCellElement { ColumnInfo = Columns[column.Name], RowElement = new GridRowElement() };
                ViewCellFormatting?.Invoke(this, new CellFormattingEventArgs { RowIndex = -1, CellElement = header });
                column.HeaderCell.SortGlyphDirection = header.Arrow.Visibility != ElementVisibility.Visible ? SortOrder.None
                    : header.Arrow.Direction == ArrowDirection.Down ? SortOrder.Descending : SortOrder.Ascending;
            }
        }

        private void _Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0)
            {
                return;
            }
            var row = new GridRowElement { IsCurrent = _grid.CurrentRow != null && _grid.CurrentRow.Index == e.RowIndex, ForeColor = e.CellStyle.ForeColor };
            RowFormatting?.Invoke(this, new RowFormattingEventArgs { RowElement = row });
            var cell = new GridCellElement { ColumnInfo = Columns[_grid.Columns[e.ColumnIndex].Name], RowElement = row, Font = e.CellStyle.Font, ForeColor = row.ForeColor };
            CellFormatting?.Invoke(this, new CellFormattingEventArgs { RowIndex = e.RowIndex, CellElement = cell });
            e.CellStyle.Font = cell.Font;
            e.CellStyle.ForeColor = cell.ForeColor;
        }
    }
}
