/*
 * Handles one workflow request type, stored under the agenda "dovol", whose mail texts speak of
 * leave. Retrieve loads a request's header, current body row and current process row into a
 * one-row DataTable. It fills balance figures from the DovolenaZustatek overload chain, which
 * builds a list of balances per kind and has OdectiCerpani and OdectiCerpaniJednotlive subtract
 * the listed absences from it. Insert and Update write body rows through UlozAbsenci inside a
 * transaction and keep the optional hour remainder apart in workfl_hodnoty. zapsat,
 * ZmenaStavuRouter and Delete carry a request into attendance and absence records, and
 * GetValidaceMessage runs the checks in order and returns the first failure text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Obecne;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Email;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.Security;
using Itenso.TimePeriod;
// ReSharper disable RedundantNameQualifier

namespace AlriDor.Pozadavky
{
	/// <summary>
	/// Request handler for the "dovol" agenda, built on PozadavekZpracovaniAbstract and overriding
	/// its workflow hooks (actions, phases, mail body, text, delete, state change, validation). The
	/// DataObject attribute, together with the DataObjectMethod attributes on Insert and Update,
	/// exposes those static methods to System.ComponentModel data-source binding. Instance state is
	/// limited to _stav and _nenacitatZustatky; the balance, interval and write helpers are static
	/// and can be called without an instance.
	/// </summary>
	[Author("AB", "25.6.2009")]
    [System.ComponentModel.DataObject]
    public class Pozadavekdovol : PozadavekZpracovaniAbstract
    {
        /// <summary>
        /// One balance or one amount of a single leave kind, in days and hours at once. The
        /// calculation methods keep lists of these in parallel: entry i of the before list, after
        /// list, approved list and requested list all describe the same kind, and OdectiCerpani
        /// depends on that alignment by index.
        /// </summary>
        public class DnyHod
        {
            /// <summary>
            /// Days and hours are both kept; which one is filled depends on strDov.Dov21Hod ("a"
            /// fills Hod, otherwise Dny), and either can go negative after requested amounts are
            /// subtracted.
            /// </summary>
            public Decimal Dny { get; set; }
            public decimal Hod { get; set; }
            /// <summary>
            /// Kind of leave this amount belongs to. An instance made without setting it holds
            /// StaraDovolenaHodiny, because that is the enum's first and therefore zero value.
            /// </summary>
            public Pozadavekdovol.SpecVolna TypVolna { get; set; }
            public DnyHod() { }
        }

        /// <summary>
        /// Kinds used to split balances. When Funkce.Dovolena.ObrorenDays() is true and hours mode
        /// applies, DovolenaZustatek builds four entries in declaration order StaraDovolenaHodiny,
        /// StareObrorenHodiny, NovaDovolHodiny, NoveObrorenDays. Otherwise it builds a single
        /// entry, usually Dovolena, or NovaDovolHodiny for the hours case of a later year.
        /// </summary>
        public enum SpecVolna
        {
            StaraDovolenaHodiny,
            StareObrorenHodiny,
            NovaDovolHodiny,
            NoveObrorenDays,
            Dovolena
        }
        #region constructors

        public Pozadavekdovol()
        {
        }
        /// <summary>
        /// Passes the request id to the base class; Retrieve sets IdPoz again from its argument.
        /// </summary>
        public Pozadavekdovol(int id_poz) : base(id_poz) { }

        #endregion

        #region properties

        /// <summary>
        /// Requests of this type are always reported as able to expire.
        /// </summary>
        public override bool Expirovatelny
        {
            get { return true; }
        }

        /// <summary>
        /// Expiry is tied to the current date only when Zakaznik.IsCurrent matches one specific
        /// customer identifier; for every other installation this is false.
        /// </summary>
        public override bool ExpiraceKAktualnimuDatu => Zakaznik.IsCurrent("ELTAVEL_GROUP");

        /// <summary>
        /// Set by Retrieve for the request being read, and used there to turn a raw process state
        /// and phase into display text.
        /// </summary>
        private WorkflowStavy _stav;

        /// <summary>
        /// When true, Retrieve skips the balance calculation. The balance and requested columns
        /// then stay 0, and the period date stays default(DateTime), so dov_obdobi and pomer_text
        /// are derived from that default.
        /// </summary>
        private bool _nenacitatZustatky = false;
        public bool NenacitatZustatky
        {
            get { return _nenacitatZustatky; }
            set { _nenacitatZustatky = value; }
        }

        #endregion
        
		/// <summary>
		/// Sets IdPoz and _stav, then returns a DataTable with one row describing the request, or
		/// only the columns when the query finds nothing. Callers such as BuildPozadavekText and
		/// Validate read Rows[0], so they depend on the request existing. Besides stored values,
		/// the row carries computed balances and UI flags (visibility, enabled state, cancel link)
		/// derived from the remaining hours and the half-day choice.
		/// </summary>
		public DataTable Retrieve(int id_pozadavku)
        {
            IdPoz = id_pozadavku;
            _stav = new WorkflowStavy(id_pozadavku, false);
            //
            DataTable rd = new DataTable();
            // Stored request data and computed balances; the dov_* columns hold the balance before
            // requests, zazadano_* the requested totals, and zustatek_celkovy_* the balance after
            // requests are subtracted.
            rd.Columns.Add("id_poz", typeof(Int32));
            rd.Columns.Add("os_cislo", typeof(Decimal));
            rd.Columns.Add("cislo_pom", typeof(Int32));
            rd.Columns.Add("pomer_text", typeof(String));
            rd.Columns.Add("typ", typeof(String));
            rd.Columns.Add("agenda", typeof(String));
            rd.Columns.Add("verze", typeof(String));
            rd.Columns.Add("datum_od", typeof(DateTime));
            rd.Columns.Add("datum_do", typeof(DateTime));
            rd.Columns.Add("pul_dne", typeof(String));
            rd.Columns.Add("poznamka", typeof(String));
            rd.Columns.Add("datum", typeof(DateTime));
            rd.Columns.Add("vyridit_do", typeof(DateTime));
            rd.Columns.Add("faze", typeof(Int32));
            rd.Columns.Add("stav", typeof(String));
            rd.Columns.Add("vyriz_uzivatel", typeof(String));
            rd.Columns.Add("vyriz_datum", typeof(DateTime));
            rd.Columns.Add("dov_obdobi", typeof(DateTime));
            rd.Columns.Add("dov_zustatek_hodiny", typeof(Decimal));
            rd.Columns.Add("dov_zustatek_dny", typeof(Decimal));
            rd.Columns.Add("zazadano_hodin", typeof(Decimal));
            rd.Columns.Add("zazadano_dnu", typeof(Decimal));
            rd.Columns.Add("zustatek_celkovy_hodiny", typeof(Decimal));
            rd.Columns.Add("zustatek_celkovy_dny", typeof(Decimal));
            rd.Columns.Add("zbytek_hodin", typeof(Decimal));

            // UI control flags and the remaining hours offered for drawing; they are only
            // computed, never read from the database.
            rd.Columns.Add("zbytek_hodin_visible", typeof(Boolean));
            rd.Columns.Add("dat_do_enabled", typeof(Boolean));
            rd.Columns.Add("zbytek_hodin_vice_nez_polovina_visible", typeof(Boolean));
            rd.Columns.Add("pul_den_visible", typeof(Boolean));
            rd.Columns.Add("zbytek_k_cerpani", typeof(Decimal));
            rd.Columns.Add("pul_dne_checked", typeof(Boolean));

            // Cancel marker text, whether the current user may cancel, and the base class cancel
            // URL.
            rd.Columns.Add("storno", typeof(string));
            rd.Columns.Add("stornovatelny", typeof(Boolean));
            rd.Columns.Add("storno_url", typeof(string));

            // Joins header, body and process rows for one request, excluding archived body and
            // process rows and process rows in the "diskuse" state. The readers below index by
            // position: 0 id_poz, 1 os_cislo, 2 typ, 3 agenda, 4 verze, 5 datum_od, 6 datum_do, 7
            // pul_den, 8 body datum, 9 duvod, 10 stav, 11 process datum, 12 zapsal, 13 vyridit_do,
            // 14 faze, 15 cislo_pom, 16 sys_stav, 17 storno.
            String sqlPri = "select workfl_hl.id_poz,os_cislo, typ, workfl_hl.agenda, verze, datum_od, datum_do, pul_den, " +
                            " workfl_body.datum, workfl_body.duvod, " +
                            " workfl_proc.stav, workfl_proc.datum, workfl_proc.zapsal,vyridit_do, faze, workfl_hl.cislo_pom, workfl_proc.sys_stav, workfl_hl.storno " +
                            " from workfl_hl, workfl_body, workfl_proc " +
                            " where (workfl_body.archiv<>'a' OR workfl_body.archiv IS NULL) and workfl_hl.id_poz=workfl_body.id_poz " +
                            " and workfl_hl.id_poz=workfl_proc.id_poz and workfl_proc.stav<>'diskuse' " +
                            " and (workfl_proc.archiv<>'a' OR workfl_proc.archiv IS NULL) and workfl_hl.id_poz=" + SqlPrikaz.ValueToString(id_pozadavku);
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlPri))
            {
                // Only the first joined row is used; if more than one body/process pair survives
                // the filter, the rest are ignored.
                if (dr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(dr, 1, 0);
                    DataRow radek = rd.Rows.Add();
                    var id_poz = GetNullOrData.GetInt32(dr, 0, 0);
                    radek["id_poz"] = id_poz;
                    radek["os_cislo"] = os_cislo;
                    radek["typ"] = GetNullOrData.GetDbString(dr, 2);
                    radek["agenda"] = GetNullOrData.GetDbString(dr, 3);
                    radek["verze"] = GetNullOrData.GetDbInt32(dr, 4);
                    // A missing start date becomes DateTime.MinValue, while a missing end date is
                    // left as DBNull in the row and as null in @do, which later marks the request
                    // as single-day.
                    var od = GetNullOrData.GetDateTime(dr, 5, DateTime.MinValue);
                    var @do = GetNullOrData.GetDateTime(dr, 6);
                    radek["datum_od"] = od;
                    if (@do.HasValue)
                        radek["datum_do"] = @do;
                    // Any non-blank half-day value ("a" or "d" as UlozAbsenci allows) marks the
                    // half-day checkbox; the raw value is kept in pul_dne so callers can tell
                    // which half.
                    string pul_dne = GetNullOrData.GetString(dr, 7).SafeString().SafeTrim();
                    radek["pul_dne_checked"] = false;
                    if (pul_dne != null && pul_dne != String.Empty)
                    {
                        radek["pul_dne"] = pul_dne;
                        radek["pul_dne_checked"] = true;
                    }
                    radek["datum"] = GetNullOrData.GetDbDateTime(dr, 8);
                    // The note shown to the user is the body's duvod column, trimmed, with null
                    // read as empty.
                    String poznamka = GetNullOrData.GetString(dr, 9, "").Trim();
                    radek["poznamka"] = poznamka;
                    // Phase is read first because GetStavText needs both the raw state and the
                    // phase to produce the state text.
                    int faze = GetNullOrData.GetInt32(dr, 14, 0);
                    radek["stav"] = _stav.GetStavText(GetNullOrData.GetString(dr, 10), faze);
                    radek["vyridit_do"] = GetNullOrData.GetDbDateTime(dr, 13);
                    radek["vyriz_datum"] = GetNullOrData.GetDbDateTime(dr, 11);
                    // The process row's zapsal column holds a personal number, which is turned
                    // into a display name.
                    radek["vyriz_uzivatel"] = Funkce.Pracovnik.PrijmeniJmeno((GetNullOrData.GetDecimal(dr, 12)).Value);
                    radek["faze"] = faze;
                    // A missing contract number is read as -1; DovolenaZustatek treats -1 like
                    // null and looks up the contract valid on the start date.
                    short cislo_pom = GetNullOrData.GetInt16(dr, 15, -1);
                    radek["cislo_pom"] = cislo_pom;
                    string sys_stav = GetNullOrData.GetString(dr, 16, "").Trim();

                    // Cancel flag 1 shows the cancel text. Only an uncancelled request of a
                    // cancellable type can get stornovatelny true.
                    int storno = GetNullOrData.GetInt16(dr, 17, 0);
                    radek["storno"] = storno == 1 ? StornoText(true) : "";
                    radek["stornovatelny"] = false;
                    if (Stornovatelny && storno == 0)
                    {
                        // Cancellation is offered only in system state "o" and only to the
                        // request's own person, or the person the current user stands in for.
                        radek["stornovatelny"] = sys_stav == "o" && os_cislo == Globals.OsCisloAktUserNeboZastupovany;
                        radek["storno_url"] = StornoURL;
                    }

                    // Accumulators filled by reference by DovolenaZustatek; they stay 0 when the
                    // calculation is skipped below.
                    decimal zbyvajici_hodiny = 0;
                    decimal zbyvajici_dny = 0;
                    decimal pozadavky_hodiny = 0;
                    decimal pozadavky_dny = 0;

                    decimal zazadano_pozadavky_hodiny = 0;
                    decimal zazadano_pozadavky_dny = 0;
                    decimal schvaleno_pozadavky_hodiny = 0;
                    decimal schvaleno_pozadavky_dny = 0;

                    DateTime datum_postup = default(DateTime);
                    // Passed by reference so DovolenaZustatek can replace it with the loaded leave
                    // info; ZpracNastaveniZbytek reads its Dov21Hod afterwards.
                    AlriDor.Funkce.StrDovolena strDov = new AlriDor.Funkce.StrDovolena();

                    // Balances are not computed for requests in system state "s" or "o", nor when
                    // NenacitatZustatky is set. In those cases datum_postup stays
                    // default(DateTime).
                    if (sys_stav != "s" &&
                        sys_stav != "o" &&
                        !NenacitatZustatky)
                        DovolenaZustatek(id_pozadavku, os_cislo, cislo_pom, od, ref zbyvajici_hodiny, ref zbyvajici_dny, ref pozadavky_hodiny, ref pozadavky_dny, ref datum_postup, ref strDov, ref schvaleno_pozadavky_hodiny, ref schvaleno_pozadavky_dny, ref zazadano_pozadavky_hodiny, ref zazadano_pozadavky_dny, "pozadavek");

                    // Contract text is resolved as of the first day of the balance period returned
                    // in datum_postup.
                    radek["pomer_text"] = (Funkce.Prac_pom.Get_druh_pom_j_text(os_cislo, cislo_pom, datum_postup.PrvniDen())).SafeString();
                    // Shown period is the last day of the month up to which the balance was
                    // counted.
                    radek["dov_obdobi"] = datum_postup.PosledniDen();
                    radek["dov_zustatek_hodiny"] = zbyvajici_hodiny;
                    radek["dov_zustatek_dny"] = zbyvajici_dny;

                    // zazadano celkem = schvaleno + zadano
                    radek["zazadano_hodin"] = schvaleno_pozadavky_hodiny + zazadano_pozadavky_hodiny;
                    radek["zazadano_dnu"] = schvaleno_pozadavky_dny + zazadano_pozadavky_dny;

                    // Balance left after all listed requests are subtracted, as opposed to
                    // dov_zustatek_* which is before them.
                    radek["zustatek_celkovy_hodiny"] = pozadavky_hodiny;
                    radek["zustatek_celkovy_dny"] = pozadavky_dny;

                    // Zbytek hodin
                    decimal? zbytek_hodin = ZbytekHodinRetrieve(id_pozadavku);
                    if (zbytek_hodin != null)
                    {
                        radek["zbytek_hodin"] = zbytek_hodin;
                        radek["dat_do_enabled"] = false;
                    }
                    else
                        radek["dat_do_enabled"] = !Convert.ToBoolean(radek["pul_dne_checked"]);

                    //
                    radek["pul_den_visible"] = true;
                    radek["zbytek_hodin_visible"] = false;
                    radek["zbytek_hodin_vice_nez_polovina_visible"] = false;
                    radek["zbytek_k_cerpani"] = 0;
                    //
                    if (od == @do || @do == null)
                    {
                        bool p1 = false, p2 = false, p3 = false;
                        ZpracNastaveniZbytek(os_cislo, cislo_pom, od, strDov, pozadavky_hodiny, ref p1, ref p2, ref p3);
                        radek["zbytek_hodin_vice_nez_polovina_visible"] = p1;
                        radek["pul_den_visible"] = p2;
                        radek["zbytek_hodin_visible"] = p3;
                        // Remaining hours are offered for drawing only when the remaining-hours
                        // field is visible; otherwise zbytek_k_cerpani stays 0.
                        if (Convert.ToBoolean(radek["zbytek_hodin_visible"]))
                            radek["zbytek_k_cerpani"] = pozadavky_hodiny;
                    }
                }
            }

            return rd;
        }

        /// <summary>
        /// Decides three UI flags from the remaining hour balance compared with the shift hours
        /// (Prhod) of aDatum; it applies only when strDov.Dov21Hod is "a". Example with Prhod 8: a
        /// remainder of 5 gives all three flags true (5 &gt; 4 and 5 &lt; 8, 5 &gt;= 4, 5 % 4 = 1).
        /// A remainder of 4 gives only half-day (4 % 4 = 0), and 12 gives only half-day (12 is not
        /// below 8).
        /// </summary>
        public static void ZpracNastaveniZbytek(decimal aOs_cislo, short aCislo_pom, DateTime aDatum, AlriDor.Funkce.StrDovolena strDov, decimal aZustatek_pozadavky_hodiny,
            ref bool aZbytek_hodin_vice_nez_polovina_visible,
            ref bool aPul_den_visible,
            ref bool aZbytek_hodin_visible)
        {
            // Reads the shift data for the single day aDatum to get its hour fund.
            if (strDov.Dov21Hod == "a")
            {
                PracdnySvatky pb = new PracdnySvatky(aOs_cislo, aCislo_pom, aDatum, aDatum, false, PredchazejiciNeboNasledujiciSmenaEnum.Nespecifikovano);
                StrPracdnySvatky rb = pb.Get();
                aZbytek_hodin_vice_nez_polovina_visible = aZustatek_pozadavky_hodiny > rb.Prhod / 2 && aZustatek_pozadavky_hodiny < rb.Prhod;
                // pol dne
                aPul_den_visible = aZustatek_pozadavky_hodiny >= rb.Prhod / 2;
                //
                aZbytek_hodin_visible = false;
                // Guards the modulo against a zero hour fund, which would make decimal % throw
                // DivideByZeroException; with Prhod 0 the remaining-hours field stays hidden.
                if (rb.Prhod != 0)
                    aZbytek_hodin_visible = (aZustatek_pozadavky_hodiny % (rb.Prhod / 2) != 0) && aZustatek_pozadavky_hodiny < rb.Prhod;
            }
            else
            {
                // Outside hours mode half-day is always offered, and the hour-based options are
                // hidden.
                aPul_den_visible = true;
                aZbytek_hodin_visible = false;
                aZbytek_hodin_vice_nez_polovina_visible = false;
            }
        }

        /// <summary>
        /// Converts a stored request into one IntervalDoba per day with a positive shift length
        /// between its dates. With a stored hour remainder each day gets that duration and a
        /// zero-length range on the date. With a known shift start (minutes from midnight) it gets
        /// a clock range for the whole shift or the chosen half. With an unknown start it gets a
        /// duration (halved for "a" or "d") on a zero-length range.
        /// </summary>
        public static void GetIntervalyDoby(int id_poz, out List<IntervalDoba> interval)
        {
            interval = new List<IntervalDoba>();
            String sqlPri = "select H.os_cislo, H.cislo_pom, B.datum_od, B.datum_do, B.pul_den " +
                            " from workfl_body B, workfl_hl H " +
                            " where B.id_poz=H.id_poz " +
                            " and (B.archiv<>'a' OR B.archiv IS NULL) and B.id_poz=@id_poz";
            ParametryPrikazu p = new ParametryPrikazu();
            p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
            // Defaults used when the body row is missing: personal number 0, contract -1, both
            // dates default(DateTime). The working-day lookup below then runs with them.
            DateTime datum_od = new DateTime();
            DateTime datum_do = new DateTime();
            Decimal os_cislo = 0;
            short cislo_pom = -1;
            String pul_den = string.Empty;
            // The hour remainder is read from workfl_hodnoty before the query; it is keyed by
            // request, so it applies to every day returned.
            decimal? zbytek_hodin = ZbytekHodinRetrieve(id_poz);
            using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlPri, ref p))
            {
                if (dr.Read())
                {
                    os_cislo = GetNullOrData.GetDecimal(dr, 0, 0);
                    cislo_pom = GetNullOrData.GetInt16(dr, 1, -1);
                    datum_od = GetNullOrData.GetDateTime(dr, 2, new DateTime());
                    datum_do = GetNullOrData.GetDateTime(dr, 3, new DateTime());
                    // A missing end date means a single-day request.
                    if (datum_do == new DateTime())
                        datum_do = datum_od;
                    pul_den = GetNullOrData.GetString(dr, 4, string.Empty).Trim();
                }
            }
            var sd = new PracdnySvatky(os_cislo, cislo_pom, datum_od, datum_do, true).Get().Ddny.Where(aa => aa.Delka > 0);
            if (sd != null)
            {
                foreach (StrDelkySmen d in sd)
                {
                    var IntervalDobyDb = new IntervalDoba();
                    DateTime dt_od = d.Datum;
                    DateTime dt_do = d.Datum;
                    if (zbytek_hodin != null)
                    {
                        IntervalDobyDb.Doba = TimeSpan.FromHours((double)zbytek_hodin);
                        IntervalDobyDb.Interval = new TimeRange(dt_od, dt_do);
                    }
                    else
                    {
                        if (d.Zacatek != null && d.Zacatek > -1)
                        {
                            // First half: from shift start for half the shift length. Example:
                            // start 360 minutes (06:00), length 8 gives 06:00–10:00.
                            if (pul_den == "a")
                            {
                                dt_od = dt_od.AddMinutes(d.Zacatek.Value);
                                dt_do = dt_od.AddHours(((double)d.Delka) / (pul_den == "a" ? 2 : 1));
                            }
                            else if (pul_den == "d")
                            {
                                // Second half: the start is moved forward by half the shift and
                                // the range runs another half. With start 360 and length 8 that
                                // gives 10:00–14:00.
                                dt_od = dt_od.AddMinutes(d.Zacatek.Value);
                                dt_od = dt_od.AddHours(((double)d.Delka) / 2);
                                dt_do = dt_od.AddHours(((double)d.Delka) / 2);
                            }
                            else
                            {
                                // Whole day: from shift start for the full shift length.
                                dt_od = dt_od.AddMinutes(d.Zacatek.Value);
                                dt_do = dt_od.AddHours(((double)d.Delka));
                            }
                            IntervalDobyDb.Interval = new TimeRange(dt_od, dt_do);
                        }
                        else
                        {
                            // Without a start time only a duration can be given. Example: length
                            // 7.5 with half-day "d" gives 3.75 hours.
                            IntervalDobyDb.Doba = TimeSpan.FromHours((double)d.Delka / (pul_den == "a" || pul_den =="d" ? 2 : 1));
                            IntervalDobyDb.Interval = new TimeRange(dt_od, dt_do);
                        }
                    }
                    interval.Add(IntervalDobyDb);
                }
            }
        }

        /// <summary>
        /// Builds intervals for a date range from a requested duration. The doba values -1, -2 and
        /// -3 minutes are markers for a whole shift, the first half and the second half;
        /// GetValidaceMessage uses the same markers for pul_den "a" (-2) and "d" (-3). Any other
        /// value is used as a real duration. Only days with a positive shift length yield an
        /// interval, each tagged with the attendance code built from KodDovolCelyDen.
        /// </summary>
        public static List<IntervalDoba> GetIntervalyDoby(decimal adc_os_cislo, short cislo_pom, DateTime ad_od, DateTime ad_do, TimeSpan doba)
        {
            DchKod DchKodDovol = new DchKod(Globals.DchKody.KodDovolCelyDen);
            var returnList = new List<IntervalDoba>();
            var sd = new PracdnySvatky(adc_os_cislo, cislo_pom, ad_od.Date, ad_do.Date, true).Get().Ddny;
            foreach (StrDelkySmen d in sd)
            {
                if (d.Delka > 0)
                {
                    DateTime dt_od = new DateTime();
                    DateTime dt_do = new DateTime();
                    // First half with known shift start: adds a clock range of half the shift and
                    // goes to the next day; when the start is unknown, it falls through to the
                    // duration path below.
                    if (doba == TimeSpan.FromMinutes(-2))
                    {
                        if ((d.Zacatek ?? -1) > -1)
                        {
                            if (d.Zacatek != null)
                            {
                                dt_od = d.Datum.AddMinutes(d.Zacatek.Value);
                                dt_do = dt_od.AddHours(((double)d.Delka) / 2);
                                if ((d.Zacatek ?? -1) > -1 && d.Zacatek != null)
                                    returnList.Add(new IntervalDoba(dt_od, dt_do, null, DchKodDovol));
                            }
                            continue;
                        }
                    }
                    else if (doba == TimeSpan.FromMinutes(-3))
                    {
                        // Second half with known start: example start 420 (07:00), length 7.5
                        // gives 10:45–14:30. The day is then skipped with continue.
                        if ((d.Zacatek ?? -1) > -1)
                        {
                            if (d.Zacatek != null)
                            {
                                dt_od = d.Datum.AddMinutes(d.Zacatek.Value);
                                dt_od = dt_od.AddHours(((double)d.Delka) / 2);
                                dt_do = dt_od.AddHours(((double)d.Delka) / 2);
                                if ((d.Zacatek ?? -1) > -1 && d.Zacatek != null)
                                    returnList.Add(new IntervalDoba(dt_od, dt_do, null, DchKodDovol));
                            }
                            continue;
                        }
                    }
                    // Converts the markers into an actual duration from this day's shift length:
                    // the full length for -1, half of it for -2 and -3.
                    if (doba == TimeSpan.FromMinutes(-1))
                        doba = TimeSpan.FromHours((double)d.Delka);
                    else if (doba == TimeSpan.FromMinutes(-2) || doba == TimeSpan.FromMinutes(-3))
                        doba = TimeSpan.FromHours(((double)d.Delka) / 2);
                    //
                    DateTime dt_odDb = d.Datum;
                    DateTime dt_doDb = d.Datum;
                    // With a known start the interval gets clock times (start plus duration);
                    // otherwise it is a zero-length range on the date that carries only the
                    // duration.
                    if (d.Zacatek != null)
                    {
                        if ((d.Zacatek??-1) > -1)
                        {
                            dt_odDb = dt_odDb.AddMinutes(d.Zacatek.Value);
                            dt_doDb = dt_odDb.Add(doba);
                        }
                    }
                    returnList.Add(new IntervalDoba(dt_odDb, dt_doDb, doba, DchKodDovol));
                }
            }
            return returnList;
        }

        /// <summary>
        ///  Plánování dovolené - vrací součty zůstatků volna před požadavky a po jejich odečtení a součty schváleného a zažádaného volna
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="ld_od"></param>
        /// <param name="zbyvajici_hodiny"></param>        
        /// <param name="zbyvajici_dny"></param>
        /// <param name="zustatek_pozadavky_hodiny"></param>
        /// <param name="zustatek_pozadavky_dny"></param>
        /// <param name="obd_posl_cerpani_mezd"></param>
        /// <param name="strDov"></param>
        /// <param name="schvaleno_pozadavky_hodiny"></param>
        /// <param name="schvaleno_pozadavky_dny"></param>
        /// <param name="zazadano_pozadavky_hodiny"></param>
        /// <param name="zazadano_pozadavky_dny"></param>
        /// <param name="zdroj_volani"></param>
        public static void DovolenaZustatek(int? id_pozadavku, decimal os_cislo, short? cislo_pom, DateTime? ld_od, 
                                            ref decimal zbyvajici_hodiny, ref decimal zbyvajici_dny, ref decimal zustatek_pozadavky_hodiny, ref decimal zustatek_pozadavky_dny,
                                            ref DateTime obd_posl_cerpani_mezd, ref StrDovolena strDov,
                                            ref decimal schvaleno_pozadavky_hodiny, ref decimal schvaleno_pozadavky_dny, ref decimal zazadano_pozadavky_hodiny, ref decimal zazadano_pozadavky_dny, 
                                            string zdroj_volani)
        {
            // Runs the list-based overload and sums each list's Dny and Hod across all kinds.
            // Example: before-balance entries with hours 0, 6, 160 and 10 give zbyvajici_hodiny
            // 176. The other sums follow the same way from the approved, requested and after
            // lists.
            List<DnyHod> zustatek_pred_poz;
            List<DnyHod> zustatek_po_pozadavkem_odecteni;
            List<DnyHod> schvaleno;
            List<DnyHod> zazadano;
            DovolenaZustatek(id_pozadavku, os_cislo, cislo_pom, ld_od, out zustatek_pred_poz, out zustatek_po_pozadavkem_odecteni, ref obd_posl_cerpani_mezd, ref strDov,
                out schvaleno, out zazadano, zdroj_volani);

            zbyvajici_hodiny = zustatek_pred_poz.Select(aa => aa.Hod).Sum();
            zbyvajici_dny = zustatek_pred_poz.Select(aa => aa.Dny).Sum();

            schvaleno_pozadavky_hodiny = schvaleno.Select(aa => aa.Hod).Sum();
            schvaleno_pozadavky_dny = schvaleno.Select(aa => aa.Dny).Sum();

            zazadano_pozadavky_dny = zazadano.Select(aa => aa.Dny).Sum();
            zazadano_pozadavky_hodiny = zazadano.Select(aa => aa.Hod).Sum();

            zustatek_pozadavky_dny = zustatek_po_pozadavkem_odecteni.Select(aa => aa.Dny).Sum();
            zustatek_pozadavky_hodiny = zustatek_po_pozadavkem_odecteni.Select(aa => aa.Hod).Sum();
        }

        /// <summary>
        ///  Plánování dovolené - vrací seznam objektů, kde každý objekt udává zůstatek jednoho typu volna
        ///     před požadavky a po odečtení čerpání z požadavků
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="ld_od"></param>
        /// <param name= "zustatek_pred_pozadavky" ></param>
        /// <param name= "zustatek_po_odecteni_poz"></param>
        /// <param name="obd_posl_cerpani_mezd"></param>
        /// <param name="strDov"></param>
        /// <param name="schvaleno"> - schválená absence, která není odečtena od zůstatku žádným pozadavkem</param>
        /// <param name="zazadano"> - čerpaná absence, která není odečtena od zůstatku žádným pozadavkem</param>
        /// <param name="zdroj_volani"></param>
        public static void DovolenaZustatek(int? id_pozadavku, decimal os_cislo, short? cislo_pom, DateTime? ld_od, out List<DnyHod> zustatek_pred_pozadavky, out List<DnyHod> zustatek_po_odecteni_poz, ref DateTime obd_posl_cerpani_mezd, ref StrDovolena strDov, out List<DnyHod> schvaleno, out List<DnyHod> zazadano, string zdroj_volani)
        {
            // Builds the before-requests balance list by leave kind, loads the absences counted
            // against it and the approved benefit hours, then lets OdectiCerpani derive the
            // approved, requested and after lists. It also returns the last counted month end in
            // obd_posl_cerpani_mezd and the loaded leave info in strDov. A missing or default
            // ld_od means today, and a contract that cannot be resolved raises NoticeException.
            schvaleno = new List<DnyHod>();
            zazadano = new List<DnyHod>();
            zustatek_pred_pozadavky = new List<DnyHod>();
            zustatek_po_odecteni_poz = new List<DnyHod>();

            //
            if (ld_od == null || ld_od == new DateTime())
                ld_od = DateTime.Now.Date;
            // Null or -1 both mean no contract was chosen; the contract valid on ld_od is used,
            // and if none is valid the calculation stops with a NoticeException naming the
            // personal number.
            if (cislo_pom == null || cislo_pom == -1)
            {
                short cislo_pom_ZaP;
                if (Prac_pom.Platny_Pomer_Den(os_cislo, ld_od.Value, out cislo_pom_ZaP))
                    cislo_pom = cislo_pom_ZaP;
                else
                    throw new NoticeException($"Zam. s os. číslem {os_cislo} nemá platný poměr");
            }

            List<StrBenefitniVolno> lVolno = new List<StrBenefitniVolno>();
            // Benefit leave details are loaded only when ObrorenDays is on, for the current global
            // period. The list entries below read element 0 only, and use 0 when the list is
            // empty.
            if (Funkce.Dovolena.ObrorenDays())
            {
                lVolno = new BenefitniVolno(os_cislo, cislo_pom.Value, Globals.AktObdobi).BenefitniVolnaInfo(false);
            }
            
            // The company's current processing period for this employee; the balance is counted up
            // to the month before it, unless the condition below moves it up to this period.
            DateTime datumAktPostup = Obecne.ViceIco.ObdobiPodnikuPodleZamestnance(os_cislo, 1);
            if (cislo_pom == null)
            {                                       
                obd_posl_cerpani_mezd = DateTime.Now.Date;
                return;
            }
            DateTime datum_posledniho_zapocitani = datumAktPostup.AddMonths(-1);
            var lb = false;
            // At this point strDov is still what the caller passed in, so its Dov21Hod decides the
            // January case; strDov is only replaced from DovInfo two steps later. lb records the
            // choice and is passed on to ZazadanaSchvalena2.
            if (Parametry.ParametrCti("KeDni") == "a" || (datumAktPostup.Month == 1 && strDov.Dov21Hod == "a"))
            {
                datum_posledniho_zapocitani = datumAktPostup;
                lb = true;
            }
            
            //
            Dovolena dovol = new Dovolena(os_cislo, cislo_pom.Value, datum_posledniho_zapocitani);
            //
            strDov = dovol.DovInfo();


            // Outside the ObrorenDays setup, in hours mode with parameter NarokLeden "p", the
            // balance is recomputed as NarokZakonny * Dov21TPD + Dov21NarokKonst. This happens
            // when the counted month is January with a zero balance, or when ld_od is in another
            // year. Example: 20 * 8 + 0 gives 160.
            if (!Funkce.Dovolena.ObrorenDays() && strDov.Dov21Hod == "a" && Parametry.ParametrCti("NarokLeden") == "p")
            {
                if ((datum_posledniho_zapocitani.Month == 1 && strDov.Zustatek == 0) || ld_od.Value.Year != datum_posledniho_zapocitani.Year)
                {
                    strDov.Zustatek = strDov.NarokZakonny * strDov.Dov21TPD + strDov.Dov21NarokKonst;
                }
            }

            //
            DateTime obdobiDov = new DateTime();
            // ld_od lies in a later year than the processing period, so the balance is that year's
            // entitlement rather than the current balance. The counted-until date becomes 31
            // December of the year before ld_od, and absences are loaded from 1 January of ld_od's
            // year.
            if (ld_od.Value.Year > datumAktPostup.Year)
            {
                if (strDov.Dov21Hod == "a")
                {
                    if (Funkce.Dovolena.ObrorenDays())
                    {
                        // The four-way split always has four entries in this order. Old leave is 0
                        // for a future year, and the old and new benefit amounts come from the
                        // first benefit record.
                        zustatek_pred_pozadavky.Add(new DnyHod() { Dny = 0, Hod = 0, TypVolna = SpecVolna.StaraDovolenaHodiny });

                        DnyHod zp = new DnyHod();
                        zp.TypVolna = SpecVolna.StareObrorenHodiny;
                        if (lVolno.Count > 0)
                            zp.Hod = lVolno[0].ZustatekMin;
                        zustatek_pred_pozadavky.Add(zp);

                        zustatek_pred_pozadavky.Add(new DnyHod() { Dny = 0, Hod = strDov.NarokLetos, TypVolna = SpecVolna.NovaDovolHodiny });

                        zp = new DnyHod();
                        zp.TypVolna = SpecVolna.NoveObrorenDays;
                        if (lVolno.Count > 0)
                        {
                            zp.TypVolna = SpecVolna.NoveObrorenDays;
                            // The new benefit part is the record's full balance minus its minimum
                            // part. Example: a balance of 16 with ZustatekMin 6 gives 10; a null
                            // balance counts as 0.
                            zp.Hod = (lVolno[0].Zustatek.HasValue ? lVolno[0].Zustatek.Value : 0) - lVolno[0].ZustatekMin;
                        }
                        zustatek_pred_pozadavky.Add(zp);
                    }
                    else
                    {
                        // Without the split, a single hours entry holds the (possibly recomputed)
                        // balance.
                        DnyHod dh = new DnyHod() { Hod = strDov.Zustatek, TypVolna = SpecVolna.NovaDovolHodiny };
                        zustatek_pred_pozadavky.Add(dh);
                    }
                }
                else
                {
                    // Day mode for a future year offers the whole-year entitlement in days.
                    zustatek_pred_pozadavky.Add(new DnyHod() { Dny = strDov.NarokCelorocni, Hod = 0, TypVolna = SpecVolna.Dovolena });
                }

                obd_posl_cerpani_mezd = new DateTime(ld_od.Value.Year - 1, 12, 31);
                obdobiDov = obd_posl_cerpani_mezd.AddMonths(1).PrvniDen();
            }
            else
            {
                if (strDov.Dov21Hod == "a")
                {
                    if (Funkce.Dovolena.ObrorenDays())
                    {
                        // Old leave for the current year is the day balance plus the days drawn in
                        // the current period.
                        zustatek_pred_pozadavky.Add(new DnyHod() { Dny = strDov.ZustatekDny + strDov.CerpanaAktualneDny, Hod = 0, TypVolna = SpecVolna.StaraDovolenaHodiny });

                        DnyHod zp = new DnyHod();
                        // When no benefit record exists this entry keeps the zero-value kind
                        // StaraDovolenaHodiny and zero hours, so the list still has four
                        // positions.
                        if (lVolno.Count > 0)
                        {
                            zp.TypVolna = SpecVolna.StareObrorenHodiny;
                            zp.Hod = lVolno[0].ZustatekMin;
                        }
                        zustatek_pred_pozadavky.Add(zp);

                        zustatek_pred_pozadavky.Add(new DnyHod() { Dny = 0, Hod = strDov.Zustatek, TypVolna = SpecVolna.NovaDovolHodiny });

                        zp = new DnyHod();
                        zp.TypVolna = SpecVolna.NoveObrorenDays;
                        if (lVolno.Count > 0)
                        {
                            zp.Hod = (lVolno[0].Zustatek.HasValue ? lVolno[0].Zustatek.Value : 0) - lVolno[0].ZustatekMin;
                        }
                        zustatek_pred_pozadavky.Add(zp);
                    }
                    else
                    {
                        if (strDov.Dov21Hod == "a")
                        {
                            // Hours mode without the split: one Dovolena entry holding the hour
                            // balance.
                            zustatek_pred_pozadavky.Add(new DnyHod() { Hod = strDov.Zustatek, TypVolna = SpecVolna.Dovolena });
                        }
                        else
                        {
                            zustatek_pred_pozadavky.Add(new DnyHod() { Dny = strDov.ZustatekDny, TypVolna = SpecVolna.Dovolena });
                        }
                    }
                }
                else
                {
                    // Day mode: the balance in Zustatek is taken as days.
                    zustatek_pred_pozadavky.Add(new DnyHod() { Dny = strDov.Zustatek, TypVolna = SpecVolna.Dovolena });
                }
                                
                // Balance counted up to the end of the last counted month; absences are loaded
                // from the current processing period.
                obd_posl_cerpani_mezd = datum_posledniho_zapocitani.PosledniDen();
                
                obdobiDov = datumAktPostup;
            }


            // A second Dovolena is created for the absence period, which may differ from the one
            // the balance came from. ZazadanaSchvalena2 returns the absences that OdectiCerpani
            // subtracts and zeroes.
            dovol = new Dovolena(os_cislo, cislo_pom.Value, obdobiDov.PrvniDen());
            //
            List<workfl_absence> absenceList = dovol.ZazadanaSchvalena2(id_pozadavku, lb);
            //  Benefitní volno v hodinách
            decimal schvaleneBv = BenefitniVolno.GetDobaZadanaVSumaci(os_cislo, cislo_pom, (short)521, "h", obdobiDov);
            if (schvaleneBv != 0 && schvaleneBv != decimal.Zero)
            {
                schvaleno.Add(new DnyHod() { TypVolna = SpecVolna.NovaDovolHodiny, Hod = schvaleneBv });
            }

            OdectiCerpani(os_cislo, cislo_pom.Value, strDov, ref absenceList,
                ref zustatek_pred_pozadavky, out zustatek_po_odecteni_poz, 
                ref schvaleno, out zazadano);
        }

        /// <summary>
        ///  Ke všem zůstatkům v poli zustatekPred odečte čerpání v poli absenceList
        /// </summary>       
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="strDov"></param>
        /// <param name="absenceList"></param>
        /// <param name= "zustatekPred" ></param>
        /// <param name= "zustatekPo"></param>
        /// <param name="schvaleno"> - schválená absence, která není odečtena od zůstatku žádným pozadavkem</param>
        /// <param name="zazadano"> - čerpaná absence, která není odečtena od zůstatku žádným pozadavkem</param>
        public static void OdectiCerpani(decimal os_cislo, short cislo_pom, StrDovolena strDov, ref List<workfl_absence> absenceList, ref List<DnyHod> zustatekPred, out List<DnyHod> zustatekPo, ref List<DnyHod> schvaleno, out List<DnyHod> zazadano)
        {
            // Brings the approved and requested lists to the same length as zustatekPred, copying
            // kinds by index. Entries already in schvaleno are kept, so a pre-filled schvaleno[0]
            // pairs with zustatekPred[0]. Each position is then processed in order against the
            // same absenceList; OdectiCerpaniJednotlive zeroes what it counts, so every absence is
            // charged to the first position that sees it, which is position 0.
            zustatekPo = new List<DnyHod>();
            zazadano = new List<DnyHod>();
            
            // zustatekPo starts empty, so this loop runs from 0 and creates one placeholder per
            // balance; the placeholders are replaced in the main loop.
            for (int i = zustatekPo.Count; i < zustatekPred.Count; i++)
                zustatekPo.Add(new DnyHod() { TypVolna = zustatekPred[i].TypVolna });

            for (int i = schvaleno.Count; i < zustatekPred.Count; i++)
                schvaleno.Add(new DnyHod() { TypVolna = zustatekPred[i].TypVolna });

            for (int i = zazadano.Count; i < zustatekPred.Count; i++)
                zazadano.Add(new DnyHod() { TypVolna = zustatekPred[i].TypVolna });

            // Each iteration hands one aligned set of before, after, approved and requested
            // entries to OdectiCerpaniJednotlive and writes the results back at the same index.
            for (int i = 0; i < zustatekPred.Count; i++)
            {
                // vstupy
                var typVolna = zustatekPred[i].TypVolna;
                DnyHod zustatekPredPole = zustatekPred[i];
                //výstupy
                DnyHod zustatekPoPole = new DnyHod() { TypVolna = typVolna };
                DnyHod schvalenoPole = schvaleno[i]; // nemůžu vytvořit nový objekt, protože v OdectiCerpaniJednotlive propaguji hodnoty do dalších funkcí
                DnyHod zazadanoPole = new DnyHod() { TypVolna = typVolna };

                OdectiCerpaniJednotlive(os_cislo, cislo_pom, strDov, ref absenceList, ref zustatekPredPole, ref zustatekPoPole, ref schvalenoPole, ref zazadanoPole);

                zustatekPred[i] = zustatekPredPole;
                zustatekPo[i] = zustatekPoPole;
                schvaleno[i] = schvalenoPole;
                zazadano[i] = zazadanoPole;
            }
        }

        /// <summary>
        ///  K zůstatku odečte čerpání z jednotlivých požadavků, které jsou záznamy v absenceList
        /// </summary>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="strDov"></param>
        /// <param name="absenceList"></param>
        /// <param name= "zustatek" ></param>
        /// <param name= "zustatekPo"></param>
        /// <param name="schvaleno"> - schválená absence, která není odečtena od zůstatku žádným pozadavkem</param>
        /// <param name="zazadano"> - čerpaná absence, která není odečtena od zůstatku žádným pozadavkem</param>
        public static void OdectiCerpaniJednotlive(decimal os_cislo, short cislo_pom, StrDovolena strDov, ref List<workfl_absence> absenceList, ref DnyHod zustatek, ref DnyHod zustatekPo, ref DnyHod schvaleno, ref DnyHod zazadano)
        {
            // Subtracts every absence with a positive amount from a copy of the balance. Approved
            // absences (system state "o") go to schvaleno and all others to zazadano, and each
            // counted amount is set to 0 on the shared workfl_absence objects, so later calls and
            // the caller see them as used. Hours already in schvaleno before the call are also
            // taken off the after-balance. Example: balance 160, prior 8, approved 16, pending 8
            // gives schvaleno 24, zazadano 8, after 128.
            decimal schvalenoPuvodni = schvaleno.Hod;
            // Working on a copy leaves the caller's before-balance unchanged.
            DnyHod zustatekPuvodni = new DnyHod() { TypVolna = zustatek.TypVolna, Hod = zustatek.Hod, Dny = zustatek.Dny };
            foreach (workfl_absence a in absenceList.Where(a => a.dny > 0 || a.hodiny > 0))
            {              
                // 04.01 u P se to nesmí započitat do schválených dnů, jinak
                // se zobrazí, že má vše schváleno
                var zar = a.sys_stav == "o" ? schvaleno : zazadano;

                // Day mode ("n") subtracts only days and hours mode ("a") only hours; any other
                // Dov21Hod value subtracts nothing.
                if (strDov.Dov21Hod == "n")
                {
                    if (a.dny > 0)
                    {
                        decimal dny = a.dny;
                        zar.Dny += dny;
                        zustatekPuvodni.Dny -= dny;
                        a.dny = 0;
                    }
                }
                else if (strDov.Dov21Hod == "a")
                {
                    if (a.hodiny > 0)
                    {
                        decimal hod = a.hodiny;
                        zar.Hod += hod;
                        zustatekPuvodni.Hod -= hod;
                        a.hodiny = 0;
                    }
                }
            }
            //
            zustatekPo = new DnyHod();
            zustatekPo.TypVolna = zustatekPuvodni.TypVolna;
            zustatekPo.Dny = zustatekPuvodni.Dny;
            zustatekPo.Hod = zustatekPuvodni.Hod - schvalenoPuvodni;
        }

        /// <summary>
        /// </summary>
        /// <param name="id_pozadavku"></param>
        /// <param name="os_cislo"></param>
        /// <param name="cislo_pom"></param>
        /// <param name="ld_od"></param>
        /// <param name="zbyvajici_hodiny"></param>
        /// <param name="zbyvajici_dny"></param>
        /// <param name="pozadavky_hodiny"></param>
        /// <param name="pozadavky_dny"></param>
        /// <param name="obd_posl_cerpani_mezd"></param>
        /// <param name="strDov"></param>
        /// <param name="zdroj_volani"></param>
        public static void DovolenaZustatek(int id_pozadavku, decimal os_cislo, short? cislo_pom, DateTime? ld_od, ref decimal zbyvajici_hodiny, 
               ref decimal zbyvajici_dny, ref decimal pozadavky_hodiny, ref decimal pozadavky_dny, ref DateTime obd_posl_cerpani_mezd, ref StrDovolena strDov, string zdroj_volani)
        {
            // Same calculation for callers that do not need the approved and requested totals;
            // those sums are computed and dropped.
            decimal schvaleno_pozadavky_hodiny = 0;
            decimal schvaleno_pozadavky_dny = 0;
            decimal zazadano_pozadavky_hodiny = 0;
            decimal zazadano_pozadavky_dny = 0;
            //
            DovolenaZustatek(id_pozadavku, os_cislo, cislo_pom, ld_od, ref zbyvajici_hodiny, ref zbyvajici_dny, ref pozadavky_hodiny, ref pozadavky_dny, 
                ref obd_posl_cerpani_mezd, ref strDov, ref schvaleno_pozadavky_hodiny, ref schvaleno_pozadavky_dny, ref zazadano_pozadavky_hodiny, 
                ref zazadano_pozadavky_dny, zdroj_volani);
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
        public static void Insert(
            ref Int32 id_poz,
            Decimal os_cislo,
            Int16? cislo_pom,
            String pul_dne,
            decimal? zbytek_hodin,
            DateTime? datum_od,
            DateTime? datum_do,
            String poznamka,
            DateTime? vyridit_do,
            Decimal adresat,
            String novy_stav,
            String duvod)
        {
            // Creates a new request in one transaction: a header row, body version 1, the hour
            // remainder, and the first workflow step. Any exception rolls everything back and is
            // rethrown. datum_od must be given, because the contract lookup and the period dates
            // read datum_od.Value.
            poznamka = InputChecker.Text(poznamka, "poznamka");
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    // Default dates from a form count as not entered. A missing end date then
                    // means a single day, and a missing deadline falls back to the start date.
                    if (datum_do == new DateTime())
                        datum_do = null;
                    if (datum_od == new DateTime())
                        datum_od = null;
                    if (vyridit_do == new DateTime())
                        vyridit_do = null;
                    if (datum_do == null)
                        datum_do = datum_od;

                    if (vyridit_do == null)
                        vyridit_do = datum_od;

                    //
                    String typ_pozadavku = "";
                    int? verze = null;
                    // Without a contract number, the contract valid on the start date is used; if
                    // the lookup yields -1 the header is written with a null contract.
                    if (!cislo_pom.HasValue)
                    {
                        short cislo_p;
                        Funkce.Prac_pom.Platny_Pomer_Den(os_cislo, datum_od.Value, out cislo_p);
                        if (cislo_p > -1)
                            cislo_pom = cislo_p;
                    }
                    // Creates the header and returns the new request id, and fills in the request
                    // type and version by reference; the type becomes the initial state unless
                    // novy_stav is given.
                    id_poz = PozadavekZpracovaniAbstract.Workfl_hl_insert("dovol", os_cislo, cislo_pom, "workfl_body", ref typ_pozadavku, ref verze);
                    //
                    if (poznamka != null)
                        poznamka = StringExtensions.Left(poznamka, 999);
                    //
                    DateTime obdobi = new DateTime(datum_od.Value.Year, datum_od.Value.Month, 1);
                    DateTime obdobi_do = obdobi;
                    if (datum_do != null)
                        obdobi_do = new DateTime(datum_do.Value.Year, datum_do.Value.Month, 1);
                    UlozAbsenci(id_poz, 1, pul_dne, zbytek_hodin, datum_od, datum_do, poznamka, vyridit_do, obdobi, obdobi_do);
                    //
                    String stav = typ_pozadavku;
                    if (!String.IsNullOrEmpty(novy_stav))
                        stav = novy_stav;
                    //
                    WorkflowProces.KrokProcesu(id_poz, stav, adresat, duvod, "");
                    //
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Insert)]
		public static void Insert(
            ref Int32 id_poz,
            Int16? cislo_pom,
            String pul_dne,
            decimal? zbytek_hodin,
            DateTime? datum_od,
            DateTime? datum_do,
            String poznamka,
            DateTime? vyridit_do,
            Decimal adresat,
            String novy_stav,
            String duvod)
		{
            // Same as the full Insert, with the requester resolved by the base class instead of
            // passed in.
            Decimal os_cislo = PozadavekZpracovaniAbstract.VydavatelProNovyPoz();
            Insert(ref id_poz, os_cislo, cislo_pom, pul_dne, zbytek_hodin, datum_od, datum_do, poznamka, vyridit_do, adresat, novy_stav, duvod);
		}
 
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Update)]
		public static void Update(
			Int32 id_poz,
            String pul_dne,
            decimal? zbytek_hodin,
            DateTime? datum_od,
            DateTime? datum_do,
            String poznamka,
            DateTime? vyridit_do)
		{
            // Writes a new body version instead of editing the current one, then archives every
            // other body row of the request, so Retrieve, which filters out archived rows, sees
            // only the new one. The version is the highest existing one plus 1, and 1 when none
            // exists because the scalar read defaults to 0.
            poznamka = InputChecker.Text(poznamka, "poznamka");
            int verze;
            if (datum_do == null || datum_do == new DateTime())
                datum_do = datum_od;
            verze = 0;
            if (vyridit_do == new DateTime())
                vyridit_do = null;
            if (datum_do == null)
                datum_do = datum_od;

            if (vyridit_do == null)
                vyridit_do = datum_od;
            
            if (poznamka != null)
                poznamka = StringExtensions.Left(poznamka, 999);
            using (SqlPrikaz.CreateConnectionWithTrans())
            {
                try
                {
                    DateTime obdobi = new DateTime(datum_od.Value.Year, datum_od.Value.Month, 1);
                    DateTime obdobi_do = new DateTime(datum_do.Value.Year, datum_do.Value.Month, 1);
                    verze = SqlPrikaz.ExecuteScalarInt32("select max(verze) from workfl_body where id_poz=" + id_poz.ToString(), 0) + 1;
                    //
                    int id = UlozAbsenci(id_poz, verze, pul_dne, zbytek_hodin, datum_od, datum_do, poznamka, vyridit_do, obdobi, obdobi_do);
                    //
                    ParametryPrikazu p = new ParametryPrikazu();
                    p.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
                    p.Add(new VelmeZo("id", DbType.Int32, id));
                    // Runs inside the same transaction as the insert, so a failure leaves the
                    // previous version active.
                    SqlPrikaz.ExecuteNonQuery("update workfl_body set archiv='a' where id_poz=@id_poz and id<>@id", true, p);
                    //
                    SqlPrikaz.Commit();
                }
                catch
                {
                    SqlPrikaz.Rollback();
                    throw;
                }
            }
		}

        /// <summary>
        /// Inserts one body row and then stores the hour remainder for the request; returns the new
        /// row id. A blank half-day value is stored as null, and any value other than "a" or "d"
        /// raises ArgumentException before anything is written.
        /// </summary>
        public static int UlozAbsenci(int id_poz, int verze, String pul_dne, decimal? zbytek_hodin, DateTime? datum_od, DateTime? datum_do, String poznamka, DateTime? vyridit_do, DateTime obdobi, DateTime obdobi_do)
        {
            if (pul_dne.SafeTrim() == "")
                pul_dne = null;
            if (pul_dne != null && pul_dne != "a" && pul_dne != "d")
                throw new ArgumentException("Neplatná hodnota v parametru pul_dne :" + pul_dne);
            // The {0} in the id position is not filled here. The string goes to InsertWithSerial
            // with the table and key column names, and its return value is used as the new row id.
            // The write date is today and the writer is the current user's personal number.
            String sqlPri = "insert into workfl_body (id, id_poz, verze, datum_od, datum_do, " +
                            " pul_den, duvod, vyridit_do, obdobi, obdobi_do, datum, zapsal) values(" +
                            "{0},@id_poz,@verze,@datum_od,@datum_do,@pul_dne,@poznamka,@vyridit_do,@obdobi,@obdobi_do,@dnes,@os_cislo)";
            ParametryPrikazu par = new ParametryPrikazu();
            par.Add(new VelmeZo("id_poz", DbType.Int32, id_poz));
            par.Add(new VelmeZo("verze", DbType.Int32, verze));
            par.Add(new VelmeZo("datum_od", DbType.Date, datum_od));
            par.Add(new VelmeZo("datum_do", DbType.Date, datum_do));
            par.Add(new VelmeZo("pul_dne", DbType.String, pul_dne));
            par.Add(new VelmeZo("poznamka", DbType.String, poznamka));
            par.Add(new VelmeZo("vyridit_do", DbType.Date, vyridit_do));
            par.Add(new VelmeZo("obdobi", DbType.Date, obdobi));
            par.Add(new VelmeZo("obdobi_do", DbType.Date, obdobi_do));
            par.Add(new VelmeZo("dnes", DbType.Date, System.DateTime.Today.Date));
            par.Add(new VelmeZo("os_cislo", DbType.Decimal, Globals.OsCisloAktUser));
            int id = SqlPrikaz.InsertWithSerial(sqlPri, "workfl_body", "id", true, par);
            //
            ZbytekHodinZapis(id_poz, zbytek_hodin);
            return id;
        }

        /// <summary>
        /// Stores the remainder per request, not per body version, so it is shared by all versions
        /// of a request.
        /// </summary>
        public static void ZbytekHodinZapis(int id_pozadavku, decimal? zbytek_hodin)
        {
            workfl_hodnoty.Save(id_pozadavku, "zbytek_hodin", zbytek_hodin, true);
        }

        /// <summary>
        /// Reads the value written by ZbytekHodinZapis; null means no hour remainder was entered.
        /// </summary>
        public static decimal? ZbytekHodinRetrieve(int id_pozadavku)
        {
            return workfl_hodnoty.GetDecimalN(id_pozadavku, "zbytek_hodin");
        }

        /// <summary>
        /// Zápis do docházky
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="poz"></param>
        public void zapsat(object sender, Str_pozadavek poz)
        {
            // Writes for the request's own person. With parameter Split "a", it repeats the write
            // for each number returned by OsCislaSeStejnymiRC, setting the header's personal
            // number before each call. That assignment stays on the passed request object, which
            // afterwards holds the last number written.
            _zapisProOsCislo(sender, poz);
            if (Parametry.ParametrCti("Split") == "a")
            {
                // osCislaSeStejnymiRC vrací seznam aktuální a podřízené os. číslo (ale pozadavek.Hlavicka.osCislo se nezměnilo !!!!!!
                foreach (decimal os in Funkce.Pracovnici.OsCislaSeStejnymiRC(poz.Hlavicka.os_cislo))
                {
                    poz.Hlavicka.os_cislo = os;
                    _zapisProOsCislo(sender, poz);
                }
            }
        }

        private static void _zapisProOsCislo(object sender, Str_pozadavek poz)
        {
            // What happens depends on parameter DovolSchvaleno: "d" writes into attendance, "a"
            // and "e" hand over to Pozadavek.ZapisMimoDochazku with code 521, and any other value
            // writes nothing.
            string parDovol = Parametry.ParametrCti("DovolSchvaleno");
            DateTime ObdobiKopiedelnihoMesice = poz.TeloPozadavku.datum_od.Value;
            decimal? zbytek_hodin = ZbytekHodinRetrieve(poz.Hlavicka.id_poz);

            // First day of the start month, used as the period for the half-day shift lookup and
            // the out-of-attendance write.
            ObdobiKopiedelnihoMesice = new DateTime(ObdobiKopiedelnihoMesice.Year, ObdobiKopiedelnihoMesice.Month, 1);
            //
            if (parDovol == "d")
            {
                // Skips the write when attendance transfer is not to be done for this person and
                // contract.
                if (!Dochazka.PrenosDochazky.ProvadetPrenos(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value))
                    return;
                //
                if (ParametryDochazky.DochazkaD4)
                {
                    // The D4 attendance path uses code 521, mapped through the code list entry
                    // with Ident 521 except for one specific customer; the request itself is
                    // passed to ZapisD4.
                    int mzdovy = 521;
                    if (!Zakaznik.IsCurrent("ELTAVEL_GROUP"))
                    {
                        mzdovy = Globals.DchKody.Polozky.FirstOrDefault(aa => aa.Ident == 521)?.Vyr_kod ??521;
                    }
                    var mt = new AlriDor.Dochazka.D4.DochazkaD4(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value, poz.TeloPozadavku.datum_od.Value);
                    mt.LoadParametrsZam();
                    mt.ZapisD4(poz, mzdovy, null);
                }
                else
                {
                    StrKalendarDen d = new StrKalendarDen();
                    List<StrKalendarDen> l = new List<StrKalendarDen>();
                    // A half-day request writes only the start date, with half of that day's shift
                    // hours. When the day has no hours nothing is written.
                    if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                    {
                        var pbl = PracdnySvatky.Get(poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_od.Value, ObdobiKopiedelnihoMesice, poz.Hlavicka.cislo_pom);
                        if (pbl.Prhod != null && pbl.Prhod > 0)
                        {
                            d = new StrKalendarDen();
                            d.Kod = Globals.DchKody.KodDovolPulDen;
                            // Falls back to 5211 when no half-day code is configured.
                            if (d.Kod == 0)
                                d.Kod = 5211;
                            d.Hodiny = (decimal)(pbl.Prhod / 2);
                            l.Add(d);
                            StrDelkySmen de = new StrDelkySmen();
                            var bp = PracdnySvatky.Get(poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_od.Value, new DateTime(poz.TeloPozadavku.datum_od.Value.Year, poz.TeloPozadavku.datum_od.Value.Month, 1), poz.Hlavicka.cislo_pom);
                            // The first day's shift details go along with the insert when the
                            // lookup returned any day; otherwise an empty StrDelkySmen is passed.
                            if (bp.Ddny.Count > 0)
                                de = bp.Ddny[0];

                            if (poz.Hlavicka.cislo_pom != null)
                                Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom, poz.TeloPozadavku.datum_od.Value, l, de);
                            else
                                Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.TeloPozadavku.datum_od.Value, l, de);
                            return;
                        }
                    }
                    else
                    {
                        if (poz.TeloPozadavku.datum_do == null)
                            poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od;
                        //
                        foreach (DateTime odDneZ in VsechnaObdobiVRozsahu(poz.TeloPozadavku.datum_od.Value, poz.TeloPozadavku.datum_do.Value))
                        {
                            DateTime od_DneZ = poz.TeloPozadavku.datum_od.Value;
                            DateTime do_DneZ = poz.TeloPozadavku.datum_do.Value;
                            if (od_DneZ > odDneZ.PosledniDen() || do_DneZ < odDneZ) continue;
                            if (od_DneZ < odDneZ) od_DneZ = odDneZ;
                            if (do_DneZ > odDneZ.PosledniDen()) do_DneZ = odDneZ.PosledniDen();
                            PracdnySvatky p = new PracdnySvatky(poz.Hlavicka.os_cislo, (short)poz.Hlavicka.cislo_pom, od_DneZ, do_DneZ, true);
                            StrPracdnySvatky pb = p.Get();
                            // The hour remainder replaces the length of the first day in each
                            // month's chunk. Days then get the remainder code from GetKodProZbytek
                            // instead of the whole-day code.
                            if (zbytek_hodin != null && zbytek_hodin > 0)
                            {
                                StrDelkySmen a = pb.Ddny[0];
                                a.Delka = zbytek_hodin;
                                pb.Ddny[0] = a;
                            }

                            foreach (StrDelkySmen pd in pb.Ddny)
                            {
                                l.Clear();
                                if (pd.Delka > 0 && !pd.Svatek) // svátky se nezapisují, v klázncích není dovolená zaznamenana
                                {
                                    if (zbytek_hodin != null && zbytek_hodin > 0)
                                    {
                                        d.Kod = GetKodProZbytek().Value;
                                        d.Hodiny = (decimal)pd.Delka;
                                        l.Add(d);
                                    }
                                    else
                                    {
                                        // Falls back to 521 when no whole-day code is configured.
                                        d.Kod = Globals.DchKody.KodDovolCelyDen;
                                        if (d.Kod == 0)
                                            d.Kod = 521;
                                        d.Hodiny = (decimal)pd.Delka;
                                        l.Add(d);
                                    }
                                    // Entries with the same code on that day are removed before
                                    // inserting, so writing the same request again does not add
                                    // duplicates.
                                    Dch_Casy.DbDelete(poz.Hlavicka.os_cislo, pd.Datum, (short)d.Kod, poz.Hlavicka.cislo_pom);
                                    Dch_Casy.DbInsertZPozadavku(poz.Hlavicka.id_poz, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom, pd.Datum, l, pd);
                                }
                            }
                            // Reports a change for the month so attendance for that period is
                            // recomputed; the overload depends on whether a contract is known.
                            if (poz.Hlavicka.cislo_pom == null)
                                Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, odDneZ, true);
                            else
                                Dch_Casy.ZmenaVCase(poz.Hlavicka.os_cislo, Convert.ToInt16(poz.Hlavicka.cislo_pom), odDneZ, true);
                        }
                    }
                }
            }
            else if (parDovol == "a" || parDovol == "e")
                Pozadavek.ZapisMimoDochazku(sender, poz, 521, parDovol, ObdobiKopiedelnihoMesice);
        }

        /// <summary>
        /// Gives the attendance code for an hour-remainder entry. It is only meaningful when
        /// DovolSchvaleno is "d", and in that mode a missing configured code raises a
        /// NoticeException asking for one to be set up. In any other mode it returns null.
        /// </summary>
        public static int? GetKodProZbytek()
        {
            if (Parametry.ParametrCti("DovolSchvaleno") == "d")
            {
                if (ParametryDochazky.ZBYTEK_HODIN_DOVOLENE_KOD != null)
                    return ParametryDochazky.ZBYTEK_HODIN_DOVOLENE_KOD.Value;
                else
                    throw new NoticeException(ReadGlobalResource.ZmenaTextu("[%Dovolenou nelze zapsat do docházky, v číselníku docházkových kódů je potřeba mít kód s 'identifikací' 'dovolená' a se 'způsobem zadávání' 'Hodiny a minuty'.  Požádejte správce systému aby jej doplnil.%]"));
            }
            return null;
        }
        public void smazat_plan(object sender, Str_pozadavek poz)
        {
            // Both dates must be present. The planned shift entries for the codes returned for
            // "dovolena" are removed over the range for this person and contract.
            DateTime datum_od = poz.TeloPozadavku.datum_od.Value;
            DateTime datum_do = poz.TeloPozadavku.datum_do.Value;
            var kody = Dochazka.PlanovaniSmen.GetDochKody("dovolena");
            Dochazka.PlanovaniSmen.DeleteRange(datum_od, datum_do, new List<Dochazka.PlanovaniSmen.os_c_key>() { new Dochazka.PlanovaniSmen.os_c_key(poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom.Value) }, kody);
        }

        /// <summary>
        /// Výpočet akcí které se dají provést
        /// </summary>
        public override List<Str_workfl_akce> PropertiesAkce
        {
            get
            {
                // Adds two executable actions named exactly like the zapsat and smazat_plan
                // methods of this class, ahead of the base actions.
                Str_workfl_akce a = new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "zapsat" };
                List<Str_workfl_akce> l = new List<Str_workfl_akce> { a };
                l.Add(new Str_workfl_akce { Typ = Workfl_akce_typy.exe, Akce = "smazat_plan" });
                l.AddRange(base.PropertiesAkce);
                return l;
            }
        }

        /// <summary>
        /// Určuje počet fází zpracování
        /// </summary>
        /// <returns></returns>
        public override int pocFazi()
        {
            // Requests of this type have one processing phase.
            return 1;
        }


        protected override TMailBody _createMailBodySetProperties(ref String subject, Str_pozadavek poz, VariantaMailu var)
        {
            // Resource keys are translated once; the branches below use them by index, so the
            // order of this array must not change.
            String[] s = {"[%KS Portál%]", "[%Žádost o dovolenou%]", "[%Půl dne%]", "[%Žádám o schválení%]", "[%Žádám o schválení dovolené v termínu%]",
                          "[%Schválení požadavku%]", "[%Zamítnutí požadavku%]", "[%Vaše žádost o dovolenou v termínu%]", "[%byla schválena%]", "[%byla zamítnuta%]",
                          "[%_Diskuse%]", "[%Žádost o opravu%]", "[%prosím opravit%]", "[%Stornování požadavku%]", "1.[%polovina směny%]", "2.[%polovina směny%]",
                          "[%zbytek hodin%]"};
            for (int i = 0; i < s.Length; i++)
                s[i] = ReadGlobalResource.ZmenaTextu(s[i]);
            //
            subject = s[0] + ": " + s[1];
            //
            String Pozadavek = s[1];
            TMailBody tmb = new TMailBody(Pozadavek, poz.Hlavicka.os_cislo, poz.Hlavicka.cislo_pom);
            String datum;
            // The date text is one date or "from-to."; a stored hour remainder takes priority over
            // the half-day suffix.
            if (poz.TeloPozadavku.datum_do != null)
                datum = poz.TeloPozadavku.datum_od.Value.ToString("d") + "-" + poz.TeloPozadavku.datum_do.Value.ToString("d") + ".";
            else
                datum = poz.TeloPozadavku.datum_od.Value.ToString("d");
            //
            decimal? zbytek_hodin = ZbytekHodinRetrieve(poz.Hlavicka.id_poz);
            if (zbytek_hodin != null)
                datum += " (" + s[16] + " " + ((decimal)zbytek_hodin).ToString("N2") + ") ";
            else if (poz.TeloPozadavku.pul_den == "a")
                datum += " (" + s[2] + ", " + s[14] + ") ";
            else if (poz.TeloPozadavku.pul_den == "d")
                datum += " (" + s[2] + ", " + s[15] + ") ";
            //
            tmb.Pozadavek = Pozadavek + ": " + datum;
            //
            if (poz.ProcesStav.stav == "novy" || poz.ProcesStav.stav.Contains("opraven"))
            {
                tmb.Udalost = s[3];
                tmb.Detail = s[4] + " " + datum + ".";
            }
            else if (poz.ProcesStav.stav.Contains("storno"))
            {
                tmb.Udalost = s[13];
                tmb.Detail = s[4] + " " + datum + ".";
            }
            else if (poz.ProcesStav.stav.Contains("schvalen"))
            {
                tmb.Udalost = s[5];
                tmb.Detail = s[7] + " " + datum + " " + s[8] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("zamitnut"))
            {
                tmb.Udalost = s[5];
                tmb.Detail = s[7] + " " + datum + " " + s[9] + ".";
            }
            else if (poz.ProcesStav.stav.Contains("opravit"))
            {
                tmb.Udalost = s[11];
                tmb.Detail = s[7] + " " + datum + " " + s[12] + ".";
            }
            else if (poz.ProcesStav.stav == "diskuse")
            {
                // For a discussion the message text is the process row's reason and no note is
                // added.
                tmb.Udalost = s[10];
                String duvod = SqlPrikaz.ExecuteScalarString("select duvod from workfl_proc where id=" + poz.ProcesStav.id.ToString(), "");
                if (string.IsNullOrEmpty(duvod))
                    duvod = "";
                tmb.Detail = duvod;
            }
            else
                tmb.Udalost = "";
            //
            if (poz.ProcesStav.stav == "diskuse")
                tmb.Poznamka = "";
            else
            {
                // Other states carry the body note and the state-change reason.
                tmb.Poznamka = workfl_body.GetDuvod(poz.ProcesStav.id_poz);
                tmb.Duvod = ZmenaStavuDuvod(poz.ProcesStav.id);
            }
            //
            return tmb;
        }

        /// <summary>
        /// Vytaoření textu požadavku
        /// </summary>
        public override string BuildPozadavekText(int id_poz)
        {
            // získání dat
            DataTable data = this.Retrieve(id_poz);
            // Builds the text from Retrieve, which also sets this instance's IdPoz and _stav.
            // pulDen is "a" whenever a half-day value is present. zbytek_k_cerpani is nonzero only
            // for single-day requests where the remaining-hours field is shown.
            DateTime? dat_od = null;
            if (!data.Rows[0]["datum_od"].Equals(DBNull.Value))
                dat_od = (DateTime)data.Rows[0]["datum_od"];
            DateTime? dat_do = null;
            if (!data.Rows[0]["datum_do"].Equals(DBNull.Value))
                dat_do = (DateTime)data.Rows[0]["datum_do"];
            string pulDen = "";
            if (!data.Rows[0]["pul_dne"].Equals(DBNull.Value) && Convert.ToBoolean(data.Rows[0]["pul_dne_checked"]))
                pulDen = "a";
            decimal? zbytek = data.Rows[0]["zbytek_k_cerpani"].SafeDecimal();
            //
            return BuildPozadavekText(dat_od, dat_do, pulDen,zbytek );
        }

        /// <summary>
        /// Vytaoření textu požadavku
        /// </summary>
        public static string BuildPozadavekText(DateTime? dat_od, DateTime? dat_do, string pulDen, decimal? adc_zbytek)
        {

            // Formats "dd.MM.yyyy", adds "-dd.MM.yyyy" only when the end differs from the start,
            // then at most one suffix: a half-day marker, or else the hours. Example: equal dates,
            // pulDen "" and 3.5 hours give the date followed by "-3.50 [%hodin%]". pulDen must not
            // be null, since it is trimmed.
            string novyText = "";
            if (dat_od.HasValue)
                novyText = dat_od.Value.ToString("dd.MM.yyyy");
            //
            if (dat_do.HasValue && !string.IsNullOrEmpty(novyText))
            {
                if (dat_od != dat_do)  // musí být různé
                    novyText += "-" + dat_do.Value.ToString("dd.MM.yyyy");
            }

            if (pulDen.Trim() == "a")
                novyText += "-1. [%pol. směny%]";
            else if (pulDen.Trim() == "d")
                novyText += "-2.[%pol. směny%]";
            else if (adc_zbytek.HasValue)
                novyText += "-" + ((decimal)adc_zbytek).ToString("N2") + " [%hodin%]";

            //
            return novyText;
        }

        /// <summary>
        /// Smazání požadavku
        /// </summary>
        public override void Delete(Int64 poz_id)
        {
            //
            base.Delete(poz_id);
            //
            workfl_hl whl = new workfl_hl();
            workfl_body whb = new workfl_body();
            // Header and body are loaded after the base deletion has run.
            Str_workfl_hl phl = whl.NaplnStrukturu((int)poz_id);
            Str_workfl_body pb = whb.NaplnStrukturu((int)poz_id);
            DateTime dat_do;
            if (pb.datum_do == null)
                dat_do = pb.datum_od.Value;
            else
                dat_do = pb.datum_do.Value;
            dat_do = dat_do.NasledujiciDen();

            // Removes what zapsat wrote, according to the same parameter: attendance entries tied
            // to the request id for "d". For "e" it removes roster entries or external absence
            // records, depending on Pozadavekstabs.ZapisSmenovnice.
            var parDovol = Parametry.ParametrCti("DovolSchvaleno");
            if (parDovol == "d")
            {
                Dch_Casy.DbDeleteBezDoplneni(phl.os_cislo, Convert.ToInt32(poz_id));
            }
            else if (parDovol == "e")
            {
                if (Pozadavekstabs.ZapisSmenovnice )
                {
                    ZakSpec.Smenovnice.DeletePodleIdPoz(poz_id);
                }
                else
                {
                    ex_absence.Delete((int)poz_id);
                }
            }
        }

        /// <summary>
        /// Rozšíření ignorovaných položek
        /// </summary>
        protected override System.Data.DataTable PropertiesUNFillImplicit(System.Data.DataTable table)
        {
            // Adds one ignorable item after the base rows: the contract selector's Visible
            // property, with values true/false.
            base.PropertiesUNFillImplicit(table);
            var r = table.Rows.Add();
            r["polozka"] = "VyberPomeru";
            r["vlastnost"] = "Visible";
            r["hodnoty"] = "true/false";
            return table;
        }

		public override void ZmenaStavuRouter(object sender, Str_pozadavek poz)
		{
            // After the base handling, records the request as one workfl_absence per calendar
            // month of its range, all inserted together. A missing end date is set to the start
            // date on the passed request itself.
            base.ZmenaStavuRouter(sender, poz);
            if (poz.TeloPozadavku.datum_do == null)
                poz.TeloPozadavku.datum_do = poz.TeloPozadavku.datum_od.Value;
            DateTime od = poz.TeloPozadavku.datum_od.Value;
            DateTime @do = poz.TeloPozadavku.datum_do.Value;
            //
            short POM = Convert.ToInt16(poz.Hlavicka.cislo_pom);
            List<workfl_absence> lwa = new List<workfl_absence>();
            foreach (var db in Funkce.F_DateTime.SplitByMonth(od, @do))
            {
                od = db.Item1;
                @do = db.Item2;
                // Shift data for this month's part only, giving working days (Prac) and hours
                // (Prhod).
                StrPracdnySvatky b = PracdnySvatky.Get(poz.Hlavicka.os_cislo, POM, od, @do);
                //
                decimal? zbytek_hodin = ZbytekHodinRetrieve(poz.Hlavicka.id_poz);
                //
                workfl_absence wa = new workfl_absence();
                // vyplnit workfl_absence
                wa.os_cislo = poz.Hlavicka.os_cislo;
                wa.cislo_pom = POM;
                wa.dat_od = od;
                wa.dat_do = @do;
                wa.cas_od = od;
                wa.cas_do = @do;
                wa.mzd_kod = 521;
                // Uses the first attendance code mapped to code 521, if any.
                List<int> dch_kody = Ciselniky.CisDchKody.GetDochKodyZeMzdoveho((int)wa.mzd_kod);
                if (dch_kody.Count > 0)
                    wa.dch_kod = dch_kody[0];
                wa.dny = 0;
                wa.id_poz = poz.Hlavicka.id_poz;
                // Amounts: an hour remainder gives those hours and days = hours / Prhod (3 hours
                // over 8 gives 0.375). A half day gives half of days and hours, otherwise the full
                // values. doba is the hours in whole minutes, for example 3.75 hours gives 225.
                if (zbytek_hodin > 0)
                {
                    wa.hodiny = (decimal)zbytek_hodin;
                    wa.dny = 0;
                    if (b.Prhod > 0)
                        wa.dny = (decimal)(zbytek_hodin / b.Prhod);
                }
                else if (poz.TeloPozadavku.pul_den == "a" || poz.TeloPozadavku.pul_den == "d")
                {
                    wa.dny = (decimal)b.Prac / 2;
                    wa.hodiny = (decimal)b.Prhod / 2;
                }
                else
                {
                    wa.dny = (decimal)b.Prac;
                    wa.hodiny = (decimal)b.Prhod;
                }
                wa.doba = System.Convert.ToInt32(Math.Round(wa.hodiny * 60, 0));
                wa.stav = poz.ProcesStav.stav;
                wa.sys_stav = poz.ProcesStav.sys_stav;
                wa.popis = WorkflowProces.GetStavText(poz.Hlavicka.id_poz, wa.stav, poz.ProcesStav.faze);
                wa.workfl_proc_id = poz.ProcesStav.id;
                lwa.Add(wa);
            }
            
            workfl_absence.Insert(lwa);
		}

        public override ValidacePozadavku Validate(string stav)
        {
            // Adds the date-rule message for an already stored request. The target state must
            // exist among the workflow's current states, because its system state is taken from
            // the first match. The data is read through a new instance, so this instance's IdPoz
            // and _stav are left as they are, and no hour remainder is passed.
            ValidacePozadavku vp = base.Validate(stav);
            if (IdPoz > 0)
            {
                WorkflowMaster wfm = new WorkflowMaster(IdPoz, "dovol");
                string sys_stav = wfm.StavyAkt.Stavy.Where(aa => aa.stav == stav).FirstOrDefault().sys_stav;
                System.Data.DataTable dt = new Pozadavekdovol().Retrieve(IdPoz);
                decimal os_cislo = Convert.ToDecimal(dt.Rows[0]["os_cislo"]);
                short cislo_pom = Convert.ToInt16(dt.Rows[0]["cislo_pom"]);
                DateTime datum_od = Convert.ToDateTime(dt.Rows[0]["datum_od"]);
                DateTime datum_do = Convert.ToDateTime(dt.Rows[0]["datum_do"]);
                string puldne = Convert.ToString(dt.Rows[0]["pul_dne"]);
                vp.AddErrorMessage(GetValidaceMessage(false, os_cislo, cislo_pom, IdPoz, datum_od, datum_do, puldne, null, sys_stav));
            }
            return vp;
        }

        public static string GetValidaceMessage(bool insert, decimal os_cislo, short cislo_pom, int pozId, DateTime ad_od, DateTime ad_do, string puldne, decimal? zbytekHodin, string sys_stav)
        {
            // Returns the first failing check's message, or an empty string. System state "s"
            // skips everything. Continuation, overlap, planning calendar and balance checks apply
            // only to inserts or a non-empty system state; date, contract, sequence, attendance
            // and closed-month checks always run.
            if (sys_stav == "s")
                return string.Empty;

            if ((sys_stav != "s" && !string.IsNullOrEmpty(sys_stav)) | insert)
            {
                string pov = Pozadavek.PovolenoPokracovani(ad_od, pozId, os_cislo);
                if (!string.IsNullOrEmpty(pov))
                    return pov;
            }
            //
            if (ad_od == new DateTime())
                return ReadGlobalResource.ZmenaTextu("[%Datum od musí být zadán%]");
            // Date rules: a start date is required, the start must not be after the end, both
            // dates must be in the same year, and with DovolenaV1mesici "a" also in the same
            // month.
            if (ad_od > ad_do)
                return ReadGlobalResource.ZmenaTextu("[%Datum od je větší než datum do, nelze pokračovat%]");
            if (ad_od.Year != ad_do.Year)
                return ReadGlobalResource.ZmenaTextu("[%O dovolenou lze žádat jen v rámci jednoho roku. Dovolenou na další rok zadejte dalším požadavkem.%]");
            if (Parametry.ParametrCti("DovolenaV1mesici") == "a" && ad_od.Date.PrvniDen() != ad_do.Date.PrvniDen())
                return ReadGlobalResource.ZmenaTextu("[%O absenci lze žádat jen v rámci jednoho měsíce. Dovolenou na další měsíc zadejte dalším požadavkem.%]");
            // The contract must be valid on both the first and the last day.
            if (!Funkce.Prac_pom.PlanostPomeru(os_cislo, cislo_pom, ad_od))
                return ReadGlobalResource.ZmenaTextu("[%Dovolená před nástupem, nelze pokračovat%]");
            if (!Funkce.Prac_pom.PlanostPomeru(os_cislo, cislo_pom, ad_do))
                return ReadGlobalResource.ZmenaTextu("[%Konec dovolené po konci prac. poměru, nelze pokračovat%]");
            //
            if ((sys_stav != "s" && !string.IsNullOrEmpty(sys_stav)) | insert)
            {
                // Maps the request to the duration markers of GetIntervalyDoby: -1 whole shift, -2
                // first half, -3 second half, otherwise the remainder in minutes (2.5 hours gives
                // 150). Half day wins over a remainder.
                int z = 0;
                int doba = -1;
                if (puldne == "a")
                    doba = -2;
                else if (puldne == "d")
                    doba = -3;
                else if (zbytekHodin > 0)
                    doba = (int)(zbytekHodin * 60);
                if (!Pozadavek.PrekrivajiciPozadavky(pozId, 0, "dovol", os_cislo, cislo_pom, ad_od, ad_do, doba, null, null))   
                    z = 1;
                if (z > 0)
                {
                    return ReadGlobalResource.ZmenaTextu("[%Překrývající požadavky, nelze pokračovat%]");
                }
                //
                if (!Pozadavek.PlanovaciKalendarExists(ad_od.Year, os_cislo))
                    return ReadGlobalResource.ZmenaTextu("[%Nelze pokračovat. Kontaktujte mzdovou účetní. Nevyplněn plánovací kalendář pro následující rok%]");
                //
                #region Validace dostupných volno
                DateTime obd_posl_cerpani_mezd = new DateTime();
                decimal zbyvajici_hodiny = 0; 
                decimal zbyvajici_dny = 0;
                decimal zustatek_pozadavky_hodiny = 0;
                decimal zustatek_pozadavky_dny = 0;
                decimal schvaleno_pozadavky_hodiny = 0;
                decimal schvaleno_pozadavky_dny = 0;
                decimal zazadano_pozadavky_hodiny = 0;
                decimal zazadano_pozadavky_dny = 0;
                StrDovolena strDov = new StrDovolena();

                // Balance after all listed requests; passing pozId lets the calculation tell which
                // request is being checked.
                DovolenaZustatek(pozId, os_cislo, cislo_pom, ad_od, ref zbyvajici_hodiny, ref zbyvajici_dny, ref zustatek_pozadavky_hodiny, ref zustatek_pozadavky_dny, ref obd_posl_cerpani_mezd, ref strDov,
                    ref schvaleno_pozadavky_hodiny, ref schvaleno_pozadavky_dny, ref zazadano_pozadavky_hodiny, ref zazadano_pozadavky_dny, "pozadavek");
                
                Funkce.Dovolena.Jednotky jednotky;
				jednotky = (strDov.Dov21Hod == "a") ? Funkce.Dovolena.Jednotky.Hodina : Funkce.Dovolena.Jednotky.Den;

                decimal hod = 0, dny = 0;
				StrPracdnySvatky pr = new StrPracdnySvatky();
				if (jednotky == Funkce.Dovolena.Jednotky.Hodina)
                {
                    // Hours mode: the requested amount is the range's shift hours, with days
                    // counted as non-holiday days. Day mode uses the working-day count; its period
                    // takes ad_do's month with ad_od's year, which is consistent because the year
                    // check above already passed.
                    pr = PracdnySvatky.Get(os_cislo, cislo_pom, ad_od, ad_do, new DateTime(ad_od.Year, ad_od.Month, 1));
                    if (pr.Prhod != null)
                    {
                        hod = (decimal)pr.Prhod;
                        dny = (decimal)pr.Ddny.Where(aa => aa.Svatek == false).Count();
                    }
                    else
                    {
                        hod = 0;
                        dny = 0;
                    }
                }
                else
                {
                    pr = Funkce.PracdnySvatky.Get(os_cislo, cislo_pom, ad_od, ad_do, new DateTime(ad_od.Year, ad_do.Month, 1));
                    if (pr.Prac != null)
                        dny = (decimal)pr.Prac;
                    else
                        dny = 0;
                }
                // Half-day requests count half the days and hours, for example 1 day of 7.5 hours
                // gives 0.5 and 3.75.
                if (puldne == "a" || puldne == "d")
                {
                    dny = (decimal)0.5 * dny;
                    hod = (decimal)0.5 * hod;
                }
                //
                if (Parametry.ParametrCti("BVaDovolKontrola").ToLower() == "a"&& !Funkce.Dovolena.ObrorenDays())
                {
                    // kontrola - započítám  benefitní volno do roku jako dostupné
                    // Benefitní volno v čerpání
                    decimal bvDne2 = (decimal)0;                    
                    BenefitniVolno bn = new BenefitniVolno(os_cislo, cislo_pom);
                    foreach (StrBenefitniVolno sb in bn.BenefitniVolnaInfo(false))
                    {
                        if (sb.Jednotka.ToString() != jednotky.ToString())
                            throw new NoticeException("Jednotky pro dovolenou a pro benefitní volno se musí shodovat. Pokud to nelze zajistit tak vypněte portálový parametr 'BVaDovolKontrola'");
                        if (sb.Zustatek != null)
                            bvDne2 += (decimal)sb.Zustatek;
                    }
                    if (jednotky == Funkce.Dovolena.Jednotky.Den)
                    {
                        zustatek_pozadavky_dny -= bvDne2;
                    }
                    else
                    {
                        zustatek_pozadavky_hodiny -= bvDne2;
                    }                    
                }
                //
                bool chybaPrecerpani = dny > zustatek_pozadavky_dny; // pro den  nebo půldne
                if ((ChybaPrecerpani(dny, zustatek_pozadavky_dny, zustatek_pozadavky_hodiny, zbytekHodin, pr) && jednotky == Funkce.Dovolena.Jednotky.Hodina) || chybaPrecerpani && (jednotky == 0))
                {
                    if (strDov.Dov21Hod == "a")
                    {
                        if (zbytekHodin != null && zbytekHodin > 0)
                        {
                            // Hours mode reports hours, and days too when no remainder was
                            // requested; day mode reports days with one decimal.
                            return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} hodin.  {1} hodiny %].", zustatek_pozadavky_hodiny.ToString("N2"),((decimal)zbytekHodin).ToString("N2"));   
                        }
                        return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} hodin, {1} dnů. Zadáváte {2} dny, {3} hodiny %].", zustatek_pozadavky_hodiny.ToString("N2"), zustatek_pozadavky_dny.ToString("N2"), dny.ToString("N2"), hod.ToString("N2"));
                    }
                    return ReadGlobalResource.ZmenaTextu("[%Váš zbývající nárok je {0} dnů. Zadáváte {1}%].", zustatek_pozadavky_dny.ToString("N1"), dny.ToString("N1"));
                }
                // Rejects absence on a day without working time.
                if (!Pozadavek.AbsenceNaDenSFondem(os_cislo, cislo_pom, ad_od, ad_do, -1))
                {
                    return ReadGlobalResource.ZmenaTextu("[%Nelze žádat o absenci na volný den%]");
                }
                #endregion
            }

            // Sequence, attendance and closed-month checks run for every state; the attendance
            // check gets "c" for whole days and "p" with the half for a half day.
            var vNavaznost = Pozadavekabsence.NavaznostWed(null, true, pozId, os_cislo, cislo_pom, ad_od, ad_do);
            if (!string.IsNullOrEmpty(vNavaznost))
                return vNavaznost;

            var vDochazka = Pozadavekabsence.KontrolaPozadavkuProtiDochazce(os_cislo, cislo_pom, ad_od, ad_do, null, pozId, string.IsNullOrEmpty(puldne) ? "c" : "p", puldne,null);
            if (!string.IsNullOrEmpty(vDochazka))
                return vDochazka;

            if (Pozadavekdochazka.IsUzavrenaProPozadavky(pozId, os_cislo, cislo_pom, ad_od.PrvniDen().Date))
                return ReadGlobalResource.ZmenaTextu("[%Docházka již byla potvrzena, nelze pokračovat%]");

            return string.Empty;
        }

        private static bool ChybaPrecerpani(decimal zadano_nyni_dny, decimal zbyv_bez_poz_dny, decimal zbyv_bez_poz_hodiny, decimal? zbytek_hodin, StrPracdnySvatky pr)
        {
            // Decides overdraft in hours mode. A requested remainder compares its hours directly.
            // Exactly half a day passes while half a day remains, and otherwise compares half the
            // shift hours. In other cases the non-holiday days beyond the whole remaining days are
            // summed, with the first of them halved when a half day remains, and compared with
            // remaining hours.
            if (zbytek_hodin > 0)
            {
                return zbytek_hodin > zbyv_bez_poz_hodiny;
            }

            if (zadano_nyni_dny == (decimal)0.5)
            {
                if (zbyv_bez_poz_dny >= (decimal)0.5)
                    return false;
                else
                    return (pr.Prhod.GetValueOrDefault() / 2) > zbyv_bez_poz_hodiny;
            }
            else
            {
                // Worked example: 5 non-holiday days of 8 hours, 5 days requested, 2.5 days and 20
                // hours left. zad becomes 2 and pulTest 0.5; the three days skipped past sum to 4
                // + 8 + 8 = 20, which is not over 20, so there is no overdraft. With 19 hours left
                // it is an overdraft.
                int zad = Convert.ToInt32(zadano_nyni_dny);
                var p = pr.Ddny.Where(aa => aa.Svatek == false).ToList();
                // When the range has no more non-holiday days than remain, there is no overdraft
                // whatever the hours.
                if (p.Count <= zbyv_bez_poz_dny)
                    return false;
                else if (p.Count > zbyv_bez_poz_dny)
                {
                    decimal pulTest = 0;
                    if (zbyv_bez_poz_dny < zad)
                    {
                        zad = (int)zbyv_bez_poz_dny;
                        if (zad != zbyv_bez_poz_dny)
                            pulTest = (decimal)0.5;
                    }

                    // Days covered by the whole remaining days are dropped; the remaining ones
                    // must fit into the hour balance.
                    var l = p.Skip(zad).ToList();
                    if (pulTest > 0 && l.Count > 0)
                    {
                        var a = l[0];
                        a.Delka = a.Delka * (decimal)0.5;
                        l[0] = a;
                    }
                    //
                    if (l.Sum(aa => aa.Delka) > zbyv_bez_poz_hodiny)
                        return true;
                    else
                        return false;
                }
                return true;
            }
        }
    }
}
