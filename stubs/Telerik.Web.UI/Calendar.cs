// Stand-in for Telerik.Web.UI (UI for ASP.NET AJAX): RadCalendar, RadDatePicker, RadDateTimePicker and
// RadMonthYearPicker. The pickers hold a RadDateInput child (ID "dateinput") that posts the date back; the
// calendar renders the days of its focused month as a table of post-back links.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI.Calendar;

namespace Telerik.Web.UI.Calendar
{
    public class SelectedDateChangedEventArgs : EventArgs
    {
        public SelectedDateChangedEventArgs(DateTime? oldDate, DateTime? newDate) { OldDate = oldDate; NewDate = newDate; }
        public DateTime? OldDate { get; private set; }
        public DateTime? NewDate { get; private set; }
    }

    public delegate void SelectedDateChangedEventHandler(object sender, SelectedDateChangedEventArgs e);

    public enum RecurringEvents { None, DayInMonth, DayAndMonth, Week, WeekAndMonth, WeekDayWeekNumberAndMonth, Today }

    public enum AutoPostBackControl { None, Calendar, TimeView, Both }
}

namespace Telerik.Web.UI
{
    /// <summary>A special day of a RadCalendar (holiday, weekend, today).</summary>
    public class RadCalendarDay
    {
        public RadCalendarDay() { }
        public RadCalendarDay(RadCalendar owner) { Owner = owner; }
        public RadCalendar Owner { get; private set; }
        public DateTime Date { get; set; }
        public RecurringEvents Repeatable { get; set; }
        public bool IsWeekend { get; set; }
        public bool IsDisabled { get; set; }
        public bool IsSelectable { get; set; } = true;
        public string ToolTip { get; set; }
        public TableItemStyle ItemStyle { get; } = new TableItemStyle();

        /// <summary>True when this special day stands for the given date.</summary>
        public bool Matches(DateTime d)
        {
            switch (Repeatable)
            {
                case RecurringEvents.Today: return d.Date == DateTime.Today;
                case RecurringEvents.Week: return d.DayOfWeek == Date.DayOfWeek;
                case RecurringEvents.DayInMonth: return d.Day == Date.Day;
                case RecurringEvents.DayAndMonth: return d.Day == Date.Day && d.Month == Date.Month;
                // WeekAndMonth and WeekDayWeekNumberAndMonth fall through to an exact date match
                // in this stub, so they never recur, unlike RadCalendar, which treats them as
                // recurring rules.
                default: return d.Date == Date.Date;
            }
        }
    }

    public class CalendarDayCollection : List<RadCalendarDay> { }

    public class RadCalendar : RadWebControl, IPostBackEventHandler
    {
        public RadCalendar() : base(HtmlTextWriterTag.Table) { }

        public CalendarDayCollection SpecialDays { get; } = new CalendarDayCollection();
        public List<DateTime> SelectedDates { get; } = new List<DateTime>();
        public DateTime RangeMinDate { get; set; } = new DateTime(1980, 1, 1);
        public DateTime RangeMaxDate { get; set; } = new DateTime(2099, 12, 31);
        public bool EnableMultiSelect { get; set; }
        public bool AutoPostBack { get; set; }
        public bool ShowRowHeaders { get; set; }
        public CultureInfo CultureInfo { get; set; } = CultureInfo.CurrentCulture;

        public DateTime SelectedDate
        {
            get { return (DateTime)(ViewState["SelectedDate"] ?? DateTime.MinValue); }
            set { ViewState["SelectedDate"] = value; FocusedDate = value == DateTime.MinValue ? FocusedDate : value; }
        }

        public DateTime FocusedDate
        {
            get { return (DateTime)(ViewState["FocusedDate"] ?? DateTime.Today); }
            set { ViewState["FocusedDate"] = value; }
        }

        public event EventHandler SelectionChanged;

        /// <summary>
        /// Each post-back replaces SelectedDate and leaves SelectedDates empty, whatever
        /// EnableMultiSelect holds, unlike RadCalendar, which adds the chosen date to SelectedDates
        /// and allows multiple selection.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string eventArgument)
        {
            DateTime d;
            if (DateTime.TryParseExact(eventArgument, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                SelectedDate = d;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// This stub writes only the six-week grid of day links, with no title, navigation or
        /// day-name row, and it never reads ShowRowHeaders or AutoPostBack. RadCalendar draws those
        /// parts and selects on the client unless AutoPostBack is set.
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            DateTime first = new DateTime(FocusedDate.Year, FocusedDate.Month, 1);
            int shift = ((int)first.DayOfWeek - (int)CultureInfo.DateTimeFormat.FirstDayOfWeek + 7) % 7;
            DateTime day = first.AddDays(-shift);
            for (int week = 0; week < 6; week++)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                for (int i = 0; i < 7; i++, day = day.AddDays(1))
                {
                    var special = SpecialDays.Find(s => s.Matches(day));
                    string css = day.Month != first.Month ? "rcOtherMonth" : special != null && special.IsWeekend ? "rcWeekend" : "";
                    if (day == SelectedDate.Date) css += " rcSelected";
                    if (css.Trim().Length > 0) writer.AddAttribute(HtmlTextWriterAttribute.Class, css.Trim());
                    if (special != null && !string.IsNullOrEmpty(special.ToolTip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, special.ToolTip);
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    // Special days marked IsDisabled or not IsSelectable still get a post-back
                    // link in this stub, unlike RadCalendar, which does not let them be selected.
                    if (Page != null && day >= RangeMinDate && day <= RangeMaxDate)
                        writer.AddAttribute(HtmlTextWriterAttribute.Href, Page.ClientScript.GetPostBackClientHyperlink(this, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)));
                    writer.RenderBeginTag(HtmlTextWriterTag.A);
                    writer.Write(day.Day);
                    writer.RenderEndTag();
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
        }
    }

    public class DatePickingCalendarClientEvents { public string OnDateSelected { get; set; } }

    public class MonthYearViewCellCreatedEventArgs : EventArgs
    {
        public MonthYearViewCellCreatedEventArgs(TableCell cell, DateTime date) { Cell = cell; Date = date; }
        public TableCell Cell { get; private set; }
        public DateTime Date { get; private set; }
    }

    /// <summary>A date input with a popup button; the date is posted back through the inner RadDateInput.</summary>
    [ValidationProperty("SelectedDate")]
    public class RadDatePicker : RadWebControl
    {
        private readonly RadDateInput _dateInput;
        private readonly HyperLink _popupButton = new HyperLink { ID = "popupButton", NavigateUrl = "#" };
        private RadCalendar _calendar;

        public RadDatePicker() : base(HtmlTextWriterTag.Div)
        {
            _dateInput = new RadDateInput { ID = "dateinput" };
            _dateInput.DateChanged += (s, e) => OnSelectedDateChanged(e);
        }

        public RadDateInput DateInput { get { return _dateInput; } }
        public HyperLink DatePopupButton { get { return _popupButton; } }
        public RadCalendar Calendar { get { return _calendar ?? (_calendar = new RadCalendar { ID = "calendar" }); } }
        public RadCalendar SharedCalendar { get; set; }
        public CultureInfo Culture { get { return _dateInput.Culture; } set { _dateInput.Culture = value; } }
        public bool AutoPostBack { get { return _dateInput.AutoPostBack; } set { _dateInput.AutoPostBack = value; } }
        public bool ShowPopupOnFocus { get; set; }
        public AutoPostBackControl AutoPostBackControl { get; set; }
        public bool EnableTyping { get; set; } = true;
        public string ValidationGroup { get { return _dateInput.ValidationGroup; } set { _dateInput.ValidationGroup = value; } }
        public DatePickingCalendarClientEvents ClientEvents { get; } = new DatePickingCalendarClientEvents();
        public DateTime MinDate { get { return _dateInput.MinDate; } set { _dateInput.MinDate = value; Calendar.RangeMinDate = value; } }
        public DateTime MaxDate { get { return _dateInput.MaxDate; } set { _dateInput.MaxDate = value; Calendar.RangeMaxDate = value; } }
        public bool IsEmpty { get { return !SelectedDate.HasValue; } }
        public DateTime FocusedDate { get { return Calendar.FocusedDate; } set { Calendar.FocusedDate = value; } }

        public virtual DateTime? SelectedDate
        {
            get { return _dateInput.SelectedDate; }
            set { _dateInput.SelectedDate = value; }
        }

        public object DbSelectedDate
        {
            get { return SelectedDate; }
            set { SelectedDate = value == null || value is DBNull ? (DateTime?)null : Convert.ToDateTime(value, Culture); }
        }

        public void Clear() { SelectedDate = null; }

        public event SelectedDateChangedEventHandler SelectedDateChanged;

        protected virtual void OnSelectedDateChanged(SelectedDateChangedEventArgs e) { SelectedDateChanged?.Invoke(this, e); }

        /// <summary>
        /// Calendar is never added to Controls, so no popup calendar is rendered and the popup
        /// button only links to "#". ShowPopupOnFocus, EnableTyping and SharedCalendar are not
        /// read, unlike RadDatePicker, which opens its calendar in a popup.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            Controls.AddAt(0, _dateInput);
            Controls.AddAt(1, _popupButton);
        }

        protected override void OnInit(EventArgs e)
        {
            EnsureChildControls();
            base.OnInit(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            _dateInput.Enabled = Enabled;
            foreach (Control c in Controls) c.RenderControl(writer);
        }
    }

    public class RadDateTimePicker : RadDatePicker
    {
        public RadDateTimePicker() { DateInput.DateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern; }
    }

    /// <summary>A picker of a month: the date is kept as the first day of the chosen month.</summary>
    public class RadMonthYearPicker : RadDatePicker
    {
        public RadMonthYearPicker() { DateInput.DateFormat = "MMMM yyyy"; }

        public override DateTime? SelectedDate
        {
            get { return base.SelectedDate; }
            set { base.SelectedDate = value.HasValue ? new DateTime(value.Value.Year, value.Value.Month, 1) : value; }
        }

        /// <summary>
        /// This stub never raises ViewCellCreated, unlike RadMonthYearPicker, which raises it for
        /// each cell of its month-year view.
        /// </summary>
        public event EventHandler<MonthYearViewCellCreatedEventArgs> ViewCellCreated;

        protected virtual void OnViewCellCreated(MonthYearViewCellCreatedEventArgs e) { ViewCellCreated?.Invoke(this, e); }
    }
}
