// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadAjaxManager / proxy, RadAjaxLoadingPanel,
// RadCodeBlock / RadScriptBlock, RadScriptManager, RadFormDecorator and the persistence framework
// (RadPersistenceManager). No partial-page updates: requests are full post backs. The manager raises
// AjaxRequest for a post back addressed to it (__doPostBack(managerUniqueID, argument)) and writes its
// ResponseScripts as startup scripts. The persistence manager keeps the state of its controls (text, selected
// value, grid paging / sorting / filters) as the ArrayOfRadControlState XML in its storage provider.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Telerik.Web.UI.PersistenceFramework;

namespace Telerik.Web.UI.PersistenceFramework
{
    /// <summary>Where the persistence manager keeps its serialized state.</summary>
    public interface IStateStorageProvider
    {
        /// <summary>
        /// The persistence manager and its proxies meet through Page.Items: the manager stores
        /// itself there in OnInit, and a proxy joins it only if that has already run. SaveState and
        /// LoadState then collect the controls named in every PersistenceSettings list and match
        /// stored state to them by UniqueID. Without a StorageProvider both do nothing in this
        /// stub, whereas Telerik's manager falls back to storing files in App_Data.
        /// </summary>
        void SaveStateToStorage(string key, string serializedState);
        string LoadStateFromStorage(string key);
    }
}

namespace Telerik.Web.UI
{
    public class AjaxRequestEventArgs : EventArgs
    {
        public AjaxRequestEventArgs(string argument) { Argument = argument; }
        public string Argument { get; private set; }
    }

    public delegate void RadAjaxControlAjaxRequestEventHandler(object sender, AjaxRequestEventArgs e);

    public class AjaxUpdatedControl
    {
        public string ControlID { get; set; }
        public string LoadingPanelID { get; set; }
    }

    public class AjaxSetting
    {
        public string AjaxControlID { get; set; }
        public List<AjaxUpdatedControl> UpdatedControls { get; } = new List<AjaxUpdatedControl>();
    }

    public class RadAjaxManagerProxy : Control
    {
        public List<AjaxSetting> AjaxSettings { get; } = new List<AjaxSetting>();
    }

    public class RadAjaxManager : RadAjaxManagerProxy, IPostBackEventHandler
    {
        private const string ItemKey = "Telerik.Web.UI.RadAjaxManager";

        public List<string> ResponseScripts { get; } = new List<string>();
        public bool EnableAJAX { get; set; } = true;
        public string DefaultLoadingPanelID { get; set; }

        public event RadAjaxControlAjaxRequestEventHandler AjaxRequest;

        public static RadAjaxManager GetCurrent(Page page) { return page == null ? null : page.Items[ItemKey] as RadAjaxManager; }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null) Page.Items[ItemKey] = this;
        }

        /// <summary>Adds a control and the controls it updates (kept as a setting; updates are full post backs here).</summary>
        public void AddAjaxSetting(Control ajaxifiedControl, Control updatedControl)
        {
            var s = new AjaxSetting { AjaxControlID = ajaxifiedControl.ID };
            s.UpdatedControls.Add(new AjaxUpdatedControl { ControlID = updatedControl.ID });
            AjaxSettings.Add(s);
        }

        public void RaisePostBackEvent(string eventArgument) { AjaxRequest?.Invoke(this, new AjaxRequestEventArgs(eventArgument)); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page == null) return;
            for (int i = 0; i < ResponseScripts.Count; i++)
                ScriptManager.RegisterStartupScript(Page, GetType(), UniqueID + "_rs" + i, ResponseScripts[i], true);
        }
    }

    public class RadAjaxLoadingPanel : Panel
    {
        /// <summary>
        /// IsSticky and MinDisplayTime have no effect here, since no AJAX request ever shows the
        /// panel; in Telerik's control they decide where the panel appears and how long it stays
        /// visible.
        /// </summary>
        public bool IsSticky { get; set; }
        public int MinDisplayTime { get; set; }
    }

    /// <summary>A block of markup with code expressions; renders its children as they are.</summary>
    public class RadCodeBlock : Control { }

    /// <summary>A block of client script; renders its children as they are.</summary>
    public class RadScriptBlock : Control { }

    public class RadScriptManager : ScriptManager { }

    public enum FormDecoratorDecoratedControls { None = 0, All = 1, Buttons = 2, CheckBoxes = 4, RadioButtons = 8, Textbox = 16, Textarea = 32, Select = 64 }

    public class RadFormDecorator : RadWebControl
    {
        public FormDecoratorDecoratedControls DecoratedControls { get; set; } = FormDecoratorDecoratedControls.All;
        public string DecorationZoneID { get; set; }
        /// <summary>
        /// Renders nothing in this stub, so no form element is styled; Telerik's decorator emits
        /// the skinning markup and script for the controls chosen by DecoratedControls.
        /// </summary>
        protected override void Render(HtmlTextWriter writer) { }
    }

    /// <summary>One name / value setting of a persisted control.</summary>
    public class ControlSetting
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The persisted state of one control, by its UniqueID.</summary>
    public class RadControlState
    {
        public List<ControlSetting> ControlSettings { get; set; } = new List<ControlSetting>();
        public string UniqueId { get; set; }
    }

    public class PersistenceSetting
    {
        public PersistenceSetting() { }
        public PersistenceSetting(string controlID) { ControlID = controlID; }
        public string ControlID { get; set; }
    }

    public class PersistenceSettingCollection : List<PersistenceSetting>
    {
        public void AddSetting(Control control) { Add(new PersistenceSetting(control.ID)); }
    }

    public class PersistenceManagerLoadAllStateEventArgs : EventArgs
    {
        public PersistenceManagerLoadAllStateEventArgs(List<RadControlState> states) { States = states; }
        public List<RadControlState> States { get; private set; }
    }

    public class RadPersistenceManagerProxy : Control
    {
        public PersistenceSettingCollection PersistenceSettings { get; } = new PersistenceSettingCollection();

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            var m = RadPersistenceManager.GetCurrent(Page);
            if (m != null) m.Proxies.Add(this);
        }
    }

    public class RadPersistenceManager : RadPersistenceManagerProxy
    {
        private const string ItemKey = "Telerik.Web.UI.RadPersistenceManager";
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<RadControlState>));

        internal List<RadPersistenceManagerProxy> Proxies { get; } = new List<RadPersistenceManagerProxy>();
        public string StorageProviderKey { get; set; } = "PersistenceManagerState";
        public IStateStorageProvider StorageProvider { get; set; }

        public event EventHandler<PersistenceManagerLoadAllStateEventArgs> LoadAllState;

        public static RadPersistenceManager GetCurrent(Page page) { return page == null ? null : page.Items[ItemKey] as RadPersistenceManager; }

        protected override void OnInit(EventArgs e)
        {
            if (Page != null) Page.Items[ItemKey] = this;
            base.OnInit(e);
        }

        private IEnumerable<Control> Persisted()
        {
            foreach (var p in new[] { (RadPersistenceManagerProxy)this }.Concat(Proxies))
                foreach (var s in p.PersistenceSettings)
                {
                    var c = p.NamingContainer?.FindControl(s.ControlID) ?? Page?.FindControl(s.ControlID);
                    if (c != null) yield return c;
                }
        }

        /// <summary>
        /// Only these grid settings (paging, sorting, column filters and visibility), a list's
        /// selected value and a control's text are kept here; Telerik's manager also keeps grid
        /// state such as grouping, column order and column widths.
        /// </summary>
        private static List<ControlSetting> Capture(Control c)
        {
            var list = new List<ControlSetting>();
            var grid = c as RadGrid;
            if (grid != null)
            {
                var v = grid.MasterTableView;
                list.Add(new ControlSetting { Name = "PageSize", Value = v.PageSize.ToString() });
                list.Add(new ControlSetting { Name = "CurrentPageIndex", Value = v.CurrentPageIndex.ToString() });
                list.Add(new ControlSetting { Name = "SortExpressions", Value = v.SortExpressions.GetSortString() });
                foreach (var col in v.Columns.Where(x => x.CurrentFilterFunction != GridKnownFunction.NoFilter))
                    list.Add(new ControlSetting { Name = "Filter:" + col.UniqueName, Value = col.CurrentFilterFunction + "|" + col.CurrentFilterValue });
                foreach (var col in v.Columns)
                    list.Add(new ControlSetting { Name = "Display:" + col.UniqueName, Value = col.Display.ToString() });
            }
            else if (c is ListControl lc) list.Add(new ControlSetting { Name = "SelectedValue", Value = lc.SelectedValue });
            else if (c is RadComboBox rc) list.Add(new ControlSetting { Name = "SelectedValue", Value = rc.SelectedValue });
            else if (c is ITextControl tc) list.Add(new ControlSetting { Name = "Text", Value = tc.Text });
            return list;
        }

        private static void Apply(Control c, List<ControlSetting> settings)
        {
            foreach (var s in settings)
            {
                var grid = c as RadGrid;
                int n;
                if (grid != null)
                {
                    var v = grid.MasterTableView;
                    if (s.Name == "PageSize" && int.TryParse(s.Value, out n)) v.PageSize = n;
                    else if (s.Name == "CurrentPageIndex" && int.TryParse(s.Value, out n)) v.CurrentPageIndex = n;
                    else if (s.Name == "SortExpressions")
                    {
                        v.SortExpressions.Clear();
                        foreach (var part in (s.Value ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) v.SortExpressions.AddSortExpression(part);
                    }
                    else if (s.Name.StartsWith("Filter:"))
                    {
                        var col = v.GetColumnSafe(s.Name.Substring(7));
                        var parts = (s.Value ?? "").Split(new[] { '|' }, 2);
                        GridKnownFunction f;
                        if (col != null && Enum.TryParse(parts[0], out f)) { col.CurrentFilterFunction = f; col.CurrentFilterValue = parts.Length > 1 ? parts[1] : ""; }
                    }
                    else if (s.Name.StartsWith("Display:"))
                    {
                        var col = v.GetColumnSafe(s.Name.Substring(8));
                        bool b;
                        if (col != null && bool.TryParse(s.Value, out b)) col.Display = b;
                    }
                }
                else if (s.Name == "SelectedValue" && c is ListControl lc && lc.Items.FindByValue(s.Value ?? "") != null) lc.SelectedValue = s.Value;
                else if (s.Name == "SelectedValue" && c is RadComboBox rc && rc.FindItemByValue(s.Value) != null) rc.SelectedValue = s.Value;
                else if (s.Name == "Text" && c is ITextControl tc) tc.Text = s.Value;
            }
        }

        /// <summary>Writes the state of the persisted controls to the storage provider.</summary>
        public void SaveState()
        {
            if (StorageProvider == null) return;
            var states = Persisted().Select(c => new RadControlState { UniqueId = c.UniqueID, ControlSettings = Capture(c) }).ToList();
            var sw = new StringWriter();
            Serializer.Serialize(sw, states);
            StorageProvider.SaveStateToStorage(StorageProviderKey, sw.ToString());
        }

        /// <summary>Reads the state from the storage provider, applies it to the controls and raises LoadAllState.</summary>
        public void LoadState()
        {
            if (StorageProvider == null) return;
            string xml = StorageProvider.LoadStateFromStorage(StorageProviderKey);
            var states = new List<RadControlState>();
            if (!string.IsNullOrEmpty(xml))
                try { states = (List<RadControlState>)Serializer.Deserialize(new StringReader(xml)); }
                catch (InvalidOperationException) { states = new List<RadControlState>(); }
            foreach (var c in Persisted())
            {
                var st = states.FirstOrDefault(s => s.UniqueId == c.UniqueID);
                if (st != null) Apply(c, st.ControlSettings);
            }
            LoadAllState?.Invoke(this, new PersistenceManagerLoadAllStateEventArgs(states));
        }
    }
}
