// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): the list controls RadComboBox, RadDropDownList and
// RadListBox with their items. They bind to a data source (DataTextField / DataValueField), keep their items in
// view state, render an HTML select (or check boxes) and read the selection back from the post.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>An item of a list control: text, value and state.</summary>
    public abstract class ControlItem
    {
        protected ControlItem() { }
        protected ControlItem(string text, string value) { Text = text; Value = value; }
        private string _value;
        public string Text { get; set; }
        public string Value { get { return _value ?? Text ?? ""; } set { _value = value; } }
        public bool Selected { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public string ImageUrl { get; set; }
        public object DataItem { get; set; }
        public System.Web.UI.AttributeCollection Attributes { get; } = new System.Web.UI.AttributeCollection(new StateBag());
        /// <summary>The position in the owner's list, -1 outside a list.</summary>
        public int Index { get; internal set; } = -1;
    }

    public class ControlItemCollection<TItem> : List<TItem> where TItem : ControlItem
    {
        public new void Add(TItem item) { item.Index = Count; base.Add(item); }
        public new void Insert(int index, TItem item) { base.Insert(index, item); Renumber(); }
        public new void Remove(TItem item) { base.Remove(item); Renumber(); }
        public new void RemoveAt(int index) { base.RemoveAt(index); Renumber(); }
        public void AddRange(IEnumerable<TItem> items) { foreach (var i in items) Add(i); }
        public TItem FindItemByValue(string value) { return this.FirstOrDefault(i => i.Value == value); }
        public TItem FindItemByText(string text) { return this.FirstOrDefault(i => i.Text == text); }
        public int FindItemIndexByValue(string value) { return FindIndex(i => i.Value == value); }
        public int FindItemIndexByText(string text) { return FindIndex(i => i.Text == text); }
        private void Renumber() { for (int i = 0; i < Count; i++) this[i].Index = i; }
    }

    /// <summary>Shared server part of the list controls.</summary>
    public abstract class RadListControlBase<TItem> : RadDataBoundControl, IPostBackDataHandler where TItem : ControlItem, new()
    {
        public ControlItemCollection<TItem> Items { get; } = new ControlItemCollection<TItem>();
        public string DataTextField { get { return (string)ViewState["DataTextField"] ?? ""; } set { ViewState["DataTextField"] = value; } }
        public string DataValueField { get { return (string)ViewState["DataValueField"] ?? ""; } set { ViewState["DataValueField"] = value; } }
        public string DataTextFormatString { get; set; }
        public bool AppendDataBoundItems { get; set; }
        public bool AutoPostBack { get { return (bool)(ViewState["AutoPostBack"] ?? false); } set { ViewState["AutoPostBack"] = value; } }
        public bool CausesValidation { get; set; }
        public string ValidationGroup { get; set; }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        public virtual int SelectedIndex
        {
            get { return Items.FindIndex(i => i.Selected); }
            set { for (int i = 0; i < Items.Count; i++) Items[i].Selected = i == value; }
        }

        public TItem SelectedItem { get { int i = SelectedIndex; return i < 0 ? null : Items[i]; } }

        public virtual string SelectedValue
        {
            get { var i = SelectedItem; return i == null ? "" : i.Value; }
            set
            {
                int idx = Items.FindItemIndexByValue(value);
                if (idx < 0 && Items.Count > 0 && !string.IsNullOrEmpty(value) && !AcceptsMissingValue)
                    throw new ArgumentOutOfRangeException("value", "Selection out of range");
                SelectedIndex = idx;
            }
        }

        /// <summary>True where a value that no item holds is taken as free text instead of an error.</summary>
        protected virtual bool AcceptsMissingValue { get { return false; } }

        public void ClearSelection() { foreach (var i in Items) i.Selected = false; }

        public TItem FindItemByValue(string value) { return Items.FindItemByValue(value); }
        public TItem FindItemByText(string text) { return Items.FindItemByText(text); }
        public int FindItemIndexByValue(string value) { return Items.FindItemIndexByValue(value); }

        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            base.PerformDataBinding(dataSource);
            if (dataSource == null) return;
            string selected = SelectedValue;
            if (!AppendDataBoundItems) Items.Clear();
            foreach (object row in dataSource)
            {
                var item = new TItem();
                item.DataItem = row;
                item.Text = string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row)
                    : string.IsNullOrEmpty(DataTextFormatString) ? Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField))
                    : DataBinder.GetPropertyValue(row, DataTextField, DataTextFormatString);
                item.Value = string.IsNullOrEmpty(DataValueField) ? item.Text : Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField));
                Items.Add(item);
                OnItemDataBound(item);
            }
            if (!string.IsNullOrEmpty(selected)) SelectedValue = selected;
        }

        protected virtual void OnItemDataBound(TItem item) { }

        protected override object SaveViewState()
        {
            var items = Items.Select(i => new object[] { i.Text, i.Value, i.Selected, i.Enabled, ItemState(i) }).ToArray();
            return new Pair(base.SaveViewState(), items);
        }

        protected override void LoadViewState(object savedState)
        {
            var p = savedState as Pair;
            if (p == null) { base.LoadViewState(savedState); return; }
            base.LoadViewState(p.First);
            Items.Clear();
            foreach (object[] o in (object[])p.Second)
            {
                var item = new TItem { Text = (string)o[0], Value = (string)o[1], Selected = (bool)o[2], Enabled = (bool)o[3] };
                LoadItemState(item, o[4]);
                Items.Add(item);
            }
        }

        protected virtual object ItemState(TItem item) { return null; }
        protected virtual void LoadItemState(TItem item, object state) { }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); Page?.RegisterRequiresPostBack(this); }

        /// <summary>Reads the posted selection; true when it changed.</summary>
        protected virtual bool LoadPostSelection(NameValueCollection post)
        {
            string[] values = post.GetValues(UniqueID);
            if (values == null) return false;
            var before = string.Join(",", Items.Where(i => i.Selected).Select(i => i.Index));
            foreach (var i in Items) i.Selected = values.Contains(i.Value);
            return before != string.Join(",", Items.Where(i => i.Selected).Select(i => i.Index));
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            if (!Enabled) return false;
            return LoadPostSelection(postCollection);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (CausesValidation && Page != null) Page.Validate(ValidationGroup);
            RaiseSelectionChanged();
        }

        protected abstract void RaiseSelectionChanged();

        protected virtual bool Multiple { get { return false; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Multiple) writer.AddAttribute(HtmlTextWriterAttribute.Multiple, "multiple");
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var i in Items.Where(x => x.Visible))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.Value);
                if (i.Selected) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                if (!i.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(i.Text ?? "");
                writer.RenderEndTag();
            }
        }
    }

    public class RadComboBoxItem : ControlItem
    {
        public RadComboBoxItem() { }
        public RadComboBoxItem(string text) : base(text, null) { }
        public RadComboBoxItem(string text, string value) : base(text, value) { }
        public bool Checked { get; set; }
        public bool IsSeparator { get; set; }
    }

    public class RadComboBoxItemCollection : ControlItemCollection<RadComboBoxItem> { }

    /// <summary>Texts of the combo box's own user interface.</summary>
    public class ComboBoxStrings
    {
        public string AllItemsCheckedString { get; set; } = "All items checked";
        public string ItemsCheckedString { get; set; } = "items checked";
        public string CheckAllString { get; set; } = "Check All";
        public string NoMatches { get; set; } = "No matches";
        public string ShowMoreFormatString { get; set; } = "Items <b>1</b>-<b>{0}</b> out of <b>{1}</b>";
    }

    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
        { Text = text; OldText = oldText; Value = value; OldValue = oldValue; }
        public string Text { get; private set; }
        public string OldText { get; private set; }
        public string Value { get; private set; }
        public string OldValue { get; private set; }
    }

    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    public enum RadComboBoxFilter { None, Contains, StartsWith }

    public partial class RadComboBox : RadListControlBase<RadComboBoxItem>
    {
        private string _oldText, _oldValue;

        public string Text
        {
            get { var i = SelectedItem; return i != null ? i.Text : (string)ViewState["Text"] ?? ""; }
            set { ViewState["Text"] = value; int i = Items.FindItemIndexByText(value); if (i >= 0) SelectedIndex = i; }
        }

        public string EmptyMessage { get { return (string)ViewState["EmptyMessage"] ?? ""; } set { ViewState["EmptyMessage"] = value; } }
        public string Label { get; set; }
        public string InputCssClass { get; set; }
        public bool AllowCustomText { get { return (bool)(ViewState["AllowCustomText"] ?? false); } set { ViewState["AllowCustomText"] = value; } }
        public bool MarkFirstMatch { get; set; }
        public bool EnableLoadOnDemand { get; set; }
        public bool CheckBoxes { get { return (bool)(ViewState["CheckBoxes"] ?? false); } set { ViewState["CheckBoxes"] = value; } }
        public bool EnableCheckAllItemsCheckBox { get; set; }
        public RadComboBoxFilter Filter { get; set; }
        public string OnClientSelectedIndexChanged { get; set; }
        public ComboBoxStrings Localization { get; } = new ComboBoxStrings();

        protected override bool AcceptsMissingValue { get { return AllowCustomText; } }

        public IList<RadComboBoxItem> CheckedItems { get { return Items.Where(i => i.Checked).ToList(); } }

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;
        public event EventHandler ItemChecked;

        /// <summary>With EnableLoadOnDemand the items are asked for on the server, for the current text, when the list is empty.</summary>
        public event RadComboBoxItemsRequestedEventHandler ItemsRequested;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Raised during every server load while the list is empty, with the current text and
            // offset 0. Telerik raises ItemsRequested on a client callback when the open drop-down
            // asks for items, not during page load.
            if (EnableLoadOnDemand && Items.Count == 0) ItemsRequested?.Invoke(this, new RadComboBoxItemsRequestedEventArgs(Text, 0));
        }

        protected virtual void OnSelectedIndexChanged()
        {
            SelectedIndexChanged?.Invoke(this, new RadComboBoxSelectedIndexChangedEventArgs(Text, _oldText, SelectedValue, _oldValue));
        }

        protected override void RaiseSelectionChanged() { OnSelectedIndexChanged(); }

        protected override object ItemState(RadComboBoxItem item) { return item.Checked; }
        protected override void LoadItemState(RadComboBoxItem item, object state) { item.Checked = state is bool && (bool)state; }

        protected override bool LoadPostSelection(NameValueCollection post)
        {
            _oldText = Text; _oldValue = SelectedValue;
            if (CheckBoxes)
            {
                string[] chk = post.GetValues(UniqueID + "$checked") ?? new string[0];
                bool changed = false;
                foreach (var i in Items)
                {
                    bool c = chk.Contains(i.Value);
                    if (c != i.Checked) { i.Checked = c; changed = true; }
                }
                // Raised once while post data loads, however many items changed, with empty
                // arguments. Telerik raises ItemChecked once for each item whose check changed,
                // with that item in its arguments.
                if (changed) ItemChecked?.Invoke(this, EventArgs.Empty);
                return false;
            }
            string v = post[UniqueID];
            if (v == null) return false;
            if (Items.FindItemIndexByValue(v) < 0 && AllowCustomText) { ClearSelection(); ViewState["Text"] = v; return _oldText != v; }
            return base.LoadPostSelection(post);
        }

        /// <summary>
        /// Renders a plain select, or in check-box mode a div of labelled check boxes. Telerik's
        /// combo box renders its own div with a text input and a drop-down list, so client script
        /// or CSS written for that markup finds none of it here.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return CheckBoxes ? HtmlTextWriterTag.Div : HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!CheckBoxes) { base.AddAttributesToRender(writer); return; }
            if (ID != null) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!CheckBoxes)
            {
                if (!string.IsNullOrEmpty(EmptyMessage) && SelectedIndex < 0)
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Value, "");
                    writer.RenderBeginTag(HtmlTextWriterTag.Option);
                    writer.WriteEncodedText(EmptyMessage);
                    writer.RenderEndTag();
                }
                base.RenderContents(writer);
                return;
            }
            foreach (var i in Items.Where(x => x.Visible))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$checked");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.Value);
                if (i.Checked) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.WriteEncodedText(i.Text ?? "");
                writer.RenderEndTag();
            }
        }
    }

    public class DropDownListItem : ControlItem
    {
        public DropDownListItem() { }
        public DropDownListItem(string text) : base(text, null) { }
        public DropDownListItem(string text, string value) : base(text, value) { }
    }

    public class DropDownListEventArgs : EventArgs
    {
        public DropDownListEventArgs(int index, string text, string value) { Index = index; Text = text; Value = value; }
        public int Index { get; private set; }
        public string Text { get; private set; }
        public string Value { get; private set; }
    }

    public delegate void DropDownListEventHandler(object sender, DropDownListEventArgs e);

    public class RadDropDownList : RadListControlBase<DropDownListItem>
    {
        /// <summary>
        /// Only stored: nothing renders it when no item is selected. Telerik's drop-down list shows
        /// it as the prompt text in that case.
        /// </summary>
        public string DefaultMessage { get; set; }
        public string SelectedText { get { var i = SelectedItem; return i == null ? "" : i.Text; } }

        public event DropDownListEventHandler SelectedIndexChanged;

        protected virtual void OnSelectedIndexChanged(DropDownListEventArgs e) { SelectedIndexChanged?.Invoke(this, e); }

        protected override void RaiseSelectionChanged()
        {
            var i = SelectedItem;
            OnSelectedIndexChanged(new DropDownListEventArgs(SelectedIndex, i?.Text, i?.Value));
        }
    }

    public class RadListBoxItem : ControlItem
    {
        public RadListBoxItem() { }
        public RadListBoxItem(string text) : base(text, null) { }
        public RadListBoxItem(string text, string value) : base(text, value) { }
        public bool Checked { get; set; }
    }

    public enum ListBoxSelectionMode { Single, Multiple }

    public class RadListBox : RadListControlBase<RadListBoxItem>
    {
        public ListBoxSelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Only stores a flag here. Items still render as options, and Checked is never read from
        /// the post. Telerik's list box shows a check box for each item and posts their checked
        /// state back.
        /// </summary>
        public bool CheckBoxes { get; set; }
        public IList<RadListBoxItem> SelectedItems { get { return Items.Where(i => i.Selected).ToList(); } }
        public IList<RadListBoxItem> CheckedItems { get { return Items.Where(i => i.Checked).ToList(); } }

        protected override bool Multiple { get { return SelectionMode == ListBoxSelectionMode.Multiple; } }

        public event EventHandler SelectedIndexChanged;

        protected override void RaiseSelectionChanged() { SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }
    }
}
