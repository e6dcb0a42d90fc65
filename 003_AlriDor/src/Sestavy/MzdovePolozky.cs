/*
 * Builds the MzdovePolozky rows for a date range. GetList reads pichacky rows joined to ciselnik
 * and to the current or archived employee and relationship snapshots, optionally aggregated, and
 * limits them by RadkovePrava and a set of codes. When asked, it adds blank rows for each
 * requested code and each employee relationship in the period. It then appends one summary row per
 * Pojmy name for every (datum, os_cislo, cislo_pom) group and returns the whole list sorted.
 * GetCiselnik separately turns the CisMzdPol list into Telerik combo box items marked checked or
 * unchecked.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Obecne;

namespace AlriDor.Sestavy
{
    /// <summary>
    /// Serves both as the row type that SqlPrikaz results are mapped into and as the home of the
    /// static queries that produce those rows; property names match the SQL column aliases.
    /// </summary>
    public class MzdovePolozky
    {

        /// <summary>
        /// A null here means hruba is derived from castka and zapoc_hruba; assigning a value, as
        /// the summary rows do, overrides that derivation.
        /// </summary>
        private decimal? _hruba;
        private decimal? _cista;
        public decimal os_cislo { get; set; }
        public short cislo_pom { get; set; }
        public string prac_str { get; set; }
        public string prac_str_t { get; set; }
        public string prijmeni { get; set; }
        public string jmeno { get; set; }
        public string druh_pom_j { get; set; }
        public string druh_pom_t { get; set; }
        public string cis_pracmist { get; set; }
        public string naz_pracmist { get; set; }
        public short? kod { get; set; }
        /// <summary>
        /// Summary rows built in GetList leave kod unset, so a missing kod is what marks a row as a
        /// Pojmy total rather than a single item.
        /// </summary>
        public bool isPojem { get { return !kod.HasValue; } }
        public string typ_zaznamu
        {
            get
            {
                // Picks the label by the same rule as isPojem, so rows without kod and rows with
                // kod always get different texts.
                if (!kod.HasValue)
                    return ReadGlobalResource.ZmenaTextu("[%Pojem%]");
                else
                    return ReadGlobalResource.ZmenaTextu("[%Mzdová položka%]");
            }
        }
        public decimal? dny { get; set; }
        public decimal? hodiny { get; set; }
        public decimal? sazba { get; set; }
        public decimal castka { get; set; }
        public string vyznam { get; set; }
        public short zapoc_hruba { get; set; }
        public short zapoc_cista { get; set; }
        /// <summary>
        /// Unless set explicitly, this is castka times zapoc_hruba; for example, castka 1200 with
        /// zapoc_hruba -1 gives -1200, and zapoc_hruba 0 gives 0.
        /// </summary>
        public decimal hruba
        {
            get
            {
                if (_hruba == null)
                    return castka * zapoc_hruba;
                else
                    return _hruba.Value;
            }
            set { _hruba = value; }
        }
        /// <summary>
        /// Derived like hruba but with zapoc_cista, and overridden in the same way once a value is
        /// assigned.
        /// </summary>
        public decimal cista
        {
            get
            {
                if (_cista == null)
                    return castka * zapoc_cista;
                else
                    return _cista.Value;
            }
            set { _cista = value; }
        }
        public DateTime? datum { get; set; }

        /// <summary>
        /// agregace 1 sums per datum, agregace 2 sums over the whole period with datum returned as
        /// NULL, and any other value returns raw rows. Codes listed by name in pojmy are added to
        /// kody before querying. The codes also decide which Pojmy summaries appear.
        /// </summary>
        public static List<MzdovePolozky> GetList(DateTime obdobi_od, DateTime obdobi_do, List<short> kody, List<string> pojmy, bool insertEmptyRowsForKody, short agregace, string sqlFilterExp)
        {
            List<MzdovePolozky> mzdove_polozky = new List<MzdovePolozky>();
            List<MzdovePolozky> mzdove_polozky_all = new List<MzdovePolozky>();
            if (pojmy != null && pojmy.Count > 0)
                kody = kody.Union(Pojmy.GetPojmy(null).FindAll(x => pojmy.Contains(x.nazev)).Select(x => x.kod).Distinct()).ToList();
            kody = kody ?? new List<short>();
            List<decimal> osoby = Globals.RadkovePrava.GetPristupnaOsCislaList();
            bool vsechny_osoby = Globals.RadkovePrava.TypPrav == AlriDor.Prava.RadpravaTyp.VSICHNI;
            string sql = "SELECT ";
            // In both aggregated forms dny, hodiny and castka are summed while sazba is averaged,
            // because a summed rate would have no meaning.
            if (agregace == 1)
            {
                sql += "pi.os_cislo, pi.cislo_pom, p.prac_str, s.nazev AS prac_str_t, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam AS druh_pom_t, p.druh_pom, ds.vyznam AS druh_pom_s_t, m.cis_pracmist, m.naz_pracmist, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista, pi.kod, SUM(pi.dny) AS dny, SUM(pi.hodiny) AS hodiny, AVG(pi.sazba) AS sazba, SUM(pi.castka) AS castka, pi.datum ";
            }
            else if (agregace == 2)
            {
                sql += "pi.os_cislo, pi.cislo_pom, p.prac_str, s.nazev AS prac_str_t, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam AS druh_pom_t, p.druh_pom, ds.vyznam AS druh_pom_s_t, m.cis_pracmist, m.naz_pracmist, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista, pi.kod, SUM(pi.dny) AS dny, SUM(pi.hodiny) AS hodiny, AVG(pi.sazba) AS sazba, SUM(pi.castka) AS castka, NULL AS datum ";
            }
            else
            {
                sql += "pi.os_cislo, pi.cislo_pom, p.prac_str, s.nazev AS prac_str_t, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam AS druh_pom_t, p.druh_pom, ds.vyznam AS druh_pom_s_t, m.cis_pracmist, m.naz_pracmist, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista, pi.kod, pi.dny, pi.hodiny, pi.sazba, pi.castka, pi.datum ";
            }
            // The filter is built from the SELECT text before FROM is appended. The two lists
            // passed in separate the identifier-like columns from the numeric ones.
            string sqlFilter = SqlPrikaz.GetSqlFilter(sql, sqlFilterExp, new List<string> { "os_cislo", "zapoc_hruba", "zapoc_cista" }, new List<string> { "dny", "hodiny", "sazba", "castka" });
            // Each pichacky row is matched to the current pracovnici/prac_pom record when its
            // datum equals pm.datum_prvni. It is matched to the prac_zal/pom_zal snapshot with the
            // same datum when it is earlier. Rows dated after datum_prvni match neither branch and
            // are dropped by the inner joins.
            sql +=
                "FROM pichacky pi " +
                "INNER JOIN ciselnik ci ON ci.kod = pi.kod " +
                "INNER JOIN par_map pm ON pm.id_podniku = pi.id_podniku " +
                "INNER JOIN (SELECT az.os_cislo, az.prijmeni, az.jmeno, NULL AS datum FROM pracovnici az UNION SELECT zz.os_cislo, zz.prijmeni, zz.jmeno, zz.datum FROM prac_zal zz) AS z ON z.os_cislo = pi.os_cislo AND ((pi.datum = pm.datum_prvni AND z.datum IS NULL ) OR (pi.datum < pm.datum_prvni AND pi.datum = z.datum)) " +
                "INNER JOIN (SELECT ap.os_cislo, ap.cislo_pom, ap.prac_str, ap.druh_pom, ap.druh_pom_j, ap.id_pracmist, NULL AS datum FROM prac_pom ap UNION SELECT zp.os_cislo, zp.cislo_pom, zp.prac_str, zp.druh_pom, zp.druh_pom_j, zp.id_pracmist, zp.datum FROM pom_zal zp) AS p ON p.os_cislo = pi.os_cislo AND p.cislo_pom = pi.cislo_pom AND ((pi.datum = pm.datum_prvni AND p.datum IS NULL ) OR (pi.datum < pm.datum_prvni AND pi.datum = p.datum)) " +
                "LEFT OUTER JOIN stred s ON s.str = p.prac_str " +
                "LEFT OUTER JOIN cis_druh_pom du ON du.uziv_druh = p.druh_pom_j " +
                "LEFT OUTER JOIN cis_druh_pom ds ON ds.sys_druh = p.druh_pom AND ds.sys_druh = ds.uziv_druh " +
                "LEFT OUTER JOIN prac_mist m ON m.id_pracmist = p.id_pracmist " +
                "WHERE pi.datum BETWEEN @obdobi_od AND @obdobi_do " +
                ((string.IsNullOrEmpty(sqlFilter)) ? "" : ("AND " + sqlFilter + " ")) +
                ((vsechny_osoby) ? "" : ((osoby.Count() < 1000) ? "AND pi.os_cislo IN (@os_cisla) " : "")) +
                ((kody.Count() > 0 && kody.Count() < 100) ? "AND pi.kod IN(@kody) " : "");

            // The GROUP BY lists must repeat every non-aggregated column of the matching SELECT.
            // agregace 2 leaves out pi.datum because that SELECT returns it as NULL.
            if (agregace == 1)
            {
                sql +=
                    "GROUP BY pi.os_cislo, pi.cislo_pom, p.prac_str, s.nazev, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam, p.druh_pom, ds.vyznam, m.cis_pracmist, m.naz_pracmist, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista, pi.kod, pi.datum ";
                sql += "ORDER BY pi.datum, pi.os_cislo, pi.cislo_pom, pi.kod";
            }
            else if (agregace == 2)
            {
                sql +=
                    "GROUP BY pi.os_cislo, pi.cislo_pom, p.prac_str, s.nazev, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam, p.druh_pom, ds.vyznam, m.cis_pracmist, m.naz_pracmist, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista, pi.kod ";
                sql += "ORDER BY pi.os_cislo, pi.cislo_pom, pi.kod";
            }
            else
            {
                sql += "ORDER BY pi.datum, pi.os_cislo, pi.cislo_pom, pi.kod";
            }

            // The same parameter set is passed to the code-list query further down, so kody must
            // keep its final value from here on.
            ParametryPrikazu parametry = new ParametryPrikazu() {
                new VelmeZo("obdobi_od", DbType.DateTime, obdobi_od),
                new VelmeZo("obdobi_do", DbType.DateTime, obdobi_do),
                new VelmeZo("kody", DbType.Int16, kody),
                new VelmeZo("os_cisla", DbType.Decimal, osoby)
            };
            // With 100 or more codes the SQL has no IN clause, so matching is done in memory here.
            // With fewer codes, or none, every returned row is kept.
            mzdove_polozky = SqlPrikaz.ExecuteCommand(sql, true, true, ref parametry).ToList<MzdovePolozky>().FindAll(x => kody.Count() < 100 || kody.Exists(y => y == x.kod));

            // Blank rows are only built when specific codes were requested, so an empty kody never
            // pairs every relationship with the whole ciselnik.
            if (insertEmptyRowsForKody && kody.Count > 0)
            {
                List<MzdovePolozky> nestavajici_polozky = new List<MzdovePolozky>();
                // Loads the ciselnik attributes of the requested codes. The IN clause and the
                // in-memory filter follow the same 100-code split as the main query.
                string sqlKody = "SELECT ci.kod, ci.vyznam, ci.zapoc_hruba, ci.zapoc_cista FROM ciselnik ci " +
                    ((kody.Count() < 100) ? "WHERE ci.kod IN(@kody) " : "");
                nestavajici_polozky = SqlPrikaz.ExecuteCommand(sqlKody, true, ref parametry).ToList<MzdovePolozky>().FindAll(x => kody.Count() < 100 || kody.Exists(y => y == x.kod));

                // Lists every employee relationship snapshot whose date falls in the period, using
                // the same current/archived matching as the main query. Each one is a candidate
                // for blank rows.
                string sqlPried =
                    "SELECT z.os_cislo, p.cislo_pom, p.prac_str, s.nazev AS prac_str_t, z.prijmeni, z.jmeno, p.druh_pom_j, du.vyznam AS druh_pom_t, p.druh_pom, ds.vyznam AS druh_pom_s_t, m.cis_pracmist, m.naz_pracmist, z.datum ";
                sqlFilter = SqlPrikaz.GetSqlFilter(sql, sqlFilterExp, new List<string> { "os_cislo", "zapoc_hruba", "zapoc_cista" }, new List<string> { "dny", "hodiny", "sazba", "castka" });
                

                sqlPried += "FROM " +
                    "(SELECT az.id_podniku, az.os_cislo, az.prijmeni, az.jmeno, NULL AS datum FROM pracovnici az UNION SELECT zz.id_podniku, zz.os_cislo, zz.prijmeni, zz.jmeno, zz.datum FROM prac_zal zz) AS z " +
                    "INNER JOIN par_map pm ON pm.id_podniku = z.id_podniku " +
                    "INNER JOIN (SELECT ap.os_cislo, ap.cislo_pom, ap.prac_str, ap.druh_pom, ap.druh_pom_j, ap.id_pracmist, NULL AS datum FROM prac_pom ap UNION SELECT zp.os_cislo, zp.cislo_pom, zp.prac_str, zp.druh_pom, zp.druh_pom_j, zp.id_pracmist, zp.datum FROM pom_zal zp) AS p ON p.os_cislo = z.os_cislo AND ((p.datum IS NULL AND z.datum IS NULL) OR p.datum = z.datum) " +
                    "LEFT OUTER JOIN stred s ON s.str = p.prac_str " +
                    "LEFT OUTER JOIN cis_druh_pom du ON du.uziv_druh = p.druh_pom_j " +
                    "LEFT OUTER JOIN cis_druh_pom ds ON ds.sys_druh = p.druh_pom AND ds.sys_druh = ds.uziv_druh " +
                    "LEFT OUTER JOIN prac_mist m ON m.id_pracmist = p.id_pracmist " +
                    "WHERE z.datum < pm.datum_prvni AND ((z.datum IS NULL AND pm.datum_prvni BETWEEN @obdobi_od AND @obdobi_do) OR (z.datum IS NOT NULL AND z.datum BETWEEN @obdobi_od AND @obdobi_do)) " +
                    ((string.IsNullOrEmpty(sqlFilter)) ? "" : ("AND (" + sqlFilter + ") ")) +
                    ((vsechny_osoby) ? "" : ((osoby.Count() < 1000) ? "AND z.os_cislo IN (@os_cisla) " : ""));

                sqlPried += "ORDER BY p.os_cislo, p.cislo_pom";

                ParametryPrikazu parameryPried = new ParametryPrikazu() {
                    new VelmeZo("obdobi_od", DbType.DateTime, obdobi_od),
                    new VelmeZo("obdobi_do", DbType.DateTime, obdobi_do),
                    new VelmeZo("os_cisla", DbType.Decimal, osoby)
                };
                // The results are held in mzdove_polozky_all so they can be paired with the codes
                // in the next step.
                mzdove_polozky_all.AddRange(SqlPrikaz.ExecuteCommand(sqlPried, true, true, ref parameryPried).ToList<MzdovePolozky>());
                // Both key selectors return 1, so the join is a cross product. For example, 3
                // relationships and 4 codes yield 12 blank rows, each with castka 0 and no dny,
                // hodiny or sazba.
                mzdove_polozky_all = mzdove_polozky_all.Join(nestavajici_polozky, e => 1, c => 1, (e, c) => new MzdovePolozky() { os_cislo = e.os_cislo, cislo_pom = e.cislo_pom, prac_str = e.prac_str, prac_str_t = e.prac_str_t, prijmeni = e.prijmeni, jmeno = e.jmeno, druh_pom_j = e.druh_pom_j, druh_pom_t = e.druh_pom_t, cis_pracmist = e.cis_pracmist, naz_pracmist = e.naz_pracmist, kod = c.kod, vyznam = c.vyznam, zapoc_hruba = c.zapoc_hruba, zapoc_cista = c.zapoc_cista, datum = e.datum }).ToList<MzdovePolozky>();
                // Union returns the queried rows first and drops later elements that
                // MzdovePolozkyUnionComparer deems equal. A real row therefore wins over its blank
                // counterpart.
                mzdove_polozky = mzdove_polozky.Union(mzdove_polozky_all, new MzdovePolozkyUnionComparer()).ToList<MzdovePolozky>();
            }
            {
                List<MzdovePolozky> mzdovePolPojmu = new List<MzdovePolozky>();
                // Only Pojmy tied to the effective codes are used, so summaries can only cover
                // codes that the query was allowed to return.
                List<Pojmy> pojmyUsed = Pojmy.GetPojmy(kody);
                // Each group is one person, relationship and date, or the whole period under
                // agregace 2. Within a group, every Pojmy name with at least one matching code
                // becomes one summary row.
                mzdove_polozky.GroupBy(x => new { x.datum, x.os_cislo, x.cislo_pom }).ToList().ForEach(g =>
                {
                    // Descriptive fields come from the first row of the group, since all rows in a
                    // group share datum, os_cislo and cislo_pom. kod is left null to mark the row
                    // as a summary.
                    mzdovePolPojmu.AddRange(
                        pojmyUsed.FindAll(x => g.ToList().Exists(gi => gi.kod == x.kod)).
                        GroupBy(x => x.nazev).Select(pojem => new MzdovePolozky
                        {
                            os_cislo = g.Key.os_cislo,
                            cislo_pom = g.Key.cislo_pom,
                            datum = g.Key.datum,
                            prac_str = g.FirstOrDefault().prac_str,
                            prac_str_t = g.FirstOrDefault().prac_str_t,
                            prijmeni = g.FirstOrDefault().prijmeni,
                            jmeno = g.FirstOrDefault().jmeno,
                            druh_pom_j = g.FirstOrDefault().druh_pom_j,
                            druh_pom_t = g.FirstOrDefault().druh_pom_t,
                            cis_pracmist = g.FirstOrDefault().cis_pracmist,
                            naz_pracmist = g.FirstOrDefault().naz_pracmist,
                            vyznam = pojem.Key,
                            castka =
                                (pojem.Key == "ČISTÁ MZDA") ? g.ToList().FindAll(x => pojem.ToList().Exists(y => y.kod == x.kod)).Sum(x => x.castka * x.zapoc_cista) :
                                (pojem.Key == "HRUBÁ MZDA") ? g.ToList().FindAll(x => pojem.ToList().Exists(y => y.kod == x.kod)).Sum(x => x.castka * x.zapoc_hruba) :
                                g.ToList().FindAll(x => pojem.ToList().Exists(y => y.kod == x.kod)).Sum(x => x.castka),
                            hruba = g.ToList().FindAll(x => pojem.ToList().Exists(y => y.kod == x.kod)).Sum(x => x.hruba),
                            cista = g.ToList().FindAll(x => pojem.ToList().Exists(y => y.kod == x.kod)).Sum(x => x.cista)
                        }));
                });
                // Summary rows are added only after grouping is finished, so they are never
                // counted inside another summary.
                mzdove_polozky.AddRange(mzdovePolPojmu);
                // Nullable ordering puts a null kod first, so within each date, person and
                // relationship the summary rows come before the items, ordered by vyznam.
                mzdove_polozky = mzdove_polozky.OrderBy(x => x.datum).ThenBy(x => x.os_cislo).ThenBy(x => x.cislo_pom).ThenBy(x => x.kod).ThenBy(x => x.vyznam).ToList<MzdovePolozky>();
            }
            return mzdove_polozky;
        }
        /// <summary>
        /// Builds the combo data from the full CisMzdPol list, with the code as the item value and
        /// cely_nazev as the text.
        /// </summary>
        public static Telerik.Web.UI.RadComboBoxData GetCiselnik(List<short> selected)
        {
            Telerik.Web.UI.RadComboBoxItemData[] itemsData = AlriDor.Ciselniky.CisMzdPol.GetCiselnik().ToList(new { kod = (short)0, cely_nazev = "" }).Select(x =>
            {
                Telerik.Web.UI.RadComboBoxItemData item = new Telerik.Web.UI.RadComboBoxItemData();
                item.Text = x.cely_nazev;
                item.Value = x.kod.ToString();
                // A null selected list leaves every item unchecked instead of throwing, because of
                // the null-conditional operator and the false fallback.
                item.Attributes.Add("Checked", (selected?.Contains(x.kod)) ?? false);
                return item;
            }).ToArray();
            Telerik.Web.UI.RadComboBoxData comboBoxData = new Telerik.Web.UI.RadComboBoxData();
            comboBoxData.Items = itemsData;
            return comboBoxData;
        }

        
    }
}
