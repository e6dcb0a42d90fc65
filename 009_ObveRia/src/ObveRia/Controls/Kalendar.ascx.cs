/*
 * Code-behind for a calendar user control that shows employee events and requests in a Telerik
 * scheduler and a grid, and exports them as an iCalendar file or a formatted grid. OnInit builds
 * the two right-click menus from the user's rights, the available request types and the attendance
 * codes. OnLoad restores the saved filter state into hidden fields and caches public holidays in a
 * hidden field. At export time, the checked filter checkboxes are read back from the rendered
 * repeater literals and passed to ZamKalendar. The grid export handlers rewrite cell and header
 * HTML so the exported sheet shows colours, day names and event abbreviations.
 */
using ObveRia.Dochazka;
using AlriDor;
using AlriDor.Dochazka;
using PlanovaciKalendar = AlriDor.Funkce.PlanovaciKalendar;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Pozadavky;
using AlriDor.Prava;
using AlriDor.Reminder;
using AlriDor.WebControls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web;
using Telerik.Web.UI;

namespace ObveRia.Controls
{
    public partial class KalendarControl : UserControl
    {
        /// <summary>
        /// Holidays from five years before to five years after today, cached as JSON in the hidden
        /// field HF_svatky so they survive postbacks. They are loaded only when the field is empty.
        /// Every read deserializes the field again, so callers that need the list often should keep
        /// a local copy.
        /// </summary>
        private List<DateTime> _svatky
        {
            get
            {
                if(string.IsNullOrEmpty(HF_svatky.Value))
                {
                    HF_svatky.Value = serializeSvatky(PlanovaciKalendar.GetSvatky(DateTime.Now.Date.AddYears(-5), DateTime.Now.Date.AddYears(5)));
                }
                return deserializaceSvatky(HF_svatky.Value);
            }
        }
        private string serializeSvatky(List<DateTime> list)
        {
            // Each date is stored as a list of ints rather than as a DateTime string, and
            // deserializaceSvatky rebuilds it from that list.
            List<List<int>> ret = new List<List<int>>();
            list.ForEach(x => ret.Add(x.ToList()));
            return JsonConvert.SerializeObject(ret);
        }
        private List<DateTime> deserializaceSvatky(string str)
        {
            List<List<int>> res = JsonConvert.DeserializeObject<List<List<int>>>(str);
            List<DateTime> ret = new List<DateTime>();
            // The first six entries are read as year, month, day, hour, minute and second, so this
            // depends on the element order that serializeSvatky writes.
            res.ForEach(x => ret.Add(new DateTime(x[0], x[1], x[2], x[3], x[4], x[5])));
            return ret;
        }
        public RadWindow ParentWindow
        {
            get
            {
                return this.FindParentControl<RadWindow>();
            }
        }
        /// <summary>
        /// Index záložky, která bude zobrazená,
        /// </summary>
        public short SelectedPanIndex
        {
            get
            {
                // With no value in ViewState, the first tab (index 0, the scheduler) is shown.
                if (ViewState["CalendarSelectedPanIndex"] == null)
                {
                    return 0;
                }
                return Convert.ToInt16(ViewState["CalendarSelectedPanIndex"]);
            }
            set
            {
                ViewState["CalendarSelectedPanIndex"] = value;
            }
        }

        /// <summary>
        /// Instance součtáře
        /// </summary>
        [PersistenceMode(PersistenceMode.InnerProperty), NotifyParentProperty(true), Browsable(true)]
        public UC_SumVacations Sumar
        {
            get
            {
                return S_Sumar;
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Comma-separated parameter listing which attendance codes may be planned from the
            // calendar menu; only these codes are kept in dch_kody below.
            List<short> edit_kody = Parametry.ParametrCti("KalDchKodyPlanSmen").SplitToList<short>(',');
            List<short> abs_kody = Parametry.ParametrCti("AbsenceKody").SplitToList<short>(',');
            var typyPozadavky = PozadavkyTypy.GetTypy().ToList(new { typ = "", nazev = "" });

            // The dovolena, HomeOffice and abs code lists below are used only to pick an icon for
            // each menu item.
            List<PlanovaniSmen.dch_kod> dch_kody = PlanovaniSmen.GetDochKody("kalendar").FindAll(x => edit_kody.Exists(ek => ek == x.kod));
            List<PlanovaniSmen.dch_kod> dchKodyDov = PlanovaniSmen.GetDochKody("dovolena");
            List<PlanovaniSmen.dch_kod> dchKodyHomeof = PlanovaniSmen.GetDochKody("HomeOffice");
            List<PlanovaniSmen.dch_kod> dchKodyAbs = PlanovaniSmen.GetDochKody("abs");
            // One rights check controls every request-related menu item in both menus.
            bool tryAddPoz = PravaAkce.PristupPovolen(TypAkceReadOnly.OperaceProcesu);

            // The menu is cleared first so items are not added twice when OnInit runs on a
            // postback. The item Value is the command name the client-side handler receives.
            RSCM_TimeSlotMenu.Items.Clear();
            if (tryAddPoz && typyPozadavky.Exists(x => x.typ == "dovol"))
            {
                RSCM_TimeSlotMenu.Items.Add(new RadMenuItem() { CssClass = "ksRscmItem", ImageUrl=$"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-rv.svg", Text = ReadGlobalResource.ZmenaTextu("[%Žádost o Dovolenou%]"), Value = $"CommandAddPozDovolena" });
            }
            if (tryAddPoz && typyPozadavky.Exists(x => x.typ == "absence"))
            {
                // Adds one item per offered absence code with a non-empty code. The icon is taken
                // from the first list that contains the code, in this order: vacation gives rv,
                // home office gives house-chimney-user, absence gives time-delete, anything else
                // gives tools. For example, an offered code "12" becomes the value
                // CommandAddPozAbsence_12.
                RSCM_TimeSlotMenu.Items.AddRange(Pozadavekabsence.NabidkaKodu(PozadavekZpracovaniAbstract.VydavatelProNovyPoz()).ToList(new { kod = "", nazev = "" }).FindAll(x => !string.IsNullOrEmpty(x.kod)).Select(x => new RadMenuItem() { CssClass = "ksRscmItem", ImageUrl = $"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-" + (dchKodyDov.Exists(d => d.kod == x.kod.TryParse<short>()) ? "rv" : dchKodyHomeof.Exists(d => d.kod == x.kod.TryParse<short>()) ? "house-chimney-user" : dchKodyAbs.Exists(d => d.kod == x.kod.TryParse<short>()) ? "time-delete" : "tools")+".svg", Text = ReadGlobalResource.ZmenaTextu("[%Žádost o%] ") + x.nazev, Value = $"CommandAddPozAbsence_{x.kod}" }));
            }
            // The separator and the plan items appear only when at least one allowed planning code
            // exists.
            if (dch_kody.Count() > 0)
            {
                RSCM_TimeSlotMenu.Items.Add(new RadMenuItem { IsSeparator = true });
                // Plan items use the same icon rules as the absence items, but compare the numeric
                // code directly and use the prefix CommandAddDchKod_.
                RSCM_TimeSlotMenu.Items.AddRange(dch_kody.Select(x => new RadMenuItem() { CssClass = "ksRscmItem", ImageUrl = $"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-" + (dchKodyDov.Exists(d => d.kod == x.kod) ? "rv" : dchKodyHomeof.Exists(d => d.kod == x.kod) ? "house-chimney-user" : dchKodyAbs.Exists(d => d.kod == x.kod) ? "time-delete" : "tools") + ".svg", Text = ReadGlobalResource.ZmenaTextu("[%Plán%] ") + x.nazev, Value = $"CommandAddDchKod_{x.kod.ToString()}" }));
            }
            // New event and go to today are always added after a separator, even when there are no
            // request or plan items.
            RSCM_TimeSlotMenu.Items.AddRange(new List<RadMenuItem> { new RadMenuItem { IsSeparator = true },
                                                                     new RadMenuItem { CssClass = "ksRscmItem", ImageUrl=$"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-add.svg", Text = ReadGlobalResource.ZmenaTextu("[%Nová událost%]"), Value = "CommandAddAppointment" },
                                                                     new RadMenuItem { CssClass = "ksRscmItem", ImageUrl=$"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-calendar-day.svg", Text = ReadGlobalResource.ZmenaTextu("[%Jdi na dnešek%]"), Value = "CommandGoToToday" },
                                                                   });
            // The appointment menu repeats the request items, then adds open request only with
            // rights and delete event always.
            RSCM_AppointmentMenu.Items.Clear();
            if (tryAddPoz && typyPozadavky.Exists(x => x.typ == "dovol"))
            {
                RSCM_AppointmentMenu.Items.Add(new RadMenuItem() { CssClass = "ksRscmItem", ImageUrl = $"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-rv.svg", Text = ReadGlobalResource.ZmenaTextu("[%Žádost o Dovolenou%]"), Value = $"CommandAddPozDovolena" });
            }
            if (tryAddPoz && typyPozadavky.Exists(x => x.typ == "absence"))
            {
                RSCM_AppointmentMenu.Items.AddRange(Pozadavekabsence.NabidkaKodu(PozadavekZpracovaniAbstract.VydavatelProNovyPoz()).ToList(new { kod = "", nazev = "" }).FindAll(x => !string.IsNullOrEmpty(x.kod)).Select(x => new RadMenuItem() { CssClass = "ksRscmItem", ImageUrl = $"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-" + (dchKodyDov.Exists(d => d.kod == x.kod.TryParse<short>()) ? "rv" : dchKodyHomeof.Exists(d => d.kod == x.kod.TryParse<short>()) ? "house-chimney-user" : dchKodyAbs.Exists(d => d.kod == x.kod.TryParse<short>()) ? "time-delete" : "tools") + ".svg", Text = ReadGlobalResource.ZmenaTextu("[%Žádost o%] ") + x.nazev, Value = $"CommandAddPozAbsence_{x.kod}" }));
            }
            RSCM_AppointmentMenu.Items.AddRange(new List<RadMenuItem> { new RadMenuItem { IsSeparator = true } });
            if (tryAddPoz)
            {
                RSCM_AppointmentMenu.Items.AddRange(new List<RadMenuItem> { new RadMenuItem { CssClass = "ksRscmItem", ImageUrl=$"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-search-alt.svg", Text = ReadGlobalResource.ZmenaTextu("[%Otevřít požadavek%] "), Value = "CommandOpenPoz" }});
            }
            RSCM_AppointmentMenu.Items.AddRange(new List<RadMenuItem> {
                                                                       new RadMenuItem { CssClass = "ksRscmItem", ImageUrl=$"~\\Skins\\ikony\\uicons-regular-rounded\\svg\\fi-rr-trash.svg", Text = ReadGlobalResource.ZmenaTextu("[%Smazat událost%] "), Value = "CommandDeleteAppointment" }});
        }
        protected override void OnLoad(EventArgs e)
        {
            // The UI culture is copied into the formatting culture so dates and day names use the
            // user's language, for example in GetShortestDayName during the grid export.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture;
            // The export panel is visible only for the three customer identifiers checked here.
            P_export.Visible = (Zakaznik.IsCurrent("ALVEBEX_LIGHTING_SYSTEMS") || Zakaznik.IsCurrent("MELRETIA")) || Zakaznik.IsCurrent("ALRIDOR");
            // Arial fonts are registered for the scheduler's PDF export, with paths resolved
            // relative to this control.
            RCEM_manager.PdfSettings.Fonts.Add("Arial", "~/Fonts/arial.ttf".GetClientRelativePath(this));
            RCEM_manager.PdfSettings.Fonts.Add("Arial Black", "~/Fonts/ariblk.ttf".GetClientRelativePath(this));
            
            // A non-zero saved index switches both the tab strip and the multipage to the grid
            // view.
            if (SelectedPanIndex != 0)
            {
                RadTabStrip1.SelectedIndex = SelectedPanIndex;
                RadMultiPage1.SelectedIndex = SelectedPanIndex;
                RPV_Sheduler.Selected = false;
                RPV_Grid.Selected = true;
            }
            
            // Reading the property fills the holiday hidden field on the first load, so later
            // postbacks reuse the cached JSON.
            List<DateTime> svatky = _svatky;

            string KalendarASSync = Parametry.ParametrCti("KalendarASSync");
            // The sync checkboxes are shown only when the parameter KalendarASSync is exactly "a".
            // The ICS box then starts checked only if the current user is already an ICS
            // recipient.
            if (KalendarASSync == "a")
            {
                checkExportMailks.Visible = true;
                checkExportICS.Visible = true;
                checkExportICS.Checked = false;
                if(ZamKalendar.isAdresatICS(Globals.OsCisloAktUser))
                {
                    checkExportICS.Checked = true;
                }
            }
            else
            {
                checkExportMailks.Visible = false;
                checkExportICS.Visible = false;
            }

            int? checkedState = null;
            // checkedState is passed by ref and reused for all three loads. A null or 0 result
            // falls back to the default list, so a user with no saved setting sees every calendar
            // type, every listed request type and the states n and r.
            HF_kalendareCheckedState.Value = ObjSetting.LoadBlobValue(Globals.OsCisloAktUser, "HF_kalendareCheckedState", "checked", ref checkedState);
            if (checkedState.GetValueOrDefault() == 0)
            {
                HF_kalendareCheckedState.Value = "k_dovol,k_cesta,k_volno,k_skol,k_abs,k_p_plan,k_meet,k_other";
            }
            HF_pozadavkyCheckedState.Value = ObjSetting.LoadBlobValue(Globals.OsCisloAktUser, "HF_pozadavkyCheckedState", "checked", ref checkedState);
            if (checkedState.GetValueOrDefault() == 0)
            {
                HF_pozadavkyCheckedState.Value = "dovol,sluzc,nahrv,skol,absence,plandovol";
            }
            HF_stavyPoz.Value = ObjSetting.LoadBlobValue(Globals.OsCisloAktUser, "HF_stavyPoz", "checked", ref checkedState);
            if (checkedState.GetValueOrDefault() == 0)
            {
                HF_stavyPoz.Value = "n,r";
            }
        }
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
        protected void RadScheduler1_ResourcesPopulating(object sender, ResourcesPopulatingEventArgs e)
        {
            // The forms authentication cookie for the current user and the default credentials are
            // attached to the scheduler's resource request, so that request runs as the same user
            // as the page.
            HttpCookie cookie = System.Web.Security.FormsAuthentication.GetAuthCookie(Globals.User, false);
            string cookieValue = $"{cookie.Name}={cookie.Value}";
            e.Headers.Add(HttpRequestHeader.Cookie, cookieValue);

            Uri currentUri = HttpContext.Current.Request.Url;
            ICredentials cred = CredentialCache.DefaultCredentials;
            e.Credentials = cred.GetCredential(currentUri, "Basic");
        }
        protected void RadScheduler1_DataBound(object sender, EventArgs e)
        {
            RadScheduler radScheduler = (RadScheduler)sender;
            // The styles are cleared before the loop so repeated data binding does not stack
            // duplicate mappings.
            radScheduler.ResourceStyles.Clear();
            foreach(ZamKalendar.KalentarItem obj in ZamKalendar.TypyKalendaru())
            {
                // Calendar types and request types are mapped under the same resource type
                // "Kalendare", so an appointment's colour comes from its key whichever list that
                // key came from.
                ResourceStyleMapping resourceStyle = new ResourceStyleMapping("Kalendare", obj.Value, "");
                resourceStyle.BackColor = obj.BColor;
                radScheduler.ResourceStyles.Add(resourceStyle);
            }
            foreach (ZamKalendar.KalentarItem obj in ZamKalendar.TypyPozadavku())
            {
                ResourceStyleMapping resourceStyle = new ResourceStyleMapping("Kalendare", obj.Value, "");
                resourceStyle.BackColor = obj.BColor;
                radScheduler.ResourceStyles.Add(resourceStyle);
            }
        }

        private List<string> getKalendare()
        {
            List<string> ret = new List<string>();
            // The filter state is read from the first literal in each repeater item's P_kal panel,
            // that is, from the checkbox HTML rendered by data binding.
            foreach (RepeaterItem item in R_kal.Items)
            {
                Panel panKal = (Panel)item.FindControl("P_kal");
                string literal = ((DataBoundLiteralControl)panKal.Controls[0]).Text;
                _addCrit(literal, ref ret);
            }
            return ret;
        }
        private List<string> getPozadavky()
        {
            List<string> ret = new List<string>();
            foreach (RepeaterItem item in R_poz.Items)
            {
                Panel panPoz = (Panel)item.FindControl("P_poz");
                string literal = ((DataBoundLiteralControl)panPoz.Controls[0]).Text;
                _addCrit(literal, ref ret);
            }
            return ret;
        }
        private List<string> getStavy()
        {
            List<string> ret = new List<string>();
            string literal;
            // The four request-state checkboxes (n, r, s, o) are read from the second item (index
            // 1) of the RPB_typy_kal panel bar.
            HtmlGenericControl pn = (HtmlGenericControl)(RPB_typy_kal.Items[1]).FindControl("P_stav_n");
            literal = pn.InnerText;
            _addCrit(literal, ref ret);
            HtmlGenericControl pr = (HtmlGenericControl)(RPB_typy_kal.Items[1]).FindControl("P_stav_r");
            literal = pr.InnerText;
            _addCrit(literal, ref ret);
            HtmlGenericControl ps = (HtmlGenericControl)(RPB_typy_kal.Items[1]).FindControl("P_stav_s");
            literal = ps.InnerText;
            _addCrit(literal, ref ret);
            HtmlGenericControl po = (HtmlGenericControl)(RPB_typy_kal.Items[1]).FindControl("P_stav_o");
            literal = po.InnerText;
            _addCrit(literal, ref ret);
            return ret;
        }
        private void _addCrit(string literal, ref List<string> ret)
        {
            // A value is added only if the markup has checked="checked". The value is the text
            // between value=' and the next single quote, so value='k_dovol' adds k_dovol.
            if (literal.Contains("checked=\"checked\""))
            {
                int iVal = literal.IndexOf("value='") + 7;
                int iEndVal = literal.IndexOf("'", iVal);
                string value = literal.Substring(iVal, iEndVal - iVal);
                ret.Add(value);
            }
        }
        private DateTime _getPondeli(DateTime date)
        {
            // Steps back one day at a time until Monday. A Monday is returned as it is, and a
            // Thursday is moved back three days.
            while (date.DayOfWeek != DayOfWeek.Monday)
            {
                date = date.AddDays(-1);
            }
            return date;
        }
        protected void TRB_export_OnCommand(object sender, CommandEventArgs e)
        {
            int year = System.DateTime.Now.Year,
                month = System.DateTime.Now.Month,
                day = System.DateTime.Now.Day;
            // HF_sel_date is parsed by fixed positions after one leading character: the year from
            // characters 1–4, the month from 6–7 and the day from 9–10.
            string strDate = HF_sel_date.Value;
            int.TryParse(strDate.Substring(1, 4), out year);
            int.TryParse(strDate.Substring(6, 2), out month); ;
            int.TryParse(strDate.Substring(9, 2), out day);

            DateTime selectedDate = new DateTime(year, month, day);
            DateTime from = selectedDate;
            DateTime to = default;
            // "t" exports the Monday-to-Sunday week that contains the selected date, and "r"
            // exports the whole calendar year. Any other value exports the month from PrvniDen to
            // PosledniDen.
            switch (TRCB_export_delka_obdobi.SelectedValue)
            {
                case "t": from = _getPondeli(from);
                    to = from.AddDays(6);
                    break;
                case "r": from = new DateTime(from.Year, 1, 1);
                    to = new DateTime(from.Year, 12, 31);
                    break;
                default:
                    from = selectedDate.PrvniDen();
                    to = from.PosledniDen();
                    break;
            }
            // Events are filtered by the checkbox states rendered on the page, not by the values
            // held in the hidden fields.
            List<ZamKalendar.KSAppointment> appointments = ZamKalendar.GetUdalosti(from, to, getKalendare(), getPozadavky(), getStavy(), Globals.OsCisloPomerSeznam.OsCisla, 2000);

            string ics = RadScheduler.ExportToICalendar(appointments);
            // Add FREE appointment
            ics = ics.Replace("END:VEVENT", "X-MICROSOFT-CDO-BUSYSTATUS:FREE" + "\r\n" + "END:VEVENT");

            HttpResponse response = this.Page.Response;
            response.Clear();
            response.Buffer = true;
            response.ContentType = "text/calendar";
            response.ContentEncoding = System.Text.Encoding.UTF8;
            response.Charset = "utf-8";
            response.AddHeader("Content-Disposition", "attachment;filename=\"KsKalendar.ics\"");

            // Response.End stops the page at this point, so nothing else is written after the .ics
            // content.
            response.Write(ics);
            response.End();
        }
        protected void TRG_kalendar_ExportCellFormatting(object sender, ExportCellFormattingEventArgs e)
        {
            if (e.FormattedColumn.UniqueName == "OsCislo")
            {
                // The mso-number-format value 0 makes Excel show the personal number as a plain
                // number.
                e.Cell.Style["mso-number-format"] = "0";
            }

            if (e.FormattedColumn is GridTemplateColumn)
            {
                DateTime cellDay = new DateTime();
                string fd = ((GridTemplateColumn)e.FormattedColumn).DataField;
                ZamKalendar.KalendarZamestnance obj = (ZamKalendar.KalendarZamestnance)((GridTableCell)e.Cell).Item.DataItem;
                List<ZamKalendar.UdalostData> dataForDay;

                if (string.IsNullOrEmpty(TRG_kalendar.MasterTableView.Caption))
                {
                    // The caption is set only once, on the first template cell, using the period
                    // of that row.
                    TRG_kalendar.MasterTableView.Caption = "<span><br/><b>" + AlriDor.WebControls.WebControlHelper.ZmenaTextu("Kalendář") + " " + obj.obdobi.ToString("MMMM yyyy") + "</b></span>";
                }
                e.Cell.Width = Unit.Pixel(240);

                try
                {
                    // A template column's DataField holds the day number after one leading
                    // character, so a field ending in 15 gives the 15th of the row's month. A day
                    // that does not exist in that month throws, and the cell is then left without
                    // formatting.
                    cellDay = new DateTime(obj.obdobi.Year, obj.obdobi.Month, Convert.ToInt32(fd.Substring(1, fd.Length - 1)));
                }
                catch (Exception) { return; }

                // Weekends and holidays are shaded grey. Each call here reads _svatky and
                // deserializes the holiday JSON again.
                if ((cellDay.DayOfWeek == DayOfWeek.Saturday ||
                     cellDay.DayOfWeek == DayOfWeek.Sunday ||
                     _svatky.Contains(cellDay)))
                {
                    e.Cell.Style["background-color"] = "#E0E0E0";
                }
                // An event is kept for this day if it starts on or before the day (or on the same
                // date) and ends after midnight at the start of the day.
                dataForDay = obj.RowData.FindAll(x => (x.DStart <= cellDay || x.DStart.Date == cellDay.Date) && cellDay < x.DEnd);
                if (dataForDay.Count > 0)
                {
                    e.Cell.Text = "<table width=\"100%\">";
                    foreach (ZamKalendar.UdalostData data in dataForDay)
                    {
                        DateTime udalostStart = new DateTime();
                        DateTime udalostEnd = new DateTime();
                        string event_zkrkod = "";
                        // The abbreviation is filled in only if the event really overlaps this
                        // day. Otherwise a row is still added in the event colour, but with an
                        // empty abbreviation.
                        bool pruniky = F_DateTime.PrunikCasovychIntervalu(data.DStart, data.DEnd, cellDay, cellDay.AddDays(1), out udalostStart, out udalostEnd);
                        if(pruniky)
                        {
                            bool all_day = udalostStart == cellDay && udalostEnd == cellDay.AddDays(1);
                            string kalData = data.Resources.AsEnumerable().Where(x => x.Type == "Kalendare").FirstOrDefault()?.Key.ToString();
                            event_zkrkod = ZamKalendar.GetKalendarZkratka(kalData);
                        }
                        // Each event adds one coloured row to the inner table. The descriptions
                        // are added to the tooltip one after another with no separator.
                        e.Cell.Text = $"{e.Cell.Text}<tr><td align=\"center\" width=\"100%\" style=\"background-color: {data.BColor}; font-size: xx-small;\">{event_zkrkod}</td></tr>";
                        e.Cell.ToolTip = $"{e.Cell.ToolTip}{data.Description}";
                    }
                    e.Cell.Text = $"{e.Cell.Text}</table>";
                }
            }
        }
        protected void TRG_kalendar_HTMLExporting(object sender, GridHTMLExportingEventArgs e)
        {
            // This style keeps line breaks inside one Excel cell instead of splitting them into
            // new cells.
            e.Styles.Append("br { mso-data-placement: same-cell; }");
        }
        protected void TRG_kalendar_InfrastructureExporting(object sender, GridInfrastructureExportingEventArgs e)
        {
        }
        protected void ExportToState_Click(object sender, EventArgs args)
        {
            RadPersistenceManager manager =
                RadPersistenceManager.GetCurrent(this.Page);
            // Saves the state of the controls registered with the page's RadPersistenceManager.
            manager.SaveState();
        }
        protected void TRG_kalendar_GridExporting(object sender, GridExportingArgs e)
        {
            // The month comes from the focused date of RC_obdobi, and its days are processed from
            // the last day back to the first.
            DateTime from = ((RadCalendar)RC_obdobi).FocusedDate.PrvniDen();
            for (DateTime day = from.PosledniDen(); day >= from; day = day.AddDays(-1))
            {
                // Each day-number header is made bold and gets the short day name under it, shown
                // in red for Saturday and Sunday. The match depends on the exact line break and
                // indentation of the rendered header markup.
                e.ExportOutput = e.ExportOutput.Replace($" {day.Day}\r\n                                    <br />", $" <b>{day.Day}\r\n                                    <br /><span style=\"white-space: nowrap; { ((day.DayOfWeek==DayOfWeek.Sunday || day.DayOfWeek == DayOfWeek.Saturday) ? "color: #FF0000; " : "" )}\">{Thread.CurrentThread.CurrentCulture.DateTimeFormat.GetShortestDayName(day.DayOfWeek)}</span></b>"); // obsah selfu pro den v měsíci pro exoprt do excelu
            }
            // Rows hidden with display:none are turned into plain rows, so they appear in the
            // exported file.
            Regex regex = new Regex(@"<\s*tr\s+style\s*=\s*""\s*display:\s*none\s*;*\s*""\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            e.ExportOutput = regex.Replace(e.ExportOutput, "<tr>");
        }
        protected void TRG_kalendar_ItemDataBound(object sender, GridItemEventArgs e)
        {
        }

        protected void checkExportMailks_CheckedChanged(object sender, EventArgs e)
        {
            // The ICS export state is switched on the server. A non-empty message is shown to the
            // user as a NoticeException, and the checkbox is left as it was.
            string msg = ZamKalendar.ZmenaStavuExportuICS(Globals.OsCisloAktUser);
            if (msg.Count()>0)
            {
                throw new NoticeException(msg);
            }
            bool ischecked = checkExportICS.Checked;
            // On success the ICS checkbox is inverted so it shows the new recipient state.
            checkExportICS.Checked = !ischecked;
        }
    }
}
