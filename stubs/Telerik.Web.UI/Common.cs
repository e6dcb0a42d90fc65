// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): base classes and shared enums of the controls.
// The controls here are plain WebForms controls built on System.Web's own; they render simple HTML and post back
// through the standard WebForms mechanisms. No client-side script library is shipped.
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public enum RenderMode { Auto, Classic, Lightweight, Mobile, Native }

    /// <summary>Common base of the stand-in controls: skin and client-load settings kept in ViewState.</summary>
    public abstract class RadWebControl : WebControl, INamingContainer
    {
        protected RadWebControl() : base(HtmlTextWriterTag.Span) { }
        protected RadWebControl(HtmlTextWriterTag tag) : base(tag) { }

        public virtual string Skin { get { return (string)ViewState["Skin"] ?? ""; } set { ViewState["Skin"] = value; } }
        public virtual RenderMode RenderMode { get { return (RenderMode)(ViewState["RenderMode"] ?? RenderMode.Classic); } set { ViewState["RenderMode"] = value; } }
        public virtual string OnClientLoad { get { return (string)ViewState["OnClientLoad"] ?? ""; } set { ViewState["OnClientLoad"] = value; } }
        public virtual bool EnableEmbeddedSkins { get; set; } = true;
        public virtual bool EnableAriaSupport { get; set; }
    }

    /// <summary>Common base of the data-bound stand-in controls.</summary>
    public abstract class RadDataBoundControl : DataBoundControl, INamingContainer
    {
        public virtual string Skin { get { return (string)ViewState["Skin"] ?? ""; } set { ViewState["Skin"] = value; } }
        public virtual RenderMode RenderMode { get { return (RenderMode)(ViewState["RenderMode"] ?? RenderMode.Classic); } set { ViewState["RenderMode"] = value; } }
        public virtual string OnClientLoad { get { return (string)ViewState["OnClientLoad"] ?? ""; } set { ViewState["OnClientLoad"] = value; } }
        public virtual bool EnableEmbeddedSkins { get; set; } = true;
        public virtual bool EnableAriaSupport { get; set; }
    }

    public enum BinaryImageResizeMode { None, Fit, Crop, FitContainer }

    public enum InputMode { SingleLine, MultiLine, Password }

    public enum ResizeMode { None, Both, Horizontal, Vertical }
}

namespace Telerik.Web.UI.Grid { internal static class NamespaceAnchor { } }
