/*
 * Serves applicant (uchazeci) records to data-bound pages and to employee transfer. SeznamUch
 * turns applicants registered for today into a display table with a composed name, mail links,
 * phone, photo URL and a rejected flag. Duplicita searches for an earlier applicant with the same
 * name, and optionally the same birth number, under the system parameter u_KontrolaDupl; Insert
 * calls it before adding a row and then marks the new row with OznacDuplicitu. EvidovatZamestnance
 * reads a worker from pracovnici, passes the fields to Insert, and then _kopirujData copies the
 * worker's education, disability, training, job history, language and phone rows to the new
 * applicant number.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.ComponentModel;
using AlriDor.Data;
using AlriDor.Funkce;

namespace AlriDor.Uchazeci
{
    /// <summary>
    /// Marks the class for design-time data source tools; the Select and Insert methods carry
    /// matching DataObjectMethod attributes.
    /// </summary>
    [DataObject]
    public class Uchazeci
    {
        /// <summary>
        /// Holds no state; every other member is static.
        /// </summary>
        public Uchazeci()
        {

        }
        /// <summary>
        /// Reads applicants whose registration window contains today, where a NULL evid_od or
        /// evid_do means an open end, and builds one table row per applicant.
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public static DataTable SeznamUch()
        {
            // Správce zaměstnanců - nemá vidět staré nevalidní uchazeče z celého systému
            string lsSqlPrikaz = "SELECT os_cislo, jmeno, prijmeni, titul, ulice_trv, misto_trv, evid_od, evid_do, sysstav FROM uchazeci " +
                "WHERE (evid_od IS NULL OR evid_od <= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ") " +
                "AND (evid_do IS NULL OR evid_do >= " + SqlPrikaz.DateTimeToString(DateTime.Today) + ")";
            // Adds a company filter only when PravaNaPodnik is true, restricting the list to the
            // company of the current employee.
            if (PravaNaPodnik())
            {
                lsSqlPrikaz += " AND id_podniku = " + Globals.ViceIcoInfo.IdPodnikuAktZamestnance.ToString();
            }

            // Columns are declared up front because some are computed rather than read:
            // cele_jmeno, email, telefon, image and odmitnuty; os_cislo from the query is stored
            // as ev_cislo.
            DataTable tab = new DataTable("osUdaje_uch");
            tab.Columns.Add("ev_cislo", typeof(decimal));
            tab.Columns.Add("prijmeni", typeof(string));
            tab.Columns.Add("jmeno", typeof(string));
            tab.Columns.Add("titul", typeof(string));
            tab.Columns.Add("cele_jmeno", typeof(string));
            tab.Columns.Add("ulice_trv", typeof(string));
            tab.Columns.Add("misto_trv", typeof(string));
            tab.Columns.Add("evid_od", typeof(DateTime));
            tab.Columns.Add("evid_do", typeof(DateTime));
            tab.Columns.Add("email", typeof(string));
            tab.Columns.Add("telefon", typeof(string));
            tab.Columns.Add("image", typeof(string));
            tab.Columns.Add("odmitnuty", typeof(bool));

            // The using block disposes the reader even if building a row throws.
            using (IDataReader sqlrdr = SqlPrikaz.ExecuteReader(lsSqlPrikaz, null))
            {
                while (sqlrdr.Read())
                {
                    DataRow nr = tab.NewRow();
                    // Copies each non-NULL field by lower-cased name; NULL fields leave the column
                    // as DBNull.
                    for (int i = 0; i < sqlrdr.FieldCount; i++)
                    {
                        string s = sqlrdr.GetName(i).ToLower();
                        if (!sqlrdr.IsDBNull(i))
                            switch (s)
                            {
                                case "os_cislo":
                                    nr["ev_cislo"] = sqlrdr.GetDecimal(i);
                                    break;
                                case "evid_od":
                                case "evid_do":
                                    // Both dates are read again by column name through GetDbTDate
                                    // rather than taken from the raw reader value.
                                    nr[s] = GetNullOrData.GetDbTDate(sqlrdr, s);
                                    break;
                                default:
                                    // Query columns with no table column of the same name, such as
                                    // sysstav, are skipped here.
                                    if(nr.Table.Columns.Contains(s))
                                        nr[s] = sqlrdr[s];
                                    break;
                            }
                    }
                    // celé jméno uchazeče
                    string titul;
                    // Composes "prijmeni jmeno, titul"; e.g. prijmeni "A ", jmeno "B", titul
                    // "Ing." gives "A B, Ing.", and with no title just "A B".
                    if (nr["titul"] == DBNull.Value)
                        titul = "";
                    else
                        titul = ", " + ((string)nr["titul"]).Trim();

                    // These casts need jmeno and prijmeni to be non-NULL in the database; a DBNull
                    // value cannot be cast to string.
                    string pokJmeno = (string)nr["jmeno"];
                    string pokPrijmeni = (string)nr["prijmeni"];
                    nr["cele_jmeno"] = pokPrijmeni.Trim() + " " + pokJmeno.Trim() + titul;

                    // email & telefon
                    Personal.Uchazec utcUch = new Personal.Uchazec();
                    // The contact e-mail string is split on ", "; each address is HTML-encoded and
                    // wrapped in a mailto link, and the links are joined with a non-breaking
                    // space.
                    string[] emaily = utcUch.KontaktEmail((decimal)nr["ev_cislo"]).Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    string lsEmaily = "";
                    foreach (string e in emaily)
                    {
                        string lsEmail = HttpUtility.HtmlEncode(e);
                        lsEmaily = lsEmaily + "<a href =\"mailto:" + lsEmail + "\">" + lsEmail + "</a> &nbsp;";
                    }
                    nr["email"] = lsEmaily;
                    nr["telefon"] = utcUch.KontaktTel((decimal)nr["ev_cislo"]);
                    // Builds a relative URL to the photo page for this applicant, asking for an
                    // image no larger than 34 by 34.
                    nr["image"] = "~/Obecne/EmployeePhoto.aspx?source=uchazeci&os_cislo=" + nr["ev_cislo"].ToString() + "&maxHeight=34&maxWidth=34";

                    // evidovat 101 odmítnut
                    string sys_stav = GetNullOrData.GetString(sqlrdr, "sysstav", "");
                    // sysstav is read from the current reader row; the values "1" and "2" both set
                    // the rejected flag, and anything else, including a missing value, leaves it
                    // false.
                    nr["odmitnuty"] = sys_stav == "1" || sys_stav == "2";

                    tab.Rows.Add(nr);
                }
                // Closes explicitly before the using block disposes the reader.
                sqlrdr.Close();
            }
            return tab;
        }
        /// <summary>
        /// True only when the current customer matches the fixed identifier passed to
        /// Zakaznik.IsCurrent; SeznamUch uses it to turn on filtering by company.
        /// </summary>
        public static bool PravaNaPodnik()
        {
            return Zakaznik.IsCurrent("DALVEREX_GROUP");
        }


        /// <summary>
        /// Vrací evidenční číslo duplicitního uchazeče při uložení nového uchazeče.
        /// Na základě systémového parametru se duplicita řeší jménem nebo jménem a rodným číslem nového zaměstnance.
        /// </summary>
        /// <param name="aJmeno">Křestní jméno hledaného zaměstnance</param>
        /// <param name="aPrijmeni">Příjmení hledaného zaměstnance</param>
        /// <param name="aDatumNarozeni">Datum narození hledaného zaměstnance</param>
        /// <param name="aIdPodniku">Zahrnout do hledaní jen uchazeče z daného podniku - vícefirmy</param>
        /// <returns>Evidenční číslo nalezeného uchazeče, pokud existuje hledaný duplicitní uchazeč jinak null</returns>
        public static decimal? Duplicita(string aJmeno, string aPrijmeni, DateTime? aDatumNarozeni, int? aIdPodniku)
        {
            // -1 is the fallback value passed to ExecuteScalarDecimal, so a result of -1 means no
            // row was found.
            int ZAMESTNANEC = -1;
            // Reads the check mode for today: empty or "0" turns the check off, "2" also requires
            // a matching birth number, and any other value matches on names only.
            string systemovyParametr = Parametr_cti.Get("u_KontrolaDupl", DateTime.Today, 0);

            // když je systémový parametr nastaven na **nenastaveno** (0), nekontrolujeme duplicity
            if (string.IsNullOrWhiteSpace(systemovyParametr) || systemovyParametr == "0")
                return null;

            // když chybí kontrolní údaje, je komplikované hledat duplicitu
            if (string.IsNullOrWhiteSpace(aJmeno) || string.IsNullOrWhiteSpace(aPrijmeni))
                return null;

            // Names are compared exactly after trimming, so case or inner spacing differences are
            // not treated as duplicates.
            string lsSqlPrikaz = "SELECT os_cislo FROM uchazeci WHERE jmeno = " + SqlPrikaz.StringToDbString(aJmeno.Trim()) +
                " AND prijmeni = " + SqlPrikaz.StringToDbString(aPrijmeni.Trim());

            // do hledání ještě zahrň rozlišovací pomocné hodnoty
            if (systemovyParametr == "2")
            {
                // Mode "2" without a birth date returns null, so no duplicate is reported at all
                // rather than falling back to a name-only match.
                if (!aDatumNarozeni.HasValue)
                    return null;

                // The birth number to compare is generated from the birth date, so it only matches
                // rows whose stored rodne_cislo has that generated form.
                string lsRodneCislo = F_RodneCislo.RodneCislo(aDatumNarozeni.Value);
                lsSqlPrikaz += " AND rodne_cislo = " + SqlPrikaz.StringToDbString(lsRodneCislo);
            }

            // Kvůli vícefirma souhlasu se zaměstnanci ve struktuře systému se duplicita hledá jen mezi uchazeči daného podniku:
            if (aIdPodniku != null)
                lsSqlPrikaz += " AND id_podniku = " + aIdPodniku.ToString();

            // Prefers the lowest os_cislo among matches not marked as duplicates and falls back to
            // rows already marked only if none exist; e.g. matches 3 (marked) and 5 (unmarked)
            // give 5.
            decimal? ev_cislo = SqlPrikaz.ExecuteScalarDecimal(lsSqlPrikaz + " AND duplicita IS NULL ORDER BY os_cislo", -1);

            if (ev_cislo == ZAMESTNANEC)
                ev_cislo = SqlPrikaz.ExecuteScalarDecimal(lsSqlPrikaz + " AND duplicita IS NOT NULL ORDER BY os_cislo", -1);

            // Turns the not-found value into null so callers only need a null check.
            if (ev_cislo == ZAMESTNANEC)
                ev_cislo = null;

            return ev_cislo;
        }
        /// <summary>
        /// Označí se aktuální uchazeč jako duplicita. Slouží k pozdější kompletaci evidenčního listu duplicity.
        /// </summary>
        /// <param name="aEvCislo">Evidenční číslo aktuálního uchazeče v kontextu komponenty</param>
        /// <param name="aDuplEvCislo">Evidenční číslo duplicitního uchazeče nalezeného v systému</param>
        public static int OznacDuplicitu(decimal aEvCislo, decimal aDuplEvCislo)
        {
            // Stores the found number in the new row's duplicita column; this excludes the row
            // from the first Duplicita query and from FindZamestnanec later on.
            return SqlPrikaz.ExecuteNonQuery("UPDATE uchazeci SET duplicita = " + aDuplEvCislo.ToString() + " WHERE os_cislo = " + aEvCislo.ToString(),
                true, null);
        }
        /// <summary>
        /// Reads the listed columns of one applicant into aVysledek in the same order, e.g.
        /// {"jmeno","prijmeni"} for number 7 builds "SELECT jmeno,prijmeni FROM uchazeci WHERE
        /// os_cislo = 7".
        /// </summary>
        public static int GetPolozky(decimal aEvCislo, string[] aPolozky, out object[] aVysledek)
        {
            // The array is sized before the query, so if no row exists every element stays null
            // and the method still returns the requested count.
            aVysledek = new object[aPolozky.Length];
            string sqlPrikaz = "SELECT ";
            for (short i = 0; i < aPolozky.Length; i++)
            {
                sqlPrikaz = sqlPrikaz + aPolozky[i];
                if (i < aPolozky.Length - 1)
                {
                    sqlPrikaz = sqlPrikaz + ",";
                }
            }
            sqlPrikaz = sqlPrikaz + " FROM uchazeci WHERE os_cislo = " + aEvCislo.ToString();
            
            IDataReader sqlRdr = null;
            try
            {
                sqlRdr = SqlPrikaz.ExecuteReader(sqlPrikaz, null);
                if (sqlRdr.Read())
                    sqlRdr.GetValues(aVysledek);
            }
            finally
            {
                // The finally block closes and disposes the reader whether or not the read threw.
                if (sqlRdr != null)
                {
                    if (!sqlRdr.IsClosed) sqlRdr.Close();
                    sqlRdr.Dispose();
                }
            }

            // Returns the number of requested columns, not a found or not-found flag.
            return aVysledek.Length;
        }
        /// <summary>
        /// Najde pracovníka odpovídajícího danému uchazeči
        /// </summary>
        /// <param name="os_cislo">evidenční číslo uchazeče</param>
        /// <returns>os.číslo pracovníka</returns>
        public static decimal? FindZamestnanec(decimal os_cislo)
        {
            // Takes a worker number from pracovnici and returns the matching applicant number, or
            // null.
            string jmeno = "";
            string prijmeni = "";
            string rodneCislo = null;
            using (IDataReader sqlrdr = SqlPrikaz.ExecuteReader(
                "SELECT jmeno, prijmeni, rodne_cislo, id_podniku FROM pracovnici WHERE os_cislo = " + os_cislo.ToString(), null))
            {
                if (sqlrdr.Read())
                {
                    jmeno = GetNullOrData.GetString(sqlrdr, 0, true);
                    prijmeni = GetNullOrData.GetString(sqlrdr, 1, true);
                    rodneCislo = GetNullOrData.GetString(sqlrdr, 2, true);
                    int idPodniku = GetNullOrData.GetInt32(sqlrdr, 3, 1);
                }
                sqlrdr.Close();
            }
            // Without a birth number of at least six characters no search is made and null is
            // returned.
            if (rodneCislo != null && rodneCislo.Length >= 6)
            {
                // Matches three stored forms of the same birth number: as is, as the first six
                // digits plus "000" (e.g. "8001011234" gives "800101000"), and as regenerated from
                // the derived birth date.
                string rodneCisloPodle9mistne = rodneCislo.Substring(0, 6) + "000";
                string rodneCisloPodle10mistne = F_RodneCislo.RodneCislo(F_RodneCislo.DatumNarozeni(rodneCislo));
                // Only applicants not marked as duplicates are considered, and names must match
                // exactly as read from the worker.
                decimal evc= SqlPrikaz.ExecuteScalarDecimal(
                "select os_cislo from uchazeci where jmeno=" + SqlPrikaz.ValueToString(jmeno) + " and prijmeni=" + SqlPrikaz.ValueToString(prijmeni) +
                " and (rodne_cislo=" + SqlPrikaz.ValueToString(rodneCislo) + 
                " or rodne_cislo=" + SqlPrikaz.ValueToString(rodneCisloPodle9mistne) + 
                " or rodne_cislo=" + SqlPrikaz.ValueToString(rodneCisloPodle10mistne) + ") and duplicita is null", 0);
                
                // The fallback 0 means no match, so only a positive number is returned.
                if(evc>0) return evc;
            }
            return null;
        }


        /// <summary>
        /// Uloží novou evidenci našeho uchazeče do databázové tabulky OSUdaje_uch.
        /// </summary>
        /// <param name="ev_cislo">Parametr, který vrací evidenční číslo uchazeče.</param>
        /// <param name="prijmeni">Příjmení uchazeče.</param>
        /// <param name="jmeno">Jméno uchazeče.</param>
        /// <param name="titul">Titul uchazeče, je-li.</param>
        /// <param name="rodne_jmeno">Rodné jméno uchazeče, je-li.</param>
        /// <param name="rodne_cislo">Rodné číslo uchazeče.</param>
        /// <param name="pohlavi">Pohlaví uchazeče.</param>
        /// <param name="misto_narozeni">Místo narození uchazeče.</param>
        /// <param name="stat_nar">Stát narození uchazeče.</param>
        /// <param name="rodin_stav">Rodinný stav uchazeče.</param>
        /// <param name="narodnost">Národnost uchazeče, je-li.</param>
        /// <param name="st_prisl">Státní příslušnost uchazeče.</param>
        /// <param name="cislo_op">Číslo občanského průkazu uchazeče.</param>
        /// <param name="cislo_pasu">Číslo cestovního pasu uchazeče.</param>
        /// <param name="bran_pov">Branná povinnost.</param>
        /// <param name="ulice_trv">Ulice trvalého bydliště.</param>
        /// <param name="misto_trv">Místo trvalého bydliště.</param>
        /// <param name="psc_trv">PSČ trvalého bydliště.</param>
        /// <param name="ulice_prech">Ulice přechodného bydliště.</param>
        /// <param name="misto_prech">Místo přechodného bydliště.</param>
        /// <param name="psc_prech">PSČ přechodného bydliště.</param>
        /// <param name="kmen_str">Kmenový střip.</param>
        /// <param name="zmen_prac_sch">Změněná pracovní schopnost</param>
        /// <param name="druh_duchodu">Druh důchodu.</param>
        /// <param name="duchod_od">Od kdy pobírá důchod.</param>
        /// <param name="datum_nastupu">Datum nástupu.</param>
        /// <param name="deti_pro_duch">Děti pro daňové zvýhodnění.</param>
        /// <param name="titul_za">Titul za jménem.</param>
        /// <param name="zam_roky">Počet roků zaměstnání</param>
        /// <param name="tr_ulice">Adresa stávajícího zaměstnavatele - Ulice</param>
        /// <param name="tr_cislo">Adresa stávajícího zaměstnavatele - Číslo popisné/orientační.</param>
        /// <param name="pr_ulice">Adresa prvního zaměstnavatele - Ulice</param>
        /// <param name="pr_cislo">Adresa prvního zaměstnavatele - Číslo popingí/orientační.</param>
        /// <param name="evid_od">Evidovat od (datum).</param>
        /// <param name="evid_do">Uchazeč lze evidovat jen do (datum).</param>
        /// <param name="id_stat">Kod státu v tabulce STATY</param>
        /// <param name="stat_adr">Popis státu, pokud není v tabulce STATY</param>
        /// <param name="student">Je či nebo student.</param>
        /// <param name="dat_souhl101">Datum souhlasu uchazeče s platností evidence - nesmí být pozdější než Datum dnešní.</param>
        [DataObjectMethod(DataObjectMethodType.Insert)]
        public static void Insert(
                out decimal? ev_cislo,
                string prijmeni,
                string jmeno,
                string titul,
                string rodne_jmeno,
                string rodne_cislo,
                string pohlavi,
                string misto_narozeni,
                string stat_nar,
                string rodin_stav,
                string narodnost,
                string st_prisl,
                string cislo_op,
                string cislo_pasu,
                string bran_pov,
                string ulice_trv,
                string misto_trv,
                string psc_trv,
                string ulice_prech,
                string misto_prech,
                string psc_prech,
                string kmen_str,
                string zmen_prac_sch,
                string druh_duchodu,
                DateTime? duchod_od,
                DateTime? datum_nastupu,
                int? deti_pro_duch,
                string titul_za,
                int? zam_roky,
                string tr_ulice,
                string tr_cislo,
                string pr_ulice,
                string pr_cislo,
                DateTime? evid_od,
                DateTime? evid_do,
                int? id_stat,
                string stat_adr,
                string student,
                DateTime? dat_souhl101,
                string zdroj,
                int? id_podniku
            )
        {
            // Step added to a candidate number while it is already taken in the archive.
            int ZAMESTNANEC = 1;
            decimal? duplEvCislo;
            // The duplicate check runs before the INSERT so the new row cannot match itself.
            DateTime datum_narozeni = F_RodneCislo.DatumNarozeni(rodne_cislo);
            duplEvCislo = Duplicita(jmeno, prijmeni, datum_narozeni, id_podniku);
            // The next number is max(os_cislo) + 1; if the query yields its fallback 0, e.g. on an
            // empty table, the first number is 1.
            ev_cislo = 1 + SqlPrikaz.ExecuteScalarDecimal("SELECT max(os_cislo) FROM uchazeci", 0);

            // kontrola existence čísla v archivu
            short lnNalez = 0;
            // Skips numbers present in u_archiv; e.g. max 40 with 41 and 42 archived ends at 43.
            do
            {
                lnNalez = SqlPrikaz.ExecuteScalarInt16("SELECT count(*) FROM u_archiv WHERE os_cislo = " + ev_cislo.ToString(), 0);
                if (lnNalez > 0)
                    ev_cislo += ZAMESTNANEC;
            } while (lnNalez > 0);

            // Parameter names must match the VelmeZo names below, which differ from the column
            // names in two places: @rodne_jm and @tit_za.
            string lsSqlPrikaz = @"INSERT INTO uchazeci 
(os_cislo, prijmeni, jmeno, titul, rodne_jmeno, rodne_cislo, pohlavi, misto_narozeni, stat_nar, rodin_stav, narodnost, st_prisl,
cislo_op, cislo_pasu, bran_pov, ulice_trv, misto_trv, psc_trv, ulice_prech, misto_prech, psc_prech,
kmen_str, zmen_prac_sch, druh_duchodu, duchod_od, datum_nastupu, deti_pro_duch, titul_za, zam_roky,
tr_ulice, tr_cislo, pr_ulice, pr_cislo, evid_od, evid_do, id_stat, stat_adr, student, dat_souhl101, zdroj, id_podniku) 
VALUES
(@os_cislo, @prijmeni, @jmeno, @titul, @rodne_jm, @rodne_cislo, @pohlavi, @misto_narozeni, @stat_nar, @rodin_stav, @narodnost, @st_prisl,
@cislo_op, @cislo_pasu, @bran_pov, @ulice_trv, @misto_trv, @psc_trv, @ulice_prech, @misto_prech, @psc_prech,
@kmen_str, @zmen_prac_sch, @druh_duchodu, @duchod_od, @datum_nastupu, @deti_pro_duch, @tit_za, @zam_roky,
@tr_ulice, @tr_cislo, @pr_ulice, @pr_cislo, @evid_od, @evid_do, @id_stat, @stat_adr, @student, @dat_souhl101, @zdroj, @id_podniku)";


            // Each value is bound with an explicit DbType, and the counts for deti_pro_duch and
            // zam_roky are bound as Int16.
            ParametryPrikazu lsParam = new ParametryPrikazu(){                            
                new VelmeZo("os_cislo", ev_cislo, null, DbType.Decimal),
                
                new VelmeZo("prijmeni", prijmeni, null, DbType.String),
                new VelmeZo("jmeno", jmeno, null, DbType.String),
                new VelmeZo("titul", titul, null, DbType.String),
                new VelmeZo("rodne_jm", rodne_jmeno, null, DbType.String),
                new VelmeZo("rodne_cislo", rodne_cislo, null, DbType.String),
                new VelmeZo("pohlavi", pohlavi, null, DbType.String),
                new VelmeZo("misto_narozeni", misto_narozeni, null, DbType.String),
                new VelmeZo("stat_nar", stat_nar, null, DbType.String),
                
                new VelmeZo("rodin_stav", rodin_stav, null, DbType.String), 
                new VelmeZo("narodnost", narodnost, null, DbType.String),
                new VelmeZo("st_prisl", st_prisl, null, DbType.String), 
                
                new VelmeZo("cislo_op", cislo_op, null, DbType.String), 
                new VelmeZo("cislo_pasu", cislo_pasu, null, DbType.String), 
                new VelmeZo("bran_pov", bran_pov, null, DbType.String),
                
                new VelmeZo("ulice_trv", ulice_trv, null, DbType.String),
                new VelmeZo("misto_trv", misto_trv, null, DbType.String),
                new VelmeZo("psc_trv", psc_trv, null, DbType.String),
                
                new VelmeZo("ulice_prech", ulice_prech, null, DbType.String),
                new VelmeZo("misto_prech", misto_prech, null, DbType.String),
                new VelmeZo("psc_prech", psc_prech, null, DbType.String),
                
                new VelmeZo("kmen_str", kmen_str, null, DbType.String),
                new VelmeZo("zmen_prac_sch", zmen_prac_sch, null, DbType.String),
                new VelmeZo("druh_duchodu", druh_duchodu, null, DbType.String),
                new VelmeZo("duchod_od", duchod_od, null, DbType.DateTime),
                new VelmeZo("datum_nastupu", datum_nastupu, null, DbType.DateTime),
                new VelmeZo("deti_pro_duch", deti_pro_duch, null, DbType.Int16),
                new VelmeZo("tit_za", titul_za, null, DbType.String),
                new VelmeZo("zam_roky", zam_roky, null, DbType.Int16),
                
                new VelmeZo("tr_ulice", tr_ulice, null, DbType.String),
                new VelmeZo("tr_cislo", tr_cislo, null, DbType.String),
                new VelmeZo("pr_ulice", pr_ulice, null, DbType.String),
                new VelmeZo("pr_cislo", pr_cislo, null, DbType.String),
                
                new VelmeZo("evid_od", evid_od, null, DbType.DateTime),
                new VelmeZo("evid_do", evid_do, null, DbType.DateTime),
                
                new VelmeZo("id_stat", id_stat, null, DbType.Int32),
                new VelmeZo("stat_adr", stat_adr, null, DbType.String),
                new VelmeZo("student", student, '?', DbType.String),
                new VelmeZo("dat_souhl101", dat_souhl101, null, DbType.DateTime),
                new VelmeZo("zdroj", zdroj, null, DbType.String),
                new VelmeZo("id_podniku", id_podniku, null, DbType.Int32)
            };

            // The row must exist before OznacDuplicitu runs, because the marking is an UPDATE of
            // this row.
            SqlPrikaz.ExecuteNonQuery(lsSqlPrikaz, ref lsParam, true);

            // A duplicate number of 0 is treated as no duplicate.
            if (duplEvCislo != null && duplEvCislo != 0)
                OznacDuplicitu(ev_cislo.Value, duplEvCislo.Value);
        }

        /// <summary>
        /// Creates an applicant from worker os_cislo and returns the new applicant number, or null
        /// if the worker does not exist.
        /// </summary>
        public static decimal? EvidovatZamestnance(decimal os_cislo)
        {
            decimal? ev_cislo = null;

            string prijmeni, jmeno, titul, rodne_jmeno, rodne_cislo, cislo_op, cislo_pasu, misto_narozeni, rodin_stav, narodnost, st_prisl,
                ulice_trv, misto_trv, psc_trv, ulice_prech, misto_prech, psc_prech, kmen_str, bran_pov, zmen_prac_sch, druh_duchodu,
                tr_ulice, tr_cislo, pr_ulice, pr_cislo,
                stat_nar, titul_za, student;

            DateTime? duchod_od;
            decimal? id_podniku;

            string pohlavi = "";

            // Reader indices used below follow this select list's column order, so any change to
            // the list must shift the indices to match.
            using (IDataReader sqlrdr = SqlPrikaz.ExecuteReader(
                @"SELECT prijmeni, jmeno, titul, rodne_jmeno, rodne_cislo, cislo_op, cislo_pasu, misto_narozeni, rodin_stav, narodnost, st_prisl, kmen_str, 
 ulice_trv, misto_trv, psc_trv, ulice_prech, misto_prech, psc_prech, bran_pov, zmen_prac_sch, druh_duchodu, duchod_od, zdrav_poj, zdrav_poj_od, min_zdrav_poj, 
 tr_ulice, tr_cislo, pr_ulice, pr_cislo, stat_nar, titul_za, id_podniku, student 
 FROM pracovnici WHERE os_cislo = @os_cislo",
                new ParametryPrikazu(){                            
                    new VelmeZo("os_cislo", os_cislo)
                }))
            {
                if (sqlrdr.Read())
                {
                    prijmeni = GetNullOrData.GetString(sqlrdr, 0, true);
                    jmeno = GetNullOrData.GetString(sqlrdr, 1, true);
                    titul = GetNullOrData.GetString(sqlrdr, 2, true);
                    rodne_jmeno = GetNullOrData.GetString(sqlrdr, 3, true);
                    rodne_cislo = GetNullOrData.GetString(sqlrdr, 4, true);
                    cislo_op = GetNullOrData.GetString(sqlrdr, 5, true);
                    cislo_pasu = GetNullOrData.GetString(sqlrdr, 6, true);
                    misto_narozeni = GetNullOrData.GetString(sqlrdr, 7, true);
                    rodin_stav = GetNullOrData.GetString(sqlrdr, 8, true);
                    narodnost = GetNullOrData.GetString(sqlrdr, 9, true);
                    st_prisl = GetNullOrData.GetString(sqlrdr, 10, true);
                    kmen_str = GetNullOrData.GetString(sqlrdr, 11, true);

                    ulice_trv = GetNullOrData.GetString(sqlrdr, 12, true);
                    misto_trv = GetNullOrData.GetString(sqlrdr, 13, true);
                    psc_trv = GetNullOrData.GetString(sqlrdr, 14, true);
                    ulice_prech = GetNullOrData.GetString(sqlrdr, 15, true);
                    misto_prech = GetNullOrData.GetString(sqlrdr, 16, true);
                    psc_prech = GetNullOrData.GetString(sqlrdr, 17, true);
                    bran_pov = GetNullOrData.GetString(sqlrdr, 18, true);
                    zmen_prac_sch = GetNullOrData.GetString(sqlrdr, 19, true);
                    druh_duchodu = GetNullOrData.GetString(sqlrdr, 20, true);
                    duchod_od = GetNullOrData.GetDateTime(sqlrdr, 21);
                    // Columns 22 to 24 are read but their values are not kept or passed on.
                    GetNullOrData.GetInt32(sqlrdr, 22);
                    GetNullOrData.GetDateTime(sqlrdr, 23);
                    GetNullOrData.GetInt32(sqlrdr, 24);

                    tr_ulice = GetNullOrData.GetString(sqlrdr, 25, true);
                    tr_cislo = GetNullOrData.GetString(sqlrdr, 26, true);
                    pr_ulice = GetNullOrData.GetString(sqlrdr, 27, true);
                    pr_cislo = GetNullOrData.GetString(sqlrdr, 28, true);

                    stat_nar = GetNullOrData.GetString(sqlrdr, 29, true);
                    titul_za = GetNullOrData.GetString(sqlrdr, 30, true);
                    // A NULL id_podniku is read with the fallback 1 passed to GetInt32, so the
                    // cast in the Insert call gets a value.
                    id_podniku = GetNullOrData.GetInt32(sqlrdr, 31, 1);
                    student = GetNullOrData.GetString(sqlrdr, 32, true);

                    // Sex is derived from the birth number: "z" if Zena is true, otherwise "m";
                    // with no birth number both the number and the sex are left empty.
                    if (rodne_cislo != null)
                    {
                        if (rodne_cislo.Length >= 6)
                        {
                            pohlavi = F_RodneCislo.Zena(rodne_cislo) ? "z" : "m";
                            // Unless parameter EVID_RODCIS_UCH is "a", the stored birth number is
                            // replaced by one regenerated from its birth date.
                            if (Parametr_cti.Get ("EVID_RODCIS_UCH") != "a")
                                rodne_cislo = F_RodneCislo.RodneCislo(F_RodneCislo.DatumNarozeni (rodne_cislo), false);
                        }
                    }
                    else
                        rodne_cislo = "";

                    // Registration starts today with no end date, and fields missing from
                    // pracovnici, such as the start date and the children count, are passed as
                    // null.
                    Insert(out ev_cislo,
                        prijmeni, jmeno, titul, rodne_jmeno, rodne_cislo, pohlavi, 
                        misto_narozeni, stat_nar, rodin_stav, narodnost, st_prisl,

                        cislo_op, cislo_pasu, bran_pov,

                        ulice_trv, misto_trv, psc_trv,
                        ulice_prech, misto_prech, psc_prech,

                        kmen_str, zmen_prac_sch, druh_duchodu, duchod_od, null, null, titul_za, null,
                        tr_ulice, tr_cislo, pr_ulice, pr_cislo,

                        DateTime.Today, null, null, null, student, null, null,
                        (int)id_podniku
                    );
                    // Related rows are copied only after Insert has produced the new applicant
                    // number.
                    _kopirujData(os_cislo, ev_cislo.Value);
                }
                sqlrdr.Close();
            }


            return ev_cislo;
        }

        /// <summary>
        /// Kopírování vzdělání, invalidnich prav, skolení, historie firem, znalosti jazyků, telefonů
        /// </summary>
        private static void _kopirujData(decimal idc_oscis_zam, decimal ldc_evcis)
        {
            // vzdělání
            SqlPrikaz.ExecuteNonQuery(
                "INSERT INTO u_vzdelani" +
                "(os_cislo, stupen, obor, ved_kval, druh_zkousky, rok_ukonc, tit, skola) " +
                " SELECT " + ldc_evcis.ToString() + ", stupen, obor, ved_kval, druh_zkousky, rok_ukonc, tit, skola " +
                " FROM vzdelani WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null);

            // invalidita
            SqlPrikaz.ExecuteNonQuery(
                "INSERT INTO u_invalide" +
                "(os_cislo, stupen, dat_od, dat_do) " +
                " SELECT " + ldc_evcis.ToString() + ", stupen, dat_od, dat_do " +
                " FROM invalide " +
                " WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null);

            // školení
            SqlPrikaz.ExecuteNonQuery(
                "INSERT INTO u_sko_sezn(os_cislo, p_cislo, cis_osve, c_listiny, datum, " +
                " plati_do, naklady, skoleni, lektor, typ) " +
                " SELECT " + ldc_evcis.ToString() + ", p_cislo, cis_osve, c_listiny, datum, " +
                " plati_do, naklady, skoleni, lektor, typ " +
                " FROM sko_sezn " +
                " WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null);

            // záznam o kopii
            string lsZaznam;
            // Earlier statements copied education, disability and training rows with INSERT ...
            // SELECT, putting the applicant number in place of the worker number; this text
            // records which worker the data came from.
            lsZaznam = "Kopie údajů zaměstnance os.číslo = " + idc_oscis_zam.ToString();
            // Writes an audit row with source 'externi' and today's date for the new applicant.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO u_sleduj (os_cislo, zdroj, infor, dat_zapis)" +
                " VALUES(" + ldc_evcis.ToString() +
                ", 'externi', " + SqlPrikaz.ValueToString(lsZaznam) + ", " + SqlPrikaz.ValueToString(DateTime.Today) + ")", true, null);

            // další kopie
            SqlPrikaz.ExecuteNonQuery("INSERT INTO u_prubeh_zam_cis" +
                "(os_cislo, naz_org, mist_vyk_prace, datum_nastupu, datum_ukonc, " +
                " datum_format, pozice, duvod, profese, vykon_fce, podriz, popis, obor) " +
                " SELECT " + ldc_evcis.ToString() + ", naz_org, " +
                " mist_vyk_prace, datum_nastupu, datum_ukonc, " +
                " datum_format, pozice, duvod, profese, vykon_fce, podriz, popis, obor " +
                " FROM prubeh_zam_cis " +
                " WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null); // historie v organizacích

            // Like every copy here, this copies all matching rows and nothing when the worker has
            // none; nothing checks existing rows, so a second call for the same pair would copy
            // them twice.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO u_jaz_znal" +
                " (os_cislo, jazyk, stupen, druh_zkousky) " +
                " SELECT " + ldc_evcis.ToString() + ", jazyk, stupen, druh_zkousky " +
                " FROM jaz_znal " +
                " WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null); // jazyky

            // Each copy runs as its own statement, so if a later one fails, the rows copied
            // earlier stay in place.
            SqlPrikaz.ExecuteNonQuery("INSERT INTO u_telefony" +
                " (os_cislo, tel_cislo, tel_kam) " +
                " SELECT " + ldc_evcis.ToString() + ", tel_cislo, tel_kam " +
                " FROM telefony " +
                " WHERE os_cislo = " + idc_oscis_zam.ToString(), true, null); // telefony


        }

        /// <summary>
        /// Reads parameter u_delka_101 for today and returns it as a short, using 6 when it is
        /// empty.
        /// </summary>
        public static short GetDelkaSouhlasuSEvidenci()
        {
            string systemovyParametr = Parametr_cti.Get ("u_delka_101", DateTime.Today, 0);
            if(string.IsNullOrEmpty(systemovyParametr))
                systemovyParametr = "6";
            // Convert.ToInt16 throws if the parameter is not a whole number in Int16 range.
            return Convert.ToInt16(systemovyParametr);
        }

    }
}
