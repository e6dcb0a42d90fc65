/*
 * Maintains warehouse stock rows for aids (pomucky_na_sklade) through parameterised SQL. It covers
 * editing a row, resetting its quantity, splitting and merging rows during inventory, moving
 * quantities between warehouses, deleting rows, attributes and warehouses, and granting warehouse
 * access per login or per role. UpdateNaSklade, UpdateMnozstviNaSklade, SpojitPomucky and
 * PrevodPomucky log quantity changes through ZalozPomuckyPrijem with the signed difference, so the
 * receipt history holds deltas, not absolute amounts. Access rows in pristup_sklad are keyed
 * either by a login or by the text "Role č. N". The transfer notification expands both kinds of
 * key into personal numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using AlriDor.Email;
using AlriDor.Pozadavky;
using System.Text;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {
        /// <summary>
        /// Aktualizuje pomůcku na skladě
        /// </summary>
        /// <param name="id_na_sklade">id_na_sklade</param>
        /// <param name="prij_mn">prij_mn</param>
        /// <param name="cena_poriz">cena_poriz</param>
        /// <param name="cena_akt">cena_akt</param>
        /// <param name="pomu_pozn">pomu_pozn</param>
        /// <param name="id_velikosti">id_velikosti</param>
        /// <param name="atributy">atributy</param>
        /// <param name="poznPrijem">nepovinný parametr, pokud je uveden, provede se v případě, že se mění příjem pomůcky na skladě</param>
        /// <returns>ID pomůcky na skladě v databázi</returns> 
        public static int UpdateNaSklade(int id_na_sklade, int? prij_mn, decimal? cena_poriz = null, decimal? cena_akt = null, string pomu_pozn = null,
            int? id_velikosti = null, List<atribut> atributy = null, string poznPrijem = null, bool nullHodnoty = false)
        {
            // Reads the warehouse and aid of the row being edited. dt.Rows[0] is indexed without a
            // check, so a missing id_na_sklade throws here.
            string cmd_text = @"select id_sklad, id_pomucky from pomucky_na_sklade where id_na_sklade=@id_na_sklade";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);
            DataTable dt = SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            // The same par collection keeps growing. After this point it holds id_na_sklade, the
            // trimmed warehouse and aid ids and all new values, and the duplicate search and the
            // final UPDATE both run with it.
            SqlPrikaz.AddInParametr(par, "id_sklad", System.Data.DbType.String, dt.Rows[0]["id_sklad"].ToString().Trim());
            SqlPrikaz.AddInParametr(par, "id_pomucky", System.Data.DbType.String, dt.Rows[0]["id_pomucky"].ToString().Trim());

            // Looks for another valid row (dat_znepl null) of the same aid in the same warehouse
            // with identical prices, note and size. SQL equality with a NULL parameter is never
            // true, so when any of these arguments is null no row can match.
            cmd_text = @"select id_na_sklade from pomucky_na_sklade where id_sklad=@id_sklad and id_pomucky=@id_pomucky and cena_poriz=@cena_poriz and cena_akt=@cena_akt and pomu_pozn=@pomu_pozn and id_velikosti=@id_velikosti and dat_znepl is null";
            // prij_mn is not used by the duplicate search. It is added here because the UPDATE
            // built below reads it from the same par.
            SqlPrikaz.AddInParametr(par, "prij_mn", System.Data.DbType.Int32, prij_mn);
            SqlPrikaz.AddInParametr(par, "cena_poriz", System.Data.DbType.Decimal, cena_poriz);
            SqlPrikaz.AddInParametr(par, "cena_akt", System.Data.DbType.Decimal, cena_akt);
            SqlPrikaz.AddInParametr(par, "pomu_pozn", System.Data.DbType.String, pomu_pozn);
            SqlPrikaz.AddInParametr(par, "id_velikosti", System.Data.DbType.Int32, id_velikosti);
            dt = SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            //atributy s hodnotou
            List<atribut> atributySHodnotou = atributy?.Where(atrib => !string.IsNullOrEmpty(atrib.hodnota)).ToList();

            // If a matching row with a different id exists, its id is returned at once and nothing
            // is written. Without attributes the first such row wins. With attributes, that row's
            // attribute list must equal the non-empty ones passed in, element by element and in
            // the same order.
            foreach (var row in dt.Rows)
            {
                int id = int.Parse(((DataRow)row)["id_na_sklade"].ToString().Trim());
                if (id != id_na_sklade)
                {
                    if (atributy == null)
                    {
                        return id;
                    }
                    else
                    {
                        if (GetAtributyNaSklade(id).SequenceEqual(atributySHodnotou))
                        {
                            return id;
                        }
                    }
                }
            }

            // pokud je předána nějaká hodnota
            if (prij_mn != null || cena_poriz != null || cena_akt != null || pomu_pozn != null || id_velikosti != null)
            {
                string cmd;

                // With nullHodnoty the four columns are overwritten even with null, so a caller
                // can clear them. prij_mn is the exception: the CASE keeps its stored value when
                // @prij_mn is null.
                if (nullHodnoty)
                {
                    cmd = @"
                            UPDATE pomucky_na_sklade
                            SET prij_mn = CASE
                                                WHEN @prij_mn IS NOT NULL THEN @prij_mn
                                                ELSE prij_mn
                                            END,
                                cena_poriz = @cena_poriz,
                                cena_akt = @cena_akt,
                                pomu_pozn = @pomu_pozn,
                                id_velikosti = @id_velikosti
                            WHERE id_na_sklade = @id_na_sklade";
                }
                else
                {
                    // Otherwise the SET list is built only from non-null arguments, each fragment
                    // ending with a comma that the Substring cuts off. Example: only cena_akt=5
                    // gives "UPDATE pomucky_na_sklade SET cena_akt=@cena_akt WHERE
                    // id_na_sklade=@id_na_sklade". The outer condition guarantees at least one
                    // fragment, so the cut never eats into "SET".
                    cmd = "UPDATE pomucky_na_sklade SET";

                    if (prij_mn != null)
                    {
                        cmd += " prij_mn=@prij_mn,";
                    }

                    if (cena_poriz != null)
                    {
                        cmd += " cena_poriz=@cena_poriz,";
                    }
                    if (cena_akt != null)
                    {
                        cmd += " cena_akt=@cena_akt,";
                    }

                    if (pomu_pozn != null)
                    {
                        cmd += " pomu_pozn=@pomu_pozn,";
                    }
                    if (id_velikosti != null)
                    {
                        cmd += " id_velikosti=@id_velikosti,";
                    }

                    cmd = cmd.Substring(0, cmd.Length - 1);
                    cmd += " WHERE id_na_sklade=@id_na_sklade";
                }

                // pokud se u pomůcky mění příjem - provede se záloha o množství o které se příjem změnil
                if (prij_mn != null)
                {
                    // The stored quantity is read before the UPDATE executes. Afterwards it would
                    // already equal prij_mn and the logged delta would be zero. Example: stored
                    // 10, new 7 gives a receipt of -3. .Value throws if the stored prij_mn is
                    // null.
                    int aktPrijMn = GetNullOrData.GetInt32(GetPomuckuNaSklade(id_na_sklade).Rows[0]["prij_mn"]).Value;

                    ZalozPomuckyPrijem(id_na_sklade, (int)prij_mn - aktPrijMn, poznamka: poznPrijem);
                }

                SqlPrikaz.ExecuteNonQuery(cmd, true, par);
            }

            // pokud jsou atributy nebudou to ("")
            if (atributy != null)
            {
                // Every passed attribute goes to ZalozAtributHodnota, including ones with an empty
                // value, which were ignored in the duplicate comparison. The method then returns
                // the edited row's own id.
                foreach (atribut atrib in atributy)
                {
                    ZalozAtributHodnota(atrib.id, id_na_sklade, atrib.hodnota);
                }
            }

            return id_na_sklade;
        }

        /// <summary>
        /// Aktualizuje mnozství na skladě (používá se pro Inventuru, potřebuje přidání příjmu)
        /// </summary>
        public static void UpdateMnozstviNaSklade(int aIdNaSklade, int aPrijMn, string aPoznPrijem = null)
        {
            // Read before the write so the receipt can hold the difference. The (int) cast below
            // throws when the stored quantity is null. Example: stored 12, aPrijMn 9 gives prij_mn
            // 9 and a receipt of -3.
            int? aktPrijMn = GetNullOrData.GetInt32(GetPomuckuNaSklade(aIdNaSklade).Rows[0]["prij_mn"]);

            string cmd =
                "UPDATE pomucky_na_sklade SET prij_mn = @prij_mn WHERE id_na_sklade = @id_na_sklade";

            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_na_sklade", System.Data.DbType.Int32, aIdNaSklade);
            SqlPrikaz.AddInParametr(par, "prij_mn", System.Data.DbType.Int32, aPrijMn);

            // Unlike UpdateNaSklade, this writes unconditionally and calls ZalozPomuckyPrijem even
            // when the delta is 0.
            SqlPrikaz.ExecuteCommand(cmd, true, ref par);

            ZalozPomuckyPrijem(aIdNaSklade, aPrijMn - (int)aktPrijMn, poznamka: aPoznPrijem);
        }

        /// <summary>
        /// Rozdeli pomůcku na skladě na dvy a vrací hodnotu toho nového id_na_sklade. 
        /// </summary>
        public static int RozdelitPomuckuInventura(
            int aIdNaSklade,
            int aPuvodniMnozstvi,
            int aNoveMnozstvi,
            decimal? aCenaPoriz,
            decimal? aCenaAkt,
            string aPoznamka,
            int? aIdVelikosti,
            List<atribut> aAtributy)
        {
            // validace vstupu
            if (aIdNaSklade < 1) throw new Exception(ReadGlobalResource.ZmenaTextu("[%Neplatné ID na skladě%]."));
            // Both quantities must be at least 1. Together with the strict check below, the
            // original row and the new row each end up holding at least one piece.
            if (aPuvodniMnozstvi < 1) throw new Exception(ReadGlobalResource.ZmenaTextu("[%Původní množství musí být větší než 0%]."));
            if (aNoveMnozstvi < 1) throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nové množství musí být větší než 0%]."));

            // načteme pomůcku na skladě
            DataTable dt = GetPomuckuNaSklade(aIdNaSklade);
            if (dt == null || dt.Rows.Count == 0)
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Položka na skladě nenalezena%]."));

            DataRow row = dt.Rows[0];

            // bezpečnostní kontrola – aktuální množství v DB musí odpovídat tomu, co má klient
            int aktualniPrij = GetNullOrData.GetInt32(row["prij_mn"], 0);

            // Compares the quantity the client saw with the one in the database. A concurrent
            // change makes the split fail instead of splitting a stale amount.
            if (aktualniPrij != aPuvodniMnozstvi)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Množství na skladě se změnilo. Obnovte prosím stránku%]."));
            }

            // The new part must be strictly smaller than the stock. Example: stock 10, new 3
            // leaves 7 on the original row, while new 10 is rejected.
            if (aNoveMnozstvi >= aktualniPrij)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nelze rozdělit veškeré nebo větší množství než je na skladě%]."));
            }

            // načtení potřebných hodnot
            string idPomucky = GetNullOrData.GetString(row["id_pomucky"]);
            string skladId = GetNullOrData.GetString(row["id_sklad"]);
            decimal? puvCenaPoriz = GetNullOrData.GetDecimal(row["cena_poriz"]);
            decimal? puvCenaAkt = GetNullOrData.GetDecimal(row["cena_akt"]);
            string puvPoznamka = GetNullOrData.GetString(row["pomu_pozn"]);
            int? puvIdVelikosti = GetNullOrData.GetInt32(row["id_velikosti"]);

            // vypočítání množství pro novou záznam
            int zbytekMnozstvi = aktualniPrij - aNoveMnozstvi;

            // poznámka pro Inventura
            string poznamka = ReadGlobalResource.ZmenaTextu("[%Rozděleno v Inventuře%]");

            // úprava množství na skladě pro existující položku
            UpdateMnozstviNaSklade(aIdNaSklade, zbytekMnozstvi, poznamka);

            // vytvoření nového záznamu pro Inventura
            decimal? noveCenaPoriz = aCenaPoriz ?? puvCenaPoriz;
            decimal? noveCenaAkt = aCenaAkt ?? puvCenaAkt;
            string novaPoznamka = !string.IsNullOrWhiteSpace(aPoznamka) ? aPoznamka : puvPoznamka;
            int? noveIdVelikosti = aIdVelikosti ?? puvIdVelikosti;
            List<atribut> noveAtributy = aAtributy ?? GetAtributyNaSklade(aIdNaSklade);

            int newRecordId = PridejNaSklad(
                idPomucky.Trim(),
                skladId.Trim(),
                aNoveMnozstvi,
                noveCenaPoriz,
                noveCenaAkt,
                novaPoznamka,
                noveIdVelikosti,
                noveAtributy,
                poznamka);

            return newRecordId;
        }

        /// <summary>
        /// Spojne dve položky na skladě, po slošení zůstává zachována druhá pomůcka (id_na), prvá se zneplatní (id_ze)
        /// </summary>
        /// <returns></returns>
        public static void SpojitPomucky(int id_ze, int id_na)
        {
            // Reads the quantity of the row being merged away. This id is concatenated into the
            // SQL text as an int, while the later statements use parameters.
            int mnozstvi = SqlPrikaz.ExecuteScalarInt32(@"
                SELECT prij_mn
                FROM pomucky_na_sklade
                WHERE id_na_sklade = " + id_ze.ToString(), 0);

            // One par serves all four statements, and each statement uses only the names it needs.
            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_na", System.Data.DbType.Int32, id_na);
            SqlPrikaz.AddInParametr(par, "id_ze", System.Data.DbType.Int32, id_ze);
            SqlPrikaz.AddInParametr(par, "mnozstvi", System.Data.DbType.Int32, mnozstvi);
            SqlPrikaz.AddInParametr(par, "datum", System.Data.DbType.DateTime, DateTime.Now.Date);

            // Step order: add the quantity to the target, retire the source with today's date,
            // then move issue records. The source row keeps its prij_mn and is only marked
            // invalid. Example: merging 4 into 10 leaves the target at 14.
            string cmd_text = @"
                UPDATE pomucky_na_sklade
                SET prij_mn = prij_mn + @mnozstvi
                WHERE id_na_sklade=@id_na";

            SqlPrikaz.ExecuteNonQuery(cmd_text, true, par);

            cmd_text = @"
                UPDATE pomucky_na_sklade
                SET dat_znepl = @datum
                WHERE id_na_sklade=@id_ze";

            SqlPrikaz.ExecuteNonQuery(cmd_text, true, par);

            // Issues already returned from the source and not yet redirected get vraceno_na
            // pointing at the target. The row's own id_na_sklade stays as it was.
            cmd_text = @"
                UPDATE pomucky_vydej
                SET vraceno_na=@id_na
                WHERE id_na_sklade=@id_ze
                AND vraceno_na IS NULL
                AND dat_vrac IS NOT NULL";

            SqlPrikaz.ExecuteNonQuery(cmd_text, true, par);

            // Issues still out (no return date) and not cancelled move to the target row.
            // Cancelled means stornovano set to anything other than 'N' in any case.
            cmd_text = @"
                UPDATE pomucky_vydej
                SET id_na_sklade=@id_na
                WHERE id_na_sklade=@id_ze
                AND dat_vrac IS NULL
                AND (stornovano IS NULL OR UPPER(stornovano) = 'N')";

            SqlPrikaz.ExecuteNonQuery(cmd_text, true, par);

            // Two receipts of equal size and opposite sign are written, one per row, so the total
            // across both rows is unchanged.
            ZalozPomuckyPrijem(id_ze, -mnozstvi, poznamka: ReadGlobalResource.ZmenaTextu("[%Sloučení pomůcek v Inventuře%]"));
            ZalozPomuckyPrijem(id_na, mnozstvi, poznamka: ReadGlobalResource.ZmenaTextu("[%Sloučení pomůcek v Inventuře%]"));
        }

        /// <summary>
        /// Returns every column of the row. The table is empty for an unknown id, and several
        /// callers here index Rows[0] without checking.
        /// </summary>
        public static DataTable GetPomuckuNaSklade(int id_na_sklade)
        {
            string cmd =
                "select * from pomucky_na_sklade where id_na_sklade=@id_na_sklade";

            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);

            return SqlPrikaz.ExecuteCommand(cmd, true, ref par);
        }

        public static int ZalozPrevod(string sklad_ze, string sklad_na, DateTime datum_expedice, string uzivatel, string poznamka = null)
        {
            // A note longer than 80 characters is cut to 80. A null or empty note is passed
            // through unchanged.
            if (!string.IsNullOrEmpty(poznamka))
            {
                if (poznamka.Length > 80)
                {
                    poznamka = poznamka.Substring(0, 80);
                }
            }

            // The {0} slot is left for InsertWithSerial, which is given the table and the key
            // column id_prevodu.
            string cmd =
                @"insert into sklady_prevod values({0},@sklad_ze,@sklad_na,@datum_expedice,null,@uzivatel,@poznamka)";

            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "sklad_ze", System.Data.DbType.String, sklad_ze);
            SqlPrikaz.AddInParametr(par, "sklad_na", System.Data.DbType.String, sklad_na);
            SqlPrikaz.AddInParametr(par, "datum_expedice", System.Data.DbType.Date, datum_expedice.Date);
            SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uzivatel);
            SqlPrikaz.AddInParametr(par, "poznamka", System.Data.DbType.String, poznamka);

            int id = SqlPrikaz.InsertWithSerial(cmd, "sklady_prevod", "id_prevodu", true, par);

            // odeslani mailu
            if (Parametry.ParametrCti("PrevodMail") == "a")
            {
                // Recipients are the personal numbers with access to the target warehouse, with
                // role entries expanded by GetPravaNaSkladOSCislo.
                List<decimal> os_cisla = GetPravaNaSkladOSCislo(sklad_na);
                foreach (decimal os_cislo in os_cisla)
                {
                    // Each recipient is tried separately. An exception for one is swallowed and
                    // the loop goes on, so the transfer id is still returned.
                    try
                    {
                        string predmet = ReadGlobalResource.ZmenaTextu("[%Převod mezi sklady%]");
                        string body = ReadGlobalResource.ZmenaTextu("[%Byl expedován převod ze skladu%] " + sklad_ze +
                            " [%na sklad%] " + sklad_na + ". \n");
                        body += ReadGlobalResource.ZmenaTextu("[%Potvrzení přijetí můžete provést v aplikaci KS Portál%].");

                        TMailBody mail_body = new TMailBody(predmet, Globals.OsCisloAktUserNeboZastupovany);
                        mail_body.Detail = body;

                        TMailMessage mail = new TMailMessage(Pracovnik.GetEmailDoPrace(os_cislo), "KS portál: Převod pomůcek mezi sklady",
                            "", VariantaMailu.Info);
                        mail.SetBody(mail_body);
                        mail.Send();
                    }
                    catch
                    {
                    }
                }
            }

            return id;
        }

        public static void PrijmoutPrevod(int id_prevodu)
        {
            // Public wrapper that discards the result of PrijmoutPrevodInt.
            PrijmoutPrevodInt(id_prevodu);
        }

        public static int PrijmoutPrevodInt(int id_prevodu)
        {
            string cmd =
                @"
                SELECT sklad_na, poznamka
                FROM sklady_prevod
                WHERE id_prevodu = @id_prevodu";

            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_prevodu", System.Data.DbType.Int32, id_prevodu);

            string sklad_na = string.Empty;
            // The note always starts with the fixed text and the id, so the empty and "&nbsp;"
            // checks below never match it. In practice only the 80-character cut applies.
            string poznamka =
                ReadGlobalResource.ZmenaTextu("[%Příjem převodu mezi sklady s ID %]") + id_prevodu.ToString() + ".\r\n ";

            // At most one transfer row is read. Its trimmed note is appended after the fixed
            // prefix and the id.
            using (IDataReader reader = SqlPrikaz.ExecuteReader(cmd, par))
            {
                if (reader.Read())
                {
                    sklad_na = reader["sklad_na"].ToString().Trim();
                    poznamka += reader["poznamka"].ToString().Trim();
                }
            }

            if (!(string.IsNullOrEmpty(poznamka) || (poznamka == "&nbsp;")))
            {
                poznamka = poznamka.Length > 80 ? poznamka.Substring(0, 80) : poznamka;
            }
            else
            {
                poznamka = null;
            }

            // A fresh par collection is used for the item query. The first one was bound to the
            // reader.
            par = new ParametryPrikazu();

            cmd =
                @"
                SELECT *
                FROM pomucky_prevod
                WHERE id_sklady_prevod=@id_prevodu";

            SqlPrikaz.AddInParametr(par, "id_prevodu", System.Data.DbType.Int32, id_prevodu);

            DataTable pol_na_sklade = SqlPrikaz.ExecuteCommand(cmd, ref par);

            // Each transfer line passes its source stock id and quantity to PridejNaSklad with the
            // target warehouse and the shared note.
            foreach (DataRow pomucka in pol_na_sklade.Rows)
            {
                int id_na_sklade = int.Parse(pomucka["id_na_sklade"].ToString().Trim());
                int mnozstvi = int.Parse(pomucka["mnozstvi"].ToString().Trim());

                PridejNaSklad(id_na_sklade, sklad_na, mnozstvi, poznamka);
            }

            cmd =
                @"
                UPDATE sklady_prevod
                SET datum_prijeti=@datum_prijeti
                WHERE id_prevodu=@id_prevodu";

            // The acceptance date is set only after all lines have been added. The result of
            // ExecuteNonQuery is what PrijmoutPrevodInt returns.
            SqlPrikaz.AddInParametr(par, "datum_prijeti", System.Data.DbType.DateTime, DateTime.Now.Date);
            SqlPrikaz.AddInParametr(par, "id_prevodu", System.Data.DbType.Int32, id_prevodu);

            return SqlPrikaz.ExecuteNonQuery(cmd, ref par, true);
        }

        public static void PrevodPomucky(int id_sklady_prevod, int id_na_sklade, int mnozstvi, string id_sklad,
            bool vraceni = false, string poznamka = "", bool rozdeleniPrevodu = false)
        {
            // One par serves the stock query, the transfer-line insert and the stock decrease.
            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_sklady_prevod", System.Data.DbType.Int32, id_sklady_prevod);
            SqlPrikaz.AddInParametr(par, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);
            SqlPrikaz.AddInParametr(par, "mnozstvi", System.Data.DbType.Int32, mnozstvi);

            // Returns the stored quantity and the sum of issued, not yet returned pieces. The LEFT
            // JOIN leaves vydano null when nothing is out, and the code maps that to 0.
            string cmd_text =
            @"
                        SELECT prij_mn, vydano
                        FROM pomucky_na_sklade
                        LEFT JOIN
                            (SELECT id_na_sklade AS ids, SUM(mnozstvi) AS vydano
                             FROM pomucky_vydej
                             WHERE dat_vrac IS NULL
                             GROUP BY id_na_sklade) v
                        ON ids = id_na_sklade
                        WHERE id_na_sklade = @id_na_sklade";

            DataTable dt = SqlPrikaz.ExecuteCommand(cmd_text, ref par);
            if (dt.Rows.Count < 1)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Pomůcka neexistuje%]."));
            }
            else
            {
                int? prij = GetNullOrData.GetInt32(dt.Rows[0]["prij_mn"]);
                int? vydano = GetNullOrData.GetInt32(dt.Rows[0]["vydano"]);
                if (vydano == null)
                {
                    vydano = 0;
                }
                // Free quantity equals stock minus pieces currently issued. Example: prij_mn 10
                // with 4 issued gives 6. For a returnable aid, moving 7 fails unless vraceni is
                // set. prij.Value throws if prij_mn is null.
                int lze_vydat = prij.Value - vydano.Value;
                // With rozdeleniPrevodu every check is skipped, as are the stock decrease and the
                // receipt below. Only the pomucky_prevod line is inserted.
                if (!rozdeleniPrevodu)
                {
                    if (prij.Value < mnozstvi)
                    {
                        throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nelze převézt více než je naskladněno%]."));
                    }
                    else
                    {
                        if (JePolozkaVratna(id_na_sklade))
                        {
                            if ((lze_vydat < mnozstvi) && (!vraceni))
                            {
                                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nelze převézt více pomůcek než je na skladě%]."));
                            }
                        }
                        else
                        {
                            if ((prij.Value < mnozstvi) && (!vraceni))
                            {
                                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nelze převézt více pomůcek než je na skladě%]."));
                            }
                        }
                    }
                }
            }

            cmd_text =
            @"
                        INSERT INTO pomucky_prevod
                        VALUES({0},@id_sklady_prevod,@id_na_sklade,@mnozstvi)";

            // The transfer line is recorded before stock is reduced. The target warehouse gets the
            // quantity only later, in PrijmoutPrevodInt.
            SqlPrikaz.InsertWithSerial(cmd_text, "pomucky_prevod", "id_prevodu", true, par);

            if (!rozdeleniPrevodu)
            {
                cmd_text =
                @"
                            UPDATE pomucky_na_sklade
                            SET prij_mn = prij_mn - @mnozstvi
                            WHERE id_na_sklade=@id_na_sklade";

                SqlPrikaz.ExecuteCommand(cmd_text, ref par);
            }

            // The note is built by prefixing. A return ends up as "Vracení na jiný
            // sklad.\r\nPřevod mezi sklady.\r\n" followed by the caller's text, and the whole
            // thing is then cut to 80 characters.
            poznamka = ReadGlobalResource.ZmenaTextu("[%Převod mezi sklady%]") + ".\r\n" + poznamka;

            if (vraceni)
            {
                poznamka = ReadGlobalResource.ZmenaTextu("[%Vracení na jiný sklad%]") + ".\r\n" + poznamka;
            }

            poznamka = poznamka.Length > 80 ? poznamka.Substring(0, 80) : poznamka;

            if (!rozdeleniPrevodu)
            {
                ZalozPomuckyPrijem(id_na_sklade, -mnozstvi, poznamka: poznamka);
            }
        }

        /// <summary>
        /// Attribute values in pomucky_hodnoty are deleted before the stock row they belong to.
        /// Receipts and issue records are not touched here.
        /// </summary>
        public static void DeleteNaSklade(int id_na_sklade)
        {
            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);

            string cmd_text =
                 @"
                DELETE
                FROM pomucky_hodnoty
                WHERE id_na_sklade=@id_na_sklade";

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            cmd_text =
            @"
                DELETE
                FROM pomucky_na_sklade
                WHERE id_na_sklade=@id_na_sklade";

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);
        }

        /// <summary>
        /// Repoints receipts, transfer lines and return targets from stare_id to nove_id.
        /// pomucky_vydej.id_na_sklade itself is not changed, only vraceno_na.
        /// </summary>
        private static void UpdateTabulek(int stare_id, int nove_id)
        {
            string cmd_text =
            @"
                            UPDATE pomucky_prijem
                            SET id_na_sklade=@nove_id
                            WHERE id_na_sklade=@stare_id";

            ParametryPrikazu par = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(par, "stare_id", System.Data.DbType.Int32, stare_id);
            SqlPrikaz.AddInParametr(par, "nove_id", System.Data.DbType.Int32, nove_id);

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            cmd_text =
            @"
                    UPDATE pomucky_prevod
                    SET id_na_sklade=@nove_id
                    WHERE id_na_sklade=@stare_id";

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            cmd_text =
            @"
                    UPDATE pomucky_vydej
                    SET vraceno_na=@nove_id
                    WHERE vraceno_na=@stare_id";

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);
        }

        public static void DeleteAtribut(string aIdPomucky, string aNazev)
        {
            // An unknown attribute name is not an error; the method simply returns.
            int? idAtributu = GetIdAtributu(aIdPomucky, aNazev);
            if (idAtributu == null)
            {
                //není co mazat
                return;
            }

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "idAtributu", System.Data.DbType.Int32, idAtributu);

            // Deletion is refused while any stock row still holds a value for this attribute.
            // ExecuteScalar's result is cast straight to int.
            int pouzito = (int)SqlPrikaz.ExecuteScalar(
                @"
                SELECT COUNT(*)
                FROM pomucky_hodnoty
                WHERE id_atributu = @idAtributu", ref par);

            if (pouzito > 0)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Na skladě máte pomůcky s atributem, který chcete smazat. Atribut%] " +
                    aNazev + " [%nemůže být smazán%]."));
            }

            SqlPrikaz.ExecuteCommand(
               @"
                DELETE
                FROM pomucky_atribut
                WHERE id_atributu = @idAtributu", ref par);
        }

        public static void ZalozSklad(string id, string nazev)
        {
            // An id over 10 characters is rejected, while a name over 30 is silently shortened.
            if (id.Length > 10)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%ID skladu je příliš dlouhé. Maximální počet znaků je 10%]."));
            }

            if (nazev.Length > 30)
            {
                nazev = nazev.Substring(0, 30);
            }

            // VALUES has no column list, so id and name fill cis_sklad's columns in table order.
            string cmd_text =
            @"
                INSERT
                INTO cis_sklad
                VALUES(@sklad,@nazev)";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "sklad", System.Data.DbType.String, id);
            SqlPrikaz.AddInParametr(par, "nazev", System.Data.DbType.String, nazev);

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);
        }

        public static void DeleteSklad(string id)
        {
            // GetPomuckyNaSklade decides which rows count as still held. Any row it returns blocks
            // the deletion.
            DataTable dt = GetPomuckyNaSklade(id);

            if (dt.Rows.Count > 0)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Sklad%] " + id + "[% není možné smazat, jsou na něm stále vedeny pomůcky. " +
                    "Tyto pomůcky zneplatněte, převeďte nebo vymažte. Poté bude možné sklad smazat%]."));
            }

            string cmd_text =
            @"
                DELETE
                FROM cis_sklad
                WHERE sklad=@sklad";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "sklad", System.Data.DbType.String, id);

            // The warehouse row is removed first, then every access entry for it in pristup_sklad.
            SqlPrikaz.ExecuteCommand(cmd_text, ref par);

            cmd_text =
            @"
                DELETE
                FROM pristup_sklad
                WHERE sklad=@sklad";

            SqlPrikaz.ExecuteCommand(cmd_text, ref par);
        }

        public static void ZalozPravaNaSklad(string sklad, string uzivatel, bool pristup = true)
        {
            // Access is stored as 1 or 0. The select below decides between inserting a new row and
            // updating the existing one for this warehouse and login.
            int pris = pristup ? 1 : 0;

            string cmd_trans =
            @"
                SELECT pristup
                FROM pristup_sklad
                WHERE
                    sklad=@sklad
                    AND
                    uzivatel=@uzivatel";

            // The same three parameters serve the select, the insert and the update.
            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "sklad", System.Data.DbType.String, sklad);
            SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uzivatel);
            SqlPrikaz.AddInParametr(par, "pristup", System.Data.DbType.Int32, pris);

            DataTable dt = SqlPrikaz.ExecuteCommand(cmd_trans, ref par);
            if (dt.Rows.Count < 1)
            {
                SqlPrikaz.ExecuteCommand(
                @"
                    INSERT
                    INTO pristup_sklad (uzivatel, sklad, pristup)
                    VALUES(@uzivatel,@sklad,@pristup)",
                     ref par);
            }
            else
            {
                SqlPrikaz.ExecuteCommand(
                @"
                    UPDATE pristup_sklad
                    SET pristup=@pristup
                    WHERE
                        sklad=@sklad
                        AND
                        uzivatel=@uzivatel",
                     ref par);
            }
        }

        public static void ZalozPravaNaSklad(string sklad, int role, bool pristup = true)
        {
            // Rights for a role are stored under the pseudo-login "Role č. " followed by the role
            // number. GetPravaNaSkladOSCislo recognises that prefix.
            ZalozPravaNaSklad(sklad, "Role č. " + role.ToString(), pristup);
        }

        public static void ZalozPravaNaSklad(string sklad, decimal os_cislo, bool pristup = true)
        {
            // The personal number is turned into a login through SpravaUziv before storing.
            ZalozPravaNaSklad(sklad, SpravaUziv.UzivatelPodleOsobnihoCisla(os_cislo), pristup);
        }

        public static bool GetPravaNaSklad(string sklad, string uzivatel)
        {
            string cmd_text =
            @"
                SELECT pristup
                FROM pristup_sklad
                WHERE
                    sklad=@sklad
                    AND
                    uzivatel=@uzivatel";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "sklad", System.Data.DbType.String, sklad);
            SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uzivatel);

            DataTable dt = SqlPrikaz.ExecuteCommand(cmd_text, ref par);
            if (dt.Rows.Count < 1)
            {
                return false;
            }
            else
            {
                // No row means no access. Otherwise access is granted only when the stored value
                // parses to 1, and a non-numeric value makes int.Parse throw.
                return int.Parse(dt.Rows[0][0].ToString().Trim()) == 1;
            }
        }

        public static bool GetPravaNaSklad(string sklad, int role)
        {
            return GetPravaNaSklad(sklad, "Role č. " + role.ToString());
        }

        private static List<string> GetPravaNaSklad(string sklad)
        {
            // Lists distinct logins and role keys that hold access 1 to the trimmed warehouse id.
            string cmd =
            @"
                SELECT DISTINCT uzivatel
                FROM pristup_sklad
                WHERE sklad = @sklad
                AND pristup = 1";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "sklad", System.Data.DbType.String, sklad.Trim());

            return SqlPrikaz.ExecuteScalarList<string>(cmd, null, ref par, true);
        }

        private static List<decimal> GetPravaNaSkladOSCislo(string sklad)
        {
            List<string> list_uzivatelu = GetPravaNaSklad(sklad);

            List<string> filted_uziv = new List<string>();

            // Role keys are expanded into the logins of users holding that role now. Example:
            // entries "A" and "Role č. 5", where role 5 holds A and B, yield logins A and B.
            foreach (string login in list_uzivatelu)
            {
                if (!filted_uziv.Contains(login))
                {
                    if (!login.Contains("Role č. "))
                    {
                        filted_uziv.Add(login);
                    }
                    else
                    {
                        // A role key that fails to parse, or whose member lookup throws, is
                        // skipped without affecting the other entries.
                        try
                        {
                            int id_skupiny = int.Parse(login.Replace("Role č. ", "").Trim());
                            AlriDor.Prava.PortalUsers p_u = new AlriDor.Prava.PortalUsers();
                            DataTable uziv_os_cisla = p_u.GetAllUsersWithRoleMark(id_skupiny, DateTime.Now);
                            foreach (DataRow row in uziv_os_cisla.Rows)
                            {
                                if (!filted_uziv.Contains(row["login"].ToString().Trim()))
                                {
                                    filted_uziv.Add(row["login"].ToString().Trim());
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            List<decimal> os_cisla = new List<decimal>();
            foreach (string uziv in filted_uziv)
            {
                // Each login is mapped to a personal number, and duplicates are dropped. A login
                // whose lookup throws is left out of the result.
                try
                {
                    decimal os_cislo = SpravaUziv.OsCisloUzivatele(uziv);
                    if (!os_cisla.Contains(os_cislo))
                    {
                        os_cisla.Add(os_cislo);
                    }
                }
                catch
                {
                }
            }

            return os_cisla;
        }
    }
}
