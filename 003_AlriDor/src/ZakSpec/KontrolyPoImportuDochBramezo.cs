/*
 * Produces a table of warning messages about imported attendance for the period in RetrieveArgs.
 * DataBind first calls _init, which fills the in-memory state: a per-employment cache of planned
 * shift funds in _fondy, all attendance times and monthly prtl_prescasy lengths in two lists, the
 * period's holidays, the fund code list and the employment list _pomery. DataBind then runs a
 * fixed sequence of SQL queries and LINQ passes over that state, and each finding becomes a row
 * through _vlozit with a literal message text. _vlozit drops rows for employments missing from
 * _pomery and fills in missing name and workplace through lookups. The monthly fund pass can
 * delete "nesplněn fond dne" rows that earlier passes added, so the order of the checks matters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Dochazka;
using AlriDor.Sestavy;
using AlriDor.Extensions;
using Itenso.TimePeriod;
using PlanovaciKalendar = AlriDor.Dochazka.PlanovaciKalendar;

namespace AlriDor.ZakSpec
{
    /// <summary>
    /// Varovné hlášky po importu docházky
    /// </summary>
    public class KontrolyPoImportuDochBramezo : SestavaParent
    {
        /// <summary>
        /// Cache keyed by the string "os_cislo_cislo_pom", holding boxed StrPracdnySvatky values.
        /// _naplKalendare fills it and _get_pracdny_svatky reads it. _init creates it, so it stays
        /// null if no run has got past the default-date check. DataBind clears it before the Bank
        /// Holiday, night supplement and limit passes, none of which read it.
        /// </summary>
        private Dictionary<string, object> _fondy;

        /// <summary>
        /// Every v_dch_casy row from the period start to the period end, with Minuty already
        /// converted by sf_cas_na_min(doba). Most of the LINQ checks in DataBind group this list by
        /// employment and day.
        /// </summary>
        List<Dch_c> _ist_data = new List<Dch_c>();
        /// <summary>
        /// One entry per prtl_prescasy row for the month. Only OsCislo, CisloPom and Minuty are
        /// set, and Kod and Datum keep their defaults. Only the "Čerpání NV bez tvorby" check reads
        /// it.
        /// </summary>
        List<Dch_c> _ist_fond_nad_cas = new List<Dch_c>();

        // Významné dny pro danou sestavu
        private PlanovaciKalendar _kal;
        /// <summary>
        /// Holidays of the period from PlanovaciKalendar.Svatky. They are turned into strings for
        /// the IN parameters, used to build the list of days before and after each holiday, and
        /// searched with IndexOf in the weekday Bank Holiday check, where a Datum matches only if
        /// it equals a holiday value exactly.
        /// </summary>
        private List<DateTime> _ist_svatky = new List<DateTime>();
        /// <summary>
        /// Codes whose minutes count toward meeting the fund. The weekly fund check and the daily
        /// na_nemoc totals behind the monthly check both filter _ist_data with this list.
        /// </summary>
        List<int> _kody_fondu = new List<int>();

        // Načteny pomocí Dch_uzaverka.PomeryProUzaverku
        List<OSC_POMER> _pomery = new List<OSC_POMER>();

        /// <summary>
        /// Period start and end as given to _init. _id_rok_od is 1 January of the start's year and
        /// serves as the start of the cumulative overtime total.
        /// </summary>
        DateTime _id_od;
        DateTime _id_do;
        DateTime _id_rok_od;

        /// <summary>
        /// The same three dates as strings in the "yyyy-MM-dd 000000" pattern. They are bound as
        /// DbType.String to the between filters on the cas column, which is compared as text.
        /// </summary>
        string _is_od;
        string _is_do;
        string _is_rok_od;

        /// <summary>
        /// 24960 minutes is 416 × 60. The yearly overtime query reports the amount over this limit
        /// in hours.
        /// </summary>
        const long _limit_416_hod = 24960;
        const long _limit_300_hod = 18000;

        /// <summary>
        /// Output columns. _vlozit writes all of them, but leaves datum as DBNull for messages
        /// about a whole month or week and leaves prac_str unset when neither the caller nor the
        /// lookup supplies one.
        /// </summary>
        public override SestavaSloupce GetSloupce()
        {
            return new SestavaSloupce
            {
                { "os_cislo", typeof(decimal) },
                { "cislo_pom", typeof(int) },
                { "jmeno", typeof(string) },
                { "prijmeni", typeof(string) },
                { "prac_str", typeof(string) },
                { "datum", typeof(DateTime) },
                { "zprava", typeof(string) }
            };
        }

        /// <summary>
        /// Prepares all state for one run. When ad_od is the default DateTime it returns before
        /// touching anything else, and DataBind then returns the table unchanged. Otherwise _fondy
        /// must be created before _naplKalendare adds to it, and _loadCasy and _pomery must be
        /// loaded before any check reads them.
        /// </summary>
        private void _init(DateTime ad_od, DateTime ad_do)
        {
            _id_od = ad_od;

            // The default-date test here is repeated in DataBind, which relies on _id_od having
            // been set first.
            if (_id_od == default(DateTime))
            {
                return;
            }

            _id_do = ad_do;
            // Example: a start in the middle of a year gives 1 January of that same year. The
            // query that checks against the 416-hour limit sums overtime from this date.
            _id_rok_od = new DateTime(_id_od.Year, 1, 1);

            // These strings are built once and reused as @cas_od and @cas_do in most of the
            // queries in DataBind.
            _is_od = _id_od.ToString("yyyy-MM-dd 000000");
            _is_do = _id_do.ToString("yyyy-MM-dd 000000");
            _is_rok_od = _id_rok_od.ToString("yyyy-MM-dd 000000");

            // A new dictionary each run. The Add calls in _naplKalendare would throw on a key left
            // over from an earlier run if the old one were kept.
            _fondy = new Dictionary<string, object>();
            // Loads one shift fund per employment active in the period. The LINQ checks and the
            // monthly fund loop then read it through _get_pracdny_svatky instead of querying per
            // row.
            _naplKalendare(_id_od, _id_do);
            _loadCasy(_id_od, _id_do);

            // _kal is kept in a field for the JeSvatekVcetneVikendoveho calls when the days around
            // holidays are built.
            _kal = new PlanovaciKalendar(_id_od);
            _ist_svatky = _kal.Svatky(_id_od, _id_do);

            // The comma-separated literal is split and parsed with int.Parse, which throws on any
            // entry that is not a plain integer. The resulting 17 codes are the ones counted
            // toward the fund.
            _kody_fondu = ("140,210,260,265,610,670,1315,1510,9990,9991,10020,10023,10024"
                    + ",9951,9956,9957,9958"
                )
                .Split(',')
                .Select(int.Parse)
                .ToList();

            // Every row passes through _vlozit, which discards it unless its os_cislo and
            // cislo_pom pair is in this list.
            _pomery = Dch_Uzaverka.PomeryProUzaverku(null, _id_od, null);
        }

        /// <summary>
        /// Fills both in-memory lists used by the LINQ checks. It must run before DataBind's passes
        /// over _ist_data and _ist_fond_nad_cas, and each call replaces the lists instead of
        /// appending to them.
        /// </summary>
        private void _loadCasy(DateTime ad_od, DateTime ad_do)
        {
            // 1/ Všechny časy vyňaté do _dch
            _ist_data = new List<Dch_c>();

            // Minutes are computed in the database by sf_cas_na_min. The ORDER BY only fixes the
            // list order; the later LINQ checks impose their own ordering.
            const string qry = @"select os_cislo, cislo_pom, kod, cas, dbo.sf_cas_na_min(doba) 
from v_dch_casy 
where cas between @cas_od and @cas_do 
order by os_cislo, cislo_pom, cas";
            ParametryPrikazu pars;

            pars = new ParametryPrikazu();
            pars.Add(
                new VelmeZo("cas_od", DbType.String,
                    ad_od.ToString("yyyy-MM-dd 000000")));
            pars.Add(
                new VelmeZo("cas_do", DbType.String,
                    ad_do.ToString("yyyy-MM-dd 000000")));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry, pars))
            {
                while (dr.Read())
                {
                    Dch_c dch = new Dch_c();
                    dch.OsCislo = dr.GetDecimal(0, 0.00M);
                    // A null cislo_pom or kod becomes -1, so such rows never match the code
                    // filters used later.
                    dch.CisloPom = dr.GetInt16(1, -1);
                    dch.Kod = dr.GetInt32(2, -1);
                    dch.Datum = (DateTime)dr.GetDateTimeFromString17(3);
                    dch.Minuty = dr.GetInt32(4, 0);

                    _ist_data.Add(dch);
                }
            }

            // 2/ Fond za období spojený s minutami z času. Vhodné pro dotazy na položky NV
            _ist_fond_nad_cas = new List<Dch_c>();

            // Lengths per employment for a single obdobi, the month of ad_od. No date is read, so
            // these entries support only per-employment totals.
            const string qry1 = @"select os_cislo, cislo_pom, delka 
  from prtl_prescasy
 where obdobi = @obdobi";

            pars = new ParametryPrikazu();
            // The parameter is ad_od.PrvniDen() rather than ad_od itself, so a start date inside a
            // month still selects that month's obdobi row.
            pars.Add(new VelmeZo("obdobi", DbType.Date, ad_od.PrvniDen()));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry1, pars))
            {
                while (dr.Read())
                {
                    Dch_c dch = new Dch_c();
                    dch.OsCislo = dr.GetDecimal(0, 0.00M);
                    dch.CisloPom = dr.GetInt16(1, -1);
                    dch.Minuty = dr.GetInt32(2, 0);

                    _ist_fond_nad_cas.Add(dch);
                }
            }
        }

        /// <summary>
        /// Convenience overload that wraps the two dates in RetrieveArgs and hands them to the
        /// inherited Retrieve(RetrieveArgs).
        /// </summary>
        public DataTable Retrieve(DateTime ad_od, DateTime ad_do)
        {
            var args = new RetrieveArgs();
            args.DatumOd = ad_od;
            args.DatumDo = ad_do;

            return Retrieve(args);
        }

        /// <summary>
        /// Runs every check in sequence and appends warnings to Table. Each block binds its own
        /// parameters, reads through a data reader or over _ist_data, and calls _vlozit per
        /// finding. Output order follows the order of the blocks, not the employee. The monthly
        /// fund block can delete earlier rows.
        /// </summary>
        protected override DataTable DataBind(RetrieveArgs args)
        {
            // Shift lengths (Delka) are multiplied by this to compare them with minutes. Example:
            // a Delka of 7.5 gives 450.
            const int qjs = 60;

            // Must come first: every later query reads _id_od, _id_do and the string forms that
            // _init sets.
            _init(args.DatumOd, args.DatumDo);

            // An empty start date yields the table as it is, with no checks run.
            if (_id_od == default(DateTime))
            {
                return Table;
            }

            string lc;
            ParametryPrikazu pars = new ParametryPrikazu();
            // Doplnit, když není v prac_pom fond

            const string qry_nf = @"select prac_pom.os_cislo, prac_pom.cislo_pom,prijmeni, jmeno, prac_pom.prac_str 
  from prac_pom, pracovnici 
 where prac_pom.typ_kal = 9 
   and prac_pom.os_cislo=pracovnici.os_cislo 
   and prac_pom.datum_nastupu<= @dat_do  
   and(prac_pom.datum_ukonc >= @dat_od or prac_pom.datum_ukonc is null) 
   and not exists(select * from indiv_kal_dny D where D.cis_rozvrhu = prac_pom.smena and D.kal_den >= @dat_od and D.kal_den <= @dat_do and D.pocet_hodin>0) 
 order by prac_pom.os_cislo " ;

            // qry_nf picks typ_kal 9 employments active in the period whose schedule, matched
            // through prac_pom.smena to indiv_kal_dny.cis_rozvrhu, has no day with pocet_hodin
            // above zero inside the period. Each one is reported without a date.
            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_nf, pars))
            {
                while (dr.Read())
                {
                    // Columns are read by position in the SELECT: os_cislo, cislo_pom, prijmeni,
                    // jmeno, prac_str. A null name becomes an empty string and is then looked up
                    // again in _vlozit.
                    _vlozit(
                        dr.GetDecimal(0, 0.00M),
                        dr.GetInt16(1, -1),
                        dr.GetString(2, "").Trim(),
                        dr.GetString(3, "").Trim(),
                        null,
                        "Není vygenerovaný fond",
                        dr.GetString(4, "").Trim()
                    );
                }
            }

            // Weekend days of the period. A separate PlanovaciKalendar instance, kal, is kept for
            // the working-day list needed further down.
            List<DateTime> vd = new PlanovaciKalendar(_id_od).VikendoveDny(_id_od, _id_do);
            PlanovaciKalendar kal = new PlanovaciKalendar(_id_od);

            // Weekend dates are turned into the same "yyyy-MM-dd 000000" text as the cas column,
            // so IN compares like with like.
            List<string> par_vd = vd
                .Select(aa => aa.Date.ToString("yyyy-MM-dd 000000"))
                .ToList();

            // The SQL returns codes in 10020–10024, 9990–9991 and 11170–11171 recorded on weekend
            // days. It does not filter on typ_kal; the C# branches below decide which rows become
            // warnings.
            const string qry_wd_nv = @"select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno, P.prac_str, P.typ_kal  
  from prac_pom P, dch_casy C, pracovnici R 
where P.os_cislo = C.os_cislo 
  and R.os_cislo=P.os_cislo 
  and P.cislo_pom = C.cislo_pom 
  and (C.kod between 10020 and 10024 or C.kod between 9990 and 9991 or kod between 11170 and 11171) 
 
  and P.datum_nastupu <=@dat_do 
  and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
  and C.cas IN (@vd) 
  and C.cas between @cas_od and @cas_do 
  and C.kod is not null 
order by P.os_cislo";

            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
            pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
            pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));
            // The whole string list is bound to the single @vd placeholder inside IN.
            pars.Add(new VelmeZo("vd", DbType.String, par_vd));

            // Normal, BT, Overtime weekday o víkendu
            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_wd_nv, pars))
            {
                while (dr.Read())
                {
                    // Column 7 is P.typ_kal and column 3 is C.kod. A null in either becomes 0.
                    var typ_kal = dr.GetInt32(7, 0);
                    var kod = dr.GetInt32(3, 0);
                    string hlaska = string.Empty;

                    // The first two ranges are skipped for typ_kal 9, but 11170–11171 is reported
                    // for any typ_kal. Example: kod 10021 with typ_kal 9 matches no branch, hlaska
                    // stays empty, and nothing is inserted.
                    if (kod >= 10020 && kod <= 10024 && typ_kal != 9)
                    {
                        hlaska = "Normal na víkend";
                    }
                    else if (kod >= 9990 && kod <= 9991 && typ_kal != 9)
                    {
                        hlaska = "Business Trip na víkend";
                    }
                    else if (kod >= 11170 && kod <= 11171)
                    {
                        hlaska = "Overtime weekday o víkendu";

                    }

                    // An empty hlaska means the row matched none of the three cases.
                    if (!string.IsNullOrEmpty(hlaska))
                    {
                        _vlozit(
                            dr.GetDecimal(0, 0.00M),
                            dr.GetInt16(1, -1),
                            dr.GetString(4, "").Trim(),
                            dr.GetString(5, "").Trim(),
                            dr.GetDateTimeFromString17(2),
                            hlaska
                            , dr.GetString(6, "").Trim()
                        );

                    }
                }
            }

            // The holiday list as cas-compatible strings. It drives the two holiday queries, and
            // its Count guards the blocks that would otherwise bind an empty IN list.
            List<string> par_svatky = _ist_svatky
                .Select(aa => aa.Date.ToString("yyyy-MM-dd 000000"))
                .ToList();


            // Varovat zda-li někde nejsou naplánovány směny ve svátek. 
            // Nebo časy - Business Trip, Normal 
            const string qry_sv_nv = @"select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and P.typ_kal <> 9
   and (C.kod between 10020 and 10024 or C.kod between 9990 and 9991) 

   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.cas IN (@vd) 
   and C.kod is not null ";

            // Unlike the weekend query, typ_kal 9 is excluded in SQL and no cas range is bound.
            // The holiday dates alone limit the rows.
            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
            // The holiday strings go into the placeholder named @vd, the same name the weekend
            // query used.
            pars.Add(new VelmeZo("vd", DbType.String, par_svatky));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_sv_nv, pars))
            {
                while (dr.Read())
                {
                    string hlaska = string.Empty;
                    int kod = dr.GetInt32(3, 0);

                    // Both code ranges are already guaranteed by the SQL, so these branches only
                    // pick the message text.
                    if (kod >= 10020 && kod <= 10024)
                    {
                        hlaska = "Normal ve svátek";
                    }
                    else if (kod >= 9990 && kod <= 9991)
                    {
                        hlaska = "Business Trip ve svátek";
                    }

                    if (!string.IsNullOrEmpty(hlaska))
                    {
                        _vlozit(
                            dr.GetDecimal(0, 0.00M),
                            dr.GetInt16(1, -1),
                            dr.GetString(4, "").Trim(),
                            dr.GetString(5, "").Trim(),
                            dr.GetDateTimeFromString17(2),
                            hlaska
                            , dr.GetString(6, "").Trim()
                        );

                    }

                }
            }

            // Kontroly spojene s dny plnými svátky, nepracovními volnem

            if (par_svatky.Count > 0)
            {
                // Sickness, Maternity, Unpaid leave (ve smenách)

                const string qry_sl_nv = @"select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno, 2, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and (C.kod = 210 or C.kod = 260 or C.kod = 265) 

   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.cas IN (@vd)
   and P.typ_kal <> 9
   and C.kod is not null  

union 

select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno, 3, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and (C.kod = 11170 or C.kod = 11171 or C.kod = 11180 or C.kod = 11181 
                      or C.kod = 11182 or C.kod = 11183   ) 

   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.cas IN (@vd) 
   and C.kod is not null ";
                // The UNION combines absence codes 210, 260 and 265 for employments that are not
                // typ_kal 9, marked with the constant 2 in column 6, and overtime codes
                // 11170–11171 and 11180–11183 for any typ_kal, marked with 3. UNION also removes
                // rows that are identical across both halves.
                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
                pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));
                pars.Add(new VelmeZo("vd", DbType.String, par_svatky));

                using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_sl_nv, pars))
                {

                    while (dr.Read())
                    {
                        // The marker column decides the message: 2 means absence on a holiday,
                        // anything else means overtime on a holiday.
                        if (dr.GetInt32(6, 0) < 3)
                        {
                            _vlozit(
                                dr.GetDecimal(0, 0.00M),
                                dr.GetInt16(1, -1),
                                dr.GetString(4, "").Trim(),
                                dr.GetString(5, "").Trim(),
                                dr.GetDateTimeFromString17(2),
                                "Nepřítomnost ve svátek"
                                , dr.GetString(7, "").Trim()
                            );
                            // The continue stops an absence row from also receiving the overtime
                            // message below.
                            continue;
                        }

                        _vlozit(
                            dr.GetDecimal(0, 0.00M),
                            dr.GetInt16(1, -1),
                            dr.GetString(4, "").Trim(),
                            dr.GetString(5, "").Trim(),
                            dr.GetDateTimeFromString17(2),
                            "Přesčas ve svátek"
                            , dr.GetString(7, "").Trim()
                        );
                    }
                }
            }


            // Varovat zda-li je nějaká naplánovaná směna k datum nástupu nebo ukončení (ve smenách)
            const string qry_ds_nv = @"select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno, P.datum_nastupu, P.datum_ukonc, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and ((P.datum_nastupu  between @dat_od and @dat_do )  or (P.datum_ukonc between @dat_od and @dat_do))
   and C.cas between @cas_od and @cas_do 
   and C.kod is not null 
 order by P.os_cislo";

            // Employments that start or end within the period, joined with their times in the
            // period. The C# test then keeps only times outside the employment's own dates.
            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
            pars.Add(new VelmeZo("cas_od", DbType.String, _id_od.ToString("yyyy-MM-dd 000000")));
            pars.Add(new VelmeZo("cas_do", DbType.String, _id_do.ToString("yyyy-MM-dd 000000")));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_ds_nv, pars))
            {
                while (dr.Read())
                {
                    // Column 2 is the cas string, converted to DateTime for the comparison with
                    // the start and end dates.
                    DateTime ld_cas = (DateTime)dr.GetDateTimeFromString17(2);
                    var ld_nastupu = dr.GetDateTime(6, DateTime.MinValue);
                    // A null datum_ukonc becomes the last possible date, so an open-ended
                    // employment never fails the end-date test. A null start becomes
                    // DateTime.MinValue in the same way.
                    var ld_ukonc = dr.GetDateTime(7, DateTime.MaxValue.Date);

                    // Example: an employment starting on the 10th with a time on the 3rd gives 3 <
                    // 10, so "Datum mimo PV" is reported for the 3rd.
                    if (ld_cas < ld_nastupu || ld_cas > ld_ukonc)
                    {
                        _vlozit(
                                    dr.GetDecimal(0, 0.00M),
                                    dr.GetInt16(1, -1),
                                    dr.GetString(4, "").Trim(),
                                    dr.GetString(5, "").Trim(),
                                    dr.GetDateTimeFromString17(2),
                                    "Datum mimo PV"
                                    , dr.GetString(8, "").Trim()
                                );
                    }
                }
            }

            // Zkontrolovat pokud se v den svátku vykazuje něco aspoň z první a poslední směny před a po svátku 

            List<DateTime> ds = new List<DateTime>();

            // vytvoření seznamu dnů, ve kterých se to na daného člověka zkoumá - tzn. před a po svátku, pokud tyto dny
            // nejsou svátkem.

            if (par_svatky.Count > 0)
            {
                // Dny před a po svátku
                for (int i = 0; i < _ist_svatky.Count; i++)
                {
                    // For each holiday, the next and the previous day are added to ds unless the
                    // calendar marks them as holidays or weekend days. A day lying between two
                    // holidays is added twice, once for each neighbour.
                    if (!_kal.JeSvatekVcetneVikendoveho(_ist_svatky[i].AddDays(1)))
                    {
                        ds.Add(_ist_svatky[i].AddDays(1));
                    }

                    if (!_kal.JeSvatekVcetneVikendoveho(_ist_svatky[i].AddDays(-1)))
                    {
                        ds.Add(_ist_svatky[i].AddDays(-1));
                    }
                }
                // Sorting puts the earlier day first in ds. FindAll keeps list order, so swip[0]
                // is the earlier day when it is passed to DaysAfter.
                ds.Sort();
                // Days around holidays in cas string form, bound as @casy for the 9951 query.
                List<string> vd_ds = ds.Select(aa => aa.Date.ToString("yyyy-MM-dd 000000")).ToList();

                // časy s maker kódy
                const string qryds_maker_nv = @"select P.os_cislo, P.cislo_pom, C.cas, R.prijmeni, R.jmeno, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.cas in (@casy)
   and C.kod = 9951
 order by P.os_cislo, P.cislo_pom, C.cas";

                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                pars.Add(new VelmeZo("casy", DbType.String, vd_ds));

                // Doplnit varování pro nemocné přerušené svátkem za maker             
                using (IDataReader dr = SqlPrikaz.ExecuteReader(qryds_maker_nv, pars))
                {
                    // State carried between rows. The query is ordered by employment and cas, so
                    // the previous row of the same employment is its previous 9951 day. The
                    // starting values 0 and -1 prevent the first row from being compared.
                    decimal ldc_os_cislo = 0.00M;
                    Int16 lic_cislo_pom = -1;

                    // Holds the previous row's day only while the employment stays the same; it is
                    // overwritten on every row.
                    DateTime ld_old_den = DateTime.MinValue; // den předchozího záznamu

                    while (dr.Read())
                    {
                        decimal ldc_os_cislo_n = dr.GetDecimal(0, 0.00M);
                        Int16 lic_cislo_pom_n = dr.GetInt16(1, -1);

                        DateTime ld_den = (DateTime)dr.GetDateTimeFromString17(2);

                        string prac_str = dr.GetString(5, "").Trim();

                        // A pair is compared only when two consecutive rows belong to the same
                        // employment.
                        if (ldc_os_cislo_n == ldc_os_cislo && lic_cislo_pom_n == lic_cislo_pom)
                        {
                            // Jeden kód svátek před svátkem a hned za svátkem. 
                            List<DateTime> swip = ds.FindAll(aa => aa.Date == ld_den || aa.Date == ld_old_den);
                            // The pair counts only when exactly two ds entries match the two days.
                            // A day listed twice in ds, or two rows on the same day, gives a
                            // different count and the pair is skipped.
                            if (swip.Count == 2)
                            {
                                // F_DateTime.DaysAfter measures the gap between the two chosen
                                // days.
                                long days_diff = F_DateTime.DaysAfter(swip[0], swip[1]);

                                // A gap of 2 or 3 means one or two days lie between the pair.
                                // Example: 9951 on the Tuesday and the Thursday around a Wednesday
                                // holiday gives a gap of 2, and both days are reported.
                                if (days_diff > 1 && days_diff <= 3)
                                {
                                    // Všechny nalezené dny, kromě svátku
                                    _vlozit(
                                            dr.GetDecimal(0, 0.00M),
                                            dr.GetInt16(1, -1),
                                            dr.GetString(3, "").Trim(),
                                            dr.GetString(4, "").Trim(),
                                            ld_old_den,
                                            "Nemoc přerušená svátkem"
                                            , prac_str
                                        );
                                    // The second message marks the later day. The holiday itself
                                    // is not reported.
                                    _vlozit(
                                            dr.GetDecimal(0, 0.00M),
                                            dr.GetInt16(1, -1),
                                            dr.GetString(3, "").Trim(),
                                            dr.GetString(4, "").Trim(),
                                            ld_den,
                                            "Nemoc přerušená svátkem"
                                            , prac_str
                                        );
                                }
                            }
                        }

                        // Updated after every row, whether or not a pair was found.
                        ldc_os_cislo = ldc_os_cislo_n;
                        lic_cislo_pom = lic_cislo_pom_n;
                        ld_old_den = ld_den;
                    }
                }
            }

            // Nepřítomnosti proti fondu dne

            const string qrya = @"select P.os_cislo, P.cislo_pom, C.cas, C.kod, R.prijmeni, R.jmeno,C.doba, P.prac_str, P.typ_kal, P.zak_uvazek, P.hod_uvazek  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.kod IN (210, 260, 265, 610, 670, 1315, 1510, 9951, 9956, 9957, 9958)
   and C.cas between @cas_od and @cas_do 
   and C.kod is not null 
 order by P.os_cislo,P.cislo_pom, C.cas";
            // qrya lists absence codes 210, 260, 265, 610, 670, 1315, 1510 and 9951–9958 in the
            // period, ordered by employment so that the fund can be reloaded only when the
            // employment changes.
            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
            pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
            pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qrya, pars))
            {
                // Holds the employment of the previous row, to detect when the fund must be
                // reloaded.
                decimal ldc_os_cislo = 0.00M;
                Int16 lic_cislo_pom = -1;

                // Empty at first, then replaced for the first employment. The ref call below may
                // change it, so it is carried across rows of the same employment.
                StrPracdnySvatky fond_sv = new StrPracdnySvatky();
   
                while (dr.Read())
                {
                    decimal ldc_os_cislo_n = dr.GetDecimal(0, 0.00M);
                    Int16 lic_cislo_pom_n = dr.GetInt16(1, -1);
                    DateTime ld_den = (DateTime)dr.GetDateTimeFromString17(2);
                    Int32 li_kod = dr.GetInt32(3, -1);
                    // doba is converted to minutes on the client here by Cas_na_min.Get, not by
                    // sf_cas_na_min in SQL.
                    var tmr = Cas_na_min.Get(dr.GetString(6, "").Trim());
                    int li_minuty = tmr.Value;
                    string prac_str = dr.GetString(7,"").Trim();
                    // Columns 9 and 10 are read into ldc_tu and ldc_zu. Only their inequality
                    // matters below.
                    var li_typ_kal = dr.GetInt16(8, -1); // nepřítomnosti u navrátilců nebo nástupců
                    var ldc_tu = dr.GetDecimal(9, 0.00M); // "zak_uvazek"
                    var ldc_zu = dr.GetDecimal(10, 0.00M); // "hod_uvazek"

                    // Because of the ordering, this reloads the fund through PracdnySvatky.Get
                    // once per employment rather than reading the _fondy cache.
                    if (ldc_os_cislo_n != ldc_os_cislo || lic_cislo_pom_n != lic_cislo_pom)
                    {
                        fond_sv = PracdnySvatky.Get(ldc_os_cislo_n, lic_cislo_pom_n, _id_od, _id_do);
                    }

                    // Looks up the shift for the row's day in the loaded fund. It is passed by
                    // ref, so the lookup can update fond_sv for the following rows.
                    var smena = PracdnySvatky.ZjistiSmenuPodleData(ref fond_sv, ld_den);
                    // Shift hours in minutes. A null Delka counts as a zero fund.
                    var fond_dne = smena.Delka == null ? 0 : (int)(smena.Delka * qjs);

                    // A zero fund is reported as a non-working day only for typ_kal 9 or when the
                    // two uvazek values differ. For other employments a zero fund falls through to
                    // the next test, where any positive absence exceeds it.
                    if (fond_dne == 0 && (li_typ_kal == 9 || ldc_tu != ldc_zu))
                    {
                        _vlozit(
                                dr.GetDecimal(0, 0.00M),
                                dr.GetInt16(1, -1),
                                dr.GetString(4, "").Trim(),
                                dr.GetString(5, "").Trim(),
                                ld_den,
                                "Nepřítomnost v nepracovním dni"
                                , prac_str
                            );
                    }
                    else if (fond_dne < li_minuty)
                    {
                        // Example: Delka 7.5 gives a fund of 450 minutes. An absence of 480
                        // minutes exceeds it and is reported, while an absence of 450 minutes is
                        // not.
                        _vlozit(
                                dr.GetDecimal(0, 0.00M),
                                dr.GetInt16(1, -1),
                                dr.GetString(4, "").Trim(),
                                dr.GetString(5, "").Trim(),
                                ld_den,
                                "Nepřítomnost delší, než je fond dne"
                                , prac_str
                            );
                    }

                    // Remembering the employment stops the fund being reloaded for the next row of
                    // the same employment.
                    ldc_os_cislo = ldc_os_cislo_n;
                    lic_cislo_pom = lic_cislo_pom_n;
                }
            }


            // Varovat zda-li existují časy přesčasu o víkendu na pracovní den

            List<string> pd = kal.PracovniDny(_id_od, _id_do)
                .Select(aa => aa.Date.ToString("yyyy-MM-dd 000000"))
                .ToList();


            // qry_10 looks for codes 11181–11183 on the working days from kal.PracovniDny. Each
            // matching time record produces one warning.
            const string qry_10 = @"select P.os_cislo, P.cislo_pom, C.cas, R.prijmeni, R.jmeno, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.kod IN (11181, 11182, 11183)
   and C.cas in (@pd)
   and C.kod is not null 
 order by P.os_cislo,P.cislo_pom, C.cas";


            pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
            // The working-day strings fill the IN list. The query binds no cas range, so these
            // dates alone limit the rows.
            pars.Add(new VelmeZo("pd", DbType.String, pd));

            using (IDataReader dr = SqlPrikaz.ExecuteReader(qry_10, pars))
            {
                while (dr.Read())
                {
                    _vlozit(
                        dr.GetDecimal(0, 0.00M),
                        dr.GetInt16(1, -1),
                        dr.GetString(3, "").Trim(),
                        dr.GetString(4, "").Trim(),
                        dr.GetDateTimeFromString17(2),
                        "Overtime weekend ve všední den"
                        , dr.GetString(5, "").Trim()
                    );
                }
            }

            // Čerpání NV bez tvorby
            _ist_data.Where(s => s.Kod == 140)
                .GroupBy(s => new { s.OsCislo, s.CisloPom })
                .OrderBy(g => g.Key.OsCislo)
                .ThenBy(g => g.Key.CisloPom)
                .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Minuty = g.Sum(ss => ss.Minuty) })
                .ToList()
                .ForEach(n => {
                // Kod 140 minutes are summed per employment, and the month's prtl_prescasy minutes
                // for the same employment are summed for comparison. Example: 600 minutes of 140
                // against 480 minutes in prtl_prescasy is reported. An employment with no
                // prtl_prescasy rows has a total of 0, so any positive 140 sum is reported.
                if (_ist_fond_nad_cas.Where(aa => aa.OsCislo == n.OsCislo && aa.CisloPom == n.CisloPom).Sum(s => s.Minuty) < n.Minuty)
                    {
                        _vlozit(
                                    n.OsCislo,
                                    n.CisloPom,
                                    "",
                                    "",
                                    null,
                                    "Čerpání NV bez tvorby"
                                );
                    }
                });

            // Noční - varování
            _ist_data.Where(s => s.Kod == 10023 || s.Kod == 9991)
                .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                .OrderBy(g => g.Key.OsCislo)
                .ThenBy(g => g.Key.CisloPom)
                .ThenBy(g => g.Key.Datum)
                .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                .ToList()
                .ForEach(p => {
                    // Codes 10023 and 9991 are summed per employment and day, and days that sum to
                    // zero are skipped.
                    if (p.Minuty != 0)
                    {
                        // Reads the cached fund. An employment missing from _fondy gets a new,
                        // empty StrPracdnySvatky.
                        StrPracdnySvatky fond_sv = _get_pracdny_svatky(p.OsCislo, p.CisloPom);
                        string smena = PracdnySvatky.ZjistiSmenuPodleData(ref fond_sv, p.Datum).Smena;

                        // Any planned shift other than "N" on a day with these codes gives
                        // "Nightshift na den".
                        if (smena != "N")
                        {
                            _vlozit(
                                p.OsCislo,
                                p.CisloPom,
                                "",
                                "",
                                p.Datum,
                                "Nightshift na den"
                            );
                        }
                    }
                });

            // On Call v nepřítomnosti
            _ist_data.Where(s => s.Kod == 21220 || s.Kod == 21221)
                .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                .OrderBy(g => g.Key.OsCislo)
                .ThenBy(g => g.Key.CisloPom)
                .ThenBy(g => g.Key.Datum)
                .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                .ToList()
                .ForEach(p => {
                    // For each day with nonzero 21220/21221 minutes, the same employment's
                    // absence-code minutes for that day are summed. The second grouping is by
                    // Datum, which is already fixed, so dych has either no element or exactly one.
                    if (p.Minuty != 0)
                    {
                        var dych = _ist_data.Where(dc => dc.OsCislo == p.OsCislo && dc.CisloPom == p.CisloPom
                                && dc.Datum == p.Datum
                                && (dc.Kod == 210
                                    || dc.Kod == 260
                                    || dc.Kod == 265
                                    || dc.Kod == 610
                                    || dc.Kod == 670
                                    || dc.Kod == 1315
                                    || dc.Kod == 1510
                                    || dc.Kod == 9951
                                    || dc.Kod == 9956
                                    || dc.Kod == 9957
                                    || dc.Kod == 9958)
                            )
                        .GroupBy(s => new { s.Datum })
                        .Select(g => new { a3 = g.Sum(ss => ss.Minuty) })
                        .ToList();
                        
                        // Reported only when absence minutes exist and do not sum to zero.
                        if (dych.Count>0 && dych.First().a3!=0)
                        {

                            _vlozit(
                                p.OsCislo,
                                p.CisloPom,
                                "",
                                "",
                                p.Datum,
                                "On call v nepřítomnosti"
                            );
                        }
                    }
                });

            // Přesčas v nepřítomnosti               
            _ist_data.Where(s => s.Kod == 11170 || s.Kod == 11171 
            || s.Kod == 11181 || s.Kod == 11182 || s.Kod == 11183)
                .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                .OrderBy(g => g.Key.OsCislo)
                .ThenBy(g => g.Key.CisloPom)
                .ThenBy(g => g.Key.Datum)
                .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                .ToList()
                .ForEach(p =>
                {
                    // Overtime codes 11170, 11171 and 11181–11183 are summed per day and then
                    // compared with the same day's absence minutes.
                    if (p.Minuty != 0)
                    {
                        var dych = _ist_data.Where(dc => dc.OsCislo == p.OsCislo && dc.CisloPom == p.CisloPom
                                && dc.Datum == p.Datum
                                && (dc.Kod == 210
                                    || dc.Kod == 260
                                    || dc.Kod == 265
                                    || dc.Kod == 610
                                    || dc.Kod == 670
                                    || dc.Kod == 1315
                                    || dc.Kod == 1510
                                    || dc.Kod == 9951
                                    || dc.Kod == 9956
                                    || dc.Kod == 9957
                                    || dc.Kod == 9958)
                            )
                        .GroupBy(s => new { s.Datum })
                        .Select(g => new { a3 = g.Sum(ss => ss.Minuty) })
                        .ToList();

                        if (dych.Count > 0 && dych.First().a3 != 0)
                        {
                            StrPracdnySvatky fond_sv = _get_pracdny_svatky(p.OsCislo, p.CisloPom);
                            var q = PracdnySvatky.ZjistiSmenuPodleData(ref fond_sv, p.Datum);

                            var smena_delka = q.Delka;

                            // A missing shift length counts as 0 hours, so any absence of 0
                            // minutes or more passes the comparison below.
                            decimal smena_h = smena_delka != null ? smena_delka.Value : 0.0m;

                            // Reported when the absence minutes reach or exceed the shift in
                            // minutes. Example: a 7.5-hour shift gives 450. An absence of 450
                            // minutes is reported, while 240 minutes is not.
                            if (smena_h * 60 <= dych.First().a3)
                            {
                                _vlozit(
                                    p.OsCislo,
                                    p.CisloPom,
                                    "",
                                    "",
                                    p.Datum,
                                    "Přesčas v nepřítomnosti"
                                );

                            }
                        }
                    }

                });
            {
                // Billable travelling v nepovolené délce
                foreach (Dch_c s in _ist_data.FindAll(aa => aa.Kod == 11182 && aa.Minuty != 480))
                {
                    // Checked per time record, not per day: every 11182 record other than exactly
                    // 480 minutes produces its own message, so two 240-minute records on one day
                    // give two warnings.
                    _vlozit(
                        s.OsCislo,
                        s.CisloPom,
                        "",
                        "",
                        s.Datum,
                        "Billable travelling v nepovolené délce"
                    );
                }

                // Více než 24 hodin
                foreach (var p in _ist_data
                                    .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                                    .OrderBy(g => g.Key.OsCislo)
                                    .ThenBy(g => g.Key.CisloPom)
                                    .ThenBy(g => g.Key.Datum)
                                    .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                                    .Where(p => p.Minuty > 1440)
                                    .ToList())
                {
                    // All codes are summed per employment and day, with no code filter. More than
                    // 1440 minutes, that is 24 × 60, is reported.
                    _vlozit(
                        p.OsCislo,
                        p.CisloPom,
                        "",
                        "",
                        p.Datum,
                        "Zadáno více než 24 hodin"
                    );
                }

                // Dovolená v nepovolené délce
                foreach (var p in _ist_data.Where(s => s.Kod == 210)
                                .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                                .OrderBy(g => g.Key.OsCislo)
                                .ThenBy(g => g.Key.CisloPom)
                                .ThenBy(g => g.Key.Datum)
                                .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                                .ToList()
                    )
                {
                    // Kod 210 minutes per day are compared with that day's planned shift from the
                    // cache.
                    StrPracdnySvatky fond_sv = _get_pracdny_svatky(p.OsCislo, p.CisloPom);
                    var fond_dne = PracdnySvatky.ZjistiSmenuPodleData(ref fond_sv, p.Datum).Delka;
                    // The shift in minutes, with a missing Delka counting as 0. Convert.ToInt32
                    // rounds a fractional result.
                    int delka = Convert.ToInt32(fond_dne.GetValueOrDefault() * 60.0m);

                    // Only a whole shift or half of one, using integer division, is accepted.
                    // Example: a 7.5-hour shift gives 450 minutes, so 450 or 225 pass and 300 is
                    // reported. With no planned shift, any nonzero total is reported.
                    if (p.Minuty != delka && p.Minuty != delka / 2)
                    {
                        _vlozit(
                            p.OsCislo,
                            p.CisloPom,
                            "",
                            "",
                            p.Datum,
                            "Dovolená v nepovolené délce"
                        );
                    }
                }

                // Překročen fond týdne
                foreach (var tmr in F_DateTime.SplitByWeek(_id_od, _id_do))
                {
                    // Each range from F_DateTime.SplitByWeek filters _ist_data to fund codes dated
                    // within that range, and the minutes are summed per employment.
                    foreach (var p in _ist_data
                    .Where(s => _kody_fondu.Contains(s.Kod) && s.Datum >= tmr.Start && s.Datum <= tmr.End)

                        .GroupBy(s => new { s.OsCislo, s.CisloPom })
                        .OrderBy(g => g.Key.OsCislo)
                        .ThenBy(g => g.Key.CisloPom)
                        .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Minuty = g.Sum(ss => ss.Minuty) })
                        .ToList())
                    {
                        // Employments whose week sums to zero or less are skipped, so their fund
                        // is never looked up.
                        if (p.Minuty > 0)
                        {

                            StrPracdnySvatky fond_sv = _get_pracdny_svatky(p.OsCislo, p.CisloPom);
                            // Totals the cached fund over the week range. Prhod plus Svhod,
                            // treated as hours, gives the weekly limit.
                            var fond_r = PracdnySvatky.ZjistiSmenuPodleDataSuma(ref fond_sv, tmr.Start, tmr.End);

                            // Example: Prhod 32 and Svhod 8 give 40 × 60 = 2400. Recorded minutes
                            // above 2400 trigger a message whose text carries the week bounds,
                            // because the row has no date.
                            if ((fond_r.Prhod.GetValueOrDefault() + fond_r.Svhod.GetValueOrDefault()) * 60 < p.Minuty)
                            {
                                _vlozit(
                                    p.OsCislo,
                                    p.CisloPom,
                                    "",
                                    "",
                                    null,
                                    "Překročen fond týdne " + tmr.Start.ToString("d") + " - " + tmr.End.ToString("d") + " "
                                );

                            }
                        }
                    }
                }

                // Přesčas a náhradní volno u zkrácených úvazků

                const string qry20 = @"select P.os_cislo, P.cislo_pom, R.prijmeni, R.jmeno, C.cas, P.prac_str, 1   
  from prac_pom P, pracovnici R, v_dch_casy C 
 where R.os_cislo=P.os_cislo 
   and P.os_cislo=C.os_cislo 
   and C.cislo_pom=P.cislo_pom 
   
   and C.cas between @cas_od and @cas_do
   and C.kod in(10060, 10061, 10062, 10063, 11170, 11171, 11181, 11182, 11183)
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and P.hod_uvazek<>P.zak_uvazek  
 order by P.os_cislo,P.cislo_pom, C.cas";

                // qry20 returns overtime and 10060–10063 codes in the period for employments whose
                // hod_uvazek differs from zak_uvazek. Each matching time record produces one
                // warning.
                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
                pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));

                using (IDataReader dr = SqlPrikaz.ExecuteReader(qry20, pars))
                {
                    while (dr.Read())
                    {
                        // Column 4 is C.cas, so the message carries the date of each individual
                        // record.
                        _vlozit(
                            dr.GetDecimal(0, 0.00M),
                            dr.GetInt16(1, -1),
                            dr.GetString(2, "").Trim(),
                            dr.GetString(3, "").Trim(),
                            dr.GetDateTimeFromString17(4),
                            "Přesčas u zkrácených úvazků"
                            , dr.GetString(5, "").Trim()
                        );
                    }
                }

                // The hod query reads prtl_prescasy rows with co = 1 for the obdobi equal to the
                // period start, limited to employments whose two uvazek values differ.
                const string hod = @"select P.os_cislo, P.cislo_pom, R.prijmeni, R.jmeno, C.datum, P.prac_str
  from prac_pom P, pracovnici R, prtl_prescasy C
 where R.os_cislo=P.os_cislo 
   and P.os_cislo=C.os_cislo 
   and C.cislo_pom=P.cislo_pom 
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and P.hod_uvazek<>P.zak_uvazek  
   and C.co=1
   and C.obdobi=@dat_od
 order by P.os_cislo,P.cislo_pom, C.datum";

                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));

                using (IDataReader dr = SqlPrikaz.ExecuteReader(hod, pars))
                {
                    while (dr.Read())
                    {
                        // A null C.datum becomes DateTime.MinValue rather than an empty date
                        // column.
                        _vlozit(
                            dr.GetDecimal(0, 0.00M),
                            dr.GetInt16(1, -1),
                            dr.GetString(2, "").Trim(),
                            dr.GetString(3, "").Trim(),
                            dr.GetDateTime(4, DateTime.MinValue),
                            "Náhradní volno u zkrác. úvazku"
                            , dr.GetString(5, "").Trim()
                        );

                    }
                }

                // Fund-code minutes summed per employment and day. They fill na_nemoc, which the
                // monthly loop reads as the fulfilled fund of each day.
                var docha = _ist_data.Where(s => _kody_fondu.Contains(s.Kod))
                                    .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                                    .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                                    .ToList();

                // The key is "os_cislo_cislo_pom_date", with the date in the current culture's
                // short format ("d"). The monthly loop builds its lookup keys the same way, and
                // the grouping makes each key unique, so Add does not throw.
                Dictionary<string, long> na_nemoc = new Dictionary<string, long>();
                foreach (var aa in docha)
                {
                    na_nemoc.Add(string.Format("{0}_{1}_{2}", aa.OsCislo, aa.CisloPom, aa.Datum.ToString("d")), aa.Minuty);
                }

                // Days with any of 10060–10063 per employment, used only as a set in the monthly
                // loop.
                var onku = _ist_data.Where(s => s.Kod == 10060 ||
                                    s.Kod == 10061 ||
                                    s.Kod == 10062 ||
                                    s.Kod == 10063)
                                    .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                                    .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                                    .ToList();

                // Only the keys matter; the stored value is always 0.
                Dictionary<string, long> na_onku = new Dictionary<string, long>();

                foreach (var aa in onku)
                {
                    // The key format matches na_nemoc, so the monthly loop can look up both
                    // dictionaries with one key.
                    na_onku.Add(string.Format("{0}_{1}_{2}", aa.OsCislo, aa.CisloPom, aa.Datum.ToString("d")), 0L);
                }



                // kontroly fondu v pracovní dny
                const string max = @"select prac_pom.os_cislo, prac_pom.cislo_pom,prijmeni, jmeno, prac_pom.druh_pom, typ_kal, prac_pom.prac_str, hod_uvazek, zak_uvazek  
  from prac_pom, pracovnici 
 where prac_pom.os_cislo=pracovnici.os_cislo 
   and prac_pom.datum_nastupu<= @dat_do  
   and(prac_pom.datum_ukonc >= @dat_od or prac_pom.datum_ukonc is null) 
 order by prac_pom.os_cislo " ;

                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));


                // One row per employment active in the period. For each one the loop compares the
                // cached planned days with the fulfilled minutes in na_nemoc, day by day and then
                // for the whole month.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(max, pars))
                {
                    while (dr.Read())
                    {
                        // The name columns 2 and 3 are read again from the reader at each insert
                        // instead of being stored here.
                        decimal ldc_os_cislo = dr.GetDecimal(0, 0.00M);
                        Int16 cislo_pom = dr.GetInt16(1, -1);

                        // druh_pom as text; only the value "1" changes the outcome, for the "Žádný
                        // záznam v docházce" case.
                        string druh_pomeru = dr.GetString(4, "").Trim();
                        int typ_pom = dr.GetInt32(5, 0);
                        string prac_str = dr.GetString(6, "").Trim();
                        
                        // Employments with hod_uvazek below zak_uvazek can have their daily
                        // shortfall rows removed after the month totals.
                        decimal hod_uvazek = dr.GetDecimal(7,0.00m);
                        decimal zak_uvazek = dr.GetDecimal(8, 0.00m);

                        // Fond dle fondových směn
                        StrPracdnySvatky fond_sv = _get_pracdny_svatky(
                            ldc_os_cislo,
                                cislo_pom);

                        // Monthly totals in minutes. hod_f is the planned fund of all days, hod_sv
                        // the planned fund of days not marked Svatek, and spln_f the fulfilled
                        // minutes.
                        int spln_f = 0;
                        int hod_f = 0;
                        int hod_sv = 0; 

                        // Walks the planned days of the cached fund. An employment missing from
                        // the cache has an empty fund, so its month totals stay 0.
                        foreach (var den in fond_sv.Ddny)
                        {
                            // Naplánovaný fond
                            string cislo_dne = string.Format("{0}_{1}_{2}", ldc_os_cislo, cislo_pom, den.Datum.ToString("d"));
                            // Planned minutes of the day. Example: Delka 8 gives 480. A null Delka
                            // gives 0.
                            int plan_f = den.Delka == null ? 0 : Convert.ToInt32(den.Delka * qjs);
                            hod_f += plan_f;

                            // Holiday days add to hod_f but not hod_sv. Example: 20 days of 480
                            // including one holiday gives hod_f 9600 and hod_sv 9120.
                            if (!den.Svatek)
                            {
                                hod_sv += plan_f;
                            }

                            // Splněný fond
                            int spln_f_den = 0;
                            // Days with no fund-code records count as 0 fulfilled minutes.
                            if (na_nemoc.ContainsKey(cislo_dne))
                            {
                                spln_f_den = Convert.ToInt32(na_nemoc[cislo_dne]);
                            }

                            spln_f += spln_f_den;

                            // A day falls short when planned exceeds fulfilled. For employments
                            // other than typ 9 a shortfall on a holiday is not reported.
                            if (plan_f > spln_f_den) // Kontrola konkrétního dne
                            {
                                // typ_pom is read from typ_kal, so typ 9 here is the same group as
                                // typ_kal 9 in the earlier queries.
                                if (typ_pom == 9 || !den.Svatek)
                                {
                                    _vlozit(
                                        ldc_os_cislo,
                                        cislo_pom,
                                        dr.GetString(2, "").Trim(),
                                        dr.GetString(3, "").Trim(),
                                        den.Datum,
                                        "nesplněn fond dne"
                                        , prac_str
                                    );
                                }
                            }
                            else if (spln_f_den == 0)
                            {
                                // This branch runs only when planned minutes are at most fulfilled
                                // and fulfilled is 0, so it covers days with no planned fund and
                                // no records.
                                _vlozit(
                                    ldc_os_cislo,
                                    cislo_pom,
                                    dr.GetString(2, "").Trim(),
                                    dr.GetString(3, "").Trim(),
                                    den.Datum,
                                    "neodpracovaná směna"
                                    , prac_str
                                    );
                            }

                            // Independent of the branches above, so a typ 9 holiday with a planned
                            // shift and no records gets both this message and "nesplněn fond dne".
                            if (typ_pom == 9 && den.Svatek && spln_f_den==0)
                            {
                                _vlozit(
                                    ldc_os_cislo,
                                    cislo_pom,
                                    dr.GetString(2, "").Trim(),
                                    dr.GetString(3, "").Trim(),
                                    den.Datum,
                                    "Nevykázaná směna ve svátek"
                                    , prac_str
                                    );
                            }

                            // For typ 9 employments, a 10060–10063 code on any planned day of the
                            // fund is reported.
                            if (na_onku.ContainsKey(cislo_dne) && typ_pom == 9)
                            {
                                _vlozit(
                                    ldc_os_cislo,
                                    cislo_pom,
                                    dr.GetString(2, "").Trim(),
                                    dr.GetString(3, "").Trim(),
                                    den.Datum,
                                    "Bank Holiday na plánovanou směnu"
                                    , prac_str
                                    );

                                // Removing the key means the same date appearing again in Ddny is
                                // not reported a second time.
                                na_onku.Remove(cislo_dne);
                            }

                        }

                        // Kontroly na měsíc

                        if (hod_f < spln_f)
                        {
                            // The branches are tested in order and only the first match applies.
                            // Recording more than the whole month's planned fund takes priority
                            // over every other month message.
                            _vlozit(
                                ldc_os_cislo,
                                cislo_pom,
                                "",
                                "",
                                null,
                                "Překročen fond měsíce"
                                , prac_str
                                );
                        }
                        else if (spln_f == 0 && druh_pomeru == "1")
                        {
                            // Only druh_pom "1" employments with no fulfilled minutes at all get
                            // this message.
                            _vlozit(
                                ldc_os_cislo,
                                cislo_pom,
                                "",
                                "",
                                null,
                                "Žádný záznam v docházce"
                                , prac_str
                                );
                        }
                        else if (hod_uvazek < zak_uvazek && hod_f <= spln_f)
                        {
                            // Zkrácený úvazek se splněným fondem, vymazat zprávy
                            EnumerableRowCollection<DataRow> zprac = Table.AsEnumerable()
                                                                   .Where(aa => aa.Field<decimal>("os_cislo") == ldc_os_cislo
                                                                                     && aa.Field<int>("cislo_pom") == cislo_pom
                                                                                     && aa.Field<string>("zprava") == "nesplněn fond dne");

                            if (zprac != null)
                            {
                                // The earlier branch has already excluded hod_f < spln_f, so
                                // deletion happens only when planned equals fulfilled. Example:
                                // hod_f 9000 and spln_f 9000 for a shortened contract removes that
                                // employment's "nesplněn fond dne" rows. The list is copied with
                                // ToList before deleting.
                                foreach (DataRow aa in zprac.ToList())
                                {
                                    aa.Delete();
                                }
                                // AcceptChanges turns the rows marked deleted into actual
                                // removals, so they no longer appear in Table.
                                Table.AcceptChanges();
                            }

                            
                        }
                        else if (hod_f > spln_f && typ_pom == 9)
                        {
                            // For typ 9 the comparison uses the full planned fund, holidays
                            // included.
                            _vlozit(
                                ldc_os_cislo,
                                cislo_pom,
                                "",
                                "",
                                null,
                                "Nesplněn fond měsíce"
                                , prac_str
                                );

                        }
                        else if(hod_sv> spln_f && typ_pom != 9)
                        {
                            // Other employments are compared against hod_sv, which leaves holidays
                            // out. Example: hod_sv 9120 against 9000 fulfilled is reported.
                            _vlozit(
                                ldc_os_cislo,
                                cislo_pom,
                                "",
                                "",
                                null,
                                "Nesplněn fond měsíce"
                                , prac_str
                                );

                        }
                    }
                }

                #region 11/ // Bank Holiday, příplatek u noční a limit přesčasů


                // The fund cache and the set of 10060–10063 days are no longer needed. Nothing
                // after this point reads them.
                _fondy.Clear();
                na_onku.Clear();

                // Bank Holiday na všední den

                _ist_data.Where(s => (s.Kod == 10060 || s.Kod == 10061 || s.Kod == 10062 || s.Kod == 10063) && _ist_svatky.IndexOf(s.Datum) < 0)
                    .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                    .OrderBy(g => g.Key.OsCislo)
                    .ThenBy(g => g.Key.CisloPom)
                    .ThenBy(g => g.Key.Datum)
                    .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                    .ToList()
                    .ForEach(p =>
                    {
                        // Reports each employment and day with codes 10060–10063 whose date is not
                        // in _ist_svatky, found with IndexOf on an exact DateTime match.
                        _vlozit(
                            p.OsCislo,
                            p.CisloPom,
                            "",
                            "",
                            p.Datum,
                            "Bank Holiday na všední den"
                        );
                    });

                // Překročen příplatek u noční

                _ist_data.Where(s => s.Kod == 9991 || s.Kod == 10023)
                    .GroupBy(s => new { s.OsCislo, s.CisloPom, s.Datum })
                    .OrderBy(g => g.Key.OsCislo)
                    .ThenBy(g => g.Key.CisloPom)
                    .ThenBy(g => g.Key.Datum)
                    .Select(g => new { OsCislo = g.Key.OsCislo, CisloPom = g.Key.CisloPom, Datum = g.Key.Datum, Minuty = g.Sum(ss => ss.Minuty) })
                    .Where(p => p.Minuty > 450)
                    .ToList()
                    .ForEach(p =>
                    {

                        // Codes 9991 and 10023 summed per day. More than 450 minutes, that is 7.5
                        // hours, is reported.
                        _vlozit(
                            p.OsCislo,
                            p.CisloPom,
                            "",
                            "",
                            p.Datum,
                            "Překročen příplatek u noční"
                            );

                    });

                // na_nemoc is cleared once the monthly loop has used it.
                na_nemoc.Clear();

                string lc_prac;

                // Sums overtime and 10061–10063 minutes from the start of the year to the period
                // end. HAVING keeps only employments at or above @limit.
                const string diff_fondu = @"select P.os_cislo, P.cislo_pom, sum(dbo.sf_cas_na_min(C.doba)), R.prijmeni, R.jmeno, P.prac_str  
  from prac_pom P, v_dch_casy C, pracovnici R 
 where P.os_cislo = C.os_cislo 
   and R.os_cislo=P.os_cislo 
   and P.cislo_pom = C.cislo_pom 
   and (C.kod in(11170, 11171,
                            11181,
                            11182,
                            11183, 10061, 10062, 10063 ))
   and P.datum_nastupu <=@dat_do 
   and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) 
   and C.cas between @cas_od and @cas_do 
group by P.os_cislo, P.cislo_pom, R.prijmeni, R.jmeno, P.prac_str 
having sum(dbo.sf_cas_na_min(C.doba))>= @limit
 order by P.os_cislo";

                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                // Uses the year-start string rather than the period start, so the total runs from
                // 1 January.
                pars.Add(new VelmeZo("cas_od", DbType.String, _is_rok_od));
                pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));
                // Bound as Int64 to match the long constant.
                pars.Add(new VelmeZo("limit", DbType.Int64, _limit_300_hod)); // nad 300 h

                using (IDataReader dr = SqlPrikaz.ExecuteReader(diff_fondu, pars))
                {
                    while (dr.Read())
                    {
                        decimal ldc_os_cislo = dr.GetDecimal(0, 0.00M);
                        Int16 lic_cislo_pom = dr.GetInt16(1, -1);

                        // The SUM is read as Int64, so the comparisons with the two long limits
                        // need no conversion.
                        long lic_minuty = dr.GetInt64(2, 0);
                        lc = dr.GetString(3, "").Trim();
                        lc = dr.GetString(4, "").Trim();
                        lc_prac = dr.GetString(5, "").Trim();

                        // Example: 25500 minutes is over the limit, and (25500 − 24960) / 60 gives
                        // 9.00 hours over, formatted with N2.
                        if (lic_minuty > _limit_416_hod)
                        {
                            _vlozit(
                                ldc_os_cislo,
                                lic_cislo_pom,
                                "",
                                "",
                                null,
                                "Překročen limit přesčasů " + ((lic_minuty - _limit_416_hod) / 60.0m).ToString("N2")
                            );
                        }
                        else if (lic_minuty >= _limit_300_hod)
                        {
                            // Example: 20000 minutes gives (24960 − 20000) / 60 = 82.67 hours
                            // remaining. This message passes lc_prac, while the exceeded message
                            // lets _vlozit look up the workplace.
                            _vlozit(
                                ldc_os_cislo,
                                lic_cislo_pom,
                                "",
                                "",
                                null,
                                "Do limitu vyčerpání přesčasu schází " + ((_limit_416_hod - lic_minuty) / 60.0m).ToString("N2"),
                                lc_prac
                            );
                        }
                    }
                }
                #endregion


                #region 10/ // Zůstatek dovolené, minimálně překročená dovolená
                // For each active employment, dovolena21.zustatek plus cerpana_akt (null counted
                // as 0) for datum = @dat_od, minus the kod 210 minutes in the period divided by
                // 60. With no dovolena21 row the first subquery is NULL, which makes the whole
                // expression NULL.
                const string qry30 = @"select P.os_cislo, P.cislo_pom, R.prijmeni, R.jmeno,  ((select D.zustatek + CASE WHEN D.cerpana_akt IS NULL THEN 0 ELSE D.cerpana_akt END 
from dovolena21  D 
  where D.os_cislo = P.os_cislo and D.cislo_pom = P.cislo_pom and D.datum=@dat_od) -
 (select  COALESCE(sum(dbo.sf_cas_na_min(C.doba)), 0) / 60 from v_dch_casy C where C.os_cislo = P.os_cislo AND C.cislo_pom = P.cislo_pom 
 and C.cas between @cas_od 
 and @cas_do  and C.kod = 210)), P.prac_str 
 from prac_pom P, pracovnici R 
 where R.os_cislo=P.os_cislo 
 and P.datum_nastupu <=@dat_do 
 and(P.datum_ukonc >=@dat_od or P.datum_ukonc is null) order by P.os_cislo";

                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
                pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));

                using (IDataReader dr = SqlPrikaz.ExecuteReader(qry30, pars))
                {
                    while (dr.Read())
                    {
                        // A NULL result becomes 0 here, so employments without a dovolena21 row
                        // are never reported.
                        decimal limit = dr.GetDecimal(4, 0m);
                        // Only a negative balance is reported, and the message carries the
                        // negative value.
                        if (limit < 0)
                        {
                            decimal ldc_os_cislo = dr.GetDecimal(0, 0.00M);
                            Int16 lic_cislo_pom = dr.GetInt16(1, -1);
                            string lc_prijmeni = dr.GetString(2, "").Trim();
                            lc = dr.GetString(3, "").Trim();
                            lc_prac = dr.GetString(5, "").Trim();

                            // The name comes from the query, so _vlozit does no name lookup for
                            // these rows.
                            _vlozit(
                                ldc_os_cislo,
                                lic_cislo_pom,
                                lc_prijmeni,
                                lc,
                                null,
                                "Překročen limit dovolené " + limit.ToString("N2")
                                , lc_prac
                            );
                        }
                    }
                }
                #endregion

                #region 5/ // Nevyrovnané náhradní volno u ukončených poměrů
                // qry15 covers employments ending within the period. It takes the month's
                // prtl_prescasy hours for obdobi = @dat_od minus the kod 140 hours in the period,
                // each rounded to two decimals, with COALESCE turning missing sums into 0.
                const string qry15 = @"select P.os_cislo, P.cislo_pom, R.prijmeni, R.jmeno,
(   (select ROUND(COALESCE(sum(Y.delka), 0) / 60.0, 2) 
from prtl_prescasy Y where Y.obdobi = @dat_od and Y.os_cislo = P.os_cislo and Y.cislo_pom = P.cislo_pom
  )   
  -
  (select ROUND(COALESCE(sum(dbo.sf_cas_na_min(C.doba)), 0) / 60.0, 2) 
   from v_dch_casy C where C.os_cislo = P.os_cislo AND C.cislo_pom = P.cislo_pom 
  and C.cas between @cas_od 
  and  @cas_do 
  and C.kod = 140 )
  ), P.prac_str 
  from prac_pom P, pracovnici R 
  where R.os_cislo = P.os_cislo 
  and P.datum_nastupu <= @dat_do 
  and(P.datum_ukonc BETWEEN @dat_od and @dat_do)";

                pars = new ParametryPrikazu();
                pars.Add(new VelmeZo("dat_od", DbType.Date, _id_od));
                pars.Add(new VelmeZo("dat_do", DbType.Date, _id_do));
                pars.Add(new VelmeZo("cas_od", DbType.String, _is_od));
                pars.Add(new VelmeZo("cas_do", DbType.String, _is_do));

                using (IDataReader dr = SqlPrikaz.ExecuteReader(qry15, pars))
                {
                    while (dr.Read())
                    {
                        // Column 4 is the difference in hours. A NULL reads as 0 and is not
                        // reported.
                        decimal value4 = dr.GetDecimal(4, 0.00M);

                        // Any nonzero balance is reported, positive or negative, with the value in
                        // the message.
                        if (value4 != 0)
                        {
                            decimal ldc_os_cislo = dr.GetDecimal(0, 0.00M);
                            Int16 lic_cislo_pom = dr.GetInt16(1, -1);
                            string lc_prijmeni = dr.GetString(2, "").Trim();
                            lc = dr.GetString(3, "").Trim();
                            lc_prac = dr.GetString(5, "").Trim();

                            _vlozit(
                                ldc_os_cislo,
                                lic_cislo_pom,
                                lc_prijmeni,
                                lc,
                                null,
                                "Nevyrovnané NV " + value4.ToString("N2")
                                , lc_prac
                            );

                        }
                    }
                }
                #endregion

                // Returns the table with every warning appended during this run.
                return Table;
            }
        }

        /// <summary>
        /// Reads the fund cached by _naplKalendare. The key is built with the same format call, so
        /// the same pair gives the same key.
        /// </summary>
        private StrPracdnySvatky _get_pracdny_svatky(decimal os_cislo, Int16 cislo_pom)
        {
            object lo;
            StrPracdnySvatky ps = new StrPracdnySvatky();
            // A miss returns a new, empty StrPracdnySvatky instead of null, so callers can pass it
            // on without a null check.
            if (_fondy.TryGetValue(string.Format("{0}_{1}", os_cislo, cislo_pom), out lo))
            {
                ps = (StrPracdnySvatky)lo;
            }

            return ps;
        }

        /// <summary>
        /// Overload for callers that have no workplace. The empty prac_str it passes makes the full
        /// overload look one up.
        /// </summary>
        private void _vlozit(decimal os_cislo, short cislo_pom, string prijmeni,
                string jmeno,
                DateTime? datum,
                string hlaska)
        {
            _vlozit(
                os_cislo,
                cislo_pom,
                prijmeni,
                 jmeno,
                 datum,
                 hlaska,
                 string.Empty
                );
        }

        /// <summary>
        /// Appends one warning row. It first checks the employment against _pomery, then fills in
        /// missing name and workplace.
        /// </summary>
        private void _vlozit(decimal os_cislo, short cislo_pom, string prijmeni,
                string jmeno,
                DateTime? datum,
                string hlaska,
                string prac_str)
        {
            // Vložit jen za podmínky, že je pracovník v docházce
            if (!_pomery.Exists(aa => aa.Os_cislo == os_cislo && (int?)aa.Cislo_pom == cislo_pom))
            {
                // Rows for employments not in _pomery are dropped without any message.
                return;
            }

            // The row is added to Table before any field is set, so it is already part of the
            // table when the lookups below run.
            var row = Table.Rows.Add();

            if (String.IsNullOrEmpty(prijmeni))
            {
                // An empty surname triggers the lookup, which replaces both names, including any
                // jmeno the caller passed.
                Pracovnik.PrijmeniJmeno(os_cislo, out prijmeni, out jmeno);
            }

            if (String.IsNullOrEmpty(prac_str))
            {
                // The workplace is looked up as of _id_od. If the lookup returns null, the column
                // stays DBNull.
                prac_str = Prac_pom.Get_prac_str(os_cislo, cislo_pom, _id_od);
            }

            row["os_cislo"] = os_cislo;
            row["cislo_pom"] = cislo_pom;
            row["prijmeni"] = prijmeni;
            row["jmeno"] = jmeno;
            // Month-level and week-level warnings pass null and leave datum empty.
            if (datum != null)
            {
                row["datum"] = datum;
            }

            row["zprava"] = hlaska;

            // prac_str can still be null here only if the lookup above returned null.
            if (prac_str != null)
            {
                row["prac_str"] = prac_str;
            }
        }

        /// <summary>
        /// Fills _fondy with one StrPracdnySvatky per employment active between the two dates. It
        /// is called from _init after _fondy has been created.
        /// </summary>
        private void _naplKalendare(DateTime ad_od, DateTime ad_do)
        {

            // An employment is active when it starts on or before the period end and either ends
            // on or after the period start or has no end date.
            const string pracpom_qry = @"select os_cislo, cislo_pom 
  from prac_pom 
  where datum_nastupu <=@dat_do 
   and (datum_ukonc >=@dat_od or datum_ukonc is null) " ;

            ParametryPrikazu pars = new ParametryPrikazu();
            pars.Add(new VelmeZo("dat_od", DbType.Date, ad_od));
            pars.Add(new VelmeZo("dat_do", DbType.Date, ad_do));

            using (IDataReader dr2 = SqlPrikaz.ExecuteReader(pracpom_qry, pars))
            {
                while (dr2.Read())
                {
                    decimal ldc_os_cislo = dr2.GetDecimal(0, 0.00m);
                    Int16 lic_cislo_pom = dr2.GetInt16(1, -1);
                    // One fund load per employment. Dictionary.Add throws if the query returns the
                    // same os_cislo and cislo_pom pair twice.
                    StrPracdnySvatky fond_sv = PracdnySvatky.Get(ldc_os_cislo, lic_cislo_pom, ad_od, ad_do);

                    // klíč = os_cislo + _ + cislo_pom  
                    _fondy.Add(string.Format("{0}_{1}", ldc_os_cislo, lic_cislo_pom), (object)fond_sv);
                }
            }
        }
    }
}
