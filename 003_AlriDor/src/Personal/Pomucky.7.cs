/*
 * Database routines for items kept in warehouse stock rows, issued to employees against
 * entitlements, moved between warehouses in transfers, and described by a risk code list. Every
 * method is static and reaches the database through SqlPrikaz, either with named parameters
 * collected in a ParametryPrikazu object or with values written into the SQL text. Several methods
 * reuse one parameter object for successive commands, so later statements depend on parameters
 * added for earlier ones. The forecast path runs from GetPredpokladanyVydej, which projects issues
 * from entitlements over a date range, into GetPomuckyNaSkladeProPredpoklad, which supplies the
 * stock each forecast row is compared with. The only shared state is the cached flag behind
 * NovyModulPomu.
 */
using AlriDor.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {
        /// <summary>
        /// Moves an existing issue to the employee given by os_cislo and pomer. It reads the issue
        /// row through Rows[0], so a missing id throws. It then records a new issue of the same
        /// stock row and quantity, with a note pointing back to the source. Last, it closes the
        /// source issue with the current time as its return date and the new issue's id in
        /// prevedeno. The entitlement for the new issue is looked up first and may stay null.
        /// </summary>
        public static void PrevedVydej(int id_vydeje, decimal os_cislo, int pomer)
        {
            string sql = "select * from pomucky_vydej where id_vydeje=@id_vydeje";

            ParametryPrikazu prpCommand = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prpCommand, "id_vydeje", System.Data.DbType.Int32, id_vydeje);

            DataRow pom = AlriDor.Data.SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand).Rows[0];

            int id_na_sklade = int.Parse(pom["id_na_sklade"].ToString().Trim());
            int mnozstvi = int.Parse(pom["mnozstvi"].ToString().Trim());

            string pomucka = GetPomuckuNaSklade(id_na_sklade).Rows[0]["id_pomucky"].ToString();

            string poznamka = pom["poznamka"].ToString();

            // An existing note is kept, and the transfer text is appended after a semicolon.
            if (string.IsNullOrEmpty(poznamka))
            {
                poznamka = "Převedeno z výdeje s ID " + id_vydeje;
            }
            else
            {
                poznamka += "; Převedeno z výdeje s ID " + id_vydeje;
            }

            //najiti narodku
            DataTable narokyTable = GetNarokZamestnance(os_cislo, pomer);

            // The first entitlement of the employee is chosen that is for the same item, allows at
            // least the transferred quantity, and still has room after what was already issued
            // against it. If none qualifies, id_narok stays null and the new issue is recorded
            // without one.
            int? id_narok = null;

            foreach (DataRow narok in narokyTable.Rows)
            {
                int mn = int.Parse(narok["mnozstvi"].ToString().Trim());
                if (narok["id_pomucky"].ToString().Trim() == pomucka.Trim() && mn >= mnozstvi)
                {
                    id_narok = int.Parse(narok["id_narok"].ToString().Trim());

                    // Zjistim uz vydana mnozstvi
                    DataTable vydaneTable = GetVydane(os_cislo, pomer, null, null, null, id_narok, null, false, null);

                    int vydano = 0;

                    foreach (DataRow vydane in vydaneTable.Rows)
                    {
                        vydano += int.Parse(vydane["mnozstvi"].ToString().Trim());
                    }

                    // Example: entitlement 4, already issued 3, transferring 2 gives 5 > 4, so
                    // this entitlement is dropped and the loop tries the next one.
                    if (vydano + mnozstvi > mn)
                    {
                        id_narok = null;
                    }
                }

                if (id_narok != null)
                {
                    break;
                }
            }

            // The source stock row's received quantity is raised by the transferred amount before
            // the new issue is written against the same id_na_sklade.
            sql = "update pomucky_na_sklade set prij_mn = prij_mn + @mnozstvi where id_na_sklade=@id_na_sklade";

            // prpCommand still holds id_vydeje from the first query. The parameters added here
            // stay in it too, and the subtraction further down uses them again.
            SqlPrikaz.AddInParametr(prpCommand, "mnozstvi", System.Data.DbType.Int32, mnozstvi);
            SqlPrikaz.AddInParametr(prpCommand, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);
            SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand);

            int id_na = Pomucky.VydejZamestnanci(os_cislo, pomer, id_na_sklade, mnozstvi, DateTime.Now, id_narok, poznamka);

            sql = "select * from pomucky where id_pomucky=@id_pomucky";

            SqlPrikaz.AddInParametr(prpCommand, "id_pomucky", System.Data.DbType.String, pomucka);

            // pokud se pomucka vraci, jeste ji musim ze skladu odecist, protoze ve vydeji mi pribyla
            if (AlriDor.Data.SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand).Rows[0]["vracet"].ToString().Trim() != "n")
            {
                // This reuses the mnozstvi and id_na_sklade parameters added before the issue.
                // Only a vracet value of exactly "n" keeps the earlier raise.
                AlriDor.Data.SqlPrikaz.ExecuteCommand("update pomucky_na_sklade set prij_mn = prij_mn - @mnozstvi where id_na_sklade=@id_na_sklade", true, ref prpCommand);
            }

            // The source issue is closed last, once the new issue id is known. This update still
            // relies on the id_vydeje parameter added at the start.
            sql = "update pomucky_vydej set dat_vrac=@datum, prevedeno=@id_na where id_vydeje=@id_vydeje";

            SqlPrikaz.AddInParametr(prpCommand, "datum", System.Data.DbType.DateTime, DateTime.Now);
            SqlPrikaz.AddInParametr(prpCommand, "id_na", System.Data.DbType.Int32, id_na);
            SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand);
        }

        public static DataTable OLDGetPredpokladanyVydej(DateTime datOd, DateTime datDo, List<string> strediska, List<string>? sklady = null, List<string>? osCisla = null)
        {
            return null;
        }

        /// <summary>
        /// Forecasts how many of each item employees will be due between datOd and datDo inclusive,
        /// using their entitlements and next issue dates. Beside each forecast it sets the stock
        /// held in the chosen warehouses and the shortfall to buy. Throws when datOd is after
        /// datDo.
        /// </summary>
        public static DataTable GetPredpokladanyVydej(DateTime datOd, DateTime datDo, List<string> strediska, List<string>? sklady = null, List<decimal>? osCisla = null)
        {
            if (datOd > datDo)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Datum od musí být menší než datum do%]."));
            }

            DataTable predpoklady = new DataTable();
            predpoklady.Columns.AddRange(new DataColumn[] {
                new DataColumn("id", typeof(Int32)),
                new DataColumn("id_pomucky", typeof(String)),
                new DataColumn("nazev", typeof(String)),
                new DataColumn("velikost", typeof(String)),
                new DataColumn("predpoklad", typeof(Int32)),
                new DataColumn("naSklade", typeof(Int32)),
                new DataColumn("dokoupit", typeof(Int32)),
                new DataColumn("stredisko", typeof(String)),
                new DataColumn("os_cislo", typeof(decimal)),
                new DataColumn("jmeno", typeof(String)),
                new DataColumn("prac_misto", typeof(String))
            });

            DataTable narokyAll = GetVsechnyNaroky(true);
            narokyAll.Columns.Remove("prijmeni");
            narokyAll.Columns.Remove("titul");
            narokyAll.Columns.Remove("datum_potvrzeni");

            // Employee numbers are matched as text against the os_cislo column, so the decimal
            // must format the same way as the stored value.
            if (osCisla != null && osCisla.Count > 0)
            {
                narokyAll = narokyAll.AsEnumerable()
                    .Where(row => osCisla.Select(os => os.ToString()).Contains(row.Field<string>("os_cislo")))
                    .CopyToDataTable();
            }

            // When both lists are given, both filters apply. A centre list that matches no row
            // returns the empty result with its columns. With no non-blank centre, a call without
            // employee numbers returns the same.
            if (strediska != null &&
                strediska.Any(s => !string.IsNullOrWhiteSpace(s)))
            {
                // Centre codes are trimmed on both sides before comparing, so padded database
                // values still match.
                var strediskaHashSet = new HashSet<string>(strediska.Select(s => s.Trim()));

                var filtered = narokyAll.AsEnumerable()
                    .Where(row =>
                        strediskaHashSet.Contains(row.Field<string>("kmen_str")?.Trim()))
                    .ToList();

                if (filtered.Count > 0)
                {
                    narokyAll = filtered.CopyToDataTable();
                }
                else
                {
                    return predpoklady;
                }
            }
            else
            {
                if (osCisla == null || osCisla.Count < 1)
                {
                    return predpoklady;
                }
            }

            string soucasnaPerioda = Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi, 0);

            Dictionary<string, PomuckaPredpoklad> predpokladyTemp = new Dictionary<string, PomuckaPredpoklad>();
            int id = 0;

            foreach (DataRow narok in narokyAll.Rows)
            {
                if (narok is null)
                {
                    continue;
                }

                // A null next-issue date passes the check below, because comparing null with a
                // date gives false. It is later replaced by datOd.
                DateTime? dat_nasledujiciVydej = GetNullOrData.GetDateTime(narok["datum_vydeje_nasl"]);

                if (dat_nasledujiciVydej > datDo) continue;

                // Entitlements whose period is not a number, or is zero, are skipped, since they
                // give no repeating issue.
                if (!short.TryParse(narok["perioda"]?.ToString().Trim(), out short pocetMesicuPerioda))
                {
                    continue;
                }

                if (pocetMesicuPerioda == 0) continue;

                string pomucka = narok["pomucka"]?.ToString()?.Trim() ?? "";
                string id_pomucky = narok["id_pomucky"]?.ToString().Trim() ?? "";
                int mnozstvi = int.Parse(narok["mnozstvi"]?.ToString().Trim());
                decimal os_cislo = decimal.Parse(narok["os_cislo"]?.ToString().Trim());
                string prac_misto = narok["naz_pracmist"]?.ToString().Trim();
                string str = AlriDor.Data.GetNullOrData.GetString(narok["kmen_str"], "", true);
                string jmeno = narok["jmeno"]?.ToString().Trim();

                int? id_velikosti = null;
                if (int.TryParse(narok["id_velikosti"]?.ToString().Trim(), out int iid_velikosti))
                {
                    id_velikosti = iid_velikosti;
                }

                string velikost = narok["velikost"]?.ToString().Trim() ?? "";

                // Předcházející výdej před datOd
                if (dat_nasledujiciVydej == null)
                {
                    dat_nasledujiciVydej = datOd;
                }

                // Dates before the range are stepped forward with DalsiVydej until they reach
                // datOd. Both loops end only once DalsiVydej moves the date past their bound.
                while (dat_nasledujiciVydej < datOd)
                {
                    dat_nasledujiciVydej = DalsiVydej(dat_nasledujiciVydej, pocetMesicuPerioda, soucasnaPerioda);
                }

                // Vydej v období
                int naVydej = 0;

                // Each step on or before datDo adds one entitlement quantity. If three steps fall
                // in the range and mnozstvi is 2, naVydej is 6.
                while (dat_nasledujiciVydej <= datDo)
                {
                    // Všechny vydeje v období
                    naVydej += mnozstvi;

                    dat_nasledujiciVydej = DalsiVydej(
                        dat_nasledujiciVydej,
                        pocetMesicuPerioda,
                        soucasnaPerioda);
                }

                if (naVydej > 0)
                {
                    // One forecast exists per item, size and employee. A second entitlement with
                    // the same key is added onto the first instead of making a new row.
                    string key = $"{id_pomucky}|{velikost}|{os_cislo}";

                    if (predpokladyTemp.TryGetValue(key, out PomuckaPredpoklad predPom))
                    {
                        // už existuje → přičti
                        predPom.predpoklad += naVydej;
                    }
                    else
                    {
                        // nový záznam
                        predpokladyTemp[key] = new PomuckaPredpoklad(
                            id,
                            id_pomucky,
                            pomucka,
                            naVydej,
                            id_velikosti,
                            velikost,
                            str,
                            os_cislo,
                            jmeno,
                            prac_misto);
                    }

                    // The counter grows for every entitlement with a positive forecast, including
                    // merged ones, so ids are unique but can skip numbers.
                    id++;
                }
            }

            if (sklady == null)
            {
                // Without a warehouse list, the list from GetSkladyList is used.
                sklady = GetSkladyList();
            }

            // Both lists become quoted, comma-separated values for SQL IN clauses, with
            // apostrophes doubled. Duplicate item ids do no harm there.
            string skladyIds = string.Join(",", sklady.Select(sklad => "'" + sklad?.Replace("'", "''") + "'"));
            string pomuckyIds = string.Join(",", predpokladyTemp.Values.Select(p => "'" + p.id_pomucky?.Replace("'", "''") + "'"));


            // With no warehouses or no forecasts, a table without any columns is returned, unlike
            // the earlier empty results, which keep their columns.
            if (string.IsNullOrEmpty(skladyIds) || string.IsNullOrEmpty(pomuckyIds))
            {
                return new DataTable();
            }

            DataTable naSklade = GetPomuckyNaSkladeProPredpoklad(pomuckyIds, skladyIds);

            // Porovnání

            foreach (var pred in predpokladyTemp.Values)
            {
                DataRow finalRow = predpoklady.NewRow();

                finalRow["id_pomucky"] = pred.id_pomucky;
                finalRow["nazev"] = pred.nazev;
                finalRow["velikost"] = pred.velikost;
                finalRow["predpoklad"] = pred.predpoklad;
                finalRow["id"] = pred.id;
                finalRow["stredisko"] = pred.stredisko;
                finalRow["os_cislo"] = pred.os_cislo;
                finalRow["jmeno"] = pred.jmeno;
                finalRow["prac_misto"] = pred.prac_misto;

                // Stock rows match on trimmed item id and on size id, where a null size matches
                // only a null size, and their skladem values are summed. Each employee's row is
                // compared with the whole matching stock, not with a share of it.
                int naSkladePom = naSklade.AsEnumerable()
                    .Where(row =>
                        row.Field<string>("id_pomucky").Trim() == pred.id_pomucky &&
                        row.Field<int?>("id_velikosti") == pred.id_velikosti)
                    .Sum(row => row.Field<int>("skladem"));

                finalRow["naSklade"] = naSkladePom;

                // Example: a forecast of 6 with stock 4 gives 2 to buy. Stock 9 gives 0, since a
                // negative shortfall is clamped.
                int dokoupitPom = pred.predpoklad - naSkladePom;
                finalRow["dokoupit"] = Math.Max(dokoupitPom, 0);

                predpoklady.Rows.Add(finalRow);
            }

            // Rows come back as a new table sorted by item id, name and size, so the dictionary's
            // order does not matter.
            DataView dvPommocky = predpoklady.DefaultView;
            dvPommocky.Sort = "id_pomucky ASC, nazev ASC, velikost ASC";
            return dvPommocky.ToTable();
        }

        /// <summary>
        /// Returns the current stock rows (dat_znepl null) of the given items in the given
        /// warehouses, each with a computed skladem column. Both arguments are already-quoted lists
        /// and are placed straight into the IN clauses.
        /// </summary>
        private static DataTable GetPomuckyNaSkladeProPredpoklad(string idPomucek, string sklady)
        {
            // Issues are read without any filter. Their quantities are summed per stock row into
            // vydaneCount.
            DataTable DOT_Pole_Pomucek_Vydany =
                GetVydane(null, null, null, null, null,
                            null, null, false, null);

            DOT_Pole_Pomucek_Vydany.DefaultView.Sort = "id_na_sklade, dat_vydeje, mnozstvi";

            DataTable dt_skl = AlriDor.Data.SqlPrikaz.ExecuteCommand($@"
                SELECT s.id_na_sklade, s.prij_mn, s.id_pomucky,
                       pom.vracet, s.id_velikosti
                FROM pomucky_na_sklade s
                LEFT JOIN ( SELECT id_velikosti idv, hodnota velikost 
                            FROM pomucky_cis_vel) vel 
                            ON id_velikosti = idv
                LEFT JOIN pomucky pom 
                            ON pom.id_pomucky = s.id_pomucky
                WHERE id_sklad IN ({sklady})
                    AND s.id_pomucky IN ({idPomucek})
                    AND dat_znepl IS NULL");

            dt_skl.Columns.Add("skladem", typeof(Int32));

            Dictionary<int, int> vydaneCount = DOT_Pole_Pomucek_Vydany
                .AsEnumerable()
                .GroupBy(dRow => dRow.Field<int>("id_na_sklade"))
                .ToDictionary(g => g.Key,
                              g => g.Sum(dRow => dRow.Field<int>("mnozstvi"))
                );

            foreach (DataRow dr in dt_skl.Rows)
            {
                int? idNaSkl = GetNullOrData.GetInt32(dr["id_na_sklade"]);
                int id_na_sklade = idNaSkl.Value;

                // bytVracen is true for every vracet value except "n".
                bool bytVracen = dr["vracet"].ToString().Trim() != "n";

                int mnozstvi = int.Parse(dr["prij_mn"].ToString().Trim());

                int vydanoVeCounts = vydaneCount.TryGetValue(id_na_sklade, out int count) ? count : 0;

                // Example with prij_mn 10 and 3 issued: when vracet is not "n", skladem is 7. When
                // it is "n", prij_mn becomes 13 and skladem is 10, so issues do not lower stock
                // for those items.
                if (!bytVracen)
                {
                    // Pokud nebyla vracena, pricist vydano
                    mnozstvi += vydanoVeCounts;
                }

                // The adjusted received quantity is written back into the returned row, not just
                // used for skladem.
                dr["prij_mn"] = mnozstvi;

                dr["skladem"] = mnozstvi - vydanoVeCounts;

                if (string.IsNullOrEmpty(dr["skladem"].ToString().Trim()))
                {
                    dr["skladem"] = mnozstvi;
                }
            }

            return dt_skl;
        }

        #region Kmenova_strediska
        /// <summary>
        /// Returns kmen_str for every row in pracovnici, paired with os_cislo, with no filter.
        /// </summary>
        public static DataTable GetKmenStrediska()
        {
            return SqlPrikaz.ExecuteCommand($@"
                SELECT os_cislo, kmen_str 
                FROM pracovnici");
        }

        #endregion

        #region Prevody
        public static bool NovyModulPomucek()
        {
            // True only when TabulkaPrevedena reports all three tables: pomu, pomu_zam and
            // pomu_sklad.
            return PomuckyDatabaze.TabulkaPrevedena("pomu") &&
                PomuckyDatabaze.TabulkaPrevedena("pomu_zam") &&
                PomuckyDatabaze.TabulkaPrevedena("pomu_sklad");
        }

        /// <summary>
        /// Reads the result of NovyModulPomucek from the cache under the key NovyModulPomucek, and
        /// stores it there when absent, so later reads skip the three table checks. If any cache
        /// call throws, the value is computed directly and not stored.
        /// </summary>
        public static bool NovyModulPomu
        {
            get
            {
                try
                {
                    var cached = CacheInfo.GetItemFromCache("NovyModulPomucek");

                    if (cached != null && cached is bool)
                    {
                        return (bool)cached;
                    }

                    bool novyModulPomucek = NovyModulPomucek();
                    CacheInfo.AddItemToCache("NovyModulPomucek", novyModulPomucek);
                    return novyModulPomucek;
                }
                catch
                {
                    return NovyModulPomucek();
                }
            }
        }

        /// <summary>
        /// Lists received stock, newest id_prijmu first, joined with its stock row, item, size and
        /// warehouse. Only receipts whose trimmed warehouse code is in GetSkladyList are kept.
        /// </summary>
        public static DataTable GetPrijatePomucky()
        {
            DataTable Pole_Pomucek = new DataTable();
            Pole_Pomucek.Columns.Add("id_prijmu");
            Pole_Pomucek.Columns.Add("id_na_sklade");
            Pole_Pomucek.Columns.Add("prij_mn");
            Pole_Pomucek.Columns.Add("uzivatel");
            Pole_Pomucek.Columns.Add("datum", typeof(DateTime));
            Pole_Pomucek.Columns.Add("poznamka");
            Pole_Pomucek.Columns.Add("id_sklad");
            Pole_Pomucek.Columns.Add("id_pomucky");
            Pole_Pomucek.Columns.Add("nazev_sklad");
            Pole_Pomucek.Columns.Add("nazev");
            Pole_Pomucek.Columns.Add("velikost");
            Pole_Pomucek.Columns.Add("velikostPohlavi");
            Pole_Pomucek.Columns.Add("cena_poriz");

            DataTable table = AlriDor.Data.SqlPrikaz.ExecuteCommand($@"
                SELECT id_prijmu, prj.id_na_sklade, prj.prij_mn, uzivatel, datum, prj.poznamka, skl.id_sklad, cskl.nazev nazev_sklad, pom.nazev, skl.id_pomucky, hodnota velikost, cena_poriz, vel.pohlavi
                FROM pomucky_prijem prj
                LEFT JOIN pomucky_na_sklade skl ON skl.id_na_sklade = prj.id_na_sklade
                LEFT JOIN pomucky pom ON pom.id_pomucky = skl.id_pomucky
                LEFT JOIN pomucky_cis_vel vel ON vel.id_velikosti = skl.id_velikosti
                LEFT JOIN cis_sklad cskl ON cskl.sklad = skl.id_sklad
                ORDER BY id_prijmu DESC", true);

            List<string> dostupneSklady = Pomucky.GetSkladyList();

            foreach (DataRow pR in table.Rows)
            {
                string id_sklad = pR["id_sklad"].ToString().Trim();
                if (dostupneSklady.Contains(id_sklad))
                {
                    DataRow row = Pole_Pomucek.NewRow();
                    row["id_prijmu"] = pR["id_prijmu"];
                    row["id_na_sklade"] = pR["id_na_sklade"];
                    row["prij_mn"] = pR["prij_mn"];
                    row["uzivatel"] = pR["uzivatel"];
                    row["datum"] = DateTime.Parse(pR["datum"].ToString().Trim());
                    row["id_sklad"] = id_sklad;
                    row["nazev_sklad"] = pR["nazev_sklad"];
                    // nazev shows item id and name together, trimmed and joined by " - ".
                    row["nazev"] = pR["id_pomucky"].ToString().Trim() + " - " + pR["nazev"].ToString().Trim();
                    row["id_pomucky"] = pR["id_pomucky"];
                    row["poznamka"] = pR["poznamka"];
                    string velikost = pR["velikost"]?.ToString().Trim();
                    row["velikost"] = velikost;
                    string pohlavi = pR["pohlavi"]?.ToString().Trim();
                    // velikostPohlavi puts pohlavi in brackets after the size, e.g. size 42 and
                    // value M give "42 (M)".
                    row["velikostPohlavi"] = $"{velikost} ({pohlavi})";
                    row["cena_poriz"] = pR["cena_poriz"];
                    Pole_Pomucek.Rows.Add(row);
                }
            }

            return Pole_Pomucek;
        }

        public static void DeletePrevod(int id_prevodu)
        {
            // Same as DeletePrevodInt, but the count is dropped.
            DeletePrevodInt(id_prevodu);
        }

        /// <summary>
        /// Deletes the transfer header from sklady_prevod, then its item rows from pomucky_prevod,
        /// both by id_prevodu with one parameter object. Returns the ExecuteNonQuery result of the
        /// header delete only.
        /// </summary>
        public static int DeletePrevodInt(int aIdPrevodu)
        {
            ParametryPrikazu prpCommand = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prpCommand, "id_prevodu", System.Data.DbType.Int32, aIdPrevodu);

            int vratit = AlriDor.Data.SqlPrikaz.ExecuteNonQuery($@"
                DELETE FROM sklady_prevod 
                WHERE id_prevodu=@id_prevodu", ref prpCommand, true);

            AlriDor.Data.SqlPrikaz.ExecuteNonQuery($@"
                DELETE FROM pomucky_prevod 
                WHERE id_prevodu=@id_prevodu", ref prpCommand, true);

            return vratit;
        }

        /// <summary>
        /// Refuses to delete a risk code that any pomucky row still refers to through cis_rizik.
        /// The check writes the trimmed code into the SQL text with apostrophes doubled and
        /// compares it with LIKE. The delete itself uses a parameter.
        /// </summary>
        public static void DeleteRiziko(string cislo)
        {
            var idCisRizik = SqlPrikaz.ExecuteScalarInt32(@$"select count(id_cis_typ) from pomucky where cis_rizik like '{cislo.Trim().Replace("'", "''")}'");
            if (idCisRizik.Value > 0)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Toto riziko je stále využíváno. Není možné jej smazat.%]"));
            }

            string sql = $"delete from cis_rizik where cislo=@cislo";

            ParametryPrikazu prpCommand = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prpCommand, "cislo",
                System.Data.DbType.String, cislo.Trim());
            SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand);
        }

        public static void ZalozRiziko(string cislo, string vyznam)
        {
            // Values are cut to 7 and 120 characters before trimming, so a trimmed value can end
            // up shorter than the limit.
            if (cislo.Length > 7) cislo = cislo.Substring(0, 7);
            if (vyznam.Length > 120) vyznam = vyznam.Substring(0, 120);

            ParametryPrikazu prpCommand = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(prpCommand, "cislo",
                System.Data.DbType.String, cislo.Trim());
            SqlPrikaz.AddInParametr(prpCommand, "vyznam",
                System.Data.DbType.String, vyznam.Trim());

            // A row with either the same code or the same meaning blocks the insert. The same
            // parameters then feed the insert, which leaves castka, kat1 and kat2 null.
            DataTable existujici = SqlPrikaz.ExecuteCommand($@"
                SELECT *
                FROM cis_rizik
                WHERE cislo = @cislo
                OR vyznam = @vyznam", true, ref prpCommand);

            if (existujici.Rows.Count > 0)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Riziko s tímto číslem nebo názvem již existuje%]."));
            }

            SqlPrikaz.ExecuteCommand($@"
                INSERT INTO cis_rizik (cislo, vyznam, castka, kat1, kat2)
                VALUES (@cislo, @vyznam, null, null, null)", true, ref prpCommand);
        }

        /// <summary>
        /// Changes only the meaning of an existing code. Both values must be non-blank. The code is
        /// not shortened, while the meaning is cut to 120 characters.
        /// </summary>
        public static void UpdateRiziko(string cislo, string vyznam)
        {
            if (string.IsNullOrWhiteSpace(cislo))
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Číslo rizika nebylo zadáno%]."));
            }

            if (string.IsNullOrWhiteSpace(vyznam))
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Název rizika nebyl zadán%]."));
            }

            if (vyznam.Length > 120) vyznam = vyznam.Substring(0, 120);

            ParametryPrikazu prpCommand = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(prpCommand, "cislo",
                System.Data.DbType.String, cislo.Trim());
            SqlPrikaz.AddInParametr(prpCommand, "vyznam",
                System.Data.DbType.String, vyznam.Trim());

            // Another code with the same meaning blocks the change. The row being edited is
            // excluded, so saving an unchanged meaning passes. An unknown cislo updates nothing
            // and raises no error.
            DataTable existujici = SqlPrikaz.ExecuteCommand($@"
                SELECT *
                FROM cis_rizik
                WHERE vyznam = @vyznam
                AND cislo <> @cislo", true, ref prpCommand);

            if (existujici.Rows.Count > 0)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Riziko s tímto názvem již existuje%]."));
            }

            SqlPrikaz.ExecuteCommand($@"
                UPDATE cis_rizik
                SET vyznam = @vyznam
                WHERE cislo = @cislo", true, ref prpCommand);
        }

        /// <summary>
        /// Removes one stock row from a transfer, then counts the rows left for that same transfer
        /// and stock row. When the count is below 1, DeletePrevod is called with id_sklady_prevod,
        /// which deletes the transfer header and every item row under that id. Returns false when
        /// that happened, true otherwise.
        /// </summary>
        public static bool DeletePomuckuZPrevodu(
            int id_sklady_prevod,
            int id_na_sklade)
        {
            string sql = @"
                DELETE FROM pomucky_prevod
                WHERE id_sklady_prevod = @id_sklady_prevod
                AND id_na_sklade = @id_na_sklade";

            ParametryPrikazu prpCommand = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(prpCommand, "id_sklady_prevod",
                System.Data.DbType.Int32, id_sklady_prevod);
            SqlPrikaz.AddInParametr(prpCommand, "id_na_sklade",
                System.Data.DbType.Int32, id_na_sklade);

            AlriDor.Data.SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand);

            string sqlDestroyCommand = @"
                SELECT count(*)
                FROM pomucky_prevod
                WHERE id_sklady_prevod = @id_sklady_prevod
                AND id_na_sklade = @id_na_sklade";

            bool kompletPrevod = GetNullOrData.GetInt32(
                AlriDor.Data.SqlPrikaz.ExecuteCommand(sqlDestroyCommand, true, ref prpCommand).Rows[0][0]
                ).Value < 1;

            if (kompletPrevod)
            {
                Pomucky.DeletePrevod(id_sklady_prevod);
            }

            return !kompletPrevod;
        }

        public static bool UpdateMnozstviPrevod(
            int id_sklady_prevod,
            int id_na_sklade,
            int mnozstvi)
        {
            // A quantity below 1, such as 0 or -3, removes the row through DeletePomuckuZPrevodu
            // and returns its result. Otherwise the quantity is set and true is returned, even if
            // no row matched.
            if (mnozstvi < 1)
            {
                return DeletePomuckuZPrevodu(id_sklady_prevod, id_na_sklade);
            }

            string sql = @"
                UPDATE pomucky_prevod
                SET mnozstvi = @mnozstvi
                WHERE id_sklady_prevod = @id_sklady_prevod
                AND id_na_sklade = @id_na_sklade";

            ParametryPrikazu prpCommand = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(prpCommand, "id_sklady_prevod",
                System.Data.DbType.Int32, id_sklady_prevod);
            SqlPrikaz.AddInParametr(prpCommand, "id_na_sklade",
                System.Data.DbType.Int32, id_na_sklade);
            SqlPrikaz.AddInParametr(prpCommand, "mnozstvi",
                System.Data.DbType.Int32, mnozstvi);

            AlriDor.Data.SqlPrikaz.ExecuteCommand(sql, true, ref prpCommand);

            return true;
        }

        /// <summary>
        /// Creates a new transfer between the given warehouses, with the original transfer's
        /// expedition date, the current user and a note naming the original. It then moves
        /// aMnozstvi of stock row aIdNaSklade into it.
        /// </summary>
        public static void RozdelPomuckuZprevodu(int aIdNaSklade,
                string aSkladZe,
                string aSkladNa,
                int aMnozstvi,
                int aIdPuvPrevodu)
        {
            string uzivatel = AlriDor.Globals.User;
            string poznamka = "Rozdělení převodu ID: " + aIdPuvPrevodu.ToString();

            DateTime datExpedice = SqlPrikaz.ExecuteScalarDateTime($@"
                SELECT datum_expedice
                FROM sklady_prevod
                WHERE id_prevodu = {aIdPuvPrevodu.ToString()}",
                                                                   DateTime.Now);

            int idPrevodu = ZalozPrevod(aSkladZe, aSkladNa, datExpedice, uzivatel, poznamka);
            // PrevodPomucky runs only when ZalozPrevod returned a positive id. Otherwise nothing
            // more happens and no error is raised.
            if (idPrevodu > 0)
            {
                PrevodPomucky(idPrevodu, aIdNaSklade, aMnozstvi, aSkladNa, false, poznamka, true);
            }
        }

        /// <summary>
        /// Returns the pomucky_vydej rows with the given id_vydeje as a table.
        /// </summary>
        public static DataTable GetVydej(int aIdVydeje)
        {
            string sql = @"
                SELECT *
                FROM pomucky_vydej
                WHERE id_vydeje = @aIdVydeje";

            ParametryPrikazu prpCommand = new();
            SqlPrikaz.AddInParametr(prpCommand, "aIdVydeje",
                               System.Data.DbType.Int32,
                               aIdVydeje);

            return AlriDor.Data.SqlPrikaz.ExecuteCommand(sql, ref prpCommand);
        }

        #endregion
    }
}
