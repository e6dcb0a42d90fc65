// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadAutoCompleteBox, the combo box's web-service data
// (RadComboBoxData / ItemData / Context) and load-on-demand event, RadCheckBoxList / RadRadioButtonList,
// RadPanelBar, RadClientExportManager settings, the scheduler's resource styles, appointments and iCalendar
// export, the org chart's data-service types and the grid's command-item control and drag-and-drop event.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class AutoCompleteBoxEntry
    {
        public AutoCompleteBoxEntry() { }
        public AutoCompleteBoxEntry(string text) { Text = text; }
        public AutoCompleteBoxEntry(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    public class AutoCompleteBoxEntryCollection : List<AutoCompleteBoxEntry> { }

    public class AutoCompleteEntryEventArgs : EventArgs
    {
        public AutoCompleteEntryEventArgs(AutoCompleteBoxEntry entry) { Entry = entry; }
        public AutoCompleteBoxEntry Entry { get; private set; }
    }

    public delegate void AutoCompleteEntryEventHandler(object sender, AutoCompleteEntryEventArgs e);

    /// <summary>A text input holding entries separated by Delimiter; added and removed entries raise events.</summary>
    public class RadAutoCompleteBox : RadDataBoundControl, IPostBackDataHandler
    {
        public AutoCompleteBoxEntryCollection Entries { get; } = new AutoCompleteBoxEntryCollection();
        public string Delimiter { get; set; } = ";";
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        public string EmptyMessage { get; set; }
        public bool AllowCustomEntry { get; set; } = true;

        public string Text
        {
            get { return string.Concat(Entries.Select(e => e.Text + Delimiter)); }
            set { Entries.Clear(); Entries.AddRange(Split(value).Select(t => new AutoCompleteBoxEntry(t))); }
        }

        public event AutoCompleteEntryEventHandler EntryAdded;
        public event AutoCompleteEntryEventHandler EntryRemoved;

        private List<AutoCompleteBoxEntry> _added = new List<AutoCompleteBoxEntry>(), _removed = new List<AutoCompleteBoxEntry>();

        private IEnumerable<string> Split(string text)
        {
            return (text ?? "").Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries).Select(t => t.Trim()).Where(t => t.Length > 0);
        }

        protected override object SaveViewState() { return new Pair(base.SaveViewState(), Entries.Select(e => new[] { e.Text, e.Value }).ToArray()); }

        protected override void LoadViewState(object savedState)
        {
            var p = (Pair)savedState;
            base.LoadViewState(p.First);
            Entries.Clear();
            foreach (string[] e in (string[][])p.Second) Entries.Add(new AutoCompleteBoxEntry(e[0], e[1]));
        }

        /// <summary>
        /// AllowCustomEntry is never read, so any posted text becomes a new entry even when it is
        /// false. Telerik's control keeps users from adding text that matches no data item when
        /// AllowCustomEntry is false.
        /// </summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null) return false;
            var texts = Split(posted).ToList();
            _removed = Entries.Where(e => !texts.Contains(e.Text)).ToList();
            _added = texts.Where(t => !Entries.Any(e => e.Text == t)).Select(t => new AutoCompleteBoxEntry(t)).ToList();
            foreach (var r in _removed) Entries.Remove(r);
            Entries.AddRange(_added);
            return _added.Count + _removed.Count > 0;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            foreach (var a in _added) EntryAdded?.Invoke(this, new AutoCompleteEntryEventArgs(a));
            foreach (var r in _removed) EntryRemoved?.Invoke(this, new AutoCompleteEntryEventArgs(r));
        }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); Page?.RegisterRequiresPostBack(this); }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }

        /// <summary>
        /// Renders one plain text input whose value is Text, the entries each followed by
        /// Delimiter. Telerik's RadAutoCompleteBox instead renders a token list with drop-down and
        /// client script, so markup and styling differ here.
        /// </summary>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>An item returned by a combo box's web service.</summary>
    public class RadComboBoxItemData
    {
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Enabled { get; set; } = true;
        public IDictionary<string, object> Attributes { get; } = new Dictionary<string, object>();
    }

    public class RadComboBoxData
    {
        public RadComboBoxItemData[] Items { get; set; } = new RadComboBoxItemData[0];
        public bool EndOfItems { get; set; }
        public string Message { get; set; }
    }

    /// <summary>What a combo box sends its web service: the typed text, the items it has, and custom values.</summary>
    public class RadComboBoxContext : Dictionary<string, object>
    {
        public string Text { get { object o; return TryGetValue("Text", out o) ? Convert.ToString(o) : ""; } }
        public int NumberOfItems { get { object o; return TryGetValue("NumberOfItems", out o) ? Convert.ToInt32(o) : 0; } }
    }

    public class RadComboBoxItemsRequestedEventArgs : EventArgs
    {
        public RadComboBoxItemsRequestedEventArgs(string text, int numberOfItems) { Text = text; NumberOfItems = numberOfItems; }
        public string Text { get; private set; }
        public int NumberOfItems { get; private set; }
        public bool EndOfItems { get; set; }
        public string Message { get; set; }
        public RadComboBoxContext Context { get; } = new RadComboBoxContext();
    }

    public delegate void RadComboBoxItemsRequestedEventHandler(object sender, RadComboBoxItemsRequestedEventArgs e);

    public class ButtonListItem : ControlItem
    {
        public ButtonListItem() { }
        public ButtonListItem(string text) : base(text, null) { }
        public ButtonListItem(string text, string value) : base(text, value) { }
    }

    /// <summary>Check boxes, one per item; several can be selected.</summary>
    public class RadCheckBoxList : RadListControlBase<ButtonListItem>
    {
        public event EventHandler SelectedIndexChanged;
        protected override bool Multiple { get { return true; } }
        protected override void RaiseSelectionChanged() { SelectedIndexChanged?.Invoke(this, EventArgs.Empty); }
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }
        protected virtual string InputType { get { return "checkbox"; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (ID != null) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (var i in Items.Where(x => x.Visible))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType);
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, i.Value);
                if (i.Selected) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, ""));
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.WriteEncodedText(i.Text ?? "");
                writer.RenderEndTag();
            }
        }
    }

    /// <summary>Radio buttons, one per item; one can be selected.</summary>
    public class RadRadioButtonList : RadCheckBoxList
    {
        protected override bool Multiple { get { return false; } }
        protected override string InputType { get { return "radio"; } }
    }

    public class RadPanelItem : WebControl, INamingContainer
    {
        public RadPanelItem() : base(HtmlTextWriterTag.Div) { }
        public string Text { get; set; }
        public string Value { get; set; }
        public bool Expanded { get; set; }
        public ITemplate ContentTemplate { get; set; }

        protected override void CreateChildControls() { ContentTemplate?.InstantiateIn(this); }

        /// <summary>
        /// Expanded is not used here, so the heading and the full content of every item are always
        /// written. In Telerik's RadPanelBar a collapsed item's content stays hidden until the user
        /// expands it.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.WriteEncodedText(Text ?? "");
            writer.RenderEndTag();
            base.RenderContents(writer);
        }
    }

    /// <summary>Panels stacked one under another.</summary>
    public class RadPanelBar : RadWebControl
    {
        public RadPanelBar() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<RadPanelItem> Items { get; } = new List<RadPanelItem>();

        protected override void CreateChildControls()
        {
            foreach (var i in Items) Controls.Add(i);
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EnsureChildControls();
        }
    }

    public class ClientExportPdfSettings
    {
        public Dictionary<string, string> Fonts { get; } = new Dictionary<string, string>();
        public string FileName { get; set; }
    }

    /// <summary>Export of page parts to PDF in the browser: kept as settings (no client script here).</summary>
    public class RadClientExportManager : RadWebControl
    {
        public ClientExportPdfSettings PdfSettings { get; } = new ClientExportPdfSettings();
        /// <summary>
        /// Renders nothing and registers no script, so nothing is exported in the browser by this
        /// stub. Telerik's RadClientExportManager emits client script that does the PDF export,
        /// using these settings.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    public class RadSchedulerContextMenu : RadContextMenu { }

    public class ResourcesPopulatingEventArgs : EventArgs
    {
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();
        public ICredentials Credentials { get; set; }
    }

    public delegate void ResourcesPopulatingEventHandler(object sender, ResourcesPopulatingEventArgs e);

    /// <summary>Colours of appointments that use one resource (type and key).</summary>
    public class ResourceStyleMapping
    {
        public ResourceStyleMapping() { }
        public ResourceStyleMapping(string type, string key, string applyCssClass) { Type = type; Key = key; ApplyCssClass = applyCssClass; }
        public string Type { get; set; }
        public string Key { get; set; }
        public string Text { get; set; }
        public string ApplyCssClass { get; set; }
        public System.Drawing.Color BackColor { get; set; }
        public System.Drawing.Color BorderColor { get; set; }
    }

    public class ResourceStyleMappingCollection : List<ResourceStyleMapping> { }

    public partial class Appointment
    {
        public Appointment() { }
        public Appointment(object id, DateTime start, DateTime end, string subject) { ID = id; Start = start; End = end; Subject = subject; }
        public object ID { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string RecurrenceRule { get; set; }
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public System.Drawing.Color BackColor { get; set; }
    }

    /// <summary>The part of the scheduler the portal uses: resource styles and export to iCalendar.</summary>
    public partial class RadScheduler
    {
        public ResourceStyleMappingCollection ResourceStyles { get; } = new ResourceStyleMappingCollection();

        public event ResourcesPopulatingEventHandler ResourcesPopulating;

        /// <summary>Writes the appointments as an iCalendar (RFC 5545) document.</summary>
        public static string ExportToICalendar(IEnumerable<Appointment> appointments)
        {
            var sb = new StringBuilder();
            sb.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//Telerik.Web.UI stand-in//EN\r\n");
            foreach (var a in appointments)
            {
                sb.Append("BEGIN:VEVENT\r\n");
                sb.Append("UID:").Append(Escape(Convert.ToString(a.ID, CultureInfo.InvariantCulture) ?? Guid.NewGuid().ToString())).Append("\r\n");
                sb.Append("DTSTAMP:").Append(DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("DTSTART:").Append(a.Start.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("DTEND:").Append(a.End.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture)).Append("\r\n");
                sb.Append("SUMMARY:").Append(Escape(a.Subject)).Append("\r\n");
                if (!string.IsNullOrEmpty(a.Description)) sb.Append("DESCRIPTION:").Append(Escape(a.Description)).Append("\r\n");
                if (!string.IsNullOrEmpty(a.RecurrenceRule)) sb.Append(a.RecurrenceRule.Trim()).Append("\r\n");
                sb.Append("END:VEVENT\r\n");
            }
            sb.Append("END:VCALENDAR\r\n");
            return sb.ToString();
        }

        private static string Escape(string s)
        {
            return (s ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }
    }

    public class OrgChartRenderedFieldData
    {
        public string Label { get; set; }
        public string Text { get; set; }
    }

    public class OrgChartNodeData
    {
        public string Id { get; set; }
        public List<OrgChartRenderedFieldData> RenderedFieldsData { get; } = new List<OrgChartRenderedFieldData>();
    }

    public class OrgChartGroupItemData
    {
        public string Id { get; set; }
        public string ImageUrl { get; set; }
        public List<OrgChartRenderedFieldData> RenderedFieldsData { get; } = new List<OrgChartRenderedFieldData>();
    }

    /// <summary>The web service that feeds a RadOrgChart with node and group-item details.</summary>
    public interface IOrgChartDataService
    {
        OrgChartNodeData[] LoadNodeData(OrgChartNodeData node, IDictionary<string, object> context);
        OrgChartGroupItemData[] LoadGroupItemData(OrgChartNodeData node, IDictionary<string, object> context);
    }

    /// <summary>The built-in part of a grid's command item: the add, refresh and export buttons.</summary>
    public class GridCommandItemControl : WebControl, INamingContainer
    {
        public GridCommandItemControl() : base(HtmlTextWriterTag.Div)
        {
            AddButton = new LinkButton { ID = "AddNewRecordButton", Text = "Add new record", CommandName = RadGrid.InitInsertCommandName };
            RefreshButton = new LinkButton { ID = "RebindGridButton", Text = "Refresh", CommandName = RadGrid.RebindGridCommandName };
            ExportButton = new LinkButton { ID = "ExportToExcelButton", Text = "Export to Excel", CommandName = RadGrid.ExportToExcelCommandName, Visible = false };
            Controls.Add(AddButton);
            Controls.Add(RefreshButton);
            Controls.Add(ExportButton);
        }

        public LinkButton AddButton { get; private set; }
        public LinkButton RefreshButton { get; private set; }
        public LinkButton ExportButton { get; private set; }
    }

    public enum GridItemDropPosition { Above, Below }

    public class GridDragDropEventArgs : EventArgs
    {
        public GridDragDropEventArgs(IList<GridDataItem> draggedItems, GridDataItem destDataItem, RadGrid destinationGrid, GridItemDropPosition dropPosition)
        { DraggedItems = draggedItems; DestDataItem = destDataItem; DestinationGrid = destinationGrid; DropPosition = dropPosition; }
        public IList<GridDataItem> DraggedItems { get; private set; }
        public GridDataItem DestDataItem { get; private set; }
        public RadGrid DestinationGrid { get; private set; }
        public GridItemDropPosition DropPosition { get; private set; }
    }

    public delegate void GridDragDropEventHandler(object sender, GridDragDropEventArgs e);
}
