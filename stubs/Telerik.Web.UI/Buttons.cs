// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadButton and the button family (RadToggleButton,
// RadCheckBox, RadImageButton, RadLinkButton, ElasticButton). Each posts back through __doPostBack and raises
// its Click / Command / CheckedChanged / ToggleStateChanged events on the server.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// A post back to a button in this family first validates its ValidationGroup when
    /// CausesValidation is set. It then lets the subclass move its toggle state and raises Click
    /// and Command, and Command also bubbles up to the containing controls. Toggles that do not
    /// post back keep their state in a hidden field, which LoadPostData reads on the next request.
    /// </summary>
    public enum ButtonToggleType { None, CheckBox, Radio, CustomToggle }

    public enum RadButtonType { StandardButton, LinkButton, ToggleButton, SkinnedButton }

    public class ButtonClickEventArgs : EventArgs
    {
        public ButtonClickEventArgs(string commandName, string commandArgument) { CommandName = commandName; CommandArgument = commandArgument; }
        public string CommandName { get; private set; }
        public string CommandArgument { get; private set; }
    }

    public delegate void ButtonClickEventHandler(object sender, ButtonClickEventArgs e);

    public class ButtonToggleStateChangedEventArgs : EventArgs
    {
        public ButtonToggleStateChangedEventArgs(ButtonToggleState selectedToggleState) { SelectedToggleState = selectedToggleState; }
        public ButtonToggleState SelectedToggleState { get; private set; }
    }

    public class ButtonConfirmSettings
    {
        public string ConfirmText { get; set; }
        public string Title { get; set; }
    }

    public class RadButtonImage
    {
        public string ImageUrl { get; set; }
        public bool IsBackgroundImage { get; set; }
        public bool EnableImageButton { get; set; }
    }

    public class ButtonIcon
    {
        public string CssClass { get; set; }
        public string PrimaryIconCssClass { get; set; }
        public string PrimaryIconUrl { get; set; }
    }

    /// <summary>One state of a RadButton with ToggleType CustomToggle.</summary>
    public class RadButtonToggleState
    {
        public RadButtonToggleState() { }
        public RadButtonToggleState(string text) { Text = text; }
        public string Text { get; set; }
        public string Value { get; set; }
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public bool Selected { get; set; }
        public string PrimaryIconCssClass { get; set; }
    }

    public class RadButtonToggleStateCollection : List<RadButtonToggleState> { }

    /// <summary>Common server part of the buttons: text, command, validation and the post back.</summary>
    public abstract class RadButtonBase : RadWebControl, IPostBackEventHandler, IButtonControl
    {
        protected RadButtonBase() : base(HtmlTextWriterTag.Button) { }

        public virtual string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public string CommandName { get { return (string)ViewState["CommandName"] ?? ""; } set { ViewState["CommandName"] = value; } }
        public string CommandArgument { get { return (string)ViewState["CommandArgument"] ?? ""; } set { ViewState["CommandArgument"] = value; } }
        public bool CausesValidation { get { return (bool)(ViewState["CausesValidation"] ?? true); } set { ViewState["CausesValidation"] = value; } }
        public string ValidationGroup { get { return (string)ViewState["ValidationGroup"] ?? ""; } set { ViewState["ValidationGroup"] = value; } }
        /// <summary>
        /// PostBackUrl is stored, but the post back script always targets the current page, unlike
        /// Telerik's button, which posts to that URL.
        /// </summary>
        public string PostBackUrl { get { return (string)ViewState["PostBackUrl"] ?? ""; } set { ViewState["PostBackUrl"] = value; } }
        public virtual bool AutoPostBack { get { return (bool)(ViewState["AutoPostBack"] ?? true); } set { ViewState["AutoPostBack"] = value; } }
        public string NavigateUrl { get { return (string)ViewState["NavigateUrl"] ?? ""; } set { ViewState["NavigateUrl"] = value; } }
        public string Target { get; set; }
        /// <summary>
        /// The client event handlers named here are never rendered, so no client script runs on
        /// click in this stub, unlike Telerik's buttons.
        /// </summary>
        public string OnClientClicked { get; set; }
        public string OnClientClicking { get; set; }
        /// <summary>
        /// SingleClick and SingleClickText have no effect here; Telerik's button disables itself
        /// after the first click and shows SingleClickText.
        /// </summary>
        public bool SingleClick { get; set; }
        public string SingleClickText { get; set; }
        public bool UseSubmitBehavior { get; set; } = true;

        public event EventHandler Click;
        public event CommandEventHandler Command;

        protected virtual void OnClick(ButtonClickEventArgs e) { Click?.Invoke(this, e); }
        protected virtual void OnCommand(CommandEventArgs e) { Command?.Invoke(this, e); RaiseBubbleEvent(this, e); }

        /// <summary>Called on a post back from this button before its Click event: toggles the state.</summary>
        protected virtual void OnToggle() { }

        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument) { RaisePostBackEvent(eventArgument); }

        protected virtual void RaisePostBackEvent(string eventArgument)
        {
            if (CausesValidation && Page != null) Page.Validate(ValidationGroup);
            OnToggle();
            OnClick(new ButtonClickEventArgs(CommandName, CommandArgument));
            OnCommand(new CommandEventArgs(CommandName, CommandArgument));
        }

        protected virtual string GetPostBackScript()
        {
            if (Page == null) return "";
            var options = new PostBackOptions(this, "") { PerformValidation = CausesValidation, ValidationGroup = ValidationGroup };
            return Page.ClientScript.GetPostBackEventReference(options, true);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "button");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (!string.IsNullOrEmpty(NavigateUrl))
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, "window.open('" + ResolveClientUrl(NavigateUrl) + "', '" + (Target ?? "_self") + "');return false;");
            else if (AutoPostBack && Enabled)
                writer.AddAttribute(HtmlTextWriterAttribute.Onclick, GetPostBackScript());
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer) { writer.WriteEncodedText(Text); }
    }

    public class RadButton : RadButtonBase, IPostBackDataHandler
    {
        public RadButton() { }

        public ButtonToggleType ToggleType { get { return (ButtonToggleType)(ViewState["ToggleType"] ?? ButtonToggleType.None); } set { ViewState["ToggleType"] = value; } }
        public RadButtonType ButtonType { get { return (RadButtonType)(ViewState["ButtonType"] ?? RadButtonType.StandardButton); } set { ViewState["ButtonType"] = value; } }
        public bool Checked { get { return (bool)(ViewState["Checked"] ?? false); } set { ViewState["Checked"] = value; } }
        public string GroupName { get { return (string)ViewState["GroupName"] ?? ""; } set { ViewState["GroupName"] = value; } }
        public string Value { get { return (string)ViewState["Value"] ?? ""; } set { ViewState["Value"] = value; } }
        public RadButtonImage Image { get; } = new RadButtonImage();
        /// <summary>
        /// Icon is stored but never rendered, unlike Telerik's button, which draws the primary icon
        /// beside the text.
        /// </summary>
        public ButtonIcon Icon { get; } = new ButtonIcon();
        /// <summary>
        /// ConfirmSettings is kept, but no confirmation is asked before the post back, whereas
        /// Telerik's RadButton shows ConfirmText and posts back only if the user agrees.
        /// </summary>
        public ButtonConfirmSettings ConfirmSettings { get; } = new ButtonConfirmSettings();
        public RadButtonToggleStateCollection ToggleStates { get; } = new RadButtonToggleStateCollection();
        public string OnClientCheckedChanged { get; set; }
        public string OnClientToggleStateChanged { get; set; }
        public bool EnableBrowserButtonStyle { get; set; }

        public int SelectedToggleStateIndex
        {
            get { return (int)(ViewState["SelectedToggleStateIndex"] ?? 0); }
            set { ViewState["SelectedToggleStateIndex"] = value; }
        }

        public RadButtonToggleState SelectedToggleState
        {
            get { int i = SelectedToggleStateIndex; return i >= 0 && i < ToggleStates.Count ? ToggleStates[i] : null; }
        }

        public event EventHandler CheckedChanged;
        public event EventHandler<ButtonToggleStateChangedEventArgs> ToggleStateChanged;

        protected virtual void OnCheckedChanged(EventArgs e) { CheckedChanged?.Invoke(this, e); }
        protected virtual void OnToggleStateChanged(ButtonToggleStateChangedEventArgs e) { ToggleStateChanged?.Invoke(this, e); }

        protected override void OnToggle()
        {
            switch (ToggleType)
            {
                case ButtonToggleType.CheckBox:
                    Checked = !Checked;
                    OnCheckedChanged(EventArgs.Empty);
                    break;
                case ButtonToggleType.Radio:
                    if (!Checked)
                    {
                        if (!string.IsNullOrEmpty(GroupName) && NamingContainer != null)
                            foreach (Control c in NamingContainer.Controls)
                                if (c is RadButton other && other != this && other.GroupName == GroupName) other.Checked = false;
                        Checked = true;
                        OnCheckedChanged(EventArgs.Empty);
                    }
                    break;
                case ButtonToggleType.CustomToggle:
                    if (ToggleStates.Count > 0)
                    {
                        SelectedToggleStateIndex = (SelectedToggleStateIndex + 1) % ToggleStates.Count;
                        // Handlers get null for SelectedToggleState here, while Telerik passes the
                        // newly selected state; read SelectedToggleState from the button instead.
                        OnToggleStateChanged(new ButtonToggleStateChangedEventArgs(null));
                    }
                    break;
            }
        }

        /// <summary>Without a post back the state of a toggle is kept in a hidden field that the click script flips.</summary>
        bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string v = postCollection[UniqueID + "_ClientState"];
            if (v == null || ToggleType == ButtonToggleType.None) return false;
            bool c = v == "1";
            if (c == Checked) return false;
            Checked = c;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { OnCheckedChanged(EventArgs.Empty); }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null && ToggleType != ButtonToggleType.None) Page.RegisterRequiresPostBack(this);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Image.ImageUrl) && Image.IsBackgroundImage)
                Style["background-image"] = "url(" + ResolveClientUrl(Image.ImageUrl) + ")";
            if (ToggleType != ButtonToggleType.None && !AutoPostBack)
                writer.AddAttribute("onclick", "var h=document.getElementById('" + ClientID + "_ClientState');h.value=h.value=='1'?'0':'1';");
            base.AddAttributesToRender(writer);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (ToggleType != ButtonToggleType.None)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_ClientState");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "_ClientState");
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Checked ? "1" : "0");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var state = ToggleType == ButtonToggleType.CustomToggle ? SelectedToggleState : null;
            writer.WriteEncodedText(state != null && state.Text != null ? state.Text : Text);
        }
    }

    /// <summary>One state of a RadToggleButton.</summary>
    public class ButtonToggleState
    {
        public ButtonToggleState() { }
        public ButtonToggleState(string text) { Text = text; }
        public string Text { get; set; }
        public string Value { get; set; }
        public string ToolTip { get; set; }
        public string CssClass { get; set; }
        public bool Selected { get; set; }
        public ButtonIcon Icon { get; } = new ButtonIcon();
    }

    public class ButtonToggleStateCollection : List<ButtonToggleState> { }

    public class RadToggleButton : RadButtonBase
    {
        public ButtonToggleStateCollection ToggleStates { get; } = new ButtonToggleStateCollection();
        public string OnClientToggleStateChanged { get; set; }
        public int SelectedToggleStateIndex { get { return (int)(ViewState["SelectedToggleStateIndex"] ?? 0); } set { ViewState["SelectedToggleStateIndex"] = value; } }
        public ButtonToggleState SelectedToggleState
        {
            get { int i = SelectedToggleStateIndex; return i >= 0 && i < ToggleStates.Count ? ToggleStates[i] : null; }
        }

        public event EventHandler<ButtonToggleStateChangedEventArgs> ToggleStateChanged;

        public void SetSelectedToggleStateByValue(string value)
        {
            int i = ToggleStates.FindIndex(s => s.Value == value);
            if (i >= 0) SelectedToggleStateIndex = i;
        }

        protected override void OnToggle()
        {
            if (ToggleStates.Count == 0) return;
            SelectedToggleStateIndex = (SelectedToggleStateIndex + 1) % ToggleStates.Count;
            ToggleStateChanged?.Invoke(this, new ButtonToggleStateChangedEventArgs(SelectedToggleState));
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            var s = SelectedToggleState;
            writer.WriteEncodedText(s != null && s.Text != null ? s.Text : Text);
        }
    }

    /// <summary>A check box that posts its state back.</summary>
    public class RadCheckBox : RadWebControl, IPostBackDataHandler
    {
        public bool? Checked { get { return (bool?)ViewState["Checked"] ?? false; } set { ViewState["Checked"] = value; } }
        public string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public bool AutoPostBack { get { return (bool)(ViewState["AutoPostBack"] ?? true); } set { ViewState["AutoPostBack"] = value; } }
        public string ValidationGroup { get; set; }
        public string CommandName { get; set; }
        public string CommandArgument { get; set; }

        public event EventHandler CheckedChanged;
        protected virtual void OnCheckedChanged(EventArgs e) { CheckedChanged?.Invoke(this, e); }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); Page?.RegisterRequiresPostBack(this); }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            bool now = postCollection[UniqueID] != null;
            if (now == (Checked == true)) return false;
            Checked = now;
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent() { OnCheckedChanged(EventArgs.Empty); }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_input");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Checked == true) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
            if (!Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onclick, Page.ClientScript.GetPostBackEventReference(this, ""));
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.For, ClientID + "_input");
            writer.RenderBeginTag(HtmlTextWriterTag.Label);
            writer.WriteEncodedText(Text);
            writer.RenderEndTag();
        }
    }

    public class RadImageButton : RadButtonBase
    {
        public string ImageUrl { get { return (string)ViewState["ImageUrl"] ?? ""; } set { ViewState["ImageUrl"] = value; } }
        /// <summary>
        /// The hovered, pressed and disabled images are never rendered, and only ImageUrl is drawn,
        /// whereas Telerik's image button switches to these on hover, on press or when disabled.
        /// </summary>
        public string HoveredImageUrl { get; set; }
        public string PressedImageUrl { get; set; }
        public string DisabledImageUrl { get; set; }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Src, ResolveClientUrl(ImageUrl));
            writer.AddAttribute(HtmlTextWriterAttribute.Alt, Text);
            writer.RenderBeginTag(HtmlTextWriterTag.Img);
            writer.RenderEndTag();
        }
    }

    public class RadLinkButton : RadButtonBase
    {
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.A; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Href, string.IsNullOrEmpty(NavigateUrl) ? "javascript:" + GetPostBackScript() : ResolveClientUrl(NavigateUrl));
            if (!string.IsNullOrEmpty(Target)) writer.AddAttribute(HtmlTextWriterAttribute.Target, Target);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            if (!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
        }
    }

    /// <summary>A plain submit button that carries an icon class (used in grid filter cells).</summary>
    public class ElasticButton : Button
    {
        public ElasticButton() { }
        public ElasticButton(string iconCssClass) { IconCssClass = iconCssClass; }
        public string IconCssClass { get; set; }
    }
}
