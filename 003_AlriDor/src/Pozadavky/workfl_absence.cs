/*
 * Reads and writes the absences of workflow requests and answers whether payroll already holds a
 * day. Retrieve starts from the shared _select query and adds a condition only for each filter it
 * is given, collecting all parameters in one ParametryPrikazu. Each row is mapped by _nacti, which
 * also derives the way of entry and the interval minutes from the joined body and code rows. The
 * Insert overloads replace stored absences: the list overload clears each request fully once and
 * then adds its absences one by one. _seznam turns comma-separated lists into IN clauses for both
 * Retrieve and JeZpracovanoVeMzdach.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// One absence of a request (table workfl_absence): the span, its codes and its amount, written on
    /// each state change of the request with the state it reached.
    /// </summary>
    public class workfl_absence
    {
        /// <summary>
        /// Employee number; with cislo_pom it identifies the employment the absence belongs to.
        /// </summary>
        public decimal os_cislo;
        public short cislo_pom;
        /// <summary>
        /// Wage code and attendance code; Retrieve filters on one of them, chosen by TypKodu.
        /// </summary>
        public int? mzd_kod;
        public int? dch_kod;
        /// <summary>
        /// A null start read from the database becomes DateTime.MinValue.
        /// </summary>
        public DateTime dat_od;
        /// <summary>
        /// A null end becomes DateTime.MaxValue, so an open absence compares as never ending.
        /// </summary>
        public DateTime dat_do;
        /// <summary>
        /// Only the time of day is used for MinOdVPozadavku and MinDoVPozadavku; the date part is
        /// subtracted away.
        /// </summary>
        public DateTime? cas_od;
        public DateTime? cas_do;
        public decimal dny;
        public decimal hodiny;
        public int? doba;
        /// <summary>
        /// stav and sys_stav can each be filtered in Retrieve by a comma-separated list.
        /// </summary>
        public string stav;
        public string sys_stav;
        public string popis;
        public int? workfl_proc_id;
        public int id_poz;
        /// <summary>
        /// Retrieve with jenPlatne skips rows where this is "a"; Insert does not write it.
        /// </summary>
        public string archiv;

        /// <summary>
        /// How the request was entered: half days from the request body (pul_den "a" first, "d"
        /// second), otherwise from the way of entry of the attendance code.
        /// </summary>
        public ZpusobZadaniEnum ZpusobZadani { get; set; } = ZpusobZadaniEnum.Nespecifikovano;
        /// <summary>
        /// Duration asked for per day, in minutes (request body).
        /// </summary>
        public int? DobaVPozadavku { get; set; }
        /// <summary>
        /// Minutes from midnight of the start and end of a time interval request.
        /// </summary>
        public int? MinOdVPozadavku { get; set; }
        public int? MinDoVPozadavku { get; set; }

        /// <summary>
        /// where 1 = 1 lets every filter begin with " and ". The body join takes only non-archived
        /// body rows, and the inner join on workfl_hl drops absences that have no request header.
        /// </summary>
        private const string _select = "select A.os_cislo, A.cislo_pom, A.mzd_kod, A.dch_kod, A.dat_od, A.dat_do, A.cas_od, A.cas_do, A.dny, A.hodiny, A.doba, "
            + "A.stav, A.sys_stav, A.popis, A.workfl_proc_id, A.id_poz, A.archiv, B.pul_den, B.doba as doba_poz, K.zpusob "
            + "from workfl_absence A inner join workfl_hl H on H.id_poz = A.id_poz "
            + "left outer join workfl_body B on B.id_poz = A.id_poz and (B.archiv is null or B.archiv <> 'a') "
            + "left outer join dch_kody K on K.vyr_kod = A.dch_kod where 1 = 1";

        /// <summary>
        /// Absences of requests of type typ (null or "vse": every type) in the period from obd_od to the
        /// end of the month of obd_do. Lists are comma separated; "vse" or empty means no filter. kody
        /// are attendance or wage codes by typKodu. Cancelled and archived requests come too, unless
        /// jenPlatne. upravitPodleKalendare recounts days and hours by the calendar.
        /// </summary>
        public static List<workfl_absence> Retrieve(string typ, int id_poz, string kody, TypKodu typKodu, DateTime? obd_od, DateTime? obd_do,
            string stavy, string sys_stavy, string os_cisla, decimal? os_cislo = null, short? cislo_pom = null, bool upravitPodleKalendare = false,
            int? id_poz_vyloucit = null, bool jenPlatne = false)
        {
            string sql = _select;
            ParametryPrikazu pars = new ParametryPrikazu();
            // An empty or "vse" type adds no condition.
            if (!string.IsNullOrEmpty(typ) && typ != "vse")
            {
                sql += " and H.typ = @typ";
                pars.Add(new VelmeZoString("typ", typ));
            }
            // 0 or a negative id means all requests.
            if (id_poz > 0)
            {
                sql += " and A.id_poz = @id_poz";
                pars.Add(new VelmeZoInt32("id_poz", id_poz));
            }
            // With Nespecifikovano the kody list is ignored entirely.
            if (typKodu != TypKodu.Nespecifikovano)
                sql += _seznam(typKodu == TypKodu.Mzdovy ? "A.mzd_kod" : "A.dch_kod", "kod", kody, s => Convert.ToInt32(s), DbType.Int32, pars);
            if (obd_od != null)
            {
                // Overlap test: the absence ends on or after the start of the period, or has no
                // end.
                sql += " and (A.dat_do >= @obd_od or A.dat_do is null)";
                pars.Add(new VelmeZoDatum("obd_od", obd_od.Value.Date));
            }
            if (obd_do != null)
            {
                sql += " and A.dat_od <= @obd_do";
                // The bound is moved to the last day of obd_do's month: any day in February of a
                // leap year gives 29 February.
                pars.Add(new VelmeZoDatum("obd_do", new DateTime(obd_do.Value.Year, obd_do.Value.Month, 1).AddMonths(1).AddDays(-1)));
            }
            sql += _seznam("A.stav", "stav", stavy, s => s, DbType.String, pars);
            sql += _seznam("A.sys_stav", "sys_stav", sys_stavy, s => s, DbType.String, pars);
            // os_cisla and os_cislo can both be set; then both conditions apply.
            sql += _seznam("A.os_cislo", "os_cislo", os_cisla, s => Convert.ToDecimal(s), DbType.Decimal, pars);
            if (os_cislo != null)
            {
                sql += " and A.os_cislo = @osc";
                pars.Add(new VelmeZoOsCislo("osc", os_cislo.Value));
            }
            if (cislo_pom != null)
            {
                sql += " and A.cislo_pom = @cpom";
                pars.Add(new VelmeZoCisloPom("cpom", cislo_pom.Value));
            }
            if (id_poz_vyloucit != null)
            {
                sql += " and A.id_poz <> @id_poz_vyloucit";
                pars.Add(new VelmeZoInt32("id_poz_vyloucit", id_poz_vyloucit.Value));
            }
            if (jenPlatne)
                sql += " and (A.archiv is null or A.archiv <> 'a') and (H.storno is null or H.storno = 0)";
            sql += " order by A.dat_od, A.id_poz";

            List<workfl_absence> list = new List<workfl_absence>();
            using (IDataReader rdr = SqlPrikaz.ExecuteReader(sql, pars))
            {
                while (rdr.Read())
                    list.Add(_nacti(rdr));
            }
            // Without calendar adjustment the list is returned as read, ordered by start and
            // request.
            return upravitPodleKalendare ? list.UpravHodinyDnyPodleKalendare() : list;
        }

        /// <summary>
        /// Absences of the employment that cover datum, without request id_poz.
        /// </summary>
        public static List<workfl_absence> Retrieve(DateTime datum, decimal os_cislo, short cislo_pom, int? id_poz, bool jenPlatne)
        {
            // datum is passed as obd_od, so only absences ending on or after it are read; the
            // filter below keeps those starting on or before it, leaving the ones covering the
            // day. A null id_poz excludes nothing.
            return Retrieve(null, 0, null, TypKodu.Nespecifikovano, datum, null, null, null, null, os_cislo, cislo_pom, false, id_poz, jenPlatne)
                .Where(aa => aa.dat_od <= datum.Date).ToList();
        }

        /// <summary>
        /// Writes the absences of the requests in the list, in place of what the requests had.
        /// </summary>
        public static void Insert(List<workfl_absence> list)
        {
            // HashSet.Add returns true only the first time it meets an id_poz. The first absence
            // of each request therefore clears all its old rows, and later ones replace only a row
            // with the same start. A later list entry with the same id_poz and dat_od replaces an
            // earlier one.
            HashSet<int> smazane = new HashSet<int>();
            foreach (workfl_absence str in list)
                Insert(str, smazane.Add(str.id_poz));
        }

        /// <summary>
        /// Writes one absence in place of the request's absence with the same start; smazatPozadavek
        /// removes every absence of the request first.
        /// </summary>
        public static void Insert(workfl_absence str, bool smazatPozadavek)
        {
            if (smazatPozadavek)
                DeletePodlePozadavku(str.id_poz);
            else
                SqlPrikaz.ExecuteNonQuery("delete from workfl_absence where id_poz=@id_poz and dat_od=@dat_od", true,
                    new ParametryPrikazu { new VelmeZoInt32("id_poz", str.id_poz), new VelmeZoDatum("dat_od", str.dat_od) });

            // archiv is not among the inserted columns.
            string sql = "insert into workfl_absence (os_cislo, cislo_pom, mzd_kod, dch_kod, dat_od, dat_do, cas_od, cas_do, dny, hodiny, doba, stav, sys_stav, popis, workfl_proc_id, id_poz) "
                + "values (@os_cislo, @cislo_pom, @mzd_kod, @dch_kod, @dat_od, @dat_do, @cas_od, @cas_do, @dny, @hodiny, @doba, @stav, @sys_stav, @popis, @workfl_proc_id, @id_poz)";
            ParametryPrikazu pars = new ParametryPrikazu
            {
                new VelmeZoOsCislo(str.os_cislo),
                new VelmeZoCisloPom(str.cislo_pom),
                new VelmeZoInt32("mzd_kod", str.mzd_kod),
                new VelmeZoInt32("dch_kod", str.dch_kod),
                new VelmeZoDatum("dat_od", str.dat_od),
                new VelmeZoDatum("dat_do", str.dat_do),
                new VelmeZo("cas_od", DbType.DateTime, str.cas_od),
                new VelmeZo("cas_do", DbType.DateTime, str.cas_do),
                new VelmeZoDny(str.dny),
                new VelmeZoHodiny(str.hodiny),
                new VelmeZoInt32("doba", str.doba),
                new VelmeZoString("stav", str.stav),
                new VelmeZoString("sys_stav", str.sys_stav),
                new VelmeZoString("popis", str.popis),
                new VelmeZoInt32("workfl_proc_id", str.workfl_proc_id),
                new VelmeZoInt32("id_poz", str.id_poz),
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, pars);
        }

        public static void DeletePodlePozadavku(int id_poz)
        {
            SqlPrikaz.ExecuteNonQuery("delete from workfl_absence where id_poz=@id_poz", true, new ParametryPrikazu { new VelmeZoInt32("id_poz", id_poz) });
        }

        /// <summary>
        /// Whether payroll already holds the day under one of the wage codes (comma separated): the
        /// transfer of shifts (smen_prenos) where shifts are written, else the attendance transfer
        /// (pichacky) rows written automatically.
        /// </summary>
        public static bool JeZpracovanoVeMzdach(decimal os_cislo, short cislo_pom, DateTime den, string kody)
        {
            ParametryPrikazu pars = new ParametryPrikazu { new VelmeZoOsCislo(os_cislo), new VelmeZoCisloPom(cislo_pom), new VelmeZoDatum(den.Date) };
            // ZapisSmenovnice chooses the table checked: smen_prenos, or pichacky limited to rows
            // whose prizn_aut is "e" or "a".
            string sql = "select count(*) from " + (Pozadavekstabs.ZapisSmenovnice ? "smen_prenos" : "pichacky")
                + " where os_cislo=@os_cislo and cislo_pom=@cislo_pom and dat_od<=@datum and dat_do>=@datum"
                + (Pozadavekstabs.ZapisSmenovnice ? "" : " and prizn_aut in ('e', 'a')")
                + _seznam("kod", "kod", kody, s => Convert.ToInt32(s), DbType.Int32, pars);
            // At least one matching row covering the day means the day is already processed.
            return SqlPrikaz.ExecuteScalarInt32(sql, pars, 0) > 0;
        }

        private static string _seznam(string sloupec, string nazev, string seznam, Func<string, object> hodnota, DbType typ, ParametryPrikazu pars)
        {
            // Both spellings of the no-filter word are accepted.
            if (string.IsNullOrEmpty(seznam) || seznam == "vse" || seznam == "vše")
                return "";
            List<string> jmena = new List<string>();
            // Empty entries are dropped: "A,,B" gives two parameters. Values are trimmed before
            // conversion.
            foreach (string s in seznam.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Parameter names are numbered by position, so stavy "A, B" gives @stav0 and
                // @stav1; different nazev values keep the lists of one query apart.
                jmena.Add("@" + nazev + jmena.Count);
                pars.Add(new VelmeZo(nazev + (jmena.Count - 1), typ, hodnota(s.Trim())));
            }
            // A list made only of commas adds no condition.
            return jmena.Count == 0 ? "" : " and " + sloupec + " in (" + string.Join(", ", jmena) + ")";
        }

        private static workfl_absence _nacti(IDataReader rdr)
        {
            workfl_absence a = new workfl_absence
            {
                os_cislo = GetNullOrData.GetDecimal(rdr, "os_cislo", 0m),
                cislo_pom = GetNullOrData.GetInt16(rdr, "cislo_pom", 0),
                mzd_kod = GetNullOrData.GetInt32(rdr, "mzd_kod"),
                dch_kod = GetNullOrData.GetInt32(rdr, "dch_kod"),
                dat_od = GetNullOrData.GetDateTime(rdr, "dat_od", DateTime.MinValue),
                dat_do = GetNullOrData.GetDateTime(rdr, "dat_do", DateTime.MaxValue),
                cas_od = GetNullOrData.GetDateTime(rdr, "cas_od"),
                cas_do = GetNullOrData.GetDateTime(rdr, "cas_do"),
                dny = GetNullOrData.GetDecimal(rdr, "dny", 0m),
                hodiny = GetNullOrData.GetDecimal(rdr, "hodiny", 0m),
                doba = GetNullOrData.GetInt32(rdr, "doba"),
                stav = GetNullOrData.GetString(rdr, "stav"),
                sys_stav = GetNullOrData.GetString(rdr, "sys_stav"),
                popis = GetNullOrData.GetString(rdr, "popis"),
                workfl_proc_id = GetNullOrData.GetInt32(rdr, "workfl_proc_id"),
                id_poz = GetNullOrData.GetInt32(rdr, "id_poz", 0),
                archiv = GetNullOrData.GetString(rdr, "archiv"),
                DobaVPozadavku = GetNullOrData.GetInt32(rdr, "doba_poz"),
            };
            // A half-day flag in the request body wins over the code's way of entry; with no match
            // ZpusobZadani stays Nespecifikovano.
            string pul_den = GetNullOrData.GetString(rdr, "pul_den", "").Trim();
            string zpusob = GetNullOrData.GetString(rdr, "zpusob", "").Trim();
            if (pul_den == "a") a.ZpusobZadani = ZpusobZadaniEnum.prvni_pulden;
            else if (pul_den == "d") a.ZpusobZadani = ZpusobZadaniEnum.druhy_pulden;
            else if (zpusob == "i") a.ZpusobZadani = ZpusobZadaniEnum.interval_casovy;
            else if (zpusob == "h") a.ZpusobZadani = ZpusobZadaniEnum.doba;
            else if (zpusob == "c") a.ZpusobZadani = ZpusobZadaniEnum.cele_dny;
            if (a.ZpusobZadani == ZpusobZadaniEnum.interval_casovy && a.cas_od != null && a.cas_do != null)
            {
                // Minutes since midnight: a start at 08:30 gives 510 and an end at 13:15 gives
                // 795. They are set only for interval requests that have both times.
                a.MinOdVPozadavku = (int)(a.cas_od.Value - a.cas_od.Value.Date).TotalMinutes;
                a.MinDoVPozadavku = (int)(a.cas_do.Value - a.cas_do.Value.Date).TotalMinutes;
            }
            return a;
        }
    }
}
