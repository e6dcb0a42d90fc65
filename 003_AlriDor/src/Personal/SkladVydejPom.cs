/*
 * Helper methods on the partial class Pomucky that work on aids, issues, transfers and
 * entitlements. Each method builds a parameterized SQL command in a fresh ParametryPrikazu and
 * runs it through SqlPrikaz: ExecuteCommand returns tables, ExecuteReader reads single values and
 * ExecuteNonQuery runs updates. The larger operations split one issue record into two, reverse a
 * warehouse transfer, and align employees' place-derived entitlements with their work place's aid
 * list. The methods share no state apart from Globals.User, and no call order is required between
 * them.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using AlriDor.Data;
using AlriDor.Extensions;
using AlriDor.Funkce;
using AlriDor.Personal;
using AlriDor.PracovniMista;
using AlriDor.Uzivatele;
using Telerik.Web.UI;

namespace AlriDor.Personal
{
    /// <summary>
    /// Třída sdružující funkce a operace s pomůckami
    /// </summary>
    public partial class Pomucky
    {
        /// <summary>
        /// Tato funkce rozdělí zadané množství z výdeje na dva výdeje.
        /// </summary>
        public static int RozdelPomuckuZvydeje(int aIdPuvVydeje, int mnozstviNovehoVydeje)
        {
            // The original issue row is read first so that the split-off record can copy its
            // employee, relation, stock item, date and entitlement. Only the first returned row is
            // used.
            string sql = @"
                SELECT os_cislo, cislo_pom, id_na_sklade, dat_vydeje, id_narok, mnozstvi, poznamka
                FROM pomucky_vydej
                WHERE id_vydeje = @aIdPuvVydeje";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "aIdPuvVydeje", DbType.Int32, aIdPuvVydeje);
            DataTable dt = SqlPrikaz.ExecuteCommand(sql, ref parametry);

            // An unknown id returns 0. The same value also means nothing was split or the update
            // failed, so callers cannot tell these cases apart.
            if (dt.Rows.Count == 0)
                return 0;

            DataRow row = dt.Rows[0];
            decimal osCislo = row.Field<decimal>("os_cislo");
            short? cisloPom = GetNullOrData.GetInt16(row["cislo_pom"]);
            int idNaSklade = row.Field<int>("id_na_sklade");
            DateTime datVydeje = row.Field<DateTime>("dat_vydeje");
            int? idNarok = GetNullOrData.GetInt32(row["id_narok"]);
            int staryPocet = row.Field<int>("mnozstvi");
            string poznamka = $"Rozdělení množství z výdeje ID: {aIdPuvVydeje}";

            // Equal quantities would leave a remainder of zero, so no row is touched.
            if (staryPocet == mnozstviNovehoVydeje)
                return 0;

            string sqlUpdate = @"
                UPDATE pomucky_vydej
                SET mnozstvi = @mnozstvi
                WHERE id_vydeje = @aIdPuvVydeje";

            // The collection still holds aIdPuvVydeje from the SELECT, and the UPDATE's WHERE
            // reuses it, so only the new quantity is added.
            SqlPrikaz.AddInParametr(parametry, "mnozstvi", DbType.Int32, mnozstviNovehoVydeje);

            // The original row keeps mnozstviNovehoVydeje and the inserted row gets the
            // difference. For example, with 5 issued and 2 requested, the original drops to 2 and
            // the new record carries 3. The insert runs only when the update reported an affected
            // row.
            if (SqlPrikaz.ExecuteNonQuery(sqlUpdate, ref parametry) > 0)
            {
                // The boolean argument is true when the issue date is not in the future. The note
                // on the new record names the original issue id, and the new record's id is
                // returned.
                int idPripojeneVydane = Pomucky.insertIntoVydane(osCislo, cisloPom, idNaSklade, staryPocet - mnozstviNovehoVydeje, idNarok, datVydeje <= DateTime.Now, datVydeje, null, null, false, poznamka, null, null);
                return (idPripojeneVydane);
            }
            else
            {
                return 0;
            }
        }

        #region passthrough metoda

        /// <summary>
        /// Same work as VratitPrevodZpetInt, but the affected-row count is discarded.
        /// </summary>
        public static void VratitPrevodZpet(int id_prevodu, string pozn) => VratitPrevodZpetInt(id_prevodu, pozn);

        public static int VratitPrevodZpetInt(int id_prevodu, string pozn)
        {
            // Each warehouse column is assigned the other's value. The expedition date, user and
            // note are replaced for that transfer.
            string cmdTextPrevod =
                @"
                UPDATE sklady_prevod
                SET sklad_ze = sklad_na,
                    sklad_na = sklad_ze,
                    datum_expedice = @datum,
                    uzivatel = @uzivatel,
                    poznamka = @poznamka
                WHERE id_prevodu = @id_prevodu";

            ParametryPrikazu parametry = new ParametryPrikazu();

            SqlPrikaz.AddInParametr(parametry, "id_prevodu", DbType.Int32, id_prevodu);
            SqlPrikaz.AddInParametr(parametry, "poznamka", DbType.String, pozn);
            // The date is today with its time part cut off.
            SqlPrikaz.AddInParametr(parametry, "datum", DbType.DateTime, DateTime.Now.Date);
            SqlPrikaz.AddInParametr(parametry, "uzivatel", DbType.String, Globals.User);

            // Returns the number of updated rows, which is 0 for an unknown transfer id.
            return SqlPrikaz.ExecuteNonQuery(cmdTextPrevod, ref parametry);
        }
        #endregion

        /// <summary>
        /// Brings each employee's place-derived entitlements (narok_podle 'p') in line with the
        /// aids listed for their current work place. Entitlements for aids no longer listed are
        /// deleted, those with a different quantity or period get the place's values, and missing
        /// ones are created. Both lists are read as of DateTime.Now.
        /// </summary>
        public static void SynchronizujNarok()
        {
            #region Provedení synchronizace
            // The place id is parsed from text, so a non-numeric id throws and stops the run.
            foreach (DataRow mistoRow in AlriDor.PracovniMista.PracMista.SeznamPM().Rows) //cyklus pro všechna pracovní místa
            {
                //uložím si do promenných aktuální hodnoty
                int idMista = Int32.Parse(mistoRow["id"].ToString().Trim());
                //načtu z db pomůcky pracovního místa
                DataTable aktualniPracMisto = Pomucky.PomuckyZPracMista(DateTime.Now, idMista);
                // For each employment relation on the place, the entitlements are loaded once.
                // Both passes below use this snapshot, and it is not reloaded after the updates or
                // deletes made in the first pass.
                foreach (var stav in AlriDor.Funkce.Prac_pom.GetPomeryPodleMista(idMista, DateTime.Now))
                {
                    DataTable zamNarok = NarokZamestnancePPV(stav.OsCislo, stav.CisloPom);
                    foreach (DataRow nZamRow in zamNarok.Rows)
                    {
                        // In this pass the p_ values come from the employee's entitlement row and
                        // the n_ values from the work place row, the reverse of the second pass. A
                        // NULL quantity or period becomes empty text, and int.Parse then throws,
                        // ending the whole synchronization.
                        string idPomucky = nZamRow["id_pomucky"].ToString().Trim();
                        int p_mnozstvi = int.Parse(nZamRow["mnozstvi"].ToString().Trim());
                        int p_perioda = int.Parse(nZamRow["perioda"].ToString().Trim());
                        bool nalezeno = false;
                        foreach (DataRow pRow in aktualniPracMisto.Rows)
                        {
                            string p_IdPomucky = pRow["id_pomucky"].ToString().Trim();
                            int n_mnozstvi = int.Parse(pRow["mnozstvi"].ToString().Trim());
                            int n_perioda = int.Parse(pRow["perioda"].ToString().Trim());
                            // Ids are matched by exact comparison of trimmed text. The first place
                            // row with a matching id decides, and later duplicates are never
                            // looked at.
                            if (idPomucky == p_IdPomucky)
                            {
                                nalezeno = true;
                                //provedu kontrolu ostatnich parametru
                                if (p_mnozstvi != n_mnozstvi || p_perioda != n_perioda)
                                {
                                    int narokId = int.Parse(nZamRow["id_narok"].ToString().Trim());
                                    int? idVelikosti = AlriDor.Data.GetNullOrData.GetInt32(nZamRow["id_velikosti"]);
                                    //pokud se liší, provedu update a opustím tenhle podcyklus foreach
                                    UpdateNarok(narokId, n_mnozstvi, n_perioda, idVelikosti);
                                    // Both breaks leave the inner loop once a match is found,
                                    // whether or not an update was needed.
                                    break;
                                }
                                break;//musim ukončit ten vnitřní cyklus
                            }
                        }
                        // The delete is made by aid, employee number and relation, not by the
                        // entitlement's own id.
                        if (!nalezeno)
                        {
                            //v pomucky_narok smažu záznam o nároku na pomůcku
                            DeleteNarok(idPomucky, stav.OsCislo, (int)stav.CisloPom);
                        }
                        //vratim se do vnejsiho cyklu a provadim kontrolu na dalsi radek
                    }

                    // This second pass walks the place's aids to find those the employee has no
                    // entitlement for yet.
                    foreach (DataRow aktRow in aktualniPracMisto.Rows)
                    {
                        bool naslo = false;
                        string idPomucky = aktRow["id_pomucky"].ToString().Trim();
                        int p_mnozstvi = int.Parse(aktRow["mnozstvi"].ToString().Trim());
                        int p_perioda = int.Parse(aktRow["perioda"].ToString().Trim());
                        foreach (DataRow nZamRow in zamNarok.Rows)
                        {
                            //ze zamestnancova naroku provedu všechny změny dle pracovního místa
                            string n_IdPomucky = nZamRow["id_pomucky"].ToString().Trim();
                            int n_mnozstvi = int.Parse(nZamRow["mnozstvi"].ToString().Trim());
                            int n_perioda = int.Parse(nZamRow["perioda"].ToString().Trim());
                            if (idPomucky == n_IdPomucky)
                            {
                                naslo = true;
                                //zkontroluji všechny hodnoty, zda se něco liší
                                if (n_mnozstvi == p_mnozstvi && n_perioda == p_perioda)
                                {
                                    break; //provedu break a vyskakuju z vnitřního cyklu a přejdu na další záznam
                                }
                                // Because the snapshot still holds pre-update values, a row
                                // changed in the first pass is compared and updated again here
                                // with the same place values.
                                int narokId = int.Parse(nZamRow["id_narok"].ToString().Trim());
                                int? idVelikosti = AlriDor.Data.GetNullOrData.GetInt32(nZamRow["id_velikosti"]);
                                //pokud se liší, provedu update a opustím tenhle podcyklus foreach
                                UpdateNarok(narokId, p_mnozstvi, p_perioda, idVelikosti);
                                break;
                            }
                        }
                        // Matched aids are finished. An unmatched aid gets a new place-derived
                        // entitlement only if ExistujeIdPomucky confirms it exists; otherwise it
                        // is skipped without error.
                        if (naslo) continue;
                        //pokud pomůcka existuje, založím záznam o nároku
                        if (ExistujeIdPomucky(idPomucky))
                            ZalozNarok(stav.OsCislo, stav.CisloPom, idPomucky, p_mnozstvi, 'p', p_perioda, null);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Pokud chci mít defaultní životnost pro pomůcku, volám tuto funkci, která získá uchovanou perioda životnosti v dané tabulce
        /// Pokud tato není definována, pak vrácí hodnotu 9999
        /// </summary>
        /// <param name="aIdPomucky">Id pomůcky.</param>
        public static int GetBasicPerioda(string aIdPomucky)
        {
            // Only the first row is read, and its perioda is taken as a 16-bit value.
            string sql = @"
                SELECT perioda
                FROM pomucky
                WHERE id_pomucky=@aIdPomucky";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "aIdPomucky", DbType.String, aIdPomucky);
            using (var rdr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                if (rdr.Read())
                    return rdr.GetInt16(0);
            }
            // 9999 is returned when no aid has the given id.
            return 9999;
        }

        /// <summary>
        /// Funkce vrátí nároky zaměstnance podle pracovního místa
        /// </summary>
        /// <param name="aOsCislo">Osobní číslo zaměstnance.</param>
        /// <param name="aCisloPom">Číslo poměru zaměstnance.</param>
        private static DataTable NarokZamestnancePPV(decimal aOsCislo, int aCisloPom)
        {
            // Only rows with narok_podle 'p' are returned, the same marker the synchronization
            // writes when it creates entitlements. Entitlements with any other marker are never
            // updated or deleted by it.
            string sql = @"SELECT * FROM pomucky_narok WHERE narok_podle = 'p' AND os_cislo = @os_cislo AND cislo_pom = @cislo_pom";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "os_cislo", DbType.Decimal, aOsCislo);
            SqlPrikaz.AddInParametr(parametry, "cislo_pom", DbType.Int32, aCisloPom);
            return SqlPrikaz.ExecuteCommand(sql, true, ref parametry);
        }

        /// <summary>
        /// Vrátí id a název pracovního místa dle osobního čísla a pořadového čísla poměru
        /// </summary>
        /// <param name="osCislo">Osobní číslo zaměstnance</param>
        /// <param name="cisloPomer">Pořadové číslo poměru zaměstnance</param>
        /// <returns>A formatted string containing the ID and name of the work place, or an empty string if no matching record is found.</returns>
        public static string GetIdNazevPracMisto(decimal osCislo, Int16 cisloPomer)
        {
            // The relation is joined to its work place, and only the first matching row is used.
            string sql = @"
                SELECT pm.id_pracmist, pm.naz_pracmist
                FROM prac_pom pp
                JOIN prac_mist pm ON pp.id_pracmist = pm.id_pracmist
                WHERE pp.os_cislo=@osCislo AND pp.cislo_pom=@pomer";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "osCislo", DbType.Decimal, osCislo);
            SqlPrikaz.AddInParametr(parametry, "pomer", DbType.Int16, cisloPomer);
            using (var rdr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                if (rdr.Read())
                {
                    int idPracMista = rdr.GetInt32(0);
                    // For example, id 12 and name "Sklad  " give "12 - Sklad".
                    return idPracMista.ToString().SafeTrim() + " - " + rdr.GetString(1).SafeTrim();
                }
            }
            // An empty string, not null, means no relation or place was found.
            return "";
        }

        /// <summary>
        /// Funkce zjistí, zda je pomůcka vratná dle zadaného Id skladu.
        /// </summary>
        /// <param name="idNaSklade">Identifikátor položky skladové zásoby.</param>
        public static bool JePolozkaVratna(int idNaSklade)
        {
            string sql = @"
                SELECT id_pomucky
                FROM pomucky_na_sklade
                WHERE id_na_sklade=@idNaSklade";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "idNaSklade", DbType.Int32, idNaSklade);
            using (var rdr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                // The stock item's aid id is trimmed and passed to the string overload. A missing
                // stock item gives false without a second query.
                if (rdr.Read())
                    return JePolozkaVratna(rdr.GetString(0).Trim());
                else
                    return false;
            }
        }

        /// <summary>
        /// Funkce zjistí, zda je zadaná pomůcka vratná.
        /// </summary>
        /// <param name="aIdPomucky">Identifikátor pomůcky.</param>
        public static bool JePolozkaVratna(string aIdPomucky)
        {
            string sql = @"
                SELECT vracet
                FROM pomucky
                WHERE id_pomucky=@aIdPomucky";

            ParametryPrikazu parametry = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(parametry, "aIdPomucky", DbType.String, aIdPomucky);
            using (var rdr = SqlPrikaz.ExecuteReader(sql, ref parametry))
            {
                // An aid is returnable only when vracet is "a" in either case, compared without
                // trimming. Any other value, or an unknown aid, gives false.
                if (rdr.Read())
                    return rdr.GetString(0).Equals("a", StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        /// <summary>
        /// Metoda získá seznam zaměstnanců s nárokem na pomůcky
        /// </summary>
        public static DataTable GetSeznamZamSNarok()
        {
            // DISTINCT applies to all three columns. The inner join leaves out entitlements whose
            // employee has no row in pracovnici.
            string sql = @"
                SELECT DISTINCT pn.os_cislo, zp.jmeno, zp.prijmeni
                FROM pomucky_narok pn
                INNER JOIN pracovnici zp ON pn.os_cislo = zp.os_cislo";

            // The query has no parameters, so a null collection is passed. The table is built by
            // hand so that it can carry the extra FullName column.
            using (var rdr = SqlPrikaz.ExecuteReader(sql, (ParametryPrikazu)null))
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("os_cislo", typeof(decimal));
                dt.Columns.Add("jmeno", typeof(string));
                dt.Columns.Add("prijmeni", typeof(string));
                dt.Columns.Add("FullName", typeof(string));

                while (rdr.Read())
                {
                    DataRow row = dt.NewRow();
                    // Null values become 0 or an empty string, so every row gets all four columns
                    // filled.
                    var osCislo = GetNullOrData.GetDecimal(rdr, "os_cislo") ?? 0;
                    var jmeno = GetNullOrData.GetString(rdr, "jmeno")?.Trim() ?? "";
                    var prijmeni = GetNullOrData.GetString(rdr, "prijmeni")?.Trim() ?? "";
                    row["os_cislo"] = osCislo;
                    row["jmeno"] = jmeno;
                    row["prijmeni"] = prijmeni;
                    // For example, 1234, " Jan " and "Novák" give "1234 - Jan Novák".
                    row["FullName"] = $"{osCislo} - {jmeno} {prijmeni}";
                    dt.Rows.Add(row);
                }

                return dt;
            }
        }

        /// <summary>
        /// A small value type holding an id, a name and a value. It is marked Serializable so
        /// formatters can serialize it.
        /// </summary>
        [Serializable]
        public struct atribut
        {
            public int id;
            public string nazev;
            public string hodnota;

            public atribut(int id, string nazev, string hodnota)
            {
                this.id = id;
                this.nazev = nazev;
                // The grid placeholder "&nbsp;" marks an empty cell and is stored as null instead
                // of as text.
                this.hodnota = hodnota != "&nbsp;" ? hodnota : null;
            }

            /// <summary>
            /// This overload leaves nazev null and applies the same placeholder rule to hodnota.
            /// </summary>
            public atribut(int id, string hodnota)
            {
                this.id = id;
                this.nazev = null;
                this.hodnota = hodnota != "&nbsp;" ? hodnota : null;
            }
        }

        /// <summary>
        /// A private data holder with public fields and no logic. The constructor just copies its
        /// arguments.
        /// </summary>
        private class PomuckaPredpoklad
        {
            public int id;
            public string id_pomucky;
            public string nazev;
            public int? id_velikosti;
            public int predpoklad;
            public string velikost;
            public string stredisko;
            public decimal os_cislo;
            public string jmeno;
            public string prac_misto;

            /// <summary>
            /// The arguments come in a different order than the fields: predpoklad comes before
            /// id_velikosti.
            /// </summary>
            public PomuckaPredpoklad(int id, string id_pomucky, string nazev, int predpoklad, int? id_velikosti, string velikost, string stredisko, decimal os_cislo, string jmeno, string prac_misto)
            {
                this.id = id;
                this.id_pomucky = id_pomucky;
                this.nazev = nazev;
                this.id_velikosti = id_velikosti;
                this.predpoklad = predpoklad;
                this.velikost = velikost;
                this.stredisko = stredisko;
                this.os_cislo = os_cislo;
                this.jmeno = jmeno;
                this.prac_misto = prac_misto;
            }
        }
    }

    /// <summary>
    /// Pomocná třída pro práci s pomůckami - tato třída uchovává velikost pomůcky a hodnotu velikosti
    /// </summary>
    public class VelikostPomucky
    {
        /// <summary>
        /// Plain auto-properties with no checks, so any of them may stay unset or null.
        /// </summary>
        public int Id { get; set; }
        public string Hodnota { get; set; }
        public string HodnotaSPohlavim { get; set; }
    }
}
