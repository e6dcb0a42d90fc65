/*
 * Records personnel changes in the ORGANIZER table and keeps a version history in org_verze.
 * Callers enter through the Zapis overloads or the attendance helpers, which all reach the
 * five-argument Zapis. That method resolves the period and employment relationship, and may return
 * early because of configuration, attendance transfer or a null personal number. Otherwise it
 * replaces the person's period rows in organizer according to the operation code, then adds a
 * version row. JeTestovanySloupec and GetAllOperace supply the fixed lists of watched columns and
 * accepted operation codes.
 */
using System;
using System.Linq;
using System.Text;
using System.Web.SessionState;
using System.Data;
using AlriDor.Data;
using AlriDor.Dochazka;
using AlriDor.Extensions;

#pragma warning disable 1591
namespace AlriDor.Obecne
{
    [Author("XY", "2014-07-28")]
    public class Organizer
    {
        #region Properties
        /// <summary>
        /// Current working period from Globals; Zapis uses it when the caller passes no period.
        /// </summary>
        public static DateTime gd_prvni
        {
            get { return Globals.AktObdobi; }
        }
        #endregion

        /// <summary>
        /// The shorter overloads fill the missing arguments with null, so the five-argument Zapis
        /// falls back to the current period and looks up the relationship itself.
        /// </summary>
        public static bool Zapis(string as_operace)
        {
            return Zapis(as_operace, null);
        }

        public static bool Zapis(string as_operace, string as_modul)
        {
            return Zapis(as_operace, as_modul, null);
        }

        public static bool Zapis(string as_operace, string as_modul, decimal? adc_os_cislo)
        {
            return Zapis(as_operace, as_modul, adc_os_cislo, null, null);
        }

        /// <summary>
        /// Logs a bulk attendance change as operation "c" for the "KS docházka" agenda.
        /// </summary>
        public static bool DochazkaZmenaVCasechHromadna(decimal adc_os_cislo, Int16? cislo_pom, DateTime ad_obdobi)
        {
            return Zapis("c", "KS docházka", adc_os_cislo, cislo_pom, ad_obdobi);
        }

        public static bool DochazkaZmenaVCaseJednotliva(decimal adc_os_cislo, Int16? cislo_pom, DateTime ad_obdobi)
        {
            // During automatic bulk filling, individual changes are not logged; the method still
            // reports success so callers carry on.
            if (Globals.ZpracDochazky.HromZprac == DochazkaStavZpracType.AutDoplneni) {
                return true; //logovat semohou jen v případě že se jedná 
                //o jednotlivé přepočty
            }
            return Zapis("c", "KS docházka", adc_os_cislo, cislo_pom, ad_obdobi);
        }

        public static bool DochazkaZmenaZPlanuSmen(decimal adc_os_cislo, Int16? cislo_pom, DateTime ad_obdobi)
        {
            return Zapis("c", "KS docházka z plánu směn", adc_os_cislo, cislo_pom, ad_obdobi);
        }

        /// <summary>
        /// Stores "d" when the person has summed attendance for the date, otherwise removes the
        /// organizer entries of that agenda.
        /// </summary>
        public static bool DochazkaVypocet(decimal adc_os_cislo, Int16? cislo_pom, DateTime ad_obdobi)
        {
            //zjistím jestli existuje něco v dch_sumace
            //a když tak volám "d", a když ne, tak volám Delete;
            string sql = "select count(*) from dch_sumace where " +
                " os_cislo=" + SqlPrikaz.ValueToString(adc_os_cislo) +
                " and datum=" + SqlPrikaz.ValueToString(ad_obdobi);
            // Without a relationship number the count covers all of the person's relationships on
            // that date.
            if (cislo_pom != null)
                sql += " and cislo_pom=" + SqlPrikaz.ValueToString(cislo_pom);
            // ExecuteScalarInt16 falls back to 0, so a missing result counts as no rows and leads
            // to the Delete branch.
            if (SqlPrikaz.ExecuteScalarInt16(sql, (short)0) > 0) {
                return Organizer.Zapis("d", "KS docházka", adc_os_cislo,
                cislo_pom, ad_obdobi);
            }
            else {
                Delete(adc_os_cislo, cislo_pom, "KS docházka", ad_obdobi);
                return true;
            }
        }

        /// <summary>
        /// Removes the person's organizer rows for one agenda and period; with a null relationship
        /// number it removes them for every relationship.
        /// </summary>
        public static void Delete(decimal adc_os_cislo, Int16? ai_cislo_pom, string as_modul, DateTime obdobi)
        {
            string SQL = "DELETE FROM organizer " +
                " WHERE os_cislo = " + SqlPrikaz.ValueToString(adc_os_cislo) +
                " AND agenda=" + SqlPrikaz.ValueToString(as_modul) +
                " AND obdobi=" + SqlPrikaz.ValueToString(obdobi);
            if (ai_cislo_pom != null)
                SQL += " AND cislo_pom=" + SqlPrikaz.ValueToString(ai_cislo_pom);
            SqlPrikaz.ExecuteNonQuery(SQL, true);
        }
        /// <summary>
        /// metoda provádí zápis do tabulky ORGANIZER, která je zpětnou vazbou aktuálních úvazkových 
        /// vztahů jednotlivců (os_cisla a cislo_pom)
        /// </summary>
        /// <param name="as_operace"></param>
        /// <param name="as_modul"></param>
        /// <param name="adc_os_cislo"></param>
        /// <param name="ai_cislo_pom"></param>
        /// <param name="ad_obdobi">pracovní období, v němž se operace zapisuje =>pokud není uvedeno, pak je použito aktuální období</param>
        /// <returns></returns>
        public static bool Zapis(string as_operace, string as_modul, decimal? adc_os_cislo,
            Int16? ai_cislo_pom, DateTime? ad_obdobi)
        {
            // The period is the current one unless the caller gives a date, which is passed
            // through PrvniDen so rows for one period share a single stored value.
            DateTime ld_obdobi_act = gd_prvni;
            if (ad_obdobi != null) {
                ld_obdobi_act = ad_obdobi.Value.PrvniDen();
            }
            // A person without an explicit relationship gets the one Platny_Pomer reports as valid
            // in the resolved period; the attendance check below reads this value with .Value.
            if (ai_cislo_pom == null && adc_os_cislo != null) {
                ai_cislo_pom = AlriDor.Funkce.Prac_pom.Platny_Pomer(adc_os_cislo.Value, ld_obdobi_act);
            }
            #region "vypnout ORGANIZER"
            // The VypnoutOrganizer setting (default false) turns logging off: existing rows are
            // only deleted before a fixed cutoff, and nothing is inserted in either table.
            if (AlriDor.Funkce.AppConfiguration.GetAppSetting<bool>("VypnoutOrganizer", false)) {
                if (DateTime.Now < new DateTime(2017, 09, 30) && adc_os_cislo != null) {
                    Delete(adc_os_cislo.Value, ai_cislo_pom, as_modul, ld_obdobi_act);
                }
                return true;
            }
            #endregion
            // Attendance agendas are not recorded for people whose attendance transfer is switched
            // off; their existing rows are deleted before the cutoff, and the call still counts as
            // a success.
            if ((as_modul.Contains("KS docházka") && adc_os_cislo != null && !PrenosDochazky.ProvadetPrenos(adc_os_cislo.Value, ai_cislo_pom.Value))) {
                if (DateTime.Now < new DateTime(2017, 09, 30)) {
                    Delete(adc_os_cislo.Value, ai_cislo_pom, as_modul, ld_obdobi_act);
                }
                return true; //žádná evidence, vymazat 
            }

            #region "deklarace"
            string old_operace = "", old_agenda = "", old_verze = "";
            #endregion
            #region "kontroly"
            // Codes i, z, b, v, x, c and d need a person, so without one they succeed silently;
            // the other codes continue and are written with a null personal number.
            if (adc_os_cislo == null) {
                if (as_operace == "i" || as_operace == "z" || as_operace == "b" || as_operace == "v" || 
                    as_operace == "x" || as_operace == "c" || as_operace == "d")
                    return true;
            }
            #endregion
            #region "Inicializace prvotnich promennych"
            // Date and time are taken once and shared by both inserts, the time as a six-digit
            // string, e.g. 14:05:09 becomes "140509".
            DateTime ldt_datum = DateTime.Now.Date;
            string ls_cas = DateTime.Now.ToString("HHmmss");
            //Pokud je delka modulu vetsi nez 30 znaku, modul se 
            // automaticky zkrati na prvnich 30 znaku 
            if (as_modul.Length > 30) {
                // The shortened name is used in both inserts and in the comparison with the last
                // org_verze row.
                as_modul = as_modul.Substring(0, 30);
            }
            // Any code outside GetAllOperace throws, after the null-person shortcut above.
            if (!Organizer.GetAllOperace().Contains(as_operace)) {
                throw new Exception(String.Format("Zadán nekorektní příznak operace {0}", as_operace));
            }
            #endregion
            #region"hlavní sql příkazy"
            string delete, insert; //SQL prikazy"
            delete = String.Empty;
            // Codes e and u, and calls without a person, only append a row; every other code first
            // clears the person's rows for the period.
            if (as_operace != "e" && adc_os_cislo != null && as_operace != "u") {
                delete = "DELETE FROM organizer " + " WHERE os_cislo = "
                + SqlPrikaz.ValueToString(adc_os_cislo) + " AND obdobi = " +
                SqlPrikaz.ValueToString(ld_obdobi_act);
                // The filter decides which earlier rows survive: z from a non-"Docházka" agenda,
                // or b, v, m, i, keep c and d rows; z from "Docházka…" keeps only c; d keeps z, b,
                // v and m; codes such as c, s, x, r and k clear every row of that period.
                if ((as_operace == "z" && !(as_modul.StartsWith("Docházka")))
                || (as_operace == "b" || as_operace == "v" || as_operace == "m" || as_operace == "i")) {
                    delete += " AND operace NOT IN('c', 'd')";
                }
                else if (as_operace == "z" && as_modul.StartsWith("Docházka")) {
                    delete += " AND operace NOT IN ('c')";
                }
                else if (as_operace == "d") {
                    delete += " AND operace NOT in('z', 'b', 'v', 'm')";
                }
            }
            // The row stores the truncated agenda, today's date, the time string, the resolved
            // period and Globals.User.
            insert = "INSERT INTO organizer(os_cislo, cislo_pom, operace, agenda, datum, cas, obdobi, uziv) " +
                "VALUES(" + SqlPrikaz.ValueToString(adc_os_cislo)
                + "," + SqlPrikaz.ValueToString(ai_cislo_pom) + "," + SqlPrikaz.ValueToString(as_operace) + "," +
                SqlPrikaz.ValueToString(as_modul) + "," + SqlPrikaz.ValueToString(ldt_datum) + "," +
                SqlPrikaz.ValueToString(ls_cas) + "," +
                SqlPrikaz.ValueToString(ld_obdobi_act) + "," + SqlPrikaz.ValueToString(Globals.User) + ")";
            int i_pokusy = 0;
            bool ib_vykonano = false;
            string[] ls_sql = new string[2];        
            // Delete and insert are sent together and retried immediately after any exception; the
            // counter grows before each try, so the eleventh failure is rethrown, giving at most
            // eleven attempts.
            while (ib_vykonano == false) {
                try {
                    i_pokusy = i_pokusy + 1;
                    ls_sql[0] = delete;
                    ls_sql[1] = insert;
                    SqlPrikaz.ExecuteNonQuery(ls_sql, false);
                    ib_vykonano = true; //Pokud probehlo uspesne, opustime cyklus
                }
                catch {
                    if (i_pokusy > 10) {
                        throw;
                    }
                }
            }
            #endregion
            #region"verze organizeru"
            delete = string.Empty;
            insert = string.Empty;
            ls_sql = new string[2];
            // Nulls become 0 or an empty string so the org_verze queries and the Trim comparisons
            // below have concrete values.
            if (adc_os_cislo == null) adc_os_cislo = 0;
            if (ai_cislo_pom == null) ai_cislo_pom = 0;
            if (as_operace == null) as_operace = "";
            if (as_modul == null) as_modul = "";
            if (ls_cas == null) ls_cas = "";
            string ls_akt_verze;
            DateTime? ldt_old_datum;
            string ls_old_cas;
            ls_akt_verze = Globals.Verze;
            ldt_old_datum = null;
            ls_old_cas = null;
            insert = "select max(datum) from org_verze " +
            " where os_cislo = " + SqlPrikaz.ValueToString(adc_os_cislo) +
            " and cislo_pom = " + SqlPrikaz.ValueToString(ai_cislo_pom);
            // The 1900-01-01 fallback means the person and relationship have no org_verze rows
            // yet; the newest record is found by the latest date and then the latest time on that
            // date.
            ldt_old_datum = SqlPrikaz.ExecuteScalarDateTime(insert, new DateTime(1900, 1, 1));
            if (ldt_old_datum > new DateTime(1900, 1, 1)) {
                ls_old_cas = SqlPrikaz.ExecuteScalarString("select max(cas) from org_verze " +
                " where os_cislo = " + SqlPrikaz.ValueToString(adc_os_cislo) +
                " and cislo_pom = " + SqlPrikaz.ValueToString(ai_cislo_pom) +
                " and datum = " + SqlPrikaz.ValueToString(ldt_old_datum), "-1");
                // "-1" is the fallback meaning no time was found for that date, which also skips
                // reading the previous row.
                if (ls_old_cas == "-1") {
                    ls_old_cas = null;
                }
                else {
                    ls_old_cas = ls_old_cas.Trim();
                }
            }
            else {
                ldt_old_datum = null;
            }
            if (ldt_old_datum != null && ls_old_cas != null) {
                if (ldt_old_datum != null) {
                    using (IDataReader idr_reader = SqlPrikaz.ExecuteReader(" select operace, agenda, verze from org_verze " +
                   " where os_cislo = " + SqlPrikaz.ValueToString(adc_os_cislo) +
                   " and cislo_pom = " + SqlPrikaz.ValueToString(ai_cislo_pom) +
                   " and datum = " + SqlPrikaz.ValueToString(ldt_old_datum) +
                   " and cas = " + SqlPrikaz.ValueToString(ls_old_cas))) {
                        if (idr_reader.Read()) {
                            old_operace = GetNullOrData.GetString(idr_reader, 0);
                            old_agenda = GetNullOrData.GetString(idr_reader, 1);
                            old_verze = GetNullOrData.GetString(idr_reader, 2);
                        }
                        if (idr_reader != null && !idr_reader.IsClosed)
                            idr_reader.Close();
                    }
                    // If the newest row has the same operation, agenda and application version, it
                    // is deleted so the insert replaces it rather than repeating it; otherwise
                    // delete stays empty and history grows.
                    if (as_operace.Trim() == old_operace.Trim() &&
                    as_modul.Trim() == old_agenda.Trim() &&
                    ls_akt_verze.Trim() == old_verze.Trim()) {
                        delete = "delete from org_verze " +
                        " where os_cislo = " + SqlPrikaz.ValueToString(adc_os_cislo) +
                        "   and cislo_pom = " + SqlPrikaz.ValueToString(ai_cislo_pom) +
                        "   and datum = " + SqlPrikaz.ValueToString(ldt_old_datum) +
                        "   and cas = " + SqlPrikaz.ValueToString(ls_old_cas);
                    }
                }
            }
            insert = "INSERT INTO org_verze (os_cislo, cislo_pom, operace, agenda, datum, cas, obdobi, verze, uziv ) " +
                " VALUES (" + SqlPrikaz.ValueToString(adc_os_cislo) +
                "," + SqlPrikaz.ValueToString(ai_cislo_pom) +
                "," + SqlPrikaz.ValueToString(as_operace) +
                "," + SqlPrikaz.ValueToString(as_modul) +
                "," + SqlPrikaz.ValueToString(ldt_datum) +
                "," + SqlPrikaz.ValueToString(ls_cas) +
                "," + SqlPrikaz.ValueToString(ld_obdobi_act) +
                "," + SqlPrikaz.ValueToString(ls_akt_verze) +
                "," + SqlPrikaz.ValueToString(Globals.User) + ")";
            ls_sql[0] = delete;
            ls_sql[1] = insert;
            SqlPrikaz.ExecuteNonQuery(ls_sql, false);
            #endregion
            return true;
        }
        #region EVIDENCE TESTOVANÝCH SLOUPCŮ A JEJICH AUTOMATICKÝCH SPOUŠTĚNÍ
        /// <summary>
        /// Inputs are lowercased before the lookup. The out agenda is set for a known table even
        /// when the column is not in its list. The result is true only for a column listed under
        /// pracovnici or prac_pom; a null or other table returns false with an empty agenda.
        /// </summary>
        public static bool JeTestovanySloupec(string aTabulka, string aSloupec, out string aAgenda)
        {
            //Zjištění či tabulka-sloupec je v definovaných testovaných tabulkách
            aTabulka = aTabulka?.ToLower();
            aSloupec = aSloupec?.ToLower();
            aAgenda = "";
            string[] ols_sloupce = new string[] { };
            if (aTabulka == "pracovnici") {
                aAgenda = "Evidence zaměstnanců";
                ols_sloupce = new string[] { "clen_roh",  "dan_nerez",  "dan_sleva",  "datum_nastupu", "datum_vystupu",  "dluh",  
                    "duchod_od", "duchod_do", "druh_slevy",  "druh_duchodu", "kmen_str",  "min_zdrav_poj", "nepoc_soc",  "sleva_od", 
                    "sleva_do",  "vybor_oh",  "vypl_str",  "vyziv_os_nvc", "vyziv_os_exm", "student", "zdrav_poj", "zdrav_poj_od", "smluv_netto", "smluv_netto_cizi" };
            }
            else if (aTabulka == "prac_pom") {
                aAgenda = "Pracovní poměry";
                ols_sloupce = new string[] { "datum_nastupu", "datum_ukonc", "doba_uvazku",  "dov_generovat",  "dov_narok", "doplnkova_1",
                    "druh_pom_j","hod_uvazek",  "maly_rozsah",  "min_prum_dov",  "mzd_stup",  "os_hodn",  "potl_min_mzdy", "prac_kateg",  "prac_str",
                    "prem_cast",  "prum_dov",  "prum_nem", "premie_proc_ind", "smena",  "tarif",  "trida", "typ_kal",  "typ_mzdy", "typ_premii", "zak_uvazek" };
            }
            return !(String.IsNullOrEmpty(aAgenda) || ols_sloupce.Count() <= 0 || !ols_sloupce.Contains(aSloupec));
        } 
        #endregion

        /// <summary>
        /// Zapis accepts only these twelve codes; a new array is built on each call.
        /// </summary>
        public static string[] GetAllOperace()
        {
            return new string[] { "i", "z", "b", "v", "e", "u", "s", "x", "r", "k", "c", "d" };
        }
    }
}
