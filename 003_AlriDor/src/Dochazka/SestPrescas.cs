/*
 * Builds three attendance reports. GetPrehled lists employments whose workplace has attribute 1002
 * set to "A" and, from calendar events, the days each person was at work. NacistPrescasy builds an
 * overtime table row by row from stored overtime plus the difference up to a chosen day.
 * SestavaPrescasy returns balances and limits from one SQL query. Each method reads the live
 * tables or the *_zal tables, which are filtered by period, depending on whether the requested
 * period is earlier than Globals.AktObdobi, and no state is shared beyond those global period
 * values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI;
using AlriDor.Data;
using System.Data.OracleClient;
using AlriDor.Funkce;
using AlriDor.Dochazka;
using AlriDor;
using AlriDor.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.Data.Common;
using AlriDor.Reminder;
using static AlriDor.Reminder.ZamKalendar;
using Itenso.TimePeriod;
using static System.Collections.Specialized.BitVector32;
using AlriDor.PracovniMista;
using static AlriDor.Dochazka.SestParkMisto;
using static QRCoder.PayloadGenerator;

namespace AlriDor.Dochazka
{
    public class SestParkMisto
    {
        /// <summary>
        /// Row filled by ToList&lt;ParkMisto&gt;, which maps query columns to properties of the
        /// same name; dny stays null unless the person has k_p_doba work events.
        /// </summary>
        public class ParkMisto
        {
            public decimal os_cislo { get; set; }
            public short cislo_pom { get; set; }
            public string prijmeni { get; set; }
            public string jmeno { get; set; }
            public string prac_str { get; set; }
            public string prac_str_nazev { get; set; }
            public string rez_zakazka { get; set; }
            public string rozp_kateg { get; set; }
            public string druh_pom_j { get; set; }
            public string druh_pom_j_vyznam { get; set; }
            public List<DateTime> dny { get; set; }
        }

        /// <summary>
        /// When datum_do is missing or earlier than datum, it becomes one month after datum minus a
        /// day, so the 15th of one month gives the 14th of the next.
        /// </summary>
        public static List<ParkMisto> GetPrehled(DateTime? datum = null, DateTime? datum_do = null)
        {
            datum = (datum ?? Globals.AktObdobi).Date;
            DateTime prv_den = datum.Value.PrvniDen();
            // For a month before the current period, the *_zal tables are used and both joins are
            // restricted to rows whose datum equals the given datum.
            bool jde_o_zalohu = prv_den < Globals.AktObdobi;
            DateTime pos_den = prv_den.PosledniDen();
            string tab = jde_o_zalohu ? "prac_zal" : "pracovnici";
            string tab_p = jde_o_zalohu ? "pom_zal" : "prac_pom";
            datum_do = (datum_do == null || datum_do < datum) ? datum.Value.AddMonths(1).AddDays(-1).Date : datum_do.Value.Date;

            // Loads attribute 1002 for workplaces as of the month's first day; pred_list keeps the
            // distinct, sorted workplace ids whose value, trimmed and upper-cased, equals "A".
            PracMistAtrib atrib = new PracMistAtrib(null, new List<short> { 1002 }, null, prv_den);
            List<StrPracmistoVlastnost> pred_atrib = atrib.AtributyList;
            List<int> pred_list = pred_atrib.FindAll(a => a.Hodnota.Trim().ToUpper() == "A").Select(a => a.IdPracmist).Distinct().OrderBy(i => i).Select(i => i).ToList();

            // An employment qualifies if it started by datum_do and had not ended before datum, so
            // it overlaps the range at some point; the workplace list binds to IN (@prac_mista).
            string cmd = $@"SELECT z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.prac_str, s.nazev AS prac_str_nazev, p.rez_zakazka, p.rozp_kateg, p.druh_pom_j, dp.vyznam AS druh_pom_j_vyznam, p.id_pracmist FROM {tab} z INNER JOIN {tab_p} p ON z.os_cislo = p.os_cislo AND p.id_pracmist IN (@prac_mista) AND p.datum_nastupu <= @datum_do AND (p.datum_ukonc >= @datum OR p.datum_ukonc IS NULL) {(jde_o_zalohu ? "AND p.datum = @datum " : " ")}LEFT OUTER JOIN stred s ON p.prac_str = s.str LEFT OUTER JOIN cis_druh_pom dp ON p.druh_pom_j = dp.uziv_druh WHERE 1=1 {(jde_o_zalohu ? "AND z.datum = @datum " : " ")}";
            var param = new ParametryPrikazu { new VelmeZo("datum", DbType.Date, datum), new VelmeZo("datum_do", DbType.Date, datum_do), new VelmeZo("prac_mista", DbType.Int32, pred_list) };
            List<ParkMisto> list = SqlPrikaz.ExecuteCommand(cmd, true, true, ref param).ToList<ParkMisto>();
            // With no employments found, the calendar is never queried and the empty list is
            // returned.
            if (list.Count > 0)
            {
                List<decimal> osoby = list.Select(r => r.os_cislo).Distinct().OrderBy(d => d).Select(d => d).ToList();
                List<string> druhy = new List<string>{ "k_p_doba", "k_p_doba_home", "k_cesta", "k_homeoff", "k_homeoff_sml", "k_abs", "k_volno", "k_benef", "k_dovol" };
                // Calendar events run to the day after datum_do so that events on the last day are
                // included; only the nine listed calendar kinds and the people already found are
                // requested.
                List<KSAppointment> events = ZamKalendar.GetUdalosti((DateTime)datum, ((DateTime)datum_do).AddDays(1), druhy, null, null, osoby, 2000);
                // Work events are those whose first "Kalendare" resource key is k_p_doba and that
                // carry a personal number; all other events are grouped per person as non-work
                // time.
                List<KSAppointment> prac_events = events.FindAll(k => Equals(k.Resources.GetResourcesByType("Kalendare")?.FirstOrDefault()?.Key, "k_p_doba")).FindAll(a => a.OsCislo.HasValue);
                Dictionary<decimal, List<KSAppointment>> os_events_npr = events.Except(prac_events).GroupBy(a => (decimal)a.OsCislo).Select(g => new { key = g.Key, val = g.ToList() }).ToDictionary(x => x.key, x => x.val);
                Dictionary<decimal, List<KSAppointment>> os_events = prac_events.GroupBy(a => (decimal)a.OsCislo).Select(g => new { key = g.Key, val = g.ToList() }).ToDictionary(x => x.key, x => x.val);
                // One whole-day range for each day from datum through datum_do inclusive, used
                // later to test overlap day by day.
                TimePeriodCollection vse_casove = new TimePeriodCollection();
                for (DateTime i = (DateTime)datum; i <= (DateTime)datum_do; i = i.AddDays(1))
                {
                    vse_casove.Add(new TimeRange(i, System.TimeSpan.FromDays(1)));
                }
                foreach (ParkMisto m in list)
                {
                    // People without work events keep dny as null, which is distinct from an empty
                    // list.
                    if (os_events.ContainsKey(m.os_cislo))
                    {
                        List<KSAppointment> os_prac_list = os_events[m.os_cislo];
                        List<KSAppointment> l_nepr = os_events_npr.ContainsKey(m.os_cislo) ? os_events_npr[m.os_cislo] : new List<KSAppointment>();
                        // Each work event has that person's non-work events cut out and only
                        // pieces of positive length remain, e.g. work 8:00–16:00 with an absence
                        // 10:00–12:00 leaves 8:00–10:00 and 12:00–16:00.
                        TimePeriodCollection v_praci = new TimePeriodCollection(os_prac_list.Select(p => p.Subtract(l_nepr)).Select(tpc => tpc).SelectMany(tpc => tpc).ToList().FindAll(tp => tp.Duration > System.TimeSpan.Zero));
                        // A day is listed when any remaining piece overlaps it, and the day's
                        // start at midnight is stored.
                        m.dny = vse_casove.ToList<ITimePeriod>().FindAll(d => v_praci.HasOverlapPeriods(d)).Select(d => d.Start).ToList();
                    }
                }
            }
            return list;
        }
    }
        

    public class SestPrescas
    {
        /// <summary>
        /// co equal to "prac_str" filters by the employment's centre; any other value filters by
        /// the person's kmen_str. prac_stred is a comma-separated list of centres, optionally
        /// single-quoted.
        /// </summary>
        public static DataTable NacistPrescasy(DateTime zvolene, string co, string prac_stred)
        {
            DateTime aktObdo = Globals.AktObdobi;

            string cmdText = "";
            string tablePracZalohy = "";
            DateTime datum_obd = new DateTime(zvolene.Year, zvolene.Month, 1);

            // An empty selection becomes '-1', which SeznamStredisek turns into the single value
            // -1 for the IN list.
            if (string.IsNullOrEmpty(prac_stred))
                prac_stred = "'-1'";

            var param = new ParametryPrikazu { new VelmeZo("prac_stred", DbType.String, SeznamStredisek(prac_stred)) };

            // A chosen day earlier than the current period reads pom_zal/prac_zal rows stored for
            // that month's first day.
            if (aktObdo > zvolene)
            {
                // The table name chosen here only feeds the doch_karta condition handed to
                // Dch_vse_podminka; the joins below always use both tables.
                if (ParametryDochazky.PO_POMERECH)
                    tablePracZalohy = "pom_zal";
                else
                    tablePracZalohy = "prac_zal";

                // Dates are embedded as text through SqlPrikaz.ValueToString, while the centre
                // list goes in as the @prac_stred parameter. Employments must be active on the
                // chosen day itself.
                cmdText = "Select prac_zal.os_cislo, prac_zal.jmeno, prac_zal.prijmeni, pom_zal.cislo_pom, " +
                        "pom_zal.prac_str, prac_zal.kmen_str from prac_zal inner join pom_zal on prac_zal.os_cislo = pom_zal.os_cislo " +
                        " where pom_zal.datum = " + SqlPrikaz.ValueToString(datum_obd) +
                        " and prac_zal.datum = " + SqlPrikaz.ValueToString(datum_obd) +
                        " and pom_zal.datum_nastupu <= " + SqlPrikaz.ValueToString(zvolene) +
                        " and (pom_zal.datum_ukonc >= " + SqlPrikaz.ValueToString(zvolene) +
                        " or pom_zal.datum_ukonc is null)";
                cmdText += DochazkaFunkce.Dch_vse_podminka(" and " + tablePracZalohy + ".doch_karta = 'a'");
                if (co == "prac_str")
                    cmdText += " and pom_zal.prac_str in(@prac_stred) ";
                else
                    cmdText += " and prac_zal.kmen_str in(@prac_stred) ";

                cmdText += " order by prac_zal.os_cislo ";
            }
            else
            {
                if (ParametryDochazky.PO_POMERECH)
                    tablePracZalohy = "prac_pom";
                else
                    tablePracZalohy = "pracovnici";

                cmdText = "Select pracovnici.os_cislo, pracovnici.jmeno, pracovnici.prijmeni, prac_pom.cislo_pom, " +
                        "prac_pom.prac_str, pracovnici.kmen_str from pracovnici inner join prac_pom on pracovnici.os_cislo = prac_pom.os_cislo" +
                        " where prac_pom.datum_nastupu <= " + SqlPrikaz.ValueToString(zvolene) +
                        " and (prac_pom.datum_ukonc >= " + SqlPrikaz.ValueToString(zvolene) +
                        " or prac_pom.datum_ukonc is null)";
                cmdText += DochazkaFunkce.Dch_vse_podminka(" and " + tablePracZalohy + ".doch_karta = 'a'");
                if (co == "prac_str" && prac_stred != "")
                    cmdText += " and prac_pom.prac_str in(@prac_stred) ";
                else if (prac_stred != "")
                    cmdText += " and pracovnici.kmen_str in(@prac_stred) ";
                
                cmdText += " order by pracovnici.os_cislo ";
            }

            // Column order must match the argument order of Rows.Add below.
            DataTable dataTableSestpi = new DataTable("sestava_prescasu");
            dataTableSestpi.Columns.Add("os_cislo", typeof(decimal));
            dataTableSestpi.Columns.Add("prijmeni", typeof(string));
            dataTableSestpi.Columns.Add("jmeno", typeof(string));
            dataTableSestpi.Columns.Add("cislo_pom", typeof(short));
            dataTableSestpi.Columns.Add("prac_str", typeof(string));
            dataTableSestpi.Columns.Add("kmen_str", typeof(string));
            dataTableSestpi.Columns.Add("minule", typeof(string));
            dataTableSestpi.Columns.Add("aktualni", typeof(string));
            dataTableSestpi.Columns.Add("soucet", typeof(string));

            if (cmdText != "")
            {
                using (DataTable tabulka = SqlPrikaz.ExecuteCommand(cmdText, true, true, ref param))
                using (IDataReader reader = tabulka.CreateDataReader())
                {
                    decimal os_cislo;
                    string jmeno, prijmeni, prac_str, kmen_str;
                    short cislo_pom;
                    string minule = null, aktualni = null, soucet = null;
                    // Each row is added only if the current user's row rights allow that personal
                    // number and employment; other rows are skipped silently.
                    Prava.RadkovePrava OznaceniOperace = Globals.RadkovePrava;
                    while (reader.Read())
                    {
                        os_cislo = (decimal)AlriDor.Data.GetNullOrData.GetDecimal(reader, "os_cislo");
                        // A missing employment number reads as -1.
                        cislo_pom = AlriDor.Data.GetNullOrData.GetInt16(reader, "cislo_pom", -1);

                        if (OznaceniOperace.OsCislo(os_cislo, cislo_pom))
                        {
                            prijmeni = AlriDor.Data.GetNullOrData.GetString(reader, "prijmeni");
                            jmeno = AlriDor.Data.GetNullOrData.GetString(reader, "jmeno");
                            prac_str = AlriDor.Data.GetNullOrData.GetString(reader, "prac_str");
                            kmen_str = AlriDor.Data.GetNullOrData.GetString(reader, "kmen_str");
                            minule = null;
                            aktualni = null;
                            soucet = null;

                            // celkem is the overtime total stored for the month of the chosen day,
                            // while raz is the difference up to the chosen day; both are in
                            // minutes and formatted with Cas_na_min.GetCas, so 90 and -30 give a
                            // sum of 60 minutes.
                            int celkem = (int)Prtl_prescasy.GetSumaPresc(os_cislo, cislo_pom, datum_obd);

                            minule = Cas_na_min.GetCas(celkem);

                            int raz = Prtl_prescasy.RozdilKeDni(os_cislo, cislo_pom, zvolene);

                            aktualni = Cas_na_min.GetCas(raz);
                            soucet = Cas_na_min.GetCas(raz + celkem);


                            dataTableSestpi.Rows.Add(os_cislo, prijmeni, jmeno, cislo_pom, prac_str, kmen_str, minule, aktualni, soucet);
                        }
                    }
                }
            }

            return dataTableSestpi;
        }

        /// <summary>
        /// Splits on commas, trims each item, strips one pair of surrounding single quotes and
        /// turns doubled quotes into one, so "'A', 'B''C', D" yields A, B'C and D; an empty item
        /// stays an empty string.
        /// </summary>
        private static List<string> SeznamStredisek(string seznam)
        {
            return seznam.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'") ? s.Substring(1, s.Length - 2).Replace("''", "'") : s)
                .ToList();
        }

        public static DataTable SestavaPrescasy(DateTime? obdobi = null)
        {
            // obdobi is moved to the first day of its month; OdPrvniho and pocetMesicu describe
            // the year so far, e.g. for April they are January 1st and 4.
            obdobi = (obdobi ?? Globals.AktObdobi).PrvniDen(); //aktualni
            DateTime datumObdobiMinule = obdobi.Value.AddMonths(-1); // minule opdb dle aktualniho
            DateTime OdPrvniho = new DateTime(obdobi.Value.Year, 1, 1);
            int pocetMesicu = obdobi.Value.Month;
            var jde_o_zalohu = obdobi < Globals.AktObdobi;
            // Model tables switch to dch_modely_zal by comparing with AktObdobiDochazka, which can
            // differ from the period used for the employee tables.
            var jde_o_zalohu_doch = obdobi < Globals.AktObdobiDochazka;
            DateTime pos_den = obdobi.Value.PosledniDen();

            var tab = jde_o_zalohu ? "prac_zal" : "pracovnici";
            var tab_p = jde_o_zalohu ? "pom_zal" : "prac_pom";
            var tab_model = jde_o_zalohu_doch ? "dch_modely_zal" : "dch_modely";
            // Chooses whether model_pd is read from the employment row or the person row.
            var tab_p_p = ParametryDochazky.PO_POMERECH ? "p" : "z";

            DateTime aktual_datum = DateTime.Now.Date;
            // Today is used only when it falls inside the period; otherwise the period's last day
            // is used.
            if (aktual_datum > pos_den || aktual_datum < obdobi) { aktual_datum = pos_den; }

            DateTime datumProSaldo = aktual_datum;
            // When today is inside the period and not its first day, balances stop at yesterday,
            // e.g. on the 10th they sum days 1–9.
            if ((aktual_datum.Day > 1) && (DateTime.Now.Date == aktual_datum.Date)) { datumProSaldo = aktual_datum.AddDays(-1); }

            // saldo sums daily differences from the period start to datumProSaldo, and saldo_odhad
            // extends the year-to-date sum to twelve months, e.g. 600 after 4 months gives 600 / 4
            // * 12 = 1800. dmi is the default model (def_model = 1), giving default limits next to
            // those of the person's own model dm.
            string cmd = $@"SELECT z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.prac_str, s.nazev AS prac_str_nazev, p.rez_zakazka, p.rozp_kateg, p.druh_pom_j, dp.vyznam AS druh_pom_j_vyznam, p.hod_uvazek, p.id_pracmist, z.kmen_str, s2.nazev AS kmen_str_nazev, dchz.pr_prevedeno AS minule_saldo, (SELECT SUM(ds.rozdil) FROM dch_den_suma ds WHERE p.os_cislo = ds.os_cislo AND p.cislo_pom = ds.cislo_pom AND ds.datum BETWEEN @obdobi AND @datumProSaldo) AS saldo, (((SELECT SUM(dr.rozdil) FROM dch_den_suma dr WHERE p.os_cislo = dr.os_cislo AND p.cislo_pom = dr.cislo_pom AND dr.datum BETWEEN @prvni_obdobi AND @datumProSaldo) ) / @pocet_mesicu * 12) AS saldo_odhad, dchz.pr_proplaceno, dchz.nariz_prescas, dchz.pr_suma_rok, dmi.pr_nepl_limit AS pr_nepl_limit_i, dmi.pr_nepl_limit_v AS pr_nepl_limit_v_i, dm.pr_nepl_limit AS pr_nepl_limit, dm.pr_nepl_limit_v AS pr_nepl_limit_v, dm.id AS dm_id FROM {tab} z INNER JOIN {tab_p} p ON z.os_cislo = p.os_cislo AND p.datum_nastupu <= @konec_obdobi AND (p.datum_ukonc >= @obdobi OR p.datum_ukonc IS NULL) {(jde_o_zalohu ? "AND p.datum = @obdobi " : " ")}LEFT OUTER JOIN dch_zpracovani dchz ON p.os_cislo = dchz.os_cislo AND p.cislo_pom = dchz.cislo_pom AND dchz.obdobi = @obdobi LEFT OUTER JOIN stred s ON p.prac_str = s.str LEFT OUTER JOIN stred s2 ON z.kmen_str = s2.str LEFT OUTER JOIN cis_druh_pom dp ON p.druh_pom_j = dp.uziv_druh LEFT OUTER JOIN {tab_model} dmi ON dmi.def_model = 1 {(jde_o_zalohu_doch ? "AND dmi.datum = @obdobi " : " ")}LEFT OUTER JOIN {tab_model} dm ON {tab_p_p}.model_pd = dm.id {(jde_o_zalohu_doch ? "AND dm.datum = @obdobi " : " ")}WHERE z.datum_nastupu <= @konec_obdobi AND (z.datum_vystupu >= @obdobi OR z.datum_vystupu IS NULL) {(jde_o_zalohu ? "AND z.datum = @obdobi " : " ")}";
            var param = new ParametryPrikazu { new VelmeZo("obdobi", DbType.DateTime, obdobi.Value), new VelmeZo("konec_obdobi", DbType.DateTime, pos_den), new VelmeZo("minule_obdobi", DbType.DateTime, datumObdobiMinule), new VelmeZo("prvni_obdobi", DbType.DateTime, OdPrvniho), new VelmeZo("pocet_mesicu", DbType.Int32, pocetMesicu), new VelmeZo("aktual_datum", DbType.DateTime, aktual_datum), new VelmeZo("datumProSaldo", DbType.DateTime, datumProSaldo) };
            DataTable vysledek = SqlPrikaz.ExecuteCommand(cmd, true, true, ref param);

            return vysledek;
        }
    }
}
