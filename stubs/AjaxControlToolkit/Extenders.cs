// Stand-in for AjaxControlToolkit: CalendarExtender, AutoCompleteExtender, CollapsiblePanelExtender and ComboBox.
// The toolkit's behaviours run in the browser; here each extender keeps its settings on the server and works on
// its target control there (the calendar's date is the target text box's text, the collapsible panel hides its
// target while collapsed). No client script library is shipped, so the target controls work as plain inputs.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace AjaxControlToolkit
{
    /// <summary>Common part of the extenders: the target control, found beside the extender.</summary>
    public abstract class ExtenderControlBase : Control
    {
        public string TargetControlID { get { return (string)ViewState["TargetControlID"] ?? ""; } set { ViewState["TargetControlID"] = value; } }
        public string BehaviorID { get; set; }
        public bool Enabled { get; set; } = true;

        protected Control TargetControl
        {
            get { return string.IsNullOrEmpty(TargetControlID) ? null : NamingContainer?.FindControl(TargetControlID) ?? Page?.FindControl(TargetControlID); }
        }

        protected override void Render(HtmlTextWriter writer) { }
    }

    public class CalendarExtender : ExtenderControlBase
    {
        public string Format { get { return (string)ViewState["Format"] ?? "d"; } set { ViewState["Format"] = value; } }
        public string PopupButtonID { get; set; }
        public string CssClass { get; set; }
        public FirstDayOfWeek FirstDayOfWeek { get; set; } = FirstDayOfWeek.Default;
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }

        /// <summary>The date in the target text box (in Format); setting it writes the text box.</summary>
        public DateTime? SelectedDate
        {
            get
            {
                var tb = TargetControl as ITextControl;
                DateTime d;
                if (tb != null && DateTime.TryParseExact(tb.Text, Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
                if (tb != null && DateTime.TryParse(tb.Text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d)) return d;
                return (DateTime?)ViewState["SelectedDate"];
            }
            set
            {
                ViewState["SelectedDate"] = value;
                var tb = TargetControl as ITextControl;
                if (tb != null) tb.Text = value.HasValue ? value.Value.ToString(Format, CultureInfo.CurrentCulture) : "";
            }
        }
    }

    public class AutoCompleteExtender : ExtenderControlBase
    {
        public string ServiceMethod { get; set; }
        public string ServicePath { get; set; }
        public int MinimumPrefixLength { get; set; } = 3;
        public int CompletionSetCount { get; set; } = 10;
        public int CompletionInterval { get; set; } = 1000;
        public bool FirstRowSelected { get; set; }
        public bool UseContextKey { get; set; }
        public string ContextKey { get { return (string)ViewState["ContextKey"] ?? ""; } set { ViewState["ContextKey"] = value; } }
        public string CompletionListCssClass { get; set; }
        public string OnClientItemSelected { get; set; }
        public string OnClientPopulated { get; set; }
        public string CompletionListElementID { get; set; }
    }

    public class CollapsiblePanelExtender : ExtenderControlBase
    {
        public string CollapsedText { get; set; }
        public string ExpandedText { get; set; }
        public string CollapseControlID { get; set; }
        public string ExpandControlID { get; set; }
        public string TextLabelID { get; set; }
        public bool Collapsed { get { return (bool)(ViewState["Collapsed"] ?? false); } set { ViewState["Collapsed"] = value; } }
        public bool AutoCollapse { get; set; }
        public bool AutoExpand { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            var target = TargetControl as WebControl;
            if (target != null && Collapsed) target.Style[HtmlTextWriterStyle.Display] = "none";
            var label = string.IsNullOrEmpty(TextLabelID) ? null : NamingContainer?.FindControl(TextLabelID) as ITextControl;
            if (label != null) label.Text = Collapsed ? CollapsedText : ExpandedText;
        }
    }
}

namespace AjaxControlToolkit
{
    /// <summary>
    /// Stand-in for AjaxControlToolkit's ComboBox: a drop-down list of items (typing into it is a browser
    /// feature of the toolkit's script, not available here).
    /// </summary>
    public class ComboBox : DropDownList
    {
    }
}
