/*
 * Handles the issue-and-return lifecycle of items (pomůcky) against the pomucky_* tables. It
 * cancels or returns an issue, lists stock available without entitlement, and builds an employee's
 * issue history with a computed status. It also confirms receipt, deletes entitlements, finds a
 * matching stock row, derives entitlements from workplace attributes and issues an item to every
 * employment relation of a workplace. All database access goes through SqlPrikaz with a
 * ParametryPrikazu set, and several methods reuse one set across successive commands, so later
 * statements still see earlier parameters such as @id_vydeje. Stock movements are delegated to
 * ZalozPomuckyPrijem, RozdelPomucku, ZalozPrevod, PrevodPomucky and VydejZamestnanci, and
 * user-facing text passes through ReadGlobalResource.ZmenaTextu.
 */
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Systemizace;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using AlriDor.Obecne;

namespace AlriDor.Personal
{
    public partial class Pomucky
    {
        /// <summary>
        /// Označí výdej v databázi jako stornovaný a zároveň ho vrátí na sklad, pokud je to možné
        /// </summary>
        /// <param name="id_vydeje">ID výdeje, který má být stornován</param>
        /// <param name="datum">Datum, ke kterému se má stornování provést. Pokud datum není zadáno jako parametr, uloží se aktuální datum</param>
        public static void StornujVydej(int id_vydeje, DateTime? datum = null)
        {

            // When no date is given, the current time serves both as the cancellation moment and
            // as dat_vrac, so the cancelled issue no longer passes VratitPomucku's dat_vrac IS
            // NULL filter.
            if (datum == null)
            {
                datum = DateTime.Now;
            }

            // Cancelling sets stornovano to 'a' and fills dat_vrac; GetHistorieVydanych reads
            // stornovano 'a' as the Stornováno status and checks it before any other status.
            string sql = @"
                UPDATE pomucky_vydej
                SET stornovano='a', dat_vrac=@datum
                WHERE id_vydeje=@id_vydeje";
            // This parameter set is reused by the SELECT and the stock UPDATE below, so @id_vydeje
            // stays bound for them.
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "id_vydeje", System.Data.DbType.Int32, id_vydeje);
            SqlPrikaz.AddInParametr(prikaz, "datum", System.Data.DbType.DateTime, datum);
            SqlPrikaz.ExecuteCommand(sql, ref prikaz);

            //Test, zda je pomůcka vratná
            DataRow vrat_test = SqlPrikaz.ExecuteCommand(@"
                SELECT mnozstvi, vracet, vyd.id_na_sklade
                FROM pomucky_vydej vyd
                LEFT JOIN pomucky_na_sklade skl ON skl.id_na_sklade = vyd.id_na_sklade
                LEFT JOIN pomucky pom ON pom.id_pomucky = skl.id_pomucky
                WHERE id_vydeje = @id_vydeje", 
                true, ref prikaz).Rows[0];
            // The SELECT takes Rows[0], so an id_vydeje with no issue row throws before this
            // point. Only items with vracet 'n' get stock back here: GetKVydejiBezNaroku reads the
            // stock of such items straight from prij_mn, while for other items it computes stock
            // as prij_mn minus the issued count, so nothing is changed for them.
            if (vrat_test["vracet"].ToString().Trim() == "n")
            {
                int id_na_sklade = int.Parse(vrat_test["id_na_sklade"].ToString().Trim());
                int mnozstvi = int.Parse(vrat_test["mnozstvi"].ToString().Trim());

                // Example: with prij_mn 10 and a cancelled issue of 2 pieces, prij_mn becomes 12.
                string vracen = "update pomucky_na_sklade set prij_mn = prij_mn + @mnozstvi where id_na_sklade=@id_na_sklade";

                // The set already holds @id_vydeje and @datum; these two are added alongside them.
                SqlPrikaz.AddInParametr(prikaz, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);
                SqlPrikaz.AddInParametr(prikaz, "mnozstvi", System.Data.DbType.Int32, mnozstvi);
                SqlPrikaz.ExecuteCommand(vracen, true, ref prikaz);

                // A receipt record without a date is created for the added quantity, labelled with
                // the cancellation text.
                ZalozPomuckyPrijem(id_na_sklade, mnozstvi, null, ReadGlobalResource.ZmenaTextu("[%Stornování výdeje bez vracení%]"));
            }
        }

        /// <summary>
        /// Založí navrácení výdeje do databáze, případně založí převod pomůcek
        /// </summary>
        /// <param name="id_vydeje">Id výdeje, osobní číslo zaměstnance se vezme z výpisu výdejů</param>
        public static void VratitPomucku(int id_vydeje, string naSklad = null, decimal? cena = null, string pomu_pozn = null)
        {
            // Only issues with dat_vrac still empty are found, so an issue that was already
            // returned or cancelled (StornujVydej also sets dat_vrac) leads to the exception
            // below.
            string sql = @"
                SELECT skl.id_na_sklade, id_sklad, cena_akt, pomu_pozn, mnozstvi, vracet, poznamka, nazev
                FROM pomucky_vydej vyd
                LEFT JOIN pomucky_na_sklade skl ON skl.id_na_sklade = vyd.id_na_sklade
                LEFT JOIN pomucky pom ON skl.id_pomucky = pom.id_pomucky
                WHERE dat_vrac IS NULL AND id_vydeje = @id_vydeje";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "id_vydeje", System.Data.DbType.Int32, id_vydeje);
            DataTable tab_pomucky = SqlPrikaz.ExecuteCommand(sql, ref prikaz);

            if (tab_pomucky.Rows.Count < 1)
            {
                throw new Exception(ReadGlobalResource.ZmenaTextu("[%Nepodařilo se najít vydanou pomůcku%]. id_vydeje = " + id_vydeje));
            }
            // sklad is the warehouse of the issued stock row; it decides below whether the return
            // is a plain receipt or a transfer.
            string sklad = tab_pomucky.Rows[0]["id_sklad"].ToString().Trim();
            // ToString on a database null gives an empty string, so a missing note arrives here as
            // "".
            string poznamka = tab_pomucky.Rows[0]["poznamka"].ToString().Trim();
            if (string.IsNullOrEmpty(poznamka))
            {
                poznamka = "";
            }
            // mnozstvi is the whole issued quantity; the return always takes back all of it.
            int id_na_sklade = int.Parse(tab_pomucky.Rows[0]["id_na_sklade"].ToString().Trim());
            int mnozstvi = int.Parse(tab_pomucky.Rows[0]["mnozstvi"].ToString().Trim());

            //Rozdelení pomůcky v případě změny ceny nebo poznámky
            if (cena != null || !string.IsNullOrEmpty(pomu_pozn))
            {
               // When a new price or note is given, RozdelPomucku is given the issued quantity
               // with those values, and the id it returns is used for the receipt or transfer
               // below.
               id_na_sklade = RozdelPomucku(id_na_sklade, mnozstvi, null, cena, null, pomu_pozn);

               //Aktualizace pomůcky ve výdeji, pokud došlo k rozdělení skladové pomůcky
                string sql_update = @"
                    UPDATE pomucky_vydej
                    SET id_na_sklade=@id_na_sklade
                    WHERE id_vydeje=@id_vydeje";
                // The issue row is repointed to the id returned by RozdelPomucku; prikaz still
                // carries @id_vydeje from the first query.
                SqlPrikaz.AddInParametr(prikaz, "id_na_sklade", System.Data.DbType.Int32, id_na_sklade);
                SqlPrikaz.ExecuteCommand(sql_update, ref prikaz);
            }

            // The marker "&nbsp;" counts as no note, so it is not carried into the return text.
            if (string.IsNullOrEmpty(poznamka) || poznamka == "&nbsp;")
            {
                poznamka = null;
            }

            //Doplnění informací o vracení pomůcky do poznámky
            string prijmeni = "";
            string jmeno = "";
            // The returner's name is taken from the logged-in user's Globals.OsCislo, not from the
            // employee on the issue.
            Funkce.Pracovnik.CeleJmeno(Globals.OsCislo, ref prijmeni, ref jmeno);
            // Surname plus at most three letters of the first name, e.g. prijmeni "Abc" and jmeno
            // "Defgh" give "Abc Def", while jmeno "De" gives "Abc De".
            string vratil = prijmeni + " " + jmeno.Substring(0, Math.Min(3, jmeno.Length));
            string uzivatel = Globals.User;
            // An existing note is kept and the returner appended after a semicolon, e.g.
            // "poškozeno" becomes "poškozeno; Vrátil: Abc Def.".
            if (!string.IsNullOrEmpty(poznamka))
            {
                poznamka += "; Vrátil: " + vratil + ".";
            }
            else
            {
                poznamka = "Vrátil: " + vratil + ".";
            }

            // The receipt note is cut to 80 characters; the issue row later gets a tighter
            // 50-character cut of this same text.
            if (poznamka.Length > 80)
            {
                poznamka = poznamka.Substring(0, 80);
            }
            // A transfer happens only when a target warehouse is given and differs from the stock
            // row's warehouse; an empty or equal naSklad falls through to the plain receipt.
            if (!string.IsNullOrEmpty(naSklad) && naSklad != sklad)
            {
                //Pokud se pomůcka nemá vracet, je u ní možnost ukončení. Pokud se má ukončit a je to na jiný sklad, bude to odchytnuto z předchozí větve (není na daném skladě a nelze jí vrátit na jiný sklad)
                if (tab_pomucky.Rows[0]["vracet"].ToString().Trim() != "j")    
                {
                    throw new Exception(
                        ReadGlobalResource.ZmenaTextu("[%Pomůcku%] ") +
                        tab_pomucky.Rows[0]["nazev"].ToString().Trim()
                        + ReadGlobalResource.ZmenaTextu(" [%není možné vrátit, nebo může být vrácena pouze na sklad  %]") 
                        + sklad);
                }
                // A transfer from the original warehouse to naSklad is created with the returner
                // in its text, and the whole quantity of id_na_sklade is moved on it; this branch
                // creates no receipt here.
                int id_prevod = ZalozPrevod(sklad,naSklad,DateTime.Now,uzivatel, ReadGlobalResource.ZmenaTextu("[%Vracení na jiný sklad%] od zam. " + vratil + "."));
                PrevodPomucky(id_prevod, id_na_sklade, mnozstvi, naSklad, true, "", false);
            }
            else
            {
                // A same-warehouse return is recorded as a receipt dated now, carrying the note
                // built above.
                ZalozPomuckyPrijem(id_na_sklade, mnozstvi, DateTime.Now, poznamka);
            }

            //Aktualizace výdeje v tabulce pomucky_vydej
            if (poznamka.Length > 50)
            {
                poznamka = poznamka.Substring(0, 50);
            }
            string sql_vydej = @"
                UPDATE pomucky_vydej
                SET dat_vrac=@datum, poznamka=@poznamka
                WHERE id_vydeje=@id_vydeje";
            // Filling dat_vrac marks the issue as returned; GetHistorieVydanych then shows it as
            // Vráceno for returnable items.
            SqlPrikaz.AddInParametr(prikaz, "datum", System.Data.DbType.DateTime, DateTime.Now);
            SqlPrikaz.AddInParametr(prikaz, "poznamka", System.Data.DbType.String, poznamka);
            SqlPrikaz.ExecuteCommand(sql_vydej, ref prikaz);
        }

        /// <summary>
        /// Lists stock rows with no dat_znepl in the warehouses from GetSkladyList, each with a
        /// computed skladem quantity and a joined attribute text; with aPouzeSkladem, rows with
        /// nothing in stock are dropped.
        /// </summary>
        public static System.Data.DataTable GetKVydejiBezNaroku(bool aPouzeSkladem)
        {
            string sql = @"
                SELECT s.id_pomucky, nazev, id_sklad, id_na_sklade, cena_akt, hodnota AS velikost, pohlavi, pomu_pozn, prij_mn
                FROM pomucky_na_sklade s
                LEFT JOIN pomucky p ON p.id_pomucky = s.id_pomucky
                LEFT JOIN pomucky_cis_vel v ON v.id_velikosti = s.id_velikosti
                WHERE dat_znepl IS NULL";
            List<string> skladyList = GetSkladyList();
            ParametryPrikazu prikaz = new ParametryPrikazu();
            // Each warehouse gets its own parameter, so three warehouses produce "id_sklad IN
            // (@sklad0,@sklad1,@sklad2)".
            if (skladyList.Count > 0)
            {
                List<string> parametrySkladu = new List<string>();
                for (int i = 0; i < skladyList.Count; i++)
                {
                    SqlPrikaz.AddInParametr(prikaz, "sklad" + i, System.Data.DbType.String, skladyList[i]);
                    parametrySkladu.Add("@sklad" + i);
                }
                sql += " AND id_sklad IN (" + string.Join(",", parametrySkladu) + ")";
            }
            else
            {
                // With no warehouses an empty IN () list would not be valid SQL, so a fixed
                // literal comparison takes its place.
                sql += " AND id_sklad = 'neexistuje'";
            }
            
            sql += " ORDER BY id_pomucky, id_sklad";

            System.Data.DataTable tabSklad = SqlPrikaz.ExecuteCommand(sql, ref prikaz);
            tabSklad.Columns.Add("atributy");
            tabSklad.Columns.Add("skladem", typeof(int));
            foreach (System.Data.DataRow row in tabSklad.Rows)
            {
                string id_pomucky = row["id_pomucky"].ToString().Trim();
                // The direct casts expect id_na_sklade and prij_mn to come back as int; a null or
                // another numeric type throws here.
                int id_na_sklade = (int)row["id_na_sklade"];
                int prij_mn = (int)row["prij_mn"];
                int vydano = GetPocetVydanych(id_na_sklade);

                // Returnable items count as prij_mn minus the issued count, e.g. 10 received and 3
                // issued give 7; for non-returnable items prij_mn alone is the stock.
                row["skladem"] = Pomucky.JePolozkaVratna(id_pomucky) ? prij_mn - vydano : prij_mn;

                // AcceptChanges after the loop drops the rows marked by Delete and commits the
                // computed columns.
                if ((int)row["skladem"] < 1 && aPouzeSkladem)
                {
                    row.Delete();
                }
                else
                {
                    // Non-empty attribute values are joined with ", " and the trailing separator
                    // is cut, e.g. "XL", "" and "modrá" give "XL, modrá".
                    string atributy = "";
                    List<atribut> listatributu = GetAtributyNaSklade(int.Parse(row["id_na_sklade"].ToString().Trim()));
                    foreach (var item in listatributu)
                    {
                        if (!string.IsNullOrEmpty(item.hodnota))
                        {
                            atributy += item.hodnota + ", ";
                        }
                    }
                    if (!string.IsNullOrEmpty(atributy))
                    {
                        atributy = atributy.Substring(0, atributy.Length - 2);
                    }
                    row["atributy"] = atributy; 
                }
            }
            tabSklad.AcceptChanges();
            return tabSklad;
        }

        /// <summary>
        /// Builds an employee's issue history, newest first, replacing narok_podle and vracet with
        /// display text and adding a computed stav column.
        /// </summary>
        public static System.Data.DataTable GetHistorieVydanych(decimal aOsCislo)
        {
            string sql = @"
                SELECT s.id_pomucky, v.id_na_sklade, nazev, v.mnozstvi, narok_podle, dat_vydeje, dat_vrac, stornovano, v.id_narok, n.id_narok id_n, n.perioda, vracet, prevedeno, v.cas_potvrzeno, v.id_vydeje
                FROM pomucky_vydej v
                LEFT OUTER JOIN pomucky_na_sklade s on s.id_na_sklade = v.id_na_sklade
                LEFT OUTER JOIN pomucky p on p.id_pomucky = s.id_pomucky
                LEFT OUTER JOIN pomucky_narok n on n.id_narok = v.id_narok
                WHERE v.os_cislo = @os_cislo
                ORDER BY dat_vydeje desc";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "os_cislo", System.Data.DbType.Decimal, aOsCislo);
            // dat_vydeje and dat_vrac are requested as DateTime columns so the period arithmetic
            // below works on dates rather than text.
            DataColumn[] columns =  {
                            new DataColumn("dat_vydeje", typeof(DateTime)),
                            new DataColumn("dat_vrac", typeof(DateTime))
                          };
            System.Data.DataTable tabVydane = SqlPrikaz.ExecuteCommand(sql,columns,true, ref prikaz);
            tabVydane.Columns.Add("stav");
            // The parameter pomucky_zpusper for the current period sets the unit of an entitlement
            // period: "m" counts months, any other value counts days.
            string perioda = Funkce.Parametr_cti.Get("pomucky_zpusper", Globals.AktObdobi);
            foreach (System.Data.DataRow row in tabVydane.Rows)
            {
                // An empty narok_podle means an issue without entitlement, "o" a personal
                // exception, and any other value the workplace.
                string narok_podle = Data.GetNullOrData.GetString(row["narok_podle"]);
                if (string.IsNullOrEmpty(narok_podle))
                {
                    row["narok_podle"] = ReadGlobalResource.ZmenaTextu("[%Bez nároku%]");
                }
                else if (narok_podle == "o")
                {
                    row["narok_podle"] = ReadGlobalResource.ZmenaTextu("[%Os. výjimka%]");
                }
                else
                {
                    row["narok_podle"] = ReadGlobalResource.ZmenaTextu("[%Prac. místa%]");
                }
                DateTime? datum_vydani = Data.GetNullOrData.GetDateTime(row["dat_vydeje"]);
                DateTime? datum_vraceni = Data.GetNullOrData.GetDateTime(row["dat_vrac"]);
                bool stornovano = Data.GetNullOrData.GetString(row["stornovano"]) == "a";
                // prevedeno counts as set whenever the column holds any integer, including 0.
                bool prevedeno = Data.GetNullOrData.GetInt32(row["prevedeno"]) != null;
                int? perioda_narok = Data.GetNullOrData.GetInt32(row["perioda"]);
                // vracet is true for anything other than "n", including null, so items with no
                // setting are treated as returnable.
                bool vracet = Data.GetNullOrData.GetString(row["vracet"]) != "n";
                bool vraceno = datum_vraceni != null;
                // End of life starts equal to "returned"; only for non-returnable items with both
                // an issue date and a period is it recomputed from the calendar.
                bool konec_zivotnosti = vraceno;
                if (datum_vydani != null && perioda_narok != null && vracet == false)
                {
                    // Example: with period 12, month mode reaches end of life once twelve months
                    // have passed since issue, day mode after twelve days.
                    if (perioda == "m")
                    {
                        konec_zivotnosti = (DateTime)datum_vydani.Value.AddMonths((int)perioda_narok) < DateTime.Now;
                    }
                    else
                    {
                        konec_zivotnosti = (DateTime)datum_vydani.Value.AddDays((int)perioda_narok) < DateTime.Now;
                    }
                }

                // id_n is empty when the join to pomucky_narok found no row, so an issue whose
                // entitlement row is gone differs from it and, for a returnable item still out,
                // asks for return; an issue with no id_narok has both empty and is not affected.
                string id_narok = row["id_narok"].ToString().Trim();
                string id_n = row["id_n"].ToString().Trim();
                // Statuses are checked in priority order: cancelled, transferred, returned, end of
                // life, entitlement ended, issued. Every combination of the flags reaches one of
                // them, so stav is always filled.
                if (stornovano)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Stornováno%]");
                }
                else if (prevedeno)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Převedeno%]");
                }
                else if (vracet && vraceno)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Vráceno%]");
                }
                else if (!vracet && konec_zivotnosti)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Konec životnosti%]");
                }
                else if (id_narok != id_n && vracet && !konec_zivotnosti)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Nárok ukončen. Vraťte prosím pomůcku.%]");
                }
                else if (!konec_zivotnosti)
                {
                    row["stav"] = ReadGlobalResource.ZmenaTextu("[%Vydáno%]");
                }

                // vracet is overwritten with Ano or Ne only after the status is computed, because
                // the status logic reads its raw "n" value.
                row["vracet"] = Data.GetNullOrData.GetString(row["vracet"]) != "n" ? ReadGlobalResource.ZmenaTextu("[%Ano%]") : ReadGlobalResource.ZmenaTextu("[%Ne%]");
            }

            return tabVydane;
        }

        /// <summary>
        /// Potvrdí příjem vydané pomůcky (uloží čas potvrzení)
        /// </summary>
        public static int PotvrditPrijemPomucky(int idVydeje)
        {
            // Only negative ids are rejected; 0 passes and is handed to the UPDATE like any other
            // id.
            if (idVydeje < 0)
            {
                throw new ArgumentException(ReadGlobalResource.ZmenaTextu("[%Neplatné ID výdeje%]"));
            }
            string sql = @"
                UPDATE pomucky_vydej
                SET cas_potvrzeno = @casPotvrzeni
                WHERE id_vydeje = @idVydeje";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            // The confirmation time is stored as the string produced by
            // F_DateTime.DateTimeToString17, not as a DateTime parameter.
            SqlPrikaz.AddInParametr(prikaz, "casPotvrzeni", DbType.String, F_DateTime.DateTimeToString17(DateTime.Now));
            SqlPrikaz.AddInParametr(prikaz, "idVydeje", DbType.Int32, idVydeje);

            return SqlPrikaz.ExecuteNonQuery(sql, ref prikaz, true);
        }

        /// <summary>
        /// Deletes entitlement rows identified by item, employee number and employment relation
        /// number; the item id is trimmed before binding.
        /// </summary>
        public static void DeleteNarok(string id_pomucky, decimal os_cislo, int cislo_pom)
        {
            string sql = "DELETE FROM pomucky_narok WHERE id_pomucky = @id_pomucky AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "os_cislo", System.Data.DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(prikaz, "cislo_pom", System.Data.DbType.Int32, cislo_pom);
            SqlPrikaz.AddInParametr(prikaz, "id_pomucky", System.Data.DbType.String, id_pomucky.Trim());
            SqlPrikaz.ExecuteCommand(sql, true, ref prikaz);
        }

        /// <summary>
        /// Deletes one entitlement by its id and returns what ExecuteNonQuery returns for that
        /// DELETE.
        /// </summary>
        public static int DeleteNarok(int id_narok)
        {
            string sql = @"
                DELETE 
                FROM pomucky_narok
                WHERE id_narok = @id_narok";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "id_narok", System.Data.DbType.Int32, id_narok);
            
            return SqlPrikaz.ExecuteNonQuery(sql, ref prikaz, true);
        }

        /// <summary>
        /// Metoda vrátí id první pomůcky na skladu (nebo vůbec) vyhovuje zadaným parametrům, v případě že se na skladě nenachází, vrátí NULL
        /// </summary>
        /// <param name="aCenaPoriz">Parametr je volitelný</param>
        /// <param name="aCenaAkt">Parametr je volitelný</param>
        public static int? GetIdNaSklade(string aIdPomucky, string aSklad, decimal? aCenaPoriz, decimal? aCenaAkt, string aPoznamka, int? aIdVelikosti, List<atribut> aAtributy)
        {
            //-------------POM_sklad------------------------
            string sql = "SELECT * FROM pomucky_na_sklade WHERE dat_znepl IS NULL AND id_pomucky = @id_pomucky AND id_sklad = @sklad";
            // The two price filters are added only when a value is given, so a null price matches
            // any price; both parameters are bound either way. Note and size are always compared.
            if (aCenaPoriz.HasValue)
            { 
                sql += " AND cena_poriz = @cena_poriz";
            }
            if (aCenaAkt.HasValue)
            {
                sql += " AND cena_akt = @cena_akt";
            }
            sql += " AND pomu_pozn = @pomu_pozn";
            sql += " AND id_velikosti = @id_velikosti";

            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "id_pomucky", System.Data.DbType.String, aIdPomucky);
            SqlPrikaz.AddInParametr(prikaz, "sklad", System.Data.DbType.String, aSklad);
            SqlPrikaz.AddInParametr(prikaz, "cena_poriz", System.Data.DbType.Decimal, aCenaPoriz);
            SqlPrikaz.AddInParametr(prikaz, "cena_akt", System.Data.DbType.Decimal, aCenaAkt);
            SqlPrikaz.AddInParametr(prikaz, "pomu_pozn", System.Data.DbType.String, aPoznamka);
            SqlPrikaz.AddInParametr(prikaz, "id_velikosti", System.Data.DbType.Int32, aIdVelikosti);
            

            // Several stock rows can match these columns; the attribute comparison below chooses
            // among them.
            System.Data.DataTable tabPriject = SqlPrikaz.ExecuteCommand(sql, true, ref prikaz);
            if (tabPriject.Rows.Count < 1)
            {
                return null;
            }
            //-------------Atributy-------------------------
            foreach (System.Data.DataRow rowPriject in tabPriject.Rows)
            {
                int id_na_sklade = int.Parse(rowPriject["id_na_sklade"].ToString().Trim());
                List<atribut> atributy = GetAtributyNaSklade(id_na_sklade);
                // The first row whose attribute list JeEkvivalentni to aAtributy wins; if none
                // does, null is returned even though rows matched the columns.
                if (aAtributy.JeEkvivalentni(atributy))
                { 
                    return id_na_sklade;
                }
            }
            return null;
        }

        public static void PotvrditVelikosti(decimal os_cislo)
        {
            // Confirms every size-bound entitlement of the employee at once by stamping the
            // current time; entitlements without a size are left as they are.
            string sql = "update pomucky_narok set datum_potvrzeni=@datum where id_velikosti is not null and os_cislo=@os_cislo";
            ParametryPrikazu prikaz = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(prikaz, "os_cislo", System.Data.DbType.Decimal, os_cislo);
            SqlPrikaz.AddInParametr(prikaz, "datum", System.Data.DbType.DateTime, System.DateTime.Now);
            SqlPrikaz.ExecuteCommand(sql, true, ref prikaz);
        }

        #region Výdej pomůcek všem v pracovním místě podle systemizace
        /// <summary>
        /// Builds an entitlement table from workplace attributes: the Hodnota of attribute 67
        /// becomes id_pomucky, and 68 and 69 rows linked to it through IdProvazani supply quantity
        /// and period. With idMista given, only that workplace is read.
        /// </summary>
        public static System.Data.DataTable PomuckyZPracMista(DateTime keDni, int? idMista = null)
        {
            DataTable tabNarok = new DataTable("pomnarok");
            tabNarok.Columns.Add("id", typeof(int));
            tabNarok.Columns.Add("id_pomucky", typeof(string));
            tabNarok.Columns.Add("mnozstvi", typeof(decimal));
            tabNarok.Columns.Add("perioda", typeof(int));
            List<int> idPracmistList = null;
            if (idMista != null)
                idPracmistList = new List<int>() { idMista.Value };
            // The attribute set is loaded for the current time, while keDni is used only in the
            // validity check below.
            AlriDor.PracovniMista.PracMistAtrib prm_atributy = new AlriDor.PracovniMista.PracMistAtrib(idPracmistList, new List<short> { 67, 68, 69 }, null, DateTime.Now);
            foreach (AlriDor.PracovniMista.StrPracmistoVlastnost row_atrib in prm_atributy.AtributyList
                .FindAll(x => x.Cislo == 67))
            {
                AlriDor.PracovniMista.StrPracmistoVlastnost row_mnozstvi = prm_atributy.AtributyList
                    .FirstOrDefault(x => x.Cislo == 68 && x.IdProvazani == row_atrib.Id);
                AlriDor.PracovniMista.StrPracmistoVlastnost row_perioda = prm_atributy.AtributyList
                    .FirstOrDefault(x => x.Cislo == 69 && x.IdProvazani == row_atrib.Id);
                // A 67 row without a linked 68 row is skipped, and so is one without a 69 row or
                // with a blank quantity or period.
                if (row_mnozstvi != null)
                {
                    DataRow row = tabNarok.NewRow();
                    row["id"] = row_atrib.Id;
                    row["id_pomucky"] = row_atrib.Hodnota;
                    if (row_perioda != null && !(string.IsNullOrWhiteSpace(row_mnozstvi.Hodnota) || string.IsNullOrWhiteSpace(row_perioda.Hodnota)))
                    {
                        // Values that GetDecimal cannot read become 0 instead of failing.
                        row["mnozstvi"] = GetNullOrData.GetDecimal(row_mnozstvi.Hodnota) ?? 0;
                        row["perioda"] = GetNullOrData.GetDecimal(row_perioda.Hodnota) ?? 0;
                        // Rows valid on keDni are taken. A row with no PlatnostDo fails this test
                        // because a comparison with null is false, and it is then taken by the
                        // else branch whatever its PlatnostOd. Example: PlatnostOd a month after
                        // keDni with no PlatnostDo still yields a row.
                        if ((row_atrib.PlatnostOd == null || row_atrib.PlatnostOd <= keDni) && keDni <= row_atrib.PlatnostDo)
                        {
                            tabNarok.Rows.Add(row);
                        }
                        else if (row_atrib.PlatnostDo == null)
                            tabNarok.Rows.Add(row);
                    }
                }
            }
            return tabNarok;
        }

        /// <summary>
        /// For each workplace of the employee, lists its entitled items with workplace number and
        /// name, item name, and how many of the workplace's employment relations already have the
        /// item.
        /// </summary>
        public static System.Data.DataTable GetPomuckyZeVsechPomeru(decimal os_cislo )
        {
            System.Data.DataTable tabResult = new System.Data.DataTable();
            tabResult.Columns.Add("id", typeof(int));
            tabResult.Columns.Add("cislo", typeof(string));
            tabResult.Columns.Add("misto", typeof(string));
            tabResult.Columns.Add("id_pomucky", typeof(string));
            tabResult.Columns.Add("nazev", typeof(string));
            tabResult.Columns.Add("pocetMist");

            foreach (System.Data.DataRow rowMist in AlriDor.PracovniMista.PracMista.SeznamPM(os_cislo).Rows)
            {
                int idMista = int.Parse(rowMist["id"].ToString().Trim());
                System.Data.DataTable tabNarok = PomuckyZPracMista(DateTime.Now, idMista);

                List<Systemizace.StrPracPom> pomery = Funkce.Prac_pom.GetPomeryPodleMista(idMista, DateTime.Now);
                // Workplaces with no current employment relations are left out entirely, so no
                // "0/0" counts appear.
                if (pomery.Count < 1)
                {
                    continue;
                }
                
                foreach (System.Data.DataRow item in tabNarok.Rows)
                {
                    string id_pomucky = item["id_pomucky"].ToString().Trim();
                    ParametryPrikazu prikaz = new ParametryPrikazu();
                    SqlPrikaz.AddInParametr(prikaz, "id_pomucky", System.Data.DbType.String, id_pomucky);
                    // The name is fetched per item with a fresh parameter set; an unknown item
                    // leaves nazev null.
                    System.Data.DataTable tabNazev = SqlPrikaz.ExecuteCommand("select nazev from pomucky where id_pomucky = @id_pomucky", ref prikaz);
                    string nazev = tabNazev.Rows.Count > 0 ? tabNazev.Rows[0]["nazev"] as string : null;

                     DataRow row = tabResult.NewRow();
                     row["id"] = idMista;
                     row["cislo"] = rowMist["cislo"].ToString().Trim();
                     row["misto"] = rowMist["nazev"].ToString().Trim();
                    row["id_pomucky"] = id_pomucky;

                    row["nazev"] = nazev ?.Trim();
                    // pocetMist reads "issued/total", e.g. 2 of 5 relations with a matching issue
                    // give "2/5".
                    row["pocetMist"] = (AlriDor.Personal.Pomucky.PocetVydanychMistu(pomery, id_pomucky)).ToString() + "/" + (pomery.Count).ToString();
                    tabResult.Rows.Add(row);
                }




            }
            return tabResult;
        }

        /// <summary>
        /// Counts relations for which GetVydane returns at least one row for the item, not the
        /// quantity issued.
        /// </summary>
        private static int PocetVydanychMistu(List<StrPracPom> pomery, string id_pomucky)
        {
            int result = 0;
            foreach (var item in pomery)
            {
                DataTable tabVydane = GetVydane(item.OsCislo, item.CisloPom, id_pomucky, null, null, null, false, false, null);
                if (tabVydane.Rows.Count > 0)
                { 
                    result++; 
                }
            }
            return result;
        }

        /// <summary>
        /// Issues the item from the given warehouse to each employment relation at the workplace
        /// and returns one line per relation that was skipped or failed; null when every issue went
        /// through.
        /// </summary>
        public static string VydejVsem(int id_mista, string id_pomucky, string sklad)
        {
            string result = null;

            foreach (var item in AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(id_mista, DateTime.Now))
            {
                System.Data.DataTable tabPomZam = AlriDor.Personal.Pomucky.GetPomuckyKVydeji(item.OsCislo, false);
                int narok = 0;
                foreach (System.Data.DataRow rowPomZam in tabPomZam.Rows)
                {
                    if (rowPomZam["id_pomucky"].ToString().Trim() == id_pomucky)
                    {
                        // Remaining entitlement is narok minus vydaneZam of the matching row; if
                        // several rows match, the last one counts. Example: narok 3 with 1 already
                        // issued issues 2.
                        narok = int.Parse(rowPomZam["narok"].ToString().Trim()) - int.Parse(rowPomZam["vydaneZam"].ToString().Trim());
                    }
                }
                // No matching row leaves narok at 0, which is handled like an exhausted
                // entitlement.
                if (narok < 1)
                {
                    result += "\n" + ReadGlobalResource.ZmenaTextu("[%Osobní číslo%] ") + item.OsCislo + ReadGlobalResource.ZmenaTextu(": [%zaměstnanec nemá nárok na další pomůcku%].");
                    continue;
                }

                // Joins the relation's workplace-based ('p') entitlement to stock of the same item
                // and size in the chosen warehouse with no dat_znepl, where two null sizes also
                // match; the ordering puts the row with the largest prij_mn first, and only that
                // row is used.
                string sql = "select id_na_sklade, mnozstvi, nar.id_narok from pomucky_narok nar left join pomucky_na_sklade skl on nar.id_pomucky = skl.id_pomucky and(nar.id_velikosti = skl.id_velikosti or(skl.id_velikosti is null and nar.id_velikosti is null)) where os_cislo = @os_cislo and cislo_pom = @cislo_pom and narok_podle = 'p' and id_sklad = @sklad and nar.id_pomucky = @id_pomucky and dat_znepl is null order by prij_mn desc, pomu_pozn, cena_akt desc, id_na_sklade";

                ParametryPrikazu prikaz = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(prikaz, "os_cislo", System.Data.DbType.Decimal, item.OsCislo);
                SqlPrikaz.AddInParametr(prikaz, "cislo_pom", System.Data.DbType.Int32, item.CisloPom);
                SqlPrikaz.AddInParametr(prikaz, "sklad", System.Data.DbType.String, sklad);
                SqlPrikaz.AddInParametr(prikaz, "id_pomucky", System.Data.DbType.String, id_pomucky);
                System.Data.DataTable tabSklad = SqlPrikaz.ExecuteCommand(sql, true, ref prikaz);
                if (tabSklad.Rows.Count < 1)
                {
                    result += "\n" + ReadGlobalResource.ZmenaTextu("[%Osobní číslo%] ") + item.OsCislo + ReadGlobalResource.ZmenaTextu(": [%nebyla nalezena na skladě vhodná pomůcka k výdeji%].");
                    continue;
                }

                int sklad_id = int.Parse(tabSklad.Rows[0]["id_na_sklade"].ToString().Trim());
                int mnozstviNaSklade = int.Parse(tabSklad.Rows[0]["mnozstvi"].ToString().Trim());
                try
                {
                    // The whole remaining entitlement is issued from that single stock row; an
                    // exception from VydejZamestnanci is added to the result and the loop goes on
                    // with the next relation.
                    VydejZamestnanci(item.OsCislo,item.CisloPom, sklad_id, narok, DateTime.Now, AlriDor.Data.GetNullOrData.GetInt32(tabSklad.Rows[0]["id_narok"]), null);
                }
                catch (Exception x)
                {
                    result += "\n" + ReadGlobalResource.ZmenaTextu("[%Osobní číslo%] ") + item.OsCislo + ": " + x.Message;
                }
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Returns display strings "os_cislo - titul jmeno prijmeni (cislo_pom)" for active
        /// employment relations the current user may see under row rights.
        /// </summary>
        public static List<string> GetPomery()
        {
            // Active means no exit date or an exit after today; today's date is written into the
            // SQL text by SqlPrikaz.DateTimeToString instead of being bound as a parameter.
            System.Data.DataTable tabPrac_pom = AlriDor.Data.SqlPrikaz.ExecuteCommand(@"select pom.os_cislo, cislo_pom, jmeno, prijmeni, titul from prac_pom pom left join pracovnici zam on pom.os_cislo = zam.os_cislo 
                    where datum_vystupu is null OR datum_vystupu > " + AlriDor.Data.SqlPrikaz.DateTimeToString(System.DateTime.Now.Date));
            List<string> zaklad = new List<string>();
            // An empty query result gives null, but if row rights filter out every row, an empty
            // list is returned instead.
            if (tabPrac_pom.Rows.Count < 1)
            {
                return null;
            }
            foreach (System.Data.DataRow rowPrac_pom in tabPrac_pom.Rows)
            {
                decimal os_cislo = decimal.Parse(rowPrac_pom["os_cislo"].ToString().Trim());
                if (!Globals.RadkovePrava.OsCislo(os_cislo))
                {
                    continue;
                }
                // A null title leaves a leading space, e.g. number 123, no title, jmeno "Def",
                // prijmeni "Abc", relation 1 give "123 -  Def Abc (1)".
                string titul = (rowPrac_pom["titul"] == System.DBNull.Value) ? null : rowPrac_pom["titul"].ToString().Trim();
                string jmeno = titul + " " + rowPrac_pom["jmeno"].ToString().Trim() + " " + rowPrac_pom["prijmeni"].ToString().Trim();
                short cislo_pom = short.Parse(rowPrac_pom["cislo_pom"].ToString().Trim());
                zaklad.Add(os_cislo.ToString() + " - " + jmeno + " (" + cislo_pom + ")");
            }
            return zaklad;
        }
    }
}
