/*
 * Lists requests for grids and automatic processing. Retrieve builds one SQL query over the
 * request header, its current body and its current process step, and narrows it in SQL by date
 * overlap, period, id, types, states and issuers. It then filters rows in memory by the zadatel
 * mode and adds display columns: type text, state text, whether the current user is an addressee,
 * and the issuer's name. RetrieveResult sorts, filters and pages that table into Pozad objects.
 * Delete removes a request through its type-specific class. Delete also clears every cached
 * dashboard entry whose key starts with the shared prefix.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Pozadavky
{
    /// <summary>
    /// Seznam požadavků: hlavička (workfl_hl) s platnou verzí těla (workfl_body) a aktuálním krokem
    /// procesu (workfl_proc), filtrovaný podle typu, stavu, žadatele, dat a období.
    /// Filtry "vse", "vše" a prázdný text znamenají bez omezení; seznamy jsou oddělené čárkou.
    /// Žadatel "vse" dá ve webové aplikaci vlastní požadavky, požadavky k vyřízení a zaměstnance
    /// v řádkových právech; mimo web (automatické zpracování) všechny.
    /// </summary>
    [DataObject]
    public class PozadavekSeznam
    {
        /// <summary>
        /// Prefix shared by all dashboard cache keys. PozadavkyClearDashBoardCache removes every
        /// entry that starts with it, whatever suffix the entry carries.
        /// </summary>
        private const string _dashBoardCacheKey = "PozadavkyDashBoard";
        /// <summary>
        /// Fixed at construction. Only VcetnePtOdmeny is read here, to decide whether requests of
        /// type 'odmenypt' stay in the list.
        /// </summary>
        private readonly PozadavekSeznamPars _pars;

        public PozadavekSeznam() : this(new PozadavekSeznamPars()) { }

        public PozadavekSeznam(PozadavekSeznamPars pars)
        {
            // A null argument gets default parameters, so Retrieve never has to check _pars for
            // null.
            _pars = pars ?? new PozadavekSeznamPars();
        }

        /// <summary>Hromadné schvalování je ze seznamu vyloučeno (parametr PozadavkyVyloucitHromSchvaleni = "a").</summary>
        public static bool VyloucitHromSchvaleni => Parametry.ParametrCti("PozadavkyVyloucitHromSchvaleni", "n") == "a";

        /// <summary>Požadavky typu docházka nepatří do výběru "vše" (parametr PozadavkyVyloucitTypDochazka = "a").</summary>
        public static bool VyloucitTypDochazka => Parametry.ParametrCti("PozadavkyVyloucitTypDochazka", "n") == "a";

        public static void PozadavkyClearDashBoardCache()
        {
            CacheInfo.RemoveItemStartWithFromCache(_dashBoardCacheKey);
        }

        /// <summary>
        /// Smaže požadavek daného typu: nejdřív část podle typu, pak hlavičku, tělo a proces.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public static void Delete(int original_id_poz, int id_poz, string typ)
        {
            // The type string picks the subclass, so deleting the type-specific part follows that
            // subclass's DeleteBase. Only original_id_poz is used here.
            PozadavekZpracovaniAbstract.GenerujInstanciPozadavkuPodleTypu(typ, original_id_poz).DeleteBase(original_id_poz);
            // Runs only after the delete returns. If the delete throws, the cache is left as it
            // was.
            PozadavkyClearDashBoardCache();
        }

        public DataTable Retrieve(int idPoz, string stavyPozadavku, string typyPozadavku, string zadatel, DateTime datumOd, DateTime datumDo,
            DateTime obdobiOd, DateTime obdobiDo, string sLstZarazeni, string sTyp, string sFaze)
        {
            // Fills the remaining parameters with no issuer filter (null) and no resolver filter
            // (0).
            return Retrieve(idPoz, stavyPozadavku, typyPozadavku, zadatel, datumOd, datumDo, obdobiOd, obdobiDo, sLstZarazeni, sTyp, sFaze, null, 0m);
        }

        /// <param name="changeCharset">nepoužito (kódování textů se nemění)</param>
        /// <param name="preferovatT">rozsah "vse" nebo "vsebp"; "vse" vynechá stornované požadavky</param>
        /// <param name="sysStav">systémové stavy aktuálního kroku (n, r, o, s, ...)</param>
        /// <param name="os_cislo_def">osobní čísla vydavatelů oddělená čárkou</param>
        /// <param name="os_cislo_zpr">řešitel posledního kroku (0 = kdokoli)</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable Retrieve(int idPoz, string stavyPozadavku, string typyPozadavku, string zadatel, DateTime datumOd, DateTime datumDo,
            DateTime obdobiOd, DateTime obdobiDo, string changeCharset, string preferovatT, string sysStav, string os_cislo_def = null, decimal os_cislo_zpr = 0m)
        {
            // Every value goes into the SQL as a named parameter, and only fixed column names are
            // concatenated. The IN lists built by _inList take their names from this same
            // collection.
            var pars = new ParametryPrikazu();
            // Archived body and step rows and steps in the 'diskuse' state are joined out. A
            // request shows only through its live version and step. A null body date or period
            // leaves that condition open. Example: a body from 25.2. to 5.3. matches a range
            // 1.3.–31.3., because 25.2. <= 31.3. and 5.3. >= 1.3.
            string sql = "SELECT h.id_poz, h.os_cislo, h.cislo_pom, z.prijmeni, z.jmeno, h.typ AS typp, b.datum_od AS dat_od, b.datum_do AS dat_do," +
                " b.datum, b.obdobi, b.obdobi_do, b.vyridit_do, b.pul_den, b.doba, b.kod, b.id_vazba, b.duvod AS text, p.faze AS faze_posl," +
                " p.stav AS stav_value, p.faze_akt, p.sys_stav, p.datum AS vyriz_datum, p.cas AS vyriz_cas, p.zapsal AS vyriz_user," +
                " p.resitel AS os_cis_vyriz, z.kmen_str, h.druh_pom_j, s.skup_str, s.cis_divize, h.storno, h.id_nadriz AS id_stabs" +
                " FROM workfl_hl h" +
                " INNER JOIN workfl_body b ON b.id_poz = h.id_poz AND (b.archiv IS NULL OR b.archiv <> 'a')" +
                " INNER JOIN workfl_proc p ON p.id_poz = h.id_poz AND (p.archiv IS NULL OR p.archiv <> 'a') AND p.stav <> 'diskuse'" +
                " LEFT OUTER JOIN pracovnici z ON z.os_cislo = h.os_cislo" +
                " LEFT OUTER JOIN stred s ON s.str = z.kmen_str" +
                " WHERE (b.obdobi IS NULL OR (b.obdobi >= @obdobi_od AND b.obdobi <= @obdobi_do))" +
                " AND (b.datum_od IS NULL OR b.datum_od <= @datum_do) AND (b.datum_do IS NULL OR b.datum_do >= @datum_od)";
            // Only the date part is sent, so a time on the incoming DateTime has no effect on the
            // comparison.
            pars.Add(new VelmeZo("obdobi_od", DbType.Date, obdobiOd.Date));
            pars.Add(new VelmeZo("obdobi_do", DbType.Date, obdobiDo.Date));
            pars.Add(new VelmeZo("datum_od", DbType.Date, datumOd.Date));
            pars.Add(new VelmeZo("datum_do", DbType.Date, datumDo.Date));
            // An idPoz of 0 or below means any request.
            if (idPoz > 0)
            {
                sql += " AND h.id_poz = @id_poz";
                pars.Add(new VelmeZo("id_poz", DbType.Int32, idPoz));
            }
            // The four date parameters already in pars make the first list value @p4. Each later
            // value takes the next free number, so names never repeat across lists.
            sql += _inList("h.typ", typyPozadavku, pars);
            sql += _inList("p.stav", stavyPozadavku, pars);
            sql += _inList("p.sys_stav", sysStav, pars);
            sql += _inList("h.os_cislo", os_cislo_def, pars);
            // The 'odmenypt' type is dropped unless the constructor's parameters allow it.
            if (!_pars.VcetnePtOdmeny) sql += " AND h.typ <> 'odmenypt'";
            // Only the exact value "vse" drops cancelled requests (storno = 1). "vsebp" and any
            // other value keep them.
            if (preferovatT == "vse") sql += " AND (h.storno IS NULL OR h.storno <> 1)";
            if (os_cislo_zpr > 0)
            {
                sql += " AND p.resitel = @os_cislo_zpr";
                pars.Add(new VelmeZo("os_cislo_zpr", DbType.Decimal, os_cislo_zpr));
            }
            // One value serves the SQL filter below, the addressee check and the resolver check,
            // so all of them compare against the same person.
            decimal ja = Globals.OsCisloAktUserNeboZastupovany;
            // Only these two modes filter by issuer in SQL. Every other mode keeps all rows from
            // the query and filters them in the loop.
            if (zadatel == "mepozadavky" || zadatel == "jenmepozadavky")
            {
                sql += " AND h.os_cislo = @ja";
                pars.Add(new VelmeZo("ja", DbType.Decimal, ja));
            }
            // Newest body date first; requests with the same date are ordered by descending id.
            sql += " ORDER BY b.datum DESC, h.id_poz DESC";

            DataTable tbl = SqlPrikaz.ExecuteCommand(sql, ref pars);
            // These columns are filled below and are expected by Pozad and by the RetrieveResult
            // filter and sort expressions.
            tbl.Columns.Add("typ", typeof(string));
            tbl.Columns.Add("stav", typeof(string));
            tbl.Columns.Add("sys_stav_t", typeof(string));
            tbl.Columns.Add("adr_ja", typeof(string));
            tbl.Columns.Add("uzivatel", typeof(string));
            tbl.Columns.Add("benefit", typeof(string));
            // The loop walks backwards, so RemoveAt(i) shifts only rows that have already been
            // visited.
            for (int i = tbl.Rows.Count - 1; i >= 0; i--)
            {
                DataRow row = tbl.Rows[i];
                int id_poz = Convert.ToInt32(row["id_poz"]);
                decimal os_cislo = GetNullOrData.GetDecimal(row["os_cislo"], 0m);
                // The addressee list is fetched separately for each row.
                bool adresat = WorkflAdresat.GetOsCislaAdresatu(id_poz).Contains(ja);
                bool mujPoz = os_cislo == ja;
                // A request waits for the user only when the user is an addressee and the step's
                // system state is "n" or "r".
                bool keVyrizeni = adresat && (row["sys_stav"].GetString(true) == "n" || row["sys_stav"].GetString(true) == "r");
                bool ponechat;
                switch (zadatel)
                {
                    case "kvyrizeni":
                    case "mekvyrizeni":
                        ponechat = keVyrizeni;
                        break;
                    // Keeps rows whose last step names the user as resolver.
                    case "mnouresene":
                        ponechat = GetNullOrData.GetDecimal(row["os_cis_vyriz"], 0m) == ja;
                        break;
                    case "mnouresene_kvyrizeni":
                        ponechat = keVyrizeni || GetNullOrData.GetDecimal(row["os_cis_vyriz"], 0m) == ja;
                        break;
                    case "mepozadavky":
                    case "jenmepozadavky":
                        ponechat = true;
                        break;
                    // "vse" and any unlisted zadatel value fall here.
                    default:
                        // Mimo webovou aplikaci (automatické zpracování) se řádková práva neuplatní.
                        ponechat = !Globals.IsWebApp() || mujPoz || adresat || Globals.RadkovePrava.OsCislo(os_cislo);
                        break;
                }
                if (!ponechat)
                {
                    // Removing the row early skips the text lookups below for rows that will not
                    // be returned.
                    tbl.Rows.RemoveAt(i);
                    continue;
                }
                string typ = row["typp"].GetString(true);
                int faze = GetNullOrData.GetInt32(row["faze_posl"], 0);
                // Writes back the value as read through GetString(true). The raw code stays in
                // typp for filtering and the display text goes into typ.
                row["typp"] = typ;
                row["typ"] = PozadavkyTypy.SysStringToText(typ, false);
                row["stav"] = WorkflowProces.GetStavText(id_poz, row["stav_value"].GetString(true), faze);
                row["sys_stav_t"] = row["sys_stav"].GetString(true);
                row["adr_ja"] = adresat ? "a" : "n";
                row["uzivatel"] = Pracovnik.CeleJmeno(os_cislo);
            }
            return tbl;
        }

        /// <param name="os_cislo_zpr">řešitel posledního kroku (0 = kdokoli)</param>
        /// <param name="startRowIndex">první vrácený řádek</param>
        /// <param name="maximumRows">nejvýš tolik řádků</param>
        /// <param name="sortExpression">sloupec řazení, "sloupec DESC" sestupně</param>
        /// <param name="filterExpression">filtr DataView nad výsledkem</param>
        public ResultData RetrieveResult(int idPoz, decimal os_cislo_zpr, string stavyPozadavku, string typyPozadavku, string zadatel,
            DateTime datumOd, DateTime datumDo, DateTime obdobiOd, DateTime obdobiDo, string changeCharset, string preferovatT, string sysStav,
            int startRowIndex, int maximumRows, string sortExpression, string filterExpression)
        {
            // The resolver filter is applied in SQL. No issuer filter is passed (null).
            DataTable tbl = Retrieve(idPoz, stavyPozadavku, typyPozadavku, zadatel, datumOd, datumDo, obdobiOd, obdobiDo,
                changeCharset, preferovatT, sysStav, null, os_cislo_zpr);
            // Filtering and sorting happen on the in-memory table after the zadatel filter, so the
            // expressions may use the added columns such as adr_ja.
            DataView view = new DataView(tbl, filterExpression ?? string.Empty, sortExpression ?? string.Empty, DataViewRowState.CurrentRows);
            // Count is the number of rows after filtering but before paging, which a pager needs
            // for its page count.
            var result = new ResultData { Count = view.Count };
            // Example: startRowIndex 20 and maximumRows 10 return view rows 21 to 30, or fewer at
            // the end.
            result.Data = view.Cast<DataRowView>().Skip(startRowIndex).Take(maximumRows).Select(r => new Pozad(r.Row)).ToList();
            return result;
        }

        private static string _inList(string sloupec, string hodnoty, ParametryPrikazu pars)
        {
            // Empty, whitespace, "vse" and "vše" add no condition. A list of only commas also
            // yields no names and returns empty below.
            if (string.IsNullOrWhiteSpace(hodnoty) || hodnoty == "vse" || hodnoty == "vše") return string.Empty;
            var nazvy = new List<string>();
            foreach (string h in hodnoty.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                string nazev = "p" + pars.Count;
                // Issuer numbers are converted to decimal, so a value that is not a number makes
                // Convert.ToDecimal throw.
                if (sloupec == "h.os_cislo") pars.Add(new VelmeZo(nazev, DbType.Decimal, Convert.ToDecimal(h)));
                else pars.Add(new VelmeZo(nazev, DbType.String, h));
                nazvy.Add("@" + nazev);
            }
            return nazvy.Count == 0 ? string.Empty : " AND " + sloupec + " IN (" + string.Join(", ", nazvy) + ")";
        }

        public class ResultData
        {
            public List<Pozad> Data { get; set; } = new List<Pozad>();
            public int Count { get; set; }
        }

        /// <summary>
        /// Jeden řádek seznamu.
        /// </summary>
        public class Pozad
        {
            public Pozad() { }

            /// <summary>
            /// Reads the adr_ja, typ and stav columns added by Retrieve, so the row must come from
            /// a table built there.
            /// </summary>
            public Pozad(DataRow row)
            {
                id_poz = GetNullOrData.GetInt32(row["id_poz"]);
                os_cislo = GetNullOrData.GetDecimal(row["os_cislo"]);
                cislo_pom = GetNullOrData.GetInt16(row["cislo_pom"]);
                prijmeni = row["prijmeni"].GetString(true);
                jmeno = row["jmeno"].GetString(true);
                typp = row["typp"].GetString(true);
                typ = row["typ"].GetString(true);
                stav = row["stav"].GetString(true);
                stav_value = row["stav_value"].GetString(true);
                sys_stav = row["sys_stav"].GetString(true);
                dat_od = GetNullOrData.GetDateTime(row["dat_od"]);
                dat_do = GetNullOrData.GetDateTime(row["dat_do"]);
                datum = GetNullOrData.GetDateTime(row["datum"]);
                obdobi = GetNullOrData.GetDateTime(row["obdobi"]);
                vyridit_do = GetNullOrData.GetDateTime(row["vyridit_do"]);
                adr_ja = row["adr_ja"].GetString(true);
            }

            public int? id_poz { get; set; }
            public decimal? os_cislo { get; set; }
            public short? cislo_pom { get; set; }
            public string prijmeni { get; set; }
            public string jmeno { get; set; }
            public string typp { get; set; }
            public string typ { get; set; }
            public string stav { get; set; }
            public string stav_value { get; set; }
            public string sys_stav { get; set; }
            public DateTime? dat_od { get; set; }
            public DateTime? dat_do { get; set; }
            public DateTime? datum { get; set; }
            public DateTime? obdobi { get; set; }
            public DateTime? vyridit_do { get; set; }
            public string adr_ja { get; set; }
        }
    }
}
