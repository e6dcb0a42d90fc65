/*
 * Maintains the gear catalog through static SQL helpers: size rows in pomucky_cis_vel grouped
 * under catalog-type rows in pomu_cis, stock rows in pomucky_na_sklade, and per-stock attribute
 * values in pomucky_hodnoty. Most operations build a ParametryPrikazu list and run one statement
 * through SqlPrikaz. The delete and invalidate paths first run count or lookup queries and throw
 * an Exception with a ZmenaTextu message when dependent rows exist. ImportPomucek reads a
 * spreadsheet in two passes, validating every row and collecting all errors before any row goes to
 * PridejNaSklad. Attribute columns are matched by position, so header rows and the data rows below
 * them must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Data;

using AlriDor.Data;
using AlriDor.PB.DataStore;
using AlriDor.Obecne;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {
        /// <summary>
        /// Reports whether a size row already exists with this exact trimmed value, sex code and
        /// catalog type. Any matching row counts, so duplicates also give true. A null hodnota or
        /// pohlavi throws on Trim before the query runs.
        /// </summary>
        private static bool ExistujeVelikost(string hodnota, string pohlavi, int id_cis)
        {
            string s = "select * from pomucky_cis_vel where hodnota=@hodnota and pohlavi=@pohlavi and id_cis=@id_cis";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, hodnota.Trim());
            SqlPrikaz.AddInParametr(p, "pohlavi", DbType.String, pohlavi.ToString().Trim());
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.String, id_cis);
            DataTable tab = SqlPrikaz.ExecuteCommand(s, true, ref p);
            // All matching rows are loaded just to be counted; zero rows means the combination is
            // still free.
            return tab.Rows.Count > 0;
        }

        /// <summary>
        /// Overload that checks only whether the catalog type owns any size row. DeleteTypCiselniku
        /// uses it to refuse deleting a type that still has sizes.
        /// </summary>
        private static bool ExistujeVelikost(short aIdCisTyp)
        {
            string s = "select * from pomucky_cis_vel where id_cis=@id_cis";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.Int16, aIdCisTyp);
            DataTable tab = SqlPrikaz.ExecuteCommand(s, true, ref p);
            return tab.Rows.Count > 0;
        }

        /// <summary>
        /// Rewrites the value and sex code of one size row by id. A blank or whitespace-only value
        /// is rejected. Any sex code other than 'v', 'm' or 'z' is stored as 'v', so passing 'x'
        /// saves 'v'. The method itself does not check that the id exists.
        /// </summary>
        public static void UpdateVelikost(int id_velikosti, string hodnota, char pohlavi)
        {
            // Trim runs before the emptiness test, so a null hodnota throws a
            // NullReferenceException instead of the message below.
            if (string.IsNullOrEmpty(hodnota.Trim()))
            { throw new Exception(ReadGlobalResource.ZmenaTextu("[%Hodnota velikosti nebyla zadána%].")); }
            if (pohlavi != 'v' && pohlavi != 'm' && pohlavi != 'z')
            { pohlavi = 'v'; }
            string s = "update pomucky_cis_vel set hodnota=@hodnota, pohlavi=@pohlavi where id_velikosti=@id_velikosti";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_velikosti", DbType.Int32, id_velikosti);
            SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, hodnota.Trim());
            SqlPrikaz.AddInParametr(p, "pohlavi", DbType.String, pohlavi.ToString().Trim());
            SqlPrikaz.ExecuteCommand(s, true, ref p);
        }

        /// <summary>
        /// Deletes a size only when no stock row and no issued item refers to it. Both checks count
        /// the rows of the lookups and throw before the DELETE runs.
        /// </summary>
        public static void DeleteVelikost(int aIdVelikosti)
        {
            if (PB.DataStore.DataStore.RowCount(Pomucky.GetPomuckyNaSklade(id_velikosti: aIdVelikosti)) > 0)
            { throw new Exception(ReadGlobalResource.ZmenaTextu($"[%Velikost s ID {aIdVelikosti} nelze smazat, protože je vedena pomůcka na skladě s touto velikostí.%]")); }
            // The stock check comes first, so a size that is both on stock and issued reports the
            // stock message.
            if (PB.DataStore.DataStore.RowCount(Pomucky.GetVydane(aIdVelikosti: aIdVelikosti)) > 0)
            { throw new Exception(ReadGlobalResource.ZmenaTextu($"[%Velikost s ID {aIdVelikosti} nelze smazat, protože je vydána pomůcka s touto velikostí.%]")); }
            
            String sql = @"
                DELETE 
                FROM pomucky_cis_vel
                WHERE id_velikosti = @id_velikosti";
            // Collection-initializer form: each entry carries the parameter name, value and DbType
            // together.
            ParametryPrikazu parametry = new ParametryPrikazu
            {
                new VelmeZo("id_velikosti", aIdVelikosti, DbType.Int32)
            };
            SqlPrikaz.ExecuteNonQuery(sql, true, parametry);
        }

        /// <summary>
        /// Counts pomu_cis rows with the given id. The scalar is unboxed straight to int, so the
        /// COUNT must come back as an Int32.
        /// </summary>
        private static bool ExistujeCisVel(int aIdCis)
        {
            string s = "SELECT COUNT(*) FROM pomu_cis WHERE id_cis = @id_cis";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.Int32, aIdCis);
            return (int)SqlPrikaz.ExecuteScalar(s, p) > 0;
        }

        /// <summary>
        /// Inserts a new catalog type and returns its generated id. The {0} slot in VALUES stands
        /// where the key goes; InsertWithSerial receives the table and key column names, and its
        /// return value is the new id. The name is trimmed, so a null name throws before the
        /// insert.
        /// </summary>
        public static int ZalozTypCiselniku(string aNazCis)
        {
            string s = "INSERT INTO pomu_cis VALUES({0}, @naz_cis)";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "naz_cis", DbType.String, aNazCis.Trim());
            return SqlPrikaz.InsertWithSerial(s, "pomu_cis", "id_cis", true, p);
        }

        /// <summary>
        /// True when at least one item definition in pomucky uses this catalog type.
        /// </summary>
        public static bool ExistujePomuckaCisTyp(short aIdCisTyp)
        {
            string s = @"
                SELECT COUNT(id_pomucky)
                FROM pomucky
                WHERE id_cis_typ = @id_cis_typ";
            ParametryPrikazu p = new ParametryPrikazu()
            {
                new VelmeZo("id_cis_typ", aIdCisTyp, DbType.Int16)
            };
            return (int)SqlPrikaz.ExecuteScalar(s, p) > 0;
        }
        
        /// <summary>
        /// True when any issue record leads, through its stock row and that row's item, to this
        /// catalog type. The WHERE condition on id_cis_typ drops rows where the left joins matched
        /// nothing, so issues without a matched item never count.
        /// </summary>
        public static bool ExistujeVydejPomCisTyp(short aIdCisTyp)
        {
            string s = @"
                SELECT COUNT(id_vydeje)
                FROM pomucky_vydej pv
                LEFT JOIN pomucky_na_sklade pns ON pns.id_na_sklade = pv.id_na_sklade
                LEFT JOIN pomucky p ON p.id_pomucky = pns.id_pomucky
                WHERE id_cis_typ = @id_cis_typ";
            ParametryPrikazu p = new ParametryPrikazu()
            {
                new VelmeZo("id_cis_typ", aIdCisTyp, DbType.Int16)
            };
            return (int)SqlPrikaz.ExecuteScalar(s, p) > 0;
        }
        
        /// <summary>
        /// Renames a catalog type. Blank names are rejected, and the stored name is trimmed.
        /// </summary>
        public static void UpdateTypCiselniku(int aIdCisTyp, string aNovyNazev)
        {
            if (string.IsNullOrEmpty(aNovyNazev.Trim()))
            { throw new Exception(ReadGlobalResource.ZmenaTextu("[%Název číselníku nebyl zadán%].")); }
            string s = @"
                UPDATE pomu_cis 
                SET naz_cis=@naz_cis 
                WHERE id_cis=@id_cis";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.Int32, aIdCisTyp);
            SqlPrikaz.AddInParametr(p, "naz_cis", DbType.String, aNovyNazev.Trim());
            SqlPrikaz.ExecuteCommand(s, ref p);
        }

        /// <summary>
        /// Refuses to delete a catalog type while sizes, item definitions or issue records still
        /// depend on it. The checks run in that order, so the first dependency found decides the
        /// message, and only then is the pomu_cis row removed.
        /// </summary>
        public static void DeleteTypCiselniku(short aIdCisTyp)
        {
            if (ExistujeVelikost(aIdCisTyp))
            { throw new Exception(ReadGlobalResource.ZmenaTextu($"[%Nelze smazat číselník {aIdCisTyp}, protože obsahuje velikosti%].")); }
            
            if (ExistujePomuckaCisTyp(aIdCisTyp))
            { throw new Exception(ReadGlobalResource.ZmenaTextu($"[%Nelze smazat číselník {aIdCisTyp}, protože existuje pomůcka s tímto číselníkovým typem%].")); }

            if (ExistujeVydejPomCisTyp(aIdCisTyp))
            { throw new Exception(ReadGlobalResource.ZmenaTextu($"[%Nelze smazat číselník {aIdCisTyp}, protože existuje výdej pomůcky s tímto číselníkovým typem%].")); }
            
            string s = "DELETE FROM pomu_cis WHERE id_cis=@id_cis";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.Int16, aIdCisTyp);
            SqlPrikaz.ExecuteCommand(s, ref p);
        }

        /// <summary>
        /// přijde na sklad, musí existovat skladová karta
        /// </summary>
        /// <param name="id_sklad"></param>
        /// <param name="id_pomucky"></param>
        /// <param name="prij_mn"></param>
        /// <param name="cena_poriz"></param>
        /// <param name="cena_akt"></param>
        /// <param name="id_velikosti"></param>
        /// <param name="pomu_pozn"></param>
        /// <returns></returns>
        private static int ZalozitNaSklade(string id_sklad, string id_pomucky, int prij_mn, decimal? cena_poriz = null, decimal? cena_akt = null,
                    int? id_velikosti = null, String pomu_pozn = null)
        {
            //skladová karta musí existovat
            if (!ExistujeSklad(id_sklad)) 
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Zadaný sklad%] '" + id_sklad + "' [%neexistuje%].")); 
            // Both the warehouse and the item must exist before the stock row is written. The
            // warehouse check accepts either its code or its name.
            if (!ExistujeIdPomucky(id_pomucky))
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pomůcka s ID%] '" + id_pomucky + "' [%neexistuje%]."));
            // A quantity of zero passes; only negative receipts are refused.
            if (prij_mn < 0) { throw new Exception(ReadGlobalResource.ZmenaTextu("[%Přijaté množství nesmí být menší než 0%].")); }
            
            // The purchase price may be null, but when given it must not be negative. cena_akt
            // gets no check.
            if(cena_poriz != null && cena_poriz < 0)
            { throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pořizovací cena nesmí být záporná%].")); }

            // The note is cut to its first 50 characters, and an empty note becomes null, so the
            // column is left NULL instead of holding an empty string.
            if (!string.IsNullOrEmpty(pomu_pozn))
            {
                if (pomu_pozn.Length > 50)
                    pomu_pozn = pomu_pozn.Substring(0, 50);
            }
            else { pomu_pozn = null; }
            // Values follow the table's column order: the generated key slot, warehouse, item,
            // quantity, purchase price, current price, a literal null, note and size. The literal
            // null means every new stock row starts with that column empty.
            String insertSql = "insert into pomucky_na_sklade values({0},@id_sklad,@id_pomucky,@prij_mn,@cena_poriz,@cena_akt,null,@pomu_pozn,@id_velikosti)";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_sklad", DbType.String, id_sklad.Trim());
            SqlPrikaz.AddInParametr(p, "id_pomucky", DbType.String, id_pomucky.Trim());
            SqlPrikaz.AddInParametr(p, "prij_mn", DbType.Int32, prij_mn);
            SqlPrikaz.AddInParametr(p, "cena_poriz", DbType.Decimal, cena_poriz);
            SqlPrikaz.AddInParametr(p, "cena_akt", DbType.Decimal, cena_akt);
            SqlPrikaz.AddInParametr(p, "pomu_pozn", DbType.String, pomu_pozn);
            SqlPrikaz.AddInParametr(p, "id_velikosti", DbType.Int32, id_velikosti);
            // The generated id_na_sklade of the new stock row is the return value.
            int id_pomadr = SqlPrikaz.InsertWithSerial(insertSql, "pomucky_na_sklade", "id_na_sklade", true, p);
            return id_pomadr;
        }

        /// <summary>
        /// Matches the text against both the code column sklad and the nazev column, so a warehouse
        /// can be given either way. GetIDSklad uses the same rule to turn a name into the code.
        /// </summary>
        public static bool ExistujeSklad(string aSklad)
        {
            String sql = "SELECT COUNT(*) FROM cis_sklad WHERE sklad = @sklad OR nazev = @sklad";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "sklad", DbType.String, aSklad);
            return (int)SqlPrikaz.ExecuteScalar(sql, p) > 0;
        }
        
        /// <summary>
        /// uloží, atribut se musí nacházet u pomůcky!
        /// </summary>
        /// <param name="id_na_sklade"></param>
        /// <param name="id_atributu"></param>
        /// <param name="hodnota"></param>
        /// <returns></returns>
        public static void UlozAtribHodnota(int id_na_sklade, int id_atributu, String hodnota)
        {
            // The attribute must be defined for the item this stock row belongs to; otherwise the
            // call throws before anything is written.
            if (!ExistujeAtribut(id_atributu, id_na_sklade))
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Tento atribut se pro vybranou pomůcku nezohledňuje%]."));

            // Values longer than 100 characters are cut to 100. A null value passes through
            // unchanged.
            if (!string.IsNullOrEmpty(hodnota) && hodnota.Length > 100)
                hodnota = hodnota.Substring(0, 100);

            // Upsert: an existing value for this attribute and stock row is overwritten, and
            // otherwise a new row is inserted. The existence check and the write are separate
            // statements.
            if (ExistujeAtribHodnota(id_atributu, id_na_sklade))
            {
                //je nutno přepsat hodnotu
                String s = "update pomucky_hodnoty set hodnota=@hodnota where id_na_sklade=@id_na_sklade and id_atributu=@id_atributu";
                ParametryPrikazu p = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.String, id_na_sklade);
                SqlPrikaz.AddInParametr(p, "id_atributu", DbType.String, id_atributu);
                SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, hodnota);
                SqlPrikaz.ExecuteNonQuery(s, true, p);
            }
            else
            {
                //je nutno uložit hodnotu
                String s = "insert into pomucky_hodnoty values(@id_atributu,@id_na_sklade,@hodnota)";
                // The insert relies on pomucky_hodnoty having its columns in the order attribute,
                // stock row, value.
                ParametryPrikazu p = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.String, id_na_sklade);
                SqlPrikaz.AddInParametr(p, "id_atributu", DbType.String, id_atributu);
                SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, hodnota);
                SqlPrikaz.ExecuteNonQuery(s, true, p);
            }
        }

        /// <summary>
        /// Joins the stock row to the attribute definitions of its item. The condition on
        /// a.id_atributu in WHERE drops rows where the join found no attribute, so the count is
        /// positive only when the item owns that attribute.
        /// </summary>
        private static bool ExistujeAtribut(int id_atributu, int id_na_sklade)
        {
            String s = @"select count(*) from pomucky_na_sklade s left join pomucky_atribut a on a.id_pomucky = s.id_pomucky where a.id_atributu=@id_atributu and s.id_na_sklade=@id_na_sklade";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_atributu", DbType.Int32, id_atributu);
            SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.Int32, id_na_sklade);
            return (int)SqlPrikaz.ExecuteScalar(s, p) > 0;
        }

        /// <summary>
        /// Counts the stored values for this pair. UlozAtribHodnota uses the result to choose
        /// between update and insert.
        /// </summary>
        private static bool ExistujeAtribHodnota(int id_atributu, int id_na_sklade)
        {
            String s = @"select count(*) from pomucky_hodnoty where id_atributu=@id_atributu and id_na_sklade=@id_na_sklade";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_atributu", DbType.Int32, id_atributu);
            SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.Int32, id_na_sklade);
            return (int)SqlPrikaz.ExecuteScalar(s, p) > 0;
        }

        /// <summary>
        /// zjistí jestli je pomůcka platná (nemá datum exp.)
        /// </summary>
        /// <param name="id_na_sklade"></param>
        public static bool JePomuckaPlatna(int id_na_sklade)
        {
            // Reads dat_znepl of the stock row. A NULL renders as an empty string and means the
            // item is still valid. If no row has the id, Rows[0] throws an
            // IndexOutOfRangeException.
            String s = "select dat_znepl from pomucky_na_sklade where id_na_sklade=@id_na_sklade";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.String, id_na_sklade);
            DataTable tab = SqlPrikaz.ExecuteCommand(s, ref p);
            // Any non-empty value, even a future date, makes the item count as not valid.
            return String.IsNullOrEmpty(tab.Rows[0][0].ToString().Trim()) ? true : false;
        }

        /// <summary>
        /// znepltni pomůcku
        /// </summary>
        /// <param name="id_na_sklade"></param>
        /// <param name="dat_znepl">datum posledního platného dne</param>
        /// <returns></returns>
        public static void ZneplatnitNaSklade(int id_na_sklade, DateTime? dat_znepl = null)
        {
            // Without an explicit date, today's date with the time cut to midnight becomes the
            // last valid day.
            if (!dat_znepl.HasValue) { dat_znepl = DateTime.Now.Date; }
            ZmenPlatnostNaSklade(id_na_sklade, dat_znepl);
        }

        /// <summary>
        /// obnoví platnost
        /// </summary>
        /// <param name="id_na_sklade"></param>
        public static void ObnovPlatnost(int id_na_sklade)
        {
            // Passing null clears the date and also skips the issued-items check in
            // ZmenPlatnostNaSklade.
            ZmenPlatnostNaSklade(id_na_sklade, null);
        }

        /// <summary>
        /// změní platnost pomůcky
        /// </summary>
        /// <param name="id_na_sklade"></param>
        /// <param name="dat_znepl">je-li null, platnost se smaže</param>
        private static void ZmenPlatnostNaSklade(int id_na_sklade, DateTime? dat_znepl)
        {
            // Only invalidation is guarded: a stock row with any issued piece cannot get a date,
            // while restoring validity is always allowed.
            if(dat_znepl != null)
            {
                DataTable tab = GetVydane(id_na_sklade: id_na_sklade);
                if (tab.Rows.Count > 0)
                    throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pomůcku nelze zneplatnit. Je vydán minimálně 1 kus%]."));
            }
            String s = "update pomucky_na_sklade set dat_znepl=@dat_znepl where id_na_sklade=@id_na_sklade";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_na_sklade", DbType.String, id_na_sklade);
            SqlPrikaz.AddInParametr(p, "dat_znepl", DbType.DateTime, dat_znepl);
            SqlPrikaz.ExecuteNonQuery(s, true, p);
        }

        /// <summary>
        /// Imports stock from a spreadsheet in two passes. The first pass validates every data row
        /// and gathers all messages. The second pass runs only if none failed and adds each row to
        /// stock. Rows whose first cell is id_pomucky are headers that reset the attribute column
        /// list for the rows below them.
        /// </summary>
        public static void ImportPomucek(System.IO.Stream stream, String fileName)
        {
            DataTable tab = new Dokument.Excel(stream, fileName).ToDataTable();
            // The first cell of the first row must be id_pomucky, so the file has to open with a
            // header row.
            if (tab.Rows[0][0].ToString() != "id_pomucky")
                throw new Exception(ReadGlobalResource.ZmenaTextu("\n 1 - [%Soubor není validní%]."));

            //kontrola
            String chyba = "";
            // Attribute names come from the header, and data rows are read by position against
            // this list.
            List<String> atributy = NaplnAtributy(tab.Rows[0]);
            // The counter also advances on header rows, so a reported number is the row's 1-based
            // position in the table. For example, an error in the first data row below the opening
            // header reports 2.
            int cislo_radku = 1;
            var skladyList = GetSkladyList();
            foreach (DataRow dr in tab.Rows)
            {
                if (dr[0].ToString().Trim() == "id_pomucky")
                { atributy = NaplnAtributy(dr); cislo_radku++; continue; }
                try
                {
                    // A cell that is empty or not an integer parses to 0, which is passed on as
                    // null.
                    int i; int.TryParse(dr[3].ToString().Trim(), out i);
                    int? id_vel = i == 0 ? null : (int?)i;
                    // int.Parse on the quantity throws for an empty or non-numeric cell. That
                    // exception is caught below like any validation failure and recorded for this
                    // row.
                    ZkontrolujImport(dr[0].ToString().Trim(), dr[1].ToString().Trim(), int.Parse(dr[2].ToString().Trim()), id_vel, dr[4].ToString().Trim(), atributy, skladyList);
                }
                catch (Exception ex)
                {
                    // Messages pile up with their row numbers, for example "\n3 - message", and
                    // are thrown together after the loop.
                    chyba += "\n" + cislo_radku.ToString() + " - " + ex.Message;
                }
                cislo_radku++;
            }
            if (!string.IsNullOrEmpty(chyba))
                throw new Exception(chyba);

            //import
            foreach (DataRow dr in tab.Rows)
            {
                // The second pass tracks headers the same way, so attribute names stay aligned
                // with the columns of the rows below.
                if (dr[0].ToString().Trim() == "id_pomucky")
                { atributy = NaplnAtributy(dr); continue; }

                String id_pomucky = dr[0].ToString().Trim();
                // The warehouse cell may hold a code or a name; here it is resolved to the code.
                String sklad = GetIDSklad(dr[1].ToString().Trim());
                int mnozstvi = int.Parse(dr[2].ToString().Trim());
                decimal cena;
                // An empty price cell means 0. The same price is later passed as both the purchase
                // price and the current price.
                if (!string.IsNullOrEmpty(dr[3].ToString().Trim()))
                { cena = decimal.Parse(dr[3].ToString().Trim()); }
                else
                    cena = 0;
                // A non-integer cell yields 0 through the ternary, and the next line turns 0 into
                // null, so both cases mean no size.
                int ik; bool isik = int.TryParse(dr[4].ToString().Trim(), out ik);
                int? velikost = isik ? int.Parse(dr[4].ToString().Trim()) : 0;
                velikost = (velikost == 0) ? null : (int?)velikost;

                // The note is trimmed and cut to 50 characters, the same limit ZalozitNaSklade
                // applies.
                string pomu_pozn = dr[5].ToString().Trim();
                if (pomu_pozn.Length > 50) pomu_pozn = pomu_pozn.Substring(0, 50);

                List<String> atribHodnoty = new List<String>();
                // Attribute values start at index 6, the seventh column, with one value per header
                // name in header order.
                int sloupec = 6;
                foreach(String atribut in atributy)
                { atribHodnoty.Add(dr[sloupec].ToString().Trim()); sloupec++; }

                // The receipt note records the source file name.
                String pozPrijem = ReadGlobalResource.ZmenaTextu("[%Import ze souboru%]: " + fileName);

                PridejNaSklad(id_pomucky, sklad, mnozstvi, cena, cena, pomu_pozn, velikost, atributy, atribHodnoty, pozPrijem);
            }
        }

        public static int? GetIDVelikosti(string id_pomucky, string hodnota, char? pohlavi = null)
        {
            String sql = "select id_velikosti from pomucky_cis_vel right join pomucky p on p.id_cis_typ = id_cis where hodnota=@hodnota and (pohlavi=@pohlavi or @pohlavi is null) and id_pomucky=@id_pomucky";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_pomucky", DbType.String, id_pomucky.Trim());
            SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, hodnota.Trim());
            // ToString on a char? without a value gives an empty string, which selects the null
            // binding.
            if (string.IsNullOrEmpty(pohlavi.ToString().Trim()))
            { SqlPrikaz.AddInParametr(p, "pohlavi", DbType.String, null); }
            else
            { SqlPrikaz.AddInParametr(p, "pohlavi", DbType.String, pohlavi); }
            DataTable tab = SqlPrikaz.ExecuteCommand(sql, ref p);
            if (tab.Rows.Count < 1) { return null; }
            // id_velikosti comes back as an object and is parsed from its text form.
            return int.Parse(tab.Rows[0][0].ToString().Trim());
        }
        
        /// <summary>
        /// Overload keyed by the catalog type id. A missing sex code defaults to 'v' instead of
        /// matching any sex; 'v' is also what UpdateVelikost falls back to.
        /// </summary>
        public static int? GetIDVelikosti(int aIdCis, string aHodnota, string aPohlavi = null)
        {
            if (aPohlavi == null)
            { aPohlavi = "v"; }
            string s = "SELECT id_velikosti FROM pomucky_cis_vel WHERE hodnota = @hodnota AND id_cis = @id_cis AND pohlavi = @pohlavi";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_cis", DbType.Int32, aIdCis);
            SqlPrikaz.AddInParametr(p, "hodnota", DbType.String, aHodnota.Trim());
            SqlPrikaz.AddInParametr(p, "pohlavi", DbType.String, aPohlavi);
            DataTable tab = SqlPrikaz.ExecuteCommand(s, ref p);
            if (tab.Rows.Count < 1)
                return null;
            return int.Parse(tab.Rows[0][0].ToString().Trim());
        }

        /// <summary>
        /// The ?. operator keeps a null scalar as null instead of throwing on Trim.
        /// </summary>
        public static string GetVelikost(int aIdVelikosti)
        {
            String s = "SELECT hodnota FROM pomucky_cis_vel WHERE id_velikosti = @id_velikosti";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "id_velikosti", DbType.Int32, aIdVelikosti);
            return SqlPrikaz.ExecuteScalarString(s, p)?.Trim();
        }

        /// <summary>
        /// Loose overload for untyped values such as DataRow cells. Any failure in conversion or
        /// lookup, for example DBNull or a non-numeric string, is swallowed, and the method returns
        /// null.
        /// </summary>
        public static string GetVelikost(object aIdVelikosti)
        {
            string velikost = null;
            try
            {
                velikost = GetVelikost(Convert.ToInt32(aIdVelikosti));
            }
            catch
            { }
            return velikost;
        }

        /// <summary>
        /// Turns a warehouse code or name into its code. The parameter variable is reused to hold
        /// the result.
        /// </summary>
        private static String GetIDSklad(String sklad)
        {
            string s = "select sklad from cis_sklad where sklad=@sklad or nazev=@sklad";
            ParametryPrikazu p = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(p, "sklad", DbType.String, sklad.Trim());
            sklad = SqlPrikaz.ExecuteScalarString(s, p);
            return sklad;
        }

        /// <summary>
        /// Adds stock for an existing stock row. It copies the item, prices, note, size and
        /// attribute values from that row. It then calls the full PridejNaSklad overload with the
        /// given warehouse, quantity and receipt note.
        /// </summary>
        private static int PridejNaSklad(int aIdNaSklade, String aIdSklad, int aMnozstvi, String aPoznPrijem = null)
        {
            DataTable tabNaSklade  = Pomucky.GetPomuckuNaSklade(aIdNaSklade);
            List<Pomucky.atribut> atributy = Pomucky.GetAtributyNaSklade(aIdNaSklade);
            
            String pomuckaId = tabNaSklade.Rows[0]["id_pomucky"].ToString().Trim();
            // Database nulls in the price columns become null through GetNullOrData.
            int? cenaPorizeni = GetNullOrData.GetInt32(tabNaSklade.Rows[0]["cena_poriz"]);
            int? cenaAktualni = GetNullOrData.GetInt32(tabNaSklade.Rows[0]["cena_akt"]);
            String pomuckaPozn = tabNaSklade.Rows[0]["pomu_pozn"].ToString().Trim();
            // An empty note becomes null, as in ZalozitNaSklade.
            if (string.IsNullOrEmpty(pomuckaPozn))
                pomuckaPozn = null;
            int? velikostID = GetNullOrData.GetInt32(tabNaSklade.Rows[0]["id_velikosti"]);

            // Names and values go into two parallel lists with matching indexes, the same shape
            // ImportPomucek passes to the full overload.
            List<String> atribNazev = new List<string>();
            List<String> atribHod = new List<string>();
            foreach (Pomucky.atribut at in atributy)
            {
                atribNazev.Add(at.nazev);
                atribHod.Add(at.hodnota);
            }

            return PridejNaSklad(pomuckaId, aIdSklad, aMnozstvi, cenaPorizeni, cenaAktualni, pomuckaPozn, velikostID, atribNazev, atribHod, aPoznPrijem);
        }
    }
}
