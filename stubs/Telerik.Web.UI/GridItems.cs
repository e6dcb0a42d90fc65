// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): the items (rows) of RadGrid and the event arguments of
// the grid. An item is a table row holding one cell per column; a command raised inside an item bubbles up to
// the grid as a GridCommandEventArgs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridItemType
    {
        Item, AlternatingItem, Header, Footer, Pager, SelectedItem, EditItem, EditFormItem, FilteringItem,
        CommandItem, GroupHeader, GroupFooter, NoRecordsItem, NestedView, Separator, Unknown
    }

    public enum GridItemSelectableMode { None, ServerSide, ClientSide, ServerAndClientSide, ClientAndServerSide = ServerAndClientSide }

    public class GridItem : TableRow, INamingContainer
    {
        public GridItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex, GridItemType itemType)
        {
            OwnerTableView = ownerTableView;
            ItemIndex = itemIndex;
            DataSetIndex = dataSetIndex;
            ItemType = itemType;
        }

        public GridTableView OwnerTableView { get; private set; }
        public int ItemIndex { get; private set; }
        public int DataSetIndex { get; private set; }
        public GridItemType ItemType { get; internal set; }
        public object DataItem { get; set; }
        public virtual bool IsDataBound { get { return false; } }
        public virtual bool IsInEditMode { get { return false; } }
        public GridItemSelectableMode SelectableMode { get; set; } = GridItemSelectableMode.ServerAndClientSide;
        public bool Expanded { get; set; }
        public bool Display { get { return Style[HtmlTextWriterStyle.Display] != "none"; } set { Style[HtmlTextWriterStyle.Display] = value ? null : "none"; } }

        public virtual bool Selected
        {
            get { return OwnerTableView != null && OwnerTableView.SelectedIndexes.Contains(ItemIndex) && IsDataBound; }
            set
            {
                if (OwnerTableView == null || !IsDataBound || (value && SelectableMode == GridItemSelectableMode.None)) return;
                if (value && !OwnerTableView.OwnerGrid.AllowMultiRowSelection) OwnerTableView.SelectedIndexes.Clear();
                if (value) { if (!OwnerTableView.SelectedIndexes.Contains(ItemIndex)) OwnerTableView.SelectedIndexes.Add(ItemIndex); }
                else OwnerTableView.SelectedIndexes.Remove(ItemIndex);
            }
        }

        public virtual bool Edit
        {
            get { return OwnerTableView != null && OwnerTableView.EditIndexes.Contains(ItemIndex) && IsDataBound; }
            set
            {
                if (OwnerTableView == null) return;
                if (value) { if (!OwnerTableView.EditIndexes.Contains(ItemIndex)) OwnerTableView.EditIndexes.Add(ItemIndex); }
                else OwnerTableView.EditIndexes.Remove(ItemIndex);
            }
        }

        /// <summary>The cell of the column (data, edit, filter and footer items) with this UniqueName.</summary>
        public TableCell this[string columnUniqueName] { get { return this[OwnerTableView.GetColumn(columnUniqueName)]; } }

        public TableCell this[GridColumn column]
        {
            get
            {
                int i = OwnerTableView.RenderColumns.ToList().IndexOf(column);
                if (i < 0 || i >= Cells.Count) throw new GridException("Column '" + column.UniqueName + "' has no cell in this item");
                return Cells[i];
            }
        }

        /// <summary>Raises a command of this item as if a button inside it had been clicked.</summary>
        public void FireCommandEvent(string commandName, object commandArgument)
        {
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, this, new CommandEventArgs(commandName, commandArgument)));
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var ce = args as CommandEventArgs;
            if (ce == null || args is GridCommandEventArgs) return false;
            RaiseBubbleEvent(this, new GridCommandEventArgs(this, source, ce));
            return true;
        }
    }

    public class GridEditManager
    {
        private readonly GridEditableItem _item;
        internal GridEditManager(GridEditableItem item) { _item = item; }

        public IGridColumnEditor GetColumnEditor(string uniqueName)
        {
            var col = _item.OwnerTableView.GetColumnSafe(uniqueName);
            return col == null ? null : GetColumnEditor(col);
        }

        /// <summary>The editor of the column's cell: its text box, if it holds one; the cell is its container.</summary>
        public IGridColumnEditor GetColumnEditor(GridColumn column)
        {
            TableCell cell = _item[column];
            // This stub wraps every column's cell in a GridTextBoxColumnEditor, passing the cell's
            // first TextBox or null when it has none, whereas Telerik returns the editor that
            // matches the column type, such as a drop-down or date-time editor for those columns.
            return new GridTextBoxColumnEditor(cell, cell.Controls.OfType<TextBox>().FirstOrDefault());
        }
    }

    public class GridEditableItem : GridItem
    {
        public GridEditableItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex, GridItemType itemType)
            : base(ownerTableView, itemIndex, dataSetIndex, itemType) { }

        public override bool IsDataBound { get { return true; } }
        public override bool IsInEditMode { get { return Edit; } }
        public GridEditManager EditManager { get { return new GridEditManager(this); } }

        public object GetDataKeyValue(string keyName)
        {
            if (ItemIndex < 0 || ItemIndex >= OwnerTableView.DataKeyValues.Count) return null;
            return OwnerTableView.DataKeyValues[ItemIndex][keyName];
        }

        public string KeyValues
        {
            get
            {
                if (ItemIndex < 0 || ItemIndex >= OwnerTableView.DataKeyValues.Count) return "{}";
                var h = OwnerTableView.DataKeyValues[ItemIndex];
                return "{" + string.Join(",", OwnerTableView.DataKeyNames.Select(k => k + ":\"" + h[k] + "\"")) + "}";
            }
        }

        /// <summary>Puts the values entered in the editable columns into the dictionary, by DataField.</summary>
        public void ExtractValues(IDictionary newValues)
        {
            var cols = OwnerTableView.RenderColumns.ToList();
            for (int i = 0; i < cols.Count && i < Cells.Count; i++)
            {
                var ec = cols[i] as GridEditableColumn;
                if (ec == null || string.IsNullOrEmpty(ec.DataField) || (!ec.IsEditable && !ec.ForceExtractValue)) continue;
                object v = ec.ExtractValue(Cells[i]);
                if (v != null || !(cols[i] is GridTemplateColumn)) newValues[ec.DataField] = v;
            }
        }
    }

    public class GridDataItem : GridEditableItem
    {
        public GridDataItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex, GridItemType itemType)
            : base(ownerTableView, itemIndex, dataSetIndex, itemType) { }

        public GridDataItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex)
            : this(ownerTableView, itemIndex, dataSetIndex, itemIndex % 2 == 0 ? GridItemType.Item : GridItemType.AlternatingItem) { }
    }

    public interface IGridInsertItem { }

    public class GridEditFormItem : GridEditableItem
    {
        public GridEditFormItem(GridTableView ownerTableView, int itemIndex, int dataSetIndex)
            : base(ownerTableView, itemIndex, dataSetIndex, GridItemType.EditFormItem) { }
        public override bool IsInEditMode { get { return true; } }
    }

    public class GridEditFormInsertItem : GridEditFormItem, IGridInsertItem
    {
        public GridEditFormInsertItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1) { }
    }

    public class GridHeaderItem : GridItem
    {
        public GridHeaderItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.Header) { TableSection = TableRowSection.TableHeader; }
    }

    public class GridFilteringItem : GridItem
    {
        public GridFilteringItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.FilteringItem) { TableSection = TableRowSection.TableHeader; }
    }

    public class GridCommandItem : GridItem
    {
        public GridCommandItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.CommandItem) { TableSection = TableRowSection.TableHeader; }
    }

    public class GridFooterItem : GridItem
    {
        public GridFooterItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.Footer) { TableSection = TableRowSection.TableFooter; }
    }

    public class GridGroupFooterItem : GridItem
    {
        public GridGroupFooterItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.GroupFooter) { }
    }

    public class GridNoRecordsItem : GridItem
    {
        public GridNoRecordsItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.NoRecordsItem) { }
    }

    public class GridPagerItem : GridItem
    {
        public GridPagerItem(GridTableView ownerTableView) : base(ownerTableView, -1, -1, GridItemType.Pager) { TableSection = TableRowSection.TableFooter; }
    }

    public class GridTableCell : TableCell
    {
        public GridColumn Column { get; set; }
        public GridItem Item { get { return Parent as GridItem; } }
    }

    public class GridItemCollection : IEnumerable<GridItem>, IEnumerable
    {
        private readonly List<GridItem> _items;
        public GridItemCollection(IEnumerable<GridItem> items) { _items = items.ToList(); }
        public int Count { get { return _items.Count; } }
        public GridItem this[int index] { get { return _items[index]; } }
        public IEnumerator<GridItem> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class GridDataItemCollection : IEnumerable<GridDataItem>, IEnumerable
    {
        private readonly List<GridDataItem> _items = new List<GridDataItem>();
        internal void Add(GridDataItem item) { _items.Add(item); }
        internal void Clear() { _items.Clear(); }
        public int Count { get { return _items.Count; } }
        public GridDataItem this[int index] { get { return _items[index]; } }
        public IEnumerator<GridDataItem> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }
    }

    public enum GridRebindReason { InitialLoad, ExplicitRebind, PostBackEvent, PostbackViewStateNotPersisted, DetailTableBinding }

    public class GridNeedDataSourceEventArgs : EventArgs
    {
        public GridNeedDataSourceEventArgs(GridRebindReason reason) { RebindReason = reason; }
        public GridRebindReason RebindReason { get; private set; }
        public bool IsFromDetailTable { get { return RebindReason == GridRebindReason.DetailTableBinding; } }
    }

    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);

    public class GridItemEventArgs : EventArgs
    {
        public GridItemEventArgs(GridItem item) { Item = item; }
        public GridItem Item { get; private set; }
        public bool Canceled { get; set; }
    }

    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);

    public class GridCommandEventArgs : CommandEventArgs
    {
        public GridCommandEventArgs(GridItem item, object commandSource, CommandEventArgs originalArgs) : base(originalArgs)
        {
            Item = item;
            CommandSource = commandSource;
        }

        public GridItem Item { get; private set; }
        public object CommandSource { get; private set; }
        public bool Canceled { get; set; }
    }

    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    public class GridPageChangedEventArgs : GridCommandEventArgs
    {
        public GridPageChangedEventArgs(GridItem item, object source, CommandEventArgs args, int newPageIndex) : base(item, source, args) { NewPageIndex = newPageIndex; }
        public int NewPageIndex { get; private set; }
    }

    public delegate void GridPageChangedEventHandler(object sender, GridPageChangedEventArgs e);

    public enum GridSortOrder { None, Ascending, Descending }

    public class GridSortExpression
    {
        public GridSortExpression() { }
        public GridSortExpression(string fieldName, GridSortOrder sortOrder) { FieldName = fieldName; SortOrder = sortOrder; }
        public string FieldName { get; set; }
        public GridSortOrder SortOrder { get; set; }
        public override string ToString() { return FieldName + (SortOrder == GridSortOrder.Descending ? " DESC" : " ASC"); }
    }

    public class GridSortExpressionCollection : List<GridSortExpression>
    {
        public void AddSortExpression(string expression)
        {
            var parts = expression.Trim().Split(' ');
            Add(new GridSortExpression(parts[0], parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? GridSortOrder.Descending : GridSortOrder.Ascending));
        }

        public void AddSortExpression(GridSortExpression expression) { Add(expression); }

        public string GetSortString() { return string.Join(", ", this.Where(s => s.SortOrder != GridSortOrder.None).Select(s => s.ToString())); }
    }

    public class GridSortCommandEventArgs : GridCommandEventArgs
    {
        public GridSortCommandEventArgs(GridItem item, object source, CommandEventArgs args, string sortExpression, GridSortOrder oldOrder, GridSortOrder newOrder)
            : base(item, source, args) { SortExpression = sortExpression; OldSortOrder = oldOrder; NewSortOrder = newOrder; }
        public string SortExpression { get; private set; }
        public GridSortOrder OldSortOrder { get; private set; }
        public GridSortOrder NewSortOrder { get; private set; }
    }

    public delegate void GridSortCommandEventHandler(object sender, GridSortCommandEventArgs e);
}
