/*
 * Builds a 28-day attendance grid starting today, from employees and their employment
 * relationships active in that window. A single SQL query attaches each row's home and work cost
 * centre hierarchy and its company. Calendar events of the listed types for those people are then
 * fetched and split per person. For each working-time event, the share not covered by other
 * overlapping events decides whether that date is marked 1 or 0. Everything runs in the
 * constructor, so Sestava is filled once an instance exists, and grouped rows can be folded by
 * GetSumyZaJednotku into per-unit daily counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Reminder;
using static AlriDor.Reminder.ZamKalendar;

namespace AlriDor.Dochazka
{
    public class SestPritomnost
    {

        /// <summary>
        /// One result row: identifiers and names from the query plus dny, which maps a date string
        /// to a 0/1 attendance flag, or to a summed count in rows built by GetSumyZaJednotku.
        /// </summary>
        public class pritonost_row
        {
            public pritonost_row()
            {
                // Created empty so getDay and the merge in GetSumyZaJednotku work even when no
                // events matched the row.
                this.dny = new Dictionary<string, int>();
            }

            public string jednotka { get; set; }
            public string jednotka_nazev { get; set; }
            public decimal os_cislo { get; set; }

            public Int16 cislo_pom { get; set; }
            public int id_pracmist { get; set; }
            public string cis_pracmist { get; set; }
            public string naz_pracmist { get; set; }

            public string kmen_str { get; set; }
            public string kmen_str_nazev { get; set; }
            public int? ks_cis_divize { get; set; }
            public string ks_divize_nazev { get; set; }
            public int? ks_skup_str { get; set; }
            public string ks_skup_nazev { get; set; }
            public int? ks_pobocka { get; set; }
            public string ks_pobocka_nazev { get; set; }

            public string prac_str { get; set; }
            public string prac_str_nazev { get; set; }
            public int? cis_divize { get; set; }
            public string divize_nazev { get; set; }
            public int? skup_str { get; set; }
            public string skup_nazev { get; set; }
            public int? pobocka { get; set; }
            public string pobocka_nazev { get; set; }

            public int id_podniku { get; set; }
            public string podnik_nazev { get; set; }

            public DateTime datum_od { get; set; }

            /// <summary>
            /// Keys come from Date.ToShortDateString, so writers and getDay must format under the
            /// same culture for lookups to match.
            /// </summary>
            public Dictionary<string, int> dny { get; set; }

            /// <summary>
            /// Looks up the date that lies day days after datum_od, and a date with no entry reads
            /// as 0, so absence and missing data look alike. Example: datum_od on the 1st and day 3
            /// give the key for the 4th.
            /// </summary>
            public int getDay(int day)
            {
                if (!this.dny.ContainsKey(this.datum_od.AddDays(day).Date.ToShortDateString()))
                {
                    return 0;
                }
                return this.dny[this.datum_od.AddDays(day).Date.ToShortDateString()];
            }

            /// <summary>
            /// d0 through d27 expose the 28 days as fixed columns for binding, each reading getDay
            /// with its own offset.
            /// </summary>
            public int d0 {
                get {
                    return this.getDay(0);
                }
            }

            public int d1
            {
                get
                {
                    return this.getDay(1);
                }
            }

            public int d2
            {
                get
                {
                    return this.getDay(2);
                }
            }

            public int d3
            {
                get
                {
                    return this.getDay(3);
                }
            }

            public int d4
            {
                get
                {
                    return this.getDay(4);
                }
            }

            public int d5
            {
                get
                {
                    return this.getDay(5);
                }
            }

            public int d6
            {
                get
                {
                    return this.getDay(6);
                }
            }

            public int d7
            {
                get
                {
                    return this.getDay(7);
                }
            }

            public int d8
            {
                get
                {
                    return this.getDay(8);
                }
            }

            public int d9
            {
                get
                {
                    return this.getDay(9);
                }
            }

            public int d10
            {
                get
                {
                    return this.getDay(10);
                }
            }

            public int d11
            {
                get
                {
                    return this.getDay(11);
                }
            }

            public int d12
            {
                get
                {
                    return this.getDay(12);
                }
            }

            public int d13
            {
                get
                {
                    return this.getDay(13);
                }
            }

            public int d14
            {
                get
                {
                    return this.getDay(14);
                }
            }

            public int d15
            {
                get
                {
                    return this.getDay(15);
                }
            }

            public int d16
            {
                get
                {
                    return this.getDay(16);
                }
            }

            public int d17
            {
                get
                {
                    return this.getDay(17);
                }
            }

            public int d18
            {
                get
                {
                    return this.getDay(18);
                }
            }

            public int d19
            {
                get
                {
                    return this.getDay(19);
                }
            }

            public int d20
            {
                get
                {
                    return this.getDay(20);
                }
            }

            public int d21
            {
                get
                {
                    return this.getDay(21);
                }
            }

            public int d22
            {
                get
                {
                    return this.getDay(22);
                }
            }

            public int d23
            {
                get
                {
                    return this.getDay(23);
                }
            }

            public int d24
            {
                get
                {
                    return this.getDay(24);
                }
            }

            public int d25
            {
                get
                {
                    return this.getDay(25);
                }
            }

            public int d26
            {
                get
                {
                    return this.getDay(26);
                }
            }

            public int d27
            {
                get
                {
                    return this.getDay(27);
                }
            }
        }

        /// <summary>
        /// Set at the end of the constructor, after every row's dny has been filled from events.
        /// </summary>
        public List<pritonost_row> Sestava;

        public SestPritomnost()
        {
            this.nactiKalendare();
        }

        private void nactiKalendare()
        {
            // The query keeps relationships that start before datum_do and end after datum_od or
            // have no end, using strict comparisons on both sides.
            DateTime datum_od = DateTime.Now.Date;
            DateTime datum_do = DateTime.Now.Date.AddDays(28);
            // Home centre details use LEFT JOINs, so rows survive missing lookups with null names.
            // The work centre join is INNER, so relationships whose prac_str has no stred row are
            // dropped. Only companies whose osoby entry has type 'vl' or 'sh' are kept.
            string sql = $@"SELECT 
     z.os_cislo
    , p.cislo_pom
    , p.id_pracmist
    , m.cis_pracmist
    , m.naz_pracmist
    
    
    , z.kmen_str                                     
    , ks.nazev                     AS kmen_str_nazev 
    , ks.cis_divize                AS ks_cis_divize  
    , kd.naz_divize                AS ks_divize_nazev
    , ks.skup_str                  AS ks_skup_str    
    , kss.skup_nazev               AS ks_skup_nazev  
    , ks.pobocka                   AS ks_pobocka     
    , kpb.nazev                    AS ks_pobocka_nazev 
    
    
    , p.prac_str                                     
    , ps.nazev                     AS prac_str_nazev 
    , ps.cis_divize                                  
    , pd.naz_divize                AS divize_nazev   
    , ps.skup_str                                    
    , pss.skup_nazev               AS skup_nazev     
    , ps.pobocka                                     
    , ppb.nazev                    AS pobocka_nazev  
    
    
    
    , z.id_podniku
    , o.nazev                      AS podnik_nazev   
    
    
    , @datum_od                    AS datum_od       

FROM pracovnici z {DbPlatforma.NoLockUse}
INNER
    JOIN prac_pom p {DbPlatforma.NoLockUse} ON p.os_cislo = z.os_cislo AND p.datum_nastupu < @datum_do
                                           AND (p.datum_ukonc > @datum_od OR p.datum_ukonc IS NULL)
INNER
    JOIN prac_mist m {DbPlatforma.NoLockUse} ON m.id_pracmist = p.id_pracmist

LEFT
    JOIN stred       ks {DbPlatforma.NoLockUse}  ON ks.str = z.kmen_str
LEFT
    JOIN divize      kd {DbPlatforma.NoLockUse}  ON kd.cis_divize = ks.cis_divize
LEFT
    JOIN skup_stred kss {DbPlatforma.NoLockUse}  ON kss.skup_str = ks.skup_str
LEFT
    JOIN pobocky    kpb {DbPlatforma.NoLockUse}  ON kpb.pobocka = ks.pobocka

INNER JOIN stred   ps {DbPlatforma.NoLockUse}  ON ps.str = p.prac_str
LEFT 
    JOIN divize    pd {DbPlatforma.NoLockUse}  ON pd.cis_divize = ps.cis_divize
LEFT
    JOIN skup_stred  pss {DbPlatforma.NoLockUse}  ON pss.skup_str = ps.skup_str
LEFT
    JOIN pobocky   ppb {DbPlatforma.NoLockUse}  ON ppb.pobocka = ps.pobocka

INNER JOIN osoby o {DbPlatforma.NoLockUse} ON o.id_podniku = z.id_podniku
INNER JOIN osoby_typ ot {DbPlatforma.NoLockUse} ON ot.id_osoby = o.id_osoby AND (ot.typ = 'vl' OR ot.typ = 'sh')

WHERE (z.datum_nastupu < @datum_do OR z.datum_nastupu IS NULL)
   AND (z.datum_vystupu > @datum_od OR z.datum_vystupu IS NULL)";

            // Names match the @datum_od and @datum_do placeholders in the query.
            var pars = new ParametryPrikazu
            {
               new VelmeZo("datum_od", System.Data.DbType.Date, datum_od),
               new VelmeZo("datum_do", System.Data.DbType.Date, datum_do),
            };
            var tabulka = SqlPrikaz.ExecuteCommand(sql, true, true, ref pars).ToList<pritonost_row>();

            // Distinct and sorted, so each person appears once in the list passed to the event
            // lookup.
            List<decimal> osc = tabulka.Select(x => x.os_cislo).
                Distinct().OrderBy(x => x).ToList();
            // Requests events up to one day past datum_do, then expands each result into one item
            // per listed personal number via namnozit_po_lidech.
            var udalosti = AlriDor.Reminder.ZamKalendar.GetUdalosti(datum_od, datum_do.AddDays(1),
                new List<string> { "k_p_doba", "k_p_doba_home", "k_cesta", "k_homeoff", "k_homeoff_sml", "k_abs", "k_volno", "k_benef", "k_dovol" },
                new List<string>(),
                new List<string>(), osc, 2000).ToList().SelectMany(u => namnozit_po_lidech(u));
            // Keyed by the first personal number of each item, so rows can find their events by
            // os_cislo.
            var udalostiPredelane = udalosti.GroupBy(u => u.OsCisla.FirstOrDefault()).ToDictionary(g => g.Key, g => g.ToList());
            foreach (var r in tabulka)
            {
                if (udalostiPredelane.ContainsKey(r.os_cislo))
                {
                    // Keeps events tied to this employment relationship or to none, so events
                    // without CisloPom count in every row of that person.
                    var apps = udalostiPredelane[r.os_cislo].FindAll(u => !u.CisloPom.HasValue || (int?)u.CisloPom.Value == r.cislo_pom);
                    // Pairs each working-time event (k_p_doba) with all other-type events that
                    // strictly overlap it; an event that only touches its start or end is not
                    // counted.
                    foreach (var event_ in apps.FindAll(a => a.Typ == "k_p_doba").Select(a => new KeyValuePair<KSAppointment, List<KSAppointment>>(a, apps.FindAll(b => b.Typ != "k_p_doba" && b.Start < a.End && b.End > a.Start)))) {
                        // Denominator is Uvazek when set and nonzero, otherwise the event's own
                        // length in minutes.
                        double celkova_doba = event_.Key.Uvazek.HasValue && event_.Key.Uvazek.Value != 0 ? event_.Key.Uvazek.Value : event_.Key.Duration.TotalMinutes;
                        // Sums the minutes of the pieces Subtract returns for the shift and its
                        // overlapping events, truncating each piece to whole minutes.
                        int doba_ve_smenach = event_.Key.Subtract(event_.Value).Select(s => (int)s.Duration.TotalMinutes).Sum();
                        // A zero denominator skips the date, which then reads as 0 through getDay.
                        if (celkova_doba != 0)
                        {
                            // Marks 1 when at least half remains uncovered. Example: Uvazek 480
                            // with 240 uncovered minutes gives 0.5 and 1, while 180 gives 0.375
                            // and 0. A later shift starting on the same date overwrites the
                            // earlier one's value.
                            r.dny[event_.Key.Start.Date.ToShortDateString()] = 
                                (decimal)doba_ve_smenach / (decimal)celkova_doba >= 0.5M ? 1 : 0;
                        }
                    }
                }
            }

            this.Sestava = tabulka;
        }

        /// <summary>
        /// Returns the event unchanged when it lists exactly one personal number, otherwise one
        /// clone per listed number. An event listing no numbers yields an empty list and drops out
        /// of the results.
        /// </summary>
        private List<KSAppointment> namnozit_po_lidech(KSAppointment app)
        {
            if (app.OsCisla.Count == 1)
            {
                return new List<KSAppointment>() { app };
            }
            List <KSAppointment> lijdu = new List<KSAppointment>();
            foreach (var oc in app.OsCisla)
            {
                var novaApp = app.Clone();
                novaApp.Resources.ToList().RemoveAll(r => r.Type == "Zamestnanci" && (decimal)r.Key != oc);
                lijdu.Add(novaApp);
            }
            return lijdu;
        }


        /// <summary>
        /// Grouping key for summaries: a unit number and its display name.
        /// </summary>
        public class group_key
        {
            public string cislo { get; set; }
            public string nazev { get; set; }
        }
        /// <summary>
        /// Compares and hashes by cislo only, so rows with the same number but different names fall
        /// into one group. Two null numbers count as equal.
        /// </summary>
        public class group_key_Comparer : IEqualityComparer<group_key>
        {
            public bool Equals(group_key x, group_key y)
            {
                return x.cislo?.Equals(y.cislo) ?? y.cislo == null;
            }

            public int GetHashCode(group_key obj)
            {
                return obj.cislo?.GetHashCode() ?? "null".GetHashCode();
            }
        }
    }

    public static class SestNepritomnostGroupExtensions
    {
        /// <summary>
        /// Turns each group into one summary row. Groups with a null or empty cislo are skipped,
        /// datum_od comes from the first member, and dny adds up member values per date. Example:
        /// three members with 1, 1 and 0 on a date give 2, so d0 to d27 read as daily counts of
        /// present people.
        /// </summary>
        public static List<SestPritomnost.pritonost_row> GetSumyZaJednotku(this IEnumerable<IGrouping<SestPritomnost.group_key, SestPritomnost.pritonost_row>> grupy)
        {
            return grupy.ToList().FindAll(g => !string.IsNullOrEmpty(g.Key.cislo)).Select(x => new SestPritomnost.pritonost_row()
            {
                jednotka = x.Key.cislo,
                jednotka_nazev = x.Key.nazev,
                datum_od = x.First().datum_od,
                dny = x.SelectMany(d => d.dny.ToList())
                    .GroupBy(s => s.Key).Select(g => new KeyValuePair<string, int>(g.Key, g.Sum(i => i.Value)))
                    .ToDictionary(s => s.Key, s => s.Value)
            }).ToList();
        }
    }
}
