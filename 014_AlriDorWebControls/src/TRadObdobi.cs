/*
 * Wraps a month/year picker between two image buttons and keeps its chosen value as the first day
 * of a month. When the picker's date changes on the server, the handler stores the date in view
 * state, optionally pushes it into a grid found by ID, saves it as a per-user setting and raises
 * the control's own event. OnInit assigns child IDs and, on the first request, a default date.
 * OnLoad then may replace that default with the saved setting. OnPreRender copies the stored date
 * back into the picker, styles the arrows by the picker's min/max range and registers a page-wide
 * script that shifts the month in the browser.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Web.UI.Design;
using Telerik.Web.UI;
using Telerik.Web.UI.Calendar;
using Telerik.Web.UI.Grid;
using AlriDor.Obecne;

namespace AlriDor.WebControls
{
    /// <summary>
    /// Vytvoří MonthYearPicker a vedle něj 2 obrázky pro zobrazení dalšího a předchozího obdobi s modifikovaným chováním.
    /// </summary>
    [DefaultEvent("SelectedDateChanged")]
    [DefaultProperty("SelectedDate")]
    [Description("AlriDor Kontrolka pro období")]
    [ControlValueProperty("SelectedDate")]
    [ParseChildren(true)]
    [PersistChildren(false)]
    [ToolboxData("<{0}:TRadObdobi Runat=\"server\">" +
    "</{0}:TRadObdobi>")]
    public class TRadObdobi : CompositeControl, IUserSetting
    {
        /// <summary>
        /// Backing field for UseSaveSetting; while false, LoadUserSetting and SaveUserSetting do
        /// nothing.
        /// </summary>
        private bool _useSaveSetting;

        /// <summary>
        /// Hlavní ovládací prvek TRadMonthYearPicker pro výběr období
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        [Browsable(true)]
        [Description("TRadMonthYearPicker")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TRadMonthYearPicker Picker
        {
            get
            {
                return _picker;
            }
        }

        /// <summary>
        /// Levá šipka. Ve výchozím nastavení stiskem zobrazuje předchozí období
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Levá šipka")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TImageButton LeftArrow
        {
            get
            {
                return _leftArrow;
            }
        }

        /// <summary>
        /// Pravá šipka. Ve výchozím nastavení stiskem zobrazuje další období
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        [Browsable(true)]
        [Description("Pravá šipka")]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public TImageButton RightArrow
        {
            get
            {
                return _rightArrow;
            }
        }

        /// <summary>
        /// Určuje, zda se při změně data vyvolá postback. Ve výchozím nastavení je zapnuto.
        /// </summary>
        [Category("Behavior")]
        [DefaultValue(true)]
        public bool AutoPostBack
        {
            get
            {
                // Delegates straight to the picker; the same flag also decides whether a linked
                // grid is rebound after a date change.
                return _picker.AutoPostBack;
            }
            set
            {
                _picker.AutoPostBack = value;
            }
        }

        /// <summary>
        /// Nastaví vybrané datum kontrolky
        /// </summary>
        [Category("Behavior")]
        public DateTime? SelectedDate
        {
            get
            {
                // The date is kept in view state under a key built from the control ID, so it
                // survives postbacks apart from the picker's own state; it is null until something
                // assigns it.
                object o = ViewState[this.ID + "_Picker"];
                DateTime? r;
                r = o != null ? (DateTime?)o : null;
                return r;
            }
            set
            {
                // Non-null values are truncated to the first day of their month, e.g. the 17th of
                // March becomes the 1st of March of the same year; null passes through and clears
                // both the view state entry and the picker.
                DateTime? newval = value == null ? value : new DateTime(value.Value.Year, value.Value.Month, 1);
                ViewState[this.ID + "_Picker"] = newval;
                _picker.SelectedDate = newval;
            }
        }

        /// <summary>
        /// Static key object for the Events list, shared by all instances so add, remove and raise
        /// find the same delegate.
        /// </summary>
        private static readonly object _eventSelectedDateChanged = new object();

        /// <summary>
        /// Vyvola se při změně data kontrolky
        /// </summary>
        public event SelectedDateChangedEventHandler SelectedDateChanged
        {
            add
            {
                Events.AddHandler(_eventSelectedDateChanged, value);
            }
            remove
            {
                Events.RemoveHandler(_eventSelectedDateChanged, value);
            }
        }

        /// <summary>
        /// Odstartuje událost při změně datumu
        /// </summary>
        protected virtual void OnSelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            // The combined delegate is null when no handler is attached; handlers receive this
            // control as sender rather than the inner picker.
            SelectedDateChangedEventHandler eh = (SelectedDateChangedEventHandler)Events[_eventSelectedDateChanged];
            if (eh != null)
            {
                eh(this, e);
            }
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public TRadObdobi()
            : base()
        {
            // The field initializers have already created the picker before this body runs, so its
            // event can be wired here; AutoPostBack true matches the declared default.
            _picker.SelectedDateChanged += new SelectedDateChangedEventHandler(_picker_SelectedDateChanged);
            _picker.AutoPostBack = true;
        }

        private TImageButton _leftArrow = new TImageButton();
        private TImageButton _rightArrow = new TImageButton();
        private TRadMonthYearPicker _picker = new TRadMonthYearPicker();

        private void _picker_SelectedDateChanged(object sender, SelectedDateChangedEventArgs e)
        {
            // The grid is looked up by ID anywhere on the page; if none is found, the grid update
            // is skipped and the rest of the handler still runs.
            if (!string.IsNullOrWhiteSpace(_parentGridId))
            {
                TRadGrid _parentGrid = (TRadGrid)WebControlHelper.FindControlRecursive(Page, _parentGridId, typeof(TRadGrid));

                if (_parentGrid != null)
                {
                    // The new date goes into the grid's Datum.SelectedObdobi before SetSave, and
                    // the grid is rebound only when AutoPostBack is on.
                    _parentGrid.Datum.SelectedObdobi = e.NewDate;
                    _parentGrid.SetSave();
                    if (AutoPostBack)
                        _parentGrid.Rebind();
                }
            }
            // After this assignment, SelectedDate holds the month-start value, while e.NewDate,
            // passed on to handlers, is the picker's date unchanged; saving happens before the
            // event is raised.
            SelectedDate = e.NewDate;
            SaveUserSetting();
            OnSelectedDateChanged(sender, e);
        }

        /// <summary>
        /// Při operaci Init inicializuje několik nejdůležitějších vlastností
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            if (!DesignMode)
            {
                if (!Page.IsPostBack) _picker.SelectedDate = Globals.AktObdobi; // nastavení defaultního data jen při operaci Init a při první navštěvě nastránce (ne v postback)
                // Fixed IDs give the children stable ClientIDs across requests, which the client
                // script built in OnPreRender relies on.
                _leftArrow.ID = "LeftArrow";
                _rightArrow.ID = "RightArrow";
                _picker.ID = "Picker";
                _picker.Width = new Unit(130);
                _leftArrow.ImageUrl = "~/Images/TransparentDot.png";
                _rightArrow.ImageUrl = "~/Images/TransparentDot.png";
            }
            base.OnInit(e);
        }

        /// <summary>
        /// Při operaci Load nastaví uživatelské nastavení tak, aby si kontrolka pamatovala své nastavení uživatele
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Runs after OnInit has set the global default, so a saved value overrides it on the
            // first request; postbacks keep the posted value instead.
            if (!Page.IsPostBack) LoadUserSetting();
            base.OnLoad(e);
        }

        /// <summary>
        /// Vytvoření dětských ovládacích prvků
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Lays the children out as one table row: left arrow, picker, right arrow. They are
            // the field instances, so settings made on them earlier are kept.
            Table t = new Table();
            TableRow r = new TableRow();
            TableCell cl = new TableCell();
            TableCell cm = new TableCell();
            TableCell cr = new TableCell();

            t.CssClass = "colapsedTable";
            cl.Controls.Add(_leftArrow);
            cm.Controls.Add(_picker);
            cr.Controls.Add(_rightArrow);
            r.Cells.Add(cl);
            r.Cells.Add(cm);
            r.Cells.Add(cr);
            t.Rows.Add(r);
            Controls.Add(t);
        }

        /// <summary>
        /// Před operaci Render se provede nastavení JavaScriptového kódu pro obě šipky kalendare.
        /// Pokud by posun překročil minimální nebo maximální datum, šipka se zobrazí jako neaktivní.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Pushes the view-state date back into the picker before rendering; a found grid then
            // overrides it with its SelectedObdobi, even when that is null.
            if (SelectedDate.HasValue) _picker.SelectedDate = SelectedDate;

            if (!string.IsNullOrWhiteSpace(_parentGridId))
            {
                TRadGrid _parentGrid = (TRadGrid)WebControlHelper.FindControlRecursive(Page, _parentGridId, typeof(TRadGrid));
                if (_parentGrid != null)
                {
                    _picker.SelectedDate = _parentGrid.Datum.SelectedObdobi;
                }
            }


            // Both arrows call the same script function with the three ClientIDs; the function
            // ends with return false, so the click does not post back.
            _leftArrow.OnClientClick = "return TRadObdobiShiftMonth(false,'" + _picker.ClientID + "','" + _leftArrow.ClientID + "','" + _rightArrow.ClientID + "');";
            _rightArrow.OnClientClick = "return TRadObdobiShiftMonth(true,'" + _picker.ClientID + "','" + _leftArrow.ClientID + "','" + _rightArrow.ClientID + "');";

            if (_picker.SelectedDate != null)
            {
                // An arrow is styled as cancelled when one more step would leave the picker's
                // range: if the selected month start equals MinDate, subtracting a month falls
                // below it and the left arrow gets rbCancel16.
                if (_picker.SelectedDate.Value.AddMonths(-1) < _picker.MinDate)
                    _leftArrow.CssClass = "rbCancel16 rbPredefinedIcons";
                else
                    _leftArrow.CssClass = "rbPrevious16 rbPredefinedIcons";

                if (_picker.SelectedDate.Value.AddMonths(1) > _picker.MaxDate)
                    _rightArrow.CssClass = "rbCancel16 rbPredefinedIcons";
                else
                    _rightArrow.CssClass = "rbNext16 rbPredefinedIcons";
            }
            else
            {
                // With no selected date there is nothing to measure against the range, so both
                // arrows get their normal icons.
                _leftArrow.CssClass = "rbPrevious16 rbPredefinedIcons";
                _rightArrow.CssClass = "rbNext16 rbPredefinedIcons";
            }
            if (!DesignMode)
            {
                // The block is registered once per page under the key TRadObdobi, so grid_id is
                // taken from whichever instance registers it first.
                if (!Page.ClientScript.IsClientScriptBlockRegistered("TRadObdobi"))
                {
                    TRadGrid _parentGrid = (TRadGrid)WebControlHelper.FindControlRecursive(Page, _parentGridId, typeof(TRadGrid));
                    string str = _parentGrid != null ? "var grid_id = '" + _parentGrid.ClientID + "';\n" : "";
                    // The script normalizes the picker's date to the first of its month, moves it
                    // by one month, re-applies the same arrow rules as the server and, when
                    // grid_id exists, writes the date as yyyy-MM-dd into the grid element's
                    // datumOd and datumDo attributes. Month overflow is left to the Date
                    // constructor: month index 11 plus 1 becomes January of the next year.
                    str += "function TRadObdobiShiftMonth(next, id_my, id_prev, id_next) {var monthyearPicker = $find(id_my);var selectedDate = monthyearPicker.get_selectedDate();if (selectedDate) {if (next) {monthyearPicker.set_selectedDate(_TRadObdobiAddMonthObdobi(_TRadObdobiMakeObdobi(selectedDate), 1));}else {monthyearPicker.set_selectedDate(_TRadObdobiAddMonthObdobi(_TRadObdobiMakeObdobi(selectedDate), -1));}var img_prev = $get(id_prev);var img_next = $get(id_next);var newDate = _TRadObdobiMakeObdobi(monthyearPicker.get_selectedDate());\n" +
                    "var minDate = _TRadObdobiMakeObdobi(monthyearPicker.get_minDate());\n" +
                    "var maxDate = _TRadObdobiMakeObdobi(monthyearPicker.get_maxDate());\n" +
                    "if (minDate > _TRadObdobiAddMonthObdobi(newDate, -1)) \n" +
                    "img_prev.className = 'rbCancel16 rbPredefinedIcons';\n" +
                    "else \n" +
                    "img_prev.className = 'rbPrevious16 rbPredefinedIcons';\n" +
                    "if (maxDate < _TRadObdobiAddMonthObdobi(newDate, 1)) \n" +
                    "img_next.className = 'rbCancel16 rbPredefinedIcons';\n" +
                    "else \n" +
                    "img_next.className = 'rbNext16 rbPredefinedIcons';\n" +
                    "}\n" +
                    " if (typeof grid_id !== 'undefined') {\n" +
                    "var grid = $find(grid_id);  \n" +
                    "var datum = monthyearPicker.get_dateInput().get_selectedDate().format('yyyy-MM-dd'); \n" +
                    "grid.get_element().setAttribute('datumOd', datum ); \n" +
                    "grid.get_element().setAttribute('datumDo', datum ); \n" +
                    "}\n" +
                    "return false;}" +
                    "function _TRadObdobiMakeObdobi(dt) {var year = (dt.getFullYear());var month = (dt.getMonth());var date = 1;return new Date(year, month, date);}" +
                    "function _TRadObdobiAddMonthObdobi(dt, i) {var year = (dt.getFullYear());var month = (dt.getMonth() + i);var date = dt.getDate();return new Date(year, month, date);}";
                    // Registering through ScriptManager rather than ClientScript alone keeps the
                    // script available after partial postbacks; the final argument wraps it in
                    // script tags.
                    ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "TRadObdobi", str, true);
                }
            }
        }

        /// <summary>
        /// Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.
        /// </summary>
        [Description("Umožňuje zapnout nebo vypnout ukládání uživatelského nastavení.")]
        [Category("Misc")]
        [DefaultValue(false)]
        public bool UseSaveSetting
        {
            get
            {
                return _useSaveSetting;
            }
            set
            {
                _useSaveSetting = value;
            }
        }

        /// <summary>
        /// Načte uložené uživatelské nastavení kontrolky.
        /// </summary>
        public void LoadUserSetting()
        {
            // A null or empty stored value leaves the current date alone; otherwise the string is
            // converted and assigned through SelectedDate, so it is truncated to the month start.
            if (UseSaveSetting)
            {
                string val;
                val = AlriDor.Obecne.UserSetting.LoadUserSetting(this);
                if (!string.IsNullOrEmpty(val))
                {
                    DateTime? dt = Convert.ToDateTime(val);
                    SelectedDate = dt;
                }
            }
        }

        /// <summary>
        /// Uloží uživatelské nastavení kontrolky
        /// </summary>
        public void SaveUserSetting()
        {
            // A null SelectedDate converts to an empty string, which LoadUserSetting treats as no
            // stored value.
            if (UseSaveSetting)
                AlriDor.Obecne.UserSetting.SaveUserSetting(this, SelectedDate.ToString());
        }

        /// <summary>
        /// Null means the control is not linked to any grid, and the grid branches are skipped.
        /// </summary>
        private string _parentGridId = null;

        [Description("Pokud je přiřazen k nějakému RadGridu, tak pri změně data bude čerpat nastavení a nastavovat datum daného rad gridu")]
        [Category("Behavior")]
        [DefaultValue(null)]
        public string ParenRadGridID
        {
            get { return _parentGridId; }
            set
            {
                // Null, empty or whitespace values are ignored, so once a grid ID is set it cannot
                // be cleared through this property.
                if (!string.IsNullOrWhiteSpace(value))
                    _parentGridId = value;
            }
        }
    }
}
