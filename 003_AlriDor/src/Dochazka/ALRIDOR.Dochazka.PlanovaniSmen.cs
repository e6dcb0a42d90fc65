/*
 * Builds the shift-plan rows for one month: one PlanSmen per employee and employment relationship
 * that the caller may see, with working-time totals, balancing-period figures and per-day hours.
 * GetPlanySmen first reads identity and workplace data with one SQL query and narrows it by access
 * rights. It then applies the caller's filter in stages, each time only to the fields already
 * filled, and marks the rows that fall on the requested page through MightBeVisible. The costly
 * shift, absence, fund and legislation calculations run only for rows still marked visible.
 * Paging, sorting and the full filter are applied again at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Dynamic.Core;
using Itenso.TimePeriod;
using AlriDor;
using AlriDor.Ciselniky;
using AlriDor.Data;
using AlriDor.Diagnostics;
using AlriDor.Exceptions;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Prava;
using AlriDor.PracovniMista;
using AlriDor.Systemizace;
using Newtonsoft.Json;
using Telerik.Web.UI;

namespace AlriDor.Dochazka
{
    public static partial class PlanovaniSmen
    {
        /// <summary>
        /// Entry point for data-bound Select calls; pagesize and pageindex are ref because the page
        /// index can be reset to 0 and written back, and error is ref so a message can be returned
        /// alongside a list that has no shift data.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static List<PlanSmen> GetPlanySmen(DateTime? obdobi, DateTime? p_data_od, DateTime? p_data_do, 
            List<dch_kod> p_pouzeKody, bool bez_sum, bool p_pridejAbsence, bool? primi,
            List<os_c_key> os_cisla, string filterExpression, string sqlFilter, string sortExpression, ref int? pagesize, ref int? pageindex, bool bezDat, 
            ref string error)
        {
            // Tracing is optional and only logs the input parameters; it has no effect on the
            // result.
            if (TrasujPlanSmen)
            {
                BraneVio.WriteLine("GetPlanySmen() start", "Plán směn", $"parametry: obdobi = '{(obdobi.HasValue ? obdobi.Value.ToShortDateString() : "null")}', primi = {(primi.HasValue ? $"{primi}"  : "null")}, os_cisla={JsonConvert.SerializeObject(os_cisla)}, filter='{filterExpression}', sort='{sortExpression}', pagesize = {pagesize}, pageindex = {pageindex}");
            }
            // A null primi is treated as false, so later code can read primi.Value without a null
            // check.
            primi = primi.HasValue ? primi : false;
            IDataReader rdr = null;
            List<PlanSmen> planySmen = new List<PlanSmen>();
            // Without a period there is nothing to plan, so an empty list is returned before any
            // database access.
            if (!obdobi.HasValue) return planySmen;
            DateTime posledniDen = obdobi.Value.PosledniDen();
            // The filter is corrected once here, and that corrected text is what every later
            // filtering stage uses.
            filterExpression = _correctFilterQerry(filterExpression);

            // Each code list is fetched once per call by its selector string and then passed into
            // the helpers, so the per-row loops do not query the codes again.
            List<dch_kod> kody_all = GetDochKody("all");
            List<dch_kod> kody_break = GetDochKody("break");
            List<dch_kod> kody_break_absence = GetDochKody("break", aktivni: 1);
            List<dch_kod> kody_planFond = GetDochKody("PlanFond");
            List<dch_kod> kody_not_planFond = GetDochKody("!PlanFond");
            List<dch_kod> kody_work = GetDochKody("work");
            List<dch_kod> kody_work_plan = GetDochKody("work&&plan");
            List<dch_kod> kody_work_plan_absence = GetDochKody("work&&plan", aktivni: 1, vAplikaciZadano: 1);

            // These are the PlanSmen fields that the SQL stage fills; the first filter stage may
            // use only these, and the list also seeds the set of already loaded fields.
            string[] vlastniPlanSmenProp = { "os_cislo", "cislo_pom", "id_pracmist", "cis_pracmist", "naz_pracmist", "druh_pom_j",
                "jmeno", "kmen_str", "kmen_str_t", "prac_str", "prac_str_t", "skup_str", "skup_str_t", "divize", "divize_t", "nastup", "datum_ukonc", "hod_uvazek", "zak_uvazek", "typ_kal", "smena", "mes" };

            // Holds every field name that has been filled so far. Further down, it decides whether
            // sorting and filtering can be done before the expensive per-row calculations.
            List<string> jiz_nactene_pole = new List<string> { };

            string key = $"PlanovaniSmen_ListPlanSmen_{Globals.OsCisloAktUserNeboZastupovany}_{obdobi.Value.ToShortDateString()}_{(primi.HasValue ? primi.ToString() : "null")}";

            try
            {
                // The requested employee numbers are made distinct, because the same number can
                // appear once for each employment relationship.
                IEnumerable<decimal> oscisla_ids = os_cisla?.Select(x => x.os_c).Distinct();
                IEnumerable<decimal> pom_pristup_ids = primi.Value ? Globals.RadkovePrava.GetPristupnaOscislaPrimychList(null) : Globals.RadkovePrava.GetPristupnaOsCislaList();
                // An empty access list is turned into null, which means no restriction from access
                // rights rather than "no one".
                pom_pristup_ids = pom_pristup_ids.Count() == 0 ? null : pom_pristup_ids;

                // If both lists exist, only their intersection remains. If nothing was requested,
                // the accessible numbers are used. If there is no access list, the requested
                // numbers pass through unchanged and may be null.
                if (pom_pristup_ids != null)
                    oscisla_ids = (oscisla_ids?.Intersect(pom_pristup_ids))?.ToList() ?? pom_pristup_ids?.ToList();
                else
                    oscisla_ids = oscisla_ids?.ToList();

                // err_proc_dochazka is 1 when a shift update exists with no later attendance
                // export. err_proc_kalendar does the same for plan updates and exports, but only
                // when typ_kal is 9.
                string sql_readList = $@"SELECT z.id_podniku, z.os_cislo, p.cislo_pom, p.id_pracmist, pm.cis_pracmist, pm.naz_pracmist, p.druh_pom, p.druh_pom_j, z.prijmeni, z.jmeno, z.kmen_str, ks.nazev AS kmen_str_t, p.prac_str, ps.nazev AS prac_str_t, ps.skup_str, pss.skup_nazev AS skup_str_t, ps.cis_divize, pd.naz_divize AS divize_t, 
                    p.datum_nastupu AS nastup, p.datum_ukonc, p.hod_uvazek, p.zak_uvazek, p.typ_kal, p.smena, p.skup_prac,
                    CASE WHEN dp.cas_update_smena IS NOT NULL AND (dp.cas_export_dochazka IS NULL OR dp.cas_export_dochazka < dp.cas_update_smena) THEN 1 ELSE 0 END AS err_proc_dochazka,
                    CASE WHEN dp.cas_update_plan IS NOT NULL AND (dp.cas_export_kalendar IS NULL OR dp.cas_export_kalendar < dp.cas_update_plan) AND p.typ_kal = 9 THEN 1 ELSE 0 END AS err_proc_kalendar,
                    {(Dny_Mimo.IsDbMesEnabled ? "mimo.mes, " : "0.0 AS mes, ")}
                    z.model_pd AS z_model_pd, p.model_pd AS p_model_pd{((obdobi >= Globals.AktObdobi) ? ", null AS zz_model_pd" : ", zz.model_pd AS zz_model_pd")}";

                // An earlier period reads the relationship from pom_zal and the employee data from
                // prac_zal, both matched on datum = @obdobi. The current period reads prac_pom
                // directly.
                sql_readList = $@"{sql_readList}
                    FROM pracovnici z
                    {((obdobi >= Globals.AktObdobi) ? " INNER JOIN prac_pom p ON p.os_cislo = z.os_cislo" : " INNER JOIN pom_zal p ON p.os_cislo = z.os_cislo AND p.datum = @obdobi")}
                    {((obdobi >= Globals.AktObdobi) ? "" : " INNER JOIN prac_zal zz ON zz.os_cislo = z.os_cislo AND zz.datum = @obdobi")}
                    LEFT OUTER JOIN stred ps ON ps.str = p.prac_str
                    LEFT OUTER JOIN stred ks ON ks.str = z.kmen_str
                    LEFT OUTER JOIN divize pd ON pd.cis_divize = ps.cis_divize
                    LEFT OUTER JOIN skup_stred pss ON pss.skup_str = ps.skup_str
                    LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = p.id_pracmist
                    LEFT OUTER JOIN (
                    SELECT os_cislo, cislo_pom, obdobi,
                    MAX(CASE WHEN akce = 'export_dochazka' THEN cas END) AS cas_export_dochazka,
                    MAX(CASE WHEN akce = 'update_smeny' THEN cas END) AS cas_update_smena,
                    MAX(CASE WHEN akce = 'export_kalendare' THEN cas END) AS cas_export_kalendar,
                    MAX(CASE WHEN akce = 'update_plan' THEN cas END) AS cas_update_plan
                    FROM dch_plan_proc GROUP BY os_cislo, cislo_pom, obdobi) dp ON dp.os_cislo = z.os_cislo AND dp.cislo_pom = p.cislo_pom AND dp.obdobi = @obdobi
                    {Dny_Mimo.getMesSqlLeftOuterJoin("mimo", "mes", "@obdobi", "@datum_do", obdobi < Globals.AktObdobi, "p.os_cislo", "p.cislo_pom")}
                    WHERE {_getSqlCondicion(sql_readList, sqlFilter)}
                    p.datum_nastupu <= @datum_do AND (p.datum_ukonc >= @obdobi OR p.datum_ukonc IS NULL)
                    {((oscisla_ids?.Count() ?? 1000) < 1000 ? " AND z.os_cislo IN (@os_cisla)" : "")}";

                // The os_cisla parameter follows the same 1000 threshold as the IN clause, so it
                // is null exactly when the clause is absent. @obd_rok is January 1st of the
                // period's year.
                ParametryPrikazu para = new ParametryPrikazu { new VelmeZo("obdobi", DbType.DateTime, obdobi), new VelmeZo("obd_rok", DbType.DateTime, new DateTime(obdobi.Value.Year, 1, 1)), new VelmeZo("datum_do", DbType.DateTime, posledniDen), new VelmeZo("os_cisla", DbType.Decimal, (oscisla_ids?.Count() ?? 1000) < 1000 ? oscisla_ids : null) };


                // The SQL text is passed through SqlDom (AddNoLockHints, Normalize) before it is
                // executed.
                sql_readList = new SqlDom(sql_readList).AddNoLockHints().Normalize().ToSql();

                rdr = SqlPrikaz.ExecuteReader(sql_readList, ref para);
                while (rdr.Read())
                {
                    decimal os_cislo = GetNullOrData.GetDecimal(rdr, "os_cislo", 0);
                    short cislo_pom = GetNullOrData.GetInt16(rdr, "cislo_pom", 0);

                    // SQL selects by employee number only, so this check narrows to the requested
                    // (os_c, c_p) pairs when a list was given. It also requires
                    // Globals.RadkovePrava.OsCislo to accept the pair. With no list, only that
                    // rights check applies.
                    if ((os_cisla != null && os_cisla.Count > 0 ? os_cisla.Exists(x => x.os_c == os_cislo && x.c_p == cislo_pom) : true) && Globals.RadkovePrava.OsCislo(os_cislo, cislo_pom))
                    {
                        PlanSmen ps = new PlanSmen
                        {
                            os_cislo = os_cislo,
                            cislo_pom = cislo_pom,
                            id_podniku = GetNullOrData.GetInt32(rdr, "id_podniku", 1),
                            id_pracmist = GetNullOrData.GetInt32(rdr, "id_pracmist"),
                            cis_pracmist = GetNullOrData.GetString(rdr, "cis_pracmist"),
                            naz_pracmist = GetNullOrData.GetString(rdr, "naz_pracmist"),
                            druh_pom_j = GetNullOrData.GetString(rdr, "druh_pom_j"),
                            druh_pom = GetNullOrData.GetString(rdr, "druh_pom"),
                            jmeno = GetNullOrData.GetString(rdr, "prijmeni", "") + " " + GetNullOrData.GetString(rdr, "jmeno", ""),
                            kmen_str = GetNullOrData.GetString(rdr, "kmen_str"),
                            kmen_str_t = GetNullOrData.GetString(rdr, "kmen_str_t"),
                            prac_str = GetNullOrData.GetString(rdr, "prac_str"),
                            prac_str_t = GetNullOrData.GetString(rdr, "prac_str_t"),
                            skup_str = GetNullOrData.GetInt32(rdr, "skup_str"),
                            skup_str_t = GetNullOrData.GetString(rdr, "skup_str_t"),
                            divize = GetNullOrData.GetInt32(rdr, "cis_divize"),
                            divize_t = GetNullOrData.GetString(rdr, "divize_t"),
                            nastup = GetNullOrData.GetDateTime(rdr, "nastup"),
                            datum_ukonc = GetNullOrData.GetDateTime(rdr, "datum_ukonc"),
                            hod_uvazek = GetNullOrData.GetDecimal(rdr, "hod_uvazek", 0),
                            zak_uvazek = GetNullOrData.GetDecimal(rdr, "zak_uvazek", 0),
                            typ_kal = GetNullOrData.GetInt16(rdr, "typ_kal", 0),
                            smena = GetNullOrData.GetInt16(rdr, "smena"),
                            skup_prac = GetNullOrData.GetString(rdr, "skup_prac", true),
                            mes = GetNullOrData.GetDecimal(rdr, "mes", 0),
                            proc_error = GetNullOrData.GetInt16(rdr, "err_proc_dochazka", 0) == 1 ? "[%Byly provedeny změny, které dosud nebyly exportovány do docházky.%]".ZmenaTextu()
                            : GetNullOrData.GetInt16(rdr, "err_proc_kalendar", 0) == 1 ? "[%Byly provedeny změny plánu, které dosud nebyly exportovány do individuálního kalendáře.%]".ZmenaTextu() : null
                        };

                        // With per-relationship models the relationship column is used. Otherwise
                        // an earlier period uses the model from prac_zal, and the current period
                        // uses the employee's own model.
                        if (ParametryDochazky.PO_POMERECH)
                            ps.model_pd = GetNullOrData.GetString(rdr, "p_model_pd", true);
                        else
                            ps.model_pd = obdobi < Globals.AktObdobi ? GetNullOrData.GetString(rdr, "zz_model_pd", true) : GetNullOrData.GetString(rdr, "z_model_pd", true);

                        planySmen.Add(ps);
                    }
                }
            }
            finally
            {
                // The reader is closed and disposed in finally, so a failing query or mapping
                // still releases the connection before the exception propagates.
                if (rdr != null)
                {
                    if (!rdr.IsClosed)
                    {
                        rdr.Close();
                    }
                    rdr.Dispose();
                }
            }

            string tmp_filter;

            if (!string.IsNullOrEmpty(filterExpression))
            {
                // First filter stage: _omezitFiltrExpression gets only the fields loaded so far,
                // and a non-empty result is applied with Dynamic LINQ Where.
                tmp_filter = _omezitFiltrExpression(filterExpression, vlastniPlanSmenProp);
                if (!string.IsNullOrEmpty(tmp_filter)) planySmen = planySmen.AsQueryable().Where(tmp_filter).Cast<PlanSmen>().ToList();
            }

            // From here on, the SQL fields count as loaded when the early-paging decision is made.
            jiz_nactene_pole = jiz_nactene_pole.Union(vlastniPlanSmenProp.ToList()).ToList();
            // With no rows left, the remaining stages have nothing to enrich, so the list returns
            // early.
            if (planySmen.Count == 0) return planySmen;

            #region planovaniSmen.skup_prac

            // Work positions are collected only for rows that have a position but no skup_prac
            // from the database, so attribute 93 is fetched only where a fallback is needed.
            List<int> pracmistoIds = planySmen.FindAll(x => x.id_pracmist != null && string.IsNullOrEmpty(x.skup_prac)).Select(y => y.id_pracmist.Value)?.Distinct()?.ToList();
            List<short> atributIds = new List<short> { 93 };
            var pracMisAt = new PracMistAtrib(pracmistoIds, atributIds, null, DateTime.Now.Date);

            // The code table is loaded only when some row can have a group value, either from
            // attribute 93 or from the database. Otherwise it stays null.
            DataTable dt_skupPrac_cisUnivZaznamy = pracMisAt.PracovniMista.Count() > 0 || planySmen.Exists(x => !string.IsNullOrEmpty(x.skup_prac)) ? CisUniv.Seznam((short)CisUniv.CIS_UNIV.ProfSkupinaPracovnich) : null;
            foreach (PlanSmen ps in planySmen)
            {
                string skup_prac = ps.skup_prac;

                // A group stored on the relationship wins. Attribute 93 of the work position is
                // read only when that value is empty.
                if (string.IsNullOrEmpty(skup_prac) && ps.id_pracmist != null) skup_prac = pracMisAt.HodnotaAtributu(ps.id_pracmist.Value, 93);

                if (!string.IsNullOrEmpty(skup_prac))
                {
                    // The group code is matched against the "cislo" column of the code table, and
                    // the first matching row gives both the code and its "vyznam" text. Without a
                    // match, ps.skup_prac keeps its current value.
                    DataRow[] rows = dt_skupPrac_cisUnivZaznamy.Select("cislo = " + SqlPrikaz.ValueToString(skup_prac));
                    if (rows.Count() > 0)
                    {
                        ps.skup_prac = GetNullOrData.GetString(rows[0]["cislo"]);
                        ps.skup_pracujicich = GetNullOrData.GetString(rows[0]["vyznam"]);
                    }
                }
            }
            if (!string.IsNullOrEmpty(filterExpression))
            {
                // Second filter stage, limited to the two group fields that have just been filled.
                tmp_filter = _omezitFiltrExpression(filterExpression, new string[] { "skup_prac", "skup_pracujicich" });
                if (!string.IsNullOrEmpty(tmp_filter)) planySmen = planySmen.AsQueryable().Where(tmp_filter).Cast<PlanSmen>().ToList();
            }
            jiz_nactene_pole = jiz_nactene_pole.Union(new List<string> { "skup_prac", "skup_pracujicich" }).ToList();
            #endregion

            #region planovaniSmen.systemizace

            // The flag is true when the parameter is missing or equals "a". In that case the
            // hierarchy is computed, and the default sort starts with it.
            bool bez_systemizace = (Parametry.JeDefinovan("plan_smen_hierarchy") ? Parametry.ParametrCti("plan_smen_hierarchy") : "a") == "a";
            if (bez_systemizace)
            {
                foreach (PlanSmen ps in planySmen)
                {
                    if (ps.id_pracmist != null)
                    {
                        try
                        {
                            // hierarchie holds the number of entries Nadrizena returns for the
                            // work position, as text. It is "x" when the tree or the result is
                            // null.
                            ps.hierarchie = sysStrom(obdobi.Value)?.Nadrizena(ps.id_pracmist.Value)?.Count().ToString() ?? "x";
                        }
                        catch (Exception e)
                        {
                            // Any failure here is rethrown as a NoticeException that names the
                            // employee, relationship and period, with the original kept as inner
                            // exception.
                            throw new NoticeException(
                                $"Při zjišťování Systemizačního stupně v Plánování směn pro Osobní číslo {ps.os_cislo} Pracovní poměr {ps.cislo_pom} v Období {obdobi.Value.ToShortDateString()} došlo k chybě",
                                e);
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(filterExpression))
            {
                tmp_filter = _omezitFiltrExpression(filterExpression, new string[] { "hierarchie" });
                if (!string.IsNullOrEmpty(tmp_filter)) planySmen = planySmen.AsQueryable().Where(tmp_filter).Cast<PlanSmen>().ToList();
            }
            jiz_nactene_pole = jiz_nactene_pole.Union(new List<string> { "hierarchie" }).ToList();
            #endregion

            // Tie-breakers make the order stable for paging. For example, "jmeno DESC" becomes
            // "jmeno DESC, os_cislo ASC, cislo_pom ASC", and "os_cislo DESC" gets only ",
            // cislo_pom ASC" appended.
            string defaultSort = string.IsNullOrEmpty(sortExpression) ? (bez_systemizace ? "hierarchie ASC, cis_pracmist ASC, os_cislo ASC, cislo_pom ASC" : "os_cislo ASC, cislo_pom ASC") : 
            sortExpression.Contains("os_cislo") ? $"{sortExpression}, cislo_pom ASC" : $"{sortExpression}, os_cislo ASC, cislo_pom ASC";
            // Paging happens this early only if every comma-separated sort term and every
            // AND-separated filter term contains the name of a loaded field. The match is by
            // substring. Otherwise every row stays a candidate.
            if (pageindex != null && pagesize != null &&
            !(defaultSort.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries).ToList().Exists(x => !jiz_nactene_pole.Exists(y => x.Contains(y)))) &&
            !(filterExpression.Split(new string[] { "AND" }, StringSplitOptions.RemoveEmptyEntries).ToList().Exists(x => !jiz_nactene_pole.Exists(y => x.Contains(y)))))
            {
                // pokud se po načtení všech potřebných pole neodkazuje ve třídě Plan na metodu, která využívá databázi, lze u velkého množství záznamů vyfiltrovat pouze potřebné záznamy
                // ty se pak využijí pro následnou kalkulaci
                planySmen = planySmen.AsQueryable().OrderBy(defaultSort).ToList();
                // An index past the last page falls back to 0. With 45 rows and page size 20,
                // index 3 gives 45/20 = 2 < 3, so index 0 is used; index 2 starts at row 40 and
                // takes the 5 rows that remain.
                pageindex = planySmen.Count / pagesize < pageindex ? 0 : pageindex;
                planySmen.GetRange(pageindex.Value * pagesize.Value, ((pageindex.Value + 1) * pagesize.Value) > planySmen.Count ? planySmen.Count - (pageindex.Value * pagesize.Value) : pagesize.Value)
                .ForEach(x => { x.MightBeVisible = true; });
            }
            else
            {
                // When early paging is not possible, every row is marked, so the calculations
                // below run for all of them.
                planySmen.ForEach(x => { x.MightBeVisible = true; });
            }

            // With bezDat the caller gets only identity, group and hierarchy data plus the
            // visibility flags.
            if (bezDat) return planySmen;

            if (pagesize.HasValue)
            {
                // With paging active, more than 400 candidate rows is refused. The error text is
                // set, and every flag is cleared, so the loops below skip all rows. The list
                // itself is still returned.
                if (planySmen.Count(x => x.MightBeVisible) > 400)
                {
                    error = "[%Data o směnách nebyla načtena. Dotaz na plán směn by mohl trvat velmi dlouho. Omezte dotaz pomocí filtru z evidenčních údajů.%]".ZmenaTextu();
                    planySmen.FindAll(x => x.MightBeVisible).ForEach(x => { x.MightBeVisible = false; });
                }
            }
            // oscisla keeps the (employee, relationship) pairs and os_Cisla the distinct employee
            // numbers of the visible rows. The helpers below use them for batch queries and cache
            // resets.
            List<os_c_key> oscisla = new List<os_c_key>();
            planySmen.FindAll(x => x.MightBeVisible).ForEach(x => oscisla.Add(new os_c_key(x.os_cislo, x.cislo_pom)));
            List<decimal> os_Cisla = oscisla.Select(x => x.os_c).Distinct().ToList();

            string par_MaxDelkaSmeny = Parametry.ParametrCti("ps_leg_MaxDelkaSmeny");
            string par_MezismennVolno = Parametry.ParametrCti("ps_leg_MezismenneVolno");
            string par_VolnoVRamciTydne = Parametry.ParametrCti("ps_leg_VolnoVRamciTydne");
            // Each legislation parameter is parsed only when set. readTimeSpan returns an array;
            // for weekly rest, element 0 is the days part and element 1 the hours part.
            TimeSpan? par_MaxDelkaSmeny_default = !string.IsNullOrEmpty(par_MaxDelkaSmeny) ? readTimeSpan(par_MaxDelkaSmeny)[0] : (TimeSpan?)null;
            TimeSpan? par_MezismennVolno_default = !string.IsNullOrEmpty(par_MezismennVolno) ? readTimeSpan(par_MezismennVolno)[0] : (TimeSpan?)null;
            TimeSpan? par_VolnoVRamciTydne_do_dnu_default = !string.IsNullOrEmpty(par_VolnoVRamciTydne) ? readTimeSpan(par_VolnoVRamciTydne)[0] : (TimeSpan?)null;
            TimeSpan? par_VolnoVRamciTydne_do_hodin_default = !string.IsNullOrEmpty(par_VolnoVRamciTydne) ? readTimeSpan(par_VolnoVRamciTydne)[1] : (TimeSpan?)null;
            string par_MaxDPP = Parametry.ParametrCti("ps_leg_MaxDPP");
            TimeSpan? par_MaxDPP_default = !string.IsNullOrEmpty(par_MaxDPP) ? readTimeSpan(par_MaxDPP)[0] : (TimeSpan?)null;
            // Legislation checks run if any single limit is set. Weekly rest counts only when both
            // of its parts are present.
            bool parLegislativy = par_MaxDPP_default.HasValue || par_MaxDelkaSmeny_default.HasValue || par_MezismennVolno_default.HasValue || (par_VolnoVRamciTydne_do_dnu_default.HasValue && par_VolnoVRamciTydne_do_hodin_default.HasValue);

            bool IsSR = Zakaznik.IsSR();
            List<string> ls_dr_pom_DoBPS = new List<string>();

            List<PlanSmen> seznam_pro_dpp = new List<PlanSmen>();
            string sql_dpp = null;
            ParametryPrikazu sql_dpp_para = null;
            // The DPP totals are needed only when the DPP limit is set and sums are wanted.
            if (par_MaxDPP_default.HasValue && !bez_sum)
            {
                // The query sums hours per employee and calendar month for entries whose code is
                // named 'DPP' in cis_pojmy, from January 1st of the period's year up to the start
                // of the next year.
                sql_dpp = @"SELECT p.os_cislo, MONTH(p.datum) AS mesic, SUM(p.hodiny) AS dpp FROM pichacky p WHERE p.os_cislo IN (@os_cisla) AND p.kod IN (SELECT c.kod FROM cis_pojmy c WHERE nazev = 'DPP') AND p.datum >= @rok AND p.datum < @dalsi_rok GROUP BY p.os_cislo, MONTH(p.datum) ORDER BY p.os_cislo, MONTH(p.datum) ";
                if (IsSR)
                {
                    ls_dr_pom_DoBPS.Add(Funkce.Parametr_cti.Get("dr_pom_DoBPS"));
                    ls_dr_pom_DoBPS.Add(Funkce.Parametr_cti.Get("dr_pom_DoBPS_v"));
                    ls_dr_pom_DoBPS = ls_dr_pom_DoBPS.FindAll(x => !string.IsNullOrEmpty(x)).Distinct().ToList();
                    // Candidates are visible rows with druh_pom "4" or "6". On the SR branch,
                    // druh_pom_j must also be among the configured non-empty values.
                    seznam_pro_dpp = planySmen.FindAll(x => x.MightBeVisible && (x.druh_pom == "4" || x.druh_pom == "6") && ls_dr_pom_DoBPS.Contains(x.druh_pom_j));
                }
                else
                    seznam_pro_dpp = planySmen.FindAll(x => x.MightBeVisible && (x.druh_pom == "4" || x.druh_pom == "6"));


                sql_dpp_para = new ParametryPrikazu { new VelmeZo("rok", DbType.DateTime, new DateTime(obdobi.Value.Year, 1, 1)), new VelmeZo("dalsi_rok", DbType.DateTime, new DateTime(obdobi.Value.Year + 1, 1, 1)), new VelmeZo("os_cisla", DbType.Decimal, seznam_pro_dpp.Select(x => x.os_cislo).Distinct().ToList()) };

                // Results are grouped into a dictionary by employee, so each candidate needs only
                // one lookup.
                var dpp_dict = SqlPrikaz.ExecuteCommand(sql_dpp, ref sql_dpp_para).ToList(new { os_cislo = default(decimal), mesic = default(int), dpp = default(decimal) }).GroupBy(x => x.os_cislo).ToDictionary(x => x.Key, x => x);

                seznam_pro_dpp.ForEach(y =>
                 {
                     y.aktMzdObdobi = _getAktMzdObdobi(y.id_podniku);
                     // Only months before the current payroll period count, or before
                     // Globals.AktObdobi when none is known. With May as the payroll month,
                     // January to April are summed. Employees without entries get 0.
                     y.dpp = dpp_dict.ContainsKey(y.os_cislo) ? dpp_dict[y.os_cislo].Where(z => z.mesic < (y.aktMzdObdobi?.Month ?? Globals.AktObdobi.Month)).Sum(yz => yz.dpp) : 0;
                 });
            }

            // nextGenId is set to 0 before the rows are processed.
            nextGenId = 0;
            foreach (PlanSmen ps in planySmen)
            {
                if (ps.MightBeVisible)
                {
                    #region načtení modelu PD a získání základních údajů
                    try
                    {
                        // First pass over the visible rows: it decides whether the row uses a
                        // balancing period and sets the date windows. The second loop relies on
                        // these windows.
                        ParDoch pd = _getModel(obdobi.Value, ps.model_pd);
                        _saveModelPd(obdobi.Value, ps.os_cislo, ps.cislo_pom, ps.model_pd);

                        ps.jeVO = false;
                        // jeVO stays false without a model or when sums are off. With Pf_jiny 0
                        // the employee's own overtime settings decide; otherwise a non-zero
                        // Pf_delka does.
                        if (pd != null && !bez_sum)
                        {
                            if (pd.Pf_jiny == 0) // stejně nemůže systém udělat VO, protože nezná pracovní dobu
                            {
                                StrZam sz = _getStrZam(obdobi.Value, ps.os_cislo, ps.cislo_pom);
                                ps.jeVO = sz.ParametryDochazky.PrescasyPocetVyrovnavacichObdobi != 0 || sz.ParametryDochazky.PrescasyDelka != 0;
                            }
                            else
                                ps.jeVO = pd.Pf_delka != null && pd.Pf_delka != 0;
                        }
                        if (ps.jeVO && !bez_sum)
                        {
                            // The balancing period's start and end are taken relative to the first
                            // day of the month.
                            PlanovaniSmenFunkce.VyrovnavaciObdobiStartKonec(pd, ps.os_cislo, ps.cislo_pom, obdobi.Value.PrvniDen(), out DateTime zacVO, out DateTime konVO, out VYROVNAVACI_OBDOBI_TYP typVO);

                            ps.zacatekVO = zacVO;
                            ps.konecVO = konVO;

                            // při změně agend se nemusí načíst
                            ps.aktDchObdobi = ps.aktDchObdobi ?? Dch_Uzaverka.GetAktObdobi(ps.id_podniku);

                            // If the closed attendance period lies before this month, actual data
                            // run to the month before it; MinValue is kept as is. Otherwise they
                            // run to the previous month. For March with a closed February, that
                            // gives January 1st.
                            ps.skutecnoctDo = ps.aktDchObdobi < obdobi.Value.PrvniDen() ? (ps.aktDchObdobi == DateTime.MinValue ? ps.aktDchObdobi : ps.aktDchObdobi?.AddMonths(-1)) : obdobi.Value.PrvniDen().AddMonths(-1);
                            // Planning starts at the later of the month after skutecnoctDo and the
                            // start of the balancing period, unless p_data_od is given.
                            ps.planOd = p_data_od ?? (ps.skutecnoctDo.Value.AddMonths(1) > ps.zacatekVO.Value ? ps.skutecnoctDo.Value.AddMonths(1) : ps.zacatekVO.Value);
                            ps.planDo = p_data_do ?? (ps.konecVO.Value.AddDays(1));
                            ps.dataOd = p_data_od ?? ps.zacatekVO.Value;
                            ps.dataDo = p_data_do ?? (ps.konecVO.Value.AddDays(1));
                        }

                        // Explicit dates win. Next come the balancing-period values. Rows without
                        // such a period fall back to the calendar month, with an end date that is
                        // exclusive.
                        ps.planOd = p_data_od ?? ps.planOd ?? obdobi.Value.PrvniDen();
                        ps.planDo = p_data_do ?? ps.planDo ?? obdobi.Value.PrvniDen().AddMonths(1);


                        ps.dataOd = p_data_od ?? ps.dataOd ?? obdobi.Value.PrvniDen();
                        ps.dataDo = p_data_do ?? ps.dataDo ?? obdobi.Value.PrvniDen().AddMonths(1);

                        // The lead before the month is the larger of the weekly-rest hours and one
                        // day; an unset parameter counts as zero. With 35 hours the data window
                        // starts 35 hours before the 1st.
                        TimeSpan posunPocDatDO = new[] { par_VolnoVRamciTydne_do_hodin_default, new TimeSpan(1, 0, 0, 0) }.Max(t => t.GetValueOrDefault());
                        TimeSpan posunKonDatDO = new TimeSpan(1, 0, 0, 0);
                        // dataOd is only ever moved earlier, to the first of the month minus the
                        // lead, so that checks spanning the month boundary see the preceding
                        // shifts.
                        if (obdobi.Value.PrvniDen().Add(-posunPocDatDO) < ps.dataOd.Value)
                        {
                            ps.dataOd = ps.dataOd.Value.Add(obdobi.Value.PrvniDen().Add(-posunPocDatDO) - ps.dataOd.Value);
                        }
                        // dataDo is likewise only moved later, to one day after the first of the
                        // next month.
                        if (obdobi.Value.PrvniDen().AddMonths(1).Add(posunKonDatDO) > ps.dataDo.Value)
                        {
                            ps.dataDo = ps.dataDo.Value.Add(obdobi.Value.PrvniDen().AddMonths(1).Add(posunKonDatDO) - ps.dataDo.Value);
                        }
                    }
                    catch (PracdnySvatkyException e)
                    {
                        throw new NoticeException(
                            "[%Při načítání plánu směn pro osobní číslo {0} pracovní poměr {1} za období {2} došlo k chybě při zjišťování údajů z kalendáře rozvrhu pracovní doby. Zkontrolujte prosím nastavení rozvrhu pracovní doby.%]"
                            .ZmenaTextu(ps.os_cislo, ps.cislo_pom, obdobi.Value), e);
                    }
                    #endregion

                }
            }

            #region načtení docházkových údajů z tabulky pichacky pro planovaciNody

            // The data window for all visible rows is the earliest dataOd to the latest dataDo.
            // Min and Max of nullable dates return null when there are no visible rows, so the
            // month is used then.
            DateTime zacatekPlanSmen = planySmen.FindAll(x => x.MightBeVisible).Min(x => x.dataOd) ?? obdobi.Value;
            DateTime konecPlanSmen = planySmen.FindAll(x => x.MightBeVisible).Max(x => x.dataDo) ?? obdobi.Value.AddMonths(1);

            // The collision window spans the balancing periods of the visible rows, each end cut
            // to the first of its month; without such periods it is the period itself.
            DateTime zacatekCheckKolize = (planySmen.FindAll(x => x.MightBeVisible && x.jeVO).Min(x => x.zacatekVO) ?? obdobi).Value.PrvniDen().Date;
            DateTime konecCheckKolize = (planySmen.FindAll(x => x.MightBeVisible && x.jeVO).Max(x => x.konecVO) ?? obdobi).Value.PrvniDen().Date;

            // Shift records are loaded once for all pairs, keyed as "os_cislo_cislo_pom", which is
            // how each row looks up its entry below.
            Hashtable ht_dny_kody = GetZaznamyDchPlan(zacatekPlanSmen, konecPlanSmen, oscisla, p_pouzeKody);


            #region načtení dochazkových kódu

            string defaultDochKodyZapisSC = Parametry.ParametrCti("ZapisSCKod");
            // The absence codes are a comma list of the global absence codes, the AbsenceKody
            // parameter and, unless it is empty or "0", the ZapisSCKod code.
            string defaultDochKodyAbsVyuzit = Globals.DchKody.KodyAbs + "," + Parametry.ParametrCti("AbsenceKody") + (string.IsNullOrEmpty(defaultDochKodyZapisSC) || defaultDochKodyZapisSC.Trim() == "0" ? "" : "," + defaultDochKodyZapisSC);

            #endregion


            DateTime zacVO_Min = planySmen.FindAll(x => x.MightBeVisible).Min(x => x.planOd) ?? obdobi.Value;

            DateTime dochazkaOd = zacVO_Min.PrvniDen().Date;

            // Absence sums are loaded only when absences are to be added, from the first day of
            // the earliest plan start to the last minute of the data window.
            Dch_Casy sumace_dpp = !p_pridejAbsence ? null : _getSumace(os_Cisla, defaultDochKodyAbsVyuzit, dochazkaOd, konecPlanSmen.PosledniMinuta());

            // načtení dochazkových kódu pro odečtení v Plánu 
            var typyKodu_AbsencePritomnost = Globals.DchKody.KodyAbs.Split('|').ToList().FindAll(z => !string.IsNullOrEmpty(z)).ToList();
            // The absence and attendance codes are split on '|', joined, and passed on as one
            // comma list.
            var typyKodu_PritomnostAbsence = Globals.DchKody.KodyPrac.Split('|').ToList().FindAll(z => !string.IsNullOrEmpty(z)).ToList();
            var typyKodu = typyKodu_AbsencePritomnost.Union(typyKodu_PritomnostAbsence).ToList();
            string dochazkaKody = typyKodu.Count > 0 ? string.Join(",", typyKodu) : "";

            // When the data window starts before the requested period, the cached relationship
            // values are refreshed from that earlier month first.
            if (obdobi > zacatekPlanSmen)
                aktualizujPracPomValuesInCache(planySmen.FindAll(z => z.MightBeVisible).Select(x => new os_c_key(x.os_cislo, x.cislo_pom)).ToList(), zacatekPlanSmen.PrvniDen());

            foreach (PlanSmen ps in planySmen)
            {
                // jeDPP is set only in the balancing-period branch after the records have been
                // trimmed, given breaks and given workload. The block below then skips repeating
                // those steps.
                bool jeDPP = false;

                if (ps.MightBeVisible)
                {
                    #region načtení modelu PD a získání základních údajů
                    try
                    {
                        ParDoch pd = _getModel(obdobi.Value, ps.model_pd);
                        // The relationship values fetched here feed every later GetFond and
                        // pridejUvazek call for this row.
                        List<StrPracPomValues> ls_ppv_konec = getPracPomValues(ps, obdobi.Value);
                        _saveModelPd(obdobi.Value, ps.os_cislo, ps.cislo_pom, ps.model_pd);

                        if (!bez_sum) ps.mesicni_fond = _getFond(ps.os_cislo, ps.cislo_pom, obdobi.Value.PrvniDen(), obdobi.Value.PosledniDen());

                        List<dch_zaznam> dny_kody_list = SmenaHashToList(ht_dny_kody[ps.os_cislo + "_" + ps.cislo_pom] as Hashtable);

                        if (TrasujPlanSmen) BraneVio.WriteLine($"smeny['{ps.os_cislo}_{ps.cislo_pom}']", "PlanSmen", JsonConvert.SerializeObject(ht_dny_kody[ps.os_cislo + "_" + ps.cislo_pom]));
                        #region započítání dochazkového kódu do plánu. Jsou započitávány pouze ty dny, ve kterých není zanesena žádna směna

                        if (p_pridejAbsence)
                        {
                            // Requested absences are added from the plan start up to the end of
                            // the balancing period, or up to the last day of the month.
                            pridejAbsenceZPozadavkuDoMesice(ref dny_kody_list, ps.os_cislo, ps.cislo_pom, sumace_dpp, ps.planOd.Value, ps.konecVO ?? obdobi.Value.PosledniDen(), kody_all, pd);
                        }
                        #endregion

                        // The overlap check runs on the untrimmed records before any breaks are
                        // added.
                        if (dny_kody_list != null) _kontrolaPrekryti(dny_kody_list, kody_all, obdobi.Value, p_data_od, p_data_do);

                        if (!bez_sum)
                        {
                            ps.skutecnost = _getSkutecnost(ps.os_cislo, ps.cislo_pom, obdobi.Value, obdobi.Value, os_Cisla, dochazkaKody, zacatekCheckKolize, konecCheckKolize);
                        }
                        #region načti informace o VO
                        if (ps.jeVO && !bez_sum)
                        {
                            //pokud je ps.zacatekVO = DateTime.MinValue nenašlo se nastavení VO v modelu PD
                            if (ps.zacatekVO != DateTime.MinValue && ps.konecVO != DateTime.MinValue)
                            {
                                decimal fondVO = 0;
                                // fondVO is computed for the period containing the first day of
                                // the month.
                                fondVO = _getFondVO(pd, ps.os_cislo, ps.cislo_pom, obdobi.Value.PrvniDen());

                                // plnění VO k datu OdFiltru
                                decimal skutVO = 0;
                                // Actual hours are counted only when the balancing period began on
                                // or before the end of actual data; otherwise nothing of it has
                                // happened yet.
                                if (ps.zacatekVO <= ps.skutecnoctDo)
                                {
                                    skutVO = _getSkutecnost(ps.os_cislo, ps.cislo_pom, ps.zacatekVO.Value, ps.skutecnoctDo.Value, os_Cisla, dochazkaKody, zacatekCheckKolize, konecCheckKolize) ?? 0;
                                }

                                decimal dnySmenyVO = 0;
                                decimal fondMzdyVO = 0;

                                if (dny_kody_list != null)
                                {
                                    // The records are trimmed to the data window before breaks and
                                    // workload are added; the order matters because the two VO
                                    // subsets below are cut from the enriched list.
                                    dny_kody_list = OmezitPlanZamce(dny_kody_list, ps.dataOd.Value, ps.dataDo.Value, kody_break);

                                    pridejPrestavkyDoMesice(ref dny_kody_list, null, ps.os_cislo, ps.cislo_pom, kody_work_plan_absence, kody_break_absence, kody_work_plan);

                                    pridejUvazek(dny_kody_list, ps.dataOd.Value, ps.dataDo.Value, kody_all, ls_ppv_konec, pd);
                                    jeDPP = true;

                                    // zaznamyVO covers the whole balancing period and nr only its
                                    // planned part from planOd; both end one day after konecVO, so
                                    // the last day is included.
                                    var zaznamyVO = OmezitPlanZamce(dny_kody_list, ps.zacatekVO.Value, ps.konecVO.Value.AddDays(1), kody_break);
                                    var nr = OmezitPlanZamce(dny_kody_list, ps.planOd.Value, ps.konecVO.Value.AddDays(1), kody_break);
                                    vypoctiDelkuPrestavekVIntervalechVeDni(nr, kody_work_plan, kody_break);
                                    if (nr != null)
                                    {
                                        int hod_uvazek_h = 0;
                                        int hod_uvazek_m = 0;
                                        F_DateTime.DobaDecNaHodMin(ps.hod_uvazek, ref hod_uvazek_h, ref hod_uvazek_m);
                                        // The true flag gives the wage fund over the whole period;
                                        // false gives the planned shift hours from planOd. Both
                                        // are converted to decimal hours.
                                        fondMzdyVO = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, zaznamyVO, ls_ppv_konec, true), "h");
                                        dnySmenyVO = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, nr, ls_ppv_konec, false), "h");
                                    }
                                }

                                decimal preskVO_Fond = 0;
                                // Presence is planned plus actual hours. For example, plan 100,
                                // actual 60, fund 168 and overtime 0 give 160 and a balance of -8;
                                // with a wage fund of 170, the plan-fund balance is 2 and the
                                // wage-fund balance -10.
                                decimal pritomnostVO = dnySmenyVO + skutVO;

                                // The overtime cache for these employees is reset over the
                                // balancing period, so the value read next is computed fresh.
                                _resetCachePrescasy(os_Cisla, ps.zacatekVO.Value, ps.konecVO.Value);
                                preskVO_Fond = _getPrescasy(ps.os_cislo, ps.cislo_pom, ps.zacatekVO.Value, ps.konecVO.Value);

                                ps.planVO = dnySmenyVO;
                                ps.fond_mzdyVO = fondMzdyVO;
                                ps.fondVO = fondVO;
                                ps.skutecnostVO = skutVO;
                                ps.zbylyFondVO = 0;
                                // vyrovnání počítat jako: složka Plán + složka Skuteč. + složka Zbyl.fond - složka VO FOND
                                ps.vyrovnani = pritomnostVO + 0 - fondVO - preskVO_Fond;

                                // do plánu skutečný fond se započítávají všechny směny ale i prestávky do fondu mzdy
                                ps.vyrovnani_plan_fond = fondMzdyVO - fondVO;

                                // vkládat do skutečnosti fond mzdy + skutečnost - skutečný fond
                                ps.vyrovnani_fond_mzdy = pritomnostVO + 0 - fondMzdyVO;

                                ps.proplPrescacVO = preskVO_Fond;

                            }
                        }
                        #endregion
                        #region ošetření a kontrola dat v DNY_KODY
                        if (dny_kody_list != null)
                        {
                            // Rows without a balancing period get the same preparation here: trim,
                            // add breaks with the model, work out break lengths, add workload.
                            if (!jeDPP)
                            {
                                dny_kody_list = OmezitPlanZamce(dny_kody_list, ps.dataOd.Value, ps.dataDo.Value, kody_break);
                                pridejPrestavkyDoMesice(ref dny_kody_list, pd, ps.os_cislo, ps.cislo_pom, kody_work_plan_absence, kody_break_absence, kody_work_plan);
                                vypoctiDelkuPrestavekVIntervalechVeDni(dny_kody_list, kody_work_plan, kody_break);
                                pridejUvazek(dny_kody_list, ps.dataOd.Value, ps.dataDo.Value, kody_all, ls_ppv_konec, pd);
                            }

                            if (parLegislativy == true)
                            {
                                // The legislation check gets the record list by ref and may add
                                // results to it. The row and the limits go with it.
                                _kontrolaLegislativy(
                                ref dny_kody_list,
                                kody_all,
                                obdobi.Value,
                                p_data_od,
                                p_data_do,
                                par_MaxDelkaSmeny_default,
                                par_MezismennVolno_default,
                                par_VolnoVRamciTydne_do_dnu_default,
                                par_VolnoVRamciTydne_do_hodin_default,
                                par_MaxDPP_default,
                                ps,
                                kody_break
                            );
                            }

                            // The final trim goes to the visible range, either the explicit dates
                            // or the calendar month. This drops the lead and tail days that were
                            // loaded only for the checks.
                            dny_kody_list = OmezitPlanZamce(dny_kody_list, (p_data_od ?? obdobi.Value.PrvniDen()).Date, (p_data_do ?? obdobi.Value.PrvniDen().AddMonths(1)).Date, kody_break);

                            //Převod List<planovaciNod> dny_kody na Hashtable dny_kody_hash
                            ps.dny_kody = SmenaListToHash(dny_kody_list, kody_break, kody_work_plan);

                            if (!bez_sum)
                            {
                                // The totals run over the trimmed month. plan_fond is the wage
                                // fund minus the monthly fund, so a positive value means more is
                                // planned than the month requires.
                                ps.konflikty = SpocitatKonfliktyZaOsCislo(dny_kody_list);
                                ps.legislativa = SpocitatLegislativuZaOsCislo(dny_kody_list);
                                ps.fond = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, dny_kody_list, ls_ppv_konec, false), "h");
                                ps.fond_mzdy = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, dny_kody_list, ls_ppv_konec, true), "h");

                                ps.plan_fond = ps.fond_mzdy - ps.mesicni_fond;
                            }
                        }
                        #endregion
                        if (!bez_sum)
                        {
                            // Each dN field gets the hours of day N of the period, cut from
                            // ps.dny_kody one day at a time. When no records were loaded,
                            // ps.dny_kody can be empty or null here.
                            ps.d1 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 1).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d2 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 2), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 2).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d3 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 3), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 3).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d4 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 4), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 4).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d5 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 5), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 5).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d6 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 6), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 6).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d7 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 7), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 7).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d8 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 8), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 8).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d9 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 9), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 9).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d10 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 10), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 10).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d11 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 11), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 11).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d12 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 12), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 12).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d13 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 13), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 13).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d14 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 14), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 14).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d15 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 15), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 15).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d16 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 16), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 16).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d17 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 17), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 17).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d18 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 18), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 18).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d19 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 19), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 19).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d20 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 20), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 20).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d21 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 21), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 21).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d22 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 22), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 22).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d23 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 23), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 23).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d24 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 24), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 24).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d25 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 25), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 25).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d26 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 26), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 26).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d27 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 27), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 27).AddDays(1), kody_break, kody_work_plan)), "h");
                            ps.d28 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 28), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 28).AddDays(1), kody_break, kody_work_plan)), "h");
                            // Days 29 to 31 are filled only when the month has them; in a 28-day
                            // February, d29 to d31 keep their previous values.
                            if (DateTime.DaysInMonth(obdobi.Value.Year, obdobi.Value.Month) > 28) ps.d29 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 29), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 29).AddDays(1), kody_break, kody_work_plan)), "h");
                            if (DateTime.DaysInMonth(obdobi.Value.Year, obdobi.Value.Month) > 29) ps.d30 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 30), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 30).AddDays(1), kody_break, kody_work_plan)), "h");
                            if (DateTime.DaysInMonth(obdobi.Value.Year, obdobi.Value.Month) > 30) ps.d31 = F_DateTime.TimeSpanToDecimal(GetFond(kody_all, OmezitPlanZamce(ps.dny_kody, new DateTime(obdobi.Value.Year, obdobi.Value.Month, 31), new DateTime(obdobi.Value.Year, obdobi.Value.Month, 31).AddDays(1), kody_break, kody_work_plan)), "h");
                        }
                    }
                    catch (PracdnySvatkyException e)
                    {
                        throw new NoticeException(
                            "[%Při načítání plánu směn pro osobní číslo {0} pracovní poměr {1} za období {2} došlo k chybě při zjišťování údajů z kalendáře rozvrhu pracovní doby. Zkontrolujte prosím nastavení rozvrhu pracovní doby.%]"
                            .ZmenaTextu(ps.os_cislo, ps.cislo_pom, obdobi.Value), e);
                    }
                    #endregion
                }
            }
            #endregion načtení docházkových údajů z tabulky pichacky pro planovaciNody

            #region Omezit planSmen pouze na visible

            // With paging, the page is computed again over all rows after the full filter, now
            // that every field is loaded. Flags are reset first, so only the final page stays
            // marked.
            if (pageindex != null && pagesize != null)
            {
                // Pokud se data o směnách nenaplňovala musí se ještě omezit dotaz
                if (!string.IsNullOrEmpty(filterExpression)) planySmen = planySmen.AsQueryable().Where(filterExpression).Cast<PlanSmen>().ToList();
                planySmen = planySmen.AsQueryable().OrderBy(defaultSort).ToList();
                planySmen.ForEach(x => x.MightBeVisible = false);

                // The same out-of-range fallback to page 0 as before. The adjusted index is
                // written back to the caller through ref.
                pageindex = planySmen.Count / pagesize < pageindex ? 0 : pageindex;
                planySmen.GetRange(pageindex.Value * pagesize.Value, ((pageindex.Value + 1) * pagesize.Value) > planySmen.Count ? planySmen.Count - (pageindex.Value * pagesize.Value) : pagesize.Value)
                .ForEach(x => { x.MightBeVisible = true; });

                // Shift data is cleared on rows outside the page, so only the page rows carry it
                // in the result.
                planySmen.FindAll(x => !x.MightBeVisible).ForEach(y => y.dny_kody = null);
            }

            if (TrasujPlanSmen)
            {
                BraneVio.WriteLine("GetPlanySmen() end", "Plán směn", $"return {JsonConvert.SerializeObject(planySmen)}");
            }

            #endregion

            return planySmen;

        }

    }
}
