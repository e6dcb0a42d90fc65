/*
 * Wraps a Telerik date picker in a one-row table together with an optional required-field
 * validator, exposing the chosen date both as a nullable DateTime and as a short date string for
 * two-way binding. The selected date is kept in view state and mirrored into the picker on every
 * set. When the picker reports a date that differs from the stored one, the control updates its
 * state, raises its own TextChanged event and bubbles a command to its parents. Editable and the
 * enabled state decide whether the input is read-only and whether the popup is offered.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using AlriDor.Data;
using Telerik.Web.UI;


namespace AlriDor.WebControls
{
    [ToolboxData("<{0}:DateControl runat=server></{0}:DateControl>")]
    [ControlValueProperty("Datum")]
    public class DateControl : CompositeControl
    {
        /// <summary>
        /// Key for TextChanged in the control's Events list.
        /// </summary>
        private static readonly object EventTextChanged = new object();
        public TRadDatePicker _datePicker = null;
        private RequiredFieldValidator _requiredval = null;
        private Table table = new Table();

        /// <summary>
        /// Picker and validator are created here, so the forwarding properties below can use them
        /// before CreateChildControls runs.
        /// </summary>
        public DateControl()
        {
            _datePicker = new TRadDatePicker();
            _datePicker.SelectedDateChanged += new Telerik.Web.UI.Calendar.SelectedDateChangedEventHandler(tb_TextChanged);
            _requiredval = new RequiredFieldValidator();
            _requiredval.Display = ValidatorDisplay.Dynamic;
            _requiredval.ErrorMessage = "*";
            _datePicker.ID = this.ID + "_DP";
            // The validator finds the picker by this ID, so the two IDs must stay in step.
            _requiredval.ControlToValidate = _datePicker.ID;
        }

        /// <summary>
        /// Reads as the current culture's short date, or empty when no date is set. Setting null or
        /// empty clears the date; a string Convert.ToDateTime cannot parse is ignored and the old
        /// date is kept.
        /// </summary>
        [Bindable(true, BindingDirection.TwoWay), Category("Data")]
        public string Datum
        {
            get
            {
                return SelectedDateTime.HasValue ? SelectedDateTime.Value.ToShortDateString() : "";
            }
            set
            {
                if (isValidDateTime(value))
                {
                    SelectedDateTime = (value != null && value.Trim() != "" ? (DateTime?)Convert.ToDateTime(value) : null);
                }
            }
        }

        /// <summary>
        /// View state holds the value; the setter also pushes it into the picker so both agree.
        /// </summary>
        [Category("Data")]
        public DateTime? SelectedDateTime
        {
            get
            {
                object obj = this.ViewState["SelectedDateTime"];
                return (obj == null ? (DateTime?)null : (DateTime?)obj);
            }
            set
            {
                _datePicker.DbSelectedDate = value;
                ViewState["SelectedDateTime"] = value;
            }
        }

        /// <summary>
        /// Unset counts as true. The setter applies the change to the picker at once through
        /// visibility.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay), DefaultValue("true")]
        public bool Editable
        {
            get
            {
                object obj = this.ViewState["Editable"];
                return (obj == null || (bool)obj == true);
            }
            set
            {
                this.ViewState["Editable"] = value;
                visibility();
            }
        }

        /// <summary>
        /// Read only when CreateChildControls runs, so it takes effect only if set before the child
        /// controls are built.
        /// </summary>
        [DefaultValue("false")]
        public bool RequiredField
        {
            get
            {
                object obj = this.ViewState["RequiredField"];
                return (obj != null && (bool)obj == true);
            }
            set
            {
                this.ViewState["RequiredField"] = value;
            }
        }

        public event EventHandler TextChanged
        {
            add
            {
                Events.AddHandler(EventTextChanged, value);
            }
            remove
            {
                Events.RemoveHandler(EventTextChanged, value);
            }
        }

        /// <summary>
        /// Forwarded straight to the picker, not kept in this control's view state.
        /// </summary>
        [DefaultValue("false")]
        public bool AutoPostBack
        {
            get
            {
                return _datePicker.AutoPostBack; ;
            }
            set
            {
                _datePicker.AutoPostBack = value;
            }

        }

        [DefaultValue(""), Themeable(false)]
        public string ValidationGroup
        {
            get
            {
                return _requiredval.ValidationGroup;
            }
            set
            {
                _requiredval.ValidationGroup = value;
            }
        }

        /// <summary>
        /// Builds a borderless one-row table: the picker goes in the first cell. The validator goes
        /// in the second cell only when RequiredField is on, and then the input also gets the
        /// povinne-pole CSS class.
        /// </summary>
        protected override void CreateChildControls()
        {
            Controls.Clear();
            base.CreateChildControls();

            table = new Table();
            table.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            table.Style.Add(HtmlTextWriterStyle.Padding, "0px");
            table.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            table.Style.Add(HtmlTextWriterStyle.BorderWidth, "0px");

            TableRow tr = new TableRow();
            TableCell tdDP = new TableCell();
            TableCell tdRFV = new TableCell();
            tdDP.Controls.Add(_datePicker);
            if (RequiredField)
            {
                tdRFV.Controls.Add(_requiredval);
                _datePicker.DateInput.CssClass = "povinne-pole";
            }
            tr.Cells.Add(tdDP);
            tr.Cells.Add(tdRFV);

            table.Rows.Add(tr);
            // Applied after the picker is placed, so the read-only state reflects the current
            // Editable and enabled values.
            visibility();
            Controls.Add(table);
        }

        /// <summary>
        /// viditelnost a editovatelnost prvku
        /// </summary>
        private void visibility()
        {
            // Both Editable and IsEnabled must hold; otherwise the input turns read-only and the
            // popup button is hidden.
            if (Editable && IsEnabled)
            {
                _datePicker.DateInput.ReadOnly = false;
                _datePicker.ShowPopupOnFocus = true;
                _datePicker.DatePopupButton.Visible = true;
            }
            else
            {
                _datePicker.DateInput.ReadOnly = true;
                _datePicker.ShowPopupOnFocus = false;
                _datePicker.DatePopupButton.Visible = false;
            }
        }

        /// <summary>
        /// Walks up the parent chain: a disabled WebControl anywhere returns false, non-WebControl
        /// levels are passed through, and reaching the root returns true.
        /// </summary>
        private bool _isEnabled(Control c)
        { 
            if (c is WebControl)
            {
                if (((WebControl)c).Enabled)
                {
                    if (c.Parent != null)
                    {
                        return _isEnabled(c.Parent);
                    }
                }
                return ((WebControl)c).Enabled;
            }

            if (c.Parent != null)
            {
                return _isEnabled(c.Parent);
            }
            return true;
        }

        protected virtual void OnTextChanged(EventArgs e)
        {
            EventHandler onTextChanged = (EventHandler)Events[EventTextChanged];
            if (onTextChanged != null)
            {
                onTextChanged(this, e);
            }
        }

        /// <summary>
        /// Null and empty count as valid, meaning no date; anything else is valid only if
        /// Convert.ToDateTime parses it under the current culture.
        /// </summary>
        private bool isValidDateTime(string date)
        {
            if (date == string.Empty)
                return true;

            if (date == null)
                return true;

            try
            {
                DateTime resultDate = Convert.ToDateTime(date);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only a real change is acted on, so selecting the same date again raises nothing. The
        /// bubbled command is named TextChanged and carries the UniqueID of the picker's input.
        /// </summary>
        private void tb_TextChanged(object sender, Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs e)
        {
            DateTime? datum = (DateTime?)this.ViewState["SelectedDateTime"];
            DateTime? aktualDatum = e.NewDate;

            if (datum != aktualDatum)
            {
                SelectedDateTime = aktualDatum;
                OnTextChanged(e);
                CommandEventArgs args = new CommandEventArgs("TextChanged", ((TRadDatePicker)sender).DateInput.UniqueID);
                RaiseBubbleEvent(this, args);
            }
        }
    }


}
