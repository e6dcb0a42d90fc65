/*
 * Keeps warehouse stock records in pomucky_na_sklade together with their attribute values and
 * receipt entries. PridejNaSklad looks for a stock row that is not discontinued and matches the
 * warehouse, item, prices, note, size and attribute set. If it finds one it raises that row's
 * quantity, otherwise it creates a new row with its attribute values, and in both cases it then
 * writes a receipt through ZalozPomuckyPrijem. NactiPomuckyNaSklade and GetSumarniPrehledPomucek
 * read stock and work out issued, reserved and in-stock counts; for items flagged as
 * non-returnable, issues and reservations are added back into the received amount. The remaining
 * helpers read and write attribute definitions in pomucky_atribut and values in pomucky_hodnoty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using AlriDor.Data;
using AlriDor;
using AlriDor.Obecne;
using AlriDor.Extensions;
using AlriDor.Personal;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {
        /// <summary>
        /// aNazvy and aAtributy are parallel lists of attribute names and values, and aAtributy
        /// must have at least as many items as aNazvy. The method returns the id of the stock row
        /// that received the quantity, whether that row was found or newly created.
        /// </summary>
        public static int PridejNaSklad(string aIdPomucky, string aIdSklad, int aPrijMn, decimal? aCenaPoriz, decimal? aCenaAkt, string aPomuPozn, int? aIdVelikosti, List<string> aNazvy, List<string> aAtributy, string aPoznPrijem = null)
        {
            // Collects the ids of requested attribute names already defined for the item; names
            // with no definition yet are skipped, so they play no part in the later equivalence
            // check.
            var atributy = new List<int>();
            var param = new ParametryPrikazu();

            // "&nbsp;" is treated like an empty note, so a note from an empty grid cell matches
            // rows stored with a null note.
            if (string.IsNullOrEmpty(aPomuPozn) || aPomuPozn == "&nbsp;")
            {
                aPomuPozn = null;
            }

            var sql = @"
                SELECT s.id_na_sklade, dat_znepl
                FROM pomucky_na_sklade s";

            // The counter starts at 1 so the aliases and parameters read a1/h1, a2/h2 and so on;
            // each name/value pair adds two inner joins, so a row survives only if it has every
            // requested pair. Example: two names give @nazev1, @hodnota1, @nazev2 and @hodnota2.
            for (var i = 1; i <= aNazvy.Count; i++)
            {
                var nazev = aNazvy[i - 1].ToString().Trim();
                var atribut = aAtributy[i - 1].ToString().Trim();
                sql += $@"
                    INNER JOIN pomucky_atribut a{i}
                        ON a{i}.id_pomucky = s.id_pomucky
                        AND a{i}.nazev = @nazev{i}
                    INNER JOIN pomucky_hodnoty h{i}
                        ON h{i}.id_atributu = a{i}.id_atributu
                        AND h{i}.id_na_sklade = s.id_na_sklade
                        AND h{i}.hodnota = @hodnota{i}";
                SqlPrikaz.AddInParametr(param, "nazev" + i, DbType.String, nazev);
                SqlPrikaz.AddInParametr(param, "hodnota" + i, DbType.String, atribut);

                int? id = GetIdAtributu(aIdPomucky, nazev);
                if (id != null)
                {
                    atributy.Add((int) id);
                }
            }

            sql += @"
                WHERE s.id_pomucky = @id_pomucky
                AND s.id_sklad = @id_sklad";
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, aIdPomucky);
            SqlPrikaz.AddInParametr(param, "id_sklad", DbType.String, aIdSklad);

            // A nullable value is compared by value when given and with IS NULL otherwise, because
            // "= NULL" never matches in SQL; e.g. a null aCenaPoriz appends " AND s.cena_poriz IS
            // NULL".
            sql += aCenaPoriz != null ? " AND s.cena_poriz = " + SqlPrikaz.ValueToString(aCenaPoriz) : " AND s.cena_poriz IS NULL";
            sql += aCenaAkt != null ? " AND s.cena_akt = " + SqlPrikaz.ValueToString(aCenaAkt) : " AND s.cena_akt IS NULL";
            sql += aPomuPozn != null ? " AND s.pomu_pozn = " + SqlPrikaz.ValueToString(aPomuPozn) : " AND s.pomu_pozn IS NULL";
            sql += aIdVelikosti != null ? " AND s.id_velikosti = " + SqlPrikaz.ValueToString(aIdVelikosti) : " AND s.id_velikosti IS NULL";

            if (aNazvy.Count == 0)
            {
                // Vyhledávají se pouze ty pomůcky na sklade, které nemají nastaveny hodnoty pro atributy
                sql += @"
                    AND s.id_na_sklade NOT IN (
                        SELECT id_na_sklade 
                        FROM pomucky_hodnoty 
                        WHERE id_na_sklade = s.id_na_sklade
                    )";
            }

            // Rows returned here may still carry more attribute values than were requested,
            // because the joins only prove the requested pairs are present.
            var table = SqlPrikaz.ExecuteCommand(sql, ref param);

            var idNaSklade = 0;
            foreach (DataRow row in table.Rows)
            {
                var id = GetNullOrData.GetInt32(row[0], 0);
                var dat = GetNullOrData.GetDateTime(row[1]);

                // Loads every attribute id that has a value for this candidate row, so
                // JeEkvivalentni can compare the row's full set against atributy rather than just
                // the requested subset.
                var atributyPomucek = SqlPrikaz.ExecuteScalarList<int>($"SELECT id_atributu FROM pomucky_hodnoty WHERE id_na_sklade = {id}", 0);

                if (atributyPomucek.JeEkvivalentni(atributy))
                {
                    // The query does not filter on dat_znepl, so a discontinued match is skipped
                    // here and the loop goes on; the first matching row with no dat_znepl wins.
                    if (dat == null)
                    {
                        idNaSklade = id;
                        break;
                    }
                }
            }

            // Zero means no reusable row was found (ids are read with default 0). The new row
            // starts with aPrijMn as its quantity, and each attribute value is stored, creating
            // the attribute definition when it is missing.
            if (idNaSklade == 0)
            {
                idNaSklade = ZalozitNaSklade(aIdSklad, aIdPomucky, aPrijMn, aCenaPoriz, aCenaAkt, aIdVelikosti, aPomuPozn);

                foreach (var nazev in aNazvy)
                {
                    // IndexOf returns the first position of the name, so if a name appears twice,
                    // the value of its first occurrence is written both times.
                    var atribut = aAtributy[aNazvy.IndexOf(nazev)].Trim();
                    ZalozAtributHodnota(aIdPomucky, idNaSklade, nazev, atribut);
                }
            }
            else
            {
                // The quantity is increased inside the UPDATE itself (prij_mn + @prij_mn) instead
                // of being read and written back.
                const string skod = @"UPDATE pomucky_na_sklade SET prij_mn = prij_mn + @prij_mn WHERE id_na_sklade = @id_na_sklade";
                var paramSkod = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(paramSkod, "prij_mn", DbType.Int32, aPrijMn);
                SqlPrikaz.AddInParametr(paramSkod, "id_na_sklade", DbType.Int32, idNaSklade);
                SqlPrikaz.ExecuteCommand(skod, ref paramSkod);
            }

            // A receipt for aPrijMn, dated today, is written in both branches, so every successful
            // call leaves one receipt entry.
            ZalozPomuckyPrijem(idNaSklade, aPrijMn, poznamka: aPoznPrijem);

            return idNaSklade;
        }

        /// <summary>
        /// Splits the atribut objects into the parallel name and value lists the other overload
        /// expects. A null list is treated as empty, which then matches only stock rows that have
        /// no attribute values.
        /// </summary>
        public static int PridejNaSklad(string aIdPomucky, string aIdSklad, int aPrijMn, decimal? aCenaPoriz, decimal? aCenaAkt, string aPoznamka, int? aIdVelikosti, List<atribut> aAtributy, string aPoznPrijem = null)
        {
            var listNazev = new List<string>();
            var listAtribut = new List<string>();
            foreach (var atribut in aAtributy ?? new List<atribut>())
            {
                listNazev.Add(atribut.nazev);
                listAtribut.Add(atribut.hodnota);
            }

            var idNaSklade = PridejNaSklad(aIdPomucky, aIdSklad, aPrijMn, aCenaPoriz, aCenaAkt, aPoznamka, aIdVelikosti, listNazev, listAtribut, aPoznPrijem);
            return idNaSklade;
        }

        // Kontroluje vstupní hodnoty z importu kvůli chybným údajům
        private static void ZkontrolujImport(string id_pomucky, string id_sklad, int prij_mn, decimal? cena_poriz, string velikost, List<string> atributy, List<string> sklady)
        {
            // The checks run in order and the first failure throws; the warehouse must exist and
            // must also appear in sklady, the list of warehouses the caller may use.
            if (!ExistujeSklad(id_sklad)) // Neexistující sklad
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zadaný sklad%] '" + id_sklad + "' [%neexistuje%]."));
            }
            else if (!sklady.Contains(id_sklad)) // Nedostatečná práva na sklad
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nemáte právo na sklad%] '" + id_sklad + "'."));
            }

            if (!ExistujeIdPomucky(id_pomucky)) // Neexistující pomůcka
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pomůcka s ID%] '" + id_pomucky + "' [%neexistuje%]."));
            }

            // The import value is trimmed before the lookup and GetAtributyPomucky trims the
            // stored names, so surrounding spaces do not matter; the comparison is still
            // case-sensitive.
            var atributyPomu = GetAtributyPomucky(id_pomucky).Select(x => x.nazev).ToList();
            foreach (var atribut in atributy)
            {
                if (!atributyPomu.Contains(atribut.Trim()))
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Atribut%] '" + atribut + "' [%není u pomůcky s ID%] '" + id_pomucky + "' [%zohledňován%]."));
                }
            }

            // Quantity must be at least 1; a null purchase price passes, and so does zero.
            if (prij_mn < 1) // Nulové množství na příjmu
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Přijaté množství musí být alespoň 1 jednotka%]."));
            }

            if (cena_poriz != null && cena_poriz < 0) // Záporná cena
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pořizovací cena nesmí být záporná%]."));
            }

            // The first int.Parse only checks that the size is an id and turns a parse failure
            // into a readable message; the value is parsed again for the query parameter.
            if (!string.IsNullOrEmpty(velikost))
            {
                try
                {
                    var id = int.Parse(velikost);
                }
                catch
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Velikost pomůcky musí být zadána pomocí ID z číselníku velikostí%]."));
                }

                // The left join returns the item's type with a null hodnota when the size id does
                // not belong to that type, which lets the two checks below tell "item has no type"
                // apart from "size not in this type".
                const string sql = "select id_cis_typ, hodnota from pomucky pom left join pomucky_cis_vel vel on vel.id_cis = pom.id_cis_typ and vel.id_velikosti = @id_velikosti where id_pomucky=@id_pomucky";

                var p = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(p, "id_pomucky", DbType.String, id_pomucky);
                SqlPrikaz.AddInParametr(p, "id_velikosti", DbType.Int32, int.Parse(velikost));
                var tab = SqlPrikaz.ExecuteCommand(sql, true, ref p);
                if (GetNullOrData.GetInt32(tab.Rows[0]["id_cis_typ"]) == null)
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Tato pomůcka nemá v číselníku zadán typ a nejsou u ní vedeny velikosti. Smažte hodnotu velikosti v importovaném souboru nebo přiřaďte pomůcce typ ve Správě číselníků%]."));
                }

                if (string.IsNullOrEmpty(GetNullOrData.GetString(tab.Rows[0]["hodnota"])))
                {
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zadanou velikost nelze přiřadit této pomůcce. Zkontrolujte zda zadáváte velikost správného typu%]."));
                }
            }
        }

        // Načte atributy ze sloupce 6 a následujících v daném DataRow
        // Nenačítá prázdné atributy
        private static List<string> NaplnAtributy(DataRow row)
        {
            var atributy = new List<string>();
            // Reads every column from index 6 to the last; blank cells are dropped, so the later
            // values move up. Example: columns 6 to 8 holding "a", "" and "b" give ["a", "b"].
            for (var i = 0; row.ItemArray.Length > (6 + i); i++)
            {
                if (!string.IsNullOrEmpty(row[6 + i].ToString().Trim()))
                {
                    atributy.Add(row[6 + i].ToString().Trim());
                }
            }

            return atributy;
        }

        private static void ZalozAtributHodnota(string aIdPomucky, int aIdNaSklade, string aNazev, string aHodnota)
        {
            // Resolves the attribute by name for the item and creates the definition when it is
            // missing; the value is written only if an id is obtained.
            var id = GetIdAtributu(aIdPomucky, aNazev);
            if (id == null)
            {
                id = ZalozAtribut(aIdPomucky, aNazev);
            }

            if (id != null)
            {
                ZalozAtributHodnota((int) id, aIdNaSklade, aHodnota);
            }
        }

        private static void ZalozAtributHodnota(int aIdAtributu, int aIdNaSklade, string aHodnota)
        {
            // The DELETE runs before the INSERT so there is at most one value per attribute and
            // stock row; passing an empty value only removes the existing one. The INSERT has no
            // column list, so it relies on the column order of pomucky_hodnoty.
            const string smazat = @"DELETE FROM pomucky_hodnoty WHERE id_atributu = @id_atributu AND id_na_sklade = @id_na_sklade";
            const string vytvorit = @"INSERT INTO pomucky_hodnoty VALUES(@id_atributu, @id_na_sklade, @hodnota)";

            var param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_atributu", DbType.Int32, aIdAtributu);
            SqlPrikaz.AddInParametr(param, "id_na_sklade", DbType.Int32, aIdNaSklade);
            SqlPrikaz.AddInParametr(param, "hodnota", DbType.String, aHodnota);

            // One parameter set serves both statements; the DELETE simply does not use @hodnota.
            SqlPrikaz.ExecuteCommand(smazat, ref param);
            if (!string.IsNullOrEmpty(aHodnota))
            {
                SqlPrikaz.ExecuteCommand(vytvorit, ref param);
            }
        }
        
        public static int? GetIdAtributu(string aIdPomucky, string aNazev)
        {
            // Both the item id and the name are trimmed, and a null is turned into an empty string
            // before being embedded through ValueToString; callers treat a null result as "not
            // defined".
            return SqlPrikaz.ExecuteScalarInt32(@"SELECT id_atributu FROM pomucky_atribut WHERE id_pomucky = " + SqlPrikaz.ValueToString(aIdPomucky?.Trim() ?? string.Empty) + " AND nazev = " + SqlPrikaz.ValueToString(aNazev?.Trim() ?? string.Empty));
        }

        private static void ZalozPomuckyPrijem(int id_na_sklade, int prij_mn, DateTime? datum = null, string poznamka = null)
        {
            // Without a date, the current time is used, and only its date part is stored.
            var dat = datum ?? DateTime.Now;
            const string vzor = @"insert into pomucky_prijem values({0},@id_na_sklade,@prij_mn,@uzivatel,@datum,@poznamka)";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.Int32, id_na_sklade);
            SqlPrikaz.AddInParametr(p, "prij_mn", DbType.Int32, prij_mn);
            try
            {
                // The user name falls back to an empty string when no user info is set or when
                // reading it throws, so the receipt is still written.
                var uzivatelskeJmeno = Globals.UzivatelInfo?.UzivatelskeJmeno ?? string.Empty;
                SqlPrikaz.AddInParametr(p, "uzivatel", DbType.String, uzivatelskeJmeno);
            }
            catch
            {
                SqlPrikaz.AddInParametr(p, "uzivatel", DbType.String, "");
            }

            SqlPrikaz.AddInParametr(p, "datum", DbType.DateTime, dat.Date);
            SqlPrikaz.AddInParametr(p, "poznamka", DbType.String, poznamka);
            // The {0} slot in the template is left for InsertWithSerial, which receives the table
            // name and the id_prijmu column.
            SqlPrikaz.InsertWithSerial(vzor, "pomucky_prijem", "id_prijmu", true, p);
        }

        public static DataTable GetPomuckyNaSklade(string id_sklad = null, string id_pomucky = null, int? id_velikosti = null, bool vcetne_znepl = false, string sklady = null, string idPomucek = null)
        {
            // ReSharper disable once IntroduceOptionalParameters.Global
            return NactiPomuckyNaSklade(id_sklad, id_pomucky, id_velikosti, vcetne_znepl, sklady, idPomucek, false);
        }

        public static DataTable GetPomuckyNaSkladeInventura(string id_sklad, string id_pomucky, int? id_velikosti = null, bool vcetne_znepl = false)
        {
            // Passing true makes the stock view split the issues by date, so issues dated from
            // tomorrow on count as reserved.
            return NactiPomuckyNaSklade(id_sklad, id_pomucky, id_velikosti, vcetne_znepl, null, null, true);
        }
        
        private static DataTable NactiPomuckyNaSklade(string id_sklad,
            string id_pomucky,
            int? id_velikosti,
            bool vcetne_znepl,
            string sklady,
            string idPomucek,
            bool vydejePodleData)
        {
            // With vydejePodleData, iBudouci is set and the result is split by dat_vydeje: with
            // today being the 10th, an issue dated the 10th counts as issued and one dated the
            // 11th as reserved. Rows with a null date fail both comparisons and are counted in
            // neither set.
            var vydane = GetVydane(id_pomucky: id_pomucky, id_sklad: id_sklad, iBudouci: vydejePodleData);
            IEnumerable<DataRow> vydaneDataRows = vydane.AsEnumerable();
            IEnumerable<DataRow> rezervovane;

            if (vydejePodleData)
            {
                var zitra = DateTime.Today.AddDays(1);
                vydaneDataRows = vydaneDataRows.Where(row => row.Field<DateTime?>("dat_vydeje") < zitra);

                rezervovane = vydane.AsEnumerable().Where(row => row.Field<DateTime?>("dat_vydeje") >= zitra);
            }
            else
            {
                rezervovane = GetRezervovane(id_pomucky, id_sklad).AsEnumerable();
            }

            // "where 1=1" lets every optional filter below be appended with a leading " and".
            var sql = @"select * from pomucky_na_sklade s left join (select id_velikosti idv, hodnota velikost, pohlavi from pomucky_cis_vel) vel on id_velikosti = idv " +
                      @" left join pomucky pom on pom.id_pomucky = s.id_pomucky where 1=1";

            var p = new ParametryPrikazu();

            // A single warehouse takes precedence over the sklady list, and a single item over
            // idPomucek; each list is split by RozdelSeznam and bound as one list parameter for
            // IN.
            if (!string.IsNullOrEmpty(id_sklad))
            {
                sql += " and id_sklad=@id_sklad";
            }
            else if (!string.IsNullOrEmpty(sklady))
            {
                sql += " and id_sklad IN (@sklady)";
                p.Add(new VelmeZo("sklady", DbType.String, RozdelSeznam(sklady)));
            }

            if (!vcetne_znepl)
            {
                sql += " and dat_znepl is null";
            }

            if (!string.IsNullOrEmpty(id_pomucky))
            {
                sql += " and s.id_pomucky=@id_pomucky";
            }
            else if (!string.IsNullOrEmpty(idPomucek))
            {
                sql += " and s.id_pomucky IN (@id_pomucek)";
                p.Add(new VelmeZo("id_pomucek", DbType.String, RozdelSeznam(idPomucek)));
            }

            if (id_velikosti != null)
            {
                sql += " and id_velikosti=@id_velikosti";
            }

            // These three parameters are always added, even when their filter was not appended to
            // the SQL.
            SqlPrikaz.AddInParametr(p, "id_sklad", DbType.String, id_sklad);
            SqlPrikaz.AddInParametr(p, "id_pomucky", DbType.String, id_pomucky);
            SqlPrikaz.AddInParametr(p, "id_velikosti", DbType.Int32, id_velikosti);

            var tabPom = SqlPrikaz.ExecuteCommand(sql, true, ref p);
            // Attribute columns named "atrib" plus the attribute id are added only when one item
            // is selected; they are filled per row further down.
            if (!string.IsNullOrEmpty(id_pomucky))
            {
                var atributy = GetAtributyPomucky(id_pomucky);

                foreach (var atribut in atributy)
                {
                    tabPom.Columns.Add("atrib" + atribut.id);
                }
            }

            tabPom.Columns.Add("vydano", typeof(int));
            tabPom.Columns.Add("rezervovano", typeof(int));
            tabPom.Columns.Add("skladem", typeof(int));
            foreach (DataRow row in tabPom.Rows)
            {
                // The codes m, z and v are replaced by localized labels; any other value is left
                // as it is.
                var pohlavi = row["pohlavi"].ToString().Trim();
                switch (pohlavi)
                {
                    case "m":
                        row["pohlavi"] = ReadGlobalResource.ZmenaTextu("[%Mužské%]");
                        break;

                    case "z":
                        row["pohlavi"] = ReadGlobalResource.ZmenaTextu("[%Ženské%]");
                        break;

                    case "v":
                        row["pohlavi"] = ReadGlobalResource.ZmenaTextu("[%Vše%]");
                        break;
                }

                if (!string.IsNullOrEmpty(id_pomucky))
                {
                    var atributy = GetAtributyNaSklade(int.Parse(row["id_na_sklade"].ToString().Trim()));
                    foreach (var atribut in atributy)
                    {
                        row["atrib" + atribut.id] = atribut.hodnota;
                    }
                }

                // A null id_na_sklade or perioda throws and stops the whole load.
                var idNaSklade = GetNullOrData.GetInt32(row["id_na_sklade"]) ?? throw new InvalidOperationException();
                var perioda = GetNullOrData.GetInt16(row["perioda"]) ?? throw new InvalidOperationException();
                // Anything other than "n" after trimming, including an empty value, counts as
                // returnable.
                var vracet = row["vracet"].ToString().Trim() != "n";

                var prij = int.Parse(row["prij_mn"].ToString().Trim());
                var vyd = vydaneDataRows.Where(dRow => dRow.Field<int>("id_na_sklade") == idNaSklade).Sum(dRow => dRow.Field<int>("mnozstvi"));
                
                var rez = rezervovane.Where(dRow => dRow.Field<int>("id_na_sklade") == idNaSklade).Sum(dRow => dRow.Field<int>("mnozstvi"));

                // For non-returnable items, issues and reservations are added back so they do not
                // lower stock. Example: received 10, issued 3, reserved 2 gives 5 in stock if
                // returnable; if not, received becomes 15 and stock 10.
                if (vracet == false)
                {
                    prij += vyd + rez;
                }
                
                row["prij_mn"] = prij;
                row["vydano"] = vyd;
                row["rezervovano"] = rez;
                row["skladem"] = prij - vyd - rez;
                if (string.IsNullOrEmpty(row["skladem"].ToString().Trim()))
                {
                    row["skladem"] = int.Parse(row["prij_mn"].ToString().Trim());
                }
            }

            return tabPom;
        }

        // Rozdělí seznam hodnot oddělených čárkou (případně v apostrofech) na jednotlivé hodnoty
        private static List<string> RozdelSeznam(string seznam)
        {
            // Example: "'a', 'b''c', d" gives a, b'c and d; an empty string gives one empty value.
            var hodnoty = new List<string>();
            foreach (var cast in seznam.Split(','))
            {
                var hodnota = cast.Trim();
                if (hodnota.Length >= 2 && hodnota.StartsWith("'") && hodnota.EndsWith("'"))
                {
                    hodnota = hodnota.Substring(1, hodnota.Length - 2).Replace("''", "'");
                }

                hodnoty.Add(hodnota);
            }

            return hodnoty;
        }

        public static DataTable GetSumarniPrehledPomucek(List<string> seznamSkladu, bool vcetne_znepl = false)
        {
            // The same discontinued filter used on the outer rows is placed inside both
            // subqueries, so the issued and reserved sums cover the same stock rows as the
            // received sum.
            var filtrVydane = vcetne_znepl ? string.Empty : "AND pns.dat_znepl IS NULL";

            // Rows are grouped per item and warehouse. Issues that are cancelled ('a') or already
            // returned are excluded; those dated before tomorrow count as issued and later ones as
            // reserved. vyzaduje_vraceni is 1 unless the item is flagged "n".
            var sql = $@"
                SELECT 
                    s.id_pomucky,
                    s.id_sklad,
                    cs.nazev AS nazev_skladu,
                    pom.nazev,
                    pom.jednotka AS kod_jednotky,
                    (SELECT max(vyznam) FROM univ_cisel WHERE id = 10 AND cislo = pom.jednotka) AS jednotka,
                    COALESCE((
                        SELECT SUM(pv.mnozstvi) 
                        FROM pomucky_na_sklade pns
                        JOIN pomucky_vydej pv ON pns.id_na_sklade = pv.id_na_sklade
                        WHERE pns.id_pomucky = s.id_pomucky
                          AND pns.id_sklad = s.id_sklad
                          AND pv.stornovano NOT LIKE 'a'
                          AND pv.dat_vrac IS NULL
                          AND pv.dat_vydeje < @zitra
                          {filtrVydane}
                    ), 0) AS vydano,
                    COALESCE((
                        SELECT SUM(pv.mnozstvi)
                        FROM pomucky_na_sklade pns
                        JOIN pomucky_vydej pv ON pns.id_na_sklade = pv.id_na_sklade
                        WHERE pns.id_pomucky = s.id_pomucky
                          AND pns.id_sklad = s.id_sklad
                          AND pv.stornovano NOT LIKE 'a'
                          AND pv.dat_vrac IS NULL
                          AND pv.dat_vydeje >= @zitra
                          {filtrVydane}
                    ), 0) AS surove_rezervovano,
                    SUM(s.prij_mn) AS surove_prij_mn,
                    MAX(CASE WHEN pom.vracet = 'n' THEN 0 ELSE 1 END) AS vyzaduje_vraceni
                FROM pomucky_na_sklade s
                LEFT JOIN pomucky pom ON pom.id_pomucky = s.id_pomucky
                LEFT JOIN cis_sklad cs ON s.id_sklad = cs.sklad
                WHERE s.id_sklad IN (@sklad)";

            if (!vcetne_znepl)
            {
                sql += " AND s.dat_znepl IS NULL";
            }

            sql += @"
                GROUP BY 
                    s.id_pomucky, 
                    s.id_sklad, 
                    cs.nazev,
                    pom.nazev, 
                    pom.jednotka";

            // The warehouse list is bound as one parameter for the IN clause, and @zitra is
            // midnight tomorrow, matching the split used in NactiPomuckyNaSklade.
            ParametryPrikazu param =
            [
                new VelmeZo("sklad", DbType.String, seznamSkladu),
                new VelmeZo("zitra", DbType.DateTime, DateTime.Today.AddDays(1)),
            ];

            var tab = SqlPrikaz.ExecuteCommand(sql, true, ref param);
            tab.Columns.Add("prij_mn", typeof(int));
            tab.Columns.Add("skladem", typeof(int));
            tab.Columns.Add("rezervovano", typeof(int));

            foreach (DataRow row in tab.Rows)
            {
                var surovyPrijMn = GetNullOrData.GetInt32(row["surove_prij_mn"], 0);
                var vydane = GetNullOrData.GetInt32(row["vydano"], 0);
                var surovaRez = GetNullOrData.GetInt32(row["surove_rezervovano"], 0);
                // A null flag defaults to 1, so the item is treated as returnable and nothing is
                // added back.
                var vracenoVseVydan = GetNullOrData.GetInt32(row["vyzaduje_vraceni"], 1);
                
                // Same rule as the per-row view. Example: received 10, issued 3, reserved 2 gives
                // 5 in stock if returnable; otherwise received becomes 15 and stock 10.
                var prij = vracenoVseVydan == 1 ? surovyPrijMn : surovyPrijMn + vydane + surovaRez;

                row["prij_mn"] = prij;
                row["rezervovano"] = surovaRez;
                row["skladem"] = prij - vydane - surovaRez;
            }

            return tab;
        }

        public static List<atribut> GetAtributyNaSklade(int aIdNaSklade)
        {
            var atributy = new List<atribut>();
            // The join adds each value's attribute name; the id falls back to 0 when it is null.
            const string sql =
                "SELECT h.id_atributu, a.nazev, h.hodnota FROM pomucky_hodnoty h, pomucky_atribut a " +
                "WHERE h.id_na_sklade = @id_na_sklade AND a.id_atributu = h.id_atributu";
            var param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_na_sklade", DbType.Int32, aIdNaSklade);
            using (var reader = SqlPrikaz.ExecuteReader(sql, param))
            {
                while (reader.Read())
                {
                    var atribut = new atribut
                    {
                        id = GetNullOrData.GetInt32(reader, "id_atributu", 0),
                        nazev = GetNullOrData.GetString(reader, "nazev", true),
                        hodnota = GetNullOrData.GetString(reader, "hodnota", true)
                    };

                    atributy.Add(atribut);
                }
            }
            return atributy;
        }

        public static List<atribut> GetAtributyPomucky(string id_pomucky)
        {
            // Returns definitions only, with id and trimmed name and no hodnota; a null
            // id_atributu would make int.Parse throw.
            const string sql = "select * from pomucky_atribut where id_pomucky=@id_pomucky";
            var param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);
            var ret = SqlPrikaz.ExecuteCommand(sql, ref param);
            var list = new List<atribut>();
            foreach (DataRow row in ret.Rows)
            {
                atribut a = new atribut();
                a.id = int.Parse(row["id_atributu"].ToString().Trim());
                a.nazev = row["nazev"].ToString().Trim();
                list.Add(a);
            }

            return list;
        }
    }
}
