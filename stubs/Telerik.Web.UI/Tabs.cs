// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadTabStrip / RadTab, RadMultiPage / RadPageView and
// RadWizard / RadWizardStep. Tabs post back the clicked index; the multi-page shows only its selected view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadTab
    {
        public RadTab() { }
        public RadTab(string text) { Text = text; }
        public RadTab(string text, string value) { Text = text; Value = value; }
        public string Text { get; set; }
        public string Value { get; set; }
        public string NavigateUrl { get; set; }
        public string PageViewID { get; set; }
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public object DataItem { get; set; }
        public int Index { get; internal set; }
        public CssStyleCollection Style { get; } = new AttributeCollection(new StateBag()).CssStyle;
    }

    public class RadTabCollection : List<RadTab> { }

    public class RadTabStripEventArgs : EventArgs
    {
        public RadTabStripEventArgs(RadTab tab) { Tab = tab; }
        public RadTab Tab { get; private set; }
    }

    public delegate void RadTabStripEventHandler(object sender, RadTabStripEventArgs e);

    public class RadTabStrip : RadDataBoundControl, IPostBackEventHandler
    {
        public RadTabCollection Tabs { get; } = new RadTabCollection();
        public string MultiPageID { get { return (string)ViewState["MultiPageID"] ?? ""; } set { ViewState["MultiPageID"] = value; } }
        /// <summary>
        /// AutoPostBack is ignored in this stub. Every enabled tab without a NavigateUrl posts back
        /// its index whatever the value. In Telerik, a tab strip without AutoPostBack switches tabs
        /// on the client instead.
        /// </summary>
        public bool AutoPostBack { get; set; }
        public bool CausesValidation { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }
        /// <summary>
        /// OnClientTabSelected and OnClientTabSelecting are only stored here and never written to
        /// the page. Telerik wires them up as client-side handlers.
        /// </summary>
        public string OnClientTabSelected { get; set; }
        public string OnClientTabSelecting { get; set; }

        public int SelectedIndex
        {
            get { return (int)(ViewState["SelectedIndex"] ?? -1); }
            set { ViewState["SelectedIndex"] = value; for (int i = 0; i < Tabs.Count; i++) Tabs[i].Selected = i == value; }
        }

        public RadTab SelectedTab
        {
            get { int i = SelectedIndex; if (i < 0) i = Tabs.FindIndex(t => t.Selected); return i >= 0 && i < Tabs.Count ? Tabs[i] : null; }
        }

        public RadTab FindTabByValue(string value) { return Tabs.FirstOrDefault(t => t.Value == value); }
        public RadTab FindTabByText(string text) { return Tabs.FirstOrDefault(t => t.Text == text); }

        public event RadTabStripEventHandler TabClick;

        protected override void PerformDataBinding(System.Collections.IEnumerable data)
        {
            base.PerformDataBinding(data);
            if (data == null) return;
            Tabs.Clear();
            foreach (object row in data)
                Tabs.Add(new RadTab(string.IsNullOrEmpty(DataTextField) ? Convert.ToString(row) : Convert.ToString(DataBinder.GetPropertyValue(row, DataTextField)),
                    string.IsNullOrEmpty(DataValueField) ? null : Convert.ToString(DataBinder.GetPropertyValue(row, DataValueField))) { DataItem = row });
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), Tabs.Select(t => new[] { t.Text, t.Value }).ToArray());
        }

        /// <summary>
        /// Only each tab's Text and Value come back from view state, and only when no tabs exist
        /// yet. So NavigateUrl, PageViewID, Visible, Enabled and the other tab settings made in
        /// code are lost across a postback, unlike Telerik's tabs, which keep them in view state.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            var p = (Pair)savedState;
            base.LoadViewState(p.First);
            if (Tabs.Count == 0)
                foreach (string[] t in (string[][])p.Second) Tabs.Add(new RadTab(t[0], t[1]));
        }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            int i;
            if (!int.TryParse(eventArgument, out i) || i < 0 || i >= Tabs.Count) return;
            if (CausesValidation) Page?.Validate();
            SelectedIndex = i;
            var mp = string.IsNullOrEmpty(MultiPageID) ? null : NamingContainer?.FindControl(MultiPageID) as RadMultiPage;
            if (mp != null) mp.SelectedIndex = i;
            TabClick?.Invoke(this, new RadTabStripEventArgs(Tabs[i]));
        }

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Ul; } }

        /// <summary>
        /// The markup is a plain ul of li and a elements with rtsLI and rtsSelected classes. It has
        /// none of Telerik's wrapping markup, skins or client script.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Tabs.Count; i++)
            {
                var t = Tabs[i];
                t.Index = i;
                if (!t.Visible) continue;
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "rtsLI" + (i == SelectedIndex || t.Selected ? " rtsSelected" : ""));
                if (t.Style.Count > 0) writer.AddAttribute(HtmlTextWriterAttribute.Style, t.Style.Value);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);
                string href = !string.IsNullOrEmpty(t.NavigateUrl) ? ResolveClientUrl(t.NavigateUrl)
                    : Page != null && t.Enabled ? Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()) : "#";
                writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.WriteEncodedText(t.Text ?? "");
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
        }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadPageView : WebControl, INamingContainer
    {
        public RadPageView() : base(HtmlTextWriterTag.Div) { }
        public bool Selected { get { return MultiPage != null && MultiPage.SelectedPageView == this; } set { if (value && MultiPage != null) MultiPage.SelectedIndex = MultiPage.PageViews.IndexOf(this); } }
        public RadMultiPage MultiPage { get { return Parent as RadMultiPage; } }
        public int Index { get { return MultiPage == null ? -1 : MultiPage.PageViews.IndexOf(this); } }

        protected override void Render(HtmlTextWriter writer)
        {
            if (MultiPage != null && !Selected && !MultiPage.RenderSelectedPageOnly) Style[HtmlTextWriterStyle.Display] = "none";
            if (MultiPage == null || Selected || !MultiPage.RenderSelectedPageOnly) base.Render(writer);
        }
    }

    /// <summary>The page views of a RadMultiPage: the multi-page's own child controls.</summary>
    public class PageViewCollection : IEnumerable<RadPageView>
    {
        private readonly RadMultiPage _owner;
        internal PageViewCollection(RadMultiPage owner) { _owner = owner; }
        public int Count { get { return _owner.Controls.OfType<RadPageView>().Count(); } }
        public RadPageView this[int index] { get { return _owner.Controls.OfType<RadPageView>().ElementAt(index); } }
        public void Add(RadPageView view) { _owner.Controls.Add(view); }
        public int IndexOf(RadPageView view) { return _owner.Controls.OfType<RadPageView>().ToList().IndexOf(view); }
        public IEnumerator<RadPageView> GetEnumerator() { return _owner.Controls.OfType<RadPageView>().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    [ParseChildren(false)]
    [PersistChildren(true)]
    public class RadMultiPage : RadWebControl
    {
        public RadMultiPage() : base(HtmlTextWriterTag.Div) { PageViews = new PageViewCollection(this); }
        public PageViewCollection PageViews { get; private set; }
        public bool RenderSelectedPageOnly { get; set; }
        public int SelectedIndex { get { return (int)(ViewState["SelectedIndex"] ?? -1); } set { ViewState["SelectedIndex"] = value; } }
        public RadPageView SelectedPageView { get { int i = SelectedIndex; return i >= 0 && i < PageViews.Count ? PageViews[i] : null; } }
        public RadPageView FindPageViewByID(string id) { return PageViews.FirstOrDefault(p => p.ID == id); }
    }

    public class RadWizardStep : RadPageView
    {
        public string Title { get; set; }
        public bool AllowReturn { get; set; } = true;
    }

    public class RadWizardStepCollection : List<RadWizardStep> { }

    /// <summary>
    /// This wizard shows only the active step, with no step list or navigation buttons. Steps
    /// change only when ActiveStepIndex is set in code, whereas Telerik renders navigation and
    /// buttons for the user.
    /// </summary>
    public class RadWizard : RadWebControl
    {
        public RadWizard() : base(HtmlTextWriterTag.Div) { }
        public RadWizardStepCollection WizardSteps { get; } = new RadWizardStepCollection();
        public int ActiveStepIndex { get { return (int)(ViewState["ActiveStepIndex"] ?? 0); } set { ViewState["ActiveStepIndex"] = value; } }
        public RadWizardStep ActiveStep { get { int i = ActiveStepIndex; return i >= 0 && i < WizardSteps.Count ? WizardSteps[i] : null; } }

        protected override void CreateChildControls()
        {
            foreach (var s in WizardSteps) if (!Controls.Contains(s)) Controls.Add(s);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            EnsureChildControls();
            ActiveStep?.RenderControl(writer);
        }
    }
}
