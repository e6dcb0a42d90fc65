// Stand-in for AjaxControlToolkit: ReorderList. A data-bound list of templated items bound through a data
// source control. Instead of the toolkit's drag and drop, each item's drag handle holds "up" and "down" buttons
// that post back; a move updates the SortOrderField of the moved item (its new index) through the data source's Update,
// the "delete" command deletes through Delete, and "insert" raises InsertCommand.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    public enum ReorderHandleAlignment { Left, Right, Top, Bottom }

    public enum ReorderListInsertLocation { Beginning, End }

    public class ReorderListItem : WebControl, IDataItemContainer
    {
        public ReorderListItem(object dataItem, int itemIndex) : base(HtmlTextWriterTag.Li) { DataItem = dataItem; ItemIndex = itemIndex; }
        public object DataItem { get; private set; }
        public int ItemIndex { get; private set; }
        public bool IsAddItem { get; internal set; }
        int IDataItemContainer.DataItemIndex { get { return ItemIndex; } }
        int IDataItemContainer.DisplayIndex { get { return ItemIndex; } }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var ce = args as CommandEventArgs;
            if (ce == null || args is ReorderListCommandEventArgs) return false;
            RaiseBubbleEvent(this, new ReorderListCommandEventArgs(ce, source, this));
            return true;
        }
    }

    public class ReorderListCommandEventArgs : CommandEventArgs
    {
        public ReorderListCommandEventArgs(CommandEventArgs ce, object source, ReorderListItem item) : base(ce) { Source = source; Item = item; }
        public object Source { get; private set; }
        public ReorderListItem Item { get; private set; }
    }

    public class ReorderListItemReorderEventArgs : EventArgs
    {
        public ReorderListItemReorderEventArgs(ReorderListItem item, int oldIndex, int newIndex) { Item = item; OldIndex = oldIndex; NewIndex = newIndex; }
        public ReorderListItem Item { get; private set; }
        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
    }

    /// <summary>Container of the up/down buttons that stand in for the drag handle.</summary>
    internal class DragHandleButtons : Control
    {
        protected override void CreateChildControls()
        {
            Controls.Add(new LinkButton { ID = "up", Text = "&#9650;", CommandName = ReorderList.MoveUpCommandName });
            Controls.Add(new LinkButton { ID = "down", Text = "&#9660;", CommandName = ReorderList.MoveDownCommandName });
        }
    }

    public class ReorderList : CompositeDataBoundControl
    {
        internal const string MoveUpCommandName = "ReorderUp";
        internal const string MoveDownCommandName = "ReorderDown";

        public ITemplate ItemTemplate { get; set; }
        /// <summary>
        /// Never read here. In the toolkit, the item at EditIndex is rendered with this template,
        /// but this control keeps no edit state.
        /// </summary>
        public ITemplate EditItemTemplate { get; set; }
        /// <summary>
        /// Never instantiated here, whereas the toolkit shows this template as the drop target
        /// while an item is being dragged.
        /// </summary>
        public ITemplate ReorderTemplate { get; set; }
        public ITemplate DragHandleTemplate { get; set; }
        public ITemplate EmptyListTemplate { get; set; }
        public ITemplate InsertItemTemplate { get; set; }
        public string DataKeyField { get { return (string)ViewState["DataKeyField"] ?? ""; } set { ViewState["DataKeyField"] = value; } }
        public string SortOrderField { get { return (string)ViewState["SortOrderField"] ?? ""; } set { ViewState["SortOrderField"] = value; } }
        public bool AllowReorder { get; set; } = true;
        /// <summary>
        /// Never read here. Every up or down click posts back through its LinkButton, whatever this
        /// property is set to.
        /// </summary>
        public bool PostBackOnReorder { get; set; }
        public ReorderHandleAlignment DragHandleAlignment { get; set; }
        public ReorderListInsertLocation ItemInsertLocation { get; set; }

        public event EventHandler<ReorderListCommandEventArgs> ItemCommand;
        public event EventHandler<ReorderListCommandEventArgs> InsertCommand;
        public event EventHandler<ReorderListCommandEventArgs> DeleteCommand;
        public event EventHandler<ReorderListItemReorderEventArgs> ItemReorder;

        private object[] Keys { get { return (object[])ViewState["Keys"] ?? new object[0]; } set { ViewState["Keys"] = value; } }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Ul; } }

        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            var rows = dataSource == null ? new object[0] : dataSource.Cast<object>().ToArray();
            if (dataBinding && !string.IsNullOrEmpty(DataKeyField)) Keys = rows.Select(r => DataBinder.Eval(r, DataKeyField)).ToArray();
            if (InsertItemTemplate != null && ItemInsertLocation == ReorderListInsertLocation.Beginning) AddInsertItem();
            for (int i = 0; i < rows.Length; i++)
            {
                var item = new ReorderListItem(dataBinding ? rows[i] : null, i);
                if (AllowReorder && DragHandleAlignment == ReorderHandleAlignment.Left) AddHandle(item);
                ItemTemplate?.InstantiateIn(item);
                // Top and Bottom also reach this line, so the handle always follows the item
                // template. The toolkit places the handle above or below the content for those two
                // values.
                if (AllowReorder && DragHandleAlignment != ReorderHandleAlignment.Left) AddHandle(item);
                Controls.Add(item);
                if (dataBinding) item.DataBind();
            }
            if (rows.Length == 0 && EmptyListTemplate != null)
            {
                var empty = new ReorderListItem(null, -1);
                EmptyListTemplate.InstantiateIn(empty);
                Controls.Add(empty);
            }
            if (InsertItemTemplate != null && ItemInsertLocation == ReorderListInsertLocation.End) AddInsertItem();
            return rows.Length;
        }

        private void AddHandle(ReorderListItem item)
        {
            DragHandleTemplate?.InstantiateIn(item);
            item.Controls.Add(new DragHandleButtons { ID = "handle" });
        }

        private void AddInsertItem()
        {
            var ins = new ReorderListItem(null, -1) { IsAddItem = true, ID = "insert" };
            InsertItemTemplate.InstantiateIn(ins);
            Controls.Add(ins);
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            var e = args as ReorderListCommandEventArgs;
            if (e == null) return false;
            ItemCommand?.Invoke(this, e);
            int index = e.Item.ItemIndex;
            object key = index >= 0 && index < Keys.Length ? Keys[index] : null;
            switch (e.CommandName.ToLowerInvariant())
            {
                case "insert":
                    InsertCommand?.Invoke(this, e);
                    break;
                case "delete":
                    DeleteCommand?.Invoke(this, e);
                    if (IsBoundUsingDataSourceID)
                        GetData().Delete(new OrderedDictionary { { DataKeyField, key }, { SortOrderField, index } }, null, (n, ex) => ex == null);
                    break;
                case "reorderup":
                case "reorderdown":
                    int to = e.CommandName == MoveUpCommandName ? index - 1 : index + 1;
                    if (to < 0 || to >= Keys.Length) return true;
                    ItemReorder?.Invoke(this, new ReorderListItemReorderEventArgs(e.Item, index, to));
                    if (IsBoundUsingDataSourceID && !string.IsNullOrEmpty(SortOrderField))
                        GetData().Update(new OrderedDictionary { { DataKeyField, key } }, new OrderedDictionary { { SortOrderField, to } }, null, (n, ex) => ex == null);
                    break;
                // Edit, update and cancel commands end here and raise no event of their own. The
                // toolkit raises EditCommand, UpdateCommand and CancelCommand for them.
                default:
                    return true;
            }
            RequiresDataBinding = true;
            return true;
        }
    }
}
