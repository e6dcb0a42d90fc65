/*
 * Assembles reward-fund data for a month: the budget-holder places with their budgets, the
 * employments the current user deals with along with their premie rows, and bulk open, close,
 * write and delete actions on premie rows. GetOdmeny merges three sources: employments active in
 * the month or named in requests, premie rows loaded through GetPremie, and budgets from
 * Premie.Prostredky for the block of months chosen by getBudgetObdobi. Budget-holder places are
 * the places carrying the attribute whose number is read from parameter FO_PpmHolder, and both
 * GetBudgets and GetOdmeny throw NoticeException when that parameter is not a number. The
 * systemization tree for a month is shared through the cache by getSysStromFromCache. ZapisDoMezd
 * and SmazatZMezd hand each loaded premie row to its own db_premie method and add up what those
 * return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Data;
using System.ComponentModel;
using Telerik.Web.UI;
using System.Windows.Forms;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using AlriDor.PracovniMista;
using AlriDor.Exceptions;
using AlriDor.Pozadavky;

namespace AlriDor.Premie
{
    /// <summary>
    /// DataObjectAttribute lets design-time data-source tools list this class's public static
    /// methods. Every method of FondOdmen is static and keeps no state apart from the cache used by
    /// getSysStromFromCache.
    /// </summary>
    [DataObject]
    public class FondOdmen
    {
        /// <summary>
        /// Returns the systemization tree for obdobi, with the Zamestnanci flag set. A cached copy
        /// is used when one exists under the key built from the date's short string form.
        /// </summary>
        public static SystemizacniStrom getSysStromFromCache(DateTime obdobi)
        {
            object strom = CacheInfo.GetItemFromCache("SystemizacniStrom_" + obdobi.ToShortDateString());

            if (strom == null)
            {
                SystemizacePodniku sp = new SystemizacePodniku();
                // On a miss, the tree is built from the systemization that is valid on obdobi.
                strom = sp.SystemizaceStrom(SystemizacePodniku.IdPlatneSystemizace(obdobi), obdobi, new StavStromu { Zamestnanci = true });
            }

            // The item is written to the cache on every call, whether it was found or built, and
            // only then cast to SystemizacniStrom.
            CacheInfo.AddItemToCache("SystemizacniStrom_" + obdobi.ToShortDateString(), strom);

            return (SystemizacniStrom)strom;
        }

        /// <summary>
        /// Lists each employment that is active in the month on a budget-holder place, together
        /// with the budget for that place in the current budget period.
        /// </summary>
        public static DataTable GetBudgets(DateTime obdobi)
        {
            Int16 idhold = 0;
            DataTable dt = new DataTable();

            if (Int16.TryParse(Parametry.ParametrCti("FO_PpmHolder"), out idhold))
            {
                // The attribute list is read as of DateTime.Now rather than obdobi. The holder
                // places therefore follow today's attributes, while the people and the budgets
                // follow the month.
                PracMistAtrib pma = new PracMistAtrib(null, new List<short> { idhold }, null, DateTime.Now);
                // Maps each holder place id to its name. The name fills naz_pracmist below, and
                // the keys fill the IN list of the query.
                Dictionary<int, string> _idsPracMistHolders = pma.AtributyList.Select(radek => new { IdPracmist = radek.IdPracmist, NazPracmist = radek.NazPracmist }).Distinct().ToDictionary(t => t.IdPracmist, t => t.NazPracmist);
                ParametryPrikazu sqlParams = new ParametryPrikazu
                {
                    new VelmeZo("obdobi", obdobi, DbType.DateTime),
                    new VelmeZo("obdobi_posledni", obdobi.PosledniDen(), DbType.DateTime),
                    new VelmeZo("id_pm", _idsPracMistHolders.Keys.ToList(), DbType.Int32)
                };
                // An employment and its employee count when they overlap the month: the end date
                // is empty or on or after obdobi, and the start date is empty or on or before the
                // last day of the month.
                DataTable prac_pm = SqlPrikaz.ExecuteCommand(@"SELECT z.os_cislo, pp.cislo_pom, z.jmeno, z.prijmeni, pm.id_pracmist, pm.cis_pracmist, pp.prac_str, s.nazev AS prac_str_nazev
                                                        FROM prac_mist pm INNER JOIN prac_pom pp ON pp.id_pracmist = pm.id_pracmist AND (pp.datum_ukonc IS NULL OR pp.datum_ukonc >= @obdobi) AND (pp.datum_nastupu IS NULL OR pp.datum_nastupu <= @obdobi_posledni)
                                                        INNER JOIN pracovnici z ON z.os_cislo = pp.os_cislo AND (z.datum_vystupu IS NULL OR z.datum_vystupu >= @obdobi) AND (z.datum_nastupu IS NULL OR z.datum_nastupu <= @obdobi_posledni)
                                                        INNER JOIN stred s ON s.str = pp.prac_str WHERE pm.id_pracmist IN (@id_pm)", true, true, ref sqlParams);

                // Budgets for the period start given by getBudgetObdobi, kept only when Oj parses
                // as an integer that is one of the holder place ids.
                List<Premie.Radek> prostredky = Premie.Prostredky(null, null, null, getBudgetObdobi(obdobi), null, null, "0", 2, null, 0).FindAll(x => (Int32.TryParse(x.Oj, out int idpm) ? _idsPracMistHolders.ContainsKey(idpm) : false));

                // For a row with id_pracmist 15, each budget column takes the first budget whose
                // TypOj is 2 and whose Oj parses to 15. When no budget matches, rozpocet_id is
                // null and both amounts are 0.
                dt = prac_pm.AsEnumerable().Select(row =>
                 new
                 {
                     os_cislo = row["os_cislo"].GetDecimal(0),
                     cislo_pom = row["cislo_pom"].GetInt16(0),
                     jmeno = row["jmeno"].GetString("", true),
                     prijmeni = row["prijmeni"].GetString("", true),
                     prac_str = row["prac_str"].GetString("", true),
                     prac_str_nazev = row["prac_str_nazev"].GetString("", true),
                     id_pracmist = row["id_pracmist"].GetInt32(0),
                     cis_pracmist = row["cis_pracmist"].GetString("", true),
                     naz_pracmist = _idsPracMistHolders[row["id_pracmist"].GetInt32(0)],
                     rozpocet_id = prostredky.FindAll(x => x.TypOj == 2 && Int32.TryParse(x.Oj, out int idpm) && idpm == row["id_pracmist"].GetInt32(0)).FirstOrDefault()?.Id,
                     rozpocet_castka = prostredky.FindAll(x => x.TypOj == 2 && Int32.TryParse(x.Oj, out int idpm) && idpm == row["id_pracmist"].GetInt32(0)).FirstOrDefault()?.Castka ?? 0,
                     rozpocet_zbyva = prostredky.FindAll(x => x.TypOj == 2 && Int32.TryParse(x.Oj, out int idpm) && idpm == row["id_pracmist"].GetInt32(0)).FirstOrDefault()?.Zustatek ?? 0

                 }).ToDataTable();
            }
            else
            {
                // Thrown when FO_PpmHolder does not parse as Int16. No query runs in that case.
                throw new NoticeException("Parametr Nastavení/Parametry/Fond odměn/FO_PpmHolder neobsahuje číslo vlastnosti pracovního místa označující místa držitelů rozpočtů.");
            }

            return dt;
        }

        /// <summary>
        /// Returns the first day of the budget period that contains obdobi. The year is split into
        /// blocks of FO_BudgetPeriod months, and the block always starts in the same year.
        /// </summary>
        public static DateTime getBudgetObdobi(DateTime obdobi)
        {
            Int16 periodLength;

            // A missing or non-numeric parameter falls back to whole-year periods. A value of 0
            // leads to a DivideByZeroException in the modulo on the next line.
            if (!Int16.TryParse(Parametry.ParametrCti("FO_BudgetPeriod"), out periodLength))
            {
                periodLength = 12;
            }

            // Both branches give the first month of the block. With a length of 3, month 5 gives
            // 5/3*3+1 = 4, and month 6 (divisible by 3) gives (6-1)/3*3+1 = 4. With a length of
            // 12, every month gives 1.
            int month = obdobi.Month % periodLength == 0 ? (obdobi.Month - 1) / periodLength * periodLength + 1 : obdobi.Month / periodLength * periodLength + 1;
            return new DateTime(obdobi.Year, month, 1);
        }

        /// <summary>
        /// Without id_pozadavku, returns the current user's subordinate employments under their
        /// budget plus the employments in their reward requests. With id_pozadavku, returns only
        /// the employments in that request. Each employment row carries its type-100 premie row for
        /// the month, the source budget, the remaining amount, and the edit and visibility flags.
        /// </summary>
        public static DataTable GetOdmeny(DateTime obdobi, int? id_pozadavku = null)
        {
            DataTable zamci = null;
            Int16 idhold = 0;

            if (Int16.TryParse(Parametry.ParametrCti("FO_PpmHolder"), out idhold))
            {
            // nejprve získám seznam zaměstnanců, kteří mají výplatu vypsat
            if (id_pozadavku == null)
            {
                // For months before Globals.AktObdobi, the archive tables are read and limited to
                // the snapshot dated obdobi. The employee and the employment must both be active
                // for the whole month: they start on or before the first day and end on or after
                // the last day.
                String sql = @"SELECT z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.prac_str, s.nazev AS str_nazev, s.skup_str, ss.skup_nazev, 
                            s.cis_divize, d.naz_divize, p.skup_prac, sp.vyznam AS skup_prac_nazev, p.prac_kateg, pk.naz_kat, p.id_pracmist, pm.naz_pracmist
                            FROM " + (obdobi >= Globals.AktObdobi ? "pracovnici" : "prac_zal") + @" z
                            INNER JOIN " + (obdobi >= Globals.AktObdobi ? "prac_pom" : "pom_zal") + @" p ON p.os_cislo = z.os_cislo
                            LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = p.id_pracmist
                            LEFT OUTER JOIN stred s ON s.str = p.prac_str 
                            LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str
                            LEFT OUTER JOIN divize d ON d.cis_divize = s.cis_divize
                            LEFT OUTER JOIN univ_cisel sp ON sp.id = 21 AND sp.cislo = p.skup_prac
                            LEFT OUTER JOIN p_kateg pk ON pk.cis_kat = p.prac_kateg
                            WHERE (z.datum_nastupu <= @obdobi OR z.datum_nastupu IS NULL) AND (z.datum_vystupu >= @obdobi_last OR z.datum_vystupu IS NULL)
                            AND p.datum_nastupu <= @obdobi AND (p.datum_ukonc >= @obdobi_last OR p.datum_ukonc IS NULL)
                            " + (obdobi < Globals.AktObdobi ? @"AND z.datum = @obdobi AND p.datum = @obdobi" : "") + @"";
                ParametryPrikazu parametrySql = new ParametryPrikazu
                {
                    new VelmeZo("obdobi", DbType.DateTime, obdobi.PrvniDen()),
                    new VelmeZo("obdobi_last", DbType.DateTime, obdobi.PosledniDen())
                };
                // zamci stays null when id_pozadavku is given, and the steps below check for that.
                zamci = SqlPrikaz.ExecuteCommand(sql, true, true, ref parametrySql);
            }

            // pak dohledám pracovní pozici zaměstnanců, kteří jsou účastni zadaného požadavku
            List<int> id_pozadavky = new List<int>();
            if (id_pozadavku == null)
            {
                PozadavekSeznam pozadavky = new PozadavekSeznam();
                // Collects the reward-fund requests for the month from PozadavekSeznam. A request
                // is kept only when it has an id and its adr_ja column is "a".
                id_pozadavky = pozadavky.Retrieve(0, "vse", "premiefo", "mepozadavky", DateTime.MinValue, DateTime.MaxValue, obdobi, obdobi, "", "vse", "r").AsEnumerable().Where(poz => poz["id_poz"].GetInt32().HasValue && poz["adr_ja"].GetString() == "a").Select(poz => poz["id_poz"].GetInt32(0)).ToList<int>();
            }
            else
            {
                id_pozadavky = new List<int>() { id_pozadavku.Value };
            }
            // Employments that have premie rows in the chosen requests. Unlike the first query,
            // this one has no condition on active dates.
            String sql2 = @"SELECT z.os_cislo, p.cislo_pom, z.jmeno, z.prijmeni, p.prac_str, s.nazev AS str_nazev, s.skup_str, ss.skup_nazev,
                            s.cis_divize, d.naz_divize, p.skup_prac, sp.vyznam AS skup_prac_nazev, p.prac_kateg, pk.naz_kat, p.id_pracmist, pm.naz_pracmist
                            FROM premie pr INNER JOIN " + (obdobi >= Globals.AktObdobi ? "pracovnici" : "prac_zal") + @" z ON z.os_cislo = pr.os_cislo
                            INNER JOIN " + (obdobi >= Globals.AktObdobi ? "prac_pom" : "pom_zal") + @" p ON p.os_cislo = pr.os_cislo AND p.cislo_pom = pr.cislo_pom
                            LEFT OUTER JOIN prac_mist pm ON pm.id_pracmist = p.id_pracmist
                            LEFT OUTER JOIN stred s ON s.str = p.prac_str 
                            LEFT OUTER JOIN skup_stred ss ON ss.skup_str = s.skup_str
                            LEFT OUTER JOIN divize d ON d.cis_divize = s.cis_divize
                            LEFT OUTER JOIN univ_cisel sp ON sp.id = 21 AND sp.cislo = p.skup_prac
                            LEFT OUTER JOIN p_kateg pk ON pk.cis_kat = p.prac_kateg
                            WHERE pr.id_pozadavku IN (@id_poz) " + (obdobi < Globals.AktObdobi ? "AND z.datum = @obdobi AND p.datum = @obdobi" : "") + "";
            ParametryPrikazu parametrySql2 = new ParametryPrikazu
            {
                new VelmeZo("obdobi", DbType.DateTime, obdobi.PrvniDen()),
                new VelmeZo("obdobi_last", DbType.DateTime, obdobi.PosledniDen()),
                new VelmeZo("id_poz", DbType.Int32, id_pozadavky)
            };

            DataTable zamciExt = SqlPrikaz.ExecuteCommand(sql2, true, true, ref parametrySql2);

                // dohledat podřízené pracovníky, kteří spravují ten rozpočet
                SystemizacniStrom strom = null;
                List<int> ids_pm_budget_holders = null;
                // Budget holders and the tree are loaded only in the list mode. With a single
                // request, strom stays null, so the subordinate set below is left empty.
                if (id_pozadavku == null && zamci != null)
                {
                    // Only places held by the employments already found are checked for the holder
                    // attribute.
                    List<int> _idsPracMist = zamci.AsEnumerable().Where(z => z["id_pracmist"].GetInt32().HasValue).Select(z => z["id_pracmist"].GetInt32().Value).Distinct().ToList<int>();

                    PracMistAtrib pma = new PracMistAtrib(_idsPracMist, new List<short>() { idhold });

                    // An attribute counts when both its DatumOd/DatumDo and its
                    // PlatnostOd/PlatnostDo ranges overlap the month. An empty bound is treated as
                    // open.
                    List<StrPracmistoVlastnost> _pma_list = pma.AtributyList.FindAll(x =>
                        (x.DatumOd == null || x.DatumOd <= obdobi.PosledniDen()) &&
                        (x.DatumDo == null || x.DatumDo >= obdobi.PrvniDen()) &&
                        (x.PlatnostOd == null || x.PlatnostOd <= obdobi.PosledniDen()) &&
                        (x.PlatnostDo == null || x.PlatnostDo >= obdobi.PrvniDen()));
                    ids_pm_budget_holders = _pma_list.Select(x => x.IdPracmist).Distinct().ToList<int>();
                    strom = getSysStromFromCache(obdobi);
                }

                // Holds (os_cislo, cislo_pom) pairs. Every result row must match one of these
                // pairs.
                List<Tuple<Decimal, Int16>> podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje = new List<Tuple<decimal, short>>();

                if (strom != null)
                {
                    // Takes the subordinates of the current or represented user's place. A
                    // subordinate is kept only when the first of its superior places that is a
                    // budget-holder place has the user among its people. The kept places are then
                    // turned into employment pairs.
                    podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje = strom.GetMistoVSystemizaci(Globals.OsCisloAktUserNeboZastupovany).Podrizena().FindAll(x => x.Nadrizena().FirstOrDefault(y => ids_pm_budget_holders.Contains(y.GetMisto()))?.GetLide().Contains(Globals.OsCisloAktUserNeboZastupovany) ?? false).ToMista().GetPomery();
                }

                List<Tuple<Decimal, Int16>> _zamci_ownbudget = zamciExt.AsEnumerable().Select(z => new Tuple<decimal, short>(z["os_cislo"].GetDecimal(0), z["cislo_pom"].GetInt16(0))).ToList();

                // Tuple equality compares by value, so Union drops pairs that appear both as
                // subordinates and as request participants.
                podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje = podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje.Union(_zamci_ownbudget).ToList<Tuple<decimal, short>>();

                // Loads the type-100 premie rows for the month for every person in the set, with
                // the rights flag set to true.
                List<db_premie> prostredky = GetPremie(null, null, null, new List<short>() { 100 }, obdobi, null, null, podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje.Select(x => x.Item1).Distinct().ToList<decimal>(), null, null, null, true);

                // GetPremie filters by person only, so this step also requires the employment
                // number to match one in the set.
                prostredky = prostredky.FindAll(x => podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje.FirstOrDefault(y => y.Item1 == x.os_cislo && y.Item2 == x.cislo_pom) != null);

                // Budgets for the budget period that contains the month. They are used to choose
                // id_zdroj and the remaining amount.
                List<Premie.Radek> rozpocty = Premie.Prostredky(null, null, getBudgetObdobi(obdobi), null, 0);

                // Shared across rows. _editable writes it for each row through ref, just before
                // the row's visible column reads it.
                bool visible = true;

                // ZamciComparer removes a request employment that is already in the month list, so
                // each employment appears at most once.
                var query1 = zamci == null ? zamciExt.AsEnumerable() : zamci.AsEnumerable().Union(zamciExt.AsEnumerable(), new ZamciComparer());
                // Left join: an employment without a premie row still gives a row, and its premie
                // columns are null. Rows are sorted by surname and then first name.
                zamci = (from z in query1
                         join p in prostredky on new { os_cislo = z["os_cislo"].GetDecimal(), cislo_pom = z["cislo_pom"].GetInt16() } equals new { os_cislo = p.os_cislo, cislo_pom = p.cislo_pom } into p_j
                         from p in p_j.DefaultIfEmpty()
                         where podrizene_pomery_jimz_drzi_rozpocet_a_ktere_schvaluje.FirstOrDefault(x => x.Item1 == z["os_cislo"].GetDecimal() && x.Item2 == z["cislo_pom"].GetInt16()) != null
                         orderby z["prijmeni"].GetString(), z["jmeno"].GetString()
                         select new
                         {
                             // castka is shown with its sign flipped. With no stored source,
                             // id_zdroj and the remaining budget come from the budget of the
                             // nearest holder superior in the tree. Otherwise the remaining budget
                             // comes from the budget whose Id equals the row's id_zdroj. editable
                             // is listed before visible, so it runs first and sets visible for
                             // this row.
                             os_cislo = z["os_cislo"].GetDecimal(),
                             cislo_pom = z["cislo_pom"].GetDecimal(),
                             jmeno = z["jmeno"].GetString(),
                             prijmeni = z["prijmeni"].GetString(),
                             prac_str = z["prac_str"].GetString(),
                             str_nazev = z["str_nazev"].GetString(),
                             skup_str = z["skup_str"].GetInt32(),
                             skup_nazev = z["skup_nazev"].GetString(),
                             cis_divize = z["cis_divize"].GetInt32(),
                             naz_divize = z["naz_divize"].GetString(),
                             skup_prac = z["skup_prac"].GetString(),
                             skup_prac_nazev = z["skup_prac_nazev"].GetString(),
                             prac_kateg = z["prac_kateg"].GetInt16(),
                             naz_kat = z["naz_kat"].GetString(),
                             id_pracmist = z["id_pracmist"].GetInt32(),
                             naz_pracmist = z["naz_pracmist"].GetString(),
                             id = p?.id,
                             id_zdroj = p?.id_zdroj == null && ids_pm_budget_holders != null && strom != null ? rozpocty.FirstOrDefault(x => x.TypOj == 2 && x.Oj == strom.GetMistoVSystemizaci(z["os_cislo"].GetDecimal().Value, (short)z["cislo_pom"].GetDecimal().Value).Nadrizena().FirstOrDefault(y => ids_pm_budget_holders.Contains(y.GetMisto()))?.GetMisto().ToString())?.Id : p?.id_zdroj,
                             id_pozadavku = p?.id_pozadavku,
                             typ = p?.typ,
                             kod = p?.kod,
                             obdobi = p?.obdobi,
                             typ_org_j = p?.typ_org_j,
                             org_j = p?.org_j,
                             castka = -p?.castka,
                             popis = p?.popis,
                             datum = p?.datum,
                             schvaleno = p?.schvaleno,
                             schvalil = p?.schvalil,
                             uzavreno = p?.uzavreno,
                             budget_minus_castka = p == null && strom != null && ids_pm_budget_holders != null ? rozpocty.FirstOrDefault(x => x.Oj == strom.GetMistoVSystemizaci(z["os_cislo"].GetDecimal().Value, (short)z["cislo_pom"].GetDecimal().Value).Nadrizena().FirstOrDefault(y => ids_pm_budget_holders.Contains(y.GetMisto()))?.GetMisto().ToString())?.Zustatek : rozpocty.FirstOrDefault(x => x.Id == p?.id_zdroj)?.Zustatek,
                             stav_popis = p?.popis_stavu,
                             sys_stav = p?.sys_stav,
                             sys_stav_popis = WorkflowProces.GetSystStavText(p?.sys_stav),
                             faze_popis = p?.popis_faze,
                             editable = _editable(p?.id_pozadavku, p?.un_spravce, p?.un_adresat, p?.un_ostatni, p?.adresat, p?.vydavatel, ref visible),
                             visible = visible
                         }).ToList().ToDataTable();
            }
            else
            {
                // Same condition as in GetBudgets. Nothing is queried before this throw.
                throw new NoticeException("Parametr KS portál/Nastavení/Parametry/Fond odměn/FO_PpmHolder neobsahuje číslo vlastnosti pracovního místa označující místa držitelů rozpočtů.");
            }

            return zamci;
        }

        /// <summary>
        /// Loads premie rows together with their workflow state, phase texts, UI setting names and
        /// request issuer. Each non-null argument adds one filter.
        /// </summary>
        public static List<db_premie> GetPremie(List<int> id, int? id_zdroj, List<int> id_poz, List<Int16> typ, DateTime? obdobi, DateTime? datum_od, DateTime? datum_do, List<decimal> os_cislo, Int16? cislo_pom, Int16? typ_org_j, string org_j, bool prava)
        {
            // Since obdobi is filled in here, the period filter is always added. Callers that pass
            // null get only rows for Globals.AktObdobi.
            if (obdobi == null) { obdobi = Globals.AktObdobi; }
            // Only a workflow process row that is not archived and not in state 'diskuse' is
            // joined. datum_od and datum_do also let through rows whose obdobi is null.
            String sql = @"SELECT p.id, p.id_zdroj, p.id_pozadavku, p.typ, p.kod, p.obdobi, p.os_cislo, p.cislo_pom, pp.prac_str, p.typ_org_j, p.org_j, p.procento, p.procento2, p.castka, p.popis, p.datum, p.schvaleno, p.schvalil, p.uzavreno,
                        wp.stav, wp.sys_stav, wp.faze, ws.popis AS popis_stavu, wf.popis AS popis_faze, wp.adresat, " +
                        @" (select UN.un from workfl_faze_un UN where wf.id_master = UN.id_master and wf.faze = UN.faze and UN.ident = 'adresat'), " +
                        @" (select UN.un from workfl_faze_un UN where wf.id_master = UN.id_master and wf.faze = UN.faze and UN.ident = 'spravce'), " +
                        @" (select UN.un from workfl_faze_un UN where wf.id_master = UN.id_master and wf.faze = UN.faze and UN.ident = 'ostatni'), " +
                        "wp.datum AS wp_datum, wp.cas AS wp_cas, wp.zapsal AS wp_zapsal, wh.os_cislo AS vydavatel" +
                        " FROM premie p LEFT OUTER JOIN " + (obdobi >= Globals.AktObdobi ? "prac_pom" : "pom_zal") + " pp ON pp.os_cislo = p.os_cislo AND pp.cislo_pom = p.cislo_pom" +
                        @" LEFT OUTER JOIN workfl_hl wh ON wh.id_poz = p.id_pozadavku
                        LEFT OUTER JOIN workfl_proc wp ON wp.id_poz = p.id_pozadavku AND (wp.archiv IS NULL OR wp.archiv <> 'a') AND wp.stav <> 'diskuse'
                        LEFT OUTER JOIN workfl_stavy ws ON ws.id_master = wh.id_master AND ws.stav = wp.stav
                        LEFT OUTER JOIN workfl_faze wf ON wf.id_master = wh.id_master AND wf.faze = wp.faze_akt
                        WHERE 1=1 " + (id != null ? "AND p.id IN (@id) " : "") + (id_zdroj != null ? "AND p.id_zdroj = @id_zdroj " : "") + (id_poz != null ? "AND p.id_pozadavku IN (@id_poz) " : "") + (typ != null ? "AND p.typ IN (@typ) " : "") + (obdobi != null ? "AND p.obdobi = @obdobi " : "") + (datum_od != null ? "AND (p.obdobi >= @datum_od OR p.obdobi IS NULL)" : "") + (datum_do != null ? "AND (p.obdobi <= @datum_do OR p.obdobi IS NULL)" : "") + (os_cislo != null ? "AND p.os_cislo IN (@os_cislo) " : "") + (cislo_pom != null ? "AND p.cislo_pom = @cislo_pom " : "") + (typ_org_j != null ? "AND p.typ_org_j = @typ_org_j " : "") + (org_j != null ? "AND p.org_j = @org_j " : "");
            // Every parameter is added, but only the ones named in the built WHERE clause are
            // referenced by it.
            ParametryPrikazu parametrySql = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, id),
                new VelmeZo("id_zdroj", DbType.Int32, id_zdroj),
                new VelmeZo("id_poz", DbType.Int32, id_poz),
                new VelmeZo("typ", DbType.Int16, typ),
                new VelmeZo("obdobi", DbType.DateTime, obdobi),
                new VelmeZo("datum_od", DbType.DateTime, datum_od),
                new VelmeZo("datum_do", DbType.DateTime, datum_do),
                new VelmeZo("os_cislo", DbType.Decimal, os_cislo),
                new VelmeZo("cislo_pom", DbType.Int16, cislo_pom),
                new VelmeZo("typ_org_j", DbType.Int16, typ_org_j),
                new VelmeZo("org_j", DbType.Int16, org_j)
            };

            // The rows are mapped to db_premie by ToList.
            return SqlPrikaz.ExecuteCommand(sql, true, prava, ref parametrySql).ToList<db_premie>();
        }

        /// <summary>
        /// Decides whether the current user may edit a premie row, and reports through visible
        /// whether the row is shown at all.
        /// </summary>
        private static bool _editable(int? id_poz, String un_spravce, String un_adresat, String un_ostatni, String adresat, decimal? vydavatel, ref bool visible)
        {
            bool result = true;
            visible = true;

            // A row with no request or no issuer stays editable and visible.
            if (id_poz != null && vydavatel != null)
            {
                // Workflow administrators of premiefo get the phase's spravce settings. An
                // addressee gets the adresat settings. Anyone else gets settings loaded from a
                // null name.
                List<Str_workfl_UI> ui = WorkflUISettings.NactiHodnotu((WorkflowMaster.isSpravce("premiefo") ? un_spravce : ((WorkflAdresat.IsAdresat(Globals.OsCisloAktUserNeboZastupovany, adresat, id_poz.Value, new OSC_POMER { Os_cislo = vydavatel.Value }) == true) ? un_adresat : null)));
                String form1Mode = WorkflUISettings.GetValue(ui, "", "Form1", "Mode").ToLower();
                String seznamOdmenMode = WorkflUISettings.GetValue(ui, "", "SeznamOdmen", "Mode").ToLower();
                // Editing needs two things: Form1 must not be readonly, and SeznamOdmen must be
                // edit.
                if (form1Mode != "readonly" && seznamOdmenMode == "edit") { result = true; } else { result = false; }
                // hidden overrides everything else: the row is neither editable nor visible.
                if (seznamOdmenMode == "hidden") { result = false; visible = false; }
            }

            return result;
        }

        /// <summary>
        /// Writes the selected premie rows into payroll and returns the sum of the per-row results.
        /// With obdobi null, only rows for Globals.AktObdobi are loaded.
        /// </summary>
        public static int ZapisDoMezd(List<int> premie_id, List<int> id_poz)
        {
            int pocet_osob = 0;

            GetPremie(premie_id, null, id_poz, null, null, null, null, null, null, null, null, false).ForEach(delegate (db_premie x)
            {
                pocet_osob += x.ZapisDoMezd();
            });

            return pocet_osob;
        }

        /// <summary>
        /// Removes the selected premie rows from payroll in the same way and sums what SmazatZMezd
        /// returns for each row.
        /// </summary>
        public static int SmazatZMezd(List<int> premie_id, List<int> id_poz)
        {
            int pocet_osob = 0;

            GetPremie(premie_id, null, id_poz, null, null, null, null, null, null, null, null, false).ForEach(delegate (db_premie x)
            {
                pocet_osob += x.SmazatZMezd();
            });

            return pocet_osob;
        }

        /// <summary>
        /// Reopens premie rows by setting uzavreno, schvaleno and schvalil to NULL. Each non-null
        /// list adds an IN filter. With both lists null, every row in premie is updated.
        /// </summary>
        public static int OtevritOdmeny(List<int> premie_id, List<int> id_poz)
        {
            String sqlCommand = @"UPDATE premie SET uzavreno = NULL, schvaleno = NULL, schvalil = NULL WHERE 1=1 " + (premie_id == null ? "" : @"AND id IN (@id) ") + (id_poz == null ? "" : @"AND id_pozadavku IN (@id_poz)");
            ParametryPrikazu parametrySql = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, premie_id),
                new VelmeZo("id_poz", DbType.Int32, id_poz)
            };

            return SqlPrikaz.ExecuteNonQuery(sqlCommand, ref parametrySql, true);
        }

        /// <summary>
        /// Closes premie rows by setting uzavreno to 0 and clearing the approval. With both lists
        /// null, every row in premie is updated.
        /// </summary>
        public static int UzavritOdmeny(List<int> premie_id, List<int> id_poz)
        {
            String sqlCommand = @"UPDATE premie SET uzavreno = 0, schvaleno = NULL, schvalil = NULL WHERE 1=1 " + (premie_id == null ? "" : @"AND id IN (@id) ") + (id_poz == null ? "" : @"AND id_pozadavku IN (@id_poz)");
            ParametryPrikazu parametrySql = new ParametryPrikazu
            {
                new VelmeZo("id", DbType.Int32, premie_id),
                new VelmeZo("id_poz", DbType.Int32, id_poz)
            };

            return SqlPrikaz.ExecuteNonQuery(sqlCommand, ref parametrySql, true);
        }

        /// <summary>
        /// Equality for employment rows, based on the os_cislo and cislo_pom columns. Used by the
        /// Union in GetOdmeny.
        /// </summary>
        class ZamciComparer : IEqualityComparer<DataRow>
        {
            public bool Equals(DataRow x, DataRow y)
            {
                return x["os_cislo"].GetDecimal() == y["os_cislo"].GetDecimal() && x["cislo_pom"].GetInt16() == y["cislo_pom"].GetInt16();
            }

            public int GetHashCode(DataRow obj)
            {
                // The hash is built only from os_cislo, written twice. Rows that Equals treats as
                // equal share os_cislo, so they always get the same hash.
                return (obj["os_cislo"].GetDecimal().ToString() + obj["os_cislo"].GetDecimal().ToString()).GetHashCode();
            }
        }

        /// <summary>
        /// One premie row as selected by GetPremie, with its workflow columns. It can write itself
        /// to payroll or remove itself from it.
        /// </summary>
        public class db_premie
        {
            public int id { get; set; }
            public int? id_zdroj { get; set; }
            public int? id_pozadavku { get; set; }
            public Int16 typ { get; set; }
            public Int16? kod { get; set; }
            public DateTime? obdobi { get; set; }
            public decimal? os_cislo { get; set; }
            public Int16? cislo_pom { get; set; }
            public string prac_str { get; set; }
            public Int16 typ_org_j { get; set; }
            public string org_j { get; set; }
            public Int16? procento { get; set; }
            public Int16? procento2 { get; set; }
            /// <summary>
            /// Stored with the opposite sign to the amount shown by GetOdmeny and written to
            /// payroll.
            /// </summary>
            public decimal? castka { get; set; }
            public string popis { get; set; }
            public DateTime? datum { get; set; }
            public DateTime? schvaleno { get; set; }
            public decimal? schvalil { get; set; }
            /// <summary>
            /// NULL after OtevritOdmeny and 0 after UzavritOdmeny.
            /// </summary>
            public Int16? uzavreno { get; set; }
            public string stav { get; set; }
            public string sys_stav { get; set; }
            public Int16? faze { get; set; }
            public string popis_stavu { get; set; }
            public string popis_faze { get; set; }
            public string adresat { get; set; }
            /// <summary>
            /// Names of the UI settings for the current workflow phase. _editable reads un_adresat
            /// and un_spravce.
            /// </summary>
            public string un_adresat { get; set; }
            public string un_spravce { get; set; }
            public string un_ostatni { get; set; }
            public DateTime? wp_datum { get; set; }
            public string wp_cas { get; set; }
            public decimal? wp_zapsal { get; set; }
            /// <summary>
            /// os_cislo from workfl_hl for the row's request.
            /// </summary>
            public decimal? vydavatel { get; set; }

            /// <summary>
            /// Needs a person, an employment, an amount and a code, either this row's kod or
            /// mzd_kod, which takes precedence. When one is missing, it returns 0 and changes
            /// nothing.
            /// </summary>
            public int ZapisDoMezd(Int16? mzd_kod = null)
            {
                if (os_cislo != null && cislo_pom != null && (kod != null || mzd_kod != null) && castka != null)
                {
                    // obdobi must be set, because .Value throws when it is null. Entries matching
                    // person, employment, code, center and period are deleted first.
                    Premie.DeleteOdmeny(os_cislo.Value, cislo_pom.Value, new List<short> { mzd_kod ?? kod.Value }, new List<string> { prac_str }, obdobi.Value);
                    // The inserted amount is -castka, the request id falls back to 0, and the
                    // entry is recorded under the signed-in user rather than the represented one.
                    return Premie.InsertToOdmeny(os_cislo.Value, cislo_pom.Value, prac_str, mzd_kod ?? kod.Value, -castka.Value, obdobi.Value, id_pozadavku ?? 0, Globals.OsCisloAktUser);
                }

                return 0;
            }

            /// <summary>
            /// Has the same preconditions as ZapisDoMezd and returns 0 when they are not met.
            /// </summary>
            public int SmazatZMezd(Int16? mzd_kod = null)
            {
                if (os_cislo != null && cislo_pom != null && (kod != null || mzd_kod != null) && castka != null)
                {
                    // Uses the same delete as the first step of ZapisDoMezd, so both methods
                    // address the same payroll entries.
                    return Premie.DeleteOdmeny(os_cislo.Value, cislo_pom.Value, new List<short> { mzd_kod ?? kod.Value }, new List<string> { prac_str }, obdobi.Value);
                }

                return 0;
            }
        }
    }
}
