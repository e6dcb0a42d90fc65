/*
 * A Telerik date picker subclass that sets a day-first format and a minimum date in its
 * constructor, with the format replaceable by a per-culture app setting. On init it marks special
 * days in its calendar and, when Validace is true, adds a required validator as a child control.
 * When ParenRadGridID names a TRadGrid found on the page, the picker loads the grid's
 * Datum.SelectedDatum at pre-render and writes server-side date changes back to the grid. It also
 * registers a client script that copies the picked date into the grid element's datumOd and
 * datumDo attributes. The SelectedDate setter turns default DateTime into null and clamps other
 * values into MinDate..MaxDate.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Web;
using System.Web.UI;

namespace AlriDor.WebControls
{
    public class TRadDatePicker : Telerik.Web.UI.RadDatePicker
    {
        /// <summary>
        /// Read only in OnInit, so changing it after Init has no effect on the current request.
        /// </summary>
        bool _validace = false;
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Validace
        {
            get { return _validace; }
            set { _validace = value; }
        }

        /// <summary>
        /// Created for every instance but added to Controls only when Validace is true at Init.
        /// </summary>
        TRequiredValidator _validator = new TRequiredValidator();
        string _validatorMessage = "[%Povinná položka%]";

 

        string _parentGridId = null;
        [System.ComponentModel.Description("Pokud je přiřazen k nějakému RadGridu, tak pri změně data bude čerpat nastavení a nastavovat datum daného rad gridu")]
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.DefaultValue(null)]
        public string ParenRadGridID
        {
            get { return _parentGridId; }
            // Null, empty or whitespace values are ignored, so once set the grid ID can't be
            // cleared through this property.
            set { if (!string.IsNullOrWhiteSpace(value)) _parentGridId = value; }
        }

        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.DefaultValue("[%Povinná položka%]")]
        public string ValidatorMessage
        {
            get { return _validatorMessage; }
            set { _validatorMessage = value; }
        }


        public TRadDatePicker() : base()
        {
            // Single-digit day and month without leading zeros, four-digit year; kept unless the
            // app setting below supplies a format.
            string formatString = "d.M.yyyy";

            DateInput.DateFormat = formatString;
            DateInput.DisplayDateFormat = formatString;


            MinDate = new DateTime(1960, 1, 1);

            // The key includes the culture name, so a Culture named cs-CZ reads DateFormat_cs-CZ;
            // an empty result keeps the default format.
            var formatyString = Funkce.AppConfiguration.GetAppSetting("DateFormat_" + Culture.Name, string.Empty);
            if (formatyString != string.Empty)
            {
                DateInput.DateFormat = formatyString;
                DateInput.DisplayDateFormat = formatyString;
            }

            Width = 110;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (!DesignMode)
            {
                Funkce.PlanovaciKalendar.VzlozSpecalniDnyDoKalendare(Calendar);

                if (_validace)
                {
                    _validator.ID = ID + "_validator";
                    // Points at the picker's inner date input by that ID, not at the picker
                    // itself.
                    _validator.ControlToValidate = "dateinput";
                    _validator.ErrorMessage = _validatorMessage;
                    _validator.ForeColor = System.Drawing.Color.Red;
                    Controls.Add(_validator);
                }
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            if (!string.IsNullOrWhiteSpace(_parentGridId))
            {
                // Postback change events run before PreRender, so OnSelectedDateChanged has
                // already stored the new date in the grid and this reads the same value back.
                var grid = (TRadGrid)WebControlHelper.FindControlRecursive(this.Page, _parentGridId, typeof(TRadGrid));
                if (grid != null)
                {
                    SelectedDate = grid.Datum.SelectedDatum;
                }
            }

            if (!DesignMode)
            {
                // The block key is shared by every TRadDatePicker, so only the first picker on a
                // page to get here registers the script, and grid_id and the function refer to
                // that picker and its grid.
                if (!Page.ClientScript.IsClientScriptBlockRegistered("TRadDatePicker"))
                {

                    string script="";

                    if (!string.IsNullOrWhiteSpace(_parentGridId))
                    {
                        var grid = (TRadGrid)WebControlHelper.FindControlRecursive(this.Page, _parentGridId, typeof(TRadGrid));
                        if (grid != null)
                        {
                            script = "var grid_id = '" + grid.ClientID + "';\n";
                            // Writes the selected date as yyyy-MM-dd into both datumOd and
                            // datumDo, or empty strings when the input is cleared, and returns
                            // false.
                            script += "function TRadDatePickerSelected() {\nvar Picker = $find('"+this.ClientID+"');" +
                                "if (typeof grid_id !== 'undefined') {\n" +
                                "var grid = $find(grid_id);  \n" +
                                "var date = Picker.get_dateInput().get_selectedDate(); \n" +
                                "if (date) { \n" +
                                "var date = date.format('yyyy-MM-dd'); \n" +
                                "grid.get_element().setAttribute('datumOd', date ); \n" +
                                "grid.get_element().setAttribute('datumDo', date ); \n" +
                                "} else {\n" +
                                "grid.get_element().setAttribute('datumOd', '' ); \n" +
                                "grid.get_element().setAttribute('datumDo', '' ); \n" +
                                "}\n"+
                                "}\n"+
                                "return false;}";
                        }
                        DateInput.ClientEvents.OnValueChanged = "TRadDatePickerSelected";
                    }


                    // With no parent grid an empty script is registered, which still takes the
                    // shared key.
                    ScriptManager.RegisterClientScriptBlock(this.Page, Page.GetType(), "TRadDatePicker", script, true);
                }
               
            }
        }

        protected override void OnSelectedDateChanged(Telerik.Web.UI.Calendar.SelectedDateChangedEventArgs eventArgs)
        {
            base.OnSelectedDateChanged(eventArgs);

            if (!string.IsNullOrWhiteSpace(_parentGridId))
            {
                var grid = (TRadGrid)WebControlHelper.FindControlRecursive(this.Page, _parentGridId, typeof(TRadGrid));
                if (grid != null)
                {
                    // SetSave runs after the date is stored; Rebind happens only with
                    // AutoPostBack, since only then is the grid refreshed in the same postback.
                    grid.Datum.SelectedDatum = eventArgs.NewDate;
                    grid.SetSave();

                    if (this.AutoPostBack) grid.Rebind();

                }

            }
        }

        public override DateTime? SelectedDate
        {
            get
            {
                return base.SelectedDate;
            }
            set
            {
                // A value of null doesn't equal default(DateTime). It fails both comparisons below
                // and is stored as null through the final else.
                if (value == default(DateTime))
                {
                    base.SelectedDate = null;
                }
                else
                {
                    // A date before MinDate, such as one in 1950, becomes MinDate. If the base
                    // setter throws, the catch clears the selection instead.
                    try
                    {
                        if (value > base.MaxDate)
                            base.SelectedDate = base.MaxDate;
                        else if (value < base.MinDate)
                            base.SelectedDate = base.MinDate;
                        else
                            base.SelectedDate = value;
                    }
                    catch
                    {
                        base.SelectedDate = null;
                    }
                }
            }
        }
    }

 
}
