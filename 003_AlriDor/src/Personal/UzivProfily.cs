/*
 * Manages user access profiles: which profiles a user holds, which one is the default, and which
 * roles and row-rights kind follow from it. Most methods first check ModulProfily and return an
 * empty or neutral result when it is off. Profile assignments in prv_profily_uziv are filtered by
 * a pristup_od/pristup_do window around the current time, and roles in prv_profily_role by
 * platnost_od/platnost_do. Results are shared through session variables (active profile id,
 * evidence item, Systemizace, profily_trp) and through static RadkovePrava members (Role_id,
 * Profil_id), so later calls and other code read what earlier calls stored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using AlriDor.Data;
using AlriDor.Extensions;
using System.Linq;
using System.Web;
using AlriDor.Prava;

namespace AlriDor.Personal
{
    /// <summary>
    /// Implementuje přístup k datům aplikace "Profily uživatelů"
    /// </summary>
    [System.ComponentModel.DataObject]
    public class UzivProfily
    {
        /// <summary>
        /// Cut-off day used by UzivatelskeUcty, fixed when the instance is created.
        /// </summary>
        private DateTime mezDat;
        /// <summary>
        /// Same test as ModulProfily, except that only the web application qualifies and the mobile
        /// client does not.
        /// </summary>
        static bool _modul_profily()
        {
            if (Parametry.ParametrCti("PristupProfily") == "a" && Globals.IsWebApp()) 
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #region Funkce jsou voláné z objektového datasouru

        /// <summary>
        /// UzivatelskeUcty compares access dates with this captured day, not with the time at which
        /// it runs.
        /// </summary>
        public UzivProfily()
        {
            //Get the current date
            mezDat = DateTime.Today;
        }

        /// <summary>
        /// Vrací záznamy z tabulky profily, které se váží k uživatelskému účtu
        /// a ke kterým má uživatel aktuálně přístup
        /// </summary>
        /// <remarks></remarks>
        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public DataTable UzivatelskeUcty()
        {
            string Uzivatel = null;
            int pp = 0;
            int id_profil = 0;
            int vychozi_profil = 0;
            string nazev_profilu = null;
            int mozno_delegovat;
            string radPrav = "";
            DateTime? pristupOd;
            DateTime? pristupDo;
            int druh_rad_prav = 0;
            int role_id = 0;
            string evid_udaj = null;
            // An assignment is active when it started at or before now and either ends at or after
            // now or has no end.
            string whereUzivZastup = " p.pristup_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) + " AND ( p.pristup_do >= "
                           + SqlPrikaz.DateTimeToString(DateTime.Now) + " OR p.pristup_do IS NULL )";


            Uzivatel = Globals.User;
            decimal os_cislo = 0;
            string uzivZastup = "";//pokud je uživatel zastupován
            // A nonzero Globals.Zastupovany means the user acts for another person. That person's
            // account name is looked up so their assignments can be read as well.
            os_cislo = Globals.Zastupovany;

            if (os_cislo != 0) 
            {
                
                uzivZastup = SpravaUziv.UzivatelPodleOsobnihoCisla(os_cislo);
                
            }

            DataTable dt = new DataTable("uzivucty");

            dt.Columns.Add("poradi", typeof(int));
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("profil", typeof(string));
            dt.Columns.Add("delegace", typeof(string));
            dt.Columns.Add("pristup_od", typeof(DateTime));
            dt.Columns.Add("pristup_do", typeof(DateTime));
            dt.Columns.Add("vychozi_portal", typeof(string));
            dt.Columns.Add("rad_prava", typeof(string));
            dt.Columns.Add("druh_rad_prav", typeof(int));
            dt.Columns.Add("role_id", typeof(int));
            dt.Columns.Add("ev_udaj", typeof(string));
            // With the module off, the caller still gets the full column set, just with no rows.
            if (!ModulProfily()) 
            {
                return dt;
            }
            string sql = "SELECT p.id_profilu as id_profilu ,u.nazev_profilu as nazev_profilu,p.mozno_delegovat as mozno_delegovat,p.pristup_od as pristup_od ,p.pristup_do as pristup_do, p.vychozi_portal as vychozi_portal ";
            sql += ",u.druh_rad_prav AS druh_rad_prav, p.uzivatel as uzivatel, u.ev_udaj as ev_udaj ";
            // The join to prv_profily_role with the subquery keeps only profiles that have an
            // enabled role listed in prtl_role_akce. GROUP BY collapses the duplicates that
            // several such roles produce into one row per assignment.
            sql += "FROM prv_profily_uziv p JOIN prv_profily u ON p.id_profilu=u.id_profilu JOIN prv_profily_role o ON p.id_profilu=o.id_profilu ";
            if (os_cislo != 0)
            {
                // In substitution mode, the assignments of both the user and the substituted
                // person are read. whereUzivZastup starts with a space, so it can follow AND
                // directly.
                sql += "WHERE p.uzivatel IN (@uzivatel,@uzivatelZastup) AND o.role_id IN( Select role_id from prtl_role_akce group by role_id) AND o.povoleno=1 AND" + whereUzivZastup;
            }
            else
            {
                sql += "WHERE p.uzivatel=@uzivatel AND o.role_id IN( Select role_id from prtl_role_akce group by role_id) AND o.povoleno=1 AND" + whereUzivZastup;
            }
            sql += " GROUP BY p.id_profilu,u.nazev_profilu,p.mozno_delegovat,p.pristup_od,p.pristup_do,p.vychozi_portal,u.druh_rad_prav,p.uzivatel,u.ev_udaj";
            ParametryPrikazu par = new ParametryPrikazu();
            // @uzivatelZastup is bound only in the branch whose SQL references it.
            SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, Uzivatel);
            if (os_cislo != 0)
            {
                SqlPrikaz.AddInParametr(par, "uzivatelZastup", System.Data.DbType.String, uzivZastup);
            }
            IDataReader dr = SqlPrikaz.ExecuteReader(sql, par);

            // The finally block disposes the reader even when building a row throws.
            try
            {
                while (dr.Read())
                {
                    // pp counts every row read, including rows filtered out later, so poradi can
                    // have gaps. For example, if row 2 is skipped, the table shows 1 and 3.
                    pp = pp + 1;
                    id_profil = GetNullOrData.GetInt32(dr, "id_profilu", 0);
                    nazev_profilu = GetNullOrData.GetString(dr, "nazev_profilu", true);
                    mozno_delegovat = GetNullOrData.GetInt16(dr, "mozno_delegovat", 0);
                    pristupOd = GetNullOrData.GetDateTime(dr, "pristup_od");
                    pristupDo = GetNullOrData.GetDateTime(dr, "pristup_do");
                    vychozi_profil = GetNullOrData.GetInt16(dr, "vychozi_portal", 0);
                    druh_rad_prav = GetNullOrData.GetInt32(dr, "druh_rad_prav", 0);
                    // Uzivatel is overwritten with the account this row belongs to, which is
                    // compared with uzivZastup below.
                    Uzivatel = GetNullOrData.GetString(dr, "uzivatel", true);
                    evid_udaj = GetNullOrData.GetString(dr, "ev_udaj", true);
                    DataRow dr2 = dt.NewRow();
                    // A second, whole-day check against mezDat on top of the SQL time window. A
                    // null pristupOd makes the lifted comparison false, so such a row is skipped.
                    if (pristupOd <= mezDat && (pristupDo >= mezDat || pristupDo == null))
                    {
                        // Turns the stored rights kind into a Czech label. Codes 0, 1, 5, 11, 15,
                        // 21, 31 and 99 are named; any other code gets the fallback label.
                        switch (druh_rad_prav)
                        {
                            case 0:
                                radPrav = "Nikdo";
                                break;
                            case 1:
                                radPrav = "Výčet os. čísel a/nebo středisek";
                                break;
                            case 11:
                                radPrav = "Všichni podřízení dle systemizace";
                                break;
                            case 21:
                                radPrav = "Všichni podřízení dle organizační struktury";
                                break;
                            case 31:
                                radPrav = "Všichni podřízení dle Active Directory";
                                break;
                            case 99:
                                radPrav = "Všichni zaměstnanci";
                                break;
                            case 15:
                                radPrav = "Všichni podřízení zadaného prac. místa dle systemizace";
                                break;
                            case 5:
                                radPrav = "Zaměstnanci se stejnou evidenční položkou";
                                break;
                            default:
                                radPrav = "Neodpovídá žádnému profilu v portálu";
                                break;
                        }
                        dr2["poradi"] = pp;
                        dr2["id"] = id_profil;
                        dr2["profil"] = nazev_profilu;

                        if (mozno_delegovat == 1)
                        {
                            dr2["delegace"] = "Ano";
                        }
                        else
                        {
                            dr2["delegace"] = "Ne";
                        }
                        if (pristupOd == null)
                        {
                            dr2["pristup_od"] = DBNull.Value;
                        }
                        else
                        {
                            dr2["pristup_od"] = pristupOd;
                        }
                        if (pristupDo == null)
                        {
                            dr2["pristup_do"] = DBNull.Value;
                        }
                        else
                        {
                            dr2["pristup_do"] = pristupDo;
                        }

                        if (vychozi_profil == 0)
                        {
                            dr2["vychozi_portal"] = "-";
                        }
                        else
                        {
                            dr2["vychozi_portal"] = "Výchozí profil";
                        }
                        dr2["rad_prava"] = radPrav;
                        dr2["druh_rad_prav"] = druh_rad_prav;
                        dr2["role_id"] = role_id;
                        dr2["ev_udaj"] = evid_udaj;
                        // Kind 15 profiles are never listed. A row belonging to the substituted
                        // person is listed only when its assignment allows delegation
                        // (mozno_delegovat 1). The user's own rows are listed without that
                        // condition.
                        if (druh_rad_prav != 15)
                        {
                            if (Uzivatel != uzivZastup)
                            {
                                dt.Rows.Add(dr2);
                            }
                            else
                            {
                                if (mozno_delegovat == 1)
                                    dt.Rows.Add(dr2);
                            }
                        }

                    }
                }
                dr.Close();
            }
            finally
            {
                if (dr != null)
                {
                    dr.Dispose();
                }
            }
            return dt;
        }
        #endregion

        #region Vzdálené funkce
        /// <summary>
        /// Nastavuje vychozi_portal 
        /// </summary>
        /// <param name="id_profil"></param>
        /// <param name="uzivatel"></param>
        /// <returns></returns>
        public static bool NastavVychozi(int id_profil, string uzivatel)
        {
            // Two steps, in order: clear the default flag on all of the user's assignments, then
            // set it on the chosen profile. If the user has no assignment of that profile, the
            // user ends up with no default. One parameter set serves both statements; only the
            // second one uses @id_profil.
            if (ModulProfily())
            {
                ParametryPrikazu parZrus = new ParametryPrikazu();
                string sqlZrus = "UPDATE prv_profily_uziv SET vychozi_portal=0 WHERE uzivatel=@uzivatel";

                SqlPrikaz.AddInParametr(parZrus, "uzivatel", System.Data.DbType.String, uzivatel);
                SqlPrikaz.AddInParametr(parZrus, "id_profil", System.Data.DbType.Int32, id_profil);
                SqlPrikaz.ExecuteNonQuery(sqlZrus, true, parZrus);
                SqlPrikaz.ExecuteNonQuery("UPDATE prv_profily_uziv SET vychozi_portal=1 WHERE uzivatel=@uzivatel AND id_profilu=@id_profil", true, parZrus);


                return true;
            }
            return false;

        }
        /// <summary>
        /// Nastavi vychozi_portal na 0 - uzivatel nebude mít nastaven vychozi profil
        /// </summary>
        /// <param name="uzivatel"></param>
        /// <returns></returns>
        public static bool ZrusVychozi(string uzivatel)
        {
            // Clears the default flag on every assignment of the user, whatever its validity
            // window.
            if (ModulProfily())
            {
                ParametryPrikazu parZrus = new ParametryPrikazu();
                string sqlZrus = "UPDATE prv_profily_uziv SET vychozi_portal=0 WHERE uzivatel=@uzivatel";

                SqlPrikaz.AddInParametr(parZrus, "uzivatel", System.Data.DbType.String, uzivatel);
                SqlPrikaz.ExecuteNonQuery(sqlZrus, true, parZrus);
                return true;
            }
            return false;
        }
        public static bool NastavProfil(int os_cislo, int druh_rad_prav, int[] role_id, int id)
        {
            // The validity interval for row rights comes from parameter RadPravKeDni. A value of
            // A, or any other value through the initial array, gives the range from now with no
            // end. M gives the range from the last day of the current period with no end. AM gives
            // the range from now to that last day.
            if (ModulProfily())
            {
                DateTime?[] datum_od_do = { DateTime.Now, null };

                var datum_od_do_AM = Parametry.ParametrCti("RadPravKeDni");
                switch (datum_od_do_AM)
                {
                    case "A":
                        datum_od_do[0] = DateTime.Now;
                        datum_od_do[1] = null;
                        break;
                    case "M":
                        datum_od_do[0] = Globals.AktObdobi.PosledniDen();
                        datum_od_do[1] = null;
                        break;
                    case "AM":
                        datum_od_do[0] = DateTime.Now;
                        datum_od_do[1] = Globals.AktObdobi.PosledniDen();
                        break;
                }
                // Reads id_pracmist of every assignment of this profile id, not only the current
                // user's, into the Systemizace session value. With several rows the last one wins;
                // -2 is passed as the fallback. With no rows, the previous session value stays.
                using (IDataReader dr = SqlPrikaz.ExecuteReader(" SELECT id_pracmist FROM prv_profily_uziv where id_profilu =" + id.ToString() ))
                {
                    while (dr.Read())
                    {
                        Systemizace = GetNullOrData.GetInt32(dr, "id_pracmist", -2);
                    }
                    dr.Close();
                }

                // A new RadkovePrava object is built for the person and interval, given this
                // profile's rights, and stored in the session as rad_prava. The profile id is then
                // remembered in profil_ID.
                RadkovePrava radPrava = new RadkovePrava(os_cislo, datum_od_do);
                radPrava.NastavPravaProfil(os_cislo, druh_rad_prav, datum_od_do,role_id,id);

                Obecne.SessionInfo.SetVariable("rad_prava", radPrava);
                profil_ID = id;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Vrací role_id výchozího profilu pro daného uživatele
        /// </summary>
        /// <param name="uzivatel">Není-li explicitně uveden, použije se aktuální uživatel</param>
        /// <returns>Pole celých čísel odpovídajících jednotlivým 'roli', pokud uživatel nemá definován žádný výchozí profil tak vrací null
        /// Nastaví statickou proměnnou v aktuálním objektu RadkovePrava se seznamem 'rolí'. 
        /// Tuto statickou proměnnou následně používá prohlížeč stránek v aktuální požádavce</returns>
        /// <remarks></remarks>
        public static int[] UzivRole(string uzivatel = null)
        {
            // Returns null when the module is off. It returns an empty array when the module is on
            // but no enabled role of the user's current default profile is valid now.
            if (ModulProfily())
            {
                if (uzivatel == null)
                    uzivatel = Globals.User;

                var role = new int[] { };
                var mozneRole = new List<int>();
                string whereUziv = " o.pristup_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) + " AND ( o.pristup_do >= "
                                      + SqlPrikaz.DateTimeToString(DateTime.Now) + " OR o.pristup_do IS NULL )";
                // Assignment dates are compared with values from SqlPrikaz.DateTimeToString, and
                // role dates with quoted 19-character strings from F_DateTime.
                string whereRole = " AND p.platnost_od <= '" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' AND ( p.platnost_do >= "
                                     + "'" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' OR p.platnost_do IS NULL )";
                var sql = "SELECT p.id_profilu, p.role_id AS role_id FROM prv_profily_role p JOIN prv_profily_uziv o ON p.id_profilu=o.id_profilu where o.uzivatel=@uzivatel AND o.vychozi_portal=1 AND p.povoleno=1 AND"+ whereUziv + whereRole;
                ParametryPrikazu par = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uzivatel);
                int? id = null;
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        // A NULL role_id falls back to 0. The id ends up as the profile of the
                        // last row read.
                        mozneRole.Add(GetNullOrData.GetInt32(dr, "role_id", 0));
                        id = GetNullOrData.GetInt32(dr, "id_profilu");
                 }
                    dr.Close();
                }

                role = mozneRole.ToArray();
                // profil_ID is updated only for the signed-in user. It is set to null when no row
                // was read.
                if (uzivatel == Globals.User)
                {
                    profil_ID = id;
                }
                return role;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Vrací role_id z výchozího profilu pro daného uživatele
        /// </summary>
        /// <param name="id">Id profilu</param>
        /// <returns>Pole celých čísel odpovídajících jednotlivým 'roli'</returns>
        /// <remarks></remarks>
        public static int[] UzivRole(int id)
        {
            // Reads the enabled, currently valid roles of the given profile, whether or not the
            // user holds it. The result also replaces the static RadkovePrava.Role_id, which later
            // rights checks read. The profile id is bound as Int16.
            if (ModulProfily())
            {
                string uzivatel = Globals.User;
                var role = new int[] { };
                var mozneRole = new List<int>();
                string whereRole = " p.platnost_od <= '" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' AND ( p.platnost_do >= "
                                    + "'" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' OR p.platnost_do IS NULL )";
                var sql = "SELECT p.role_id AS role_id FROM prv_profily_role p WHERE p.id_profilu=@id AND p.povoleno=1 AND" + whereRole;
                ParametryPrikazu par = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uzivatel);
                SqlPrikaz.AddInParametr(par, "id", System.Data.DbType.Int16, id);
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        mozneRole.Add(GetNullOrData.GetInt32(dr, "role_id", 0));
                      }
                    dr.Close();
                }

                role = mozneRole.ToArray();
                RadkovePrava.Role_id = role;
                return role;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Vrací info jestli existuje modul nastaven
        /// </summary>
        /// <returns>True - Existuje</returns>
        public static bool ModulProfily()
        {
            // True only when parameter PristupProfily is exactly lowercase a and the client is
            // either the web application or the mobile client.
            if (Parametry.ParametrCti("PristupProfily") == "a" && (Globals.IsWebApp() || Globals.IsMobilClient()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Vrací druh přístupových práv dle statické 'role_id' naplněné v objektu RadkovePrava nebo podle zadaného 'uzivatel'
        /// </summary>
        /// <returns>Celé číslo odpovídající druhu přístupových práv</returns>
        /// <remarks></remarks>
        public static int DruhRadPrav()
        {
            if (ModulProfily())
            {
                string uziv = Globals.User;
                int druh_prav = 0;
                int prav = 0;
                string ev_udaj = null;
                string whereUziv = " u.pristup_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) + " AND (u.pristup_do >= "
                                       + SqlPrikaz.DateTimeToString(DateTime.Now) + " OR u.pristup_do IS NULL )";
                // Only current default assignments without a work position (id_pracmist NULL)
                // count. With several rows the last one read wins. With none, the rights code,
                // profile id and ev_udaj stay 0, 0 and null.
                var sql = "SELECT p.druh_rad_prav AS druh_prav, u.id_profilu AS id_profilu, p.ev_udaj AS ev_udaj FROM prv_profily p JOIN prv_profily_uziv u ON u.id_profilu=p.id_profilu WHERE u.vychozi_portal=1 AND u.uzivatel=@uzivatel AND u.id_pracmist IS NULL AND" + whereUziv ;

                ParametryPrikazu par = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uziv);
                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        druh_prav = GetNullOrData.GetInt32(dr, "druh_prav", 0);
                        prav = GetNullOrData.GetInt32(dr, "id_profilu", 0);
                        ev_udaj = GetNullOrData.GetString(dr, "ev_udaj", true);
                    }
                    dr.Close();
                }
                // The profile id and evidence item are published before the code is translated, so
                // they are set even when the result is 0.
                RadkovePrava.Profil_id = prav;
                Evid_udaj = ev_udaj;
                int druh;
                // Same mapping as PrevedPravo. For example, stored 11 returns 2, 99 returns 3, and
                // 15 or any unknown code returns 0.
                switch (druh_prav)
                {
                    case 0:
                        druh = 0;
                        break;
                    case 1:
                        druh = 5;
                        break;
                    case 11:
                        druh = 2;
                        break;
                    case 21:
                        druh = 6;
                        break;
                    case 31:
                        druh = 4;
                        break;
                    case 99:
                        druh = 3;
                        break;
                    case 5:
                        druh = 7;
                        break;
                    default:
                        druh = 0;
                        break;
                }
                return druh;
            }
            else 
            {
                return 0;
            }

        }
        public static bool ExistVychozi()
        {
            // True when at least one current default assignment without a work position exists.
            // The fallback overload returns a plain int, so any row read sets the result to true.
            if (ModulProfily())
            {
                bool vychozi = false;
                string uziv = Globals.User;
                int? id_profilu = null;
                string whereUziv = " pristup_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) + " AND (pristup_do >= "
                                        + SqlPrikaz.DateTimeToString(DateTime.Now) + " OR pristup_do IS NULL )";
                var sql = " SELECT id_profilu FROM prv_profily_uziv where uzivatel=@uzivatel AND id_pracmist is null AND vychozi_portal=1 AND" + whereUziv;

                ParametryPrikazu par = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uziv);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        id_profilu = GetNullOrData.GetInt32(dr, "id_profilu", 0);
                        if (id_profilu == null)
                        {
                            vychozi = false;
                        }
                        else { vychozi = true; }
                    }
                    dr.Close();
                }
                return vychozi;
            }
            return false;
        }
        /// <summary>
        /// Session-backed; -2 when the variable is absent or cannot be converted to int.
        /// NastavProfil writes it.
        /// </summary>
        public static int Systemizace 
        {
            get 
            {
                int systemizace = -2;
                try
                {
                    object obj = AlriDor.Obecne.SessionInfo.GetVariable("KSProfilySystemizace");
                    if (obj != null) 
                    {
                        systemizace = Convert.ToInt32(obj);
                    } 
                }
                catch
                {
                    return -2;
                }
                return systemizace;
            }
            set 
            {
                AlriDor.Obecne.SessionInfo.SetVariable("KSProfilySystemizace", value);
            }
        
        }

        public static bool InitUziv() 
        {
 
            // Returns false only when the module is on and the user has no current assignment
            // without a work position. With the module off, it returns true.
            if (ModulProfily())
            {

                string uziv = Globals.User;
                int pocetUctu = 0;

                string whereUziv = " pristup_od <= " + SqlPrikaz.DateTimeToString(DateTime.Now) + " AND (pristup_do >= "
                                 + SqlPrikaz.DateTimeToString(DateTime.Now) + " OR pristup_do IS NULL )";

                // GROUP BY uzivatel yields at most one row. With no matching assignment no row
                // comes back, and pocetUctu stays 0.
                var sql = "SELECT COUNT(uzivatel) as pocet_uctu FROM prv_profily_uziv where uzivatel=@uzivatel AND id_pracmist is null AND" + whereUziv + " group by uzivatel ";

                ParametryPrikazu par = new ParametryPrikazu();

                SqlPrikaz.AddInParametr(par, "uzivatel", System.Data.DbType.String, uziv);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sql, par))
                {
                    while (dr.Read())
                    {
                        pocetUctu = GetNullOrData.GetInt32(dr, "pocet_uctu", 0);
                    }
                    dr.Close();
                }
                if (pocetUctu == 0) 
                {
                    return false;
                }
                // Marks one current assignment as default. TOP(1) has no ORDER BY, so which one is
                // not defined, and existing default flags are not cleared first.
                string syntax = "Update prv_profily_uziv SET vychozi_portal=1 where id_uzivprofil=" +
                    "(SELECT TOP(1)id_uzivprofil from prv_profily_uziv where uzivatel=@uzivatel AND id_pracmist is null AND" + whereUziv + ")";

                SqlPrikaz.ExecuteNonQuery(syntax, true, par);
            }
            return true;
        }

        /// <summary>
        /// Applies a default profile taken from app settings rather than one chosen by the user.
        /// VychoziProfilVedouci is used only when the current row rights have subordinates and are
        /// of type SYSTEMIZACE. Otherwise, or when that setting is 0, VychoziProfil is tried. With
        /// both settings 0, an empty list is returned.
        /// </summary>
        public static List<Int32> VychoziProfily()
        {
            var mozneRole = new List<int>();
            string whereRole = " AND platnost_od <= '" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' AND ( platnost_do >= "
                                 + "'" + AlriDor.Funkce.F_DateTime.DateTimeToString19(System.DateTime.Now) + "' OR platnost_do IS NULL )";
            var sqlDru_pr = "select druh_rad_prav from prv_profily where id_profilu=@vychoziProfil";
            var sqlRole = "Select role_id from prv_profily_role where povoleno=1 AND id_profilu=@vychoziProfil";
            sqlRole += whereRole;


            int vychoziProfil = Funkce.AppConfiguration.GetAppSetting("VychoziProfilVedouci", 0); //proměnná odkazuje na id profilu
            if (vychoziProfil != 0)
            {
               
                ParametryPrikazu par_druh_prav = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(par_druh_prav, "vychoziProfil", System.Data.DbType.Int32, vychoziProfil);

                // The rights code is read with 0 as default, mapped through PrevedPravo and stored
                // as text in the profily_trp session variable.
                int pravo = SqlPrikaz.ExecuteScalar<int>(sqlDru_pr, 0, ref par_druh_prav);
                string syspravo = UzivProfily.PrevedPravo(pravo).ToString().Trim();

                Obecne.SessionInfo.SetVariable("profily_trp", syspravo);
              
                RadkovePrava radPrava = Globals.RadkovePrava;

                if (radPrava.PodrizExists() && radPrava.TypPrav == Prava.RadpravaTyp.SYSTEMIZACE)
                {
                    using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlRole, par_druh_prav))
                    {
                        while (dr.Read())
                        {
                            mozneRole.Add(GetNullOrData.GetInt32(dr, "role_id", 0));
                        }
                        dr.Close();
                    }

                    RadkovePrava.Role_id = mozneRole.ToArray();
                    RadkovePrava.Profil_id = vychoziProfil;
                    profil_ID = vychoziProfil;

                    return mozneRole;
                }
               
               
            }

            // Reached also when the first branch set profily_trp but its rights condition failed;
            // a nonzero VychoziProfil then overwrites that value.
            vychoziProfil = Funkce.AppConfiguration.GetAppSetting("VychoziProfil", 0); //proměnná odkazuje na id profilu
            if (vychoziProfil != 0)
            {
               
                ParametryPrikazu par_druh_prav = new ParametryPrikazu();
                SqlPrikaz.AddInParametr(par_druh_prav, "vychoziProfil", System.Data.DbType.Int32, vychoziProfil);

                int pravo = SqlPrikaz.ExecuteScalar<int>(sqlDru_pr, 0, ref par_druh_prav);
                string syspravo = UzivProfily.PrevedPravo(pravo).ToString().Trim();

                Obecne.SessionInfo.SetVariable("profily_trp", syspravo);

                using (IDataReader dr = SqlPrikaz.ExecuteReader(sqlRole, par_druh_prav))
                {
                    while (dr.Read())
                    {
                        mozneRole.Add(GetNullOrData.GetInt32(dr, "role_id", 0));
                    }
                    dr.Close();
                }

                RadkovePrava.Role_id = mozneRole.ToArray();
                RadkovePrava.Profil_id = vychoziProfil;
                // Only this branch rebuilds row rights, for the current user or the substituted
                // person, after the static role list and profile id have been set.
                Globals.CreateRadPrava(Globals.OsCisloAktUserNeboZastupovany);
                profil_ID = vychoziProfil;
            }
      
            return mozneRole;
         }
        /// <summary>
        /// Maps stored rights codes to the numbering used by row rights: 0 to 0, 1 to 5, 11 to 2,
        /// 21 to 6, 31 to 4, 99 to 3 and 5 to 7. Any other code, 15 included, becomes 0.
        /// </summary>
        public static int PrevedPravo(int pravo)
        {
            int druh;
            switch (pravo)
            {
                case 0:
                    druh = 0;
                    break;
                case 1:
                    druh = 5;
                    break;
                case 11:
                    druh = 2;
                    break;
                case 21:
                    druh = 6;
                    break;
                case 31:
                    druh = 4;
                    break;
                case 99:
                    druh = 3;
                    break;
                case 5:
                    druh = 7;
                    break;
                default:
                    druh = 0;
                    break;
            }
            return druh;

        }
        /// <summary>
        /// Session-backed id of the active profile. It reads as null when nothing is stored or when
        /// the stored object cannot be cast to int?.
        /// </summary>
        public static int? profil_ID
        {
            get
            {
                try
                {
                    return (int?)AlriDor.Obecne.SessionInfo.GetVariable("profil_id_profil");
                }
                catch
                {
                    int? hdnota = null;
                    return hdnota;
                }
            }
            set
            {
                AlriDor.Obecne.SessionInfo.SetVariable("profil_id_profil", value);
            }
        }
        /// <summary>
        /// Trimmed session value that DruhRadPrav writes. If the lookup yields null, calling
        /// ToString throws and the catch returns null.
        /// </summary>
        public static string Evid_udaj
        {
            get
            {
                string evid = null;
                try
                {
                    evid = AlriDor.Obecne.SessionInfo.GetVariable("profil_evid_udaj").ToString().Trim();
                }
                catch
                {
                    return null;
                }
                return evid;
            }
            set
            {
                AlriDor.Obecne.SessionInfo.SetVariable("profil_evid_udaj", value);
            }
        }
        #endregion
    }
}
