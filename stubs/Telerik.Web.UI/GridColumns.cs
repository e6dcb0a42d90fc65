// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): the columns of RadGrid (GridColumn and the bound,
// template, button, check box, numeric and client-select columns) and their collection. A column creates the
// content of its cells for each kind of grid item and fills them from the item's data row.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum GridKnownFunction
    {
        NoFilter, Contains, DoesNotContain, StartsWith, EndsWith, EqualTo, NotEqualTo, GreaterThan, LessThan,
        GreaterThanOrEqualTo, LessThanOrEqualTo, Between, NotBetween, IsEmpty, NotIsEmpty, IsNull, NotIsNull, Custom
    }

    public interface IGridDataColumn
    {
        string GetActiveDataField();
    }

    /// <summary>Reads "a,b,c" into a string array in the designer and markup.</summary>
    public class GridStringArrayConverter : StringArrayConverter { }

    /// <summary>Base of all grid columns.</summary>
    public abstract partial class GridColumn
    {
        private readonly StateBag _viewState = new StateBag(true);
        protected StateBag ViewState { get { return _viewState; } }

        public GridTableView Owner { get; internal set; }
        public string UniqueName { get { return (string)ViewState["UniqueName"] ?? ""; } set { ViewState["UniqueName"] = value; } }
        public string HeaderText { get { return (string)ViewState["HeaderText"] ?? ""; } set { ViewState["HeaderText"] = value; } }
        public string HeaderTooltip { get; set; }
        public string FooterText { get; set; }
        public string HeaderImageUrl { get; set; }
        public bool Visible { get { return (bool)(ViewState["Visible"] ?? true); } set { ViewState["Visible"] = value; } }
        public bool Display { get { return (bool)(ViewState["Display"] ?? true); } set { ViewState["Display"] = value; } }
        public Type DataType { get; set; } = typeof(string);
        public string SortExpression { get { return (string)ViewState["SortExpression"] ?? ""; } set { ViewState["SortExpression"] = value; } }
        public GridKnownFunction CurrentFilterFunction { get { return (GridKnownFunction)(ViewState["CFF"] ?? GridKnownFunction.NoFilter); } set { ViewState["CFF"] = value; } }
        public string CurrentFilterValue { get { return (string)ViewState["CFV"] ?? ""; } set { ViewState["CFV"] = value; } }
        /// <summary>The second condition of a column's filter; the grid filters by the first alone.</summary>
        public GridKnownFunction AndCurrentFilterFunction { get; set; }
        public string AndCurrentFilterValue { get; set; }
        public string[] ListOfFilterValues { get; set; }
        public bool Exportable { get; set; } = true;
        public string FilterImageToolTip { get; set; } = "Filter";
        public Unit FilterControlWidth { get; set; }
        public ITemplate FilterTemplate { get; set; }
        public bool AutoPostBackOnFilter { get; set; }
        public bool ShowFilterIcon { get; set; } = true;
        public string ColumnGroupName { get; set; }
        public bool Groupable { get; set; } = true;
        public bool Resizable { get; set; } = true;
        public bool Reorderable { get; set; } = true;
        public int OrderIndex { get; set; }
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();
        public TableItemStyle FooterStyle { get; } = new TableItemStyle();
        public virtual bool IsEditable { get { return false; } }

        protected virtual void OnColumnChanged() { }
        protected virtual bool Sortable { get { return !string.IsNullOrEmpty(SortExpression); } }
        public virtual bool SupportsFiltering() { return false; }
        public virtual void Initialize() { }
        public virtual string GetDefaultGroupByExpression() { return ""; }
        protected virtual string GetFilterDataField() { return ""; }
        public virtual IDictionary GetCustomPropertyDataFields(object dataItemInstance) { return new Hashtable(); }

        public static void AddSubPropertyFieldInfo(Hashtable fields, string dataField, object dataItem)
        {
            if (string.IsNullOrEmpty(dataField) || dataItem == null) return;
            object v = null;
            try { v = DataBinder.Eval(dataItem, dataField); } catch (HttpException) { }
            fields[dataField] = v;
        }

        public virtual GridColumn Clone()
        {
            var c = (GridColumn)Activator.CreateInstance(GetType());
            c.CopyBaseProperties(this);
            return c;
        }

        protected virtual void CopyBaseProperties(GridColumn fromColumn)
        {
            foreach (string key in fromColumn.ViewState.Keys) ViewState[key] = fromColumn.ViewState[key];
            DataType = fromColumn.DataType;
            HeaderTooltip = fromColumn.HeaderTooltip;
            FilterImageToolTip = fromColumn.FilterImageToolTip;
            ColumnGroupName = fromColumn.ColumnGroupName;
            HeaderStyle.CopyFrom(fromColumn.HeaderStyle);
            ItemStyle.CopyFrom(fromColumn.ItemStyle);
            FooterStyle.CopyFrom(fromColumn.FooterStyle);
        }

        /// <summary>Creates the content of one cell of this column in the given item.</summary>
        public virtual void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            if (inItem is GridHeaderItem)
            {
                bool sort = Sortable && Owner != null && Owner.AllowSorting;
                if (sort)
                    cell.Controls.Add(new LinkButton { Text = HttpUtility.HtmlEncode(HeaderText), CommandName = RadGrid.SortCommandName, CommandArgument = SortExpression });
                else
                    cell.Text = HttpUtility.HtmlEncode(HeaderText);
                if (!string.IsNullOrEmpty(HeaderTooltip)) cell.ToolTip = HeaderTooltip;
            }
            else if (inItem is GridFilteringItem)
            {
                if (SupportsFiltering()) SetupFilterControls(cell);
            }
            else if (inItem is GridFooterItem)
            {
                if (!string.IsNullOrEmpty(FooterText)) cell.Text = HttpUtility.HtmlEncode(FooterText);
            }
        }

        /// <summary>Applies the column's styles once the item is bound.</summary>
        public virtual void PrepareCell(TableCell cell, GridItem item)
        {
            if (item is GridHeaderItem) cell.MergeStyle(HeaderStyle);
            else if (item is GridFooterItem) cell.MergeStyle(FooterStyle);
            else if (item is GridDataItem) cell.MergeStyle(ItemStyle);
            if (!Display) cell.Style[HtmlTextWriterStyle.Display] = "none";
        }

        /// <summary>
        /// The filter cell gets a text box and a Button that posts the Filter command at once.
        /// There is no menu of filter functions, and ShowFilterIcon and AutoPostBackOnFilter are
        /// not read. In RadGrid the filter icon opens a menu of functions.
        /// </summary>
        protected virtual void SetupFilterControls(TableCell cell)
        {
            if (FilterTemplate != null) { FilterTemplate.InstantiateIn(cell); return; }
            var tb = new TextBox { ID = "FilterTextBox_" + UniqueName, Text = CurrentFilterValue };
            if (!FilterControlWidth.IsEmpty) tb.Width = FilterControlWidth;
            cell.Controls.Add(tb);
            cell.Controls.Add(new Button { ID = "Filter_" + UniqueName, Text = FilterImageToolTip, CommandName = RadGrid.FilterCommandName, CommandArgument = UniqueName });
        }

        protected virtual string GetCurrentFilterValueFromControl(TableCell cell)
        {
            var tb = cell.Controls.OfType<TextBox>().FirstOrDefault();
            return tb == null ? CurrentFilterValue : tb.Text;
        }

        protected virtual void SetCurrentFilterValueToControl(TableCell cell)
        {
            var tb = cell.Controls.OfType<TextBox>().FirstOrDefault();
            if (tb != null) tb.Text = CurrentFilterValue;
        }

        /// <summary>Takes the filter value from the filter cell (before a Filter command).</summary>
        internal void ReadFilter(TableCell cell)
        {
            CurrentFilterValue = GetCurrentFilterValueFromControl(cell);
            if (CurrentFilterFunction == GridKnownFunction.NoFilter && CurrentFilterValue.Length > 0) CurrentFilterFunction = GridKnownFunction.Contains;
            if (CurrentFilterValue.Length == 0) CurrentFilterFunction = GridKnownFunction.NoFilter;
        }

        internal void WriteFilter(TableCell cell) { SetCurrentFilterValueToControl(cell); }

        internal string FilterField { get { return GetFilterDataField(); } }

        /// <summary>The value of the data row under this column, for filtering and key values.</summary>
        internal object EvalField(object dataItem, string field)
        {
            // A DataField that the data item lacks gives null, and so an empty or EmptyDataText
            // cell, in this stub, unlike RadGrid, which throws for such a field.
            if (dataItem == null || string.IsNullOrEmpty(field)) return null;
            try { return DataBinder.Eval(dataItem, field); } catch (HttpException) { return null; }
        }
    }

    /// <summary>A column whose cells can be edited (has a DataField).</summary>
    public abstract class GridEditableColumn : GridColumn
    {
        public virtual string DataField { get { return (string)ViewState["DataField"] ?? ""; } set { ViewState["DataField"] = value; if (string.IsNullOrEmpty(UniqueName)) UniqueName = value; } }
        public bool ReadOnly { get { return (bool)(ViewState["ReadOnly"] ?? false); } set { ViewState["ReadOnly"] = value; } }
        public bool AllowFiltering { get { return (bool)(ViewState["AllowFiltering"] ?? true); } set { ViewState["AllowFiltering"] = value; } }
        public bool AllowSorting { get { return (bool)(ViewState["AllowSorting"] ?? true); } set { ViewState["AllowSorting"] = value; } }
        public bool ForceExtractValue { get; set; }
        public override bool IsEditable { get { return !ReadOnly; } }
        public override bool SupportsFiltering() { return AllowFiltering && !string.IsNullOrEmpty(DataField); }
        protected override string GetFilterDataField() { return DataField; }
        protected override bool Sortable { get { return AllowSorting && !string.IsNullOrEmpty(SortExpression); } }
        public override string GetDefaultGroupByExpression() { return DataField + " Group By " + DataField; }

        /// <summary>Text of the cell for one data row.</summary>
        protected internal virtual string FormatValue(object value) { return value == null || value is DBNull ? "" : Convert.ToString(value, CultureInfo.CurrentCulture); }

        /// <summary>The value the user entered in the cell's editor (or the cell text outside edit mode).</summary>
        internal virtual object ExtractValue(TableCell cell)
        {
            var tb = cell.Controls.OfType<ITextControl>().FirstOrDefault();
            return tb != null ? tb.Text : HttpUtility.HtmlDecode(cell.Text);
        }
    }

    public class GridBoundColumn : GridEditableColumn
    {
        public override string DataField { get { return base.DataField; } set { base.DataField = value; if (string.IsNullOrEmpty(SortExpression)) SortExpression = value; } }
        public string DataFormatString { get { return (string)ViewState["DataFormatString"] ?? ""; } set { ViewState["DataFormatString"] = value; } }
        public bool HtmlEncode { get { return (bool)(ViewState["HtmlEncode"] ?? false); } set { ViewState["HtmlEncode"] = value; } }
        public string EmptyDataText { get; set; } = "&nbsp;";
        public bool ConvertEmptyStringToNull { get; set; } = true;
        public int MaxLength { get; set; }

        protected internal override string FormatValue(object value)
        {
            if (value == null || value is DBNull) return EmptyDataText;
            string s = string.IsNullOrEmpty(DataFormatString) ? Convert.ToString(value, CultureInfo.CurrentCulture) : string.Format(CultureInfo.CurrentCulture, DataFormatString, value);
            return HtmlEncode ? HttpUtility.HtmlEncode(s) : s;
        }

        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (!(inItem is GridEditableItem) || inItem is GridFilteringItem) return;
            if (inItem.IsInEditMode && !ReadOnly)
            {
                var tb = new TextBox { ID = "TB_" + UniqueName };
                if (MaxLength > 0) tb.MaxLength = MaxLength;
                tb.DataBinding += (s, e) => { var v = EvalField(inItem.DataItem, DataField); tb.Text = v == null || v is DBNull ? "" : Convert.ToString(v, CultureInfo.CurrentCulture); };
                cell.Controls.Add(tb);
            }
            else
                cell.DataBinding += (s, e) => cell.Text = FormatValue(EvalField(inItem.DataItem, DataField));
        }
    }

    public enum GridNumericColumnType { Number, Currency, Percent }

    /// <summary>
    /// NumericType and AllowRounding are not read, and edit mode gets the plain TextBox of
    /// GridBoundColumn, unlike RadGrid, whose numeric column edits through a RadNumericTextBox.
    /// </summary>
    public class GridNumericColumn : GridBoundColumn
    {
        public int DecimalDigits { get; set; } = -1;
        public GridNumericColumnType NumericType { get; set; }
        public bool AllowRounding { get; set; } = true;

        protected internal override string FormatValue(object value)
        {
            if (DecimalDigits >= 0 && string.IsNullOrEmpty(DataFormatString) && value is IConvertible && !(value is string) && !(value is DBNull))
                return Convert.ToDecimal(value).ToString("N" + DecimalDigits, CultureInfo.CurrentCulture);
            return base.FormatValue(value);
        }
    }

    public class GridCheckBoxColumn : GridEditableColumn
    {
        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (!(inItem is GridEditableItem) || inItem is GridFilteringItem) return;
            var cb = new CheckBox { ID = "CB_" + UniqueName, Enabled = inItem.IsInEditMode && !ReadOnly };
            cb.DataBinding += (s, e) => { var v = EvalField(inItem.DataItem, DataField); cb.Checked = v is bool ? (bool)v : v != null && !(v is DBNull) && Convert.ToBoolean(v); };
            cell.Controls.Add(cb);
        }

        internal override object ExtractValue(TableCell cell)
        {
            var cb = cell.Controls.OfType<CheckBox>().FirstOrDefault();
            return cb != null && cb.Checked;
        }
    }

    public class GridTemplateColumn : GridEditableColumn
    {
        public ITemplate ItemTemplate { get; set; }
        public ITemplate EditItemTemplate { get; set; }
        public ITemplate InsertItemTemplate { get; set; }
        public ITemplate HeaderTemplate { get; set; }
        public ITemplate FooterTemplate { get; set; }
        public override bool IsEditable { get { return EditItemTemplate != null; } }

        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            if (inItem is GridHeaderItem && HeaderTemplate != null) { HeaderTemplate.InstantiateIn(cell); return; }
            if (inItem is GridFooterItem && FooterTemplate != null) { FooterTemplate.InstantiateIn(cell); return; }
            base.InitializeCell(cell, columnIndex, inItem);
            if (!(inItem is GridEditableItem) || inItem is GridFilteringItem) return;
            ITemplate t = inItem is GridEditFormInsertItem && InsertItemTemplate != null ? InsertItemTemplate
                : inItem.IsInEditMode && EditItemTemplate != null ? EditItemTemplate : ItemTemplate;
            if (t != null) t.InstantiateIn(cell);
            else if (!string.IsNullOrEmpty(DataField))
                cell.DataBinding += (s, e) => cell.Text = HttpUtility.HtmlEncode(FormatValue(EvalField(inItem.DataItem, DataField)));
        }

        /// <summary>
        /// In this stub template cells always contribute null. RadGrid instead takes the values of
        /// a template column from the two-way Bind expressions of its edit template.
        /// </summary>
        internal override object ExtractValue(TableCell cell) { return null; }
    }

    public enum GridButtonColumnType { LinkButton, PushButton, ImageButton, FontIconButton }

    public class GridButtonColumn : GridColumn
    {
        public string Text { get; set; }
        public string DataTextField { get; set; }
        public string DataTextFormatString { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }
        public GridButtonColumnType ButtonType { get; set; }
        public string ImageUrl { get; set; }
        public string ConfirmText { get; set; }
        public string ConfirmTitle { get; set; }
        public string ButtonCssClass { get; set; }

        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (!(inItem is GridDataItem)) return;
            IButtonControl b;
            // FontIconButton falls to the default case here and gives a LinkButton, unlike
            // RadGrid, which renders a font-icon button for it.
            switch (ButtonType)
            {
                case GridButtonColumnType.PushButton: b = new Button(); break;
                case GridButtonColumnType.ImageButton: b = new ImageButton { ImageUrl = ImageUrl }; break;
                default: b = new LinkButton(); break;
            }
            var c = (WebControl)b;
            c.ID = "BTN_" + UniqueName;
            if (!string.IsNullOrEmpty(ButtonCssClass)) c.CssClass = ButtonCssClass;
            b.CommandName = CommandName;
            b.CommandArgument = CommandArgument;
            b.Text = Text;
            if (!string.IsNullOrEmpty(ConfirmText)) c.Attributes["onclick"] = "if(!confirm('" + HttpUtility.JavaScriptStringEncode(ConfirmText) + "'))return false;";
            if (!string.IsNullOrEmpty(DataTextField))
                c.DataBinding += (s, e) =>
                {
                    var v = EvalField(inItem.DataItem, DataTextField);
                    b.Text = string.IsNullOrEmpty(DataTextFormatString) ? Convert.ToString(v) : string.Format(DataTextFormatString, v);
                };
            cell.Controls.Add(c);
        }
    }

    /// <summary>A check box per row that selects the row on the server.</summary>
    public class GridClientSelectColumn : GridColumn
    {
        public override void InitializeCell(TableCell cell, int columnIndex, GridItem inItem)
        {
            base.InitializeCell(cell, columnIndex, inItem);
            if (!(inItem is GridDataItem)) return;
            // In this stub selection posts back through an AutoPostBack check box, and the header
            // gets no select-all check box. RadGrid's client-select column selects rows on the
            // client and shows a select-all check box in the header.
            var cb = new CheckBox { ID = "SelectCheckBox", AutoPostBack = true };
            cb.PreRender += (s, e) => cb.Checked = inItem.Selected;
            cb.CheckedChanged += (s, e) => inItem.Selected = cb.Checked;
            cell.Controls.Add(cb);
        }
    }

    /// <summary>The editor of a bound column in an edited item.</summary>
    public interface IGridColumnEditor
    {
        Control ContainerControl { get; }
    }

    public class GridTextBoxColumnEditor : IGridColumnEditor
    {
        internal GridTextBoxColumnEditor(TableCell cell, TextBox tb) { ContainerControl = cell; TextBoxControl = tb; }
        public Control ContainerControl { get; private set; }
        public TextBox TextBoxControl { get; private set; }
        public string Text { get { return TextBoxControl?.Text; } set { if (TextBoxControl != null) TextBoxControl.Text = value; } }
    }

    /// <summary>The columns of a table view; an IList so that markup can declare them.</summary>
    public class GridColumnCollection : IEnumerable<GridColumn>, IList
    {
        private readonly List<GridColumn> _list = new List<GridColumn>();
        private readonly GridTableView _owner;
        internal GridColumnCollection(GridTableView owner) { _owner = owner; }

        public int Count { get { return _list.Count; } }
        public GridColumn this[int index] { get { return _list[index]; } }
        public void Add(GridColumn column) { column.Owner = _owner; _list.Add(column); }
        public void AddAt(int index, GridColumn column) { Insert(index, column); }
        public void Insert(int index, GridColumn column) { column.Owner = _owner; _list.Insert(index, column); }
        public void Remove(GridColumn column) { _list.Remove(column); }
        public void RemoveAt(int index) { _list.RemoveAt(index); }
        public void Clear() { _list.Clear(); }
        public bool Contains(GridColumn column) { return _list.Contains(column); }
        public int IndexOf(GridColumn column) { return _list.IndexOf(column); }

        public GridColumn FindByUniqueName(string name)
        {
            var c = FindByUniqueNameSafe(name);
            if (c == null) throw new GridException("Cannot find a column with UniqueName '" + name + "'");
            return c;
        }

        public GridColumn FindByUniqueNameSafe(string name) { return _list.FirstOrDefault(c => c.UniqueName == name); }

        public GridColumn FindByDataField(string dataField)
        {
            var c = FindByDataFieldSafe(dataField);
            if (c == null) throw new GridException("Cannot find a column with DataField '" + dataField + "'");
            return c;
        }

        public GridColumn FindByDataFieldSafe(string dataField) { return FindAllByDataField(dataField).FirstOrDefault(); }

        public GridColumn[] FindAllByDataField(string dataField)
        {
            return _list.Where(c => c is GridEditableColumn && ((GridEditableColumn)c).DataField == dataField).ToArray();
        }

        public IEnumerator<GridColumn> GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _list.GetEnumerator(); }
        int IList.Add(object value) { Add((GridColumn)value); return _list.Count - 1; }
        bool IList.Contains(object value) { return _list.Contains(value as GridColumn); }
        int IList.IndexOf(object value) { return _list.IndexOf(value as GridColumn); }
        void IList.Insert(int index, object value) { Insert(index, (GridColumn)value); }
        void IList.Remove(object value) { _list.Remove(value as GridColumn); }
        object IList.this[int index] { get { return _list[index]; } set { var c = (GridColumn)value; c.Owner = _owner; _list[index] = c; } }
        bool IList.IsReadOnly { get { return false; } }
        bool IList.IsFixedSize { get { return false; } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)_list).CopyTo(array, index); }
        object ICollection.SyncRoot { get { return _list; } }
        bool ICollection.IsSynchronized { get { return false; } }
    }

    public class GridException : Exception
    {
        public GridException(string message) : base(message) { }
    }

    public class GridColumnGroup
    {
        public string Name { get; set; }
        public string HeaderText { get; set; }
        public string ParentGroupName { get; set; }
        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();
    }

    public class GridColumnGroupCollection : List<GridColumnGroup>
    {
        public GridColumnGroup FindGroupByName(string name) { return Find(g => g.Name == name); }
    }
}
