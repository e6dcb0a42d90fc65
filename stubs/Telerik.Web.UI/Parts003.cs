// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): the parts the core library (003) uses beyond the portal's
// controls: responsive layout rows, the list view's data item, batch-editing commands, the date-time column and
// filter expressions of grid columns, detail tables, the scheduler's provider model, the combo box's drop-down
// width and RadBarcode (QR codes drawn by the QRCoder package).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>Responsive visibility of a layout row or column, per screen size.</summary>
    [ParseChildren(false)]
    [PersistChildren(true)]
    public class LayoutRow : WebControl
    {
        public LayoutRow() : base(HtmlTextWriterTag.Div) { }
        public bool HiddenXs { get; set; }
        public bool HiddenSm { get; set; }
        public bool HiddenMd { get; set; }
        public bool HiddenLg { get; set; }
        public bool HiddenXl { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            CssClass = (CssClass + " row" + LayoutColumn.HiddenClasses(HiddenXs, HiddenSm, HiddenMd, HiddenLg, HiddenXl)).Trim();
            base.AddAttributesToRender(writer);
        }
    }

    public partial class LayoutColumn
    {
        public bool HiddenXs { get; set; }
        public bool HiddenSm { get; set; }
        public bool HiddenMd { get; set; }
        public bool HiddenLg { get; set; }
        public bool HiddenXl { get; set; }

        internal static string HiddenClasses(bool xs, bool sm, bool md, bool lg, bool xl)
        {
            return (xs ? " hidden-xs" : "") + (sm ? " hidden-sm" : "") + (md ? " hidden-md" : "") + (lg ? " hidden-lg" : "") + (xl ? " hidden-xl" : "");
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            CssClass = (CssClass + HiddenClasses(HiddenXs, HiddenSm, HiddenMd, HiddenLg, HiddenXl)).Trim();
            base.AddAttributesToRender(writer);
        }
    }

    /// <summary>An item of a RadListView bound to one data row.</summary>
    public class RadListViewDataItem : Control, IDataItemContainer, INamingContainer
    {
        public RadListViewDataItem(object dataItem, int dataItemIndex) { DataItem = dataItem; DataItemIndex = dataItemIndex; }
        public object DataItem { get; private set; }
        public int DataItemIndex { get; private set; }
        /// <summary>
        /// DisplayIndex always equals DataItemIndex here. In Telerik's list view, DisplayIndex is
        /// the item's position on the current page, so the two differ once paging moves past the
        /// first page.
        /// </summary>
        public int DisplayIndex { get { return DataItemIndex; } }
    }

    public enum GridBatchEditingCommandType { Insert, Update, Delete }

    /// <summary>One change of a batch edit: the values before and after, by data field.</summary>
    public class GridBatchEditingCommand
    {
        public GridBatchEditingCommand(GridBatchEditingCommandType type, Hashtable oldValues, Hashtable newValues) { Type = type; OldValues = oldValues; NewValues = newValues; }
        public GridBatchEditingCommandType Type { get; private set; }
        public Hashtable OldValues { get; private set; }
        public Hashtable NewValues { get; private set; }
        public GridDataItem Item { get; set; }
    }

    public class GridDateTimeColumn : GridBoundColumn
    {
        public GridDateTimeColumn() { DataType = typeof(DateTime); }
        public bool EnableRangeFiltering { get; set; }
    }

    public abstract partial class GridColumn
    {
        /// <summary>The column's current filter as a DataView / SQL expression ("" without a filter).</summary>
        public virtual string EvaluateFilterExpression()
        {
            string field = GetFilterDataField();
            if (string.IsNullOrEmpty(field) || CurrentFilterFunction == GridKnownFunction.NoFilter) return "";
            string f = "[" + field + "]";
            bool text = DataType == typeof(string) || DataType == null;
            bool date = DataType == typeof(DateTime);
            Func<string, string> lit = v => text ? "'" + v.Replace("'", "''") + "'" : date ? "DATETIME'" + v.Replace("'", "") + "'" : v;
            string val = CurrentFilterValue ?? "";
            string[] two = val.Split(new[] { ' ' }, 2);
            switch (CurrentFilterFunction)
            {
                case GridKnownFunction.Contains: return f + " LIKE '%" + val.Replace("'", "''") + "%'";
                case GridKnownFunction.DoesNotContain: return f + " NOT LIKE '%" + val.Replace("'", "''") + "%'";
                case GridKnownFunction.StartsWith: return f + " LIKE '" + val.Replace("'", "''") + "%'";
                case GridKnownFunction.EndsWith: return f + " LIKE '%" + val.Replace("'", "''") + "'";
                case GridKnownFunction.EqualTo: return f + " = " + lit(val);
                case GridKnownFunction.NotEqualTo: return f + " <> " + lit(val);
                case GridKnownFunction.GreaterThan: return f + " > " + lit(val);
                case GridKnownFunction.LessThan: return f + " < " + lit(val);
                case GridKnownFunction.GreaterThanOrEqualTo: return f + " >= " + lit(val);
                case GridKnownFunction.LessThanOrEqualTo: return f + " <= " + lit(val);
                case GridKnownFunction.Between: return two.Length == 2 ? "(" + f + " >= " + lit(two[0]) + ") AND (" + f + " <= " + lit(two[1]) + ")" : "";
                case GridKnownFunction.NotBetween: return two.Length == 2 ? "(" + f + " < " + lit(two[0]) + ") OR (" + f + " > " + lit(two[1]) + ")" : "";
                case GridKnownFunction.IsEmpty: return f + " = ''";
                case GridKnownFunction.NotIsEmpty: return f + " <> ''";
                case GridKnownFunction.IsNull: return f + " IS NULL";
                case GridKnownFunction.NotIsNull: return f + " IS NOT NULL";
                default: return "";
            }
        }
    }

    public partial class GridTableView
    {
        /// <summary>Child tables of a hierarchical grid.</summary>
        public List<GridTableView> DetailTables { get; } = new List<GridTableView>();
    }

    public enum RadComboBoxDropDownAutoWidth { Disabled, Enabled }

    public partial class RadComboBox
    {
        public RadComboBoxDropDownAutoWidth DropDownAutoWidth { get; set; }
    }

    /// <summary>What the scheduler asks its provider for: the shown period.</summary>
    public interface ISchedulerInfo
    {
        DateTime ViewStart { get; set; }
        DateTime ViewEnd { get; set; }
    }

    public class SchedulerInfo : ISchedulerInfo
    {
        public DateTime ViewStart { get; set; }
        public DateTime ViewEnd { get; set; }
    }

    public class ResourceType
    {
        public ResourceType(string name, bool allowMultipleValues) { Name = name; AllowMultipleValues = allowMultipleValues; }
        public string Name { get; private set; }
        public bool AllowMultipleValues { get; private set; }
        /// <summary>Name of the appointment field that holds the resource key.</summary>
        public string KeyField { get; set; }
        public override bool Equals(object obj) { return obj is ResourceType && ((ResourceType)obj).Name == Name; }
        public override int GetHashCode() { return (Name ?? "").GetHashCode(); }
    }

    public class Resource
    {
        public Resource() { }
        public Resource(string type, object key, string text) { Type = type; Key = key; Text = text; }
        public string Type { get; set; }
        public object Key { get; set; }
        public string Text { get; private set; }
        public bool Available { get; set; } = true;
        /// <summary>Free attributes of the resource (e.g. a colour for the appointments that use it).</summary>
        public Dictionary<string, string> Attributes { get; } = new Dictionary<string, string>();
        /// <summary>Two resources are the same when type and key are equal.</summary>
        public override bool Equals(object obj) { return obj is Resource r && r.Type == Type && object.Equals(r.Key, Key); }
        public override int GetHashCode() { return (Type ?? "").GetHashCode() ^ (Key?.GetHashCode() ?? 0); }
    }

    /// <summary>Source of a scheduler's appointments and resources.</summary>
    public abstract class SchedulerProviderBase
    {
        public abstract IEnumerable<Appointment> GetAppointments(ISchedulerInfo schedulerInfo);
        public abstract void Insert(ISchedulerInfo schedulerInfo, Appointment appointmentToInsert);
        public abstract void Update(ISchedulerInfo schedulerInfo, Appointment appointmentToUpdate);
        public abstract void Delete(ISchedulerInfo schedulerInfo, Appointment appointmentToDelete);
        public virtual IDictionary<ResourceType, IEnumerable<Resource>> GetResources(ISchedulerInfo schedulerInfo) { return new Dictionary<ResourceType, IEnumerable<Resource>>(); }
    }

    public partial class Appointment
    {
        public bool AllowEdit { get; set; } = true;
        public bool AllowDelete { get; set; } = true;
        public ResourceCollection Resources { get; } = new ResourceCollection();
    }

    public class ResourceCollection : List<Resource>
    {
        public IEnumerable<Resource> GetResourcesByType(string type) { return this.Where(r => r.Type == type); }
    }

    public enum BarcodeType { QRCode }

    /// <summary>A barcode image; QR codes are drawn by the QRCoder package.</summary>
    public class RadBarcode : System.Web.UI.WebControls.Image
    {
        public string Text { get; set; }
        public BarcodeType Type { get; set; }

        /// <summary>
        /// Type is ignored, so a QR code is always drawn, with error correction level M and 4
        /// pixels per module. Telerik's RadBarcode also draws other barcode types, chosen by Type.
        /// </summary>
        public System.Drawing.Image GetImage()
        {
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var data = generator.CreateQrCode(Text ?? "", QRCoder.QRCodeGenerator.ECCLevel.M))
            {
                byte[] png = new QRCoder.PngByteQRCode(data).GetGraphic(4);
                return System.Drawing.Image.FromStream(new MemoryStream(png));
            }
        }
    }
}
