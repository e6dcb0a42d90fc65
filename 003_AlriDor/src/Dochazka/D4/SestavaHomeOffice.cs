/*
 * Builds a home-office report with one row per employee and employment relationship active in the
 * month of the report date. The rows come from SQL over the current staff tables or, for months
 * before the current period, the archive tables. The rows can then be narrowed by a dynamic LINQ
 * filter string. Unless home-office data is switched off, calendar events from the start of the
 * year to the day before the plan date are summed into days already taken. Events from the plan
 * date to year end are matched against planned working periods and counted per month. Rows and
 * events are joined on a key of personal number and relationship number.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Reminder;
using Microsoft.Practices.EnterpriseLibrary.Common.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Dynamic.Core;

namespace AlriDor.Dochazka.D4
{
    public class SestavaHomeOffice
    {
        public int id_podniku { get; set; }
        public decimal os_cislo { get; set; }
        public Int16 cislo_pom { get; set; }
        public string jmeno { get; set; }
        public string prijmeni { get; set; }
        public string kmen_str { get; set; }
        public string kmen_str_nazev { get; set; }
        public string ks_pobocka_nazev { get; set; }
        public string prac_str { get; set; }
        public string prac_str_nazev { get; set; }
        public string ps_pobocka_nazev { get; set; }
        public string druh_pom_j { get; set; }
        public string druh_pom_j_vyznam { get; set; }
        public string rez_zakazka { get; set; }
        public string rozp_kateg { get; set; }
        public decimal hod_uvazek { get; set; }
        /// <summary>
        /// A non-null value puts the person into the set whose k_p_doba_home events are also loaded
        /// in GetPrehled.
        /// </summary>
        public Int16? homeof_typ_kal { get; set; }
        /// <summary>
        /// Home-office days taken from the start of the year to the day before the plan date, with
        /// a half-day record counting 0.5; stays null when the person has no such records.
        /// </summary>
        public decimal? cerpani { get; set; }
        public decimal? plan { get; set; }
        /// <summary>
        /// plan_1 to plan_12 hold planned home-office days for January to December; a month with
        /// nothing planned stays null.
        /// </summary>
        public decimal? plan_1 { get; set; }
        public decimal? plan_2 { get; set; }
        public decimal? plan_3 { get; set; }
        public decimal? plan_4 { get; set; }
        public decimal? plan_5 { get; set; }
        public decimal? plan_6 { get; set; }
        public decimal? plan_7 { get; set; }
        public decimal? plan_8 { get; set; }
        public decimal? plan_9 { get; set; }
        public decimal? plan_10 { get; set; }
        public decimal? plan_11 { get; set; }
        public decimal? plan_12 { get; set; }
        /// <summary>
        /// Lifted decimal addition: if either part is null the total is null, so cerpani 4 with
        /// plan null gives null.
        /// </summary>
        public decimal? celkem => cerpani + plan;
        public static List<SestavaHomeOffice> GetPrehled(DateTime? p_datum = null, string filtr = null, bool vcetneHODat = true)
        {
            var datum = (p_datum ?? DateTime.Now.Date);
            // The plan date is capped at today, so a future report date still counts past usage
            // only up to yesterday.
            var datum_plan = DateTime.Now.Date < datum.Date ? DateTime.Now.Date : datum;
            var kody_homeoff = PlanovaniSmen.GetDochKody("HomeOffice").Select(x => x.kod).ToList();

            var obdobi = datum_plan.Date.PrvniDen();
            // Months before the current period are read from the archive tables, where each
            // monthly snapshot is selected by datum = obdobi in both the join and the WHERE
            // clause.
            var uzavrene = obdobi < Globals.AktObdobi;
            var konec_obdobi = obdobi.PosledniDen();
            var zacatek_roku = datum_plan.PrvniDenRoku();
            var konec_roku = datum_plan.PosledniDenRoku();

            var dej_prac = uzavrene ? "prac_zal" : "pracovnici";
            var dej_pom = uzavrene ? "pom_zal" : "prac_pom";

            // A relationship is listed if it starts by the month's last day and ends on or after
            // its first day or has no end date; for example, one ending on the 10th of the month
            // still appears.
            var sqlText = "SELECT " +
                "z.id_podniku, " +
                "z.os_cislo, " +
                "p.cislo_pom, " +
                "z.jmeno, " +
                "z.prijmeni, " +
                "z.kmen_str, " +
                "ks.nazev AS kmen_str_nazev, " +
                "ksp.nazev AS ks_pobocka_nazev, " +
                "p.prac_str, " +
                "s.nazev AS prac_str_nazev, " +
                "psp.nazev AS ps_pobocka_nazev, " +
                "p.rez_zakazka, " +
                "p.rozp_kateg, " +
                "p.druh_pom_j, " +
                "dp.vyznam AS druh_pom_j_vyznam, " +
                "p.hod_uvazek, " +
                "p.homeof_typ_kal " +
                "FROM " + dej_prac + " z " +
                "LEFT OUTER JOIN stred ks ON z.kmen_str = ks.str " +
                "LEFT OUTER JOIN pobocky ksp ON ks.pobocka = ksp.pobocka " +
                "INNER JOIN " + dej_pom + " p ON z.os_cislo = p.os_cislo AND p.datum_nastupu <= " + SqlPrikaz.Parameter("konec_obdobi") + " AND (p.datum_ukonc >= " + SqlPrikaz.Parameter("obdobi") + " OR p.datum_ukonc IS NULL) " + (uzavrene ? "AND p.datum = " + SqlPrikaz.Parameter("obdobi") + " " : "") +
                "LEFT OUTER JOIN stred s ON p.prac_str = s.str " +
                "LEFT OUTER JOIN pobocky psp ON s.pobocka = psp.pobocka " +
                "LEFT OUTER JOIN cis_druh_pom dp ON p.druh_pom_j = dp.uziv_druh " +
                "WHERE 1=1 " +
                (uzavrene ? "AND z.datum = " + SqlPrikaz.Parameter("obdobi") : "");

            var p = new ParametryPrikazu
            {
                new VelmeZo("obdobi",DbType.Date, obdobi),
                new VelmeZo("konec_obdobi",DbType.Date, konec_obdobi),
                new VelmeZo("kody_homeoff",DbType.Int16, kody_homeoff),
                new VelmeZo("zacatek_roku",DbType.Date, zacatek_roku),
            };

            var prehled = SqlPrikaz.ExecuteToList<SestavaHomeOffice>(sqlText, true, p);

            // filtr is a System.Linq.Dynamic.Core expression evaluated in memory over the loaded
            // rows, not sent to SQL.
            if (!string.IsNullOrEmpty(filtr)) prehled = prehled.AsQueryable().Where(filtr).ToList();

            if (!vcetneHODat) return prehled;

            var vsichni = prehled.Select(x => x.os_cislo).Distinct().OrderBy(x => x).ToList();
            var homeoff_vsichni = prehled.Where(x => x.homeof_typ_kal != null).Select(x => x.os_cislo).Distinct().OrderBy(x => x).ToList();

            var kody_Cerpani = new List<string>()
            {
                    "k_homeoff",
                    "k_homeoff_sml",
            };

            var kody_PlanCerpani = new List<string>()
            {
                    "k_homeoff",
                    "k_homeoff_sml",
                    "k_p_doba",
                    "k_p_plan",
            };

            var upozorneni = new List<string>()
            {
                    "homeoff",
            };

            var kody_PlanHomeOffice = new List<string>()
            {
                    "k_p_doba_home",
            };

            var businessdochkody = PlanovaniSmen.GetDochKody("HomeOffice").ToDictionary(x => x.kod, x => x);

            // Past events are grouped by the same os_cislo_cislo_pom key used for the rows and
            // flattened into their attendance records, whose zp value decides between a half and a
            // full day.
            var minulost = ZamKalendar.GetUdalosti(zacatek_roku, datum_plan.AddDays(-1), kody_Cerpani, null, null, vsichni, 2000).GroupBy(x => x.OsCislo.ToString() + "_" + x.CisloPom.ToString()).ToDictionary(g => g.Key, g => g.SelectMany(x => x.ToDchZaznamFull().zaznam).ToList());

            // Future events include planned work periods (k_p_doba) for everyone; k_p_doba_home
            // events are added only for people with a home-office calendar type.
            var budoucnost_1 = ZamKalendar.GetUdalosti(datum_plan, konec_roku, kody_PlanCerpani, upozorneni, new List<string>() { "n", "r" }, vsichni, 2000);
            var budoucnost_2 = ZamKalendar.GetUdalosti(datum_plan, konec_roku, kody_PlanHomeOffice, null, null, homeoff_vsichni, 2000);

            // Events without a code are dropped except work periods, and k_p_plan events are kept
            // only if their code is a HomeOffice code; the null check runs first, so Kod.Value is
            // never read on a null code.
            var budoucnost = budoucnost_1.Union(budoucnost_2).Where(x => (x.Kod != null || x.Typ == "k_p_doba") && (x.Typ != "k_p_plan" || businessdochkody.ContainsKey(x.Kod.Value))).GroupBy(x => x.OsCislo.ToString() + "_" + x.CisloPom.ToString()).ToDictionary(g => g.Key, g => g.ToList());

            prehled.ForEach(item =>
            {
                var key = item.os_cislo.ToString() + "_" + item.cislo_pom.ToString();
                if (minulost.ContainsKey(key))
                    item.cerpani = minulost[key].Select(x => x.zp == "p" ? 0.5M : 1M).Sum();
                if (budoucnost.ContainsKey(key))
                {
                    // For each work period, gathers every event of the same person that overlaps
                    // it in time, where touching ends do not count; the work period is in its own
                    // group, so Count > 1 means something else overlaps.
                    var konflikty = budoucnost[key]
                        .Where(x => x.Typ == "k_p_doba")
                        .Select(prace => budoucnost[key].Where(a => a.Start < prace.End && a.End > prace.Start))
                        .Where(g => g.Count() > 1)
                        ;
                    var dic = new Dictionary<int, decimal>();
                    konflikty.ForEach(g =>
                    {
                        // Only one event per overlapping group is counted, chosen by this fixed
                        // priority; a group with none of these types adds nothing.
                        var ho = g.FirstOrDefault(x => x.Typ == "k_homeoff") ??
                            g.FirstOrDefault(x => x.Typ == "k_homeoff_sml") ??
                            g.FirstOrDefault(x => x.Typ == "homeoff") ??
                            g.FirstOrDefault(x => x.Typ == "k_p_plan") ??
                            g.FirstOrDefault(x => x.Typ == "k_p_doba_home");

                        if (ho == null) return;

                        // A code whose zpusob is p counts as half a day; a missing zpusob is
                        // treated as c and counts as a full day.
                        var pocet = (businessdochkody[ho.Kod.Value]?.zpusob ?? "c") == "p" ? 0.5M : 1M;

                        // Days go to the month in which the chosen event starts; for example, two
                        // half-day events and one full-day event starting in March give dic[3] =
                        // 2.
                        dic[ho.Start.Month] = dic.TryGetValue(ho.Start.Month, out var predchozi) ? predchozi + pocet : pocet;
                    });

                    item.plan_1 = dic.TryGetValue(1, out var d01) ? (decimal?)d01 : null;
                    item.plan_2 = dic.TryGetValue(2, out var d02) ? (decimal?)d02 : null;
                    item.plan_3 = dic.TryGetValue(3, out var d03) ? (decimal?)d03 : null;
                    item.plan_4 = dic.TryGetValue(4, out var d04) ? (decimal?)d04 : null;
                    item.plan_5 = dic.TryGetValue(5, out var d05) ? (decimal?)d05 : null;
                    item.plan_6 = dic.TryGetValue(6, out var d06) ? (decimal?)d06 : null;
                    item.plan_7 = dic.TryGetValue(7, out var d07) ? (decimal?)d07 : null;
                    item.plan_8 = dic.TryGetValue(8, out var d08) ? (decimal?)d08 : null;
                    item.plan_9 = dic.TryGetValue(9, out var d09) ? (decimal?)d09 : null;
                    item.plan_10 = dic.TryGetValue(10, out var d10) ? (decimal?)d10 : null;
                    item.plan_11 = dic.TryGetValue(11, out var d11) ? (decimal?)d11 : null;
                    item.plan_12 = dic.TryGetValue(12, out var d12) ? (decimal?)d12 : null;
                    // plan is the total of the monthly values; it is 0 rather than null when the
                    // person has future events but none overlaps a work period.
                    item.plan = dic.Sum(g => g.Value);
                }
                return;
            });

            return prehled;
        }
    }
}
