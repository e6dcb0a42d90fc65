/*
 * Reads and edits portal user accounts in prtl_users and their time-bounded role memberships in
 * prv_user_role, building every statement through SqlPrikaz. GetAllUsers builds an in-memory table
 * from prtl_users joined to pracovnici and masks stored passwords. It can also add login
 * candidates from the configured employee-number source, and GetAllUsersWithRoleMark reuses that
 * table to mark role membership on a date. Updating or deleting a user carries over into
 * prv_user_role by login, but only when the prtl_users statement reports affected rows. Leaving a
 * role closes the row instead of removing it: Ukoncit sets dat_do one second in the past, Vlozit
 * opens a row dated now, and membership checks compare both bounds with a formatted timestamp.
 */
using AlriDor.Data;
using AlriDor.Funkce;
using AlriDor.Obecne;
using System;
using System.ComponentModel;
using System.Data;

namespace AlriDor.Prava
{
    /// <summary>
    /// Operace nad portálovými uživateli
    /// </summary>
    [DataObject]
    public class PortalUsers
    {
        /// <summary>
        /// Renames the login in every prv_user_role row, across all roles and date ranges, so
        /// memberships follow a changed login. UpdateUser calls it after prtl_users has already
        /// been updated, so a blank argument throws ArgumentException only after that update has
        /// run.
        /// </summary>
        private void UpdateLoginInBindToRole(string oldLogin, string newLogin)
        {
            if (string.IsNullOrWhiteSpace(oldLogin)) { throw new ArgumentException("Is null or empty.", "oldLogin"); }
            if (string.IsNullOrWhiteSpace(newLogin)) { throw new ArgumentException("Is null or empty.", "newLogin"); }

            SqlPrikaz.ExecuteNonQuery("update prv_user_role set userna = " + SqlPrikaz.ValueToString(newLogin) +
                                      " where userna = " + SqlPrikaz.ValueToString(oldLogin));
        }

        /// <summary>
        /// Ends all role memberships of the login through Ukoncit instead of deleting rows. A blank
        /// login is skipped without error, so DeleteUser still completes for a user that had no
        /// login.
        /// </summary>
        private void DeleteLoginInBindToRole(string login)
        {
            if (string.IsNullOrWhiteSpace(login)) { return; }
            Ukoncit(login);
        }

        /// <summary>
        /// Shown in place of any stored password by GetAllUsers. UpdateUser recognises this text
        /// when it comes back and keeps the stored hash instead of hashing the mask.
        /// </summary>
        private string _passwordMask = "*****";

        /// <summary>
        /// Vrací seznam všech (ne-smazaných) portálových uživatelů
        /// </summary>
        /// <param name="zdrojOsCisla">Zda se mají do seznamu přidat i uživatelé, kteří nemají záznam v tabulce prtl_users, ale jako login mají OsCislo v Pracovnici</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetAllUsers(bool zdrojOsCisla)
        {
            // Column names are the keys that data-bound callers and GetAllUsersWithRoleMark read.
            // The heslo column only ever holds the mask or DBNull, never the stored value.
            DataTable dtUsers = new DataTable();
            dtUsers.Columns.Add("osCislo", typeof(decimal));
            dtUsers.Columns.Add("login", typeof(string));
            dtUsers.Columns.Add("heslo", typeof(string));
            dtUsers.Columns.Add("hesloOd", typeof(DateTime));
            dtUsers.Columns.Add("spatneHeslo", typeof(int));
            dtUsers.Columns.Add("zamek", typeof(bool));
            dtUsers.Columns.Add("prijmeni", typeof(string));
            dtUsers.Columns.Add("jmeno", typeof(string));
            dtUsers.Columns.Add("stav_reg", typeof(string));
            dtUsers.Columns.Add("aktivovat", typeof(bool));
            using (IDataReader reader = SqlPrikaz.ExecuteReader("SELECT " +
                                                       "u.os_cislo, " +
                                                       "u.login, " +
                                                       "u.heslo, " +
                                                       "u.heslo_od, " +
                                                       "u.spatne_heslo, " +
                                                       "u.zamek, " +
                                                       "u.aktivovan, " +
                                                       "p.jmeno, " +
                                                       "p.prijmeni FROM prtl_users u LEFT OUTER JOIN pracovnici p ON p.os_cislo = u.os_cislo ORDER BY u.os_cislo"))
            {
                while (reader.Read())
                {
                    var drContact = dtUsers.Rows.Add();
                    // A missing os_cislo becomes zero, and GetAllUsersWithRoleMark later drops
                    // such rows.
                    var osCislo = GetNullOrData.GetDecimal(reader, "os_cislo", decimal.Zero);
                    drContact["osCislo"] = osCislo;
                    drContact["login"] = GetNullOrData.GetString(reader, "login", true);
                    // Only whether a password exists is exposed: a non-empty stored value yields
                    // the mask, while an empty or null one leaves the cell DBNull.
                    if (!string.IsNullOrEmpty(GetNullOrData.GetString(reader, "heslo", true)))
                    {
                        drContact["heslo"] = _passwordMask;
                    }
                    // Nullable reads are copied only when present, so absent dates and counters
                    // stay DBNull in the typed columns.
                    var hesloOd = GetNullOrData.GetDateTime(reader, "heslo_od");
                    if (hesloOd != null)
                    {
                        drContact["hesloOd"] = hesloOd;
                    }
                    var spatneHeslo = GetNullOrData.GetInt32(reader, "spatne_heslo");
                    if (spatneHeslo != null)
                    {
                        drContact["spatneHeslo"] = spatneHeslo;
                    }
                    var zamek = GetNullOrData.GetString(reader, "zamek");
                    // A lock is stored as the letter a, the same value UpdateUser and InsertUser
                    // write. Any other value, including null, reads as unlocked.
                    drContact["zamek"] = zamek == "a";
                    var aktivovan = GetNullOrData.GetString(reader, "aktivovan");
                    // StavRegistrace turns the aktivovan code into display text. aktivovat starts
                    // false for every row, and UpdateUser writes activation only when this value
                    // comes back true.
                    drContact["stav_reg"] = this.StavRegistrace(aktivovan);
                    drContact["aktivovat"] = false;
                    drContact["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", true);
                    drContact["jmeno"] = GetNullOrData.GetString(reader, "jmeno", true);
                }
                reader.Close();
            }
            // Extra candidates are added only when the caller asks for them and the
            // UzivateleZeZdrojOC app setting is 1 (default 0). The branch taken depends on
            // SpravaUziv.ZdrojOsCisla, and a source matching none of the branches adds nothing.
            if (zdrojOsCisla && (AppConfiguration.GetAppSetting<string>("UzivateleZeZdrojOC", "0") == "1"))
            {
                if (SpravaUziv.ZdrojOsCisla == SpravaUziv.ZdrojOsCislaType.AD) {
                    // Each entry supplies its key as the login and its value as os_cislo.
                    foreach (var kv in Globals.ADPripojeni.GetUsers())
                    {
                        var netid = kv.Key;
                        // Single quotes are doubled inside the DataTable.Select filter, so a login
                        // containing an apostrophe still matches. A login already in the table,
                        // whether from prtl_users or from an earlier candidate, is not added
                        // again.
                        DataRow[] rows = dtUsers.Select(string.Format("login='{0}'", netid.Replace("'", "''")));
                        if ((rows == null) || (rows.Length == 0))
                        {
                            // Candidate rows get only a number, a login and names. Password, lock,
                            // stav_reg and aktivovat stay DBNull, unlike rows read from
                            // prtl_users.
                            var dr = dtUsers.Rows.Add();
                            var os_cislo = kv.Value;
                            dr["osCislo"] = os_cislo;
                            dr["login"] = netid;
                            // One extra query runs per new candidate to fetch the name. With no
                            // pracovnici row the names stay DBNull.
                            using (var reader = SqlPrikaz.ExecuteReader("select prijmeni, jmeno from pracovnici where os_cislo = " +
                                                                        SqlPrikaz.ValueToString(os_cislo)))
                            {
                                if (reader.Read())
                                {
                                    dr["prijmeni"] = GetNullOrData.GetString(reader, "prijmeni", true);
                                    dr["jmeno"] = GetNullOrData.GetString(reader, "jmeno", true);
                                }
                                reader.Close();
                            }
                        }
                    }
                }
                else if (SpravaUziv.ZdrojOsCisla == SpravaUziv.ZdrojOsCislaType.EZ) {
                    // Lists employees with a non-empty prihl_jm who have not left, or who left
                    // less than 30 days ago. For example, someone whose datum_vystupu was 29 days
                    // before today is listed, while exactly 30 days before today is excluded by
                    // the strict comparison.
                    using (var reader = SqlPrikaz.ExecuteReader("select prihl_jm, os_cislo, prijmeni, jmeno from pracovnici where prihl_jm > '' and (datum_vystupu is null or datum_vystupu > " + SqlPrikaz.ValueToString(DateTime.Today.AddDays(-30)) + ") order by os_cislo"))
                    {
                        while (reader.Read())
                        {
                            // Column positions follow the select list: 0 is the login, 1 is
                            // os_cislo, 2 is prijmeni and 3 is jmeno.
                            var netId = GetNullOrData.GetString(reader, 0, true);
                            DataRow[] rows = dtUsers.Select(string.Format("login='{0}'", netId.Replace("'", "''")));
                            if ((rows == null) || (rows.Length == 0))
                            {
                                var dr = dtUsers.Rows.Add();
                                dr["login"] = netId;
                                dr["osCislo"] = GetNullOrData.GetDecimal(reader, 1);
                                dr["prijmeni"] = GetNullOrData.GetString(reader, 2, true);
                                dr["jmeno"] = GetNullOrData.GetString(reader, 3, true);
                            }
                        }
                        reader.Close();
                    }
                }
                else if (SpravaUziv.ZdrojOsCisla == SpravaUziv.ZdrojOsCislaType.EZSAP) {
                    // Runs the same query and duplicate check as the EZ branch, then a second pass
                    // over sap.netid. An employee can therefore appear under both a prihl_jm and a
                    // netid if the two texts differ.
                    using (var reader = SqlPrikaz.ExecuteReader("select prihl_jm, os_cislo, prijmeni, jmeno from pracovnici where prihl_jm > '' and (datum_vystupu is null or datum_vystupu > " + SqlPrikaz.ValueToString(DateTime.Today.AddDays(-30)) + ") order by os_cislo"))
                    {
                        while (reader.Read())
                        {
                            var netId = GetNullOrData.GetString(reader, 0, true);
                            DataRow[] rows = dtUsers.Select(string.Format("login='{0}'", netId.Replace("'", "''")));
                            if ((rows == null) || (rows.Length == 0))
                            {
                                var dr = dtUsers.Rows.Add();
                                dr["login"] = netId;
                                dr["osCislo"] = GetNullOrData.GetDecimal(reader, 1);
                                dr["prijmeni"] = GetNullOrData.GetString(reader, 2, true);
                                dr["jmeno"] = GetNullOrData.GetString(reader, 3, true);
                            }
                        }
                        reader.Close();
                    }
                    // Takes logins from sap.netid of employees joined on os_cislo, using the same
                    // 30-day leaving window. A netid equal to a login added by the previous pass
                    // is skipped.
                    using (var reader = SqlPrikaz.ExecuteReader("select sap.netid, p.os_cislo, p.prijmeni, p.jmeno from pracovnici p, sap where p.os_cislo=sap.os_cislo and sap.netid > '' and (datum_vystupu is null or datum_vystupu > " + SqlPrikaz.ValueToString(DateTime.Today.AddDays(-30)) + ") order by p.os_cislo"))
                    {
                        while (reader.Read())
                        {
                            var netId = GetNullOrData.GetString(reader, 0, true);
                            DataRow[] rows = dtUsers.Select(string.Format("login='{0}'", netId.Replace("'", "''")));
                            if ((rows == null) || (rows.Length == 0))
                            {
                                var dr = dtUsers.Rows.Add();
                                dr["login"] = netId;
                                dr["osCislo"] = GetNullOrData.GetDecimal(reader, 1);
                                dr["prijmeni"] = GetNullOrData.GetString(reader, 2, true);
                                dr["jmeno"] = GetNullOrData.GetString(reader, 3, true);
                            }
                        }
                        reader.Close();
                    }
                }
                else if (SpravaUziv.ZdrojOsCisla == SpravaUziv.ZdrojOsCislaType.AZ)
                {
                    // Every current or recently departed employee gets a login equal to their
                    // os_cislo as text, which is why os_cislo is selected twice to fill both
                    // columns.
                    using (var reader = SqlPrikaz.ExecuteReader("select os_cislo, os_cislo, prijmeni, jmeno from pracovnici where (datum_vystupu is null or datum_vystupu > " + SqlPrikaz.ValueToString(DateTime.Today.AddDays(-30)) + ") order by os_cislo"))
                    {
                        while (reader.Read())
                        {
                            var login = GetNullOrData.GetDecimal(reader, 0).ToString();
                            // No quote doubling is applied here, since the text of a number holds
                            // no apostrophe.
                            DataRow[] rows = dtUsers.Select(string.Format("login='{0}'", login));
                            if ((rows == null) || (rows.Length == 0))
                            {
                                var dr = dtUsers.Rows.Add();
                                dr["login"] = login;
                                dr["osCislo"] = GetNullOrData.GetDecimal(reader, 1);
                                dr["prijmeni"] = GetNullOrData.GetString(reader, 2, true);
                                dr["jmeno"] = GetNullOrData.GetString(reader, 3, true);
                            }
                        }
                        reader.Close();
                    }
                }
            }

            // Rows come first in prtl_users os_cislo order, followed by candidates in the order
            // their source returned them.
            return dtUsers;
        }

        /// <summary>
        /// Aktualizuje parametry portálového uživatele
        /// </summary>
        public void UpdateUser(string login, string heslo, DateTime? hesloOd, bool zamek, bool aktivovat,
                               decimal original_osCislo, string original_login)
        {
            // There are three cases for the incoming password: blank clears both the password and
            // its date, the mask keeps the stored value, and anything else is treated as typed
            // text and hashed.
            if (string.IsNullOrWhiteSpace(heslo))
            {
                heslo = null;
                hesloOd = null;
            }
            else if (heslo == _passwordMask)
            {
                // The mask came back unchanged from GetAllUsers, so the stored value is reloaded
                // by original_osCislo and written back as it is. hesloOd keeps the value passed
                // in.
                heslo = SqlPrikaz.ExecuteScalarString("select heslo from prtl_users where os_cislo = " + SqlPrikaz.ValueToString(original_osCislo));
            }
            else
            {
                var oldheslo = SqlPrikaz.ExecuteScalarString("select heslo from prtl_users where os_cislo = " + SqlPrikaz.ValueToString(original_osCislo));
                // passHashed is true when the typed text hashes to the stored value, meaning the
                // same password was entered again.
                bool passHashed = oldheslo == HashAndCrypto.GetHash(heslo, HashAndCrypto.HashType.SHA1, 44);
                // hesloOd resets to today only when the text matches neither CodePassword applied
                // to the stored value nor its stored hash. Re-entering the current password
                // therefore keeps the caller's date.
                if (HashAndCrypto.CodePassword(oldheslo, 44) != heslo && !passHashed)
                {
                    hesloOd = DateTime.Today;
                }
                // The hash is written in every non-blank, non-mask case, even when the password is
                // unchanged.
                heslo = HashAndCrypto.GetHash(heslo, HashAndCrypto.HashType.SHA1, 44);
            }
            // A future date is clamped to today. A null date stays null, because the lifted
            // comparison with null is false.
            if (hesloOd > DateTime.Today)
            {
                hesloOd = DateTime.Today;
            }
            String _zamek = zamek ? "a" : null;
            String sql = "update prtl_users set login = " + SqlPrikaz.ValueToString(login) +
                         ", heslo = " + SqlPrikaz.ValueToString(heslo) +
                         ", heslo_od = " + SqlPrikaz.ValueToString(hesloOd) +
                         ", zamek = " + SqlPrikaz.ValueToString(_zamek);
            // Activation sets aktivovan to a and clears p_kod. When aktivovat is false, both
            // columns keep their current values.
            if (aktivovat)
            {
                sql += ", aktivovan = 'a', p_kod = null";
            }
            // The row is located by original_osCislo, so the login itself can change in the same
            // statement.
            sql += " where os_cislo = " + SqlPrikaz.ValueToString(original_osCislo);
            // Role rows are renamed only when the update touched at least one row. An unchanged
            // login still runs the rename, which then changes nothing.
            if (SqlPrikaz.ExecuteNonQuery(sql) > 0)
            {
                // Nutno změnit přihlašovací jméno také v role members
                UpdateLoginInBindToRole(original_login, login);
            }
        }

        /// <summary>
        /// Vloží nový záznam o portálovém uživateli.
        /// </summary>
        public void InsertUser(decimal osCislo, string login, string heslo, DateTime? hesloOd, bool zamek)
        {
            // A zero number is ignored without error, and nothing is inserted.
            if (osCislo == decimal.Zero) { return; }

            if (string.IsNullOrWhiteSpace(heslo))
            {
                heslo = null;
                hesloOd = null;
            }
            else
            {
                // Passwords are stored only as hashes. A missing or future date becomes today, so
                // a new password never carries a date after today.
                heslo = HashAndCrypto.GetHash(heslo, HashAndCrypto.HashType.SHA1, 44);
                if (hesloOd == null || hesloOd > DateTime.Today)
                {
                    hesloOd = DateTime.Today;
                }
            }
            String _zamek = zamek ? "a" : null;
            // Negative numbers are stored with typ e and positive ones with a NULL typ. No
            // aktivovan value and no role rows are written here.
            String typ = osCislo < 0 ? "e" : null;
            SqlPrikaz.ExecuteNonQuery("insert into prtl_users (os_cislo, login, heslo, heslo_od, zamek, typ) values (" +
                                      SqlPrikaz.ValueToString(osCislo) + ", " +
                                      SqlPrikaz.ValueToString(login) + ", " +
                                      SqlPrikaz.ValueToString(heslo) + ", " +
                                      SqlPrikaz.ValueToString(hesloOd) + ", " +
                                      SqlPrikaz.ValueToString(_zamek) + ", " +
                                      SqlPrikaz.ValueToString(typ) + ")");
        }

        /// <summary>
        /// Vrací, zda uživatel je v dané roli
        /// </summary>
        public static bool UserInRole(string login, int roleId)
        {
            // dat_od and dat_do are stored in DateTimeToString17 text form
            // (GetAllUsersWithRoleMark reads them back with GetDateTimeFromString17), so the
            // current time is passed in the same form for the comparison.
            var now = F_DateTime.DateTimeToString17(DateTime.Now);
            var pp = new ParametryPrikazu
            {
               new VelmeZoInt32("roleId", roleId),
               new VelmeZoString("login", login),
               new VelmeZoString("now", now)
            };
            // Returns true when at least one row for this role and login has started and not yet
            // ended. Open-ended rows with a null dat_do count as current.
            return (SqlPrikaz.ExecuteScalar<int>("select count(*) from prv_user_role where role_id = @roleId and userna = @login and dat_od <= @now and (dat_do >= @now or dat_do is null)", 0, ref pp) > 0);
        }

        /// <summary>
        /// Smaže portálového uživatele
        /// </summary>
        [DataObjectMethod(DataObjectMethodType.Delete)]
        public void DeleteUser(decimal original_osCislo, string original_login)
        {
            // Deletes by a parameterised number. The memberships of original_login are ended only
            // if a prtl_users row was actually removed.
            if (SqlPrikaz.ExecuteNonQuery1P("delete from prtl_users where os_cislo = @os_cislo", new VelmeZoOsCislo(original_osCislo)) > 0)
            {
                // Nutno smazat také v role users
                DeleteLoginInBindToRole(original_login);
            }
        }

        /// <summary>
        /// Vrací DataTable se všemi uživateli, kteří mají v portálu záznam, společně s informací, 
        /// zda je přítomný dle dané role pro daný den.
        /// </summary>
        /// <param name="roleId">Identifikátor role</param>
        /// <param name="datum">Datum apod.</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetAllUsersWithRoleMark(int roleId, DateTime datum)
        {
            DataTable dtUsers = new DataTable();
            dtUsers.Columns.Add("osCislo", typeof(decimal));
            dtUsers.Columns.Add("login", typeof(string));
            dtUsers.Columns.Add("prijmeni", typeof(string));
            dtUsers.Columns.Add("jmeno", typeof(string));
            dtUsers.Columns.Add("isMember", typeof(bool));
            dtUsers.Columns.Add("dat_od", typeof(DateTime));
            dtUsers.Columns.Add("dat_do", typeof(DateTime));
            // Starts from GetAllUsers(true), so candidates from the configured source are included
            // whenever the app setting allows them.
            foreach (DataRow user in this.GetAllUsers(true).Rows)
            {
                DataRow row = dtUsers.NewRow();
                decimal osCislo = GetNullOrData.GetDecimal(user["osCislo"], decimal.Zero);
                // Rows with a zero or missing number, or with a login that is blank after
                // trimming, are skipped entirely, so the result can be shorter than the source
                // table.
                if (osCislo != decimal.Zero)
                {
                    row["osCislo"] = osCislo;
                    string login = GetNullOrData.GetString(user["login"]).Trim();
                    if (!String.IsNullOrWhiteSpace(login))
                    {
                        row["login"] = login;
                        // Names are not copied from the source row but re-read from pracovnici for
                        // each user and trimmed. With no pracovnici row, the names stay DBNull.
                        using (IDataReader rdr = SqlPrikaz.ExecuteReader("select prijmeni, jmeno from pracovnici where os_cislo = " + SqlPrikaz.ValueToString(osCislo)))
                        {
                            if (rdr.Read())
                            {
                                row["prijmeni"] = GetNullOrData.GetString(rdr, "prijmeni", String.Empty).Trim();
                                row["jmeno"] = GetNullOrData.GetString(rdr, "jmeno", String.Empty).Trim();
                            }
                            rdr.Close();
                        }

                        // kontrola zda jde o primarni prihlasovaci jmeno prirazene nejakemu os. cislu
                        string dateWhere = " dat_od<='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' and (dat_do>='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' or dat_do is null) ";
                        // The lookup uses the login returned by SparovaniUzivatele, but the output
                        // row keeps the trimmed original login that was written above.
                        login = SpravaUziv.SparovaniUzivatele(login, "prv_user_role", "userna", dateWhere);

                        int pocetZaznamu = 0;
                        DateTime? dat_od = null;
                        DateTime? dat_do = null;
                        // Only the first matching row is read, so pocetZaznamu is at most 1. With
                        // overlapping memberships, the dates shown come from whichever row the
                        // database returns first.
                        using (IDataReader rdr = SqlPrikaz.ExecuteReader("select dat_od, dat_do from prv_user_role where role_id = " + SqlPrikaz.ValueToString(roleId) + " and userna=" + SqlPrikaz.ValueToString(login) + " and dat_od<='" + F_DateTime.DateTimeToString17(datum) + "'  and (dat_do>='" + F_DateTime.DateTimeToString17(datum) + "' OR dat_do IS NULL)"))
                        {
                            if (rdr.Read())
                            {
                                pocetZaznamu++;
                                dat_od = GetNullOrData.GetDateTimeFromString17(rdr, 0);
                                dat_do = GetNullOrData.GetDateTimeFromString17(rdr, 1);
                            }
                            if (!rdr.IsClosed)
                            {
                                rdr.Close();
                            }
                        }
                        // For example, a row with dat_od yesterday and a null dat_do, checked with
                        // datum set to today, gives isMember true and leaves dat_do as DBNull.
                        row["isMember"] = (pocetZaznamu > 0);
                        if (dat_od != null)
                        {
                            row["dat_od"] = dat_od;
                        }
                        if (dat_do != null)
                        {
                            row["dat_do"] = dat_do;
                        }
                        dtUsers.Rows.Add(row);
                    }
                }
            }
            return dtUsers;
        }

        /// <summary>
        /// Vrací DataTable se všemi uživateli, kteří mají v portálu záznam, společně s informací, 
        /// zda je přítomný dle dané role pro daný den.
        /// </summary>
        /// <param name="roleId">Identifikátor role</param>
        [DataObjectMethod(DataObjectMethodType.Select)]
        public DataTable GetAllUsersWithRoleMark(int roleId)
        {
            // Passes DateTime.Now including the time of day, so a membership ended earlier today
            // by Ukoncit already reads as not a member.
            return GetAllUsersWithRoleMark(roleId, DateTime.Now);
        }

        /// <summary>
        /// Nastaví, zda je daný user součástí konkrétní systémové role
        /// </summary>
        /// <param name="roleId">ID role</param>
        /// <param name="login">Login uživatele</param>
        /// <param name="isMember">true - "příslušný" k roli, false - "nepříslušný"</param>
        public static void SetRoleMembership(int roleId, string login, bool isMember, ref string msg)
        {
            // Acts only on a change: an existing member with isMember false is ended, a non-member
            // with isMember true is inserted, and a matching state does nothing. Repeated calls
            // therefore add no duplicate rows.
            bool userInRole = UserInRole(login, roleId);
            if (userInRole && !isMember)
            {
                Ukoncit(roleId, login);
            }
            else if (!userInRole & isMember)
            {
                Vlozit(roleId, login);
            }

            // The same change is then applied to the login that SparovaniUzivatele returns for
            // current memberships, if that login differs.
            string dateWhere = " dat_od<='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' and (dat_do>='" + F_DateTime.DateTimeToString17(DateTime.Now) + "' or dat_do is null) ";
            string loginHlavni = SpravaUziv.SparovaniUzivatele(login, "prv_user_role", "userna", dateWhere);
            if (!loginHlavni.Equals(login))
            {
                userInRole = UserInRole(loginHlavni, roleId);
                if (userInRole && !isMember)
                {
                    Ukoncit(roleId, loginHlavni);
                    // msg is set only when the paired login was actually changed. Otherwise the
                    // caller's value is left as it was.
                    msg = "Změna byla provedena pro " + login + " i pro " + loginHlavni + " (parametr SparovaniUziv je zapnut)";
                }
                else if (!userInRole & isMember)
                {
                    Vlozit(roleId, loginHlavni);
                    msg = "Změna byla provedena pro " + login + " i pro " + loginHlavni + " (parametr SparovaniUziv je zapnut)";
                }
            }
        }

        /// <summary>
        /// Nastaví, zda je daný user součástí konkrétní systémové role
        /// </summary>
        /// <param name="roleId">ID role</param>
        /// <param name="login">Login uživatele</param>
        /// <param name="isMember">true - "příslušný" k roli, false - "nepříslušný"</param>
        public static void SetRoleMembership(int roleId, string login, bool isMember)
        {
            // Overload for callers that do not need the message; the message is discarded.
            string msg = String.Empty;
            SetRoleMembership(roleId, login, isMember, ref msg);
        }
        
        /// <summary>
        /// Smaže (ukončí) konkrétního uživatele z konkrétní role vždy pro funkci IsInRole
        /// </summary>
        /// <param name="roleId">ID role</param>
        /// <param name="login">Login uživatele</param>
        public static void Ukoncit(int roleId, String login)
        {
            // dat_do is set one second before now, so UserInRole's dat_do >= now test fails
            // straight after the call. Every row for this role and login is updated, including
            // rows that had already ended, which get their end moved to this moment.
            String dTime = F_DateTime.DateTimeToString17(DateTime.Now.AddSeconds(-1));
            SqlPrikaz.ExecuteNonQuery("update prv_user_role set dat_do='" + dTime + "' where role_id = " + roleId + " and userna=" + SqlPrikaz.ValueToString(login));
        }

        /// <summary>
        /// Smaže (ukončí) konkrétního uživatele ze všech rolí vždy pro funkci IsInRole
        /// </summary>
        /// <param name="login">Login uživatele</param>
        public static void Ukoncit(String login)
        {
            // Closes rows the same way as the role-specific overload, but across every role of the
            // login. DeleteUser reaches it through DeleteLoginInBindToRole.
            String dTime = F_DateTime.DateTimeToString17(DateTime.Now.AddSeconds(-1));
            SqlPrikaz.ExecuteNonQuery("update prv_user_role set dat_do='" + dTime + "' where userna=" + SqlPrikaz.ValueToString(login));
        }

        /// <summary>
        /// Vloží uživatele do konkrétní role
        /// </summary>
        /// <param name="roleId">ID role</param>
        /// <param name="login">Login uživatele</param>
        public static void Vlozit(int roleId, String login)
        {
            // Opens a membership starting now with no end date. No check for an existing row
            // happens here; SetRoleMembership does that through UserInRole before calling.
            String dTime = F_DateTime.DateTimeToString17(DateTime.Now);
            SqlPrikaz.ExecuteNonQuery("insert into prv_user_role (role_id, userna, dat_od) values (" + roleId + ", " + SqlPrikaz.ValueToString(login) + ", '" + dTime + "')");
        }

        /// <summary>
        /// Vrací os. číslo smluvního uživatele dle jeho přihlašovacího jména
        /// </summary>
        public static Decimal? LoginToOsCislo(String login)
        {
            ParametryPrikazu pp = new ParametryPrikazu
            {
                new VelmeZo("login", login)
            };
            // Looks up the prtl_users row by a parameterised login and reads os_cislo as a
            // nullable decimal.
            return SqlPrikaz.ExecuteScalar<Decimal?>("select os_cislo from prtl_users where login=@login", ref pp);

        }

        /// <summary>
        /// Vrací login smluvního uživatele dle jeho os. čísla.
        /// </summary>
        public static String OsCisloToLogin(Decimal osCislo)
        {
            // osCislo is appended as decimal text, and the result is trimmed to match the trimmed
            // logins compared in GetAllUsersWithRoleMark.
            return (SqlPrikaz.ExecuteScalarString("select login from prtl_users where os_cislo = " + osCislo, "").Trim());
        }

        /// <summary>
        /// Podle kódu zjistí text, který je ve sloupci aktivován.
        /// </summary>
        public string StavRegistrace(object aktivovan)
        {
            // Maps the aktivovan code to a resource placeholder: null or DBNull gives -, n gives
            // registered, e gives activation e-mail sent, and a gives activated. Any other code
            // leaves an empty string.
            string stavReg = string.Empty;
            if (aktivovan == null || DBNull.Value.Equals(aktivovan))
            {
                stavReg = "-";
            }
            else if ((String)aktivovan == "n")
            {
                stavReg = "[%účet registrován%]";
            }
            else if ((String)aktivovan == "e")
            {
                stavReg = "[%aktivační e-mail odeslán%]";
            }
            else if ((String)aktivovan == "a")
            {
                stavReg = "[%účet aktivován%]";
            }
            // Each placeholder uses the [%...%] form and is passed through ZmenaTextu before being
            // returned.
            return ReadGlobalResource.ZmenaTextu(stavReg);
        }

    }
}
