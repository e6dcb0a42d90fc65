/*
 * A year chooser built as a composite ASP.NET control: a Telerik month-year picker showing only
 * "yyyy", placed between two image-button arrows in a one-row table. The chosen date is cut to
 * January 1 and kept in ViewState, then copied back into the picker at PreRender. When the picker
 * reports a change, the handler may update a grid found by ID, stores the value, saves it as a
 * user setting and re-raises SelectedDateChanged to page code. The arrows shift the year on the
 * client through a script registered from an embedded resource, and their icons show when the min
 * or max year is reached. On the first request the picker starts from Globals.AktObdobi, which a
 * saved user setting can then replace.
 */
using AlriDor.Obecne;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI.Calendar;
using Telerik.Web.UI;

namespace AlriDor.WebControls
{
    [ParseChildren(true)]
    [PersistChildren(false)]
    [ToolboxData("<{0}:TRadRok Runat=\"server\"></{0}:TRadRok>")]
    [DefaultEvent("SelectedDateChanged")]
    [DefaultProperty("SelectedYear")]
    [Description("AlriDor Kontrolka pro nastavení Roku")]
    [ControlValueProperty("SelectedYear")]
    public class TRadRok : CompositeControl
    {
        private bool _useSaveSetting;
        /// <summary>
        /// One shared key object, so that adding, removing and raising handlers all reach the same
        /// entry in the Events list.
        /// </summary>
        private static readonly object _eventSelectedDateChanged = new object();
        /// <summary>
        /// The children are created together with the control, so values set through the
        /// inner-property getters in markup are already on them when CreateChildControls adds them.
        /// </summary>
        private TImageButton _leftArrow = new TImageButton();
        private TImageButton _rightArrow = new TImageButton();
        private TRadMonthYearPicker _picker = new TRadMonthYearPicker();

        private string _parentGridId = null;

        public TRadRok()
        {
            // The handler is wired in the constructor so it is in place before the picker raises
            // its change event, and AutoPostBack starts as true to match the DefaultValue on the
            // AutoPostBack property.
            _picker.SelectedDateChanged += new SelectedDateChangedEventHandler(_picker_SelectedDateChanged);
            _picker.AutoPostBack = true;
        }

        [Category("Behavior")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(true)]
        [Description("TRadDatePicker")]
        public TRadMonthYearPicker Picker
        {
            get { return _picker; }
        }

        [Category("Behavior")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(true)]
        [Description("Levá šipka")]
        public TImageButton LeftArrow
        {
            get { return _leftArrow; }
        }

        [Category("Behavior")]
        [NotifyParentProperty(true)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Browsable(true)]
        [Description("Pravá šipka")]
        public TImageButton RightArrow
        {
            get { return _rightArrow; }
        }

        [Category("Behavior")]
        [DefaultValue(true)]
        public bool AutoPostBack
        {
            get
            {
                return _picker.AutoPostBack;
            }
            set
            {
                _picker.AutoPostBack = value;
            }
        }

        [Category("Behavior")]
        public DateTime? SelectedDate
        {
            get
            {
                // The key is built from the control ID and returns null until a value has been
                // stored.
                object obj = this.ViewState[this.ID+"_Picker"];
                return (obj == null) ? (DateTime?)null : (DateTime?)obj;
            }
            set
            {
                // Month and day are dropped, so 2023-07-15 is stored as 2023-01-01. A null value
                // passes through and clears both ViewState and the picker.
                DateTime? strip = !value.HasValue ? value : (DateTime?)(new DateTime(value.Value.Year, 1, 1));
                this.ViewState[this.ID + "_Picker"] = strip;
                _picker.SelectedDate = strip;
            }
        }

        [Category("Behavior")]
        [Description("Vrátí / nastavý rok")]
        public int SelectedYear
        {
            get
            {
                // Reads the picker rather than ViewState and needs the picker to hold a date,
                // because Value throws on an empty nullable.
                return _picker.SelectedDate.Value.Year;
            }
            set
            {
                this.SelectedDate = new DateTime(value, 1, 1);
            }
        }

        [Category("Behavior")]
        [Description("Vrátí rok ve stringu")]
        public string SelectedYearToString
        {
            get
            {
                return _picker.SelectedDate.Value.Year.ToString();
            }
        }

        [Category("Behavior")]
        public int MinYear
        {
            get
            {
                return _picker.MinDate.Year;
            }
            set
            {
                // Only the year counts, so the limit becomes January 1 of that year.
                _picker.MinDate = new DateTime(value, 1, 1);
            }
        }

        [Category("Behavior")]
        public int MaxYear
        {
            get
            {
                return _picker.MaxDate.Year;
            }
            set
            {
                // Selected dates are normalized to January 1, so the max year itself stays
                // selectable.
                _picker.MaxDate = new DateTime(value, 1, 1);
            }
        }

        public event SelectedDateChangedEventHandler SelectedDateChanged
        {
            add { this.Events.AddHandler(_eventSelectedDateChanged, value); }
            remove { this.Events.RemoveHandler(_eventSelectedDateChanged, value); }
        }

        protected virtual void OnSelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            //raise the event... if anyone is listening...
            SelectedDateChangedEventHandler eventDelegate = (SelectedDateChangedEventHandler)this.Events[_eventSelectedDateChanged];
            if ((eventDelegate != null))
            {
                // raise event.
                eventDelegate(this, e);
            }
        }

        /// <summary>
        /// Runs when the picker's date changes on postback, before the page sees
        /// SelectedDateChanged.
        /// </summary>
        void _picker_SelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            // The grid is only touched when ParenRadGridID has been set and the grid is found on
            // the page.
            if (!string.IsNullOrWhiteSpace(this._parentGridId))
            {
                var grida=((TRadGrid)WebControlHelper.FindControlRecursive(this.Page, _parentGridId, typeof(TRadGrid)));
                if (grida != null)
                {
                    // A cleared date leaves the grid as it is, but is still stored below.
                    if (e.NewDate.HasValue)
                    {
                        grida.Datum.SelectedRok = e.NewDate.Value.Year;
                        grida.SetSave();
                        if(AutoPostBack)
                        grida.Rebind();
                    }
                }
            }
            // This must come before SaveUserSetting, which saves the value read back from
            // SelectedDate.
            this.SelectedDate = e.NewDate;
            SaveUserSetting();
            OnSelectedDateChanged(sender, e);
        }

        protected override void OnInit(EventArgs e)
        {
            if (!DesignMode)
            {
                // The start value is set only on the first request. On postback the picker gets
                // its value back from its own state.
                if (!Page.IsPostBack)
                    _picker.SelectedDate = Globals.AktObdobi;
                _leftArrow.ID = "LeftArrow";
                _rightArrow.ID = "RightArrow";
                _picker.ID = "Picker";

                // With the popup hidden and disabled, the year can only be typed or changed with
                // the arrows.
                _picker.DateInput.DateFormat = "yyyy";
                _picker.DatePopupButton.Visible = false;
                _picker.DatePopupButton.Enabled = false;
                _picker.Width = new Unit(38);

                _leftArrow.ImageUrl = "~/Images/TransparentDot.png";
                _rightArrow.ImageUrl = "~/Images/TransparentDot.png";
            }
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            // Runs after OnInit, so a saved setting replaces the default from Globals.AktObdobi,
            // and only on the first request.
            if (!Page.IsPostBack) LoadUserSetting();
            base.OnLoad(e);
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            // The left arrow, picker and right arrow each get a cell in one table row.
            Table table = new Table();
            TableRow row = new TableRow();
            TableCell cell0 = new TableCell();
            TableCell cell1 = new TableCell();
            TableCell cell2 = new TableCell();
            table.CssClass = "colapsedTable"; 

            cell0.Controls.Add(_leftArrow);
            cell1.Controls.Add(_picker);
            cell2.Controls.Add(_rightArrow);
            row.Cells.Add(cell0);
            row.Cells.Add(cell1);
            row.Cells.Add(cell2);
            table.Rows.Add(row);

            this.Controls.Add(table);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Puts the value kept in ViewState back into the picker.
            if (this.SelectedDate.HasValue) _picker.SelectedDate = SelectedDate;

            var gridId = "";
            if (!string.IsNullOrWhiteSpace(this._parentGridId))
            {
                var grida = ((TRadGrid)WebControlHelper.FindControlRecursive(this.Page, _parentGridId, typeof(TRadGrid)));
                if (grida != null)
                {
                    // A linked grid overrides the ViewState value, so its Datum.SelectedObdobi
                    // decides what is shown.
                    _picker.SelectedDate = grida.Datum.SelectedObdobi;
                    gridId = grida.ClientID;
                }
            }

            // The client function receives the direction, the picker and arrow client IDs, and the
            // grid client ID, which is an empty string when no grid is linked.
            _leftArrow.OnClientClick = "return TRadRokShiftYear(false,'" + _picker.ClientID + "','" + _leftArrow.ClientID + "','" + _rightArrow.ClientID + "', '"+gridId+"');";
            _rightArrow.OnClientClick = "return TRadRokShiftYear(true,'" + _picker.ClientID + "','" + _leftArrow.ClientID + "','" + _rightArrow.ClientID + "', '" + gridId+"');";

            if (_picker.SelectedDate.HasValue)
            {
                // Because dates sit on January 1, one month back falls into the previous year.
                // With a selection of 2020-01-01 and a MinDate of 2020-01-01, 2019-12-01 is before
                // the minimum, so the left arrow gets the cancel icon.
                if (_picker.SelectedDate.Value.AddMonths(-1) < this._picker.MinDate)
                    _leftArrow.CssClass = "rbCancel16 rbPredefinedIcons";
                else
                    _leftArrow.CssClass = "rbPrevious16 rbPredefinedIcons";

                // With a selection of 2020-01-01 and a MaxDate of 2020-01-01, adding a month gives
                // 2020-02-01, which is past the maximum, so the right arrow shows the cancel icon.
                if (_picker.SelectedDate.Value.AddMonths(1) > this._picker.MaxDate)
                    _rightArrow.CssClass = "rbCancel16 rbPredefinedIcons";
                else
                    _rightArrow.CssClass = "rbNext16 rbPredefinedIcons";
            }
            else
            {
                _leftArrow.CssClass = "rbPrevious16 rbPredefinedIcons";
                _rightArrow.CssClass = "rbNext16 rbPredefinedIcons";
            }

            if (!this.DesignMode)
            {
                var myType = this.GetType();
                string ScriptKey = "AlriDor.WebControls.TRadRok.TRadRok.js";
                if (!Page.ClientScript.IsClientScriptBlockRegistered("TRadRok"))
                {
                    // The script is an embedded resource, addressed by its manifest name under
                    // this control's type.
                    ScriptManager.RegisterClientScriptResource(this, myType, ScriptKey);
                }
            }
        }

        [Category("Misc")]
        [DefaultValue(false)]
        [Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        public bool UseSaveSetting
        {
            get { return _useSaveSetting; }
            set
            {
                _useSaveSetting = value;
            }
        }

        public void LoadUserSetting()
        {
            if (UseSaveSetting)
            {
                // An empty string means nothing is saved. Otherwise the text is parsed with the
                // current culture.
                string strip = UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(strip))
                {
                    DateTime? date = new DateTime?(Convert.ToDateTime(strip));
                    // Goes through SelectedDate, so the loaded value is also cut to January 1 and
                    // stored in ViewState.
                    SelectedDate = date;
                }
            }
        }

        public void SaveUserSetting()
        {
            // A null date becomes an empty string through Nullable ToString, and LoadUserSetting
            // skips an empty string when it reads the value back.
            if (UseSaveSetting) UserSetting.SaveUserSetting(this, this.SelectedDate.ToString());
        }

        [Category("Behavior")]
        [DefaultValue(null)]
        [Description("Pokud je přiřazen k nějakému RadGridu, tak pri změně data bude čerpat nastavení a nastavovat datum daného rad gridu")]
        public string ParenRadGridID
        {
            get { return this._parentGridId; }
            set
            {
                // Blank values are ignored, so once a grid ID is set it cannot be cleared through
                // this setter.
                if (!string.IsNullOrWhiteSpace(value))
                    _parentGridId = value;
            }
        }


    }
}
