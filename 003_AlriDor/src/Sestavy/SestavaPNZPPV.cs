/*
 * Builds a report table of staff-change workflow requests (header type 'zmppv') whose steps fall
 * in a date range, with one output row per visible step. Retrieve hands off to MakeTable, which
 * first loads step rows from workfl_hl/workfl_proc with the people involved. For each distinct
 * request, GetHodnoty turns its key/value rows from workfl_hodnoty into one wide row of "_h"
 * columns and enriches that row with employee, work-place, cost-centre and tariff lookups. Each
 * step row is then joined to that wide row, filtered by row-level rights, and the old and new
 * values are compared. The finished table is sorted by request and phase.
 */
using AlriDor;
using AlriDor.Data;
using AlriDor.Prava;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;


namespace AlriDor.Sestavy
{
    /// <summary>
    /// Holds no fields, so every Retrieve call runs its own queries and builds fresh tables;
    /// nothing is cached between calls.
    /// </summary>
    public class SestavaPNZPPV
    {
        /// <summary>
        /// Both bounds are inclusive and are bound as DbType.Date against the step date wp.datum,
        /// so only the date part of each bound takes part in the filter.
        /// </summary>
        public DataTable Retrieve(DateTime datumOd, DateTime datumDo)
        {
            return MakeTable(datumOd, datumDo);
        }

        private DataTable MakeTable(DateTime datumOd, DateTime datumDo)
        {

            // Returns one row per workflow step of a 'zmppv' request. Here prac is the person who
            // wrote the step (zapsal) and prac2 is the person on the request header. The subquery
            // duvod_z_min_faze takes the reason from the step with the lowest faze, so every step
            // row of one request carries the same initial reason. Because the WHERE clause tests
            // wp.datum, a request with no step inside the range yields no row at all.
            string commandString = @"
                SELECT
                    wp.poradi, whl.id_poz, whl.os_cislo as os_cislo_zakladatel, whl.cislo_pom as cislo_pom_zakladatel,
                    wp.stav, wp.faze, wp.resitel, wp.duvod, wp.datum, wp.cas as cas_proc, wp.zapsal as os_cislo_zadavatel,
                    prac.jmeno AS jmeno_zadavatel, prac.prijmeni AS prijmeni_zadavatel, prac.kmen_str AS kmen_str_zadavatel,
	                prac2.jmeno AS jmeno_zakladatel, prac2.prijmeni AS prijmeni_zakladatel,
                    st.nazev AS kmen_str_nazev_zadavatel,
                    ( 
            	         SELECT TOP 1 duvod
            	         FROM workfl_proc wp_min
            	         WHERE wp_min.id_poz = whl.id_poz
            	         ORDER BY wp_min.faze ASC
	             ) AS duvod_z_min_faze
                FROM
                    workfl_hl whl
                LEFT JOIN
                    workfl_proc wp ON whl.id_poz = wp.id_poz
                LEFT JOIN
                    pracovnici prac ON wp.zapsal = prac.os_cislo
                LEFT JOIN
	                pracovnici prac2 ON whl.os_cislo = prac2.os_cislo
                LEFT JOIN 
                    stred st ON prac.kmen_str = st.str
                WHERE
                    whl.typ = 'zmppv'
                    AND wp.datum >= @datum_od
                    AND wp.datum <= @datum_do";

            // When Zakaznik.IsCurrent("CALLAREL_SW") is true, only the step with the highest
            // poradi of each request is kept. That step must also pass the date filter, so such a
            // request yields at most one row, or none if its last step lies outside the range.
            if (Zakaznik.IsCurrent("CALLAREL_SW"))
            {
                commandString += @" AND wp.poradi = ( 
                                SELECT MAX(poradi)
                                FROM workfl_proc
                                WHERE id_poz = whl.id_poz
                                )";
            }

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "datum_od", System.Data.DbType.Date, datumOd);
            SqlPrikaz.AddInParametr(parametry, "datum_do", System.Data.DbType.Date, datumDo);

            // One row per step, so a request with three steps in range appears three times here.
            DataTable basicTable = SqlPrikaz.ExecuteCommand(commandString, ref parametry); // Tabulka pro workfl_hl (z první query)
            // The list is made distinct so each request's values are loaded and enriched once,
            // however many steps it has. The (int) cast throws if an id_poz is DBNull.
            List<int> idPozList = basicTable.AsEnumerable().Select(row => (int)row["id_poz"]).Distinct().ToList();

            // Only rows that pass the rights checks below are added to this table.
            DataTable allowedItemsTable = VytvorHlavniTabulku();
            // Read once before the loop, so the same rights object is used for every row of this
            // report.
            RadkovePrava RadkovePrava = Globals.RadkovePrava;

            // Each request costs one pivot query plus up to six lookup queries in GetHodnoty. The
            // query count therefore grows linearly with the number of requests.
            foreach (int idPoz in idPozList)
            {
                // Has at most one row, because PrevedKlicAHodnoty groups rows that were already
                // filtered to this single id_poz.
                DataTable hodnotyTable = GetHodnoty(idPoz); // Vrací tabulku s daty z workfl_hodnoty


                // The whole basicTable is scanned, but only step rows of the current idPoz can
                // match the single pivot row, so each of this request's steps appears exactly
                // once. If workfl_hodnoty has no rows for the request, the join is empty and the
                // request is left out of the report.
                var joinedItems = basicTable.AsEnumerable()
                                       .Join(
                                           hodnotyTable.AsEnumerable(),
                                           basicRow => basicRow.Field<int>("id_poz"),
                                           hodnotyRow => hodnotyRow.Field<int>("id_poz"),
                                           (basicRow, hodnotyRow) => new
                                           {
                                               BasicRow = basicRow,
                                               HodnotyRow = hodnotyRow
                                           }
                                       );

                foreach (var item in joinedItems)
                {
                    DataRow newRow = allowedItemsTable.NewRow();
                    // Both values come from the pivot as text. If a key is absent, the column
                    // lookup throws ArgumentException. If a value is not numeric, Parse throws
                    // FormatException.
                    decimal osCislo = decimal.Parse(item.HodnotyRow["os_cislo_h"].ToString());
                    short cisloPom = short.Parse(item.HodnotyRow["cislo_pom_h"].ToString());

                    var radPravaTyp = RadkovePrava.TypPrav;

                    // A row is kept only when RadkovePrava.OsCislo returns true for the employee
                    // and relationship number taken from the request values.
                    if (RadkovePrava.OsCislo(osCislo, cisloPom))
                    {
                        // The expression reduces to this: with TypPrav equal to VSICHNI every
                        // permitted row is shown. With any other rights type, rows whose employee
                        // is the current user (Globals.OsCisloAktUser) are skipped.
                        if (radPravaTyp == RadpravaTyp.VSICHNI
                            || (radPravaTyp != RadpravaTyp.VSICHNI && osCislo != Globals.OsCisloAktUser))
                        {
                            newRow["idPoz"] = item.BasicRow["id_poz"];

                            newRow["zadavatelOsCislo"] = item.BasicRow["os_cislo_zadavatel"];
                            newRow["zadavatelJmeno"] = item.BasicRow["jmeno_zadavatel"];
                            newRow["zadavatelPrijmeni"] = item.BasicRow["prijmeni_zadavatel"];

                            string zadKmenStr = item.BasicRow["kmen_str_zadavatel"].ToString().Trim();
                            string zadNazevKmenStr = item.BasicRow["kmen_str_nazev_zadavatel"].ToString().Trim();
                            // Produces "code - name" when at least one part is non-empty. For
                            // example, code "120" with an empty name gives "120 - ". When both
                            // parts are empty, the cell is empty.
                            newRow["zadavatelTeam"] = !string.IsNullOrEmpty(zadKmenStr) || !string.IsNullOrEmpty(zadNazevKmenStr) ? zadKmenStr + " - " + zadNazevKmenStr : string.Empty;

                            newRow["stav"] = item.BasicRow["stav"];
                            newRow["platnostZmenyOd"] = item.HodnotyRow["plati_od_h"];
                            newRow["faze"] = item.BasicRow["faze"];

                            // z workfl_hodnoty
                            newRow["zamestnanecOsCislo"] = item.HodnotyRow["os_cislo_h"];

                            newRow["zamestnanecJmeno"] = item.HodnotyRow["jmeno_zam_h"];
                            newRow["zamestnanecPrijmeni"] = item.HodnotyRow["prijmeni_zam_h"];

                            newRow["zamestnanecTeam"] = item.HodnotyRow["kmen_str_zam_h"];
                            newRow["zamestnanecStrediskoOdmeny"] = item.HodnotyRow["vykaz_zam_h"];

                            // The Contains guards are needed because "_h" columns exist only for
                            // keys stored on this request or added by the lookups. Reading an
                            // absent column would throw. PridejDataPracovniMisto adds both old
                            // position columns whenever it runs.
                            string puvCisPracMist = (hodnotyTable.Columns.Contains("old_cis_pracmist_h")) ? item.HodnotyRow["old_cis_pracmist_h"]?.ToString().Trim() : string.Empty;
                            string puvNazPracMist = (hodnotyTable.Columns.Contains("old_naz_pracmist_h")) ? item.HodnotyRow["old_naz_pracmist_h"]?.ToString().Trim() : string.Empty;
                            // The old position text is set only when both number and name are
                            // present. Otherwise it stays empty, and that empty value is what the
                            // new position falls back to below.
                            string puvTypPoz = (!string.IsNullOrEmpty(puvCisPracMist) && !string.IsNullOrEmpty(puvNazPracMist)) ? puvCisPracMist + " - " + puvNazPracMist : string.Empty;
                            newRow["puvTypovaPracovniPozice"] = puvTypPoz;

                            string puvKPracStr = (hodnotyTable.Columns.Contains("old_k_prac_str_h")) ?  item.HodnotyRow["old_k_prac_str_h"]?.ToString().Trim() : string.Empty;
                            string puvPracStrNazev = (hodnotyTable.Columns.Contains("old_prac_str_nazev_h")) ? item.HodnotyRow["old_prac_str_nazev_h"]?.ToString().Trim() : string.Empty;
                            string puvPracStr = (!string.IsNullOrEmpty(puvKPracStr) && !string.IsNullOrEmpty(puvPracStrNazev)) ? puvKPracStr + " - " + puvPracStrNazev : string.Empty;
                            newRow["puvPracovniStredisko"] = puvPracStr;

                            // Kept as raw text. It is compared as a string with the new class
                            // further down.
                            string puvMzdTrida = (hodnotyTable.Columns.Contains("old_k_trida_h") && item.HodnotyRow["old_k_trida_h"] != DBNull.Value) ? item.HodnotyRow["old_k_trida_h"].ToString() : string.Empty;
                            newRow["puvMzdovaTrida"] = puvMzdTrida;

                            // prac_postup_od is filled only when PridejDataZamestnance ran its
                            // old-tariff query and found a row. Otherwise the column is missing or
                            // DBNull and the cell is empty.
                            string puvPlatnostMzdyOd = (hodnotyTable.Columns.Contains("prac_postup_od") && item.HodnotyRow["prac_postup_od"] != DBNull.Value) ? ((DateTime)item.HodnotyRow["prac_postup_od"]).Date.ToString("dd.MM.yyyy") : string.Empty;
                            newRow["puvMzdaPlatnaOd"] = puvPlatnostMzdyOd;

                            // A missing old tariff becomes 0 and is then shown as an empty cell.
                            // The 0 still takes part in the wage difference below.
                            decimal puvMzda = (hodnotyTable.Columns.Contains("old_tarif_h") && item.HodnotyRow["old_tarif_h"] != DBNull.Value) ? decimal.Parse(item.HodnotyRow["old_tarif_h"].ToString()) : 0;
                            newRow["puvMzda"] = puvMzda != 0 ? puvMzda.ToString("F2").Trim() : string.Empty;

                            // Copied unchanged, DBNull included, so the new end date below can
                            // fall back to it.
                            object puvUkonceniPP = (hodnotyTable.Columns.Contains("old_doba_uvazku_h")) ? item.HodnotyRow["old_doba_uvazku_h"] : DBNull.Value;
                            newRow["puvUkonceniPP"] = puvUkonceniPP;

                            object puvHodUvazek = (hodnotyTable.Columns.Contains("old_hod_uvazek_h")) ? item.HodnotyRow["old_hod_uvazek_h"] : DBNull.Value;
                            // Stays DBNull when absent. The new daily hours below reuse this value
                            // as their fallback.
                            newRow["puvSkutDenUvazek"] = puvHodUvazek != DBNull.Value ? Convert.ToDecimal(puvHodUvazek).ToString("F2") : puvHodUvazek;

                            // Nova hodnota Typova pracovni pozice - je zadana v tabulce workfl_hodnoty
                            string cisPracMist = (item.HodnotyRow["cis_pracmist_h"])?.ToString().Trim() ?? string.Empty;
                            string nazPracMist = (item.HodnotyRow["naz_pracmist_h"])?.ToString().Trim() ?? string.Empty;
                            // If either the new position number or its name is empty, the old
                            // position is used instead. Then zmenaPracovnihoMista is "NE" even
                            // though no new position was entered.
                            string novTypovaPozice = (!string.IsNullOrEmpty(cisPracMist) && !string.IsNullOrEmpty(nazPracMist)) ? (cisPracMist + " - " + nazPracMist) : puvTypPoz;
                            newRow["novTypovaPracovniPozice"] = novTypovaPozice;


                            // Nove pracovni stredisko - je zadane v tabulce workfl_hodnoty
                            string kPracStr = (hodnotyTable.Columns.Contains("prac_str_h") && item.HodnotyRow["prac_str_h"] != DBNull.Value) ? (item.HodnotyRow["prac_str_h"])?.ToString().Trim() : string.Empty;
                            string pracStrNazev = (hodnotyTable.Columns.Contains("prac_str_nazev_h") && item.HodnotyRow["prac_str_nazev_h"] != DBNull.Value) ? (item.HodnotyRow["prac_str_nazev_h"])?.ToString().Trim() : string.Empty;
                            // Same fallback rule as for the position: without both a new centre
                            // code and a centre name, the old centre text is shown as the new one.
                            string pracStr = (!string.IsNullOrEmpty(kPracStr) && !string.IsNullOrEmpty(pracStrNazev)) ? kPracStr + " - " + pracStrNazev : puvPracStr;
                            newRow["novPracovniStredisko"] = pracStr;

                            // Nova mzdova trida
                            string trida = (hodnotyTable.Columns.Contains("trida_h") && item.HodnotyRow["trida_h"] != DBNull.Value) ? (item.HodnotyRow["trida_h"])?.ToString().Trim() : puvMzdTrida;
                            // Without a new trida_h the old class is reused. Because both are
                            // compared as strings, "05" against "5" would count as a change of
                            // class.
                            newRow["novMzdovaTrida"] = trida;

                            // Nova mzda
                            decimal novaMzda = (hodnotyTable.Columns.Contains("tarif_h") && item.HodnotyRow["tarif_h"] != DBNull.Value) ? decimal.Parse(item.HodnotyRow["tarif_h"].ToString()) : puvMzda;
                            // Without a new tarif_h the old wage is reused, so the difference
                            // becomes 0.00. For example, old "25000" and new "27500" give novMzda
                            // "27500.00" and rozdilMzda "2500.00".
                            newRow["novMzda"] = novaMzda.ToString("F2").Trim();

                            // Nove ukonceni
                            newRow["novUkonceniPP"] = (hodnotyTable.Columns.Contains("datum_ukonc_h")) ? item.HodnotyRow["datum_ukonc_h"] : (puvUkonceniPP != DBNull.Value ? puvUkonceniPP : "Úvazek na dobu neurč.");
                            // Novy skutecny denni uvazek
                            newRow["novSkutDenUvazek"] = (hodnotyTable.Columns.Contains("hod_uvazek_h") && item.HodnotyRow["hod_uvazek_h"] != DBNull.Value) ? Convert.ToDecimal(item.HodnotyRow["hod_uvazek_h"]).ToString("F2") : puvHodUvazek;

                            // Both limits come from PridejDataTarifu. A missing or empty limit
                            // becomes 0, and in that case mtMin or mtMax stays DBNull.
                            decimal minTarif = (hodnotyTable.Columns.Contains("min_tarif_h") && item.HodnotyRow["min_tarif_h"] != DBNull.Value)
                                ? decimal.Parse(item.HodnotyRow["min_tarif_h"].ToString())
                                : 0;
                            if (minTarif != 0)
                            {
                                newRow["mtMin"] = minTarif;
                            }
                            decimal maxTarif = (hodnotyTable.Columns.Contains("max_tarif_h") && item.HodnotyRow["max_tarif_h"] != DBNull.Value)
                                ? decimal.Parse(item.HodnotyRow["max_tarif_h"].ToString())
                                : 0;
                            if (maxTarif != 0)
                            {
                                newRow["mtMax"] = maxTarif;
                            }
                            // Computed from the parsed decimals, not from the formatted cells. A
                            // missing old wage (0) therefore makes the difference equal to the
                            // whole new wage.
                            newRow["rozdilMzda"] = (novaMzda - puvMzda).ToString("F2");

                            // Missing limits take part as 0. For example, with min 20000, max
                            // 30000 and new wage 27500 the result is "ANO". If the maximum is
                            // missing, 27500 <= 0 fails and the result is "NE".
                            newRow["vRozmeziMT"] = (novaMzda <= maxTarif && novaMzda >= minTarif) ? "ANO" : "NE";
                            newRow["zmenaPracovnihoMista"] = (puvTypPoz != novTypovaPozice) ? "ANO" : "NE"; // zmenaPP
                            newRow["zmenaTridy"] = (puvMzdTrida != trida) ? "ANO" : "NE";

                            // Comes from the lowest-phase step of the request, not from this row's
                            // own step reason (wp.duvod).
                            newRow["duvodPozadavku"] = item.BasicRow["duvod_z_min_faze"]; // duvod

                            // Cas a datum
                            DateTime datum = AlriDor.Data.GetNullOrData.GetDateTime(item.BasicRow["datum"]) ?? DateTime.MinValue; 
                            // A missing date becomes DateTime.MinValue and prints as "01.01.0001".
                            // A missing time leaves only the date.
                            string cas = AlriDor.Data.GetNullOrData.GetString(item.BasicRow["cas_proc"]) ?? string.Empty;

                            string formatovanyCas = null;
                            if (!string.IsNullOrEmpty(cas))
                            {
                                // The time is treated as HHmmss digits. For example, "93005" is
                                // padded to "093005" and formatted as "09:30:05". Only the first
                                // six characters are used.
                                cas = cas.PadLeft(6, '0'); // Doplni vodici nuly -> 0 na 000000
                                formatovanyCas = cas.Substring(0, 2) + ":" + cas.Substring(2, 2) + ":" + cas.Substring(4, 2);
                            }
                            string datumCas = !string.IsNullOrEmpty(formatovanyCas) ? $"{datum:dd.MM.yyyy} {formatovanyCas}" : $"{datum:dd.MM.yyyy}";

                            newRow["casZmeny"] = datumCas;

                            // Pokud existuje davat do hodnot puvodní i nové hodnoty
                            newRow["old_trida_h"] = (hodnotyTable.Columns.Contains("old_trida_h")) ? item.HodnotyRow["old_trida_h"] : DBNull.Value;
                            // These raw tariff keys are copied next to the readable columns. Keys
                            // that were not stored stay DBNull.
                            newRow["old_mzd_stup_h"] = (hodnotyTable.Columns.Contains("old_mzd_stup_h")) ? item.HodnotyRow["old_mzd_stup_h"] : DBNull.Value;
                            newRow["old_k_typ_mzdy_h"] = (hodnotyTable.Columns.Contains("old_k_typ_mzdy_h")) ? item.HodnotyRow["old_k_typ_mzdy_h"] : DBNull.Value;
                            newRow["old_typ_tt_h"] = (hodnotyTable.Columns.Contains("old_typ_tt_h")) ? item.HodnotyRow["old_typ_tt_h"] : DBNull.Value;

                            newRow["trida_h"] = (hodnotyTable.Columns.Contains("trida_h")) ? item.HodnotyRow["trida_h"] : DBNull.Value;
                            newRow["mzd_stup_h"] = (hodnotyTable.Columns.Contains("mzd_stup_h")) ? item.HodnotyRow["mzd_stup_h"] : DBNull.Value;
                            newRow["typ_mzdy_h"] = (hodnotyTable.Columns.Contains("typ_mzdy_h")) ? item.HodnotyRow["typ_mzdy_h"] : DBNull.Value;
                            newRow["typ_tt_h"] = (hodnotyTable.Columns.Contains("typ_tt_h")) ? item.HodnotyRow["typ_tt_h"] : DBNull.Value;

                            allowedItemsTable.Rows.Add(newRow);
                        }
                    }
                }
            }
            // ToTable copies the rows in view order into a new table, so the caller gets rows
            // sorted by request and then phase. That order does not depend on the order of the
            // query or the loop.
            DataView dv = allowedItemsTable.DefaultView;
            dv.Sort = "idPoz ASC, faze ASC";
            allowedItemsTable = dv.ToTable();
            return allowedItemsTable;
        }

        /// <summary>
        /// Pivots the request's values and then enriches its single row. Every helper writes into
        /// Rows[0], and each is reached only after a non-zero employee number was read, which
        /// requires that row to exist.
        /// </summary>
        private DataTable GetHodnoty(int idPoz)
        {
            DataTable transformedTable = PrevedKlicAHodnoty(idPoz); // Přeměna klíč-hodnota na sloupcovou strukturu


            // Takes os_cislo_h from the first pivot row. With no rows, or with text that does not
            // parse, the result is 0 and all enrichment is skipped. If rows exist but the key was
            // never stored, the column lookup throws.
            decimal osCislo = transformedTable.AsEnumerable().Select(row =>
            { 
                decimal? result = null;
                if (decimal.TryParse(row["os_cislo_h"]?.ToString(), out decimal dec))
                {
                    result = dec;
                }
                return result;
            }).FirstOrDefault() ?? default;

            if (osCislo != 0)
            {
                // Runs first and adds prac_postup_od, which MakeTable later reads as the date the
                // old wage started.
                PridejDataZamestnance(transformedTable, osCislo); // Metoda pro přidání zaměstnance do tabulky

                // The new work place is looked up by id_pracmist_h. A missing, empty or
                // non-numeric id gives 0 and the lookup is skipped.
                if (transformedTable.Columns.Contains("id_pracmist_h"))
                {
                    int idPracMist = transformedTable.AsEnumerable().Select(row =>
                    {
                        int? result = null;

                        if (int.TryParse(row["id_pracmist_h"]?.ToString(), out int number))
                        {
                            result = number;
                        }
                        return result;
                    }).FirstOrDefault() ?? default;

                    if (idPracMist != 0)
                    {
                        PridejDataPracovniMisto(transformedTable, idPracMist, true);
                    }
                }


                // The old work place uses the key old_k_id_pracmist_h. Its result goes into the
                // old_* position columns.
                if (transformedTable.Columns.Contains("old_k_id_pracmist_h"))
                {
                    int oldIdPracMist = transformedTable.AsEnumerable().Select(row =>
                    {
                        int? result = null;

                        if (int.TryParse(row["old_k_id_pracmist_h"]?.ToString(), out int number))
                        {
                            result = number;
                        }
                        return result;
                    }).FirstOrDefault() ?? default;

                    if (oldIdPracMist != 0)
                    {
                        PridejDataPracovniMisto(transformedTable, oldIdPracMist, false);
                    }
                }


                // The centre code is passed untrimmed. An empty or absent code skips the lookup,
                // so the name column may never be added.
                string pracStr = transformedTable.Columns.Contains("prac_str_h") ? transformedTable.AsEnumerable().Select(row => row["prac_str_h"]?.ToString()).FirstOrDefault() ?? string.Empty : string.Empty;
                if (!string.IsNullOrEmpty(pracStr))
                {
                    PridejDataStrediska(transformedTable, pracStr, true);
                }

                string oldPracStr = transformedTable.Columns.Contains("old_k_prac_str_h") ? transformedTable.AsEnumerable().Select(row => row["old_k_prac_str_h"]?.ToString()).FirstOrDefault() ?? string.Empty : string.Empty;
                if (!string.IsNullOrEmpty(oldPracStr))
                {
                    PridejDataStrediska(transformedTable, oldPracStr, false);
                }

                // Runs last and reads the class, step, wage type and working-time type keys from
                // the same row to find tariff limits.
                PridejDataTarifu(transformedTable); // Metoda pro pridani tarifu z tabulky
            }
            return transformedTable;
        }


        /// <summary>
        /// Turns key/value rows into columns. For example, rows (klic "trida", hodnota "5") and
        /// (klic "tarif", hodnota "25000") become one row with trida_h = "5" and tarif_h = "25000".
        /// Every pivot column except id_poz is typed string. Since the query is filtered by a
        /// single id_poz, at most one row results.
        /// </summary>
        private DataTable PrevedKlicAHodnoty(int idPoz)
        {
            string query = @"
                SELECT *
                FROM workfl_hodnoty
                WHERE id_poz = @idPoz";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "idPoz", System.Data.DbType.Int32, idPoz);

            DataTable inputTable = SqlPrikaz.ExecuteCommand(query, ref parametry);


            DataTable transformedTable = new DataTable();
            PridejSloupce(transformedTable, "id_poz", typeof(int));

            // Dynamicky vytvoření sloupců podle unikátních klíčů 
            foreach (string klic in inputTable.AsEnumerable().Select(row => row["klic"].ToString().Trim()).Distinct())
            {
                string sloupec = $"{klic.Trim()}_h";
                PridejSloupce(transformedTable, sloupec, typeof(string));
            }


            // When one key occurs twice, the value met later overwrites the earlier one. The query
            // has no ORDER BY, so which value wins follows the database's row order.
            foreach (var group in inputTable.AsEnumerable().GroupBy(row => row["id_poz"]))
            {
                DataRow newRow = transformedTable.NewRow();
                newRow["id_poz"] = group.Key;


                foreach (var row in group)
                {
                    string klic = $"{row["klic"].ToString().Trim()}_h";
                    string hodnota = $"{row["hodnota"].ToString().Trim()}";

                    newRow[klic] = hodnota;
                }

                transformedTable.Rows.Add(newRow);
            }

            return transformedTable;
        }

        /// <summary>
        /// Adds employee columns and fills them from the first row the query returns. Which query
        /// runs depends on whether the request stored an old tariff.
        /// </summary>
        private void PridejDataZamestnance(DataTable transformedTable, decimal osCislo)
        {
            // Pridani sloupcu, pokud se v predchozi tabulce nenachazi
            List<(string, Type)> columns = new List<(string, Type)>
            {
            ("jmeno_zam_h", typeof(string)),
            ("prijmeni_zam_h", typeof(string)),
            ("kmen_str_zam_h", typeof(string)),
            ("vykaz_zam_h", typeof(string)),
            ("prac_postup_od", typeof(DateTime))
            };

            PridejSloupce(transformedTable, columns);

            
            decimal? puvMzda = null;
            if (transformedTable.Columns.Contains("old_tarif_h"))
            {
                // If old_tarif_h exists, it must parse as a decimal. An empty value throws
                // FormatException here.
                puvMzda = decimal.Parse(transformedTable.Rows[0]["old_tarif_h"].ToString());
            }

            short cisloPom = 0;
            if (transformedTable.Columns.Contains("cislo_pom_h"))
            {
                // Defaults to 0 when the request has no cislo_pom_h. The query then looks for
                // relationship number 0.
                cisloPom = short.Parse(transformedTable.Rows[0]["cislo_pom_h"].ToString().Trim());
            }
            
            // Podle toho jestli existuje puvMzda udelam dve rozlisne query
            string commandString;
            // Without an old tariff, name, home centre and vykaz come from the employment
            // relationship. With an old tariff, prac_postup is also searched for a row with that
            // exact tariff whose platnost_od is the earliest one for this employee and tariff.
            // That date is returned as prac_postup_od, the start of the old wage.
            if (puvMzda == null)
            {
                commandString = @"
                SELECT
                    z.os_cislo, z.jmeno, z.prijmeni, z.kmen_str,
                    stre.nazev AS nazev_kmen_str,
                    pom.vykaz
                FROM
                    pracovnici z
                LEFT JOIN 
                    prac_pom pom ON z.os_cislo = pom.os_cislo
                LEFT JOIN
                    stred stre ON z.kmen_str = stre.str
                WHERE
                    z.os_cislo = @osCislo
                    AND pom.cislo_pom = @cisloPom";
            }
            else
            {
                commandString = @"
                SELECT
                    z.os_cislo, z.jmeno, z.prijmeni, z.kmen_str, stre.nazev AS nazev_kmen_str,
                    pom.vykaz,
                    pp.platnost_od AS prac_postup_od
                FROM
                    pracovnici z
                LEFT JOIN 
                    prac_pom pom ON z.os_cislo = pom.os_cislo
                LEFT JOIN
                    stred stre ON z.kmen_str = stre.str
                LEFT JOIN
                    prac_postup pp ON z.os_cislo = pp.os_cislo  
                WHERE
                    z.os_cislo = @osCislo
                    AND pp.cislo_pom = @cisloPom
                    AND pp.tarif = @puvMzda
                    AND pp.platnost_od = (
                        SELECT MIN(pp2.platnost_od)
                        FROM prac_postup pp2
                        WHERE pp2.os_cislo = pp.os_cislo
                        AND pp2.tarif = pp.tarif)";
            }
            

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "osCislo", System.Data.DbType.Decimal, osCislo);
            // All three parameters are added for both query variants. The variant without an old
            // tariff simply does not reference puvMzda.
            SqlPrikaz.AddInParametr(parametry, "puvMzda", System.Data.DbType.Decimal, puvMzda);
            SqlPrikaz.AddInParametr(parametry, "cisloPom", System.Data.DbType.Int16, cisloPom);
            DataTable zamData = SqlPrikaz.ExecuteCommand(commandString, ref parametry);


            // Only the first matching row is used. When nothing matches, the employee columns stay
            // DBNull.
            if (zamData != null && zamData.Rows.Count > 0)
            {
                DataRow zamRow = zamData.Rows[0];

                // Zajisti prideleni jmena a prijmeni i v pripade, kdy jsou prazdne
                var editRow = transformedTable.Rows[0];
                editRow["jmeno_zam_h"] = zamRow["jmeno"];
                editRow["prijmeni_zam_h"] = zamRow["prijmeni"];


                string kmenStr = zamRow["kmen_str"].ToString().Trim();
                string nazevKmenStr = zamRow["nazev_kmen_str"].ToString().Trim();
                // Always written as "code - name", so an employee with neither value gets " - ".
                editRow["kmen_str_zam_h"] = kmenStr + " - " + nazevKmenStr;

                editRow["vykaz_zam_h"] = zamRow["vykaz"];
            
                if (puvMzda != null)
                {
                    editRow["prac_postup_od"] = zamRow["prac_postup_od"];
                }
            }
        }

        /// <summary>
        /// Adds all four position columns on every call, so the Contains checks in MakeTable
        /// succeed after either the new or the old lookup. isNew chooses which pair is filled.
        /// </summary>
        private void PridejDataPracovniMisto(DataTable transformedTable, int idPracMist, bool isNew)
        {
            List<(string, Type)> columns = new List<(string, Type)>
            {
                ("cis_pracmist_h", typeof(string)),
                ("naz_pracmist_h", typeof(string)),
                ("old_cis_pracmist_h", typeof(string)),
                ("old_naz_pracmist_h", typeof(string))
            };

            PridejSloupce(transformedTable, columns);

            string queryNazev = @"
                    SELECT id_pracmist, cis_pracmist, naz_pracmist
                    FROM prac_mist
                    WHERE id_pracmist = @idPracMist";


            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "idPracMist", System.Data.DbType.Int32, idPracMist);

            DataTable nazevData = SqlPrikaz.ExecuteCommand(queryNazev, ref parametry);
            // If no work place has this id, the columns stay DBNull. The position text in
            // MakeTable then becomes empty or falls back.
            if (nazevData != null && nazevData.Rows.Count > 0)
            {
                DataRow nazevRow = nazevData.Rows[0];
                var editRow = transformedTable.Rows[0];
                if (isNew)
                {
                    editRow["cis_pracmist_h"] = nazevRow["cis_pracmist"];
                    editRow["naz_pracmist_h"] = nazevRow["naz_pracmist"];
                }
                else
                {
                    editRow["old_cis_pracmist_h"] = nazevRow["cis_pracmist"];
                    editRow["old_naz_pracmist_h"] = nazevRow["naz_pracmist"];
                }
            }
        }

        /// <summary>
        /// Looks up a cost-centre name by its code. isNew chooses whether the name goes into
        /// prac_str_nazev_h or old_prac_str_nazev_h.
        /// </summary>
        private void PridejDataStrediska(DataTable transformedTable, string pracStr, bool isNew)
        {
            List<(string, Type)> columns = new List<(string, Type)>
            {
                ("prac_str_nazev_h", typeof(string)),
                ("old_prac_str_nazev_h", typeof(string))
            };

            PridejSloupce(transformedTable, columns);

            string queryPracStrNazev = @"
                    SELECT nazev
                    FROM stred
                    WHERE str = @pracStr";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "pracStr", System.Data.DbType.String, pracStr);

            string queryPracStrNazevResult = SqlPrikaz.ExecuteScalar(queryPracStrNazev, ref parametry)?.ToString().Trim();



            // A null result means no matching centre, and then the cell is left untouched. A
            // DBNull name turns into an empty string through ToString and is written as empty.
            if (queryPracStrNazevResult != null)
            {
                var editRow = transformedTable.Rows[0];
                if (isNew)
                {
                    editRow["prac_str_nazev_h"] = queryPracStrNazevResult;
                }
                else
                {
                    editRow["old_prac_str_nazev_h"] = queryPracStrNazevResult;
                }
            }
        }

        /// <summary>
        /// Reads one column from prac_postup for the row with the latest platnost_do that is
        /// earlier than platnostOd and has the given tariff. The column name is placed into the
        /// query text, so only identifier-shaped names are accepted. Anything else returns an empty
        /// string without running a query.
        /// </summary>
        private string GetSloupecZPracPom(string sloupec, decimal osCislo, short cisloPom, DateTime platnostOd, decimal tarif)
        {
            if (string.IsNullOrEmpty(sloupec) || !Regex.IsMatch(sloupec, @"^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                return string.Empty;
            }

            string query = @"
                SELECT " + sloupec + @" 
                FROM prac_postup
                WHERE os_cislo = @osCislo
                AND cislo_pom = @cisloPom
                AND platnost_do < @platnostDo
                AND platnost_do = (
                    SELECT MAX(platnost_do)
                    FROM prac_postup
                    WHERE os_cislo = @osCislo
                      AND cislo_pom = @cisloPom
                      AND tarif = @tarif
                      AND platnost_do < @platnostDo)";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "osCislo", System.Data.DbType.Decimal, osCislo);
            SqlPrikaz.AddInParametr(parametry, "cisloPom", System.Data.DbType.Int16, cisloPom);
            // The parameter named platnostDo is bound to the platnostOd argument, and both
            // comparisons in the query use it.
            SqlPrikaz.AddInParametr(parametry, "platnostDo", System.Data.DbType.DateTime, platnostOd);
            SqlPrikaz.AddInParametr(parametry, "tarif", System.Data.DbType.Decimal, tarif);

            return SqlPrikaz.ExecuteScalar(query, ref parametry).ToString().Trim();
        }

        private void PridejDataTarifu(DataTable transformedTable)
        {
            List<(string, Type)> columns = new List<(string, Type)>
            {
                ("min_tarif_h", typeof(decimal)),
                ("max_tarif_h", typeof(decimal))
            };

            PridejSloupce(transformedTable, columns);

            short? trida = GetNullableShortValue(transformedTable, "trida_h", "old_trida_h");
            short? mzdStupen = GetNullableShortValue(transformedTable, "mzd_stup_h", "old_mzd_stup_h");
            short? typMzdy = GetNullableShortValue(transformedTable, "typ_mzdy_h", "old_k_typ_mzdy_h");
            // Unlike the other keys, a missing working-time type does not disable the filter: it
            // becomes 0, and only typ_tt = 0 rows match.
            short? typTT = GetNullableShortValue(transformedTable, "typ_tt_h", "old_typ_tt_h") ?? 0;

            string query = @"
                SELECT zakl_tarif, max_tarif
                FROM tarify
                WHERE (trida = @trida OR @trida IS NULL)
                    AND (mzd_stup = @mzdStupen OR @mzdStupen IS NULL)
                    AND typ_tt = @typTT
                    AND (typ_mzdy = @typMzdy OR @typMzdy IS NULL)";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "trida", System.Data.DbType.Int16, trida);
            SqlPrikaz.AddInParametr(parametry, "mzdStupen", System.Data.DbType.Int16, mzdStupen);
            SqlPrikaz.AddInParametr(parametry, "typTT", System.Data.DbType.Int16, typTT);
            SqlPrikaz.AddInParametr(parametry, "typMzdy", System.Data.DbType.Int16, typMzdy);

            // The using block disposes the reader even when reading fails. A null reader or an
            // empty result leaves both limits DBNull.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(query, ref parametry))
            {
                if (reader != null && reader.Read())
                {
                    decimal? minTarif = GetNullOrData.GetDecimal(reader, "zakl_tarif");
                    decimal? maxTarif = GetNullOrData.GetDecimal(reader, "max_tarif");

                    if (minTarif != null)
                    {
                        transformedTable.Rows[0]["min_tarif_h"] = minTarif.Value;
                    }
                    if (maxTarif != null)
                    {
                        transformedTable.Rows[0]["max_tarif_h"] = maxTarif.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the new column first and falls back to the old one when the new column is
        /// missing, empty or non-numeric. For example, trida_h "" with old_trida_h "4" returns 4,
        /// and when both are unusable it returns null.
        /// </summary>
        private short? GetNullableShortValue(DataTable transformedTable, string novySLoupec, string starySloupec)
        {
            if (transformedTable.Columns.Contains(novySLoupec))
            {
                if (short.TryParse(transformedTable.Rows[0][novySLoupec]?.ToString(), out short result))
                {
                    return result;
                }
            }

            if (transformedTable.Columns.Contains(starySloupec))
            {
                if (short.TryParse(transformedTable.Rows[0][starySloupec]?.ToString(), out short result))
                {
                    return result;
                }
            }

            return null;
        }

        /// <summary>
        /// A column is added only when it is missing, so the helpers can be called repeatedly
        /// without a duplicate-name error. A column already created by the pivot keeps its string
        /// type, even where this list names decimal or DateTime.
        /// </summary>
        private void PridejSloupce(DataTable transformedTable, List<(string columnName, Type type)> columns)
        {
            foreach (var (columnName, type) in columns)
            {
                if (!transformedTable.Columns.Contains(columnName))
                {
                    transformedTable.Columns.Add(columnName, type);
                }
            }
        }

        /// <summary>
        /// Single-column form used while building the pivot. It skips names that already exist,
        /// such as a stored key that would produce a second id_poz-like column.
        /// </summary>
        private void PridejSloupce(DataTable transformedTable, string columnName, Type type)
        {
            if (!transformedTable.Columns.Contains(columnName))
            {
                transformedTable.Columns.Add(columnName, type);
            }
        }

        /// <summary>
        /// Defines the output schema that MakeTable fills and later sorts by idPoz and faze.
        /// Columns a row does not set stay DBNull.
        /// </summary>
        private DataTable VytvorHlavniTabulku()
        {
            var dt = new DataTable
            {
                Columns =
                {
                // Basic info
                { "idPoz", typeof(int) },

                { "zadavatelOsCislo", typeof(decimal) },
                { "zadavatelJmeno", typeof(string) },
                { "zadavatelPrijmeni", typeof(string) },
                { "zadavatelTeam", typeof(string) },

                { "stav", typeof(string) },
                { "platnostZmenyOd", typeof(DateTime) },
                { "faze", typeof(int) },


                // Info from workfl_hodnoty
                { "zamestnanecOsCislo", typeof(decimal) },

                { "zamestnanecJmeno", typeof(string) },
                { "zamestnanecPrijmeni", typeof(string) },

                { "zamestnanecTeam", typeof(string) },
                { "zamestnanecStrediskoOdmeny", typeof(string) },

                { "puvTypovaPracovniPozice", typeof(string) },
                { "puvPracovniStredisko", typeof(string) },
                { "puvMzdovaTrida", typeof(string) },
                { "puvMzdaPlatnaOd", typeof(string) },
                { "puvMzda", typeof(string) },
                { "puvUkonceniPP", typeof(string) },
                { "puvSkutDenUvazek", typeof(decimal) },

                { "novTypovaPracovniPozice", typeof(string) },
                { "novPracovniStredisko", typeof(string) },
                { "novMzdovaTrida", typeof(string) },
                { "novMzda", typeof(decimal) },
                { "novUkonceniPP", typeof(string) },
                { "novSkutDenUvazek", typeof(decimal) },

                { "mtMin", typeof(decimal) },
                { "mtMax", typeof(decimal) },

                { "rozdilMzda", typeof(decimal) },
                { "vRozmeziMT", typeof(string) },
                { "zmenaPracovnihoMista", typeof(string) },
                { "zmenaTridy", typeof(string) },
                { "duvodPozadavku", typeof(string) },
                { "casZmeny", typeof(string) },

                { "old_trida_h", typeof(int) },
                { "old_mzd_stup_h", typeof(int) },
                { "old_k_typ_mzdy_h", typeof(int) },
                { "old_typ_tt_h", typeof(int) },

                { "trida_h", typeof(int) },
                { "mzd_stup_h", typeof(int) },
                { "typ_mzdy_h", typeof(int) },
                { "typ_tt_h", typeof(int) }
            }
            };

            return dt;
        }


    }
}
