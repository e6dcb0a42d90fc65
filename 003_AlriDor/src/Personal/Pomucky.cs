/*
 * Static helpers for the catalogue of items kept in table pomucky and for the codebooks it depends
 * on: units (univ_cisel rows with id 10), risks (cis_rizik), item types (pomu_cis), sizes
 * (pomucky_cis_vel), attributes (pomucky_atribut) and warehouses with their access records
 * (cis_sklad, pristup_sklad). Creating and changing items validates input against these tables
 * first, then runs parameterised SQL through SqlPrikaz. Listing methods return DataTables or
 * string lists built as "code - name", and list variants for UI selectors put a translated
 * placeholder at index 0. Warehouse visibility depends on the current user's login and role
 * numbers from Globals. Errors are raised as plain Exceptions whose text is wrapped in [%...%]
 * markers and passed through ReadGlobalResource.ZmenaTextu.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using AlriDor.Ciselniky;
using AlriDor.Personal;
using AlriDor.Funkce;
using AlriDor.Data;

namespace AlriDor.Personal
{
    /// <summary>
    /// Funkce pro pomůcky.
    /// </summary>
    public partial class Pomucky
    {
        /// <summary>
        /// Evidují se velikosti?
        /// </summary>
        public static bool Velikosti
        {
            // The parameter is read again on every access, and the result is true only when it
            // equals exactly "a"; any other value, including null, gives false.
            get { return Funkce.Parametr_cti.Get("pomucky_evidvel") == "a"; }
        }

        #region pomucky
        /// <summary>
        /// Založí novou pomůcku.
        /// </summary>
        /// <param name="id_pomucky">ID pomůcky</param>
        /// <param name="nazev">Název pomůcky</param>
        /// <param name="jednotka">Jednotka pomůcky</param>
        /// <param name="perioda">Perioda dní plánované výměny</param>
        /// <param name="vracet">Má se vracet?</param>
        /// <param name="min_vyd_mn">Minimální vydané množství</param>
        /// <param name="cis_rizik">Nebezpečí</param>
        /// <param name="id_cis_typ">Typ pomůcky</param>
        /// <param name="amort">Počítat amortizaci</param>
        public static void ZalozNovouPomucku(string id_pomucky, string nazev, string jednotka,
            int perioda, string vracet, int min_vyd_mn = 1, string cis_rizik = null,
            int? id_cis_typ = null, bool amort = true)
        {
            // Checks run in a fixed order and the first failure throws. The ID length and
            // emptiness are checked before the database existence query, so invalid IDs never
            // reach the database.
            if (string.IsNullOrEmpty(id_pomucky))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%ID pomůcky nebylo zadáno%]."));
            if (id_pomucky.Length > 12)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Maximální počet znaků pro ID pomůcky je 12%]."));
            if (ExistujeIdPomucky(id_pomucky))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Pomůcka s tímto ID již existuje%]."));
            if (string.IsNullOrEmpty(nazev))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Název nebyl zadán%]."));
            if (nazev.Length > 70)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Maximální délka názvu je 70 znaků%]."));
            // The unit must exist in codebook 10. GetJednotka looks it up by the trimmed code, but
            // the INSERT below stores jednotka exactly as passed.
            if (string.IsNullOrEmpty(GetJednotka(jednotka)))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Zadejte prosím jednotku z číselníku%]."));
            if (perioda < 1)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Perioda musí být kladné číslo větší než 0%]."));
            // A minimum issue quantity below 1 is corrected rather than rejected; for example, 0
            // or -5 become 1.
            if (min_vyd_mn < 1)
                min_vyd_mn = 1;
            // An empty risk code is turned into null so that the column receives NULL instead of
            // an empty string.
            if (string.IsNullOrEmpty(cis_rizik))
                cis_rizik = null;
            // An unknown type ID is dropped to null without an error. GetTypPomucky returns null
            // both for a missing row and for an empty type name.
            if (id_cis_typ != null)
                if (GetTypPomucky((int)id_cis_typ) == null)
                    id_cis_typ = null;
            // When no return mode is given, it defaults to "n". The grid later shows "n" as "Ne".
            if (string.IsNullOrEmpty(vracet))
                vracet = "n";
            // The boolean is stored as the one-character flag "a"/"n", the same convention the
            // grid decodes in GetDataProPomuckyGrid.
            string _amort = (amort == true) ? "a" : "n";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);
            SqlPrikaz.AddInParametr(param, "nazev", DbType.String, nazev);
            SqlPrikaz.AddInParametr(param, "jednotka", DbType.String, jednotka);
            SqlPrikaz.AddInParametr(param, "perioda", DbType.Int16, perioda);
            SqlPrikaz.AddInParametr(param, "vracet", DbType.String, vracet);
            SqlPrikaz.AddInParametr(param, "min_vyd_mn", DbType.Int16, min_vyd_mn);
            SqlPrikaz.AddInParametr(param, "cis_rizik", DbType.String, cis_rizik);
            SqlPrikaz.AddInParametr(param, "id_cis_typ", DbType.Int16, id_cis_typ);
            SqlPrikaz.AddInParametr(param, "amortizace", DbType.String, _amort);
            // The INSERT has no column list, so the parameter order must match the column order of
            // table pomucky exactly: id, name, unit, period, return mode, minimum quantity, risk,
            // type, amortisation.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO pomucky VALUES(@id_pomucky, @nazev, @jednotka," +
                " @perioda, @vracet, @min_vyd_mn, @cis_rizik, @id_cis_typ, @amortizace)", true, param);
        }

        /// <summary>
        /// Existuje pomůcka s daným ID?
        /// </summary>
        /// <param name="aId">ID pomůcky</param>
        /// <returns>True/false</returns>
        public static bool ExistujeIdPomucky(string aId)
        {
            // This is an exact-match count on the ID. The (int) cast expects the scalar to come
            // back boxed as an Int32.
            string sql = "SELECT COUNT(*) FROM pomucky WHERE id_pomucky = @id";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id", DbType.String, aId);
            return (int)SqlPrikaz.ExecuteScalar(sql, param) > 0;
        }

        /// <summary>
        /// Vrátí vyznam jednotky podle čísla.
        /// </summary>
        /// <param name="cis_jednot">Číslo jednotky</param>
        /// <returns>Vyznam jednotky</returns>
        public static string GetJednotka(string cis_jednot)
        {
            // Codebook 10 in univ_cisel is the unit list used throughout this class. The code is
            // trimmed before lookup, and a missing row or NULL meaning yields null, which
            // ZalozNovouPomucku treats as an invalid unit.
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cis_jednot.Trim());
            object vyznam = SqlPrikaz.ExecuteScalar("SELECT vyznam FROM univ_cisel WHERE id = 10 AND cislo = @cislo", param);
            if (vyznam == null || vyznam == DBNull.Value)
                return null;
            // The stored meaning is trimmed and then passed to Slovnik.GetPreklad with a null
            // culture, so callers receive the translated text rather than the raw database value.
            return Obecne.Slovnik.GetPreklad(((string)vyznam).Trim(), (System.Globalization.CultureInfo)null);
        }

        /// <summary>
        /// Vrátí všechny jednotky.
        /// </summary>
        /// <returns>Všechny jednotky.</returns>
        public static DataTable GetVsechnyJednotky()
        {
            // Unlike GetJednotka, this returns the raw code and meaning columns without
            // translation.
            return SqlPrikaz.ExecuteCommand("SELECT cislo, vyznam FROM univ_cisel WHERE id = 10", true);
        }

        /// <summary>
        /// Založí novou jednotku.
        /// </summary>
        /// <param name="cislo"></param>
        /// <param name="jednotka"></param>
        public static void ZalozJednotku(string cislo, string jednotka)
        {
          
            // Creation is refused when either the code or the meaning already exists among the
            // units. Both values are trimmed for this check, while CisUniv.Insert below receives
            // them as passed.
            string sql= "select * from univ_cisel where id=10 and (cislo=@cislo or vyznam=@vyznam)";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo.Trim());
            SqlPrikaz.AddInParametr(param, "vyznam", DbType.String, jednotka.ToString().Trim());
            if (SqlPrikaz.ExecuteCommand(sql, true, ref param).Rows.Count > 0)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Jednotka s tímto číslem nebo touto hodnotou již exisuje%]."));

            // The new unit goes into codebook 10 through CisUniv, the same codebook every lookup
            // in this class reads.
            CisUniv.Insert(10, cislo, jednotka);
        }

        /// <summary>
        /// Aktualizuje jednotku.
        /// </summary>
        /// <param name="cislo"></param>
        /// <param name="jednotka"></param>
        public static void UpdateJednotku(string cislo, string jednotka)
        {
            // Only the meaning of a unit can change; the code identifies the row and is never
            // rewritten.
            if (string.IsNullOrWhiteSpace(cislo))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Číslo jednotky nebylo zadáno%]."));

            if (string.IsNullOrWhiteSpace(jednotka))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Název jednotky nebyl zadán%]."));

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "cislo", DbType.String, cislo.Trim());
            SqlPrikaz.AddInParametr(param, "vyznam", DbType.String, jednotka.Trim());

            // The duplicate check excludes the unit's own row through cislo<>@cislo, so saving an
            // unchanged meaning for the same code passes.
            if (SqlPrikaz.ExecuteCommand("select * from univ_cisel where id=10 and vyznam=@vyznam and cislo<>@cislo", true, ref param).Rows.Count > 0)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Jednotka s touto hodnotou již existuje%]."));

            // This reuses the same parameter set as the check above. If no row has this code, the
            // UPDATE simply affects nothing.
            SqlPrikaz.ExecuteCommand("update univ_cisel set vyznam=@vyznam where id=10 and cislo=@cislo", true, ref param);
        }

        /// <summary>
        /// Smaže jednotku.
        /// </summary>
        /// <param name="cislo"></param>
        public static void DeleteJednotku(string cislo)
        {
            // The trimmed code is used for the usage check, while CisUniv.Delete below receives
            // the code as passed.
            string cislo_zoh = cislo.Trim();
            ParametryPrikazu param = new ParametryPrikazu
            {
                new VelmeZoString("cislo", cislo_zoh),
            };
            int jsouVyuzivany = SqlPrikaz.ExecuteScalarInt32(@"
                SELECT COUNT(id_cis_typ)
                FROM pomucky
                LEFT JOIN univ_cisel ON CAST(id_cis_typ AS VARCHAR) = @cislo AND univ_cisel.id = 10
                WHERE cislo LIKE @cislo", param, 0);

            // Any nonzero count blocks the deletion with an exception, and nothing is removed.
            if (jsouVyuzivany > 0)
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Tato jednotka je využívána. Nelze ji smazat.%]"));

            CisUniv.Delete(10, cislo);
        }

        /// <summary>
        /// Vrátí název typu pomůcky z id.
        /// </summary>
        /// <param name="id_cis_typ"></param>
        /// <returns></returns>
        private static string GetTypPomucky(int id_cis_typ)
        {
            // Returns the type name, or null. The "as string" cast gives null for DBNull or a
            // missing row, and an empty name is also turned into null.
            string sql = "select naz_cis from pomu_cis where id_cis=@id";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id", DbType.Decimal, id_cis_typ);
            var ty = SqlPrikaz.ExecuteScalar(sql, param) as string;
            if (string.IsNullOrEmpty(ty))
                return null;
            else
                return ty;
        }

        /// <summary>
        /// Vrátí všechna rizika do podoby List ve tvaru číslo - význam.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVsechnyRizikaList()
        {
            // Index 0 of the result is a translated "none" placeholder, so real risks start at
            // index 1, each formatted as "code - meaning".
            DataTable dt = GetVsechnyRizika();
            List<string> list = new List<string>();
            list.Add(Obecne.ReadGlobalResource.ZmenaTextu("[%žádné%]"));
            foreach (DataRow dr in dt.Rows)
            {
                // A row whose formatting throws is left out of the list, and processing continues
                // with the next row.
                try
                {
                    string s = dr["cislo"].ToString().Trim() + " - " + dr["vyznam"].ToString().Trim();
                    list.Add(s);
                }
                catch { }
            }
            return list;
        }

        /// <summary>
        /// Vrátí všechna rizika z číselníku.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetVsechnyRizika()
        {
            return SqlPrikaz.ExecuteCommand("select cislo, vyznam from cis_rizik", true);
        }

        /// <summary>
        /// Vrátí všechny typy pomůcek do podoby List.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetVsechnyTypy()
        {
            // Columns are read by position, so index 0 is id_cis and index 1 is naz_cis, and the
            // select order must stay as written. Index 0 of the list is again a translated
            // placeholder.
            DataTable dt = Data.SqlPrikaz.ExecuteCommand("select id_cis, naz_cis from pomu_cis");
            List<string> list = new List<string>();
            list.Add(Obecne.ReadGlobalResource.ZmenaTextu("[%žádný%]"));
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    string s = dr[0].ToString().Trim() + " - " + dr[1].ToString().Trim();
                    list.Add(s);
                }
                catch { }
            }
            return list;
        }

        /// <summary>
        /// Vrátí všechny typy pomůcek do podoby DataTable.
        /// </summary>
        /// <returns>Datová tabulka.</returns>
        public static DataTable GetVsechnyTypyDataTable()
        {
            return SqlPrikaz.ExecuteCommand("select id_cis, naz_cis from pomu_cis", true);
        }
        #endregion
        #region sklady
        /// <summary>
        /// Vrací všechny dostupné sklady ve tvaru List.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetSkladyGrid()
        {
            // The list is based on GetSklady, so it contains only the warehouses the current user
            // can access.
            DataTable dt = GetSklady();
            List<string> list = new List<string>();
            list.Add(Obecne.ReadGlobalResource.ZmenaTextu("[%Vyberte sklad%]"));
            foreach (DataRow dr in dt.Rows)
            {
                try
                {
                    string s = dr["sklad"].ToString().Trim() + " - " + dr["nazev"].ToString().Trim();
                    list.Add(s);
                }
                catch { }
            }
            // "All" is added only when there are at least two real warehouses. With one warehouse
            // the result is ["Vyberte sklad", "S1 - name"]; with two it is ["Vyberte sklad",
            // "Všechny", "S1 - …", "S2 - …"].
            if (list.Count > 2)
                list.Insert(1, Obecne.ReadGlobalResource.ZmenaTextu("[%Všechny%]"));
            return list;
        }

        /// <summary>
        /// This older variant builds the rights column by calling DSPravaNaSklad once per
        /// warehouse, which runs further queries per row. GetSkladyAPravaAll obtains the same
        /// columns from a single joined query.
        /// </summary>
        [Obsolete("Použijte metodu GetSkladyAPravaAll místo této.")]
        /// <summary>
        /// Vratí všechny sklady a oprávnění, jenž na ně uživatel má.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSkladyAPrava()
        {
            DataTable dt = Data.SqlPrikaz.ExecuteCommand("select sklad, nazev from cis_sklad");
            dt.Columns.Add("prava");
            foreach (DataRow dr in dt.Rows)
            {
                string s = dr["sklad"].ToString().Trim();
                dr["prava"] = DSPravaNaSklad(s);
            }
            return dt;
        }

        /// <summary>
        /// Vratí všechny sklady a oprávnění, jenž na ně uživatel má.
        /// </summary>
        public static DataTable GetSkladyAPravaAll()
        {
            // Each warehouse is joined to its access records with pristup = 1. An access holder is
            // either a role, stored as "Role č. N" and matched to prv_role_cisel, or a login
            // matched through prtl_users to pracovnici. The LEFT JOINs keep warehouses with no
            // access at all, and the uzivatel column has the role prefix removed, so for roles it
            // holds just the number.
            string query = @"
                SELECT cs.sklad, cs.nazev, RTRIM(REPLACE(ps.uzivatel, 'Role č. ', '')) as uzivatel, prc.role1, pu.os_cislo, p.jmeno, p.prijmeni, p.titul
                FROM cis_sklad cs
                LEFT JOIN pristup_sklad ps ON cs.sklad = ps.sklad AND ps.pristup = 1
                LEFT JOIN prv_role_cisel prc ON ps.uzivatel = 'Role č. ' + CAST(prc.role_id AS VARCHAR(50))
                LEFT JOIN prtl_users pu ON ps.uzivatel = pu.login
                LEFT JOIN pracovnici p ON p.os_cislo = pu.os_cislo
                ORDER BY cs.sklad ASC";

            // Oracle concatenates with || and converts with TO_CHAR. Replace needs an exact
            // textual match, so any edit to the concatenation in the query above must also be made
            // in this search string.
            if (Globals.DbPlatformaString == "ORACLECLIENT")
                query = query.Replace("'Role č. ' + CAST(prc.role_id AS VARCHAR(50))", "'Role č. ' || TO_CHAR(prc.role_id)"); //jina konkatenace u Oraclu

            var dtNeupraveny = SqlPrikaz.ExecuteCommand(query, true);

            DataTable result = new DataTable();
            result.Columns.Add("sklad", typeof(string));
            result.Columns.Add("nazev", typeof(string));
            result.Columns.Add("prava", typeof(string));

            // Rows are grouped by the (code, name) pair, collecting one comma-separated rights
            // string per warehouse. The result rows are produced by enumerating this dictionary.
            Dictionary<(string, string), string> pripravaVysledku = new Dictionary<(string, string), string>();

            foreach (DataRow drNeupraveny in dtNeupraveny.Rows)
            {
                string skladCislo = drNeupraveny["sklad"]?.ToString() ?? string.Empty;
                string skladNazev = drNeupraveny["nazev"]?.ToString() ?? string.Empty;
                (string, string) skladKey = (skladCislo, skladNazev);
                string pravaNaSklad = string.Empty;

                // A matched role takes precedence over a login. For uzivatel "Role č. 5", the
                // entry becomes "R5 - " followed by the role name.
                if (!drNeupraveny.IsNull("role1"))
                    pravaNaSklad = string.Format("R{0} - {1}", drNeupraveny["uzivatel"], drNeupraveny["role1"]);
                else if (!drNeupraveny.IsNull("os_cislo"))
                {
                    // A missing personal number becomes 0 and takes the name branch. A negative
                    // number marks a user with no personnel record, shown as "number - login".
                    decimal osCislo = GetNullOrData.GetDecimal(drNeupraveny["os_cislo"]).GetValueOrDefault();
                    if (osCislo < 0)
                        pravaNaSklad = string.Format("{0} - {1}", osCislo, drNeupraveny["uzivatel"]); //prava uzivatele, ktery neni v HRS
                    else
                    {
                        // The display name is "titul prijmeni jmeno" with empty parts skipped,
                        // then trimmed; for example, titul "Ing.", prijmeni "A" and jmeno "B" give
                        // "Ing. A B".
                        string titul2 = drNeupraveny["titul"]?.ToString() ?? string.Empty;
                        string prijmeni = drNeupraveny["prijmeni"]?.ToString() ?? string.Empty;
                        string jmeno = drNeupraveny["jmeno"]?.ToString() ?? string.Empty;

                        string cele_jmeno = string.Empty;
                        if (!string.IsNullOrEmpty(titul2))
                            cele_jmeno = titul2 + " ";
                        cele_jmeno += prijmeni;
                        if (!string.IsNullOrEmpty(jmeno))
                            cele_jmeno += " " + jmeno;
                        cele_jmeno = cele_jmeno.Trim();

                        pravaNaSklad = string.Format("{0} - {1}", osCislo, cele_jmeno);
                    }
                }

                // A row with no resolvable holder still registers its warehouse with an empty
                // value, so warehouses without access appear in the result with empty rights.
                if (string.IsNullOrWhiteSpace(pravaNaSklad))
                {
                    if (!pripravaVysledku.ContainsKey(skladKey))
                        pripravaVysledku.Add(skladKey, string.Empty);

                    continue;
                }

                string existujiciPravaNaSklad = string.Empty;
                // The first real entry replaces an empty placeholder; later entries are appended
                // after ", ". For example, "" then "R5 - X" then "12 - Y" gives "R5 - X, 12 - Y".
                if (pripravaVysledku.TryGetValue(skladKey, out existujiciPravaNaSklad))
                    pripravaVysledku[skladKey] = string.IsNullOrWhiteSpace(existujiciPravaNaSklad) ? pravaNaSklad : existujiciPravaNaSklad + ", " + pravaNaSklad;
                else
                    pripravaVysledku.Add((skladCislo, skladNazev), pravaNaSklad);
            }

            foreach (var sklad in pripravaVysledku)
            {
                DataRow drVysledek = result.NewRow();
                drVysledek["sklad"] = sklad.Key.Item1;
                drVysledek["nazev"] = sklad.Key.Item2;
                drVysledek["prava"] = sklad.Value;
                result.Rows.Add(drVysledek);
            }

            return result;
        }

        /// <summary>
        /// Vratí všechny sklady.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetVsechnySklady()
        {
            // The warehouse code is trimmed in place, and nazevCely is built as "code - trimmed
            // name" for display in selectors.
            DataTable dt = SqlPrikaz.ExecuteCommand("select sklad, nazev from cis_sklad");
            dt.Columns.Add("nazevCely");
            foreach (DataRow dr in dt.Rows)
            {
                dr["sklad"] = dr["sklad"].ToString().Trim(); //odmazani whitespaces
                dr["nazevCely"] = dr["sklad"] + " - " + dr["nazev"].ToString().Trim();
            }
            return dt;
        }

        /// <summary>
        /// Zobrazí ve stringu práva na daný sklad.
        /// </summary>
        /// <param name="sklad"></param>
        /// <returns></returns>
        public static string DSPravaNaSklad(string sklad, bool strednik = false)
        {
            // Each entry from GetPravaNaSklad is either "Role č. N" or a login. Roles become "RN -
            // role name" and logins become "personal number - name", with the login itself used as
            // the name when the number is not positive.
            List<string> list = GetPravaNaSklad(sklad);
            string final = "";
            foreach (string s in list)
            {
                string temp = s;
                try
                {
                    if (s.Contains("Role č. "))
                    {
                        temp = s.Replace("Role č. ", "").Trim();
                        // The role number goes through int.Parse before it is concatenated into
                        // the SQL. A non-numeric entry throws, and the catch below drops that
                        // entry from the output.
                        string nazev = SqlPrikaz.ExecuteScalarString("SELECT role1 FROM prv_role_cisel WHERE role_id = " + int.Parse(temp), true);
                        temp = "R" + temp + " - " + nazev;
                    }
                    else
                    {
                        decimal os = SpravaUziv.OsCisloUzivatele(temp);
                        string jmeno = "";
                        if (os > 0)
                            jmeno = Pracovnik.TitulPrijmeniJmeno(os);
                        else
                            jmeno = temp;
                        temp = os + " - " + jmeno;
                    }
                    final += temp;
                    // Both separators, "; " and ", ", are two characters long, which the final
                    // trim relies on.
                    if (strednik)
                        final += "; ";
                    else
                        final += ", ";
                }
                catch { }
            }

            // Removing the last two characters strips the trailing separator whichever one was
            // used. An empty result stays empty.
            if (!String.IsNullOrEmpty(final)) //odeberu poslední čárku a mezeru
                final = final.Substring(0, final.Length - 2);

            return final;
        }

        /// <summary>
        /// Vratí všechny sklady dostupné pro uživatele podle jeho role.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetSklady()
        {
            // Access is granted when uzivatel equals the current login or any of the user's role
            // entries. Duplicate warehouses reached through several roles are collapsed by
            // DISTINCT.
            string u = Globals.User;
            string sql = "SELECT DISTINCT p.sklad sklad, nazev from pristup_sklad p left join cis_sklad c on p.sklad = c.sklad" +
                " WHERE pristup=1 AND (uzivatel=@uzivatel";

            ParametryPrikazu par = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(par, "uzivatel", DbType.String, u);
            List<int> role = Globals.Role.ToList();
            if (role.Count > 0)
            {
                foreach (int i in role)
                {
                    // Role numbers are integers written straight into the SQL. The pattern has no
                    // wildcard, so LIKE behaves as equality; roles {3, 7} add "OR uzivatel like
                    // 'Role č. 3' OR uzivatel like 'Role č. 7'".
                    sql += " OR uzivatel like 'Role č. " + i.ToString() + "'";
                }
            }
            // This closes the parenthesis opened in the base query and is needed even when the
            // user has no roles.
            sql += ")";

            return SqlPrikaz.ExecuteCommand(sql, true, ref par);
        }

        /// <summary>
        /// Vrátí sklad pomocí jedinečného id pomůcky na skladě.
        /// </summary>
        /// <param name="aIdNaSklade"></param>
        /// <returns></returns>
        public static string GetSklad(int aIdNaSklade)
        {
            // The integer ID is formatted directly into the SQL text, and the warehouse code is
            // returned as a string.
            string query = string.Format(@"SELECT id_sklad FROM pomucky_na_sklade WHERE id_na_sklade = {0}", aIdNaSklade);
            return SqlPrikaz.ExecuteScalarString(query, null, true);
        }

        /// <summary>
        /// Vrátí název všech dostupných skladů.
        /// </summary>
        /// <returns></returns>
        private static List<string> GetSkladyList()
        {
            DataTable dt = GetSklady();
            // Returns just the trimmed codes of the warehouses visible to the current user, taken
            // from GetSklady.
            List<string> s = dt.AsEnumerable().Select((row) => row.Field<string>("sklad").Trim()).ToList();
            return s;
        }

        #endregion
        #region pomucky_grid
        /// <summary>
        /// Vrací datu pro pomucky gridview do pomucek.ascx
        /// </summary>
        /// <returns></returns>
        public static DataTable GetDataProPomuckyGrid()
        {
            // The LEFT JOINs replace the stored unit code, risk code and type ID with their
            // readable names, keeping items whose references are missing. The unit join is
            // restricted to codebook 10.
            DataTable dt = Data.SqlPrikaz.ExecuteCommand(
                "SELECT id_pomucky, nazev, t.vyznam as jednotka, perioda, vracet, min_vyd_mn, r.vyznam as rizika, " +
                "naz_cis as typ, amortizace FROM pomucky p left join univ_cisel t on jednotka = t.cislo and id = 10 " +
                "left join cis_rizik r on p.cis_rizik = r.cislo left join pomu_cis on id_cis_typ = id_cis", true);
            // Two text columns are added. atributy is filled below, while atributyBox is left
            // empty here.
            dt.Columns.Add("atributy");
            dt.Columns.Add("atributyBox");
            foreach (DataRow dr in dt.Rows)
            {
                // This runs one extra attribute query per item row.
                dr["atributy"] = GetAtributyNazvyString(dr["id_pomucky"].ToString().Trim());
                string x = GetNullOrData.GetString(dr["vracet"]).Trim();
                // The stored return flag is mapped for display: "n" becomes Ne, "a" becomes Ano
                // and "j" becomes Kamkoliv. Any other value, including null or empty, shows as Ne.
                switch (x)
                {
                    case "n": x = "Ne";
                        break;
                    case "a": x = "Ano";
                        break;
                    case "j": x = "Kamkoliv";
                        break;
                    default: x = "Ne";
                        break;
                }//nastavení na ano/ne
                dr["vracet"] = x;
                // A NULL amortisation flag is shown as "Ano", as is "a"; any other stored value
                // shows as "Ne".
                if (dr["amortizace"] != DBNull.Value)
                    dr["amortizace"] = dr["amortizace"].ToString().Trim() == "a" ? "Ano" : "Ne";
                else
                    dr["amortizace"] = "Ano";
            }
            return dt;
        }

        /// <summary>
        /// Vrací naformátovaný string všech atributů, kterými pomůcka disponuje.
        /// </summary>
        /// <param name="id_pomucky"></param>
        /// <returns></returns>
        private static string GetAtributyNazvyString(string id_pomucky)
        {
            // Attribute names are joined with ", ", and null rather than an empty string is
            // returned when the item has none.
            string nazvy = "";
            List<atribut> list = GetAtributyPomucky(id_pomucky);
            foreach (atribut a in list)
            {
                if(!string.IsNullOrEmpty(nazvy))
                    nazvy += ", ";
                nazvy += a.nazev;
            }

            if (string.IsNullOrEmpty(nazvy))
                return null;
            else
                return nazvy;
        }

        /// <summary>
        /// Updatuje pomůcku.
        /// </summary>
        /// <param name="id_pomucky">ID pomůcky</param>
        /// <param name="nazev">Název pomůcky</param>
        /// <param name="jednotka">Jednotka pomůcky</param>
        /// <param name="perioda">Plánovaná perioda dní</param>
        /// <param name="vracet">Má se vracet?</param>
        /// <param name="min_vyd_mn">Minimální vydané množství</param>
        /// <param name="cis_rizik">Nebezpečí</param>
        /// <param name="id_cis_typ">Typ</param>
        /// <param name="amort">Vypočítávat objemy amortu?</param>
        public static void UpdatePomucku(string id_pomucky, string nazev, string jednotka, int? perioda = null, string vracet = null,
            int? min_vyd_mn = null, string cis_rizik = null, int? id_cis_typ = null, bool? amort = false)
        {
            // The SET clause is built only from the values that are supplied. Name and unit are
            // included when non-empty after trimming, period and minimum quantity when not null,
            // and the return mode when non-empty.
            string sql = "UPDATE pomucky SET";

            if (!string.IsNullOrEmpty(nazev.Trim()))
                sql += " nazev=@nazev,";
            if (!string.IsNullOrEmpty(jednotka.Trim()))
                sql += " jednotka=@jednotka,";
            if (perioda != null)
                sql += " perioda=@perioda,";
            if (!string.IsNullOrEmpty(vracet))
                sql += " vracet=@vracet,";
            if (min_vyd_mn != null)
                sql += " min_vyd_mn=@min_vyd_mn,";
            // This tests only for the exact empty string. A null risk is written as NULL, while ""
            // leaves the column unchanged.
            if (cis_rizik != string.Empty)
                sql += " cis_rizik=@cis_rizik,";
            // The type may change only when no current stock of this item uses sizes of a
            // different type; otherwise this throws before anything is written.
            if (id_cis_typ != null)
            {
                int pocetNaSklade = GetPocetNaSklade(id_pomucky, (int)id_cis_typ);
                if (pocetNaSklade > 0)
                    throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Nelze změnit typ pomůcky, " +
                        "protože jsou s tímto typem pomůcky vedeny pomůcky na skladě.%]"));
                else
                    sql += " id_cis_typ=@id_cis_typ,";
            }
            // amort defaults to false, so a caller that omits it writes "n". Only an explicit null
            // leaves the column unchanged.
            if (amort != null)
                sql += " amortizace=@amortizace,";

            // Every appended fragment ends with a comma, and the last character is cut off before
            // the WHERE clause is added.
            sql = sql.Substring(0, sql.Length - 1);
            sql += " WHERE id_pomucky=@id_pomucky";

            string _amort = null;
            if (amort != null)
                _amort = (amort == true) ? "a" : "n";

            // All parameters are added whether or not their placeholder appears in the SQL.
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);
            SqlPrikaz.AddInParametr(param, "nazev", DbType.String, nazev);
            SqlPrikaz.AddInParametr(param, "jednotka", DbType.String, jednotka);
            SqlPrikaz.AddInParametr(param, "perioda", DbType.Int16, perioda);
            SqlPrikaz.AddInParametr(param, "vracet", DbType.String, vracet);
            SqlPrikaz.AddInParametr(param, "min_vyd_mn", DbType.Int16, min_vyd_mn);
            SqlPrikaz.AddInParametr(param, "cis_rizik", DbType.String, cis_rizik);
            SqlPrikaz.AddInParametr(param, "id_cis_typ", DbType.Int16, id_cis_typ);
            SqlPrikaz.AddInParametr(param, "amortizace", DbType.String, _amort);
            SqlPrikaz.ExecuteNonQuery(sql, true, param);
        }

        /// <summary>
        /// Vrací počet pomůcek na skladě určité pomůcky, které jsou typově rozdílné od aIdCisTyp
        /// </summary>
        /// <param name="aIdPomucky"></param>
        /// <param name="aIdCisTyp"></param>
        public static int GetPocetNaSklade(string aIdPomucky, int aIdCisTyp)
        {
            // This counts current stock rows (dat_znepl IS NULL) of the item whose size belongs to
            // a type other than aIdCisTyp. For example, with stock held in sizes of type 3, asking
            // for type 5 gives a positive count, while asking for type 3 gives 0.
            string query = $@"
                SELECT COUNT(id_pomucky) FROM pomucky_na_sklade
                JOIN pomucky_cis_vel ON pomucky_na_sklade.id_velikosti = pomucky_cis_vel.id_velikosti
                WHERE dat_znepl IS NULL
                    AND id_pomucky = @idPomucky
                    AND id_cis <> @idCisTyp";

            ParametryPrikazu par = new ParametryPrikazu
            {
                new VelmeZoString("idPomucky", aIdPomucky),
                new VelmeZoInt32("idCisTyp", aIdCisTyp),
            };

            return SqlPrikaz.ExecuteScalarInt32(query, par, 0);
        }

        /// <summary>
        /// Smaže pomůcku, jen pokud neexistuje název (její ID) v pomucky_na_sklade nebo v pomucky_vydane.
        /// </summary>
        /// <param name="id_pomucky"></param>
        public static void DeletePomucku(string id_pomucky)
        {
            // Deletion is blocked first by items still held in stock and then by items still
            // issued. Either check throws with the item ID in the message, and the DELETE runs
            // only if both pass.
            if (GetPomuckyNaSklade(id_pomucky: id_pomucky).Rows.Count > 0)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Na skladě jsou stále vedeny pomůcky s ID %]" + id_pomucky +
                    ". [%Pomůcku není možné z číselníku smazat%].")); 
            }
            if (GetVydane(id_pomucky: id_pomucky).Rows.Count > 0)
            {
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Stále jsou vydány pomůcky s ID %]" + id_pomucky +
                    ". [%Pomůcku není možné z číselníku smazat%]."));
            }

            string sql = "delete from pomucky where id_pomucky=@id_pomucky";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, id_pomucky);

            SqlPrikaz.ExecuteNonQuery(sql, true, param);
        }
        #endregion
        #region pomucky_atributy
        /// <summary>
        /// Založí nový atribut.
        /// </summary>
        /// <param name="aIdPomucky"></param>
        /// <param name="aNazev"></param>
        public static int? ZalozAtribut(string aIdPomucky, string aNazev)
        {
            // Nothing is inserted and null is returned when the item does not exist or the name is
            // empty.
            int? aIdAtributu = null;
            if (ExistujeIdPomucky(aIdPomucky) && !string.IsNullOrEmpty(aNazev))
            {
                // The {0} placeholder is left for InsertWithSerial, which is given the table and
                // the key column id_atributu; its result is returned as the new attribute ID.
                string sql = @"INSERT INTO pomucky_atribut VALUES({0}, @nazev, @id_pomucky)";
                ParametryPrikazu param = new ParametryPrikazu()
                {
                    new VelmeZo("id_pomucky", DbType.String, aIdPomucky),
                    new VelmeZo("nazev", DbType.String, aNazev),
                };
                aIdAtributu = SqlPrikaz.InsertWithSerial(sql, "pomucky_atribut", "id_atributu", true, param);
            }
            return aIdAtributu;
        }

        /// <summary>
        /// Vrátí všechny existující atributy.
        /// </summary>
        /// <returns></returns>
        public static DataTable GetVsechnyAtributy()
        {
            // Returns attribute names made distinct across all items, not per item.
            return Data.SqlPrikaz.ExecuteCommand("select distinct(nazev) as atribut from pomucky_atribut");
        }
        #endregion
        #region pomucky_velikosti
        /// <summary>
        /// Vrací velikosti pomůcky daného typu.
        /// </summary>
        /// <param name="id_cis"></param>
        /// <returns></returns>
        public static DataTable GetVelikostiTypu(short id_cis)
        {
            // Sizes of one type, ordered by gender and then by size ID.
            string sql = "select * from pomucky_cis_vel where id_cis=@id_cis order by pohlavi, id_velikosti";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_cis", DbType.Int16, id_cis);

            return SqlPrikaz.ExecuteCommand(sql, true, ref param);
        }

        /// <summary>
        /// Vrací velikost pomůcky na určitém místě skladu.
        /// </summary>
        public static DataTable GetVeliostiNaSklade(int id_na_sklade)
        {
            // Returns every size of the item's type, not just the size held at this stock place.
            // The RIGHT JOIN keeps the row even when the type has no sizes, with id_velikosti then
            // NULL.
            string sql = "select v.id_velikosti, hodnota, pohlavi from pomucky_cis_vel v right join pomucky p" +
                " on p.id_cis_typ = v.id_cis join pomucky_na_sklade s on s.id_pomucky = p.id_pomucky where id_na_sklade = @id_na_sklade";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_na_sklade", DbType.Int32, id_na_sklade);

            return SqlPrikaz.ExecuteCommand(sql, ref param);
        }

        /// <summary>
        /// Vrací velikost pomůcky přes životní cyklus (id číselníku pomůcky).
        /// </summary>
        /// <param name="aIdPomucky"></param>
        /// <param name="aPodlePohlavi">třeba false při vrácení s řádkem pro volbu "vše"</param> 
        public static List<VelikostPomucky> GetVelikostiPomucky(string aIdPomucky, bool aPodlePohlavi = true)
        {
            // The outer join keeps the item when its type has no sizes. A NULL size ID is later
            // read as 0.
            string strSql = @"
                SELECT id_velikosti, hodnota, pohlavi
                FROM pomucky_cis_vel v
                RIGHT OUTER JOIN pomucky p ON p.id_cis_typ = v.id_cis
                WHERE id_pomucky = @id_pomucky";

            // The gender filter keeps sizes for the current user's gender plus unisex "v". With
            // the filter on, the NULL rows from the outer join are dropped.
            if (aPodlePohlavi)
                strSql += " AND (pohlavi = @pohlavi OR pohlavi = 'v')";

            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "id_pomucky", DbType.String, aIdPomucky);

            if (aPodlePohlavi)
            {
                string pohlavi;
                // Gender is derived from the birth number of the current user (Globals.OsCislo).
                // Any failure falls back to "m".
                try { pohlavi = F_RodneCislo.Zena(Pracovnik.RodneCislo(Globals.OsCislo)) == true ? "z" : "m"; }
                catch { pohlavi = "m"; }
                SqlPrikaz.AddInParametr(param, "pohlavi", DbType.String, pohlavi);
            }

            List<VelikostPomucky> lst = new List<VelikostPomucky>();

            using (IDataReader dr = SqlPrikaz.ExecuteReader(strSql, param))
            {
                while (dr.Read())
                {
                    int id = Data.GetNullOrData.GetInt32(dr, "id_velikosti", 0);
                    string hodnota = Data.GetNullOrData.GetString(dr, "hodnota", true);
                    string pohlaviRS = Data.GetNullOrData.GetString(dr, "pohlavi", true);

                    // HodnotaSPohlavim appends the gender code in parentheses; for example, value
                    // "42" with gender "m" gives "42 (m)".
                    lst.Add(new VelikostPomucky() { Id = id, Hodnota = hodnota, HodnotaSPohlavim = hodnota + " (" + pohlaviRS + ")"});
                }
            }

            return lst;
        }

        /// <summary>
        /// Založí novou velikost.
        /// </summary>
        /// <param name="aHodnota">Hodnota velikosti - třeba číslo boty apod.</param>
        /// <param name="aPohlavi">Pro jaký pohlaví je určená - možnosti 'v'/'m'/'z'</param>
        /// <param name="aIdCis">Jaký pomůcky je to typ</param>
        /// <returns>ID nově založené velikosti</returns>
        public static int ZalozVelikost(string aHodnota, string aPohlavi, int aIdCis)
        {
            // The value is trimmed, required and cut to 40 characters. A gender other than "v",
            // "m" or "z" is coerced to "v", and the size codebook for aIdCis must exist.
            string aTrimHodnota = aHodnota?.Trim(), aPohlavi2 = aPohlavi;
            if (string.IsNullOrEmpty(aTrimHodnota))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Hodnota velikosti nebyla zadána%]."));
            if (aTrimHodnota.Length > 40)
                aTrimHodnota = aTrimHodnota.Substring(0, 40);
            if (aPohlavi2 != "v" && aPohlavi2 != "m" && aPohlavi2 != "z")
                aPohlavi2 = "v";
            if (!ExistujeCisVel(aIdCis))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Číselník velikostí s ID%] '" + aIdCis.ToString() + "' [%neexistuje%]."));
            string sql = "INSERT INTO pomucky_cis_vel VALUES({0}, @hodnota, @pohlavi, @id_cis)";
            ParametryPrikazu param = new ParametryPrikazu();
            SqlPrikaz.AddInParametr(param, "hodnota", DbType.String, aTrimHodnota.Trim());
            SqlPrikaz.AddInParametr(param, "pohlavi", DbType.String, aPohlavi2.ToString().Trim());
            SqlPrikaz.AddInParametr(param, "id_cis", DbType.String, aIdCis);

            // The duplicate check uses the truncated value, so two inputs that differ only after
            // the 40th character count as the same size. On success, the new id_velikosti from
            // InsertWithSerial is returned.
            if (ExistujeVelikost(aTrimHodnota, aPohlavi2, aIdCis))
                throw new Exception(Obecne.ReadGlobalResource.ZmenaTextu("[%Velikost%] '" + aTrimHodnota + "' [%již v číselníku existuje%]."));
            return SqlPrikaz.InsertWithSerial(sql, "pomucky_cis_vel", "id_velikosti", true, param);
        }
        #endregion
    }
}
