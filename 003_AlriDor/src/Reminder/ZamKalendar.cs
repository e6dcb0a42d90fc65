/*
 * Builds the employee calendar for a RadScheduler. GetUdalosti collects events from four sources:
 * own events in kalendar_plan, absence requests in workfl_absence, shift working time from the
 * shift calendar, and vacation or absence rows from attendance summaries. AddUdalost turns each
 * one into a KSAppointment and records its calendar type and employee numbers as "Kalendare" and
 * "Zamestnanci" resources. OsCisla and kalendar_plan._param read those resources back later.
 * NastavPravaEditacePodlePrihlaseneho should run after loading, so that only own events stay
 * editable. SynchronizaceUdalosti reuses GetUdalosti to store a two-month iCalendar export for
 * each employee who switched the export on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using Itenso.TimePeriod;
using Telerik.Web.UI;

namespace AlriDor.Reminder
{
    /// <summary>
    /// Kalendář zaměstnanců: vlastní události (tabulka kalendar_plan), žádosti o nepřítomnost (workfl_absence,
    /// typ "p_" + docházkový kód), pracovní doba podle kalendáře směn (k_p_doba) a dovolené a absence z docházky.
    /// </summary>
    public static class ZamKalendar
    {
        /// <summary>
        /// Key separates built-in types from own, stored events: code here treats Key &gt; 99 as
        /// own. Value is the type code that is stored in resources and in the tables.
        /// </summary>
        public class KalentarItem
        {
            public int Key { get; set; }
            public string Value { get; set; }
            public string Text { get; set; }
            public Color BColor { get; set; }
        }

        /// <summary>
        /// Carries the same three filter lists that GetUdalosti accepts, plus how many appointments
        /// to show per day.
        /// </summary>
        public class KsSchedulerInfo : SchedulerInfo
        {
            public List<string> Kalendare { get; set; }
            public List<string> Pozadavky { get; set; }
            public List<string> Stavy { get; set; }
            public int VisibleAppointmentsPerDay { get; set; }
        }

        /// <summary>
        /// Typ always equals the key of the "Kalendare" resource that AddUdalost adds.
        /// </summary>
        public class KSAppointment : Appointment
        {
            public string Typ { get; set; }
            public short? Kod { get; set; }
            public short? CisloPom { get; set; }
            /// <summary>Délka úvazku směny v minutách (je-li jiná než délka směny).</summary>
            public double? Uvazek { get; set; }

            public List<decimal> OsCisla
            {
                // Every "Zamestnanci" resource key goes through Convert.ToDecimal, so the keys
                // must be numeric. The list is empty when no such resource exists.
                get { return Resources.Where(aa => aa.Type == "Zamestnanci").Select(aa => Convert.ToDecimal(aa.Key)).ToList(); }
            }

            /// <summary>
            /// Returns null when there is no employee resource. ToDchZaznamFull turns that null
            /// into 0.
            /// </summary>
            public decimal? OsCislo { get { return OsCisla.Cast<decimal?>().FirstOrDefault(); } }

            /// <summary>
            /// The result is negative if End comes before Start.
            /// </summary>
            public TimeSpan Duration { get { return End - Start; } }

            /// <summary>Části události, které nepokrývá žádná z ostatních.</summary>
            public ITimePeriodCollection Subtract(IEnumerable<KSAppointment> ostatni)
            {
                // Example: an event from 8:00 to 16:00, minus another from 10:00 to 12:00, leaves
                // 8:00–10:00 and 12:00–16:00.
                var zdroj = new TimePeriodCollection { new TimeRange(Start, End) };
                var odecist = new TimePeriodCollection();
                foreach (var a in ostatni) odecist.Add(new TimeRange(a.Start, a.End));
                return new TimePeriodSubtractor<TimeRange>().SubtractPeriods(zdroj, odecist);
            }

            public KSAppointment Clone()
            {
                // Only the listed properties are copied. The clone gets its own Resources list,
                // but that list holds the same Resource instances as the original.
                var nova = new KSAppointment { ID = ID, Start = Start, End = End, Subject = Subject, Description = Description, Typ = Typ, Kod = Kod, CisloPom = CisloPom, Uvazek = Uvazek, AllowEdit = AllowEdit, AllowDelete = AllowDelete, BackColor = BackColor };
                nova.Resources.AddRange(Resources);
                return nova;
            }

            /// <summary>Událost s docházkovým kódem jako záznamy plánu docházky, po dnech ("c" celý den, "p" půl dne).</summary>
            public PlanovaniSmen.dch_zaznam_full ToDchZaznamFull()
            {
                // Produces one record per calendar day that the event touches, and stops once a
                // day starts at or after End. An event from 08:00 to the next midnight gives one
                // day. An event from 14:00 to 10:00 the next day gives two days, of 10 hours each.
                var ret = new PlanovaniSmen.dch_zaznam_full { os_cislo = OsCislo ?? 0, cislo_pom = CisloPom ?? 0, d_datumy = new List<int[]>(), zaznam = new List<PlanovaniSmen.dch_zaznam>() };
                for (DateTime den = Start.Date; den < End; den = den.AddDays(1))
                {
                    // Clips the event to the current day, so the first and last days count only
                    // their covered hours.
                    DateTime od = Start > den ? Start : den, @do = End < den.AddDays(1) ? End : den.AddDays(1);
                    ret.d_datumy.Add(new[] { den.Year, den.Month, den.Day });
                    // A day with 6 hours or more becomes "c", and a shorter day becomes "p". For
                    // example, 08:00–12:00 is 4 hours, so it becomes "p". A missing Kod is written
                    // as 0.
                    ret.zaznam.Add(new PlanovaniSmen.dch_zaznam { kod = Kod ?? 0, zp = (@do - od).TotalHours >= 6 ? "c" : "p", hod_od = od, hod_do = @do });
                }
                return ret;
            }
        }

        /// <summary>
        /// Holds plain event data for one employee's rows. BColor here is a color string, not a
        /// Color.
        /// </summary>
        public class UdalostData
        {
            public DateTime DStart { get; set; }
            public DateTime DEnd { get; set; }
            public string Description { get; set; }
            public string BColor { get; set; }
            public List<Resource> Resources { get; set; } = new List<Resource>();
        }

        public class KalendarZamestnance
        {
            public decimal OsCislo { get; set; }
            public string Jmeno { get; set; }
            public DateTime obdobi { get; set; }
            public List<UdalostData> RowData { get; set; } = new List<UdalostData>();
        }

        /// <summary>Vlastní událost kalendáře (řádek tabulky kalendar_plan) z události plánovače.</summary>
        public class kalendar_plan
        {
            /// <summary>
            /// The appointment is read only when the parameters are built, so later changes to it
            /// still reach the database.
            /// </summary>
            private readonly Appointment _app;

            public kalendar_plan(Appointment app) { _app = app; }

            /// <summary>
            /// Uses only the first resource of each type, so an event with several employees is
            /// saved for the first of them only. With no employee resource, the logged-in user's
            /// number is used. With no calendar resource, the type is "k_udalost". A null subject
            /// or description is stored as an empty string.
            /// </summary>
            private ParametryPrikazu _param()
            {
                var p = new ParametryPrikazu();
                var zam = _app.Resources.FirstOrDefault(aa => aa.Type == "Zamestnanci");
                var kal = _app.Resources.FirstOrDefault(aa => aa.Type == "Kalendare");
                p.Add(new VelmeZo("os_cislo", DbType.Decimal, zam == null ? Globals.OsCisloAktUser : Convert.ToDecimal(zam.Key)));
                p.Add(new VelmeZo("typ", DbType.String, kal == null ? "k_udalost" : Convert.ToString(kal.Key)));
                p.Add(new VelmeZo("predmet", DbType.String, _app.Subject ?? ""));
                p.Add(new VelmeZo("popis", DbType.String, _app.Description ?? ""));
                p.Add(new VelmeZo("cas_od", DbType.DateTime, _app.Start));
                p.Add(new VelmeZo("cas_do", DbType.DateTime, _app.End));
                return p;
            }

            public void Insert(bool arch)
            {
                var p = _param();
                // The new id is one more than the current maximum, read just before the insert.
                p.Add(new VelmeZo("id", DbType.Int32, SqlPrikaz.ExecuteScalarInt32("select max(id) from kalendar_plan", null, 0) + 1));
                SqlPrikaz.ExecuteNonQuery("insert into kalendar_plan (id, os_cislo, typ, predmet, popis, cas_od, cas_do) values (@id, @os_cislo, @typ, @predmet, @popis, @cas_od, @cas_do)", ref p);
            }

            public void Update(bool arch)
            {
                var p = _param();
                // Update and Delete convert the ID with Convert.ToInt32, so they need the numeric
                // kalendar_plan id that GetUdalosti assigns. Derived events have string IDs, but
                // they never get edit or delete rights.
                p.Add(new VelmeZo("id", DbType.Int32, Convert.ToInt32(_app.ID)));
                SqlPrikaz.ExecuteNonQuery("update kalendar_plan set os_cislo = @os_cislo, typ = @typ, predmet = @predmet, popis = @popis, cas_od = @cas_od, cas_do = @cas_do where id = @id", ref p);
            }

            public void Delete(bool arch)
            {
                var p = new ParametryPrikazu();
                p.Add(new VelmeZo("id", DbType.Int32, Convert.ToInt32(_app.ID)));
                SqlPrikaz.ExecuteNonQuery("delete from kalendar_plan where id = @id", ref p);
            }
        }

        /// <summary>
        /// Keys 1–3 mark types that are derived from attendance data. Key 100 marks own events
        /// stored in kalendar_plan.
        /// </summary>
        private static readonly KalentarItem[] _typy =
        {
            new KalentarItem { Key = 1, Value = "k_p_doba", Text = "[%Pracovní doba%]", BColor = Color.LightGray },
            new KalentarItem { Key = 2, Value = "k_dovol", Text = "[%Dovolená%]", BColor = Color.LightGreen },
            new KalentarItem { Key = 3, Value = "k_abs", Text = "[%Absence%]", BColor = Color.LightSalmon },
            new KalentarItem { Key = 100, Value = "k_udalost", Text = "[%Událost%]", BColor = Color.LightBlue },
        };

        /// <summary>Typy kalendáře; bez vse jen ty, které e_param KalendarSkryteTypy neskrývá.</summary>
        public static List<KalentarItem> TypyKalendaru(bool vse = true)
        {
            // The parameter is a comma-separated list, and each entry is trimmed. If the parameter
            // is missing, nothing is hidden. For example, "k_abs, k_dovol" hides absence and
            // vacation when vse is false. The method returns new items with localized text, so
            // callers cannot change _typy.
            var skryte = (Parametry.ParametrCti("KalendarSkryteTypy") ?? "").Split(',').Select(aa => aa.Trim()).ToList();
            return _typy.Where(aa => vse || !skryte.Contains(aa.Value))
                .Select(aa => new KalentarItem { Key = aa.Key, Value = aa.Value, Text = ReadGlobalResource.ZmenaTextu(aa.Text), BColor = aa.BColor }).ToList();
        }

        /// <summary>Typy žádostí: docházkové kódy označené pro kalendář (dch_kody.kalendar).</summary>
        public static List<KalentarItem> TypyPozadavku(bool vse = true)
        {
            // Takes only codes with Kalendar > 0. When vse is false, codes whose PlatnostDo is
            // before today are dropped. The value "p_" + code is the same form GetUdalosti
            // compares request types against.
            return Globals.DchKody.Polozky.Where(aa => aa.Kalendar > 0 && (vse || aa.PlatnostDo == null || aa.PlatnostDo >= DateTime.Today))
                .Select(aa => new KalentarItem { Key = 0, Value = "p_" + aa.Vyr_kod, Text = aa.Nazev, BColor = _barva(aa.BarvaBack) }).ToList();
        }

        private static string _nazevKodu(int kod)
        {
            // Falls back to the code number as text when no code matches.
            return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Nazev ?? kod.ToString();
        }

        private static Color _barva(string barva)
        {
            // An empty or unreadable color string gives Khaki.
            try { return string.IsNullOrWhiteSpace(barva) ? Color.Khaki : ColorTranslator.FromHtml(barva.Trim()); }
            catch (Exception) { return Color.Khaki; }
        }

        /// <summary>Zaměstnanci, které přihlášený uživatel vidí.</summary>
        public static List<KalentarItem> Zamestnanci()
        {
            var ret = new List<KalentarItem>();
            // Key is left at 0, and Value holds the employee number as text.
            foreach (decimal oc in Globals.OsCisloPomerSeznam.OsCisla.Distinct())
                ret.Add(new KalentarItem { Value = oc.ToString(), Text = Pracovnik.CeleJmeno(oc) });
            return ret;
        }

        public static void AddUdalost(ref List<KSAppointment> udalosti, object id, string typ, List<decimal> os_cisla, string predmet, string popis,
            DateTime start, DateTime end, TimeSpan uvazek, short? kod, short? cislo_pom = null)
        {
            // A zero uvazek leaves Uvazek null. Every caller in this class passes the default
            // value.
            var a = new KSAppointment { ID = id, Typ = typ, Subject = predmet, Description = popis, Start = start, End = end, Kod = kod, CisloPom = cislo_pom };
            if (uvazek != default(TimeSpan)) a.Uvazek = uvazek.TotalMinutes;
            a.Resources.Add(new Resource("Kalendare", typ, typ));
            foreach (decimal oc in os_cisla) a.Resources.Add(new Resource("Zamestnanci", oc, oc.ToString()));
            udalosti.Add(a);
        }

        /// <summary>
        /// Události zaměstnanců os_cisla v období od–do: typy kalendare, žádosti pozadavky ve stavech stavy
        /// (sys_stav, prázdné = všechny); nejvýše max událostí.
        /// </summary>
        public static List<KSAppointment> GetUdalosti(DateTime od, DateTime @do, List<string> kalendare, List<string> pozadavky, List<string> stavy, List<decimal> os_cisla, int max)
        {
            var ret = new List<KSAppointment>();
            // Null lists are replaced with empty ones. With no employees, the method returns an
            // empty list without querying.
            kalendare = kalendare ?? new List<string>();
            os_cisla = os_cisla ?? new List<decimal>();
            if (os_cisla.Count == 0) return ret;

            var p = new ParametryPrikazu();
            p.Add(new VelmeZo("od", DbType.DateTime, od));
            p.Add(new VelmeZo("do", DbType.DateTime, @do));
            // Employee numbers are put into the IN list as literals. The check above guarantees
            // the list is never empty.
            string osc = string.Join(",", os_cisla.Distinct().Select(aa => SqlPrikaz.ValueToString(aa)));
            // kalendar_plan is queried only when an own type (Key > 99) is requested. The type of
            // each row is then checked in memory.
            var vlastni = kalendare.Where(aa => _typy.Any(tt => tt.Key > 99 && tt.Value == aa)).ToList();
            if (vlastni.Count > 0)
            {
                // The overlap test is strict, so an event that ends exactly at od, or starts
                // exactly at do, is excluded.
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select id, os_cislo, typ, predmet, popis, cas_od, cas_do, kod, cislo_pom from kalendar_plan" +
                    " where os_cislo in (" + osc + ") and cas_od < @do and cas_do > @od", p))
                    while (dr.Read())
                    {
                        string typ = GetNullOrData.GetString(dr, 2, "").Trim();
                        if (!vlastni.Contains(typ)) continue;
                        AddUdalost(ref ret, GetNullOrData.GetInt32(dr, 0), typ, new List<decimal> { (decimal)GetNullOrData.GetDecimal(dr, 1) },
                            GetNullOrData.GetString(dr, 3), GetNullOrData.GetString(dr, 4), (DateTime)GetNullOrData.GetDateTime(dr, 5), (DateTime)GetNullOrData.GetDateTime(dr, 6),
                            default(TimeSpan), GetNullOrData.GetInt16(dr, 7), GetNullOrData.GetInt16(dr, 8));
                    }
            }

            // Requests are read only when at least one request type is asked for. Their dates are
            // compared inclusively.
            if (pozadavky != null && pozadavky.Count > 0)
            {
                using (IDataReader dr = SqlPrikaz.ExecuteReader("select id_poz, os_cislo, cislo_pom, dch_kod, dat_od, dat_do, cas_od, cas_do, sys_stav, popis from workfl_absence" +
                    " where os_cislo in (" + osc + ") and dat_od <= @do and dat_do >= @od", p))
                    while (dr.Read())
                    {
                        string typ = "p_" + GetNullOrData.GetInt32(dr, 3, 0);
                        string stav = GetNullOrData.GetString(dr, 8, "").Trim();
                        // A request is kept when its "p_" + code is in pozadavky and, if any
                        // states were given, its sys_stav is among them. Null or empty stavy means
                        // every state.
                        if (!pozadavky.Contains(typ) || (stavy != null && stavy.Count > 0 && !stavy.Contains(stav))) continue;
                        // Times are used when present. Otherwise the event covers whole days:
                        // dat_od 3 May to dat_do 5 May gives 3 May 00:00 to 6 May 00:00. When
                        // dat_do is null, the event is one day long.
                        DateTime start = GetNullOrData.GetDateTime(dr, 6) ?? (DateTime)GetNullOrData.GetDateTime(dr, 4);
                        DateTime end = GetNullOrData.GetDateTime(dr, 7) ?? (GetNullOrData.GetDateTime(dr, 5) ?? start.Date).AddDays(1);
                        AddUdalost(ref ret, GetNullOrData.GetInt32(dr, 0), typ, new List<decimal> { (decimal)GetNullOrData.GetDecimal(dr, 1) },
                            _nazevKodu(GetNullOrData.GetInt32(dr, 3, 0)), GetNullOrData.GetString(dr, 9), start, end, default(TimeSpan), (short?)GetNullOrData.GetInt32(dr, 3), GetNullOrData.GetInt16(dr, 2));
                    }
            }

            // These three types are not stored anywhere. They are computed per employee and per
            // month.
            bool smeny = kalendare.Contains("k_p_doba"), dovol = kalendare.Contains("k_dovol"), abs = kalendare.Contains("k_abs");
            if (smeny || dovol || abs)
            {
                ParametryDochazky pd = new ParametryDochazky();
                // The loop runs month by month from the first day of od's month. It stops early
                // once ret already holds max events, including those from earlier sources. The
                // count is checked only at the start of each month, so Take at the end trims any
                // overshoot.
                foreach (decimal oc in os_cisla.Distinct())
                    for (DateTime obd = od.PrvniDen(); obd < @do && ret.Count < max; obd = obd.AddMonths(1))
                    {
                        // Months with no valid employment relation for the employee are skipped.
                        short cp = Prac_pom.Platny_Pomer(oc, obd);
                        if (cp <= 0) continue;
                        // zac is the later of the month start and od's date. kon is the earlier of
                        // @do's date and obd.PosledniDen().
                        DateTime zac = od > obd ? od.Date : obd, kon = @do < obd.PosledniDen() ? @do.Date : obd.PosledniDen();
                        if (smeny)
                            foreach (StrDelkySmen sm in new PracdnySvatky(oc, cp, zac, kon, true).Get().Ddny ?? new List<StrDelkySmen>())
                                if (sm.Zacatek != null && (sm.Delka ?? 0) > 0)
                                {
                                    // Zacatek counts minutes from midnight, and Delka counts
                                    // hours. For example, 360 and 8 give 06:00–14:00. The ID joins
                                    // the type, the employee and the start ticks, so each shift
                                    // start gets a distinct ID.
                                    DateTime s = sm.Datum.Date.AddMinutes(sm.Zacatek.Value);
                                    AddUdalost(ref ret, "k_p_doba_" + oc + "_" + s.Ticks, "k_p_doba", new List<decimal> { oc }, sm.Smena, sm.Smena, s, s.AddHours((double)sm.Delka.Value), default(TimeSpan), null, cp);
                                }
                        if (dovol || abs)
                        {
                            TDataSet ds = new TDataSet();
                            // GetSumaci fills the "radkove" table for the clipped range. Each
                            // row's code is checked as vacation first and then as absence. Rows of
                            // neither kind, or of an unrequested type, are skipped.
                            AlriDor.Dochazka.Dochazka.GetSumaci(zac, kon, oc, cp, false, ref ds);
                            foreach (DataRow r in ds.Tables["radkove"].Rows)
                            {
                                int kod = Convert.ToInt32(r["kod"]);
                                string typ = pd.IsKodDovol(kod) ? "k_dovol" : pd.IsKodAbs(kod) ? "k_abs" : null;
                                if (typ == null || !kalendare.Contains(typ)) continue;
                                AddUdalost(ref ret, typ + "_" + oc + "_" + ((DateTime)r["cas_od"]).Ticks, typ, new List<decimal> { oc }, _nazevKodu(kod), null,
                                    (DateTime)r["cas_od"], (DateTime)r["cas_do"], default(TimeSpan), (short)kod, cp);
                            }
                        }
                    }
            }
            // Events are sorted across all sources by start, and then cut to max.
            return ret.OrderBy(aa => aa.Start).Take(max).ToList();
        }

        /// <summary>Upravovat a mazat lze jen vlastní události přihlášeného uživatele.</summary>
        public static void NastavPravaEditacePodlePrihlaseneho(ref List<KSAppointment> udalosti)
        {
            foreach (var a in udalosti)
            {
                // An event is editable only when its type is an own type and it belongs to the
                // logged-in user, or the user is a superuser. Derived events and requests are
                // never editable.
                bool vlastni = _typy.Any(tt => tt.Key > 99 && tt.Value == a.Typ) && (Globals.SuperUser || a.OsCisla.Contains(Globals.OsCisloAktUser));
                a.AllowEdit = vlastni;
                a.AllowDelete = vlastni;
            }
        }

        /// <summary>Vlastní události s docházkovým kódem v období min–max, ke kterým není žádost se stejným kódem.</summary>
        public static List<KSAppointment> GetNezazadanePlany(DateTime max, DateTime min)
        {
            // The arguments come in the order max, then min. Only events whose cas_od lies between
            // min and max inclusive are taken. An event is dropped when the same employee has any
            // request with the same code whose dates overlap it.
            var ret = new List<KSAppointment>();
            var p = new ParametryPrikazu();
            p.Add(new VelmeZo("od", DbType.DateTime, min));
            p.Add(new VelmeZo("do", DbType.DateTime, max));
            using (IDataReader dr = SqlPrikaz.ExecuteReader("select k.id, k.os_cislo, k.typ, k.predmet, k.cas_od, k.cas_do, k.kod, k.cislo_pom from kalendar_plan k" +
                " where k.kod is not null and k.cas_od >= @od and k.cas_od <= @do and not exists (select 1 from workfl_absence w" +
                " where w.os_cislo = k.os_cislo and w.dch_kod = k.kod and w.dat_od <= k.cas_do and w.dat_do >= k.cas_od)", p))
                while (dr.Read())
                    AddUdalost(ref ret, GetNullOrData.GetInt32(dr, 0), GetNullOrData.GetString(dr, 2, "").Trim(), new List<decimal> { (decimal)GetNullOrData.GetDecimal(dr, 1) },
                        GetNullOrData.GetString(dr, 3), null, (DateTime)GetNullOrData.GetDateTime(dr, 4), (DateTime)GetNullOrData.GetDateTime(dr, 5), default(TimeSpan),
                        GetNullOrData.GetInt16(dr, 6), GetNullOrData.GetInt16(dr, 7));
            return ret;
        }

        public static string GetKalendarZkratka(string typ)
        {
            // A "p_" type gives the code's abbreviation, or the type itself when the code is
            // unknown. A built-in type gives the first three characters of its localized text. Any
            // other value is returned unchanged.
            if (string.IsNullOrEmpty(typ)) return "";
            if (typ.StartsWith("p_") && int.TryParse(typ.Substring(2), out int kod))
                return Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Vyr_kod == kod)?.Zkratka ?? typ;
            var t = _typy.FirstOrDefault(aa => aa.Value == typ);
            return t == null ? typ : ReadGlobalResource.ZmenaTextu(t.Text).Substring(0, Math.Min(3, ReadGlobalResource.ZmenaTextu(t.Text).Length));
        }

        /// <summary>
        /// This setting key is shared by the export flag ("zapnuto") and by the stored export
        /// ("ics").
        /// </summary>
        private const string _ics = "KalendarExportICS";

        /// <summary>Má zaměstnanec zapnutý export kalendáře (synchronizaci aplikačním serverem)?</summary>
        public static bool isAdresatICS(decimal os_cislo)
        {
            // Only the exact value "a" counts as switched on. A missing value or any other value
            // means off.
            return ObjSetting.LoadBlobValue(os_cislo, _ics, "zapnuto") == "a";
        }

        /// <summary>Přepne export kalendáře zaměstnance; vrací prázdný text, nebo důvod odmítnutí.</summary>
        public static string ZmenaStavuExportuICS(decimal os_cislo)
        {
            // The toggle is allowed only when the KalendarASSync parameter is "a". It switches "a"
            // to "n", or anything else to "a", and returns an empty string on success.
            if (Parametry.ParametrCti("KalendarASSync") != "a")
                return ReadGlobalResource.ZmenaTextu("[%Synchronizace kalendáře není povolena.%]");
            ObjSetting.SaveBlobValue(os_cislo, _ics, "zapnuto", isAdresatICS(os_cislo) ? "n" : "a");
            return "";
        }

        /// <summary>
        /// Aplikační server: zaměstnancům se zapnutým exportem uloží jejich události od začátku měsíce na dva měsíce
        /// jako iCalendar (ObjSetting KalendarExportICS/ics).
        /// </summary>
        public static void SynchronizaceUdalosti()
        {
            var p = new ParametryPrikazu();
            // The method goes through every distinct employee in pracovnici and skips those
            // without the export switched on.
            foreach (decimal oc in SqlPrikaz.ExecuteCommand("select distinct os_cislo from pracovnici", true, true, ref p).AsEnumerable().Select(aa => Convert.ToDecimal(aa[0])))
            {
                if (!isAdresatICS(oc)) continue;
                // The window starts on the first day of the current month and lasts two months. It
                // includes all built-in types and all request types, expired codes too, in every
                // state, and at most 2000 events, stored as iCalendar text under "ics".
                DateTime od = DateTime.Today.PrvniDen();
                var udalosti = GetUdalosti(od, od.AddMonths(2), _typy.Select(aa => aa.Value).ToList(), TypyPozadavku().Select(aa => aa.Value).ToList(), null, new List<decimal> { oc }, 2000);
                ObjSetting.SaveBlobValue(oc, _ics, "ics", RadScheduler.ExportToICalendar(udalosti));
            }
        }
    }
}
