// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): the input controls RadInputControl, RadTextBox,
// RadNumericTextBox and RadDateInput. Each renders one HTML input and reads its value back from the post.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class InputClientEvents
    {
        public string OnValueChanged { get; set; }
        public string OnValueChanging { get; set; }
        public string OnBlur { get; set; }
        public string OnFocus { get; set; }
        public string OnKeyPress { get; set; }
        public string OnLoad { get; set; }
    }

    /// <summary>Base of the text inputs: Text posted back, TextChanged raised when it changes.</summary>
    [ValidationProperty("Text")]
    public abstract class RadInputControl : RadWebControl, IPostBackDataHandler, IEditableTextControl
    {
        public virtual string Text { get { return (string)ViewState["Text"] ?? ""; } set { ViewState["Text"] = value; } }
        public string EmptyMessage { get { return (string)ViewState["EmptyMessage"] ?? ""; } set { ViewState["EmptyMessage"] = value; } }
        public string DisplayText { get; set; }
        public string Label { get { return (string)ViewState["Label"] ?? ""; } set { ViewState["Label"] = value; } }
        public bool ReadOnly { get { return (bool)(ViewState["ReadOnly"] ?? false); } set { ViewState["ReadOnly"] = value; } }
        public bool AutoPostBack { get { return (bool)(ViewState["AutoPostBack"] ?? false); } set { ViewState["AutoPostBack"] = value; } }
        public bool CausesValidation { get; set; }
        public string ValidationGroup { get; set; }
        public int MaxLength { get { return (int)(ViewState["MaxLength"] ?? 0); } set { ViewState["MaxLength"] = value; } }
        /// <summary>
        /// The handler names are only stored in this stub and never written to the page, whereas
        /// Telerik hands them to the control's client-side object so the browser calls those
        /// functions.
        /// </summary>
        public InputClientEvents ClientEvents { get; } = new InputClientEvents();

        public event EventHandler TextChanged;
        protected virtual void OnTextChanged(EventArgs e) { TextChanged?.Invoke(this, e); }

        /// <summary>
        /// The stub renders one bare input element, whereas Telerik's input controls render a
        /// wrapping element around the input together with a hidden client-state field.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Input; } }

        /// <summary>Turns the posted text into the control's value; false when nothing changed.</summary>
        protected virtual bool LoadPostText(string posted)
        {
            if (posted == Text) return false;
            Text = posted;
            return true;
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[UniqueID];
            if (posted == null || ReadOnly || !Enabled) return false;
            return LoadPostText(posted);
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (CausesValidation && Page != null) Page.Validate(ValidationGroup);
            OnTextChanged(EventArgs.Empty);
        }

        protected override void OnPreRender(EventArgs e) { base.OnPreRender(e); Page?.RegisterRequiresPostBack(this); }

        protected virtual string InputType { get { return "text"; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, InputType);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
            if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
            if (ReadOnly) writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            if (MaxLength > 0) writer.AddAttribute(HtmlTextWriterAttribute.Maxlength, MaxLength.ToString());
            if (AutoPostBack && Page != null) writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }
    }

    public class RadTextBox : RadInputControl
    {
        public InputMode TextMode { get { return (InputMode)(ViewState["TextMode"] ?? InputMode.SingleLine); } set { ViewState["TextMode"] = value; } }
        public ResizeMode Resize { get { return (ResizeMode)(ViewState["Resize"] ?? ResizeMode.None); } set { ViewState["Resize"] = value; } }
        public int Rows { get { return (int)(ViewState["Rows"] ?? 0); } set { ViewState["Rows"] = value; } }
        public int Columns { get { return (int)(ViewState["Columns"] ?? 0); } set { ViewState["Columns"] = value; } }
        public bool Wrap { get; set; } = true;

        protected override HtmlTextWriterTag TagKey { get { return TextMode == InputMode.MultiLine ? HtmlTextWriterTag.Textarea : HtmlTextWriterTag.Input; } }
        protected override string InputType { get { return TextMode == InputMode.Password ? "password" : "text"; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (TextMode != InputMode.MultiLine) { base.AddAttributesToRender(writer); return; }
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (Rows > 0) writer.AddAttribute(HtmlTextWriterAttribute.Rows, Rows.ToString());
            if (Columns > 0) writer.AddAttribute(HtmlTextWriterAttribute.Cols, Columns.ToString());
            if (ReadOnly) writer.AddAttribute(HtmlTextWriterAttribute.ReadOnly, "readonly");
            if (!string.IsNullOrEmpty(EmptyMessage)) writer.AddAttribute("placeholder", EmptyMessage);
            if (Resize != ResizeMode.None) Style["resize"] = Resize.ToString().ToLowerInvariant();
            AddAttributesToRenderBase(writer);
        }

        private void AddAttributesToRenderBase(HtmlTextWriter writer)
        {
            if (ID != null) writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            if (!Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
            if (!string.IsNullOrEmpty(ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, ToolTip);
            foreach (string key in Style.Keys) writer.AddStyleAttribute(key, Style[key]);
            if (!Width.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
            if (!Height.IsEmpty) writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (TextMode == InputMode.MultiLine) writer.WriteEncodedText(Text);
        }
    }

    public enum NumericType { Number, Currency, Percent }

    public class NumberFormat
    {
        public int DecimalDigits { get; set; } = 2;
        public string DecimalSeparator { get; set; }
        public string GroupSeparator { get; set; }
        public bool AllowRounding { get; set; } = true;
        public bool KeepNotRoundedValue { get; set; }
        public bool KeepTrailingZerosOnFocus { get; set; }
    }

    public class RadNumericTextBox : RadInputControl
    {
        public NumberFormat NumberFormat { get; } = new NumberFormat();
        public NumericType Type { get; set; }
        public bool ShowSpinButtons { get; set; }
        public double MinValue { get { return (double)(ViewState["MinValue"] ?? -70368744177664d); } set { ViewState["MinValue"] = value; } }
        public double MaxValue { get { return (double)(ViewState["MaxValue"] ?? 70368744177664d); } set { ViewState["MaxValue"] = value; } }

        public double? Value
        {
            get { return (double?)ViewState["Value"]; }
            set
            {
                if (value.HasValue) value = Math.Max(MinValue, Math.Min(MaxValue, value.Value));
                ViewState["Value"] = value;
            }
        }

        public object DbValue
        {
            get { return Value; }
            set { Value = value == null || value is DBNull ? (double?)null : Convert.ToDouble(value, CultureInfo.CurrentCulture); }
        }

        public override string Text
        {
            get
            {
                if (!Value.HasValue) return "";
                double v = NumberFormat.AllowRounding ? Math.Round(Value.Value, NumberFormat.DecimalDigits) : Value.Value;
                return v.ToString("F" + NumberFormat.DecimalDigits, CultureInfo.CurrentCulture);
            }
            set
            {
                double d;
                string s = (value ?? "").Replace(" ", "").Replace('.', CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0]);
                Value = double.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out d) ? d : (double?)null;
            }
        }

        protected override bool LoadPostText(string posted)
        {
            double? old = Value;
            Text = posted;
            return old != Value;
        }
    }

    public class RadDateInput : RadInputControl
    {
        public string DateFormat { get { return (string)ViewState["DateFormat"] ?? Culture.DateTimeFormat.ShortDatePattern; } set { ViewState["DateFormat"] = value; } }
        public string DisplayDateFormat { get { return (string)ViewState["DisplayDateFormat"] ?? DateFormat; } set { ViewState["DisplayDateFormat"] = value; } }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public DateTime MinDate { get { return (DateTime)(ViewState["MinDate"] ?? new DateTime(1980, 1, 1)); } set { ViewState["MinDate"] = value; } }
        public DateTime MaxDate { get { return (DateTime)(ViewState["MaxDate"] ?? new DateTime(2099, 12, 31)); } set { ViewState["MaxDate"] = value; } }

        public DateTime? SelectedDate
        {
            get { return (DateTime?)ViewState["SelectedDate"]; }
            set { ViewState["SelectedDate"] = value; }
        }

        public object DbSelectedDate
        {
            get { return SelectedDate; }
            set { SelectedDate = value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value, Culture); }
        }

        /// <summary>Raised, with TextChanged, by a post back that changed the date.</summary>
        internal event EventHandler<Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs> DateChanged;

        public override string Text
        {
            get { return SelectedDate.HasValue ? SelectedDate.Value.ToString(DisplayDateFormat, Culture) : ""; }
            set { SelectedDate = ParseDate(value); }
        }

        internal DateTime? ParseDate(string text)
        {
            DateTime d;
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (DateTime.TryParseExact(text.Trim(), new[] { DateFormat, DisplayDateFormat }, Culture, DateTimeStyles.None, out d)
                || DateTime.TryParse(text, Culture, DateTimeStyles.None, out d))
                return d < MinDate ? MinDate : d > MaxDate ? MaxDate : d;
            return null;
        }

        private DateTime? _oldDate;

        protected override bool LoadPostText(string posted)
        {
            _oldDate = SelectedDate;
            SelectedDate = ParseDate(posted);
            return _oldDate != SelectedDate;
        }

        protected override void OnTextChanged(EventArgs e)
        {
            DateChanged?.Invoke(this, new Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs(_oldDate, SelectedDate));
            base.OnTextChanged(e);
        }
    }
}
